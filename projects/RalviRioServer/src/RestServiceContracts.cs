/*
 * Declares the service layer behind a REST API for archives, folders, messages, saved searches,
 * searches and user profiles, along with URL protection and exception handling. Most areas have
 * two interfaces with matching methods: an IRest one, and a plain one such as
 * IRetrieveMessageService or ISavedSearchStore. Messages are addressed by an int gid together with
 * a long mid. Searches are addressed by a Guid, which later calls use to page, find, poll, cancel
 * or trim results.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using RalviRio.RestApi.Models;

internal interface IServiceClientProvider
{
	/// <summary>
	/// Picks the ServiceClient2 to use from the incoming HttpRequestMessage.
	/// </summary>
	ServiceClient2 GetServiceClient(HttpRequestMessage request);
}

internal interface IRestFolderService
{
	/// <summary>
	/// Folders are named by an archive name plus a sub-path inside it, and moving a folder takes
	/// both pairs, so it can cross archives.
	/// </summary>
	bool FolderExists(string archiveName, string subPath);

	IEnumerable<Folder> GetSubFolders(string archiveName, string subPath, bool recursive);

	void MoveFolder(string oldArchiveName, string oldSubPath, string newArchiveName, string newSubPath);

	void CreateFolder(string archiveName, string subPath);
}

internal interface IRestArchiveService
{
	IEnumerable<ArchiveInfo> GetArchives();
}

internal interface IRestMessageService
{
	/// <summary>
	/// gid and mid together identify one message; every method here except SendMessagesViaSmtp
	/// takes both.
	/// </summary>
	Message GetMessage(int gid, long mid);

	MessageWithHtmlBody GetMessageWithHtmlBody(int gid, long mid);

	MessageWithPlainTextBody GetMessageWithPlainTextBody(int gid, long mid);

	MessageArchiveInformation GetMessageArchiveInfo(int gid, long mid);

	MessageHeaderInformation GetMessageHeaderInformation(int gid, long mid);

	MessageHtmlBody GetMessageBodyAsHtml(int gid, long mid);

	MessagePlainTextBody GetMessageBodyAsPlainText(int gid, long mid);

	/// <summary>
	/// fileFormat is a plain string, so the interface itself does not limit which formats may be
	/// requested.
	/// </summary>
	Stream DownloadMessage(int gid, long mid, string fileFormat);

	/// <summary>
	/// An attachment needs the message's gid and mid plus attachmentType, attachmentId and
	/// attachmentName.
	/// </summary>
	Stream DownloadAttachment(int gid, long mid, string attachmentType, long attachmentId, string attachmentName);

	void DeleteMessage(int gid, long mid, string reason);

	void MoveMessage(int gid, long mid, string folder);

	/// <summary>
	/// Takes an array of MessageIdentifier values, so one call can send several messages to a
	/// single recipient with one subject and body.
	/// </summary>
	void SendMessagesViaSmtp(MessageIdentifier[] messageIdentifiers, string recipient, string subject, string body);
}

internal interface IRestSavedSearchService
{
	IEnumerable<string> GetSavedSearchesByUserName(string userName);

	SavedSearchMessageCriteria GetSavedSearch(string userName, string searchName);

	/// <summary>
	/// Add and Update both take and return a SavedSearchMessageCriteria, keyed by userName and
	/// searchName.
	/// </summary>
	SavedSearchMessageCriteria AddSavedSearch(string userName, string searchName, SavedSearchMessageCriteria savedSearch);

	SavedSearchMessageCriteria UpdateSavedSearch(string userName, string searchName, SavedSearchMessageCriteria savedSearch);

	bool SavedSearchExists(string userName, string searchName);

	void DeleteSavedSearch(string userName, string searchName);

	/// <summary>
	/// Renames through a Move model; ISavedSearchStore exposes the same shape as MoveSavedSearch.
	/// </summary>
	void RenameSavedSearch(string userName, Move renameModel);
}

internal interface IRestSearchService
{
	/// <summary>
	/// waitForResult is nullable. The other search methods take the search's Guid, called cacheId
	/// here and searchId in ISearchService.
	/// </summary>
	AsyncSearchStatus RunSearch(MessageSearchCriteria searchCriteria, string sortCriteria, int? waitForResult);

	/// <summary>
	/// messageIndexStart and messageCount are both nullable, so a caller may leave either one
	/// unset.
	/// </summary>
	SearchResult GetSearchResult(Guid cacheId, int? messageIndexStart, int? messageCount, string sortCriteria);

	/// <summary>
	/// Looks up a single message, by gid and mid, within a cached search result.
	/// </summary>
	SearchResult FindSearchResult(Guid cacheId, int gid, long mid, string sortCriteria);

	AsyncSearchStatus GetSearchProgress(Guid cacheId, int? waitForResult);

	void CancelSearch(Guid cacheId);

	/// <summary>
	/// Removes only the listed messages from the cached result of the given search.
	/// </summary>
	void RemoveMessagesFromResultCache(Guid searchId, MessageIdentifier[] messageIdentifiers);
}

internal interface IArchiveQuery
{
	IEnumerable<ArchiveInfo> GetArchives();
}

internal interface IFolderService
{
	bool FolderExists(string archiveName, string subPath);

	/// <summary>
	/// IFolderService splits the tree call into overloads with and without subPath, while
	/// IRestFolderService always takes subPath.
	/// </summary>
	IEnumerable<Folder> GetFolderTree(string archiveName, bool recursive);

	IEnumerable<Folder> GetFolderTree(string archiveName, string subPath, bool recursive);

	void MoveFolder(string oldArchiveName, string oldSubPath, string newArchiveName, string newSubPath);

	void CreateFolder(string archiveName, string subPath);
}

internal interface IRetrieveMessageService
{
	Message RetrieveMessage(int gid, long mid);

	MessageWithHtmlBody RetrieveMessageWithHtmlBody(int gid, long mid);

	MessageWithPlainTextBody RetrieveMessageWithPlainTextBody(int gid, long mid);

	MessageArchiveInformation GetMessageArchiveInfo(int gid, long mid);

	MessageHeaderInformation GetMessageHeaderInformation(int gid, long mid);

	MessageHtmlBody GetMessageBodyAsHtml(int gid, long mid);

	MessagePlainTextBody GetMessageBodyAsPlainText(int gid, long mid);

	Stream DownloadMessage(int gid, long mid, string fileFormat);

	void DeleteMessage(int gid, long mid, string reason);

	Stream DownloadAttachment(int gid, long mid, string attachmentType, long attachmentId, string attachmentName);

	void MoveMessage(int gid, long mid, string folder);

	/// <summary>
	/// Takes a single ResendEnvelope, where IRestMessageService passes identifiers, recipient,
	/// subject and body separately.
	/// </summary>
	void ResendMessagesViaSmtp(ResendEnvelope resendEnvelope);
}

internal interface ISavedSearchStore
{
	SavedSearchMessageCriteria GetSavedSearch(string userName, string searchName);

	SavedSearchMessageCriteria AddSavedSearch(string userName, string searchName, SavedSearchMessageCriteria savedSearch);

	SavedSearchMessageCriteria UpdateSavedSearch(string userName, string searchName, SavedSearchMessageCriteria savedSearch);

	void DeleteSavedSearch(string userName, string searchName);

	void MoveSavedSearch(string userName, Move moveModel);

	IEnumerable<string> GetSavedSearchesByUserName(string userName);

	bool SavedSearchExists(string userName, string searchName);
}

internal interface ISearchService
{
	AsyncSearchStatus RunSearch(MessageSearchCriteria searchCriteria, string sortCriteria, int? waitForResult);

	SearchResult GetSearchResult(Guid searchId, int? messageIndexStart, int? messageCount, string sortCriteria);

	SearchResult FindSearchResult(Guid searchId, int gid, long mid, string sortCriteria);

	AsyncSearchStatus GetSearchProgress(Guid searchId, int? waitForResult);

	void CancelSearch(Guid searchId);

	void RemoveMessagesFromResultCache(Guid searchId, MessageIdentifier[] messageIdentifiers);
}

internal interface IUserProfileService
{
	UserInfo GetUserInformation();

	void ChangeOwnPassword(ChangePassword model);
}

internal interface IUrlProtector
{
	string ProtectAndRegisterUrl(string url);

	/// <summary>
	/// IsUrlValid takes both a token and the URL, so a check needs the URL as well as the token.
	/// </summary>
	bool IsUrlValid(string token, string url);
}

internal interface IExceptionHandler
{
	/// <summary>
	/// Turns an exception into an HttpResponseMessage built for the given request.
	/// </summary>
	HttpResponseMessage HandleException(HttpRequestMessage request, Exception exception);
}
