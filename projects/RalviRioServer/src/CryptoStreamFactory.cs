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
		byte[] array = new byte[16];
		RandomNumberGenerator.Create().GetBytes(array);
		innerStream.Write(array, 0, 16);
		byte[] key = new PasswordDeriveBytes(password, array).GetBytes(32);
		return CreateCryptoStreamWrite(innerStream, key, null);
	}

	public static AesCryptoStream CreateCryptoStreamRead(Stream innerStream, byte[] key, Aes aes = null)
	{
		byte[] array = new byte[16];
		StreamReadBytes(innerStream, array);
		return new AesCryptoStream(innerStream, key, array, CryptoStreamMode.Read, aes);
	}

	[Obsolete("This method is obsolete. It supports legacy password based encryption. Use version with byte[] key instead.")]
	public static AesCryptoStream CreateCryptoStreamReadLegacy(Stream innerStream, string password)
	{
		byte[] array = new byte[16];
		StreamReadBytes(innerStream, array);
		byte[] key = new PasswordDeriveBytes(password, array).GetBytes(32);
		return CreateCryptoStreamRead(innerStream, key, null);
	}

	private static void StreamReadBytes(Stream stream, byte[] bytes)
	{
		for (int i = 0; i < bytes.Length; i++)
		{
			int num = stream.ReadByte();
			if (num == -1)
			{
				throw new IOException("Unexpected end of stream.");
			}
			bytes[i] = (byte)num;
		}
	}
}
