using System;
using System.Collections.Generic;
using System.Text;
using RalviRio.Common.Types;

namespace RalviRio.Common.Search
{
	/// <summary>
	///   Parses the search text a user types: terms split at white space; "-" in front excludes a term;
	///   "field:" in front (one of the given fields) limits it to that field; "a phrase" in quotes;
	///   "word*" starts with, "*word" ends with, "*word*" contains; "(a b c)" is an or-list whose text is parsed
	///   again (withinOrList) where a bare OR between its terms is skipped.
	/// </summary>
	public sealed class SearchHighlighter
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

		/// <summary>
		///   The fields a search text can name ("from:word").
		/// </summary>
		private static readonly string[] QueryFields = new string[] { "subject", "from", "to", "cc", "bcc", "bcontent", "acontent" };

		/// <summary>
		///   Marks the start and the end of a highlighted part in the text HighspeedSimpleHighlight gives.
		/// </summary>
		public const char HighlightStart = '\u0001';
		public const char HighlightEnd = '\u0002';

		// the texts to highlight in a result list, by field ("subject", "from", "to")
		private readonly List<KeyValuePair<string, string>> highlights = new List<KeyValuePair<string, string>>();

		/// <summary>
		///   What a search shows highlighted in its result list: the words it searched for (excluded ones not), in the
		///   field a word names, else in the subject (criteria.QuerySubject) and sender/recipients (QueryFromToCcBcc);
		///   the From and To texts in the sender and recipients.
		/// </summary>
		public static SearchHighlighter HighlighterParse(MessageSearchCriteria criteria)
		{
			SearchHighlighter result = Parse(criteria.Query, QueryFields);
			foreach (TextualQueryTerm term in result.terms)
			{
				IEnumerable<TextualQueryTerm> words = term.Type == TextualQueryTermType.OrList ? Parse(term.Text, QueryFields, true).terms : new List<TextualQueryTerm> { term };
				foreach (TextualQueryTerm word in words)
				{
					if (term.Exclude || word.Exclude)
					{
						continue;
					}
					if (word.Field != null)
					{
						result.highlights.Add(new KeyValuePair<string, string>(word.Field, word.Text));
						continue;
					}
					if (criteria.QuerySubject)
					{
						result.highlights.Add(new KeyValuePair<string, string>("subject", word.Text));
					}
					if (criteria.QueryFromToCcBcc)
					{
						result.highlights.Add(new KeyValuePair<string, string>("from", word.Text));
						result.highlights.Add(new KeyValuePair<string, string>("to", word.Text));
					}
				}
			}
			foreach (TextualQueryTerm word in Parse(criteria.From, QueryFields).terms)
			{
				if (!word.Exclude)
				{
					result.highlights.Add(new KeyValuePair<string, string>("from", word.Text));
				}
			}
			foreach (TextualQueryTerm word in Parse(criteria.To, QueryFields).terms)
			{
				if (!word.Exclude)
				{
					result.highlights.Add(new KeyValuePair<string, string>("to", word.Text));
				}
			}
			return result;
		}

		/// <summary>
		///   The text with each place that holds a highlighted word of the field (ignoring case) between HighlightStart
		///   and HighlightEnd; whether there was one.
		/// </summary>
		public bool HighspeedSimpleHighlight(string field, string text, out string highlighted)
		{
			highlighted = text;
			if (string.IsNullOrEmpty(text))
			{
				return false;
			}
			bool[] marked = new bool[text.Length];
			bool any = false;
			foreach (KeyValuePair<string, string> highlight in highlights)
			{
				if (highlight.Key != field || highlight.Value.Length == 0)
				{
					continue;
				}
				int at = text.IndexOf(highlight.Value, StringComparison.OrdinalIgnoreCase);
				while (at != -1)
				{
					for (int i = at; i < at + highlight.Value.Length; i++)
					{
						marked[i] = true;
					}
					any = true;
					at = text.IndexOf(highlight.Value, at + highlight.Value.Length, StringComparison.OrdinalIgnoreCase);
				}
			}
			if (!any)
			{
				return false;
			}
			var sb = new StringBuilder(text.Length + 8);
			for (int i = 0; i < text.Length; i++)
			{
				if (marked[i] && (i == 0 || !marked[i - 1]))
				{
					sb.Append(HighlightStart);
				}
				sb.Append(text[i]);
				if (marked[i] && (i == text.Length - 1 || !marked[i + 1]))
				{
					sb.Append(HighlightEnd);
				}
			}
			highlighted = sb.ToString();
			return true;
		}

