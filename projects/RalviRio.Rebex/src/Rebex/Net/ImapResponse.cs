/*
 * Turns a server reply into an ImapResponse. The reply's first word becomes the result code: OK,
 * NO, BAD or "+", otherwise Unknown. The rest of the reply becomes the description. A bracketed
 * code at the start of that rest is copied into the untagged list as an extra "* ..." line. Each
 * untagged line is then parsed by a regular expression into an ImapResponseLine holding its code,
 * optional bracket code, parameters and description. FindFirstLine searches those lines by code,
 * and GetLiteral returns literals by index. FixResponse on a line repairs bracket text split
 * across parameters and description.
 */
#region Using directives
using System;
using System.Collections;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
#endregion

namespace Rebex.Net
{
	/// <summary>
	/// ImapResponseLine description.
	/// </summary>
	[Serializable]
	[ComVisible(false)]
	public class ImapResponseLine
	{
		private readonly string _raw;
		private readonly string _code;
		private readonly string _optionalCode;
		/// <summary>
		/// Not readonly because FixResponse rewrites them.
		/// </summary>
		private string _parameters;
		private string _description;

		/// <summary>
		/// Reports raw input string.
		/// </summary>
		public string Raw { get { return _raw; } }

		/// <summary>
		/// Reports code extracted from the response line.
		/// </summary>
		public string Code { get { return _code; } }

		/// <summary>
		/// Reports optional code ([...] part of the response line).
		/// </summary>
		public string OptionalCode { get { return _optionalCode; } }

		/// <summary>
		/// Reports parameters sent with the response line.
		/// </summary>
		public string Parameters { get { return _parameters; } }

		/// <summary>
		/// Reports description extracted from the response line.
		/// </summary>
		public string Description { get { return _description; } }

		/// <summary>
		/// Creates a new instance.
		/// </summary>
		internal ImapResponseLine(string raw, string code, string optionalCode, string parameters, string description)
		{
			_raw = raw;
			_code = code;
			// A missing optional code is stored as "", so FindFirstLine can match data lines with
			// an empty code.
			if (optionalCode == null)
				_optionalCode = "";
			else
				_optionalCode = optionalCode;
			_parameters = parameters;
			_description = description;
		}

		/// <summary>
		/// Fixes common response bugs of various servers.
		/// </summary>
		internal void FixResponse(ImapServerType serverType)
		{
			/*
			 * fix Gmail UIDVALIDITY error message which doesn't include closing parenthesis
			 * 
			 * example:
			 * A028 NO [UIDVALIDITY 1380640832 Mailbox doesn't have UIDs; try re-creating it] Error in IMAP command UID SELECT: Invalid message substitution         
			 *                                                 ^ missing here                  -->                           ^^^^^^^^^^^^^^^^^^^^^^^^^ <--
			 */

			if (!_parameters.EndsWith(")"))
			{
				if (serverType == ImapServerType.Gmail || serverType == ImapServerType.Unknown)
				{
					int descriptionStart = _description.LastIndexOf(")] ");
					if (descriptionStart >= 0)
					{
						descriptionStart++;
						_parameters = _parameters + "] " + _description.Substring(0, descriptionStart);
						_description = _description.Substring(descriptionStart + 2);
					}
				}
			}
		}
	}

	/// <summary>
	/// IMAP command response.
	/// </summary>
	[Serializable]
	[ComVisible(false)]
	public class ImapResponse
	{
		/// <summary>
		/// Gets the server response description.
		/// </summary>
		public string Description { get { return _description; } }

		/// <summary>
		/// Gets the command execution result code.
		/// </summary>
		public ImapResponseCode Code { get { return _code; } }

		/// <summary>
		/// Gets the raw code reported in response.
		/// </summary>
		internal string RawCode { get { return _rawCode; } }

		private readonly string _description;
		private readonly string _rawCode;
		private readonly ImapResponseCode _code;
		private readonly ImapResponseLine[] _response;
		private readonly ImapResponseKind _kind;
		private readonly byte[][] _literals;

		/// <summary>
		/// Gets server reply lines.
		/// </summary>
		/// <returns>An array of response lines.</returns>
		public ImapResponseLine[] GetLines()
		{
			// Returns the internal array itself, so changing its elements changes this response.
			return _response;
		}

		internal ImapResponseLine[] GetLinesInternal()
		{
			return _response;
		}

		/// <summary>
		/// Gets the value indicating whether response is untagged, tagged or a continuation
		/// request by server.
		/// </summary>
		internal ImapResponseKind Kind { get { return _kind; } }

		internal byte[] GetLiteral(int n)
		{
			// An index outside the collected literals is reported as a parsing error rather than
			// an index exception.
			if (n < 0 || n >= _literals.Length)
			{
				throw new ImapException("Unable to parse server response.", ImapExceptionStatus.ParsingError);
			}

			return _literals[n];
		}

