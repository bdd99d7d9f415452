/*
 * Wraps another stream so that bytes written to it are encrypted, or bytes read from it are
 * decrypted, using a key and IV whose sizes are checked up front. The constructor picks an
 * encryptor or a decryptor from the mode and builds a CryptoStream over the inner stream. Every
 * stream member then forwards to that CryptoStream. GenerateKey and GenerateIv produce random
 * values of exactly the sizes the constructor accepts. Writers can call FinishBlock after the last
 * Write. Disposal then releases the crypto stream, transform, algorithm and inner stream in that
 * order.
 */
using System;
using System.Security.Cryptography;
using PathUtils;
using System.Runtime.CompilerServices;

namespace CertificateViewer
{
    public class EncryptedStream : System.IO.Stream
    {
        public EncryptedStream(System.IO.Stream innerStream, byte[] key, byte[] iv, CryptoStreamMode mode)
        {
            if (innerStream == null)
            {
                throw new System.ArgumentNullException("innerStream");
            }
            if (key == null)
            {
                throw new System.ArgumentNullException("key");
            }
            // Only 32-byte keys pass, the same length GenerateKey produces from 256 / 8.
            if (key.Length != 32)
            {
                throw new System.ArgumentOutOfRangeException("Key");
            }
            if (iv == null)
            {
                throw new System.ArgumentNullException("iv");
            }
            // Only 16-byte IVs pass, the same length GenerateIv produces from 128 / 8.
            if (iv.Length != 16)
            {
                throw new System.ArgumentOutOfRangeException("IV");
            }

            _innerStream = innerStream;
            _mode = mode;
            _algorithm = SymmetricAlgorithmFactory.Create();

            // The mode fixes the direction for the object's whole life: Write encrypts data going
            // into the inner stream, and any other mode decrypts data read out of it.
            if (mode == CryptoStreamMode.Write)
            {
                _transform = _algorithm.CreateEncryptor(key, iv);
            }
            else
            {
                _transform = _algorithm.CreateDecryptor(key, iv);
            }

            _cryptoStream = new CryptoStream(_innerStream, _transform, _mode);
        }

        /// <summary>
        /// The crypto stream is disposed first so that a pending final block can reach the inner
        /// stream before the transform, the algorithm and the inner stream are released. This
        /// object owns the inner stream and disposes it, so callers must not keep using it
        /// afterwards.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                DisposeHelper.DisposeAndClear(ref _cryptoStream);
                DisposeHelper.DisposeAndClear(ref _transform);
                DisposeHelper.DisposeAndClear(ref _algorithm);
                DisposeHelper.DisposeAndClear(ref _innerStream);
            }

            base.Dispose(disposing);
        }

        public static byte[] GenerateKey()
        {
            // 256 / 8 = 32 bytes, the only key length the constructor accepts.
            byte[] key = new byte[256 / 8];
            new RNGCryptoServiceProvider().GetBytes(key);
            return key;
        }

        public static byte[] GenerateIv()
        {
            // 128 / 8 = 16 bytes, the only IV length the constructor accepts.
            byte[] iv = new byte[128 / 8];
            new RNGCryptoServiceProvider().GetBytes(iv);
            return iv;
        }

        private System.IO.Stream _innerStream;
        private CryptoStreamMode _mode;


        //------------------ standard stream functions ---------------------

        public override bool CanRead
        {
            get
            {
                return _cryptoStream.CanRead;
            }
        }

        /// <summary>
        /// CryptoStream does not support seeking, so this is false, and Length, Position, Seek and
        /// SetLength below throw NotSupportedException from the wrapped stream.
        /// </summary>
        public override bool CanSeek
        {
            get
            {
                return _cryptoStream.CanSeek;
            }
        }

        public override bool CanWrite
        {
            get
            {
                return _cryptoStream.CanWrite;
            }
        }

        public override void Flush()
        {
            _cryptoStream.Flush();
        }

        /// <summary>
        /// Writes the last, padded block into the inner stream, which Flush alone does not do. In
        /// Write mode, call it once, after the final Write.
        /// </summary>
        public void FinishBlock()
        {
            _cryptoStream.FlushFinalBlock();
        }

        public override long Length
        {
            get
            {
                return _cryptoStream.Length;
            }
        }

        public override long Position
        {
            get
            {
                return _cryptoStream.Position;
            }
            set
            {
                _cryptoStream.Position = value;
            }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return _cryptoStream.Read(buffer, offset, count);
        }

        public override long Seek(long offset, System.IO.SeekOrigin origin)
        {
            return _cryptoStream.Seek(offset, origin);
        }

        public override void SetLength(long value)
        {
            _cryptoStream.SetLength(value);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            _cryptoStream.Write(buffer, offset, count);
        }

        private SymmetricAlgorithm _algorithm;
        private ICryptoTransform _transform;
        private CryptoStream _cryptoStream;
    }
}
