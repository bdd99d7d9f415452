/*
 * Provides the administrative entry points of the archive service for file groups (archive
 * stores), their indexes and the user database. Most methods first validate their arguments, then
 * check the caller's role with context.Require, lease a store instance through GetStoreHandle
 * inside a using block and delegate to it, and finally write an audit record when AuditEnabled
 * allows it. Long-running commands attach ProgressReporter to the caller's terminal ID and detach
 * it in a finally block, so progress lines, percentages and cancellation points belong to that
 * terminal. FileGroupMerge and FileGroupTransfer copy messages one by one between stores, fetching
 * MIME streams and re-archiving them with their original metadata. UserAdd and UserDelete bump the
 * shared UserDatabaseVersion counter after changing the user database.
 */
using RalviRio.Common.Interfaces;
using RalviRio.Common.Types;
using RalviRio.ServiceFoundation;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

/// <summary>
/// Implements the ISessionHost interface to provide methods for administering the archive store
/// and user database.
/// </summary>

internal sealed partial class ArchiveComplianceService : IDisposable, ISessionHost<AccessContext>, ServiceHost
{
    #region File groups

    // sysadmin

    FileGroupProperties ISessionHost<AccessContext>.FileGroupMaybeFixStandardStore(AccessContext context, FileGroupProperties properties)
    {
        // The caller's own object is adjusted in place by MaybeFixStandardStore and returned as
        // the result; no store lease is taken.
        if (properties == null)
            throw new ArgumentNullException("properties");
        properties.MaybeFixStandardStore();
        return properties;
    }

    // sysadmin

    void ISessionHost<AccessContext>.FileGroupCreate(AccessContext context, FileGroupProperties properties)
    {
        if (properties == null)
            throw new ArgumentNullException("properties");

        // The null check runs before the role check, so a null argument raises
        // ArgumentNullException whatever the caller's role.
        context.Require(p => p.IsSysAdmin);

        // The lease is disposed before auditing, so the audit runs only after the store call has
        // returned; if it throws, nothing is audited.
        using (InstanceLease store = GetStoreHandle("FileGroupCreate"))
            store.Instance.FileGroupCreate(properties);

        // AuditEnabled is checked first so the name/value list is only built when the event will
        // actually be recorded.
        if (AuditEnabled(context, AuditEventType.FileGroupCreate))
        {
            List<Object> propsAndValues = new List<Object>();
            // AuditSuccess takes alternating name and value arguments, as the other calls show
            // ("FileGroupID", gid), so the helper appends such pairs to one flat list.
            FileGroupPropertiesToAuditPropsAndValues(properties, propsAndValues);
            AuditSuccess(context, AuditEventType.FileGroupCreate, propsAndValues.ToArray());
        }
    }

    // sysadmin

    void ISessionHost<AccessContext>.FileGroupDetach(AccessContext context, int gid)
    {
        // Only the group ID is needed; no properties are read before detaching, so the audit
        // records just the ID.
        context.Require(p => p.IsSysAdmin);

        using (InstanceLease store = GetStoreHandle("FileGroupDetach"))
            store.Instance.FileGroupDetach(gid);

        if (AuditEnabled(context, AuditEventType.FileGroupDetach))
            AuditSuccess(context, AuditEventType.FileGroupDetach, "FileGroupID", gid);
    }

    // sysadmin

    void ISessionHost<AccessContext>.FileGroupSynchronize(AccessContext context)
    {
        // Synchronize takes no arguments and writes no audit record.
        context.Require(p => p.IsSysAdmin);

        using (InstanceLease store = GetStoreHandle("FileGroupSynchronize"))
            store.Instance.FileGroupSynchronize();
    }

    // sysadmin

    FileGroupList ISessionHost<AccessContext>.FileGroupList(AccessContext context, bool includeSize)
    {
        context.Require(p => p.IsSysAdmin);

        // The return sits inside the using, so the lease is disposed after the list has been
        // obtained.
        using (InstanceLease store = GetStoreHandle("FileGroupList"))
            return store.Instance.FileGroupList(includeSize);
    }

    // sysadmin

    void ISessionHost<AccessContext>.FileGroupSetRequestedState(AccessContext context, int gid, FileGroupState value)
    {
        context.Require(p => p.IsSysAdmin);

        // Kept nullable so that "group not found" can be told apart from any real state value.
        FileGroupState? oldState;
        using (InstanceLease store = GetStoreHandle("FileGroupSetRequestedState"))
        {
            // The current state is read first, without sizes (false), so the audit can record old
            // and new values; the ?. yields null when no group has this ID, e.g. gid 7 absent
            // leads to an ArgumentException before anything changes.
            oldState = store.Instance.FileGroupList(false).Find(x => x.FileGroupID == gid)?.RequestedState;
            if (oldState == null)
                throw new ArgumentException(string.Format("File group with ID {0} not found.", gid), "gid");
            // Lookup and change use the same lease, so both calls go to the same store instance.
            store.Instance.FileGroupSetRequestedState(gid, value);
        }

        // oldState has a value here because the null case threw above.
        if (AuditEnabled(context, AuditEventType.FileGroupSetRequestedState))
            AuditSuccess(context, AuditEventType.FileGroupSetRequestedState, "FileGroupID", gid, "FileGroupRequestedStateOld", oldState.Value.ToString(), "FileGroupRequestedStateNew", value.ToString());
    }

    // sysadmin

    void ISessionHost<AccessContext>.FileGroupRename(AccessContext context, int gid, string name)
    {
        // The name is validated before the role check, so a malformed name fails the same way for
        // every caller.
        ArgumentValidator.String(name, "name");
        context.Require(p => p.IsSysAdmin);

        using (InstanceLease store = GetStoreHandle("FileGroupRename"))
            store.Instance.FileGroupRename(gid, name);

        if (AuditEnabled(context, AuditEventType.FileGroupRename))
            AuditSuccess(context, AuditEventType.FileGroupRename, "FileGroupID", gid, "FileGroupName", name);
    }

