/*
 * Implements the session host's entry points for messages, sending messages, sessions and file
 * groups. Each request method first checks the caller's rights through the access context's
 * Require calls. It then leases a store instance with GetStoreHandle, runs the store operation,
 * releases the lease, and writes an audit entry when auditing of that event type is enabled.
 * SessionLogin builds a UserSession, registers it in the global SessionRegistry on success and
 * returns its ID. UnlockSessionWithMfaCode later clears the MFA requirement on that same
 * registered session, and logout and password changes remove sessions from that registry.
 */
using System;
using System.IO;
using System.Threading;
using RalviRio;
using RalviRio.Common.Interfaces;
using RalviRio.Common.Shared;
using RalviRio.Common.Types;
using RalviRio.Core;
using RalviRio.ServiceFoundation;
using RalviRio.Storage;
using RalviRio.Cloud;
using System.Security.Cryptography;
using RalviRio.Mail;
using Rebex.Net;
using RalviRio.Mail.ExchangeLegacy;
using RalviRio.Mail.Graph;
using System.Collections.Generic;
using RalviRio.Security;
using RalviRio.Compliance;
using RalviRio.LogCollection;

internal sealed partial class ArchiveComplianceService : IDisposable, ISessionHost<AccessContext>, ServiceHost
{
    #region Messages

