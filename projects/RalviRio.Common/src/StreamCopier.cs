using System;
using System.IO;

/// <summary>
/// Copies and reads streams.
/// </summary>
public static class StreamCopier
{
	/// <summary>
	/// Reads until count bytes are read or the stream ends; returns the number of bytes read.
	/// </summary>
	public static int ReadAsMuchAsPossible(Stream stream, byte[] buffer, int offset, int count)
	{
		int total = 0;
		while (total < count)
		{
			int read = stream.Read(buffer, offset + total, count - total);
			if (read <= 0)
				break;
			total += read;
		}
		return total;
	}

	/// <summary>
	/// Reads exactly count bytes; throws EndOfStreamException where the stream ends before.
	/// </summary>
	public static void ReadExact(Stream stream, byte[] buffer, int offset, int count)
	{
		if (ReadAsMuchAsPossible(stream, buffer, offset, count) != count)
			throw new EndOfStreamException();
	}

	/// <summary>
	/// Copies the rest of the source stream to the destination.
	/// </summary>
	public static void CopyToEnd(Stream source, Stream destination)
	{
		source.CopyTo(destination);
	}

	/// <summary>
	/// Copies length bytes; throws EndOfStreamException where the source ends before.
	/// </summary>
	public static void Copy(Stream source, Stream destination, long length)
	{
		StreamHelper.Copy(source, destination, length);
	}

	public static void CopyTo(Stream source, Stream destination)
	{
		source.CopyTo(destination);
	}

	/// <summary>
	/// The hash of the whole stream (as StreamHelper.ComputeHash).
	/// </summary>
	public static string ComputeHash(Stream stream)
	{
		return StreamHelper.ComputeHash(stream);
	}

	/// <summary>
	/// The rest of the stream as a byte array.
	/// </summary>
	public static byte[] ToByteArray(Stream stream)
	{
		using (var ms = new MemoryStream())
		{
			stream.CopyTo(ms);
			return ms.ToArray();
		}
	}
}
