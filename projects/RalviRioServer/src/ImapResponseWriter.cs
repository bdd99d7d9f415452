/*
 * Writes server responses to the session stream as CRLF-terminated lines. When session._connlog
 * exists, each line is also copied there. Write builds tagged OK, BAD or NO lines and untagged "*"
 * lines. WriteUnsolicited sends a ResponseBuilder whose PartialStream nodes become IMAP literals,
 * a "{n}" line followed by the raw bytes. RequestContinuation sends "+" lines. SetStream replaces
 * the stream and the writer, so all later output goes to the new stream.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;

internal sealed class ImapResponseWriter
{
    private ImapSession _session;

    private Stream _stream;

    private StreamWriter _writer;

    private readonly System.Text.Encoding _encoding;

    public ImapResponseWriter(ImapSession session, Stream stream, System.Text.Encoding encoding)
    {
        _session = session;
        _encoding = encoding;
        SetStream(stream);
    }

    public void SetStream(Stream stream)
    {
        _stream = stream;
        _writer = new StreamWriter(_stream, _encoding);
        // IMAP lines end in CRLF whatever the platform's default line ending is.
        _writer.NewLine = "\r\n";
        // AutoFlush is needed because literal bytes are written straight to BaseStream. Text still
        // buffered in the writer would otherwise arrive after those bytes.
        _writer.AutoFlush = true;
    }

    private void WriteLine(string line)
    {
        // The line is logged before the write is attempted, so it is logged even when the write
        // fails.
        _session.LogDebug("Response: {0}", line);
        try
        {
            _writer.WriteLine(line);
            if (_session._connlog != null)
            {
                _session._connlog.WriteLine(line);
            }
        }
        catch (IOException e)
        {
            // A connection aborted by the peer drops the line silently. Any other I/O error is
            // rethrown to the caller.
            if ((e.InnerException as SocketException)?.SocketErrorCode == SocketError.ConnectionAborted)
            {
                return;
            }
            else
            {
                throw;
            }
        }
    }

    public void Write(Rebex.Net.ImapResponseCode code, string tag, string value)
    {
        if (value == null)
        {
            throw new ArgumentNullException("value");
        }

        StringBuilder sb = new StringBuilder();
        if (tag != null)
        {
            // Only the Server code is untagged. For example, Write(Ok, "A1", "done") gives "A1 OK
            // done" and Write(Server, null, "BYE") gives "* BYE", while a mismatch in either
            // direction throws.
            if (code == Rebex.Net.ImapResponseCode.Server)
            {
                throw new InvalidOperationException("Tag specified for unsolicited response.");
            }

            sb.Append(tag);
            sb.Append(' ');
        }
        else if (code != Rebex.Net.ImapResponseCode.Server)
        {
            throw new InvalidOperationException("Tag not specified for unsolicited response.");
        }

        switch (code)
        {
            case Rebex.Net.ImapResponseCode.Server:
                sb.Append("*");
                break;

            case Rebex.Net.ImapResponseCode.Ok:
                sb.Append("OK");
                break;

            case Rebex.Net.ImapResponseCode.Bad:
                sb.Append("BAD");
                break;

            case Rebex.Net.ImapResponseCode.No:
                sb.Append("NO");
                break;

            default:
                throw new ArgumentOutOfRangeException("code", "Invalid code.");
        }

        sb.Append(' ');
        sb.Append(value);
        WriteLine(sb.ToString());
    }

    public void Write(Rebex.Net.ImapResponseCode code, string tag, string format, params object[] args)
    {
        // The invariant culture keeps numbers in protocol text independent of the server's locale.
        string value = string.Format(System.Globalization.CultureInfo.InvariantCulture, format, args);
        Write(code, tag, value);
    }

    public void WriteUnsolicited(ResponseBuilder response)
    {
        if (response == null)
        {
            throw new ArgumentNullException("response");
        }

        StringBuilder sb = new StringBuilder();

        sb.Append("* ");
        // Nodes are joined exactly as their ToString yields them, and no separators are added
        // here.
        foreach (object node in response)
        {
            PartialStream literal = node as PartialStream;
            if (literal == null)
            {
                sb.Append(node.ToString());
            }
            else
            {
                // For a literal, the text so far is sent ending in "{n}", then the n raw bytes
                // follow. For example, "1 FETCH (BODY[] ", a 5-byte stream and ")" produce the
                // line "* 1 FETCH (BODY[] {5}", 5 bytes, then ")".
                sb.Append('{');
                sb.Append(literal.Length);
                sb.Append('}');

                WriteLine(sb.ToString());
                if (_session._connlog != null)
                {
                    // The literal is copied into memory once, so the log and the client receive
                    // the same bytes.
                    using (MemoryStream ms = new MemoryStream())
                    {
                        literal.WriteTo(ms);

                        byte[] data = ms.ToArray();
                        _session._connlog.Write(data, 0, data.Length);

                        ms.Seek(0, SeekOrigin.Begin);
                        ms.WriteTo(_writer.BaseStream);
                    }
                }
                else
                {
                    literal.WriteTo(_writer.BaseStream);
                }

                // Resets the builder so that the text after the literal starts a fresh line.
                sb.Length = 0;
            }
        }

        // Removes a trailing space left by the last node before the final line is sent.
        if (sb.Length > 0 && sb[sb.Length - 1] == ' ')
        {
            sb.Length--;
        }

        WriteLine(sb.ToString());
    }

    /// <summary>
    /// Sends "+" alone, or "+ " plus the trimmed data, so "  ready " becomes "+ ready". The line
    /// bypasses WriteLine, so it gets no debug log and no ConnectionAborted handling.
    /// </summary>
    internal void RequestContinuation(string continuationRequestData = null)
    {
        string logText;
        logText = "+";
        if (!String.IsNullOrEmpty(continuationRequestData))
        {
            logText += (" " + continuationRequestData.TrimStart(System.Array.Empty<char>())).TrimEnd(System.Array.Empty<char>());
        }

        // This is an exception, not in WriteLine
        _writer.WriteLine(logText);
        if (_session._connlog != null)
        {
            _session._connlog.WriteLine(logText);
        }
    }
}
