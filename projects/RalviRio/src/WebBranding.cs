/*
 * Holds the look-and-feel settings for the web interface and Outlook add-in. Load reads them from
 * WebBranding.json and the files it references under a folder. Serialize and Deserialize move them
 * through a binary stream behind a signature, in a fixed field order. ComputeHash hashes that
 * serialized form, and WebVersion appends the first eight hash characters to the application
 * version, so a change to any serialized field gives a different version string.
 */
using System.IO;

internal sealed class WebBranding
{
    public string WebName { get; private set; }
    public string WebAboutHtml { get; private set; }
    public string WebRootHtml { get; private set; }
    /// <summary>
    /// The only property settable outside the class; changing it after WebVersion was first read
    /// does not change the cached version.
    /// </summary>
    public string WebHelpUrl { get; internal set; }
    public byte[] WebLoginHeaderImage { get; private set; }
    public string WebHeaderBackgroundColor { get; private set; }
    public byte[] WebHeaderBackgroundImage { get; private set; }
    public string OutlookAddinName { get; private set; }
    public string OutlookAddinHelpUrl { get; private set; }
    public byte[] WatermarkImage { get; private set; }
    public byte[] Favicon { get; private set; }
    public byte[] FaviconPng { get; private set; }
    public string HighlightColor { get; private set; }

    /// <summary>
    /// Cache for WebVersion; null until its first read.
    /// </summary>
    private string webVersion;

    #region Serialization

    // Upon any changes in the below sequence, make sure to bump the version in Signature

    private const string SerializingSignature = "WEBB3";

    public void Serialize(BinaryWriter writer)
    {
        SignatureHelper.WriteSignature(writer, SerializingSignature); // < bump

        BinaryWriterHelper.MSWriteString(writer, WebName);
        BinaryWriterHelper.MSWriteString(writer, WebAboutHtml);
        BinaryWriterHelper.MSWriteString(writer, WebRootHtml);
        BinaryWriterHelper.MSWriteString(writer, WebHelpUrl);
        BinaryWriterHelper.MSWriteBytes(writer, WebLoginHeaderImage);
        BinaryWriterHelper.MSWriteString(writer, WebHeaderBackgroundColor);
        BinaryWriterHelper.MSWriteBytes(writer, WebHeaderBackgroundImage);
        BinaryWriterHelper.MSWriteString(writer, OutlookAddinName);
        BinaryWriterHelper.MSWriteString(writer, OutlookAddinHelpUrl);
        BinaryWriterHelper.MSWriteBytes(writer, WatermarkImage);
        BinaryWriterHelper.MSWriteBytes(writer, Favicon);
        BinaryWriterHelper.MSWriteBytes(writer, FaviconPng);
        BinaryWriterHelper.MSWriteString(writer, HighlightColor);
    }

    static public WebBranding Deserialize(BinaryReader reader)
    {
        // Reads the signature before any field, as Serialize writes it first. Every read below
        // must stay in the same order and use the same string or byte helper as the matching
        // write.
        SignatureHelper.RequireSignature(reader, SerializingSignature);

        var branding = new WebBranding();
        branding.WebName = BinaryReaderHelper.MSReadString(reader);
        branding.WebAboutHtml = BinaryReaderHelper.MSReadString(reader);
        branding.WebRootHtml = BinaryReaderHelper.MSReadString(reader);
        branding.WebHelpUrl = BinaryReaderHelper.MSReadString(reader);
        branding.WebLoginHeaderImage = BinaryReaderHelper.MSReadBytes(reader);
        branding.WebHeaderBackgroundColor = BinaryReaderHelper.MSReadString(reader);
        branding.WebHeaderBackgroundImage = BinaryReaderHelper.MSReadBytes(reader);
        branding.OutlookAddinName = BinaryReaderHelper.MSReadString(reader);
        branding.OutlookAddinHelpUrl = BinaryReaderHelper.MSReadString(reader);
        branding.WatermarkImage = BinaryReaderHelper.MSReadBytes(reader);
        branding.Favicon = BinaryReaderHelper.MSReadBytes(reader);
        branding.FaviconPng = BinaryReaderHelper.MSReadBytes(reader);
        branding.HighlightColor = BinaryReaderHelper.MSReadString(reader);

        return branding;
    }

    #endregion

    public string ComputeHash()
    {
        using (var memoryStream = new RalviRio.Core.MSMemoryStream())
        {
            Serialize(new BinaryWriter(memoryStream));
            // Rewinds so the hash is computed over all serialized bytes, starting at the
            // signature.
            memoryStream.Seek(0, SeekOrigin.Begin);

            return StreamCopier.ComputeHash(memoryStream);
        }
    }

    public string WebVersion
    {
        get
        {
            // The outer check skips the lock once the value is cached; the inner one stops a
            // thread that waited on the lock from computing it again.
            if (webVersion == null)
            {
                lock (this)
                {
                    if (webVersion == null)
                    {
                        var version = RalviRio.Core.MSEnv.AppVersion;
                        // Example: AppVersion "5.2" and a hash starting "a1b2c3d4" give
                        // "5.2-a1b2c3d4"; the hash must have at least eight characters for
                        // Substring.
                        version += "-" + ComputeHash().Substring(0, 8);
                        webVersion = version;
                    }
                }
            }

            return webVersion;
        }
    }

    static public WebBranding Load(string path)
    {
        var branding = new WebBranding();
        var json = new BrandingSource(path, "WebBranding.json");

        branding.WebName = json.GetString("webName");
        branding.WebAboutHtml = json.GetTextFile("webAbout_html", ".html");
        // The calls with required: false cover the optional items (root HTML, both favicons,
        // highlight color); the others rely on the method's default for required.
        branding.WebRootHtml = json.GetTextFile("webRoot_html", ".html", required: false);
        branding.WebHelpUrl = json.GetString("webHelpUrl");
        // Each key name carries the expected size, and the same width and height are passed, here
        // 410 by 81.
        branding.WebLoginHeaderImage = json.GetImageBytes("webLoginHeaderImage_410x81_png", ".png", 410, 81);
        branding.WebHeaderBackgroundColor = json.GetHtmlColorString("webHeaderBackgroundColor");
        // Only the height, 36, is passed; width is null.
        branding.WebHeaderBackgroundImage = json.GetImageBytes("webHeaderBackgroundImage_autox36_png", ".png", width: null, 36);
        branding.OutlookAddinName = json.GetString("outlookAddinName");
        branding.OutlookAddinHelpUrl = json.GetString("outlookAddinHelpUrl");
        branding.WatermarkImage = json.GetImageBytes("watermarkImage_300x150_png", ".png", 300, 150);
        // Both width and height are null for the favicons.
        branding.Favicon = json.GetImageBytes("favicon_ico", ".ico", null, null, required: false);
        branding.FaviconPng = json.GetImageBytes("favicon_png", ".png", null, null, required: false);
        branding.HighlightColor = json.GetHtmlColorString("highlightColor", required: false);

        return branding;
    }
}
