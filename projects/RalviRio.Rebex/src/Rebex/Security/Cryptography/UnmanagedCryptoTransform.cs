/*
 * Runs AES blocks through a CryptoAPI key handle while doing the padding in managed code. The
 * constructor imports the raw key as a plaintext key blob into the shared provider, then sets the
 * IV and cipher mode on that key. TransformBlock copies whole blocks to the output and lets
 * Transform encrypt or decrypt them in place; TransformFinalBlock pads the last piece before
 * encrypting, or decrypts and strips PKCS7 padding. With PKCS7 a decryptor always holds the newest
 * ciphertext block back across TransformBlock calls, so the padding block is still at hand when
 * TransformFinalBlock runs. The key handle is destroyed by Dispose or the finalizer.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace Rebex.Security.Cryptography
{
    /// <summary>
    /// Represents a cryptographic symmetric transform. 
    /// </summary>
    internal class UnmanagedCryptoTransform : ICryptoTransform, IDisposable
    {
        IntPtr _key;
        bool _encrypt;
        int _blockSize;
        PaddingMode _padding;
        /// <summary>
        /// Allocated only for PKCS7, and a non-null _blockLast is what puts a decryptor into
        /// hold-back mode; it holds the ciphertext block kept back, and _hasLastBlock tells whether
        /// it is filled.
        /// </summary>
        byte[] _blockLast;
        byte[] _blockTemp;
        bool _hasLastBlock;

        /// <summary>
        /// Creates a symmetric encryptor according cryptographic service provider (CSP) 
        /// </summary>
        /// <param name="encrypt"><b>True</b> device will be encryptor, else will be decryptor</param>
        /// <param name="blockSize">Size of block</param>
        /// <param name="calg">Algorithm identifier.</param>
        /// <param name="key">Key</param>
        /// <param name="iv">IV</param>
        /// <param name="mode">Mode of transform</param>
        /// <param name="padding">Type of padding</param>
        public UnmanagedCryptoTransform(bool encrypt, int blockSize, int calg, byte[] key, byte[] iv, CipherMode mode, PaddingMode padding)
        {
            _encrypt = encrypt;
            // Stored in bytes, so the 128-bit block becomes 16.
            _blockSize = blockSize / 8;
            _padding = padding;

            if (_padding == PaddingMode.PKCS7)
            {
                _blockLast = new byte[_blockSize];
                _blockTemp = new byte[_blockSize];
            }

            IntPtr csp = CryptoApiForAes.GetAesProvider();
            
            // Blob layout is an 8-byte header (type, version, reserved word, algorithm id), a
            // 4-byte key length, then the key, so a 32-byte key needs 44 bytes.
            int size = 12 + key.Length;

            // convert the key 

            using (UnmanagedBlock blobHeader = new UnmanagedBlock(size))
            {
                // this is necessary to provide the structure of the opaque blob described here

                // http://msdn.microsoft.com/library/en-us/seccrypto/security/plaintextkeyblob.asp
                // http://msdn.microsoft.com/library/en-us/seccrypto/security/publickeystructure.asp


                blobHeader.WriteByte(0, (byte)clsCryptoHelper.PLAINTEXTKEYBLOB);      // bType == PLAINTEXTKEYBLOB
                blobHeader.WriteByte(1, clsCryptoHelper.CUR_BLOB_VERSION);            // bVersion == CUR_BLOB_VERSION
                blobHeader.WriteInt16(2, 0);                                          // wReserved == 0 
                blobHeader.WriteInt32(4, calg);                                       // aiKeyAlg, e.g. CALG_AES_128

                // Rijndael key representation
                blobHeader.WriteInt32(8, key.Length);                            // key length in bytes
                blobHeader.CopyFrom(key, 0, key.Length, 12);                          // copy key

                // A null exchange key and zero flags import the key as plaintext; the handle
                // returned in _key is the one every later call uses.
                if (CryptoApiForAes.CryptImportKey(csp, blobHeader.ToIntPtr(), size, IntPtr.Zero, 0, out _key) == 0)
                    throw new CryptographicException(string.Format("Unable to import key (0x{0:x}).", Marshal.GetLastWin32Error()));

                // The IV is null only for ECB, where no IV is set on the key.
                if(iv != null)
                    if (CryptoApiForAes.CryptSetKeyParam(_key, clsCryptoHelper.KP_IV, iv, 0) == 0)
                    throw new CryptographicException(string.Format("Unable to set initialization vector (0x{0:x}).", Marshal.GetLastWin32Error()));

                // The managed CipherMode number is passed to KP_MODE unchanged, relying on the two
                // numberings agreeing for ECB and CBC.
                int cipherMode = (int)mode;

                if(CryptoApiForAes.CryptSetKeyParam(_key, clsCryptoHelper.KP_MODE, ref cipherMode, 0) == 0)
                    throw new CryptographicException(string.Format("Unable to set cipher mode (0x{0:x}).", Marshal.GetLastWin32Error()));
            }
        }

        /// <summary>
        /// Gets whether the current transform can be reused. (Always <b>true</b>).
        /// </summary>
        public bool CanReuseTransform
        {
            get { return true; }
        }

        /// <summary>
        /// Gets whether multiple blocks can be transformed. (Always <b>true</b>).
        /// </summary>
        public bool CanTransformMultipleBlocks
        {
            get { return true; }
        }

        /// <summary>
        /// Gets the input block size. 
        /// </summary>
        public int InputBlockSize
        {
            get { return _blockSize; }
        }

        /// <summary>
        /// Gets the output block size. 
        /// </summary>
        public int OutputBlockSize
        {
            get { return _blockSize; }
        }

        /// <summary>
        /// Transforms the specified region of the input byte array and copies the resulting transform to the specified region of the output byte array.
        /// </summary>
        /// <param name="input">The input for which to compute the transform.</param>
        /// <param name="inputOffset">The offset into the byte array from which to begin using data.</param>
        /// <param name="count">The number of bytes in the byte array to use as data.</param>
        /// <param name="output">The output to which to write the transform.</param>
        /// <param name="outputOffset">The offset into the output byte array from which to begin writing data.</param>
        /// <returns>The number of bytes written.</returns>
        public int TransformBlock(byte[] input, int inputOffset,
                                    int count, byte[] output,
                                    int outputOffset)
        {
            #region check arguments

            if (input == null)
                throw new ArgumentNullException("input");

            if (output == null)
                throw new ArgumentNullException("output");

            if (inputOffset > input.Length)
                throw new ArgumentException("Input offset is outside the bounds of an array.");

            if (inputOffset < 0)
                throw new ArgumentOutOfRangeException("Input offset is outside the bounds of an array.");

            if (count < 0 || inputOffset + count > input.Length)
                throw new ArgumentException("Count is outside the bounds of an array.", "count");

            if (outputOffset < 0)
                throw new CryptographicException("Output offset is outside the bounds of an array.");

            if (outputOffset > output.Length)
                throw new CryptographicException("Output offset is outside the bounds of an array.");

            // this is not a requirement, but the CAPI doesn't allow output larger than input, 
            // so there is no way to let it grow the output array correctly...
            if (outputOffset + count > output.Length)
                throw new CryptographicException("Output array is too small.");

            #endregion

            // Only non-empty runs of whole blocks are accepted, e.g. 48 bytes with 16-byte blocks
            // but not 40 or 0; partial data has to go to TransformFinalBlock.
            if (count % _blockSize != 0 || count <= 0)
                throw new CryptographicException("Length of the data to transform is invalid.");

            // PKCS7 decryption keeps the last input block back because it may be the padding
            // block. A first call with 48 bytes puts bytes 32 to 47 in _blockLast and decrypts
            // only 32; a next call with 32 bytes writes the held block first, then the first 16
            // new bytes, holds the last 16 in its place, and returns 32.
            if (!_encrypt && _blockLast != null)
            {
                if (_hasLastBlock)
                {
                    Array.Copy(input, inputOffset + count - _blockSize, _blockTemp, 0, _blockSize);
                    Array.Copy(input, inputOffset, output, outputOffset + _blockSize, count - _blockSize);
                    Array.Copy(_blockLast, 0, output, outputOffset, _blockSize);

                    // Swapping the two buffers makes the freshly saved block the held one without
                    // a new allocation.
                    byte[] temp = _blockLast;
                    _blockLast = _blockTemp;
                    _blockTemp = temp;
                }
                else
                {
                    Array.Copy(input, inputOffset + count - _blockSize, _blockLast, 0, _blockSize);
                    count -= _blockSize;
                    _hasLastBlock = true;

                    // A single-block first call only fills the hold and produces no output.
                    if (count == 0) return 0;

                    if (input != output || inputOffset != outputOffset)
                        Array.Copy(input, inputOffset, output, outputOffset, count);
                }
            }
            else
            {
                // Skipped when transforming in place, since the data is already in the buffer that
                // Transform works on.
                if (input != output || inputOffset != outputOffset)
                    Array.Copy(input, inputOffset, output, outputOffset, count);
            }

            // Transform works on the output buffer, so the input array stays unchanged whenever it
            // differs from the output.
            count = Transform(output, outputOffset, count);

            return count;
        }

        private int Transform(byte[] buffer, int offset, int count)
        {
            // Pinning keeps the array from moving while the native call holds a raw pointer into
            // it.
            GCHandle pin = GCHandle.Alloc(buffer, GCHandleType.Pinned);

            try
            {
                // The pointer is offset through 64-bit integer arithmetic to reach the start
                // position inside the pinned array.
                IntPtr ptr = new IntPtr(pin.AddrOfPinnedObject().ToInt64() + offset);

                if (_encrypt)
                {
                    // Final is passed as 0, so CryptoAPI adds or removes no padding itself, and a
                    // buffer length equal to count means the data cannot grow; count comes back as
                    // the number of bytes written.
                    if (CryptoApiForAes.CryptEncrypt(_key, IntPtr.Zero, 0, 0, ptr, ref count, count) == 0)
                        throw new CryptographicException(string.Format("Unable to encrypt data (0x{0:x}).", Marshal.GetLastWin32Error()));
                }
                else
                {
                    if (CryptoApiForAes.CryptDecrypt(_key, IntPtr.Zero, 0, 0, ptr, ref count) == 0)
                        throw new CryptographicException(string.Format("Unable to decrypt data (0x{0:x}).", Marshal.GetLastWin32Error()));
                }
            }
            finally
            {
                pin.Free();
            }

            return count;
        }

        /// <summary>
        /// Transforms the specified region of the specified byte array.
        /// </summary>
        /// <param name="input">The input for which to compute the transform.</param>
        /// <param name="inputOffset">The offset into the byte array from which to begin using data.</param>
        /// <param name="count">The number of bytes in the byte array to use as data.</param>
        /// <returns>The computed transform.</returns>
        public byte[] TransformFinalBlock(byte[] input, int inputOffset, int count)
        {
            #region check arguments

            if (input == null)
                throw new ArgumentNullException("input");

            if (inputOffset > input.Length)
                throw new ArgumentException("Input offset is outside the bounds of an array.");

            if (inputOffset < 0)
                throw new ArgumentOutOfRangeException("Input offset is outside the bounds of an array.");

            if (count < 0 || inputOffset + count > input.Length)
                throw new ArgumentException("Count is outside the bounds of an array.", "count");

            #endregion

            if (_encrypt)
            {
                #region encryptor

                // PKCS#7 padding requires to add whole block if last block is complete
                int blockSize = _blockSize;

                switch (_padding)
                {
                    case PaddingMode.Zeros:
                        {
                            if (count == 0) 
                                return new byte[0];

                            // Zero padding rounds the length up to whole blocks, e.g. 20 bytes
                            // gives ((20 - 1) / 16 + 1) * 16 = 32 with twelve zero bytes, while an
                            // exact multiple gets no extra block.
                            byte[] tmp = new byte[((count-1) / blockSize + 1) * blockSize];

                            Array.Copy(input, inputOffset, tmp, 0, count);

                            byte[] result = new byte[tmp.Length];

                            TransformBlock(tmp, 0, tmp.Length, result, 0);

                            return result;
                        }

                    case PaddingMode.PKCS7:
                        {
                            // PKCS#7 padding requires to add whole block if last block is complete
                            byte[] tmp = new byte[(count/blockSize + 1) * blockSize];
                            // Each pad byte holds the pad length and there is always at least one,
                            // e.g. 20 bytes pads to 32 with twelve bytes of 12, and 32 bytes pads
                            // to 48 with a full block of 16s.
                            byte _val = (byte)(tmp.Length - count);

                            Array.Copy(input, inputOffset, tmp, 0, count);

                            for (int i = count; i < tmp.Length; i++)
                                tmp[i] = _val;

                            byte[] result = new byte[tmp.Length];

                            TransformBlock(tmp, 0, tmp.Length, result, 0);

                            return result;
                        }

                    default:
                        {
                            // Without padding the final piece must already fill whole blocks.
                            if (count % blockSize != 0)
                                throw new CryptographicException("Length of the data to transform is invalid.");

                            if (count == 0) 
                                return new byte[0];

                            byte[] tmp = new byte[count];
                            Array.Copy(input, inputOffset, tmp, 0, count);

                            byte[] result = new byte[count];

                            TransformBlock(tmp, 0, count, result, 0);

                            return result;
                        }

                }

                #endregion
            }
            else
            {

                #region decryptor

                // An empty final call returns nothing only if no block is held; with a held block
                // there is still data to decrypt.
                if (count == 0 && !this._hasLastBlock) 
                    return new byte[0];

                if (count % _blockSize != 0 || count < 0)
                    throw new CryptographicException("Length of the data to transform is invalid.");


                byte[] tmp;
                if (!_hasLastBlock)
                {
                    tmp = new byte[count];
                    Array.Copy(input, inputOffset, tmp, 0, count);
                }
                else
                {
                    // The held block goes in front of the final input, since it comes earlier in
                    // the ciphertext.
                    tmp = new byte[count+_blockSize];
                    Array.Copy(_blockLast, 0, tmp, 0, _blockSize);
                    Array.Copy(input, inputOffset, tmp, _blockSize, count);
                    count += _blockSize;
                    _hasLastBlock = false;
                }

                Transform(tmp, 0, count);

                // Zero and no padding are returned exactly as decrypted, including any trailing
                // zero bytes.
                if (_padding != PaddingMode.PKCS7)
                    return tmp;


				// The last byte gives the pad length n, and the loop checks that the n - 1 bytes
				// before it also equal n, e.g. a tail of four 4s leaves count - 4 bytes.
				int n = tmp[count - 1];

                // The encryptor never produces an n of zero, so such a value marks data that was
                // not padded this way or was decrypted with a different key.
                if (count < n || n == 0)
					throw new CryptographicException("Invalid padding.");

				count--;

                for (int i = 1; i < n; i++)
                {
					count--;

                    if (tmp[count] != n)
						throw new CryptographicException("Invalid padding.");
                }

                byte[] result = new byte[count];
                Array.Copy(tmp, 0, result, 0, count);

                return result;
                #endregion
            }                       
        }


        void IDisposable.Dispose()
		{
			// Clearing the handle makes a second Dispose, including the finalizer's call after an
			// explicit Dispose, skip CryptDestroyKey.
			if (_key != IntPtr.Zero)
			{
				CryptoApiForAes.CryptDestroyKey(_key);
				_key = IntPtr.Zero;
			}
        }

        ~UnmanagedCryptoTransform()
        {
            ((IDisposable)this).Dispose();
        }
    }
}
