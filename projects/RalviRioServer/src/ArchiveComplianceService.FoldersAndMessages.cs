/*
 * Implements the host's dashboard, folder and message operations on top of a leased archive store
 * instance that GetStoreHandle provides. Most calls first check a coarse permission on the
 * AccessContext, then take a lease, check path-level permissions against that store, and call the
 * store inside the lease's using block. Long-running calls attach a progress terminal by Guid and
 * detach it in a finally block; the Terminal* methods let a client create, poll, cancel and close
 * such terminals. Folder statistics merge a per-user seed list with per-file-group disk totals,
 * and message delete and move also write audit events.
 */
using RalviRio.Common.Interfaces;
using RalviRio.Common.Types;
using RalviRio.Core;
using RalviRio.ServiceFoundation;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

internal sealed partial class ArchiveComplianceService : IDisposable, ISessionHost<AccessContext>, ServiceHost {
    #region Cloud / Dashboard

    /// <summary>
    /// Gathers live counters for the current server process; only system administrators may call
    /// it.
    /// </summary>
    ProcessStatistics ISessionHost<AccessContext>.CloudGetProcessLiveStatistics(AccessContext context) {
        context.Require(p => p.IsSysAdmin);

        // The Process object is disposed by the using block once the counters have been read.
        using (Process process = Process.GetCurrentProcess()) {
            // I/O counters come from a native query on the process handle, so they are read before
            // the handle is released.
            NativeErrorMode.IoCounters counters = NativeErrorMode.GetProcessIOCounters(process);

            return(new ProcessStatistics() {
                ProcessUniqueID = ProcessStatistics2.GetProcessUniqueID(),

                //
                // NOTE: The timestamp is in UTC milliseconds since 1970-01-01.

                Timestamp = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds,

                TotalProcessorMilliseconds = (long)process.TotalProcessorTime.TotalMilliseconds,
                TotalIOReadBytes = (long)counters.ReadTransferCount,
                TotalIOWriteBytes = (long)counters.WriteTransferCount,
                TotalIOOtherBytes = (long)counters.OtherTransferCount,
                TotalRemoteProcedureCalls = ProcessStatistics2.GetTotalRemoteProcedureCalls(),
                TotalMessagesArchived = ProcessStatistics2.GetTotalMessagesArchived(),
                TotalMessagesChecked = ProcessStatistics2.GetTotalMessagesChecked(),
                CurrentPrivateMemoryBytes = process.PrivateMemorySize64
            });
        }
    }

    /// <summary>
    /// Builds the dashboard message list from the store's lock-free status counters. If the weakly
    /// held store instance is no longer available, the status is returned with an empty message
    /// list, and the safe-mode warning is skipped as well.
    /// </summary>
    ServiceStatus ServiceHost.CloudGetServiceStatus() {
        ServiceStatus status = new ServiceStatus() { Messages = new MessageList2() };

        if(_lockFreeStoreInstance.TryGetTarget(out ArchiveFileGroupManager storeInstance)) {
            storeInstance.LockFreeGetServiceStatus(
                out int fileGroupOpenFailed,
                out int fileGroupUpgradeNeeded,
                out int fileGroupWriteProtected,
                out bool searchIndexRebuildNeeded
            );

            // The safe-mode warning is added only when the store instance is available, because it
            // sits inside the TryGetTarget branch.
            if(_safeMode) {
                status.Messages.Warning(SR.DashboardMsgSafeModeActive);
            }

            // A count of 1 uses the singular text; a count of 3 uses the formatted plural text
            // with 3 in it. Either way the Tag is the same resource name, so clients can match the
            // message without parsing its wording.
            if(fileGroupOpenFailed > 0) {
                var message = status.Messages.Error(
                    fileGroupOpenFailed > 1 ? SR.DashboardMsgFileGroupOpenFailed(fileGroupOpenFailed) : SR.DashboardMsgFileGroupOpenFailedSingular
                );
                message.Tag = nameof(SR.DashboardMsgFileGroupOpenFailed);
            }

            if(fileGroupUpgradeNeeded > 0) {
                var message = status.Messages.Warning(
                    fileGroupUpgradeNeeded > 1 ? SR.DashboardMsgFileGroupUpgradeNeeded(fileGroupUpgradeNeeded) : SR.DashboardMsgFileGroupUpgradeNeededSingular
                );
                message.Tag = nameof(SR.DashboardMsgFileGroupUpgradeNeeded);
            }

            if(searchIndexRebuildNeeded) {
                var message = status.Messages.Error(SR.DashboardMsgSearchIndexRebuildNeededUnspecific);
                // The tag here is a fixed string, while the text shown comes from the unspecific
                // resource.
                message.Tag = "DashboardMsgSearchIndexRebuildNeeded";
            }

            if(fileGroupWriteProtected > 0) {
                var message = status.Messages.Warning(
                    fileGroupWriteProtected > 1 ? SR.DashboardMsgFileGroupWriteProtected(fileGroupWriteProtected) : SR.DashboardMsgFileGroupWriteProtectedSingular
                );
                message.Tag = nameof(SR.DashboardMsgFileGroupWriteProtected);
            }
        }

        return(status);
    }

