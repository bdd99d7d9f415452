/*
 * Static helpers for IMAP text. They convert mailbox names to and from modified UTF-7, quote
 * strings, format dates, parse numbers with fallbacks, validate and build flag and keyword lists,
 * and expand message-set strings into index arrays. ParseFlags and ParseKeywords read ImapNode
 * lists built from server responses, while the ToStringBuilder overloads build the parenthesised
 * lists that go back to the server.
 */
using System;
using System.Text;
using System.Globalization;
using System.Collections.Generic;

namespace Rebex.Net
{
	internal sealed class ImapTools
	{
		/// <summary>
		/// Fixed English month abbreviations, so the date format does not depend on the current
		/// culture.
		/// </summary>
		static readonly string[] Months = new string[] { "Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec" };

		/// <summary>
		/// The private constructor together with the sealed modifier leaves the class usable only
		/// through its static members.
		/// </summary>
		ImapTools()
		{
		}

		/// <summary>
		/// Converts the string from modified UTF-7 to Unicode.
		/// </summary>
		public static string ConvertFromModUTF7(string data)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < data.Length; i++)
			{
				char curChar = data[i];
				if (curChar != '&')
				{
					sb.Append(curChar);
				}
				else
				{
					// The character at i is '&', so n can never equal i, and n <= i happens only
					// when IndexOf returns -1. A '&' with no '-' after it therefore returns the
					// whole input unchanged.
					int n = data.IndexOf('-', i);
					if (n <= i)
					{
						// the modified UTF-7 has no terminating character - perhaps it's not modified UTF-7.
						return data;
					}

					// "&-" stands for a literal '&'; i jumps to the '-', and the loop's increment
					// moves past it.
					if (n == i + 1)
					{
						// there can be '&-', which means that the '&' character is there
						sb.Append('&');
						i = n;
						continue;
					}

					// modified UTF-7
					string base64 = data.Substring(i + 1, n - i - 1).Replace(',', '/');
					// padding
					base64 = base64.PadRight(((base64.Length - 1) | 3) + 1, '=');
					// The decoded bytes are read as UTF-16 big-endian. Any base64 error makes the
					// method return the original string untouched, not a partial conversion.
					try
					{
						byte[] src = Convert.FromBase64String(base64);
						sb.Append(Encoding.BigEndianUnicode.GetString(src, 0, src.Length));
					}
					catch
					{
						// the modified UTF-7 is invalid - perhaps it's not modified UTF-7.
						return data;
					}
					// i jumps to the terminating '-', so the loop's increment continues with the
					// character after it.
					i = n;
				}
			}
			return sb.ToString();
		}

		public static string ConvertToModUTF7(string data)
		{
			StringBuilder sb = new StringBuilder();
			// Characters from 0x20 to 0x7E are copied as they are, and '&' gets a '-' after it so
			// the decoder reads it back as a literal '&'.
			for (int i = 0; i < data.Length; i++)
			{
				// 7bit US-ASCII character
				if (data[i] >= 0x20 && data[i] < 0x7F)
				{
					sb.Append(data[i]);
					// escape sequence: '&' means '&-'
					if (data[i] == '&') sb.Append('-');
				}
				else
				{
					// find the end...
					int end = i + 1;
					while (end < data.Length && (data[end] < 0x20 || data[end] >= 0x7F)) end++;
					// convert to mod-utf7 
					byte[] src = Encoding.BigEndianUnicode.GetBytes(data.Substring(i, end - i));
					// The whole run of characters outside printable ASCII is encoded at once as
					// UTF-16 big-endian base64. For example, "é" (U+00E9) gives the bytes 00 E9,
					// which encode to "AOk=" and are written as "&AOk-".
					string base64 = Convert.ToBase64String(src, 0, src.Length);
					// i moves to the last character of the run, so the loop's increment lands on
					// the first printable character after it.
					i = end - 1;
					// append
					sb.Append('&');
					// The '=' padding is dropped and '/' becomes ','; ConvertFromModUTF7 restores
					// both before decoding.
					base64 = base64.TrimEnd(new char[] { '=' }).Replace('/', ',');
					sb.Append(base64);
					sb.Append('-');
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// Wraps the text in double quotes and puts a backslash before each backslash and quote, so
		/// a"b becomes "a\"b". All other characters, control characters included, are copied
		/// unchanged.
		/// </summary>
		public static string Quote(string data)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append('\"');
			for (int i = 0; i < data.Length; i++)
			{
				char c = data[i];
				if (c == '\\' || c == '\"') sb.Append('\\');
				sb.Append(c);
			}
			sb.Append('\"');
			return sb.ToString();
		}

		public static string ToImapDateTime(Rebex.Mime.Headers.MailDateTime d)
		{
			// The universal time shifted by the stored offset gives the wall-clock time in that
			// zone. The output shows this time next to the offset itself.
			TimeSpan ts = d.TimeZone;
			DateTime utc = d.UniversalTime + ts;
			// sign
			char sign = '+';
			if (ts.Ticks < 0) sign = '-';
			// TZ
			int hh = Math.Abs(ts.Hours);
			int mm = Math.Abs(ts.Minutes);
			// month
			string month = Months[utc.Month - 1];
			// Builds "dd-Mon-yyyy HH:mm:ss +hhmm" with the month taken from the Months table. The
			// invariant culture keeps digits and separators the same on every machine.
			return string.Format(CultureInfo.InvariantCulture, "{0:dd}-{1}-{0:yyyy HH:mm:ss} {2}{3:00}{4:00}", utc, month, sign, hh, mm);
		}

		/// <summary>
		/// Formats the length of the binary data.
		/// </summary>
		internal static string FormatBinaryData(int length)
		{
			// Builds a short placeholder such as "...42 bytes..." that stands in for binary
			// content.
			return StringUtil.Format("...{0} bytes...", length);
		}

		/// <summary>
		/// Returns defaultNumber for text that is not a number or is out of range. int.Parse here
		/// uses the default integer style, so a sign and surrounding whitespace are accepted,
		/// unlike the NumberStyles.None parsers below. A null string raises ArgumentNullException,
		/// which is not caught.
		/// </summary>
		internal static int ToInt32(string number, int defaultNumber)
		{
			try
			{
				return int.Parse(number, CultureInfo.InvariantCulture);
			}
			catch (FormatException)
			{
				return defaultNumber;
			}
			catch (OverflowException)
			{
				return defaultNumber;
			}
		}

		internal static uint ToUInt32(string number, uint defaultNumber)
		{
			try
			{
				// NumberStyles.None accepts digits only, so "+5", " 5" and "*" all yield
				// defaultNumber.
				return uint.Parse(number, NumberStyles.None, CultureInfo.InvariantCulture);
			}
			catch (FormatException)
			{
				return defaultNumber;
			}
			catch (OverflowException)
			{
				return defaultNumber;
			}
		}

		internal static long ToInt64(string number, long defaultNumber)
		{
			try
			{
				// Like ToUInt32, only plain digits parse; values above long.MaxValue fall back to
				// defaultNumber through the OverflowException branch.
				return long.Parse(number, NumberStyles.None, CultureInfo.InvariantCulture);
			}
			catch (FormatException)
			{
				return defaultNumber;
			}
			catch (OverflowException)
			{
				return defaultNumber;
			}
		}

		/// <summary>
		/// Returns the text unchanged when it can go as a plain atom. It returns a quoted form when
		/// the text has a space or one of ( ) { % * " \ ], or when it is empty, and it returns null
		/// when any character falls outside printable ASCII. For example, "INBOX" stays INBOX, "My
		/// Box" becomes "My Box" in quotes, and "" becomes a pair of quotes.
		/// </summary>
		public static string QuoteIfNeeded(string param)
		{
			bool quote = false;
			for (int i = 0; i < param.Length; i++)
			{
				if (param[i] == ' ' || "(){%*\"\\]".IndexOf(param[i]) >= 0)
				{
					quote = true;
				}
				// This check runs for every character and wins over quoting, so one control
				// character or non-ASCII character anywhere yields null even after quote has been
				// set.
				if (param[i] < 32 || param[i] >= 127)
				{
					return null;
				}
			}
			if (quote || param.Length == 0)
			{
				param = Quote(param);
			}
			return param;
		}

		/// <summary>
		/// A null array passes. Otherwise every keyword character must be printable ASCII other
		/// than space, and the first must not be a backslash, so "\Seen" and "my tag" are both
		/// rejected with ArgumentException.
		/// </summary>
		public static void CheckKeywords(string[] keywords)
		{
			if (keywords == null) return;
			foreach (string k in keywords)
			{
				for (int i = 0; i < k.Length; i++)
				{
					if (k[i] <= 32 || k[i] >= 127 || (k[i] == '\\' && i == 0))
					{
						throw new ArgumentException(string.Format("Invalid keyword '{0}'", k), "keywords");
					}
				}
			}
		}

		/// <summary>
		/// Collects every string entry that does not start with a backslash, skipping system flags,
		/// NIL entries and nested groups. When nothing is left it returns null rather than an empty
		/// array.
		/// </summary>
		internal static string[] ParseKeywords(ImapNode n)
		{
			List<string> list = new List<string>();
			for (int i = 0; i < n.Count; i++) 
			{
				string s = n.GetStringNode(i);
				if (s != null && (!s.StartsWith("\\")))
				{
					list.Add(s);
				}
			}
			if (list.Count == 0) return null;
			return list.ToArray();
		}

		/// <summary>
		/// Matching is case-insensitive through an invariant uppercase copy, so "\seen" and "\SEEN"
		/// both set Seen. Unknown system flags and keywords are ignored, and "\*" maps to the
		/// Keywords bit.
		/// </summary>
		internal static ImapMessageFlags ParseFlags(ImapNode n)
		{
			ImapMessageFlags flags = ImapMessageFlags.None;

			for (int i = 0; i < n.Count; i++) 
			{
				string key = n.GetStringNode(i);
				if (key != null)
				{
					string test = key.ToUpper(CultureInfo.InvariantCulture);
					switch (test)
					{
						case "\\ANSWERED": flags |= ImapMessageFlags.Answered; break;
						case "\\DELETED": flags |= ImapMessageFlags.Deleted; break;
						case "\\DRAFT": flags |= ImapMessageFlags.Draft; break;
						case "\\FLAGGED": flags |= ImapMessageFlags.Flagged; break;
						case "\\SEEN": flags |= ImapMessageFlags.Seen; break;
						case "\\*": flags |= ImapMessageFlags.Keywords; break;
						case "\\RECENT": flags |= ImapMessageFlags.Recent; break;
					}
				}
			}
			return flags;
		}

		/// <summary>
		/// Each set flag is written with a trailing space for the caller to trim. Recent and
		/// Keywords have no case here, so they never appear in the output even when set.
		/// </summary>
		private static void BuildFlagSet(StringBuilder flagSet, ImapMessageFlags flags)
		{
			if ((flags & ImapMessageFlags.Answered) != 0) flagSet.Append("\\Answered ");
			if ((flags & ImapMessageFlags.Deleted)  != 0) flagSet.Append("\\Deleted ");
			if ((flags & ImapMessageFlags.Draft)    != 0) flagSet.Append("\\Draft ");
			if ((flags & ImapMessageFlags.Flagged)  != 0) flagSet.Append("\\Flagged ");
			if ((flags & ImapMessageFlags.Seen)     != 0) flagSet.Append("\\Seen ");
		}

		internal static StringBuilder ToStringBuilder(ImapMessageFlags flags)
		{
			StringBuilder flagSet = new StringBuilder("(");
			BuildFlagSet(flagSet, flags);
			// A length above 1 means at least one flag was written, so the final space is dropped.
			// With no flags only "(" is there, and the result is "()". For example, Seen | Deleted
			// gives "(\Deleted \Seen)".
			if (flagSet.Length > 1) flagSet.Length--;
			flagSet.Append(')');
			return flagSet;
		}

		internal static StringBuilder ToStringBuilder(ImapMessageFlags flags, string[] keywords)
		{
			StringBuilder flagSet = new StringBuilder("(");
			BuildFlagSet(flagSet, flags);
			if (keywords != null)
			{
				for (int i = 0; i < keywords.Length; i++)
				{
					// Keywords are written as they are, in array order after the system flags,
					// each followed by a space that the trim below removes from the last one.
					flagSet.AppendFormat(CultureInfo.InvariantCulture, "{0} ", keywords[i]);
				}
			}
			if (flagSet.Length > 1) flagSet.Length--;
			flagSet.Append(')');
			return flagSet;
		}

		/// <summary>
		/// Returns indexes of messages in message set.
		/// </summary>
		/// <param name="messageSet">string describing message set</param>
		/// <returns>array of indexes of messages from message set</returns>
		internal static uint[] ParseMessageSet(string messageSet)
		{
			// Expands a set such as "1:3,7" into [1, 2, 3, 7]. A null or empty string is rejected
			// before any work is done.
			if(messageSet == null || messageSet.Length == 0)
			{
				throw new ImapException("Unable to parse server response.", ImapExceptionStatus.ParsingError);
			}

			List<uint> bounds = new List<uint>();
			long total = 0;
			string[] messagesSequences = messageSet.Split(new char[] { ',' });

			foreach(string set in messagesSequences)
			{
				// get range of messages
				string[] range = set.Split(new char[] { ':' });

				// range cannot be larger then 2
				if(range.Length > 2 || range.Length < 1)
				{
					throw new ImapException("Unable to parse server response.", ImapExceptionStatus.ParsingError);
				}

				// message index must be positive integer
				uint minIndex = ToUInt32(range[0], 0);
				if(minIndex <= 0)
				{
					throw new ImapException("Unable to parse server response.", ImapExceptionStatus.ParsingError);
				}

				uint maxIndex;
				if (range.Length == 2)
				{
					// message index must be positive integer
					maxIndex = ToUInt32(range[1], 0);
					if (maxIndex <= 0)
					{
						throw new ImapException("Unable to parse server response.", ImapExceptionStatus.ParsingError);
					}
				}
				else
				{
					// A single number such as "7" is treated as the range 7:7.
					maxIndex = minIndex;
				}

				// minIndex cannot be larger then maxIndex
				if(minIndex > maxIndex)
				{
					// A range written high to low, such as "5:3", is rejected rather than
					// reordered.
					throw new ImapException("Unable to parse server response.", ImapExceptionStatus.ParsingError);
				}

				// the resulting array must be able to hold all message indexes
				total += (long)maxIndex - minIndex + 1;
				// The running total is kept in a long so adding ranges cannot wrap, and it is
				// capped at int.MaxValue so the array below can be allocated. "1:4294967295" alone
				// exceeds the cap. Overlapping or repeated ranges are counted each time and appear
				// more than once in the result.
				if (total > int.MaxValue)
				{
					throw new ImapException("Unable to parse server response.", ImapExceptionStatus.ParsingError);
				}

				bounds.Add(minIndex);
				bounds.Add(maxIndex);
			}

			// gather message indexies into array
			uint[] indexes = new uint[total];
			// Ranges are written in input order with no sorting or merging, so "7,1:2" gives [7,
			// 1, 2].
			int pos = 0;
			for (int r = 0; r < bounds.Count; r += 2)
			{
				uint i = bounds[r];
				uint last = bounds[r + 1];
				// The value is stored before the comparison and incremented only when it is not
				// yet last. This keeps i from wrapping when last is uint.MaxValue, where a test
				// such as i <= last would never end.
				while (true)
				{
					indexes[pos++] = i;
					if (i == last) break;
					i++;
				}
			}

			return indexes;
		}
	}
}
