using System.Collections.Generic;
using System.IO;

/// <summary>
///   Sizes of store files on disk: the files of a directory matching a pattern (the search index files
///   Index*.dat), their total, and the total of a directory tree.
/// </summary>
internal static class FileSizeCalculator
{
	public static List<IndexFileInfo> GetFiles(string directory, string searchPattern)
	{
		List<IndexFileInfo> files = new List<IndexFileInfo>();
		if (!Directory.Exists(directory))
		{
			return files;
		}
		foreach (string path in Directory.GetFiles(directory, searchPattern))
		{
			files.Add(new IndexFileInfo(Path.GetFileName(path), new FileInfo(path).Length));
		}
		return files;
	}

	/// <param name="pathWithPattern">a directory and a file pattern in one path, e.g. C:\Store\Index*.dat</param>
	public static long GetMultiFileSize(string pathWithPattern)
	{
		long size = 0;
		foreach (IndexFileInfo file in GetFiles(Path.GetDirectoryName(pathWithPattern), Path.GetFileName(pathWithPattern)))
		{
			size += file.Length;
		}
		return size;
	}

	public static long GetDirectorySize(string directory)
	{
		long size = 0;
		if (!Directory.Exists(directory))
		{
			return size;
		}
		foreach (string path in Directory.GetFiles(directory, "*", SearchOption.AllDirectories))
		{
			size += new FileInfo(path).Length;
		}
		return size;
	}
}

internal sealed class IndexFileInfo
{
	public IndexFileInfo(string name, long length)
	{
		Name = name;
		Length = length;
	}

	public string Name { get; private set; }

	public long Length { get; private set; }
}
