using System;
using System.IO;
using System.Text;

using MimeKit;
using MimeKit.Encodings;
using MimeKit.IO;
using MimeKit.IO.Filters;

using RalviRio.Core;

/// <summary>
/// Splits a message into the tree of MIME entities the archive stores: each entity with its header text, a leaf with
/// its content as it stands in the message (still transfer-encoded), a multipart with its parts and a message/rfc822
/// part with the embedded message as its one child. The content is copied, so the stream may be closed afterwards.
/// </summary>
internal sealed class MimeParser
{
    public EmailValidator Parse(Stream stream, bool bufferStream)
    {
        if (stream == null)
        {
            throw new ArgumentNullException(nameof(stream));
        }

        var parser = new MimeKit.MimeParser(stream, MimeFormat.Entity, false);
        return Convert(parser.ParseEntity());
    }

    private static EmailValidator Convert(MimeEntity entity)
    {
        var result = new EmailValidator();
        using (var header = new MemoryStream())
        {
            entity.Headers.WriteTo(header);
            string text = Encoding.UTF8.GetString(header.ToArray());
            // the header's lines, without the blank line that ends it
            if (text.EndsWith("\r\n\r\n", StringComparison.Ordinal))
            {
                text = text.Substring(0, text.Length - 2);
            }
            else if (text.EndsWith("\n\n", StringComparison.Ordinal))
            {
                text = text.Substring(0, text.Length - 1);
            }
            result.HeaderString = text;
        }

        if (entity is Multipart multipart)
        {
            foreach (MimeEntity part in multipart)
            {
                result.ChildEntities.Add(Convert(part));
            }
        }
        else if (entity is MessagePart messagePart)
        {
            if (messagePart.Message != null)
            {
                using (var message = new MemoryStream())
                {
                    messagePart.Message.WriteTo(message);
                    message.Seek(0, SeekOrigin.Begin);
                    result.ChildEntities.Add(Convert(new MimeKit.MimeParser(message, MimeFormat.Entity, false).ParseEntity()));
                }
            }
        }
        else if (entity is MimePart part && part.Content != null)
        {
            var data = new MSMemoryStream();
            part.Content.Stream.Seek(0, SeekOrigin.Begin);
            part.Content.Stream.CopyTo(data);
            // the hash of the content as stored: the archive stores equal contents once (single instance) and checks
            // what it reads back against it
            result.ContentHash = StreamHelper.ComputeHash(data);
            data.Seek(0, SeekOrigin.Begin);
            result.Data = data;
            result.ContentIsDecoded = false;
        }
        return result;
    }
}

/// <summary>
/// Writes the tree of MIME entities (as MimeParser makes it and the archive stores it) back as a message: each entity's
/// header, a blank line, then its content, or for a multipart its parts between the boundary lines its Content-Type names.
/// Content kept decoded is transfer-encoded again as its header says.
/// </summary>
internal sealed class MimeBuilder
{
    public void Build(Stream output, EmailValidator mimeEntity, bool useCrlfEverywhere)
    {
        Build(output, mimeEntity, useCrlfEverywhere, null);
    }

    public void Build(Stream output, EmailValidator mimeEntity, bool useCrlfEverywhere, string introductionHeader)
    {
        if (output == null)
        {
            throw new ArgumentNullException(nameof(output));
        }
        if (mimeEntity == null)
        {
            throw new ArgumentNullException(nameof(mimeEntity));
        }

        if (!string.IsNullOrEmpty(introductionHeader))
        {
            WriteText(output, EndWithNewLine(introductionHeader), useCrlfEverywhere);
        }
        WriteEntity(output, mimeEntity, useCrlfEverywhere);
        output.Flush();
    }

    private static void WriteEntity(Stream output, EmailValidator entity, bool useCrlfEverywhere)
    {
        WriteText(output, EndWithNewLine(entity.HeaderString ?? string.Empty) + "\r\n", useCrlfEverywhere);

        if (entity.ContentTypeIsMultipart)
        {
            string boundary = GetBoundary(entity);
            foreach (EmailValidator child in entity.ChildEntities)
            {
                WriteText(output, "--" + boundary + "\r\n", useCrlfEverywhere);
                WriteEntity(output, child, useCrlfEverywhere);
                WriteText(output, "\r\n", useCrlfEverywhere);
            }
            WriteText(output, "--" + boundary + "--\r\n", useCrlfEverywhere);
        }
        else if (entity.ChildEntities.Count > 0)
        {
            WriteEntity(output, entity.ChildEntities[0], useCrlfEverywhere);
        }
        else if (entity.Data != null)
        {
            entity.Data.Seek(0, SeekOrigin.Begin);
            System.Net.Mime.TransferEncoding encoding = entity.ContentTransferEncoding;
            if (entity.ContentIsDecoded && (encoding == System.Net.Mime.TransferEncoding.Base64 || encoding == System.Net.Mime.TransferEncoding.QuotedPrintable))
            {
                using (var filtered = new FilteredStream(output))
                {
                    IMimeEncoder encoder = encoding == System.Net.Mime.TransferEncoding.Base64 ? (IMimeEncoder)new Base64Encoder() : new QuotedPrintableEncoder();
                    filtered.Add(new EncoderFilter(encoder));
                    entity.Data.CopyTo(filtered);
                    filtered.Flush();
                }
            }
            else
            {
                entity.Data.CopyTo(output);
            }
        }
    }

    private static string GetBoundary(EmailValidator entity)
    {
        string value = entity.GetRawFieldValue("Content-Type");
        if (value != null && ContentType.TryParse(value, out ContentType contentType) && !string.IsNullOrEmpty(contentType.Boundary))
        {
            return contentType.Boundary;
        }
        throw new FormatException("The multipart entity names no boundary.");
    }

    private static string EndWithNewLine(string text)
    {
        return text.Length == 0 || text.EndsWith("\n", StringComparison.Ordinal) ? text : text + "\r\n";
    }

    private static void WriteText(Stream output, string text, bool useCrlfEverywhere)
    {
        if (useCrlfEverywhere)
        {
            text = text.Replace("\r\n", "\n").Replace("\n", "\r\n");
        }
        byte[] bytes = Encoding.UTF8.GetBytes(text);
        output.Write(bytes, 0, bytes.Length);
    }
}
