using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using RalviRio.Connectors.Mailboxes;
using RalviRio.Core;
using Microsoft.Win32;

/// <summary>
/// A mailbox that transfers messsages directly using MAPI. It does not use MimeFormatEx for conversions. It is capable
/// of random access to mailbox folders and messages.
/// </summary>
internal sealed class MapiMailbox : IMessageStore, IDisposable
{
	private MapiClientLauncher mapi;
	private MapiMsgStore[] msgStores;
	private MapiMsgStore defaultMsgStore;
	private FolderKey currentFolder;
	private int progressComplete;
	private int progressTotal;
	private List<MapiMessage> currentRows;
	private int currentRow = -1;

	/// <summary>
	/// Create a new instance using Outlook MAPI.
	/// </summary>
	public MapiMailbox(string profileName, string pstPassword)
	{
		MapiClientLauncher intf = new MapiClientLauncher();
		try
		{
			intf.Intf.Logon(profileName, pstPassword, ProductInfo.Environment != ProductEnvironment.Debug);

			// check for errors accessing the profile's message stores
			foreach (string err in intf.Intf.GetMsgStoreErrors())
			{
				Logger.Error(err);
				UserMessageList.Current.Error(err, false);
			}

			List<MapiMsgStore> msgStoreList = new List<MapiMsgStore>();
			foreach (MapiMsgStore msgStore in intf.Intf.GetMsgStores())
			{
				// remember only msg stores which are not public folders
				if ((msgStore.SupportMask & MapiMsgStoreSupportMask.PublicFolders) == 0)
					msgStoreList.Add(msgStore);
			}
			msgStores = msgStoreList.ToArray();

			// find default one
			defaultMsgStore = Array.Find(msgStores, delegate(MapiMsgStore m) { return m.IsDefaultStore; });
			if (defaultMsgStore == null && msgStores.Length > 0)
				defaultMsgStore = msgStores[0];

			mapi = intf;
		}
		catch (Exception)
		{
			DisposeHelper.DisposeAndNull(ref intf);
			throw;
		}
	}

	// IMailbox interface implementation
	public StoreCapabilities SupportMask
	{
		get { return StoreCapabilities.RandomAccess | StoreCapabilities.MapiBased; }
	}

	public void Dispose()
	{
		DisposeHelper.DisposeAndNull(ref mapi);
	}

	public bool IsReady
	{
		get { return true; }
	}

	public FolderNode GetFolders()
	{
		FolderNode folders = new FolderNode();
		foreach (MapiMsgStore msgStore in msgStores)
		{
			mapi.Intf.SelectMsgStore(msgStore.EntryID);
			FolderNode msgStoreFolder = new FolderNode(msgStore.DisplayName, null, folders);
			msgStoreFolder.Key = new FolderKey(msgStore.EntryID, null, null);
			folders.Folders.Add(msgStoreFolder);
			AddSubfolders(msgStoreFolder, msgStore.DisplayName + "/<IPMRoot>");
		}

		// folders without a key are especially uninteresting in Outlook's mailbox
		folders.RecursiveRemoveFoldersWithoutKey();
		return folders;
	}

	private void AddSubfolders(FolderNode parentFolder, string displayNameForErrors)
	{
		List<MapiFolder> subfoldersInfo;
		try
		{
			mapi.Intf.SelectFolder(((FolderKey)parentFolder.Key).FolderEntryID);
			subfoldersInfo = mapi.Intf.GetSubfolders();
		}
		catch (Exception e)
		{
			Logger.Exception("AddSubfolders:" + displayNameForErrors, e);
			UserMessageList.Current.Error(RalviRio.Connectors.Mailboxes.SR.MapiUnableToAccessFolder(displayNameForErrors, ExceptionHelper.Format(e)), false);
			return;
		}

		foreach (MapiFolder subfolderInfo in subfoldersInfo)
		{
			FolderNode newFolder = new FolderNode(subfolderInfo.DisplayName, null, parentFolder);
			newFolder.Key = new FolderKey(((FolderKey)parentFolder.Key).StoreEntryID, subfolderInfo.EntryID, subfolderInfo);
			parentFolder.Folders.Add(newFolder);
			
			// Recursively enumerate subfolders.
			// We want to enumerate subfolders even if this current folder is unsupported
			// to only remove unsupported folders that don't have any child folders.
			newFolder.IsAutoExcluded = parentFolder.IsAutoExcluded || ShouldAutoExcludeFolder(subfolderInfo);
			AddSubfolders(newFolder, subfolderInfo.DisplayName);

			// remove unsupported folders
			if (!IsFolderSupported(subfolderInfo))
				newFolder.Key = null;
		}
	}

