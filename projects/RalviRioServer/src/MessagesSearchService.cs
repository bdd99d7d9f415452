/*
 * Search operations passed unchanged to IRestSearchService. Nothing is checked or transformed
 * here, so validation and errors come from the repository.
 */
using System;
using RalviRio.RestApi.Models;

/// <summary>
/// Holds no state other than the repository, so calls for different searches don't interact here.
/// </summary>
internal sealed class MessagesSearchService : ISearchService
{
    private readonly IRestSearchService messagesSearchRepository;

    public MessagesSearchService(IRestSearchService messagesSearchRepository)
    {
        this.messagesSearchRepository = messagesSearchRepository;
    }

    /// <summary>
    /// The nullable waitForResult goes through as given, including null.
    /// </summary>
    public AsyncSearchStatus RunSearch(MessageSearchCriteria searchCriteria, string sortCriteria, int? waitForResult)
    {
        return this.messagesSearchRepository.RunSearch(searchCriteria, sortCriteria, waitForResult);
    }

    /// <summary>
    /// The nullable paging values go through as given, so any defaults for null come from the
    /// repository.
    /// </summary>
    public SearchResult GetSearchResult(Guid searchId, int? messageIndexStart, int? messageCount, string sortCriteria)
    {
        return this.messagesSearchRepository.GetSearchResult(searchId, messageIndexStart, messageCount, sortCriteria);
    }

    public SearchResult FindSearchResult(Guid searchId, int gid, long mid, string sortCriteria)
    {
        return this.messagesSearchRepository.FindSearchResult(searchId, gid, mid, sortCriteria);
    }

    public AsyncSearchStatus GetSearchProgress(Guid searchId, int? waitForResult)
    {
        return this.messagesSearchRepository.GetSearchProgress(searchId, waitForResult);
    }

    public void CancelSearch(Guid searchId)
    {
        this.messagesSearchRepository.CancelSearch(searchId);
    }

    public void RemoveMessagesFromResultCache(Guid searchId, MessageIdentifier[] messageIdentifiers)
    {
        this.messagesSearchRepository.RemoveMessagesFromResultCache(searchId, messageIdentifiers);
    }
}
