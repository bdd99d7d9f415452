/*
 * Wraps a block cipher so it can be used as a counter-mode SymmetricAlgorithm. Key, IV, key size
 * and block size pass straight through to the wrapped algorithm, which is forced into ECB. Both
 * CreateEncryptor and CreateDecryptor return the same kind of CtrTransform, built on the inner
 * cipher's encryptor.
 */
using System;
using System.Security.Cryptography;

namespace Rebex.Security.Cryptography
{
	internal class CtrSymmetricAlgorithm : SymmetricAlgorithm
	{
		private readonly SymmetricAlgorithm _algorithm;

		internal Type GetAlgorithmType()
		{
			return _algorithm.GetType();
		}

		public CtrSymmetricAlgorithm(SymmetricAlgorithm algorithm)
		{
			_algorithm = algorithm;

			// set mode fixed
			_algorithm.Mode = CipherMode.ECB;
			_algorithm.BlockSize = algorithm.BlockSize;
		}

		public override int KeySize
		{
			get { return _algorithm.KeySize; }
			set { _algorithm.KeySize = value; }
		}

		public override byte[] Key
		{
			get { return _algorithm.Key; }
			set { _algorithm.Key = value; }
		}

		public override byte[] IV
		{
			get { return _algorithm.IV; }
			set { _algorithm.IV = value; }
		}

		public override int BlockSize
		{
			get { return _algorithm.BlockSize; }
			set { _algorithm.BlockSize = value; }
		}

		public override CipherMode Mode
		{
			get { return default(CipherMode); }
			set { throw new NotSupportedException(); }
		}

		public override PaddingMode Padding
		{
			get { return PaddingMode.None; }
			set { throw new NotSupportedException(); }
		}

		public override ICryptoTransform CreateDecryptor(byte[] rgbKey, byte[] rgbIV)
		{
			// Only the inner encryptor is needed, because the same transform serves both
			// directions. That encryptor gets no IV, since ECB uses none; the IV is handed to
			// CtrTransform instead.
			return new CtrTransform(_algorithm.CreateEncryptor(rgbKey, null), rgbIV);
		}
		public override ICryptoTransform CreateEncryptor(byte[] rgbKey, byte[] rgbIV)
		{
			return CreateDecryptor(rgbKey, rgbIV);
		}

		public override void GenerateIV()
		{
			_algorithm.GenerateIV();
		}

		public override void GenerateKey()
		{
			_algorithm.GenerateKey();
		}
	}
}
