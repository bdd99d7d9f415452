using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Stream copying (plain and compressed), reading, hashing and conversions (the client calls it StreamCopier). Hashes are the SHA-1 of the data as lowercase hexadecimal.
/// </summary>
public static class StreamHelper
{
	private const int BufferSize = 81920;

	public static void CopyToEnd(Stream source, Stream destination)
	{
		source.CopyTo(destination, BufferSize);
	}

	public static void CopyToEndWithAsLargeAsPossibleBuffer(Stream source, Stream destination, int bufferSize)
	{
		source.CopyTo(destination, bufferSize);
	}

	/// <summary>
	/// Copies length bytes; throws EndOfStreamException where the source ends before.
	/// </summary>
	public static void Copy(Stream source, Stream destination, long length)
	{
		var buffer = new byte[BufferSize];
		while (length > 0)
		{
			int read = source.Read(buffer, 0, (int)Math.Min(buffer.Length, length));
			if (read <= 0)
				throw new EndOfStreamException();
			destination.Write(buffer, 0, read);
			length -= read;
		}
	}

	/// <summary>
	/// Writes the rest of the source deflate-compressed to the destination (which stays open).
	/// </summary>
	public static void CopyToEndCompress(Stream source, Stream destination)
	{
		using (var deflate = new DeflateStream(destination, CompressionMode.Compress, true))
		{
			source.CopyTo(deflate, BufferSize);
		}
	}

	/// <summary>
	/// Writes the rest of the deflate-compressed source decompressed to the destination.
	/// </summary>
	public static void CopyToEndDecompress(Stream source, Stream destination)
	{
		using (var deflate = new DeflateStream(source, CompressionMode.Decompress, true))
		{
			deflate.CopyTo(destination, BufferSize);
		}
	}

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

	public static void CopyTo(Stream source, Stream destination)
	{
		source.CopyTo(destination, BufferSize);
	}

	/// <summary>
	/// The rest of the stream as a byte array.
	/// </summary>
	public static byte[] ToByteArray(Stream stream)
	{
		using (var ms = new MemoryStream())
		{
			stream.CopyTo(ms, BufferSize);
			return ms.ToArray();
		}
	}

	public static Stream GetAsStream(string text)
	{
		return new MemoryStream(Encoding.UTF8.GetBytes(text ?? string.Empty), false);
	}

	/// <summary>
	/// The hash of the whole stream (read from its start).
	/// </summary>
	public static string ComputeHash(Stream stream)
	{
		if (stream.CanSeek)
			stream.Seek(0, SeekOrigin.Begin);
		return ComputeHashNoSeek(stream);
	}

	/// <summary>
	/// The hash of the rest of the stream (read from where it stands).
	/// </summary>
	public static string ComputeHashNoSeek(Stream stream)
	{
		using (var sha1 = SHA1.Create())
		{
			return ToHex(sha1.ComputeHash(stream));
		}
	}

	public static string ComputeHash(byte[] data)
	{
		using (var sha1 = SHA1.Create())
		{
			return ToHex(sha1.ComputeHash(data));
		}
	}

	private static string ToHex(byte[] hash)
	{
		var sb = new StringBuilder(hash.Length * 2);
		foreach (byte b in hash)
			sb.Append(b.ToString("x2"));
		return sb.ToString();
	}

	/// <summary>
	/// The number of lines of the whole stream (a last line without line break counts).
	/// </summary>
	public static long ComputeLineCount(Stream stream)
	{
		if (stream.CanSeek)
			stream.Seek(0, SeekOrigin.Begin);
		var buffer = new byte[BufferSize];
		long lines = 0;
		byte last = (byte)'\n';
		int read;
		while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
		{
			for (int i = 0; i < read; i++)
			{
				if (buffer[i] == (byte)'\n')
					lines++;
			}
			last = buffer[read - 1];
		}
		if (last != (byte)'\n')
			lines++;
		return lines;
	}
}
