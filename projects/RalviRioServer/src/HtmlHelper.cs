using System;
using System.Globalization;
using System.IO;
using System.Web;

/// <summary>
/// HTML rendering helper for the page template system.
/// </summary>
internal sealed class HtmlHelper {
    private HttpRequestContext context;

    private TextWriter _writer;

    public HtmlHelper(HttpRequestContext context, TextWriter writer) {
        if (context == null) {
            throw new ArgumentNullException("context");
        }

        if (writer == null) {
            throw new ArgumentNullException("writer");
        }

        this.context = context;
        this._writer = writer;
    }

    /// <summary>
    /// Gets the output stream to write to.
    /// </summary>
    public TextWriter Writer {
        get {
            return _writer;
        }
    }

    /// <summary>
    /// Encodes a string so that it can be displayed in an HTML page.
    /// </summary>
    /// <param name="value">
    /// The string to encode.
    /// </param>
    /// <returns>
    /// The encoded value.
    /// </returns>
    public static string Encode(string value) {
        if (String.IsNullOrEmpty(value)) {
            return String.Empty;
        }

        return HtmlEncoder.Encode(value);
    }

    /// <summary>
    /// Encodes a string so that it can be displayed in an HTML page.
    /// </summary>
    /// <param name="value">
    /// The string to encode.
    /// </param>
    /// <returns>
    /// The encoded value.
    /// </returns>
    public static string Encode(object value) {
        if (value == null) {
            return String.Empty;
        }

        IHtmlString valueAsHtmlString = value as IHtmlString;

        if (valueAsHtmlString != null) {
            return valueAsHtmlString.ToHtmlString();
        }

        return HtmlEncoder.Encode(
            Convert.ToString(
                value,
                CultureInfo.CurrentCulture));
    }

    /// <summary>
    /// Wraps a string to allow inserting an unencoded (raw) value into the
    /// output stream.
    /// </summary>
    /// <param name="value">
    /// The string to wrap.
    /// </param>
    /// <returns>
    /// The wrapped value.
    /// </returns>
    public IHtmlString Raw(string value) {
        return new HtmlString(value);
    }
}
