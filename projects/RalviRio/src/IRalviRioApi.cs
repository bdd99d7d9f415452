/*
 * Declares the server operations contract as one generic interface, plus the enums and constants
 * its callers and implementations share. Every interface member takes a TContext first, and many
 * long-running members also take a Guid terminalID. Several groups hand out an identifier from one
 * call that later calls use, such as profile execution locks, server workers and async search
 * caches. Most enums attach an ApiName string to each member; the flags enums use powers of two so
 * members can be combined.
 */
using System;
using RalviRio.Common.Interfaces;
using Rebex.Net;
using RalviRio.Common;
using RalviRio.Core;
using RalviRio.Common.Types;
using RalviRio.Common.Utility;
using RalviRio.Common.Search;

/// <summary>
/// Results come back as return values, out parameters or both. Nullable parameters let a caller
/// leave a value unset.
/// </summary>
internal interface IRalviRioApi<TContext>
{
	SessionInfo[] ActiveSessionList(TContext context);
	/// <summary>
	/// Takes the method as a string name and its arguments as a PropertyBag, and returns a string.
	/// </summary>
	string ApiInvoke(TContext context, Guid terminalID, string methodName, PropertyBag args);
	string ApiHelp(TContext context);
	/// <summary>
	/// The profile type is a single char, as in ProfileAdd and ProfileList; props and values are
	/// separate string arrays passed side by side.
	/// </summary>
	void AuditProfileRun(TContext context, bool success, char type, string[] props, string[] values);
	/// <summary>
	/// The timestamp parameters are named as inclusive start and exclusive end. filterSuccess is a
	/// bool? and can be left unset. The out flag comes back alongside the array, with maxResults as
	/// a separate int.
	/// </summary>
	AuditEvent[] AuditLogReadEvents(TContext context, Guid terminalID, DateTime fromTimestampIncluding, DateTime toTimestampExcluding, string filterEventType, string filterUserName, bool? filterSuccess, int maxResults, out bool resultContainsAllResults);
	bool AuditEnabled(TContext context, AuditEventType eventType);
	/// <summary>
	/// The export data, file deletion and progress members each take a single date or an int
	/// progress plus a terminalID.
	/// </summary>
	MSMemoryStream AuditLogGetExportDataForDate(TContext context, Guid terminalID, DateTime date);
	void AuditLogDeleteLogFilesForDate(TContext context, Guid terminalID, DateTime date, string reason);
	void AuditLogSetPercentProgress(TContext context, Guid terminalID, int progress);
	DateTime AuditLogGetOldestLogFileDate(TContext context);
	DashboardInfo DashboardGetInfo(TContext context, DateTime sevenDaysAgoDateUtc);
	DirectoryGroup[] DirectoryGetGroups(TContext context);
	DirectorySyncResult[] DirectorySync(TContext context, bool dryRun);
	bool DirectoryTestAuthentication(TContext context, string userName, string password);
	AuthenticationInitResponse DirectoryInitOpenIDAuthenticationTest(TContext context, string userName);
	/// <summary>
	/// The AD variant takes an ssl bool; the LDAP variant takes a protocol string and an
	/// ignoreSslPolicyErrors flag. Both take credentials directly as strings.
	/// </summary>
	FolderNode DirectoryGetADBaseDNBrowseTree(TContext context, string serverName,
		bool ssl, string userName, string password);
	FolderNode DirectoryGetLdapBaseDNBrowseTree(TContext context, string serverName,
		string protocol, bool ignoreSslPolicyErrors, string userName, string password);
	bool UseOpenIDConnect(TContext context);
	/// <summary>
	/// StoreFreeze takes an isLongRunning flag; StoreThaw is a separate call with no arguments
	/// beyond the context.
	/// </summary>
	void StoreFreeze(TContext context, bool isLongRunning);
	void StoreThaw(TContext context);
	void StoreBackup(TContext context, Guid terminalID,
		string targetDirectory, bool excludeIndex);
	void StoreBackupHome(TContext context, Guid terminalID,
		string sourceDirectory, string targetDirectory);
	void StoreRenewMasterKey(TContext context, Guid terminalID);
	void StoreChangeMasterKeyPassword(TContext context, string oldPassword, string newPassword);
	bool StoreMasterKeyIsPasswordProtected(TContext context);
	/// <summary>
	/// Returns a RecoveryKey; storePassphrase is the only input.
	/// </summary>
	RecoveryKey StoreGenerateRecoveryKey(TContext context, bool storePassphrase);
	bool StoreCanRunArchiveProfiles(TContext context);

