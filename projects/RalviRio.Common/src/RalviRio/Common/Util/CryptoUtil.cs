using System;
using System.Security.Cryptography;

namespace RalviRio.Common.Util
{
	/// <summary>
	/// Random bytes and key derivation for the key files.
	/// </summary>
	public static class CryptoUtil
	{
		public static byte[] GetRandomBytes(int length)
		{
			var bytes = new byte[length];
			using (var rng = RandomNumberGenerator.Create())
			{
				rng.GetBytes(bytes);
			}
			return bytes;
		}

		/// <summary>
		/// A key of the given length derived from key and salt (PBKDF2).
		/// </summary>
		public static byte[] GetDerivedKey(byte[] key, byte[] salt, int length)
		{
			using (var pbkdf2 = new Rfc2898DeriveBytes(key, salt, 1000))
			{
				return pbkdf2.GetBytes(length);
			}
		}
	}
}
