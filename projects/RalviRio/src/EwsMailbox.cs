#region Usings

#region Using .NET Framework namespaces

using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Security;
using System.Text;

#endregion

#region Using RalviRio namespaces

using RalviRio.Common.Interfaces;
using RalviRio.Connectors.Mailboxes;
using RalviRio.Core;

#endregion

#endregion

/// <summary>
/// An <see cref="IMessageStore"/>-based implementation of the Exchange Web Services (EWS)
/// protocol.
/// </summary>
internal sealed class EwsMailbox : IMessageStore, IDisposable
{

  ConnectionMonitor _connectionMonitor;
  EwsClient _ews;

  #region Class EwsMailbox

  /// <summary>
  /// Initializes a new instance of the <see cref="EwsMailbox"/> class.
  /// </summary>
  /// <param name="url">The EWS URL to connect to.</param>
  /// <param name="ewsAuthentication">Set of authentication methods used.</param>
  /// <param name="serverCertificateValidationCallback">A <see cref="RemoteCertificateValidationCallback"/> delegate responsible for validating the certificate supplied by the remote server.
  /// The value can be <see langword="null" />.
  /// <br />This parameter will be supplied to the <see cref="ServicePointManager.ServerCertificateValidationCallback" /> property when connecting.</param>
  /// <param name="connectionMonitor">Non-<see langword="null"/> reference to a network traffic service.</param>
  /// <param name="publicFolderHierarchyXAnchorMailbox">Value for the X-AnchorMailbox header submitted in Public Folder Service requests to X-Anywhere-Mailbox-Server.</param>
  /// <param name="publicFolderHierarchyXPublicFolderMailbox">Value for the X-PublicFolderMailbox header submitted in Public Folder Service requests to X-Anywhere-Mailbox-Server.</param>
  public EwsMailbox(string url, IEwsAuthenticationHandler ewsAuthentication, string mailboxEmailAddress, bool useDelegateAccess, bool publicFolders, bool archiveMailbox, int timeout, RemoteCertificateValidationCallback serverCertificateValidationCallback, bool writeConnectionDebugLog, ConnectionMonitor connectionMonitor, MailboxCache mailboxCache, string publicFolderHierarchyXAnchorMailbox, string publicFolderHierarchyXPublicFolderMailbox, bool isMicrosoft365, string autoDiscoverDomainName)
  {
    if (ewsAuthentication == null) {
      throw new ArgumentNullException("ewsAuthentication");
    }

    MailboxAccessOptions flags = MailboxAccessOptions.None;
    if (useDelegateAccess) {
      flags |= MailboxAccessOptions.UseDelegateAccess;
    }
    if (archiveMailbox) {
      flags |= MailboxAccessOptions.ArchiveMailbox;
    }

    _cacheKeyPrefix = "EwsMailbox$1$" + url + "$" + ewsAuthentication.MailboxCacheIdentifierPrefix + "$" + (mailboxEmailAddress ?? string.Empty) + "$" + ((int)flags).ToString() + "$";
    // Cache key prefix needs to incorporate all parameters that change EWS
    // folder structure in some way or another.

    // Do not dispose!
    _connectionMonitor = connectionMonitor;

    // Hack -- obsolete public folder style at one point, when this feature 
    // was in limited preview
    if (publicFolders) {
      // The "/public" thing for public mailboxes is also a hack; but it 
      // ends before EwsMailbox (unlike the mailbox cache bit)...
      if (mailboxEmailAddress == "/public") {
        mailboxEmailAddress = null;
      }
    }

    _mailboxCache = mailboxCache;
    this._ews = new EwsClient(url, ewsAuthentication, mailboxEmailAddress, useDelegateAccess, publicFolders, archiveMailbox, timeout, serverCertificateValidationCallback, writeConnectionDebugLog, _connectionMonitor, publicFolderHierarchyXAnchorMailbox, publicFolderHierarchyXPublicFolderMailbox, isMicrosoft365, autoDiscoverDomainName);
  }

  #endregion Class EwsMailbox

  #region Interface IMessageStore

  #region Interface IDisposable

  public void Dispose()
  {
    DisposeHelper.DisposeAndNull(ref _ews);
  }

  #endregion Interface IDisposable

  #region Property SupportMask

