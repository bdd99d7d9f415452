using System;
using System.IO;
using System.Text;

/// <summary>
/// File names from arbitrary text (subjects, folder names) and file name parts that never throw.
/// </summary>
public static class FileNameHelper
{
	/// <summary>
	/// The text as a file name: characters not allowed in file names become '_', surrounding blanks and dots are removed.
	/// </summary>
	public static string CreateSafeFileName(string name)
	{
		if (string.IsNullOrEmpty(name))
			return "_";
		char[] invalid = Path.GetInvalidFileNameChars();
		var sb = new StringBuilder(name.Length);
		foreach (char c in name)
			sb.Append(Array.IndexOf(invalid, c) >= 0 || c == '/' || c == '\\' || c == ':' || char.IsControl(c) ? '_' : c);
		string result = sb.ToString().Trim().Trim('.');
		return result.Length == 0 ? "_" : result;
	}

	/// <summary>
	/// The extension (with its dot) or an empty string where there is none or the name can't be read.
	/// </summary>
	public static string SafeGetExtension(string fileName)
	{
		if (string.IsNullOrEmpty(fileName))
			return string.Empty;
		string name = SafeGetFileName(fileName);
		int dot = name.LastIndexOf('.');
		return dot < 0 ? string.Empty : name.Substring(dot);
	}

	/// <summary>
	/// The part after the last '\' or '/' (the whole name where there is none); null stays null.
	/// </summary>
	public static string SafeGetFileName(string path)
	{
		if (path == null)
			return null;
		int pos = path.LastIndexOfAny(new[] { '\\', '/' });
		return pos < 0 ? path : path.Substring(pos + 1);
	}

	/// <summary>
	/// Free bytes available to this user on the drive of the path; long.MaxValue where that can't be determined.
	/// </summary>
	public static long SafeGetAvailableFreeSpace(string path)
	{
		try
		{
			string root = Path.GetPathRoot(Path.GetFullPath(path));
			long free, total, totalFree;
			if (NativeMethods.GetDiskFreeSpaceEx(root, out free, out total, out totalFree))
				return free;
		}
		catch (Exception ex) when (ex is ArgumentException || ex is IOException || ex is NotSupportedException || ex is UnauthorizedAccessException || ex is System.Security.SecurityException)
		{
		}
		return long.MaxValue;
	}
}
