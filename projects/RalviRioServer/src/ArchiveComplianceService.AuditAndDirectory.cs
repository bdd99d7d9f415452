/*
 * Serves the session-facing operations for worker run results, the audit log, compliance settings
 * and directory users, and checks the caller's rights before it touches the store. Each operation
 * takes a store lease from GetStoreHandle for the length of its work and disposes it before
 * returning. Audit writes go through Audit, which either reuses a lease passed in by the caller or
 * opens its own. AuditEnabled decides whether an event is recorded, using the product edition, the
 * caller and the lazily built _complianceConfigCache. DirectorySync compares directory users with
 * stored users and adds, updates or deletes them, or only reports the changes when dryRun is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Duende.IdentityModel.Client;
using RalviRio.Common.Interfaces;
using RalviRio.Common.Types;
using RalviRio.Core;
using RalviRio.ServiceFoundation;
using AuthenticationType2 = RalviRio.Common.Communication.AuthenticationSessionType;

internal sealed partial class ArchiveComplianceService : IDisposable, ISessionHost<AccessContext>, ServiceHost
{
    /// <summary>
    /// Records the outcome of one worker run. A run is keyed by either a profileID or a tempName,
    /// never both; both may be null. The type character picks the right the caller needs: 'B' and
    /// 'I' need archive rights, 'E' needs export rights.
    /// </summary>
    void ISessionHost<AccessContext>.WorkerResultAdd(AccessContext context, long? profileID, string tempName, char type, int result, DateTime startTime, DateTime completeTime, string machineName, int itemsArchived, WorkerResultReport report)
    {
        // When both keys are supplied, the call is rejected before any rights or store work is
        // done.
        if (profileID != null && tempName != null)
            throw new ArgumentOutOfRangeException(nameof(tempName));

        ArgumentValidator.ProfileType(type, nameof(type));

        switch (type)
        {
            case 'B':
                context.Require(p => p.CanArchiveMessages);
                break;
            case 'E':
                context.Require(p => p.CanExportMessages);
                break;
            case 'I':
                context.Require(p => p.CanArchiveMessages);
                break;
            // Any type character other than 'B', 'E' or 'I' is refused as access denied, not as a
            // bad argument.
            default:
                throw new ServerAccessDeniedException();
        }


        using (var handle = GetStoreHandle(nameof(ISessionHost<AccessContext>.WorkerResultAdd)))
        {
            // Non-admin is worker that belongs to a profile. Check that the profile indeed belongs to the user.
            if (!context.Session.UserIsAdmin && profileID != null)
            {
                ProfileList list = handle.Instance.ProfileList(profileID, null, null);
                // Exactly one profile must match the ID; zero or several matches both fail here.
                if (list.Count != 1)
                    throw new Exception("Profile not found.");

                Profile2 profile = list[0];

                if (profile.Type != type)
                    throw new ServerAccessDeniedException();

                // Owner names are compared without regard to case, so "Alice" and "alice" count as
                // the same owner.
                if (String.Compare(profile.Owner, context.Session.UserName, StringComparison.InvariantCultureIgnoreCase) != 0)
                    throw new ServerAccessDeniedException();
            }
            // The store gets the caller's session user name, not a value from the client, so a
            // result is always stored under the user who reported it.
            handle.Instance.WorkerResultAdd(context.Session.UserName, profileID, tempName, type, result, startTime, completeTime, machineName, itemsArchived, report);
        }
    }

    /// <summary>
    /// Lists worker results in a UTC date range. A null userName asks for the results of all users
    /// and needs archive admin rights. A non-null userName must be the caller's own name, compared
    /// without case.
    /// </summary>
    WorkerResultList ISessionHost<AccessContext>.WorkerResultList(AccessContext context, DateRange dateRangeUtc, long? profileID, string userName)
    {
        // Uese can only get results that belong to them.
        // Tool users (backup, import, export) can only get results that belong to profiles.
        if (userName == null)
        {
            context.Require(p => p.IsArchiveAdmin);
        }
        else
        {
            context.Require(p => p.CanArchiveMessages || p.CanModifyArchiveProfiles || p.CanExportMessages || p.CanModifyExportProfiles);

            if (String.Compare(userName, context.Session.UserName, StringComparison.InvariantCultureIgnoreCase) != 0)
                throw new ServerAccessDeniedException();
        }


        using (var handle = GetStoreHandle(nameof(ISessionHost<AccessContext>.WorkerResultList)))
        {
            // The store query runs before any trimming, so callers who are not admins may get back
            // fewer results than the store returned.
            WorkerResultList results = handle.Instance.WorkerResultList(dateRangeUtc, profileID, userName);

            // Filter results based on caller user rights. Remove all results that are of no use for this user.
            // Note: Being a admin is sufficient to access everything.
            if (!context.Session.UserIsAdmin)
            {
                // Import ('I') and 'B' results are kept only for users with Import or
                // ModifyImportProfiles rights, and export ('E') results only for users with Export
                // or ModifyExportProfiles rights. A user with just Export rights sees only 'E'
                // entries.
                if (!EnumFlags.IsSet(context.Session.UserRights, UserRights2.Import) && !EnumFlags.IsSet(context.Session.UserRights, UserRights2.ModifyImportProfiles))
                    results.RemoveAll(m => (m.Type == 'I' || m.Type == 'B'));

                if (!EnumFlags.IsSet(context.Session.UserRights, UserRights2.Export) && !EnumFlags.IsSet(context.Session.UserRights, UserRights2.ModifyExportProfiles))
                    results.RemoveAll(m => m.Type == 'E');
            }

            return results;
        }
    }

    /// <summary>
    /// Returns the stored report of one worker run. The store also hands back the run's owner and
    /// type, and for callers who are not admins the access check rests on those values.
    /// </summary>
    WorkerResultReport ISessionHost<AccessContext>.WorkerResultDownloadReport(AccessContext context, long workerResultID)
    {
        using (var handle = GetStoreHandle(nameof(ISessionHost<AccessContext>.WorkerResultDownloadReport)))
        {
            string userName;
            char type;
            // The report is read before the access check, because the owner and type needed for
            // that check come out of this same call.
            WorkerResultReport report = handle.Instance.WorkerResultDownloadReport(workerResultID, out userName, out type);

            // Non-admin can only download their own worker results + only work with the required user rights
            if (!context.Session.UserIsAdmin)
            {
                // A caller who is not an admin may read only reports of runs they reported
                // themselves; names are compared without case.
                if (String.Compare(userName, context.Session.UserName, StringComparison.InvariantCultureIgnoreCase) != 0)
                    throw new ServerAccessDeniedException();

                // For reports, holding the matching "modify profiles" right is also enough, which
                // is a wider set of rights than WorkerResultAdd requires.
                switch (type)
                {
                    case 'B':
                        context.Require(p => p.CanArchiveMessages || p.CanModifyArchiveProfiles);
                        break;
                    case 'E':
                        context.Require(p => p.CanExportMessages || p.CanModifyExportProfiles);
                        break;
                    case 'I':
                        context.Require(p => p.CanArchiveMessages || p.CanModifyArchiveProfiles);
                        break;
                    default:
                        throw new ServerAccessDeniedException();
                }
            }

            return report;
        }
    }

    /// <summary>
    /// Builds the compliance cache only when it is still null. Callers that need fresh settings
    /// must call UpdateComplianceConfigCache, which always rebuilds it.
    /// </summary>
    private void ComplianceConfigCacheNeeded()
    {
        if (_complianceConfigCache == null)
            UpdateComplianceConfigCache();
    }

    /// <summary>
    /// Reads the compliance settings from the store properties and swaps a new AuditConfiguration
    /// into _complianceConfigCache as one object.
    /// </summary>
    private void UpdateComplianceConfigCache()
    {
        using (InstanceLease handle = GetStoreHandle(nameof(UpdateComplianceConfigCache)))
        {

            // Determine the set of configurable audit events.
            // The "Usage" must be correct and it must be ENABLED.

            var enabledEventTypes = new List<AuditEventType>();

            // Walks every AuditEventType value and keeps those that this product edition uses and
            // that are either locked on or switched on with a property value of exactly "1".
            foreach (AuditEventType e in Enum.GetValues(typeof(AuditEventType)))
            {
                AuditEventInfo d = AuditEventCatalog.Get(e);

                if (!d.IsUsed(_host.ProductType))
                    continue;

                bool enabled = d.IsEnabledLocked;

                if (!enabled)
                {
                    // The property key for each event is its catalog name. Any value other than
                    // "1", or a missing value, leaves the event off unless it is locked on.
                    string tag2 = AuditEventNames.FromAuditEventType(e);
                    string isEnabled = handle.Instance.Properties.ReadString(tag2);
                    if (isEnabled == "1")
                        enabled = true;
                }

                if (enabled)
                    enabledEventTypes.Add(e);
            }

            bool adminPreviewBlocked = false;
            // On the Home edition the admin-preview flag is never read and stays false.
            if (_host.ProductType != ProductType.Home)
            {
                if (handle.Instance.Properties.ReadString("compliance.adminPreviewBlocked") == "1")
                    adminPreviewBlocked = true;
            }

            // The legal-hold flag is on only when the property is exactly "1". The password-policy
            // flag below works the other way: a missing property counts as "1", so it is on by
            // default and off only when set to another value such as "0".
            bool globalLegalHoldEnabled = (handle.Instance.Properties.ReadString("compliance.globalLegalHoldEnabled") == "1");

            // Check enablement of password policy enforcement in RalviRio Home / Server / CE
            bool checkComplexPassword = ((handle.Instance.Properties.ReadString("compliance.passwordPolicyEnabled") ?? "1") == "1");

            RetentionPolicies retentionPolicies = handle.Instance.RetentionPoliciesRead();

            // All five settings are kept together, so a later rebuild replaces them at once.
            _complianceConfigCache = new AuditConfiguration(enabledEventTypes.ToArray(), adminPreviewBlocked, retentionPolicies, globalLegalHoldEnabled, checkComplexPassword);
        }
    }

    /// <summary>
    /// Hands the context a callback that loads the cache if needed and returns the stored
    /// admin-preview flag. The context decides whether it calls that callback.
    /// </summary>
    private bool EffectiveIsAdminPreviewBlocked(AccessContext context)
    {
        return context.EffectiveIsAdminPreviewBlocked(() =>
        {
            ComplianceConfigCacheNeeded();
            return _complianceConfigCache.AdminPreviewBlocked;
        });
    }

    /// <summary>
    /// Decides whether an event is recorded, checking in order: never on Home; only if the event's
    /// usage flags include this edition; always for admins, except for MessageRetrieveContent;
    /// always for cloud special users; always for locked events; and otherwise only if the event is
    /// in the cached enabled list.
    /// </summary>
    private bool AuditEnabled(AccessContext context, AuditEventType eventType)
    {
        if (_host.ProductType == ProductType.Home)
            return false;

        var ae = AuditEventCatalog.Get(eventType);

        // Is this event type enabled on this edition?
        if (_host.ProductType == ProductType.ServiceProviderEdition)
        {
            // Service-provider installs check the cloud-edition usage bit; every other edition
            // that is not Home checks the on-premises bit.
            if (!EnumFlags.IsSet(ae.Usage, AuditUsage.RalviRioCloudEdition))
                return false;
        }
        else //OnPrem
        {
            if (!EnumFlags.IsSet(ae.Usage, AuditUsage.ZaldeLio))
                return false;
        }

        // Always audit administrators, except for MessageRetrieveContent.
        if (context.Session.UserIsAdmin &&
            !EnumFlags.In(eventType, AuditEventType.MessageRetrieveContent))
        {
            return true;
        }

        // This test comes before the locked and configured checks, so cloud special users are
        // audited even for events that are switched off.
        if (IsCloudSpecialUser(context.Session.UserName))
            return true;

        // Is this event locked?
        if (ae.IsEnabledLocked)
            return true;

        // Only this final step reads the compliance cache, so earlier exits never trigger a store
        // read.
        ComplianceConfigCacheNeeded();

        // Is this event type enabled in Compliance settings?
        return Array.IndexOf(_complianceConfigCache.EnabledEventTypes, eventType) != -1;
    }

    /// <summary>
    /// Exposes the same audit decision to session callers without changing it.
    /// </summary>
    bool ISessionHost<AccessContext>.AuditEnabled(AccessContext context, AuditEventType eventType)
    {
        return AuditEnabled(context, eventType);
    }

    /// <summary>
    /// Audits a profile run reported by a client. props must be non-empty and values must be the
    /// same length; each property name is validated, but the values are not.
    /// </summary>
    void ISessionHost<AccessContext>.AuditProfileRun(AccessContext context, bool success, char type, string[] props, string[] values)
    {
        ArgumentValidator.ProfileType(type, nameof(type));
        if (props == null)
            throw new ArgumentNullException(nameof(props));
        if (props.Length == 0)
            throw new ArgumentOutOfRangeException(nameof(props));
        if (values == null)
            throw new ArgumentNullException(nameof(values));
        if (values.Length != props.Length)
            throw new ArgumentOutOfRangeException(nameof(values));
        foreach (string prop in props)
            ArgumentValidator.String(prop, nameof(props) + "[]");

        context.Require(p => p.HasArchiveAccess);

        AuditEventType eventType;
        // Both 'B' and 'I' runs are logged as ProfileRunArc, and 'E' runs as ProfileRunExp.
        switch (type)
        {
            case 'B':
                eventType = AuditEventType.ProfileRunArc;
                break;
            case 'I':
                eventType = AuditEventType.ProfileRunArc;
                break;
            case 'E':
                eventType = AuditEventType.ProfileRunExp;
                break;
            default:
                throw new InvalidOperationException();
        }

        if (AuditEnabled(context, eventType))
        {
            // Interleaves names and values into the flat pair form that Audit expects; props
            // ["A","B"] with values ["1","2"] becomes ["A","1","B","2"].
            ArrayList props_values = new ArrayList();
            for (int i = 0; i < props.Length; i++)
            {
                props_values.Add(props[i]);
                props_values.Add(values[i]);
            }

            // A null lease makes Audit open and dispose its own store lease.
            Audit(context, eventType, success, null, props_values.ToArray());
        }
    }

    /// <summary>
    /// Reads audit events in the half-open range [from, to), keeps at most maxResults of them and
    /// reports through the out flag whether anything was left out.
    /// </summary>
    AuditEventRecord[] ISessionHost<AccessContext>.AuditLogReadEvents(AccessContext context,
        Guid terminalID, DateTime fromTimestampIncluding, DateTime toTimestampExcluding, string filterEventType, string filterUserName, bool? filterSuccess,
        int maxResults, out bool resultContainsAllResults)
    {
        ArgumentValidator.StringOrNull(filterEventType, nameof(filterEventType));
        ArgumentValidator.UserNameOrNull(filterUserName, nameof(filterUserName));

        context.Require(p => p.IsArchiveAdmin);

        // Progress output is tied to the client's terminal for this call and released in the
        // finally block, even when the read fails.
        ProgressReporter.Attach(terminalID);
        try
        {
            List<AuditEventRecord> results = new List<AuditEventRecord>();

            using (InstanceLease handle = GetStoreHandle(nameof(ISessionHost<AccessContext>.AuditLogReadEvents)))
            {
                bool tempResultContainsAllResults = true;
                handle.Instance.AuditLogReadEvents(fromTimestampIncluding, toTimestampExcluding, filterEventType, filterUserName, filterSuccess, auditEvent =>
                {
                    // The store stops at the first event that no longer fits. With maxResults 2
                    // and three events, two are kept, the third returns false and the flag turns
                    // false. With exactly two events the flag stays true, and with maxResults 0
                    // the first event already turns it false.
                    if (results.Count >= maxResults)
                    {
                        tempResultContainsAllResults = false;
                        return false;
                    }
                    results.Add(auditEvent);
                    return true;
                });
                // The out parameter is assigned only after the store call returns, because an out
                // parameter cannot be captured inside the lambda.
                resultContainsAllResults = tempResultContainsAllResults;
            }


            // Events are sorted by timestamp, oldest first, after collection, so the result order
            // does not depend on the order the store delivered them in.
            results.Sort((a, b) => a.Timestamp.CompareTo(b.Timestamp));
            return results.ToArray();
        }
        finally
        {
            ProgressReporter.Detach(true);
        }
    }

    /// <summary>
    /// Audit something.
    /// </summary>
    /// <param name="handle">the store handle that is to be used</param>
    private void AuditSuccess(AccessContext context, AuditEventType eventType, InstanceLease handle, params object[] propsAndValues)
    {
        // Records a successful event on the caller's lease, so that lease must still be open.
        Audit(context, eventType, true, handle, propsAndValues);
    }

    private void AuditSuccess(AccessContext context, AuditEventType eventType, params object[] propsAndValues)
    {
        // Records a successful event on a store lease opened just for this write.
        Audit(context, eventType, true, null, propsAndValues);
    }

    /// <summary>
    /// Method to write an audit record with the current UTC time as its time stamp.
    /// </summary>
    private void Audit(AccessContext context, AuditEventType eventType, bool success, InstanceLease handle, params object[] propsAndValues)
    {
        // The timestamp is taken before any formatting or store work. propsAndValues must
        // alternate a string name and a value; with an odd count, the read at i + 1 runs past the
        // end and throws.
        DateTime ts = DateTime.UtcNow;
        // The thread's UI culture is switched to the process UI culture during the write and put
        // back in finally, even if the store write throws.
        CultureInfo saved = Thread.CurrentThread.CurrentUICulture;
        Thread.CurrentThread.CurrentUICulture = MSEnv.ProcessUICulture;
        try
        {
            var props = new List<string>();
            var values = new List<string>();

            if (propsAndValues != null)
            {
                for (int i = 0; i < propsAndValues.Length; i += 2)
                {
                    props.Add((string)propsAndValues[i]);

                    // A null value is stored as an empty string; other values are stored as their
                    // ToString text.
                    object value = propsAndValues[i + 1];
                    if (value != null)
                        values.Add(value.ToString() ?? string.Empty);
                    else
                        values.Add(string.Empty);
                }
            }

            // Add remote end point to all audits.
            props.Add("IdentityRemoteEndPoint");
            // Every record also carries three identity properties: the remote IP address, the
            // workstation name and the user agent, all taken from the context.
            values.Add(context.RemoteInfo.IPAddress);

            // Add WorkstationName to all audits
            props.Add("IdentityWorkstationName");
            values.Add(context.Session.MachineName);

            // Add UserAgent to all audits.
            props.Add("IdentityUserAgent");
            values.Add(context.Session.UserAgent);

            // A lease passed in by the caller is used but not disposed here; only a lease opened
            // in the else branch is disposed.
            if (handle != null)
            {
                handle.Instance.AuditLogWriteEvent(ts, eventType, context.Session.UserName, success, props.ToArray(), values.ToArray());
            }
            else
            {
                using (handle = GetStoreHandle(nameof(Audit)))
                {
                    handle.Instance.AuditLogWriteEvent(ts, eventType, context.Session.UserName, success, props.ToArray(), values.ToArray());
                }
            }
        }
        finally
        {
            Thread.CurrentThread.CurrentUICulture = saved;
        }
    }

    /// <summary>
    /// Returns one day's audit log as a CSV stream and writes a progress line saying whether any
    /// log existed for that date.
    /// </summary>
    MSMemoryStream ISessionHost<AccessContext>.AuditLogGetExportDataForDate(AccessContext context, Guid terminalID, DateTime date)
    {
        context.Require(p => p.IsArchiveAdmin);

        ProgressReporter.Attach(terminalID);

        try
        {
            using (InstanceLease handle = GetStoreHandle(nameof(ISessionHost<AccessContext>.AuditLogGetExportDataForDate)))
            {
                ProgressReporter.SafeToCancel();
                MSMemoryStream result = handle.Instance.AuditLogReadEventsAsCsvStream(date);
                // A stream shorter than the header length in the comment below is treated as a day
                // with no log; any longer stream is reported as created.
                const int lenCsvHeaderWithNewline = 5; //48,13,10,13,10 "0\r\n\r\n"
                if (result.Length < lenCsvHeaderWithNewline)
                    ProgressReporter.WriteLine(SR.AuditLogExportNoLogForDate(date));
                else
                    ProgressReporter.WriteLine(SR.AuditLogExportCreatedLogForDate(date));

                return result;
            }
        }
        finally
        {
            ProgressReporter.Detach(true);
        }
    }

    /// <summary>
    /// Deletes the audit log files of one past day. This needs archive admin rights and is refused
    /// to cloud archive admins. The deletion is itself audited, with success false if any file
    /// failed.
    /// </summary>
    void ISessionHost<AccessContext>.AuditLogDeleteLogFilesForDate(AccessContext context, Guid terminalID, DateTime date, string reason)
    {
        context.Require(p => p.IsArchiveAdmin && !p.IsCloudArchiveAdmin);

        // The check uses the UTC day: a date of today or any later day is refused, and only
        // yesterday or earlier goes on.
        if (date.Date >= DateTime.UtcNow.Date)
            throw new NotSupportedException("Deleting audit log files newer than yesterday is not supported.");

        ProgressReporter.Attach(terminalID);

        try
        {
            using (InstanceLease handle = GetStoreHandle(nameof(ISessionHost<AccessContext>.AuditLogDeleteLogFilesForDate)))
            {
                ProgressReporter.SafeToCancel();
                ProgressReporter.WriteLine(SR.AuditLogExportDeleteLogForDate(date));

                // The store reports one entry per file, with a null exception when that file was
                // deleted and the thrown exception when it was not.
                List<(string FilePath, Exception ThrownException)> fileDeleteResults = handle.Instance.AuditLogDeleteLogfilesForDate(date).ToList();

                List<object> auditProps = new List<object>
                {
                    "Username", context.Session.UserFullName,
                    "DateToDelete", date.ToShortDateString(),
                    "Reason", reason,
                    "DeletedFiles", JoinFileNames(fileDeleteResults, true)
                };

                // The audit entry is written whether or not deletes failed, so every attempt is
                // logged before any error reaches the client.
                bool anyDeleteFailed = fileDeleteResults.Any(r => r.ThrownException != null);

                if (anyDeleteFailed)
                {
                    auditProps.AddRange(new object[]
                    {
                        "FailedToDeleteFiles", JoinFileNames(fileDeleteResults, false)
                    });
                }

                // The caller's open lease is passed on, so the audit write shares this lease
                // instead of opening a second one.
                Audit(context, AuditEventType.AuditLogFilesDeleted, !anyDeleteFailed, handle,
                    auditProps.ToArray());

                // Throwing to inform the client about the failed deleted.
                if (anyDeleteFailed)
                {
                    (string FilePath, Exception ThrownException) firstFailedFile = fileDeleteResults.First(r => r.ThrownException != null);
                    // Only the first failure is shown and thrown; later failures appear only in
                    // the FailedToDeleteFiles audit property.
                    ProgressReporter.WriteLine(SR.AuditLogExportErrorDeletingLogForDate(Path.GetFileName(firstFailedFile.FilePath), $"{firstFailedFile.ThrownException.GetType().Name}:{firstFailedFile.ThrownException.Message}"));
                    throw firstFailedFile.ThrownException;
                }
            }
        }
        finally
        {
            ProgressReporter.Detach(true);
        }
    }

    /// <summary>
    /// Forwards a percentage to the progress output of the given terminal, attaching and detaching
    /// around that one call.
    /// </summary>
    void ISessionHost<AccessContext>.AuditLogSetPercentProgress(AccessContext context, Guid terminalID, int progress)
    {
        context.Require(p => p.IsArchiveAdmin);

        ProgressReporter.Attach(terminalID);

        try
        {
            ProgressReporter.SetPercentProgress(progress);
        }
        finally
        {
            ProgressReporter.Detach(true);
        }
    }

    /// <summary>
    /// Asks the store for the date of the oldest audit log file; this needs archive admin rights.
    /// </summary>
    DateTime ISessionHost<AccessContext>.AuditLogGetOldestLogFileDate(AccessContext context)
    {
        context.Require(p => p.IsArchiveAdmin);

        using (InstanceLease handle = GetStoreHandle(nameof(ISessionHost<AccessContext>.AuditLogGetOldestLogFileDate)))
            return handle.Instance.AuditLogGetOldestLogfileDate();
    }

    /// <summary>
    /// Returns the directory groups as the store reports them; this needs archive admin rights.
    /// </summary>
    DirectoryGroup[] ISessionHost<AccessContext>.DirectoryGetGroups(AccessContext context)
    {
        context.Require(p => p.IsArchiveAdmin);

        using (InstanceLease handle = GetStoreHandle(nameof(ISessionHost<AccessContext>.DirectoryGetGroups)))
            return handle.Instance.DirectoryGetGroups();
    }

    /// <summary>
    /// Compares directory users with stored users and returns the directory list with a State on
    /// each entry. When dryRun is false the changes are also written and audited. Users removed
    /// from the directory are added at the end with State Deleted.
    /// </summary>
    DirectoryUser[] ISessionHost<AccessContext>.DirectorySync(AccessContext context, bool dryRun)
    {
        context.Require(p => p.IsArchiveAdmin);

        using (InstanceLease handle = GetStoreHandle(nameof(ISessionHost<AccessContext>.DirectorySync)))
        {
            // The directory users are read before the lock is taken; only the compare-and-write
            // part is serialized.
            DirectoryUser[] baseList = handle.Instance.DirectoryGetUsers();

            // Only real syncs take _directorySyncLockObj, so two writing syncs never overlap,
            // while dry runs never wait. The finally block exits the lock under the same
            // condition.
            if (!dryRun)
                Monitor.Enter(_directorySyncLockObj);

            try
            {
                UserList users = handle.Instance.UserList(false, true);

                UserRights2 rights;
                LoginPrivileges loginPrivileges;
                bool initializeMFA;
                FolderAccess ownFolderAccess;
                FolderAccessList folderAccessList;

                // New users get default rights, login privileges, MFA setting and folder access
                // from store properties; when a property is missing, the fixed fallback shown is
                // used.
                PropertyBag settings = handle.Instance.Properties;

                //Set defaults.
                rights = (UserRights2)(settings.ReadInt32("public.ldap.defaultPriv.rights") ?? 1);
                loginPrivileges = (LoginPrivileges)(settings.ReadInt32("public.ldap.defaultPriv.login") ?? 63);
                initializeMFA = settings.ReadBoolean("public.ldap.defaultPriv.mfa") ?? false;
                ownFolderAccess = (FolderAccess)(settings.ReadInt32("public.ldap.defaultPriv.ownFolderAccess") ?? 1);
                folderAccessList = FolderAccessList.Deserialize(settings.ReadString("public.ldap.defaultPriv.folderAccessList"));

                //Temporary list with new users.
                List<DirectoryUser> added = new List<DirectoryUser>();

                //Find out which users should be deleted (got removed from the directory)?
                if (settings.ReadBoolean("public.ldap.general.deleteUsers") ?? false)
                {
                    // Deletion runs only when deleteUsers is on. It skips the caller, cloud
                    // special users and any user that does not use directory authentication.
                    foreach (UserInfo user in users)
                    {
                        if (user.UserName == context.Session.UserName)
                            continue;

                        if (IsCloudSpecialUser(user.UserName))
                            continue;

                        if (user.Auth != AuthenticationType.DirectoryServices)
                            continue;

                        // A stored user counts as gone when no directory entry has exactly the
                        // same UserName. This comparison is case-sensitive.
                        if (Array.FindIndex(baseList, m => m.UserName == user.UserName) == -1)
                        {
                            if (!dryRun)
                            {
                                handle.Instance.UserDelete(user.UserName);
                                if (AuditEnabled(context, AuditEventType.UserDelete))
                                    AuditSuccess(context, AuditEventType.UserDelete, "Reason", "Directory Sync", "UserName", user.UserName);
                            }

                            // A DirectoryUser is built for each deleted user so the result also
                            // lists the deletions, including in dry runs.
                            DirectoryUser i = new DirectoryUser();
                            i.UserName = user.UserName;
                            i.DistinguishedName = user.DistinguishedName;
                            i.FullName = user.FullName;

                            string[] mapping;
                            if (user.Mappings.TryGetValue("SMTP", out mapping))
                                i.SmtpAddresses = mapping;

                            i.State = DirectorySyncAction.Deleted;

                            added.Add(i);
                        }
                    }
                }

                foreach (DirectoryUser baseUser in baseList)
                {
                    // Every directory entry starts as None and is changed to Added or Modified
                    // only if a difference is found.
                    baseUser.State = DirectorySyncAction.None;
                    UserInfo user = users.FindByUserName(baseUser.UserName);

                    //array with no elements is equal to null for that case
                    string[] userSmtpAddresses = null;
                    if (user != null)
                        user.Mappings.TryGetValue("SMTP", out userSmtpAddresses);

                    // A missing SMTP mapping is treated as an empty array, so it compares equal to
                    // an empty or null directory list.
                    userSmtpAddresses = userSmtpAddresses ?? new string[0];

                    // A user counts as changed when it is not stored yet, or when its
                    // distinguished name, full name or SMTP list differs.
                    if (user == null ||
                        user.DistinguishedName != baseUser.DistinguishedName ||
                        user.FullName != baseUser.FullName ||
                        !CompareStrings(userSmtpAddresses, baseUser.SmtpAddresses))
                    {
                        if (user == null)
                        {
                            //Add user.
                            if (!dryRun)
                            {
                                // A new user gets a generated password, is never an admin and gets
                                // the default rights and privileges; each write is followed by its
                                // own audit check.
                                handle.Instance.UserAdd(baseUser.UserName, PasswordGenerator.Generate(baseUser.UserName), baseUser.DistinguishedName, baseUser.FullName, false, rights, loginPrivileges, AuthenticationType.DirectoryServices, LicenseInfo);
                                if (AuditEnabled(context, AuditEventType.UserAdd))
                                    AuditSuccess(context, AuditEventType.UserAdd,
                                        "Reason", "Directory Sync",
                                        "UserName", baseUser.UserName,
                                        "UserFullName", baseUser.FullName,
                                        "UserDistinguishedName", baseUser.DistinguishedName,
                                        "UserIsAdmin", false,
                                        "UserRights", rights,
                                        "LoginPrivileges", loginPrivileges,
                                        "UserAuthentication", AuthenticationType.DirectoryServices);

                                if (initializeMFA)
                                {
                                    handle.Instance.UserInitializeMFA(baseUser.UserName);
                                    if (AuditEnabled(context, AuditEventType.UserInitializeMFA))
                                        AuditSuccess(context, AuditEventType.UserInitializeMFA,
                                            "UserName", baseUser.UserName);
                                }

                                // Folder access is cleared first, then the default list is
                                // applied, then the user's own folder (its encoded name) gets
                                // ownFolderAccess.
                                handle.Instance.UserClearFolderAccess(baseUser.UserName);
                                foreach (var iter in folderAccessList)
                                {
                                    handle.Instance.UserSetFolderAccess(baseUser.UserName, iter.Key, iter.Value);
                                    if (AuditEnabled(context, AuditEventType.UserSetFolderAccess))
                                        AuditSuccess(context, AuditEventType.UserSetFolderAccess,
                                            "Reason", "Directory Sync",
                                            "UserName", baseUser.UserName,
                                            "Folder", iter.Key,
                                            "FolderAccess", iter.Value);
                                }
                                handle.Instance.UserSetFolderAccess(baseUser.UserName, FolderPath.EncodePart(baseUser.UserName), ownFolderAccess);
                                if (AuditEnabled(context, AuditEventType.UserSetFolderAccess))
                                    AuditSuccess(context, AuditEventType.UserSetFolderAccess,
                                        "Reason", "Directory Sync",
                                        "UserName", baseUser.UserName,
                                        "Folder", FolderPath.EncodePart(baseUser.UserName),
                                        "FolderAccess", ownFolderAccess);

                                // SMTP mappings are written only when the directory has at least
                                // one address.
                                if (baseUser.SmtpAddresses != null && baseUser.SmtpAddresses.Length > 0)
                                {
                                    handle.Instance.UserSetMappings(baseUser.UserName, "SMTP", baseUser.SmtpAddresses);
                                    if (AuditEnabled(context, AuditEventType.UserSetMappings))
                                        AuditSuccess(context, AuditEventType.UserSetMappings,
                                            "Reason", "Directory Sync",
                                            "UserName", baseUser.UserName,
                                            "MappingType", "SMTP",
                                            "MappingObjects", StringNormalizer.SafeJoin(baseUser.SmtpAddresses ?? new string[0], ',', true));
                                }
                            }

                            baseUser.State = DirectorySyncAction.Added;
                        }
                        else
                        {
                            //Update user.
                            if (!dryRun)
                            {
                                // An update takes the distinguished name and full name from the
                                // directory but keeps the stored admin flag, rights, login
                                // privileges and authentication type.
                                handle.Instance.UserUpdate(baseUser.UserName, baseUser.DistinguishedName, baseUser.FullName, user.IsAdmin, user.Rights, user.LoginPrivileges, user.Auth);
                                if (AuditEnabled(context, AuditEventType.UserUpdate))
                                    AuditSuccess(context, AuditEventType.UserUpdate,
                                        "Reason", "Directory Sync",
                                        "UserName", baseUser.UserName,
                                        "UserFullName", baseUser.FullName,
                                        "UserDistinguishedName", baseUser.DistinguishedName,
                                        "UserIsAdmin", user.IsAdmin,
                                        "UserRights", user.Rights,
                                        "LoginPrivileges", user.LoginPrivileges,
                                        "UserAuthentication", user.Auth);

                                // Mappings are rewritten only when the SMTP list really differs,
                                // not when just the names changed.
                                if (!CompareStrings(userSmtpAddresses, baseUser.SmtpAddresses))
                                {
                                    handle.Instance.UserSetMappings(baseUser.UserName, "SMTP", baseUser.SmtpAddresses ?? new string[0]);
                                    if (AuditEnabled(context, AuditEventType.UserSetMappings))
                                        AuditSuccess(context, AuditEventType.UserSetMappings,
                                            "Reason", "Directory Sync",
                                            "UserName", baseUser.UserName,
                                            "MappingType", "SMTP",
                                            "MappingObjects", StringNormalizer.SafeJoin(baseUser.SmtpAddresses ?? new string[0], ',', true));
                                }
                            }
                            baseUser.State = DirectorySyncAction.Modified;
                        }
                    }
                }

                // Deleted-user entries follow the directory entries, so the returned array is
                // directory order first, then deletions.
                if (added.Count > 0)
                {
                    List<DirectoryUser> newSet = new List<DirectoryUser>();
                    newSet.AddRange(baseList);
                    newSet.AddRange(added);
                    baseList = newSet.ToArray();
                }

                return baseList;
            }
            finally
            {
                if (!dryRun)
                    Monitor.Exit(_directorySyncLockObj);
            }
        }
    }

    /// <summary>
    /// Tests the given credentials against the directory service through the store; this needs
    /// archive admin rights.
    /// </summary>
    bool ISessionHost<AccessContext>.DirectoryTestAuthentication(AccessContext context, string userName, string password)
    {
        context.Require(p => p.IsArchiveAdmin);

        using (InstanceLease handle = GetStoreHandle(nameof(ISessionHost<AccessContext>.DirectoryTestAuthentication)))
            return handle.Instance.AuthenticateDirectoryService(userName, password);
    }

    /// <summary>
    /// Starts a test OpenID Connect sign-in for an admin. It returns a sign-in URL and session ID,
    /// an error result if discovery fails, or an Internal result when OpenID Connect is not
    /// configured.
    /// </summary>
    AuthenticationResult2 ISessionHost<AccessContext>.DirectoryInitOpenIDAuthenticationTest(AccessContext context, string username)
    {
        // The Home edition is refused before the rights check or any store access.
        if (ProductInfo.ProductType == ProductType.Home)
            throw new InvalidOperationException(@"Function not supported in RalviRio Home");
        context.Require(p => p.IsArchiveAdmin);

        ArgumentValidator.String(username, nameof(username));

        using (InstanceLease handle = GetStoreHandle(nameof(ISessionHost<AccessContext>.DirectoryInitOpenIDAuthenticationTest)))
        {
            // Username may be case-insensitive.
            username = username.ToLowerInvariant();
            string remoteAuthHost;
            string remoteContextClaim;
            string redirectUrl;

            // UseOpenIDConnect supplies the remote host, the context claim and the base redirect
            // URL; all three are used only when it returns true.
            if (UseOpenIDConnect(handle, out remoteAuthHost, out remoteContextClaim, out redirectUrl))
            {
                DiscoveryDocumentResponse discoveryDocumentResponse;
                string errorMessage;
                // A failed discovery is returned as data with AuthenticationType None and the
                // error message, not thrown.
                if (!TryDiscoverOpenIDInformation(remoteAuthHost, out discoveryDocumentResponse, out errorMessage))
                    return new AuthenticationResult2
                    {
                        AuthenticationType = AuthenticationType2.None,
                        ErrorMessage = errorMessage
                    };

                // The session is created with the lower-cased user name and the caller's culture,
                // agent and machine details, so the later callback can be matched to this test.
                AuthenticationSession3 authenticationSession = _authenticationSessionManager.CreateOpenIDConnectSession(
                    context.RemoteInfo,
                    username, context.Session.ClientCulture, context.Session.ClientUICulture, context.Session.UserAgent,
                    context.Session.MachineName, discoveryDocumentResponse, remoteContextClaim,
                    null, true);
                OpenIdState authInformation = new OpenIdState
                {
                    SessionId = authenticationSession.SessionId,
                    ClientUICulture = authenticationSession.ClientUICulture,
                    Context = AuthenticationContext.AuthenticationTest
                };
                // The encoded state carries the session ID, the UI culture and the
                // AuthenticationTest context, and is appended as the state query parameter.
                redirectUrl = redirectUrl + "?state=" + authInformation.Encode();

                return new AuthenticationResult2
                {
                    AuthenticationType = AuthenticationType2.OpenIDConnect,
                    AuthenticationSessionID = authenticationSession.SessionId,
                    SigninUrl = redirectUrl
                };
            }
            else
            {
                return new AuthenticationResult2
                {
                    AuthenticationType = AuthenticationType2.Internal
                };
            }
        }
    }

    /// <summary>
    /// Compares two arrays element by element and in order, treating null as empty. So null and an
    /// empty array match, while ["a","b"] and ["b","a"] do not.
    /// </summary>
    private static bool CompareStrings(string[] lista, string[] listb)
    {
        if (lista == null)
            lista = new string[0];
        if (listb == null)
            listb = new string[0];

        if (lista.Length != listb.Length)
            return false;

        for (int i = 0; i < lista.Length; i++)
        {
            if (lista[i] != listb[i])
                return false;
        }

        return true;
    }

    /// <summary>
    /// Builds an Active Directory base-DN browse tree. Server, user and password may each be null;
    /// no store lease is taken.
    /// </summary>
    BrowseTreeNode ISessionHost<AccessContext>.DirectoryGetADBaseDNBrowseTree(
        AccessContext context,
        string serverName, bool ssl, string userName, string password)
    {
        context.Require(p => p.IsArchiveAdmin);

        ArgumentValidator.StringOrNull(serverName, nameof(serverName));
        ArgumentValidator.StringOrNull(userName, nameof(userName));
        ArgumentValidator.StringOrNull(password, nameof(password));

        return ActiveDirectorySupport.GetBaseDNBrowseTree(_host.ProductType, serverName, ssl, userName, password);
    }

    /// <summary>
    /// Builds a generic LDAP base-DN browse tree. Unlike the Active Directory version, server,
    /// protocol, user and password are all required.
    /// </summary>
    BrowseTreeNode ISessionHost<AccessContext>.DirectoryGetLdapBaseDNBrowseTree(
        AccessContext context,
        string serverName, string protocol, bool ignoreSslPolicyErrors, string userName, string password)
    {
        context.Require(p => p.IsArchiveAdmin);

        ArgumentValidator.String(serverName, nameof(serverName));
        ArgumentValidator.String(protocol, nameof(protocol));
        ArgumentValidator.String(userName, nameof(userName));
        ArgumentValidator.Password(password, nameof(password));

        return LdapGeneric.GetBaseDNBrowseTree(serverName, protocol, ignoreSslPolicyErrors, userName, password);
    }
}
