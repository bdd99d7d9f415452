/*
 * Keeps the archive's list of open file groups in step with its configuration and routes folder,
 * index and message operations to those groups. InternalSynchronizeFileGroups opens file groups
 * from the enabled rows of the FileGroup table, or a single flat file group for the Home product.
 * Before opening a group it runs a master key check, and it closes groups that are no longer
 * listed or whose settings changed. It then publishes an array of weak references and an open
 * failure count. The public operations take _xlock in shared or exclusive mode. They then either
 * look up one group by ID, which throws ServerException when the group is missing or read-only, or
 * loop over every open group. Master key IDs are recorded in the KNOWNKEYS table, and the lock
 * check reads that table to decide whether a foreign key can be unlocked.
 */
using FirebirdSql.Data.FirebirdClient;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using RalviRio.Common.Interfaces;
using RalviRio.Common.Types;
using RalviRio.Storage;
using RalviRio.Core;

internal sealed partial class ArchiveFileGroupManager : IDisposable, IInstanceInfo
{
    /// <summary>
    /// Throws only when a file group's key file names a master key that is neither the archive's
    /// own nor listed in KNOWNKEYS. It returns silently for external groups, for groups with no key
    /// file next to the database, for keys that use the product key as passphrase, and for groups
    /// sharing the archive's master key ID. The thrown message carries the passphrase ID, not the
    /// master key ID.
    /// </summary>
    internal void InternalCheckIfFileGroupMustBeLocked(FileGroupProperties fileGroupProperties)
    {
        if (fileGroupProperties.IsExternalFileGroup)
        {
            return;
        }
        // The key file path is derived from the database path. A missing key file means the group
        // has no key of its own, so there is nothing to unlock.
        if (!System.IO.File.Exists(KeyManager.KeyPathFromDatabasePath(fileGroupProperties.DatabaseFilePath)))
        {
            return;
        }
        var fileGroupKeyManagement = KeyManager.FromKeyFile(fileGroupProperties.DatabaseFilePath);
        if (fileGroupKeyManagement.UsesProductKeyAsPassphrase())
        {
            return;
        }
        // A group sharing the archive's master key ID can be opened with the keys this archive
        // already holds.
        if (keyManagement.GetMasterKeyId() == fileGroupKeyManagement.GetMasterKeyId())
        {
            return;
        }
        if (!InternalIsMasterKeyKnown(fileGroupKeyManagement.GetMasterKeyId()))
        {
            throw new KeyManager.KeyFileException2(SR.FileGroupUnableToUnlock(fileGroupKeyManagement.GetPassphraseId()));
        }
    }