    // sysadmin

    void ISessionHost<AccessContext>.FileGroupSetProperties(AccessContext context, int gid, FileGroupProperties properties)
    {
        if (properties == null)
            throw new ArgumentNullException("properties");
        context.Require(p => p.IsSysAdmin);

        using (InstanceLease store = GetStoreHandle("FileGroupSetProperties"))
            store.Instance.FileGroupSetProperties(gid, properties);

        if (AuditEnabled(context, AuditEventType.FileGroupSetProperties))
        {
            // The FileGroupID pair is added first so it heads the audit record, followed by the
            // property pairs from the helper.
            List<Object> propsAndValues = new List<Object>();
            propsAndValues.Add("FileGroupID");
            propsAndValues.Add(gid);
            FileGroupPropertiesToAuditPropsAndValues(properties, propsAndValues);
            AuditSuccess(context, AuditEventType.FileGroupSetProperties, propsAndValues.ToArray());
        }
    }

    // sysadmin

    void ISessionHost<AccessContext>.FileGroupUpgrade(AccessContext context, Guid terminalID, int gid)
    {
        context.Require(p => p.IsSysAdmin);

        // ProgressReporter is tied to terminalID for the length of the upgrade; the finally
        // guarantees Detach even when the upgrade throws.
        ProgressReporter.Attach(terminalID);
        try
        {
            using (InstanceLease store = GetStoreHandle("FileGroupUpgrade"))
                store.Instance.FileGroupUpgrade(gid);
        }
        finally
        {
            ProgressReporter.Detach(true);
        }
    }

    // sysadmin

    void ISessionHost<AccessContext>.FileGroupVerify(AccessContext context, Guid terminalID, Int32? gid, bool includeIndexes)
    {
        context.Require(p => p.IsSysAdmin);

        // gid may be null and is passed straight to the store; FileGroupVerifyAll makes the same
        // store call with null.
        ProgressReporter.Attach(terminalID);
        try
        {
            using (InstanceLease store = GetStoreHandle("FileGroupVerify"))
                store.Instance.FileGroupVerify(gid, includeIndexes);
        }
        finally
        {
            ProgressReporter.Detach(true);
        }
    }

    // sysadmin

    void ISessionHost<AccessContext>.FileGroupVerifyAll(AccessContext context, Guid terminalID, bool includeIndexes)
    {
        context.Require(p => p.IsSysAdmin);

        // Same pattern as FileGroupVerify, with the group argument fixed to null.
        ProgressReporter.Attach(terminalID);
        try
        {
            using (InstanceLease store = GetStoreHandle("FileGroupVerifyAll"))
                store.Instance.FileGroupVerify(null, includeIndexes);
        }
        finally
        {
            ProgressReporter.Detach(true);
        }
    }

    // sysadmin

