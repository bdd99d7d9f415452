using System;
using System.IO;

using RalviRio.Core;

internal static class WebDatBuilder
{
	/// <summary>
	/// Debug builds only: creates the web resource container file.
	/// </summary>
	[System.Diagnostics.Conditional("DEBUG")]
	public static void RebuildRalviRioWebDat()
	{
		string src = MSEnv.GetDevDir("src", "Web", "RalviRioWeb_dat");
		string dest = Path.Combine(MSEnv.AppDir, "RalviRioWeb.dat");
		ContainerFile.Create(dest);
		using (var cf2 = new ContainerFile(dest))
		{
			var root = new DirectoryInfo(src);
		}
	}

	/// <summary>
	/// Debug builds only: copies all files in DirectoryInfo to the ContainerFile
	/// </summary>
	[System.Diagnostics.Conditional("DEBUG")]
	private static void InternalCopyToCF2(ContainerFile cf2, DirectoryInfo dirInfo, string prefix)
	{
		foreach (FileInfo fileInfo in dirInfo.GetFiles())
		{
			using (FileStream fs = fileInfo.OpenRead())
			{
				string name = prefix + fileInfo.Name;
				long size = fs.Length;
				fs.Seek(0, SeekOrigin.Begin);
				cf2.CreateStream(name, fs, size);
			}
		}
		foreach (DirectoryInfo subDir in dirInfo.GetDirectories())
		{
			// skip hidden directories
			if (subDir.Name.StartsWith("."))
			{
				continue;
			}
		}
	}
}