    /// <summary>
    /// Returns false if any group failed to open. Each failure is stored under its file group ID in
    /// _fileGroupOpenFailureErrors, which is cleared first so that only errors from this pass
    /// remain.
    /// </summary>
    private bool InternalSynchronizeFileGroups()
    {
        Logger.Info("Synchronizing the internal file group list...");

        _fileGroupOpenFailureErrors.Clear();
        bool allOk = true;
        int fgOpenFailed = 0;
        // The Home product uses one file group with ID 1 under _fullPath. It is opened only while
        // no group is open, and the FileGroup table is not read in this branch.
        if (_productType == ProductType.Home)
        {
            if (_fileGroupInstances.Count == 0)
            {
                FileGroup2 fileGroup = null;
                try
                {
                    Logger.Info("About to open RalviRio Home file group...");
                    FileGroupProperties props = FileGroupProperties.CreateFirebirdFlatProperties(_fullPath, @"RalviRioFileGroup");
                    InternalCheckIfFileGroupMustBeLocked(props);
                    fileGroup = FileGroup2.GetFileGroup(this, 1, "DefaultFileGroup", true, false, props);
                    // The health check and the recovery info update run before the group is added.
                    // A group failing either step is disposed in the catch block and never reaches
                    // _fileGroupInstances.
                    fileGroup.HealthCheck(null);
                    // This adds any missing recovery properties after we successfully opened the file group.
                    InternalUpdateFileGroupRecoveryInfo(fileGroup);
                    _fileGroupInstances.Add(fileGroup);
                }
                catch (Exception exCaught)
                {
                    // Releases a group that opened but failed a later step. fileGroup is still
                    // null if GetFileGroup itself threw.
                    DisposeHelper.SafeDisposeAndNull(ref fileGroup);
                    _fileGroupOpenFailureErrors[1] = new FileGroupOpenError(exCaught);
                    ++fgOpenFailed;

                    EventLogWriter.Error(ExceptionFormatter.Format(exCaught));
                    allOk = false;
                }
            }
        }
        else
        {
            // Starts as a copy of every open group, and each table row removes its match. Groups
            // left at the end are no longer enabled in the table and are closed after the
            // transaction commits.
            List<FileGroup2> FileGroupInstancesInternal = new List<FileGroup2>();
            FileGroupInstancesInternal.AddRange(_fileGroupInstances);

            using (DatabaseTransaction transaction = this.database.CreateTransaction(false))
            {
                using (FbCommand command = this.database.CreateCommand(transaction))
                {
                    command.CommandText = @"SELECT FileGroupID, Name, IsCurrent, IsReadOnly, Properties FROM FileGroup WHERE IsEnabled = 1";
                    using (FbDataReader rdr = command.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            int fileGroupID = (int)rdr["FileGroupID"];
                            // Stored properties are serialized text, resolved against _fullPath
                            // into absolute settings.
                            FileGroupProperties properties = FileGroupProperties.DeserializeAbsolute((string)rdr["Properties"], _fullPath);
                            // The flags are stored as small integers where only 1 means true; for
                            // example 0 or 2 both read as false.
                            bool isCurrent = ((short)rdr["IsCurrent"] == 1);
                            bool isReadOnly = ((short)rdr["IsReadOnly"] == 1);
                            string name = (string)rdr["Name"];

                            // Remove the current entity we encounter in our internal list.
                            FileGroup2 fg = _fileGroupInstances.Find(match =>
                                match.FileGroupID == fileGroupID
                            );
                            if (fg != null)
                            {
                                FileGroupInstancesInternal.Remove(fg);
                            }
                            // A group whose IsCurrent, IsReadOnly or Name differs from its row is
                            // closed and set to null so the block below reopens it with the new
                            // values. For example, a group switched from IsCurrent=1 to 0 is
                            // disposed and opened again as non-current.
                            if (fg != null && (fg.IsCurrent != isCurrent || fg.IsReadOnly != isReadOnly || fg.Name != name))
                            {
                                Logger.Info("About to close file group $.", fg.FileGroupID);
                                _fileGroupInstances.Remove(fg);
                                DisposeHelper.SafeDisposeAndNull(ref fg);
                            }

                            // Reached both for groups never opened and for groups just closed
                            // because their row changed.
                            if (fg == null)
                            {
                                var propertiesDetails = properties.EventLogDetails();
                                var activity = new ProgressMessage("About to open file group $ as $ (IsCurrent=$, IsReadOnly=$, $).", fileGroupID,
                                    name, isCurrent, isReadOnly, propertiesDetails);
                                try
                                {
                                    // Validation and the key check come before opening. A group
                                    // with an unknown master key fails here, is recorded as an
                                    // open failure and does not stop the loop over the remaining
                                    // rows.
                                    properties.ValidateSettings();
                                    InternalCheckIfFileGroupMustBeLocked(properties);
                                    fg = FileGroup2.GetFileGroup(this, fileGroupID, name, isCurrent, isReadOnly, properties);
                                    fg.HealthCheck(null);
                                    // This adds any missing recovery properties after we successfully opened the file group.
                                    InternalUpdateFileGroupRecoveryInfo(fg);

                                    _fileGroupInstances.Add(fg);
                                    activity.Success("Successfully opened file group $ as $ (IsCurrent=$, IsReadOnly=$, $).", activity.PrevArgs);
                                }
                                catch (Exception ex)
                                {
                                    Logger.Exception("RalviRio_.InternalSynchronizeFileGroups:Reopen", ex);
                                    // A failed group is disposed and left out of
                                    // _fileGroupInstances, so later lookups by its ID report it as
                                    // not found.
                                    DisposeHelper.SafeDisposeAndNull(ref fg);

                                    _fileGroupOpenFailureErrors[fileGroupID] = new FileGroupOpenError(ex);

                                    activity.Failure(ExceptionFormatter.Format(ex));
                                    ++fgOpenFailed;
                                    allOk = false;
                                }
                            }
                        }
                    }
                }
                // Commits the transaction that was used only for reading the enabled rows.
                transaction.Commit();
            }

            // Close obsolete / altered file groups
            foreach (FileGroup2 oldFG in FileGroupInstancesInternal)
            {
                Logger.Info("Closing file group $ at '$'.", oldFG.FileGroupID, oldFG.Name);
                // The group is removed from the list before it is disposed, so the list never
                // holds a disposed group.
                _fileGroupInstances.Remove(oldFG);
                IDisposable obsoleteFg = oldFG;
                DisposeHelper.SafeDisposeAndNull(ref obsoleteFg);
            }
            FileGroupInstancesInternal.Clear();
        }
        // The failure count and the weak-reference array are set only after the list is final, so
        // both describe the same completed pass.
        _lockFreeFgOpenFailed = fgOpenFailed;