    void ISessionHost<AccessContext>.FileGroupMerge(AccessContext context, Guid terminalID, int gid, int sourceGid)
    {
        // Copies every message that exists in sourceGid but not in gid, folder by folder, and
        // keeps going past single failures.
        context.Require(p => p.IsSysAdmin);

        // Validate parameters

        ArgumentValidator.PositiveNonZeroInteger(gid, "gid");
        ArgumentValidator.PositiveNonZeroInteger(sourceGid, "sourceGid");
        // Merging a store into itself is rejected, after both IDs have been checked to be positive
        // and non-zero.
        if (sourceGid == gid)
            throw new ArgumentOutOfRangeException("sourceGid");

        // Do the actual work

        ProgressReporter.Attach(terminalID);
        try
        {
            // All progress output from here on goes to the terminal attached above.
            ProgressReporter.WriteLine("Retrieving folder structure...");

            // Retrieve list of folders

            List<FolderTreeNode> folders;
            // The folder tree is fetched once, under a short lease, and flattened with
            // GetAllFolders into one list.
            using (InstanceLease store = GetStoreHandle("FileGroupMerge"))
                folders = store.Instance.FolderGetChildFolders(null, null, int.MaxValue, false).GetAllFolders();
            // Nodes without a parent are dropped, so only folders that sit under another folder
            // are merged.
            folders.RemoveAll(m => m.ParentFolder == null);

            // Show progress

            ProgressReporter.WriteLine(string.Format("Processing {0} folders...", folders.Count));
            // Per-message failures are counted rather than thrown, so one bad message does not
            // stop the rest of the merge.
            int errorCount = 0;
            // progress tracks folders, and a child context derived from it tracks messages within
            // the current folder.
            ProgressContext progress = new ProgressContext();

            for (int folderIndex = 0; folderIndex < folders.Count; folderIndex++)
            {
                // Cancellation is checked before each folder and before each message, so a cancel
                // stops between whole units of work.
                ProgressReporter.SafeToCancel();
                FolderTreeNode folderTreeNode = folders[folderIndex];
                string folder = folderTreeNode.FullName;

                MessageInfoList sourceMessageList;
                // Each store call takes its own short lease instead of holding one across the
                // whole loop.
                using (InstanceLease store = GetStoreHandle("FileGroupMerge"))
                    sourceMessageList = store.Instance.MessageList(sourceGid, folder, true);

                MessageInfoList targetMessageList;
                // The target's list for the same folder is read once per folder and then used for
                // the duplicate check of every source message.
                using (InstanceLease store = GetStoreHandle("FileGroupMerge"))
                    targetMessageList = store.Instance.MessageList(gid, folder, true);

                // folderIndex is zero-based, so 1 is added for display, e.g. index 0 of 5 prints
                // "folder 1 of 5".
                ProgressReporter.WriteLine(string.Format("Processing {0} messages in folder {1} of {2}...", sourceMessageList.Count, folderIndex + 1, folders.Count));

                using (ProgressReporter.Indent())
                {
                    // The child context is derived from this folder's position and count; its
                    // percentages are reported per message, while the parent's are reported once
                    // per folder.
                    ProgressContext childProgress = progress.GetChildContext(folderIndex, folders.Count);

                    for (int messageIndex = 0; messageIndex < sourceMessageList.Count; messageIndex++)
                    {
                        ProgressReporter.SafeToCancel();
                        MessageInfo sourceMessageInfo = sourceMessageList[messageIndex];

                        // Check if the message already exists

                        if (targetMessageList.FindIndex(m => m.SameAs(sourceMessageInfo)) == -1)
                        {
                            // It does not exist - retrieve it from the source store and archive it to the target store

                            try
                            {
                                // The job carries the source message's folder, message ID, header
                                // hash, date, sent flag and MAPI header-hash flag, so the copy
                                // keeps the source's metadata.
                                ArchiveJob archiveData = new ArchiveJob();
                                archiveData.Folder = folder;
                                archiveData.MessageID = sourceMessageInfo.MessageID;
                                archiveData.HeaderHash = sourceMessageInfo.HeaderHash;
                                archiveData.DateUtc = sourceMessageInfo.Date;
                                archiveData.IsSent = EnumFlags.IsSet(sourceMessageInfo.Flags, MessageFlags.Outgoing);
                                archiveData.HeaderHashMapi = EnumFlags.IsSet(sourceMessageInfo.Flags, MessageFlags.HeaderHashMapi);
                                // The original archive date is passed to MessageArchive so the
                                // copy keeps it.
                                DateTime arcDateUtc = sourceMessageInfo.ArcDate;

                                // The MIME stream is fetched by the source message's own Gid and
                                // Mid; the inner using disposes the stream before the lease is
                                // released.
                                using (InstanceLease store = GetStoreHandle("FileGroupMerge"))
                                using (Stream mimeStream = store.Instance.MessageRetrieveMimeStream(sourceMessageInfo.Gid, sourceMessageInfo.Mid, false, false))
                                {
                                    // The stream is rewound to its start before archiving so the
                                    // whole message is read.
                                    mimeStream.Seek(0, SeekOrigin.Begin);
                                    store.Instance.MessageArchive(gid, mimeStream, new ArchiveJob[] { archiveData }, null, arcDateUtc);
                                }
                            }
                            catch (Exception exception)
                            {
                                // The failure is logged, shown on the terminal with the message's
                                // Mid and both store IDs, and counted; the loop then goes on with
                                // the next message.
                                Logger.Exception("RalviRioServiceFoundation.FileGroupMerge:RetrieveAndArchive", exception);
                                ProgressReporter.WriteLine(string.Format("An error occurred while merging message {0} from store {1} to store {2}: {3}",
                                    sourceMessageInfo.Mid, sourceGid, gid, ExceptionFormatter.Format(exception)));
                                errorCount++;
                            }
                        }

                        // Show progress

                        ProgressReporter.SetPercentProgress(childProgress.GetProgressPercentage(messageIndex + 1, sourceMessageList.Count));
                        // Status text is refreshed every 100 messages, e.g. after message 100,
                        // 200, 300, and is cleared when the folder is done.
                        if ((messageIndex + 1) % 100 == 0)
                            ProgressReporter.SetStatusText(string.Format("{0} messages processed...", messageIndex + 1));
                    }

                    ProgressReporter.SetStatusText(null);
                    ProgressReporter.WriteLine(string.Format("{0} messages processed.", sourceMessageList.Count));
                }
                // Overall progress is set after each folder, e.g. after folder 3 of 4 from the
                // parent context.
                ProgressReporter.SetPercentProgress(progress.GetProgressPercentage(folderIndex + 1, folders.Count));
            }

            // Errors surface only after all folders are processed, e.g. three failures give "3
            // errors occurred..."; messages already copied stay in the target.
            if (errorCount > 0)
                throw new Exception(string.Format("{0} errors occurred while merging archive stores.", errorCount));

            // Reached only when errorCount is zero.
            ProgressReporter.WriteLine("The process completed successfully.");
        }
        finally
        {
            ProgressReporter.Detach(true);
        }
    }


    /// <summary>
    /// In the service provider edition the instance-specific debug-log flag decides; in every other
    /// edition the global DebugLog setting does.
    /// </summary>
    private bool CanRunTransferStoreCommand()
    {
        if (ProductInfo.ProductType == ProductType.ServiceProviderEdition)
        {
            return ProductInfo.SPEInstanceDebugLogEnabled;
        }
        else
        {
            return DebugLog.GetEnabled();
        }
    }


    // sysadmin

