using System;
using System.IO;

namespace RentaZo.Common.Application
{
	/// <summary>
	/// The preferences of the application, one instance for the whole program.
	/// </summary>
	public class AppPreferences
	{
		public static readonly AppPreferences Instance = new AppPreferences();

		/// <summary>
		/// The folder of the filter configurations; the program (or a test) may point it elsewhere.
		/// </summary>
		public string ConfigsPath = Path.Combine(
			Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "RentaZo", "Configs");

		private AppPreferences()
		{
		}
	}
}
