using System.Net;

/// <summary>
/// Text put into the HTML pages of web access: &lt;, &gt;, &amp;, quotes and non-ASCII characters as entities.
/// </summary>
internal static class HtmlEncoder
{
	public static string Encode(string value)
	{
		return WebUtility.HtmlEncode(value);
	}
}