        var lockFree = new List<WeakReference<FileGroup2>>();
        foreach (var fg in _fileGroupInstances)
        {
            lockFree.Add(new WeakReference<FileGroup2>(fg));
        }
        // The array is filled completely before the field is assigned, so the field never refers
        // to a partly built array.
        _lockFreeFileGroups = lockFree.ToArray();
        return allOk;
    }

    /// <summary>
    /// Writes recovery entries into _props under a prefix built from the group's Identity; an
    /// Identity of 3 gives keys such as "fileGroups[3].name". The name is written only when it
    /// differs from the stored value, while securityKey is set to null on every call.
    /// </summary>
    private void InternalUpdateFileGroupRecoveryInfo(FileGroup2 fileGroup)
    {
        string prefix = $"fileGroups[{fileGroup.Identity}].";

        if (_props[prefix + "name"] != fileGroup.Name)
        {
            _props[prefix + "name"] = fileGroup.Name;
        }
        _props[prefix + "securityKey"] = null;
    }

    /// <summary>
    /// Returns true when KNOWNKEYS has at least one row of type 'master' with this key ID. Only
    /// whether a first row exists matters, so duplicate rows make no difference.
    /// </summary>
    private bool InternalIsMasterKeyKnown(string masterkeyId)
    {
        bool known = false;
        using (DatabaseTransaction transaction = this.database.CreateTransaction(false))
        {
            using (FbCommand command = this.database.CreateCommand(transaction))
            {
                command.CommandText = "SELECT 1\r\n" +
                                      "                          FROM KNOWNKEYS\r\n" +
                                      "                          WHERE KEYTYPE = 'master'\r\n" +
                                      "                            AND KEYID = @keyid";
                command.Parameters.AddWithValue("@keyid", masterkeyId);

                using (FbDataReader reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        known = true;
                    }
                }
            }
            transaction.Commit();
        }

        return known;
    }

    /// <summary>
    /// Inserts the key ID without checking for an existing row. MakeMasterKeyKnown does that check
    /// first under the exclusive lock.
    /// </summary>
    private void InternalMakeMasterKeyKnown(string masterkeyId)
    {
        using (DatabaseTransaction transaction = database.CreateTransaction(true))
        {
            using (FbCommand command = database.CreateCommand(transaction))
            {
                command.CommandText = "INSERT INTO KNOWNKEYS (KEYTYPE, KEYID) VALUES ('master', @keyid)";
                command.Parameters.AddWithValue("@keyid", masterkeyId);
                command.ExecuteNonQuery();
            }
            transaction.Commit();
        }
    }

    public void MakeMasterKeyKnown(string masterkeyId)
    {
        // The check and the insert run under exclusive access, so two concurrent callers cannot
        // both see the key as missing and insert it twice. A key that is already known is left as
        // it is.
        using (var cpl = _xlock.Acquire(true, DefaultTimeout, false, false, nameof(MakeMasterKeyKnown)))
        {
            if (InternalIsMasterKeyKnown(masterkeyId))
            {
                return;
            }
            InternalMakeMasterKeyKnown(masterkeyId);
        }
    }

    #region Private helpers

    /// <summary>
    /// Linear search by ID over the open groups; read-only groups are returned as well. An ID whose
    /// group failed to open is not in the list and gives ResourceNotFound.
    /// </summary>
    private FileGroup2 GetFileGroupForRead(int gid)
    {
        foreach (FileGroup2 fg in this._fileGroupInstances)
        {
            if (fg.FileGroupID == gid)
            {
                return fg;
            }
        }
        throw new ServerException(SR.FileGroupNotFound(gid), ApiErrorCode.ResourceNotFound);
    }

    /// <summary>
    /// Same search as GetFileGroupForRead, but a read-only match is refused with AccessDenied,
    /// while a missing ID still gives ResourceNotFound.
    /// </summary>
    private FileGroup2 GetFileGroupForWrite(int gid)
    {
        foreach (FileGroup2 fg in this._fileGroupInstances)
        {
            if (fg.FileGroupID == gid)
            {
                if (fg.IsReadOnly)
                {
                    throw new ServerException(SR.FileGroupReadOnly(gid), ApiErrorCode.AccessDenied);
                }
                return fg;
            }
        }
        throw new ServerException(SR.FileGroupNotFound(gid), ApiErrorCode.ResourceNotFound);
    }

    /// <summary>
    /// Picks the first open group in list order that is both current and writable, and throws if
    /// there is none.
    /// </summary>
    private FileGroup2 GetFileGroupForArchive()
    {
        foreach (FileGroup2 fg in this._fileGroupInstances)
        {
            if (fg.IsCurrent && !fg.IsReadOnly)
            {
                return fg;
            }
        }
        throw new ServerException(SR.FileGroupNoneForImport);
    }
    #endregion Private helpers

    public IndexInfoList IndexList()
    {
        Logger.Info("Acquiring non-exclusive access to the archive...");
        using (var cpl = _xlock.Acquire(false, DefaultTimeout, false, false, nameof(IndexList)))
        {
            Logger.Info("Creating a list of all known indexes...");
            // Each group appends its own indexes to the shared list under shared access.
            IndexInfoList idxl = new IndexInfoList();
            foreach (FileGroup2 fg in this._fileGroupInstances)
            {
                fg.IndexList(idxl);
            }
            return idxl;
        }
    }

    /// <summary>
    /// Rebuilds one folder's index in two phases. The new index is created under exclusive access,
    /// then that lock is released and the fill runs under shared access, so other shared operations
    /// can run during the long fill. The group is looked up again for the fill and throws if it was
    /// closed in between.
    /// </summary>
    public void IndexRebuild(Guid terminalID, string folder, int gid)
    {
        var fullSw = new Stopwatch();
        fullSw.Start();
        using (var cpl = _xlock.Acquire(true, DefaultTimeout, false, true, nameof(IndexRebuild)))
        {
            GetFileGroupForRead(gid).IndexRebuild_CreateNew_Exclusive(folder);
        }
        using (var cpl = _xlock.Acquire(false, DefaultTimeout, false, true, nameof(IndexRebuild)))
        {
            GetFileGroupForRead(gid).IndexRebuild_Fill(terminalID, folder, new ProgressContext());
        }
        fullSw.Stop();
        // The elapsed time covers both phases, including time spent waiting for the locks.
        ProgressReporter.WriteLine("Index rebuild finished. Process took " + fullSw.Elapsed);
    }

    /// <summary>
    /// Collects the index list from all groups under shared access, then rebuilds each entry the
    /// same way IndexRebuild does. The lock is released between indexes, so the set of open groups
    /// can change while the loop runs.
    /// </summary>
    public void IndexRebuildSelected(Guid terminalID)
    {
        var fullSw = new Stopwatch();
        fullSw.Start();
        IndexInfoList idxl = new IndexInfoList();
        using (var cpl = _xlock.Acquire(false, DefaultTimeout, false, false, nameof(IndexRebuildSelected)))
        {
            foreach (FileGroup2 fg in this._fileGroupInstances)
            {
                fg.IndexList(idxl);
            }
        }

        // Only entries flagged RebuildRequired are kept; an empty result means the loop does
        // nothing and only the timing is reported.
        idxl.RemoveAll(m => !m.RebuildRequired);
        var pc = new ProgressContext();
        for (int i = 0; i < idxl.Count; i++)
        {
            int gid = idxl[i].FileGroupID;
            string folder = idxl[i].FolderFullName;

            using (var cpl = _xlock.Acquire(true, DefaultTimeout, false, true, nameof(IndexRebuildSelected)))
            {
                GetFileGroupForRead(gid).IndexRebuild_CreateNew_Exclusive(folder);
            }

            using (var cpl = _xlock.Acquire(false, DefaultTimeout, false, false, nameof(IndexRebuildSelected)))
            {
                var childPc = pc.GetChildContext(i, idxl.Count);
                GetFileGroupForRead(gid).IndexRebuild_Fill(terminalID, folder, childPc);
            }
            // Passing i + 1 makes overall progress count the index just finished; for example,
            // after the first of 4 indexes it is computed from 1 of 4.
            ProgressReporter.SetPercentProgress(ProgressContext.Default.GetProgressPercentage(i + 1, idxl.Count));
        }
        fullSw.Stop();
        ProgressReporter.WriteLine("Index rebuild finished. Process took " + fullSw.Elapsed);
    }

    /// <summary>
    /// Flags search indexes for rebuild in every open group, including read-only ones, while
    /// holding only shared access.
    /// </summary>
    public void IndexSelectAllForRebuild()
    {
        using (var cpl = _xlock.Acquire(false, DefaultTimeout, false, false, nameof(IndexSelectAllForRebuild)))
        {
            foreach (FileGroup2 fg in this._fileGroupInstances)
            {
                fg.SearchIndexSetNeedsRebuild(null, true);
            }
        }
    }

    public void FolderDelete(string folder, FolderDeleteOptions options)
    {
        // Deletion takes exclusive access, so no other locked operation runs on any group while
        // the folder is removed.
        using (var cpl = _xlock.Acquire(true, DefaultTimeout, false, false, nameof(FolderDelete)))
        {
            FolderDeleteInternal(folder, options);
        }
    }

    private void FolderDeleteInternal(string folder, FolderDeleteOptions options)
    {
        // Every open group is asked to delete the folder, read-only ones included; each group
        // applies the options itself.
        foreach (FileGroup2 fg in this._fileGroupInstances)
        {
            fg.FolderDelete(folder, options);
        }
    }

    public void FolderCreate(string folder)
    {
        // Folder creation is sent to every open group under shared access.
        using (var cpl = _xlock.Acquire(false, DefaultTimeout, false, false, nameof(FolderCreate)))
        {
            foreach (FileGroup2 fg in this._fileGroupInstances)
            {
                fg.FolderCreate(folder);
            }
        }
    }

    public void FolderMove(string fromFolder, string toFolder)
    {
        // Exclusive access is taken only when both paths have one segment; for example, moving "A"
        // to "B" is exclusive while "A/x" to "B/x" is shared. The same flag tells each group to
        // remove the old folder.
        bool removeOldFolder = FolderPath.ToPath(fromFolder).Length == 1
                               && FolderPath.ToPath(toFolder).Length == 1;
        using (var cpl = _xlock.Acquire(removeOldFolder, DefaultTimeout, false, false, nameof(FolderMove)))
        {
            // Only writable groups are collected, and each one is fetched again by ID through
            // GetFileGroupForWrite before its move. If no group is writable, nothing happens.
            List<int> fileGroupIds = new List<int>();
            foreach (FileGroup2 fg in this._fileGroupInstances)
            {
                if (!fg.IsReadOnly)
                {
                    fileGroupIds.Add(fg.FileGroupID);
                }
            }
            if (fileGroupIds.Count > 0)
            {
                var pc = new ProgressContext();
                for (int i = 0; i < fileGroupIds.Count; i++)
                {
                    ProgressReporter.SafeToCancel();
                    // Each group gets a child progress context for its own index in the list of
                    // writable groups.
                    var childPc = pc.GetChildContext(i, fileGroupIds.Count);
                    GetFileGroupForWrite(fileGroupIds[i]).FolderMove(fromFolder, toFolder, childPc, removeOldFolder);
                    ProgressReporter.SetPercentProgress(ProgressContext.Default.GetProgressPercentage(i + 1, fileGroupIds.Count));
                }
            }
        }
    }

    public bool FolderExists(string folder)
    {
        using (var cpl = _xlock.Acquire(false, DefaultTimeout, false, false, nameof(FolderExists)))
        {
            // Returns true at the first group that has the folder, and false when no group is
            // open.
            return _fileGroupInstances.Any((fg) => fg.FolderExists(folder));
        }
    }

    public string MessageGetFolder(int gid, long mid)
    {
        Logger.Info("Retrieving folder ID of message $:$...", gid, mid);
        using (var cpl = _xlock.Acquire(false, DefaultTimeout, false, false, nameof(MessageGetFolder)))
        {
            // Read-only groups are searched as well; the call passes true to the group.
            return GetFileGroupForRead(gid).MessageGetFolder(mid, true);
        }
    }

    public void MessageDelete(int gid, long mid)
    {
        Logger.Info("Deleting message $:$...", gid, mid);
        using (var cpl = _xlock.Acquire(false, DefaultTimeout, false, false, nameof(MessageDelete)))
        {
            // Deletion needs a writable group, so a read-only group gives AccessDenied.
            GetFileGroupForWrite(gid).MessageDelete(mid);
        }
    }

    /// <summary>
    /// Returns None when the message already exists in the target folder, Move when a writable
    /// group holds it under the same source folder tree, and Import otherwise. existingMessageInfo
    /// is set to the exact match for None and to the last movable match found for Move; for Import
    /// it stays null.
    /// </summary>
    public RequiredAction MessageGetRequiredAction(string folder, string messageID, string headerHash, bool headerHashMapi, DateTime? date, bool sent, int? gidHint, long? midHint, out MessageInfo existingMessageInfo)
    {
        existingMessageInfo = null;
        using (var cpl = _xlock.Acquire(false, DefaultTimeout, false, false, nameof(MessageGetRequiredAction)))
        {
            var folderPath = FolderPath.ToPath(folder);
            // The folder needs at least two path segments, and the first two form the source
            // folder; segments a, b, c give the source folder built from a and b.
            if (folderPath == null || folderPath.Length < 2)
            {
                throw new Exception("Import is not possible in a level higher than the source level.");
            }

            var sourceFolder = FolderPath.FromPath(new[] { folderPath[0], folderPath[1] });

            bool moveAllowed = false;

            // Groups are searched highest ID first, so IDs 1, 2 and 3 are tried as 3, 2, 1. A
            // gidHint that matches an open group is moved to the front, so a hint of 2 gives the
            // order 2, 3, 1; a hint with no open group changes nothing.
            var orderedFileGroups = _fileGroupInstances.OrderByDescending(x => x.FileGroupID).ToList();
            if (gidHint != null)
            {
                var gidHintIndex = orderedFileGroups.FindIndex(x => x.FileGroupID == gidHint);
                if (gidHintIndex >= 0)
                {
                    var fgHintFound = orderedFileGroups[gidHintIndex];
                    orderedFileGroups.RemoveAt(gidHintIndex);
                    orderedFileGroups.Insert(0, fgHintFound);
                }
            }

            foreach (FileGroup2 fg in orderedFileGroups)
            {
                // Only in the hinted group, and only when midHint is set, the lookup is first
                // limited to that message ID and then repeated without it.
                foreach (long? midLookup in (gidHint != null && fg.FileGroupID == gidHint.Value && midHint != null)
                    ? new long?[] { midHint /* first try MID hint */, null /* than everything else */ }
                    : new long?[] { null /* just everything */ })
                {
                    foreach (MessageInfo mli in fg.MessageListForGetRequiredAction(messageID, midLookup))
                    {
                        // The Outgoing flag must match sent, so a sent copy never matches an
                        // incoming one.
                        if (((mli.Flags & MessageFlags.Outgoing) != 0) != sent)
                        {
                            continue;
                        }

                        // Match header hash and check for MAPI/client differences
                        if (headerHash != null)
                        {
                            // If either side carries a MAPI hash, only the first 20 characters are
                            // compared ordinally; otherwise the full hashes must be equal. A null
                            // headerHash skips hash matching entirely.
                            if (headerHashMapi || (mli.Flags & MessageFlags.HeaderHashMapi) != 0)
                            {
                                // This is the MAPI/client matching.
                                if (String.Compare(headerHash, 0, mli.HeaderHash, 0, 20, StringComparison.Ordinal) != 0)
                                {
                                    continue;
                                }
                            }
                            else if (headerHash != mli.HeaderHash)
                            {
                                continue;
                            }
                        }

                        // By allowing a 2000ms difference in date, we catch certain clock jitter problems in the MAPI storage,
                        // where cycles of 1000ms allow this time to differ.
                        if (date != null)
                        {
                            // With the 2000 ms tolerance, 10:00:00.000 against 10:00:01.900 still
                            // matches, while 10:00:02.100 does not. A null date skips this check.
                            if (Math.Abs(((DateTime)date - mli.Date).TotalMilliseconds) > 2000
                            /* must be exactly the same except MAPI won't store millis, so give it 2000 */)
                            {
                                continue;
                            }
                        }

                        // Only when both the incoming and stored hashes are MAPI hashes, the
                        // submit times taken from each hash must also lie within 2000 ms of each
                        // other.
                        if (headerHash != null && headerHashMapi && (mli.Flags & MessageFlags.HeaderHashMapi) != 0)
                        {
                            // This is the MAPI/client matching (approximately 2 seconds for transmission time).
                            var dt1 = SubmitTime.GetClientSubmitTime(headerHash);
                            var dt2 = SubmitTime.GetClientSubmitTime(mli.HeaderHash);
                            if (Math.Abs((dt1 - dt2).TotalMilliseconds) > 2000)
                            {
                                continue;
                            }
                        }

                        // An exact folder match returns None at once, even if a movable match was
                        // found earlier.
                        if (mli.Folder == folder)
                        {
                            existingMessageInfo = mli;
                            return RequiredAction.None;
                        }
                        // Matches in read-only groups are never movable. The ordinal prefix test
                        // with "/" keeps a source "a/b" from matching a folder "a/bc" while still
                        // matching "a/b/c".
                        if (!fg.IsReadOnly)
                        {
                            if (mli.Folder == sourceFolder || mli.Folder.StartsWith(sourceFolder + "/", StringComparison.Ordinal))
                            {
                                // We may be moving the message, but as we're not sure we first have
                                // to check if the message is currently in our source folder or in a subfolder.
                                existingMessageInfo = mli;
                                moveAllowed = true;
                            }
                        }
                    }
                }
            }

            // Move is decided only after every group has been searched, because any later exact
            // match would have returned None first.
            if (moveAllowed)
            {
                return RequiredAction.Move;
            }
            return RequiredAction.Import;
        }
    }

    public void MessageMove(int gid, long mid, string folder)
    {
        Logger.Info("Moving message $:$ to folder '$'...", gid, mid, folder);
        using (var cpl = _xlock.Acquire(false, DefaultTimeout, false, false, nameof(MessageMove)))
        {
            // The move stays within the same group and needs that group to be writable.
            GetFileGroupForWrite(gid).MessageMove(mid, folder);
        }
    }

    public void MessageSetSent(int gid, long mid, bool sent)
    {
        Logger.Info("Setting sent flag on message $:$ to $...", gid, mid, sent);
        using (var cpl = _xlock.Acquire(false, DefaultTimeout, false, false, nameof(MessageSetSent)))
        {
            // Changing the sent flag needs a writable group, so a read-only group gives
            // AccessDenied.
            GetFileGroupForWrite(gid).MessageSetSent(mid, sent);
        }
    }

    public ArchivedMessageResult[] MessageArchive(int? gid, Stream mimeStream, ArchiveJob[] jobs, LicenseDetails optionalLicenseInfo, DateTime? arcDateUtc = null)
    {
        // A null license skips the check; a license that is present but invalid is refused before
        // any lock is taken.
        if (null != optionalLicenseInfo && false == optionalLicenseInfo.IsValid)
        {
            throw new ServerLicenseException(SR.RalviRio_InvalidLicense);
        }

        using (var cpl = _xlock.Acquire(false, DefaultTimeout, false, false, nameof(MessageArchive)))
        {
            FileGroup2 fg;
            // With a gid, the message goes to that group if it is writable; without one, it goes
            // to the first current writable group.
            if (gid != null)
            {
                fg = GetFileGroupForWrite((int)gid);
            }
            else
            {
                fg = GetFileGroupForArchive();
            }

            return fg.MessageArchive(mimeStream, jobs, arcDateUtc);
        }
    }

    private IEnumerable<string> GetUserNamesBySmtpAddress(string smtpAddress)
    {
        if (smtpAddress == null)
        {
            throw new ArgumentNullException("smtpAddress");
        }
        List<String> userNameList = new List<String>();
        using (DatabaseTransaction transaction = this.database.CreateTransaction(false))
        {
            using (FbCommand command = this.database.CreateCommand(transaction))
            {
                command.CommandText = @"SELECT u.UserName
                        FROM UserMapping um
                        INNER JOIN ""USER"" u ON u.UserID = um.UserID
                        WHERE Type = 'SMTP' AND Object = @Object";
                command.Parameters.AddWithValue("@Object", smtpAddress.ToLowerInvariant());
                using (var rdr = command.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        var userName = rdr.GetString(0);
                        if (!userNameList.Contains(userName))
                        {
                            userNameList.Add(userName);
                        }
                    }
                }
            }
            transaction.Commit();
        }
        return userNameList;
    }

    /// <summary>
    /// Same lookup as above, but using POP3 mapping rows.
    /// </summary>
    private IEnumerable<string> GetUserNamesByPop3User(string pop3User, bool smtpFallback)
    {
        if (pop3User == null)
        {
            throw new ArgumentNullException("pop3User");
        }
        List<String> userNameList = new List<String>();
        using (DatabaseTransaction transaction = this.database.CreateTransaction(false))
        {
            using (FbCommand command = this.database.CreateCommand(transaction))
            {
                command.CommandText = @"SELECT u.UserName
                        FROM UserMapping um
                        INNER JOIN ""USER"" u ON u.UserID = um.UserID
                        WHERE Type = 'POP3' AND Object = @Object";
                command.Parameters.AddWithValue("@Object", pop3User.ToLowerInvariant());
                using (var rdr = command.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        var userName = rdr.GetString(0);
                        if (!userNameList.Contains(userName))
                        {
                            userNameList.Add(userName);
                        }
                    }
                }
            }
            transaction.Commit();
        }
        if (userNameList.Count == 0 && smtpFallback && pop3User.IndexOf('@') != -1)
        {
            return GetUserNamesBySmtpAddress(pop3User);
        }
        return userNameList;
    }


    /// <summary>
    /// Notifies every current writable group that import into the folder has finished; other groups
    /// are skipped.
    /// </summary>
    public void MessageArchiveFinished(string folder)
    {
        using (var cpl = _xlock.Acquire(false, DefaultTimeout, false, false, nameof(MessageArchiveFinished)))
        {
            foreach (FileGroup2 fg in this._fileGroupInstances)
            {
                if (fg.IsCurrent && !fg.IsReadOnly)
                {
                    fg.MessageImportFinished(folder);
                }
            }
        }
    }

    /// <summary>
    /// Retrieves a list of all file group IDs registered with the archive.
    /// </summary>
    public int[] MessageOpenFileGroupIDList()
    {
        // Only groups in _fileGroupInstances are listed, in list order, so groups that failed to
        // open are left out.
        using (var cpl = _xlock.Acquire(false, DefaultTimeout, false, false, nameof(MessageOpenFileGroupIDList)))
        {
            int[] fileGroupIDs = new int[_fileGroupInstances.Count];
            for (int i = 0; i < fileGroupIDs.Length; i++)
            {
                fileGroupIDs[i] = _fileGroupInstances[i].FileGroupID;
            }
            return fileGroupIDs;
        }
    }

    /// <summary>
    /// True when the search needs the index: a From, To or HasAttachments filter, a specified
    /// Priority, or a query aimed at fields through a Query flag or through
    /// LuceneMessageIndex.QueryContainsFields. Folder, date and size criteria alone give false.
    /// </summary>
    public bool MessageSearchIsIndexSearchCriteria(MessageSearchCriteria criteria)
    {
        return (criteria.From != null ||
                criteria.To != null ||
                criteria.HasAttachments != null ||
                criteria.Priority != MessagePriority.NotSpecified ||
                (criteria.Query != null && (criteria.QueryAttachmentContents ||
                                            criteria.QueryAttachments ||
                                            criteria.QueryFromToCcBcc ||
                                            criteria.QueryMessageBody ||
                                            criteria.QuerySubject ||
                                            LuceneMessageIndex.QueryContainsFields(criteria))));
    }

    public void MessageSearch(MessageSearchCriteria criteria, SearchResult2 result, bool idsOnly, bool isAdmin)
    {
        // Date ranges must be absent or already evaluated to UTC; any other kind is rejected
        // before the lock is taken.
        if (criteria.DateRange != MessageSearchCriteria.DateRangeEnum.NotSpecified
            && criteria.DateRange != MessageSearchCriteria.DateRangeEnum.EvaluatedUtc)
        {
            throw new ArgumentException(
                "criteria.DateRange has to be NotSpecified or EvaluatedUtc when querying.");
        }
        if (criteria.ArchiveDateRange != MessageSearchCriteria.DateRangeEnum.NotSpecified
            && criteria.ArchiveDateRange != MessageSearchCriteria.DateRangeEnum.EvaluatedUtc)
        {
            throw new ArgumentException(
                "criteria.ArchiveDateRange has to be NotSpecified or EvaluatedUtc when querying.");
        }

        using (var cpl = _xlock.Acquire(false, DefaultTimeout, false, false, nameof(MessageSearch)))
        {
            FileGroup2[] fileGroupInstances;
            // A FileGroupID with no open group returns with the result untouched rather than
            // throwing.
            if (criteria.FileGroupID != null)
            {
                FileGroup2 fg = this._fileGroupInstances.Find(delegate (FileGroup2 match)
                {
                    return match.FileGroupID == (int)criteria.FileGroupID;
                });
                if (fg == null)
                {
                    return;
                }
                fileGroupInstances = new FileGroup2[] { fg };
            }
            else
            {
                fileGroupInstances = _fileGroupInstances.ToArray();
            }

            string messageID;
            // A query recognized as a message ID search takes priority over both the index search
            // and the database search.
            if (PasswordHasher.IsValidMessageIdSearch(criteria.Query, out messageID))
            {
                foreach (FileGroup2 fg in fileGroupInstances)
                {
                    fg.MessageSearchByMessageId(messageID, criteria.Folder, criteria.FolderRecurse, result, idsOnly, isAdmin);
                }
            }
            else if (MessageSearchIsIndexSearchCriteria(criteria))
            {
                // An index search with an archive date range is refused if any selected group
                // needs an upgrade.
                if (fileGroupInstances.Any(f => f.NeedsUpgrade) && criteria.ArchiveDateRange != MessageSearchCriteria.DateRangeEnum.NotSpecified)
                {
                    throw new UserErrorException(SR.RalviRio_SearchViaIndexNeedsUpgrade, ApiErrorCode.SearchViaIndexNeedsUpgrade);
                }
                for (int i = 0, j = fileGroupInstances.Length; i < j; i++)
                {
                    FileGroup2 fileGroup = fileGroupInstances[i];
                    // Each group gets a share of the 0 to 100 progress range by integer division;
                    // with 3 groups the ranges are 0 to 33, 33 to 66 and 66 to 100.
                    int startPercentage = i * 100 / j;
                    int endPercentage = (i + 1) * 100 / j;
                    fileGroup.MessageSearchViaIndex(criteria, result, idsOnly, startPercentage, endPercentage, isAdmin);
                }
            }
            else
            {
                // The database search receives date bounds only when a range is EvaluatedUtc;
                // otherwise it receives null bounds.
                DateTime? dateRangeFrom = null;
                DateTime? dateRangeTo = null;
                if (criteria.DateRange == MessageSearchCriteria.DateRangeEnum.EvaluatedUtc)
                {
                    dateRangeFrom = criteria.DateRangeFrom;
                    dateRangeTo = criteria.DateRangeTo;
                }
                DateTime? archiveDateRangeFrom = null;
                DateTime? archiveDateRangeTo = null;
                if (criteria.ArchiveDateRange == MessageSearchCriteria.DateRangeEnum.EvaluatedUtc)
                {
                    archiveDateRangeFrom = criteria.ArchiveDateRangeFrom;
                    archiveDateRangeTo = criteria.ArchiveDateRangeTo;
                }
                for (int i = 0, j = fileGroupInstances.Length; i < j; i++)
                {
                    fileGroupInstances[i].MessageSearchViaDatabase(criteria.Folder, criteria.FolderRecurse, dateRangeFrom, dateRangeTo, archiveDateRangeFrom, archiveDateRangeTo, criteria.SizeMin, criteria.SizeMax, result, idsOnly);
                }
            }
        }
    }

    public MessageInfoList MessageList(int? gid, string folder, bool complete)
    {
        using (var cpl = _xlock.Acquire(false, DefaultTimeout, false, false, nameof(MessageList)))
        {
            // Appends results from all groups, or only from the group matching gid, into one list;
            // an unknown gid yields an empty list, not an error.
            MessageInfoList ml = new MessageInfoList();
            ml.IsComplete = complete;
            foreach (FileGroup2 fg in this._fileGroupInstances)
            {
                if (gid == null || fg.FileGroupID == (int)gid)
                {
                    fg.MessageList(folder, complete, ml);
                }
            }
            return ml;
        }
    }

    public MessageList MessageListImap(string folder)
    {
        using (var cpl = _xlock.Acquire(false, DefaultTimeout, false, false, nameof(MessageListImap)))
        {
            MessageList ml = new MessageList();
            // IMAP listings from every open group are merged into one list.
            foreach (FileGroup2 fg in this._fileGroupInstances)
            {
                fg.MessageListImap(folder, ml);
            }
            return ml;
        }
    }

    public void MessageRetrieve(int gid, long mid, bool includeMimeEntity, bool includeMimeEntityBodyData, out MessageArchiveInfo archiveInfo, out EmailValidator mimeEntity)
    {
        Logger.Info("Retrieving message $:$...", gid, mid);
        using (var cpl = _xlock.Acquire(false, DefaultTimeout, false, false, nameof(MessageRetrieve)))
        {
            // includeMimeEntityBodyData selects MimeDetailLevel All, otherwise Body.
            GetFileGroupForRead(gid).MessageRetrieve(mid, includeMimeEntity, includeMimeEntityBodyData ? FileGroup2.MimeDetailLevel.All : FileGroup2.MimeDetailLevel.Body, out archiveInfo, out mimeEntity);
        }
    }

    public MSMemoryStream MessageRetrieveMimeEntityData(int gid, long mid, long eid)
    {
        using (var cpl = _xlock.Acquire(false, DefaultTimeout, false, false, nameof(MessageRetrieveMimeEntityData)))
        {
            // Entity data can be read from any open group, including read-only ones, under shared
            // access.
            return GetFileGroupForRead(gid).MessageRetrieveMimeEntityData(mid, eid);
        }
    }

    public long MessageRetrieveMimeEntityDataLength(int gid, long mid, long eid)
    {
        using (var cpl = _xlock.Acquire(false, DefaultTimeout, false, false, nameof(MessageRetrieveMimeEntityDataLength)))
        {
            return GetFileGroupForRead(gid).MessageRetrieveMimeEntityDataLength(mid, eid);
        }
    }

    public MSMemoryStream MessageRetrieveAttachment(int gid, long mid, long eid)
    {
        Logger.Info("Retrieving MIME entity data $:$/$...", gid, mid, eid);
        using (var cpl = _xlock.Acquire(false, DefaultTimeout, false, false, nameof(MessageRetrieveAttachment)))
        {
            return GetFileGroupForRead(gid).MessageRetrieveAttachment(mid, eid);
        }
    }

    public string MessageRetrieveHeaders(int gid, long mid, out MessageFlags flags)
    {
        using (var cpl = _xlock.Acquire(false, DefaultTimeout, false, false, nameof(MessageRetrieveHeaders)))
        {
            return GetFileGroupForRead(gid).MessageRetrieveHeaders(mid, out flags);
        }
    }

    /// <summary>
    /// Retrieves RFC822 data from the archive. This is not a special
    /// retrieve function doing a partial retrieve of a message, just retrieving
    /// a certain message from the archive and give back the RFC822 data of it.
    /// </summary>
    public MSMemoryStream MessageRetrieveMimeStream(int gid, long mid, bool xralvirio, bool removeEnvelopeRecipientsAndBcc)
    {
        Logger.Info("Retrieving MIME stream for message $:$ (xralvirio=$, removeEnvelopeRecipients=$).", gid, mid, xralvirio, removeEnvelopeRecipientsAndBcc);
        using (var cpl = _xlock.Acquire(false, DefaultTimeout, false, false, nameof(MessageRetrieveMimeStream)))
        {
            MessageArchiveInfo ai;
            EmailValidator me;
            // The full MIME tree is loaded, and the finally block disposes it whether building
            // succeeds or throws.
            GetFileGroupForRead(gid).MessageRetrieve(mid, true, FileGroup2.MimeDetailLevel.All, out ai, out me);
            try
            {
                // A message with errors anywhere in its MIME tree is refused rather than rebuilt.
                if (me.RecursiveHasErrors())
                {
                    throw new ServerException(SR.RalviRio_RetrieveRFC822MsgHasErrors, ApiErrorCode.GenericInternalError);
                }
                // Envelope recipients and Bcc are kept unless removeEnvelopeRecipientsAndBcc is
                // set. The stored flags are passed to the filter as well.
                me.HeaderString = HeaderFilter.FilterHeaderString(me.HeaderString,
                    !removeEnvelopeRecipientsAndBcc,
                    (MessageFlags)ai.Flags);
                string xHeaders;
                if (xralvirio)
                {
                    // The folder is encoded as UTF-7 and read back as ASCII so the header value
                    // stays 7-bit. The last header line has no trailing CRLF.
                    xHeaders = "X-RalviRio-Folder-UTF7: " + System.Text.Encoding.ASCII.GetString(System.Text.Encoding.UTF7.GetBytes(ai.Folder)) + "\r\n";
                    xHeaders += "X-RalviRio-Message-ID: <" + ai.MessageID + ">\r\n";
                    xHeaders += "X-RalviRio-Header-Hash: " + ai.HeaderHash + "\r\n";
                    xHeaders += "X-RalviRio-Date: " + DateTimeSerializer.Serialize(ai.DateUtc) + "\r\n";
                    xHeaders += "X-RalviRio-ArcDate: " + DateTimeSerializer.Serialize(ai.ArcDateUtc) + "\r\n";
                    xHeaders += "X-RalviRio-Flags: " + ai.Flags.ToString();
                }
                else
                {
                    xHeaders = null;
                }
                // The built stream is returned undisposed, so the caller owns it.
                MSMemoryStream rfc822 = new MSMemoryStream();
                MimeBuilder mew = new MimeBuilder();
                mew.Build(rfc822, me, true, xHeaders);
                return rfc822;
            }
            finally
            {
                DisposeHelper.DisposeAndNull(ref me);
            }
        }
    }
}
