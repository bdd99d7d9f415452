/*
 * The branding of the web access, the web client and the Outlook add-in: names, colours, images and
 * pages that replace the built-in ones. A value left null keeps the built-in one; a new instance
 * carries no branding.
 */
internal sealed class WebBranding2
{
	public string WebName { get; set; }

	public string OutlookAddinName { get; set; }

	public string OutlookAddinHelpUrl { get; set; }

	public string WebHelpUrl { get; set; }

	public string HighlightColor { get; set; }

	public string WebHeaderBackgroundColor { get; set; }

	public byte[] WebHeaderBackgroundImage { get; set; }

	public byte[] WebLoginHeaderImage { get; set; }

	public byte[] WatermarkImage { get; set; }

	public byte[] Favicon { get; set; }

	public byte[] FaviconPng { get; set; }

	public string WebRootHtml { get; set; }

	public string WebAboutHtml { get; set; }
}
