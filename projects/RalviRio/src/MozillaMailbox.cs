/*
 * Presents a Thunderbird or SeaMonkey profile, or one standalone mbox file, as a message store
 * that can be read and written. The constructor resolves a directory or file path. GetFolders
 * builds the folder tree, attaching a FolderMapping as each selectable node's key. Reading then
 * runs SelectFolder, EnumMessages, repeated NextMessage calls, and optionally GetMessage for the
 * message just returned. These calls share the current folder, an MboxReader and the current
 * message key. Writing uses CreateFolder to get a FolderMapping, SelectFolder on it, then
 * CreateMessage, which lazily opens an appending MozillaMboxWriter.
 */
using System;
using System.IO;
using System.Threading;

using RalviRio.Connectors.Mailboxes;

internal sealed class MozillaMailbox : IMessageStore, IDisposable
{
    private MailClientType appName;
    private string profile, profileDirectory;

    /// <summary>
    /// Set only by SelectFolder and cleared only by Dispose. EnumMessages and CreateMessage
    /// dereference it, so SelectFolder must come first.
    /// </summary>
    private FolderMapping currentFolder;
    private MboxReader currentFolderReader;
    private MozillaMboxWriter currentFolderWriter;
    /// <summary>
    /// Non-null exactly while NextMessage has returned a message whose body has not yet been
    /// consumed by GetMessage.
    /// </summary>
    private string currentMessageKey;

    /// <summary>
    /// Throws ArgumentOutOfRangeException for any client type other than the three supported ones.
    /// Throws ApplicationException when no directory or file can be resolved for the profile.
    /// </summary>
    public MozillaMailbox(MailClientType appName, string profile)
    {
        if (appName != MailClientType.Thunderbird &&
            appName != MailClientType.SeaMonkey &&
            appName != MailClientType.SingleMboxFile)
            throw new ArgumentOutOfRangeException("appName");
        if (profile == null)
            throw new ArgumentNullException("profile");

        this.appName = appName;
        this.profile = profile;

        if (this.appName == MailClientType.Thunderbird)
        {
            this.profileDirectory = ThunderbirdProfiles.ResolveThunderbirdProfileDirectory(this.profile);
        }
        else if (this.appName == MailClientType.SeaMonkey)
        {
            this.profileDirectory = ThunderbirdProfiles.ResolveSeaMonkeyProfileDirectory(this.profile);
        }
        else if (this.appName == MailClientType.SingleMboxFile && File.Exists(profile))
        {
            // For a single mbox file the profile string is itself the file path. When that file
            // does not exist, profileDirectory stays null and the check below throws.
            this.profileDirectory = this.profile;
        }

        if (this.profileDirectory == null)
        {
            throw new ApplicationException(SR.MozillaProfileNotFound(this.profile));
        }
    }

    public StoreCapabilities SupportMask
    {
        get { return StoreCapabilities.None; }
    }

    /// <summary>
    /// Closes both reader and writer but keeps currentFolder, so the same folder can be
    /// re-enumerated or written after this call.
    /// </summary>
    private void InternalClose()
    {
        DisposeHelper.DisposeAndNull(ref currentFolderReader);
        DisposeHelper.DisposeAndNull(ref currentFolderWriter);
        currentMessageKey = null;
    }

    public void Dispose()
    {
        // this.currentFolderReader is disposed by InternalClose
        currentFolder = null;
        this.InternalClose();
    }

    public bool IsReady
    {
        get { return true; /* Always open */ }
    }

    /// <summary>
    /// Every type other than Thunderbird, including SingleMboxFile, yields "SeaMonkey".
    /// </summary>
    private string GetMozAppName()
    {
        if (appName == MailClientType.Thunderbird)
        {
            return "Thunderbird";
        }
        else
        {
            return "SeaMonkey";
        }
    }

    public FolderNode GetFolders()
    {
        FolderNode result = new FolderNode();

        if (appName == MailClientType.Thunderbird || appName == MailClientType.SeaMonkey)
        {
            string foldersDir;
            foreach (FolderMapping profileFolder in ThunderbirdProfiles.GetMozillaProfileFolders(
                GetMozAppName(), profileDirectory, out foldersDir))
            {
                // Opens the node for the logical path, creating it if needed. Nodes whose mapping
                // has no physical path get no Key, which leaves them as grouping nodes only.
                FolderNode folder = result.Open(profileFolder.LogicalPath, true);
                if (profileFolder.PhysicalPath != null)
                {
                    folder.Key = profileFolder;
                }

                folder.IsAutoExcluded = profileFolder.IsAutoExcluded;
            }
        }
        else if (appName == MailClientType.SingleMboxFile)
        {
            // The single file becomes one top-level folder named after the file, without its
            // extension. Content not detected as mbox throws instead of producing an empty tree.
            DetectedFormat type = FileTypeDetector.Detect(profileDirectory);
            if (type == DetectedFormat.Mbox)
            {
                FolderNode mf = new FolderNode(
                    Path.GetFileNameWithoutExtension(profileDirectory), null, result);
                FolderMapping sft = new FolderMapping();
                sft.IsAutoExcluded = false;
                sft.PhysicalPath = profileDirectory;
                mf.Key = sft;
                result.Folders.Add(mf);
            }
            else
            {
                throw new ApplicationException(SR.MozillaNotAValidMboxFile(PathHelper.SafeGetFileName(profileDirectory)));
            }
        }

        // Auto-exclusion flags are handed down through the tree before sorting, so the returned
        // tree is already consistent and ordered.
        result.RecursiveHandDownIsAutoExcluded();
        result.Sort(deep: true);
        return result;
    }

