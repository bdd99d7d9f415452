using System;
using System.IO;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using System.Collections.Generic;
using Rebex.Mime.Headers;
using Rebex.Net;
using RalviRio.Core;
using RalviRio.Common.Interfaces;
using RalviRio.Connectors.Mailboxes;

internal sealed class GeneratedMailbox : IMessageStore, IDisposable
{
	public GeneratedMailbox(string url, string[] userNames, int folderCountLevel1, int folderCountLevel2, int folderCountLevel3)
	{
		this._url = url;
		this._userNames = userNames;
		this._folderCountLevel1 = folderCountLevel1;
		this._folderCountLevel2 = folderCountLevel2;
		this._folderCountLevel3 = folderCountLevel3;
		this._connectionGroupName = Guid.NewGuid().ToString();
	}

	public StoreCapabilities SupportMask { get { return StoreCapabilities.RandomAccess; } }

	public bool IsReady { get { return true; } }

	public FolderNode GetFolders()
	{
		var folders = new FolderNode();
		folders.CreateFolder("INBOX").Key = "INBOX";
		return folders;
	}

	public object CreateFolder(object parentKey, string name)
	{
		throw new NotSupportedException();
	}

	public void SelectFolder(object key)
	{
		if (key == null) { throw new ArgumentNullException("key"); }
	}

	public bool IsReadOnlyFolder
	{
		get { throw new InvalidOperationException(); }
	}

	public void CreateMessage(Stream stream, DateTime? internalDate)
	{
		throw new NotSupportedException();
	}

	public int EnumMessages(MessageEnumProgressCallback callback)
	{
		_currentIndex = -1;
		return 0;
	}

	public MailboxMessageInfo NextMessage()
	{
		_currentIndex++;
		if (_currentIndex >= NumberOfMessagesInInbox)
		{
			return null;
		}

		MailboxMessageInfo info = new MailboxMessageInfo();
		info.Key = Guid.NewGuid();
		info.DateUtc = DateTime.UtcNow;
		info.DisplayName = "Generated Message #" + (_currentIndex + 1).ToString(System.Globalization.CultureInfo.InvariantCulture);
		info.NormalizedMessageID = MessageIdNormalizer.NormalizeMessageID(Guid.NewGuid().ToString() + "@generated.ralvirio.com");
		info.NormalizedHeaderHash = "0000000000000000000000000000000000000000";
		info.IsRead = true;
		info.IsSent = false;
		info.IsFlaggedOrFollowUpRequired = false;
		info.OverrideFolder = FolderPathHelper.EncodePart(_userNames[_random.Next(_userNames.Length)]) + "/Folder #" + (_random.Next(_folderCountLevel1) + 1).ToString(System.Globalization.CultureInfo.InvariantCulture) + "/Folder #" + (_random.Next(_folderCountLevel2) + 1).ToString(System.Globalization.CultureInfo.InvariantCulture) + "/Folder #" + (_random.Next(_folderCountLevel3) + 1).ToString(System.Globalization.CultureInfo.InvariantCulture);

		return info;
	}

	public void GetMessage(object key, Stream stream)
	{
		var httpWebRequest = System.Net.WebRequest.CreateHttp(_url);
		httpWebRequest.Proxy = null;
		httpWebRequest.Method = "GET";
		httpWebRequest.ConnectionGroupName = this._connectionGroupName;

		using (var httpWebResponse = httpWebRequest.GetResponse())
		using (var responseStream = httpWebResponse.GetResponseStream())
		{
			StreamCopier.CopyToEnd(responseStream, stream);
		}
	}

	public void DeleteMessage(object key)
	{
		throw new NotSupportedException();
	}

	public void Purge()
	{
		throw new NotSupportedException();
	}

	public void SetMessageStoreHint(object key, string storeHint)
	{
		throw new NotSupportedException();
	}

	public void Dispose() { }

	public void CancelAsync() { }

	const int NumberOfMessagesInInbox = 100000;

	string _url;
	string[] _userNames;
	int _folderCountLevel1;
	int _folderCountLevel2;
	int _folderCountLevel3;
	string _connectionGroupName;

