/*
 * A page of search results (MessageSearch, MessageSearchAsyncResultGetItems/FindItem): the messages,
 * how many the whole result has, and the ID of the cached result they come from. The client calls
 * it MessageSearchResult.
 */
using System.Collections.Generic;
using RalviRio.Common.Types;

public sealed class SearchResult2 : List<SearchResultItem>
{
	public string CacheID { get; set; }

	public int MessageCount { get; set; }
}
