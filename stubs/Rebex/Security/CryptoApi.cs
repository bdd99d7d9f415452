// Stands in for the Windows CryptoAPI glue of the Rebex security library (Rebex.Security.Cryptography: CryptoApi and
// clsCryptoHelper P/Invoke declarations and constants for advapi32, CryptoBase.GetGostProvider, UnmanagedBlock,
// CtrTransform) that the in-tree AES-CSP, GOST hash and CTR classes call. The calls reach advapi32, so these
// classes work on Windows only.
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace Rebex.Security.Cryptography
{
	internal static class CryptoApi
	{
		public const int FALSE = 0;
		public const int HP_HASHVAL = 0x0002;
		public const int HP_OID = 0x000A;

		[DllImport("advapi32.dll", SetLastError = true)]
		public static extern int CryptCreateHash(IntPtr hProv, int algId, IntPtr hKey, int dwFlags, out IntPtr phHash);

		[DllImport("advapi32.dll", SetLastError = true)]
		public static extern int CryptSetHashParam(IntPtr hHash, int dwParam, byte[] pbData, int dwFlags);

		[DllImport("advapi32.dll", SetLastError = true)]
		public static extern int CryptHashData(IntPtr hHash, byte[] pbData, int dwDataLen, int dwFlags);

		[DllImport("advapi32.dll", SetLastError = true)]
		public static extern int CryptGetHashParam(IntPtr hHash, int dwParam, byte[] pbData, ref int pdwDataLen, int dwFlags);

		[DllImport("advapi32.dll", SetLastError = true)]
		public static extern int CryptDestroyHash(IntPtr hHash);
	}

	internal static class clsCryptoHelper
	{
		public const int PROV_RSA_AES = 24;
		public const uint CRYPT_VERIFYCONTEXT = 0xF0000000;
		public const int CALG_AES_128 = 0x660E;
		public const int CALG_AES_192 = 0x660F;
		public const int CALG_AES_256 = 0x6610;
		public const int PLAINTEXTKEYBLOB = 0x8;
		public const byte CUR_BLOB_VERSION = 2;
		public const int KP_IV = 1;
		public const int KP_MODE = 4;
	}

	internal static class CryptoBase
	{
		private const int PROV_GOST_2001_DH = 75;
		private static IntPtr _gostProvider;
		private static readonly object _gostProviderLock = new object();

		[DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern int CryptAcquireContext(out IntPtr hProv, string pszContainer, string pszProvider, int dwProvType, uint dwFlags);

		/// <summary>The GOST R 34.10-2001 provider (a verify-only context), acquired once.</summary>
		public static IntPtr GetGostProvider()
		{
			lock (_gostProviderLock)
			{
				if (_gostProvider == IntPtr.Zero)
				{
					IntPtr provider;
					if (CryptAcquireContext(out provider, null, null, PROV_GOST_2001_DH, clsCryptoHelper.CRYPT_VERIFYCONTEXT) == 0)
						throw new CryptographicException(string.Format("Unable to acquire GOST CSP (0x{0:X8}).", Marshal.GetLastWin32Error()));
					_gostProvider = provider;
				}
				return _gostProvider;
			}
		}
	}

	/// <summary>A block of unmanaged memory for CryptoAPI structures.</summary>
	internal sealed class UnmanagedBlock : IDisposable
	{
		private IntPtr _pointer;
		private readonly int _size;

		public UnmanagedBlock(int size)
		{
			_size = size;
			_pointer = Marshal.AllocHGlobal(size);
			for (int i = 0; i < size; i++)
				Marshal.WriteByte(_pointer, i, 0);
		}

		public void WriteByte(int offset, byte value)
		{
			Marshal.WriteByte(_pointer, offset, value);
		}

		public void WriteInt16(int offset, short value)
		{
			Marshal.WriteInt16(_pointer, offset, value);
		}

		public void WriteInt32(int offset, int value)
		{
			Marshal.WriteInt32(_pointer, offset, value);
		}

		public void CopyFrom(byte[] source, int sourceOffset, int count, int offset)
		{
			if (offset + count > _size)
				throw new ArgumentOutOfRangeException("count");
			Marshal.Copy(source, sourceOffset, new IntPtr(_pointer.ToInt64() + offset), count);
		}

		public IntPtr ToIntPtr()
		{
			return _pointer;
		}

		public void Dispose()
		{
			if (_pointer != IntPtr.Zero)
			{
				// the block may hold key material
				for (int i = 0; i < _size; i++)
					Marshal.WriteByte(_pointer, i, 0);
				Marshal.FreeHGlobal(_pointer);
				_pointer = IntPtr.Zero;
			}
		}
	}

	/// <summary>Counter (CTR) mode over a block cipher's ECB encryptor: data is XORed with the encrypted counter.</summary>
	internal sealed class CtrTransform : ICryptoTransform
	{
		private readonly ICryptoTransform _encryptor;
		private readonly byte[] _counter;
		private readonly byte[] _stream;
		private int _used;

		public CtrTransform(ICryptoTransform encryptor, byte[] iv)
		{
			_encryptor = encryptor;
			_counter = (byte[])iv.Clone();
			_stream = new byte[encryptor.OutputBlockSize];
			_used = _stream.Length;
		}

		public int InputBlockSize { get { return _encryptor.InputBlockSize; } }

		public int OutputBlockSize { get { return _encryptor.OutputBlockSize; } }

		public bool CanTransformMultipleBlocks { get { return true; } }

		public bool CanReuseTransform { get { return false; } }

		public int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
		{
			for (int i = 0; i < inputCount; i++)
			{
				if (_used == _stream.Length)
				{
					_encryptor.TransformBlock(_counter, 0, _counter.Length, _stream, 0);
					for (int j = _counter.Length - 1; j >= 0; j--)
					{
						if (++_counter[j] != 0)
							break;
					}
					_used = 0;
				}
				outputBuffer[outputOffset + i] = (byte)(inputBuffer[inputOffset + i] ^ _stream[_used++]);
			}
			return inputCount;
		}

		public byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount)
		{
			byte[] output = new byte[inputCount];
			TransformBlock(inputBuffer, inputOffset, inputCount, output, 0);
			return output;
		}

		public void Dispose()
		{
			_encryptor.Dispose();
		}
	}
}
