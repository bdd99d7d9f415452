/*
 * Forward-only cursor over a single response string, driven by ImapNode. Current and EOF expose
 * the position, and each Read method consumes one token and leaves the cursor just past it.
 * Callers check EOF before reading Current, because Current indexes the string without a bounds
 * check.
 */
using System;
using System.Text;

namespace Rebex.Net
{
	internal class ImapParser
	{
		readonly string _source;
		/// <summary>
		/// Index of the next unread character, from 0 up to the string length; it only moves
		/// forward.
		/// </summary>
		int _pos;

		public ImapParser(string source)
		{
			_source = source;
		}

		public char Current
		{
			get { return _source[_pos]; }
		}

		public void Next()
		{
			if (EOF) throw new ImapException("Unable to parse server response.", ImapExceptionStatus.ParsingError);
			_pos++;
		}

		public string ReadQuotedString()
		{
			// Assumes the cursor is on the opening quote and starts scanning one character after
			// it; the cursor moves only once the closing quote is found.
			int pos = _pos + 1;
			StringBuilder sb = new StringBuilder();
			while (true)
			{
				// end-of-string
				if (pos >= _source.Length) throw new ImapException("Unable to parse server response.", ImapExceptionStatus.ParsingError);

				switch (_source[pos])
				{
					// escape sequence
					case '\\':
						// A backslash takes the next character literally, so the input a\"b yields
						// a"b. A backslash as the last character has nothing to escape and is
						// rejected.
						if (_source.Length <= pos + 1) throw new ImapException("Unable to parse server response.", ImapExceptionStatus.ParsingError);
						sb.Append(_source[pos + 1]);
						pos++;
						break;

					// end of string?
					case '\"':
						// The cursor moves past the closing quote; the quotes themselves are not
						// part of the returned text.
						_pos = pos + 1;
						return sb.ToString();

					// any other characters...
					default:
						sb.Append(_source[pos]);
						break;
				}
				pos++;
			}
		}

		/// <summary>
		/// Reads the run of digits at the cursor. An empty run, or one too large for int, makes
		/// ToInt32 return -1, which ReadLiteral then rejects.
		/// </summary>
		int ReadInt31()
		{
			int end = _pos;
			while ((end < _source.Length) && Char.IsNumber(_source, end)) end++;
			int result = ImapTools.ToInt32(_source.Substring(_pos, end - _pos), -1);
			_pos = end;
			return result;
		}

		public bool EOF
		{
			get { return (_pos >= _source.Length); }
		}

		public void SkipSpaces()
		{
			while ((_pos < _source.Length) && _source[_pos] == ' ') _pos++;
		}

		public int ReadLiteral()
		{
			// Skips the '{'. For "{12}" the size is 12 and the cursor ends just after the '}',
			// where the caller expects the literal's bytes to come from elsewhere.
			_pos++;
			if (_pos >= _source.Length) throw new ImapException("Unable to parse server response.", ImapExceptionStatus.ParsingError);
			int size = ReadInt31();
			if (_pos >= _source.Length) throw new ImapException("Unable to parse server response.", ImapExceptionStatus.ParsingError);
			if (_source[_pos] != '}') throw new ImapException("Unable to parse server response.", ImapExceptionStatus.ParsingError);
			_pos++;
			// The size is checked only after the cursor has moved past '}', so "{}" and "{x}" fail
			// here or at the '}' test above.
			if (size < 0) throw new ImapException("Unable to parse server response.", ImapExceptionStatus.ParsingError);
			return size;
		}

		/// <summary>
		/// Takes characters up to the next space, '(', ')' or '{', or to the end of input, so
		/// "FLAGS(" gives "FLAGS". Quotes and other symbols inside an atom are kept as they are.
		/// </summary>
		public string ReadAtomString()
		{
			// next space?
			int end = _source.IndexOfAny(new char[] { ' ', ')', '{', '(' }, _pos);
			if (end < 0) end = _source.Length;
			string s = _source.Substring(_pos, end - _pos);
			_pos = end;
			return s;
		}
	}
}
