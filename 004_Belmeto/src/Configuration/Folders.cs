using System;
using System.IO;

namespace Belmeto.Configuration
{
	public class Folders
	{
		/// <summary>
		/// Creates the combined folder if needed and returns its path.
		/// </summary>
		public static string GetFolder(string baseFolder, params string[] dirs)
		{
			var folder = baseFolder;
			foreach (var dir in dirs)
			{
				folder = Path.Combine(folder, dir);
			}

			if (!Directory.Exists(folder))
			{
				Directory.CreateDirectory(folder);
			}

			return folder;
		}

		public static string LocalAppData(params string[] dirs)
		{
			var folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
			// Everything goes under a "Belmeto" folder inside local application data, and that
			// folder is created on demand.
			folder = Path.Combine(folder, "Belmeto");
			foreach (var dir in dirs)
			{
				folder = Path.Combine(folder, dir);
			}

			if (!Directory.Exists(folder))
			{
				Directory.CreateDirectory(folder);
			}

			return folder;
		}
	}
}
