/*
 * A page of search results (MessageSearch, MessageSearchAsyncResultGetItems/FindItem): the messages,
 * how many the whole result has, and the ID of the cached result they come from. The client calls
 * it MessageSearchResult. Over the RPC it travels whole (Serialize/Deserialize): as JSON a list would
 * lose CacheID and MessageCount.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using RalviRio.Common.Types;

public sealed class SearchResult2 : List<SearchResultItem>
{
	public string CacheID { get; set; }

	public int MessageCount { get; set; }

	public void Serialize(BinaryWriter writer)
	{
		SerializationHelper.WriteString(writer, CacheID);
		writer.Write(MessageCount);
		SerializationHelper.WriteString(writer, JsonConvert.SerializeObject(ToArray()));
	}

	public static SearchResult2 Deserialize(BinaryReader reader)
	{
		var result = new SearchResult2();
		result.CacheID = SerializationHelper.ReadString(reader);
		result.MessageCount = reader.ReadInt32();
		result.AddRange(JsonConvert.DeserializeObject<SearchResultItem[]>(SerializationHelper.ReadString(reader)));
		return result;
	}
}