	int _currentIndex = -1;

	Random _random = new Random();

}

internal sealed class ImapMailbox : IMessageStore, IDisposable
{
	public ImapMailbox(string serverName, int port, string protocol, int timeout, ICertificateVerifier certificateVerifier, ImapProviderType mailboxType, IImapAuthentication authentication, bool writeConnectionDebugLog, ConnectionMonitor connectionMonitor, MailboxCache mailboxCache)
	{
		this._mailboxType = mailboxType;
		this._cacheKeyPrefix = "ImapMailbox$1$" + serverName + "$" + port.ToString(System.Globalization.CultureInfo.InvariantCulture) + "$" + protocol + "$" + authentication.RalviRioCachePrefix() + "$";
		if (writeConnectionDebugLog)
		{
			this._connlog = new DebugLog();
		}

		this._mailboxCache = mailboxCache;

		this._imapVirtual = new ImapVirtualConnection(serverName, port, protocol, timeout, certificateVerifier, authentication, this._connlog, connectionMonitor);
	}

	public StoreCapabilities SupportMask { get { return StoreCapabilities.RandomAccess | StoreCapabilities.InboxFolderDetection | StoreCapabilities.Purge | StoreCapabilities.StoreHints | StoreCapabilities.ReadOnlyFolders; } }

	public void Dispose()
	{
		DisposeHelper.DisposeAndNull(ref this._imapVirtual);
		DisposeHelper.DisposeAndNull(ref this._connlog);
		GC.SuppressFinalize(this);
	}

	public bool IsReady
	{
		get { return (!this._imapVirtual.Closed); }
	}

	public FolderNode GetFolders()
	{
		return GetFolders(null, false);
	}

	public FolderNode GetFolders(Action<string, string[]> rawFlagsCallback, bool autodetectSentItemsFolders)
	{
		Logger.Info("Retrieving folders");

		var rootNode = new FolderNode();
		var mailboxRootNode = new FolderNode();
		mailboxRootNode.Parent = rootNode;
		mailboxRootNode.OverrideDisplayText = SR.MailboxRootFolder;
		rootNode.Folders.Add(mailboxRootNode);

		FolderNode inboxMaybe = null;

		var list = this._imapVirtual.WithConnection<ImapFolderCollection>(conn => conn.GetFolderList(null, ImapFolderListMode.Default, true));
		foreach (ImapFolder folder in list)
		{
			Logger.Info("* $", folder.Name);
			if (rawFlagsCallback != null)
			{
				rawFlagsCallback(folder.Name, folder.DiRawFlags);
			}
			if (!folder.IsSelectable)
			{
				Logger.Info("Folder is not selectable. Skipping.");
				continue;
			}

			var folders = folder.Name.Split(new string[] { folder.Delimiter }, StringSplitOptions.RemoveEmptyEntries);
			var fnode = mailboxRootNode.CreateFolders(folders);
			fnode.Key = folder.Name;
			fnode.IsInboxFolder = (folder.Name.ToLowerInvariant() == "inbox");
			if (autodetectSentItemsFolders && (folder.SpecialUse == ImapFolderSpecialUse.Sent))
			{
				fnode.Purpose = SentItemsMode.SentItems;
			}

			if (inboxMaybe == null)
			{
				if (folder.DiRawFlags != null)
				{
					if (Array.FindIndex(folder.DiRawFlags, m => (string.Compare(TextNormalizer.Normalize(m), "\\inbox", StringComparison.InvariantCultureIgnoreCase) == 0)) != -1)
					{
						inboxMaybe = fnode;
					}
				}
			}
		}

		if ((inboxMaybe != null) && (inboxMaybe.Key != null))
		{
			if (inboxMaybe.Name != "Inbox")
			{
				Logger.Info("The IMAP folder $ is renamed to Inbox because it has the inbox flag set.", inboxMaybe.Key);
				inboxMaybe.Name = "Inbox";
			}
		}

		return rootNode;
	}

	static char[] invalidImapFolderNameChars = { '"', '<', '>', '|', ':', '*', '?', '\\', '/' };

	public object CreateFolder(object parentKey, string name)
	{
		string fullFolderName;

