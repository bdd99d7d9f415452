/// <summary>
/// The server's messages for storage (the other SR files add the rest).
/// Each text is its key made readable.
/// </summary>
internal static partial class SR
{
	/// <summary>
	/// A fixed literal. Like every property in this file, it returns the same text on each read,
	/// with no placeholder.
	/// </summary>
	public static string DBStorageMailNotFound => "DB storage mail not found.";

	public static string ContentStorageFileUnreadable => "Content storage file unreadable.";

	public static string SearchIndexPubReadCorruptError => "Search index pub read corrupt error.";

	public static string FirebirdDatabaseUnsupported => "Firebird database unsupported.";

	public static string FSLockLockingObjectUnknown => "FS lock locking object unknown.";

	public static string RalviRio_RequestedReportNotAvailable => "Requested report not available.";

	public static string UpdateAvailableNotificationSubject => "Update available notification subject.";

	public static string SearchWithOrListDisallowed => "Search with or list disallowed.";

	public static string SearchIndexPubReadSearchError => "Search index pub read search error.";

	public static string RalviRio_SearchViaIndexNeedsUpgrade => "Search via index needs upgrade.";

	/// <summary>
	/// The text drops the RalviRio_ prefix of the key. A log search for the key's full name will
	/// not find it.
	/// </summary>
	public static string RalviRio_RetrieveRFC822MsgHasErrors => "Retrieve RFC822 msg has errors.";

	public static string RalviRio_InvalidLicense => "Invalid license.";

	public static string IncompleteFileGroupProperties => "Incomplete file group properties.";

	public static string FirebirdInvalidDriveType => "Firebird invalid drive type.";

	public static string FileGroupNoneForImport => "File group none for import.";

	public static string AsyncSearchNotFound => "Async search not found.";

	public static string WebClientUpdateInstalledNotificationSubject => "Web client update installed notification subject.";

	public static string WebClientUpdateAvailableNotificationSubject => "Web client update available notification subject.";

	public static string SearchIndexPubReadVerifyError => "Search index pub read verify error.";

	public static string SearchIndexPubReadTooManyClausesError => "Search index pub read too many clauses error.";

	public static string RalviRio_ErrorNotificationSubject => "Error notification subject.";

	/// <summary>
	/// The upper-case key stays as it is, but its text is written as "Malformed att id." in normal
	/// case.
	/// </summary>
	public static string MALFORMED_ATT_ID => "Malformed att id.";

	public static string FileGroupMessageArchiveLowDiskSpace => "File group message archive low disk space.";

	public static string ExFbNoPriv => "Ex fb no priv.";

	/// <summary>
	/// credentialID fills {0} through its ToString. For example, 12 gives "Credential not found:
	/// 12." A null credentialID leaves the space before the period empty.
	/// </summary>
	public static string CredentialNotFound(object credentialID) => string.Format("Credential not found: {0}.", credentialID);

	public static string DatabaseContainsRalvirioTables(object databaseName) => string.Format("Database contains ralvirio tables: {0}.", databaseName);

	public static string DatabaseDoesNotExistOnThisServer(object databaseName) => string.Format("Database does not exist on this server: {0}.", databaseName);

	public static string DatabaseHasNoplpgsqlLanguageRegistered(object databaseName) => string.Format("Database has noplpgsql language registered: {0}.", databaseName);

	/// <summary>
	/// Three values, separated by commas. For example, ("db", "A", "B") gives "Database has wrong
	/// encoding: db, A, B." The order of the arguments decides which value appears where.
	/// </summary>
	public static string DatabaseHasWrongEncoding(object databaseName, object encoding, object requiredEncoding) => string.Format("Database has wrong encoding: {0}, {1}, {2}.", databaseName, encoding, requiredEncoding);

	public static string ExFbGeneric(object errorCode, object message) => string.Format("Ex fb generic: {0}, {1}.", errorCode, message);

	/// <summary>
	/// lockedObject and lockingObject fill {0} and {1} in that order. For example, ("f", "p") gives
	/// "FS lock acquire failed: f, p."
	/// </summary>
	public static string FSLockAcquireFailed(object lockedObject, object lockingObject) => string.Format("FS lock acquire failed: {0}, {1}.", lockedObject, lockingObject);

	public static string FileGroupContentDirectoryNotFound(object path) => string.Format("File group content directory not found: {0}.", path);

	public static string FileGroupCreateFailed(object error) => string.Format("File group create failed: {0}.", error);

	public static string FileGroupNotFound(object fileGroupID) => string.Format("File group not found: {0}.", fileGroupID);

	public static string FileGroupOpenFailed(object name, object error) => string.Format("File group open failed: {0}, {1}.", name, error);

	public static string FileGroupReadOnly(object fileGroupID) => string.Format("File group read only: {0}.", fileGroupID);

	public static string FileGroupRecoverFailed(object error) => string.Format("File group recover failed: {0}.", error);

	public static string FileGroupUnableToUnlock(object passphraseID) => string.Format("File group unable to unlock: {0}.", passphraseID);

	/// <summary>
	/// path comes before error. For example, ("m", "e") gives "Master create failed: m, e."
	/// MasterOpenFailed below uses the same order.
	/// </summary>
	public static string MasterCreateFailed(object path, object error) => string.Format("Master create failed: {0}, {1}.", path, error);

	public static string MasterOpenFailed(object path, object error) => string.Format("Master open failed: {0}, {1}.", path, error);

	public static string RalviRio_AutoCreateFileGroupError(object error) => string.Format("Auto create file group error: {0}.", error);

	public static string RalviRio_DirectoryAlreadyExists(object path) => string.Format("Directory already exists: {0}.", path);

	public static string RalviRio_DirectoryGetGroupsError(object error) => string.Format("Directory get groups error: {0}.", error);

	public static string RalviRio_DirectoryGetUsersError(object error) => string.Format("Directory get users error: {0}.", error);

	/// <summary>
	/// name fills {0}. For example, "g" gives "File group open error db in use: g."
	/// </summary>
	public static string RalviRio_FileGroupOpenErrorDbInUse(object name) => string.Format("File group open error db in use: {0}.", name);

	public static string RalviRio_RalviRioDoesNotExist(object path) => string.Format("Ralvi rio does not exist: {0}.", path);

	public static string StoreRenewMasterKeyFilegroupFileRenewed(object name) => string.Format("Store renew master key filegroup file renewed: {0}.", name);

	/// <summary>
	/// A fixed literal: the text does not name the user, since there is no argument.
	/// </summary>
	public static string RalviRio_UserAlreadyExists => "User already exists.";

	/// <summary>
	/// maxNamedUsers fills {0}. For example, 50 gives "Config err named users limit reached: 50."
	/// </summary>
	public static string RalviRio_ConfigErr_NamedUsersLimitReached(object maxNamedUsers) => string.Format("Config err named users limit reached: {0}.", maxNamedUsers);
}
