/*
 * Tests that CryptoStreamFactory's write and read streams round-trip data under a fixed 32-byte
 * key, that the output is a 16-byte IV followed by padded ciphertext, and that encrypting the same
 * data twice gives different output because each write uses a new IV.
 */
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace RalviRio.Tests.Storage
{
    /// <summary>The encryption of cached and recovery data: the IV goes in front, each write gets a new one.</summary>
    public class CryptoStreamTests
    {
        /// <summary>
        /// The key is the bytes 1 to 32.
        /// </summary>
        static readonly byte[] Key = Enumerable.Range(1, 32).Select(i => (byte)i).ToArray();

        static byte[] Encrypt(byte[] data)
        {
            var target = new MemoryStream();
            using (var crypto = CryptoStreamFactory.CreateCryptoStreamWrite(target, Key))
            {
                crypto.Write(data, 0, data.Length);
                // FlushFinalBlock writes the last padded block; without it the output would be
                // short and would not decrypt.
                crypto.FlushFinalBlock();
            }
            return target.ToArray();
        }

        [Fact]
        public void DataReadsBackWithTheKeyAndEachWriteUsesANewIv()
        {
            byte[] data = Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat("mailbox folder list; ", 100)));
            byte[] first = Encrypt(data);
            byte[] second = Encrypt(data);

            // The data is 21 × 100 = 2100 bytes, giving 2100 / 16 + 1 = 132 blocks of 16, so 2112
            // bytes of ciphertext plus the 16-byte IV makes 2128; the +1 also covers the full
            // padding block added when the length is a multiple of 16.
            Assert.Equal(16 + (data.Length / 16 + 1) * 16, first.Length);
            Assert.NotEqual(first.Take(16), second.Take(16));
            Assert.NotEqual(first.Skip(16), second.Skip(16));

            var plain = new MemoryStream();
            using (var crypto = CryptoStreamFactory.CreateCryptoStreamRead(new MemoryStream(first), Key))
            {
                crypto.CopyTo(plain);
            }
            Assert.Equal(data, plain.ToArray());
            // A stream of only 10 bytes cannot hold the 16-byte IV, so opening it for reading
            // throws IOException.
            Assert.Throws<IOException>(() => CryptoStreamFactory.CreateCryptoStreamRead(new MemoryStream(first.Take(10).ToArray()), Key));
        }
    }
}