    #endregion

    #region StoreRefreshStatistics

    /// <summary>
    /// Asks the leased store to recompute its statistics; restricted to system administrators.
    /// </summary>
    void ISessionHost<AccessContext>.StoreRefreshStatistics(AccessContext context) {
        context.Require(p => p.IsSysAdmin);

        using(InstanceLease storeHandle = GetStoreHandle("StoreRefreshStatistics")) {
            storeHandle.Instance.RefreshStatistics();
        }
    }

    #endregion

    #region StoreMaintainFileSystemDatabases

    /// <summary>
    /// Runs file-system database maintenance on the store, streaming progress to the given
    /// terminal.
    /// </summary>
    void ISessionHost<AccessContext>.StoreMaintainFileSystemDatabases(AccessContext context, Guid terminalId) {
        context.Require(p => p.IsSysAdmin);

        ProgressReporter.Attach(terminalId);
        try {
            using(InstanceLease storeHandle = GetStoreHandle("StoreMaintainFileSystemDatabases")) {
                storeHandle.Instance.StoreMaintainFileSystemDatabases();
            }
        }
        finally {
            // Detach runs in finally, so the terminal is released even when the maintenance call
            // throws.
            ProgressReporter.Detach(succeeded: true);
        }
    }
    #endregion

    #region StoreGetFolderStatistics
    /// <summary>
    /// Returns one item per top-level archive folder. With withStatistics it adds up message count
    /// and size from disk; without it, it only lists the folders. Passing a gid limits the work to
    /// that one file group and needs system-admin rights on top of archive-admin rights.
    /// </summary>
    FolderStatistics ISessionHost<AccessContext>.StoreGetFolderStatistics(
        AccessContext context, Guid terminalID, bool withStatistics, int? gid) {

        context.Require(p => p.IsArchiveAdmin);

        if(gid.HasValue) {
            context.Require(p => p.IsSysAdmin);
        }

        ProgressReporter.Attach(terminalID);
        try {

            Dictionary<string, FolderStatItem> ret;
            int[] filegroupIds;

            using (InstanceLease storeHandle = GetStoreHandle("StoreGetFolderStatistics")) {

                // Seeds the result with one entry per user that is not a cloud archive admin,
                // keyed by user name and marked as having a matching user. ToDictionary throws if
                // two users share a name.
                ret = storeHandle.Instance.UserList(false).Where(u => !u.IsCloudArchiveAdmin).ToDictionary(u => u.UserName, u =>
                    new FolderStatItem() {
                    Folder = u.UserName,
                        HasCorrespondingUser = true
                });

                // The file group list is read while the lease is held; the statistics helpers then
                // take their own leases.
                filegroupIds = gid.HasValue ? new int[] { gid.Value } : storeHandle.Instance.MessageOpenFileGroupIDList();
            }

            if (withStatistics)
                UpdateWithStatistics(filegroupIds, ret);
            else
                UpdateWithoutStatistics(filegroupIds, ret);

            // Progress is forced to 100 here because the helpers report only per-group progress,
            // not the final value.
            ProgressReporter.SetPercentProgress(100);

            return new FolderStatistics(ret.Values);
        }
        finally {
            ProgressReporter.Detach(succeeded: true);
        }
    }

