/*
 * Presents a Stream whose content is stored in a base stream after a header, as fixed-size blocks
 * that each pass through BlockCipher. The key and IV come from an Rfc2898DeriveBytes (PBKDF2)
 * derivation of the password and a per-file salt. Only one block is held in memory: _plainBlock
 * keeps the plain bytes of block _currentBlock, and Write edits it and marks it dirty. Every
 * position change goes through SetPosition and SelectBlock, which write the dirty block back
 * before loading another. Flush rewrites the header so the stored logical length matches _length.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
namespace CryptoStreams
{
	public class EncryptedStream : Stream
	{
		private Stream _baseStream;

		/// <summary>
		/// Bytes in front of the first block: 64 plus the length of _headerExtra.
		/// </summary>
		private int _headerLength;

		private int _blockSize;

		/// <summary>
		/// Logical data length, which is separate from the base length because the base is always
		/// filled out to whole blocks.
		/// </summary>
		private long _length;

		private long _position;

		private byte[] _key;

		private byte[] _iv;

		/// <summary>
		/// Bytes after the salt in an existing header; they are read and written back unchanged.
		/// </summary>
		private byte[] _headerExtra = new byte[0];

		private RandomNumberGenerator _random;

		private BlockCipher _cipher;

		/// <summary>
		/// Plain bytes of block _currentBlock; _cipherBlock is its stored form on the base stream.
		/// </summary>
		private byte[] _plainBlock;

		private byte[] _cipherBlock;

		private long _currentBlock;

		/// <summary>
		/// Set by Write and cleared by FlushBlock, so a block is only re-encrypted and written when
		/// it has changed.
		/// </summary>
		private bool _blockDirty;

		private bool _disposed;

		public int BlockSize
		{
			get
			{
				return _blockSize;
			}
		}
		public override bool CanRead
		{
			get
			{
				return true;
			}
		}
		public override bool CanSeek
		{
			get
			{
				CheckDisposed();
				return _baseStream.CanSeek;
			}
		}
		public override bool CanWrite
		{
			get
			{
				CheckDisposed();
				// Writing needs seeking because FlushBlock and Flush both reposition the base
				// stream.
				return _baseStream.CanWrite & _baseStream.CanSeek;
			}
		}
		public override long Length
		{
			get
			{
				CheckDisposed();
				return _length;
			}
		}
		public override long Position
		{
			get
			{
				return _position;
			}
			set
			{
				CheckDisposed();
				CheckSeekable();
				SetPosition(value);
			}
		}

		/// <summary>
		/// Filled with random bytes for a new file; for an existing file it is read from the
		/// header, so the same password yields the same key.
		/// </summary>
		private byte[] _salt = new byte[40];

		/// <summary>
		/// Written first in every header and compared byte for byte by ReadHeader.
		/// </summary>
		private byte[] _signature = new byte[]
		{
			82,
			101,
			98,
			101,
			120,
			88,
			84,
			83
		};

		private HeaderCodec _codec = new HeaderCodec();

		/// <summary>
		/// Reused buffer that FillTweak fills anew for each block before it is transformed.
		/// </summary>
		private byte[] _tweak = new byte[16];

		public EncryptedStream(Stream baseStream, string password) : this(baseStream, password, 65536)
		{
		}

		public EncryptedStream(Stream baseStream, string password, int blockSize)
		{
			if (baseStream == null)
			{
				throw new ArgumentNullException(string.Intern(StringResources.StringLookup._xaacba899487bce8c("", 801612325)));
			}
			if (password == null)
			{
				throw new ArgumentNullException(string.Intern(StringResources.StringLookup._xaacba899487bce8c("", 2105390615)));
			}
			if (!baseStream.CanRead)
			{
				throw new NotSupportedException(EncryptedStream.NotReadableMessage);
			}
			// Validated before anything is allocated; ReadHeader may still replace this value with
			// the block size stored in an existing file.
			ValidateBlockSize(blockSize);
			_baseStream = baseStream;
			_blockSize = blockSize;
			_random = RandomNumberGenerator.Create();
			// This call has to come before the buffers and the key. It may read the block size
			// from the file, which sizes the buffers, and it fixes the salt that DeriveKey uses.
			InitializeHeader();
			_plainBlock = new byte[_blockSize];
			_cipherBlock = new byte[_blockSize];
			DeriveKey(password);
			_cipher = new BlockCipher(_key, _iv);
			// _currentBlock starts at 0, so SelectBlock would not load block 0 itself; it is
			// loaded here so that reads at position 0 work.
			LoadBlock();
		}

		public override void Flush()
		{
			CheckDisposed();
			if (!CanWrite)
			{
				return;
			}
			FlushBlock();
			_baseStream.Flush();
			// The header is rewritten at offset 0, so the base position is saved and restored
			// afterwards.
			long a = _baseStream.Position;
			_baseStream.Seek(0L, SeekOrigin.Begin);
			WriteHeader();
			_baseStream.Flush();
			_baseStream.Seek(a, SeekOrigin.Begin);
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			CheckDisposed();
			if (buffer == null)
			{
				throw new ArgumentNullException(string.Intern(StringResources.StringLookup._xaacba899487bce8c("", 1656236418)));
			}
			if (offset + count > buffer.Length)
			{
				throw new ArgumentException(EncryptedStream.BufferRangeMessage);
			}
			if (offset < 0 || count < 0)
			{
				throw new ArgumentOutOfRangeException(EncryptedStream.NegativeArgumentMessage);
			}
			int num = 0;
			while (count > 0)
			{
				if (_position >= _length)
				{
					break;
				}
				int num2 = GetOffsetInBlock();
				// The data length limits the copy to the stored bytes. With _length 100000 and
				// block size 65536, block 1 holds 34464 bytes, so a read starting at offset 0 of
				// that block stops there.
				int num3 = Math.Min(count, GetBlockDataLength(_currentBlock) - num2);
				Array.Copy(_plainBlock, num2, buffer, offset, num3);
				num += num3;
				count -= num3;
				offset += num3;
				// Crossing a block boundary makes SetPosition load the next block before the loop
				// copies again.
				SetPosition(Position + num3);
			}
			return num;
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			CheckDisposed();
			SeekOrigin seekOrigin = origin;
			switch (seekOrigin)
			{
			case SeekOrigin.Begin:
				Position = offset;
				break;
			case SeekOrigin.Current:
				Position += offset;
				break;
			case SeekOrigin.End:
				// End is measured from the logical _length, not from the base stream length.
				Position = _length + offset;
				break;
			}
			return Position;
		}

		public override void SetLength(long value)
		{
			CheckDisposed();
			CheckWritable();
			CheckSeekable();
			if (value == _length)
			{
				return;
			}
			if (value > _length)
			{
				// Growing the stream writes zeros from the current end. The first chunk finishes
				// the partly used block. For example, with length 100, block size 65536 and value
				// 70000, the chunks are 65436 and then 4464 bytes.
				long oldPosition = _position;
				SetPosition(Length);
				long num = value - _length;
				byte[] buffer = new byte[_blockSize];
				int num2 = GetOffsetInBlock();
				while (num > 0L)
				{
					int count = (int)Math.Min(num, (long)(_blockSize - num2));
					Write(buffer, 0, count);
					num -= (long)count;
					num2 = 0;
				}
				SetPosition(Math.Min(oldPosition, Length));
			}
			else
			{
				_length = value;
				// Shrinking cuts the base stream to whole blocks. For example, a value of 70000
				// with block size 65536 gives 2 blocks, so the base length becomes _headerLength +
				// 131072.
				long n = GetBlockCount() * (long)_blockSize + (long)_headerLength;
				_baseStream.SetLength(n);
				if (Position > Length)
				{
					SetPosition(Length);
				}
			}
			Flush();
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			CheckDisposed();
			if (buffer == null)
			{
				throw new ArgumentNullException(string.Intern(StringResources.StringLookup._xaacba899487bce8c("", 1709208640)));
			}
			if (offset + count > buffer.Length)
			{
				throw new ArgumentException(EncryptedStream.BufferRangeMessage);
			}
			if (offset < 0 || count < 0)
			{
				throw new ArgumentOutOfRangeException(EncryptedStream.NegativeArgumentMessage);
			}
			CheckWritable();
			while (count > 0)
			{
				// After a seek past the end, the gap is first filled with zeros through SetLength.
				if (_position > _length)
				{
					SetLength(_position);
				}
				int num = GetOffsetInBlock();
				int num2 = Math.Min(count, _blockSize - num);
				Array.Copy(buffer, offset, _plainBlock, num, num2);
				_blockDirty = true;
				count -= num2;
				offset += num2;
				if (_position + (long)num2 > _length)
				{
					_length = _position + (long)num2;
				}
				// Advancing the position here also flushes and switches blocks once the write
				// reaches the end of the current block.
				SetPosition(Position + (long)num2);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (_disposed)
			{
				return;
			}
			if (disposing)
			{
				// Flush runs before the base stream is disposed so that the last dirty block and
				// the header reach it; the base stream is disposed along with this stream.
				Flush();
				if (_baseStream != null)
				{
					_baseStream.Dispose();
				}
			}
			_disposed = true;
		}

		private void WriteHeader()
		{
			if (!_baseStream.CanWrite)
			{
				throw new ArgumentException(EncryptedStream.BaseNotWritableMessage);
			}
			_baseStream.Seek(0L, SeekOrigin.Begin);
			_baseStream.Write(_signature, 0, _signature.Length);
			// The fixed part of the header counts as 64 bytes, and extra bytes are added on top.
			_headerLength = 64 + _headerExtra.Length;
			// The _codec calls write the header length, the logical length and the block size in
			// that order, and ReadHeader reads them back in the same order.
			_codec.x6ff7c65ed4805c27(_baseStream, _headerLength);
			_codec.x1cc8cfe834f421cf(_baseStream, _length);
			_codec.x6ff7c65ed4805c27(_baseStream, _blockSize);
			_baseStream.Write(_salt, 0, _salt.Length);
			_baseStream.Write(_headerExtra, 0, _headerExtra.Length);
		}

		private void ReadHeader()
		{
			byte[] array = new byte[_signature.Length];
			if (_baseStream.Read(array, 0, array.Length) != array.Length)
			{
				EncryptedStream.ThrowFormatError(EncryptedStream.TruncatedHeaderMessage);
			}
			int i;
			for (i = 0; i < _signature.Length; i++)
			{
				if (array[i] != _signature[i])
				{
					EncryptedStream.ThrowFormatError(EncryptedStream.BadSignatureMessage);
				}
			}
			_headerLength = _codec.x95ea7d23cc8ee04d(_baseStream);
			if (_headerLength < 64)
			{
				EncryptedStream.ThrowFormatError(EncryptedStream.InvalidHeaderLengthMessage);
			}
			_length = _codec.xadf3d86ee4125c04(_baseStream);
			if (_length < 0L)
			{
				EncryptedStream.ThrowFormatError(EncryptedStream.InvalidLengthMessage);
			}
			_blockSize = _codec.x95ea7d23cc8ee04d(_baseStream);
			ValidateBlockSize(_blockSize);
			if (_baseStream.Read(_salt, 0, _salt.Length) != _salt.Length)
			{
				EncryptedStream.ThrowFormatError(EncryptedStream.TruncatedHeaderMessage);
			}
			int num = _headerLength - 64;
			// The extra header bytes must fit in what is left of a seekable base before the array
			// is allocated.
			if (_baseStream.CanSeek && (long)num > _baseStream.Length - _baseStream.Position)
			{
				EncryptedStream.ThrowFormatError(EncryptedStream.TruncatedHeaderMessage);
			}
			_headerExtra = new byte[num];
			if (_baseStream.Read(_headerExtra, 0, num) != num)
			{
				EncryptedStream.ThrowFormatError(EncryptedStream.TruncatedHeaderMessage);
			}
			// A non-empty file must hold at least one full block after the header.
			if (_baseStream.CanSeek && _length > 0L && _baseStream.Length - (long)_headerLength < (long)_blockSize)
			{
				EncryptedStream.ThrowFormatError(EncryptedStream.TruncatedHeaderMessage);
			}
		}

		private void GenerateSalt()
		{
			_random.GetBytes(_salt);
		}

		private void DeriveKey(string password)
		{
			// Rfc2898DeriveBytes produces 32 bytes here: the first 16 become the key and the last
			// 16 become the IV.
			Rfc2898DeriveBytes rfc2898DeriveBytes = new Rfc2898DeriveBytes(password, _salt);
			byte[] bytes = rfc2898DeriveBytes.GetBytes(32);
			_key = new byte[16];
			Array.Copy(bytes, 0, _key, 0, 16);
			_iv = new byte[16];
			Array.Copy(bytes, 16, _iv, 0, 16);
		}

		private void InitializeHeader()
		{
			// An empty writable base starts a new file with a fresh salt and header; any other
			// base must already hold a valid header.
			if (CanWrite && _baseStream.Length == 0L)
			{
				GenerateSalt();
				WriteHeader();
			}
			else
			{
				ReadHeader();
			}
		}

		private void SelectBlock(long position)
		{
			long num = GetBlockIndex(position);
			if (num == _currentBlock)
			{
				return;
			}
			FlushBlock();
			_currentBlock = num;
			LoadBlock();
		}

		private void LoadBlock()
		{
			long blockOffset = GetBlockOffset(_currentBlock);
			int num = GetBlockDataLength(_currentBlock);
			if (num > 0)
			{
				if (!CanSeek)
				{
					// A non-seekable base can only be read in order, so it must already sit at the
					// block offset or CheckSeekable throws.
					if (_baseStream.Position != blockOffset)
					{
						CheckSeekable();
					}
				}
				else
				{
					_baseStream.Seek(blockOffset, SeekOrigin.Begin);
				}
				// Whole blocks are always read, because FlushBlock always writes whole blocks.
				_baseStream.Read(_cipherBlock, 0, _blockSize);
				FillTweak(_currentBlock, _tweak);
				_cipher.xccc6638293c84896(_tweak, _cipherBlock, 0, _plainBlock.Length, _plainBlock, 0);
			}
		}

		private void FlushBlock()
		{
			if (!_blockDirty)
			{
				return;
			}
			_blockDirty = false;
			long blockOffset = GetBlockOffset(_currentBlock);
			int num = GetBlockDataLength(_currentBlock);
			if (num > 0)
			{
				// A final block that is only partly used is padded with random bytes from the end
				// of its data, so a full block is always written.
				if (num < _blockSize)
				{
					byte[] array = new byte[_blockSize - num];
					_random.GetBytes(array);
					Array.Copy(array, 0, _plainBlock, num, array.Length);
				}
				FillTweak(_currentBlock, _tweak);
				_cipher.x896e6187ed1172c2(_tweak, _plainBlock, 0, _blockSize, _cipherBlock, 0);
				_baseStream.Seek(blockOffset, SeekOrigin.Begin);
				_baseStream.Write(_cipherBlock, 0, _blockSize);
			}
		}

		private void FillTweak(long blockIndex, byte[] tweak)
		{
			for (int i = 0; i < tweak.Length; i++)
			{
				// The block index is stored little-endian and the rest is zero. For example, block
				// 258 gives the tweak bytes 2, 1, 0, … 0.
				tweak[i] = (byte)blockIndex;
				blockIndex >>= 8;
			}
		}

		private void SetPosition(long position)
		{
			if (position < 0L)
			{
				throw new InvalidOperationException(EncryptedStream.NegativePositionMessage);
			}
			_position = position;
			// SetPosition is the only path that changes blocks, so every position change flushes
			// and loads here.
			SelectBlock(_position);
		}

		private long GetBlockOffset(long blockIndex)
		{
			// For example, with a 64-byte header and block size 65536, block 1 starts at offset
			// 65600.
			return (long)_headerLength + blockIndex * (long)_blockSize;
		}

		private int GetBlockDataLength(long blockIndex)
		{
			// When the block lies wholly past _length, the result is 0; LoadBlock and FlushBlock
			// then skip it.
			long remaining = _length - blockIndex * (long)_blockSize;
			if (remaining < 0L)
			{
				return 0;
			}
			return (int)Math.Min((long)_blockSize, remaining);
		}

		private int GetOffsetInBlock()
		{
			return (int)(_position % (long)_blockSize);
		}

		private long GetBlockCount()
		{
			// Rounds up, so a length of 100000 with block size 65536 gives 2 blocks, and a length
			// of 0 gives 0.
			return (_length + (long)_blockSize - 1L) / (long)_blockSize;
		}

		private long GetBlockIndex(long position)
		{
			return position / (long)_blockSize;
		}

		internal static void ThrowFormatError(string message)
		{
			throw new FormatException(EncryptedStream.FormatErrorPrefix + message);
		}

		private void CheckWritable()
		{
			if (!CanWrite)
			{
				throw new NotSupportedException(EncryptedStream.ReadOnlyMessage);
			}
		}

		private void CheckSeekable()
		{
			if (!CanSeek)
			{
				throw new NotSupportedException(EncryptedStream.NotSeekableMessage);
			}
		}

		private void ValidateBlockSize(int blockSize)
		{
			// The block size must be a positive multiple of 16. For example, 65536 passes and 100
			// is rejected.
			if (blockSize <= 0 || blockSize % 16 != 0)
			{
				throw new ArgumentException(string.Format(EncryptedStream.InvalidBlockSizeMessage, 16));
			}
		}

		private void CheckDisposed()
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(typeof(EncryptedStream).ToString());
			}
		}

		internal Stream BaseStream
		{
			get
			{
				return _baseStream;
			}
		}

		internal byte[] Salt
		{
			get
			{
				// Returns the live array, not a copy, and the same holds for Key and Iv.
				return _salt;
			}
		}

		internal byte[] Key
		{
			get
			{
				return _key;
			}
		}

		internal byte[] Iv
		{
			get
			{
				return _iv;
			}
		}

		/// <summary>
		/// Each message is looked up once, when the type is initialised.
		/// </summary>
		internal static readonly string InvalidBlockSizeMessage = string.Intern(StringResources.StringLookup._xaacba899487bce8c("", 1771605792));

		internal static readonly string NotSeekableMessage = string.Intern(StringResources.StringLookup._xaacba899487bce8c("", 598980288));

		internal static readonly string NotReadableMessage = string.Intern(StringResources.StringLookup._xaacba899487bce8c("", 1442651219));

		internal static readonly string BaseNotWritableMessage = string.Intern(StringResources.StringLookup._xaacba899487bce8c("", 84394899));

		internal static readonly string TruncatedHeaderMessage = string.Intern(StringResources.StringLookup._xaacba899487bce8c("", 2091223409));

		internal static readonly string BadSignatureMessage = string.Intern(StringResources.StringLookup._xaacba899487bce8c("", 871650115));

		internal static readonly string InvalidHeaderLengthMessage = string.Intern(StringResources.StringLookup._xaacba899487bce8c("", 1905347847));

		internal static readonly string InvalidLengthMessage = string.Intern(StringResources.StringLookup._xaacba899487bce8c("", 767856635));

		internal static readonly string FormatErrorPrefix = string.Intern(StringResources.StringLookup._xaacba899487bce8c("", 179693197));

		internal static readonly string NegativePositionMessage = string.Intern(StringResources.StringLookup._xaacba899487bce8c("", 1740236714));

		internal static readonly string ReadOnlyMessage = string.Intern(StringResources.StringLookup._xaacba899487bce8c("", 497207759));

		internal static readonly string BufferRangeMessage = string.Intern(StringResources.StringLookup._xaacba899487bce8c("", 1136214699));

		internal static readonly string NegativeArgumentMessage = string.Intern(StringResources.StringLookup._xaacba899487bce8c("", 1505173921));
	}
}
