using System;
using System.Security.Cryptography;

namespace Rebex.Net
{
	/// <summary>
	/// Common parameters used for defining cipher, integrity and compressions algorithms.
	/// </summary>
	internal class SecurityParameters
	{
		private readonly HashAlgorithm _hash;
		private readonly byte[] _kh;
		private readonly byte[] _sessionId;

		/// <summary>
		/// Creates Secure parameters instance.
		/// </summary>
		/// <param name="hash">Hash algorithm to use for defining parameters.</param>
		/// <param name="K">mpint, represented as byte array.</param>
		/// <param name="H">byte array</param>
		/// <param name="session_id">byte array</param>
		public SecurityParameters(HashAlgorithm hash, byte[] K, byte[] H, byte[] session_id)
		{
			_hash = hash;
			_kh = new byte[4 + K.Length + H.Length];
			// length of K can exceed 2^15 or so, thus we cannot use WriteUint32 here
			byte[] buffer = BitConverter.GetBytes(K.Length);
			if (BitConverter.IsLittleEndian)
			{
				Array.Reverse(buffer, 0, buffer.Length);
			}
			buffer.CopyTo(_kh, 0);
			K.CopyTo(_kh, 4);
			H.CopyTo(_kh, 4 + K.Length);

			_sessionId = session_id;
		}

		/// <summary>
		/// Deriving secure parameters based on the first part of K and H hashed get from KEX.
		/// </summary>
		/// <param name="X">character</param>
		/// <param name="length">Number of attributes for given character.</param>
		/// <returns></returns>
		public byte[] DeriveKey(char X, int length)
		{
			byte[] buffer = new byte[1 + _sessionId.Length];
			buffer[0] = (byte)X;
			_sessionId.CopyTo(buffer, 1);

			int hash_size = _hash.HashSize / 8;
			int tmp_length = ((length - 1) / hash_size + 1) * hash_size;
			byte[] tmp = new byte[tmp_length];

			int pos = 0;
			while (pos < tmp_length)
			{
				_hash.Initialize();
				_hash.TransformBlock(_kh, 0, _kh.Length, _kh, 0);
				if (pos == 0)
				{
					_hash.TransformBlock(buffer, 0, buffer.Length, buffer, 0);
				}
				else
				{
					_hash.TransformBlock(tmp, 0, pos, tmp, 0);
				}
				_hash.TransformFinalBlock(new byte[0], 0, 0);

				buffer = (byte[])_hash.Hash.Clone();

				buffer.CopyTo(tmp, pos);
				pos += hash_size;
			}

			if (length == tmp.Length)
			{
				return tmp;
			}

			byte[] key = new byte[length];
			Array.Copy(tmp, 0, key, 0, length);

			return key;
		}
	}
}
