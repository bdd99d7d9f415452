using System.Net;
using System.Text.RegularExpressions;

/// <summary>
/// Text for the client's HTML views (message inspector, reports): encoded, and plain text turned into HTML with its
/// line breaks and, when asked, its web addresses as links (opened through a script function when one is named).
/// </summary>
internal static class HtmlHelper
{
	private static readonly Regex Url = new Regex(@"\bhttps?://[^\s<>""]+", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

	public static string Encode(string value)
	{
		return WebUtility.HtmlEncode(value ?? string.Empty);
	}

	public static string ConvertPlainTextToHtml(string text, bool linkify, string linkHandlerFunction)
	{
		string html = Encode(text);
		if (linkify)
		{
			html = Url.Replace(html, m =>
			{
				string url = m.Value;
				return linkHandlerFunction == null
					? "<a href=\"" + url + "\">" + url + "</a>"
					: "<a href=\"" + url + "\" onclick=\"" + linkHandlerFunction + "('" + url.Replace("'", "\\'") + "'); return false;\">" + url + "</a>";
			});
		}
		return html.Replace("\r\n", "\n").Replace("\r", "\n").Replace("\n", "<br />");
	}

	public static string ConvertPlainTextToHtmlPage(string text, bool linkify)
	{
		return "<!DOCTYPE html><html><head><meta charset=\"utf-8\" /></head><body style=\"font-family: Segoe UI, sans-serif; font-size: 9pt\">"
			+ ConvertPlainTextToHtml(text, linkify, null) + "</body></html>";
	}
}
