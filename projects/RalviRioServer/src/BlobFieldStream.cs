/*
 * Exposes one blob field of the current Firebird reader row as a forward-only, read-only stream.
 * The length is read once when the stream is built, and each Read fetches the next slice by its
 * absolute offset, so the reader must stay open on the same row while the stream is in use.
 */
using FirebirdSql.Data.FirebirdClient;
using System;
using System.IO;

internal sealed class BlobFieldStream : Stream
{
	private FbDataReader _reader;
	private int _fieldIndex;
	private long _length;
	private long _position;

	public BlobFieldStream(FbDataReader reader, int fieldIndex)
	{
		_reader = reader;
		_fieldIndex = fieldIndex;
		// GetBytes with a null buffer returns the field's total length without copying any data.
		_length = reader.GetBytes(_fieldIndex, 0, null, 0, 0);
		_position = 0;
	}

	#region Methoden, die aus der Basisklasse überschrieben werden

	public override int Read(byte[] buffer, int offset, int count)
	{
		if (_position == _length)
		{
			return 0;
		}

		if (count == 0)
		{
			return 0;
		}

		// Clamps the request to the bytes that remain: with length 100, position 90 and count 50,
		// only 10 bytes are requested.
		if (count > (_length - _position))
		{
			count = (int)(_length - _position);
		}

		int readCount = (int)_reader.GetBytes(_fieldIndex, _position, buffer, offset, count);

		_position += readCount;

		return readCount;
	}

	public override bool CanRead
	{
		get { return true; }
	}

	public override bool CanSeek
	{
		get { return false; }
	}

	public override bool CanWrite
	{
		get { return false; }
	}

	public override void Flush()
	{
	}

	public override long Length
	{
		get { return _length; }
	}

	public override long Position
	{
		get
		{
			return _position;
		}
		set
		{
			throw new NotSupportedException();
		}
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
	#endregion
}
