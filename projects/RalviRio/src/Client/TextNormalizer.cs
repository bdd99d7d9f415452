using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

/// <summary>
/// Normalizes text the user or the registry gives.
/// </summary>
internal static class TextNormalizer
{
    /// <summary>
    /// The trimmed text, or null when it is null, empty or white space.
    /// </summary>
    public static string Normalize(string text)
    {
        if (text == null)
        {
            return null;
        }

        text = text.Trim();
        return text.Length == 0 ? null : text;
    }

    public static int? ToInt32(string text)
    {
        text = Normalize(text);
        if (text != null && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int value))
        {
            return value;
        }

        return null;
    }

    /// <summary>
    /// Splits at the separator, leaving out empty parts; the parts are trimmed.
    /// </summary>
    public static string[] SafeSplit(string text, char separator)
    {
        if (text == null)
        {
            return new string[0];
        }

        return text.Split(separator).Select(Normalize).Where(part => part != null).ToArray();
    }

    /// <summary>
    /// Joins the non-empty parts with the separator, with a space after it when asked.
    /// </summary>
    public static string SafeJoin(IEnumerable<string> parts, char separator, bool spaceAfterSeparator)
    {
        var normalized = (parts ?? Enumerable.Empty<string>()).Select(Normalize).Where(part => part != null);
        return string.Join(spaceAfterSeparator ? separator + " " : separator.ToString(), normalized);
    }

    /// <summary>
    /// The text as one cell of tab separated lines: tabs and line breaks become spaces.
    /// </summary>
    public static string FormatForClipboard(string text)
    {
        if (text == null)
        {
            return string.Empty;
        }

        return text.Replace("\r\n", " ").Replace('\r', ' ').Replace('\n', ' ').Replace('\t', ' ');
    }

    public static string WithMaxLength(string text, int maxLength)
    {
        if (text == null || text.Length <= maxLength)
        {
            return text;
        }

        return text.Substring(0, maxLength);
    }

    /// <summary>
    /// Replaces each {name} in the text by what the replacer gives for the name; unknown names (null) stay.
    /// </summary>
    public static string FormatWithNamedPlaceholders(string text, Func<string, string> replacer)
    {
        if (text == null)
        {
            return null;
        }

        var result = new StringBuilder();
        int pos = 0;
        while (pos < text.Length)
        {
            int open = text.IndexOf('{', pos);
            int close = open < 0 ? -1 : text.IndexOf('}', open + 1);
            if (open < 0 || close < 0)
            {
                result.Append(text, pos, text.Length - pos);
                break;
            }

            result.Append(text, pos, open - pos);
            string name = text.Substring(open + 1, close - open - 1);
            string value = replacer(name);
            result.Append(value ?? text.Substring(open, close - open + 1));
            pos = close + 1;
        }

        return result.ToString();
    }
}