	/// <summary>
	/// File groups are addressed by an int gid throughout this group.
	/// </summary>
	bool FileGroupEnsureKeyFileIsCurrent(TContext context, int gid, string passphrase);
	PassphraseDescription FileGroupGetPassphraseDescription(TContext context, int gid);
	/// <summary>
	/// Returns an int, the same type used as gid by the other FileGroup members; FileGroupCreate
	/// returns nothing.
	/// </summary>
	int FileGroupAttach(TContext context, string name, FileGroupProperties properties, FileGroupState requestedState);
	/// <summary>
	/// Returns a FileGroupProperties, possibly different from the one passed in.
	/// </summary>
	FileGroupProperties FileGroupMaybeFixStandardStore(TContext context, FileGroupProperties properties);
	void FileGroupCompact(TContext context, Guid terminalID, int gid);
	void FileGroupCreate(TContext context, FileGroupProperties properties);
	void FileGroupDetach(TContext context, int gid);
	void FileGroupConnectivityCheck(TContext context, FileGroupProperties properties);
	string[] FileGroupListOfKnownDatabases(TContext context, FileGroupProperties properties);
	FileGroupCollection FileGroupList(TContext context, bool includeSize);
	void FileGroupSetRequestedState(TContext context, int gid, FileGroupState value);
	void FileGroupRename(TContext context, int gid, string name);
	void FileGroupSetProperties(TContext context, int gid, FileGroupProperties properties);
	void FileGroupSynchronize(TContext context);
	void FileGroupUpgrade(TContext context, Guid terminalID, int gid);
	/// <summary>
	/// gid is nullable here, while FileGroupVerifyAll takes no gid at all.
	/// </summary>
	void FileGroupVerify(TContext context, Guid terminalID, int? gid, bool includeIndexes);
	void FileGroupVerifyAll(TContext context, Guid terminalID, bool includeIndexes);
	void FileGroupMerge(TContext context, Guid terminalID, int gid, int sourceGid);
	/// <summary>
	/// Takes an array of source gids, a nullable targetGid, and a nullable startGid with a nullable
	/// long startMid; mid has the same long type as message ids.
	/// </summary>
	void FileGroupTransfer(TContext context, Guid terminalID,
		int[] sourceGids, int? targetGid, int? startGid, long? startMid);

	void FileSystemCreateDir(TContext context, string directory);
	/// <summary>
	/// Returns the subdirectories as one string, not an array.
	/// </summary>
	string FileSystemGetSubdirs(TContext context, string directory);
	void FileSystemTestWrite(TContext context, string directory);
	/// <summary>
	/// missingAllowed decides what a directory that does not exist means for the result.
	/// </summary>
	bool FileSystemDirectoryIsEmpty(TContext context, string directory, bool missingAllowed);

	/// <summary>
	/// Returns the flags enum below, so several warnings can come back together.
	/// </summary>
	ArchiveRenameWarning ArchiveGetRenameWarnings(TContext context, string sourceArchive, string targetArchive);

