using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using RalviRio.Connectors.Mailboxes;

/// <summary>
/// Provider class for the Microsoft 365 Graph API based mailbox access.
/// </summary>
internal sealed class GraphMailboxStore : IMessageStore, IDisposable
{
	// Public methods
	
	/// <summary>
	/// Initializes a new instance of the <see cref="GraphMailboxStore" /> class.
	/// </summary>
	/// <param name="mailboxEmailAddress">SMTP mail address of the mailbox to connect to.</param>
	/// <param name="authentication">The object for currently active Microsoft 365 authentication.</param>
	/// <exception cref="ArgumentNullException">Thrown if <paramref name="mailboxEmailAddress" /> or <paramref name="authentication" /> is null.</exception>
	public GraphMailboxStore(string mailboxEmailAddress, IGraphAuthentication authentication)
	{
		if (mailboxEmailAddress == null)
		{
			throw new ArgumentNullException(nameof(mailboxEmailAddress));
		}
		if (authentication == null)
		{
			throw new ArgumentNullException(nameof(authentication));
		}

		this.mailboxEmailAddress = mailboxEmailAddress;
		this.authentication = authentication;

		this.client = new GraphClient(authentication);
	}

	/// <summary>
	/// Initializes the mailbox client.
	/// </summary>
	/// <param name="writeConnectionDebugLog">Indicates whether to write a debug log for the connection (aka protocol log).</param>
	/// <exception cref="HttpResponseException">Thrown if an unrecoverable HTTP issue occurs.</exception>
	public void Initialize(bool writeConnectionDebugLog)
	{
		try
		{
			client.Initialize(writeConnectionDebugLog);
			userId = GetUserId();

			inboxFolderId = GetFolderId(WellKnownFolders.Inbox);
			sentItemFolderId = GetFolderId(WellKnownFolders.SentItems);

			autoExcludedFolderIds = new[]
			{
				GetFolderId(WellKnownFolders.DeletedItems),
				GetFolderId(WellKnownFolders.Drafts),
				GetFolderId(WellKnownFolders.JunkEmail),
				GetFolderId(WellKnownFolders.Outbox)
			};
		}
		catch (System.Net.WebException ex)
		{
			throw new HttpResponseException(ex.Message, ex);
		}
	}

	private string GetUserId()
	{
		try
		{
			ODataPage<List<ResourceId>> graphUser = client.ExecuteGetRequest<ODataPage<List<ResourceId>>>(GraphUrls.GetUserIdFromEMail(authentication.GraphApiBaseUrl, mailboxEmailAddress), "application/json");
			if (graphUser == null || graphUser.Value == null || graphUser.Value.Count == 0)
			{
				throw new AuthException(SR.GraphUserNotFoundExceptionText(mailboxEmailAddress));
			}
			else if (graphUser.Value.Count > 1)
			{
				throw new ConnectorException(SR.GraphUserMailAddressNotUnique(mailboxEmailAddress));
			}
			return graphUser.Value[0].Id;
		}
		catch (System.Net.WebException ex)
		{
			throw new HttpResponseException(ex.Message, ex);
		}
	}

	private string GetFolderId(string wellKnownName)
	{
		try
		{
			GraphFolder graphFolder = client.ExecuteGetRequest<GraphFolder>(GraphUrls.GetMailFolderId(authentication.GraphApiBaseUrl, userId, wellKnownName), "application/json");

			return graphFolder.Id;
		}
		catch (System.Net.WebException ex)
		{
			if (ex.Response is HttpWebResponse httpResponse && httpResponse.StatusCode == System.Net.HttpStatusCode.NotFound)
			{
				throw new AuthException(SR.GraphFolderNotFoundExceptionText(wellKnownName), ex);
			}
			throw new HttpResponseException(ex.Message, ex);
		}
	}

	/// <summary>
	/// Releases all resources used by this instance.
	/// </summary>
	public void Dispose()
	{
		GC.SuppressFinalize(this);
		DisposeHelper.DisposeAndNull<GraphClient>(ref client);
	}