    /// <summary>
    /// For each file group it reports progress and checks for cancel and shutdown. It then reads
    /// that group's per-folder statistics and adds them into the entry for each folder's first path
    /// element. Archives that have no matching user are added with HasCorrespondingUser false.
    /// </summary>
    private void UpdateWithStatistics(int[] filegroupIds, Dictionary<string, FolderStatItem> archives) {

        for (var i = 0; i < filegroupIds.Length; i++) {

            ProgressReporter.SetPercentProgress(ProgressContext.Default.GetProgressPercentage(i, filegroupIds.Length));
            ProgressReporter.SafeToCancel();
            // Checked once per file group, so a shutdown stops the loop between groups, not in the
            // middle of one.
            CheckDisposeAnnounced();

            int fileGroupId = filegroupIds[i];

            Logger.Info("Retrieving folder statistics of archive store $...", fileGroupId);

            FolderStatistics diskStats;

            // A new lease is taken for each group, so no store lease is held while the results are
            // merged.
            using (var storeHandle = GetStoreHandle("UpdateWithStatistics")) { 
                diskStats = storeHandle.Instance.StoreGetFolderStatistics(fileGroupId);
            }

            ProgressReporter.SafeToCancel();

            // Ordinal sorting puts folders with the same first element next to each other, so the
            // cached cur entry can be reused without a dictionary lookup for each folder.
            diskStats.Sort((a, b) => string.Compare(a.Folder, b.Folder, StringComparison.Ordinal));

            FolderStatItem cur = null;
            foreach (FolderStatItem fs in diskStats) {
                // Only the first path element, the archive name, is used as the key; deeper
                // folders count toward their archive.
                string archiveName = FolderPath.ToPath(fs.Folder)[0];

                // Totals stay right even if entries for one archive are not adjacent, because a
                // lookup by name returns the same item. For example, two folders under one archive
                // with counts 3 and 5 add up to 8 on that single item.
                if ((cur == null) || (cur.Folder != archiveName)) {
                    if (!archives.TryGetValue(archiveName, out cur)) {
                        cur = new FolderStatItem {Folder = archiveName, HasCorrespondingUser = false};
                        archives[archiveName] = cur;
                    }
                }

                // Counts and sizes from every file group build up on the same item, so an archive
                // spread over several groups reports the combined total.
                cur.Count = cur.Count + fs.Count;
                cur.Size = cur.Size + fs.Size;
            }
        }
    }

    /// <summary>
    /// Adds only the first-level folder names that are not already in the dictionary; it never sets
    /// Count or Size, so new entries keep their default totals.
    /// </summary>
    private void UpdateWithoutStatistics(int[] filegroupIds, Dictionary<string, FolderStatItem> archives) {

        FolderTreeNode children;

        using (var storeHandle = GetStoreHandle("UpdateWithoutStatistics")) {
            children = storeHandle.Instance.GetFirstLevelFolders();
        }

        // Returns without changes when the root has no child folders or when they were not loaded.
        if(!children.HasChildFolders || !children.ChildFoldersAvailable)
            return;

        foreach (string entry in children.ChildFolders.Select(x => x.Name)) {

            // Existing entries, such as those seeded from users, are kept with their
            // HasCorrespondingUser value.
            if (archives.TryGetValue(entry, out var cur))
                continue;

            cur = new FolderStatItem {Folder = entry, HasCorrespondingUser = false};
            archives[entry] = cur;
        }
    }
    #endregion



    /// <summary>
    /// Compacts the store in three steps: the whole store, then file group 1, then a statistics
    /// refresh. It is only allowed on the Home product type and checks for cancel between steps.
    /// </summary>
    void ISessionHost<AccessContext>.HomeCompact(AccessContext context, Guid terminalId) {
        if(_host.ProductType != ProductType.Home) {
            throw new InvalidOperationException("The HomeCompact method is only available in RalviRio Home.");
        }

        ProgressReporter.Attach(terminalId);

        try {
            using(InstanceLease storeHandle = GetStoreHandle("HomeCompact")) {
                // The cancel checks come between the compaction steps, so a cancel stops the work
                // at a step boundary.
                ProgressReporter.SafeToCancel();

                storeHandle.Instance.Compact();

                ProgressReporter.SafeToCancel();


                // The second argument is passed as false; its meaning depends on FileGroupCompact.
                storeHandle.Instance.FileGroupCompact(1, false);

                ProgressReporter.SafeToCancel();

                storeHandle.Instance.RefreshStatistics();
            }
        }
        finally {
            ProgressReporter.Detach(succeeded: true);
        }
    }

    /// <summary>
    /// The Terminal methods below pass straight through to ProgressReporter, keyed by terminal
    /// Guid, and do not check any permission.
    /// </summary>
    void ISessionHost<AccessContext>.TerminalCancelAsync(AccessContext context, Guid terminalId) {
        ProgressReporter.CancelAsync(terminalId);
    }

    void ISessionHost<AccessContext>.TerminalClose(AccessContext context, Guid terminalId) {
        ProgressReporter.Close(terminalId);
    }

    /// <summary>
    /// Returns the new terminal's Guid, which the client passes to later long-running calls and to
    /// TerminalReadMessages.
    /// </summary>
    Guid ISessionHost<AccessContext>.TerminalCreate(AccessContext context) {
        return(ProgressReporter.Create());
    }

    /// <summary>
    /// Reads queued messages, waiting up to waitMilliseconds for them; clear is passed on to
    /// ProgressReporter.
    /// </summary>
    TerminalMessage[] ISessionHost<AccessContext>.TerminalReadMessages(AccessContext context, Guid terminalId, int waitMilliseconds, bool clear) {
        return(ProgressReporter.ReadMessages(terminalId, waitMilliseconds, clear));
    }