	/// <summary>
	/// Folders are addressed by string paths, not by numeric ids.
	/// </summary>
	void FolderCreate(TContext context, string folder);
	void FolderDelete(TContext context, string folder, bool ignoreNonEmptyFolders);
	void FolderDeleteEmpty(TContext context, string folder);
	/// <summary>
	/// The General variant adds dontFilterFirstLevel; both limit depth with maxLevels.
	/// </summary>
	FolderTreeNode FolderGetChildFolders(TContext context, string folder, int maxLevels, bool filterIfAdminPreviewBlocked);
	FolderTreeNode FolderGetChildFoldersGeneral(TContext context, string folder, int maxLevels, bool filterIfAdminPreviewBlocked, bool dontFilterFirstLevel);
	bool FolderExists(TContext context, string folder);
	void FolderMove(TContext context, Guid terminalID, string fromFolder, string toFolder);
	IndexInfoList IndexList(TContext context);
	void IndexRebuild(TContext context, Guid terminalID, string folder, int gid);
	int[] IndexGetFileGroupsWithIndexesNeedingRebuild(TContext context);
	void IndexSelectAllForRebuild(TContext context);
	void IndexRebuildSelected(TContext context, Guid terminalID);
	/// <summary>
	/// Both return a string and report validity through an out bool; LicenseSetInfo reports it the
	/// same way.
	/// </summary>
	string LicenseGetBasicInfo(TContext context, out bool valid);
	string LicenseGetInfo(TContext context, out bool valid);
	string LicenseGetMachineNameForActivation(TContext context);
	string LicenseGetVersionForActivation(TContext context);
	string LicenseGetOperatingSystemDisplayNameForActivation(TContext context);
	bool LicenseGetEffectiveIsLimitedTrial(TContext context);
	void LicenseSetInfo(TContext context, string info, out bool valid);
	/// <summary>
	/// Takes one MIME stream with several ArchiveJob entries and returns an ArchiveResult array.
	/// arcDateUtc is optional.
	/// </summary>
	ArchiveResult[] MessageArchive(TContext context, MSMemoryStream mimeStream, ArchiveJob[] jobs, DateTime? arcDateUtc);
	void MessageArchiveFinished(TContext context, string folder);
	void MessageDelete(TContext context, int gid, long mid, string reason);
	/// <summary>
	/// Returns the MessageRequiredAction enum below. gidHint and midHint are optional inputs;
	/// arcDate, gid and mid come back as nullable outs, so any of them may be unset.
	/// </summary>
	MessageRequiredAction MessageGetRequiredAction(TContext context, string folder, string messageID, string headerHash,
		bool headerHashMapi, DateTime? date, bool sent, bool autoMove,
		int? gidHint, long? midHint, out DateTime? arcDate, out int? gid, out long? mid);
	bool MessageIsAdminPreviewBlocked(TContext context, int gid, long mid);
	/// <summary>
	/// Messages are addressed by int gid and long mid, and their parts by long eid.
	/// </summary>
	MessageKeyList MessageList(TContext context, string folder, bool complete, bool checkBlockedAdminPreview);
	ImapMessageList MessageListImap(TContext context, string folder);
	void MessageMove(TContext context, int gid, long mid, string folder);
	/// <summary>
	/// Two flags choose whether the MIME entity and its body data are filled; both results come
	/// back through out parameters.
	/// </summary>
	void MessageRetrieve(TContext context, int gid, long mid,
		bool includeMimeEntity, bool includeMimeEntityBodyData,
		out MessageArchiveInfo archiveInfo, out EmailValidator mimeEntity);
	MSMemoryStream MessageRetrieveAttachment(TContext context, int gid, long mid, long eid);
	MSMemoryStream MessageRetrieveMimeStream(TContext context, int gid, long mid, bool xralvirio);
	string MessageRetrieveHeaders(TContext context, int gid, long mid);
	MSMemoryStream MessageRetrieveMimeEntityData(TContext context, int gid, long mid, long eid);
	long MessageRetrieveMimeEntityDataLength(TContext context, int gid, long mid, long eid);
	MessageSearchResult MessageSearch(TContext context, Guid terminalID, MessageSearchCriteria criteria, bool idsOnly);
	void MessageSend(TContext context, string recipientEmailAddress,
		string subject, string bodyText,
		string attachmentFileName, string attachmentMimeType, MSMemoryStream attachmentStream);
	void MessageSendBulk(TContext context, string recipientEmailAddress,
		string subject, string bodyText, MessageIdentifier[] messageIdentifiers);
	void MessageSetSent(TContext context, int gid, long mid, bool sent);
	/// <summary>
	/// Returns a long profileID, used by the other Profile members. name is ref, so the caller can
	/// receive a different name than it passed; ProfileRename works the same way.
	/// </summary>
	long ProfileAdd(TContext context, string userName, char type, string connector, ref string name, PropertyBag properties, string serverSideExecution);
	void ProfileConnectorChange(TContext context, long profileID, string connector, PropertyBag properties);
	void ProfileChangeUserName(TContext context, long profileID, string userName);
	void ProfileDelete(TContext context, long profileID);
	ProfileList ProfileList(TContext context, string userName, char? type);
	ProfileStatus[] ProfileStatusList(TContext context, string userName, char[] types);
	ProfileInfo ProfileGetInfo(TContext context, long profileID);
	ObjectDictionary ProfileDict(TContext context);
	void ProfileUpdate(TContext context, long profileID, PropertyBag properties, string serverSideExecution);
	void ProfileRename(TContext context, long profileID, ref string name);
	/// <summary>
	/// ProfileTest and ProfileGetFolders take the same profile fields as ProfileAdd, plus a
	/// debug-log flag, without needing a stored profile.
	/// </summary>
	void ProfileTest(TContext context, string userName, char type, string connector, PropertyBag properties, bool writeConnectionDebugLog);
	FolderNode ProfileGetFolders(TContext context, string userName, char type, string connector, PropertyBag properties, bool writeConnectionDebugLog);
	ThunderbirdAutoConfig ProfileThunderbirdAutoConfig(TContext context, string mailAddress);
	EwsAutoConfig ProfileEWSAutoConfig(TContext context, string owner, string mailAddress, string userName, string password, bool journalMailbox, bool ignoreSSLPolicyErrors);
	void ProfileChangePasswordSilent(TContext context, long profileID, string password);
	/// <summary>
	/// The MSBinaryString returned here is the handle that KeepAlive and Release take for the same
	/// profileID.
	/// </summary>
	MSBinaryString ProfileExecutionLockAcquire(TContext context, long profileID);
	void ProfileExecutionLockKeepAlive(TContext context, long profileID, MSBinaryString handle);
	void ProfileExecutionLockRelease(TContext context, long profileID, MSBinaryString handle);
	ServerConfiguration ServerGetConfiguration(TContext context);
	EnvironmentInfo ServerGetEnvironmentInfo(TContext context);
	string[] ServerGetMissingFilters(TContext context, string[] extensions);
	void ServerLiveDebugLogSetEnabled(TContext context, bool value);
	bool ServerCheckForUpdates(TContext context);
	void ServerSetCertificateByThumbprint(TContext context, string thumbprint);
	void PasswordPolicyCheck(TContext context, string password, string userName);
	void SessionChangePassword(TContext context, string oldPassword, string newPassword);
	void SessionKeepAlive(TContext context);
	void SessionLogout(TContext context);
	string SessionGetUserName(TContext context);
	bool SessionGetUserIsAdmin(TContext context);
	string SessionGetAntiXsrfToken(TContext context);
	bool SessionValidateCredentials(TContext context, string username, string password);
	bool SessionValidateAppPassword(TContext context, string username, string password);
	string StoreGetGlobalProperty(TContext context, string name);
	string StoreGetPath(TContext context);
	long StoreGetNumberOfMessages(TContext context);
	/// <summary>
	/// Reports three separate byte counts through out parameters rather than one total.
	/// </summary>
	void StoreGetSize(TContext context, out long databaseFileBytes, out long contentFileBytes, out long indexFileBytes);
	FolderStatistics StoreGetFolderStatistics(TContext context, Guid terminalID, bool withStatistics, int? gid);
	void StoreRefreshStatistics(TContext context);
	void StoreSetGlobalProperty(TContext context, string name, string value);
	void StoreSetGlobalPropertyWithReason(TContext context, string name, string value, string reason);
	void StoreMaintainFileSystemDatabases(TContext context, Guid terminalID);
	void StoreRecreateRecoveryRecord(TContext context, Guid terminalID, int gid);
	void StoreRecover(TContext context, Guid terminalID, int gid, string encryptionKey,
		bool recoverDeletedMessages);
	void StoreRecoverHome(TContext context, Guid terminalID, byte[] masterKeyPassword);
	void StoreRepairDatabase(TContext context, Guid terminalID, int gid);
	AutoCreateStoreConfiguration StoreGetAutoCreateConfiguration(TContext context);
	void StoreSetAutoCreateConfiguration(TContext context, AutoCreateConfig config);
	void HomeCompact(TContext context, Guid terminalID);
	void MasterCompact(TContext context, Guid terminalID);

