/*
 * Presents a MAPI profile as a mailbox that can be browsed, read from, uploaded to and deleted
 * from. The constructor keeps the message stores whose SupportMask lacks the 0x4000 bit.
 * GetImportFolders turns those stores into a folder tree. SetMailFolder opens a store and folder
 * and resets enumeration. CountFolderItems and GetNextItem then page through that folder's
 * messages in batches of 32. DownloadNextMessage fetches one message's content, guarded by a
 * per-user registry marker. Every operation goes through the single native interface, which holds
 * the open store and folder, so the store is always opened before a folder inside it is set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using RalviRio.Common.Types;
using Microsoft.Win32;

namespace RalviRio.Connectors.Mailboxes
{
	public sealed class MapiMailbox : IMailbox, IDisposable
	{
		/// <summary>
		/// Owned native wrapper; assigned only once the constructor has fully succeeded, and
		/// released by Dispose.
		/// </summary>
		private MapiInterface m_MapiInterface;
		/// <summary>
		/// Stores that passed the support-mask filter; GetImportFolders builds one top-level folder
		/// for each entry.
		/// </summary>
		private CMAPIMsgStoreInfo[] m_MessageStores;
		/// <summary>
		/// Parent store used by CreateFolder when it gets no VersionKey; null only when no store
		/// passed the filter.
		/// </summary>
		private CMAPIMsgStoreInfo m_DefaultMessageStore;
		/// <summary>
		/// Key of the folder last selected through SetMailFolder; GetNextItem reads its folder info
		/// to mark items in the sent-mail special folder as sent.
		/// </summary>
		private VersionKey m_CurrentFolder;
		/// <summary>
		/// Number of items GetNextItem has returned since the last CleanupEnumeration.
		/// </summary>
		private int m_CountReadSoFar;
		private int m_CountTotal;
		/// <summary>
		/// Current batch of up to 32 messages claimed from the interface; null means no batch has
		/// been fetched yet.
		/// </summary>
		private List<IMessages> m_PdoMessages;
		/// <summary>
		/// Index of the item last handed out in m_PdoMessages; -1 means none, because GetNextItem
		/// increments it before reading.
		/// </summary>
		private int m_NextItemIndex = -1;

		public MapiMailbox(string profileName, string pstPassword)
		{
			// Held in a local so that a failure anywhere below disposes it and rethrows, and the
			// field never holds a half-initialised interface.
			MapiInterface mi = new MapiInterface();
			try
			{
				// The last argument is true in every runtime mode except Service.
				mi.Intf.SetPstParameters(profileName, pstPassword, ((Global.Runtime != RuntimeMode.Service) ? true : false));
				// Each message the interface reports is logged and also written as a non-fatal
				// error, without stopping construction.
				foreach (string errorMessage in mi.Intf.GetImpressions())
				{
					RalviRio.Common.DebugLog.Info(errorMessage);
					RuntimeContext.Current.WriteError(errorMessage, false);
				}

				List<CMAPIMsgStoreInfo> lStores = new List<CMAPIMsgStoreInfo>();
				foreach (CMAPIMsgStoreInfo store in mi.Intf.GetMessageStores())
				{
					if ((store.SupportMask & 0x4000) == 0)
					{
						lStores.Add(store);
					}
				}
				m_MessageStores = lStores.ToArray();
				// Picks the first store flagged as default, or null when none is flagged.
				m_DefaultMessageStore = Array.Find(m_MessageStores, delegate(CMAPIMsgStoreInfo info)
				{
					return info.IsDefaultStore;
				});

				// Some message stores are not flagged as default store. Fall back on the first
				// message store then.
				if (m_DefaultMessageStore == null && m_MessageStores.Length > 0)
				{
					m_DefaultMessageStore = m_MessageStores[0];
				}

				m_MapiInterface = mi;
			}
			catch
			{
				DisposalEnsurance.EnsureDisposal(ref mi);
				throw;
			}
		}

		public MAPIConnectorSupportMask SupportMask
		{
			get
			{
				return MAPIConnectorSupportMask.Sync | MAPIConnectorSupportMask.VerifyUpload;
			}
		}

		public void Dispose()
		{
			DisposalEnsurance.EnsureDisposal(ref m_MapiInterface);
		}

		public bool IsReady
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Returns a root folder with one child per store. Each child is keyed by the store entry
		/// ID with a null folder entry, and its subtree is filled recursively. Example: a store
		/// "Personal" holding a folder "Archive" recurses into Archive with the path prefix
		/// "Personal", separator, "Archive", separator.
		/// </summary>
		public GenericFolder GetImportFolders()
		{
			GenericFolder cFolder = new GenericFolder();
			foreach (CMAPIMsgStoreInfo store in m_MessageStores)
			{
				// The store must be open first, because the recursion selects folders by entry ID
				// alone.
				m_MapiInterface.Intf.OpenMessageStore(store.EntryID);
				GenericFolder gfFolder = new GenericFolder(store.DisplayName, null, cFolder);
				gfFolder.Key = new VersionKey(store.EntryID, null, null);
				cFolder.Folders.Add(gfFolder);
				AddAndDiscoverSubFolders(gfFolder, store.DisplayName + Global.DisplayNameSeparator);
			}
			// Paths are computed once, after the whole tree exists.
			cFolder.UpdatePath();
			return cFolder;
		}

		/// <summary>
		/// If listing a folder's children fails, a warning is logged and a non-fatal error is
		/// reported, and that node stays childless. Its siblings are still processed.
		/// </summary>
		private void AddAndDiscoverSubFolders(GenericFolder parentFolder, string parentPath)
		{
			List<CMAPIFolderInfo> lNestedFolders;
			try
			{
				m_MapiInterface.Intf.SetMailFolder(((VersionKey)parentFolder.Key).Entry);

				lNestedFolders = m_MapiInterface.Intf.GetNestedFolders();
			}
			catch (Exception exc)
			{
				RalviRio.Common.DebugLog.Warning("An error occurred while retreiving folder list of folder " + parentPath, exc);
				RuntimeContext.Current.WriteError(MailboxMessages.SubFoldersUnavailable(parentPath, Tools.GetExceptionMessage(exc)), false);
				return;
			}
			foreach (CMAPIFolderInfo folder in lNestedFolders)
			{
				GenericFolder gfFolder = new GenericFolder(folder.DisplayName, null, parentFolder);
				// The key carries the store, the folder entry and the folder info; GetNextItem
				// later reads that info through m_CurrentFolder.
				gfFolder.Key = new VersionKey(((VersionKey)parentFolder.Key).Store, folder.EntryID, folder);
				parentFolder.Folders.Add(gfFolder);
				// Exclusion is inherited, so every descendant of an auto-excluded folder is also
				// excluded.
				gfFolder.IsAutoExcluded = parentFolder.IsAutoExcluded || IsFolderAutoExcluded(folder);
				// The recursion reads gfFolder.Key, so it has to run before the key may be cleared
				// below. A folder that fails the check keeps its discovered children but loses its
				// own key.
				AddAndDiscoverSubFolders(gfFolder, parentPath + folder.DisplayName + Global.DisplayNameSeparator);

				if (!IsChildEnumerationAllowed(folder))
				{
					gfFolder.Key = null;
				}
			}
		}

		/// <summary>
		/// Returns false for a non-generic folder type, for the listed special folders, or for a
		/// listed container class, and true otherwise. The class is compared in lower case, and a
		/// null class counts as empty and is allowed. Example: "IPF.Contact" becomes "ipf.contact"
		/// and gives false.
		/// </summary>
		private static bool IsChildEnumerationAllowed(CMAPIFolderInfo folder)
		{
			if (folder.FolderType != (int)FolderType.Generic)
			{
				// Only recurse plain folders.
				return false;
			}

			Folder specialFolder = (Folder)folder.SpecialFolder;
			if ((specialFolder == Folder.Drafts) || (specialFolder == Folder.Journal) ||
				(specialFolder == Folder.Calendar) || (specialFolder == Folder.Contacts) ||
				(specialFolder == Folder.Notes) || (specialFolder == Folder.Tasks) ||
				(specialFolder == Folder.Reminders) || (specialFolder == Folder.JunkEmail) ||
				(specialFolder == Folder.Conflicts))
			{
				// Do not recurse system folders.
				return false;
			}

			// Do not recurse the following custom folder types.
			string lowerContainerClass = (folder.ContainerClass ?? string.Empty).ToLowerInvariant();
			switch (lowerContainerClass)
			{
				case "ipf.appointment":
				case "ipf.contact":
				case "ipf.imap":
				case "ipf.activity":
				case "ipf.stickynote":
				case "ipf.task":
					return false;
			}

			return true;
		}

		/// <summary>
		/// True only for the Inbox, Outbox, DeletedEmail and SearchFolders special folders.
		/// </summary>
		private static bool IsFolderAutoExcluded(CMAPIFolderInfo folder)
		{
			Folder fSpecialFolder = (Folder)folder.SpecialFolder;
			if (fSpecialFolder == Folder.Inbox ||
				fSpecialFolder == Folder.Outbox ||
				fSpecialFolder == Folder.DeletedEmail ||
				fSpecialFolder == Folder.SearchFolders)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// A parent that is not a VersionKey, including null, means the root of the default store.
		/// The returned key holds the new entry ID but no folder info.
		/// </summary>
		public object CreateFolder(object parentFolderKey, string folderName)
		{
			VersionKey parentKey;
			if (parentFolderKey is VersionKey)
			{
				parentKey = (VersionKey)parentFolderKey;
			}
			else
			{
				if (m_DefaultMessageStore == null)
				{
					throw new Exception("Could not create target folder: MAPI message store that would contain the parent folder is missing");
				}
				parentKey = new VersionKey(m_DefaultMessageStore.EntryID, null, null);
			}

			m_MapiInterface.Intf.OpenMessageStore(parentKey.Store);
			m_MapiInterface.Intf.SetMailFolder(parentKey.Entry);
			string folderEntryId = m_MapiInterface.Intf.CreateFolder(folderName, false);
			return new VersionKey(parentKey.Store, folderEntryId, null);
		}

		public void SetMailFolder(object folderKey)
		{
			if (folderKey == null)
			{
				throw new ArgumentNullException("folderKey");
			}

			// Discards any batch from the previous folder, so enumeration restarts in the new one.
			CleanupEnumeration();

			// The cast throws InvalidCastException for any other key type. m_CurrentFolder is
			// updated only after both interface calls succeed.
			VersionKey mapiFolder = (VersionKey)folderKey;
			m_MapiInterface.Intf.OpenMessageStore(mapiFolder.Store);
			m_MapiInterface.Intf.SetMailFolder(mapiFolder.Entry);
			m_CurrentFolder = mapiFolder;
		}

		public bool IsReadOnlyFolder
		{
			get
			{
				throw new InvalidOperationException();
			}
		}

		/// <summary>
		/// A missing timestamp becomes the current UTC time. A stream whose detected format lacks
		/// all of the CombinedMetaData bits is first tried as a raw upload. Any exception there is
		/// logged and the combined path runs instead. A stream already in combined format goes
		/// straight to the combined path.
		/// </summary>
		public void UploadMessage(Stream stmMessage, DateTime? timeStamp)
		{
			DateTime dtTimeStamp = (timeStamp != null) ? (DateTime)timeStamp : DateTime.UtcNow;

			stmMessage.Seek(0, SeekOrigin.Begin);
			SourceMetaDataStore.BackupFormat cSourceMetaDataBackupFormat = SourceMetaData.GetMetaDataStoreFormat(stmMessage);
			if ((cSourceMetaDataBackupFormat & SourceMetaDataStore.BackupFormat.CombinedMetaData) != SourceMetaDataStore.BackupFormat.CombinedMetaData)
			{
				try
				{
					OptimizedUploadMessage(stmMessage, dtTimeStamp, cSourceMetaDataBackupFormat);
					return;
				}
				catch (Exception e)
				{
					RalviRio.Common.DebugLog.Warning("An error occurred while using optimized mime upload. Falling back to old format.", e);
				}
			}
			UploadCombinedMessage(stmMessage, dtTimeStamp, cSourceMetaDataBackupFormat);
		}

		/// <summary>
		/// Converts the message with the current major resource version. It then uploads it with
		/// the original format bits OR-ed with CombinedMetaData, and disposes the converted stream
		/// afterwards.
		/// </summary>
		private void UploadCombinedMessage(Stream msgStream, DateTime timeStamp, SourceMetaDataStore.BackupFormat originalBackupFormatToPreserve)
		{
			msgStream.Seek(0, SeekOrigin.Begin);
			using (Stream combinedStream = EmlValidator.StringKeyToStream(msgStream, RalviRioResourceVersion.GetCurrentVersion().Major))
			{
				combinedStream.Seek(0, SeekOrigin.Begin);
				m_MapiInterface.Intf.UploadMessage(combinedStream, timeStamp, (int)originalBackupFormatToPreserve | (int)SourceMetaDataStore.BackupFormat.CombinedMetaData);
			}
		}

		private void OptimizedUploadMessage(Stream msgStream, DateTime timeStamp, SourceMetaDataStore.BackupFormat originalBackupFormatToPreserve)
		{
			msgStream.Seek(0, SeekOrigin.Begin);
			m_MapiInterface.Intf.UploadMessage(msgStream, timeStamp, (int)originalBackupFormatToPreserve);
		}

		/// <summary>
		/// Returns to the state in which the next GetNextItem call fetches a fresh batch.
		/// </summary>
		private void CleanupEnumeration()
		{
			m_CountReadSoFar = 0;
			m_CountTotal = 0;
			m_PdoMessages = null;
			m_NextItemIndex = -1;
		}

		/// <summary>
		/// Resets the enumeration, then records and returns the interface's item count.
		/// </summary>
		public int CountFolderItems(MailboxItemFilter mask)
		{
			CleanupEnumeration();
			m_CountTotal = m_MapiInterface.Intf.CountFolderItems();
			return m_CountTotal;
		}

		/// <summary>
		/// Returns the next message as an item, or null once the interface returns an empty batch.
		/// Example: after index 31 of a 32-item batch, the next call finds index 32 out of range
		/// and claims another batch. If that batch holds 5 messages, the index is reset to -1 and
		/// the loop advances it to 0.
		/// </summary>
		public MAPIConnectorMailboxItem GetNextItem()
		{
			while (true)
			{
				m_NextItemIndex++;
				if ((m_PdoMessages != null) && (m_NextItemIndex < m_PdoMessages.Count))
				{
					break;
				}
				RalviRio.Common.DebugLog.Fine("fetching next 32 messages");

				m_PdoMessages = m_MapiInterface.Intf.GetClaimedMessages(32);
				if (m_PdoMessages.Count == 0)
				{
					return null;
				}
				m_NextItemIndex = -1;
			}

			// An item is found, increment enumeration counter.
			m_CountReadSoFar++;

			IMessages pdoMessage = m_PdoMessages[m_NextItemIndex];
			MAPIConnectorMailboxItem item = new MAPIConnectorMailboxItem();
			string entryHash = null;

			// The MAPI protocol does not define message is mandatory and unique over
			// folders. Therefore, we compute one based on available fields.
			string messageId = Common.UnicodeStandardization.NormalizeForUniqueSpace(pdoMessage.InternetMessageID);
			// Without an Internet message ID, the ID falls back to the search key, then the
			// long-term entry ID, then the entry ID. Each fallback gets a distinct prefix, so for
			// example a search key "ABC" becomes "key||ABC" before normalisation.
			if (string.IsNullOrEmpty(messageId))
			{
				if (pdoMessage.SearchKey != string.Empty)
				{
					messageId = string.Format("key||{0}", pdoMessage.SearchKey);
				}
				else if (pdoMessage.LongtermEntryIDFromTable != string.Empty)
				{
					messageId = string.Format("ltid||{0}", pdoMessage.LongtermEntryIDFromTable);
				}
				else
				{
					// Fallback on entry ID.
					messageId = string.Format("entryid||{0}", pdoMessage.EntryID);
				}

				item.NormalizedMessageID = Common.UnicodeStandardization.NormalizeForUniqueSpace(messageId);
			}
			else
			{
				item.NormalizedMessageID = messageId;
			}

			// The raw header text is kept in entryHash for the item key. Only its hash goes into
			// NormalizedHeaderHash, and the literal "empty" is used when there is no header text.
			entryHash = GetMimePropertyHeader(pdoMessage.EntryID);
			if (!string.IsNullOrEmpty(entryHash))
			{
				item.NormalizedHeaderHash = Hash.ComputeStringHash(entryHash);
			}
			else
			{
				item.NormalizedHeaderHash = "empty";
			}

			// When a client submit time exists, it is folded into the header hash and
			// HeaderHashMapi marks that this happened.
			if (!string.IsNullOrEmpty(pdoMessage.ClientSubmitTime) == true)
			{
				DateTime cCSTime = TimestampHelper.ParseUtc(pdoMessage.ClientSubmitTime);
				item.NormalizedHeaderHash = HashCombiner.CombineHashStringWithDateTime(item.NormalizedHeaderHash, cCSTime);
				item.HeaderHashMapi = true;
			}
			item.DisplayName = pdoMessage.Subject;
			// A message counts as sent if it has a sent-mail entry ID or if it sits in the
			// sent-mail special folder.
			item.IsSent = !string.IsNullOrEmpty(pdoMessage.SentMailEntryID);
			if (!item.IsSent)
			{
				CMAPIFolderInfo currentFolderInfo = m_CurrentFolder.Version;
				if ((currentFolderInfo != null) && ((Folder)currentFolderInfo.SpecialFolder == Folder.SentEmail))
				{
					item.IsSent = true;
				}
			}
			// The date uses the delivery time, then the last modification time, then the current
			// UTC time.
			if (!string.IsNullOrEmpty(pdoMessage.MessageDeliveryTime) == true)
			{
				item.DateUtc = TimestampHelper.ParseUtc(pdoMessage.MessageDeliveryTime);
			}
			else if (!string.IsNullOrEmpty(pdoMessage.LastModificationTime) == true)
			{
				item.DateUtc = TimestampHelper.ParseUtc(pdoMessage.LastModificationTime);
			}
			else
			{
				item.DateUtc = DateTime.UtcNow;
			}
			item.IsRead = ((pdoMessage.MessageFlags & (int)MessageFlags.MAPI_READ) == (int)MessageFlags.MAPI_READ);
			item.MustNotDelete = pdoMessage.IsFollowUpRequired;
			// Storing the header text in the key lets DownloadNextMessage skip fetching it again.
			item.Key = new MAPIConnectorItemKey(pdoMessage.EntryID, item.NormalizedMessageID, pdoMessage.MessageClass, entryHash);

			return item;
		}

		/// <summary>
		/// A failed fetch is logged and treated as empty text. The result is the lines before the
		/// first blank or whitespace-only line, each followed by a newline. Example: "A: 1", "B:
		/// 2", "", "body" gives "A: 1" and "B: 2".
		/// </summary>
		private string GetMimePropertyHeader(string entryId)
		{
			string result = String.Empty;
			try
			{
				result = m_MapiInterface.Intf.GetMimePropertyHeader(entryId);
			}
			catch (Exception e)
			{
				RalviRio.Common.DebugLog.Warning("An error occurred while retrieving mime property header.", e);
			}
			StringBuilder sb = new StringBuilder();
			StringReader sr = new StringReader(result);

			// Stop reading headers when empty line is encountered.
			string s = sr.ReadLine();
			while ((s != null) && (s.Trim() != String.Empty))
			{
				sb.AppendLine(s);
				s = sr.ReadLine();
			}

			return sb.ToString();
		}

		/// <summary>
		/// A registry marker named by the normalised message ID is written before the fetch and
		/// removed as soon as the fetch returns. A marker found at the start changes the
		/// interface's mode argument from 0 to 2.
		/// </summary>
		public void DownloadNextMessage(object messageKey, Stream stmMessage)
		{
			if (messageKey == null)
			{
				throw new ArgumentNullException("messageKey");
			}
			if (stmMessage == null)
			{
				throw new ArgumentNullException("stmMessage");
			}

			MAPIConnectorItemKey mapiKey = (MAPIConnectorItemKey)messageKey;
			if (mapiKey.HeaderPropertyHash == null)
			{
				mapiKey.HeaderPropertyHash = GetMimePropertyHeader(mapiKey.EntryId);
			}

			string registryId = mapiKey.NormalizedMessageId;
			bool registryFound = HasRegistryEntry(registryId);
			if (registryFound)
			{
				RalviRio.Common.DebugLog.Fine("message key found in registry");
			}

			// The entry stays in the registry if retrieving the message does not return.
			if (!registryFound)
			{
				AddRegistryEntry(registryId, true);
			}

			bool useSlowUploadProcess;
			Stream msgStream = m_MapiInterface.Intf.GetMessageStore(mapiKey.EntryId, registryFound ? 2 : 0, out useSlowUploadProcess);

			try
			{
				AddRegistryEntry(registryId, false);

				bool copyCreated = false;
				// A deflated stream is inflated into a new stream and the original is disposed.
				// copyCreated tells RestoreMimeHeaders that the stream is a copy.
				if (EmlValidator.IsDeflated(msgStream))
				{
					msgStream.Seek(0, SeekOrigin.Begin);
					RalviRio.Core.MSMemoryStream inflated = EmlValidator.Inflate(msgStream);
					DisposalEnsurance.EnsureDisposal(ref msgStream);
					msgStream = inflated;
					copyCreated = true;
				}

				MessageParser.RestoreMimeHeaders(msgStream, stmMessage, useSlowUploadProcess, copyCreated, StringTools.AsString(mapiKey.HeaderPropertyHash), mapiKey.MessageClass);
			}
			finally
			{
				// Disposes whichever stream is current, original or inflated.
				DisposalEnsurance.EnsureDisposal(ref msgStream);
			}
		}

		/// <summary>
		/// Opens or creates the per-user key. Any error counts as no marker, so the message is
		/// treated as a first attempt.
		/// </summary>
		private bool HasRegistryEntry(string messageId)
		{
			try
			{
				RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\TorvaRa\RalviRio\Backup\Errors");
				bool result = key.GetValue(messageId) != null;
				key.Close();
				return result;
			}
			catch (Exception e)
			{
				RalviRio.Common.DebugLog.Warning("An error occurred while checking registry.", e);
				return false;
			}
		}

		/// <summary>
		/// With true, writes an empty-string value named by the message ID; with false, deletes it,
		/// and an absent value is not an error. Registry errors are logged and swallowed.
		/// </summary>
		public void AddRegistryEntry(string messageId, bool addToRegistry)
		{
			try
			{
				RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\TorvaRa\RalviRio\Backup\Errors");
				if (addToRegistry)
				{
					key.SetValue(messageId, string.Empty);
				}
				else
				{
					key.DeleteValue(messageId, false);
				}
				key.Close();
			}
			catch (Exception e)
			{
				RalviRio.Common.DebugLog.Warning("An error occurred while updating registry.", e);
			}
		}

		/// <summary>
		/// Throws on a null key; otherwise casts it and deletes the message by its entry ID.
		/// </summary>
		public void DeleteMessage(object messageKey)
		{
			if (messageKey == null)
			{
				throw new ArgumentNullException("messageKey");
			}

			MAPIConnectorItemKey mapiKey = (MAPIConnectorItemKey)messageKey;
			m_MapiInterface.Intf.DeleteMessage(mapiKey.EntryId);
		}

		public void RestoreNextItem()
		{
			throw new NotSupportedException();
		}

		public void SaveServerIdentifier(object key, string serverIdentifier)
		{
			throw new NotSupportedException();
		}

		public void Disconnect()
		{
		}
	}
}
