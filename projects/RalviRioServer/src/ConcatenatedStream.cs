using System;
using System.IO;

/// <summary>
/// Reads several streams one after the other as one stream of the given total length (the RPC-over-HTTP answer:
/// its intro followed by the response).
/// </summary>
internal sealed class ConcatenatedStream : Stream
{
	private readonly long _length;
	private readonly Stream[] _streams;
	private int _current;
	private long _position;

	public ConcatenatedStream(long length, Stream[] streams)
	{
		_length = length;
		_streams = streams ?? throw new ArgumentNullException(nameof(streams));
	}

	public override int Read(byte[] buffer, int offset, int count)
	{
		while (_current < _streams.Length)
		{
			int read = _streams[_current].Read(buffer, offset, count);
			if (read > 0)
			{
				_position += read;
				return read;
			}
			_current++;
		}
		return 0;
	}

	public override bool CanRead => true;

	public override bool CanSeek => false;

	public override bool CanWrite => false;

	public override long Length => _length;

	public override long Position
	{
		get { return _position; }
		set { throw new NotSupportedException(); }
	}

	public override void Flush()
	{
	}

	public override long Seek(long offset, SeekOrigin origin)
	{
		throw new NotSupportedException();
	}

	public override void SetLength(long value)
	{
		throw new NotSupportedException();
	}

	public override void Write(byte[] buffer, int offset, int count)
	{
		throw new NotSupportedException();
	}
}