  public StoreCapabilities SupportMask
  {
    get
    {
      return StoreCapabilities.RandomAccess |
             StoreCapabilities.InboxFolderDetection |
             StoreCapabilities.MapiBased;
    }
  }

  #endregion Property SupportMask

  #region Property IsReady

  public bool IsReady
  {
    get
    {
      return true;
    }
  }

  #endregion Property IsReady

  #region Method GetFolders

  /// <summary>
  /// Gets all the Folders associated with this IArchiveSource.
  /// </summary>
  public FolderNode GetFolders()
  {
    var result = new FolderNode();

    var folder = new FolderNode();
    folder.Name = null;
    folder.OverrideDisplayText = SR.MailboxRootFolder;
    folder.Key = _ews.RootFolderId;

    folder.Parent = result;
    result.Folders.Add(folder);

    List<EwsClient.FolderInfo> flatFolders = _ews.GetFolders((string)folder.Key);

    // The Root Folder (real or virtual) should be part of this list and the last one.
    var flatRootFolder = new EwsClient.FolderInfo() {
      FolderId = (string)folder.Key
    };
    flatFolders.Add(flatRootFolder);

    // Retrieve special folder IDs, because they are not in the list.
    List<string> ignoreFolderIds = _ews.GetSpecialFolderIds("calendar", "contacts", "journal", "notes", "tasks");
    List<string> excludeFromTransferFolderIds = _ews.GetSpecialFolderIds("deleteditems", "drafts", "junkemail", "outbox");
    List<string> inboxFolderIds = _ews.GetSpecialFolderIds("inbox");

    // Mark excluded and inbox marker folders
    foreach (EwsClient.FolderInfo flatFolder in flatFolders) {
      flatFolder.__IsInboxFolder = inboxFolderIds.Contains(flatFolder.FolderId);
      flatFolder.__IsAutoExcluded = excludeFromTransferFolderIds.Contains(flatFolder.FolderId);
      if (ignoreFolderIds.Contains(flatFolder.FolderId)) {
        flatFolder.__IsSupported = false;
      } else {
        if (flatFolder.FolderClass == null) {
          flatFolder.__IsSupported = true;
        } else {
          switch (flatFolder.FolderClass.ToLowerInvariant()) {
            case "ipf.appointment":
            case "ipf.appointment.birthday":
            case "ipf.note.outlookhomepage":
            case "ipf.contact":
            case "ipf.journal":
            case "ipf.stickynote":
            case "ipf.task":
            case "ipf.contact.recipientcache":
            case "ipf.contact.organizationalcontacts":
            case "ipf.contact.moc.imcontactlist":
            case "ipf.contact.moc.quickcontacts":
            case "ipf.contact.peoplecentricconversationbuddies":
            case "ipf.contact.galcontacts":
              flatFolder.__IsSupported = false;
              break;
            default:
              flatFolder.__IsSupported = true;
              break;
          }
        }
      }
    }

    // Now reconstruct parent references
    Dictionary<string, EwsClient.FolderInfo> flatDict = new Dictionary<string, EwsClient.FolderInfo>();
    foreach (EwsClient.FolderInfo flatFolder in flatFolders) {
      flatDict[flatFolder.FolderId] = flatFolder;
    }
    foreach (EwsClient.FolderInfo flatFolder in flatFolders) {
      if (flatFolder.ParentFolderId != null) {
        EwsClient.FolderInfo flatParent;
        if (flatDict.TryGetValue(flatFolder.ParentFolderId, out flatParent)) {
          flatFolder.__Parent = flatParent;
        }
      }
    }

    // Create generic folder structure.
    this.InternalCreateGenericFolders(flatFolders, flatRootFolder, folder);

    result.Sort(true);
    result.RecursiveHandDownIsAutoExcluded();
    result.RecursiveRemoveFoldersWithoutKey();
    return result;
  }

