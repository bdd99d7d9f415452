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
	}
}
