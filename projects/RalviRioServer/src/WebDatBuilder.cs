using System;
using System.IO;

using RalviRio.Core;

internal static class WebDatBuilder
{
	/// <summary>
	/// Debug builds only: creates the web resource container files (RalviRioWeb.dat, RalviRioWebClient.dat).
	/// </summary>
	[System.Diagnostics.Conditional("DEBUG")]
	public static void RebuildRalviRioWebDat()
	{
		InternalBuild("RalviRioWeb");
		// the web client's container, served at /app/, is built the same way
		InternalBuild("RalviRioWebClient");
	}

	private static void InternalBuild(string name)
	{
		string src = MSEnv.GetDevDir("src", "Web", name + "_dat");
		string dest = Path.Combine(MSEnv.AppDir, name + ".dat");
		ContainerFile.Create(dest);
		using (var cf2 = new ContainerFile(dest))
		{
			var root = new DirectoryInfo(src);
			InternalCopyToCF2(cf2, root, "");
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
			InternalCopyToCF2(cf2, subDir, prefix + subDir.Name + "/");
		}
	}
}
