using System;
using System.IO;

namespace RentaZo.Common.ResFx
{
	/// <summary>
	/// The resource store: the folder under which the resources of the application are kept.
	/// </summary>
	public static class ResourceStorage
	{
		public static readonly string ResourcesRootFolder = Path.Combine(
			Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "RentaZo", "Resources");
	}
}