    /// <summary>
    /// Searches every pair of folder and file group the caller may read, and collects all hits in
    /// one SearchResult2. Rights are checked first. Folders are resolved under one lease, then each
    /// pair is searched under its own lease. The audit is written only after progress reporting is
    /// detached, so an exception during the search skips the audit.
    /// </summary>
    SearchResult2 ISessionHost<AccessContext>.MessageSearch(AccessContext context, Guid terminalID, MessageSearchCriteria criteria, bool idsOnly)
    {
        // This single result object is passed to every per-pair store search below, so hits from
        // all folders and file groups accumulate in it.
        var asyncResult = new SearchResult2();

        context.Require(p => p.HasArchiveAccess);

        // Only an unset range or one already evaluated in UTC is accepted; any other DateRange
        // value throws before a store lease is taken.
        if (criteria.DateRange != MessageSearchCriteria.DateRangeEnum.NotSpecified
            && criteria.DateRange != MessageSearchCriteria.DateRangeEnum.EvaluatedUtc)
        {
            throw new ArgumentException("criteria.DateRange has to be NotSpecified or EvaluatedUtc when querying.");
        }
        // Limiting the search to one explicit file group requires system admin rights. Without it,
        // the search covers every ID returned by MessageOpenFileGroupIDList.
        if (criteria.FileGroupID != null)
        {
            context.Require(p => p.IsSysAdmin);
        }
        // The out value messageIdQuery is used again later to skip the admin index lookup.
        // Non-admins whose query qualifies as a MessageId search are rejected here.
        if (PasswordHasher.IsValidMessageIdSearch(criteria.Query, out string messageIdQuery) && !context.Session.UserIsAdmin)
        {
            throw new UserErrorException("Only admins are allowed to search by MessageId");
        }

        // Normalizing before the null test means the rights check, the per-folder searches and the
        // audit entry all see the normalized folder.
        criteria.Folder = StringNormalizer.Normalize(criteria.Folder);
        // It's assumed, that if no folder is specified, folder recurse must be set to true
        if (criteria.Folder == null)
        {
            // This changes the caller's criteria object itself, so the audit entry below records
            // FolderRecurse as true whenever no folder was given.
            criteria.FolderRecurse = true;
        }

        // Progress for this terminal is attached here and detached in the finally block, even when
        // a rights check or cancellation throws inside the loop.
        ProgressReporter.Attach(terminalID);
        try
        {
            int[] fileGroupIDs;
            string[] folders;
            // This lease covers only resolving file groups and folders; it is disposed before the
            // search loop begins.
            using (InstanceLease handle = GetStoreHandle("MessageSearch"))
            {
                // get all file group IDs the current user has read access to
                if (criteria.FileGroupID != null)
                {
                    // A single explicit file group replaces the full list; its system admin
                    // requirement was already enforced above.
                    fileGroupIDs = new[] { criteria.FileGroupID.Value
                    };
                }
                else
                {
                    fileGroupIDs = handle.Instance.MessageOpenFileGroupIDList();
                }

                // Folder access is checked only for an explicit folder. Otherwise the list built
                // below limits the search: the user's readable folders, or for admins the index
                // result or a null folder.
                if (criteria.Folder != null)
                {
                    context.Require(p => p.HasFolderAccess(handle, criteria.Folder, FolderAccess.Read, true));
                }

                // determine the folders to search
                if (criteria.Folder != null)
                {
                    folders = new[]
                    {
                        criteria.Folder
                    };
                }
                else
                {
                    // Admins take one of three paths. They get an index-driven list of folders, a
                    // single null folder meaning no folder restriction, or, when admin preview is
                    // blocked, the same readable-folder list ordinary users get.
                    if (context.Session.UserIsAdmin)
                    {
                        // if user is admin, use the index to search for folders with matches
                        // otherwise we would need to search every possible folder (which might not be indexed anyway)
                        if (string.IsNullOrEmpty(messageIdQuery) && handle.Instance.MessageSearchIsIndexSearchCriteria(criteria))
                        {
                            var childFolders = new List<string>();
                            // Child folders are requested for the session user, passing null, 1
                            // and true as the other arguments. Each returned name is encoded as a
                            // single path part so it can serve as the Folder of one search.
                            var child = handle.Instance.FolderGetChildFolders(context.Session.UserName, null, 1, true);
                            if (child.HasChildFolders)
                            {
                                foreach (var folderTreeNode in child.ChildFolders)
                                {
                                    childFolders.Add(FolderPath.EncodePart(folderTreeNode.Name));
                                }
                            }

                            // When no child folders come back the array is empty. The loop below
                            // then runs zero times and the result stays empty with MessageCount 0.
                            folders = childFolders.ToArray();
                        }
                        else if (!EffectiveIsAdminPreviewBlocked(context))
                        {
                            // A single null entry gives one search per file group with Folder set
                            // to null on each clone.
                            folders = new string[]
                            {
                                null
                            };
                        }
                        else
                        {
                            // With admin preview blocked, an admin is limited to the folders the
                            // store reports as readable by that user.
                            folders = handle.Instance.UserGetReadableFolders(context.Session.UserName).ToArray();
                        }
                    }
                    else
                    {
                        folders = handle.Instance.UserGetReadableFolders(context.Session.UserName).ToArray();
                    }
                }
            }

            // The loop runs folders.Length * fileGroupIDs.Length searches, and i *
            // fileGroupIDs.Length + j numbers them in order. For 3 folders and 2 file groups, i =
            // 1 and j = 1 passes step 3 of 6 to GetProgressPercentage.
            for (int i = 0; i < folders.Length; i++)
            {
                for (int j = 0; j < fileGroupIDs.Length; j++)
                {
                    ProgressReporter.SetPercentProgress(ProgressContext.Default.GetProgressPercentage(i * fileGroupIDs.Length + j, folders.Length * fileGroupIDs.Length));
                    // Cancellation and announced disposal are checked before every single store
                    // search, giving a stop point between pairs.
                    ProgressReporter.SafeToCancel();

                    CheckDisposeAnnounced();

                    // init search with given filters AND current folder (and file group id)
                    var folderSpecificSearchCriteria = criteria.Clone();
                    folderSpecificSearchCriteria.Folder = folders[i];
                    // Only the clone receives a concrete file group ID. The original criteria
                    // keeps its FileGroupID, so the audit records the caller's value, which may be
                    // null.
                    folderSpecificSearchCriteria.FileGroupID = fileGroupIDs[j];

                    Logger.Info("Searching folder $ in archive store $...", folderSpecificSearchCriteria.Folder, folderSpecificSearchCriteria.FileGroupID);

                    // A fresh lease per pair means a store instance is held for one search at a
                    // time rather than for the whole loop.
                    using (InstanceLease subHandle = GetStoreHandle("MessageSearch"))
                    {
                        // The shared result, the idsOnly choice and the session's admin flag are
                        // all handed to each per-pair store search.
                        subHandle.Instance.MessageSearch(folderSpecificSearchCriteria, asyncResult, idsOnly, context.Session.UserIsAdmin);
                    }
                }
            }

            // MessageCount is copied from the accumulated Count only after all pairs have been
            // searched, so it covers every folder and file group.
            asyncResult.MessageCount = asyncResult.Count;
            ProgressReporter.SetPercentProgress(100);
        }
        finally
        {
            // Runs on success and on failure alike, so the terminal is never left attached after
            // this method returns.
            ProgressReporter.Detach(true);
        }

        // The audit is reached only after a successful search. Its values come from the caller's
        // criteria, not from the per-pair clones.
        if (AuditEnabled(context, AuditEventType.MessageSearch))
        {
            string dateRange;
            // The range is logged only for EvaluatedUtc, as From and To serialized with their kind
            // and joined by " - ". NotSpecified and any other value log null.
            switch (criteria.DateRange)
            {
                case MessageSearchCriteria.DateRangeEnum.EvaluatedUtc:
                    dateRange = DateTimeSerializer.SerializeWithKind(criteria.DateRangeFrom) + " - " + DateTimeSerializer.SerializeWithKind(criteria.DateRangeTo);
                    break;
                case MessageSearchCriteria.DateRangeEnum.NotSpecified:
                default:
                    dateRange = null;
                    break;
            }

            string priority;
            // The priority is logged by name for Low, Normal and High, and as null for
            // NotSpecified or any other value.
            switch (criteria.Priority)
            {
                case MessageSearchCriteria.PriorityEnum.Low:
                    priority = "Low";
                    break;
                case MessageSearchCriteria.PriorityEnum.Normal:
                    priority = "Normal";
                    break;
                case MessageSearchCriteria.PriorityEnum.High:
                    priority = "High";
                    break;
                case MessageSearchCriteria.PriorityEnum.NotSpecified:
                default:
                    priority = null;
                    break;
            }

            AuditSuccess(context, AuditEventType.MessageSearch,
                    "Query", criteria.Query,
                    "QuerySubject", criteria.QuerySubject,
                    "QueryFromToCcBcc", criteria.QueryFromToCcBcc,
                    "QueryMessageBody", criteria.QueryMessageBody,
                    "QueryAttachments", criteria.QueryAttachments,
                    "QueryAttachmentContents", criteria.QueryAttachmentContents,
                    "From", criteria.From,
                    "To", criteria.To,
                    "DateRange", dateRange,
                    "HasAttachments", criteria.HasAttachments,
                    "Priority", priority,
                    "SizeMin", criteria.SizeMin,
                    "SizeMax", criteria.SizeMax,
                    "Folder", criteria.Folder,
                    "FolderRecurse", criteria.FolderRecurse,
                    "FileGroupID", criteria.FileGroupID
            );
        }

        return asyncResult;
    }

