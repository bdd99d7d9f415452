using System;

namespace Rebex.Helpers
{
	internal abstract class Utils
	{
		private static System.Security.Cryptography.RandomNumberGenerator _rng;
		private static byte[] _randomBuffer;
		private static int _randomBufferAvailableBytes;

		private Utils() {}

		public static UInt32 ToUInt32(byte[] buffer, int offset)
		{
			UInt32 value = (((UInt32)buffer[offset]) << 24)
				+ (((UInt32)buffer[offset+1]) << 16)
				+ (((UInt32)buffer[offset+2]) << 8)
				+ ((UInt32)buffer[offset+3]);

			return value;
		}

		/// <summary>
		/// Fills the buffer with random data.
		/// </summary>
		/// <param name="buffer">The buffer to fill.</param>
		/// <param name="offset">The index of the element in the <c>buffer</c> array at which to start storing random data.</param>
		/// <param name="count">The number of random bytes to put into the buffer.</param>
		/// <exception cref="ArgumentNullException">The buffer is a <c>null</c> reference.</exception>
		/// <exception cref="ArgumentException"><c>offset</c> and <c>count</c> do not denote a valid range in the <c>buffer</c>.</exception>
		public static void RandomFill(byte[] buffer, int offset, int count)
		{
			// it is crucial for performance to use only one instance of RNGCryptoServiceProvider
			if (_rng == null)
			{
				lock (typeof(Utils))
				{
					if (_rng == null)
					{
						_rng = System.Security.Cryptography.RandomNumberGenerator.Create();
						_randomBuffer = new byte[1024];
					}
				}
			}

			lock (_rng)
			{
				while (count > 0)
				{
					if (_randomBufferAvailableBytes == 0)
					{
						_rng.GetBytes(_randomBuffer);
						_randomBufferAvailableBytes = 1024;
					}
					int subcount = count;
					if (subcount > _randomBufferAvailableBytes)
					{
						subcount = _randomBufferAvailableBytes;
					}
					Array.Copy(_randomBuffer, 1024 - _randomBufferAvailableBytes, buffer, offset, subcount);
					count -= subcount;
					offset += subcount;
					_randomBufferAvailableBytes -= subcount;
				}
			}
		}

		/// <summary>
		/// Returns number of significant bytes in a given byte array. 
		/// </summary>
		/// <param name="buffer">Buffer to calculate number of significant bytes in.</param>
		/// <returns>Number of significant bytes in the buffer.</returns>
		public static int GetSize(byte[] buffer)
		{
			if (buffer == null)
				return 0;
			
			int significant_length = buffer.Length;
			for (int i = 0; i < buffer.Length; i++)
			{
				if (buffer[i] != 0)
					break;
				significant_length--;
			}

			return significant_length;
		}

		/// <summary>
		/// determines whether buffers have equal contents
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public static bool Compare(byte[] a, byte[] b)
		{
			if (a == null || b == null)
				return false;
			
			if (a.Length != b.Length)
				return false;

			for (int i = 0; i < a.Length; i++)
			{
				if (a[i] != b[i])
					return false;
			}
			return true;
		}

		/// <summary>
		/// Strip out insignificant zeros from given byte array, allocating new buffer when needed.
		/// </summary>
		/// <param name="number"></param>
		public static void StripTrailingZeros(ref byte[] number)
		{
			int significant_length = GetSize(number);
			if (significant_length == 0)
			{
				number = new Byte[] { 0 };
				return;
			}

			byte[] tmp = new byte[significant_length];
			Array.Copy(number, number.Length - significant_length, tmp, 0, significant_length);
			Array.Clear(number, 0, number.Length);
			number = tmp;
		}
	}
}
