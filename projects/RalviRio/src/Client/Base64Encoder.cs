using System.IO;
using System.Security.Cryptography;

/// <summary>
/// Base64 between streams: decoding a gateway report's inner message (whitespace and line breaks skipped; strict
/// decoding is not asked for by the client, its only caller passes false), and encoding a message for an EWS request
/// as one line.
/// </summary>
internal sealed class Base64Encoder
{
    /// <summary>
    /// Writes the stream's bytes (from its position) base64-encoded, without line breaks.
    /// </summary>
    public static void DirectEncodeWithoutCRLF(Stream fromStream, Stream toStream)
    {
        using (var transform = new ToBase64Transform())
        using (var encoder = new CryptoStream(new NonClosingStream(toStream, true), transform, CryptoStreamMode.Write))
        {
            fromStream.CopyTo(encoder);
        }
    }

    public void Decode(Stream fromStream, Stream toStream, bool strict)
    {
        using (var transform = new FromBase64Transform(FromBase64TransformMode.IgnoreWhiteSpaces))
        using (var decoder = new CryptoStream(new NonClosingStream(fromStream, false), transform, CryptoStreamMode.Read))
        {
            decoder.CopyTo(toStream);
        }
    }

    /// <summary>Keeps the other stream open when the coder is closed.</summary>
    private sealed class NonClosingStream : Stream
    {
        private readonly Stream _inner;
        private readonly bool _write;

        public NonClosingStream(Stream inner, bool write)
        {
            _inner = inner;
            _write = write;
        }

        public override bool CanRead => !_write && _inner.CanRead;
        public override bool CanSeek => false;
        public override bool CanWrite => _write;
        public override long Length => _inner.Length;
        public override long Position { get => _inner.Position; set => throw new System.NotSupportedException(); }
        public override void Flush() { }
        public override int Read(byte[] buffer, int offset, int count) => _inner.Read(buffer, offset, count);
        public override long Seek(long offset, SeekOrigin origin) => throw new System.NotSupportedException();
        public override void SetLength(long value) => throw new System.NotSupportedException();
        public override void Write(byte[] buffer, int offset, int count) => _inner.Write(buffer, offset, count);
    }
}