    /// <summary>
    /// Lists one folder's messages for IMAP after a read check. It then passes the list, the folder
    /// and a .uidl file path for the folder's top-level folder to
    /// UidInfoProvider.ProvideUniqueIdInfo before returning the same list.
    /// </summary>
    MessageList ISessionHost<AccessContext>.MessageListImap(AccessContext context, string folder)
    {
        folder.Folder(nameof(folder));
        context.Require(p => p.HasArchiveAccess);

        // The lease is released in the finally block before any file work, so no store instance is
        // held during the UID step.
        InstanceLease handle = GetStoreHandle("MessageListImap");
        MessageList messages;

        try
        {
            context.Require(p => p.HasFolderAccess(handle, folder, FolderAccess.Read, true));

            messages = handle.Instance.MessageListImap(folder);
        }
        finally
        {
            handle?.Dispose();
        }

        // Every folder under the same top-level folder shares one .uidl file. The file is named
        // "Folder-" plus the file-name-safe form of the first path part, plus ".uidl".
        var topLevelFolder = folder.ToPath()[0];
        string imapPath = InternalGetImapServerPath();
        // CreateDirectory does nothing when the directory already exists, so it can run on every
        // call.
        Directory.CreateDirectory(imapPath);
        UidInfoProvider.ProvideUniqueIdInfo(
            Path.Combine(imapPath, "Folder-" + (FileNameHelper.CreateSafeFileName(topLevelFolder)) + ".uidl"),
            folder, messages);

        return messages;
    }

    /// <summary>
    /// The IMAP UID files live in the "IMAP Server" subdirectory of the service data directory.
    /// </summary>
    private string InternalGetImapServerPath() => Path.Combine(_dataDirectory, "IMAP Server");

    /// <summary>
    /// When checkBlockedAdminPreview is true, the folder read check is made with false as its last
    /// argument, otherwise with true. The store listing itself is the same in both cases and passes
    /// null as its first argument.
    /// </summary>
    MessageInfoList ISessionHost<AccessContext>.MessageList(AccessContext context, string folder, bool complete, bool checkBlockedAdminPreview)
    {
        folder.Folder(nameof(folder));
        context.Require(p => p.HasArchiveAccess);

        using (InstanceLease handle = GetStoreHandle("MessageList"))
        {
            context.Require(p => checkBlockedAdminPreview ? p.HasFolderAccess(handle, folder, FolderAccess.Read, false) : p.HasFolderAccess(handle, folder, FolderAccess.Read, true));
            return handle.Instance.MessageList(null, folder, complete);
        }
    }

    /// <summary>
    /// Read access is checked per message (gid, mid) while the lease is held, and the store fills
    /// the two out parameters directly.
    /// </summary>
    void ISessionHost<AccessContext>.MessageRetrieve(AccessContext context, int gid, long mid, bool includeMimeEntity, bool includeMimeEntityBodyData, out MessageArchiveInfo archiveInfo, out EmailValidator mimeEntity)
    {
        context.Require(p => p.HasArchiveAccess);

        using (InstanceLease handle = GetStoreHandle("MessageRetrieve"))
        {
            context.Require(p => p.HasMessageAccess(handle, gid, mid, FolderAccess.Read, true));
            handle.Instance.MessageRetrieve(gid, mid, includeMimeEntity, includeMimeEntityBodyData, out archiveInfo, out mimeEntity);
        }

        // Headers are filtered by admin status and by the message flags from archiveInfo. This
        // happens only when a MIME entity was requested, since mimeEntity is used only then.
        if (includeMimeEntity)
        {
            mimeEntity.HeaderString = HeaderFilter.FilterHeaderString(mimeEntity.HeaderString, context.Session.UserIsAdmin, (MessageFlags)archiveInfo.Flags);
        }

        // Content retrieval is audited only when both the entity and its body data were requested,
        // so header-only retrievals leave no audit entry.
        if (includeMimeEntity && includeMimeEntityBodyData && AuditEnabled(context, AuditEventType.MessageRetrieveContent))
        {
            AuditSuccess(context, AuditEventType.MessageRetrieveContent, "FileGroupID", gid, "MessageID", mid);
        }
    }

    /// <summary>
    /// Returns the data of entity eid of a message after the per-message read check. Unlike
    /// attachment and MIME stream retrieval, this call writes no audit entry.
    /// </summary>
    MSMemoryStream ISessionHost<AccessContext>.MessageRetrieveMimeEntityData(AccessContext context, int gid, long mid, long eid)
    {
        context.Require(p => p.HasArchiveAccess);

        using (InstanceLease handle = GetStoreHandle("MessageRetrieveMimeEntityData"))
        {
            context.Require(p => p.HasMessageAccess(handle, gid, mid, FolderAccess.Read, true));
            return handle.Instance.MessageRetrieveMimeEntityData(gid, mid, eid);
        }
    }

    /// <summary>
    /// Returns only the length of one entity's data, under the same per-message read check, and
    /// writes no audit entry.
    /// </summary>
    long ISessionHost<AccessContext>.MessageRetrieveMimeEntityDataLength(AccessContext context, int gid, long mid, long eid)
    {
        context.Require(p => p.HasArchiveAccess);

        using (InstanceLease handle = GetStoreHandle("MessageRetrieveMimeEntityDataLength"))
        {
            context.Require(p => p.HasMessageAccess(handle, gid, mid, FolderAccess.Read, true));
            return handle.Instance.MessageRetrieveMimeEntityDataLength(gid, mid, eid);
        }
    }

    /// <summary>
    /// The attachment stream is fetched under the lease, and the audit is written after the lease
    /// has been released.
    /// </summary>
    MSMemoryStream ISessionHost<AccessContext>.MessageRetrieveAttachment(AccessContext context, int gid, long mid, long eid)
    {
        context.Require(p => p.HasArchiveAccess);

        MSMemoryStream result;
        using (InstanceLease handle = GetStoreHandle("MessageRetrieveAttachment"))
        {
            context.Require(p => p.HasMessageAccess(handle, gid, mid, FolderAccess.Read, true));
            result = handle.Instance.MessageRetrieveAttachment(gid, mid, eid);
        }

        if (AuditEnabled(context, AuditEventType.MessageRetrieveContent))
        {
            AuditSuccess(context, AuditEventType.MessageRetrieveContent, "FileGroupID", gid, "MessageID", mid);
        }

        return result;
    }

