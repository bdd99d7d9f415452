/*
 * Starts a message search, then, keyed by a Guid result ID, reports progress, pages results, finds
 * one message's result, cancels, or removes messages from the cached results.
 */
using System;
using RalviRio.RestApi.Models;

namespace RalviRio.RestApi.Services.Interfaces
{
  public interface ISearchService
  {
    AsyncSearchStatus RunSearch(MessageSearchCriteria criteria, string userName, int? chunkCount);
    SearchResult GetSearchResults(Guid searchResultId, int? startIndex, int? count, string locale);
    SearchResult FindSearchResult(Guid searchResultId, int folderId, long messageId, string locale);
    AsyncSearchStatus GetSearchProgress(Guid searchResultId, int? chunkCount);
    void CancelSearch(Guid searchResultId);
    void RemoveMessagesFromResultCache(Guid searchResultId, MessageIdentifier[] messageIds);
  }
}
