/*
 * Wraps a seekable inner stream as an encrypted one. The inner stream holds a 16-byte header
 * (4-byte magic, then the 8-byte plain length) followed by fixed-size sectors, each encrypted with
 * XTS under two AES-256 keys taken from a SHA-512 of the caller's key. XtsStreamSettings supplies
 * the sector size. Reads and writes go through one cached plaintext sector: loading another sector
 * first writes back the cached one if it is dirty. Flush or Dispose write the cached sector and,
 * when the length changed, the header.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// How an XtsStream lays out its data: the size of the sectors (data units) encrypted one by one.
/// </summary>
public sealed class XtsStreamSettings
{
	public XtsStreamSettings(int sectorSize)
	{
		// The size must split into whole 16-byte AES blocks: 0 and 24 (24 % 16 = 8) are rejected,
		// while 512 passes.
		if (sectorSize < 16 || sectorSize % 16 != 0)
			throw new ArgumentOutOfRangeException(nameof(sectorSize));
		SectorSize = sectorSize;
	}

	public int SectorSize { get; }
}

/// <summary>
/// A seekable stream encrypted with XTS-AES-256 (IEEE 1619) on the inner stream: a header ("XTS1", the plain length),
/// then the sectors, each encrypted with its number as the tweak. The two AES keys are the SHA-512 of the given key.
/// Written data goes to the inner stream by whole sectors (the current sector and the header on Flush/Dispose).
/// </summary>
public sealed class XtsStream : Stream
{
	private const int HeaderSize = 16;
	private static readonly byte[] Magic = Encoding.ASCII.GetBytes("XTS1");

	private readonly Stream _inner;
	private readonly int _sectorSize;
	private readonly ICryptoTransform _encrypt1;
	private readonly ICryptoTransform _decrypt1;
	private readonly ICryptoTransform _encrypt2;
	private readonly byte[] _sector;
	/// <summary>
	/// -1 means no sector is cached. Indexes come from a non-negative position, so the first
	/// LoadSector call never matches and always loads.
	/// </summary>
	private long _sectorIndex = -1;
	private bool _sectorDirty;
	private long _length;
	private long _position;
	private bool _lengthDirty;

	public XtsStream(Stream inner, byte[] key, XtsStreamSettings settings)
	{
		if (inner == null)
			throw new ArgumentNullException(nameof(inner));
		if (key == null)
			throw new ArgumentNullException(nameof(key));
		_inner = inner;
		_sectorSize = settings.SectorSize;
		_sector = new byte[_sectorSize];

		byte[] keys;
		using (var sha = SHA512.Create())
			keys = sha.ComputeHash(key);
		// The 64-byte digest splits into key1 (bytes 0-31, the data key) and key2 (bytes 32-63,
		// the tweak key).
		byte[] key1 = new byte[32], key2 = new byte[32];
		Buffer.BlockCopy(keys, 0, key1, 0, 32);
		Buffer.BlockCopy(keys, 32, key2, 0, 32);
		_encrypt1 = CreateAes(key1).CreateEncryptor();
		_decrypt1 = CreateAes(key1).CreateDecryptor();
		_encrypt2 = CreateAes(key2).CreateEncryptor();

		// An inner stream holding at least a header is opened as existing data: the magic must
		// match, and bytes 4-11 give the plain length. A shorter inner stream is accepted only if
		// writable, and its header is first written on Flush.
		if (_inner.Length >= HeaderSize)
		{
			byte[] header = new byte[HeaderSize];
			_inner.Position = 0;
			ReadFully(_inner, header, HeaderSize);
			for (int i = 0; i < Magic.Length; i++)
				if (header[i] != Magic[i])
					throw new CryptographicException("The stream is not an XTS stream.");
			_length = BitConverter.ToInt64(header, 4);
		}
		else if (_inner.CanWrite)
		{
			_lengthDirty = true;
		}
		else
		{
			throw new CryptographicException("The stream is not an XTS stream.");
		}
	}

	public override bool CanRead => _inner.CanRead;

	public override bool CanSeek => true;

	public override bool CanWrite => _inner.CanWrite;

	public override long Length => _length;

	public override long Position
	{
		get { return _position; }
		set
		{
			if (value < 0)
				throw new ArgumentOutOfRangeException(nameof(value));
			_position = value;
		}
	}

	public override long Seek(long offset, SeekOrigin origin)
	{
		switch (origin)
		{
			case SeekOrigin.Begin: Position = offset; break;
			case SeekOrigin.Current: Position = _position + offset; break;
			// SeekOrigin.End and any other value count from the plain length, not from the inner
			// stream's length.
			default: Position = _length + offset; break;
		}
		return _position;
	}

	public override int Read(byte[] buffer, int offset, int count)
	{
		int total = 0;
		while (count > 0 && _position < _length)
		{
			LoadSector(_position / _sectorSize);
			int inSector = (int)(_position % _sectorSize);
			// n is capped by the request, the rest of the sector and the plain length. Example:
			// 512-byte sectors, position 1000, length 1100, count 500 gives inSector 488 and n =
			// min(500, 24, 100) = 24.
			int n = (int)Math.Min(Math.Min(count, _sectorSize - inSector), _length - _position);
			Buffer.BlockCopy(_sector, inSector, buffer, offset, n);
			offset += n;
			count -= n;
			total += n;
			_position += n;
		}
		return total;
	}

	public override void Write(byte[] buffer, int offset, int count)
	{
		while (count > 0)
		{
			LoadSector(_position / _sectorSize);
			int inSector = (int)(_position % _sectorSize);
			// Writes past the length extend it. Sectors skipped over read back as zeros, because
			// LoadSector decrypts only sectors the inner stream fully holds.
			int n = Math.Min(count, _sectorSize - inSector);
			Buffer.BlockCopy(buffer, offset, _sector, inSector, n);
			_sectorDirty = true;
			offset += n;
			count -= n;
			_position += n;
			if (_position > _length)
			{
				_length = _position;
				_lengthDirty = true;
			}
		}
	}

	public override void SetLength(long value)
	{
		if (value < 0)
			throw new ArgumentOutOfRangeException(nameof(value));
		_length = value;
		_lengthDirty = true;
	}

	public override void Flush()
	{
		// The cached sector is written before the header at offset 0 and before the inner stream
		// is flushed.
		SaveSector();
		if (_lengthDirty)
		{
			byte[] header = new byte[HeaderSize];
			Buffer.BlockCopy(Magic, 0, header, 0, Magic.Length);
			Buffer.BlockCopy(BitConverter.GetBytes(_length), 0, header, 4, 8);
			_inner.Position = 0;
			_inner.Write(header, 0, HeaderSize);
			_lengthDirty = false;
		}
		_inner.Flush();
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing)
		{
			try
			{
				// Flush runs only on a writable inner stream. The finally still disposes the inner
				// stream and the transforms if flushing throws.
				if (_inner.CanWrite)
					Flush();
			}
			finally
			{
				_inner.Dispose();
				_encrypt1.Dispose();
				_decrypt1.Dispose();
				_encrypt2.Dispose();
			}
		}
		base.Dispose(disposing);
	}

	private void LoadSector(long index)
	{
		if (index == _sectorIndex)
			return;
		SaveSector();
		Array.Clear(_sector, 0, _sectorSize);
		// Sector 2 with 512-byte sectors starts at 16 + 2 * 512 = 1040. A sector not fully present
		// stays zero-filled plaintext and is not decrypted.
		long at = HeaderSize + index * _sectorSize;
		if (at + _sectorSize <= _inner.Length)
		{
			_inner.Position = at;
			ReadFully(_inner, _sector, _sectorSize);
			Transform(index, false);
		}
		_sectorIndex = index;
	}

	private void SaveSector()
	{
		if (!_sectorDirty)
			return;
		// Transform encrypts _sector in place, so the plain bytes are kept and copied back,
		// leaving the cache usable as plaintext.
		byte[] plain = (byte[])_sector.Clone();
		Transform(_sectorIndex, true);
		_inner.Position = HeaderSize + _sectorIndex * _sectorSize;
		_inner.Write(_sector, 0, _sectorSize);
		Buffer.BlockCopy(plain, 0, _sector, 0, _sectorSize);
		_sectorDirty = false;
	}

	/// <summary>
	/// XTS on the sector buffer in place: per 16-byte block C = E1(P xor T) xor T, T starting at E2(sector number) and
	/// multiplied by x in GF(2^128) from block to block.
	/// </summary>
	private void Transform(long sectorIndex, bool encrypt)
	{
		byte[] tweak = new byte[16];
		// The tweak input is the sector number's 8 BitConverter bytes followed by 8 zero bytes,
		// then encrypted with key2.
		Buffer.BlockCopy(BitConverter.GetBytes(sectorIndex), 0, tweak, 0, 8);
		_encrypt2.TransformBlock(tweak, 0, 16, tweak, 0);
		byte[] block = new byte[16];
		ICryptoTransform cipher = encrypt ? _encrypt1 : _decrypt1;
		for (int offset = 0; offset < _sectorSize; offset += 16)
		{
			for (int i = 0; i < 16; i++)
				block[i] = (byte)(_sector[offset + i] ^ tweak[i]);
			cipher.TransformBlock(block, 0, 16, block, 0);
			for (int i = 0; i < 16; i++)
				_sector[offset + i] = (byte)(block[i] ^ tweak[i]);
			// Doubling shifts the 16 bytes left one bit with byte 0 lowest, carrying each top bit
			// into the next byte. A bit leaving byte 15 folds back into byte 0 as 0x87.
			int carry = 0;
			for (int i = 0; i < 16; i++)
			{
				int next = tweak[i] >> 7;
				tweak[i] = (byte)((tweak[i] << 1) | carry);
				carry = next;
			}
			if (carry != 0)
				tweak[0] ^= 0x87;
		}
	}

	private static Aes CreateAes(byte[] key)
	{
		Aes aes = Aes.Create();
		// ECB without padding gives raw single-block AES, and Transform chains the tweaks itself.
		aes.Mode = CipherMode.ECB;
		aes.Padding = PaddingMode.None;
		aes.Key = key;
		return aes;
	}

	private static void ReadFully(Stream stream, byte[] buffer, int count)
	{
		int read = 0;
		while (read < count)
		{
			// Stream.Read may return fewer bytes than asked, so this loops. A 0 before count is
			// reached throws EndOfStreamException.
			int n = stream.Read(buffer, read, count - read);
			if (n <= 0)
				throw new EndOfStreamException();
			read += n;
		}
	}
}
