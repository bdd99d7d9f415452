/*
 * Turns one IMAP server response line into a tree of entries. Parse wraps the text in an
 * ImapParser, and the private constructor walks it token by token, adding atoms, quoted strings,
 * NIL as null, literals as byte arrays taken from the response, and a nested ImapNode for each
 * parenthesised group. Callers then read entries by index, either as raw objects or as strings
 * decoded with the node's encoding and, on request, MIME-decoded.
 */
using System.Collections;
using System.Text;
using Rebex.IO;
using Rebex.Mime;

namespace Rebex.Net
{
	internal class ImapNode
	{
		/// <summary>
		/// Entries in the order they appear: string for atoms and quoted strings, byte[] for
		/// literals, null for NIL, and ImapNode for nested groups.
		/// </summary>
		readonly ArrayList _nodes;
		readonly System.Text.Encoding _encoding;

		public int Count { get { return _nodes.Count; } }

		/// <summary>
		/// Gets n-th node in the list.
		/// </summary>
		public object GetNode(int n)
		{
			return _nodes[n];
		}

		public string GetStringNode(int n)
		{
			// Null entries and nested groups both come back as null here, because ToString
			// converts only strings and byte arrays.
			return ToString(_nodes[n], _encoding);
		}

		public string GetStringNode(int n, bool decode)
		{
			string value = GetStringNode(n);
			if (decode && value != null)
			{
				// MIME encoded-words are decoded only when asked for, so callers that need the raw
				// wire text pass false or use the one-argument overload.
				value = MimeHeader.DecodeMimeHeader(value);
			}
			return value;
		}

		public static string ToString(object node, System.Text.Encoding encoding)
		{
			string s = node as string;
			if (s != null) return s;

			byte[] bytes = node as byte[];
			// Literal payloads stay as bytes in the tree and become text only here, using
			// whichever encoding the caller passes.
			if (bytes != null) return encoding.GetString(bytes, 0, bytes.Length);

			return null;
		}

		/// <summary>
		/// Parses the reponse.
		/// </summary>
		public static ImapNode Parse(string source, ImapResponse response, System.Text.Encoding encoding)
		{
			return new ImapNode(new ImapParser(source), response, false, encoding);
		}

		/// <summary>
		/// With group true the parser must stand on '(' and the constructor consumes input up to
		/// and including the matching ')'; the top-level call with group false reads to the end of
		/// the input.
		/// </summary>
		ImapNode(ImapParser parser, ImapResponse response, bool group, System.Text.Encoding encoding)
		{
			if (group)
			{
				if (parser.Current != '(') throw new ImapException("Unable to parse server response.", ImapExceptionStatus.ParsingError);
				parser.Next();
			}
			parser.SkipSpaces();
			_nodes = new ArrayList();
			_encoding = encoding;
			while (!parser.EOF)
			{
				// A ')' closes the current group and returns to the enclosing constructor, which
				// carries on after it; a ')' at top level has no group to close and is rejected.
				switch (parser.Current)
				{
					// the end of group?
					case ')': if (!group) throw new ImapException("Unable to parse server response.", ImapExceptionStatus.ParsingError); parser.Next(); return;

					// The recursive constructor consumes the whole nested group, closing ')'
					// included, so scanning here resumes just past it.
					case '(':
						// nested group
						ImapNode n = new ImapNode(parser, response, true, _encoding);
						_nodes.Add(n);
						break;

					// "{n}" announces n bytes that are not part of the source string; ReadLiteral
					// only reads the count, and the bytes themselves come from the response
					// object.
					case '{':
						// literal
						int size = parser.ReadLiteral();
						byte[] literal = response.GetLiteral(size);
						_nodes.Add(literal);
						break;

					case '"':
						// quoted string
						string quotedString = parser.ReadQuotedString();
						_nodes.Add(quotedString);
						break;

					// Any other character starts an atom that runs to the next space or bracket.
					// The comparison with "NIL" ignores case, so any casing of it
					// becomes a null entry.
					default:
						// atom string
						string atomString = parser.ReadAtomString();
						// is a NIL?
						if (string.Compare(atomString, "NIL", System.StringComparison.OrdinalIgnoreCase) == 0)
						{
							_nodes.Add(null);
						}
						else
						{
							_nodes.Add(atomString);
						}
						break;
				}
				parser.SkipSpaces();
			}
			// Reaching the end of input inside a group means its ')' never came, so "(A B" fails
			// here.
			if (group) throw new ImapException("Unable to parse server response.", ImapExceptionStatus.ParsingError);
		}
	}
}