		char separator = '/';

		var imapFolders = this._imapVirtual.WithConnection<ImapFolderCollection>(conn => conn.GetFolderList(null, ImapFolderListMode.Default, false));
		if ((imapFolders.Count != 0) && (imapFolders[0].Delimiter != null) && (imapFolders[0].Delimiter.Length == 1)) { separator = imapFolders[0].Delimiter[0]; }

		if (this._mailboxType == ImapProviderType.Gmail)
		{
			fullFolderName = "RalviRio Export";
		}
		else
		{
			string currentLevelPath = String.Empty;
			if (parentKey != null)
			{
				currentLevelPath = (string)parentKey + separator.ToString();
			}

			StringBuilder nameBuilder = new StringBuilder();
			foreach (var ch in name)
			{
				if ((ch == separator) || (Array.IndexOf<char>(invalidImapFolderNameChars, ch) != -1))
				{
					nameBuilder.Append('_');
				}
				else
				{
					nameBuilder.Append(ch);
				}
			}

			fullFolderName = currentLevelPath + nameBuilder.ToString();
		}

		try
		{
			Logger.Info("Trying to select folder $", fullFolderName);
			this._imapVirtual.SelectFolder(fullFolderName);
		}
		catch (ImapException)
		{
			try
			{
				Logger.Info("Creating folder $", fullFolderName);
				this._imapVirtual.WithConnection(conn => conn.CreateFolder(fullFolderName));
			}
			catch (ImapException ex)
			{
				Logger.Exception("ImapMailbox.CreateFolder", ex);
				throw new Exception(SR.ImapCreateFolderError(fullFolderName, ExceptionHelper.Format(ex)), ex);
			}
		}


		return fullFolderName;
	}

	public void SelectFolder(object key)
	{
		if (key == null)
		{
			throw new ArgumentNullException("key");
		}

		EnumMessagesReset();

		Logger.Info("Selecting folder $", key);
		this._imapVirtual.SelectFolder((string)key);
		this._currentFolder = (string)key;
		this._currentFolderNeedsPurge = false;
	}

	public bool IsReadOnlyFolder
	{
		get
		{
			ImapFolder folder = null;
			if (this._currentFolder != null)
			{
				folder = this._imapVirtual.WithConnection<ImapFolder>(conn => conn.CurrentFolder);
			}

			if (folder == null)
			{
				throw new InvalidOperationException("No folder selected");
			}

			return (folder.ReadOnly);
		}
	}

	public void CreateMessage(Stream stream, DateTime? internalDate)
	{
		Logger.Info("Creating message in IMAP folder. Internal Date: $", internalDate);

		var internalDate_ = new MailDateTime(internalDate ?? DateTime.UtcNow, new TimeSpan(0));

		this._imapVirtual.WithConnection(conn =>
		{
			stream.Seek(0, SeekOrigin.Begin);
			conn.StoreRawMessage(conn.CurrentFolder.Name, stream, ImapMessageFlags.Read, internalDate_);
		});
	}


