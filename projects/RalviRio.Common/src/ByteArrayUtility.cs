/*
 * Turns byte arrays into lower-case hex strings (two digits per byte, so {0x0A, 0xFF} gives
 * "0aff") and back, and compares arrays by content; null maps to null both ways.
 */
using System;
using System.Text;

/// <summary>
/// Byte arrays (hashes, tokens) as lower-case hexadecimal strings and back, and compared by content.
/// </summary>
public static class ByteArrayUtility
{
	public static string ToString(byte[] data)
	{
		if (data == null)
		{
			return null;
		}
		var sb = new StringBuilder(data.Length * 2);
		foreach (byte b in data)
		{
			sb.Append(b.ToString("x2"));
		}
		return sb.ToString();
	}

	public static byte[] FromString(string hex)
	{
		if (hex == null)
		{
			return null;
		}
		// Each byte takes exactly two digits, so an odd length such as "abc" cannot be split and
		// is rejected.
		if (hex.Length % 2 != 0)
		{
			throw new FormatException("Invalid hexadecimal string.");
		}
		byte[] result = new byte[hex.Length / 2];
		for (int i = 0; i < result.Length; i++)
		{
			result[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
		}
		return result;
	}

	public static bool Compare(byte[] a, byte[] b)
	{
		if (a == null || b == null)
		{
			// True only when both are null.
			return a == b;
		}
		if (a.Length != b.Length)
		{
			return false;
		}
		for (int i = 0; i < a.Length; i++)
		{
			if (a[i] != b[i])
			{
				return false;
			}
		}
		return true;
	}
}