	#region MailboxStoreBase  members

	/// <summary>
	/// Gets a bit mask of all extended methods supported by this class.
	/// </summary>
	public StoreCapabilities SupportMask => StoreCapabilities.RandomAccess | StoreCapabilities.InboxFolderDetection | StoreCapabilities.MapiBased;

	/// <summary>
	/// Gets a value indicating whether the mailbox store provider is in a well-defined state and ready for processing.
	/// </summary>
	public bool IsReady => true;

	/// <summary>
	/// Gets the complete folder tree in the opened mailbox.
	/// </summary>
	/// <returns>
	/// A hierarchy of folders in the opened mailbox.
	/// </returns>
	public FolderNode GetFolders()
	{
		var root = new FolderNode();

		var microsoft365RootFolder = new FolderNode(null, null, root)
		{
			OverrideDisplayText = SR.MailboxRootFolder
		};
		root.Folders.Add(microsoft365RootFolder);

		AppendChildFolders(microsoft365RootFolder);

		return root;
	}

	private void AppendChildFolders(FolderNode currentFolder)
	{
		List<FolderNode> foldersWithFolders = new List<FolderNode>();

		var nextLink = currentFolder.Key == null ? GraphUrls.GetMailFolders(authentication.GraphApiBaseUrl, userId) : GraphUrls.GetChildFolders(authentication.GraphApiBaseUrl, userId, currentFolder.Key.ToString());

		do
		{
			ODataPage<List<GraphFolder>> result = client.ExecuteGetRequest<ODataPage<List<GraphFolder>>>(nextLink, "application/json");
			nextLink = result.ODataNextLink;

			foreach (GraphFolder graphFolder in result.Value)
			{
				if (cancellationPending)
				{
					return;
				}
				FolderNode folder = CreateFolderFromGraphFolder(graphFolder, currentFolder);
				currentFolder.Folders.Add(folder);
				if (graphFolder.ChildFolderCount is { } count && count > 0)
				{
					foldersWithFolders.Add(folder);
				}
			}
		} while (nextLink != null);

		foreach (FolderNode parent in foldersWithFolders)
		{
			AppendChildFolders(parent);
		}
	}

	private FolderNode CreateFolderFromGraphFolder(GraphFolder graphFolder, FolderNode parent)
	{
		FolderNode result = new FolderNode(graphFolder.DisplayName);
		result.Key = graphFolder.Id;
		result.IsInboxFolder = graphFolder.Id == this.inboxFolderId;
		result.IsAutoExcluded = parent.IsAutoExcluded || autoExcludedFolderIds.Contains(graphFolder.Id);
		result.Parent = parent;

		if (graphFolder.Id == sentItemFolderId)
		{
			result.Purpose = SentItemsMode.SentItems;
		}

		return result;
	}

	/// <summary>
	/// Creates the new folder.
	/// </summary>
	/// <param name="parentKey">The parent key.</param>
	/// <param name="name">The name.</param>
	/// <returns></returns>
	/// <exception cref="NotSupportedException"></exception>
	public object CreateFolder(object parentKey, string name)
	{
		throw new NotSupportedException();
	}

	/// <summary>
	/// Selects the folder with the specified unique key.
	/// </summary>
	/// <param name="key">The key of the folder to select.</param>
	/// <exception cref="System.ArgumentNullException"><paramref name="key" /> is null.</exception>
	/// <remarks>The folder key must have been acquired using <see cref="GetFolders" />.</remarks>
	public void SelectFolder(object key)
	{
		if (key == null) throw new ArgumentNullException(nameof(key));

		EnumMessagesReset();
		_currentFolderId = (string)key;
		Logger.Info("Selecting folder $", _currentFolderId);
	}

