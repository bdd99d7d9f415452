/*
 * Text content handed out by the mail model and the content filters: a message body (plain text or
 * HTML) or the text extracted from an attachment for the search index. It is held as text, read
 * through a TextReader, and disposed by its owner. The client calls it HtmlDocument, the server's mail
 * model CoreStream.
 */
using System;
using System.IO;
using System.Text;

public sealed class BinaryContent : IDisposable
{
    private StringBuilder _text;

    public BinaryContent(string text)
    {
        _text = new StringBuilder(text ?? string.Empty);
    }

    public BinaryContent(TextReader reader) : this(reader.ReadToEnd())
    {
    }

    /// <summary>
    /// Reads the stream from its current position to the end in the given encoding.
    /// </summary>
    public BinaryContent(Stream stream, Encoding encoding) : this(new StreamReader(stream, encoding, false).ReadToEnd())
    {
    }

    /// <summary>
    /// The content a writer produces.
    /// </summary>
    public static BinaryContent CreateFromTextReader(Action<TextWriter> write)
    {
        using (var writer = new StringWriter())
        {
            write(writer);
            return new BinaryContent(writer.ToString());
        }
    }

    /// <summary>
    /// Number of characters.
    /// </summary>
    public long Length
    {
        get { return Text.Length; }
    }

    public TextReader OpenRead()
    {
        return new StringReader(Text.ToString());
    }

    public TextReader GetTextReader()
    {
        return OpenRead();
    }

    /// <summary>
    /// The content is always text here, so it can always be read as such.
    /// </summary>
    public bool SupportsTextReader()
    {
        return _text != null;
    }

    public BinaryContent CreateUtf8TextCoreStream()
    {
        return new BinaryContent(Text.ToString());
    }

    public void Append(BinaryContent other)
    {
        if (other != null)
        {
            Text.Append(other.Text.ToString());
        }
    }

    public override string ToString()
    {
        return Text.ToString();
    }

    public void Dispose()
    {
        _text = null;
    }

    private StringBuilder Text
    {
        get
        {
            if (_text == null)
            {
                throw new ObjectDisposedException(nameof(BinaryContent));
            }
            return _text;
        }
    }
}
