/*
 * Assigns numeric codes to API errors. The 1000 range covers request, user, password, search and
 * session failures. Codes from 2000 upward cover internal, licensing, connection and configuration
 * conditions, and 3001 stands apart for saved-search access. An internal interface lets an
 * exception write and read its inner state with binary streams.
 */
using System.IO;

namespace RalviRio.Common.Interfaces;

public enum ApiErrorCode
{
    // General API errors
    GenericUserError = 1000,
    AuthenticationFailed = 1001,
    AuthorizationFailed = 1002,
    ResourceNotFound = 1003,
    ModelValidationFailed = 1004,
    RequestCancelled = 1005,
    AccessDenied = 1006,
    BadRequest = 1007,
    Conflict = 1008,

    // general User helper API errors
    PasswordTooShort = 1009,
    PasswordTooSimple = 1010,
    NoPrivilegeToChangePassword = 1011,

    // Search Module related errors
    SearchTooComplex = 1012,

    AdminsMustNotRevokeOwnAdminPrivilege = 1013,
    FolderMoveAcrossArchivesNotAllowed = 1014,
    AdminsMustNotDeleteThemselves = 1015,
    SessionExpired = 1016,
    OpenIdRedirectUrlMismatch = 1017,
    OpenIdDiscoveryFailed = 1018,
    UnlockSessionWithMfaFailed = 1019,

    /// <summary>
    /// Internal errors restart at 2000, so the numeric range alone separates them from the
    /// 1000-range user and request errors.
    /// </summary>
    GenericInternalError = 2000,

    ArchivingNotPossible = 2001,
    TimeoutExpired = 2002,
    UnknownInstance = 2003,

    LicenseError = 2004,
    LicenseExpired = 2005,
    MessageArchivedOutsideTrial = 2006,
    LicenseUserLimitReached = 2007,

    RequestAborted = 2008,
    Disconnected = 2009,
    Unavailable = 2010,

    SmtpConfigurationInvalid = 2011,
    InvalidArchiveStateForProcessingRetentionPolicies = 2012,

    SearchIndexNotFound = 2013,
    SearchViaIndexNeedsUpgrade = 2014,

    LoginDisabledBySafeMode = 2015,

    HtmlBodySanitizationFailed = 2016,

    LoginDelayed = 2017,

    SavedSearchAccessDenied = 3001
}

internal interface IInnerSerializableException
{
    /// <summary>
    /// BinaryReader has no field markers, so DeserializeInner has to read values in exactly the
    /// order SerializeInner wrote them.
    /// </summary>
    void SerializeInner(BinaryWriter writer);
    void DeserializeInner(BinaryReader reader);
}
#nullable restore
