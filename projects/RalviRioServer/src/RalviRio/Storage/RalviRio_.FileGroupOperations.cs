/*
 * Keeps the list of open FileGroup objects in xlh in step with the FileGroup table, and sends each
 * archive operation to the right group while holding xle. OpenFileGroups rebuilds xlh and writes
 * three things: per-group open failures in xll, the failure count in xlo, and a weak-reference
 * snapshot in xlp. The other methods find groups by ID, by whether they are writable, or by the
 * current flag. Calls that only read take xle with the first flag false, and some steps that
 * change group state pass true. Indexing is split into a short start phase and a long build phase
 * under separate holds. Notification mail reads its SMTP settings from xlg and is sent with Rebex
 * Mail.
 */
namespace RalviRio.Storage
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.IO;

    using RalviRio.Common;
    using RalviRio.Common.Interfaces;
    using RalviRio.Common.IO;
    using RalviRio.Common.Types;
    using RalviRio.Core;
    using RalviRio.Storage.FirebirdEmbedded;

    using System.Diagnostics;
    using System.Text;
    using Rebex.Mail;
    using RalviRio.Common.Extensions;
    using Rebex.Mime.Headers;
    using FirebirdSql.Data.FirebirdClient;
    using RalviRio.Config;

    public sealed partial class RalviRio_ : IDisposable, IArchiveStorage
    {
        /// <summary>
        /// Rebuilds xlh and returns false if any group failed to open. xll is cleared first, so
        /// afterwards it holds only this pass's failures, keyed by file group ID.
        /// </summary>
        private bool OpenFileGroups()
        {
            DebugLog.WriteDebug("OpenFileGroups");

            xll.Clear();

            // success decides the return value, and errorCount is stored in xlo. The Home branch
            // sets only success, so xlo stays 0 there even when its single group fails.
            var success = true;
            var errorCount = 0;

            // special case home edition
            if (xkz == ProductType.Home)
            {
                // Home opens one group with ID 1, named (Default), under the
                // Constants.ASFNameDefaultFolder folder of xlb, without reading the FileGroup
                // table. It does so only while xlh is empty, so a later call leaves the existing
                // group untouched.
                if (xlh.Count == 0)
                {
                    try
                    {
                        DebugLog.WriteDebug("RalvirioHome detected. creating exactly 1 filegroup");
                        var path = ArchivePath.Combine(xlb, Constants.ASFNameDefaultFolder);
                        RepairDatabaseIfNeeded(path);
                        var fileGroup = FileGroup.CreateNew(this, 1, "(Default)", current: true, readOnly: false, path: path);
                        fileGroup.Open_OnInit(null);
                        LinkFileGroupData(fileGroup);
                        xlh.Add(fileGroup);

                    }
                    catch (Exception ex)
                    {
                        // The Home group always has ID 1, so its failure is recorded under that
                        // key, the same way the other branch keys xll by FileGroupId.
                        xll[1] = new ApiMessageTaskResultErrorException(ex);
                        ConsoleLog.WriteLineError(ApiMessageException.ToErrorString(ex));
                        success = false;
                    }
                }
            }
            else
            {
                // Starts as a copy of every loaded group, and each ID found in the table is
                // removed from it. Whatever remains afterwards is a group whose row is no longer
                // in the table, and it is disposed below.
                var roguefileGroupsToUnload = new List<FileGroup>();
                roguefileGroupsToUnload.AddRange(xlh);

                // get all filegroups from database
                using (InterlockedLock.Session session = this.xlf.BeginSession(false))
                {
                    using (var uow = this.xlf.BeginUnitOfWork(session))
                    {
                        // Because of the ascending ID order, groups opened in this pass join xlh
                        // in ID order, after the groups kept from earlier passes.
                        uow.CommandText = "SELECT FileGroupId, Path, IsCurrent, IsReadOnly, Name" + " FROM FileGroup" + " ORDER BY FileGroupId ASC";

                        using (FbDataReader reader = uow.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                var fileGroupId = (int)reader["FileGroupId"];

                                var path = ArchivePath.FromStoredPath((string)reader["Path"], xlb);

                                // The flags are SMALLINT columns read as short. Only the value 1
                                // means true; any other value means false.
                                var isCurrent = (short)reader["IsCurrent"] == 1;
                                var isReadOnly = (short)reader["IsReadOnly"] == 1;
                                var name = (string)reader["Name"];

                                // Matching by ID lets a group that is already open stay loaded
                                // without reopening, as long as its flags and name are unchanged.
                                var existingFileGroup = xlh.Find(fg => fg.FileGroupID == fileGroupId);
                                if (existingFileGroup != null)
                                {
                                    roguefileGroupsToUnload.Remove(existingFileGroup);
                                }

                                if (existingFileGroup != null)
                                {
                                    // if some properties were updated from another process, we need to unload this filegroup and open a new one
                                    if (existingFileGroup.IsCurrent != isCurrent || existingFileGroup.IsReadOnly != isReadOnly || existingFileGroup.Name != name)
                                    {
                                        // Example: if the row for group 3 now says read-only,
                                        // IsReadOnly differs, so the loaded instance is removed
                                        // from xlh and disposed. The block below then opens a new
                                        // instance whenever existingFileGroup is null at that
                                        // point.
                                        DebugLog.WriteDebug("detected FileGroup changes in database. reopening FileGroup {0}", existingFileGroup.FileGroupID);

                                        xlh.Remove(existingFileGroup);
                                        Disposer.Dispose(ref existingFileGroup);
                                    }
                                }

                                // Reached both for IDs never loaded and for groups just disposed
                                // above. The instance is added to xlh only after Open_OnInit and
                                // LinkFileGroupData have both returned.
                                if (existingFileGroup == null)
                                {
                                    var storageRoot = path.GetStorageRoot();
                                    // The helper is built before the try, so the success path and
                                    // the error path both log against the same formatted group
                                    // description.
                                    var loggingHelper = new RepeatedOperationLoggingHelper("FileGroup#{0} Open: Name {1} current {2} readonly {3} Path={4}",
                                                                                           fileGroupId,
                                                                                           name,
                                                                                           isCurrent,
                                                                                           isReadOnly,
                                                                                           storageRoot);
                                    try
                                    {
                                        // Validate runs first, so a bad path fails before any
                                        // repair or open work touches it.
                                        path.Validate();

                                        //This should be done before the fileGroup
                                        //connection is opened.
                                        RepairDatabaseIfNeeded(path);

                                        existingFileGroup = FileGroup.CreateNew(this,
                                                                                fileGroupId,
                                                                                name,
                                                                                current: isCurrent,
                                                                                readOnly: isReadOnly,
                                                                                path: path);

                                        existingFileGroup.Open_OnInit(null);
                                        LinkFileGroupData(existingFileGroup);
                                        xlh.Add(existingFileGroup);

                                        loggingHelper.LogEnd("Success", loggingHelper.PrevArgs);
                                    }
                                    catch (Exception exception)
                                    {
                                        // One failing group does not stop the loop. The partly
                                        // built instance is disposed, the exception is kept in xll
                                        // under its ID, and the remaining rows are still opened.
                                        DebugLog.WriteError("Exception: {0}", exception);
                                        Disposer.Dispose(ref existingFileGroup);
                                        xll[fileGroupId] = new ApiMessageTaskResultErrorException(exception);
                                        loggingHelper.LogError(ApiMessageException.ToErrorString(exception));
                                        errorCount++;
                                        success = false;
                                    }
                                }
                            }
                        }
                    }

                    // Commit runs only after the reader is closed. An exception from the query
                    // itself leaves the using blocks before Commit is reached.
                    session.Commit();
                }

                // dispose all rogue filegroups
                foreach (var fg in roguefileGroupsToUnload)
                {
                    // Groups with no row left are removed from xlh and disposed only after the
                    // database session has ended.
                    DebugLog.WriteDebug("shutting down FileGroup {0} because it is gone from database. (rogue)", fg.FileGroupID, fg.Name);
                    this.xlh.Remove(fg);
                    IDisposable tmp = fg; Disposer.Dispose(ref tmp);
                }

                roguefileGroupsToUnload.Clear();
            }

            // Set from errorCount on every non-Home pass, so a pass without errors resets the
            // count left by an earlier pass.
            this.xlo = errorCount;

            // xlp is replaced as a whole with weak references to the final contents of xlh, so
            // holding this array does not keep a group from being collected.
            var refs = new List<WeakReference<FileGroup>>();
            foreach (var fg in xlh)
            {
                refs.Add(new WeakReference<FileGroup>(fg));
            }
            xlp = refs.ToArray();

            return success;
        }

        /// <summary>
        /// Per-group settings in xlg use a key made of Constants.PropKeyPrefixPermSetFileGroup, the
        /// group Identity and Constants.PropKeyPoolSep, followed by a part name. This method writes
        /// the group name under that prefix and assigns null to the usage entry.
        /// </summary>
        private void LinkFileGroupData(FileGroup fileGroup)
        {
            var prefix = Constants.PropKeyPrefixPermSetFileGroup + fileGroup.Identity + Constants.PropKeyPoolSep;

            var value = this.xlg[prefix + Constants.PropKeyPoolNamePart] as string;
            // The name is written only when it differs from what xlg already holds, which avoids a
            // store on every open of an unchanged group.
            if (value != fileGroup.Name)
            {
                this.xlg[prefix + Constants.PropKeyPoolNamePart] = fileGroup.Name;
            }

            // Assigned null each time a group is opened or reopened, whatever the entry held
            // before.
            this.xlg[prefix + Constants.PropKeyFilegroupUsage] = null;
        }

        /// <summary>
        /// Returns true when at least one UserFileGroupPermission row names the identity. Only the
        /// first row is read, so the count of matching rows does not matter.
        /// </summary>
        private bool IsFileGroupUsedByPermission(string fileGroupIdentity)
        {
            bool fileGroupExists = false;

            using (InterlockedLock.Session session = this.xlf.BeginSession(false))
            {
                using (var uow = this.xlf.BeginUnitOfWork(session))
                {
                    uow.CommandText = "SELECT * FROM UserFileGroupPermission WHERE FileGroupIdentity = @Identity";

                    uow.Parameters.AddWithValue("@Identity", fileGroupIdentity);

                    using (FbDataReader reader = uow.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            fileGroupExists = true;
                        }
                    }
                }

                session.Commit();
            }

            return fileGroupExists;
        }

        /// <summary>
        /// Inserts a FileGroupUsage row with a NULL CreuId. The session is begun with true, unlike
        /// the queries in this file that only read, which pass false.
        /// </summary>
        private void CreateFileGroupUsage(string identity)
        {
            using (InterlockedLock.Session session = this.xlf.BeginSession(true))
            {
                using (var uow = this.xlf.BeginUnitOfWork(session))
                {
                    uow.CommandText = "INSERT INTO FileGroupUsage (FileGroupIdentity, CreuId) VALUES ( @Identity, NULL)";
                    uow.Parameters.AddWithValue("@Identity", identity);

                    uow.ExecuteNonQuery();
                }

                session.Commit();
            }
        }

        /// <summary>
        /// The permission check and the insert both run inside a single xle hold taken with the
        /// first flag true. The insert therefore always follows a check made under the same hold.
        /// </summary>
        public void DeleteFileGroupWithoutPermission(string identity)
        {
            using (xle.LockSync(true,
                             15000,
                             false,
                             false,
                             "RalviRio_::DeleteFileGroupWithoutPermission"))
            {
                if (IsFileGroupUsedByPermission(identity))
                {
                    //file group still in use
                    return;
                }

                // Reached only when IsFileGroupUsedByPermission found no row for this identity.
                CreateFileGroupUsage(identity);
            }
        }

        /// <summary>
        /// Searches xlh one group at a time and never returns null. An unknown ID raises
        /// ServerException with ApiErrorCode.ResourceNotFound, and callers let it propagate out of
        /// their lock blocks.
        /// </summary>
        private FileGroup GetFileGroup(int fileGroupId)
        {
            foreach (var fileGroup in xlh)
            {
                if (fileGroup.FileGroupID == fileGroupId)
                {
                    return fileGroup;
                }
            }

            throw new ServerException(ServerRes.RalviRio_ArchiveNotFound(fileGroupId), ApiErrorCode.ResourceNotFound);
        }

        /// <summary>
        /// Same lookup as GetFileGroup, except that a read-only match raises
        /// ApiErrorCode.AccessDenied. Every caller that changes data therefore gets either a group
        /// that is not read-only or an exception.
        /// </summary>
        private FileGroup GetWriteableFileGroup(int fileGroupId)
        {
            foreach (var fileGroup in xlh)
            {
                if (fileGroup.FileGroupID == fileGroupId)
                {
                    if (fileGroup.IsReadOnly)
                    {
                        throw new ServerException(ServerRes.RalviRio_ArchiveIsReadOnly(fileGroupId), ApiErrorCode.AccessDenied);
                    }
                    else
                    {
                        return fileGroup;
                    }
                }
            }

            throw new ServerException(ServerRes.RalviRio_ArchiveNotFound(fileGroupId), ApiErrorCode.ResourceNotFound);
        }

        /// <summary>
        /// Picks the first group in xlh order that is both current and not read-only. If several
        /// are current, the earlier one wins. If there is none, the import fails with
        /// FileGroupNoneForImport.
        /// </summary>
        private FileGroup GetFileGroupForImport()
        {
            foreach (var fileGroup in xlh)
            {
                if (fileGroup.IsCurrent)
                {
                    if (!fileGroup.IsReadOnly)
                    {
                        return fileGroup;
                    }
                }
            }

            throw new ServerException(ServerRes.FileGroupNoneForImport);
        }

        /// <summary>Returns a list of all File groups</summary>
        /// <returns>The list of File groups.</returns>
        public IndexInfoList GetIndexInfos()
        {
            DebugLog.WriteDebug("GetIndexInfos");

            using (xle.LockSync(false,
                             15000,
                             false,
                             false,
                             "GetIndexInfos"))
            {
                DebugLog.WriteDebug("GetIndexInfos: lock acquired");

                // Each group appends its own entries, so the result lists groups in xlh order and
                // is empty when no group is loaded.
                IndexInfoList indexInfos = new IndexInfoList();

                foreach (FileGroup fileGroup in this.xlh)
                {
                    fileGroup.AppendIndexInfos(indexInfos);
                }

                return indexInfos;
            }
        }

        public void AddIndex(Guid userIdentity, string folderFullName, int fileGroupId)
        {
            // The stopwatch covers both lock phases, including any time spent waiting for xle.
            Stopwatch swWholeThing = new Stopwatch();
            swWholeThing.Start();

            using (xle.LockSync(true,
                             15000,
                             false,
                             true,
                             "AddIndex"))
            {
                // AddIndexStart runs under a hold with the first flag true, and that hold is
                // released before the long AddIndex starts under a hold with false. The group is
                // looked up again in the second phase, so if it left xlh in between, GetFileGroup
                // throws ResourceNotFound.
                GetFileGroup(fileGroupId).AddIndexStart(folderFullName);
            }

            using (xle.LockSync(false,
                             15000,
                             false,
                             true,
                             "AddIndex"))
            {
                // A fresh ProgressHelper is used here, unlike AddMissingIndexes, which gives each
                // folder a sub-range of one overall helper.
                GetFileGroup(fileGroupId).AddIndex(userIdentity, folderFullName, new ProgressHelper());
            }

            swWholeThing.Stop();
            Terminal.WriteLineVerbose("Duration: " + swWholeThing.Elapsed.ToString());
        }

        public void AddMissingIndexes(Guid userIdentity)
        {
            Stopwatch swWholeThing = new Stopwatch();
            swWholeThing.Start();

            // IndexInfo entries are gathered from every group under a single hold. Each missing
            // index is then built with the same two-phase locking as AddIndex.
            IndexInfoList indexInfos = new IndexInfoList();
            using (xle.LockSync(false,
                             15000,
                             false,
                             false,
                             "AddMissingIndexes"))
            {
                foreach (FileGroup fileGroup in this.xlh)
                {
                    fileGroup.AppendIndexInfos(indexInfos);
                }
            }

            // Filtering happens after the hold is released. The list is a snapshot, so groups
            // opened or removed later are not reflected in it.
            indexInfos.RemoveAll(x => x.IsComplete);

            ProgressHelper progressOverall = new ProgressHelper();

            // Each folder gets its own pair of holds, so other operations can take xle between
            // folders.
            for (int i = 0; i < indexInfos.Count; i++)
            {
                int fileGroupId = indexInfos[i].FileGroupID;
                string folderFullName = indexInfos[i].FolderFullName;

                using (xle.LockSync(true,
                                 15000,
                                 false,
                                 true,
                                 "AddMissingIndexes"))
                {
                    // If the group named by this entry has left xlh since the snapshot,
                    // GetFileGroup throws here and the remaining folders are not processed.
                    GetFileGroup(fileGroupId).AddIndexStart(folderFullName);
                }

                using (xle.LockSync(false,
                                 15000,
                                 false,
                                 false,
                                 "AddMissingIndexes"))
                {
                    // Sub-progress i of Count gives each folder an equal slice of the overall
                    // progress. With 4 missing indexes, folder i = 1 gets the second quarter.
                    ProgressHelper progress = progressOverall.CreateSubProgress(i, indexInfos.Count);
                    GetFileGroup(fileGroupId).AddIndex(userIdentity, folderFullName, progress);
                }

                // Reports how many folders are finished. After the second of 4, Percentage(2, 4)
                // is written.
                Terminal.WriteProgress(ProgressHelper.Progress.Percentage(i + 1, indexInfos.Count));
            }

            swWholeThing.Stop();
            Terminal.WriteLineVerbose("Duration: " + swWholeThing.Elapsed.ToString());
        }

        public void LockAllFileGroups()
        {
            // Applies SetShutdownTimeout(null, true) to every group in xlh while holding xle with
            // the first flag false.
            using (xle.LockSync(false,
                             15000,
                             false,
                             false,
                             "LockAllFileGroups"))
            {
                foreach (FileGroup fileGroup in this.xlh)
                {
                    fileGroup.SetShutdownTimeout(null, true);
                }
            }
        }

        public void SetUsernameForAllPermissionFiles(string username, UserType usertype)
        {
            // The public entry takes xle with the first flag true and then calls
            // SetUsernameForAllPermissionFilesCore, which takes no lock itself.
            using (xle.LockSync(true,
                             15000,
                             false,
                             false,
                             "SetUsernameForAllPermissionFiles"))
            {
                SetUsernameForAllPermissionFilesCore(username, usertype);
            }
        }

        /// <summary>
        /// Applies the change to every group in xlh, read-only ones included, unlike
        /// SetNewUsernameForAllPermissionFiles, which skips them.
        /// </summary>
        private void SetUsernameForAllPermissionFilesCore(string username, UserType usertype)
        {
            foreach (FileGroup fileGroup in this.xlh)
            {
                fileGroup.SetUsernameForAllPermissionFiles(username, usertype);
            }
        }

        public void RefreshPermissionFilesForUser(string username)
        {
            // Groups are refreshed in xlh order. An exception from one group stops the groups
            // after it.
            using (xle.LockSync(false,
                             15000,
                             false,
                             false,
                             "RefreshPermissionFilesForUser"))
            {
                foreach (FileGroup fileGroup in this.xlh)
                {
                    fileGroup.RefreshPermissionFilesForUser(username);
                }
            }
        }

        public void SetNewUsernameForAllPermissionFiles(string oldUsername, string newUsername)
        {
            // True only when both names split into exactly one token. A single name renamed to
            // another single name gives true; a multi-token old or new name gives false. The same
            // value sets the first LockSync flag and is passed on to each group.
            bool exclusiveLock = (TokenUtilities.Split(oldUsername).Length == 1 && TokenUtilities.Split(newUsername).Length == 1);
            using (xle.LockSync(exclusiveLock,
                                   15000,
                                   false,
                                   false,
                                   "SetNewUsernameForAllPermissionFiles"))
            {
                // IDs are gathered first, and each group is looked up again by
                // GetWriteableFileGroup inside the loop. That lookup also confirms the group is
                // still not read-only.
                List<int> fileGroupsWithPermissions = new List<int>();

                foreach (FileGroup fileGroup in xlh)
                {
                    if (!fileGroup.IsReadOnly) // ignore readonly filegroups
                    {
                        fileGroupsWithPermissions.Add(fileGroup.FileGroupID);
                    }
                }

                // With no writable groups, nothing is printed and no progress object is created.
                if (fileGroupsWithPermissions.Count > 0)
                {
                    ProgressHelper progress = new ProgressHelper();

                    for (int i = 0; i < fileGroupsWithPermissions.Count; i++)
                    {
                        Terminal.WriteLine();

                        // Group i of Count gets slice i of the overall progress, the same division
                        // AddMissingIndexes uses.
                        ProgressHelper subProgress = progress
                            .CreateSubProgress(i, fileGroupsWithPermissions.Count);

                        GetWriteableFileGroup(fileGroupsWithPermissions[i])
                            .SetNewUsernameForAllPermissionFiles(
                                oldUsername,
                                newUsername,
                                subProgress,
                                exclusiveLock);

                        Terminal.WriteProgress(ProgressHelper.Progress.Percentage(i + 1, fileGroupsWithPermissions.Count));
                    }
                }
            }
        }

        public bool CheckIfUserExistsInAnyFileGroup(string username)
        {
            using (xle.LockSync(false,
                             15000,
                             false,
                             false,
                             "CheckIfUserExistsInAnyFileGroup"))
            {
                // Any stops at the first group whose CheckIfUserExists returns true, so later
                // groups are not queried once a match is found.
                return this.xlh.Any(fileGroup => fileGroup.CheckIfUserExists(username));
            }
        }

        public string GetMemoryFootPrint(int fileGroupId, long userId)
        {
            DebugLog.WriteDebug("GetMemoryFootPrint {0} {1}", fileGroupId, userId);

            using (xle.LockSync(false,
                             15000,
                             false,
                             false,
                             "GetMemoryFootprint"))
            {
                // Read under a hold with the first flag false. The true passed to
                // FileGroup.GetMemoryFootPrint is the same for every caller.
                return GetFileGroup(fileGroupId).GetMemoryFootPrint(userId, true);
            }
        }

        public void ResetUnread(int fileGroupId, long userId)
        {
            DebugLog.WriteDebug("ResetUnread {0} {1}", fileGroupId, userId);

            using (xle.LockSync(false,
                             15000,
                             false,
                             false,
                             "ResetUnread"))
            {
                // Uses GetWriteableFileGroup, so resetting on a read-only group fails with
                // AccessDenied even though the hold has the first flag false.
                GetWriteableFileGroup(fileGroupId).SetLastUnreadSeen(userId);
            }
        }

        /// <summary>
        /// Searches the groups' token entries for a duplicate of an import. Returns AlreadyExists
        /// on the first entry whose TokenString equals the full filter. Returns
        /// AlreadyExistsInOtherFilegroup when only an entry sharing the first two tokens was seen
        /// in a writable group, and DoesNotExist otherwise. matchingTokenEntry holds the deciding
        /// entry, or null for DoesNotExist.
        /// </summary>
        public QuotaState CheckQuotaState(string messageIdTokenStringFilter,
                                          string tokenLookupKey,
                                          string dateTokenFilter,
                                          bool compareDateTokenPrefix,
                                          DateTime? dateUtcFilter,
                                          bool secondaryToken,
                                          CheckType checkType,
                                          int? singleFilegroup,
                                          long? excludeMessageId,
                                          out TokenEntry matchingTokenEntry)
        {
            matchingTokenEntry = null;
            using (xle.LockSync(false, 15000, false, false, "CheckQuotaState"))
            {
                var tokens = TokenUtilities.Split(messageIdTokenStringFilter);
                // At least two tokens are required because the first two form the key for the
                // other-group duplicate check. A null or one-token string throws.
                if (tokens == null || tokens.Length < 2)
                {
                    throw new Exception(ServerRes.InvalidMessageIdTokenString(messageIdTokenStringFilter));
                }
                // Example: a filter with tokens A, B and C gives the key Join(A, B). A stored
                // entry equal to that key, or starting with it followed by
                // TokenUtilities.Separator, counts as a partial match.
                var duplicateCheckTokenString = TokenUtilities.Join(new[] {tokens[0], tokens[1]});
                bool duplicateInOtherFilegroup = false;

                // Highest IDs are checked first. The order only affects which entry ends up in
                // matchingTokenEntry and how soon an exact match returns.
                var eligibleFileGroups = xlh
                    .OrderByDescending(fg => fg.FileGroupID)
                    .ToList();

                if (singleFilegroup.HasValue)
                {
                    //if a certain file group should be checked then move it in the list to the front
                    int index = eligibleFileGroups.FindIndex(fg => fg.FileGroupID == singleFilegroup.Value);
                    // A singleFilegroup ID that is not loaded leaves the order unchanged instead
                    // of failing.
                    if (index >= 0)
                    {
                        FileGroup fg = eligibleFileGroups[index];
                        eligibleFileGroups.RemoveAt(index);
                        eligibleFileGroups.Insert(0, fg);
                    }
                }

                foreach (FileGroup fg in eligibleFileGroups)
                {
                    // With CheckType.CurrentFilegroupOnly set, groups that are not current are
                    // skipped entirely; without it, every group is searched.
                    if (!EnumUtilities.HasFlag(checkType, CheckType.CurrentFilegroupOnly) || fg.IsCurrent)
                    {
                        long?[] excludeMIDs;
                        // For the requested group, when there is a message to exclude, the entries
                        // are scanned twice: first with excludeMessageId, then with null. Every
                        // other group gets a one-element array holding null, which means a single
                        // pass without exclusion.
                        if (singleFilegroup.HasValue && fg.FileGroupID == singleFilegroup.Value && excludeMessageId.HasValue)
                        {
                            excludeMIDs = new long?[] { excludeMessageId, null };
                        }
                        else
                        {
                            excludeMIDs = new long?[1];
                        }

                        foreach (long? excludeMID in excludeMIDs)
                        {
                            foreach (var tokenEntry in fg.GetMatchingTokenEntries(tokenLookupKey, excludeMID))
                            {
                                // The entry's Secondary flag must equal secondaryToken, so primary
                                // and secondary tokens are never matched against each other.
                                if (EnumUtilities.HasFlag(tokenEntry.TokenType, MessageArchiveInfoTokenType.Secondary) != secondaryToken)
                                {
                                    continue;
                                }

                                if (dateTokenFilter != null)
                                {
                                    // In prefix mode, or when the entry is date based, only the
                                    // first 20 characters are compared ordinally. Otherwise the
                                    // whole date token must match exactly.
                                    if (compareDateTokenPrefix || EnumUtilities.HasFlag(tokenEntry.TokenType, MessageArchiveInfoTokenType.DateBased))
                                    {
                                        if (string.Compare(dateTokenFilter, 0, tokenEntry.DateTokenString, 0, 20, StringComparison.Ordinal) != 0)
                                        {
                                            continue;
                                        }
                                    }
                                    else if (dateTokenFilter != tokenEntry.DateTokenString)
                                    {
                                        continue;
                                    }
                                }

                                if (dateUtcFilter.HasValue)
                                {
                                    // Accepts only entries whose TokenDateUtc lies within 2000 ms
                                    // either side of dateUtcFilter. For example, a difference of
                                    // 1.5 seconds passes and a difference of 2.5 seconds is
                                    // skipped.
                                    if (Math.Abs((dateUtcFilter.Value - tokenEntry.TokenDateUtc).TotalMilliseconds) > 2000d)
                                    {
                                        continue;
                                    }
                                }

                                // For a date-based entry in prefix mode, the 20-character prefix
                                // match is not enough. Both tokens are also parsed and must lie
                                // within 2000 ms of each other.
                                if (dateTokenFilter != null && compareDateTokenPrefix && EnumUtilities.HasFlag(tokenEntry.TokenType, MessageArchiveInfoTokenType.DateBased))
                                {
                                    DateTime filterDate = DateTokenParser.Parse(dateTokenFilter);
                                    DateTime entryDate = DateTokenParser.Parse(tokenEntry.DateTokenString);
                                    if (Math.Abs((filterDate - entryDate).TotalMilliseconds) > 2000d)
                                    {
                                        continue;
                                    }
                                }

                                // An exact match returns at once, even if a partial match from
                                // another entry was recorded earlier.
                                if (tokenEntry.TokenString == messageIdTokenStringFilter)
                                {
                                    matchingTokenEntry = tokenEntry;
                                    return QuotaState.AlreadyExists;
                                }

                                // Partial matches count only in writable groups. A later partial
                                // match overwrites matchingTokenEntry, and scanning continues in
                                // case an exact match follows.
                                if (!fg.IsReadOnly)
                                {
                                    if (tokenEntry.TokenString == duplicateCheckTokenString
                                        || tokenEntry.TokenString.StartsWith(duplicateCheckTokenString + TokenUtilities.Separator, StringComparison.Ordinal))
                                    {
                                        matchingTokenEntry = tokenEntry;
                                        duplicateInOtherFilegroup = true;
                                    }
                                }
                            }
                        }
                    }
                }

                if (duplicateInOtherFilegroup)
                {
                    return QuotaState.AlreadyExistsInOtherFilegroup;
                }

                return QuotaState.DoesNotExist;
            }
        }

        public void SetMessageNote(int fileGroupId, long userMessageId, string note)
        {
            DebugLog.WriteDebug("SetMessageNote {0} {1} {2}", fileGroupId, userMessageId, note);

            using (xle.LockSync(false,
                             15000,
                             false,
                             false,
                             "SetMessageNote"))
            {
                // Requires a writable group, so a read-only group fails with AccessDenied. The
                // note is also written to the debug log exactly as given.
                GetWriteableFileGroup(fileGroupId).SetMessageNote(userMessageId, note);
            }
        }

        public void SetMessageFlagged(int fileGroupId, long userMessageId, bool flagged)
        {
            DebugLog.WriteDebug("SetMessageFlagged {0} {1} {2}", fileGroupId, userMessageId, flagged);

            using (xle.LockSync(false,
                             15000,
                             false,
                             false,
                             "SetMessageFlagged"))
            {
                // Same pattern as SetMessageNote: the group must not be read-only, and the hold on
                // xle has the first flag false.
                GetWriteableFileGroup(fileGroupId).SetMessageFlagged(userMessageId, flagged);
            }
        }

        public ImportResult[] ImportMessage(int? fileGroupId,
                                            Stream messageStream,
                                            ImportTarget[] targets,
                                            CheckType checkType,
                                            LicenseInfo license,
                                            DateTime? archiveDateUtc = null)
        {
            // A null license skips the check, while a non-null invalid license throws before xle
            // is taken.
            if (license != null && !license.IsValid)
            {
                throw new ServerLicenseException(ServerRes.RalviRio_InvalidLicense);
            }

            using (xle.LockSync(false,
                             15000,
                             false,
                             false,
                             "ImportMessage"))
            {
                FileGroup fileGroup;
                // An explicit fileGroupId must name a writable group. Without one, the first
                // current writable group found by GetFileGroupForImport receives the message.
                if (fileGroupId.HasValue)
                {
                    fileGroup = GetWriteableFileGroup(fileGroupId.Value);
                }
                else
                {
                    fileGroup = GetFileGroupForImport();
                }

                // The stream, targets and archive date are passed through unchanged; the results
                // come from the group's Import.
                return fileGroup.Import(messageStream, targets, archiveDateUtc);
            }
        }

        private IEnumerable<string> GetIndexCategory(string identifier)
        {
            if (identifier == null)
            {
                throw new ArgumentNullException("identifier");
            }

            // Categories come from Index_Category for the identifier lowercased with the invariant
            // culture. A null identifier throws ArgumentNullException before any query runs.
            List<string> category = new List<string>();

            using (InterlockedLock.Session session = this.xlf.BeginSession(false))
            {
                using (var uow = this.xlf.BeginUnitOfWork(session))
                {
                    uow.CommandText = "SELECT Category FROM Index_Category WHERE Identifier = @Identifier";
                    uow.Parameters.AddWithValue("@Identifier", identifier.ToLowerInvariant());

                    using (FbDataReader reader = uow.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            string categoryFromIdentifier = reader.GetString(0);

                            // List.Contains keeps the result free of duplicates while keeping the
                            // order in which categories were first seen.
                            if (!category.Contains(categoryFromIdentifier))
                            {
                                category.Add(categoryFromIdentifier);
                            }
                        }
                    }
                }

                session.Commit();
            }

            return category;
        }

        private IEnumerable<string> GetIndexCategoryAlsoEmail(string identifier, bool emailWordbreakingEnabled)
        {
            if (identifier == null)
            {
                throw new ArgumentNullException("identifier");
            }

            // Runs the same Index_Category query as GetIndexCategory, with the same lowercasing
            // and removal of duplicates.
            List<string> category = new List<string>();

            using (InterlockedLock.Session session = this.xlf.BeginSession(false))
            {
                using (var uow = this.xlf.BeginUnitOfWork(session))
                {
                    uow.CommandText = "SELECT Category FROM Index_Category WHERE Identifier = @Identifier";
                    uow.Parameters.AddWithValue("@Identifier", identifier.ToLowerInvariant());

                    using (FbDataReader reader = uow.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            string categoryFromIdentifier = reader.GetString(0);

                            if (!category.Contains(categoryFromIdentifier))
                            {
                                category.Add(categoryFromIdentifier);
                            }
                        }
                    }
                }

                session.Commit();
            }

            if (category.Count == 0 && emailWordbreakingEnabled && identifier.IndexOf('@') != -1)
            {
                return GetIndexCategory(identifier.Substring(identifier.IndexOf('@') + 1));
            }
            else
            {
                return category;
            }
        }

        public void SetIndexTimeout(string secondsToTimeOut)
        {
            using (xle.LockSync(false,
                             15000,
                             false,
                             false,
                             "SetIndexTimeout"))
            {
                // The seconds value stays a string here and is handed unparsed to each group that
                // qualifies.
                foreach (FileGroup fileGroup in this.xlh)
                {
                    //indexing time only applies to current filegroups
                    if (fileGroup.IsCurrent && !fileGroup.IsReadOnly)
                    {
                        fileGroup.SetTimeoutIndexingHasTakenTooLong(secondsToTimeOut);
                    }
                }
            }
        }

        public int[] GetFileGroupIDs()
        {
            using (xle.LockSync(false,
                             15000,
                             false,
                             false,
                             "GetFileGroupIDs"))
            {
                // IDs are returned in xlh order, not sorted. The array is a copy, so later changes
                // to xlh do not affect it.
                int[] fileGroupIDs = new int[xlh.Count];

                for (int i = 0; i < fileGroupIDs.Length; i++)
                {
                    fileGroupIDs[i] = xlh[i].FileGroupID;
                }

                return fileGroupIDs;
            }
        }

        public bool IsSearchIndexingCurrentlyRequired(MessageSearchCriteria criteria)
        {
            // True when any criterion forces Search onto the SearchInIndex path: folder origins,
            // an e-mail address, a deleted filter, or a deleted scope other than All. A query
            // string alone is not enough; it also needs an Include flag or a non-empty token
            // expression from SearchIndexLuceneOpV2. For example, a query string with every
            // Include flag false and no token expression gives false.
            return
                criteria.FolderOrigins != null
                ||
                criteria.EmailAddress != null
                ||
                criteria.IsDeleted.HasValue
                ||
                criteria.DeletedStatusQueryScope != MessageSearchCriteria.ScopeEnum.All
                ||
                (
                    criteria.QueryString != null &&
                    (
                        criteria.IncludeSubject
                        ||
                        criteria.IncludeBody
                        ||
                        criteria.IncludeContacts
                        ||
                        criteria.IncludeSmtpAddresses
                        ||
                        criteria.IncludeAttachments
                        ||
                        SearchIndexLuceneOpV2.TokenIndexOperationLuceneExpressionIsNonEmpty(criteria)
                   )
                );
        }

        public void Search(MessageSearchCriteria criteria, IndexUtil indexUtilParam, bool compareIndexedFieldVersions)
        {
            // Only None or EvaluatedUtc is accepted for either date range type, and any other
            // value throws before xle is taken. All selected groups then take the same path,
            // chosen once by IsSearchIndexingCurrentlyRequired.
            if
            (
                criteria.DateRangeType != MessageSearchCriteria.DateRangeEnum.None
                &&
                criteria.DateRangeType != MessageSearchCriteria.DateRangeEnum.EvaluatedUtc
            )
            {
                throw new ArgumentException(Constants.AssemblyFaultMessageArgumentInvalid);
            }

            if
            (
                criteria.DateRangeSentType != MessageSearchCriteria.DateRangeEnum.None
                &&
                criteria.DateRangeSentType != MessageSearchCriteria.DateRangeEnum.EvaluatedUtc
            )
            {
                throw new ArgumentException("Only EvaluatedUtc is implemented for Sent Date for SearchInIndex");
            }

            using (xle.LockSync(false,
                             15000,
                             false,
                             false,
                             "Search"))
            {
                FileGroup narrowFileGroup;
                FileGroup[] fileGroupsToSearch;

                if (criteria.FileGroupId != null)
                {
                    narrowFileGroup = xlh.Find(fg => fg.FileGroupID == criteria.FileGroupId);

                    // A FileGroupId that is not loaded makes the method return quietly with
                    // nothing searched, instead of throwing.
                    if (narrowFileGroup == null)
                    {
                        return;
                    }
                    fileGroupsToSearch = new FileGroup[1] { narrowFileGroup };
                }
                else
                {
                    // ToArray takes a copy, so the loops work on a fixed set of groups.
                    fileGroupsToSearch = xlh.ToArray();
                }

                if (IsSearchIndexingCurrentlyRequired(criteria))
                {
                    // On the index path, a sent-date range is refused with
                    // SearchViaIndexNeedsUpgrade when any selected group reports an incomplete
                    // index. Without a sent-date range, groups with incomplete indexes are still
                    // searched.
                    if (fileGroupsToSearch.Any(fg => fg.GetIndexCreationStatusFromSettings().IsIncompleteForFilegroup()) && criteria.DateRangeSentType != MessageSearchCriteria.DateRangeEnum.None)
                    {
                        throw new UserErrorException(ServerRes.RalviRio_SearchViaIndexNeedsUpgrade, ApiErrorCode.SearchViaIndexNeedsUpgrade);
                    }

                    int fileGroupCount = fileGroupsToSearch.Length;
                    for (int fgSearchItr = 0; fgSearchItr < fileGroupCount; fgSearchItr++)
                    {
                        FileGroup fileGroup = fileGroupsToSearch[fgSearchItr];
                        // Each group gets an equal slice of 0 to 100 by integer division. With 3
                        // groups the ranges are 0 to 33, 33 to 66 and 66 to 100, so the last slice
                        // always ends at 100.
                        int progressRangeMin = (fgSearchItr * 100) / fileGroupCount;
                        int progressRangeMax = ((fgSearchItr + 1) * 100) / fileGroupCount;
                        fileGroup.SearchInIndex(criteria, indexUtilParam, compareIndexedFieldVersions, progressRangeMin, progressRangeMax);

                    }
                }
                else
                {
                    // On the plain path, the date bounds are passed only when their type is
                    // EvaluatedUtc; with None they stay null.
                    DateTime? dateRangeMin = null;
                    DateTime? dateRangeMax = null;
                    if (criteria.DateRangeType == MessageSearchCriteria.DateRangeEnum.EvaluatedUtc)
                    {
                        dateRangeMin = criteria.MinDateUtc;
                        dateRangeMax = criteria.MaxDateUtc;
                    }

                    DateTime? sentDateRangeMin = null;
                    DateTime? sentDateRangeMax = null;
                    if (criteria.DateRangeSentType == MessageSearchCriteria.DateRangeEnum.EvaluatedUtc)
                    {
                        sentDateRangeMin = criteria.MinSentDateUtc;
                        sentDateRangeMax = criteria.MaxSentDateUtc;
                    }

                    int fileGroupCount = fileGroupsToSearch.Length;
                    for (int fgSearchItr = 0; fgSearchItr < fileGroupCount; fgSearchItr++)
                    {
                        // The plain path uses NoBodySearchCriteria, and every group receives the
                        // same MaxResults value.
                        fileGroupsToSearch[fgSearchItr].Search(
                                                               criteria.NoBodySearchCriteria,
                                                               criteria.MaxResults,
                                                               dateRangeMin,
                                                               dateRangeMax,
                                                               sentDateRangeMin,
                                                               sentDateRangeMax,
                                                               criteria.StoreRetentionPeriodDaysStart,
                                                               criteria.StoreRetentionPeriodDaysEnd,
                                                               indexUtilParam,
                                                               compareIndexedFieldVersions);
                    }
                }
            }
        }

        /// <summary>
        /// Performs a search according to the specified property string in all or one file group.
        /// </summary>
        /// <param name="fileGroupId">Numeric identifier for the file group that is searched.</param>
        /// <param name="propertyString">Search string.</param>
        /// <param name="isComplete">Value passed on as completeness flag of the result.</param>
        /// <returns>The list with the search results.</returns>
        public SearchResultList SearchByProperty(int? fileGroupId, string propertyString, bool isComplete)
        {
            using (xle.LockSync(false,
                             15000,
                             false,
                             false,
                             "Search"))
            {
                // the search result
                SearchResultList searchResultList = new SearchResultList();
                // The completeness flag is set on the list before any group adds to it, and it is
                // also passed to each group.
                searchResultList.IsComplete = isComplete;

                foreach (FileGroup fileGroup in xlh)
                {
                    // A null fileGroupId searches every group. An ID not in xlh searches none and
                    // returns an empty list, whereas the GetFileGroup callers throw.
                    if (!fileGroupId.HasValue || fileGroup.FileGroupID == fileGroupId.Value)
                    {
                        fileGroup.Search(propertyString, isComplete, searchResultList);
                    }
                }

                return searchResultList;
            }
        }

        /// <summary>
        /// Gets a list of actions for the specified <paramref name="propertyString"/> value.
        /// </summary>
        /// <param name="propertyString">Property string.</param>
        /// <returns>List of actions.</returns>
        public SearchActionsList GetSearchActions(string propertyString)
        {
            using (xle.LockSync(false,
                             15000,
                             false,
                             false,
                             "GetSearchActions"))
            {

                // Each group in xlh order is handed the same list to add its actions to.
                SearchActionsList actions = new SearchActionsList();

                foreach (FileGroup fileGroup in xlh)
                {
                    fileGroup.GetSearchActions(propertyString, actions);
                }

                return actions;
            }
        }

        public void GetMessageArchiveInfo(int fileGroupId,
                                          long userMessageId,
                                          bool getHasErrors,
                                          bool getFolders,
                                          out MessageArchiveInfo messageArchiveInfo,
                                          out RFC822Message hasErrorsRFC822message)
        {
            DebugLog.WriteDebug("GetMessageArchiveInfo {0} {1}", fileGroupId, userMessageId);
            using (xle.LockSync(false,
                             15000,
                             false,
                             false,
                             "GetMessageArchiveInfo"))
            {
                // getFolders chooses between GetMessageArchiveInfoRfc822MessageEnum.All and None.
                // An unknown fileGroupId throws ResourceNotFound before either out value is
                // assigned.
                GetFileGroup(fileGroupId)
                    .GetMessageArchiveInfo(userMessageId,
                                           getHasErrors,
                                           getFolders
                                               ? FileGroup.GetMessageArchiveInfoRfc822MessageEnum.All
                                               : FileGroup.GetMessageArchiveInfoRfc822MessageEnum.None,
                                           out messageArchiveInfo,
                                           out hasErrorsRFC822message);
            }
        }

        public MSMemoryStream StreamMessageBodyPart(int fileGroupId, long userMessageId, long contentPartKey)
        {
            using (xle.LockSync(false,
                             15000,
                             false,
                             false,
                             "StreamMessageBodyPart"))
            {
                // The hold on xle covers only creating the stream. The caller reads the returned
                // MSMemoryStream after the hold is released.
                return GetFileGroup(fileGroupId).StreamBodyPart(userMessageId, contentPartKey);
            }
        }

        public long StreamMessageBodyPartGetSize(int fileGroupId, long userMessageId, long contentPartKey)
        {
            using (xle.LockSync(false,
                             15000,
                             false,
                             false,
                             "StreamMessageBodyPartGetSize"))
            {
                // Gives the size of the same part that StreamMessageBodyPart returns, fetched
                // through the group's GetSizeOfBodyPart under its own hold.
                return GetFileGroup(fileGroupId).GetSizeOfBodyPart(userMessageId, contentPartKey);
            }
        }

        public MSMemoryStream StreamMessageRFC822(int fileGroupId, long userMessageId, long contentPartKey)
        {
            DebugLog.WriteDebug("StreamMessageRFC822 {0} {1} {2}", fileGroupId, userMessageId, contentPartKey);
            using (xle.LockSync(false,
                             15000,
                             false,
                             false,
                             "StreamMessageRFC822"))
            {
                return GetFileGroup(fileGroupId).StreamRFC822(userMessageId, contentPartKey);
            }
        }

        public string GetMessageIdTokenString(int fileGroupId, long userMessageId, out MessageArchiveInfoTokenType tokenType)
        {
            using (xle.LockSync(false,
                             15000,
                             false,
                             false,
                             "GetMessageIdTokenString"))
            {
                // The group fills tokenType together with the token string it returns.
                return GetFileGroup(fileGroupId).GetMessageIdTokenString(userMessageId, out tokenType);
            }
        }

        public MSMemoryStream StreamMessageStatus(int fileGroupId,
                                                  long userMessageId,
                                                  bool includeHeader,
                                                  bool statusIsInProgress)
        {
            DebugLog.WriteDebug("StreamMessageStatus {0} {1} {2} {3}", fileGroupId, userMessageId, includeHeader, statusIsInProgress);

            using (xle.LockSync(false,
                             15000,
                             false,
                             false,
                             "StreamMessageStatus"))
            {
                MessageArchiveInfo messageArchiveInfo;
                RFC822Message rfc822Message;
                // Loads the message with OnlyErrors, refuses one that has errors, and rewrites its
                // header. It then exports the message into a new MSMemoryStream, optionally adding
                // ArchiveStatus header lines built from the archive info.
                GetFileGroup(fileGroupId)
                    .GetMessageArchiveInfo(
                        userMessageId, true, FileGroup.GetMessageArchiveInfoRfc822MessageEnum.OnlyErrors,
                        out messageArchiveInfo, out rfc822Message);

                // The finally disposes rfc822Message on every path, including the HasErrors throw
                // and the normal return; only outputStream leaves the method.
                try
                {
                    if (rfc822Message.HasErrors())
                    {
                        throw new ServerException(ServerRes.RalviRio_RetrieveRFC822MsgHasErrors, ApiErrorCode.GenericInternalError);
                    }

                    // The header is rewritten with the negated statusIsInProgress flag and with
                    // MessageRevision cast to MessageArchiveInfoTokenType.
                    rfc822Message.HeaderString = RFC822HeaderUtilities.AddOrInsertHeader(
                        rfc822Message.HeaderString,
                        !statusIsInProgress,
                        (MessageArchiveInfoTokenType)messageArchiveInfo.MessageRevision);

                    string statusText;
                    if (includeHeader)
                    {
                        // FolderFullName is first encoded as UTF-7, which produces only ASCII
                        // bytes, so a non-ASCII folder name appears in the header as 7-bit text.
                        statusText = "X-RalviRio-ArchiveStatus: In Progress (as of " + Encoding.ASCII.GetString(Encoding.UTF7.GetBytes(messageArchiveInfo.FolderFullName)) + SpecialChars.CrLf;
                        statusText += "X-RalviRio-ArchiveStatus-Start-Date: " + messageArchiveInfo.IndexCreuTimestamp + SpecialChars.CrLf;
                        statusText += "X-RalviRio-ArchiveStatus-Server: " + messageArchiveInfo.ArchiveServerName + SpecialChars.CrLf;
                        // File size and message ID are formatted with
                        // Diverse.FormatIntegerWithCommas. The lines are joined with CrLf, and the
                        // last line has no trailing CrLf.
                        statusText += "X-RalviRio-ArchiveStatus-File: " + Diverse.FormatIntegerWithCommas(messageArchiveInfo.FileSize) + SpecialChars.CrLf;
                        statusText += "X-RalviRio-ArchiveStatus-Message-ID: " + Diverse.FormatIntegerWithCommas(messageArchiveInfo.UserMessageId) + SpecialChars.CrLf;
                        statusText += "X-RalviRio-ArchiveStatus-Revision: " + messageArchiveInfo.MessageRevision.ToString();
                    }
                    else
                    {
                        // When includeHeader is false, a null status text is passed to the
                        // exporter.
                        statusText = null;
                    }

                    MSMemoryStream outputStream = new MSMemoryStream();
                    RFC822Exporter exporter = new RFC822Exporter();
                    exporter.writeRFC822AsStream(outputStream, rfc822Message, true, statusText);
                    return outputStream;
                }
                finally
                {
                    Disposer.Dispose(ref rfc822Message);
                }

            }
        }


        public void SendMessage(string toAdress, string subject, string bodyText)
        {
            // Short form with no attachment. A null or blank toAdress sends to the configured
            // alert recipients.
            SendMessage(toAdress, subject, bodyText, null, null, attachmentStream: null);
        }

        public void SendMessageToAdminNotificationAddress(string message)
        {
            // Passes a null address, which the overload below turns into a send to every address
            // in the alert recipients setting.
            SendMessage(null, ServerRes.RalviRio_ErrorNotificationSubject, message);
        }

        public void SendMessage(string toAdress, string subject, string bodyText, string fileName, string mimeType, Stream attachmentStream)
        {
            MessageResource[] attachments = null;
            // An attachment is added only when the stream, file name and MIME type are all
            // non-null. If any one is null, the mail is sent without it.
            if (attachmentStream != null && fileName != null && mimeType != null)
            {
                attachments = new MessageResource[] { new MessageResource(attachmentStream, fileName, mimeType) };
            }

            // A toAdress that trims to null selects the recipient list from xlg instead of a
            // single address.
            if (StringUtilities.TrimIfNotNull(toAdress) == null)
            {
                SendMessage(subject, bodyText, null, attachments, null);
            }
            else
            {
                SendMessage(toAdress, subject, bodyText, null, attachments, null);
            }
        }

        private void SendMessage(string subject, string bodyText, string bodyHtml, MessageResource[] attachments, MessageResource[] linkedResources)
        {
            // Sends one separate message per address in PropKeyRsnAlertRecipients. A missing or
            // blank setting throws SmtpConfigurationInvalid.
            string propertyReceiversString = StringUtilities.TrimIfNotNull(xlg[Constants.PropKeyRsnAlertRecipients]);

            if (propertyReceiversString == null)
            {
                throw new ServerException(ServerRes.RalviRio_MsgSendIncomplete, ApiErrorCode.SmtpConfigurationInvalid);
            }

            // Every part of the comma-split list must pass RFC822Message.IsValidAddress before any
            // message is sent, so one bad address stops all mail.
            string[] toAdresses = StringUtilities.Split(propertyReceiversString, ',');

            foreach (string s in toAdresses)
            {
                if (!RFC822Message.IsValidAddress(s))
                {
                    throw new ServerException(ServerRes.RalviRio_MsgSendToNotAValidAddress(s), ApiErrorCode.SmtpConfigurationInvalid);
                }
            }

            // A failure on one recipient throws out of the loop. Recipients after it are not sent
            // to, while earlier ones already were.
            foreach (var toAdress in toAdresses)
            {
                SendMessage(toAdress, subject, bodyText, bodyHtml, attachments, linkedResources);
            }
        }

        public void SendMessage(string toAdresses, string subject, string bodyText, string bodyHtml, MessageResource[] attachments, MessageResource[] linkedResources)
        {
            try
            {
                // Builds one Rebex MailMessage for a single recipient and passes it to the
                // SendMessage overload that takes the SMTP settings. Every exception raised in the
                // try, including the validation ServerExceptions below, is logged and rethrown
                // wrapped in RalviRio_ErrorWhileSendingAlert.
                string smtpServer = xlg[Constants.PropKeySmtpServer];
                // A missing port setting falls back to DefaultPorts.SMTP as a string. The password
                // is read through GetDecryptedString rather than the plain indexer.
                string smtpServerPort = xlg[Constants.PropKeySmtpServerPort] ?? DefaultPorts.SMTP.ToString();
                string smtpServerEnc = xlg[Constants.PropKeySmtpServerEnc];
                string smtpPass = xlg.GetDecryptedString(Constants.PropKeySmtpPass);
                // Authentication is on only when the stored auth type equals
                // SmtpConstants.AuthTypeSmtpAuthPassword. Any other value, null included, means no
                // authentication.
                bool smtpAuth = xlg[Constants.PropKeySmtpAuth] == SmtpConstants.AuthTypeSmtpAuthPassword;
                string yourName = xlg[Constants.PropKeyRsnAlertExName];
                string alertEmailAddress = xlg[Constants.PropKeyRsnAlertEmailAddress];

                toAdresses = StringUtilities.TrimIfNotNull(toAdresses);

                // The server and the sender address are required; the encryption setting and the
                // display name may be null.
                if (smtpServer == null || alertEmailAddress == null)
                {
                    throw new ServerException(ServerRes.RalviRio_MsgSendIncomplete, ApiErrorCode.SmtpConfigurationInvalid);
                }
                if (toAdresses == null)
                {
                    throw new ServerException(ServerRes.RalviRio_MsgSendMissingToAddress, ApiErrorCode.BadRequest);
                }
                // A bad sender address is reported as SmtpConfigurationInvalid, while a bad
                // recipient is reported as BadRequest.
                if (!RFC822Message.IsValidAddress(alertEmailAddress))
                {
                    throw new ServerException(ServerRes.RalviRio_MsgSendToNotAValidAddress(alertEmailAddress), ApiErrorCode.SmtpConfigurationInvalid);
                }
                if (!RFC822Message.IsValidAddress(toAdresses))
                {
                    if (toAdresses != null)
                    {
                        throw new ServerException(ServerRes.RalviRio_MsgSendToNotAValidAddress(toAdresses), ApiErrorCode.BadRequest);
                    }
                    else
                    {
                        throw new ServerException(
                            ServerRes.RalviRio_MsgSendToNotAValidAddress(toAdresses),
                            ApiErrorCode.
                                SmtpConfigurationInvalid);
                    }
                }
                else
                {
                    MailMessage message = new MailMessage();
                    // The configured alert address and display name become the sender.
                    message.From.Add(new MailAddress(alertEmailAddress, yourName));
                    message.To.Add(new MailAddress(toAdresses));
                    message.Subject = subject;
                    // Blank HTML or text bodies are not set, so a message can carry either part
                    // alone or both.
                    if (!string.IsNullOrWhiteSpace(bodyHtml))
                    {
                        message.BodyHtml = bodyHtml;
                    }

                    if (!string.IsNullOrWhiteSpace(bodyText))
                    {
                        message.BodyText = bodyText;
                    }

                    if (linkedResources != null)
                    {
                        foreach (MessageResource linkedResource in linkedResources)
                        {
                            if (linkedResource != null)
                            {
                                LinkedResource resource1 = new LinkedResource(linkedResource.ContentStream, linkedResource.FileName, linkedResource.MimeType);
                                // Each linked resource gets a Content-ID built from its file name,
                                // so an HTML body can refer to it by that name. Null entries are
                                // skipped.
                                resource1.ContentId = new MessageId(linkedResource.FileName);
                                message.Resources.Add(resource1);
                            }
                        }
                    }

                    if (attachments != null)
                    {
                        foreach (MessageResource attachment in attachments)
                        {
                            if (attachment != null)
                            {
                                // Null attachment entries are skipped, and each stream is handed
                                // to the Rebex Attachment unchanged.
                                message.Attachments.Add(new Attachment(
                                    attachment.ContentStream,
                                    attachment.FileName,
                                    attachment.MimeType));
                            }
                        }
                    }

                    // The SendMessage overload that takes the MailMessage and the SMTP settings
                    // makes the connection and delivers the message.
                    SendMessage(message, smtpServer, smtpServerPort, smtpServerEnc, smtpPass, smtpAuth);
                }
            }
            catch (Exception ex)
            {
                DebugLog.WriteError("Exception: {0}", ex);
                throw new ServerException(ServerRes.RalviRio_ErrorWhileSendingAlert(ApiMessageException.ToErrorString(ex)), ex);
            }
        }
    }
}
