/*
 * Reads branding settings from a JSON file in a directory and validates the files it names. The
 * constructor parses the JSON once. The getters then look up a top-level property and check its
 * type and format. For file-valued properties they also open the named file relative to the same
 * directory and check its extension, encoding, or image format and size. Each file that passes is
 * recorded in a case-insensitive set that starts with the JSON file's own name, and GetFileNames
 * copies that set out. Failures surface as exceptions; null comes back only for optional
 * properties that are absent or normalize to null.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

internal sealed class BrandingSource
{
    private string _directory;
    private string _jsonFileName;
    private JObject _json;
    /// <summary>
    /// Case-insensitive, so a file referenced as "Logo.png" and again as "logo.PNG" is listed once.
    /// </summary>
    private HashSet<string> _fileNames;

    public BrandingSource(string directory, string jsonFileName)
    {
        if (directory == null)
        {
            throw new ArgumentNullException("directory");
        }

        if (jsonFileName == null)
        {
            throw new ArgumentNullException("jsonFileName");
        }

        _directory = directory;
        _jsonFileName = jsonFileName;
        _fileNames = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);

        string jsonPath = Path.Combine(_directory, _jsonFileName);
        _fileNames.Add(_jsonFileName);
        // Parsing happens here, so a missing JSON file or malformed JSON makes construction throw.
        _json = JObject.Parse(File.ReadAllText(jsonPath, Encoding.UTF8));
    }

    /// <summary>
    /// Names all files that have been accessed so far.
    /// </summary>
    public string[] GetFileNames()
    {
        // The order follows HashSet enumeration, not the order in which files were read.
        return new List<string>(_fileNames).ToArray();
    }

    private Exception CreateMissingPropertyException(string propertyName)
    {
        return new Exception(string.Format("The property {0} is missing in {1}.", propertyName, _jsonFileName));
    }

    public string GetString(string propertyName, bool required = true)
    {
        // Only top-level properties are looked up, and a missing name yields null here rather than
        // throwing.
        JToken token = _json[propertyName];

        if (token == null)
        {
            if (required)
            {
                throw CreateMissingPropertyException(propertyName);
            }

            return null;
        }

        // A present value of any other JSON type, such as a number, throws even when the property
        // is optional.
        if (token.Type != JTokenType.String)
        {
            throw new FormatException(string.Format("Invalid property value type (property {0}).", propertyName));
        }

        string value = TextNormalizer.Normalize(token.Value<string>());

        // The normalizer may turn the text into null. That counts as missing when required;
        // otherwise null is returned.
        if (value == null & required)
        {
            throw CreateMissingPropertyException(propertyName);
        }

        return value;
    }

    public string GetHtmlColorString(string propertyName, bool required = true)
    {
        string color = GetString(propertyName, required);

        // Accepts exactly '#' plus six hex digits in either case, e.g. "#1A2b3C". "#FFF" and
        // "1A2B3C" both throw.
        if (color != null && !Regex.IsMatch(color, "^#[0-9a-fA-F]{6}$", RegexOptions.None))
        {
            throw new FormatException(string.Format("Invalid HTML color (property {0}).", propertyName));
        }

        return color;
    }

    public Color? GetHtmlColor(string propertyName, bool required = true)
    {
        string color = GetHtmlColorString(propertyName, required);

        if (color == null)
        {
            return null;
        }

        // For "#FF8000" this yields R=255, G=128, B=0.
        return ColorTranslator.FromHtml(color);
    }

    public string GetTextFile(string propertyName, string extension, bool required = true)
    {
        string fileName = GetString(propertyName, required);

        if (fileName == null)
        {
            return null;
        }

        // Only the actual extension is lowercased, so callers must pass the expected one in
        // lowercase with its dot. For example, "About.HTML" gives ".html" and matches ".html".
        string actualExtension = Path.GetExtension(fileName).ToLowerInvariant();

        if (actualExtension != extension)
        {
            throw new Exception(string.Format("Invalid text file format. File name: {0}, Extension: {1}, Expected: {2}", fileName, actualExtension, extension));
        }

        using (var stream = new FileStream(Path.Combine(_directory, fileName), FileMode.Open, FileAccess.Read, FileShare.Read))
        {
            // The file must begin with the UTF-8 byte order mark EF BB BF. Files shorter than
            // three bytes fail too.
            byte[] bom = new BinaryReader(stream).ReadBytes(3);

            if (bom.Length < 3 || bom[0] != 0xEF || bom[1] != 0xBB || bom[2] != 0xBF)
            {
                throw new Exception(string.Format("Invalid text file encoding. File name: {0}, expected UTF-8 byte order mark", fileName));
            }

            // Recorded only after the encoding check, so a rejected file never appears in
            // GetFileNames.
            _fileNames.Add(fileName);

            // Rewinding lets StreamReader see the byte order mark, which it detects and leaves out
            // of the returned text.
            stream.Seek(0, SeekOrigin.Begin);
            return new StreamReader(stream, Encoding.UTF8).ReadToEnd();
        }
    }

    private void ValidateImage(string fileName, Image image, string extension, int? width, int? height)
    {
        // The name's extension is checked before the decoded format, so a misnamed file fails here
        // first.
        string actualExtension = Path.GetExtension(fileName).ToLowerInvariant();

        if (actualExtension != extension)
        {
            throw new Exception(string.Format("Invalid image format. File name: {0}, Extension: {1}, Expected: {2}", fileName, actualExtension, extension));
        }

        bool formatMatches;

        // Only these four extensions are supported; any other expected value is an argument error
        // rather than a file error.
        switch (extension)
        {
            case ".jpg":
                formatMatches = ImageFormat.Jpeg.Equals(image.RawFormat);
                break;
            case ".png":
                formatMatches = ImageFormat.Png.Equals(image.RawFormat);
                break;
            case ".gif":
                formatMatches = ImageFormat.Gif.Equals(image.RawFormat);
                break;
            case ".ico":
                formatMatches = ImageFormat.Icon.Equals(image.RawFormat);
                break;
            default:
                throw new ArgumentOutOfRangeException("extension");
        }

        if (!formatMatches)
        {
            throw new Exception(string.Format("Invalid image internal format. File name: {0}, Expected: {1}", fileName, extension));
        }

        // A null width or height skips that check, as for images with only a fixed height.
        if (width.HasValue && image.Width != width.Value)
        {
            throw new Exception(string.Format("Invalid image width. File name: {0}, Width: {1}, Expected: {2}", fileName, image.Width, width.Value));
        }

        if (height.HasValue && image.Height != height.Value)
        {
            throw new Exception(string.Format("Invalid image height. File name: {0}, Height: {1}, Expected: {2}", fileName, image.Height, height.Value));
        }
    }

    public Bitmap GetImage(string propertyName, string extension, int? width, int? height)
    {
        // Always required, so GetString throws for a missing name instead of returning null.
        string fileName = GetString(propertyName, true);

        if (fileName == null)
        {
            return null;
        }

        // Image.FromFile keeps the file open for as long as the bitmap lives. On success the
        // caller owns the bitmap and must dispose it.
        var bitmap = (Bitmap)Image.FromFile(Path.Combine(_directory, fileName));

        try
        {
            ValidateImage(fileName, bitmap, extension, width, height);
            _fileNames.Add(fileName);
        }
        catch
        {
            // On any validation failure the bitmap is released before the exception propagates, so
            // the caller never receives it.
            DisposeHelper.DisposeAndNull(ref bitmap);
            throw;
        }

        return bitmap;
    }

    internal byte[] GetImageBytes(string propertyName, string extension, int? width, int? height, bool required = true)
    {
        string fileName = GetString(propertyName, required);

        if (fileName == null)
        {
            return null;
        }

        // The raw bytes are returned unchanged. Decoding them from an in-memory copy only
        // validates them, and no image object outlives the call.
        byte[] bytes = File.ReadAllBytes(Path.Combine(_directory, fileName));

        using (Image image = Image.FromStream(new MemoryStream(bytes)))
        {
            ValidateImage(fileName, image, extension, width, height);
            _fileNames.Add(fileName);
        }

        return bytes;
    }
}