    /// <summary>
    /// Any open reader or writer for the previous folder is closed first. A key that is not a
    /// FolderMapping throws InvalidCastException after that close.
    /// </summary>
    public void SelectFolder(object key)
    {
        if (key == null) throw new ArgumentNullException("key");

        InternalClose();

        FolderMapping tree = (FolderMapping)key;

        currentFolder = tree;
    }

    public bool IsReadOnlyFolder
    {
        // Throws whenever it is read; no folder state is consulted.
        get { throw new InvalidOperationException(); }
    }

    /// <summary>
    /// Retries opening the file once per second for about 10 seconds while it throws IOException,
    /// for example when the file is locked. Any other exception propagates immediately. After the
    /// time runs out, the most recently caught IOException is rethrown with its stack trace
    /// preserved.
    /// </summary>
    private static MboxReader CreateMboxReader(string path)
    {
        Exception firstEx = null;
        DateTime end = DateTime.UtcNow.AddSeconds(10);
        while (DateTime.UtcNow < end) {
            try {
                return new MboxReader(path);
            }
            catch (IOException ex) {
                firstEx = ex;
            }
            Thread.Sleep(1000);
            ProgressReporter.SafeToCancel();
        }
        ExceptionHelper.PreserveStackTraceBeforeRethrow(firstEx);
        throw firstEx;
    }

    /// <summary>
    /// Reopens the reader at the start of the current folder's file, discarding any earlier
    /// position. The callback is not invoked and the return value is always 0.
    /// </summary>
    public int EnumMessages(MessageEnumProgressCallback callback)
    {
        this.InternalClose();
        currentFolderReader = CreateMboxReader(currentFolder.PhysicalPath);
        return 0;
    }

    public MailboxMessageInfo NextMessage()
    {
        if (currentFolderReader == null)
            throw new InvalidOperationException();
        // A message returned earlier but never fetched with GetMessage still has its body unread,
        // so that body is skipped to reach the next header.
        if (currentMessageKey != null)
        {
            currentFolderReader.SkipMessage();
            currentMessageKey = null;
        }

        while (true)
        {
            if (!currentFolderReader.ReadHeader())
            {
                return null;
            }
            // Reports progress as a percentage of file bytes read, for example position 2500 in a
            // 10000-byte file reports 25.
            ProgressReporter.ReportProgress(Convert.ToInt32(currentFolderReader.stream.Position * 100 / currentFolderReader.stream.Length));
            // Messages flagged as partial or expunged are passed over without being returned, and
            // cancellation is allowed between them.
            if ((currentFolderReader.MozillaStatus & (MboxReader.MSG_FLAG_PARTIAL + MboxReader.MSG_FLAG_EXPUNGED)) != 0)
            {
                ProgressReporter.SafeToCancel();
                currentFolderReader.SkipMessage();
                continue;
            }
            break;
        }

        // Remembering the UID lets GetMessage verify that the caller fetches the message just
        // returned.
        this.currentMessageKey = currentFolderReader.CurrentUID;
        var header = MessageHeader.Parse(currentFolderReader.HeaderString);

        // IsSent is true only when the file name, ignoring case, is exactly "sent": "Sent" matches
        // but "Sent.mbox" does not. When no date can be derived from the header, the current UTC
        // time is used.
        return new MailboxMessageInfo 
        { 
            DisplayName = header.FastDispSubject,
            IsRead = ((currentFolderReader.MozillaStatus & MboxReader.MSG_FLAG_READ) == MboxReader.MSG_FLAG_READ),
            IsSent = PathHelper.SafeGetFileName(currentFolder.PhysicalPath).ToLowerInvariant() == "sent",
            Key = this.currentMessageKey,
            DateUtc = GetReceivedDate(header) ?? DateTime.UtcNow,
            NormalizedMessageID = header.NormalizedMessageID,
            NormalizedHeaderHash = header.NormalizedHeaderHash
        };
    }

