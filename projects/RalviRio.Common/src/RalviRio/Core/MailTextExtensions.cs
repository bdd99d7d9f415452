using System;
using System.Globalization;
using System.Text;

namespace RalviRio.Core
{
	/// <summary>
	/// Conversions of header and mail identifier text (RalviRio.Common.Mime.Header and the mail model call them as
	/// string extensions).
	/// </summary>
	public static class MailTextExtensions
	{
		/// <summary>
		/// The lines of a text, split at CRLF, LF or CR.
		/// </summary>
		public static string[] SplitStringIntoLines(this string text)
		{
			return text.Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.None);
		}

		/// <summary>
		/// Decodes IMAP's modified UTF-7 ("&amp;…-" runs, "&amp;-" for '&amp;'); null stays null, text without a complete
		/// run stays as it is.
		/// </summary>
		public static string ImapDecode(this string text)
		{
			if (text == null || text.IndexOf('&') < 0)
				return text;
			var sb = new StringBuilder();
			int i = 0;
			while (i < text.Length)
			{
				int start = text.IndexOf('&', i);
				if (start < 0)
				{
					sb.Append(text, i, text.Length - i);
					break;
				}
				int end = text.IndexOf('-', start);
				if (end < 0)
					return text;
				sb.Append(text, i, start - i);
				if (end == start + 1)
					sb.Append('&');
				else
					sb.Append(Encoding.UTF7.GetString(Encoding.ASCII.GetBytes("+" + text.Substring(start + 1, end - start - 1).Replace(',', '/') + "-")));
				i = end + 1;
			}
			return sb.ToString();
		}

		/// <summary>
		/// The message ID of a Message-ID field value in the archive's normal form: the part in angle brackets
		/// (comments and folding around it dropped), characters outside printable ASCII as %XX of their UTF-8
		/// bytes, in lowercase.
		/// </summary>
		public static string Rfc2822MessageIDToAsciiRepresentativeString(this string value)
		{
			string id = value.Trim();
			int open = id.IndexOf('<');
			int close = open < 0 ? -1 : id.IndexOf('>', open);
			if (close > open)
				id = id.Substring(open + 1, close - open - 1);
			var sb = new StringBuilder();
			foreach (byte b in Encoding.UTF8.GetBytes(id.Trim()))
			{
				if (b > 32 && b < 127)
					sb.Append((char)b);
				else
					sb.Append('%').Append(b.ToString("X2", CultureInfo.InvariantCulture));
			}
			return PasswordHasher.NormalizeMessageID(sb.ToString());
		}

		/// <summary>
		/// Throws FormatException unless the text is a usable mail identifier (not empty, no blanks or angle brackets).
		/// </summary>
		public static void ValidateMailIdentifier(this string value)
		{
			if (string.IsNullOrEmpty(value) || value.IndexOfAny(new[] { ' ', '\t', '\r', '\n', '<', '>' }) >= 0)
				throw new FormatException("Invalid mail identifier: " + value);
		}

		/// <summary>
		/// The UTC time of an RFC 2822 date; FormatException where it is none.
		/// </summary>
		public static DateTime Rfc2822StringToSystemDateTime(this string value)
		{
			DateTime? date = DateTimeSerializer.SafeParseInetDate(value);
			if (date == null)
				throw new FormatException("Invalid RFC 2822 date: " + value);
			return date.Value;
		}

		/// <summary>
		/// SHA-1 of the text's UTF-8 bytes as 40 lowercase hexadecimal digits.
		/// </summary>
		public static string GenerateSHA1(this string text)
		{
			return PasswordHasher.GetSHA1HashHex(Encoding.UTF8.GetBytes(text));
		}
	}

	/// <summary>
	/// A file stream opened the way the program reads files it did not write itself (read-only, others may go on writing).
	/// </summary>
	public class MSFileStream : System.IO.FileStream
	{
		private MSFileStream(string path, System.IO.FileMode mode, System.IO.FileAccess access, System.IO.FileShare share)
			: base(path, mode, access, share)
		{
		}

		public static MSFileStream Open(string path)
		{
			return new MSFileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite | System.IO.FileShare.Delete);
		}
	}
}

namespace RalviRio.Common
{
	internal static class Constants
	{
		/// <summary>
		/// UTF-8 that writes no byte-order mark.
		/// </summary>
		public static readonly Encoding DefaultEncodingUtf8NoBom = new UTF8Encoding(false);

		/// <summary>
		/// How many days before the licence or the support contract ends the dashboard and the status report warn of it.
		/// </summary>
		public const int SoonExpiringDaysLicense = 30;
		public const int SoonExpiringDaysSupport = 30;
	}
}