    /// <summary>
    /// Test routine that writes 25 lines, about 400 ms apart, for roughly 10 seconds in total,
    /// updating progress and checking for cancel before each line.
    /// </summary>
    void ISessionHost<AccessContext>.TerminalTest(AccessContext context, Guid terminalId) {
        ProgressReporter.Attach(terminalId);

        try {
            for(int i = 1; i <= 25; i++) {
                ProgressReporter.SafeToCancel();
                ProgressReporter.SetPercentProgress(ProgressContext.Default.GetProgressPercentage(i, 25));
                ProgressReporter.WriteLine("Line " + i.ToString());

                System.Threading.Thread.Sleep(400);
            }
        }
        finally {
            ProgressReporter.Detach(succeeded: true);
        }
    }

    /// <summary>
    /// Deletes a folder after checking that the caller may delete messages. ignoreNonEmptyFolders
    /// maps to SkipNonEmptyFolders; otherwise no options are passed.
    /// </summary>
    void ISessionHost<AccessContext>.FolderDelete(AccessContext context, string folder, bool ignoreNonEmptyFolders) {
        ArgumentValidator.Folder(folder, "folder");

        context.Require(p => p.CanDeleteMessages);

        using (InstanceLease storeHandle = GetStoreHandle("FolderDelete")) {

            // The path permission is checked inside the lease because HavePermissionForArchivePath
            // needs the store instance; for a null folder, archive-admin rights are required
            // instead.
            context.Require(folder == null ? (Predicate<IAccessControl>)(p => p.IsArchiveAdmin) :
                p => p.HavePermissionForArchivePath(storeHandle.Instance, folder));

            storeHandle.Instance.FolderDelete(folder, ignoreNonEmptyFolders ? FolderDeleteOptions.SkipNonEmptyFolders : FolderDeleteOptions.None);
        }
    }

    /// <summary>
    /// Deletes only empty folders under the given folder; a null folder is accepted, and the call
    /// needs archive-admin rights.
    /// </summary>
    void ISessionHost<AccessContext>.FolderDeleteEmpty(AccessContext context, string folder) {
        ArgumentValidator.FolderOrNull(folder, "folder");

        context.Require(p => p.IsArchiveAdmin);

        using (var storeHandle = GetStoreHandle("FolderDeleteEmpty")) {
            storeHandle.Instance.FolderDelete(folder, FolderDeleteOptions.SkipNonEmptyFolders);
        }
    }

    /// <summary>
    /// Creating a folder needs general archive access and then permission for the target path,
    /// which is checked against the leased store.
    /// </summary>
    void ISessionHost<AccessContext>.FolderCreate(AccessContext context, string folder) {
        ArgumentValidator.Folder(folder, "folder");

        context.Require(p => p.HasArchiveAccess);

        using (InstanceLease storeHandle = GetStoreHandle("FolderCreate")) {

            context.Require(p => p.HavePermissionForArchivePath(storeHandle.Instance, folder));

            storeHandle.Instance.FolderCreate(folder);
        }
    }

    /// <summary>
    /// Returns the child folder tree for the session user. For a non-null folder the caller needs
    /// path permission. For the root, an admin whose preview is blocked can, with
    /// dontFilterFirstLevel, see the first level unfiltered: maxLevels is lowered to 1 and
    /// filtering is turned off, so no deeper levels come back.
    /// </summary>
    RalviRio.Common.Types.FolderTreeNode ISessionHost<AccessContext>.FolderGetChildFoldersGeneral(
        AccessContext context, string folder, int maxLevels, bool filterIfAdminPreviewBlocked, bool dontFilterFirstLevel) {

        ArgumentValidator.FolderOrNull(folder, "folder");

        context.Require(p => p.HasArchiveAccess);

        using (InstanceLease storeHandle = GetStoreHandle("FolderGetChildFoldersGeneral")) {

            if(folder != null) {
                context.Require(p => p.HavePermissionForArchivePath(storeHandle.Instance, folder));
            } else {
                // All four conditions must hold; in any other case the caller's maxLevels and
                // filter flag pass through unchanged.
                if (context.Session.UserIsAdmin && filterIfAdminPreviewBlocked && EffectiveIsAdminPreviewBlocked(context) && dontFilterFirstLevel) {
                    maxLevels = 1;
                    filterIfAdminPreviewBlocked = false;
                }
            }

            return storeHandle.Instance.FolderGetChildFolders(context.Session.UserName, folder, maxLevels, filterIfAdminPreviewBlocked);
        }
    }