	public int EnumMessages(MessageEnumProgressCallback callback)
	{
		EnumMessagesReset();

		// first retrieve a list of messages in the folder and cache (unique id, flags):

		if (this._mailboxCache != null)
		{
			Logger.Info("A mailbox cache is available. Trying to find a cache entry for the current folder.");
			this._newCache = new Dictionary<string, CacheEntry2>();
			try
			{
				MSMemoryStream cacheEntry;
				DateTime cacheEntryLastWriteTimeUtc;
				if (this._mailboxCache.TryReadEntry(this._cacheKeyPrefix + this._currentFolder, out cacheEntry, out cacheEntryLastWriteTimeUtc))
				{
					using (cacheEntry)
					{
						var tempCache = new Dictionary<string, CacheEntry2>();
						cacheEntry.Seek(0, SeekOrigin.Begin);
						CacheEntry2.DeserializeEntries(new BinaryReader(cacheEntry), (e) => tempCache[e.UniqueId] = e);
						this._cache = tempCache;
						this._cacheLastWriteTimeUtc = cacheEntryLastWriteTimeUtc;
						Logger.Info("The cache entry for the current folder contains $ items.", this._cache.Count);
					}
				}
			}
			catch (Exception ex)
			{
				Logger.Exception("ImapMailbox.EnumMessages:ReadCache", ex);
			}
		}
		else
		{
			Logger.Info("There is no mailbox cache available.");
		}

		var totalMessageCount = this._imapVirtual.WithConnection<int>(conn => conn.CurrentFolder.TotalMessageCount);
		Logger.Info("$ messages in this folder. Retrieving a list with UIDs and flags.", totalMessageCount);
		this._uidl = new List<UidlEntry>();
		while (this._uidl.Count < totalMessageCount)
		{
			int fetchFrom = this._uidl.Count + 1;
			int fetchTo = Math.Min(fetchFrom + UidlFetchMax - 1, totalMessageCount);
			Logger.Info("Fetching UIDs and flags of items $ to $...", fetchFrom, fetchTo);

			var messageSet = new ImapMessageSet();
			messageSet.AddRange(fetchFrom, fetchTo);
			int count = 0;
			var flags = ImapListFields.MessageUniqueId | ImapListFields.Flags;
			if (this._mailboxType == ImapProviderType.Gmail)
			{
				flags |= ImapListFields.M_RalviRio_GmailLabels;
			}
			foreach (var msgInfo in this._imapVirtual.WithConnection<ImapMessageCollection>(conn => conn.GetMessageList(messageSet, flags)))
			{
				count++;
				_uidl.Add(new UidlEntry(msgInfo.UniqueId, msgInfo.Flags, msgInfo.DiGoogleMailLabels));
			}

			if (count == 0)
			{
				break;
			}

			if ((callback != null) && (!callback(this._uidl.Count)))
			{
				throw new ServerCancelledException();
			}
		}

		this._uidlNext = 0;

		this._msgInfoQueue = new Queue<MailboxMessageInfo>();

		return (this._uidl.Count);
	}

	static bool MessageHasGoogleMailLabel(string[] messageLabels, string searchLabel)
	{
		foreach (var messageLabel in messageLabels)
		{
			if (String.Compare(TextNormalizer.Normalize(searchLabel), TextNormalizer.Normalize(messageLabel), StringComparison.InvariantCultureIgnoreCase) == 0)
			{
				return (true);
			}
		}
		return (false);
	}

