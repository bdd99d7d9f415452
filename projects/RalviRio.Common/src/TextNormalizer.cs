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
	/// The pattern with each {name} replaced by replacer(name); "{{" and "}}" stand for the braces themselves.
	/// </summary>
	public static string FormatWithNamedPlaceholders(string pattern, Func<string, string> replacer)
	{
		if (pattern == null)
			return null;
		var sb = new System.Text.StringBuilder(pattern.Length);
		for (int i = 0; i < pattern.Length; i++)
		{
			char c = pattern[i];
			if ((c == '{' || c == '}') && i + 1 < pattern.Length && pattern[i + 1] == c)
			{
				sb.Append(c);
				i++;
			}
			else if (c == '{')
			{
				int end = pattern.IndexOf('}', i + 1);
				if (end < 0)
					throw new FormatException("Unclosed placeholder in '" + pattern + "'.");
				sb.Append(replacer(pattern.Substring(i + 1, end - i - 1)));
				i = end;
			}
			else
			{
				sb.Append(c);
			}
		}
		return sb.ToString();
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