	private static bool IsFolderSupported(MapiFolder subfolderInfo)
	{
		// skip all special folders, allow only user-defined folders
		if (subfolderInfo.FolderType != MapiFolderType.MapiUserDefinedFolder)
			return false;

		// skip other folder types that are no supports
		RalviRioFolderType specialFolder = (RalviRioFolderType)subfolderInfo.SpecialFolder;
		switch (specialFolder)
		{
			case RalviRioFolderType.msfReminders:
			case RalviRioFolderType.msfRSSFeeds:
			case RalviRioFolderType.msfConversationActionSettings:
			case RalviRioFolderType.msfIMContactList:
			case RalviRioFolderType.msfQuickContacts:
			case RalviRioFolderType.msfConversationHistory:
			case RalviRioFolderType.msfRecipientCache:
			case RalviRioFolderType.msfGlobalAddressList:
			case RalviRioFolderType.msfPeopleCentricConversationBuddies:
				return false;
		}

		// Check for non-standard record containers
		switch ((subfolderInfo.ContainerClass ?? "").ToLowerInvariant())
		{
			case "ipf.appointment":
			case "ipf.appointment.birthday":			// <-- Windows Phone stuff
			case "ipf.contact":
			case "ipf.journal":
			case "ipf.stickynote":
			case "ipf.task":
			case "ipf.contact.recipientcache":
			case "ipf.contact.organizationalcontacts":	// ? on Exchange 2010 Server
			case "ipf.contact.moc.imcontactlist":
			case "ipf.contact.moc.quickcontacts":
			case "ipf.contact.peoplecentricconversationbuddies":
			case "ipf.contact.galcontacts":
				return false;
		}

		return true;
	}

	private static bool ShouldAutoExcludeFolder(MapiFolder subfolderInfo)
	{
		var specialFolder = (RalviRioFolderType)subfolderInfo.SpecialFolder;
		return (specialFolder == RalviRioFolderType.msfSentItems || specialFolder == RalviRioFolderType.msfDeletedItems
			|| specialFolder == RalviRioFolderType.msfDrafts || specialFolder == RalviRioFolderType.msfJunkEmail);
	}

	public object CreateFolder(object parentKey, string name)
	{
		FolderKey parentFolderKey;
		if (parentKey is FolderKey)
			parentFolderKey = (FolderKey)parentKey;
		else
		{
			if (defaultMsgStore == null)
				throw new Exception("No message store is available.");

			parentFolderKey = new FolderKey(defaultMsgStore.EntryID, null, null);
		}
		mapi.Intf.SelectMsgStore(parentFolderKey.StoreEntryID);
		mapi.Intf.SelectFolder(parentFolderKey.FolderEntryID);
		string subfolderEntryID = mapi.Intf.CreateFolder(name, false);

		return new FolderKey(parentFolderKey.StoreEntryID, subfolderEntryID, null);
	}

	public void SelectFolder(object key)
	{
		if (key == null)
			throw new ArgumentNullException("key");

		EnumMessagesReset();
		FolderKey folderKey = (FolderKey)key;
		mapi.Intf.SelectMsgStore(folderKey.StoreEntryID);
		mapi.Intf.SelectFolder(folderKey.FolderEntryID);
		currentFolder = folderKey;
	}

	/// <summary>
	/// This property is invalid for most mailbox type except IMAP.
	/// </summary>
	public bool IsReadOnlyFolder
	{
		get { throw new InvalidOperationException(); }
	}