    void ISessionHost<AccessContext>.FileGroupTransfer(
            AccessContext context,
            Guid terminalID,
            int[] sourceGids,
            int? targetGid,
            int? startGid,
            long? startMid)
    {
        context.Require(p => p.IsSysAdmin);

        ProgressReporter.Attach(terminalID);
        try
        {
            // The check sits inside the try, so Detach still runs when the command is refused.
            if (false == CanRunTransferStoreCommand())
            {
                throw new Exception($"Debug log must be enabled while this command is running.");
            }

            // Validate parameters

            ProgressReporter.WriteLine("Preparing transfer operation...");

            // A null or empty source list is rejected before any store is contacted.
            if (sourceGids == null || sourceGids.Length == 0)
                throw new ArgumentException("At least one source store must be specified.", "sourceGids");

            foreach (int gid in sourceGids)
                ArgumentValidator.PositiveNonZeroInteger(gid, "sourceGids");
            // Duplicates are found by comparing the distinct count with the length, e.g. {3,5,3}
            // gives 2 against 3 and is rejected.
            if (sourceGids.Distinct().Count() != sourceGids.Length)
                throw new ArgumentException("Duplicate values are not allowed in sourceGids.", "sourceGids");

            // Retrieve and check target store and associated rules

            bool transferToSpecificStore = false;

            // Starts at the target's current message count and gets each source's count added, so
            // it predicts the target's size after the transfer.
            int expectedTargetStoreMailCount = 0; // only used if transferToSpecificStore == true

            if (targetGid.HasValue)
            {
                ArgumentValidator.PositiveNonZeroInteger(targetGid.Value, "targetGid");
                // A store cannot be both source and target.
                if (sourceGids.Contains(targetGid.Value))
                    throw new ArgumentException("Target store cannot be one of the source stores.");

                transferToSpecificStore = true;
            }

            // Together with the next check this enforces that startGid and startMid are both given
            // or both null.
            if (startGid.HasValue && (startMid.HasValue == false))
            {
                throw new ArgumentException("startGid and startMid must be both specified or both null.");
            }

            if (startMid.HasValue && (startGid.HasValue == false))
            {
                throw new ArgumentException("startGid and startMid must be both specified or both null.");
            }

            if (startGid.HasValue)
            {
                ArgumentValidator.PositiveNonZeroInteger(startGid.Value, "startGid");

                // The resume point must lie in one of the listed source stores.
                if (sourceGids.Contains(startGid.Value) == false)
                {
                    throw new ArgumentException("startGid must be one of the source stores.");
                }
            }

            // startMid is only checked for range here; whether it exists in the store is not
            // checked.
            if (startMid.HasValue)
            {
                ArgumentValidator.PositiveNonZeroInteger(startMid.Value, "startMid");
            }

            // Retrieve and check source stores and associated rules

            List<FileGroup> sourceStoreInfos = new List<FileGroup>();

            FileGroup targetStoreInfo = null;
            FileGroupList storeInfos;

            // Sizes are requested (true) so StatCount is filled for the target and source checks
            // below.
            using (InstanceLease store = GetStoreHandle("FileGroupTransfer"))
                storeInfos = store.Instance.FileGroupList(true);

            if (transferToSpecificStore)
            {
                // FindByID returns null for an unknown ID, which the ?? turns into an exception.
                targetStoreInfo = storeInfos.FindByID(targetGid.Value)
                    ?? throw new Exception(string.Format("Target store with ID {0} not found.", targetGid.Value));

                if (targetStoreInfo.ErrorKind != FileGroupErrorKind.None)
                {
                    throw new Exception(string.Format("Target store with ID {0} is not usable (Error: {1}).", targetGid.Value, targetStoreInfo.ErrorKind));
                }

                // Without the target's current count the size limit check below could not be
                // computed.
                if (targetStoreInfo.StatCount.HasValue == false)
                {
                    throw new Exception("Cannot get target store size.");
                }

                // Seeds the running total with the target's existing messages, e.g. 900 before any
                // source is added.
                expectedTargetStoreMailCount = (int)targetStoreInfo.StatCount.Value;

                ProgressReporter.WriteLine($"Target store has {expectedTargetStoreMailCount} messages before process starts.");
            }
            else
            {
                // Just verify that there's *some* usable store to which the files could be transferred
                if (false == storeInfos.Where(info => info.RequestedState == FileGroupState.Current && info.ErrorKind == FileGroupErrorKind.None).Any())
                {
                    // Without a specific target, the transfer needs at least one store that is
                    // Current and has no error.
                    throw new Exception("No usable target store available.");
                }

                // The message names the first such store; the transfer itself passes null as the
                // target to MessageArchive.
                ProgressReporter.WriteLine($"Current store {storeInfos.Where(info => info.RequestedState == FileGroupState.Current && info.ErrorKind == FileGroupErrorKind.None).First().FileGroupID} will be used as target store.");
            }

            // Becomes true once the loop reaches startGid; the store at startGid and every store
            // after it in sourceGids order are processed, earlier ones are skipped, e.g. sources
            // {4,7,9} with startGid 7 skip 4, resume 7 at startMid and transfer 9 fully.
            bool allowPartialTransfer = false;
            int totalAmountOfMailsToBeTransferred = 0;
            for (int i = 0; i < sourceGids.Length; i++)
            {
                // The lookup runs before the skip decision, so even skipped stores must exist.
                FileGroup sourceStoreInfo = storeInfos.FindByID(sourceGids[i])
                    ?? throw new Exception(string.Format("Source store with ID {0} not found.", sourceGids[i]));

                if (startGid.HasValue)
                {
                    if (sourceStoreInfo.FileGroupID == startGid.Value)
                    {
                        allowPartialTransfer = true;
                    }
                    else
                    {
                        if (false == allowPartialTransfer)
                        {
                            ProgressReporter.WriteLine($"Skipping source store with ID {sourceStoreInfo.FileGroupID} (before store {startGid.Value} from startMessageId)");
                            continue;
                        }
                    }
                }

                // Safety first....
                // It might happen that a store is still of state "Current" but becomes itself "WriteProtected" in a migration process.
                // now, if this migration app runs this command with this store it could be that we transfer a new
                // message from the Outlook plugin to a wrong store with permanently losing the mail.
                //
                // Invariant: if user specifies sourceGids  - which obviously do not contain "current", we anyhow check again here
                //
                if (sourceStoreInfo.RequestedState != FileGroupState.WriteProtected)
                {
                    // Stores skipped above have already hit continue, so they are not checked for
                    // write protection or error state.
                    throw new Exception(string.Format("Source store with ID {0} must be in write protected state.", sourceGids[i]));
                }

                // This condition here is probably superfluous (because of the above condition "RequestedState != FileGroupState.WriteProtected"
                if (sourceStoreInfo.ErrorKind != FileGroupErrorKind.None)
                {
                    throw new Exception(string.Format("Source store with ID {0} is in error state {1}.", sourceGids[i], sourceStoreInfo.ErrorKind));
                }

                // Special case: If we start from a specific mail Id in one source store, we have to get
                // the amount of messages AFTER this id.
                if ((startGid.HasValue) && (sourceStoreInfo.FileGroupID == startGid.Value))
                {
                    using (InstanceLease store = GetStoreHandle("FileGroupTransfer"))
                    {
                        {
                            // For the start store, StatCount is replaced by the count of messages
                            // from startMid onward, so the totals cover only what remains; this
                            // changes the FileGroup object held in storeInfos.
                            sourceStoreInfo.StatCount = store.Instance.FileGroupGetMessageCountFromGid(sourceStoreInfo.FileGroupID, startMid.Value);
                        }
                    }
                }

                // The sum over all non-skipped sources is the denominator for overall progress.
                totalAmountOfMailsToBeTransferred += (int)sourceStoreInfo.StatCount.Value;

                if (transferToSpecificStore)
                {
                    // Only tracked when a specific target was given, since otherwise the
                    // destination's size is not known here.
                    expectedTargetStoreMailCount += (int)(sourceStoreInfo.StatCount.Value);

                    ProgressReporter.WriteLine($"Source store with ID {sourceStoreInfo.FileGroupID} has {sourceStoreInfo.StatCount} messages to transfer. Resulting count: {expectedTargetStoreMailCount}");

                    // The limit is checked after each source is added and before anything is
                    // copied, e.g. 900 existing plus 200 gives 1100, which fails if the threshold
                    // is 1100 or less.
                    if (expectedTargetStoreMailCount >= Encodings.MaximumNumberOfMessagesThreshold)
                    {
                        throw new Exception($"The resulting target store would exceed the maximum allowed size of {Encodings.MaximumNumberOfMessagesThreshold} messages.");
                    }
                }

                // Only stores that passed every check are kept, in sourceGids order.
                sourceStoreInfos.Add(sourceStoreInfo);
            }

            // Counts transferred messages across all stores, unlike numberOfTransferedMessages,
            // which restarts per store.
            int weAreCurrentlyAt = 0;

            // Do the actual work
            try
            {
                // Without targetGid the label reads "current store"; otherwise it shows the ID.
                ProgressReporter.WriteLine($"Target store is {(targetGid.HasValue == false ? "current store" : "" + targetGid.Value)}.");

                ProgressContext progress = new ProgressContext();
                for (int i = 0; i < sourceStoreInfos.Count; i++)
                {
                    FileGroup sourceStoreInfo = sourceStoreInfos[i];
                    ProgressReporter.WriteLine(string.Format("Processing source store {0} ({1})...", sourceStoreInfo.FileGroupID, sourceStoreInfo.Name));

                    // Read complete list of messages, we need it for eta and counters, and it's easier
                    // too because we can move to the next store directly without looking into the store.
                    long numberOfTransferedMessages = 0;

                    // The whole ID list is read up front under one lease, so the copy loop needs
                    // no further listing calls.
                    List<long> messageIds = null;
                    using (InstanceLease store = GetStoreHandle("FileGroupTransfer"))
                    {
                        // Stays null for every store except the start store, where it becomes
                        // startMid.
                        long? fromMidInThisStore = null;

                        if ((startGid.HasValue) && (sourceStoreInfo.FileGroupID == startGid.Value))
                        {
                            fromMidInThisStore = startMid.Value;
                            Logger.Info($"Starting transfer from mail Id {startMid}");
                        }

                        messageIds = store.Instance.FileGroupGetMidsStartingWith(sourceStoreInfo.FileGroupID, fromMidInThisStore);
                    }

                    // Store the last transfered mid in case of error or cancel in this case we can show the next startindex to continue from
                    long lastMessageIdTransferred = 0;

                    // transfer all available messages in this store
                    try
                    {
                        // Messages are copied strictly in list order, which the resume index
                        // written on failure relies on.
                        for (int msgIdIndex = 0; msgIdIndex < messageIds.Count; msgIdIndex++)
                        {
                            long messageIdToTransfer = messageIds[msgIdIndex];

                            // Copies one message and returns where it landed, used only for the
                            // log line.
                            ArchivedMessageResult saveResult = TransferMessage(sourceStoreInfo.FileGroupID, messageIdToTransfer, targetGid);

                            // Updated only after a successful copy, so on failure it names the
                            // last message that was completed.
                            lastMessageIdTransferred = messageIdToTransfer;
                            weAreCurrentlyAt++;
                            numberOfTransferedMessages++;

                            // Overall percentage across all stores, e.g. 250 of 1,000 messages
                            // gives 25 if the context maps proportionally.
                            int currentProgressPercent = progress.GetProgressPercentage(weAreCurrentlyAt, totalAmountOfMailsToBeTransferred);

                            ProgressReporter.WriteLine($"Source MessageId {sourceStoreInfo.FileGroupID}:{messageIdToTransfer} transferred to {saveResult.Gid}:{saveResult.Mid}. " +
                                $"Progress {weAreCurrentlyAt:N0}/{totalAmountOfMailsToBeTransferred:N0} {currentProgressPercent}%");

                            ProgressReporter.SetPercentProgress(currentProgressPercent);

                            // The cancellation point comes after a complete copy, so a cancel
                            // never interrupts a message halfway.
                            ProgressReporter.SafeToCancel();
                        }
                    }
                    catch
                    {
                        // Picks the resume point when no message in this store finished: startMid
                        // for the start store, otherwise 1; comparing the nullable startGid with
                        // an int is false when startGid is null.
                        long firstMidInThisStore = startGid == sourceStoreInfo.FileGroupID ? startMid.GetValueOrDefault(1L) : 1L;
                        // The untyped catch also sees ServerCancelledException, so the resume hint
                        // is printed for both cancellation and errors, e.g. last Mid 1041 in store
                        // 7 suggests startIndex 7:1042; the exception is then rethrown to the
                        // handlers below.
                        WriteFollowUpCommandToTerminal(sourceGids, targetGid, sourceStoreInfo.FileGroupID, lastMessageIdTransferred == 0 ? firstMidInThisStore : lastMessageIdTransferred + 1);
                        throw;
                    }

                    ProgressReporter.WriteLine($"Store {sourceStoreInfo.FileGroupID} finished with {numberOfTransferedMessages} messages.");
                }

                // Reached only when every store finished without an exception.
                ProgressReporter.SetPercentProgress(100);
            }
            catch (ServerCancelledException)
            {
                // The more specific cancellation handler comes first, so a cancel is logged as a
                // warning rather than as an exception; both rethrow.
                Logger.Warn("TransferStore has been cancelled");
                throw;
            }
            catch (Exception exception)
            {
                Logger.Exception($"TransferStore ended with an exception.", exception);
                throw;
            }
        }
        finally
        {
            // Runs after the handlers above, so the terminal is detached on success, error and
            // cancellation.
            ProgressReporter.Detach(true);
        }
    }

