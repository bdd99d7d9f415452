/*
 * Lists the auditable event kinds, numbered 0 to 43 without gaps, each tagged with an AuditEvent
 * attribute that gives a scope and an event name string. Most members use scope All. The
 * file-group events and AdminRestored use ZaldeLio, and UserSetArchiveAdminSetEnabled uses
 * RalviRioCloudEdition. The user, session, credential, compliance, retention, recovery and
 * audit-log events set IsEnabledLocked = true. The profile events other than
 * ProfileChangeUserName, the message events and FolderMove leave it unset.
 */
namespace RalviRio.Common.Types
{
    internal enum AuditEventType
    {
        /// <summary>
        /// The name string matches the member name here and in every later member except the two
        /// app-password members.
        /// </summary>
        [AuditEvent(AuditScope.All, "RetentionPoliciesUpdate", IsEnabledLocked = true)]
        RetentionPoliciesUpdate = 0,
        [AuditEvent(AuditScope.All, "RetentionPoliciesProcessStart", IsEnabledLocked = true)]
        RetentionPoliciesProcessStart = 1,
        [AuditEvent(AuditScope.All, "ComplianceChangeSettings", IsEnabledLocked = true)]
        ComplianceChangeSettings = 2,
        [AuditEvent(AuditScope.All, "UserAdd", IsEnabledLocked = true)]
        UserAdd = 3,
        [AuditEvent(AuditScope.All, "UserUpdate", IsEnabledLocked = true)]
        UserUpdate = 4,
        [AuditEvent(AuditScope.All, "UserDelete", IsEnabledLocked = true)]
        UserDelete = 5,
        [AuditEvent(AuditScope.All, "UserSetPassword", IsEnabledLocked = true)]
        UserSetPassword = 6,
        [AuditEvent(AuditScope.All, "UserRename", IsEnabledLocked = true)]
        UserRename = 7,
        [AuditEvent(AuditScope.All, "UserSetFolderAccess", IsEnabledLocked = true)]
        UserSetFolderAccess = 8,
        [AuditEvent(AuditScope.All, "UserSetMappings", IsEnabledLocked = true)]
        UserSetMappings = 9,
        [AuditEvent(AuditScope.All, "UserInitializeMFA", IsEnabledLocked = true)]
        UserInitializeMFA = 10,
        [AuditEvent(AuditScope.All, "UserDisableMFA", IsEnabledLocked = true)]
        UserDisableMFA = 11,
        [AuditEvent(AuditScope.All, "SessionLogin", IsEnabledLocked = true)]
        SessionLogin = 12,
        [AuditEvent(AuditScope.All, "SessionLogout", IsEnabledLocked = true)]
        SessionLogout = 13,
        [AuditEvent(AuditScope.All, "ProfileAdd")]
        ProfileAdd = 14,
        [AuditEvent(AuditScope.All, "ProfileUpdate")]
        ProfileUpdate = 15,
        [AuditEvent(AuditScope.All, "ProfileRename")]
        ProfileRename = 16,
        /// <summary>
        /// Unlike the other profile events, a user-name change sets IsEnabledLocked = true.
        /// </summary>
        [AuditEvent(AuditScope.All, "ProfileChangeUserName", IsEnabledLocked = true)]
        ProfileChangeUserName = 17,
        [AuditEvent(AuditScope.All, "ProfileDelete")]
        ProfileDelete = 18,
        [AuditEvent(AuditScope.All, "ProfileRunArc")]
        ProfileRunArc = 19,
        [AuditEvent(AuditScope.All, "ProfileRunExp")]
        ProfileRunExp = 20,
        /// <summary>
        /// Members 21 to 26 are the file-group events, all scoped to ZaldeLio rather than All, and
        /// all locked.
        /// </summary>
        [AuditEvent(AuditScope.ZaldeLio, "FileGroupAttach", IsEnabledLocked = true)]
        FileGroupAttach = 21,
        [AuditEvent(AuditScope.ZaldeLio, "FileGroupDetach", IsEnabledLocked = true)]
        FileGroupDetach = 22,
        [AuditEvent(AuditScope.ZaldeLio, "FileGroupCreate", IsEnabledLocked = true)]
        FileGroupCreate = 23,
        [AuditEvent(AuditScope.ZaldeLio, "FileGroupSetRequestedState", IsEnabledLocked = true)]
        FileGroupSetRequestedState = 24,
        [AuditEvent(AuditScope.ZaldeLio, "FileGroupRename", IsEnabledLocked = true)]
        FileGroupRename = 25,
        [AuditEvent(AuditScope.ZaldeLio, "FileGroupSetProperties", IsEnabledLocked = true)]
        FileGroupSetProperties = 26,
        /// <summary>
        /// Members 27 to 31 are the message and folder events, all scoped to All with
        /// IsEnabledLocked left unset.
        /// </summary>
        [AuditEvent(AuditScope.All, "MessageSearch")]
        MessageSearch = 27,
        [AuditEvent(AuditScope.All, "MessageRetrieveContent")]
        MessageRetrieveContent = 28,
        [AuditEvent(AuditScope.All, "MessageMove")]
        MessageMove = 29,
        [AuditEvent(AuditScope.All, "MessageDelete")]
        MessageDelete = 30,
        [AuditEvent(AuditScope.All, "FolderMove")]
        FolderMove = 31,
        /// <summary>
        /// This is the only member scoped to RalviRioCloudEdition.
        /// </summary>
        [AuditEvent(AuditScope.RalviRioCloudEdition, "UserSetArchiveAdminSetEnabled", IsEnabledLocked = true)]
        UserSetArchiveAdminSetEnabled = 32,
        [AuditEvent(AuditScope.ZaldeLio, "AdminRestored", IsEnabledLocked = true)]
        AdminRestored = 33,
        [AuditEvent(AuditScope.All, "RetentionPoliciesMessageDelete", IsEnabledLocked = true)]
        RetentionPoliciesMessageDelete = 34,
        [AuditEvent(AuditScope.All, "RecoverStoreStart", IsEnabledLocked = true)]
        RecoverStoreStart = 35,
        [AuditEvent(AuditScope.All, "RecoverStoreFinish", IsEnabledLocked = true)]
        RecoverStoreFinish = 36,
        [AuditEvent(AuditScope.All, "CredentialsAdd", IsEnabledLocked = true)]
        CredentialsAdd = 37,
        [AuditEvent(AuditScope.All, "CredentialsChange", IsEnabledLocked = true)]
        CredentialsChange = 38,
        [AuditEvent(AuditScope.All, "CredentialsDelete", IsEnabledLocked = true)]
        CredentialsDelete = 39,
        /// <summary>
        /// The name string leaves out the User prefix that the member name has, so string and
        /// member differ here and in the next member.
        /// </summary>
        [AuditEvent(AuditScope.All, "AppPasswordAdd", IsEnabledLocked = true)]
        UserAppPasswordAdd = 40,
        [AuditEvent(AuditScope.All, "AppPasswordDelete", IsEnabledLocked = true)]
        UserAppPasswordDelete = 41,
        [AuditEvent(AuditScope.All, "SessionUnlockWithMfaCode", IsEnabledLocked = true)]
        SessionUnlockWithMfaCode = 42,
        /// <summary>
        /// Values run from 0 to 43 without gaps, and this member has the highest value.
        /// </summary>
        [AuditEvent(AuditScope.All, "AuditLogFilesDeleted", IsEnabledLocked = true)]
        AuditLogFilesDeleted = 43
    }
}
