using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

/// <summary>
/// Normalizes strings from requests, settings and files: blank means null, values are trimmed.
/// </summary>
public static class StringNormalizer
{
	/// <summary>
	/// The trimmed string, or null where it is null, empty or only white space.
	/// </summary>
	public static string Normalize(string s)
	{
		if (s == null)
			return null;
		s = s.Trim();
		return s.Length == 0 ? null : s;
	}

	public static void Normalize(ref string s)
	{
		s = Normalize(s);
	}

	public static bool Contains(string s, string value, StringComparison comparison)
	{
		if (s == null || value == null)
			return false;
		return s.IndexOf(value, comparison) >= 0;
	}

	/// <summary>
	/// The normalized items of a separated list (blank items left out); null where the list is null.
	/// </summary>
	public static string[] SafeSplit(string s, char separator)
	{
		return SafeSplit(s, separator, null);
	}

	/// <summary>
	/// The normalized items of a separated list (blank items left out); null where the list is null. An item in square
	/// brackets (SafeJoin's inBrackets) runs to the first separator after its first ']' and loses its brackets.
	/// An item the validator (if any) refuses throws ArgumentOutOfRangeException.
	/// </summary>
	public static string[] SafeSplit(string s, char separator, Func<string, bool> validator)
	{
		if (s == null)
			return null;
		var items = new List<string>();
		for (int start = 0; start <= s.Length; )
		{
			int from = start;
			while (from < s.Length && char.IsWhiteSpace(s[from]))
				from++;
			if (from < s.Length && s[from] == '[')
				from = Math.Max(from, s.IndexOf(']', from));
			int end = s.IndexOf(separator, from);
			if (end < 0)
				end = s.Length;
			string item = Normalize(s.Substring(start, end - start));
			start = end + 1;
			if (item != null && item[0] == '[' && item[item.Length - 1] == ']')
				item = Normalize(item.Substring(1, item.Length - 2));
			if (item == null)
				continue;
			if (validator != null && !validator(item))
				throw new ArgumentOutOfRangeException(nameof(s), item, "The list holds an invalid item.");
			items.Add(item);
		}
		return items.ToArray();
	}

	/// <summary>
	/// Joins the non-blank items with the separator; inBrackets puts an item that holds the separator (or starts with
	/// '[') in square brackets, so that SafeSplit gives it back whole.
	/// </summary>
	public static string SafeJoin(string[] items, char separator, bool inBrackets = false)
	{
		if (items == null)
			return string.Empty;
		var sb = new StringBuilder();
		foreach (string item in items)
		{
			string s = Normalize(item);
			if (s == null)
				continue;
			if (sb.Length > 0)
				sb.Append(separator);
			if (inBrackets && (s.IndexOf(separator) >= 0 || s[0] == '['))
				sb.Append('[').Append(s).Append(']');
			else
				sb.Append(s);
		}
		return sb.ToString();
	}

	public static int? ToInt32(this string s)
	{
		int value;
		s = Normalize(s);
		if (s != null && int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
			return value;
		return null;
	}

	public static long? ToInt64(string s)
	{
		long value;
		s = Normalize(s);
		if (s != null && long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
			return value;
		return null;
	}

	/// <summary>
	/// The lines of a text, each normalized, blank lines left out.
	/// </summary>
	public static string[] ReadAllLines(string text)
	{
		var lines = new List<string>();
		if (text == null)
			return lines.ToArray();
		using (var reader = new StringReader(text))
		{
			string line;
			while ((line = reader.ReadLine()) != null)
			{
				line = Normalize(line);
				if (line != null)
					lines.Add(line);
			}
		}
		return lines.ToArray();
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

	/// <summary>
	/// The text with %NAME% replaced by the environment variables' values; null stays null.
	/// </summary>
	public static string ExpandEnvironmentVariables(string s)
	{
		return s == null ? null : Environment.ExpandEnvironmentVariables(s);
	}
}
