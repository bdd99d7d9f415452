using System;

/// <summary>
/// The client's name for StringNormalizer, with the few text helpers of the client's own.
/// </summary>
public static class TextNormalizer
{
	public static string Normalize(string s)
	{
		return StringNormalizer.Normalize(s);
	}

	public static void Normalize(ref string s)
	{
		StringNormalizer.Normalize(ref s);
	}

	public static string[] SafeSplit(string s, char separator)
	{
		return StringNormalizer.SafeSplit(s, separator);
	}

	public static string[] SafeSplit(string s, char separator, Func<string, bool> validator)
	{
		return StringNormalizer.SafeSplit(s, separator, validator);
	}

	public static string SafeJoin(string[] items, char separator, bool inBrackets = false)
	{
		return StringNormalizer.SafeJoin(items, separator, inBrackets);
	}

	public static int? ToInt32(string s)
	{
		return StringNormalizer.ToInt32(s);
	}

	/// <summary>
	/// The text cut to at most maxLength characters.
	/// </summary>
	public static string WithMaxLength(string s, int maxLength)
	{
		if (s == null || s.Length <= maxLength)
			return s;
		return s.Substring(0, maxLength);
	}

	/// <summary>
	/// The text as one cell of tab-separated clipboard data: tabs and line breaks become spaces.
	/// </summary>
	public static string FormatForClipboard(string s)
	{
		if (s == null)
			return string.Empty;
		return s.Replace("\r\n", " ").Replace('\r', ' ').Replace('\n', ' ').Replace('\t', ' ');
	}
}