    /// <summary>
    /// Reads the source message's metadata and MIME content under one lease and archives them into
    /// targetGid, keeping folder, IDs, date, flags and archive date.
    /// </summary>
    private ArchivedMessageResult TransferMessage(int sourceGid, long sourceMid, int? targetGid)
    {
        using (InstanceLease store = GetStoreHandle(nameof(TransferMessage)))
        {
            // Only the archive metadata is used afterwards, to build the job and to supply the
            // archive date.
            store.Instance.MessageRetrieve(sourceGid, sourceMid, false, false,
                                                                out MessageArchiveInfo archiveInfoOfSourceMail,
                                                                out EmailValidator tokenValues);

            // Flags arrive in a different type and are cast to MessageFlags so the outgoing and
            // MAPI bits can be tested.
            ArchiveJob sourceArchiveData = new ArchiveJob()
            {
                Folder = archiveInfoOfSourceMail.Folder,
                MessageID = archiveInfoOfSourceMail.MessageID,
                HeaderHash = archiveInfoOfSourceMail.HeaderHash,
                DateUtc = archiveInfoOfSourceMail.DateUtc,
                IsSent = EnumFlags.IsSet((MessageFlags)archiveInfoOfSourceMail.Flags, MessageFlags.Outgoing),
                HeaderHashMapi = EnumFlags.IsSet((MessageFlags)archiveInfoOfSourceMail.Flags, MessageFlags.HeaderHashMapi)
            };

            using (Stream sourceMailHandle = store.Instance.MessageRetrieveMimeStream(sourceGid, sourceMid, false, false))
            {
                // Rewound before archiving so the whole MIME content is read.
                sourceMailHandle.Seek(0, SeekOrigin.Begin);

                // Exactly one job is passed in, so the first result is the one for this message.
                return store.Instance.MessageArchive(targetGid, sourceMailHandle, new[] { sourceArchiveData }, null, archiveInfoOfSourceMail.ArcDateUtc).First();
            }
        }
    }

