using System;
using System.IO;

/// <summary>
/// Reads one record of a file: the next <c>length</c> bytes of the base stream from its position when created (the
/// recovery record store's encrypted entries). The base stream stays open and belongs to the caller.
/// </summary>
internal sealed class SegmentStream : Stream
{
	private readonly Stream baseStream;
	private readonly long start;
	private readonly long length;

	public SegmentStream(Stream baseStream, long length)
	{
		if (baseStream == null)
		{
			throw new ArgumentNullException("baseStream");
		}
		this.baseStream = baseStream;
		this.start = baseStream.Position;
		this.length = length;
	}

	public override bool CanRead => true;

	public override bool CanSeek => false;

	public override bool CanWrite => false;

	public override long Length => length;

	public override long Position
	{
		get { return baseStream.Position - start; }
		set { throw new NotSupportedException(); }
	}

	public override int Read(byte[] buffer, int offset, int count)
	{
		long left = length - Position;
		if (left <= 0)
		{
			return 0;
		}
		return baseStream.Read(buffer, offset, (int)Math.Min(count, left));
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