    /// <summary>
    /// Same as the general variant with dontFilterFirstLevel false, so the root listing is never
    /// widened for admins.
    /// </summary>
    RalviRio.Common.Types.FolderTreeNode ISessionHost<AccessContext>.FolderGetChildFolders(AccessContext context, string folder, int maxLevels, bool filterIfAdminPreviewBlocked) {
        return ((ISessionHost<AccessContext>)this).FolderGetChildFoldersGeneral(context, folder, maxLevels, filterIfAdminPreviewBlocked, false);
    }

    /// <summary>
    /// Checks that the folder exists, after checking path permission; a caller without permission
    /// gets the Require failure, not false.
    /// </summary>
    bool ISessionHost<AccessContext>.FolderExists(AccessContext context, string folder) {
        ArgumentValidator.Folder(folder, "folder");

        context.Require(p => p.HasArchiveAccess);

        using (InstanceLease storeHandle = GetStoreHandle("FolderExists")) {

            context.Require(p => p.HavePermissionForArchivePath(storeHandle.Instance, folder));

            return storeHandle.Instance.FolderExists(folder);
        }
    }


    /// <summary>
    /// Returns flags that describe what a rename from sourceArchive to targetArchive would affect:
    /// an existing target, retention policies, and folder permissions of non-admin users. Each flag
    /// is OR-ed in separately, so several can be set at once.
    /// </summary>
    RenameWarning ISessionHost<AccessContext>.ArchiveGetRenameWarnings(AccessContext context, string sourceArchive, string targetArchive) {
        ArgumentValidator.Folder(sourceArchive, nameof(sourceArchive));
        ArgumentValidator.Folder(targetArchive, nameof(targetArchive));

        context.Require(p => p.IsArchiveAdmin);

        var result = RenameWarning.None;

        using (InstanceLease storeHandle = GetStoreHandle("ArchiveGetRenameWarnings")) {

            if (storeHandle.Instance.FolderExists(targetArchive))
                result = RenameWarning.TargetArchiveExists;

            var retentionPolicies = storeHandle.Instance.RetentionPoliciesRead();

            // Each policy's included and excluded archive lists are checked. For example, source
            // in one policy's included list and target in another's excluded list sets both
            // retention flags.
            foreach (var retentionPolicy in retentionPolicies) {

                // Policies with no search criteria cannot name archives, so they are skipped.
                if (retentionPolicy.SearchCriteria == null)
                    continue;

                if (CollectionHelper.Anything(retentionPolicy.SearchCriteria.IncludedArchives)) {
                    if (retentionPolicy.SearchCriteria.IncludedArchives.Contains(sourceArchive))
                        result |= RenameWarning.SourceArchiveUsedInRetentionPolicy;

                    if (retentionPolicy.SearchCriteria.IncludedArchives.Contains(targetArchive))
                        result |= RenameWarning.TargetArchiveUsedInRetentionPolicy;
                }

                if (CollectionHelper.Anything(retentionPolicy.SearchCriteria.ExcludedArchives)) {
                    if (retentionPolicy.SearchCriteria.ExcludedArchives.Contains(sourceArchive))
                        result |= RenameWarning.SourceArchiveUsedInRetentionPolicy;

                    if (retentionPolicy.SearchCriteria.ExcludedArchives.Contains(targetArchive))
                        result |= RenameWarning.TargetArchiveUsedInRetentionPolicy;
                }

                // Once both retention flags are set, the remaining policies cannot add anything,
                // so the loop stops early.
                if (result.HasFlag(RenameWarning.SourceArchiveUsedInRetentionPolicy) &&
                    result.HasFlag(RenameWarning.TargetArchiveUsedInRetentionPolicy))
                    break;
            }

            // Admins are skipped in the loop below because only the folder access lists of other
            // users are checked.
            var users = storeHandle.Instance.UserList(filterStandardUsers: true);

            foreach (var user in users) {
                if (user.IsAdmin)
                    continue;

                foreach (var folderAccess in user.FolderAccessList) {

                    if (folderAccess.Key == sourceArchive)
                        result |= RenameWarning.SourceArchiveUsedInFolderPermission;

                    if (folderAccess.Key == targetArchive)
                        result |= RenameWarning.TargetArchiveUsedInFolderPermission;
                }

                // The user loop stops early in the same way once both permission flags are set.
                if (result.HasFlag(RenameWarning.SourceArchiveUsedInFolderPermission) &&
                    result.HasFlag(RenameWarning.TargetArchiveUsedInFolderPermission))
                    break;
            }
        }

        return (result);
    }