    /// <summary>
    /// The store's last argument is the inverse of the admin flag, so non-admin sessions pass true;
    /// xralvirio is passed unchanged.
    /// </summary>
    MSMemoryStream ISessionHost<AccessContext>.MessageRetrieveMimeStream(AccessContext context, int gid, long mid, bool xralvirio)
    {
        context.Require(p => p.HasArchiveAccess);

        MSMemoryStream result;
        using (InstanceLease handle = GetStoreHandle("MessageRetrieveMimeStream"))
        {
            context.Require(p => p.HasMessageAccess(handle, gid, mid, FolderAccess.Read, true));
            result = handle.Instance.MessageRetrieveMimeStream(gid, mid, xralvirio, !context.Session.UserIsAdmin);
        }

        if (AuditEnabled(context, AuditEventType.MessageRetrieveContent))
        {
            AuditSuccess(context, AuditEventType.MessageRetrieveContent, "FileGroupID", gid, "MessageID", mid);
        }

        return result;
    }

    /// <summary>
    /// Headers are filtered inside the lease, using the flags the store returns with them.
    /// MessageRetrieve applies the same filter to its entity headers.
    /// </summary>
    string ISessionHost<AccessContext>.MessageRetrieveHeaders(AccessContext context, int gid, long mid)
    {
        context.Require(p => p.HasArchiveAccess);

        string headerString;
        using (InstanceLease handle = GetStoreHandle("MessageRetrieveHeaders"))
        {
            context.Require(p => p.HasMessageAccess(handle, gid, mid, FolderAccess.Read, true));
            headerString = handle.Instance.MessageRetrieveHeaders(gid, mid, out var flags);
            headerString = HeaderFilter.FilterHeaderString(headerString, context.Session.UserIsAdmin, flags);
        }
        return headerString;
    }

    /// <summary>
    /// Returns true when an admin must not preview the given message. Cloud special users are
    /// always blocked. No lease is taken when the cached compliance config does not block admin
    /// preview. Otherwise, only messages whose folder's first path part equals the admin's user
    /// name may be previewed.
    /// </summary>
    bool ISessionHost<AccessContext>.MessageIsAdminPreviewBlocked(AccessContext context, int gid, long mid)
    {
        context.Require(p => p.IsArchiveAdmin);

        // Never allow preview for cloud users
        if (IsCloudSpecialUser(context.Session.UserName))
        {
            return true;
        }

        // Compliance configs can specify to block admins from viewing messages (that do not belong to them). This
        // disabled features like the admin folder preview.
        ComplianceConfigCacheNeeded();
        if (!_complianceConfigCache.AdminPreviewBlocked)
        {
            return false;
        }

        using (InstanceLease handle = GetStoreHandle("MessageIsAdminPreviewBlocked"))
        {
            var path = handle.Instance.MessageGetFolder(gid, mid).ToPath();
            // A message whose folder gives no path parts is treated as not belonging to the admin
            // and is blocked.
            if (path == null || path.Length == 0)
            {
                return true;
            }

            // For a session user named "admin", a message whose folder path starts with "admin"
            // returns false; a message under any other first part returns true.
            return path[0] != context.Session.UserName;
        }
    }

    #endregion
    #region Sending messages

    /// <summary>
    /// Sends one plain-text message with an optional single attachment. Only archive access is
    /// required. Recipient, subject and body are validated and then normalized before the store
    /// sends them.
    /// </summary>
    void ISessionHost<AccessContext>.MessageSend(AccessContext context, string recipientEmailAddress, string subject, string bodyText, string attachmentFileName, string attachmentMimeType, MSMemoryStream attachmentStream)
    {
        context.Require(p => p.HasArchiveAccess);
        recipientEmailAddress.StringOrNull(nameof(recipientEmailAddress));
        subject.String(nameof(subject));
        bodyText.FormattedString(nameof(bodyText));
        attachmentFileName.StringOrNull(nameof(attachmentFileName));
        attachmentMimeType.StringOrNull(nameof(attachmentMimeType));

        // Normalize utils
        recipientEmailAddress = StringNormalizer.Normalize(recipientEmailAddress);
        subject = StringNormalizer.Normalize(subject);
        bodyText = StringNormalizer.Normalize(bodyText);

        using (InstanceLease handle = GetStoreHandle("MessageSend"))
        {
            handle.Instance.MessageSendPlainText(recipientEmailAddress, subject, bodyText, attachmentFileName, attachmentMimeType, attachmentStream);
        }
    }

    /// <summary>
    /// Sends several archived messages, each identified by file group ID and storage ID, to one
    /// recipient with the given subject and body.
    /// </summary>
    void ISessionHost<AccessContext>.MessageSendBulk(AccessContext context, string recipientEmailAddress,
        string subject, string bodyText, MessageIdentifier[] messageIdentifiers)
    {
        context.Require(p => p.HasArchiveAccess);
        recipientEmailAddress.StringOrNull(nameof(recipientEmailAddress));
        subject.String(nameof(subject));
        bodyText.FormattedString(nameof(bodyText));

        // Normalize utils
        recipientEmailAddress = StringNormalizer.Normalize(recipientEmailAddress);
        subject = StringNormalizer.Normalize(subject);
        bodyText = StringNormalizer.Normalize(bodyText);

        // A null array counts as zero here. More identifiers than
        // CreateStoreInstanceFailedLogLimit are rejected with a user error before any lease is
        // taken.
        if ((messageIdentifiers?.Length ?? 0) > CreateStoreInstanceFailedLogLimit)
        {
            throw new UserErrorException(RalviRio.ServiceFoundation.SR.MessageSendBulkLimitExceeded);
        }

        //Check for permissions for every message that is requested to be sent
        using (InstanceLease handle = GetStoreHandle("MessageSendBulk"))
        {
            // Every listed message gets its read-access check before the bulk send call, which
            // runs only after the loop has finished.
            foreach (var message in messageIdentifiers)
            {
                context.Require(p => p.HasMessageAccess(handle, message.FileGroupID, message.StorageID, FolderAccess.Read, true));
            }

            //Send messages
            handle.Instance.MessageSendPlainTextBulk(recipientEmailAddress, subject, bodyText, messageIdentifiers);
        }
    }