  private void InternalCreateGenericFolders(List<EwsClient.FolderInfo> flatFolders, EwsClient.FolderInfo flatFolder, FolderNode folder)
  {
    foreach (EwsClient.FolderInfo childFlatFolder in flatFolders) {
      if (childFlatFolder.ParentFolderId == flatFolder.FolderId) {
        FolderNode childFolder = folder.CreateFolder(childFlatFolder.DisplayName);
        if (childFlatFolder.__IsSupported) {
          childFolder.Key = childFlatFolder.FolderId;
        } else {
          childFolder.Key = null;
        }
        childFolder.IsAutoExcluded = childFlatFolder.__IsAutoExcluded;
        childFolder.IsInboxFolder = childFlatFolder.__IsInboxFolder;

        this.InternalCreateGenericFolders(flatFolders, childFlatFolder, childFolder);
      }
    }
  }

  #endregion Method GetFolders

  #region Method CreateFolder

  /// <summary>
  /// Creates a new folder within an existing folder.
  /// </summary>
  /// <param name="parentKey">The folder key of the existing folder,
  /// within which the new folder is to be created.</param>
  /// <param name="name">The name to be given to the new folder.</param>
  /// <returns>The folder key of the newly created folder.</returns>
  public object CreateFolder(object parentKey, string name)
  {
    string parentFolderId = parentKey as string;
    if (parentFolderId == null) {
      parentFolderId = _ews.RootFolderId;
    }

    string result = _ews.GetFolderId(parentFolderId, name);
    if (result != null) {
      return result;
    }

    return _ews.CreateFolder(parentFolderId, name);
  }

  #endregion Method CreateFolder

  #region Method EnumMessages

  private void EnumMessagesReset()
  {
    this._itemList = null;
    this._itemListNext = 0;

    this._msgInfoQueue = null;

    this._cache = null;
    this._cacheLastWriteTimeUtc = default(DateTime);
    this._newCache = null;

    this._enumItemExceptions = null;
  }

  public void SelectFolder(object key)
  {
    if (key == null) {
      throw new ArgumentNullException("key");
    }

    this.EnumMessagesReset();

    this._currentFolderId = (string)key;

    // If this is the "Sent Items" folder, mark messages in it as being sent.
    List<string> sentFolderIds = _ews.GetSpecialFolderIds("sentitems");
    this._currentFolderIsSentItems = sentFolderIds.Count == 1 && this._currentFolderId == sentFolderIds[0];
  }

  public bool IsReadOnlyFolder
  {
    get
    {
      throw new InvalidOperationException();
    }
  }

  public void CreateMessage(Stream stream, DateTime? internalDate)
  {
    if (this._currentFolderId == null) {
      throw new InvalidOperationException();
    }

    // Write the message to Exchange Online. First try with the native
    // stream. This usually works fine. Some messages, however, have
    // unsupported item classes in MIME headers. This causes EWS to
    // classify the message as an IPM.Contact, which is then refused.
    // EWS is under no circumstances willing to accept that message.
    // As a workaround, we wrap the message into a new envelope and try
    // again.
    try {
      // Try to write the message as is.
      _ews.CreateItem(this._currentFolderId, stream, internalDate.GetValueOrDefault(DateTime.UtcNow));
    } catch (ResponseException ex) {
      if (ex.ResponseCode == "ErrorObjectTypeChanged") {
        // Try the thing again but with a new message.
        using (Stream wrappedStream = InternalCreateEnvelope(stream)) {
          _ews.CreateItem(this._currentFolderId, wrappedStream, internalDate.GetValueOrDefault(DateTime.UtcNow));
        }
      } else {
        throw;
      }
    }
  }