	/// <summary>
	/// Returns an MSBinaryString worker id, used by the cancel, status, debug-log download and free
	/// members below.
	/// </summary>
	MSBinaryString ServerWorkerRunProfile(TContext context, long profileID, bool debugLogEnabled, bool writeConnectionDebugLog);
	/// <summary>
	/// The temporary variant takes the full profile definition and a name instead of a profileID.
	/// </summary>
	MSBinaryString ServerWorkerRunTemporaryProfile(TContext context, string name, string connector, char type, PropertyBag properties, bool debugLogEnabled, bool writeConnectionDebugLog);
	void ServerWorkerCancelAsync(TContext context, MSBinaryString serverWorkerID);
	/// <summary>
	/// fromVersion is a long and millisecondsTimeout an int, so the status call takes a version and
	/// a wait time.
	/// </summary>
	WorkerStatus ServerWorkerGetStatus(TContext context, MSBinaryString serverWorkerID, long fromVersion, int millisecondsTimeout);
	MSMemoryStream ServerWorkerDownloadDebugLog(TContext context, MSBinaryString serverWorkerID);
	void ServerWorkerFree(TContext context, MSBinaryString serverWorkerID);
	ServerWorker[] ServerWorkerList(TContext context);

	/// <summary>
	/// profileID is nullable and paired with tempName, matching the two ways a worker is started
	/// above.
	/// </summary>
	void WorkerResultAdd(TContext context, long? profileID, string tempName, char type,
		int result, DateTime startTime, DateTime completeTime, string machineName,
		int itemsArchived, WorkerReport report);
	WorkerResultCollection WorkerResultList(TContext context, DateRangeSpec dateRangeUtc, long? profileID, string userName);
	WorkerReport WorkerResultDownloadReport(TContext context, long workerResultID);