    /// <summary>
    /// Verbose helper method to provide enough information what to do if TransferStore ends with an error.
    /// </summary>
    /// <param name="nextGid">Store id of error or cancel</param>
    private void WriteFollowUpCommandToTerminal(int[] sourceGids, int? targetGid, int? nextGid, long? nextMid)
    {
        // Prints a ready-to-run resume command, e.g. sources {4,7}, target 12 and next 7:1042 give
        // "TransferStores --sourceStores=4,7 --targetStore=12 --startIndex=7:1042"; targetStore
        // and startIndex are only added when present.
        string sourceGidString = string.Join(",", sourceGids);
        // An empty line sets the hint apart from the progress output above it.
        ProgressReporter.WriteLine(string.Empty);

        if (targetGid != null)
        {
            if (nextGid != null)
            {
                ProgressReporter.WriteLine($"You can continue with : TransferStores --sourceStores={sourceGidString} --targetStore={targetGid} --startIndex={nextGid}:{nextMid}");
            }
            else
            {
                ProgressReporter.WriteLine($"You can continue with : TransferStores --sourceStores={sourceGidString} --targetStore={targetGid}");
            }
        }
        else
        {
            if (nextGid != null)
            {
                ProgressReporter.WriteLine($"You can continue with : TransferStores --sourceStores={sourceGidString} --startIndex={nextGid}:{nextMid}");
            }
            else
            {
                ProgressReporter.WriteLine($"You can continue with : TransferStores --sourceStores={sourceGidString}");
            }
        }
    }

    // sysadmin

    void ISessionHost<AccessContext>.FileGroupCompact(AccessContext context, Guid terminalID, int gid)
    {
        // Same attach/detach pattern as the other long-running store commands.
        context.Require(p => p.IsSysAdmin);

        ProgressReporter.Attach(terminalID);
        try
        {
            using (InstanceLease store = GetStoreHandle("FileGroupCompact"))
                store.Instance.FileGroupCompact(gid, false);
        }
        finally
        {
            ProgressReporter.Detach(true);
        }
    }

    // sysadmin

