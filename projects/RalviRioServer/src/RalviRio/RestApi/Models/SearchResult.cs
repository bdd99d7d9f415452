/*
 * Search outcome holding the search's Guid, a message count and the result items.
 */
using System;

namespace RalviRio.RestApi.Models
{
	internal sealed class SearchResult
	{
		public Guid SearchId
		{
			get;
			set;
		}

		public int MessageCount
		{
			get;
			set;
		}

		public SearchResultItem[] SearchResultItems
		{
			get;
			set;
		}
	}
}
