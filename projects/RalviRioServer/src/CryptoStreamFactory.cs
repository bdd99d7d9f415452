/*
 * Creates AES streams whose key material travels in-band: writers emit a fresh 16-byte IV ahead of
 * the ciphertext, and readers consume it first. The legacy pair adds a random 16-byte salt before
 * that IV and derives a 32-byte key from a password, so a legacy stream reads salt, IV,
 * ciphertext.
 */
using System;
using System.IO;
using System.Security.Cryptography;

internal static class CryptoStreamFactory
{
	public static AesCryptoStream CreateCryptoStreamWrite(Stream innerStream, byte[] key, Aes aes = null)
	{
		byte[] iV = AesCryptoStream.GenerateIV();
		innerStream.Write(iV, 0, 16);
		return new AesCryptoStream(innerStream, key, iV, CryptoStreamMode.Write, aes);
	}

	[Obsolete("This method is obsolete. It supports legacy password based encryption. Use version with byte[] key instead.")]
	public static AesCryptoStream CreateCryptoStreamWriteLegacy(Stream innerStream, string password)
	{
		byte[] salt = new byte[16];
		RandomNumberGenerator.Create().GetBytes(salt);
		innerStream.Write(salt, 0, 16);
		// The same password and salt always derive the same key, which is how the reader rebuilds
		// it from the stored salt.
		byte[] key = new PasswordDeriveBytes(password, salt).GetBytes(32);
		return CreateCryptoStreamWrite(innerStream, key, null);
	}

	public static AesCryptoStream CreateCryptoStreamRead(Stream innerStream, byte[] key, Aes aes = null)
	{
		byte[] iV = new byte[16];
		StreamReadBytes(innerStream, iV);
		return new AesCryptoStream(innerStream, key, iV, CryptoStreamMode.Read, aes);
	}

	[Obsolete("This method is obsolete. It supports legacy password based encryption. Use version with byte[] key instead.")]
	public static AesCryptoStream CreateCryptoStreamReadLegacy(Stream innerStream, string password)
	{
		byte[] salt = new byte[16];
		StreamReadBytes(innerStream, salt);
		byte[] key = new PasswordDeriveBytes(password, salt).GetBytes(32);
		return CreateCryptoStreamRead(innerStream, key, null);
	}

	/// <summary>
	/// Reads exactly bytes.Length bytes and throws at end of stream.
	/// </summary>
	private static void StreamReadBytes(Stream stream, byte[] bytes)
	{
		for (int i = 0; i < bytes.Length; i++)
		{
			int value = stream.ReadByte();
			if (value == -1)
			{
				throw new IOException("Unexpected end of stream.");
			}
			bytes[i] = (byte)value;
		}
	}
}