    #endregion
    #region Sessions

    /// <summary>
    /// The body is empty; the call performs no action of its own beyond reaching the host with its
    /// context.
    /// </summary>
    void ISessionHost<AccessContext>.SessionKeepAlive(AccessContext context)
    {
    }

    /// <summary>
    /// Authenticates by password, Windows identity or external authentication and returns a new
    /// session ID. It returns null, or throws a delay exception, on failure. The steps are: choose
    /// the kind of authentication, check it against the store (with an app password fallback),
    /// apply login rights and user-agent policy, decide whether an MFA code is still needed, audit,
    /// delay password attempts, and register the session only on success.
    /// </summary>
    MSBinaryString? ServiceHost.SessionLogin(RemoteClientInfo remoteInfo, ref string userName, string password, string clientCulture, string clientUICulture, string userAgent, string machineName, LoginFlags options, string trustedDeviceToken, out bool mfaCodeRequired, out string mfaSecret)
    {
        // Lowercasing first makes the admin/admin check, the store lookups and the login delay use
        // one form of the name regardless of client casing.
        if (userName != null)
            userName = userName.ToLowerInvariant();

        if (remoteInfo == null)
            throw new ArgumentNullException(nameof(remoteInfo));
        remoteInfo.IPAddress.String("remoteInfo.IPAddress");
        userName.UserNameOrNull(nameof(userName));
        password.PasswordOrNull(nameof(password));
        trustedDeviceToken.StringOrNull(nameof(trustedDeviceToken));
        clientCulture.StringOrNull(nameof(clientCulture));
        clientUICulture.StringOrNull(nameof(clientUICulture));
        userAgent.StringOrNull(nameof(userAgent));
        machineName.StringOrNull(nameof(machineName));

        // These defaults mean every early return reports that an MFA code is required and that no
        // secret is given.
        mfaCodeRequired = true;
        mfaSecret = null;

        // External authentication: 2nd phase, provide username but no password
        if (options.IsSet(LoginFlags.ExternalAuthentication))
        {
            // Still external authentication in progress
            if (userName == null)
                return null;

            // External authentication is completed once there is no plain password
            if (password != null)
                return null;
        }

        // The admin/admin pair is refused unless the request comes from a loopback address;
        // external authentication skips this check.
        if ((!options.IsSet(LoginFlags.ExternalAuthentication)) && userName == "admin" && password == "admin" && !remoteInfo.IPAddressIsLoopback)
        {
            return null; // Reject 'admin/admin' authentication attempts from remote sites
        }

        bool isWindowsAuthentication = false;
        var authenticationFailedAuditingReason = AuthenticationFailedAuditingReason.Unspecific;

        // Windows Authentication: no user name don't have a password
        if (userName == null)
        {
            // Without a user name the request must carry a Windows identity SID; otherwise login
            // fails at once.
            if (remoteInfo.IdentitySid == null)
                return null;

            using (InstanceLease handle = GetStoreHandle("SessionLogin"))
            {
                // Windows authentication only supported when AD authentication is active
                var list = new List<string> { null, "", "ActiveDirectory" };
                // The SID is resolved only when public.ldap.type is null, empty or
                // "ActiveDirectory". Any other type logs a warning and leaves userName null, so
                // the method returns null just below.
                if (list.Contains(handle.Instance.Properties["public.ldap.type"]))
                    userName = handle.Instance.UserLookupSid(remoteInfo.IdentitySid);
                else
                    Logger.Warn("Windows Authentication is only valid when ActiveDirectory is used.");
            }

            if (userName == null)
                return null;

            // Any password sent with a Windows login is dropped, so the store check runs without
            // it and with isPasswordAuthentication false.
            password = null;
            isWindowsAuthentication = true;
        }

        // If not windows authentication or external, password is required
        if ((!isWindowsAuthentication) && (!options.IsSet(LoginFlags.ExternalAuthentication)) && (password == null))
            return null;

        // True only for plain user name and password logins. It controls how UserAuthenticate
        // treats the password, whether the app password fallback applies, and whether LoginDelayer
        // is used.
        var isPasswordAuthentication = !isWindowsAuthentication && (!options.IsSet(LoginFlags.ExternalAuthentication));

        //Check whether user/password valid
        string userFullName;
        int userID;
        bool userIsAdmin;
        UserRights2 userRights;
        LoginPrivileges directoryAccessProtocol;
        MFAStatus mfaStatus;
        bool authenticateWithAppPassword;
        using (InstanceLease handle = GetStoreHandle("SessionLogin"))
        {
            // Store success is recorded as Unspecific and failure as WrongAuthenticationData.
            // Every later step decides by passing this value to IsAuthenticated.
            authenticationFailedAuditingReason = handle.Instance.UserAuthenticate(userName, password, isPasswordAuthentication, out userID, out userFullName, out userIsAdmin, out userRights, out directoryAccessProtocol, out AuthenticationType authSource, out mfaStatus)
                ? AuthenticationFailedAuditingReason.Unspecific
                : AuthenticationFailedAuditingReason.WrongAuthenticationData;

            // App passwords apply only to password logins of internally authenticated users whose
            // user agent ClientType reports as non-interactive.
            authenticateWithAppPassword = isPasswordAuthentication && authSource == AuthenticationType.Internal && ClientType.IsNonInteractiveSession(userAgent);
            // For such clients the password is retried as an app password when the normal check
            // failed or MFA is not disabled, and the second result replaces the first. So a
            // non-interactive client of an MFA user succeeds only with an app password.
            if (authenticateWithAppPassword && (!AuthenticationReasonExtensions.IsAuthenticated(authenticationFailedAuditingReason) || mfaStatus != MFAStatus.Disabled))
            {
                // Use as apppassword
                authenticationFailedAuditingReason = handle.Instance.UserAuthenticateAppPassword(userName, password)
                    ? AuthenticationFailedAuditingReason.Unspecific
                    : AuthenticationFailedAuditingReason.WrongAppPasswordAuthenticationData;
            }
        }

        #region Check user logon using company policies

        // If user authenticated correctly...
        if (AuthenticationReasonExtensions.IsAuthenticated(authenticationFailedAuditingReason))
        {
            // Check if user rights contain login right
            if ((!userIsAdmin) && ((userRights & (UserRights2.Login)) != UserRights2.Login))
                authenticationFailedAuditingReason = AuthenticationFailedAuditingReason.MissingLogonPrivilege;
            else
            {
                // DontValidateUserAgent skips the check of the user agent against the user's
                // directory access protocol.
                bool alwaysAllowLogin = options.IsSet(LoginFlags.DontValidateUserAgent);
                if (!alwaysAllowLogin)
                {
                    if (!ClientType.IsLoginAllowed(userAgent, directoryAccessProtocol))
                    {
                        authenticationFailedAuditingReason = AuthenticationFailedAuditingReason.UserAgentNotAllowedDenied;
                    }
                }
            }
        }
        #endregion

        bool trustedDeviceTokenValid = false;
        if (AuthenticationReasonExtensions.IsAuthenticated(authenticationFailedAuditingReason))
        {
            // Safe mode throws instead of returning null, so regular users get a distinct error;
            // admins continue.
            if (_safeMode && !userIsAdmin)
            {
                Logger.Warn("Safe Mode active. Login disabled for regular users.");
                throw new LoginDisabledBySafeModeException(SR.LoginErrorSafeModeActive);
            }

            // App password, Windows and external logins never require an MFA code.
            if (authenticateWithAppPassword || isWindowsAuthentication || options.IsSet(LoginFlags.ExternalAuthentication))
            {
                // First login step complete.
                // No MFA required for trusted users.
                mfaCodeRequired = false;
                mfaSecret = null;
            }
            else
            {
                // A trusted device token is validated against the user's ID and the time MFA was
                // initialized for the user; only a valid token skips MFA.
                if (trustedDeviceToken != null)
                {
                    using (InstanceLease handle = GetStoreHandle("SessionLogin"))
                    {
                        var mfaInitializationTime = handle.Instance.UserGetMfaInitializationTime(userName);
                        trustedDeviceTokenValid = handle.Instance.TrustedDeviceTokenValidate(trustedDeviceToken, userID, mfaInitializationTime);
                    }
                }

                if (trustedDeviceTokenValid)
                {
                    mfaCodeRequired = false;
                    mfaSecret = null;
                }
                else
                {
                    // Without a valid token, the MFA status decides. Active requires a code;
                    // Pending requires a code and also returns the user's MFA secret from the
                    // store; Disabled or any other value requires no code.
                    switch (mfaStatus)
                    {
                        case MFAStatus.Active:
                            mfaCodeRequired = true;
                            mfaSecret = null;
                            break;


                        case MFAStatus.Pending:
                            mfaCodeRequired = true;
                            using (InstanceLease handle = GetStoreHandle("SessionLogin"))
                            {
                                mfaSecret = handle.Instance.UserGetMFASecret(userName);
                            }
                            break;

                        case MFAStatus.Disabled:
                        default:
                            mfaCodeRequired = false;
                            mfaSecret = null;
                            break;
                    }
                }
            }
        }

        // The session is built even for failed logins so the audit context has one, but it is
        // registered only on success. The anti-XSRF token is a second, independent session ID
        // encoded as Base64, and UserInfoVersion is the user database version read atomically.
        var session = new UserSession
        {
            SessionID = InternalCreateSessionID(),
            AntiXsrfToken = Convert.ToBase64String(InternalCreateSessionID().ToByteArray()),
            UserInfoVersion = Interlocked.Read(ref UserDatabaseVersion),
            UserName = userName,
            UserFullName = userFullName,
            UserIsAdmin = userIsAdmin,
            UserRights = userRights,
            ClientCulture = clientCulture,
            ClientUICulture = clientUICulture,
            UserAgent = userAgent,
            MachineName = machineName,
            IPAddress = remoteInfo.IPAddress, // Set actually authenticated IP address.
            DontExpire = options.IsSet(LoginFlags.DontExpire),
            MfaCodeRequired = mfaCodeRequired
        };

        // DontAuditLogin suppresses login auditing entirely. Otherwise success is audited with how
        // the user logged in, and failure with the enum name of the reason.
        if (!options.IsSet(LoginFlags.DontAuditLogin))
        {
            var context = new AccessContext(_host.ProductType, remoteInfo, session, ReferenceEquals(session, _cloudSysAdminSession));
            if (AuditEnabled(context, AuditEventType.SessionLogin))
            {
                if (AuthenticationReasonExtensions.IsAuthenticated(authenticationFailedAuditingReason))
                {
                    AuditSuccess(context, AuditEventType.SessionLogin,
                        "MFACodeRequired", mfaCodeRequired,
                        "TrustedDeviceTokenProvided", trustedDeviceToken != null,
                        "TrustedDeviceTokenValid", trustedDeviceTokenValid,
                        "IsPasswordAuthentication", isPasswordAuthentication,
                        "IsWindowsAuthentication", isWindowsAuthentication,
                        "IsExternalAuthentication", options.IsSet(LoginFlags.ExternalAuthentication)
                    );
                }
                else
                {
                    Audit(context, AuditEventType.SessionLogin, false, null,
                        "FailureReason", Enum.GetName(typeof(AuthenticationFailedAuditingReason), authenticationFailedAuditingReason)
                    );
                }
            }
        }

        // Only password logins go through LoginDelayer, which receives the user name and whether
        // authentication succeeded; Windows and external logins keep errorTime at 0.
        int errorTime = 0;
        if (isPasswordAuthentication)
        {
            errorTime = LoginDelayer.DelayLogin(userName, AuthenticationReasonExtensions.IsAuthenticated(authenticationFailedAuditingReason));
        }

        if (AuthenticationReasonExtensions.IsAuthenticated(authenticationFailedAuditingReason))
        {
            SessionRegistry.Global.RegisterSession(session);
            Logger.Info($"User {userName} ({userFullName}) logged in successfully. MFA required: {mfaCodeRequired}, IsAdmin: {userIsAdmin}");
            return session.SessionID;
        }
        else
        {
            Logger.Error("User $ could not be logged in - authentication failed.", userName);
            // A failed login with a nonzero delay throws LoginDelayedException carrying the
            // seconds; otherwise the caller just gets null.
            if (errorTime != 0)
            {
                throw new LoginDelayedException($"Next login attempt in {errorTime} seconds.", errorTime);
            }
            else
            {
                return null;
            }
        }
    }