    /// <summary>
    /// Moves a folder. The destination may not be a cloud special user. Both paths need permission,
    /// both with and without lookIntoArchives, and moving between different archives also needs
    /// archive-admin rights. An audit event is written only after the move returns without an
    /// exception.
    /// </summary>
    void ISessionHost<AccessContext>.FolderMove(AccessContext context, Guid terminalID, string fromFolder, string toFolder) {
        ArgumentValidator.Folder(fromFolder, "fromFolder");
        ArgumentValidator.Folder(toFolder, "toFolder");

        if (IsCloudSpecialUser(toFolder))
            throw new UserErrorException(SR.FolderMoveDestInvalid);

        context.Require(p => p.HasArchiveAccess);

        // When both paths are equal, the terminal is still attached and marked 100 percent
        // complete, so a client polling it sees the call finish; the store is not touched.
        if (FolderPath.PathesAreEqual(FolderPath.ToPath(fromFolder), FolderPath.ToPath(toFolder))) {
            ProgressReporter.Attach(terminalID);
            ProgressReporter.SetPercentProgress(100);
            ProgressReporter.Detach(succeeded: true);

            return;
        }

        using (var storeHandle = GetStoreHandle("FolderMove")) {

            context.Require(p => p.HavePermissionForArchivePath(storeHandle.Instance, fromFolder) &&
                                 p.HavePermissionForArchivePath(storeHandle.Instance, toFolder));

            // FoldersInSameArchive decides whether the move crosses archives, and only that case
            // needs the extra admin check.
            if(!FolderPath.FoldersInSameArchive(fromFolder, toFolder)) {
                context.Require(p => p.IsArchiveAdmin);
            }

            context.Require(p => p.HavePermissionForArchivePath(storeHandle.Instance, fromFolder, lookIntoArchives: false) &&
                                 p.HavePermissionForArchivePath(storeHandle.Instance, toFolder, lookIntoArchives: false));


            // The terminal is attached only after all checks pass, so a failed check never leaves
            // a terminal attached.
            ProgressReporter.Attach(terminalID);

            try {
                storeHandle.Instance.FolderMove(fromFolder, toFolder);
            }
            finally {
                ProgressReporter.Detach(succeeded: true);
            }

            if(AuditEnabled(context, AuditEventType.FolderMove)) {
                AuditSuccess(context, AuditEventType.FolderMove,
                    "FolderFrom", fromFolder, "FolderTo", toFolder);
            }
        }
    }

    /// <summary>
    /// Deletes one message after several checks in order: delete right, path permission on the
    /// message's current folder, no global legal hold, no retention-policy state errors, and
    /// finally a per-message retention check.
    /// </summary>
    void ISessionHost<AccessContext>.MessageDelete(AccessContext context, int gid, long mid, string reason) {
        context.Require(p => p.CanDeleteMessages);

        using (InstanceLease storeHandle = GetStoreHandle("MessageDelete")) {

            context.Require(p => p.HavePermissionForArchivePath(storeHandle.Instance, storeHandle.Instance.MessageGetFolder(gid, mid)));


            // Makes sure _complianceConfigCache is loaded before its legal-hold and policy fields
            // are read.
            ComplianceConfigCacheNeeded();

            if (_complianceConfigCache.GlobalLegalHoldEnabled)
                throw new UserErrorException(SR.DeleteErrorGlobalLegalHoldEnabled, ApiErrorCode.AccessDenied);

            var violatedPolicies = RetentionPolicyErrors.None;

            if (_complianceConfigCache.RetentionPolicies != null && _complianceConfigCache.RetentionPolicies.Count > 0) {
                // The assignment inside the condition keeps the error flags so the message can
                // explain which policy problems blocked the delete.
                if ((violatedPolicies = GetRetentionPolicyErrors(_complianceConfigCache.RetentionPolicies, true)) != 0) {
                    throw new UserErrorException(
                        $"{SR.DeleteErrorCommon} {BuildRetentionPolicyErrorMessage(context, violatedPolicies)}",
                 ApiErrorCode.InvalidArchiveStateForProcessingRetentionPolicies);
                }
            }
            RetentionPolicy retentionPolicy = null;

            // With no policies the delete goes ahead and retentionPolicy stays null, which is
            // audited as "none". Otherwise a deep copy of the cached policies is given to the
            // store, so the cached list is not passed in directly.
            if (_complianceConfigCache.RetentionPolicies == null || _complianceConfigCache.RetentionPolicies.Count == 0 || storeHandle.Instance.RetentionPoliciesCanDeleteMessage(_complianceConfigCache.RetentionPolicies.DeepCopy(), gid, mid, out retentionPolicy)) {
                UncheckedAuditedMessageDelete(storeHandle, context, gid, mid, reason, retentionPolicy, false);
            } else {
                throw new UserErrorException(SR.DeleteErrorRetentionPolicySet, ApiErrorCode.AccessDenied);
            }
        }
    }