    void ISessionHost<AccessContext>.FileGroupConnectivityCheck(AccessContext context, FileGroupProperties properties)
    {
        // Only checks the given properties against the store; nothing is stored or audited.
        if (properties == null)
            throw new ArgumentNullException("properties");
        context.Require(p => p.IsSysAdmin);

        using (InstanceLease store = GetStoreHandle("FileGroupConnectivityCheck"))
            store.Instance.FileGroupConnectivityCheck(properties);
    }

    // sysadmin

    string[] ISessionHost<AccessContext>.FileGroupListOfKnownDatabases(AccessContext context, FileGroupProperties properties)
    {
        if (properties == null)
            throw new ArgumentNullException("properties");
        context.Require(p => p.IsSysAdmin);

        // Returns the store's answer for the given properties without storing anything.
        using (InstanceLease store = GetStoreHandle("FileGroupListOfKnownDatabases"))
            return store.Instance.FileGroupListOfKnownDatabases(properties);
    }

    #endregion File groups

    #region Indexes

    // sysadmin + archiveadmin

    IndexInfoList ISessionHost<AccessContext>.IndexList(AccessContext context)
    {
        // The edition check comes before the role check, so in the service provider edition every
        // caller is denied.
        if (_host.ProductType == ProductType.ServiceProviderEdition)
            throw new ServerAccessDeniedException();

        // The caller needs both roles, not just one of them.
        context.Require(p => p.IsSysAdmin && p.IsArchiveAdmin);

        using (InstanceLease store = GetStoreHandle("IndexList"))
            return store.Instance.IndexList();
    }

    // sysadmin + archiveadmin

    void ISessionHost<AccessContext>.IndexRebuild(AccessContext context, Guid terminalID, string folder, int gid)
    {
        // The folder is validated before the edition and role checks.
        ArgumentValidator.Folder(folder, "folder");

        if (_host.ProductType == ProductType.ServiceProviderEdition)
            throw new ServerAccessDeniedException();

        context.Require(p => p.IsSysAdmin && p.IsArchiveAdmin);

        ProgressReporter.Attach(terminalID);
        try
        {
            using (InstanceLease store = GetStoreHandle("IndexRebuild"))
                store.Instance.IndexRebuild(terminalID, folder, gid);

        }
        finally
        {
            ProgressReporter.Detach(true);
        }
    }

    // sysadmin

    int[] ISessionHost<AccessContext>.IndexGetFileGroupsWithIndexesNeedingRebuild(AccessContext context)
    {
        context.Require(p => p.IsSysAdmin);

        IndexInfoList indexInfoCollection;
        using (InstanceLease store = GetStoreHandle("IndexGetFileGroupsWithIndexesNeedingRebuild"))
            indexInfoCollection = store.Instance.IndexList();

        // A HashSet collapses several indexes of the same group into one ID, e.g. rebuild flags in
        // groups 2, 2 and 5 give {2, 5}; the order of the result is not defined.
        HashSet<int> gids = new HashSet<int>();
        foreach (IndexInfo indexInfo in indexInfoCollection)
        {
            if (indexInfo.RebuildRequired)
                gids.Add(indexInfo.FileGroupID);
        }
        return new List<int>(gids).ToArray();
    }

    // sysadmin

    void ISessionHost<AccessContext>.IndexSelectAllForRebuild(AccessContext context)
    {
        // Only marks indexes on the store; the rebuild itself runs in IndexRebuildSelected.
        context.Require(p => p.IsSysAdmin);

        using (InstanceLease store = GetStoreHandle("IndexSelectAllForRebuild"))
            store.Instance.IndexSelectAllForRebuild();
    }

    // sysadmin

    void ISessionHost<AccessContext>.IndexRebuildSelected(AccessContext context, Guid terminalID)
    {
        context.Require(p => p.IsSysAdmin);

        // The terminal ID goes both to ProgressReporter and to the store call.
        ProgressReporter.Attach(terminalID);
        try
        {
            using (InstanceLease store = GetStoreHandle("IndexRebuildSelected"))
                store.Instance.IndexRebuildSelected(terminalID);
        }
        finally
        {
            ProgressReporter.Detach(true);
        }
    }

    #endregion Indexes

    #region User database

    /// <summary>
    /// Interlocked makes the increment atomic when several requests change users at the same time;
    /// in this file only UserAdd and UserDelete call it.
    /// </summary>
    private void InvalidateSessionUserInfo()
    {
        Interlocked.Increment(ref UserDatabaseVersion);
    }

    private bool IsCloudSpecialUser(String userName)
    {
        // Whether a name counts as special depends on the product type as well as the name.
        return PasswordHasher.IsCloudSpecialUser(_host.ProductType, userName);
    }

    // archiveadmin

    void ISessionHost<AccessContext>.UserAdd(AccessContext context,
                                                String userName,
                                                String password,
                                                String distinguishedName,
                                                String fullName,
                                                bool isAdmin,
                                                UserRights2 rights,
                                                LoginPrivileges loginPrivileges,
                                                AuthenticationType auth)
    {
        // All arguments are validated before the role check; distinguishedName and fullName may be
        // null.
        ArgumentValidator.UserName(userName, "userName");
        ArgumentValidator.Password(password, "password");
        ArgumentValidator.StringOrNull(distinguishedName, "distinguishedName");
        ArgumentValidator.StringOrNull(fullName, "fullName");
        ArgumentValidator.EnumValue(auth, "auth");
        context.Require(p => p.IsArchiveAdmin);

        // Special cloud users cannot be created, deleted or changed through these methods.
        if (IsCloudSpecialUser(userName))
            throw new ServerAccessDeniedException();

        // The password policy check runs before the store call, so a rejected password leaves the
        // user database unchanged.
        CheckPassword(password, userName);

        using (InstanceLease store = GetStoreHandle("UserAdd"))
            store.Instance.UserAdd(userName, password, distinguishedName, fullName, isAdmin, rights, loginPrivileges, auth, LicenseInfo);

        // Runs only after the store call has returned; a failed add leaves the version unchanged.
        InvalidateSessionUserInfo();

        if (AuditEnabled(context, AuditEventType.UserAdd))
        {
            // Every argument except the password is recorded.
            AuditSuccess(context, AuditEventType.UserAdd,
                "UserName", userName,
                "UserFullName", fullName,
                "UserDistinguishedName", distinguishedName,
                "UserIsAdmin", isAdmin,
                "UserRights", rights,
                "LoginPrivileges", loginPrivileges,
                "UserAuthentication", auth);
        }
    }

