using System;

/// <summary>
/// The name some parts give StringNormalizer, with ExpandEnvironmentVariables.
/// </summary>
public static class StringHelper
{
	public static string Normalize(string s)
	{
		return StringNormalizer.Normalize(s);
	}

	public static string[] SafeSplit(string s, char separator)
	{
		return StringNormalizer.SafeSplit(s, separator);
	}

	public static string SafeJoin(string[] items, char separator, bool inBrackets)
	{
		return StringNormalizer.SafeJoin(items, separator, inBrackets);
	}

	public static string[] ReadAllLines(string text)
	{
		return StringNormalizer.ReadAllLines(text);
	}

	/// <summary>
	/// The text with %NAME% replaced by the environment variables' values; null stays null.
	/// </summary>
	public static string ExpandEnvironmentVariables(string s)
	{
		return s == null ? null : Environment.ExpandEnvironmentVariables(s);
	}
}