		/// <summary>
		///   The text HTML-encoded, each highlighted place (as HighspeedSimpleHighlight finds them) in a mark element,
		///   for web access's result list; whether there was one.
		/// </summary>
		public bool HighspeedHtmlHighlight(string field, string text, out string html)
		{
			bool any = HighspeedSimpleHighlight(field, text, out string highlighted);
			html = System.Net.WebUtility.HtmlEncode(highlighted ?? string.Empty)
				.Replace(HighlightStart.ToString(), "<mark>")
				.Replace(HighlightEnd.ToString(), "</mark>");
			return any;
		}

		/// <summary>
		///   What a retention policy's search text may not hold (a policy's query is matched as plain words).
		/// </summary>
		[Flags]
		public enum QueryValidationFlags
		{
			None = 0,
			/// <summary>A word without letters or digits, which the index leaves out.</summary>
			ContainsIgnoredTerm = 0x1,
			ContainsExclusions = 0x2,
			ContainsFields = 0x4,
			ContainsPhraseWithWildcards = 0x8,
			ContainsTermWithMultiCharWildcards = 0x10,
			/// <summary>A quote without its closing quote.</summary>
			ContainsOpenPhrase = 0x20,
			ContainsOrList = 0x40,
			ContainsOrListWithExclusion = 0x80,
			/// <summary>An or-list holding a field or an excluded word.</summary>
			ContainsOrListWithInclusion = 0x100,
			ContainsOrListWithinOrList = 0x200,
			ContainsOrListOnAField = 0x400,
			/// <summary>An opening parenthesis without its closing one.</summary>
			ContainsOpenOrList = 0x800,
		}

		/// <summary>
		///   What of QueryValidationFlags the search text holds; None for a text a retention policy can use.
		/// </summary>
		public static QueryValidationFlags ValidateQueryStringForRetentionPolicies(string query)
		{
			QueryValidationFlags result = QueryValidationFlags.None;
			if (string.IsNullOrWhiteSpace(query))
			{
				return result;
			}
			int quotes = 0;
			int depth = 0;
			for (int i = 0; i < query.Length; i++)
			{
				char c = query[i];
				if (c == '"')
				{
					quotes++;
				}
				else if (c == '(' && quotes % 2 == 0)
				{
					if (depth > 0)
					{
						result |= QueryValidationFlags.ContainsOrListWithinOrList;
					}
					if (i > 0 && query[i - 1] == ':')
					{
						result |= QueryValidationFlags.ContainsOrListOnAField;
					}
					depth++;
				}
				else if (c == ')' && quotes % 2 == 0 && depth > 0)
				{
					depth--;
				}
			}
			if (quotes % 2 != 0)
			{
				result |= QueryValidationFlags.ContainsOpenPhrase;
			}
			if (depth > 0)
			{
				result |= QueryValidationFlags.ContainsOpenOrList;
			}
			foreach (TextualQueryTerm term in Parse(query, QueryFields).terms)
			{
				if (term.Type == TextualQueryTermType.OrList)
				{
					result |= term.Exclude ? QueryValidationFlags.ContainsOrListWithExclusion : QueryValidationFlags.ContainsOrList;
					foreach (TextualQueryTerm word in Parse(term.Text, QueryFields, true).terms)
					{
						if (word.Exclude || word.Field != null)
						{
							result |= QueryValidationFlags.ContainsOrListWithInclusion;
						}
					}
					continue;
				}
				if (term.Exclude)
				{
					result |= QueryValidationFlags.ContainsExclusions;
				}
				if (term.Field != null)
				{
					result |= QueryValidationFlags.ContainsFields;
				}
				if (term.Type == TextualQueryTermType.Phrase)
				{
					if (term.Text.IndexOfAny(new[] { '*', '?' }) != -1)
					{
						result |= QueryValidationFlags.ContainsPhraseWithWildcards;
					}
				}
				else if (term.Type != TextualQueryTermType.SingleTerm || term.Text.IndexOf('*') != -1)
				{
					result |= QueryValidationFlags.ContainsTermWithMultiCharWildcards;
				}
				bool letterOrDigit = false;
				foreach (char c in term.Text)
				{
					letterOrDigit |= char.IsLetterOrDigit(c);
				}
				if (!letterOrDigit)
				{
					result |= QueryValidationFlags.ContainsIgnoredTerm;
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
