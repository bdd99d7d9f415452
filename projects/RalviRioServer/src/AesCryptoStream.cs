using System.IO;
using System.Security.Cryptography;

/// <summary>
/// Encrypts into or decrypts from an inner stream with AES (CBC, PKCS7 padding) under the given key and IV;
/// <see cref="CryptoStreamFactory"/> writes and reads the IV in front of the data.
/// </summary>
internal sealed class AesCryptoStream : CryptoStream
{
	public AesCryptoStream(Stream innerStream, byte[] key, byte[] iv, CryptoStreamMode mode, Aes aes = null)
		: base(innerStream, CreateTransform(key, iv, mode, aes), mode)
	{
	}

	public static byte[] GenerateIV()
	{
		byte[] iv = new byte[16];
		using (var random = RandomNumberGenerator.Create())
		{
			random.GetBytes(iv);
		}
		return iv;
	}

	private static ICryptoTransform CreateTransform(byte[] key, byte[] iv, CryptoStreamMode mode, Aes aes)
	{
		Aes algorithm = aes ?? Aes.Create();
		algorithm.Mode = CipherMode.CBC;
		algorithm.Padding = PaddingMode.PKCS7;
		return mode == CryptoStreamMode.Write ? algorithm.CreateEncryptor(key, iv) : algorithm.CreateDecryptor(key, iv);
	}
}