    /// <summary>
    /// Delegates date detection to EmailValidator, fed with the re-serialized header. Returns null
    /// when no date can be derived.
    /// </summary>
    private static DateTime? GetReceivedDate(MessageHeader header)
    {
        EmailValidator rec = new EmailValidator();
        rec.HeaderString = header.ToString();
        return rec.SupposedDate;
    }

    /// <summary>
    /// Only the message most recently returned by NextMessage can be fetched, and only once. A
    /// wrong, non-string or already consumed key throws InvalidOperationException.
    /// </summary>
    public void GetMessage(object key, Stream stream)
    {
        if (!(key is string) || !((string)key).Equals(this.currentMessageKey) ||
            this.currentMessageKey == null)
            throw new InvalidOperationException();

        currentFolderReader.ProcessMessage(stream);
        // Clearing the key after the body is read keeps the next NextMessage call from skipping it
        // a second time.
        this.currentMessageKey = null;
    }

    public void DeleteMessage(object key)
    {
        // We don't want this to delete emails > there is no point in this
        throw new NotSupportedException();
    }

    public void Purge()
    {
        throw new NotSupportedException();
    }

    public void SetMessageStoreHint(object key, string storeHint)
    {
        // not possible
        throw new NotSupportedException();
    }

    /// <summary>
    /// Returns a FolderMapping to pass to SelectFolder. Children go into the parent's ".sbd"
    /// directory. For example, parent "Inbox" with name "Work" gives physical path "Inbox.sbd"
    /// followed by "Work", and logical path parent + "/Work". Without a parent, the folder is
    /// placed under "Local Folders".
    /// </summary>
    public object CreateFolder(object parentKey, string name)
    {
        string safeName = PathHelper.CreateSafeFileName(name);

        FolderMapping sft = new FolderMapping();
        sft.IsAutoExcluded = false;
        FolderMapping parentSFT = parentKey as FolderMapping;
        if (parentSFT != null)
        {
            sft.LogicalPath = parentSFT.LogicalPath + "/" + safeName;
            sft.PhysicalPath = parentSFT.PhysicalPath + ".sbd" + Path.DirectorySeparatorChar + safeName;

            // The .sbd directory must exist
            Directory.CreateDirectory(parentSFT.PhysicalPath + ".sbd");
        }
        else
        {
            // Always use "Local Folders"
            string localfolders;
            // Called only for the out parameter. Throws InvalidOperationException when the profile
            // has no local folders directory.
            ThunderbirdProfiles.GetMozillaProfileFolders(GetMozAppName(), profileDirectory, out localfolders);
            if (localfolders == null)
            {
                throw new InvalidOperationException(SR.MozillaLocalFoldersNotFound);
            }
            sft.LogicalPath = "Local Folders/" + safeName;
            sft.PhysicalPath = Path.Combine(localfolders, safeName);
        }

        // An existing file is left as it is, so creating a folder that already exists keeps its
        // messages.
        if (!File.Exists(sft.PhysicalPath))
        {
            // Create an empty file to ensure that the folder exists as the message files 
            // need to be appended manually afterwards.
            FileOpener.OpenCreate(sft.PhysicalPath).Dispose();
            // File.Delete does not throw when the index file is absent.
            File.Delete(sft.PhysicalPath + ".msf");
        }

        return sft;
    }

    /// <summary>
    /// Requires SelectFolder first. The writer is created on the first call and reused on later
    /// ones until SelectFolder, EnumMessages or Dispose closes it.
    /// </summary>
    public void CreateMessage(Stream stream, DateTime? internalDate)
    {
        // Create the writer if not already done
        if (currentFolderWriter == null)
        {
            // Closes any reader open on the folder, and clears the pending message key, before the
            // file is opened for exclusive appending.
            this.InternalClose();

            try
            {
                string mboxPath = currentFolder.PhysicalPath;
                Directory.CreateDirectory(Path.GetDirectoryName(mboxPath));
                currentFolderWriter = new MozillaMboxWriter(mboxPath, true);
            }
            catch (Exception ex)
            {
                // Preserves detail for log
                Logger.Exception("MozillaMailbox.SelectFolder:new_MozillaMboxWriter", ex);

                // Gives the user all errors determined useful
                string text = SR.MozillaUnableToWriteFolders(GetMozAppName());
                // IO and permission failures get only the generic text. Any other exception type
                // appends its formatted details. The original exception is logged in either case.
                if (!(ex is IOException) && !(ex is UnauthorizedAccessException))
                {
                    text += " " + ExceptionHelper.Format(ex);
                }
                throw new ApplicationException(text);
            }
        }

        currentFolderWriter.AppendMessage(stream);
    }

    /// <summary>
    /// Requests are ignored; this store has no asynchronous work to cancel.
    /// </summary>
    public void CancelAsync()
    {
        // do nothing for now
    }
}