    /// <summary>
    /// Reads folder, Message-ID, dates and subject for the audit record before deleting the
    /// message, while it can still be retrieved. It then deletes the message and writes a
    /// MessageDelete or RetentionPoliciesMessageDelete event. It performs no permission or policy
    /// checks of its own; callers do those first.
    /// </summary>
    private void UncheckedAuditedMessageDelete(InstanceLease storeHandle, AccessContext context, int gid, long mid, string reason, RetentionPolicy retentionPolicy, bool deleteByRetentionPoliciesProcessing) {

        string folder, internetMessageID, messageDate, messageArcDate, messageSubject;

        try {
            RalviRio.Common.Types.MessageArchiveInfo mi;
            EmailValidator xmp;

            // Only the MIME headers are needed, so the entity is loaded without body data.
            storeHandle.Instance.MessageRetrieve(gid, mid, includeMimeEntity: true, includeMimeEntityBodyData: false, archiveInfo: out mi, mimeEntity: out xmp);

            try {
                folder = mi.Folder;
                internetMessageID = xmp.GetRawFieldValue("Message-ID");
                messageDate = DateTimeSerializer.FormatInvariant(mi.DateUtc) + " UTC";
                messageArcDate = DateTimeSerializer.FormatInvariant(mi.ArcDateUtc) + " UTC";
                messageSubject = xmp.Subject;
            }
            finally {
                // The MIME entity is disposed in finally, even if reading a field throws.
                DisposeHelper.DisposeAndNull(ref xmp);
            }
        }
        catch(Exception ex) {
            // If the audit data cannot be collected, each field is set to "?" and the delete still
            // goes ahead.
            Logger.Exception("MessageDelete:CollectAuditInfo", ex);

            folder = "?";
            internetMessageID = "?";
            messageDate = "?";
            messageArcDate = "?";
            messageSubject = "?";
        }

        storeHandle.Instance.MessageDelete(gid, mid);

        var ev = deleteByRetentionPoliciesProcessing ? AuditEventType.RetentionPoliciesMessageDelete : AuditEventType.MessageDelete;
        if (AuditEnabled(context, ev)) {
            AuditSuccess(context, ev, storeHandle,
                "FileGroupID", gid, "MessageID", mid, "Folder", folder, "InternetMessageID", internetMessageID, "MessageDate", messageDate, "MessageArchiveDate", messageArcDate, "MessageSubject", messageSubject, "Reason", reason, "RetentionPolicy", retentionPolicy != null ? retentionPolicy.Name : "none");
        }
    }

    /// <summary>
    /// Asks the store what a client must do with a message that is identified by folder, Message-ID
    /// and header hash. With autoMove, a Move result is carried out right away and reported as
    /// MoveDone. The out values come from the store's match, or are all null when there is none.
    /// </summary>
    RequiredAction ISessionHost<AccessContext>.MessageGetRequiredAction(
        AccessContext context,
        string folder, string messageID, string headerHash, bool headerHashContainsMapiClientSubmitTime, DateTime? date, bool sent, bool autoMove,
        int? gidHint, long? midHint,
        out DateTime? arcDate, out int? gid, out long? mid) {

        ArgumentValidator.Folder(folder, "folder");
        ArgumentValidator.MessageID(messageID, "messageID");
        ArgumentValidator.HeaderHashOrNull(headerHash, "headerHash");

        context.Require(p => p.CanArchiveMessages);

        using (var storeHandle = GetStoreHandle("MessageGetRequiredAction")) {

            context.Require(p => p.HavePermissionForArchivePath(storeHandle.Instance, folder));

            MessageInfo smi;

            var ret = storeHandle.Instance.MessageGetRequiredAction(folder, messageID, headerHash, headerHashContainsMapiClientSubmitTime, date, sent, gidHint, midHint, out smi);

            // The move also needs permission on the folder where the message currently sits, which
            // is known only after the lookup.
            if (autoMove && ret == RequiredAction.Move) {
                context.Require(p => p.HavePermissionForArchivePath(storeHandle.Instance, folder) && p.HavePermissionForArchivePath(storeHandle.Instance, smi.Folder));

                storeHandle.Instance.MessageMove(smi.Gid, smi.Mid, folder);
                ret = RequiredAction.MoveDone;
            }

            if (smi != null) {
                arcDate = smi.ArcDate;
                gid = smi.Gid;
                mid = smi.Mid;
            } else {
                arcDate = null;
                gid = null;
                mid = null;
            }

            // Counted as one checked message on every successful call, whether or not a move took
            // place.
            ProcessStatistics2.IncrementMessagesChecked(1);

            return (ret);
        }
    }

