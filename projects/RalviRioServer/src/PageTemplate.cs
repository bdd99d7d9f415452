/*
 * Renders a generated page template into an in-memory buffer, gzip-compressed when the request
 * asks for it, and sends that buffer as a 200 text/html response. Execute(context) sets _html only
 * while the abstract Execute runs, and WriteLiteral and Write both go through _html.Writer, so
 * they work only inside that window. Write HTML-encodes its value, while WriteLiteral writes it
 * unchanged.
 */
using System.IO;
using System.IO.Compression;
using System.Text;

using RalviRio.Core;

#pragma warning disable 114

/// <summary>
/// Page template rendering implementation.
/// </summary>
internal abstract class TemplatePage : WriteHelper {
    private HandlerBase _handler;

    /// <summary>
    /// Executes the (auto-generated) code of the template.
    /// </summary>
    public abstract void Execute();

    public void WriteLiteral(object value) {
        if (value == null) {
            return;
        }

        _html.Writer.Write(value);
    }

    public void Write(object value) {
        if (value == null) {
            return;
        }

        // Goes through HtmlHelper.Encode, so IHtmlString values such as those from Html.Raw are
        // written as is, and all others are converted with the current culture and then encoded.
        _html.Writer.Write(HtmlHelper.Encode(value));
    }

    /// <summary>
    /// Gets the HTML helper for rendering.
    /// </summary>
    public HtmlHelper Html {
        get {
            return _html;
        }
    }

    protected HtmlHelper _html;

    public void Execute(HttpRequestContext context) {
        using (var stream = new MSMemoryStream()) {
            bool useGZip = context.RequestGZip;
            Stream storage;

            if (useGZip)
            {
                storage = new GZipStream(stream, CompressionMode.Compress, leaveOpen: true);
            }
            else
            {
                storage = stream;
            }

            var writer = new StreamWriter(storage, Encoding.UTF8);
            _html = new HtmlHelper(context, writer);
            try {
                Execute();
            }
            finally {
                // Cleared even when the template throws, so write calls made after rendering find
                // no helper.
                _html = null;
            }

            // Flushing first pushes the writer's buffered characters into the gzip stream before
            // that stream is closed.
            writer.Flush();

            if (useGZip) {
                // Disposing the GZipStream writes the final compressed block, and leaveOpen keeps
                // the memory stream open for reading.
                storage.Dispose();
            }

            // Rewinds so that WriteResponse reads the body from its first byte.
            stream.Seek(0, SeekOrigin.Begin);

            if (useGZip)
            {
                context.SetResponseGZip();
            }

            context.WriteResponse(200, "text/html", stream);
        }
    }

    public HandlerBase Handler {
        get {
            return _handler;
        }
        set {
            _handler = value;
        }
    }
}

/// <summary>
/// Page template rendering implementation for models.
/// </summary>
internal abstract class ModelTemplatePage<TModel> : TemplatePage where TModel : class {
    private TModel _model;

    public TModel Model {
        get {
            return _model;
        }
        set {
            _model = value;
        }
    }
}