	void TerminalCancelAsync(TContext context, Guid terminalID);
	void TerminalClose(TContext context, Guid terminalID);
	/// <summary>
	/// Returns the Guid that other members accept as terminalID.
	/// </summary>
	Guid TerminalCreate(TContext context);
	/// <summary>
	/// waitMilliseconds sets how long the call may wait; clear is a separate flag.
	/// </summary>
	TerminalMessage[] TerminalReadMessages(TContext context, Guid terminalID, int waitMilliseconds, bool clear);
	void TerminalTest(TContext context, Guid terminalID);
	string TestWait(TContext context, string input, int waitSeconds, int level);
	/// <summary>
	/// Takes input data with its hash and requested output sizes, and returns output data with its
	/// hash through outs.
	/// </summary>
	void TestRpc(TContext context, MSMemoryStream inputData, string inputDataHash,
		long outputCompressableBytes, long outputUncompressableBytes,
		out MSMemoryStream outputData, out string outputDataHash);
	/// <summary>
	/// UserAdd and UserUpdate take the same fields except the password; rights use the
	/// LoginPrivilege flags and AuthenticationMode declared below.
	/// </summary>
	void UserAdd(TContext context, string userName, string password, string distinguishedName,
		string fullName, bool isAdmin, UserRights rights, LoginPrivilege loginPrivileges, AuthenticationMode auth);
	void UserDataDelete(TContext context, string userName, string folder, string name);
	string[] UserDataList(TContext context, string userName, string folder);
	string UserDataLoad(TContext context, string userName, string folder, string name);
	void UserDataSave(TContext context, string userName, string folder, string name, string data);
	void UserDataSaveAppPassword(TContext context, string userName, string name, string data);
	void UserDataDeleteAppPassword(TContext context, string userName, string name);
	void UserDelete(TContext context, string userName);
	void UserRename(TContext context, string oldUserName, string newUserName);
	ObjectDictionary UserDict(TContext context);
	UserInfo UserGetInfo(TContext context, string userName, bool includeFolderAccess,
		bool includeMappings);
	UserInfoList UserList(TContext context, bool includeFolderAccess, bool includeMappings);
	string UserPrimarySmtpMappingDict(TContext context);
	void UserSetFolderAccess(TContext context, string userName, string folder, FolderAccess access);
	void UserClearFolderAccess(TContext context, string userName);
	void UserSetMappings(TContext context, string userName,
		string type, string[] objects);
	void UserSetPassword(TContext context, string userName, string password);
	void UserUpdate(TContext context, string userName, string distinguishedName,
		string fullName, bool isAdmin, UserRights rights, LoginPrivilege loginPrivileges, AuthenticationMode auth);
	void UserInitializeMFA(TContext context, string userName);
	void UserDisableMFA(TContext context, string userName);

	void CloudSetArchiveAdminEnabled(TContext context, bool enabled);
	bool CloudGetArchiveAdminEnabled(TContext context);
	CloudProcessStatistics CloudGetProcessLiveStatistics(TContext context);
	/// <summary>
	/// Returns two counts through out ints.
	/// </summary>
	void CloudGetUserLicenseCount(TContext context, out int usedLicenseCount, out int activeUserCount);

	TimeZoneCatalog TimeZoneList(TContext context);

	/// <summary>
	/// Jobs are addressed by a long jobID. JobAddOrUpdate returns the resulting ScheduledJob.
	/// </summary>
	ScheduledJob JobGetInfo(TContext context, long jobID);
	void JobDelete(TContext context, long jobID);
	void JobRun(TContext context, long jobID);
	ScheduledJob JobAddOrUpdate(TContext context, ScheduledJob job);
	void JobCancelAsync(TContext context, long jobID);
	JobResultCollection JobResultList(TContext context, DateRangeSpec dateRangeUtc, long? jobID);
	JobStatusCollection JobStatusList(TContext context);
	string JobResultDownload(TContext context, long jobResultID);

	/// <summary>
	/// Returns an AsyncSearchStatus. waitForResult is an optional int, also taken by
	/// MessageSearchAsyncGetStatus.
	/// </summary>
	AsyncSearchStatus MessageSearchAsyncRun(
		TContext context, MessageSearchCriteria criteria, string sortCriteria, int? waitForResult);
	AsyncSearchStatus MessageSearchAsyncGetStatus(
		TContext context, string searchID, int? waitForResult);
	void MessageSearchAsyncCancelAsync(TContext context, string searchID);
	/// <summary>
	/// Result members use a cacheID string, separate from the searchID used for status and cancel.
	/// Start index and count are optional.
	/// </summary>
	MessageSearchResult MessageSearchAsyncResultGetItems(
		TContext context, string cacheID, int? messageIndexStart, int? messageCount,
		string sortCriteria);
	MessageSearchResult MessageSearchAsyncResultFindItem(
		TContext context, string cacheID, int gid, long mid, string sortCriteria);
	bool MessageSearchAsyncResultKeepAlive(TContext context, string cacheID);
	bool MessageSearchAsyncResultFree(TContext context, string cacheID);
	bool MessageSearchAsyncResultRemoveItems(
		TContext context, string cacheID, MessageIdentifier[] messageList);