  private static Stream InternalCreateEnvelope(Stream stream)
  {
    // This will contain the final result
    MSMemoryStream newMessageStream = new MSMemoryStream();
    try {
      StreamWriter sw = new StreamWriter(newMessageStream, ArchiveNames.Encoding);
      MessageHeader headers;
      HtmlDocument plainTextBody = null;
      try {
        stream.Seek(0L, SeekOrigin.Begin);
        using (EmailValidator document = new MimeParser().Parse(stream, false)) {
          MailMessage2 message = new MimeMessageAdapter(document);
          headers = MessageHeader.Parse(message.InternetMessageHeaders);
          plainTextBody = message.GetPlainTextBody();
        } // document

        string mimeBoundary = "----=__Part" + Guid.NewGuid().ToString().Replace("-", "_") + "__=";
        sw.WriteLine("MIME-Version: 1.0");
        string[] headerNames = { "Date", "Sender", "From", "To", "Cc", "Bcc", "Subject" };
        foreach (string headerName in headerNames) {
          string value = headers[headerName];
          if (value != null) {
            sw.WriteLine(headerName + ": " + value);
          }
        }
        sw.WriteLine("Content-Type: multipart/mixed; boundary=\"" + mimeBoundary + "\"");
        sw.WriteLine();
        sw.WriteLine("--" + mimeBoundary);
        sw.WriteLine("Content-Type: text/plain; charset=\"UTF-8\"");
        sw.WriteLine("Content-Transfer-Encoding: quoted-printable");
        sw.WriteLine();
        sw.Flush();
        if (plainTextBody != null) {
          QuotedPrintableEncoder qpcoder = new QuotedPrintableEncoder();
          qpcoder.Encode(new MemoryStream(Encoding.UTF8.GetBytes(plainTextBody.ToString())), newMessageStream);
        }
        sw.WriteLine();
        sw.WriteLine("--" + mimeBoundary);
        sw.WriteLine("Content-Type: message/rfc822");
        sw.WriteLine("Content-Transfer-Encoding: 7bit");
        sw.WriteLine();
        sw.Flush();

        // write original message into new message via original stream
        stream.Seek(0L, SeekOrigin.Begin);
        StreamCopier.CopyToEnd(stream, newMessageStream);

        sw.WriteLine();
        sw.WriteLine("--" + mimeBoundary + "--");
      } finally {
        DisposeHelper.DisposeAndNull(ref plainTextBody);
      }
      sw.Flush();

      return newMessageStream;
    } catch {
      DisposeHelper.DisposeAndNull(ref newMessageStream);
      throw;
    }
  }

  public int EnumMessages(MessageEnumProgressCallback callback)
  {
    if (this._currentFolderId == null) {
      throw new InvalidOperationException();
    }

    this.EnumMessagesReset();

    if (this._mailboxCache != null) {
      Logger.Info("A mailbox cache is available. Trying to find a cache entry for the current folder.");

      // Create a new temporary cache to be written after the operation.
      _newCache = new Dictionary<string, CacheEntry>();

      // Load possibly available cache entry for the current folder.
      try {
        MSMemoryStream ms; DateTime lastWriteTimeUtc;
        if (_mailboxCache.TryReadEntry(_cacheKeyPrefix + this._currentFolderId, out ms, out lastWriteTimeUtc)) {
          using (ms) {
            Dictionary<string, CacheEntry> tempCache = new Dictionary<string, CacheEntry>();
            ms.Seek(0L, SeekOrigin.Begin);
            CacheEntry.DeserializeItems(new BinaryReader(ms),
               delegate (CacheEntry item) {
                 tempCache[item.ItemId] = item;
               }
            );
            this._cache = tempCache;
            this._cacheLastWriteTimeUtc = lastWriteTimeUtc;
            Logger.Info("The cache entry for the current folder contains $ items.", this._cache.Count);
          }
        }
      } catch (Exception ex) {
        Logger.Exception("EwsMailbox.EnumMessages:ReadCache", ex);
      }
    } else {
      Logger.Info("There is no mailbox cache available.");
    }

    Logger.Info("Retrieving a list with item IDs, last modification times and read states.");

    // Retrieve item ID, last modification time and read state of all item IDs in the Exchange folder.
    // Yeah, the initial transfer takes quite a while. In order to avoid a "The operation has timed out"
    // xRM error, send the UI visual feedback every 512 items.
    this._itemList = new List<EwsClient.ItemSummary>();
    int lastItemListCount = 0;
    bool moreItemsAvailable = false;
    while (!moreItemsAvailable) {
      _itemList.AddRange(_ews.GetFolderItems(_currentFolderId, lastItemListCount, 512, out lastItemListCount, out moreItemsAvailable));
      if (callback != null) {
        if (callback(_itemList.Count) == false) {
          // Server cancelled!
          throw new ServerCancelledException();
        }
      }
    }

    Logger.Info("Successfully retrieved the folder contents from Exchange Server. $ items found.", _itemList.Count);

    this._itemListNext = 0;

    this._msgInfoQueue = new Queue<MailboxMessageInfo>();

    return _itemList.Count;
  }

