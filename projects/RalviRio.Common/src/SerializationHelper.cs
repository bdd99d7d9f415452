/*
 * SerializationHelper holds the encoding itself, and BinaryStringReader and BinaryStringWriter
 * only forward to it. Both sides of a stream stay in step as long as each value is read with the
 * method that matches its writer. Integers are unsigned base-128 groups, low group first. Strings
 * and byte arrays share one length prefix, where 0 means null and n + 1 means n bytes follow.
 * Readers check that length against a limit before allocating, and they throw EndOfStreamException
 * when the data is short.
 */
using System;
using System.IO;
using System.Text;

/// <summary>
/// The binary encoding of the remote calls and stored records: 7-bit variable-length integers, strings as their UTF-8
/// length plus one (0 for null) followed by the bytes, and ASCII signatures.
/// </summary>
public static class SerializationHelper
{
	/// <summary>
	/// Each byte carries 7 bits, low bits first, with 0x80 set on every byte but the last. For
	/// example, 300 is written as 0xAC then 0x02. A negative value is cast to ulong, so -1 takes 10
	/// bytes.
	/// </summary>
	public static void WriteVInt64(BinaryWriter writer, long value)
	{
		ulong v = unchecked((ulong)value);
		while (v >= 0x80)
		{
			writer.Write((byte)(v | 0x80));
			v >>= 7;
		}
		writer.Write((byte)v);
	}

	/// <summary>
	/// Takes at most 10 bytes, at shifts 0 to 63. Bits that would land past bit 64 in the tenth
	/// byte are dropped. A tenth byte that still has 0x80 set ends the loop, and the method throws.
	/// </summary>
	public static long ReadVInt64(BinaryReader reader)
	{
		ulong value = 0;
		for (int shift = 0; shift < 70; shift += 7)
		{
			byte b = reader.ReadByte();
			value |= (ulong)(b & 0x7F) << shift;
			if ((b & 0x80) == 0)
				return unchecked((long)value);
		}
		throw new InvalidDataException("Invalid variable-length integer.");
	}

	public static void WriteVInt32(BinaryWriter writer, int value)
	{
		// The cast to uint keeps a negative int to 5 bytes. For example, -1 is written as
		// 4294967295 instead of the 10-byte long form.
		WriteVInt64(writer, unchecked((uint)value));
	}

	public static int ReadVInt32(BinaryReader reader)
	{
		// Keeps only the low 32 bits of the decoded value, so 4294967295 comes back as -1.
		return unchecked((int)(uint)ReadVInt64(reader));
	}

	/// <summary>
	/// Null writes the prefix 0, and the empty string writes 1 with no bytes, so ReadString can
	/// tell them apart. The prefix counts UTF-8 bytes, not characters.
	/// </summary>
	public static void WriteString(BinaryWriter writer, string value)
	{
		if (value == null)
		{
			WriteVInt32(writer, 0);
			return;
		}
		byte[] bytes = Encoding.UTF8.GetBytes(value);
		WriteVInt32(writer, bytes.Length + 1);
		writer.Write(bytes);
	}

	public static string ReadString(BinaryReader reader)
	{
		return ReadString(reader, int.MaxValue);
	}

	/// <summary>
	/// Reads a string of at most maxLength bytes; a longer one throws InvalidDataException.
	/// </summary>
	public static string ReadString(BinaryReader reader, int maxLength)
	{
		int length = ReadVInt32(reader);
		if (length == 0)
			return null;
		length--;
		// maxLength is compared with the UTF-8 byte count, so a limit of 1024 can hold fewer than
		// 1024 characters.
		if (length < 0 || length > maxLength)
			throw new InvalidDataException("String too long.");
		// BinaryReader.ReadBytes returns fewer bytes at the end of the stream instead of throwing,
		// which is why the length is checked afterwards.
		byte[] bytes = reader.ReadBytes(length);
		if (bytes.Length != length)
			throw new EndOfStreamException();
		return Encoding.UTF8.GetString(bytes);
	}

	public static void WriteBytes(BinaryWriter writer, byte[] value)
	{
		if (value == null)
		{
			WriteVInt32(writer, 0);
			return;
		}
		WriteVInt32(writer, value.Length + 1);
		writer.Write(value);
	}