	string TelemetryGenerateCurrentJSON(TContext context);
	bool TelemetryGetEnabled(TContext context);
	void TelemetrySetEnabled(TContext context, bool value);
	/// <summary>
	/// Returns bool?, unlike the other getters here, so the setting can also be unset.
	/// </summary>
	bool? UpdateCheckGetEnabled(TContext context);
	void UpdateCheckSetEnabled(TContext context, bool value);
	bool LicenseUpdateCheckGetEnabled(TContext context);
	void LicenseUpdateCheckSetEnabled(TContext context, bool value);

	/// <summary>
	/// dateRange is optional, and there can be several recipients.
	/// </summary>
	void StatusReportSend(TContext context, DateRangeType? dateRange, string[] recipients, TimeZoneItem timeZone);
	RetentionPolicyCollection RetentionPoliciesGet(TContext context);
	void RetentionPoliciesSet(TContext context, RetentionPolicyCollection retentionPolicies);
	void RetentionPoliciesProcess(TContext context, Guid terminalID);
	/// <summary>
	/// Returns three RetentionPolicy values for one message, identified by gid and mid, through
	/// outs.
	/// </summary>
	void RetentionPoliciesGetRetentionDetails(
		TContext context, int gid, long mid,
		out RetentionPolicy keepPolicy, out RetentionPolicy maximumKeepPolicy, out RetentionPolicy deletePolicy);
	RetentionPolicyError RetentionPoliciesGetErrors(TContext context);

	/// <summary>
	/// Credentials are addressed by a long credentialID; CredentialAdd returns the stored
	/// Credential.
	/// </summary>
	CredentialList CredentialsGet(TContext context);
	Credential CredentialGet(TContext context, long credentialID);
	Credential CredentialAdd(TContext context, Credential credential);
	void CredentialChangeDescription(TContext context, long credentialID, string description);
	void CredentialChangeSettings(TContext context, long credentialID, CredentialSettings setting);
	void CredentialDelete(TContext context, long credentialID);

	AuthenticationSessionState AuthenticationSessionGetState(TContext context, MSBinaryString sessionId);
}

/// <summary>
/// No values are given, so None is 0, the default.
/// </summary>
public enum SignatureMode
{
	None,
	Office365_Modern,
	SignedEnvelope,
}

/// <summary>
/// Members are powers of two and can be combined; for example, 1 | 4 = 5 means the target archive
/// exists and is used in a retention policy.
/// </summary>
[Flags]
public enum ArchiveRenameWarning
{
	None = 0,
	TargetArchiveExists = 1,
	SourceArchiveUsedInRetentionPolicy = 2,
	TargetArchiveUsedInRetentionPolicy = 4,
	SourceArchiveUsedInFolderPermission = 8,
	TargetArchiveUsedInFolderPermission = 16,
}

static class ComplianceConstants
{
	/// <summary>
	/// A single string constant, kept here as a shared key.
	/// </summary>
	public const string ComplianceRetentionPolicies = "compliance.RetentionPolicies";
}

enum PasswordKind
{
	UserPassword,
	AppPassword,
}

/// <summary>
/// ApiName attaches a lowercase spelling to each member; Disabled is 0, the default.
/// </summary>
public enum ActivationState
{
	[ApiName("disabled")]
	Disabled,
	[ApiName("pending")]
	Pending,
	[ApiName("active")]
	Active
}