  private bool RefillQueue()
  {
    if (_msgInfoQueue == null) {
      // EnumMessages was not called at this time.
      return false;
    }

    int cachedPropertiesCount = 0;
    while (_msgInfoQueue.Count == 0) {
      if (_itemListNext >= _itemList.Count) {
        // We are at the end of the folder.
        _msgInfoQueue = null;
        return false;
      }

      List<EwsClient.ItemSummary> toJustRetrieveProperties = new List<EwsClient.ItemSummary>();
      // Find next IPM.Note item.
      while ((toJustRetrieveProperties.Count < MsgInfoQueueFetchMax) && (_itemListNext < _itemList.Count) && (_msgInfoQueue.Count < 1024)) {
        EwsClient.ItemSummary itemIdentifier = _itemList[_itemListNext];
        ++_itemListNext;
        if (!this.HasSupportedItemClass(itemIdentifier)) {
          Logger.Info("Unsupported ItemClass " + itemIdentifier.ItemClass + " in item " + itemIdentifier.ItemId + ". Skipping.");
          continue;
        }

        // If a cache exists, check for an existing cache entry for this item ID.
        // If one exists, its LastModificationTime must equal the one just found
        // in the list. If no entry exists, or it's outdated, it will be loaded
        // from the Exchange Server.

        CacheEntry cacheEntry;
        if ((_cache != null) && (_cache.TryGetValue(itemIdentifier.ItemId, out cacheEntry)) && (cacheEntry.LastModificationTime == itemIdentifier.LastModificationTime)) {
          ++cachedPropertiesCount;
          _msgInfoQueue.Enqueue(InternalCacheEntryToMailboxMsgInfo(cacheEntry, itemIdentifier.IsRead, _currentFolderIsSentItems));
          if (_newCache != null) {
            _newCache[cacheEntry.ItemId] = cacheEntry;
          }
        } else {
          toJustRetrieveProperties.Add(itemIdentifier);
        }
      }
      Logger.Info("Properties for $ EWS items were found in the cache (current queue refill).", cachedPropertiesCount);

      if (toJustRetrieveProperties.Count > 0) {
        // It is possible that an indiviudal item is corrupted on Exchange Server, that the ID
        // has changed in the meantime, and/ or that the item was deleted in the meantime.
        // In these cases, all we can do is to resort to finding out the error and skipping these items.

        Logger.Info("Retrieving properties for $ messages...", toJustRetrieveProperties.Count);

        string[] toJustRetrieveItemIds = new string[toJustRetrieveProperties.Count];
        for (int i = 0; i < toJustRetrieveProperties.Count; ++i) {
          toJustRetrieveItemIds[i] = toJustRetrieveProperties[i].ItemId;
        }

        foreach (EwsClient.ItemProperties rawItemProperties in this.InternalRetrieveRawItemPropertiesList(toJustRetrieveItemIds, this.RefillQueue_HandleItemException)) {
          EwsClient.ItemSummary itemIdentifier = toJustRetrieveProperties.Find(delegate (EwsClient.ItemSummary m) {
            return m.ItemId == rawItemProperties.ItemId;
          });

          // Create new cache entry with this message's properties
          CacheEntry cacheEntry = InternalItemPropertiesRawToEwsCacheEntry(rawItemProperties);
          _msgInfoQueue.Enqueue(InternalCacheEntryToMailboxMsgInfo(cacheEntry, itemIdentifier.IsRead, _currentFolderIsSentItems));
          if (_newCache != null) {
            _newCache[cacheEntry.ItemId] = cacheEntry;
          }
        }
      }
    }

    return true;
  }

  private bool HasSupportedItemClass(EwsClient.ItemSummary itemIdentifier)
  {
    // If someone thinks that this statement violates the Open-Closed Principle
    // don't think twice and refactor this part into something that does work.
    // Personally, I think you're over-engineering based on no real need.
    // But your opinion is of course also welcome, that's why we're asking.

    if (itemIdentifier.ItemClass.ToLowerInvariant() == "ipm.note.notsupportedical") {
      return false;
    } else {
      return true;
    }
  }