	public void CreateMessage(Stream stream, DateTime? internalDate)
	{
		DateTime dt = internalDate ?? DateTime.UtcNow;
		stream.Seek(0, SeekOrigin.Begin);
        ArchiveNames.MimeConversionFlags flags = EmailValidator.CalculateMimeToMapiConversionFlags(stream);

        if ((flags & ArchiveNames.MimeConversionFlags.MIMECONV_FORCE_NOCONVERSION) != ArchiveNames.MimeConversionFlags.MIMECONV_FORCE_NOCONVERSION)
        {
            try
            {
                InternalCreateMessageMime(stream, dt, flags);

            }
            catch (Exception e)
            {
                Logger.Exception("MapiMailbox.InternalCreateMessageMime", e);
                InternalCreateMessageOutlookMsg(stream, dt, flags);
            }
        } else 
		    InternalCreateMessageOutlookMsg(stream, dt, flags);
	}

	private void InternalCreateMessageOutlookMsg(Stream stream, DateTime dt, ArchiveNames.MimeConversionFlags flags)
	{
		// sanitize storage format
		stream.Seek(0, SeekOrigin.Begin);
		using (Stream olkStream = OutlookMsgConverter.ToOutlookMsg(stream, OutlookInstallation.GetOutlookVersion().Major))
		{
			// create MSG in Outlook
			olkStream.Seek(0, SeekOrigin.Begin);
			mapi.Intf.CreateMessage(olkStream, dt, (int)flags | 2);
		}
    }
    private void InternalCreateMessageMime(Stream stream, DateTime dt, ArchiveNames.MimeConversionFlags flags)
    {
        // sanitize storage format
        stream.Seek(0, SeekOrigin.Begin);
        mapi.Intf.CreateMessage(stream, dt, (int)flags);
    }

    private void EnumMessagesReset()
	{
		progressComplete = 0;
		progressTotal = 0;
		currentRows = null;
		currentRow = -1;
	}

	public int EnumMessages(MessageEnumProgressCallback callback)
	{
		EnumMessagesReset();
		progressTotal = mapi.Intf.EnumMessages();
		return progressTotal;
	}

	public MailboxMessageInfo NextMessage()
	{
		while (currentRows == null || ++currentRow >= currentRows.Count)
		{
			Logger.Info("Fetching new MAPI table rows...");
			currentRows = mapi.Intf.NextMessages(32);
			if (currentRows.Count == 0)
				return null;

			currentRow = -1;
		}
		progressComplete++;
		MapiMessage row = currentRows[currentRow];

		MailboxMessageInfo mailInfo = new MailboxMessageInfo();
		string headers = null;

		// mail id

		string id = MessageIdNormalizer.NormalizeMessageID(row.InternetMessageID);
		if (String.IsNullOrEmpty(id))
		{
			if (row.SearchKey != String.Empty)
				id = String.Format("{0}@xchg-searchkey.ralvirio.example", row.SearchKey);
			else if (row.LongtermEntryIDFromTable != String.Empty)
				id = String.Format("{0}@xchg-ltentryid.ralvirio.example", row.LongtermEntryIDFromTable);
			else
				id = String.Format("{0}@xchg-entryid.ralvirio.example", row.EntryID);

			mailInfo.NormalizedMessageID = MessageIdNormalizer.NormalizeMessageID(id);
		}
		else
		{
			mailInfo.NormalizedMessageID = id;
		}

		// Calculate hash from the transport message headers.

		headers = GetTransportMessageHeaders(row.EntryID);

		if (!String.IsNullOrEmpty(headers))
			mailInfo.NormalizedHeaderHash = HeaderHashCalculator.Calculate(headers);
		else
			mailInfo.NormalizedHeaderHash = "0000000000000000000000000000000000000000";

		if (!String.IsNullOrEmpty(row.ClientSubmitTime))
		{
			// Apply CS time to the date portion of the hash. If there is no new value, the old hash remains valid.
			DateTime clientSubmitTimeUtc = DateSerializer.Deserialize(row.ClientSubmitTime);
			mailInfo.NormalizedHeaderHash = ClientSubmitTimeHelper.Create(mailInfo.NormalizedHeaderHash, clientSubmitTimeUtc);
			mailInfo.HeaderHashMapi = true;
		}

		mailInfo.DisplayName = row.Subject;
		mailInfo.IsSent = !String.IsNullOrEmpty(row.SentMailEntryID);
		if (!mailInfo.IsSent)
		{
			var folder = currentFolder.MapiFolderInfo;
			if (folder != null && folder.SpecialFolder == (int)RalviRioFolderType.msfOutBox)
				mailInfo.IsSent = true;
		}

		if (!String.IsNullOrEmpty(row.MessageDeliveryTime))
		{
			mailInfo.DateUtc = DateSerializer.Deserialize(row.MessageDeliveryTime);
		}
		else
		{
			if (!String.IsNullOrEmpty(row.LastModificationTime))
				mailInfo.DateUtc = DateSerializer.Deserialize(row.LastModificationTime);
			else
				mailInfo.DateUtc = DateTime.UtcNow;
		}

        MapiMessageFlag flags = (MapiMessageFlag)row.MessageFlags;
        mailInfo.IsRead = (flags & MapiMessageFlag.mmfRead) == MapiMessageFlag.mmfRead;
        mailInfo.IsFlaggedOrFollowUpRequired = row.IsFollowUpRequired;

		// MSG key

		mailInfo.Key = new MessageKey(row.EntryID, mailInfo.NormalizedMessageID, row.MessageClass, headers);

		return mailInfo;
	}

