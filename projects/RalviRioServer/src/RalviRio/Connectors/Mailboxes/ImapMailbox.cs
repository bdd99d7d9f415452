/*
 * Connects the archiver to an IMAP server through an ImapConnection wrapper, with extra handling
 * for a Gmail single-hierarchy mailbox. The caller selects a folder, then calls GetMessageList,
 * which fetches UIDs and flags in blocks of 512 and loads any cached summaries for that folder
 * from the MailboxCache. The caller then drains GetNextEmail, which refills a queue through
 * _AddSingleEntry: summaries already in the cache are reused, and only the remaining UIDs have
 * their full headers downloaded. When the queue runs dry, the rebuilt cache is written back, or
 * the old item is rewritten or left alone if nothing changed. DeleteMessage marks messages (copying
 * them to the trash first on Gmail), and CommitDelete purges them.
 */
namespace RalviRio.Connectors.Mailboxes
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Globalization;

    using RalviRio;
    using RalviRio.Common;
    using RalviRio.Common.Interfaces;
    using RalviRio.Common.Mime;
    using RalviRio.Common.Types;
    using RalviRio.Common.UI.Controls;
    using RalviRio.Core;
    using RalviRio.Connectors.Mailboxes.Common;

    using Rebex.Mime.Headers;
    using Rebex.Net;

    /// <summary>
    /// IMAP mailbox.
    /// </summary>
    public sealed class ImapMailbox : IDisposable, IMailboxTypeHandler
    {
        /// <summary>
        /// CreateFolder replaces these characters, together with the server's own delimiter, by '_'
        /// in a new folder's name.
        /// </summary>
        private static readonly char[] CharactersReplacedInCreateFolder = new char[] { '"', '<', '>', '|', ':', '*', '?', '\\', '/' };

        /// <summary>
        /// Prefix of the cache key; the current folder name is appended to it, giving one cache
        /// item per server setting and folder.
        /// </summary>
        private string _mailboxCacheMountPoint;
        private ImapConnection _imap;
        private ImapSessionLogger _imapSessionLogger;
        private MailboxCache _mailboxCache;
        private string _currentFolder;
        /// <summary>
        /// Set by DeleteMessage so that CommitDelete purges only when something was marked.
        /// SelectFolder clears it.
        /// </summary>
        private bool _writeBackFlags;
        /// <summary>
        /// UID and flag list in server sequence order; _enumIndex is the next position in it that
        /// _AddSingleEntry will look at.
        /// </summary>
        private List<EmailListEntryImapEmail> _emails;
        private int _enumIndex;
        /// <summary>
        /// Entries loaded from the cache at the start of GetMessageList, keyed by UID. It is null
        /// when no cache is configured, no item exists or loading failed.
        /// _cachedEntryAbsoluteExpiration holds that item's expiry.
        /// </summary>
        private Dictionary<string, EmailCacheEntry> _cachedEmails;
        private DateTime _cachedEntryAbsoluteExpiration;
        /// <summary>
        /// Rebuilt during enumeration with every summary returned, whether it came from the cache
        /// or was freshly fetched. It is non-null only when a MailboxCache is configured.
        /// </summary>
        private Dictionary<string, EmailCacheEntry> _newCache;
        /// <summary>
        /// Queue of summaries ready for GetNextEmail. Null means either enumeration has not started
        /// or it has finished.
        /// </summary>
        private Queue<EmailSummary> _fetchedEmails;
        private GMailMailboxType _gmail;
        /// <summary>
        /// Found on the first Gmail delete and reused by later deletes on this instance.
        /// </summary>
        private string _gmailTrashFolder;

        /// <summary>
        /// Clears the enumeration and cache state only; _currentFolder and _writeBackFlags are left
        /// as they are.
        /// </summary>
        private void _Initialize()
        {
            _emails = null;
            _enumIndex = 0;
            _fetchedEmails = null;
            _cachedEmails = null;
            _cachedEntryAbsoluteExpiration = default(DateTime);
            _newCache = null;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImapMailbox"/> class.
        /// </summary>
        /// <param name="serverName">
        /// Name or IP-Address of the server where the IMAP server is running on.
        /// </param>
        /// <param name="port">
        /// The number of the server's port the IMAP server listens on.
        /// </param>
        /// <param name="protocol">
        /// The socket protocol for the connection to the server.
        /// </param>
        /// <param name="timeout">The period in milliseconds any one operation to the server
        /// may take (-1 for unlimited).</param>
        /// <param name="mailboxType">
        /// The type of the mailbox, e.g. a GMail mailbox.
        /// </param>
        /// <param name="mailboxCache">
        /// The cache for the mailbox contents.
        /// </param>
        public ImapMailbox(string serverName, int port, string protocol, int timeout, ICertificateVerifier certificateVerifier, GMailMailboxType mailboxType, ImapMailboxAccountModel.ImapAuthenticationType authentication, bool writeConnectionDebugLog, ConnectionMonitor connectionMonitor, MailboxCache mailboxCache)
        {
            _gmail = mailboxType;
            _mailboxCacheMountPoint = "imap://" + serverName + "/" + port.ToString(CultureInfo.InvariantCulture) + "/" + protocol + "/" + authentication.GetDescriptionString() + "/";
            if (writeConnectionDebugLog)
            {
                _imapSessionLogger = new ImapSessionLogger();
            }
            _mailboxCache = mailboxCache;
            _imap = new ImapConnection(serverName, port, protocol, timeout, certificateVerifier, authentication, _imapSessionLogger, connectionMonitor);
        }

        public SupportMask SupportMask
        {
            get { return SupportMask.ReadOnly | SupportMask.AllowDelete | SupportMask.CreateFolder; }
        }

        public void Dispose()
        {
            Util.Dispose(ref _imap);
            Util.Dispose(ref _imapSessionLogger);
            GC.SuppressFinalize(this);
        }

        public bool IsReady
        {
            get { return !_imap.Closed; }
        }

        /// <summary>
        /// Enumerates all folders.
        /// </summary>
        /// <returns>
        /// Returns the root of the folder tree.
        /// </returns>
        public GenericFolder EnumerateFolders()
        {
            return EnumerateFolders(null, false);
        }

        /// <summary>
        /// Enumerates all folders and invokes a callback for each available folder.
        /// </summary>
        /// <param name="onNextFolder">
        /// The callback that should be invoked for each folder.
        /// </param>
        public GenericFolder EnumerateFolders(Action<string, string[]> onNextFolder, bool searchForSentFolder)
        {
            DebugLog.Writeln("Enumerating folders...");

            var root = new GenericFolder();
            // All server folders hang under this one child, which carries the root display text,
            // so the returned root always has exactly one child.
            var childRoot = new GenericFolder();
            childRoot.Parent = root;
            childRoot.OverrideDisplayText = MailboxTexts.MailboxRootFolder;
            root.Folders.Add(childRoot);

            GenericFolder foundSentFolder = null;
            // Lists every folder in one call. onNextFolder sees every folder, including
            // non-selectable ones, but those are never added to the tree.
            foreach (ImapFolder imapFolder in _imap.Invoke<ImapFolderCollection>(imap => imap.GetFolderList(null, ImapFolderListMode.All, true)))
            {
                DebugLog.Writeln("Imap Folder: {0}", imapFolder.Name);

                if (onNextFolder != null)
                {
                    onNextFolder(imapFolder.Name, imapFolder.DiRawFlags);
                }
                if (!imapFolder.IsSelectable)
                {
                    DebugLog.Writeln("Folder is not selectable. Ignoring folder.");
                    continue;
                }

                // RemoveEmptyEntries drops empty segments, so "INBOX/Work/" with delimiter "/"
                // becomes ["INBOX", "Work"], and the folder is created at that path beneath
                // childRoot.
                string[] parts = imapFolder.Name.Split(new string[] { imapFolder.Delimiter }, StringSplitOptions.RemoveEmptyEntries);
                var genericFolder = childRoot.CreateFolder(parts);

                // The key keeps the full server name, so SelectFolder and DeleteMessage can pass
                // it back to the server unchanged.
                genericFolder.Key = imapFolder.Name;
                // Only a folder named exactly "inbox" (in any letter case) counts; a nested
                // "Work/INBOX" does not.
                genericFolder.IsInboxFolder = imapFolder.Name.ToLowerInvariant() == "inbox";

                // Purpose is set only when the caller asks for it and the server reports the Sent
                // special use.
                if (searchForSentFolder && (imapFolder.SpecialUse == ImapFolderSpecialUse.Sent))
                {
                    genericFolder.Purpose = FolderPurpose.Sent;
                }

                // Records the first folder whose raw flags contain \Sent (case-insensitively),
                // whatever searchForSentFolder is. It is used only for the INBOX check below.
                if ((foundSentFolder == null) && (imapFolder.DiRawFlags != null)
                            && (Array.FindIndex(imapFolder.DiRawFlags,
                                            delegate(string s)
                                            {
                                                return string.Compare(StringUtil.NullIfEmpty(s), @"\sent", StringComparison.InvariantCultureIgnoreCase) == 0;
                                            }
                                        ) != -1))
                {
                    foundSentFolder = genericFolder;
                }
            }

            if (foundSentFolder != null && foundSentFolder.Key != null &&
                    string.Compare(foundSentFolder.Key as string, "inbox", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                // Some servers return "INBOX" with the \Sent flag set.
                DebugLog.Writeln("Sent folder found=\"{0}\" is the same as INBOX", foundSentFolder.Key);
                // Only the display name changes; Key stays "INBOX", so selection still uses the
                // real server name.
                foundSentFolder.Name = "Sent";
            }

            return root;
        }

        public object CreateFolder(object parent, string name)
        {
            string mailboxFolderName;
            char delimiter = '/';
            // Takes the delimiter from the first listed folder. It stays '/' when the server lists
            // no folders or reports a delimiter that is not exactly one character.
            ImapFolderCollection imapFolderList = _imap.Invoke<ImapFolderCollection>(imap => imap.GetFolderList(null, ImapFolderListMode.All, false));
            if (imapFolderList.Count != 0)
            {
                ImapFolder imapFolder = imapFolderList[0];
                if (imapFolder.Delimiter != null && imapFolder.Delimiter.Length == 1)
                {
                    delimiter = imapFolder.Delimiter[0];
                }
            }

            // GMail provides its own "\\All mail" and "[Gmail]\\All mail" folders,
            // to which every e-mail is already mapped.
            if (_gmail == GMailMailboxType.OneHierarchy)
            {
                // Every folder created on a Gmail single hierarchy maps to this same name; parent
                // and name are ignored.
                mailboxFolderName = "[Gmail]/All mail";
            }
            else
            {
                string safeParentName = string.Empty;
                if (parent != null)
                {
                    // parent must be the string key of an existing folder, such as one set by
                    // EnumerateFolders or returned earlier by this method.
                    safeParentName = (string)parent + delimiter.ToString();
                }

                // Replace every character in the name that is reserved by the IMAP protocol
                StringBuilder safeName = new StringBuilder();
                // With delimiter '.', the name "A.B/C?" becomes "A_B_C_". The parent part is kept
                // as given.
                foreach (char c in name)
                {
                    if ((c == delimiter) || (Array.IndexOf(CharactersReplacedInCreateFolder, c) != -1))
                    {
                        safeName.Append('_');
                    }
                    else
                    {
                        safeName.Append(c);
                    }
                }
                mailboxFolderName = safeParentName + safeName.ToString();
            }

            try
            {
                DebugLog.Writeln("Creating mailbox folder: {0}", mailboxFolderName);
                // If selecting succeeds the folder already exists and nothing is created. Only an
                // ImapException is taken to mean the folder is missing; any other error
                // propagates.
                _imap.SelectFolder(mailboxFolderName);
            }
            catch (ImapException)
            {
                try
                {
                    DebugLog.Writeln("Creating mailbox folder (with full path): {0}", mailboxFolderName);
                    _imap.Invoke(delegate(Imap imap)
                    {
                        // On failure, the IMAP error is wrapped in a general Exception whose text
                        // includes the session log message, and the original is kept as the inner
                        // exception.
                        imap.CreateFolder(mailboxFolderName);
                    });
                }
                catch (ImapException e2)
                {
                    DebugLog.WriteException("Failed to create folder", e2);
                    throw new Exception(
                        MailboxTexts.FailedToCreateFolder(mailboxFolderName, SessionLogUtil.BuildLogMessage(e2)),
                        e2
                    );
                }

            }
            // Returns the server-side name, which callers can pass back as a key or as the parent
            // of a further CreateFolder call.
            return mailboxFolderName;
        }

        public void SelectFolder(object key)
        {
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }

            // Reset the message enumeration.
            _Initialize();

            // Try to select the folder.
            DebugLog.Writeln("Selecting folder: {0}", key);
            // If selecting throws, the enumeration state is already cleared while _currentFolder
            // still names the previous folder.
            _imap.SelectFolder((string)key);
            _currentFolder = (string)key;
            // Deletes marked in the previous folder are no longer purged by CommitDelete once
            // another folder is selected.
            _writeBackFlags = false;
        }

        public bool IsReadOnlyFolder
        {
            get
            {
                ImapFolder imapFolder = null;
                if (_currentFolder != null)
                {
                    // Asks the server only when a folder was selected through this class. Both
                    // "nothing selected" and a null current folder end in
                    // InvalidOperationException.
                    imapFolder = _imap.Invoke<ImapFolder>(imap => imap.CurrentFolder);
                }
                if (imapFolder == null)
                {
                    throw new InvalidOperationException("No folder is currently selected.");
                }
                return imapFolder.ReadOnly;
            }
        }

        public void StoreMessage(Stream stream, DateTime? dateTimeUtc)
        {
            DebugLog.Writeln("Archiving e-mail with date: {0}", dateTimeUtc);
            // Without a date, the current UTC time is used; the zero offset stores the internal
            // date as UTC. The stream is rewound because the caller may have left it at its end.
            MailDateTime internalDate = new MailDateTime(dateTimeUtc.GetValueOrDefault(DateTime.UtcNow), TimeSpan.Zero);
            stream.Seek(0, SeekOrigin.Begin);
            // Stores into the server's current folder with the Seen flag set, so archived messages
            // arrive already read.
            _imap.Invoke(imap => imap.StoreRawMessage(imap.CurrentFolder.Name, stream, ImapMessageFlags.Seen, internalDate));
        }

        /// <summary>
        /// One entry of the folder listing. GoogleMailLabels is filled only when labels were
        /// requested, which happens only for a Gmail single hierarchy.
        /// </summary>
        private struct EmailListEntryImapEmail
        {
            private string _uniqueId;
            private Rebex.Net.ImapMessageFlags _flags;
            private string[] _googleMailLabels;

            internal EmailListEntryImapEmail(string uniqueId, ImapMessageFlags flags, string[] googleMailLabels)
            {
                _uniqueId = uniqueId;
                _flags = flags;
                _googleMailLabels = googleMailLabels;
            }

            internal string UniqueId
            {
                get { return _uniqueId; }
            }

            internal ImapMessageFlags Flags
            {
                get { return _flags; }
            }

            internal string[] GoogleMailLabels
            {
                get { return _googleMailLabels; }
            }
        }

        /// <summary>
        /// Build a list of e-mails (all the information about individual e-mails in the currently
        /// selected stored in this._emails).
        /// </summary>
        public int GetMessageList(DownloadStatus onProgress)
        {
            // Resetting sets _fetchedEmails to null, so GetNextEmail returns null until this
            // method completes.
            _Initialize();

            if (_mailboxCache != null)
            {
                DebugLog.Writeln("MB cache enabled");

                _newCache = new Dictionary<string, EmailCacheEntry>();

                try
                {
                    MSMemoryStream initialCacheStream;
                    DateTime initialCacheAbsoluteExpiration;
                    // If reading or deserialising the item fails, the error is logged and ignored.
                    // _cachedEmails then stays null and every header is downloaded, while
                    // _newCache is still filled so the item gets rewritten.
                    if (_mailboxCache.Get(_mailboxCacheMountPoint + _currentFolder, out initialCacheStream, out initialCacheAbsoluteExpiration))
                    {
                        using (initialCacheStream)
                        {
                            Dictionary<string, EmailCacheEntry> tempCachedEmails = new Dictionary<string, EmailCacheEntry>();
                            initialCacheStream.Seek(0, SeekOrigin.Begin);
                            EmailCacheEntry.Deserialize(new BinaryReader(initialCacheStream), delegate(EmailCacheEntry emailSummary)
                            {
                                // If a UID appears twice in the cache item, the later entry wins.
                                tempCachedEmails[emailSummary.UniqueId] = emailSummary;
                            });
                            // Assigned only after the whole item has been read, so a failure
                            // partway leaves _cachedEmails null instead of half filled.
                            _cachedEmails = tempCachedEmails;
                            _cachedEntryAbsoluteExpiration = initialCacheAbsoluteExpiration;
                            DebugLog.Writeln("Loaded items into initial cache (count=\"{0}\")", _cachedEmails.Count);
                        }
                    }
                }
                catch (Exception e)
                {
                    DebugLog.WriteException("Unable to read the initial cache contents; ignoring the cache", e);
                }
            }
            else
            {
                DebugLog.Writeln("MB cache NOT enabled");
            }

            // The message count is read once; messages arriving later in this run are not listed.
            int folderMessageCount = _imap.Invoke<int>(imap => imap.CurrentFolder.TotalMessageCount);

            DebugLog.Writeln("Total number of messages={0}", folderMessageCount);

            _emails = new List<EmailListEntryImapEmail>();
            while (_emails.Count < folderMessageCount)
            {
                int first = _emails.Count + 1;
                // With 1200 messages the ranges are 1-512, 513-1024 and 1025-1200.
                int last = Math.Min(first + 512 - 1, folderMessageCount);

                DebugLog.Writeln("Querying messages: {0}-{1}", first, last);

                ImapMessageSet messageSet = new ImapMessageSet();
                messageSet.AddRange(first, last);

                int numItems = 0;

                ImapListFields imapListFields = ImapListFields.UniqueId | ImapListFields.Flags;

                if (_gmail == GMailMailboxType.OneHierarchy)
                {
                    imapListFields |= ImapListFields.DiGoogleMailLabels;
                }

                foreach (ImapMessageInfo messageInfo in _imap.Invoke<ImapMessageCollection>(imap => imap.GetMessageList(messageSet, imapListFields)))
                {
                    numItems++;
                    _emails.Add(new EmailListEntryImapEmail(messageInfo.UniqueId, messageInfo.Flags, messageInfo.DiGoogleMailLabels));
                }
                // An empty answer ends the loop. Otherwise the same range would be requested again
                // forever, because _emails.Count would not grow.
                if (numItems == 0)
                {
                    break;
                }

                // onProgress receives the running total. Returning false aborts with
                // ServerCancelledException, leaving _fetchedEmails null, so GetNextEmail yields
                // nothing.
                if (onProgress != null && !onProgress(_emails.Count))
                {
                    throw new ServerCancelledException();
                }
            }

            _enumIndex = 0;
            _fetchedEmails = new Queue<EmailSummary>();
            return _emails.Count;
        }

        /// <summary>
        /// Refills _fetchedEmails from the next part of _emails. It returns true only once the
        /// queue holds at least one summary; at the end of the list it sets the queue to null and
        /// returns false.
        /// </summary>
        private bool _AddSingleEntry()
        {
            if (_fetchedEmails == null)
            {
                return false;
            }
            while (_fetchedEmails.Count == 0)
            {
                ImapMessageSet requestedSequence = new ImapMessageSet();
                // All e-mails of the folder have been enumerated.
                if (_enumIndex >= _emails.Count)
                {
                    _fetchedEmails = null;
                    return false;
                }
                int numRequested = 0;

                // A pass gathers at most 32 uncached UIDs for one header request, and stops early
                // once the queue reaches 1024. Cached entries go straight into the queue: 40
                // cached entries are queued in one pass, while 40 uncached ones are fetched as 32,
                // then 8.
                while (numRequested < 32 && _enumIndex < _emails.Count && _fetchedEmails.Count < 1024)
                {
                    EmailListEntryImapEmail emailEntry = _emails[_enumIndex];
                    _enumIndex++;
                    // Messages flagged as deleted at listing time are skipped, whether or not they
                    // are cached.
                    if ((emailEntry.Flags & Rebex.Net.ImapMessageFlags.Deleted) == Rebex.Net.ImapMessageFlags.Deleted)
                    {
                        // Ignore deleted (pending) e-mails
                        continue;
                    }
                    EmailCacheEntry entry;
                    if (_cachedEmails != null && _cachedEmails.TryGetValue(emailEntry.UniqueId, out entry))
                    {
                        // Don't request mail that we already have the headers for. This should
                        // save downloading most mail headers.
                        bool isSent = false;
                        // The cache entry holds no sent state, so it is worked out again from the
                        // current Gmail labels. Read state and MustNotDelete come from the current
                        // flags.
                        if (_gmail == GMailMailboxType.OneHierarchy && (emailEntry.GoogleMailLabels != null) &&
                                (emailEntry.GoogleMailLabels.Length > 0))
                        {
                            isSent = EmailListEntryHasGoogleMailLabel(emailEntry.GoogleMailLabels, @"\sent");
                        }

                        _fetchedEmails.Enqueue(CreateEmailSummary(entry, emailEntry.Flags, isSent));
                        if (_newCache != null)
                        {
                            // Carries the reused entry into the new cache, so it survives when the
                            // cache is rewritten.
                            _newCache[entry.UniqueId] = entry;
                        }
                        continue;
                    }
                    requestedSequence.Add(emailEntry.UniqueId);
                    numRequested++;
                }

                // All e-mails of this chunk were taken from the cache.
                if (numRequested == 0)
                {
                    // Restarts the outer loop. It exits if cached entries were queued, and
                    // otherwise moves on to the next part of the list, for example when every
                    // entry was marked deleted.
                    continue;
                }

                DebugLog.Writeln("[imap-proxy] Fetching imap message for complete headers. Message count={0}", numRequested);

                ImapListFields requestedListFields = ImapListFields.UniqueId | ImapListFields.Flags | ImapListFields.FullHeaders;
                if (_gmail == GMailMailboxType.OneHierarchy)
                {
                    requestedListFields |= ImapListFields.DiGoogleMailLabels;
                }

                // Full headers are requested only for the UIDs gathered above. Deleted messages
                // and Gmail messages labelled \Trash are filtered out again here.
                foreach (ImapMessageInfo messageInfo in _imap.Invoke<ImapMessageCollection>(imap => imap.GetMessageList(requestedSequence, requestedListFields)))
                {
                    if ((messageInfo.Flags & Rebex.Net.ImapMessageFlags.Deleted) == Rebex.Net.ImapMessageFlags.Deleted)
                    {
                        // Ignore deleted (pending) e-mails
                        continue;
                    }
                    if ((_gmail == GMailMailboxType.OneHierarchy) && (messageInfo.DiGoogleMailLabels != null) &&
                            (messageInfo.DiGoogleMailLabels.Length > 0))
                    {
                        if (EmailListEntryHasGoogleMailLabel(messageInfo.DiGoogleMailLabels, @"\trash"))
                        {
                            // Ignore e-mails in the trash
                            continue;
                        }
                    }
                    byte[] headerData = messageInfo.GetRawHeaders();
                    // A message with empty headers is reported to the user and skipped. It is not
                    // added to _newCache, so its headers are requested again on the next run.
                    if ((headerData == null) || (headerData.Length == 0))
                    {
                        // In some rare cases (maybe it's a bug in the mail server), the mail header
                        // will be empty.
                        string extraDebugInfo = "unknown";
                        DateTime date;
                        if (messageInfo.ReceivedDate != null)
                        {
                            date = messageInfo.ReceivedDate.LocalTime;
                            extraDebugInfo = date.ToShortDateString() + " " + date.ToShortTimeString();
                        }
                        string message = MailboxTexts.TheSelectedServerReturnedAnEmptyMessage(this._currentFolder, extraDebugInfo);
                        DebugLog.WriteLine(message);
                        DebugLog.WriteLine("[imap-proxy] EmailSummary.UniqueId=\"{0}\"", (messageInfo.UniqueId ?? "NULL"));
                        Dialog.Current.Inform(message, false);
                        continue;
                    }
                    // The server's received date is preferred. Otherwise a date is detected from
                    // the header text, and if none is found the current UTC time is used.
                    Header h = Header.Deserialize(new MemoryStream(headerData));
                    DateTime messageDate;
                    if (messageInfo.ReceivedDate != null)
                    {
                        messageDate = messageInfo.ReceivedDate.UniversalTime;
                    }
                    else
                    {
                        messageDate = GetSupposedDateFromMessage(h) ?? DateTime.UtcNow;
                    }
                    // The store hint starts as null; SetEralviRioHint can later fill it in
                    // _newCache.
                    EmailCacheEntry emailSummary = new EmailCacheEntry(messageInfo.UniqueId, h.NormalizedMessageID, h.NormalizedHeaderHash, messageDate, h.FastDispSubject, null /* store hint */);
                    bool isSent = false;
                    if ((_gmail == GMailMailboxType.OneHierarchy) && (messageInfo.DiGoogleMailLabels != null) &&
                            (messageInfo.DiGoogleMailLabels.Length > 0))
                    {
                        isSent = EmailListEntryHasGoogleMailLabel(messageInfo.DiGoogleMailLabels, @"\sent");
                    }
                    _fetchedEmails.Enqueue(CreateEmailSummary(emailSummary, messageInfo.Flags, isSent));
                    if (_newCache != null)
                    {
                        _newCache[emailSummary.UniqueId] = emailSummary;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Compares case-insensitively. NullIfEmpty turns empty labels into null, so they never
        /// match the non-empty label being searched for.
        /// </summary>
        private static bool EmailListEntryHasGoogleMailLabel(string[] labelList, string toBeFound)
        {
            foreach (string label in labelList)
            {
                if (string.Compare(StringUtil.NullIfEmpty(toBeFound), StringUtil.NullIfEmpty(label), StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    return true;
                }
            }
            return false;
        }

        private static EmailSummary CreateEmailSummary(EmailCacheEntry entry, ImapMessageFlags flags, bool isSent)
        {
            var result = new EmailSummary();
            result.Key = entry.UniqueId;
            result.NormalizedMessageID = entry.NormalizedMessageID;
            result.NormalizedHeaderHash = entry.NormalizedHeaderHash;
            // The Flagged flag protects a message from deletion, and Seen marks it as read.
            result.MustNotDelete = (flags & ImapMessageFlags.Flagged) == ImapMessageFlags.Flagged;
            result.DateUtc = entry.DateUtc;
            result.DisplayName = entry.DisplayName;
            result.IsRead = (flags & ImapMessageFlags.Seen) == ImapMessageFlags.Seen;
            result.IsSent = isSent;
            result.StoreHint = entry.StoreHint;
            return result;
        }

        private static DateTime? GetSupposedDateFromMessage(Header header)
        {
            // Works on the whole header as text; SupposedDate can be null, in which case the
            // caller falls back to the current time.
            var dateDetector = new HeaderDateDetector();
            dateDetector.HeaderString = header.ToString();
            return dateDetector.SupposedDate;
        }

        /// <summary>
        /// Returns queued summaries one at a time and returns null once the list is exhausted. At
        /// that point, if a cache is configured, it either writes _newCache back or keeps or
        /// rewrites the old item.
        /// </summary>
        public EmailSummary GetNextEmail()
        {
            // Fetch the next chunk of e-mails if the queue is empty.
            if (_fetchedEmails != null && _fetchedEmails.Count == 0)
            {
                _AddSingleEntry();
            }
            if (_fetchedEmails != null && _fetchedEmails.Count != 0)
            {
                return _fetchedEmails.Dequeue();
            }

            // If we have a cache of mailbox contents but the e-mail list suffered a change when compared
            // to the one read from cache (at the beginning of GetMessageList), store an updated version
            // in the cache.
            if (_newCache != null && _mailboxCache != null)
            {
                // When both dictionaries hold the same UIDs with equal entries, nothing is
                // rewritten. The old item is written again only when IsBlockedPutTime accepts its
                // stored expiry; otherwise it is left as it is.
                if (_cachedEmails != null && IsCachedDataUnchanged(_cachedEmails, _newCache))
                {
                    DebugLog.Writeln("previous cache data was reused.");

                    if (_mailboxCache.IsBlockedPutTime(_cachedEntryAbsoluteExpiration))
                    {
                        try
                        {
                            using (MSMemoryStream serializationStream = new MSMemoryStream())
                            {
                                EmailCacheEntry.Serialize(new BinaryWriter(serializationStream), _newCache.Values);
                                serializationStream.Flush();
                                serializationStream.Seek(0, SeekOrigin.Begin);
                                _mailboxCache.Put(_mailboxCacheMountPoint + _currentFolder, serializationStream);
                            }
                        }
                        catch (Exception e)
                        {
                            DebugLog.WriteException("Unable to refresh existing cache item", e);
                        }
                    }
                    else
                    {
                        DebugLog.Writeln("blocked put time is not yet exhausted; not touching cache");
                    }
                }
                else
                {
                    DebugLog.Writeln("updating the cache items after new data retrieval");
                    try
                    {
                        using (MSMemoryStream serializationStream = new MSMemoryStream())
                        {
                            // Serialises every collected entry, then flushes and rewinds so that
                            // Put reads the item from its start. A failure here is only logged,
                            // and the enumeration result is unaffected.
                            EmailCacheEntry.Serialize(new BinaryWriter(serializationStream), _newCache.Values);
                            serializationStream.Flush();
                            serializationStream.Seek(0, SeekOrigin.Begin);
                            // Update the whole newly formed list in the cache.
                            _mailboxCache.Put(_mailboxCacheMountPoint + _currentFolder, serializationStream);
                        }
                    }
                    catch (Exception e)
                    {
                        DebugLog.WriteException("unable write serialized e-mail emailSummary list into cache item", e);
                    }
                }
            }
            // Null marks the end of the folder's messages.
            return null;
        }

        /// <summary>
        /// Returns true only when both dictionaries have the same key set and IsEqualTo holds for
        /// each pair. The two inclusion checks make sure that indexing currentData in the last loop
        /// cannot miss.
        /// </summary>
        private static bool IsCachedDataUnchanged(Dictionary<string, EmailCacheEntry> originalData, Dictionary<string, EmailCacheEntry> currentData)
        {
            if (originalData == null)
            {
                throw new ArgumentNullException("originalData");
            }
            if (currentData == null)
            {
                throw new ArgumentNullException("currentData");
            }

            // first check that both hold the same keys
            foreach (string key in originalData.Keys)
            {
                if (!currentData.ContainsKey(key))
                {
                    return false;
                }
            }
            foreach (string key in currentData.Keys)
            {
                if (!originalData.ContainsKey(key))
                {
                    return false;
                }
            }

            // now make sure all the entries are the same
            foreach (string key in originalData.Keys)
            {
                if (!originalData[key].IsEqualTo(currentData[key]))
                {
                    return false;
                }
            }

            return true;
        }

        public void SetEralviRioHint(object key, string storeHint)
        {
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }
            string uniqueId = (string)key;
            EmailCacheEntry emailSummary;
            // Only an entry already in _newCache, which means a summary already returned in this
            // enumeration, can get a hint. An equal hint leaves the entry untouched.
            if (_newCache != null && _newCache.TryGetValue(uniqueId, out emailSummary) && emailSummary.StoreHint != storeHint)
            {
                // The entry is replaced by a copy with the same fields and the new hint, and that
                // copy is what gets written to the cache later.
                _newCache[uniqueId] = new EmailCacheEntry(uniqueId, emailSummary.NormalizedMessageID, emailSummary.NormalizedHeaderHash, emailSummary.DateUtc, emailSummary.DisplayName, storeHint);
            }
        }

        /// <summary>
        /// Turns a parse failure into false with both outputs set to 0, so an unparsable key never
        /// stops a download.
        /// </summary>
        private bool AttemptSplitUniqueIdParse(string uniqueId, out long uidValidity, out long uid)
        {
            try
            {
                ImapMessageSet.ParseUniqueId(uniqueId, out uid, out uidValidity);
                return true;
            }
            catch (Exception)
            {
                uidValidity = 0;
                uid = 0;
                return false;
            }
        }

        public void Download(object key, Stream stream)
        {
            string uidText = null;
            String uidValidityText = null;
            if (key != null)
            {
                long uidValidity, uid;
                if (AttemptSplitUniqueIdParse((string)key, out uidValidity, out uid))
                {
                    uidText = uidValidity.ToString();
                    uidValidityText = uid.ToString();
                }
            }

            if (uidText != null)
            {
                // The parsed parts serve only for logging.
                DebugLog.Writeln("Fetching message with UID key={0} (UID={1} UIDVALIDITY={2})", key, uidText, uidValidityText);
            }
            else
            {
                DebugLog.Writeln("Fetching message with UID key={0} (UID=NULL UIDVALIDYITY=NULL, not a valid UID)", key);
            }

            // Downloads whether or not the key parsed; the key is always passed to the server as
            // given.
            _imap.Invoke(imap => imap.GetMessage((string)key, stream));
        }

        /// <summary>
        /// Enumerates all folders, collecting each folder's raw flags by name through the callback.
        /// It then returns the first selectable folder in tree order whose flags include \trash,
        /// compared ordinally and ignoring case, and also stores it in _gmailTrashFolder. If no
        /// such folder exists it throws.
        /// </summary>
        private string _DetermineTrashFolder()
        {
            Dictionary<string, string[]> gmailImapFolderFlags = new Dictionary<string, string[]>();
            foreach (GenericFolder folder in EnumerateFolders(delegate(string folderKey, string[] imapFlags)
            {
                gmailImapFolderFlags[folderKey] = imapFlags;
            }, false).EnumerateAllFolders())
            {
                string[] imapFolderRawFlagsTemp;
                if ((folder.Key != null) && gmailImapFolderFlags.TryGetValue((string)folder.Key, out imapFolderRawFlagsTemp))
                {
                    foreach (string imapFlag in imapFolderRawFlagsTemp)
                    {
                        if (string.Compare(imapFlag, @"\trash", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            // Found trash
                            _gmailTrashFolder = (string)folder.Key;
                            string value;
                            value = (string)folder.Key;
                            return value;
                        }
                    }
                }
            }

            // Could not find any folders with the trash flag
            throw new Exception(MailboxTexts.GoogleMailTrashFolderNotFound);
        }

        public void DeleteMessage(object key)
        {
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }

            Utils.ThrowIfThumbValidationTransferIsInProgress(this);

            if (_gmail == GMailMailboxType.OneHierarchy)
            {
                if (StringUtil.NullIfEmpty(_gmailTrashFolder) == null)
                {
                    // Looked up only while the field is null or empty, so the folder listing
                    // happens once per instance.
                    _gmailTrashFolder = _DetermineTrashFolder();
                }

                // this will move the message to the trash folder in GMail which should delete it
                _imap.Invoke(delegate(Imap imap)
                {
                    imap.CopyMessage((string)key, _gmailTrashFolder);
                });
            }

            // deletes the message
            _imap.Invoke(delegate(Imap imap)
            {
                imap.DeleteMessage((string)key);
            });

            // Records a pending delete, so the next CommitDelete on this folder purges it.
            this._writeBackFlags = true;
        }

        public void CommitDelete()
        {
            if (this._writeBackFlags)
            {
                Utils.ThrowIfThumbValidationTransferIsInProgress(this);
                // Purges only when this instance marked a message since the last commit or folder
                // selection; otherwise CommitDelete makes no server call.
                _imap.Invoke(imap => imap.Purge());
                this._writeBackFlags = false;
            }
        }

        /// <summary>
        /// For a non-IMAP exception it returns false and leaves message and retry unchanged. IMAP
        /// protocol errors get a text preamble, and retry is always set to false for IMAP errors.
        /// </summary>
        public static bool IsImapException(Exception e, ref string message, ref bool retry)
        {
            ImapException imapEx = e as ImapException;
            if (imapEx == null)
            {
                return false;
            }
            if (imapEx.Status == ImapExceptionStatus.ProtocolError)
            {
                message = MailboxTexts.Format("ExceptionPreamble", imapEx.Message);
            }
            else
            {
                message = imapEx.Message;
            }
            retry = false;
            return true;
        }


        /// <summary>
        /// Is called after each message stored, before going over to the next
        /// </summary>
        public void StoreMessageEnd()
        {
            // Nothing is necessary as we are not keeping an ongoing transfer during StoreMessage
        }
    }
}
