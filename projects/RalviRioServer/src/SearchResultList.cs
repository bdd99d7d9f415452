/*
 * A search result list with a binary file format: a signature, the Int32 MessageCount, then one
 * record per message. Deserialize reads a page from that stream and FindCacheContent scans it for
 * one message; both set each returned item's Index to its position in the stored list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RalviRio.Common.Types;
using System.Linq;

sealed class SearchResultList : List<SearchResultItem>
{
	public int MessageCount { get; set; }

	private const string Signature = "SRCE1";

	public void Serialize(BinaryWriter writer)
	{
		SerializationHelper.WriteSignature
		(
			writer,
			Signature
		);

		writer.Write(MessageCount);

		for (int i = 0; i < MessageCount; i++)
			WriteItem(writer, this[i]);
	}

	public static SearchResultList Deserialize(BinaryReader reader, int? start, int? count)
	{
		SerializationHelper.RequireSignature
		(
			reader,
			Signature
		);

		var result = new SearchResultList();
		result.MessageCount = reader.ReadInt32();

		// A missing or non-positive start becomes 0, and a missing, negative or too-large count
		// means the whole list. Example: with MessageCount 10, start 3 and count 4, records 0 to 6
		// are read and 3 to 6 are kept; with count 20, all 10 are read and 3 to 9 are kept.
		start = (start.HasValue) && (start > 0) ? start ?? 0 : 0;
		count = count.HasValue && 0 <= count && count <= result.MessageCount
			? count ?? 0
			: result.MessageCount;

		for (int i = 0; i < result.MessageCount && i < start + count; i++)
		{
			// Records vary in length because of their strings, so the ones before start must still
			// be read to reach the page.
			SearchResultItem item = ReadItem(reader);

			if (i >= start)
			{
				item.Index = i;
				result.Add(item);
			}
		}

		return result;
	}

	public static SearchResultList FindCacheContent(BinaryReader reader, int gid, long mid)
	{
		SerializationHelper.RequireSignature(reader, Signature);

		var result = new SearchResultList();
		result.MessageCount = reader.ReadInt32();

		for (int i = 0; i < result.MessageCount; i++)
		{
			SearchResultItem item = ReadItem(reader);

			if (item.Gid == gid && item.Mid == mid)
			{
				item.Index = i;
				result.Add(item);

				break;
			}
		}

		return result;
	}

	static void WriteItem(BinaryWriter writer, SearchResultItem item)
	{
		writer.Write(item.Gid);
		writer.Write(item.Mid);
		SerializationHelper.WriteString(writer, item.Folder);
		BinaryStringWriter.MSWriteDateTimeUtc(writer, item.Date);
		SerializationHelper.WriteString(writer, item.FromOrTo);
		SerializationHelper.WriteString(writer, item.Subject);
		writer.Write((int)item.Flags);
	}

	static SearchResultItem ReadItem(BinaryReader reader)
	{
		SearchResultItem result = new SearchResultItem();
		// Fields must be read in exactly the order WriteItem writes them.
		result.Gid = reader.ReadInt32();
		result.Mid = reader.ReadInt64();
		result.Folder = SerializationHelper.ReadString(reader);
		result.Date = BinaryStringReader.MSReadDateTimeUtc(reader);
		result.FromOrTo = SerializationHelper.ReadString(reader);
		result.Subject = SerializationHelper.ReadString(reader);
		result.Flags = (MessageFlags)reader.ReadInt32();

		return result;
	}

	public bool RemoveMessage(int gid, long mid)
	{
		var messages = this.Where(x => x.Gid == gid && x.Mid == mid)
			.ToArray();

		if (messages.Length == 0)
			return false;

		foreach (var msg in messages)
			Remove(msg);

		// MessageCount is brought back in line with the actual item count, since Serialize writes
		// that many records.
		MessageCount = Count;

		return true;
	}
}
