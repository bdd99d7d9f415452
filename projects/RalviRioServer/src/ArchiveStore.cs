/*
 * Coordinates an archive made of several file groups. It keeps the in-memory list of open groups
 * in step with the enabled rows of the FileGroup table, and routes folder, index, message, search
 * and mail requests to the matching groups. Nearly every public method first takes _xlock, shared
 * or exclusive. It then either looks up one group by ID through the GetFileGroupFor helpers, which
 * throw when the group is missing or read-only, or walks _fileGroupInstances in list order. Small
 * Firebird queries, each in its own committed transaction, back the master key registry and the
 * user-name lookups by SMTP address or POP3 user.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using FirebirdSql.Data.FirebirdClient;
using RalviRio.Common.Interfaces;
using RalviRio.Common.Types;
using RalviRio.Core;
using RalviRio.Storage;

internal sealed partial class ArchiveStore : IDisposable, IFileArchive
{
    /// <summary>
    /// Reconciles _fileGroupInstances with configuration and returns false if any group failed to
    /// open. The Home product uses one fixed group with ID 1 under _fullPath, opened only while the
    /// list is empty. Other products read every enabled FileGroup row: they keep groups whose
    /// IsCurrent, IsReadOnly and Name still match, reopen those whose values changed, open new IDs,
    /// and close instances left without an enabled row. Open errors are kept in
    /// _fileGroupOpenFailureErrors keyed by ID; it is cleared first so errors from an earlier run
    /// do not linger.
    /// </summary>
    private bool InternalSynchronizeFileGroups()
    {
        Logger.Info("Synchronizing the internal file group list...");
        _fileGroupOpenFailureErrors.Clear();
        bool foundAllFileGroupsIntact = true;
        int fgOpenFailureCount = 0;

        if (_productType == ProductType.Home)
        {
            if (_fileGroupInstances.Count == 0)
            {
                FileGroup f = null;
                try
                {
                    Logger.Info("About to open RalviRio Home file group...");
                    FileGroupSettings path = FileGroupSettings.CreateFirebirdFlatProperties(_fullPath, "RalviRioFileGroup");
                    InternalCheckIfFileGroupMustBeLocked(path);
                    f = FileGroup.GetFileGroup(this, 1, "DefaultFileGroup", true, false, path);
                    // The group joins the list only after HealthCheck and the recovery-info update
                    // succeed; any exception disposes the half-opened group and records the error
                    // under ID 1.
                    f.HealthCheck(null);
                    InternalUpdateFileGroupRecoveryInfo(f);
                    _fileGroupInstances.Add(f);
                }
                catch (Exception ex)
                {
                    DisposeHelper.SafeDisposeAndNull(ref f);

                    _fileGroupOpenFailureErrors[1] = new FileGroupError(ex);

                    ErrorLog.Error(ExceptionHelper.Format(ex));
                    foundAllFileGroupsIntact = false;
                }
            }
        }
        else
        {
            // Starts as a copy of every open group; each group matched by a database row is
            // removed from it, so whatever remains afterwards has no enabled row and is closed
            // below.
            var prevFileGroupInstances = new List<FileGroup>();
            prevFileGroupInstances.AddRange(_fileGroupInstances);

            using (ArchiveTransaction trans = database.CreateTransaction(false))
            {
                using (FbCommand command = database.CreateCommand(trans))
                {
                    command.CommandText =
                        "SELECT FileGroupID, Name, IsCurrent, IsReadOnly, Properties " +
                        "FROM FileGroup " +
                        "WHERE IsEnabled = 1";
                    using (FbDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            int fileGroupID = (int)reader["FileGroupID"];
                            FileGroupSettings path = FileGroupSettings.DeserializeAbsolute((string)reader["Properties"], _fullPath);
                            // The flag columns are read as short integers where 1 means true and
                            // any other value means false.
                            bool isCurrent = (short)reader["IsCurrent"] == 1;
                            bool isReadOnly = (short)reader["IsReadOnly"] == 1;
                            string name = (string)reader["Name"];

                            // The lookup runs on the live list rather than the copy, so an already
                            // open group with unchanged settings is reused as it is.
                            FileGroup fileGroup = _fileGroupInstances.Find(match => match.FileGroupID == fileGroupID);
                            if (fileGroup != null)
                                prevFileGroupInstances.Remove(fileGroup);

                            // check, if required settings changed
                            if (fileGroup != null &&
                                (fileGroup.IsCurrent != isCurrent || fileGroup.IsReadOnly != isReadOnly || fileGroup.Name != name))
                            {
                                // Dropping and disposing the instance leaves fileGroup null, so
                                // the check below reopens the same ID with the new values; for
                                // example, a group switched from writable to read-only is closed
                                // and opened again as read-only.
                                Logger.Info("About to close file group $.", fileGroup.FileGroupID);
                                _fileGroupInstances.Remove(fileGroup);
                                DisposeHelper.SafeDisposeAndNull(ref fileGroup);
                            }

                            // new datastore
                            if (fileGroup == null)
                            {
                                string eventLogDetails = path.EventLogDetails();
                                // msg keeps the format arguments so the success line can reuse
                                // them through PrevArgs.
                                var msg = new OperationLog(
                                    "About to open file group $ as $ (IsCurrent=$, IsReadOnly=$, $).",
                                    fileGroupID, name, isCurrent, isReadOnly, eventLogDetails);
                                try
                                {
                                    // Ensure a proper path is specified...
                                    path.ValidateSettings();

                                    // Check again for file group lock since we have another file group path.
                                    InternalCheckIfFileGroupMustBeLocked(path);
                                    fileGroup = FileGroup.GetFileGroup(this, fileGroupID, name, isCurrent, isReadOnly, path);
                                    fileGroup.HealthCheck(null);

                                    InternalUpdateFileGroupRecoveryInfo(fileGroup);
                                    _fileGroupInstances.Add(fileGroup);

                                    msg.Success("Successfully opened file group $ as $ (IsCurrent=$, IsReadOnly=$, $).", msg.PrevArgs);
                                }
                                catch (Exception ex)
                                {
                                    // On failure the group is disposed, its error is stored under
                                    // its ID and counted, and the loop goes on with the next row,
                                    // so one broken group does not keep the others from opening.
                                    Logger.Exception("RalviRio_.InternalSynchronizeFileGroups:Reopen", ex);

                                    DisposeHelper.SafeDisposeAndNull(ref fileGroup);

                                    _fileGroupOpenFailureErrors[fileGroupID] = new FileGroupError(ex);

                                    msg.Failure(ExceptionHelper.Format(ex));
                                    fgOpenFailureCount++;
                                    foundAllFileGroupsIntact = false;
                                    continue;
                                }
                            }
                        }
                    }
                }
                trans.Commit();
            }

            // Groups still in the copy had no enabled row in this pass, such as a group disabled
            // since the last call, so they are removed from the list and disposed.
            foreach (FileGroup fileGroup in prevFileGroupInstances)
            {
                Logger.Info("Closing file group $ at '$'.", fileGroup.FileGroupID, fileGroup.Name);
                _fileGroupInstances.Remove(fileGroup);
                IDisposable disposable = fileGroup;
                DisposeHelper.SafeDisposeAndNull(ref disposable);
            }

            prevFileGroupInstances.Clear();
        }

        // The failure count is published for callers that read it without taking the lock.
        _lockFreeFgOpenFailed = fgOpenFailureCount;

        // Atomically put the weak references into place
        //
        // This can only occur AFTER the _fileGroupInstances list has been updated. Because another thread not holding the lock may requests
        // a list of file groups without holding the lock in this case.
        var d = new List<WeakReference<FileGroup>>();
        foreach (FileGroup fg in _fileGroupInstances)
            d.Add(new WeakReference<FileGroup>(fg));
        // Assigning a freshly built array replaces the snapshot with one reference write, so a
        // reader sees either the old set or the new one, never a half-filled array.
        _lockFreeFileGroups = d.ToArray();

        return foundAllFileGroupsIntact;
    }


    /// <summary>
    /// Mirrors a group's name into _props under the key prefix fileGroups[Identity]. and clears its
    /// securityKey entry; the name is written only when it differs from the stored value.
    /// </summary>
    private void InternalUpdateFileGroupRecoveryInfo(FileGroup fileGroup)
    {
        string prefix = "fileGroups[" + fileGroup.Identity + "].";
        // Update name
        if (_props[prefix + "name"] != fileGroup.Name)
            _props[prefix + "name"] = fileGroup.Name;

        _props[prefix + "securityKey"] = null;
    }


    /// <summary>
    /// Returns true when KNOWNKEYS holds at least one row of type master with the given ID; the ID
    /// is bound as a parameter rather than spliced into the SQL text.
    /// </summary>
    private bool InternalIsMasterKeyKnown(string masterkeyId)
    {
        bool retVal = false;

        using (ArchiveTransaction trans = database.CreateTransaction(false))
        {
            using (FbCommand command = database.CreateCommand(trans))
            {
                command.CommandText =
                    "SELECT 1\r\n" +
                    "                          FROM KNOWNKEYS\r\n" +
                    "                          WHERE KEYTYPE = 'master'\r\n" +
                    "                            AND KEYID = @keyid";
                command.Parameters.AddWithValue("@keyid", masterkeyId);
                using (FbDataReader reader = command.ExecuteReader())
                {
                    if (reader.Read())
                        retVal = true;
                }
            }
            trans.Commit();
        }

        return retVal;
    }

    /// <summary>
    /// Inserts the ID without checking for an existing row; MakeMasterKeyKnown performs that check
    /// first.
    /// </summary>
    private void InternalMakeMasterKeyKnown(string masterkeyId)
    {
        using (ArchiveTransaction trans = database.CreateTransaction(true))
        {
            using (FbCommand command = database.CreateCommand(trans))
            {
                command.CommandText = "INSERT INTO KNOWNKEYS (KEYTYPE, KEYID) VALUES ('master', @keyid)";
                command.Parameters.AddWithValue("@keyid", masterkeyId);
                command.ExecuteNonQuery();
            }
            trans.Commit();
        }
    }


    /// <summary>
    /// Registers a master key ID once: the existence check and the insert run inside a single
    /// exclusive acquisition of _xlock, so a repeat call with a known ID returns without inserting.
    /// </summary>
    public void MakeMasterKeyKnown(string masterkeyId)
    {
        using (_xlock.Acquire(true, DefaultTimeout, false, false, "MakeMasterKeyKnown"))
        {
            if (InternalIsMasterKeyKnown(masterkeyId))
                return;

            InternalMakeMasterKeyKnown(masterkeyId);
        }
    }


    /// <summary>
    /// Linear search of the open groups by ID; an ID that is not open, including one that failed to
    /// open during synchronization, ends in ResourceNotFound.
    /// </summary>
    private FileGroup GetFileGroupForRead(int gid)
    {
        foreach (FileGroup fileGroup in _fileGroupInstances)
            if (fileGroup.FileGroupID == gid)
                return fileGroup;

        throw new ServerException(SR.FileGroupNotFound(gid), ApiErrorCode.ResourceNotFound);
    }

    /// <summary>
    /// Same lookup as GetFileGroupForRead, but an open read-only group fails with AccessDenied
    /// instead of being returned.
    /// </summary>
    private FileGroup GetFileGroupForWrite(int gid)
    {
        foreach (FileGroup fileGroup in _fileGroupInstances)
            if (fileGroup.FileGroupID == gid)
            {
                if (fileGroup.IsReadOnly)
                    throw new ServerException(SR.FileGroupReadOnly(gid), ApiErrorCode.AccessDenied);
                return fileGroup;
            }

        throw new ServerException(SR.FileGroupNotFound(gid), ApiErrorCode.ResourceNotFound);
    }

    /// <summary>
    /// Picks the first group in list order that is both current and writable; when none qualifies
    /// there is no import target and a ServerException is thrown.
    /// </summary>
    private FileGroup GetFileGroupForArchive()
    {
        foreach (FileGroup fileGroup in _fileGroupInstances)
            if (fileGroup.IsCurrent && !fileGroup.IsReadOnly)
                return fileGroup;

        throw new ServerException(SR.FileGroupNoneForImport);
    }


    /// <summary>
    /// Every open group appends its own indexes to one shared MessageIndexList while the shared
    /// lock is held.
    /// </summary>
    public MessageIndexList IndexList()
    {
        Logger.Info("Acquiring non-exclusive access to the archive...");
        using (_xlock.Acquire(false, DefaultTimeout, false, false, "IndexList"))
        {
            Logger.Info("Creating a list of all known indexes...");

            MessageIndexList result = new MessageIndexList();

            foreach (FileGroup fileGroup in _fileGroupInstances)
                fileGroup.IndexList(result);

            return result;
        }
    }

    /// <summary>
    /// Runs in two phases: the new index is created under the exclusive lock, then filled under a
    /// shared lock so other readers can proceed during the long fill. The group is looked up again
    /// in the second phase because the lock is released in between and the list may change.
    /// </summary>
    public void IndexRebuild(Guid terminalID, string folder, int gid)
    {
        var stopwatch = new Stopwatch();
        stopwatch.Start();

        using (_xlock.Acquire(true, DefaultTimeout, false, true, "IndexRebuild"))
        {
            GetFileGroupForRead(gid).IndexRebuild_CreateNew_Exclusive(folder);
        }
        using (_xlock.Acquire(false, DefaultTimeout, false, true, "IndexRebuild"))
        {
            var progress = new ProgressContext();
            GetFileGroupForRead(gid).IndexRebuild_Fill(terminalID, folder, progress);
        }

        stopwatch.Stop();
        ProgressReporter.WriteLine("Index rebuild finished. Process took " + stopwatch.Elapsed.ToString());
    }

    /// <summary>
    /// Collects all indexes under a shared lock, keeps only those flagged RebuildRequired, then
    /// rebuilds them one at a time with the same exclusive-create, shared-fill pattern as
    /// IndexRebuild.
    /// </summary>
    public void IndexRebuildSelected(Guid terminalID)
    {
        var stopwatch = new Stopwatch();
        stopwatch.Start();

        var idxList = new MessageIndexList();
        using (_xlock.Acquire(false, DefaultTimeout, false, false, "IndexRebuildSelected"))
        {
            foreach (FileGroup fileGroup in _fileGroupInstances)
                fileGroup.IndexList(idxList);
        }
        idxList.RemoveAll(m => !m.RebuildRequired);

        ProgressContext progress = new ProgressContext();
        for (int i = 0; i < idxList.Count; i++)
        {
            int gid = idxList[i].FileGroupID;
            string folderFullName = idxList[i].FolderFullName;

            using (_xlock.Acquire(true, DefaultTimeout, false, true, "IndexRebuildSelected"))
            {
                GetFileGroupForRead(gid).IndexRebuild_CreateNew_Exclusive(folderFullName);
            }
            using (_xlock.Acquire(false, DefaultTimeout, false, false, "IndexRebuildSelected"))
            {
                // Each index fills its own child slice of the progress range; with 4 indexes,
                // index i uses slice i of 4, and after it finishes the overall percentage is set
                // from (i + 1) of 4.
                var progInner = progress.GetChildContext(i, idxList.Count);
                GetFileGroupForRead(gid).IndexRebuild_Fill(terminalID, folderFullName, progInner);
            }

            ProgressReporter.SetPercentProgress(ProgressContext.Default.GetProgressPercentage(i + 1, idxList.Count));
        }

        stopwatch.Stop();
        ProgressReporter.WriteLine("Index rebuild finished. Process took " + stopwatch.Elapsed.ToString());
    }

    public void IndexSelectAllForRebuild()
    {
        using (_xlock.Acquire(false, DefaultTimeout, false, false, "IndexSelectAllForRebuild"))
        {
            foreach (FileGroup fileGroup in _fileGroupInstances)
                fileGroup.SearchIndexSetNeedsRebuild(null, true);
        }
    }


    /// <summary>
    /// Deletion holds the exclusive lock and reaches every open group, read-only ones included,
    /// through FolderDeleteInternal, which does the work without locking.
    /// </summary>
    public void FolderDelete(string folder, FolderOptions options)
    {
        using (_xlock.Acquire(true, DefaultTimeout, false, false, "FolderDelete"))
        {
            FolderDeleteInternal(folder, options);
        }
    }

    private void FolderDeleteInternal(string folder, FolderOptions options)
    {
        foreach (FileGroup fileGroup in _fileGroupInstances)
            fileGroup.FolderDelete(folder, options);
    }

    /// <summary>
    /// The folder is created in every open group while only a shared lock is held.
    /// </summary>
    public void FolderCreate(string folder)
    {
        using (_xlock.Acquire(false, DefaultTimeout, false, false, "FolderCreate"))
        {
            foreach (FileGroup fileGroup in _fileGroupInstances)
                fileGroup.FolderCreate(folder);
        }
    }

    public void FolderMove(string fromFolder, string toFolder)
    {
        // The exclusive lock is needed only when both paths are single-level, that is, one
        // top-level folder is renamed to another; deeper moves run under a shared lock. The same
        // flag is handed to each group's FolderMove.
        bool idFromAtRoot = (FolderFilter.ToPath(fromFolder).Length == 1 && FolderFilter.ToPath(toFolder).Length == 1);
        using (_xlock.Acquire(idFromAtRoot, DefaultTimeout, false, false, "FolderMove"))
        {
            // IDs of writable groups are gathered first and each is then fetched through
            // GetFileGroupForWrite, so read-only groups are never moved.
            List<int> fileGroups = new List<int>();
            foreach (FileGroup fileGroup in _fileGroupInstances)
                if (!fileGroup.IsReadOnly)
                    fileGroups.Add(fileGroup.FileGroupID);

            if (fileGroups.Count > 0)
            {
                ProgressContext progress = new ProgressContext();
                for (int i = 0; i < fileGroups.Count; i++)
                {
                    ProgressReporter.SafeToCancel();
                    // With 2 writable groups, the first works in the lower half of the progress
                    // range, and the overall percentage is updated after each group.
                    ProgressContext prog2 = progress.GetChildContext(i, fileGroups.Count);
                    GetFileGroupForWrite(fileGroups[i]).FolderMove(fromFolder, toFolder, prog2, idFromAtRoot);
                    ProgressReporter.SetPercentProgress(ProgressContext.Default.GetProgressPercentage(i + 1, fileGroups.Count));
                }
            }
        }
    }


    public bool FolderExists(string folder)
    {
        using (_xlock.Acquire(false, DefaultTimeout, false, false, "FolderExists"))
        {
            // True as soon as any open group reports the folder; Any stops at the first hit.
            return _fileGroupInstances.Any(fg => fg.FolderExists(folder));
        }
    }


    public string MessageGetFolder(int gid, long mid)
    {
        Logger.Info("Retrieving folder ID of message $:$...", gid, mid);
        using (_xlock.Acquire(false, DefaultTimeout, false, false, "MessageGetFolder"))
        {
            return GetFileGroupForRead(gid).MessageGetFolder(mid, true);
        }
    }


    public void MessageDelete(int gid, long mid)
    {
        Logger.Info("Deleting message $:$...", gid, mid);
        using (_xlock.Acquire(false, DefaultTimeout, false, false, "MessageDelete"))
        {
            GetFileGroupForWrite(gid).MessageDelete(mid);
        }
    }


    /// <summary>
    /// Decides how to import a message by looking for an existing copy with the same message ID and
    /// direction. It returns None along with the match when a copy already sits in the target
    /// folder, Move when a matching copy lies in a writable group under the same first two path
    /// levels as the target, and Import otherwise.
    /// </summary>
    public ImportAction MessageGetRequiredAction(string folder, string messageID, string headerHash, bool headerHashMapi, DateTime? date, bool sent,
        MessageOptions options, int? gidHint, long? midHint, out MessageInfo existingMessageInfo)
    {
        existingMessageInfo = null;

        using (_xlock.Acquire(false, DefaultTimeout, false, false, "MessageGetRequiredAction"))
        {
            string[] p = FolderFilter.ToPath(folder);
            // The target needs at least two path levels because the base folder used to detect
            // Move candidates is built from the first two.
            if (p == null || p.Length < 2)
                throw new Exception("Import is not possible in a level higher than the source level.");
            string tmpBaseFolder = FolderFilter.FromPath(p[0], p[1]);

            bool gid734Found = false;

            // Groups are searched from the highest ID down, except that the hinted group, if open,
            // is moved to the front.
            List<FileGroup> fileGroups = new List<FileGroup>(_fileGroupInstances.OrderByDescending(x => x.FileGroupID).ToList());
            if (gidHint != null)
            {
                int fgHintIndex = fileGroups.FindIndex(x => x.FileGroupID == gidHint);
                if (fgHintIndex >= 0)
                {
                    FileGroup fgHint = fileGroups[fgHintIndex];
                    fileGroups.RemoveAt(fgHintIndex);
                    fileGroups.Insert(0, fgHint);
                }
            }

            foreach (FileGroup fileGroup in fileGroups)
            {
                if (!FlagHelper.IsSet(options, MessageOptions.IgnoreFileGroupsOtherThanCurrent) || fileGroup.IsCurrent)
                {
                    long?[] midPrio;

                    // In the hinted group the hinted message ID is tried first and a null pass
                    // follows; every other group gets one null pass, since new long?[1] holds a
                    // single null.
                    if (gidHint != null && fileGroup.FileGroupID == gidHint && midHint != null)
                        midPrio = new long?[] { midHint, null };
                    else
                        midPrio = new long?[1];

                    foreach (long? passmid in midPrio)
                        foreach (MessageInfo tmp in fileGroup.MessageListForGetRequiredAction(messageID, passmid))
                        {
                            // A candidate counts only when its Outgoing flag equals sent.
                            if (FlagHelper.IsSet(tmp.Flags, MessageFlags.Outgoing) == sent)
                            {
                                if (headerHash != null)
                                {
                                    // When either side uses a MAPI header hash only the first 20
                                    // characters are compared; otherwise the hashes must match
                                    // exactly. A null headerHash skips this test.
                                    if (headerHashMapi || FlagHelper.IsSet(tmp.Flags, MessageFlags.HeaderHashMapi))
                                    {
                                        if (String.Compare(headerHash, 0, tmp.HeaderHash, 0, 20, StringComparison.Ordinal) != 0)
                                            continue;
                                    }
                                    else
                                    {
                                        if (headerHash != tmp.HeaderHash)
                                            continue;
                                    }
                                }
                                if (date.HasValue)
                                {
                                    // Dates may differ by at most 2000 ms; for example
                                    // 10:00:00.000 against 10:00:01.500 passes, while against
                                    // 10:00:02.500 it fails.
                                    if (Math.Abs((date.Value - tmp.Date).TotalMilliseconds) > 2000)
                                        continue;
                                }
                                // When both hashes are MAPI, the client submit times derived from
                                // them must also lie within 2000 ms of each other.
                                if (headerHash != null && headerHashMapi && FlagHelper.IsSet(tmp.Flags, MessageFlags.HeaderHashMapi))
                                {
                                    DateTime t1 = SubmitTimeHelper.GetClientSubmitTime(headerHash);
                                    DateTime t2 = SubmitTimeHelper.GetClientSubmitTime(tmp.HeaderHash);
                                    if (Math.Abs((t1 - t2).TotalMilliseconds) > 2000) continue;
                                }
                                // A match in the exact target folder ends the search at once with
                                // None.
                                if (tmp.Folder == folder)
                                {
                                    existingMessageInfo = tmp;
                                    return ImportAction.None;
                                }
                                // A match in the base folder or any subfolder of it, in a writable
                                // group, is remembered, but the loop keeps going because an exact
                                // match found later still wins. Later base matches overwrite
                                // existingMessageInfo, so Move reports the last one seen.
                                if (!fileGroup.IsReadOnly && (tmp.Folder == tmpBaseFolder || tmp.Folder.StartsWith(tmpBaseFolder + "/", StringComparison.Ordinal)))
                                {
                                    gid734Found = true;
                                    existingMessageInfo = tmp;
                                    // continue as long as we find the exact folder
                                }
                            }
                        }
                }
            }

            if (gid734Found)
                return ImportAction.Move;

            return ImportAction.Import;
        }
    }


    public void MessageMove(int gid, long mid, string folder)
    {
        Logger.Info("Moving message $:$ to folder '$'...", gid, mid, folder);
        using (_xlock.Acquire(false, DefaultTimeout, false, false, "MessageMove"))
        {
            GetFileGroupForWrite(gid).MessageMove(mid, folder);
        }
    }


    public void MessageSetSent(int gid, long mid, bool sent)
    {
        Logger.Info("Setting sent flag on message $:$ to $...", gid, mid, sent);
        using (_xlock.Acquire(false, DefaultTimeout, false, false, "MessageSetSent"))
        {
            GetFileGroupForWrite(gid).MessageSetSent(mid, sent);
        }
    }


    /// <summary>
    /// A license object is checked only when one is given. Without gid the message goes to the
    /// first current, writable group.
    /// </summary>
    public ArchiveResult[] MessageArchive(int? gid, Stream mimeStream, ArchiveJob[] jobs, MessageOptions options, LicenseInfo optionalLicenseInfo, DateTime? arcDateUtc = null)
    {
        if (optionalLicenseInfo != null && !optionalLicenseInfo.IsValid)
            throw new ServerLicenseException(SR.RalviRio_InvalidLicense);

        using (_xlock.Acquire(false, DefaultTimeout, false, false, "MessageArchive"))
        {
            FileGroup fileGroup;
            if (gid != null)
                fileGroup = GetFileGroupForWrite(gid.Value);
            else
                fileGroup = GetFileGroupForArchive();
            return fileGroup.MessageArchive(mimeStream, jobs, arcDateUtc);
        }
    }


    /// <summary>
    /// Returns the user names mapped to the SMTP address; the address is lower-cased before it is
    /// bound, and each name is kept once in first-seen order.
    /// </summary>
    private IEnumerable<string> GetUserNamesBySmtpAddress(string smtpAddress)
    {
        if (smtpAddress == null) throw new ArgumentNullException("smtpAddress");

        List<string> result = new List<string>();

        using (ArchiveTransaction trans = database.CreateTransaction(false))
        {
            using (FbCommand command = database.CreateCommand(trans))
            {
                command.CommandText =
                    "SELECT u.UserName\r\n" +
                    "                        FROM UserMapping um\r\n" +
                    "                        INNER JOIN \"USER\" u ON u.UserID = um.UserID\r\n" +
                    "                        WHERE Type = 'SMTP' AND Object = @Object";
                command.Parameters.AddWithValue("@Object", smtpAddress.ToLowerInvariant());
                using (FbDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        string userName = reader.GetString(0);
                        if (!result.Contains(userName))
                            result.Add(userName);
                    }
                }
            }
            trans.Commit();
        }

        return result;
    }

    /// <summary>
    /// Same lookup for type POP3. When nothing is mapped, fallback is allowed and the name contains
    /// '@', the name is retried as an SMTP address; an unmapped user@host therefore falls back,
    /// while an unmapped plain user name yields an empty list.
    /// </summary>
    private IEnumerable<string> GetUserNamesByPop3User(string pop3User, bool smtpFallback)
    {
        if (pop3User == null) throw new ArgumentNullException("pop3User");

        List<string> result = new List<string>();

        using (ArchiveTransaction trans = database.CreateTransaction(false))
        {
            using (FbCommand command = database.CreateCommand(trans))
            {
                command.CommandText =
                    "SELECT u.UserName\r\n" +
                    "                        FROM UserMapping um\r\n" +
                    "                        INNER JOIN \"USER\" u ON u.UserID = um.UserID\r\n" +
                    "                        WHERE Type = 'POP3' AND Object = @Object";
                command.Parameters.AddWithValue("@Object", pop3User.ToLowerInvariant());
                using (FbDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        string userName = reader.GetString(0);
                        if (!result.Contains(userName))
                            result.Add(userName);
                    }
                }
            }
            trans.Commit();
        }

        // Is POP3 user explicitely assigned RalviRio user?
        if (result.Count == 0 && smtpFallback && pop3User.IndexOf('@') != -1)
            return GetUserNamesBySmtpAddress(pop3User);

        return result;
    }


    /// <summary>
    /// Only groups that are current and writable are told that importing into the folder has
    /// finished.
    /// </summary>
    public void MessageArchiveFinished(string folder)
    {
        using (_xlock.Acquire(false, DefaultTimeout, false, false, "MessageArchiveFinished"))
        {
            foreach (FileGroup fileGroup in _fileGroupInstances)
            {
                if (fileGroup.IsCurrent && !fileGroup.IsReadOnly)
                    fileGroup.MessageImportFinished(folder);
            }
        }
    }


    /// <summary>
    /// IDs are copied in list order under a shared lock so the caller gets a fixed array.
    /// </summary>
    public int[] MessageOpenFileGroupIDList()
    {
        using (_xlock.Acquire(false, DefaultTimeout, false, false, "MessageOpenFileGroupIDList"))
        {
            int[] result = new int[_fileGroupInstances.Count];
            for (int i = 0; i < result.Length; i++)
                result[i] = _fileGroupInstances[i].FileGroupID;
            return result;
        }
    }


    /// <summary>
    /// True when the search needs the full-text index: a sender, recipient, attachment or priority
    /// filter, or a query aimed at at least one searchable part or naming fields. Because
    /// &amp;&amp; binds tighter than ||, a Query with none of those flags and no fields does not
    /// force the index.
    /// </summary>
    public bool MessageSearchIsIndexSearchCriteria(MessageSearchCriteria criteria)
    {
        return
            criteria.From != null ||
            criteria.To != null ||
            criteria.HasAttachments != null ||
            criteria.Priority != MessagePriority.Unspecified ||
            criteria.Query != null && (
                criteria.QueryAttachmentContents ||
                criteria.QueryAttachments ||
                criteria.QueryFromToCcBcc ||
                criteria.QueryMessageBody ||
                criteria.QuerySubject ||
                SearchCriteriaHelper.QueryContainsFields(criteria));
    }


    public void MessageSearch(MessageSearchCriteria criteria, MessageSearchResult result, bool idsOnly, bool isAdmin)
    {
        // Both date ranges must be unspecified or already resolved to UTC values; any other range
        // kind is rejected before the lock is taken.
        if (
            criteria.DateRange != MessageSearchCriteria.DateRangeEnum.Unspecified &&
            criteria.DateRange != MessageSearchCriteria.DateRangeEnum.EvaluatedUtc
        )
        {
            throw new ArgumentException("criteria.DateRange has to be NotSpecified or EvaluatedUtc when querying.");
        }

        if (
            criteria.ArchiveDateRange != MessageSearchCriteria.DateRangeEnum.Unspecified &&
            criteria.ArchiveDateRange != MessageSearchCriteria.DateRangeEnum.EvaluatedUtc
        )
        {
            throw new ArgumentException("criteria.ArchiveDateRange has to be NotSpecified or EvaluatedUtc when querying.");
        }

        using (_xlock.Acquire(false, DefaultTimeout, false, false, "MessageSearch"))
        {
            FileGroup[] fgList;
            if (criteria.FileGroupID != null)
            {
                FileGroup fg = _fileGroupInstances.Find(m => m.FileGroupID == criteria.FileGroupID.Value);
                // A requested group that is not open produces no results rather than an error.
                if (fg == null)
                    return;
                fgList = new FileGroup[] { fg };
            }
            else
                fgList = _fileGroupInstances.ToArray();

            if (MessageSearchIsIndexSearchCriteria(criteria))
            {
                // An index search over an archive-date range fails if any group being searched
                // still needs an upgrade.
                if (fgList.Any(f => f.NeedsUpgrade) && criteria.ArchiveDateRange != MessageSearchCriteria.DateRangeEnum.Unspecified)
                    throw new UserErrorException(SR.RalviRio_SearchViaIndexNeedsUpgrade, ApiErrorCode.SearchViaIndexNeedsUpgrade);

                int count = fgList.Length;
                for (int i = 0; i < count; i++)
                {
                    FileGroup fg = fgList[i];
                    // Each group gets an equal share of 0 to 100 through integer division; with 3
                    // groups the slices are 0-33, 33-66 and 66-100.
                    int progressFrom = i * 100 / count, progressTo = (i + 1) * 100 / count;
                    fg.MessageSearchViaIndex(criteria, result, idsOnly, progressFrom, progressTo, isAdmin);
                }
            }
            else
            {
                // Date bounds reach the database search only for EvaluatedUtc ranges; an
                // unspecified range passes nulls.
                DateTime? sentFromUtc = null, sentToUtc = null;
                if (criteria.DateRange == MessageSearchCriteria.DateRangeEnum.EvaluatedUtc)
                {
                    sentFromUtc = criteria.DateRangeFrom;
                    sentToUtc = criteria.DateRangeTo;
                }

                DateTime? arcdFromUtc = null, arcdToUtc = null;
                if (criteria.ArchiveDateRange == MessageSearchCriteria.DateRangeEnum.EvaluatedUtc)
                {
                    arcdFromUtc = criteria.ArchiveDateRangeFrom;
                    arcdToUtc = criteria.ArchiveDateRangeTo;
                }

                int count = fgList.Length;
                for (int i = 0; i < count; i++)
                {
                    FileGroup fg = fgList[i];
                    fg.MessageSearchViaDatabase(criteria.Folder, criteria.FolderRecurse,
                        sentFromUtc, sentToUtc,
                        arcdFromUtc, arcdToUtc,
                        criteria.SizeMin, criteria.SizeMax,
                        result, idsOnly);
                }
            }
        }
    }


    /// <summary>
    /// A null gid lists the folder across all open groups; otherwise only the matching group adds
    /// entries, and an unknown gid gives an empty list.
    /// </summary>
    public MessageList MessageList(int? gid, string folder, bool complete)
    {
        using (_xlock.Acquire(false, DefaultTimeout, false, false, "MessageList"))
        {
            MessageList result = new MessageList();
            result.IsComplete = complete;
            foreach (FileGroup fileGroup in _fileGroupInstances)
                if (gid == null || fileGroup.FileGroupID == gid.Value)
                    fileGroup.MessageList(folder, complete, result);
            return result;
        }
    }


    public ImapMessageList MessageListImap(string folder)
    {
        using (_xlock.Acquire(false, DefaultTimeout, false, false, "MessageListImap"))
        {
            ImapMessageList result = new ImapMessageList();
            foreach (FileGroup fileGroup in _fileGroupInstances)
                fileGroup.MessageListImap(folder, result);
            return result;
        }
    }


    public void MessageRetrieve(int gid, long mid, bool includeMimeEntity, bool includeMimeEntityBodyData, out MessageArchiveInfo archiveInfo, out EmailValidator mimeEntity)
    {
        Logger.Info("Retrieving message $:$...", gid, mid);
        using (_xlock.Acquire(false, DefaultTimeout, false, false, "MessageRetrieve"))
        {
            // includeMimeEntityBodyData selects CompleteData retrieval, otherwise CompleteLength.
            GetFileGroupForRead(gid).MessageRetrieve(mid, includeMimeEntity, includeMimeEntityBodyData ? FileGroup.FileGroupRetrieveMode.CompleteData : FileGroup.FileGroupRetrieveMode.CompleteLength, out archiveInfo, out mimeEntity);
        }
    }


    public MSMemoryStream MessageRetrieveMimeEntityData(int gid, long mid, long eid)
    {
        using (_xlock.Acquire(false, DefaultTimeout, false, false, "MessageRetrieveMimeEntityData"))
        {
            return GetFileGroupForRead(gid).MessageRetrieveMimeEntityData(mid, eid);
        }
    }


    public long MessageRetrieveMimeEntityDataLength(int gid, long mid, long eid)
    {
        using (_xlock.Acquire(false, DefaultTimeout, false, false, "MessageRetrieveMimeEntityDataLength"))
        {
            return GetFileGroupForRead(gid).MessageRetrieveMimeEntityDataLength(mid, eid);
        }
    }


    public MSMemoryStream MessageRetrieveAttachment(int gid, long mid, long eid)
    {
        Logger.Info("Retrieving MIME entity data $:$/$...", gid, mid, eid);
        using (_xlock.Acquire(false, DefaultTimeout, false, false, "MessageRetrieveAttachment"))
        {
            return GetFileGroupForRead(gid).MessageRetrieveAttachment(mid, eid);
        }
    }


    public string MessageRetrieveHeaders(int gid, long mid, out MessageFlags flags)
    {
        using (_xlock.Acquire(false, DefaultTimeout, false, false, "MessageRetrieveHeaders"))
        {
            return GetFileGroupForRead(gid).MessageRetrieveHeaders(mid, out flags);
        }
    }


    public MSMemoryStream MessageRetrieveMimeStream(int gid, long mid, bool xralvirio, bool removeEnvelopeRecipientsAndBcc)
    {
        Logger.Info("Retrieving MIME stream for message $:$ (xralvirio=$, removeEnvelopeRecipients=$).",
            gid, mid, xralvirio, removeEnvelopeRecipientsAndBcc);
        using (_xlock.Acquire(false, DefaultTimeout, false, false, "MessageRetrieveMimeStream"))
        {
            MessageArchiveInfo archiveInfo;
            EmailValidator mimeEntity;
            // The full message is loaded in mode All; the entity is disposed in the finally block
            // whether building succeeds or throws.
            GetFileGroupForRead(gid).MessageRetrieve(mid, true, FileGroup.FileGroupRetrieveMode.All, out archiveInfo, out mimeEntity);

            try
            {
                // A message whose MIME tree reports errors is refused rather than rebuilt.
                if (mimeEntity.RecursiveHasErrors())
                {
                    throw new ServerException(SR.RalviRio_RetrieveRFC822MsgHasErrors,
                        ApiErrorCode.GenericInternalError);
                }

                // Header filtering keeps envelope recipients and Bcc unless
                // removeEnvelopeRecipientsAndBcc is set, and it also receives the archived flags.
                mimeEntity.HeaderString = HeaderFilter.FilterHeaderString(mimeEntity.HeaderString, !removeEnvelopeRecipientsAndBcc, (MessageFlags)archiveInfo.Flags);

                string introductionHeader;
                if (xralvirio)
                {
                    // The folder name is UTF-7 encoded and read back as ASCII so the header
                    // carries ASCII only. Every header line ends in CRLF except the last, which
                    // MimeBuilder receives as it stands.
                    introductionHeader = "X-RalviRio-Folder-UTF7: " + Encoding.ASCII.GetString(Encoding.UTF7.GetBytes(archiveInfo.Folder)) + "\r\n";
                    introductionHeader += "X-RalviRio-Message-ID: <" + archiveInfo.MessageID + ">\r\n";
                    introductionHeader += "X-RalviRio-Header-Hash: " + archiveInfo.HeaderHash + "\r\n";
                    introductionHeader += "X-RalviRio-Date: " + DateSerializer.Serialize(archiveInfo.DateUtc) + "\r\n";
                    introductionHeader += "X-RalviRio-ArcDate: " + DateSerializer.Serialize(archiveInfo.ArcDateUtc) + "\r\n";
                    introductionHeader += "X-RalviRio-Flags: " + archiveInfo.Flags;
                }
                else
                    introductionHeader = null;

                MSMemoryStream retval = new MSMemoryStream();
                MimeBuilder builder = new MimeBuilder();
                builder.Build(retval, mimeEntity, true, introductionHeader);
                return retval;
            }
            finally
            {
                DisposeHelper.DisposeAndNull(ref mimeEntity);
            }
        }
    }


    public void MessageSendPlainText(string recipientEmailAddress, string subject, string bodyPlain)
    {
        MessageSendPlainText(recipientEmailAddress, subject, bodyPlain, null, null, null);
    }


    public void MessageSendPlainTextErrorNotification(string bodyPlain)
    {
        // A null recipient sends the notification to the administrators through the overload
        // below.
        MessageSendPlainText(null, SR.RalviRio_ErrorNotificationSubject, bodyPlain);
    }


    public void MessageSendPlainText(string recipientEmailAddress, string subject, string bodyPlain, string attachmentFileName, string attachmentMimeType, Stream attachmentStream)
    {
        MailAttachment[] attachments = null;

        // An attachment is built only when stream, file name and MIME type are all given; if any
        // of them is null the mail goes out without one.
        if (attachmentStream != null && attachmentFileName != null && attachmentMimeType != null)
        {
            attachments = new MailAttachment[] { new MailAttachment(attachmentStream, attachmentFileName, attachmentMimeType) };
        }

        // A recipient that normalizes to null sends the mail to the administrators; any other
        // address receives it directly.
        if (StringNormalizer.Normalize(recipientEmailAddress) == null)
            MessageSendToAdmins(subject, bodyPlain, null, attachments, null);
        else
            MessageSend(recipientEmailAddress, subject, bodyPlain, null, attachments, null);
    }
}