		internal ImapResponse(ArrayList untagged, string reply, ImapResponseKind kind, ArrayList literals)
		{
			// Without a final reply line, the response holds only untagged data and is marked
			// Unsolicited.
			if (reply == null)
			{
				_rawCode = "";
				_description = "";
				_code = ImapResponseCode.Unsolicited;
			}
			else
			{
				int position = reply.IndexOf(' ');
				if (position < 0)
				{
					_rawCode = reply;
					_description = "";
				}
				else
				{
					_rawCode = reply.Substring(0, position);
					string text = reply.Substring(position + 1);
					// Needs "[" first and at least one character between the brackets. Example:
					// "OK [READ-WRITE] done" gives ']' at 11, description "done", and an untagged
					// line "* OK [READ-WRITE]".
					if (text.Length >= 3 && text[0] == '[')
					{
						int bpos = text.IndexOf(']');
						if (bpos > 1)
						{
							// When ']' ends the text, the description is empty; otherwise the ']'
							// and the character after it are skipped.
							if (text.Length > (bpos + 1))
								_description = text.Substring(bpos + 2);
							else
								_description = "";
							// The caller's untagged list is modified, so the bracket code is
							// parsed by Parse like any other status line.
							untagged.Add(StringUtil.Format("* {0} {1}", _rawCode.ToUpper(CultureInfo.InvariantCulture), text.Substring(0, bpos + 1)));
						}
						else
							_description = text;
					}
					else
						_description = text;
				}

				// Compared case-insensitively through the invariant culture.
				switch (_rawCode.ToUpper(CultureInfo.InvariantCulture))
				{
					case "OK":
						_code = ImapResponseCode.Ok;
						break;
					case "NO":
						_code = ImapResponseCode.No;
						break;
					case "BAD":
						_code = ImapResponseCode.Bad;
						break;
					case "+":
						_code = ImapResponseCode.ContinuationRequest;
						break;
					default:
						_code = ImapResponseCode.Unknown;
						break;
				}
			}

			_kind = kind;
			// Both untagged and literals must be non-null; the literals are kept in list order and
			// addressed by that index.
			_literals = (byte[][])literals.ToArray(typeof(byte[]));

			ArrayList temp = new ArrayList();
			// Lines for which Parse returns null are dropped.
			for (int i = 0; i < untagged.Count; i++)
			{
				ImapResponseLine line = Parse((string)untagged[i]);
				if (line != null)
				{
					temp.Add(line);
				}
			}

			_response = (ImapResponseLine[])temp.ToArray(typeof(ImapResponseLine));
		}

		/// <summary>
		/// The first two characters, such as "* ", are skipped. Status lines like "OK [UIDVALIDITY
		/// 123] x" give code OK, optional code UIDVALIDITY, parameters "123" and description "x".
		/// Other lines take an optional number, a word and a remainder; "5 EXISTS" gives code
		/// EXISTS and parameters "5". Unmatched lines that start with "*" return null; any other
		/// unmatched line throws.
		/// </summary>
		private static ImapResponseLine Parse(string line)
		{
			string resultRegExp = @"(OK|NO|BAD) \[([a-zA-Z0-9-_]*)(?:\]|\x20([^\]]*)(.*))";
			string dataRegExp = @"(?:(\d+)\x20)?(\w*)(?:\x20(.*))?";

			Regex parseRegex = new Regex(StringUtil.Format(@"^..(?:{0}|{1})$", resultRegExp, dataRegExp), RegexOptions.IgnoreCase);
			Match match = parseRegex.Match(line);
			if (!match.Success)
			{
				if (line.StartsWith("*"))
					return null;
				throw new ImapException("Unable to parse server response.", ImapExceptionStatus.ParsingError);
			}

			string code = match.Groups[1].Value;
			string optionalCode = match.Groups[2].Value;
			string optionalParams = match.Groups[3].Value;
			string description = match.Groups[4].Value;
			string data = match.Groups[5].Value;
			string dataOptionalCode = match.Groups[6].Value;
			string dataParams = match.Groups[7].Value;

			if (code.Length > 0)
			{
				code = code.ToUpper(CultureInfo.InvariantCulture);
				optionalCode = optionalCode.ToUpper(CultureInfo.InvariantCulture);
				dataParams = optionalParams;
				// Group 4 begins with the closing bracket, so ']' and spaces are trimmed off.
				description = description.TrimStart(new char[] { ']', ' ' });
			}
			else
			{
				code = dataOptionalCode.ToUpper(CultureInfo.InvariantCulture);
				optionalCode = null;
				// A leading message number is put in front of the remaining data in the
				// parameters.
				if (data.Length > 0)
				{
					if (dataParams.Length > 0)
						dataParams = data + " " + dataParams;
					else
						dataParams = data;
				}
			}

			return new ImapResponseLine(line, code, optionalCode, dataParams, description);
		}

		/// <summary>
		/// Uses an exact, case-sensitive comparison; Parse upper-cases codes, so callers must pass
		/// upper-case codes.
		/// </summary>
		internal ImapResponseLine FindFirstLine(string code)
		{
			for (int i = 0; i < _response.Length; i++)
			{
				if (_response[i].Code == code)
				{
					return _response[i];
				}
			}
			return null;
		}

		internal ImapResponseLine FindFirstLine(string code, string optionalCode)
		{
			// A null optional code matches lines whose optional code was stored as "".
			if (optionalCode == null)
				optionalCode = "";

			for (int i = 0; i < _response.Length; i++)
			{
				if (_response[i].Code == code && _response[i].OptionalCode == optionalCode)
				{
					return _response[i];
				}
			}
			return null;
		}
	}
}
