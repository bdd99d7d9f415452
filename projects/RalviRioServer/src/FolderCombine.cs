/*
 * A list of (folder ID, folder name) pairs that can be packed into one binary blob and read back,
 * so that many folders fit in a single database row. Serialize writes the "MSFC1" signature and a
 * variable-length count, then per entry the ID, a prefix length, a suffix length and the name's
 * characters. Deserialize rebuilds each name from a prefix of the previous name plus the stored
 * suffix. FromFolderID and ToFolderID give the smallest and largest IDs, which are used as the
 * range of a stored row.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

internal sealed class FolderCombine : List<KeyValuePair<long, string>>
{
	public const int FolderCombineMaxCount = 10000;

	public FolderCombine()
	{
	}

	public FolderCombine(int capacity) : base(capacity)
	{
	}

	public FolderCombine(IEnumerable<KeyValuePair<long, string>> collection) : base(collection)
	{
	}

	/// <summary>
	/// Splits total into the fewest chunks of at most 10000 and returns the even chunk size,
	/// rounded up. Example: total 25000 needs 3 chunks, and 25000 / 3 = 8333 remainder 1, giving
	/// 8334.
	/// </summary>
	public static int GetBestCount(int total)
	{
		if (total == 0)
		{
			return 0;
		}
		var combineCount = total / FolderCombineMaxCount + (total % FolderCombineMaxCount <= 0 ? 0 : 1);
		return total / combineCount + (total % combineCount <= 0 ? 0 : 1);
	}

	public byte[] Serialize()
	{
		byte[] result;
		using (var memStream = new RalviRio.Core.MSMemoryStream())
		{
			var binaryWriter = new BinaryWriter(memStream, Encoding.UTF8);
			SerializationHelper.WriteSignature(binaryWriter, "MSFC1");
			BinaryStringWriter.MSWriteVInt32(binaryWriter, Count);
			for (var i = 0; i < Count; i++)
			{
				BinaryStringWriter.MSWriteVInt64(binaryWriter, this[i].Key);
				// The prefix length written is always zero, so every name is stored in full,
				// though Deserialize also handles non-zero prefixes.
				BinaryStringWriter.MSWriteVInt32(binaryWriter, 0);
				var charArray = this[i].Value.ToCharArray();
				// The length counts chars; BinaryWriter encodes them as UTF-8 and ReadChars reads
				// back that many chars.
				BinaryStringWriter.MSWriteVInt32(binaryWriter, charArray.Length);
				binaryWriter.Write(charArray);
			}
			binaryWriter.Flush();
			result = memStream.ToArray();
		}
		return result;
	}

	public static FolderCombine Deserialize(byte[] data)
	{
		FolderCombine result;
		using (var memoryStream = new MemoryStream(data))
		{
			var binaryReader = new BinaryReader(memoryStream, Encoding.UTF8);
			SerializationHelper.RequireSignature(binaryReader, "MSFC1");
			var count = BinaryStringReader.MSReadVInt32(binaryReader);
			var folderCombine = new FolderCombine(count);
			var previousName = string.Empty;
			for (var i = 0; i < count; i++)
			{
				var folderID = BinaryStringReader.MSReadVInt64(binaryReader);
				var prefixLength = BinaryStringReader.MSReadVInt32(binaryReader);
				var suffixLength = BinaryStringReader.MSReadVInt32(binaryReader);
				// The prefix comes from the previous name; a prefix longer than that name makes
				// Substring throw.
				var folderName = previousName.Substring(0, prefixLength) + new string(binaryReader.ReadChars(suffixLength));
				folderCombine.Add(new KeyValuePair<long, string>(folderID, folderName));
				previousName = folderName;
			}
			result = folderCombine;
		}
		return result;
	}

	public long FromFolderID
	{
		get
		{
			if (Count == 0)
			{
				throw new InvalidOperationException("The folder combine is empty.");
			}
			var fromFolderID = this[0].Key;
			// Every entry is scanned because the list is not kept sorted; an empty list throws, so
			// an empty combine must be deleted rather than ranged.
			for (var i = 0; i < Count; i++)
			{
				fromFolderID = Math.Min(fromFolderID, this[i].Key);
			}
			return fromFolderID;
		}
	}

	public long ToFolderID
	{
		get
		{
			if (Count == 0)
			{
				throw new InvalidOperationException("The folder combine is empty.");
			}
			var toFolderID = this[0].Key;
			for (var i = 0; i < Count; i++)
			{
				toFolderID = Math.Max(toFolderID, this[i].Key);
			}
			return toFolderID;
		}
	}
}
