/*
 * Holds client branding values and builds them from a branding directory. Load opens
 * ClientBranding.json there through BrandingSource and reads each property in a fixed order. It
 * also hands back the names of the JSON file and every asset file that passed validation. Any
 * missing required entry or invalid file throws out of Load, so a returned instance has every
 * required value set. The optional app settings may stay null, which AppSettingsComplete reports.
 */
using System.Drawing;
using System.Security.Cryptography;

/// <summary>
/// Provides access to client branding loaded from a branding directory.
/// </summary>
internal sealed class ClientBranding
{
    public string ClientName { get; set; }
    public string GatewayName { get; set; }
    public string HelpUrl { get; set; }
    public Bitmap LoginHeaderImage { get; set; }
    public Color? HeaderBackgroundColor { get; set; }
    public Bitmap HeaderLeftImage { get; set; }
    public Bitmap HeaderRightImage { get; set; }
    public string AboutHtml { get; set; }
    public Bitmap WatermarkImage { get; set; }
    public Color? HighlightColor { get; set; }
    public byte[] AppColorImage { get; set; }
    public byte[] AppOutlineImage { get; set; }
    public string AppPublisherName { get; set; }
    public string AppPrivacyUrl { get; set; }
    public string AppTermsOfUseUrl { get; set; }

	/// <summary>
	/// True if the branding configuration contains both app images, the publisher name,
	/// the privacy, terms of use and help URLs.
	/// Otherwise returns false.
	/// </summary>
	public bool AppSettingsComplete
	{
		get
		{
            // A null array makes the ?. comparison false, so a missing or empty image fails just
            // like a blank string.
            if (AppColorImage?.Length > 0 &&
                AppOutlineImage?.Length > 0 &&
                !string.IsNullOrWhiteSpace(AppPublisherName) &&
                !string.IsNullOrWhiteSpace(AppPrivacyUrl) &&
                !string.IsNullOrWhiteSpace(AppTermsOfUseUrl) &&
                !string.IsNullOrWhiteSpace(HelpUrl))
            {
                return true;
            }

            return false;
		}
	}

    /// <summary>
	/// Loads the branding; fileNames names all files that have been accessed.
	/// </summary>
	/// <param name="path"></param>
	/// <param name="fileNames"></param>
	/// <returns></returns>
	static public ClientBranding Load(string path, out string[] fileNames)
    {
        var branding = new ClientBranding();
        // The getters below run in turn; the first missing required entry or invalid file throws
        // and ends Load with nothing returned.
        var json = new BrandingSource(path, "ClientBranding.json");

        branding.ClientName = json.GetString("clientName");
        branding.GatewayName = json.GetString("gatewayName", required: false);
        branding.HelpUrl = json.GetString("helpUrl");
        // The property name carries the required size: this image must be a PNG of exactly 410 by
        // 81 pixels.
        branding.LoginHeaderImage = json.GetImage("loginHeaderImage_410x81_png", ".png", 410, 81);
        branding.HeaderBackgroundColor = json.GetHtmlColor("headerBackgroundColor");
        // "autox95" maps to a null width, so any width is accepted but the height must be 95.
        branding.HeaderLeftImage = json.GetImage("headerLeftImage_autox95_png", ".png", width: null, height: 95);
        branding.HeaderRightImage = json.GetImage("headerRightImage_autox95_png", ".png", width: null, height: 95);
        branding.AboutHtml = json.GetTextFile("about_html", ".html");
        branding.WatermarkImage = json.GetImage("watermarkImage_300x150_png", ".png", 300, 150);
        branding.HighlightColor = json.GetHtmlColor("highlightColor", required: false);
        // The optional app images come back as raw PNG bytes rather than bitmaps, and they stay
        // null when absent.
        branding.AppColorImage = json.GetImageBytes("appColorImage_192x192_png", ".png", 192, 192, required: false);
        branding.AppOutlineImage = json.GetImageBytes("appOutlineImage_32x32_png", ".png", 32, 32, required: false);
        branding.AppPublisherName = json.GetString("appPublisherName", required: false);
        branding.AppPrivacyUrl = json.GetString("appPrivacyUrl", required: false);
        branding.AppTermsOfUseUrl = json.GetString("appTermsOfUseUrl", required: false);

        // Taken last so that it includes ClientBranding.json and every asset that passed
        // validation above.
        fileNames = json.GetFileNames();

        return branding;
    }
}