	private string GetTransportMessageHeaders(string entryID)
	{
		string headers = String.Empty;
		try
		{
			// With retention settings PR_TRANSPORT_MESSAGE_HEADERS is often not really a stream
			// but a string property. OutlookStreamFactory will deal with this.
			headers = mapi.Intf.GetTransportMessageHeaders(entryID);
		}
		catch (Exception e)
		{
			Logger.Exception("MapiMailbox.GetTransportMessageHeaders", e);
		}
		StringBuilder headerBuilder = new StringBuilder();
		StringReader headerReader = new StringReader(headers);
		string headerLine = headerReader.ReadLine();
		while (headerLine != null && headerLine.Trim() != String.Empty)
		{
			headerBuilder.AppendLine(headerLine);
			headerLine = headerReader.ReadLine();
		}
		return headerBuilder.ToString();
	}

	public void GetMessage(object key, Stream stream)
	{
		if (key == null)
			throw new ArgumentNullException("key");
		if (stream == null)
			throw new ArgumentNullException("stream");

		MessageKey mailKey = (MessageKey)key;
		if (mailKey.TransportMessageHeaders == null)
			mailKey.TransportMessageHeaders = GetTransportMessageHeaders(mailKey.EntryID);

		string fileId = mailKey.NormalizedMessageID;
		bool useInternalMIMEConversion = GetInternalMIMEListEntry(fileId);
		if (useInternalMIMEConversion)
			Logger.Info("Using internal MIME conversion.");
		if (!useInternalMIMEConversion)
			SetInternalMIMEListEntry(fileId, true);	// Attempt to get Outlook MSG first; this is faster
		bool isPlainText;
		Stream outlookMsgStream = mapi.Intf.GetMessageMimeStream(mailKey.EntryID, useInternalMIMEConversion ? 2 : 0, out isPlainText);
		try
		{
			if (!useInternalMIMEConversion)
				SetInternalMIMEListEntry(fileId, false);	// Be consistent
			bool isConvertedFromOutlookMsg = false;
			if (OutlookMsgConverter.IsOutlookMsg(outlookMsgStream))
			{
				outlookMsgStream.Seek(0, SeekOrigin.Begin);
				MSMemoryStream mimeMsgStream = OutlookMsgConverter.FromOutlookMsg(outlookMsgStream);
				
				DisposeHelper.DisposeAndNull(ref outlookMsgStream);
				outlookMsgStream = mimeMsgStream;
				isConvertedFromOutlookMsg = true;
			}

			MimePostProcessor.Process(outlookMsgStream, stream, isPlainText, isConvertedFromOutlookMsg, TextNormalizer.Normalize(mailKey.TransportMessageHeaders), mailKey.MessageClass);
		}
		finally
		{
			DisposeHelper.DisposeAndNull(ref outlookMsgStream);
		}
	}

	private bool GetInternalMIMEListEntry(string id)
	{
		try
		{
			RegistryKey internalMIMEKey = Registry.CurrentUser.CreateSubKey(@"Software\zaldatix\RalviRio\OLK Use Internal MIME Conversion");
			bool idExists = (internalMIMEKey.GetValue(id) != null);
			internalMIMEKey.Close();
			return idExists;
		}
		catch (Exception e)
		{
			Logger.Exception("OutlookImportWorker.GetInternalMIMEListEntry", e);
			return false;
		}
	}

