/*
 * MessageSearchService starts server searches that are identified by a Guid. It then polls their
 * status, pages through or locates their results, removes items from the cached results, and
 * cancels searches. A search must first be started with RunSearch, and its id is then passed as a
 * string to every later call. Status replies go through HandleError, which turns search errors
 * into ApiException.
 */
using System;
using RalviRio.Common.Interfaces;

#region using directives

using AutoMapper;
using RalviRio.RestApi.Models;
#endregion

internal sealed class MessageSearchService : IRestSearchService
{
    #region Fields
    private readonly IServerHandle ralviRioServiceManager;
    #endregion

    #region Constructors
    public MessageSearchService(IServerHandle ralviRioServiceManager)
    {
        this.ralviRioServiceManager = ralviRioServiceManager;
    }
    #endregion

    #region IRestSearchService Members
    public AsyncSearchStatus RunSearch(MessageSearchCriteria searchCriteria, string sortCriteria, int? waitForResult)
    {
        var messageSearchCriteria = Mapper.Map<RalviRio.Common.Types.MessageSearchCriteria>(searchCriteria);
        // Both sortCriteria and waitForResult are passed through unchanged.
        var searchStatus = this.ralviRioServiceManager.Server.MessageSearchAsyncRun(messageSearchCriteria, sortCriteria, waitForResult);
        HandleError(searchStatus);
        return Mapper.Map<AsyncSearchStatus>(searchStatus);
    }

    public SearchResult GetSearchResult(Guid searchId, int? messageIndexStart, int? messageCount, string sortCriteria)
    {
        // messageIndexStart and messageCount select a page, and null values are passed through as
        // they are.
        var messages = this.ralviRioServiceManager.Server.MessageSearchAsyncResultGetItems(searchId.ToString(), messageIndexStart, messageCount, sortCriteria);
        // MessageCount is read from the server reply, while the items are produced by mapping the
        // reply itself into a SearchResultItem array.
        return new SearchResult
        {
            SearchId = searchId,
            MessageCount = messages.MessageCount,
            SearchResultItems = Mapper.Map<SearchResultItem[]>(messages)
        };
    }

    public SearchResult FindSearchResult(Guid searchId, int gid, long mid, string sortCriteria)
    {
        // This looks up one message by gid and mid within the search's results and returns it in
        // the same SearchResult shape as a page.
        var messages = this.ralviRioServiceManager.Server.MessageSearchAsyncResultFindItem(searchId.ToString(), gid, mid, sortCriteria);
        return new SearchResult
        {
            SearchId = searchId,
            MessageCount = messages.MessageCount,
            SearchResultItems = Mapper.Map<SearchResultItem[]>(messages)
        };
    }

    public AsyncSearchStatus GetSearchProgress(Guid searchId, int? waitForResult)
    {
        var searchStatus = this.ralviRioServiceManager.Server.MessageSearchAsyncGetStatus(searchId.ToString(), waitForResult);
        HandleError(searchStatus);
        return Mapper.Map<AsyncSearchStatus>(searchStatus);
    }

    public void CancelSearch(Guid searchId)
    {
        this.ralviRioServiceManager.Server.MessageSearchAsyncCancelAsync(searchId.ToString());
    }

    public void RemoveMessagesFromResultCache(Guid searchId, MessageIdentifier[] messageIdentifiers)
    {
        // The identifiers are mapped to the common type and removed only from the results cached
        // for this searchId.
        var messageIds = Mapper.Map<RalviRio.Common.Types.MessageIdentifier[]>(messageIdentifiers);
        this.ralviRioServiceManager.Server.MessageSearchAsyncResultRemoveItems(searchId.ToString(), messageIds);
    }
    #endregion

    private static void HandleError(RalviRio.Common.Search.AsyncSearchStatus asyncSearchStatus)
    {
        // Only the Unspecified and AccessDenied codes throw; every other code returns normally, so
        // the status is then mapped and returned.
        switch (asyncSearchStatus.ErrorCode)
        {
            case RalviRio.Common.Search.AsyncSearchErrorCode.Unspecified:
                // If InnerErrorCode is null, the error is reported as GenericInternalError.
                throw new ApiException(asyncSearchStatus.ErrorMessage, asyncSearchStatus.InnerErrorCode ?? ApiErrorCode.GenericInternalError);
            case RalviRio.Common.Search.AsyncSearchErrorCode.AccessDenied:
                throw new ApiException(asyncSearchStatus.ErrorMessage, ApiErrorCode.AccessDenied);
        }
    }
}
