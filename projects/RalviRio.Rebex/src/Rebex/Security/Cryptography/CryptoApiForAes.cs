/*
 * Provides AES encryption and decryption as a SymmetricAlgorithm whose work is done by the
 * operating system's CryptoAPI rather than by managed code. CryptoApiForAes declares the native
 * calls and acquires, once per process, a provider handle that supports AES. AesCsp checks or
 * generates the key and IV, maps the key length to a CryptoAPI algorithm id and hands everything
 * to UnmanagedCryptoTransform, which imports the key into that provider. Only ECB and CBC modes
 * and Zeros, PKCS7 or no padding are accepted, and the default key is 256 bits with a 128-bit
 * block.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace Rebex.Security.Cryptography
{
    internal class CryptoApiForAes
    {
        /// <summary>
        /// Each of these native calls returns nonzero on success and zero on failure; SetLastError
        /// lets callers read the error code through Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("advapi32.dll", CharSet= CharSet.Unicode, SetLastError = true)]
        public static extern int CryptAcquireContext(out IntPtr hProv, 
            string pszContainer, string pszProvider, int dwProvType, uint dwFlags);

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern Int32 CryptImportKey(IntPtr hProv, IntPtr pbData, Int32 
            dwDataLen, IntPtr hPubKey, Int32 dwFlags, out IntPtr phKey);

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern Int32 CryptExportKey(IntPtr hKey, IntPtr hExpKey, Int32 dwBlobType,
            Int32 dwFlags, IntPtr pbData, ref int pdwbDataLen);
            
        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern Int32 CryptSetKeyParam(IntPtr hKey, Int32 dwParam, 
            ref Int32 pbData, Int32 dwFlags);

        /// <summary>
        /// Overload for byte-array parameters such as the IV, next to the one above for a single
        /// integer such as the mode.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern Int32 CryptSetKeyParam(IntPtr hKey, Int32 dwParam,
            byte[] pbData, Int32 dwFlags);

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern Int32 CryptEncrypt(IntPtr hKey, IntPtr hHash, int final, 
            int dwFlags, IntPtr pbData, ref int pdwDataLen, int dwBufLen);

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern Int32 CryptDecrypt(IntPtr hKey, IntPtr hHash, int final,
            int dwFlags, IntPtr pbData, ref int pdwDataLen);

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern Int32 CryptDestroyKey(IntPtr hKey);

        /// <summary>
        /// Provider handle shared by all transforms, acquired on first use and returned as-is by
        /// later calls.
        /// </summary>
        private static IntPtr _provider;

        private static readonly object _providerLock = new object();

        /// <summary>
        /// Returns the handle of a cryptographic provider that supports the AES block cipher.
        /// </summary>
        public static IntPtr GetAesProvider()
        {
            lock (_providerLock)
            {
            if (_provider != IntPtr.Zero)
                return _provider;
        
            // OS version-specific stuff: use Prototype(!) AES provider on XP 

            string provider = "Microsoft Enhanced RSA and AES Cryptographic Provider";
            // When the OS version is 5.1, the provider name gets a " (Prototype)" suffix, so a
            // differently named provider is requested there.
            Version v = Environment.OSVersion.Version;
            if ((v.Major == 5) && (v.Minor == 1)) 
                provider += " (Prototype)";

            // CRYPT_VERIFYCONTEXT asks for a context without a persistent key container, which is
            // enough because keys are only imported as plaintext blobs and used in memory; on
            // failure the error code is shown as eight hex digits.
            if (CryptAcquireContext(out _provider, null, provider, 
                        clsCryptoHelper.PROV_RSA_AES, clsCryptoHelper.CRYPT_VERIFYCONTEXT) == 0)
                throw new CryptographicException(string.Format("Unable to acquire AES CSP (0x{0:X8}).", 
                    Marshal.GetLastWin32Error()));
            
            return _provider;
            }
        }
    }

    /// <summary>
    /// The <b>AesCsp</b> class is an implementation of the <b>AES</b> (Advanced Encryption Standard) 
    /// block cipher as specified in <b>FIPS-197</b> (http://csrc.nist.gov/fips/fips-197.pdf). 
    /// 
    /// AES (also known as <b>Rijndael</b> algorithm) is the algorithm selected by NIST to become the 
    /// next-generation symmetric encryption standard of the United States. AES replaces 
    /// DES (Data Encryption Standard) and 3DES (Triple DES) and is a world-wide standard for symmetric 
    /// encryption. 
    /// 
    /// <b>AesCsp</b> is a subclass of the .NET <b>SymmetricAlgorithm</b> class. As such it shares the 
    /// same set of methods and properties with all other .NET symmetric algorithms. Symmetric cryptography 
    /// needs less computational resources than asymmetric cryptographic algorithms while offering the same 
    /// level of security.
    /// </summary>
    public class AesCsp : SymmetricAlgorithm
    {
        /// <summary>Created new instance of <b>AesCsp</b> class.</summary>
        public AesCsp()
        {
            // Legal key sizes from 128 to 256 in steps of 64 give 128, 192 and 256 bits, the same
            // 16, 24 and 32 bytes that ToAlgId maps; the block is fixed at 128 bits, so IVs are 16
            // bytes.
            KeySizeValue = 256;
            BlockSizeValue = 128;
            FeedbackSizeValue = BlockSizeValue;
            LegalBlockSizesValue = new KeySizes[]{new KeySizes(128, 128, 0)};
            LegalKeySizesValue = new KeySizes[]{new KeySizes(128, 256, 64)};
        }

        /// <summary>
        /// Generates random number of a given size
        /// </summary>
        internal byte[] Generate(int size)
        {
            // Uses the framework's cryptographic random generator, not System.Random, since these
            // bytes become keys and IVs.
            RandomNumberGenerator rng = RandomNumberGenerator.Create();
            byte[] data = new byte[size];
            rng.GetBytes(data);
            return data; 
        }

        /// <summary>
        /// Verify key and iv.
        /// </summary>
        /// <exception cref="CryptographicException">Key is incorrect.</exception>
        internal void CheckKeyAndIV(ref byte[] rgbKey, ref byte[] rgbIV)
        {
            if (rgbKey == null)
            {
                // A null key is replaced by random bytes of the current KeySize, e.g. 256 / 8 = 32
                // bytes; the new key reaches only the caller's ref variable and is not stored in
                // KeyValue.
                rgbKey = Generate(KeySizeValue / 8);
            }
            else if (ValidKeySize(rgbKey.Length * 8) == false)
            {
                // A 20-byte key gives 160 bits, which is not among the legal sizes, so it is
                // rejected here.
                throw new CryptographicException("Invalid key size.");
            }
            // ECB uses no IV, so any IV given is dropped and the transform sets none; other modes
            // need exactly one block, 128 / 8 = 16 bytes, and get a random IV when none is passed.
            if (ModeValue != CipherMode.ECB)
            {
                if (rgbIV == null)
                {
                    rgbIV = this.Generate(this.BlockSize / 8);
                }
                else if (rgbIV.Length*8 != this.BlockSize)
                {
                    throw new CryptographicException("Invalid IV size.");
                }
            }
            else
            {
                rgbIV = null;
            }
        }


        /// <summary>
        /// Gets or sets the mode for operation of the symmetric algorithm.
        /// </summary>
        /// <value><b>CipherMode</b> value. Default value is <b>CipherMode.CBC</b>.</value>
        public override System.Security.Cryptography.CipherMode Mode
        {
            get { return this.ModeValue; }
            set
            {
                // Only ECB and CBC are accepted, and any other mode throws at once rather than
                // when a transform is built.
                switch (value)
                {
                    case CipherMode.ECB:
                    case CipherMode.CBC:
                        ModeValue = value;
                        break;
                    default:
                        throw new CryptographicException(string.Format("Mode {0} not supported.", value));
                }
            }
        }

        /// <summary>
        /// Gets or sets the padding mode used in the symmetric algorithm.
        /// </summary>
        /// <value><b>PaddingMode</b> value. Default value is <b>PaddingMode.PKCS7</b>.</value>
        public override System.Security.Cryptography.PaddingMode Padding
        {
            get { return this.PaddingValue; }
           set
            {
                // With None, input lengths must be whole blocks; Zeros and PKCS7 padding are
                // added, and for PKCS7 also removed, by the transform in managed code.
                switch (value)
                {
                    case PaddingMode.Zeros:
                    case PaddingMode.PKCS7:
                    case PaddingMode.None:
                        PaddingValue = value;
                        break;
                    default:
                        throw new CryptographicException(string.Format("Padding mode {0} not supported.",
                                                                    value));
                }
            }
        }

        /// <summary>
        /// Generates a random initialization vector (IV) to use for the algorithm.
        /// </summary>
        public override void GenerateIV()
        {
            this.IVValue = Generate(this.BlockSizeValue / 8);
        }

        /// <summary>
        /// Generates a random key (Key) to use for the algorithm.
        /// </summary>
        public override void GenerateKey()
        {
            this.KeyValue = Generate(this.KeySizeValue / 8);
        }

        private static int ToAlgId(int keySize)
        {
            // Takes the key length in bytes, not bits: 16, 24 and 32 bytes choose the 128, 192 and
            // 256-bit algorithm ids.
            switch (keySize)
            {
                case 16:   return clsCryptoHelper.CALG_AES_128;
                case 24:   return clsCryptoHelper.CALG_AES_192;
                case 32:   return clsCryptoHelper.CALG_AES_256;
                default: throw new CryptographicException("Unsupported key length.");
            }
        }



        /// <summary>
        /// Creates a symmetric AES decryptor object using the specified key and initialization vector (IV). 
        /// </summary>
        /// <param name="rgbKey">The key to use in the symmetric algorithm.</param>
        /// <param name="rgbIV">The initialization vector to use in the symmetric algorithm.</param>
        /// <returns>The created symmetric decryptor object.</returns>
        public override System.Security.Cryptography.ICryptoTransform CreateDecryptor(byte[] rgbKey, byte[] rgbIV)
        {
            // CheckKeyAndIV runs first, so a null key has already become a generated key of
            // KeySize bits before its length picks the algorithm id.
            CheckKeyAndIV(ref rgbKey, ref rgbIV);            
            int calg = ToAlgId(rgbKey.Length);

            return new UnmanagedCryptoTransform(/*encrypt*/ false, this.BlockSizeValue, calg, rgbKey, rgbIV, 
                this.ModeValue, this.PaddingValue);
        }

        /// <summary>
        /// Creates a symmetric AES encryptor object using the specified key and initialization vector (IV). 
        /// </summary>
        /// <param name="rgbKey">The key to use in the symmetric algorithm.</param>
        /// <param name="rgbIV">The initialization vector to use in the symmetric algorithm.</param>
        /// <returns>The created symmetric encryptor object.</returns>
        public override System.Security.Cryptography.ICryptoTransform CreateEncryptor(byte[] rgbKey, byte[] rgbIV)
        {
            CheckKeyAndIV(ref rgbKey, ref rgbIV);
            int calg = ToAlgId(rgbKey.Length);
            
            return new UnmanagedCryptoTransform(/*encrypt*/ true, this.BlockSizeValue, calg, rgbKey, rgbIV, 
                this.ModeValue, this.PaddingValue);
        }
    }
}
