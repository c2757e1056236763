using System.Resources;
using RentaZo.Common.Interfaces;

namespace RentaZo.Common
{
	/// <summary>
	/// The application's global resources: the localized strings kept in RentaZoResourceManager.resx (and the
	/// satellite assemblies of its translations), looked up by their ids.
	/// </summary>
	public class RentaZoResourceManager : IResourceManager
	{
		public static readonly RentaZoResourceManager Instance = new RentaZoResourceManager();

		private ResourceManager strings = new ResourceManager("RentaZo.Common.src.RentaZoResourceManager",
			typeof(RentaZoResourceManager).Assembly);

		private RentaZoResourceManager()
		{
		}

		/// <summary>
		/// Returns the string of the current UI culture, or null when no resource has this id.
		/// </summary>
		public string GetString(string resId)
		{
			return strings.GetString(resId);
		}

		/// <summary>
		/// The short labels that summaries join, e.g. "inline;nontrans;preserve"; an id without a
		/// resource comes back as itself, so the summary still tells which label is missing.
		/// </summary>
		public string GetTrickyString(string resId)
		{
			return GetString(resId) ?? resId;
		}
	}
}