  private bool RefillQueue_HandleItemException(string itemId, ResponseException ewsrex)
  {
    if (ewsrex.ResponseCode == "ErrorVirusDetected") {
      Logger.Exception("EwsMailbox.InternalNextItem:PreservingException", ewsrex);
      ExceptionHelper.PreserveStackTraceBeforeRethrow(ewsrex);

      if (_enumItemExceptions == null) {
        _enumItemExceptions = new Dictionary<string, Exception>();
      }
      _enumItemExceptions[itemId] = ewsrex;

      MailboxMessageInfo brokenMsgInfo = new MailboxMessageInfo();
      brokenMsgInfo.Key = itemId;
      brokenMsgInfo.NormalizedMessageID = Guid.NewGuid().ToString() + "@broken.ralvirio.com";
      brokenMsgInfo.NormalizedHeaderHash = "0000000000000000000000000000000000000000";
      brokenMsgInfo.IsFlaggedOrFollowUpRequired = false;
      brokenMsgInfo.DateUtc = DateTime.UtcNow;
      brokenMsgInfo.DisplayName = "Broken Message";
      brokenMsgInfo.IsRead = true;
      brokenMsgInfo.IsSent = _currentFolderIsSentItems;
      _msgInfoQueue.Enqueue(brokenMsgInfo);
      return true;
    }
    return false;
  }

  private List<EwsClient.ItemProperties> InternalRetrieveRawItemPropertiesList(string[] itemIds, Func<string, ResponseException, bool> handleItemException)
  {
    List<EwsClient.ItemProperties> result;
    try {
      result = _ews.GetItemProperties(this._currentFolderId, itemIds);
    } catch (ResponseException) {
      // Try requesting the items one by one.
      result = new List<EwsClient.ItemProperties>();
      foreach (string toJustRetrieveItemId in itemIds) {
        try {
          result.AddRange(_ews.GetItemProperties(this._currentFolderId, new string[] { toJustRetrieveItemId }));
        } catch (ResponseException ews) {
          // An EWS web request might even fail if an individual one of the items is corrupted.
          // Give message info implementation the possibility to handle this case.
          if (!handleItemException(toJustRetrieveItemId, ews)) {
            // Message was not handled, rethrow!
            throw;
          }
        }
      }
    }
    return result;
  }


  public MailboxMessageInfo NextMessage()
  {
    // Note:
    // Bulk retrieval of header hashes (MAPI PR_TRANSPORT_MESSAGE_HEADERS in short) does not work
    // properly. As of now it returns partial data: STAT/ LAST/ XAOL headers in front of the actual data,
    // including the first header line itself, which may not be, say, "From:" but "nixnutz"...

    if ((_msgInfoQueue != null) && (_msgInfoQueue.Count == 0)) {
      // the queue is empty and EnumMessages was called before, so refill it!
      RefillQueue();
    }
    if ((_msgInfoQueue != null) && (_msgInfoQueue.Count != 0)) {
      // otherwise, take the next one from the queue.
      return _msgInfoQueue.Dequeue();
    }

    // out of messages to return...
    if (_newCache != null && _mailboxCache != null) {
      if (_cache != null && InternalCompareCaches(_cache, _newCache)) {
        Logger.Info("Updating timestamp for this folder in the mailbox cache (no changes)...");
        if (_mailboxCache.ShouldTouch(_cacheLastWriteTimeUtc)) {
          try {
            _mailboxCache.TouchEntryMayCollide(_cacheKeyPrefix + this._currentFolderId);
          } catch (Exception ex) {
            Logger.Exception("EwsMailbox.NextMessage:TouchCache", ex);
          }
        } else {
          Logger.Info("Mailbox cache voted against updating the timestamp, most likely in order to reduce I/O.");
        }
      } else {
        Logger.Info("Writing folder contents information to the mailbox cache...");
        try {
          using (MSMemoryStream ms = new MSMemoryStream()) {
            BinaryWriter bw = new BinaryWriter(ms);
            CacheEntry.SerializeEntries(bw, _newCache.Values);
            bw.Flush();
            ms.Seek(0L, SeekOrigin.Begin);
            _mailboxCache.WriteEntry(_cacheKeyPrefix + this._currentFolderId, ms);
          }
        } catch (Exception ex) {
          Logger.Exception("EwsMailbox.NextMessage:WriteCache", ex);
        }
      }
    }

    return null;
  }