	/// <summary>
	/// Gets a value indicating whether the currently selected folder is opened in read-only mode.
	/// </summary>
	/// <returns>
	///   <c>true</c> if the currently selected folder was opened in read-only mode; otherwise, <c>false</c>.
	/// </returns>
	/// <exception cref="InvalidOperationException">Thrown if the method was called when no folder is selected.</exception>
	public bool IsReadOnlyFolder => throw new InvalidOperationException();

	/// <summary>
	/// Adds the specified message as a new message to the currently selected folder.
	/// </summary>
	/// <param name="stream">The stream containing the RFC 822 message.</param>
	/// <param name="internalDate">The date and time to use as message timestamp.</param>
	/// <exception cref="System.NotSupportedException">Thrown by providers when the method is not implemented for the requested data format.</exception>
	public void CreateMessage(Stream stream, DateTime? internalDate)
	{
		throw new NotSupportedException();
	}

	/// <summary>
	/// Enumerates all messages in the currently selected folder.
	/// </summary>
	/// <param name="callback">
	/// An optional callback to call once for each enumerated message (the passed value is the current number of
	/// enumerated messages). Return <c>false</c> from this method to force the enumeration to stop.
	/// </param>
	/// <returns>
	/// The number of enumerated messages.
	/// </returns>
	/// <exception cref="System.InvalidOperationException">Thrown if the method was called when no folder is selected.</exception>
	public int EnumMessages(MessageEnumProgressCallback callback)
	{
		if (_currentFolderId == null)
		{
			throw new InvalidOperationException();
		}

		// prepare
		EnumMessagesReset();
		Logger.Info("Retrieving infos for messages in folder $", _currentFolderId);

		// fetch
		GetMessageInfos(_currentFolderId, callback);

		// return
		Logger.Info("Successfully retrieved infos for messages in folder from MS365. $ items found.", _msgInfoQueue.Count);
		return _msgInfoQueue.Count;
	}

	private void GetMessageInfos(string folderId, MessageEnumProgressCallback callback)
	{
		_msgInfoQueue = new Queue<MailboxMessageInfo>();

		var nextLink = GraphUrls.GetMailInfos(authentication.GraphApiBaseUrl, userId, folderId);

		do
		{
			ODataPage<List<GraphMessage>> result = client.ExecuteGetRequest<ODataPage<List<GraphMessage>>>(nextLink, "application/json");
			nextLink = result.ODataNextLink;

			foreach (GraphMessage graphMessage in result.Value)
			{
				if (cancellationPending)
				{
					return;
				}

				string uidProperty = graphMessage.SingleValueExtendedProperties?.FirstOrDefault(property => IsMessageHeadersProperty(property))?.Value;
				string dateProperty = graphMessage.SingleValueExtendedProperties?.FirstOrDefault(property => IsBinaryExtendedProperty(property))?.Value;

				bool flagged = graphMessage.Flag != null && graphMessage.Flag.FlagStatus == "flagged";

				DateTimeOffset? receivedDateTime = graphMessage.ReceivedDateTime;
				DateTimeOffset? lastModifiedDateTime = graphMessage.LastModifiedDateTime;
				DateTimeOffset? sentDateTime = graphMessage.SentDateTime;

				_msgInfoQueue.Enqueue(new MessageRecord(
								graphMessage.Id,
								uidProperty,
								graphMessage.InternetMessageId,
								graphMessage.Subject,
								isRead: graphMessage.IsRead ?? true,
								isSent: !string.IsNullOrEmpty(dateProperty),
								isFlagged: flagged,
								receivedDateTime: receivedDateTime?.UtcDateTime,
								lastModifiedDateTime: lastModifiedDateTime?.UtcDateTime,
								sentDateTime: sentDateTime?.UtcDateTime).ToMailboxMsgInfo());

				if (callback != null && !callback(_msgInfoQueue.Count))
				{
					return;
				}
			}
		} while (nextLink != null);
	}

	private void EnumMessagesReset()
	{
		_msgInfoQueue = null;
	}

