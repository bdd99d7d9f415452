/*
 * Static helpers that read the two-number and number-plus-UID lines of POP3 listing replies. They
 * throw a Pop3Exception with ServerProtocolViolation when a line does not match.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Rebex.Net
{
	internal sealed class Pop3Parse
	{
		private Pop3Parse() {}

		public static void ParseIntLong(string line, out int a, out long b)
		{
			Match match = _regexIntLong.Match(line);

			if (!match.Success)
				throw new Pop3Exception("Unable to parse server response.", Pop3ExceptionStatus.ServerProtocolViolation);

			a = Convert.ToInt32(match.Groups[1].Value, CultureInfo.InvariantCulture);
			b = Convert.ToInt64(match.Groups[2].Value, CultureInfo.InvariantCulture);
			return;
		}

		public static void ParseIntUid(string line, out int n, out string uid)
		{
			Match match = _regexIntUid.Match(line);

			if (!match.Success)
				throw new Pop3Exception("Unable to parse server response.", Pop3ExceptionStatus.ServerProtocolViolation);

			n = Convert.ToInt32(match.Groups[1].Value, CultureInfo.InvariantCulture);
			uid = match.Groups[2].Value;
			return;
		}
		
		/// <summary>
		/// Neither pattern is anchored, so the first digit run followed by whitespace anywhere in
		/// the line is taken. Example: "3 1200" gives 3 and 1200. The digit limits keep values
		/// within int and long, so the conversions cannot overflow.
		/// </summary>
		private static readonly Regex _regexIntLong = new Regex(@"([0-9]{1,9})\s{1,8}([0-9]{1,18})");	// n[SP]m[LF]
		/// <summary>
		/// \S* stops at the first whitespace, so a trailing CR or LF is not part of the UID.
		/// </summary>
		private static readonly Regex _regexIntUid = new Regex(@"([0-9]{1,9})\s{1,8}(\S*)");			// n[SP]uid[LF]
	}
}
