using System;
using System.IO;

namespace RalviRio.Core
{
	/// <summary>
	/// The program's folder for temporary files and new names in it.
	/// </summary>
	public static class MSTemp
	{
		public static string GetTempFileDirectory()
		{
			string dir = Path.Combine(Path.GetTempPath(), "RalviRio");
			Directory.CreateDirectory(dir);
			return dir;
		}

		/// <summary>
		/// The full path of a new, unused file name in the temporary folder (the file is not created).
		/// </summary>
		public static string GetTempFileName()
		{
			return Path.Combine(GetTempFileDirectory(), Guid.NewGuid().ToString("N") + ".tmp");
		}
	}
}
