/// <summary>
/// The server's messages for the directory services. The texts are the directory
/// services' resources (RalviRio.Storage.DirectoryServices.SR).
/// </summary>
internal static partial class SR
{
	/// <summary>
	/// Forwards to RalviRio.Storage.DirectoryServices.SR. The text, and how name is placed in it,
	/// come from that class; this class adds nothing of its own.
	/// </summary>
	public static string ADGroupNotFound(string name) => RalviRio.Storage.DirectoryServices.SR.ADGroupNotFound(name);

	/// <summary>
	/// Each read calls the getter of the directory services class again and keeps no copy here, so
	/// the result is whatever that getter returns at that moment.
	/// </summary>
	public static string ADReferralReturnedFromServer => RalviRio.Storage.DirectoryServices.SR.ADReferralReturnedFromServer;

	public static string ADServerDown => RalviRio.Storage.DirectoryServices.SR.ADServerDown;

	public static string ADServerDownSsl => RalviRio.Storage.DirectoryServices.SR.ADServerDownSsl;

	public static string AzureADErrorMessageParsingFailed(string message) => RalviRio.Storage.DirectoryServices.SR.AzureADErrorMessageParsingFailed(message);

	/// <summary>
	/// serviceName and message go through in the same order as they arrive. Swapping them here
	/// would swap them in the text the directory services class builds.
	/// </summary>
	public static string AzureADGetGroupsFailed(string serviceName, string message) => RalviRio.Storage.DirectoryServices.SR.AzureADGetGroupsFailed(serviceName, message);

	public static string AzureADGetMembersFailed(string serviceName, string message) => RalviRio.Storage.DirectoryServices.SR.AzureADGetMembersFailed(serviceName, message);

	public static string AzureADGetUsersFailed(string serviceName, string message) => RalviRio.Storage.DirectoryServices.SR.AzureADGetUsersFailed(serviceName, message);

	public static string AzureADLoginFailed => RalviRio.Storage.DirectoryServices.SR.AzureADLoginFailed;

	public static string AzureADNoToken => RalviRio.Storage.DirectoryServices.SR.AzureADNoToken;

	/// <summary>
	/// Passes both strings on unchanged. How the groups string is shown is decided by the directory
	/// services class.
	/// </summary>
	public static string AzureADSyncGroupsNotFoundException(string serviceName, string groups) => RalviRio.Storage.DirectoryServices.SR.AzureADSyncGroupsNotFoundException(serviceName, groups);

	public static string AzureADUnknownError => RalviRio.Storage.DirectoryServices.SR.AzureADUnknownError;

	public static string AzureADUserNotFound(string serviceName, string message) => RalviRio.Storage.DirectoryServices.SR.AzureADUserNotFound(serviceName, message);

	public static string GoogleAppsErrorMessageParsingFailed(string message) => RalviRio.Storage.DirectoryServices.SR.GoogleAppsErrorMessageParsingFailed(message);

	public static string GoogleAppsGetGroupsFailed(string message) => RalviRio.Storage.DirectoryServices.SR.GoogleAppsGetGroupsFailed(message);

	public static string GoogleAppsGetMembersFailed(string message) => RalviRio.Storage.DirectoryServices.SR.GoogleAppsGetMembersFailed(message);

	public static string GoogleAppsGetUsersFailed(string message) => RalviRio.Storage.DirectoryServices.SR.GoogleAppsGetUsersFailed(message);

	public static string GoogleAppsLoginFailed => RalviRio.Storage.DirectoryServices.SR.GoogleAppsLoginFailed;

	public static string GoogleAppsNoToken => RalviRio.Storage.DirectoryServices.SR.GoogleAppsNoToken;

	/// <summary>
	/// The Google Apps methods take only the message or groups string, with no serviceName, unlike
	/// their Azure AD counterparts above.
	/// </summary>
	public static string GoogleAppsSyncGroupsNotFoundException(string groups) => RalviRio.Storage.DirectoryServices.SR.GoogleAppsSyncGroupsNotFoundException(groups);

	public static string GoogleAppsUnknownError => RalviRio.Storage.DirectoryServices.SR.GoogleAppsUnknownError;

	public static string IceWarpUnexpectedResponse(string errorCode) => RalviRio.Storage.DirectoryServices.SR.IceWarpUnexpectedResponse(errorCode);

	/// <summary>
	/// version comes first and minVersion second, both passed on as given to the directory services
	/// method with the same parameter order.
	/// </summary>
	public static string IceWarpVersionTooOld(string version, string minVersion) => RalviRio.Storage.DirectoryServices.SR.IceWarpVersionTooOld(version, minVersion);

	public static string LdapCantDetectBaseDN => RalviRio.Storage.DirectoryServices.SR.LdapCantDetectBaseDN;

	public static string LdapDirOpExNoSuchObjectSuffix => RalviRio.Storage.DirectoryServices.SR.LdapDirOpExNoSuchObjectSuffix;

	/// <summary>
	/// attr comes first and the group name second. LdapDuplicateUserName below keeps the same order
	/// with userName.
	/// </summary>
	public static string LdapDuplicateGroupName(string attr, string groupName) => RalviRio.Storage.DirectoryServices.SR.LdapDuplicateGroupName(attr, groupName);

	public static string LdapDuplicateUserName(string attr, string userName) => RalviRio.Storage.DirectoryServices.SR.LdapDuplicateUserName(attr, userName);

	public static string LdapGroupNotFound(string groupName) => RalviRio.Storage.DirectoryServices.SR.LdapGroupNotFound(groupName);

	public static string LdapServerCertificateRejected => RalviRio.Storage.DirectoryServices.SR.LdapServerCertificateRejected;

	public static string LdapSettingsIncomplete => RalviRio.Storage.DirectoryServices.SR.LdapSettingsIncomplete;

	public static string MDaemonAppDirNotFound(string machineName) => RalviRio.Storage.DirectoryServices.SR.MDaemonAppDirNotFound(machineName);

	public static string Office365GroupNotFound(string name) => RalviRio.Storage.DirectoryServices.SR.Office365GroupNotFound(name);

	/// <summary>
	/// This is a getter that forwards to the directory services class, like LdapSettingsIncomplete
	/// above. It takes no argument and returns that class's text unchanged.
	/// </summary>
	public static string Office365SettingsIncomplete => RalviRio.Storage.DirectoryServices.SR.Office365SettingsIncomplete;
}