	/// <summary>
	/// Retrieves the next message in the folder enumeration.
	/// </summary>
	/// <returns>
	/// A <see cref="MailboxMessageInfo" /> object containing all available information about the next message (if any).
	/// </returns>
	/// <remarks>
	/// The reader returns messages as previously determined by a call to <see cref="EnumMessages" />.
	/// If the enumeration reached its end the method will return <c>null</c> and callers should interprete this as
	/// <c>no more messages</c>. The enumerator must be reset when reusing this instance for another folder, i.e. a new
	/// call to <see cref="EnumMessages" /> has to be performed beforehand.
	/// </remarks>
	public MailboxMessageInfo NextMessage()
	{
		if (_msgInfoQueue != null && _msgInfoQueue.Count > 0)
		{
			return _msgInfoQueue.Dequeue();
		}
		return null;
	}

	public void GetMessage(object key, Stream stream)
	{
		if (key == null) throw new ArgumentNullException(nameof(key));
		if (stream == null) throw new ArgumentNullException(nameof(stream));

		try
		{
			var itemId = (string)key;
			client.ExecuteGetRequestStream(GraphUrls.GetMail(authentication.GraphApiBaseUrl, userId, itemId), stream);
		}
		catch (HttpResponseException ex)
		{
			switch (ex.Response?.StatusCode)
			{
				case HttpStatusCode.NotFound:
					throw new AuthenticationFailedException(ex.Message, ex);
				case HttpStatusCode.InternalServerError:
					throw new WrappedConnectorException(ex.Message, ex);
			}
			throw;
		}
	}

	public void DeleteMessage(object key)
	{
		if (key == null) throw new ArgumentNullException(nameof(key));

		try
		{
			var itemId = (string)key;
			client.ExecuteDeleteRequest(GraphUrls.DeleteMail(authentication.GraphApiBaseUrl, userId, itemId));
		}
		catch (HttpResponseException ex)
		{
			if (ex.Response?.StatusCode != HttpStatusCode.NotFound)
			{
				throw;
			}
		}
	}

	/// <summary>
	/// Clears all messages (including deleted messages!) from the currently selected folder.
	/// </summary>
	/// <exception cref="System.NotSupportedException">Thrown by providers when the method is not supported.</exception>
	public void Purge()
	{
		throw new NotSupportedException();
	}

	/// <summary>
	/// Sets the message store hint to be used during import of the specified message by the client.
	/// </summary>
	/// <param name="key">The key of the message.</param>
	/// <param name="storeHint">The store hint (a non-conflicting additional name for the message).</param>
	/// <exception cref="System.NotSupportedException">Thrown by providers when the method is not implemented.</exception>
	public void SetMessageStoreHint(object key, string storeHint)
	{
		throw new NotSupportedException();
	}

	/// <summary>
	/// Cancels the currently running asynchronous operation of this set of methods.
	/// </summary>
	public void CancelAsync()
	{
		cancellationPending = true;
	}

	#endregion

	internal static bool IsMessageHeadersProperty(ExtendedPropertyValue property) => property.Id.Equals("string 0x7d", StringComparison.InvariantCultureIgnoreCase)
																			|| property.Id.Equals("string 0x007d", StringComparison.InvariantCultureIgnoreCase);
	internal static bool IsBinaryExtendedProperty(ExtendedPropertyValue property) => property.Id.Equals("binary 0x0E0A", StringComparison.InvariantCultureIgnoreCase)
																			|| property.Id.Equals("binary 0xE0A", StringComparison.InvariantCultureIgnoreCase);

	// Private fields

	private string _currentFolderId;

	private GraphClient client;
	private Queue<MailboxMessageInfo> _msgInfoQueue;
	private bool cancellationPending;

	private readonly string mailboxEmailAddress;
	private readonly IGraphAuthentication authentication;
	private string userId;
	private string inboxFolderId;
	private string sentItemFolderId;
	private string[] autoExcludedFolderIds;
}