    /// <summary>
    /// Completes the second login step. If the registered session exists and still needs an MFA
    /// code, the store checks the code for the session user. On success the flag is cleared, the
    /// session is touched, and a trusted device token can be issued. The attempt is audited whether
    /// or not it succeeds.
    /// </summary>
    bool ServiceHost.UnlockSessionWithMfaCode(RemoteClientInfo remoteInfo, MSBinaryString sessionID, string mfaCode, bool requestTrustedDeviceToken, out string trustedDeviceToken)
    {
        var session = SessionRegistry.Global.FindSession(sessionID);
        // The context is built before the null test, so an unknown session ID still yields a
        // context for the audit. session may be null here.
        var context = new AccessContext(_host.ProductType, remoteInfo, session, ReferenceEquals(session, _cloudSysAdminSession));

        using (InstanceLease handle = GetStoreHandle("UnlockSessionWithMfaCode"))
        {
            bool success;
            if (session is null || !session.MfaCodeRequired)
            {
                success = false;
            }
            else
            {
                success = handle.Instance.UserProcessMfaCode(session.UserName, mfaCode);
            }

            if (AuditEnabled(context, AuditEventType.SessionUnlockWithMfaCode))
            {
                Audit(context, AuditEventType.SessionUnlockWithMfaCode, success, handle,
                    "TrustedDeviceTokenRequested", requestTrustedDeviceToken);
            }

            trustedDeviceToken = null;
            if (success)
            {
                session.MfaCodeRequired = false;
                session.Touch(); // was changed in regards with security
                if (requestTrustedDeviceToken)
                {
                    int userID = handle.Instance.UserLookupID(session.UserName);
                    // The token holds the user's ID and is serialized and encrypted by the store.
                    // SessionLogin later validates it together with the user's MFA initialization
                    // time.
                    trustedDeviceToken = handle.Instance.TrustedDeviceTokenSerializeAndEncrypt(new TrustedDeviceToken(userID));
                }
            }

            return success;
        }
    }