	bool RefillQueue()
	{
		if (this._msgInfoQueue == null)
		{
			return (false);
		}

		while (this._msgInfoQueue.Count == 0)
		{
			// has the UIDs list been finished?
			if (this._uidlNext >= this._uidl.Count)
			{
				this._msgInfoQueue = null; // indicate that there are no more messages in this folder
				return (false);
			}

			// retrieve message infos from cache where possible, retrieve message list from server
			// for the remainder, up to MsgInfoQueueFetchMax items at a time

			var messageSet = new ImapMessageSet();
			var fetchCount = 0;
			while ((fetchCount < MsgInfoQueueFetchMax)
				&& (this._uidlNext < this._uidl.Count)
				&& (this._msgInfoQueue.Count < 1024))
			{
				UidlEntry entry = this._uidl[this._uidlNext];
				this._uidlNext++;

				// we need this message info only if the message hasn't been marked deleted
				if ((entry.Flags & ImapMessageFlags.Deleted) != ImapMessageFlags.None)
				{
					continue;
				}

				CacheEntry2 cached;
				if ((this._cache != null) && (this._cache.TryGetValue(entry.UniqueId, out cached)))
				{
					bool sent = false;
					if ((this._mailboxType == ImapProviderType.Gmail) && (entry.GoogleMailLabels != null) && (entry.GoogleMailLabels.Length != 0))
					{
						sent = MessageHasGoogleMailLabel(entry.GoogleMailLabels, "\\sent");
					}

					this._msgInfoQueue.Enqueue(CacheEntryToMailboxMsgInfo(cached, entry.Flags, sent));

					if (this._newCache != null)
					{
						this._newCache[cached.UniqueId] = cached;
					}
				}
				else
				{
					messageSet.Add(entry.UniqueId);
					fetchCount++;
				}
			}

			if (fetchCount > 0)
			{
				Logger.Info("Retrieving message headers for $ messages...", fetchCount);
				var fields = ImapListFields.MessageUniqueId | ImapListFields.RawHeaders | ImapListFields.Flags | ImapListFields.ReceivedDate;
				if (this._mailboxType == ImapProviderType.Gmail)
				{
					fields |= ImapListFields.M_RalviRio_GmailLabels;
				}
				foreach (var msgInfo in this._imapVirtual.WithConnection<ImapMessageCollection>(conn => conn.GetMessageList(messageSet, fields)))
				{
					if ((msgInfo.Flags & ImapMessageFlags.Deleted) == ImapMessageFlags.Deleted)
					{
						// don't add message info for this message because it is slated for removal
						continue;
					}

					if ((this._mailboxType == ImapProviderType.Gmail)
						&& (msgInfo.DiGoogleMailLabels != null)
						&& (msgInfo.DiGoogleMailLabels.Length != 0)
						&& (MessageHasGoogleMailLabel(msgInfo.DiGoogleMailLabels, "\\draft")))
					{
						continue;
					}

					var rawHeaders = msgInfo.GetRawHeaders();
					if ((rawHeaders == null) || (rawHeaders.Length == 0))
					{
						var receivedDateString = "<?>";
						if (msgInfo.ReceivedDate != null)
						{
							var receivedLocalTime = msgInfo.ReceivedDate.LocalTime;
							receivedDateString = receivedLocalTime.ToShortDateString() + " " + receivedLocalTime.ToShortTimeString();
						}
						var msg = SR.ImapHeadersMissing(this._currentFolder, receivedDateString);
						Logger.Error(msg);
						Logger.Error("UID: $", msgInfo.UniqueId ?? "null");
						UserMessageList.Current.Error(msg, false);
						continue;
					}

					var header = MessageHeader.ParseFromStream(new MemoryStream(rawHeaders));
					DateTime cacheDateUtc;
					if (msgInfo.ReceivedDate != null)
					{
						cacheDateUtc = msgInfo.ReceivedDate.UniversalTime;
					}
					else
					{
						cacheDateUtc = (CalcReceivedDate(header) ?? DateTime.UtcNow);
					}
					var cacheEntry = new CacheEntry2(msgInfo.UniqueId, header.NormalizedMessageID, header.NormalizedHeaderHash, cacheDateUtc, header.FastDispSubject, null);
					var sent = false;
					if ((this._mailboxType == ImapProviderType.Gmail) && (msgInfo.DiGoogleMailLabels != null) && (msgInfo.DiGoogleMailLabels.Length != 0))
					{
						sent = MessageHasGoogleMailLabel(msgInfo.DiGoogleMailLabels, "\\sent");
					}
					this._msgInfoQueue.Enqueue(CacheEntryToMailboxMsgInfo(cacheEntry, msgInfo.Flags, sent));

					if (this._newCache != null)
					{
						this._newCache[cacheEntry.UniqueId] = cacheEntry;
					}
				}
			}
		}

		return (true);
	}

	private static MailboxMessageInfo CacheEntryToMailboxMsgInfo(CacheEntry2 cacheEntry, ImapMessageFlags flags, bool sent)
	{
		return new MailboxMessageInfo()
		{
			Key = cacheEntry.UniqueId,
			NormalizedMessageID = cacheEntry.NormalizedMessageID,
			NormalizedHeaderHash = cacheEntry.NormalizedHeaderHash,
			IsFlaggedOrFollowUpRequired = ((flags & ImapMessageFlags.Flagged) == ImapMessageFlags.Flagged),
			DateUtc = cacheEntry.DateUtc,
			DisplayName = cacheEntry.DisplayName,
			IsRead = ((flags & ImapMessageFlags.Read) == ImapMessageFlags.Read),
			IsSent = sent,
			StoreHint = cacheEntry.StoreHint,
		};
	}

	private static DateTime? CalcReceivedDate(MessageHeader header)
	{
		return new EmailValidator() { HeaderString = header.ToString() }.SupposedDate;
	}

