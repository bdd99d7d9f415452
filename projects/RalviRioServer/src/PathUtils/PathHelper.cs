using System;
using System.IO;
using System.Security;
using System.Text;
using System.Web;

namespace PathUtils
{
	public static class PathHelper
	{
		/// <summary>
		/// Shortens a path to at most maxLength characters by cutting the middle of its directory part
		/// (marked "..."); the file name always stays whole.
		/// </summary>
		public static string ShortenPath(string path, int maxLength)
		{
			if (path.Length <= maxLength)
			{
				return path;
			}
			string fileName = Path.GetFileName(path);
			string directory = path.Substring(0, path.Length - fileName.Length);
			int keep = maxLength - fileName.Length - 3;
			if (keep <= 0)
			{
				return fileName;
			}
			int head = keep / 2;
			return directory.Substring(0, head) + "..." + directory.Substring(directory.Length - (keep - head)) + fileName;
		}

		public static string SanitizeFileName(string filename)
		{
			char[] invalidChars = Path.GetInvalidFileNameChars();
			StringBuilder sb = new StringBuilder();

			int length = filename.Length;
			for (int i = 0; i < length; i++)
			{
				char c = filename[i];
				if (Array.IndexOf(invalidChars, c) == -1)
					sb.Append(c);
				else
					sb.Append('_');
			}

			return sb.ToString();
		}

		public static string GetFileName(string filePath)
		{
			if (filePath == null)
				return null;

			int pos = filePath.LastIndexOfAny(new char[] { '\\', '/' });
			if (pos == -1)
				return filePath;

			if (pos == (filePath.Length - 1))
				return string.Empty;

			return filePath.Substring(pos + 1);
		}

		static public string GetExtension(string filePath)
		{
			if (filePath == null)
				return null;

			int pos = filePath.LastIndexOf('.');
			if (pos == -1)
				return string.Empty;

			string ext = filePath.Substring(pos);

			// if this is only a dot
			if (ext == ".")
				return string.Empty;

			// if this contains a \ or /, it's no ext
			if (ext.IndexOfAny(new char[] { '\\', '/', ' ' }) != -1)
				return string.Empty;

			// else
			return ext;
		}

		public static long GetAvailableFreeSpace(string driveOrFile)
		{
			try
			{
				DriveInfo drive = new DriveInfo(driveOrFile);

				return drive.AvailableFreeSpace;
			}
			catch
			{
				// this is not something we are going to halt the application for
				return Int64.MaxValue;
			}
		}
	

		/// <summary>
		/// The paths a store keeps below its own directory are written "~\relative path", so the store can move as
		/// a whole: resolves such a path (or a relative one) against the store's directory basePath.
		/// </summary>
		public static string GetAbsolutePathMS(string basePath, string path)
		{
			if (path == "~")
			{
				return Path.GetFullPath(basePath);
			}
			if (path.StartsWith("~\\") || path.StartsWith("~/"))
			{
				path = path.Substring(2);
			}
			path = path.Replace('\\', Path.DirectorySeparatorChar);
			return Path.GetFullPath(Path.IsPathRooted(path) ? path : Path.Combine(basePath, path));
		}

		/// <summary>
		/// A path below basePath written "~\relative path"; any other path as it is (or an error when
		/// throwIfNotRelative is set).
		/// </summary>
		public static string GetRelativePathMS(string basePath, string path, bool throwIfNotRelative)
		{
			string relative = GetRelativePathOrNullMS(basePath, path);
			if (relative == null)
			{
				if (throwIfNotRelative)
				{
					throw new ArgumentException("The path is not below " + basePath + ".", "path");
				}
				return path;
			}
			return relative;
		}

		/// <summary>
		/// A path below basePath written "~\relative path"; null for any other path.
		/// </summary>
		public static string GetRelativePathOrNullMS(string basePath, string path)
		{
			if (string.IsNullOrEmpty(path))
			{
				return null;
			}
			string full = GetAbsolutePathMS(basePath, path).TrimEnd(Path.DirectorySeparatorChar);
			string root = Path.GetFullPath(basePath).TrimEnd(Path.DirectorySeparatorChar);
			if (string.Equals(full, root, StringComparison.OrdinalIgnoreCase))
			{
				return "~";
			}
			if (full.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
			{
				return "~\\" + full.Substring(root.Length + 1).Replace(Path.DirectorySeparatorChar, '\\');
			}
			return null;
		}

		/// <summary>
		/// Whether a path typed in is usable: rooted, or (when allowed) "~\relative path", without invalid characters.
		/// </summary>
		public static bool IsValidPathInput(string path, bool allowStoreRelative)
		{
			if (string.IsNullOrWhiteSpace(path) || path.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
			{
				return false;
			}
			return Path.IsPathRooted(path) || (allowStoreRelative && (path == "~" || path.StartsWith("~\\") || path.StartsWith("~/")));
		}

		/// <summary>
		/// Whether a directory does not exist yet or holds nothing.
		/// </summary>
		public static bool IsDirectoryNewOrEmpty(string path)
		{
			return !Directory.Exists(path) || Directory.GetFileSystemEntries(path).Length == 0;
		}

		public static string SafeGetFileName(string path)
		{
			try
			{
				return Path.GetFileName(path);
			}
			catch (ArgumentException)
			{
				return path;
			}
		}

		public static string SafeGetExtension(string path)
		{
			try
			{
				return Path.GetExtension(path);
			}
			catch (ArgumentException)
			{
				return string.Empty;
			}
		}
	}
}
