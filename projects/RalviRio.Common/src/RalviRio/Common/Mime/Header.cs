/*
 * Holds the header block of a raw message as a list of text lines, and reads, replaces and removes
 * fields in it. Parsing stops at the first empty line, so everything after the header block is
 * ignored and no stored line is empty. GetHeaderLineIndex finds a field and its continuation
 * lines. The indexer and GetHeaderValue join those lines, and the setter replaces them in place.
 * Typed properties read the archive's X-RalviRio and gateway fields, logging failures and returning
 * null, while the FastDisp properties decode and shorten Subject, From and To for display.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using RalviRio.Core;
using MailMessageFlags = MessageFlags;


namespace RalviRio.Common.Mime
{
	public sealed class Header
	{
		/// <summary>
		/// Raw header lines without line endings, in file order; a line starting with a space or
		/// tab continues the field above it.
		/// </summary>
		private readonly List<string> m_Lines = new List<string>();

		private Header()
		{
		}

		public static Header Parse(TextReader reader)
		{
			Header header = new Header();

			string line;
			// Stops at end of input (null) or at the blank line that ends the header, so the
			// reader is left at the start of the body.
			while (string.IsNullOrEmpty(line = reader.ReadLine()) == false)
			{
				header.m_Lines.Add(line);
			}
			return header;
		}

		public static Header Parse(string data)
		{
			return Parse(new StringReader(data));
		}

		public static Header ParseFromFile(string filePath)
		{
			using (MSFileStream stream = MSFileStream.Open(filePath))
			{
				return ParseFromStream(stream);
			}
		}

		public static Header ParseFromStream(Stream stream)
		{
			// Always decodes as UTF-8 without a byte-order mark, whatever charset the message
			// declares.
			return Parse(new StreamReader(stream, Constants.DefaultEncodingUtf8NoBom));
		}



		public override string ToString()
		{
			// AppendLine ends every line, the last one included, with Environment.NewLine; this
			// exact text is what NormalizedHeaderHash hashes.
			StringBuilder sb = new StringBuilder();

			foreach (string line in m_Lines)
			{
				sb.AppendLine(line);
			}

			return sb.ToString();
		}

		/// <summary>
		/// Joins continuation lines with no separator, keeping each one's leading whitespace and
		/// trimming only trailing blanks. Example: "Subject: Hello" followed by a line of a tab and
		/// "World" gives "Hello" plus a tab plus "World", which DecodeRfc2047Value later turns into
		/// "Hello World".
		/// </summary>
		private string GetHeaderValue(string name)
		{
			int lastLineIndex;
			int headerLineIndex = GetHeaderLineIndex(name, out lastLineIndex);

			if (headerLineIndex == -1)
			{
				return null;
			}

			// Cuts off the name and its colon, then strips blanks on both sides of the first
			// line's value.
			string headerValue = m_Lines[headerLineIndex].Substring(name.Length + 1).TrimStart(' ', '\t').TrimEnd(' ', '\t');

			for (int i = headerLineIndex + 1; i <= lastLineIndex; i++)
			{
				headerValue += m_Lines[i].TrimEnd(' ', '\t');
			}
			return headerValue;
		}

		public string this[string headerName]
		{
			// Unlike GetHeaderValue, this puts a space before each continuation line, so the same
			// example gives "Hello", a space, a tab and "World". Only the first occurrence of a
			// repeated field is read, and an absent field gives null.
			get
			{
				int lastLineIndex;
				int headerLineIndex = GetHeaderLineIndex(headerName, out lastLineIndex);

				if (headerLineIndex == -1)
				{
					return null;
				}

				string headerValue = m_Lines[headerLineIndex].Substring(headerName.Length + 1).TrimStart(' ', '\t').TrimEnd(' ', '\t');

				for (int i = headerLineIndex + 1; i <= lastLineIndex; i++)
				{
					headerValue += " " + m_Lines[i].TrimEnd(' ', '\t');
				}
				return headerValue;
			}
			// Removes the whole existing field, continuation lines included, and writes the new
			// value at the same position, or at the end when the field was absent; a null or empty
			// value therefore only deletes the field.
			set
			{
				int lastLineIndex;
				int headerLineIndex = GetHeaderLineIndex(headerName, out lastLineIndex);

				if (headerLineIndex != -1)
				{
					// Removes from the bottom up so that the indexes still to be removed stay
					// valid.
					for (int i = lastLineIndex; i >= headerLineIndex; i--)
					{
						m_Lines.RemoveAt(i);
					}
				}
				else
				{
					headerLineIndex = m_Lines.Count;
				}

				if (string.IsNullOrEmpty(value))
				{
					return;
				}

				string[] valueLines = value.SplitStringIntoLines();

				m_Lines.Insert(headerLineIndex, headerName + ": " + valueLines[0].TrimEnd(' ', '\t'));
				for (int i = 1; i < valueLines.Length; i++)
				{
					string valueLine = valueLines[i].TrimEnd(' ', '\t');
					// Blank value lines are dropped, which keeps the rule that no stored line is
					// empty.
					if (valueLine.Length == 0)
					{
						continue;
					}
					// Every further line must begin with whitespace, or GetHeaderLineIndex and
					// GetHeaderNames would read it as a new field.
					if (valueLine[0] != '\t' && valueLine[0] != ' ')
					{
						valueLine = '\t' + valueLine;
					}
					m_Lines.Insert(++headerLineIndex, valueLine);
				}
			}
		}

		/// <summary>
		/// Returns the index of the first line that starts with the name directly followed by a
		/// colon, ignoring case, and sets lastLineIndex to that field's last continuation line;
		/// both are -1 when nothing matches. A field written with a space before the colon is not
		/// found.
		/// </summary>
		private int GetHeaderLineIndex(string headerName, out int lastLineIndex)
		{
			lastLineIndex = -1;
			for (int i = 0; i < m_Lines.Count; i++)
			{
				if (m_Lines[i].StartsWith(headerName + ':', StringComparison.OrdinalIgnoreCase))
				{
					lastLineIndex = i;
					// Reading character 0 relies on stored lines never being empty.
					while (lastLineIndex < m_Lines.Count - 1 && (m_Lines[lastLineIndex + 1][0] == ' ' || m_Lines[lastLineIndex + 1][0] == '\t'))
					{
						lastLineIndex++;
					}
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// Lists field names in order of appearance, duplicates included, with blanks before the
		/// colon trimmed.
		/// </summary>
		public string[] GetHeaderNames()
		{
			List<string> headerNames = new List<string>();
			for (int i = 0; i < m_Lines.Count; i++)
			{
				string line = m_Lines[i];
				if (line == string.Empty || line[0] == ' ' || line[0] == '\t')
				{
					//leerzeile oder fortsetzungszeile
					continue;
				}

				int colonIndex = line.IndexOf(':');
				// Also skips a line that starts with a colon, since it has no name.
				if (colonIndex == -1 || colonIndex < 1)
				{
					// kein doppelpunkt oder header-name fehlt
					continue;
				}
				headerNames.Add(line.Substring(0, colonIndex).Trim());
			}
			return headerNames.ToArray();
		}

		public void RemoveXRalviRioHeaders()
		{
			// Walks backwards so that RemoveAt does not shift lines not yet checked; lines that
			// start with the prefix are removed together with their continuation lines.
			for (int i = m_Lines.Count - 1; i >= 0; i--)
			{
				if (m_Lines[i].StartsWith("X-RalviRio-", StringComparison.OrdinalIgnoreCase))
				{
					m_Lines.RemoveAt(i);
					while (i < m_Lines.Count && (m_Lines[i][0] == ' ' || m_Lines[i][0] == '\t'))
					{
						m_Lines.RemoveAt(i);
					}
				}
			}
		}



		public string XRalviRioFolder
		{
			get
			{
				try
				{
					string folder = this["X-RalviRio-Folder"];
					// The header text is taken as ASCII bytes and decoded as UTF-7 before
					// ImapDecode; any failure is logged and gives null.
					return folder == null ? null : Encoding.UTF7.GetString(Encoding.ASCII.GetBytes(folder)).ImapDecode();
				}
				catch (Exception ex)
				{
					DebugLog.WriteError("[MSGMAilMessage::XRalviRioFolder]", ex);
					return null;
				}
			}
		}

		public string XRalviRioMessageID
		{
			get
			{
				try
				{
					string messageID = this["X-RalviRio-MessageID"];
					if (messageID == null)
					{
						return null;
					}
					// A value that fails to convert or fails ValidateMailIdentifier ends in the
					// catch block and gives null.
					string value = messageID.Rfc2822MessageIDToAsciiRepresentativeString();
					value.ValidateMailIdentifier();
					return value;
				}
				catch (Exception ex)
				{
					DebugLog.WriteError("[MSGMAilMessage::GetXRalviRioMessageID]", ex);
					return null;
				}
			}
		}

		public string XRalviRioHeaderHash
		{
			get
			{
				try
				{
					string value = this["X-RalviRio-HeaderHash"].ImapDecode();
					// Accepts exactly 40 lowercase hexadecimal characters, the length of a SHA-1
					// digest written in hex; a single uppercase digit makes the result null.
					if (value == null || value.Length != 40)
					{
						return null;
					}
					for (int i = 0; i < 40; i++)
					{
						if (Array.IndexOf<char>(Hex, value[i]) == -1)
						{
							return null;
						}
					}
					return value;
				}
				catch (Exception ex)
				{
					DebugLog.WriteError("[MSGMAilMessage::GetXRalviRioHeaderHash]", ex);
					return null;
				}
			}
		}

		public DateTime? XRalviRioDate
		{
			get
			{
				try
				{
					string value = this["X-RalviRio-Date"];
					if (value == null)
					{
						return null;
					}
					else
					{
						// A date that cannot be parsed is logged and gives null instead of
						// throwing.
						return value.Rfc2822StringToSystemDateTime();
					}
				}
				catch (Exception ex)
				{
					DebugLog.WriteError("[MSGMAilMessage::DateAdded]", ex);
					return null;
				}
			}
		}

		public DateTime? XRalviRioArcDate
		{
			get
			{
				try
				{
					string value = this["X-RalviRio-ArcDate"];
					if (value == null)
					{
						return null;
					}
					else
					{
						return value.Rfc2822StringToSystemDateTime();
					}
				}
				catch (Exception ex)
				{
					DebugLog.WriteError("[MSGMAilMessage::ArciveDate]", ex);
					return null;
				}
			}
		}

		public MailMessageFlags? XRalviRioFlags
		{
			get
			{
				try
				{
					string value = this["X-RalviRio-Flags"];
					if (value == null)
					{
						return null;
					}
					else
					{
						// Non-numeric text makes Convert.ToInt32 throw, which the catch turns into
						// null; the number is cast to the flags enum without checking its bits.
						return (MailMessageFlags)Convert.ToInt32(value);
					}
				}
				catch (Exception ex)
				{
					DebugLog.WriteError("[MSGMAilMessage::Flags]", ex);
					return null;
				}
			}
		}

		public string XRalviRioGatewaySmtpFrom
		{
			get
			{
				// Trims blanks, then leading '<' and trailing '>' characters, then blanks again,
				// and lowercases the result; an absent or blank field gives null.
				string headerValue = this[GatewayHeaderName + "Smtp-From"]?.Trim().TrimStart('<').TrimEnd('>').Trim();
				return string.IsNullOrEmpty(headerValue)
					? null
					: headerValue.ToLowerInvariant();
			}
		}

		public string[] XRalviRioGatewaySmtpTo
		{
			get
			{
				string headerValue = this[GatewayHeaderName + "Smtp-To"]?.Trim().TrimStart('<').TrimEnd('>').Trim();
				if (string.IsNullOrEmpty(headerValue))
				{
					return null;
				}
				
				// Splits only on a comma followed by a space, then trims, lowercases and drops
				// empty items; null when nothing is left.
				string[] values = headerValue
					.Split(new string[] { ", " }, StringSplitOptions.RemoveEmptyEntries)
					.Select(x => x.Trim().ToLowerInvariant())
					.Where(x => !string.IsNullOrEmpty(x))
					.ToArray();

				return values.Length == 0 ? null : values;
			}
		}

		public string XRalviRioGatewayPop3Recipient
		{
			get
			{
				// Null when the field is absent; otherwise trimmed and lowercased.
				return this[GatewayHeaderName + "Pop3-Recipient"]?.Trim().ToLowerInvariant();
			}
		}

		public string XRalviRioGatewayReport
		{
			get
			{
				// The version of the gateway report the message carries; null when the field is absent.
				return this[GatewayHeaderName + "Report"]?.Trim();
			}
		}



		public string NormalizedMessageID
		{
			get
			{
				string messageID = this["Message-ID"];
				if (!string.IsNullOrEmpty(messageID))
				{
					messageID = messageID.Rfc2822MessageIDToAsciiRepresentativeString();
				}
				// Without a usable Message-ID the identity falls back to "pehash*" plus the hash
				// of the whole header text, so changing any header line changes it.
				return !string.IsNullOrEmpty(messageID) ? messageID : $"pehash*{NormalizedHeaderHash}";
			}
		}

		public string NormalizedHeaderHash
		{
			get
			{
				return ToString().GenerateSHA1();
			}
		}



		public bool IsEncryptedOrSigned
		{
			get
			{
				string contentType = this["Content-Type"];
				if (contentType == null)
				{
					return false;
				}

				// Lowercased first so that the ordinal prefix tests ignore case; parameters after
				// the media type make no difference. multipart/report is counted here as well.
				contentType = contentType.ToLowerInvariant();
				return contentType.StartsWith("application/pkcs7-mime", StringComparison.Ordinal) ||
					contentType.StartsWith("multipart/encrypted", StringComparison.Ordinal) ||
					contentType.StartsWith("multipart/report", StringComparison.Ordinal) ||
					contentType.StartsWith("multipart/signed", StringComparison.Ordinal);
			}
		}



		/// <summary>
		/// Decodes encoded words with Rebex, then replaces each CR, LF and tab with one space so
		/// the value fits on one line without changing its length. Null input gives null.
		/// </summary>
		public static string DecodeRfc2047Value(string data)
		{
			if (data == null)
			{
				return null;
			}

			try
			{
				data = Rebex.Mime.MimeHeader.DecodeMimeHeader(data);
				if (data == null)
				{
					return null;
				}

				int dataLength = data.Length;
				bool needsFixing = false;
				// The first pass only looks for such characters, so most values are returned
				// without building a new string.
				for (int i = 0; i < dataLength; i++)
				{
					switch (data[i])
					{
						case '\n': // LF
						case '\r': // CR
						case '\t': // TAB
							needsFixing = true;
							break;
					}

					if (needsFixing)
					{
						break;
					}
				}

				if (needsFixing == false)
				{
					return data;
				}

				StringBuilder dataBuilder = new StringBuilder();
				for (int i = 0; i < dataLength; i++)
				{
					char currentCharacter = data[i];
					switch (currentCharacter)
					{
						case '\n': // LF
						case '\r': // CR
						case '\t': // TAB
							dataBuilder.Append(' ');
							break;
						default:
							dataBuilder.Append(currentCharacter);
							break;
					}
				}
				return dataBuilder.ToString();
			}
			catch (Exception ex)
			{
				// Returns data as it stood when the exception occurred, so a failure inside the
				// Rebex call returns the undecoded input.
				DebugLog.WriteError("[MimeHeader::DecodeRfc2047Value]", ex);
				return data;
			}
		}



		/// <summary>
		/// Shortens an address field to its first display name or address. Examples: "Jo Doe" in
		/// quotes followed by &lt;jo@x&gt; gives Jo Doe, &lt;jo@x&gt; gives jo@x, "jo@x, al@y"
		/// gives jo@x, and "Jo &lt;jo@x&gt;" gives Jo. An opening quote or bracket without its
		/// partner returns the whole trimmed value, and blank input gives null.
		/// </summary>
		private static string TrimSMTPAddressValue(string value)
		{
			if (value == null)
			{
				return null;
			}

			value = value.Trim();

			if (value == string.Empty)
			{
				return null;
			}

			char c = value[0];

			if (c == '"')
			{
				int end = value.IndexOf('"', 1);
				if (end == -1)
				{
					return value;
				}
				return value.Substring(1, end - 1).Trim();
			}

			if (c == '\'')
			{
				int end = value.IndexOf('\'', 1);
				if (end == -1)
				{
					return value;
				}
				return value.Substring(1, end - 1).Trim();
			}

			if (c == '<')
			{
				int end = value.IndexOf('>', 1);
				if (end == -1)
				{
					return value;
				}
				return value.Substring(1, end - 1).Trim();
			}

			// The search starts at index 1, so a leading comma or semicolon never yields an empty
			// result.
			int index = value.IndexOfAny(new char[] { '<', ',', ';' }, 1);
			return index == -1 ? value : value.Substring(0, index).Trim();
		}



		public string FastDispSubject
		{
			get
			{
				// Uses GetHeaderValue, which joins continuation lines without a space.
				return DecodeRfc2047Value(GetHeaderValue("Subject"));
			}
		}

		public string FastDispFrom
		{
			get
			{
				return TrimSMTPAddressValue(DecodeRfc2047Value(GetHeaderValue("From")));
			}
		}

		public string FastDispTo
		{
			get
			{
				return TrimSMTPAddressValue(DecodeRfc2047Value(GetHeaderValue("To")));
			}
		}


		/// <summary>
		/// Prefix shared by the three gateway fields, for example X-RalviRio-Gateway-Smtp-From.
		/// </summary>
		public static readonly string GatewayHeaderName = "X-RalviRio-Gateway-";

		/// <summary>
		/// Lowercase digits only; XRalviRioHeaderHash checks against it.
		/// </summary>
		private static readonly char[] Hex = "0123456789abcdef".ToCharArray();
	}
}