	public MailboxMessageInfo NextMessage()
	{
		if ((this._msgInfoQueue != null) && (this._msgInfoQueue.Count == 0))
		{
			RefillQueue();
		}

		if ((this._msgInfoQueue != null) && (this._msgInfoQueue.Count != 0))
		{
			return this._msgInfoQueue.Dequeue();
		}

		// the queue is empty, the folder is finished, update the cache, if needed, and return NULL

		if ((this._newCache != null) && (this._mailboxCache != null))
		{
			if ((this._cache != null) && InternalCompareCaches(this._cache, this._newCache))
			{
				Logger.Info("Updating timestamp for this folder in the mailbox cache (no changes)...");
				if (this._mailboxCache.ShouldTouch(this._cacheLastWriteTimeUtc))
				{
					try
					{
						this._mailboxCache.TouchEntryMayCollide(this._cacheKeyPrefix + this._currentFolder);
					}
					catch (Exception ex)
					{
						Logger.Exception("ImapMailbox.NextMessage:TouchCache", ex);
					}
				}
				else
				{
					Logger.Info("Mailbox cache voted against updating the timestamp, most likely in order to reduce I/O.");
				}
			}
			else
			{
				Logger.Info("Writing folder contents information to the mailbox cache...");
				try
				{
					using (var cacheEntryStream = new MSMemoryStream())
					{
						CacheEntry2.SerializeEntries(new BinaryWriter(cacheEntryStream), this._newCache.Values);
						cacheEntryStream.Flush();
						cacheEntryStream.Seek(0, SeekOrigin.Begin);
						this._mailboxCache.WriteEntry(this._cacheKeyPrefix + this._currentFolder, cacheEntryStream);
					}
				}
				catch (Exception ex)
				{
					Logger.Exception("ImapMailbox.NextMessage:WriteCache", ex);
				}
			}
		}

		return (null);
	}

	static bool InternalCompareCaches(Dictionary<string, CacheEntry2> cache1, Dictionary<string, CacheEntry2> cache2)
	{
		if (cache1 == null) { throw new ArgumentNullException("dict1"); }
		if (cache2 == null) { throw new ArgumentNullException("dict2"); }

		foreach (var uniqueId in cache1.Keys)
		{
			if (!cache2.ContainsKey(uniqueId))
			{
				return (false);
			}
		}

		foreach (var uniqueId in cache2.Keys)
		{
			if (!cache1.ContainsKey(uniqueId))
			{
				return (false);
			}
		}

		foreach (var uniqueId in cache1.Keys)
		{
			if (!cache1[uniqueId].EqualsCacheEntry(cache2[uniqueId]))
			{
				return (false);
			}
		}

		return (true);
	}

	public void SetMessageStoreHint(object key, string storeHint)
	{
		if (key == null)
		{
			throw new ArgumentNullException("key");
		}

		var uniqueId = (string)key;
		CacheEntry2 cacheEntry;
		if ((this._newCache != null) && (this._newCache.TryGetValue(uniqueId, out cacheEntry) && (cacheEntry.StoreHint != storeHint)))
		{
			this._newCache[uniqueId] = new CacheEntry2(uniqueId, cacheEntry.NormalizedMessageID, cacheEntry.NormalizedHeaderHash, cacheEntry.DateUtc, cacheEntry.DisplayName, storeHint);
		}
	}

	bool TryParseUniqueId(string uniqueId, out long uid, out long uidValidity)
	{
		try
		{
			ImapMessageSet.ParseUniqueId(uniqueId, out uidValidity, out uid);
			return (true);
		}
		catch (Exception)
		{
			uid = 0;
			uidValidity = 0;
			return (false);
		}
	}

	public void GetMessage(object key, Stream stream)
	{
		string uidText = null;
		string uidValidityText = null;
		{
			long uid;
			long uidValidity;
			if ((((string)key != null) && (TryParseUniqueId((string)key, out uid, out uidValidity))))
			{
				uidText = uid.ToString();
				uidValidityText = uidValidity.ToString();
			}
		}
		if (uidText != null)
		{
			Logger.Info("Retrieving message with Cache-Message-ID $ (UID: $, UIDVALIDITY: $)", key, uidText, uidValidityText);
		}
		else
		{
			Logger.Info("Retrieving message with Cache-Message-ID $", key);
		}

		this._imapVirtual.WithConnection(conn => conn.GetMessage((string)key, stream));
	}

