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
	/// The normalized items of a separated list (blank items left out); null where the list is null.
	/// An item the validator (if any) refuses throws ArgumentOutOfRangeException.
	/// </summary>
	public static string[] SafeSplit(string s, char separator, Func<string, bool> validator)
	{
		if (s == null)
			return null;
		var items = new List<string>();
		foreach (string part in s.Split(separator))
		{
			string item = Normalize(part);
			if (item == null)
				continue;
			if (validator != null && !validator(item))
				throw new ArgumentOutOfRangeException(nameof(s), item, "The list holds an invalid item.");
			items.Add(item);
		}
		return items.ToArray();
	}

	/// <summary>
	/// Joins the non-blank items with the separator; inBrackets puts each item in square brackets.
	/// </summary>
	public static string SafeJoin(string[] items, char separator, bool inBrackets)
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
			if (inBrackets)
				sb.Append('[').Append(s).Append(']');
			else
				sb.Append(s);
		}
		return sb.ToString();
	}

	public static int? ToInt32(string s)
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
}
