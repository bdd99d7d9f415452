using System.IO;
using System.Text;
using System.Web;

/// <summary>
///   Extracts the plain text of an HTML document for the search index: tags are dropped (script and style with
///   their content), block tags end a line, entities are decoded and runs of white space become one space.
///   The encoding is taken from a byte-order mark, else the one given, else UTF-8.
/// </summary>
internal static class PlainTextExtractor
{
	private static readonly string[] blockTags = { "br", "p", "div", "tr", "li", "h1", "h2", "h3", "h4", "h5", "h6", "table", "hr" };

	public static BinaryContent ExtractText(Stream stream, Encoding encoding)
	{
		string html;
		using (StreamReader reader = new StreamReader(stream, encoding ?? Encoding.UTF8, true))
		{
			html = reader.ReadToEnd();
		}

		StringBuilder text = new StringBuilder(html.Length);
		int pos = 0;
		while (pos < html.Length)
		{
			int tagStart = html.IndexOf('<', pos);
			if (tagStart == -1)
			{
				AppendText(text, html.Substring(pos));
				break;
			}
			AppendText(text, html.Substring(pos, tagStart - pos));

			if (string.CompareOrdinal(html, tagStart, "<!--", 0, 4) == 0)
			{
				int commentEnd = html.IndexOf("-->", tagStart + 4);
				pos = commentEnd == -1 ? html.Length : commentEnd + 3;
				continue;
			}

			int tagEnd = html.IndexOf('>', tagStart + 1);
			if (tagEnd == -1)
			{
				break;
			}
			string name = TagName(html, tagStart + 1, tagEnd);
			pos = tagEnd + 1;

			if (name == "script" || name == "style")
			{
				int close = html.IndexOf("</" + name, pos, System.StringComparison.OrdinalIgnoreCase);
				int closeEnd = close == -1 ? -1 : html.IndexOf('>', close);
				pos = closeEnd == -1 ? html.Length : closeEnd + 1;
			}
			else if (System.Array.IndexOf(blockTags, name) != -1)
			{
				TrimEndSpace(text);
				if (text.Length > 0 && text[text.Length - 1] != '\n')
				{
					text.Append('\n');
				}
			}
		}

		TrimEndSpace(text);
		return new BinaryContent(text.ToString());
	}

	private static string TagName(string html, int start, int end)
	{
		if (start < end && html[start] == '/')
		{
			start++;
		}
		int i = start;
		while (i < end && char.IsLetterOrDigit(html[i]))
		{
			i++;
		}
		return html.Substring(start, i - start).ToLowerInvariant();
	}

	private static void AppendText(StringBuilder text, string part)
	{
		foreach (char c in HttpUtility.HtmlDecode(part))
		{
			if (char.IsWhiteSpace(c))
			{
				if (text.Length > 0 && !char.IsWhiteSpace(text[text.Length - 1]))
				{
					text.Append(' ');
				}
			}
			else
			{
				text.Append(c);
			}
		}
	}

	private static void TrimEndSpace(StringBuilder text)
	{
		while (text.Length > 0 && text[text.Length - 1] == ' ')
		{
			text.Length--;
		}
	}
}
