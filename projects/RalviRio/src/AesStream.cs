using System;
using System.IO;
using System.Security.Cryptography;

/// <summary>
/// Crypto stream using AES encryption.
/// </summary>
internal sealed class AesStream : Stream
{
	private Stream _innerStream;
	private CryptoStreamMode _mode;
	private ICryptoTransform _aesTransform;
	private System.Security.Cryptography.CryptoStream _aesStream;

	private Aes _aesToDispose;

	/// <summary>
	/// Initializes a new instance of the <see cref="AesStream"/> class.
	/// </summary>
	/// <param name="innerStream">The stream to wrap.</param>
	/// <param name="key">The key for encryption.</param>
	/// <param name="iv">The initial vector.</param>
	/// <param name="mode">The mode of the stream.</param>
	/// <param name="aes">The AES object to use.</param>
	/// <exception cref="ArgumentNullException">Thrown when innerStream or key or iv are null.</exception>
	/// <exception cref="ArgumentOutOfRangeException">key or IV have the wrong length.</exception>
	public AesStream(Stream innerStream, byte[] key, byte[] iv,
		CryptoStreamMode mode, Aes aes = null)
	{
		if (innerStream == null)
			throw new ArgumentNullException("innerStream");

		if (key == null)
			throw new ArgumentNullException("key");

		if (key.Length != 32)
			throw new ArgumentOutOfRangeException("key");

		if (iv == null)
			throw new ArgumentNullException("iv");

		if (iv.Length != 16)
			throw new ArgumentOutOfRangeException("iv");

		if (aes == null)
		{
			aes = Aes.Create();
			_aesToDispose = aes;
		}

		_innerStream = innerStream;
		_mode = mode;

		if (mode == CryptoStreamMode.Write)
		{
			_aesTransform = aes.CreateEncryptor(key, iv);
		}
		else
		{
			_aesTransform = aes.CreateDecryptor(key, iv);
		}

		_aesStream = new System.Security.Cryptography.CryptoStream(
			_innerStream, _aesTransform, _mode);
	}

	/// <summary>
	/// Releases the resources used by the stream.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		if (disposing)
		{
			//Flushes the final block and disposes the stream
			try
			{
				DisposeHelper.DisposeAndNull(ref _aesStream);
			}
			catch
			{
				if (_mode == CryptoStreamMode.Write)
				{
					throw;
				}
			}
			DisposeHelper.DisposeAndNull(ref _aesTransform);
			DisposeHelper.DisposeAndNull(ref _aesToDispose);
			DisposeHelper.DisposeAndNull(ref _innerStream);
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// Generate a new key that suits the AES implementation in .net
	/// </summary>
	/// <returns>A new key that can be used as parameter for the constructor of this class.</returns>
	public static byte[] GenerateKey()
	{
		var key = new byte[32];
		new RNGCryptoServiceProvider().GetBytes(key);
		return key;
	}

	/// <summary>
	/// Generate a new IV that suits the AES implementation in .net.
	/// </summary>
	/// <returns>A new IV than can be used as parameter for the constructor of this class.</returns>
	public static byte[] GenerateIV()
	{
		var iv = new byte[16];
		new RNGCryptoServiceProvider().GetBytes(iv);
		return iv;
	}

	/// <summary>
	/// Gets a value indicating whether the stream supports reading.
	/// </summary>
	public override bool CanRead
	{
		get { return _aesStream.CanRead; }
	}

	/// <summary>
	/// Gets a value indicating whether the current stream supports seeking.
	/// </summary>
	public override bool CanSeek
	{
		get { return _aesStream.CanSeek; }
	}

	/// <summary>
	/// Gets a value indicating whether the stream supports writing.
	/// </summary>
	public override bool CanWrite
	{
		get { return _aesStream.CanWrite; }
	}

	/// <summary>
	/// When overridden in a derived class, clears all buffers for
	/// this stream and causes any buffered data to be written to the underlying device.
	/// </summary>
	public override void Flush()
	{
		_aesStream.Flush();
	}

	/// <summary>
	/// Finishes writing the current stream
	/// using the current state of the buffer and then updates the underlying data source or repository
	/// with the current state,
	/// without closing the stream.
	/// </summary>
	public void FlushFinalBlock()
	{
		_aesStream.FlushFinalBlock();
	}

	/// <summary>
	/// When overridden in a derived class, gets the length in bytes of the stream.
	/// </summary>
	public override long Length
	{
		get { return _aesStream.Length; }
	}

	/// <summary>
	/// When overridden in a derived class, gets or sets the position within the current stream.
	/// </summary>
	public override long Position
	{
		get
		{
			return _aesStream.Position;
		}
		set
		{
			_aesStream.Position = value;
		}
	}

	/// <summary>
	/// When overridden in a derived class, reads a sequence of bytes from the current stream and
	/// advances the position within the stream by the number of bytes read.
	/// </summary>
	/// <param name="buffer">An array of bytes. When this method returns,
	/// the buffer contains the specified byte array with the values
	/// between offset and (offset + count - 1) replaced by the bytes
	/// read from the current source.</param>
	/// <param name="offset">The zero-based byte offset in buffer
	/// at which to begin storing the data read from the current stream.</param>
	/// <param name="count">The maximum number of bytes to be read from the current stream.</param>
	/// <returns>The total number of bytes read into the buffer.</returns>
	public override int Read(byte[] buffer, int offset, int count)
	{
		return _aesStream.Read(buffer, offset, count);
	}

	/// <summary>
	/// When overridden in a derived class, sets the position within the current stream.
	/// </summary>
	/// <param name="offset">A byte offset relative to the origin parameter.</param>
	/// <param name="origin">A value of type SeekOrigin indicating the reference
	/// point used to obtain the new position.</param>
	/// <returns>The new position within the current stream.</returns>
	public override long Seek(long offset, SeekOrigin origin)
	{
		return _aesStream.Seek(offset, origin);
	}

	/// <summary>
	/// When overridden in a derived class, sets the length of the current stream.
	/// </summary>
	/// <param name="value">The desired length of the current stream in bytes.</param>
	public override void SetLength(long value)
	{
		_aesStream.SetLength(value);
	}

	/// <summary>
	/// When overridden in a derived class, writes a sequence of bytes to the current stream
	/// and advances the current position within this stream by the number of bytes written.
	/// </summary>
	/// <param name="buffer">An array of bytes. This method copies count bytes from buffer
	/// to the current stream.</param>
	/// <param name="offset">The zero-based byte offset in buffer at which to
	/// begin copying bytes to the current stream.</param>
	/// <param name="count">The number of bytes to be written to the current stream.</param>
	public override void Write(byte[] buffer, int offset, int count)
	{
		_aesStream.Write(buffer, offset, count);
	}
}
