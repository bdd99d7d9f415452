namespace RalviRio.Common.Search
{
	/// <summary>
	///   One term of a search text as SearchHighlighter parses it: an optional field ("from:"), the text without
	///   its quotes and stars, how the text matches, and whether the term excludes ("-word").
	/// </summary>
	public sealed class TextualQueryTerm
	{
		public TextualQueryTerm(string field, string text, TextualQueryTermType type, bool exclude)
		{
			Field = field;
			Text = text;
			Type = type;
			Exclude = exclude;
		}

		public string Field { get; private set; }

		public string Text { get; private set; }

		public TextualQueryTermType Type { get; private set; }

		public bool Exclude { get; private set; }
	}
}