  private static bool InternalCompareCaches(Dictionary<string, CacheEntry> cache1, Dictionary<string, CacheEntry> cache2)
  {
    if (cache1 == null) {
      throw new ArgumentNullException("dict1");
    }
    if (cache2 == null) {
      throw new ArgumentNullException("dict2");
    }

    foreach (string key in cache1.Keys) {
      if (!cache2.ContainsKey(key)) {
        return false;
      }
    }

    foreach (string key in cache2.Keys) {
      if (!cache1.ContainsKey(key)) {
        return false;
      }
    }

    foreach (string key in cache1.Keys) {
      if (!cache1[key].EqualsCacheEntry(cache2[key])) {
        return false;
      }
    }

    return true;
  }

  private static CacheEntry InternalItemPropertiesRawToEwsCacheEntry(EwsClient.ItemProperties raw)
  {
    string itemId = raw.ItemId;

    DateTime lastModificationTime = raw.LastModificationTime.Value;

    // Determine approximate UID using normalized message ID.
    string normalizedMessageId = null;
    {
      // First, try with the Internet-Message-ID
      string tempMessageId = TextNormalizer.Normalize(raw.InternetMessageID);
      if (tempMessageId != null) {
        tempMessageId = MessageIdNormalizer.NormalizeMessageID(tempMessageId);
        if (!string.IsNullOrEmpty(tempMessageId)) {
          normalizedMessageId = tempMessageId;
        }
      }
    }
    if (normalizedMessageId == null) {
      // If this didn't work, fall back onto long-term (!) search key
      if (TextNormalizer.Normalize(raw.SearchKey) != null) {
        normalizedMessageId = MessageIdNormalizer.NormalizeMessageID(
          string.Format(
            "{0}@xchg-searchkey.ralvirio.com",
            InternalBase64ToCompatibleBinary(raw.SearchKey)
          )
        );
      } else if (TextNormalizer.Normalize(raw.LongtermEntryIDFromTable) != null) {
        normalizedMessageId = MessageIdNormalizer.NormalizeMessageID(
          string.Format(
            "{0}@xchg-ltentryid.ralvirio.com",
            InternalBase64ToCompatibleBinary(raw.LongtermEntryIDFromTable)
          )
        );
      } else if (TextNormalizer.Normalize(raw.EntryID) != null) {
        normalizedMessageId = MessageIdNormalizer.NormalizeMessageID(
          string.Format(
            "{0}@xchg-entryid.ralvirio.com",
            InternalBase64ToCompatibleBinary(raw.EntryID)
          )
        );
      } else {
        // If this also wouldn't work, the item ID would be ultimate fallback
        normalizedMessageId = MessageIdNormalizer.NormalizeMessageID(
          string.Format(
            "{0}@xchg-ewsitemid.ralvirio.com",
            InternalBase64ToCompatibleBinary(raw.ItemId)
          )
        );
      }
    }

    string normalizedHeaderHash = null;
    bool hashHasClientSubmitTime = false;
    if (raw.TransportMessageHeaders != null) {
      normalizedHeaderHash = MessageHeader.Parse(raw.TransportMessageHeaders).NormalizedHeaderHash;
    } else {
      normalizedHeaderHash = "0000000000000000000000000000000000000000";
    }
    if (raw.ClientSubmitTime.HasValue) {
      normalizedHeaderHash = ClientSubmitTimeHelper.Create(normalizedHeaderHash, raw.ClientSubmitTime.Value);
      hashHasClientSubmitTime = true;
    }

    bool isFollowUpRequired = raw.FlagStatus == 2 /* Marked */;

    string subject = raw.Subject;

    // Determine date and time in UTC from delivery time if possible.
    DateTime dateUtc;
    if (raw.MessageDeliveryTime.HasValue) {
      dateUtc = raw.MessageDeliveryTime.Value;
    } else if (raw.LastModificationTime.HasValue) {
      dateUtc = raw.LastModificationTime.Value;
    } else {
      dateUtc = DateTime.UtcNow;
    }

    bool hasSentMailEntryID = TextNormalizer.Normalize(raw.SentMailEntryID) != null;

    string storeHint = null;

    return new CacheEntry(itemId, lastModificationTime, normalizedMessageId, normalizedHeaderHash, hashHasClientSubmitTime, isFollowUpRequired, subject, dateUtc, hasSentMailEntryID, storeHint);
  }