internal static class GraphUrls
{
	internal static int pageSize = 128;

	public static string GetUserIdFromEMail(string baseUrl, string email)
	{
		if (baseUrl == null) throw new ArgumentNullException(nameof(baseUrl));
		if (email == null) throw new ArgumentNullException(nameof(email));

		// escape single quotes in email address.
		email = email.Replace("'", "''");

		// escape the whole filter parameter
		string filter = WebUtility.UrlEncode($"mail eq '{email}'");
		return baseUrl + "/users?$filter=" + filter;
	}

	public static string GetMailFolders(string baseUrl, string userId)
	{
		if (baseUrl == null) throw new ArgumentNullException(nameof(baseUrl));
		if (userId == null) throw new ArgumentNullException(nameof(userId));
		return $"{baseUrl}/users/{userId}/mailFolders?$select=id,displayName,childFolderCount&$top={pageSize}";
	}

	public static string GetChildFolders(string baseUrl, string userId, string folder)
	{
		if (baseUrl == null) throw new ArgumentNullException(nameof(baseUrl));
		if (userId == null) throw new ArgumentNullException(nameof(userId));
		if (folder == null) throw new ArgumentNullException(nameof(folder));
		return $"{baseUrl}/users/{userId}/mailFolders/{folder}/childFolders?$select=id,displayName,childFolderCount&$top={pageSize}";
	}

	public static string GetMailFolderId(string baseUrl, string userId, string folder)
	{
		if (baseUrl == null) throw new ArgumentNullException(nameof(baseUrl));
		if (userId == null) throw new ArgumentNullException(nameof(userId));
		if (folder == null) throw new ArgumentNullException(nameof(folder));
		return baseUrl + "/users/" + userId + "/mailFolders/" + folder + "?$select=id";
	}

	public static string GetMailInfos(string baseUrl, string userId, string folder)
	{
		if (baseUrl == null) throw new ArgumentNullException(nameof(baseUrl));
		if (userId == null) throw new ArgumentNullException(nameof(userId));
		if (folder == null) throw new ArgumentNullException(nameof(folder));

		return $"{baseUrl}/users/{userId}/mailFolders/{folder}/messages" +
			   "?$expand=singleValueExtendedProperties%28%24filter %3D%28id eq %27String 0x007D%27%29 or %28id eq %27Binary 0x0E0A%27%29%29" +
			   "&$select=internetMessageHeaders,internetMessageId,subject,isRead,flag,singleValueExtendedProperties,receivedDateTime,lastModifiedDateTime,sentDateTime" +
			   $"&$top={pageSize}";
	}

	public static string GetMail(string baseUrl, string userId, string itemId)
	{
		if (baseUrl == null) throw new ArgumentNullException(nameof(baseUrl));
		if (userId == null) throw new ArgumentNullException(nameof(userId));
		if (itemId == null) throw new ArgumentNullException(nameof(itemId));
		return baseUrl + "/users/" + userId + "/messages/" + itemId + "/$value";
	}

	public static string DeleteMail(string baseUrl, string userId, string itemId)
	{
		if (baseUrl == null) throw new ArgumentNullException(nameof(baseUrl));
		if (userId == null) throw new ArgumentNullException(nameof(userId));
		if (itemId == null) throw new ArgumentNullException(nameof(itemId));
		return baseUrl + "/users/" + userId + "/messages/" + itemId;
	}
}

internal static class WellKnownFolders
{
	public static readonly string DeletedItems = "deleteditems";
	public static readonly string Drafts = "drafts";
	public static readonly string Inbox = "inbox";
	public static readonly string SentItems = "sentitems";
	public static readonly string Outbox = "outbox";
	public static readonly string JunkEmail = "junkemail";
}

internal sealed class FilenameException : Exception
{
	public string Filename { get; private set; }

	public FilenameException(string filename)
	{
		this.Filename = filename;
	}
}