    // archiveadmin

    void ISessionHost<AccessContext>.UserDelete(AccessContext context, String userName)
    {
        ArgumentValidator.UserName(userName, "userName");
        context.Require(p => p.IsArchiveAdmin);

        if (IsCloudSpecialUser(userName))
            throw new ServerAccessDeniedException();

        // An admin cannot delete the account of their own session.
        if (userName == context.Session.UserName)
            throw new UserErrorException(SR.UserDeleteAdminsMustNotDeleteThemselves, ApiErrorCode.AdminsMustNotDeleteThemselves);

        using (InstanceLease store = GetStoreHandle("UserDelete"))
            store.Instance.UserDelete(userName);

        InvalidateSessionUserInfo();
        // Unlike UserAdd, deletion also notifies that profiles changed.
        InternalNotifyProfilesChanged();

        if (AuditEnabled(context, AuditEventType.UserDelete))
            AuditSuccess(context, AuditEventType.UserDelete, "UserName", userName);
    }

    // Restriction: same user

    UserInfo ISessionHost<AccessContext>.UserGetInfo(AccessContext context, String userName, bool includeFolderAccess, bool includeMappings)
    {
        ArgumentValidator.UserName(userName, "userName");
        // An archive admin may read any user; anyone else only a user for whom
        // IsUserWithArchiveAccess holds.
        context.Require(p => p.IsArchiveAdmin || p.IsUserWithArchiveAccess(userName));

        using (InstanceLease store = GetStoreHandle("UserGetInfo"))
            return store.Instance.UserGetInfo(userName, includeFolderAccess, includeMappings);
    }

    // archiveadmin

    ProfileDictionary ISessionHost<AccessContext>.UserDict(AccessContext context)
    {
        context.Require(p => p.IsArchiveAdmin);

        using (InstanceLease store = GetStoreHandle("UserDict"))
            return store.Instance.UserDict();
    }

    // archiveadmin

    UserList ISessionHost<AccessContext>.UserList(AccessContext context, bool includeFolderAccess, bool includeMappings)
    {
        context.Require(p => p.IsArchiveAdmin);

        // Both flags are passed on to the store unchanged.
        using (InstanceLease store = GetStoreHandle("UserList"))
            return store.Instance.UserList(includeFolderAccess, includeMappings);
    }

    // archiveadmin

    void ISessionHost<AccessContext>.UserSetFolderAccess(AccessContext context, String userName, String folder, FolderAccess access)
    {
        ArgumentValidator.UserName(userName, "userName");
        ArgumentValidator.Folder(folder, "folder");

        context.Require(p => p.IsArchiveAdmin);

        // Checked after the role check, so a non-admin gets the role failure first.
        if (IsCloudSpecialUser(userName))
            throw new ServerAccessDeniedException();

        using (InstanceLease store = GetStoreHandle("UserSetFolderAccess"))
            store.Instance.UserSetFolderAccess(userName, folder, access);

        if (AuditEnabled(context, AuditEventType.UserSetFolderAccess))
            AuditSuccess(context, AuditEventType.UserSetFolderAccess, "UserName", userName, "Folder", folder, "FolderAccess", access);
    }

    // archiveadmin

    void ISessionHost<AccessContext>.UserClearFolderAccess(AccessContext context, String userName)
    {
        ArgumentValidator.UserName(userName, "userName");

        context.Require(p => p.IsArchiveAdmin);

        if (IsCloudSpecialUser(userName))
            throw new ServerAccessDeniedException();

        using (InstanceLease store = GetStoreHandle("UserClearFolderAccess"))
            store.Instance.UserClearFolderAccess(userName);

        // Recorded as a UserSetFolderAccess event with "(All folders)" and FolderAccess.None,
        // since clearing is logged as removing all access.
        if (AuditEnabled(context, AuditEventType.UserSetFolderAccess))
            AuditSuccess(context, AuditEventType.UserSetFolderAccess, "UserName", userName, "Folder", "(All folders)", "FolderAccess", FolderAccess.None);
    }

    // archiveadmin

    void ISessionHost<AccessContext>.UserSetPassword(AccessContext context, String userName, String password)
    {
        ArgumentValidator.UserName(userName, "userName");
        ArgumentValidator.Password(password, "password");
        context.Require(p => p.IsArchiveAdmin);

        if (IsCloudSpecialUser(userName))
            throw new ServerAccessDeniedException();

        // Same policy check as in UserAdd, run before the password is stored.
        CheckPassword(password, userName);

        using (InstanceLease store = GetStoreHandle("UserSetPassword"))
            store.Instance.UserSetPassword(userName, password, 0);

        // We don't believe that the situation is worse than allowing the old password for another
        // night, but it seems wise to end all open sessions for the user.

        SessionRegistry.Global.UnregisterUserSessionsExceptThis(userName, context.Session.SessionID);

        // Only the user name is audited, never the password.
        if (AuditEnabled(context, AuditEventType.UserSetPassword))
            AuditSuccess(context, AuditEventType.UserSetPassword, "UserName", userName);
    }

    #endregion User database
}
