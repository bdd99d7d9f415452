using System.Collections.Generic;
using System.Text;

namespace RalviRio.Common.Search
{
	/// <summary>
	///   Parses the search text a user types: terms split at white space; "-" in front excludes a term;
	///   "field:" in front (one of the given fields) limits it to that field; "a phrase" in quotes;
	///   "word*" starts with, "*word" ends with, "*word*" contains; "(a b c)" is an or-list whose text is parsed
	///   again (withinOrList) where a bare OR between its terms is skipped.
	/// </summary>
	internal sealed class SearchHighlighter
	{
		private readonly List<TextualQueryTerm> terms = new List<TextualQueryTerm>();

		private SearchHighlighter()
		{
		}

		public List<TextualQueryTerm> Terms
		{
			get { return terms; }
		}

		public static SearchHighlighter Parse(string query, string[] fields, bool withinOrList = false)
		{
			SearchHighlighter result = new SearchHighlighter();
			if (query == null)
			{
				return result;
			}

			int pos = 0;
			while (pos < query.Length)
			{
				if (char.IsWhiteSpace(query[pos]))
				{
					pos++;
					continue;
				}

				bool exclude = false;
				if (query[pos] == '-' && pos + 1 < query.Length && !char.IsWhiteSpace(query[pos + 1]))
				{
					exclude = true;
					pos++;
				}

				string field = null;
				int colon = IndexOfFieldEnd(query, pos);
				if (colon > pos)
				{
					string name = query.Substring(pos, colon - pos).ToLowerInvariant();
					if (System.Array.IndexOf(fields, name) != -1)
					{
						field = name;
						pos = colon + 1;
					}
				}

				if (pos < query.Length && query[pos] == '"')
				{
					int end = query.IndexOf('"', pos + 1);
					if (end == -1)
					{
						end = query.Length;
					}
					string phrase = query.Substring(pos + 1, end - pos - 1).Trim();
					pos = end + 1;
					if (phrase.Length > 0)
					{
						result.terms.Add(new TextualQueryTerm(field, phrase, TextualQueryTermType.Phrase, exclude));
					}
					continue;
				}

				if (pos < query.Length && query[pos] == '(' && !withinOrList && field == null)
				{
					int end = query.IndexOf(')', pos + 1);
					if (end == -1)
					{
						end = query.Length;
					}
					string list = query.Substring(pos + 1, end - pos - 1).Trim();
					pos = end + 1;
					if (list.Length > 0)
					{
						result.terms.Add(new TextualQueryTerm(null, list, TextualQueryTermType.OrList, exclude));
					}
					continue;
				}

				int start = pos;
				while (pos < query.Length && !char.IsWhiteSpace(query[pos]))
				{
					pos++;
				}
				string word = query.Substring(start, pos - start);

				if (withinOrList && !exclude && field == null && word == "OR")
				{
					continue;
				}

				TextualQueryTermType type = TextualQueryTermType.SingleTerm;
				bool starFirst = word.StartsWith("*");
				bool starLast = word.Length > 1 && word.EndsWith("*");
				word = word.Trim('*');
				if (starFirst && starLast)
				{
					type = TextualQueryTermType.SingleTermContains;
				}
				else if (starFirst)
				{
					type = TextualQueryTermType.SingleTermEndsWith;
				}
				else if (starLast)
				{
					type = TextualQueryTermType.SingleTermStartsWith;
				}

				if (word.Length > 0)
				{
					result.terms.Add(new TextualQueryTerm(field, word, type, exclude));
				}
			}

			return result;
		}

		private static int IndexOfFieldEnd(string query, int pos)
		{
			int i = pos;
			while (i < query.Length && char.IsLetter(query[i]))
			{
				i++;
			}
			return i < query.Length && query[i] == ':' ? i : -1;
		}
	}
}
