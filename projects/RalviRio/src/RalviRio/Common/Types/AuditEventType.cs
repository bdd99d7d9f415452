/*
 * Lists auditable event types, numbered 0 to 43 without gaps. Each carries an AuditEventInfo
 * attribute giving the products it applies to and a name string. Most entries apply to
 * ProductFlags.All, and most set IsEnabledLocked = true.
 */
namespace RalviRio.Common.Types;

public enum AuditEventType
{
    /// <summary>
    /// IsEnabledLocked is absent only on ProfileAdd, ProfileUpdate, ProfileRename, ProfileDelete,
    /// the two profile runs, the four message events and FolderMove.
    /// </summary>
    [AuditEventInfo(ProductFlags.All, "RetentionPoliciesUpdate", IsEnabledLocked = true)]
    RetentionPoliciesUpdate = 0,

    [AuditEventInfo(ProductFlags.All, "RetentionPoliciesProcessStart", IsEnabledLocked = true)]
    RetentionPoliciesProcessStart = 1,

    [AuditEventInfo(ProductFlags.All, "ComplianceChangeSettings", IsEnabledLocked = true)]
    ComplianceChangeSettings = 2,

    [AuditEventInfo(ProductFlags.All, "UserAdd", IsEnabledLocked = true)]
    UserAdd = 3,

    [AuditEventInfo(ProductFlags.All, "UserUpdate", IsEnabledLocked = true)]
    UserUpdate = 4,

    [AuditEventInfo(ProductFlags.All, "UserDelete", IsEnabledLocked = true)]
    UserDelete = 5,

    [AuditEventInfo(ProductFlags.All, "UserSetPassword", IsEnabledLocked = true)]
    UserSetPassword = 6,

    [AuditEventInfo(ProductFlags.All, "UserRename", IsEnabledLocked = true)]
    UserRename = 7,

    [AuditEventInfo(ProductFlags.All, "UserSetFolderAccess", IsEnabledLocked = true)]
    UserSetFolderAccess = 8,

    [AuditEventInfo(ProductFlags.All, "UserSetMappings", IsEnabledLocked = true)]
    UserSetMappings = 9,

    [AuditEventInfo(ProductFlags.All, "UserInitializeMFA", IsEnabledLocked = true)]
    UserInitializeMFA = 10,

    [AuditEventInfo(ProductFlags.All, "UserDisableMFA", IsEnabledLocked = true)]
    UserDisableMFA = 11,

    [AuditEventInfo(ProductFlags.All, "SessionLogin", IsEnabledLocked = true)]
    SessionLogin = 12,

    [AuditEventInfo(ProductFlags.All, "SessionLogout", IsEnabledLocked = true)]
    SessionLogout = 13,

    /// <summary>
    /// This is the first entry without IsEnabledLocked; ProfileChangeUserName below sets it again,
    /// while the other profile events leave it out.
    /// </summary>
    [AuditEventInfo(ProductFlags.All, "ProfileAdd")]
    ProfileAdd = 14,

    [AuditEventInfo(ProductFlags.All, "ProfileUpdate")]
    ProfileUpdate = 15,

    [AuditEventInfo(ProductFlags.All, "ProfileRename")]
    ProfileRename = 16,

    [AuditEventInfo(ProductFlags.All, "ProfileChangeUserName", IsEnabledLocked = true)]
    ProfileChangeUserName = 17,

    [AuditEventInfo(ProductFlags.All, "ProfileDelete")]
    ProfileDelete = 18,

    [AuditEventInfo(ProductFlags.All, "ProfileRunArc")]
    ProfileRunArc = 19,

    [AuditEventInfo(ProductFlags.All, "ProfileRunExp")]
    ProfileRunExp = 20,

    /// <summary>
    /// The file group events, together with AdminRestored, carry ProductFlags.ZaldeLio instead of
    /// All.
    /// </summary>
    [AuditEventInfo(ProductFlags.ZaldeLio, "FileGroupAttach", IsEnabledLocked = true)]
    FileGroupAttach = 21,