	public void SetInternalMIMEListEntry(string id, bool value)
	{
		try
		{
			RegistryKey internalMIMEKey = Registry.CurrentUser.CreateSubKey(@"Software\zaldatix\RalviRio\OLK Use Internal MIME Conversion");
			if (value)
				internalMIMEKey.SetValue(id, String.Empty);
			else
				internalMIMEKey.DeleteValue(id, false);
			internalMIMEKey.Close();
		}
		catch (Exception e)
		{
			Logger.Exception("OutlookImportWorker.SetInternalMIMEListEntry", e);
		}
	}

	public void DeleteMessage(object key)
	{
		if (key == null)
			throw new ArgumentNullException("key");
		mapi.Intf.DeleteMessage(((MessageKey)key).EntryID);
	}

	public void Purge()
	{
		throw new NotSupportedException();
	}

	public void SetMessageStoreHint(object key, string storeHint)
	{
		throw new NotSupportedException();
	}

	public void CancelAsync()
	{
	}
}

/// <summary>
/// MIME stream post-processor supporting the peculiarities of Outlook's 'MimeOle' stream.
/// </summary>
internal static class MimePostProcessor
{
    /// <summary>
    /// Process A MIME stream exported by Outlook's MIME conversion engine.
    /// </summary>
    /// <param name="inputMimeStream">MIME stream created by Outlook.</param>
    /// <param name="outputMimeStream">Destination stream.</param>
    /// <param name="isPlainText"><b>True</b> if the message is annotated as a plain text message. Used for
    /// creating a new 'real' MIME header.</param>
    /// <param name="isConvertedFromOutlookMsg">Whether the mail has already been normalized by being converted from
    /// Outlook MSG format to MIME</param>
    /// <param name="originalHeaderString">The 'original' message header string from Outlook. This header is used
    /// until it has proven to be unusable.</param>
    /// <param name="messageClass">The message's MAPI message class, e.g. <c>IPM.Note.SMIME.MultipartSigned</c>.</param>
    public static void Process(Stream inputMimeStream, Stream outputMimeStream, bool isPlainText, bool isConvertedFromOutlookMsg, string originalHeaderString, string messageClass)
    {
        using (EmailValidator entity = new MimeParser().Parse(inputMimeStream, bufferStream: true))
        {
            if (originalHeaderString != null && PragmaIsOriginalHeaderUsable(originalHeaderString))
            {
                MessageHeader rightHeader = MessageHeader.Parse(originalHeaderString);
                MessageHeader wrongHeader = MessageHeader.Parse(entity.HeaderString);
                CorrectOriginalHeader(rightHeader, wrongHeader);
                rightHeader["X-RalviRioMapiMimePostProcessor"] = MSEnv.AppVersion;
                entity.HeaderString = rightHeader.ToString();
            }
            else
            {
                MessageHeader header = MessageHeader.Parse(entity.HeaderString);
                header["X-RalviRioMapiMimePostProcessor"] = MSEnv.AppVersion;
                entity.HeaderString = header.ToString();
            }

            // Post-process message body.
            // Unfortunately, we have to parse the MIME structure as we need to determine a content of each MIME entity separately.
            if (!isConvertedFromOutlookMsg)
            {
                string contentType = entity.ContentType;
                string msgClass = (messageClass ?? "").ToLowerInvariant();
                if (contentType != "multipart/signed" &&
                    contentType != "multipart/encrypted" &&
                    msgClass != "ipm.note.smime" &&
                    msgClass != "ipm.note.smime.multipartsigned")
                    InternalPostProcessMimeEntity(msgClass, entity, isPlainText, 0);
            }

            // Build output stream.
            new MimeBuilder().Build(outputMimeStream, entity, useCrlfEverywhere: true);
        }
    }

    private static bool PragmaIsOriginalHeaderUsable(string headerString)
    {
        // If the header contain at least one unquoted/human-readable field (except those generated by us)
        // we can use it or we can't. Outlook does not perform any field name/value encoding.
        using (var readTextReader = new StringReader(headerString))
        {
            string line;
            while ((line = readTextReader.ReadLine()) != null)
            {
                if (line.Trim() != String.Empty &&
                    !char.IsWhiteSpace(line[0]) &&
                    !line.StartsWith("X-", StringComparison.OrdinalIgnoreCase))
                    return true;
            }
        }

        return false;
    }