    /// <summary>
    /// Builds a 20-byte session ID. All 20 bytes are filled from the shared random generator, then
    /// bytes 0 to 15 are overwritten with a new GUID, leaving bytes 16 to 19 random.
    /// </summary>
    private static MSBinaryString InternalCreateSessionID()
    {
        byte[] result = new byte[20];

        // _rng is static and shared across calls, so each use is serialized under _rngLock.
        lock (_rngLock)
        {
            _rng.GetBytes(result); //fill up with random bytes
        }

        Buffer.BlockCopy(Guid.NewGuid().ToByteArray(), 0, result, 0, 16); //overwrites the first 16 bytes with guid data
        return new MSBinaryString(result);
    }

    /// <summary>
    /// Changes the session user's password after verifying the old one against the store. Accounts
    /// from directory services are refused. On success every other session of the user is removed
    /// while the calling session stays.
    /// </summary>
    void ISessionHost<AccessContext>.SessionChangePassword(AccessContext context, string oldPassword, string newPassword)
    {
        oldPassword.Password(nameof(oldPassword));
        newPassword.Password(nameof(newPassword));
        context.Require(p => p.HasArchiveAccess);
        context.Require(p => p.CanChangePassword);

        string userName = context.Session.UserName;

        // The new password is checked by CheckPassword for this user before any store lease is
        // taken.
        CheckPassword(newPassword, userName);

        //Could be directory-based credentials - we will have to check current password first.
        using (InstanceLease handle = GetStoreHandle("SessionChangePassword"))
        {
            //Check whether old password is correct
            if (!handle.Instance.UserAuthenticate(userName, oldPassword, true, out var userID, out var userFullName, out var userIsAdmin, out var userRights, out LoginPrivileges directoryAccessProtocol, out AuthenticationType authSource, out MFAStatus mfaStatus))
            {
                throw new UserErrorException(SR.ChangePwdOldIncorrect, ApiErrorCode.AuthenticationFailed);
            }

            if (authSource == AuthenticationType.DirectoryServices)
            {
                throw new ServerException("Only users with integrated authentication can change their password.", ApiErrorCode.Conflict);
            }

            handle.Instance.UserSetPassword(userName, newPassword, userID);
        }

        // Other sessions of the user are unregistered so they must log in again; the calling
        // session keeps working.
        SessionRegistry.Global.UnregisterUserSessionsExceptThis(context.Session.UserName, context.Session.SessionID);

        if (AuditEnabled(context, AuditEventType.UserSetPassword))
        {
            AuditSuccess(context, AuditEventType.UserSetPassword,
                    "UserName", userName
            );
        }
    }

