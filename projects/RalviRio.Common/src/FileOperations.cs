using System.IO;

/// <summary>
/// The file operations the programs share: delete (a missing file is no error), rename, and open in the usual modes.
/// </summary>
public static class FileOperations
{
	public static void DeleteFile(string path)
	{
		if (File.Exists(path))
		{
			File.Delete(path);
		}
	}

	public static void RenameFile(string from, string to)
	{
		File.Move(from, to);
	}

	public static FileStream Open(string path, FileMode mode, FileAccess access, FileShare share)
	{
		return new FileStream(path, mode, access, share);
	}

	public static FileStream OpenRead(string path)
	{
		return Open(path, FileMode.Open, FileAccess.Read, FileShare.Read);
	}

	public static FileStream OpenCreate(string path)
	{
		return Open(path, FileMode.Create, FileAccess.Write, FileShare.None);
	}

	public static FileStream OpenAppend(string path)
	{
		return Open(path, FileMode.Append, FileAccess.Write, FileShare.Read);
	}

	/// <summary>
	/// Writes the stream from its position to its end into a new file.
	/// </summary>
	public static void WriteStreamToFile(string path, Stream stream)
	{
		using (var file = OpenCreate(path))
		{
			stream.CopyTo(file);
		}
	}
}
