using System;
using System.IO;
using System.Security;
using System.Text;
using System.Web;

namespace PathUtils
{
	public static class PathHelper
	{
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