	/// <summary>
	/// Uses the same prefix as ReadString. The limit is checked before the buffer is allocated.
	/// </summary>
	public static byte[] ReadBytes(BinaryReader reader, int maxLength)
	{
		int length = ReadVInt32(reader);
		if (length == 0)
			return null;
		length--;
		if (length < 0 || length > maxLength)
			throw new InvalidDataException("Data too long.");
		byte[] bytes = reader.ReadBytes(length);
		if (bytes.Length != length)
			throw new EndOfStreamException();
		return bytes;
	}

	/// <summary>
	/// Writes the raw ASCII bytes with no length prefix. The reader must already know the signature
	/// to know how many bytes to take.
	/// </summary>
	public static void WriteSignature(BinaryWriter writer, string signature)
	{
		writer.Write(Encoding.ASCII.GetBytes(signature));
	}

	/// <summary>
	/// Reads the signature; data that does not begin with it throws InvalidDataException.
	/// </summary>
	public static void RequireSignature(BinaryReader reader, string signature)
	{
		byte[] expected = Encoding.ASCII.GetBytes(signature);
		// Reads exactly as many bytes as the signature has, so after a match the reader stands
		// right after it. The length check catches data that ends early.
		byte[] actual = reader.ReadBytes(expected.Length);
		if (!ArrayHelper.StartsWith(actual, expected, null) || actual.Length != expected.Length)
			throw new InvalidDataException("The data does not begin with the signature " + signature + ".");
	}
}

/// <summary>
/// Reads what BinaryStringWriter writes (the encoding of SerializationHelper).
/// </summary>
public static class BinaryStringReader
{
	/// <summary>
	/// Counted in bytes, not characters.
	/// </summary>
	private const int ShortStringMaxLength = 1024;

	public static int MSReadVInt32(BinaryReader reader)
	{
		return SerializationHelper.ReadVInt32(reader);
	}

	public static long MSReadVInt64(BinaryReader reader)
	{
		return SerializationHelper.ReadVInt64(reader);
	}

	public static string MSReadString(BinaryReader reader)
	{
		return SerializationHelper.ReadString(reader);
	}

	/// <summary>
	/// A string of at most 1024 bytes, as sent by clients before they are signed in.
	/// </summary>
	public static string MSReadSafeShortString(BinaryReader reader)
	{
		return SerializationHelper.ReadString(reader, ShortStringMaxLength);
	}

	public static RalviRio.Core.MSBinaryString MSReadBinaryString(BinaryReader reader, int maxLength)
	{
		// A null value (prefix 0) comes back as an empty array, so this reader does not tell null
		// and empty apart.
		return new RalviRio.Core.MSBinaryString(SerializationHelper.ReadBytes(reader, maxLength) ?? new byte[0]);
	}

	public static byte[] MSReadBytes(BinaryReader reader)
	{
		return SerializationHelper.ReadBytes(reader, int.MaxValue);
	}

	public static DateTime MSReadDateTimeUtc(BinaryReader reader)
	{
		// Pairs with MSWriteDateTimeUtc, which converts to UTC before ToBinary. The result here is
		// always a UTC-kind DateTime.
		return DateTime.FromBinary(SerializationHelper.ReadVInt64(reader)).ToUniversalTime();
	}
}

/// <summary>
/// Writes the encoding of SerializationHelper.
/// </summary>
public static class BinaryStringWriter
{
	public static void MSWriteVInt32(BinaryWriter writer, int value)
	{
		SerializationHelper.WriteVInt32(writer, value);
	}

	public static void MSWriteVInt64(BinaryWriter writer, long value)
	{
		SerializationHelper.WriteVInt64(writer, value);
	}

	public static void MSWriteString(BinaryWriter writer, string value)
	{
		SerializationHelper.WriteString(writer, value);
	}

	public static void MSWriteBinaryString(BinaryWriter writer, RalviRio.Core.MSBinaryString value)
	{
		SerializationHelper.WriteBytes(writer, value.ToByteArray());
	}

	public static void MSWriteBytes(BinaryWriter writer, byte[] value)
	{
		SerializationHelper.WriteBytes(writer, value);
	}

	public static void MSWriteDateTimeUtc(BinaryWriter writer, DateTime value)
	{
		// ToUniversalTime treats an Unspecified-kind value as local time before converting it.
		SerializationHelper.WriteVInt64(writer, value.ToUniversalTime().ToBinary());
	}
}