	string SearchGoogleMailTrashFolder()
	{
		var folderRawFlags = new Dictionary<string, string[]>();
		foreach (var folder in GetFolders((name, rawFlags) => folderRawFlags[name] = rawFlags, false).GetAllFolders())
		{
			string[] flags;
			if ((folder.Key != null) && (folderRawFlags.TryGetValue((string)folder.Key, out flags)))
			{
				foreach (var flag in flags)
				{
					if (String.Compare(flag, @"\Trash", StringComparison.OrdinalIgnoreCase) == 0)
					{
						return (this._googleMailTrashFolderKey = (string)folder.Key);
					}
				}
			}
		}

		throw new Exception(SR.GoogleMailTrashFolderNotFound);
	}


	string _googleMailTrashFolderKey;

	public void DeleteMessage(object key)
	{
		if (key == null) { throw new ArgumentNullException("key"); }

		MailboxFactory.RequireReady(this);

		if (this._mailboxType == ImapProviderType.Gmail)
		{
			if (TextNormalizer.Normalize(_googleMailTrashFolderKey) == null)
			{
				_googleMailTrashFolderKey = SearchGoogleMailTrashFolder();
			}

			this._imapVirtual.WithConnection(conn => conn.CopyMessage((string)key, this._googleMailTrashFolderKey));
		}

		this._imapVirtual.WithConnection(conn => conn.DeleteMessage((string)key));

		this._currentFolderNeedsPurge = true;
	}

	public void Purge()
	{
		if (this._currentFolderNeedsPurge)
		{
			MailboxFactory.RequireReady(this);

			this._imapVirtual.WithConnection(conn => conn.Purge());

			this._currentFolderNeedsPurge = false;
		}
	}

	public static bool AnalyzeException(Exception ex, ref string text, ref bool critical)
	{
		var imapKnownException = ex as ImapException;
		if (imapKnownException == null)
		{
			return (false);
		}

		if (imapKnownException.Status == ImapExceptionStatus.ServerResponseNegative)
		{
			text = SR.GenericServerError("IMAP", imapKnownException.Message);
		}
		else
		{
			text = imapKnownException.Message;
		}

		critical = false;
		return (true);
	}

	public void CancelAsync() { }

	private string _cacheKeyPrefix;
	private ImapVirtualConnection _imapVirtual;
	private DebugLog _connlog;
	private MailboxCache _mailboxCache;

	private string _currentFolder;
	private bool _currentFolderNeedsPurge;

	private void EnumMessagesReset()
	{
		this._uidl = null;
		this._uidlNext = 0;
		this._msgInfoQueue = null;
		this._cache = null;
		this._cacheLastWriteTimeUtc = default(DateTime);
		this._newCache = null;
	}

	private struct UidlEntry
	{
		string _uniqueId;
		ImapMessageFlags _flags;
		string[] _googleMailLabels;

		internal UidlEntry(string uniqueId, ImapMessageFlags flags, string[] googleMailLabels)
		{
			this._uniqueId = uniqueId;
			this._flags = flags;
			this._googleMailLabels = googleMailLabels;
		}

		internal string UniqueId { get { return (this._uniqueId); } }

		internal ImapMessageFlags Flags { get { return (this._flags); } }

		internal string[] GoogleMailLabels { get { return (this._googleMailLabels); } }
	}

	const int UidlFetchMax = 512;
	const int MsgInfoQueueFetchMax = 32;
	const int ImapListFieldsRawMessage = 0x10000000;
	const int ImapListFieldsRawHeaders = 0x20000000;

	ImapProviderType _mailboxType;
	List<UidlEntry> _uidl;
	int _uidlNext;

	Dictionary<string, CacheEntry2> _cache;
	DateTime _cacheLastWriteTimeUtc;
	Dictionary<string, CacheEntry2> _newCache;

	Queue<MailboxMessageInfo> _msgInfoQueue;
}