    /// <summary>
    /// Moves one message. The caller needs permission on both the source and destination folders,
    /// plus archive-admin rights when the two folders are in different archives.
    /// </summary>
    void ISessionHost<AccessContext>.MessageMove(AccessContext context, int gid, long mid, string folder) {
        ArgumentValidator.Folder(folder, "folder");

        context.Require(p => p.HasArchiveAccess);

        string sourceFolder;

        using (var storeHandle = GetStoreHandle("MessageMove")) {

            // The source folder is read from the store so that permission is checked on the
            // message's real location, not on a value supplied by the client.
            sourceFolder = storeHandle.Instance.MessageGetFolder(gid, mid);

            context.Require(p => p.HavePermissionForArchivePath(storeHandle.Instance, sourceFolder));

            if(!FolderPath.FoldersInSameArchive(folder, sourceFolder)) {
                context.Require(p => p.IsArchiveAdmin);
            }


            context.Require(p => p.HavePermissionForArchivePath(storeHandle.Instance, folder));

            // A path with one element or none is an archive root, so messages cannot be placed
            // directly in an archive root.
            if (FolderPath.ToPath(folder).Length <= 1)
                throw new UserErrorException(SR.MessageMoveDestNotWritable, ApiErrorCode.BadRequest);

            storeHandle.Instance.MessageMove(gid, mid, folder);
        }

        // The audit is written after the lease is released and only if the move did not throw.
        if (AuditEnabled(context, AuditEventType.MessageMove)) {
            AuditSuccess(context, AuditEventType.MessageMove, "FileGroupID", gid, "MessageID", mid, "FolderFrom", sourceFolder, "FolderTo", folder);
        }
    }

    /// <summary>
    /// Sets the sent flag of one message; requires archive-admin rights and checks no folder
    /// permission.
    /// </summary>
    void ISessionHost<AccessContext>.MessageSetSent(AccessContext context, int gid, long mid, bool sent) {

        context.Require(p => p.IsArchiveAdmin);

        using (var storeHandle = GetStoreHandle("MessageSetSent")) {
            storeHandle.Instance.MessageSetSent(gid, mid, sent);
        }
    }

    /// <summary>
    /// Stores one MIME stream into the folders named by the jobs. Arguments are validated in full
    /// first, then the archive right, per-job path permission and normalized ID and hash are
    /// checked, and only then is the store called once for all jobs.
    /// </summary>
    ArchivedMessageResult[] ISessionHost<AccessContext>.MessageArchive(AccessContext context, MSMemoryStream mimeStream, ArchiveJob[] jobs, DateTime? arcDateUtc) {

        if (mimeStream == null)
            throw new ArgumentNullException(nameof(mimeStream));

        if (jobs == null)
            throw new ArgumentNullException(nameof(jobs));

        // An empty jobs array is rejected, so every archive call writes to at least one folder.
        if (jobs.Length == 0)
            throw new ArgumentOutOfRangeException(nameof(jobs));

        foreach (var item in jobs) {
            ArgumentValidator.Folder(item.Folder, "jobs[].Folder");
            ArgumentValidator.MessageID(item.MessageID, "jobs[].MessageID");
            ArgumentValidator.HeaderHash(item.HeaderHash, "jobs[].HeaderHash");
        }

        context.Require(p => p.CanArchiveMessages);

        using (var storeHandle = GetStoreHandle("MessageArchive")) {

            foreach (var item in jobs) {
                context.Require(p => p.HavePermissionForArchivePath(storeHandle.Instance, item.Folder));

                // Message ID and header hash must already be in normalized form; this checks them
                // but does not change them.
                PasswordHasher.RequireMessageIDNormalized(item.MessageID);
                PasswordHasher.RequireHeaderHashNormalized(item.HeaderHash);
            }


            var ret = storeHandle.Instance.MessageArchive(null, mimeStream, jobs, LicenseInfo, arcDateUtc);

            // The archived counter goes up by the number of results the store returns, not by the
            // number of jobs.
            ProcessStatistics2.IncrementMessagesArchived(ret.Length);

            return (ret);
        }
    }

    /// <summary>
    /// Tells the store that archiving into a folder is finished; a null folder means all folders
    /// and needs archive-admin rights.
    /// </summary>
    void ISessionHost<AccessContext>.MessageArchiveFinished(AccessContext context, string folder) {
        ArgumentValidator.FolderOrNull(folder, "folder");

        context.Require(p => p.HasArchiveAccess);

        using (InstanceLease storeHandle = GetStoreHandle("MessageArchiveFinished")) {

            if (folder == null) {
                context.Require(p => p.IsArchiveAdmin);
            } else {
                context.Require(p => p.HavePermissionForArchivePath(storeHandle.Instance, folder));
            }

            storeHandle.Instance.MessageArchiveFinished(folder);
        }
    }
}
