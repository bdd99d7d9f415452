using System.IO;

/// <summary>
/// A stream of a mailbox connection (an EWS request's or response's body) that reports the bytes written and read
/// through it to the connection's monitor (none: nothing is reported).
/// </summary>
internal sealed class MonitoredStream : Stream
{
	private readonly Stream _inner;
	private readonly IConnectionMonitor _monitor;

	public MonitoredStream(Stream inner, IConnectionMonitor monitor)
	{
		_inner = inner;
		_monitor = monitor;
	}

	public override bool CanRead => _inner.CanRead;

	public override bool CanSeek => _inner.CanSeek;

	public override bool CanWrite => _inner.CanWrite;

	public override long Length => _inner.Length;

	public override long Position
	{
		get { return _inner.Position; }
		set { _inner.Position = value; }
	}

	public override void Flush()
	{
		_inner.Flush();
	}

	public override int Read(byte[] buffer, int offset, int count)
	{
		int read = _inner.Read(buffer, offset, count);
		_monitor?.BytesTransferred(0, read);
		return read;
	}

	public override void Write(byte[] buffer, int offset, int count)
	{
		_inner.Write(buffer, offset, count);
		_monitor?.BytesTransferred(count, 0);
	}

	public override long Seek(long offset, SeekOrigin origin)
	{
		return _inner.Seek(offset, origin);
	}

	public override void SetLength(long value)
	{
		_inner.SetLength(value);
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing)
			_inner.Dispose();
		base.Dispose(disposing);
	}
}