/// <summary>
/// With this converter, Newtonsoft.Json writes member names such as NoEncryptionKey as strings, not
/// numbers. The ApiName attribute holds a separate lowercase-first spelling.
/// </summary>
[Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
public enum FileGroupProblem
{
	[ApiName("none")]
	None,
	[ApiName("undefined")]
	Undefined,
	[ApiName("noEncryptionKey")]
	NoEncryptionKey,
	[ApiName("foreign")]
	Foreign,
	[ApiName("invalidProperties")]
	InvalidProperties,
}

/// <summary>
/// Running is 0, so a default value reads as still running.
/// </summary>
enum JobOutcome
{
	[ApiName("running")]
	Running,
	[ApiName("succeeded")]
	Succeeded,
	[ApiName("failed")]
	Failed,
	[ApiName("cancelled")]
	Cancelled
}

/// <summary>
/// All is 3, both product bits together.
/// </summary>
[Flags]
enum ProductFlags
{
	None = 0,
	ZaldeLio = 1,
	RalviRioCloudEdition = 2,
	All = ZaldeLio | RalviRioCloudEdition,
}

/// <summary>
/// Starts at 1, so default(ServiceMode), which is 0, matches no member.
/// </summary>
enum ServiceMode
{
	Standard = 1,
	Windows = 2,
}

/// <summary>
/// Unknown is 0, the default for an unset schedule.
/// </summary>
public enum ScheduleType
{
	[ApiName("unknown")]
	Unknown,
	[ApiName("interval")]
	Interval,
	[ApiName("once")]
	Once,
	[ApiName("daily")]
	Daily,
	[ApiName("weekly")]
	Weekly,
	[ApiName("monthly")]
	Monthly
}


/// <summary>
/// RalviRio.API tokens for the dashboard error/warning messages.
/// </summary>
static class DashboardIssueKeys
{
	#region "API constants"
	/// <summary>
	/// The dashboard archiving profile issue.
	/// </summary>
	public const string ArchivingProfileIssue = "DashboardArchivingProfileIssue";
	/// <summary>
	/// The dashboard export profile issue.
	/// </summary>
	public const string ExportProfileIssue = "DashboardExportProfileIssue";
	/// <summary>
	/// The dashboard job issue.
	/// </summary>
	public const string JobIssue = "DashboardJobIssue";
	/// <summary>
	/// The dashboard compliance issue.
	/// </summary>
	public const string ComplianceIssue = "DashboardComplianceIssue";
	/// <summary>
	/// The credential issue.
	/// </summary>
	public const string CredentialIssue = "CredentialIssue";
	/// <summary>
	/// The dashboard file group issue.
	/// </summary>
	public const string FileGroupIssue = "DashboardFileGroupIssue";
	/// <summary>
	/// The file group open failed text.
	/// </summary>
	public const string FileGroupOpenFailed = "DashboardMsgFileGroupOpenFailed";
	/// <summary>
	/// The file group upgrade needed text.
	/// </summary>
	public const string FileGroupUpgradeNeeded = "DashboardMsgFileGroupUpgradeNeeded";
	/// <summary>
	/// The file group write protected text.
	/// </summary>
	public const string FileGroupWriteProtected = "DashboardMsgFileGroupWriteProtected";
	/// <summary>
	/// The file group external deprecation text.
	/// </summary>
	public const string FileGroupExternalDeprecation = "DashboardMsgFileGroupExternalDeprecation";
	/// <summary>
	/// The search index rebuild needed text.
	/// </summary>
	public const string SearchIndexRebuildNeeded = "DashboardMsgSearchIndexRebuildNeeded";
	/// <summary>
	/// The support contract expired text.
	/// </summary>
	public const string SupportContractExpired = "SupportContractExpired";
	/// <summary>
	/// The support contract will expire text.
	/// </summary>
	public const string SupportContractWillExpire = "SupportContractWillExpire";
	/// <summary>
	/// The search index attachment filter missing text.
	/// </summary>
	public const string SearchIndexAttachmentFilterMissing = "IndexAttachmentFilterMissing";
	/// <summary>
	/// The SMTP settings incomplete text.
	/// </summary>
	public const string SmtpSettingsIncomplete = "SmtpSettingsIncomplete";
	/// <summary>
	/// The auto create store path invalid settings text.
	/// </summary>
	public const string AutoCreateStorePathSettingsInvalid = "DashboardMsgAutoCreateStoreSettingsInvalid";
	/// <summary>
	/// The auto create store deprecated settings text.
	/// </summary>
	public const string AutoCreateStoreDeprecatedSettings = "DashboardMsgAutoCreateStoreDeprecatedSettings";
	/// <summary>
	/// The online help backup.
	/// </summary>
	public const string OnlineHelpBackup = "OnlineHelpBackup";
	/// <summary>
	/// The online help safe mode.
	/// </summary>
	public const string OnlineHelpSafeMode = "OnlineHelpSafeMode";
	/// <summary>
	/// The online help server config.
	/// </summary>
	public const string OnlineHelpServerConfig = "OnlineHelpServerConfig";
	/// <summary>
	/// The online help archive in and out.
	/// </summary>
	public const string OnlineHelpArchiveInout = "OnlineHelpArchiveInout";
	/// <summary>
	/// The EWS conversion.
	/// </summary>
	public const string EWSConversion = "EWSConversion";
	/// <summary>
	/// The page directory services.
	/// </summary>
	public const string PageDirectoryServices = "PageDirectoryServices";
	#endregion
}

/// <summary>
/// None is 0, the default.
/// </summary>
public enum ChangeKind
{
	None,
	Added,
	Modified,
	Deleted,
}

/// <summary>
/// None is 0; the other members are ordered Yearly, Quarterly, Monthly.
/// </summary>
public enum RetentionPeriod
{
	[ApiName("none")]
	None,
	[ApiName("yearly")]
	Yearly,
	[ApiName("quarterly")]
	Quarterly,
	[ApiName("monthly")]
	Monthly
}

/// <summary>
/// None is 0, ahead of the five formats.
/// </summary>
enum LoginNameFormat
{
	None,
	UserNameOnly,
	NT4Account,
	UserPrincipalName,
	DomainUserName,
	DomainUserNameMailbox,
}

/// <summary>
/// This is the return type of MessageGetRequiredAction; None is 0.
/// </summary>
public enum MessageRequiredAction
{
	None,
	Import,
	Move,
	MoveDone
}

/// <summary>
/// Running is 0, the default.
/// </summary>
public enum CompletionState
{
	[ApiName("running")]
	Running,
	[ApiName("completed")]
	Completed,
}

/// <summary>
/// Powers of two; All is 63. For example, WebAccess | IMAP is 18.
/// </summary>
[Flags]
public enum LoginPrivilege
{
	None = 0,
	WinClient = 1,
	WebAccess = 2,
	Outlook = 4,
	WinClientCmd = 8,
	IMAP = 16,
	ManagementAPI = 32,
	All = (1 | 2 | 4 | 8 | 16 | 32),
}

/// <summary>
/// Stored as a byte; the four members take the values 0 to 3.
/// </summary>
enum ServerMessageKind : byte
{
	WriteLine,
	SetPercentProgress,
	SetStatusText,
	Finished,
}

/// <summary>
/// This is the auth parameter type of UserAdd and UserUpdate; Integrated is 0.
/// </summary>
public enum AuthenticationMode
{
	Integrated,
	DirectoryServices,
}

enum UpdateResult
{
	NoUpdate,
	Success,
	ContractExtensionRequired,
	Error
}

/// <summary>
/// Plain is 0, the default.
/// </summary>
public enum ConnectionSecurity
{
	Plain,
	StartTls,
	Ssl
}

enum AuthenticationMethod
{
	[ApiName("standardAuthentication")]
	StandardAuthentication,
	[ApiName("windowsAuthentication")]
	WindowsAuthentication
}

enum UserNameMode
{
	[ApiName("samAccountName")]
	SamAccountName,
	[ApiName("userPrincipalName")]
	UserPrincipalName,
	[ApiName("userPrincipalNameLocal")]
	UserPrincipalNameLocal,
}

/// <summary>
/// None is set to 0 explicitly, so Local, NetworkInsecure and NetworkSecure are 1, 2 and 3.
/// </summary>
enum NetworkLocation
{
	None = 0,
	Local,
	NetworkInsecure,
	NetworkSecure,
}

/// <summary>
/// The ApiName for Office365OpenIDConnectGlobal drops Global, unlike its China counterpart.
/// </summary>
enum DirectorySourceKind
{
	[ApiName("activeDirectory")]
	ActiveDirectory,
	[ApiName("applicationIntegration")]
	ApplicationIntegration,
	[ApiName("iceWarpServer")]
	IceWarpServer,
	[ApiName("kerioConnect")]
	KerioConnect,
	[ApiName("ldapGeneric")]
	LdapGeneric,
	[ApiName("mDaemonUserList")]
	MDaemonUserList,
	[ApiName("googleApps")]
	GoogleApps,
	[ApiName("office365OpenIDConnect")]
	Office365OpenIDConnectGlobal,
	[ApiName("office365OpenIDConnectChina")]
	Office365OpenIDConnectChina,
}

/// <summary>
/// Each ApiName spells the member name exactly, including its case.
/// </summary>
enum ClientType
{
	/// <summary>
	/// Web
	/// </summary>
	[ApiName("Web")]
	Web,
	/// <summary>
	/// Client
	/// </summary>
	[ApiName("Client")]
	Client,
	/// <summary>
	/// Outlook add-in
	/// </summary>
	[ApiName("OutlookAddin")]
	OutlookAddin,
	/// <summary>
	/// Outlook app (standalone)
	/// </summary>
	[ApiName("OutlookApp")]
	OutlookApp,
	/// <summary>
	/// Authentication Test
	/// </summary>
	[ApiName("AuthenticationTest")]
	AuthenticationTest
}

/// <summary>
/// Each ApiName matches its member name exactly; None is 0.
/// </summary>
public enum OpenIdAuthenticationType
{
	[ApiName("None")]
	None,
	[ApiName("Internal")]
	Internal,
	[ApiName("OpenIDConnect")]
	OpenIDConnect
}

static class MsrpcResponseHeaders
{
	/// <summary>
	/// Private to this class and joined at compile time, so ResponseCode is the constant
	/// X-MSRPC-ResponseCode.
	/// </summary>
	const string Prefix = "X-MSRPC-";
	public const string ResponseCode = Prefix + "ResponseCode";
}

static class MsrpcRequestHeaders
{
	/// <summary>
	/// Repeats the same private prefix as the response class, so Version and SessionID become
	/// X-MSRPC-Version and X-MSRPC-SessionID.
	/// </summary>
	const string Prefix = "X-MSRPC-";
	public const string Version = Prefix + "Version";
	public const string SessionID = Prefix + "SessionID";
}
