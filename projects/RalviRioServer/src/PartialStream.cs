using System;
using System.IO;

/// <summary>
/// A range of a source stream that is copied to the output.
/// </summary>
internal sealed class PartialStream
{
	private readonly Stream _input;
	private readonly long _offset;
	private readonly long _length;

	/// <summary>
	/// Number of bytes to copy.
	/// </summary>
	public long Length
	{
		get
		{
			return _length;
		}
	}

	/// <summary>
	/// Initializes a new instance of PartialStream.
	/// </summary>
	/// <param name="stream">Source stream.</param>
	/// <param name="offset">Offset from the current position.</param>
	/// <param name="length">Maximum length.</param>
	public PartialStream(Stream stream, long offset, long length)
	{
		if (stream == null)
		{
			throw new ArgumentNullException("stream");
		}
		if (offset < 0)
		{
			throw new ArgumentOutOfRangeException("offset");
		}
		if (length < 0)
		{
			throw new ArgumentOutOfRangeException("length");
		}
		if (!stream.CanSeek)
		{
			throw new InvalidOperationException("Stream is not seekable.");
		}
		if (!stream.CanRead)
		{
			throw new InvalidOperationException("Stream is not readable.");
		}

		_input = stream;

		if (offset >= stream.Length)
		{
			// Nothing to copy.
			_offset = stream.Length;
			_length = 0;
			return;
		}

		_offset = stream.Position + offset;
		_length = Math.Max(0, Math.Min(stream.Length - _offset, length));
	}

	/// <summary>
	/// Copies the range to the output stream.
	/// </summary>
	/// <param name="output">Output stream.</param>
	public void WriteTo(Stream output)
	{
		if (output == null)
		{
			throw new ArgumentNullException("output");
		}

		if (_input.Position != _offset)
		{
			_input.Seek(_offset, SeekOrigin.Begin);
		}

		byte[] buffer = new byte[4096];
		long written = 0;
		while (written < _length)
		{
			int count = (int)Math.Min(buffer.Length, _length - written);
			if (count != _input.Read(buffer, 0, count))
			{
				throw new CommandException(LogSeverity.Error, "Insufficient data in the source stream.");
			}
			output.Write(buffer, 0, count);
			written += buffer.Length;
		}
	}
}
