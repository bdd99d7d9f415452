using System;
using System.IO;
using System.Linq;

/// <summary>
/// Checks and forms of the folder paths typed into the store and backup settings. The server runs on Windows: an
/// absolute path has a drive ("C:\...") or is a network path ("\\server\share"); a relative path ("MS relative")
/// is taken by the server below its own data folder.
/// </summary>
internal static class PathHelper2
{
	private static readonly char[] InvalidFolderChars = "<>\"|?*".ToCharArray();

	/// <summary>
	/// The characters a file or folder name on Windows must not contain (control characters and &lt;&gt;:"/\|?*), which
	/// exported folder names are escaped for.
	/// </summary>
	public static readonly char[] InvalidChars = "<>:\"/\\|?*".ToCharArray().Concat(Enumerable.Range(0, 32).Select(i => (char)i)).ToArray();

	public static bool IsValidFolderChar(char c)
	{
		return !char.IsControl(c) && Array.IndexOf(InvalidFolderChars, c) < 0;
	}

	/// <summary>
	/// Whether the text is a path: absolute, or with acceptMSRelative also relative.
	/// </summary>
	public static bool IsValidPathInput(string text, bool acceptMSRelative)
	{
		if (string.IsNullOrWhiteSpace(text) || text.Any(c => !IsValidFolderChar(c)) || (text.Length > 2 && text.IndexOf(':', 2) >= 0))
		{
			return false;
		}
		if (IsAbsolute(text))
		{
			return true;
		}
		return acceptMSRelative && text[0] != '\\' && text[0] != '/' && text.IndexOf(':') < 0;
	}

	public static bool PathsAreEqual(string a, string b)
	{
		if (a == null || b == null)
		{
			return a == b;
		}
		return string.Equals(Normalize(a), Normalize(b), StringComparison.OrdinalIgnoreCase);
	}

	/// <summary>
	/// The path relative to the base folder when it lies below it, else the path itself; null for no path.
	/// </summary>
	public static string GetRelativePathOrNullMS(string basePath, string path)
	{
		if (string.IsNullOrWhiteSpace(path))
		{
			return null;
		}
		if (!string.IsNullOrWhiteSpace(basePath))
		{
			string root = Normalize(basePath) + "\\";
			string full = Normalize(path);
			if (full.StartsWith(root, StringComparison.OrdinalIgnoreCase))
			{
				return full.Substring(root.Length);
			}
		}
		return path;
	}

	private static bool IsAbsolute(string text)
	{
		return (text.Length >= 3 && char.IsLetter(text[0]) && text[1] == ':' && (text[2] == '\\' || text[2] == '/'))
			|| text.StartsWith(@"\\", StringComparison.Ordinal)
			|| (Path.DirectorySeparatorChar == '/' && text.StartsWith("/", StringComparison.Ordinal));
	}

	private static string Normalize(string path)
	{
		return path.Trim().Replace('/', '\\').TrimEnd('\\');
	}
}