    /// <summary>
    /// The audit is written before the session is unregistered, while the context's session is
    /// still in the registry.
    /// </summary>
    void ISessionHost<AccessContext>.SessionLogout(AccessContext context)
    {
        if (AuditEnabled(context, AuditEventType.SessionLogout))
        {
            AuditSuccess(context, AuditEventType.SessionLogout);
        }

        Logger.Info("User $ ($) logged out.", context.Session.UserName, context.Session.UserFullName);
        SessionRegistry.Global.UnregisterSession(context.Session.SessionID);
    }

    /// <summary>
    /// Removes a session by ID with no context, rights check, audit or log entry.
    /// </summary>
    void ServiceHost.SessionLogoutUnchecked(MSBinaryString sessionID)
    {
        SessionRegistry.Global.UnregisterSession(sessionID);
    }

    string ISessionHost<AccessContext>.SessionGetUserName(AccessContext context)
    {
        return context.Session.UserName;
    }

    bool ISessionHost<AccessContext>.SessionGetUserIsAdmin(AccessContext context)
    {
        return context.Session.UserIsAdmin;
    }

    string ISessionHost<AccessContext>.SessionGetAntiXsrfToken(AccessContext context)
    {
        return context.Session.AntiXsrfToken;
    }

    /// <summary>
    /// Checks a user name and password without creating a session. The store gets the name as
    /// given, while LoginDelayer gets it lowercased. A failure with a pending delay throws instead
    /// of returning false.
    /// </summary>
    bool ISessionHost<AccessContext>.SessionValidateCredentials(AccessContext context, string username, string password)
    {
        bool authenticationFailedAuditingReason;
        using (InstanceLease handle = GetStoreHandle("SessionValidateCredentials"))
        {
            authenticationFailedAuditingReason = handle.Instance.UserAuthenticate(username, password, true, out _, out _, out var _, out var _, out _, out var _, out var _);
        }

        int errorTime = LoginDelayer.DelayLogin(username?.ToLowerInvariant(), authenticationFailedAuditingReason);
        if (!authenticationFailedAuditingReason && errorTime != 0)
        {
            throw new LoginDelayedException($"Next login attempt in {errorTime} seconds.", errorTime);
        }

        return authenticationFailedAuditingReason;
    }

    /// <summary>
    /// Follows the same pattern as credential validation but checks the user's app password instead
    /// of the account password.
    /// </summary>
    bool ISessionHost<AccessContext>.SessionValidateAppPassword(AccessContext context, string username, string password)
    {
        bool valid;
        using (InstanceLease handle = GetStoreHandle("SessionValidateAppPassword"))
        {
            valid = handle.Instance.UserAuthenticateAppPassword(username, password);
        }

        int errorTime = LoginDelayer.DelayLogin(username?.ToLowerInvariant(), valid);
        if (!valid && errorTime != 0)
        {
            throw new LoginDelayedException($"Next login attempt in {errorTime} seconds.", errorTime);
        }

        return valid;
    }

    /// <summary>
    /// Only archive admins may list active sessions; the list is built by the global registry.
    /// </summary>
    ActiveSession[] ISessionHost<AccessContext>.ActiveSessionList(AccessContext context)
    {
        context.Require(p => p.IsArchiveAdmin);

        return SessionRegistry.Global.CreateActiveSessionList();
    }

    #endregion
    #region FileGroups (Archive Stores)

    /// <summary>
    /// In the given list of <paramref name="auditPropsAndValues"/>, add 'Key1', 'Value1', 'Key2', 'Value2', ...
    /// with the relevant information regarding the given <paramref name="properties"/>.
    /// </summary>
    private static void FileGroupPropertiesToAuditPropsAndValues(FileGroupProperties properties, List<object> auditPropsAndValues)
    {
        // Adds each non-null value as its key followed by the value, so the list stays in
        // key/value pairs; a null value is skipped together with its key.
        Action<string, string> addIfNotNull = (key, value) =>
        {
            if (value != null)
            {
                auditPropsAndValues.Add(key);
                auditPropsAndValues.Add(value);
            }
        };

        addIfNotNull("Type", properties.Type);
        addIfNotNull("ServerName", properties.ServerName);
        addIfNotNull("DatabaseName", properties.DatabaseName);
        addIfNotNull("DatabasePath", properties.DatabasePath);
        addIfNotNull("UserName", properties.UserName);
        addIfNotNull("ContentPath", properties.ContentPath);
        addIfNotNull("IndexPath", properties.IndexPath);
    }

    /// <summary>
    /// Attaches a file group with the given properties and requested state and returns the ID the
    /// store reports. Only system admins may do this. The audit lists the ID, name, non-null
    /// properties and requested state as key/value pairs.
    /// </summary>
    int ISessionHost<AccessContext>.FileGroupAttach(AccessContext context, string name, FileGroupProperties properties, FileGroupState requestedState)
    {
        name.String(nameof(name));

        if (properties == null)
            throw new ArgumentNullException(nameof(properties));

        context.Require(p => p.IsSysAdmin);

        int fileGroupID;
        using (InstanceLease handle = GetStoreHandle("FileGroupAttach"))
        {
            fileGroupID = handle.Instance.FileGroupAttach(name, properties, requestedState);
        }

        if (AuditEnabled(context, AuditEventType.FileGroupAttach))
        {
            // The Add calls run in key/value order, so the array handed to AuditSuccess stays
            // correctly paired.
            var auditDetails = new List<object>();
            auditDetails.Add("FileGroupID");
            auditDetails.Add(fileGroupID);
            auditDetails.Add("FileGroupName");
            auditDetails.Add(name);
            FileGroupPropertiesToAuditPropsAndValues(properties, auditDetails);
            auditDetails.Add("FileGroupRequestedState");
            auditDetails.Add(requestedState);

            AuditSuccess(context, AuditEventType.FileGroupAttach, auditDetails.ToArray());
        }

        return fileGroupID;
    }

    #endregion
}