    [AuditEventInfo(ProductFlags.ZaldeLio, "FileGroupDetach", IsEnabledLocked = true)]
    FileGroupDetach = 22,

    [AuditEventInfo(ProductFlags.ZaldeLio, "FileGroupCreate", IsEnabledLocked = true)]
    FileGroupCreate = 23,

    [AuditEventInfo(ProductFlags.ZaldeLio, "FileGroupSetRequestedState", IsEnabledLocked = true)]
    FileGroupSetRequestedState = 24,

    [AuditEventInfo(ProductFlags.ZaldeLio, "FileGroupRename", IsEnabledLocked = true)]
    FileGroupRename = 25,

    [AuditEventInfo(ProductFlags.ZaldeLio, "FileGroupSetProperties", IsEnabledLocked = true)]
    FileGroupSetProperties = 26,

    /// <summary>
    /// None of the message events or FolderMove set IsEnabledLocked.
    /// </summary>
    [AuditEventInfo(ProductFlags.All, "MessageSearch")]
    MessageSearch = 27,

    [AuditEventInfo(ProductFlags.All, "MessageRetrieveContent")]
    MessageRetrieveContent = 28,

    [AuditEventInfo(ProductFlags.All, "MessageMove")]
    MessageMove = 29,

    [AuditEventInfo(ProductFlags.All, "MessageDelete")]
    MessageDelete = 30,

    [AuditEventInfo(ProductFlags.All, "FolderMove")]
    FolderMove = 31,

    /// <summary>
    /// This is the only event restricted to ProductFlags.RalviRioCloudEdition.
    /// </summary>
    [AuditEventInfo(ProductFlags.RalviRioCloudEdition, "UserSetArchiveAdminSetEnabled", IsEnabledLocked = true)]
    UserSetArchiveAdminSetEnabled = 32,

    [AuditEventInfo(ProductFlags.ZaldeLio, "AdminRestored", IsEnabledLocked = true)]
    AdminRestored = 33,

    [AuditEventInfo(ProductFlags.All, "RetentionPoliciesMessageDelete", IsEnabledLocked = true)]
    RetentionPoliciesMessageDelete = 34,

    [AuditEventInfo(ProductFlags.All, "RecoverStoreStart", IsEnabledLocked = true)]
    RecoverStoreStart = 35,

    [AuditEventInfo(ProductFlags.All, "RecoverStoreFinish", IsEnabledLocked = true)]
    RecoverStoreFinish = 36,

    [AuditEventInfo(ProductFlags.All, "CredentialsAdd", IsEnabledLocked = true)]
    CredentialsAdd = 37,

    [AuditEventInfo(ProductFlags.All, "CredentialsChange", IsEnabledLocked = true)]
    CredentialsChange = 38,

    [AuditEventInfo(ProductFlags.All, "CredentialsDelete", IsEnabledLocked = true)]
    CredentialsDelete = 39,

    /// <summary>
    /// Here and in the next entry, the name string drops the member's User prefix, so anything that
    /// matches events by name will see AppPasswordAdd and AppPasswordDelete.
    /// </summary>
    [AuditEventInfo(ProductFlags.All, "AppPasswordAdd", IsEnabledLocked = true)]
    UserAppPasswordAdd = 40,

    [AuditEventInfo(ProductFlags.All, "AppPasswordDelete", IsEnabledLocked = true)]
    UserAppPasswordDelete = 41,

    [AuditEventInfo(ProductFlags.All, "SessionUnlockWithMfaCode", IsEnabledLocked = true)]
    SessionUnlockWithMfaCode = 42,

    /// <summary>
    /// This is the highest value, 43.
    /// </summary>
    [AuditEventInfo(ProductFlags.All, "AuditLogFilesDeleted", IsEnabledLocked = true)]
    AuditLogFilesDeleted = 43
}
#nullable restore