    private static void CorrectOriginalHeader(MessageHeader original, MessageHeader fake)
    {
        MergeHeaderField(original, fake, "Content-ID");
        MergeHeaderField(original, fake, "Content-Type");
        MergeHeaderField(original, fake, "Content-Disposition");
        MergeHeaderField(original, fake, "Content-Transfer-Encoding");
    }

    private static void MergeHeaderField(MessageHeader original, MessageHeader fake, string field)
    {
        string originalValue = original[field];
        string fakeValue = fake[field];
        if (fakeValue != null && originalValue != fakeValue)
        {
            original[field] = fakeValue;
            original["X-RalviRioOLK-Original-" + field] = originalValue;
        }
    }

    /// <summary>
    /// Post process a specific MIME part.
    /// </summary>
    /// <param name="messageClass">The original message class value.</param>
    /// <param name="mimeEntity">The MIME entity to process</param>
    /// <param name="messageIsPlainText"><b>True</b> if the message is annotated as a plain text message.</param>
    /// <param name="level"></param>
    /// <returns><b>True</b> if Outlook created mimeEntity out of the blue and the current entity is requested to delete itself.</returns>
    private static bool InternalPostProcessMimeEntity(string messageClass, EmailValidator mimeEntity, bool messageIsPlainText, int level)
    {
        // For some weird reason Outlook sometimes renders the plain text THIS TIME this way:
        // Content-Type: text/html; charset="iso-8859-1"  ??!?
        MessageHeader header = MessageHeader.Parse(mimeEntity.HeaderString);
        bool shouldRemove = (SafeStartsWith(header["Content-Type"], "text/html") && (header["Content-Type"] ?? "").ToLowerInvariant().Contains("name") == false && header["Content-Disposition"] == null && header["Content-Description"] == null);
        if (messageIsPlainText && shouldRemove)
            return true;

        // Process child entities.

        for (int index = mimeEntity.ChildEntities.Count - 1; index >= 0; index--)
        {
            EmailValidator childEntity = mimeEntity.ChildEntities[index];

            if (InternalPostProcessMimeEntity(messageClass, childEntity, messageIsPlainText, level + 1))
            {
                childEntity.Dispose();
                mimeEntity.ChildEntities.RemoveAt(index);
            }
        }

        return false;
    }

    private static bool SafeStartsWith(string str, string with)
    {
        if (str == null)
            return false;
        return str.Trim().StartsWith(with, StringComparison.OrdinalIgnoreCase);
    }
}

internal sealed class MessageKey
{
	public string EntryID;
	public string NormalizedMessageID;
	public string MessageClass;
	public string TransportMessageHeaders;

	public MessageKey(string entryID, string normalizedMessageID, string messageClass, string transportMessageHeaders)
	{
		this.EntryID = entryID;
		this.NormalizedMessageID = normalizedMessageID;
		this.MessageClass = messageClass;
		this.TransportMessageHeaders = transportMessageHeaders;
	}
}

internal sealed class FolderMapping
{
	private string logicalPath;
	private string physicalPath;
	private bool isAutoExcluded;
	private string mailboxType;

	public string LogicalPath
	{
		get { return logicalPath; }
		set { logicalPath = value; }
	}

	public string PhysicalPath
	{
		get { return physicalPath; }
		set { physicalPath = value; }
	}

	public bool IsAutoExcluded
	{
		get { return isAutoExcluded; }
		set { isAutoExcluded = value; }
	}

	public string MailboxType
	{
		get { return mailboxType; }
		set { mailboxType = value; }
	}

	public bool IsImapMailbox
	{
		get { return String.Equals(mailboxType, "imap", StringComparison.OrdinalIgnoreCase); }
	}
}

internal sealed class FolderKey
{
	public string StoreEntryID;
	public string FolderEntryID;

	/// <summary>Only set if the folder is /IPM_SUBTREE subfolder.</summary>
	public MapiFolder MapiFolderInfo;

	public FolderKey(string storeEntryID, string folderEntryID, MapiFolder mapiFolderInfo)
	{
		this.StoreEntryID = storeEntryID;
		this.FolderEntryID = folderEntryID;
		this.MapiFolderInfo = mapiFolderInfo;
	}
}