  private static MailboxMessageInfo InternalCacheEntryToMailboxMsgInfo(CacheEntry entry, bool isRead, bool currentFolderIsSentItems)
  {
    return new MailboxMessageInfo() {
      Key = entry.ItemId,
      NormalizedMessageID = entry.ComputedNormalizedMessageID,
      NormalizedHeaderHash = entry.ComputedNormalizedHeaderHash,
      HeaderHashMapi = entry.ComputedHeaderHashMapi,
      IsFlaggedOrFollowUpRequired = entry.IsFollowUpRequired,
      DateUtc = entry.ComputedDateUtc,
      DisplayName = entry.Subject,
      IsRead = isRead,
      IsSent = entry.HasSentMailEntryID | currentFolderIsSentItems
    };
  }

  private static string InternalBase64ToCompatibleBinary(string base64)
  {
    byte[] data = Convert.FromBase64String(base64);
    StringBuilder sb = new StringBuilder(data.Length * 2);
    for (int i = 0; i < data.Length; ++i) {
      sb.Append(data[i].ToString("x2"));
    }
    return sb.ToString();
  }

  #endregion Method EnumMessages

  #region Method GetMessage

  public void GetMessage(object key, Stream stream)
  {
    string itemId = (string)key;
    Exception ex;
    if ((_enumItemExceptions != null) && _enumItemExceptions.TryGetValue(itemId, out ex)) {
      // At this point, virus messages are enumerated, so rethrow the stored exception.
      // It does no good to throw an "unexpected end of stream" exception (or similar) while transferring the message.
      throw ex;
    }

    bool succeeded = this._ews.GetMimeContent(this._currentFolderId, itemId, stream);
    if (!succeeded) {
      throw new Exception("Unable to retrieve MIME content of item. Possibly the item has been deleted in the meantime.");
    }
  }

  #endregion Method GetMessage

  #region Method DeleteMessage

  public void DeleteMessage(object key)
  {
    if (key == null) {
      throw new ArgumentNullException("key");
    }

    this._ews.DeleteItem(this._currentFolderId, (string)key);
  }

  #endregion Method DeleteMessage

  #region Method Purge

  public void Purge()
  {
    throw new NotSupportedException();
  }

  #endregion Method Purge

  #region Method SetMessageStoreHint

  public void SetMessageStoreHint(object key, string storeHint)
  {
    if (key == null) {
      throw new ArgumentNullException("key");
    }

    string itemId = (string)key;
    if ((this._newCache != null) && this._newCache.TryGetValue(itemId, out CacheEntry cacheEntry)) {
      if (cacheEntry.StoreHint != storeHint) {
        this._newCache[itemId] = new CacheEntry(cacheEntry.ItemId, cacheEntry.LastModificationTime, cacheEntry.ComputedNormalizedMessageID, cacheEntry.ComputedNormalizedHeaderHash, cacheEntry.ComputedHeaderHashMapi, cacheEntry.IsFollowUpRequired, cacheEntry.Subject, cacheEntry.ComputedDateUtc, cacheEntry.HasSentMailEntryID, storeHint);
      }
    }
  }

  #endregion Method SetMessageStoreHint

  #region Method CancelAsync

  public void CancelAsync()
  {
  }

  #endregion Method CancelAsync

  #region Fields

  private const int MsgInfoQueueFetchMax = 128;

  private string _cacheKeyPrefix;
  private MailboxCache _mailboxCache;
  private string _currentFolderId;
  private bool _currentFolderIsSentItems;
  List<EwsClient.ItemSummary> _itemList;
  private int _itemListNext;
  private Dictionary<string, CacheEntry> _cache;
  private DateTime _cacheLastWriteTimeUtc;
  private Dictionary<string, CacheEntry> _newCache;
  private Queue<MailboxMessageInfo> _msgInfoQueue;
  private Dictionary<string, Exception> _enumItemExceptions;

  #endregion

  #region Class Private Flags

  [Flags]
  private enum MailboxAccessOptions
  {
    None = 0,
    UseDelegateAccess = 1 << 0,
    ArchiveMailbox = 1 << 1
  }

  #endregion Class Private Flags

  #endregion Interface IMessageStore

}
