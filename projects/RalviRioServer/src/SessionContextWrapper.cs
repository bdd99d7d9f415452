/*
 * Binds one session's context to the service: each operation of SessionContext calls the service's
 * ISessionHost<TContext> operation with the context.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RalviRio.Common;
using RalviRio.Common.Interfaces;
using RalviRio.Common.Search;
using RalviRio.Common.Types;
using RalviRio.Core;

/// <summary>
/// Every SessionContext member is an explicit interface implementation, so these members can be
/// called only through a SessionContext reference, not through this class's own type. Each one
/// passes _context first and then the caller's arguments in the same order, and returns the host's
/// result unchanged. The wrapper adds no checks, locking or exception handling, so whatever the
/// host throws reaches the caller.
/// </summary>
internal sealed class SessionContextWrapper<TContext> : SessionContext
{
	/// <summary>
	/// The object that does the work for every member. The constructor rejects null here.
	/// </summary>
	private readonly ISessionHost<TContext> _host;
	/// <summary>
	/// Passed as the first argument of every host call. It is never replaced, so one wrapper always
	/// speaks for the same context.
	/// </summary>
	private readonly TContext _context;

	/// <summary>
	/// Only host is checked. TContext has no constraint, so context may be null or a default value,
	/// and the host receives it exactly as given.
	/// </summary>
	public SessionContextWrapper(ISessionHost<TContext> host, TContext context)
	{
		if (host == null)
		{
			throw new ArgumentNullException(nameof(host));
		}

		_host = host;
		_context = context;
	}

	/// <summary>
	/// The result array comes straight from the host. The wrapper neither copies nor filters it.
	/// </summary>
	ActiveSession[] SessionContext.ActiveSessionList()
	{
		return _host.ActiveSessionList(_context);
	}

	string SessionContext.ApiInvoke(Guid terminalID, string methodName, RecoveryProperties args)
	{
		return _host.ApiInvoke(_context, terminalID, methodName, args);
	}

	string SessionContext.ApiHelp()
	{
		return _host.ApiHelp(_context);
	}

	void SessionContext.AuditProfileRun(bool success, char type, string[] props, string[] values)
	{
		_host.AuditProfileRun(_context, success, type, props, values);
	}

	AuditEventRecord[] SessionContext.AuditLogReadEvents(Guid terminalID, DateTime fromTimestampIncluding, DateTime toTimestampExcluding, string filterEventType, string filterUserName, bool? filterSuccess, int maxResults, out bool resultContainsAllResults)
	{
		// The out flag is assigned by the host's own out parameter, so the caller sees exactly the
		// value the host set, along with the returned events.
		return _host.AuditLogReadEvents(_context, terminalID, fromTimestampIncluding, toTimestampExcluding, filterEventType, filterUserName, filterSuccess, maxResults, out resultContainsAllResults);
	}

	bool SessionContext.AuditEnabled(AuditEventType eventType)
	{
		return _host.AuditEnabled(_context, eventType);
	}

	MSMemoryStream SessionContext.AuditLogGetExportDataForDate(Guid terminalID, DateTime date)
	{
		return _host.AuditLogGetExportDataForDate(_context, terminalID, date);
	}

	void SessionContext.AuditLogDeleteLogFilesForDate(Guid terminalID, DateTime date, string reason)
	{
		_host.AuditLogDeleteLogFilesForDate(_context, terminalID, date, reason);
	}

	void SessionContext.AuditLogSetPercentProgress(Guid terminalID, int progress)
	{
		_host.AuditLogSetPercentProgress(_context, terminalID, progress);
	}

	DateTime SessionContext.AuditLogGetOldestLogFileDate()
	{
		return _host.AuditLogGetOldestLogFileDate(_context);
	}

	DashboardInfo SessionContext.DashboardGetInfo(DateTime sevenDaysAgoDateUtc)
	{
		// The seven-days-ago cut-off is not computed here. The caller's value goes to the host
		// unchanged.
		return _host.DashboardGetInfo(_context, sevenDaysAgoDateUtc);
	}

	DirectoryGroup[] SessionContext.DirectoryGetGroups()
	{
		return _host.DirectoryGetGroups(_context);
	}

	DirectoryUser[] SessionContext.DirectorySync(bool dryRun)
	{
		return _host.DirectorySync(_context, dryRun);
	}

	/// <summary>
	/// The credentials are passed as plain strings. The wrapper neither keeps nor clears them.
	/// </summary>
	bool SessionContext.DirectoryTestAuthentication(string userName, string password)
	{
		return _host.DirectoryTestAuthentication(_context, userName, password);
	}

	AuthenticationResult2 SessionContext.DirectoryInitOpenIDAuthenticationTest(string username)
	{
		return _host.DirectoryInitOpenIDAuthenticationTest(_context, username);
	}

	BrowseTreeNode SessionContext.DirectoryGetADBaseDNBrowseTree(string serverName, bool ssl, string userName, string password)
	{
		return _host.DirectoryGetADBaseDNBrowseTree(_context, serverName, ssl, userName, password);
	}

	BrowseTreeNode SessionContext.DirectoryGetLdapBaseDNBrowseTree(string serverName, string protocol, bool ignoreSslPolicyErrors, string userName, string password)
	{
		return _host.DirectoryGetLdapBaseDNBrowseTree(_context, serverName, protocol, ignoreSslPolicyErrors, userName, password);
	}

	bool SessionContext.UseOpenIDConnect()
	{
		return _host.UseOpenIDConnect(_context);
	}

	void SessionContext.StoreFreeze(bool isLongRunning)
	{
		// Takes the session context as its first argument, unlike StoreFreezeUnchecked and
		// StoreThawUnchecked on ServiceHost, which take none.
		_host.StoreFreeze(_context, isLongRunning);
	}

	void SessionContext.StoreThaw()
	{
		// The thaw half of the freeze pair. The wrapper does not track whether a freeze is
		// pending, so any pairing is up to the caller and the host.
		_host.StoreThaw(_context);
	}

	void SessionContext.StoreBackup(System.Guid terminalID, string targetDirectory, bool excludeIndex)
	{
		_host.StoreBackup(_context, terminalID, targetDirectory, excludeIndex);
	}

	void SessionContext.StoreBackupHome(Guid terminalID, string sourceDirectory, string targetDirectory)
	{
		_host.StoreBackupHome(_context, terminalID, sourceDirectory, targetDirectory);
	}

	void SessionContext.StoreRenewMasterKey(Guid terminalID)
	{
		_host.StoreRenewMasterKey(_context, terminalID);
	}

	void SessionContext.StoreChangeMasterKeyPassword(string oldPassword, string newPassword)
	{
		// Both the old and the new password go to the host in one call. The wrapper does not
		// compare them.
		_host.StoreChangeMasterKeyPassword(_context, oldPassword, newPassword);
	}

	bool SessionContext.StoreMasterKeyIsPasswordProtected()
	{
		return _host.StoreMasterKeyIsPasswordProtected(_context);
	}

	RecoveryKey SessionContext.StoreGenerateRecoveryKey(bool storePassphrase)
	{
		// The RecoveryKey comes back from the host unchanged.
		return _host.StoreGenerateRecoveryKey(_context, storePassphrase);
	}

	bool SessionContext.StoreCanRunArchiveProfiles()
	{
		return _host.StoreCanRunArchiveProfiles(_context);
	}

	bool SessionContext.FileGroupEnsureKeyFileIsCurrent(int gid, string passphrase)
	{
		return _host.FileGroupEnsureKeyFileIsCurrent(_context, gid, passphrase);
	}

	PassphraseDescription SessionContext.FileGroupGetPassphraseDescription(int gid)
	{
		return _host.FileGroupGetPassphraseDescription(_context, gid);
	}

	int SessionContext.FileGroupAttach(string name, FileGroupProperties properties, FileGroupState requestedState)
	{
		// The returned int is the host's result. The wrapper attaches no meaning of its own to it.
		return _host.FileGroupAttach(_context, name, properties, requestedState);
	}

	FileGroupProperties SessionContext.FileGroupMaybeFixStandardStore(FileGroupProperties properties)
	{
		return _host.FileGroupMaybeFixStandardStore(_context, properties);
	}

	void SessionContext.FileGroupCompact(Guid terminalID, int gid)
	{
		_host.FileGroupCompact(_context, terminalID, gid);
	}

	void SessionContext.FileGroupCreate(FileGroupProperties properties)
	{
		_host.FileGroupCreate(_context, properties);
	}

	void SessionContext.FileGroupDetach(int gid)
	{
		_host.FileGroupDetach(_context, gid);
	}

	void SessionContext.FileGroupConnectivityCheck(FileGroupProperties properties)
	{
		_host.FileGroupConnectivityCheck(_context, properties);
	}

	string[] SessionContext.FileGroupListOfKnownDatabases(FileGroupProperties properties)
	{
		return _host.FileGroupListOfKnownDatabases(_context, properties);
	}

	FileGroupList SessionContext.FileGroupList(bool includeSize)
	{
		return _host.FileGroupList(_context, includeSize);
	}

	void SessionContext.FileGroupSetRequestedState(int gid, FileGroupState value)
	{
		_host.FileGroupSetRequestedState(_context, gid, value);
	}

	void SessionContext.FileGroupRename(int gid, string name)
	{
		_host.FileGroupRename(_context, gid, name);
	}

	void SessionContext.FileGroupSetProperties(int gid, FileGroupProperties properties)
	{
		_host.FileGroupSetProperties(_context, gid, properties);
	}

	void SessionContext.FileGroupSynchronize()
	{
		_host.FileGroupSynchronize(_context);
	}

	void SessionContext.FileGroupUpgrade(Guid terminalID, int gid)
	{
		_host.FileGroupUpgrade(_context, terminalID, gid);
	}

	void SessionContext.FileGroupVerify(Guid terminalID, Int32? gid, bool includeIndexes)
	{
		// A null gid is passed on as null. The wrapper does not replace it with a default.
		_host.FileGroupVerify(_context, terminalID, gid, includeIndexes);
	}

	void SessionContext.FileGroupVerifyAll(Guid terminalID, bool includeIndexes)
	{
		_host.FileGroupVerifyAll(_context, terminalID, includeIndexes);
	}

	void SessionContext.FileGroupMerge(Guid terminalID, int gid, int sourceGid)
	{
		_host.FileGroupMerge(_context, terminalID, gid, sourceGid);
	}

	void SessionContext.FileGroupTransfer(Guid terminalID, int[] sourceGids, int? targetGid, int? startGid, long? startMid)
	{
		// All three nullable arguments and the source array reach the host as given, including
		// null or empty values.
		_host.FileGroupTransfer(_context, terminalID, sourceGids, targetGid, startGid, startMid);
	}

	void SessionContext.FileSystemCreateDir(string directory)
	{
		_host.FileSystemCreateDir(_context, directory);
	}

	string SessionContext.FileSystemGetSubdirs(string directory)
	{
		return _host.FileSystemGetSubdirs(_context, directory);
	}

	void SessionContext.FileSystemTestWrite(string directory)
	{
		_host.FileSystemTestWrite(_context, directory);
	}

	bool SessionContext.FileSystemDirectoryIsEmpty(string directory, bool missingAllowed)
	{
		// missingAllowed is passed through, so the host alone decides what a missing directory
		// returns.
		return _host.FileSystemDirectoryIsEmpty(_context, directory, missingAllowed);
	}

	RenameWarning SessionContext.ArchiveGetRenameWarnings(string sourceArchive, string targetArchive)
	{
		return _host.ArchiveGetRenameWarnings(_context, sourceArchive, targetArchive);
	}

	void SessionContext.FolderCreate(string folder)
	{
		_host.FolderCreate(_context, folder);
	}

	void SessionContext.FolderDelete(string folder, bool ignoreNonEmptyFolders)
	{
		_host.FolderDelete(_context, folder, ignoreNonEmptyFolders);
	}

	void SessionContext.FolderDeleteEmpty(string folder)
	{
		_host.FolderDeleteEmpty(_context, folder);
	}

	RalviRio.Common.Types.FolderTreeNode SessionContext.FolderGetChildFolders(string folder, int maxLevels, bool filterIfAdminPreviewBlocked)
	{
		// maxLevels is passed as given. No range check happens here.
		return _host.FolderGetChildFolders(_context, folder, maxLevels, filterIfAdminPreviewBlocked);
	}

	RalviRio.Common.Types.FolderTreeNode SessionContext.FolderGetChildFoldersGeneral(string folder, int maxLevels, bool filterIfAdminPreviewBlocked, bool dontFilterFirstLevel)
	{
		return _host.FolderGetChildFoldersGeneral(_context, folder, maxLevels, filterIfAdminPreviewBlocked, dontFilterFirstLevel);
	}

	bool SessionContext.FolderExists(string folder)
	{
		return _host.FolderExists(_context, folder);
	}

	void SessionContext.FolderMove(Guid terminalID, string fromFolder, string toFolder)
	{
		_host.FolderMove(_context, terminalID, fromFolder, toFolder);
	}

	IndexInfoList SessionContext.IndexList()
	{
		return _host.IndexList(_context);
	}

	void SessionContext.IndexRebuild(Guid terminalID, string folder, int gid)
	{
		_host.IndexRebuild(_context, terminalID, folder, gid);
	}

	int[] SessionContext.IndexGetFileGroupsWithIndexesNeedingRebuild()
	{
		return _host.IndexGetFileGroupsWithIndexesNeedingRebuild(_context);
	}

	void SessionContext.IndexSelectAllForRebuild()
	{
		_host.IndexSelectAllForRebuild(_context);
	}

	void SessionContext.IndexRebuildSelected(Guid terminalID)
	{
		_host.IndexRebuildSelected(_context, terminalID);
	}

	string SessionContext.LicenseGetBasicInfo(out bool valid)
	{
		// valid is an out parameter filled by the host, and the caller reads it after the call
		// together with the returned text.
		return _host.LicenseGetBasicInfo(_context, out valid);
	}

	string SessionContext.LicenseGetInfo(out bool valid)
	{
		return _host.LicenseGetInfo(_context, out valid);
	}

	string SessionContext.LicenseGetMachineNameForActivation()
	{
		return _host.LicenseGetMachineNameForActivation(_context);
	}

	string SessionContext.LicenseGetVersionForActivation()
	{
		return _host.LicenseGetVersionForActivation(_context);
	}

	string SessionContext.LicenseGetOperatingSystemDisplayNameForActivation()
	{
		return _host.LicenseGetOperatingSystemDisplayNameForActivation(_context);
	}

	bool SessionContext.LicenseGetEffectiveIsLimitedTrial()
	{
		return _host.LicenseGetEffectiveIsLimitedTrial(_context);
	}

	void SessionContext.LicenseSetInfo(string info, out bool valid)
	{
		// Returns nothing itself. The only result for the caller is the valid flag the host
		// writes.
		_host.LicenseSetInfo(_context, info, out valid);
	}

	ArchivedMessageResult[] SessionContext.MessageArchive(MSMemoryStream mimeStream, ArchiveJob[] jobs, DateTime? arcDateUtc)
	{
		// The stream, the jobs array and the nullable date go to the host as is. The wrapper
		// neither reads nor disposes the stream.
		return _host.MessageArchive(_context, mimeStream, jobs, arcDateUtc);
	}

	void SessionContext.MessageArchiveFinished(string folder)
	{
		_host.MessageArchiveFinished(_context, folder);
	}

	void SessionContext.MessageDelete(int gid, long mid, string reason)
	{
		_host.MessageDelete(_context, gid, mid, reason);
	}

	RequiredAction SessionContext.MessageGetRequiredAction(string folder, string messageID, string headerHash, bool headerHashContainsMapiClientSubmitTime, DateTime? date, bool sent, bool autoMove, int? gidHint, long? midHint, out DateTime? arcDate, out int? gid, out long? mid)
	{
		// Three out values plus the returned action all come from the host. The two nullable hints
		// are passed unchanged, including null.
		return _host.MessageGetRequiredAction(_context, folder, messageID, headerHash, headerHashContainsMapiClientSubmitTime, date, sent, autoMove, gidHint, midHint, out arcDate, out gid, out mid);
	}

	bool SessionContext.MessageIsAdminPreviewBlocked(int gid, long mid)
	{
		return _host.MessageIsAdminPreviewBlocked(_context, gid, mid);
	}

	MessageInfoList SessionContext.MessageList(string folder, bool complete, bool checkBlockedAdminPreview)
	{
		return _host.MessageList(_context, folder, complete, checkBlockedAdminPreview);
	}

	MessageList SessionContext.MessageListImap(string folder)
	{
		return _host.MessageListImap(_context, folder);
	}

	void SessionContext.MessageMove(int gid, long mid, string folder)
	{
		_host.MessageMove(_context, gid, mid, folder);
	}

	void SessionContext.MessageRetrieve(int gid, long mid, bool includeMimeEntity, bool includeMimeEntityBodyData, out MessageArchiveInfo archiveInfo, out EmailValidator mimeEntity)
	{
		// Both out values are written only by the host. The two include flags decide nothing in
		// the wrapper.
		_host.MessageRetrieve(_context, gid, mid, includeMimeEntity, includeMimeEntityBodyData, out archiveInfo, out mimeEntity);
	}

	MSMemoryStream SessionContext.MessageRetrieveAttachment(int gid, long mid, long eid)
	{
		return _host.MessageRetrieveAttachment(_context, gid, mid, eid);
	}

	MSMemoryStream SessionContext.MessageRetrieveMimeStream(int gid, long mid, bool xralvirio)
	{
		// The returned stream comes from the host, and the wrapper does not dispose it.
		return _host.MessageRetrieveMimeStream(_context, gid, mid, xralvirio);
	}

	string SessionContext.MessageRetrieveHeaders(int gid, long mid)
	{
		return _host.MessageRetrieveHeaders(_context, gid, mid);
	}

	MSMemoryStream SessionContext.MessageRetrieveMimeEntityData(int gid, long mid, long eid)
	{
		return _host.MessageRetrieveMimeEntityData(_context, gid, mid, eid);
	}

	long SessionContext.MessageRetrieveMimeEntityDataLength(int gid, long mid, long eid)
	{
		return _host.MessageRetrieveMimeEntityDataLength(_context, gid, mid, eid);
	}

	SearchResult2 SessionContext.MessageSearch(Guid terminalID, MessageSearchCriteria criteria, bool idsOnly)
	{
		return _host.MessageSearch(_context, terminalID, criteria, idsOnly);
	}

	void SessionContext.MessageSend(string recipientEmailAddress, string subject, string bodyText, string attachmentFileName, string attachmentMimeType, MSMemoryStream attachmentStream)
	{
		_host.MessageSend(_context, recipientEmailAddress, subject, bodyText, attachmentFileName, attachmentMimeType, attachmentStream);
	}

	void SessionContext.MessageSendBulk(string recipientEmailAddress, string subject, string bodyText, MessageIdentifier[] messageIdentifiers)
	{
		_host.MessageSendBulk(_context, recipientEmailAddress, subject, bodyText, messageIdentifiers);
	}

	void SessionContext.MessageSetSent(int gid, long mid, bool sent)
	{
		_host.MessageSetSent(_context, gid, mid, sent);
	}

	long SessionContext.ProfileAdd(string userName, char type, string connector, ref string name, RecoveryProperties properties, string serverSideExecution)
	{
		// name is passed by reference, so any change the host makes to it reaches the caller,
		// along with the returned long.
		return _host.ProfileAdd(_context, userName, type, connector, ref name, properties, serverSideExecution);
	}

	void SessionContext.ProfileConnectorChange(long profileID, string connector, RecoveryProperties properties)
	{
		_host.ProfileConnectorChange(_context, profileID, connector, properties);
	}

	void SessionContext.ProfileChangeUserName(long profileID, string userName)
	{
		_host.ProfileChangeUserName(_context, profileID, userName);
	}

	void SessionContext.ProfileDelete(long profileID)
	{
		_host.ProfileDelete(_context, profileID);
	}

	ProfileList SessionContext.ProfileList(string userName, char? type)
	{
		return _host.ProfileList(_context, userName, type);
	}

	ProfileStatus[] SessionContext.ProfileStatusList(string userName, char[] types)
	{
		return _host.ProfileStatusList(_context, userName, types);
	}

	Profile2 SessionContext.ProfileGetInfo(long profileID)
	{
		return _host.ProfileGetInfo(_context, profileID);
	}

	ProfileDictionary SessionContext.ProfileDict()
	{
		return _host.ProfileDict(_context);
	}

	void SessionContext.ProfileUpdate(long profileID, RecoveryProperties properties, string serverSideExecution)
	{
		_host.ProfileUpdate(_context, profileID, properties, serverSideExecution);
	}

	void SessionContext.ProfileRename(long profileID, ref string name)
	{
		// As with ProfileAdd, name is passed by reference, so a name the host changes is visible
		// to the caller after the call.
		_host.ProfileRename(_context, profileID, ref name);
	}

	void SessionContext.ProfileTest(string userName, char type, string connector, RecoveryProperties properties, bool writeConnectionDebugLog)
	{
		_host.ProfileTest(_context, userName, type, connector, properties, writeConnectionDebugLog);
	}

	BrowseTreeNode SessionContext.ProfileGetFolders(string userName, char type, string connector, RecoveryProperties properties, bool writeConnectionDebugLog)
	{
		return _host.ProfileGetFolders(_context, userName, type, connector, properties, writeConnectionDebugLog);
	}

	ThunderbirdConfig SessionContext.ProfileThunderbirdAutoConfig(string mailAddress)
	{
		return _host.ProfileThunderbirdAutoConfig(_context, mailAddress);
	}

	EwsAutoConfigResult SessionContext.ProfileEWSAutoConfig(string owner, string mailAddress, string userName, string password, bool journalMailbox, bool ignoreSSLPolicyErrors)
	{
		return _host.ProfileEWSAutoConfig(_context, owner, mailAddress, userName, password, journalMailbox, ignoreSSLPolicyErrors);
	}

	void SessionContext.ProfileChangePasswordSilent(long profileID, string password)
	{
		_host.ProfileChangePasswordSilent(_context, profileID, password);
	}

	MSBinaryString SessionContext.ProfileExecutionLockAcquire(long profileID)
	{
		// The MSBinaryString returned here is not kept by the wrapper. The caller must hold it and
		// pass it to ProfileExecutionLockKeepAlive and ProfileExecutionLockRelease with the same
		// profile ID.
		return _host.ProfileExecutionLockAcquire(_context, profileID);
	}

	void SessionContext.ProfileExecutionLockKeepAlive(long profileID, MSBinaryString handle)
	{
		_host.ProfileExecutionLockKeepAlive(_context, profileID, handle);
	}

	void SessionContext.ProfileExecutionLockRelease(long profileID, MSBinaryString handle)
	{
		// The handle goes to the host unchanged. The wrapper keeps no record of acquired locks to
		// release on its own.
		_host.ProfileExecutionLockRelease(_context, profileID, handle);
	}

	ServerConfiguration SessionContext.ServerGetConfiguration()
	{
		return _host.ServerGetConfiguration(_context);
	}

	EnvironmentInfo SessionContext.ServerGetEnvironmentInfo()
	{
		return _host.ServerGetEnvironmentInfo(_context);
	}

	string[] SessionContext.ServerGetMissingFilters(string[] extensions)
	{
		return _host.ServerGetMissingFilters(_context, extensions);
	}

	void SessionContext.ServerLiveDebugLogSetEnabled(bool value)
	{
		// The flag reaches the host unchanged. The wrapper keeps no copy of it.
		_host.ServerLiveDebugLogSetEnabled(_context, value);
	}

	bool SessionContext.ServerCheckForUpdates()
	{
		return _host.ServerCheckForUpdates(_context);
	}

	void SessionContext.ServerSetCertificateByThumbprint(string thumbprint)
	{
		_host.ServerSetCertificateByThumbprint(_context, thumbprint);
	}

	void SessionContext.PasswordPolicyCheck(string password, string userName)
	{
		_host.PasswordPolicyCheck(_context, password, userName);
	}

	void SessionContext.SessionChangePassword(string oldPassword, string newPassword)
	{
		_host.SessionChangePassword(_context, oldPassword, newPassword);
	}

	void SessionContext.SessionKeepAlive()
	{
		_host.SessionKeepAlive(_context);
	}

	void SessionContext.SessionLogout()
	{
		// The wrapper keeps its host and context after this call. Any effect on later calls
		// depends on the host alone.
		_host.SessionLogout(_context);
	}

	string SessionContext.SessionGetUserName()
	{
		return _host.SessionGetUserName(_context);
	}

	bool SessionContext.SessionGetUserIsAdmin()
	{
		return _host.SessionGetUserIsAdmin(_context);
	}

	string SessionContext.SessionGetAntiXsrfToken()
	{
		return _host.SessionGetAntiXsrfToken(_context);
	}

	bool SessionContext.SessionValidateCredentials(string username, string password)
	{
		return _host.SessionValidateCredentials(_context, username, password);
	}

	bool SessionContext.SessionValidateAppPassword(string username, string password)
	{
		return _host.SessionValidateAppPassword(_context, username, password);
	}

	string SessionContext.StoreGetGlobalProperty(string name)
	{
		return _host.StoreGetGlobalProperty(_context, name);
	}

	string SessionContext.StoreGetPath()
	{
		return _host.StoreGetPath(_context);
	}

	long SessionContext.StoreGetNumberOfMessages()
	{
		return _host.StoreGetNumberOfMessages(_context);
	}

	void SessionContext.StoreGetSize(out long databaseFileBytes, out long contentFileBytes, out long indexFileBytes)
	{
		// All three sizes are out parameters written by the host. The wrapper does not add them
		// together.
		_host.StoreGetSize(_context, out databaseFileBytes, out contentFileBytes, out indexFileBytes);
	}

	FolderStatistics SessionContext.StoreGetFolderStatistics(Guid terminalID, bool withStatistics, int? gid)
	{
		return _host.StoreGetFolderStatistics(_context, terminalID, withStatistics, gid);
	}

	void SessionContext.StoreRefreshStatistics()
	{
		_host.StoreRefreshStatistics(_context);
	}

	void SessionContext.StoreSetGlobalProperty(string name, string value)
	{
		_host.StoreSetGlobalProperty(_context, name, value);
	}

	void SessionContext.StoreSetGlobalPropertyWithReason(string name, string value, string reason)
	{
		_host.StoreSetGlobalPropertyWithReason(_context, name, value, reason);
	}

	void SessionContext.StoreMaintainFileSystemDatabases(Guid terminalId)
	{
		_host.StoreMaintainFileSystemDatabases(_context, terminalId);
	}

	void SessionContext.StoreRecreateRecoveryRecord(Guid terminalID, int gid)
	{
		_host.StoreRecreateRecoveryRecord(_context, terminalID, gid);
	}

	void SessionContext.StoreRecover(System.Guid terminalID, int gid, string encryptionKey, bool recoverDeletedMessages)
	{
		_host.StoreRecover(_context, terminalID, gid, encryptionKey, recoverDeletedMessages);
	}

	void SessionContext.StoreRecoverHome(Guid terminalID, byte[] masterKeyPassword)
	{
		// The byte array is passed by reference to the same array object, so the host sees exactly
		// the caller's bytes.
		_host.StoreRecoverHome(_context, terminalID, masterKeyPassword);
	}

	void SessionContext.StoreRepairDatabase(System.Guid terminalID, int gid)
	{
		_host.StoreRepairDatabase(_context, terminalID, gid);
	}

	AutoCreateStoreConfiguration SessionContext.StoreGetAutoCreateConfiguration()
	{
		return _host.StoreGetAutoCreateConfiguration(_context);
	}

	void SessionContext.StoreSetAutoCreateConfiguration(AutoCreateConfiguration config)
	{
		_host.StoreSetAutoCreateConfiguration(_context, config);
	}

	void SessionContext.HomeCompact(Guid terminalId)
	{
		_host.HomeCompact(_context, terminalId);
	}

	void SessionContext.MasterCompact(System.Guid terminalID)
	{
		_host.MasterCompact(_context, terminalID);
	}

	MSBinaryString SessionContext.ServerWorkerRunProfile(long profileID, bool debugLogEnabled, bool writeConnectionDebugLog)
	{
		// Returns an MSBinaryString, the same type that the cancel, status, download and free
		// members below take as serverWorkerID.
		return _host.ServerWorkerRunProfile(_context, profileID, debugLogEnabled, writeConnectionDebugLog);
	}

	MSBinaryString SessionContext.ServerWorkerRunTemporaryProfile(string name, string connector, char type, RecoveryProperties properties, bool debugLogEnabled, bool writeConnectionDebugLog)
	{
		// The RecoveryProperties object is passed as given. The wrapper neither clones nor checks
		// it.
		return _host.ServerWorkerRunTemporaryProfile(_context, name, connector, type, properties, debugLogEnabled, writeConnectionDebugLog);
	}

	void SessionContext.ServerWorkerCancelAsync(MSBinaryString serverWorkerID)
	{
		_host.ServerWorkerCancelAsync(_context, serverWorkerID);
	}

	WorkerStatus SessionContext.ServerWorkerGetStatus(MSBinaryString serverWorkerID, long fromVersion, int millisecondsTimeout)
	{
		// fromVersion and millisecondsTimeout go to the host unchanged. The wrapper adds no
		// timeout of its own.
		return _host.ServerWorkerGetStatus(_context, serverWorkerID, fromVersion, millisecondsTimeout);
	}

	MSMemoryStream SessionContext.ServerWorkerDownloadDebugLog(MSBinaryString serverWorkerID)
	{
		return _host.ServerWorkerDownloadDebugLog(_context, serverWorkerID);
	}

	void SessionContext.ServerWorkerFree(MSBinaryString serverWorkerID)
	{
		_host.ServerWorkerFree(_context, serverWorkerID);
	}

	WorkerInfo[] SessionContext.ServerWorkerList()
	{
		return _host.ServerWorkerList(_context);
	}

	void SessionContext.WorkerResultAdd(long? profileID, string tempName, char type, int result, DateTime startTime, DateTime completeTime, string machineName, int itemsArchived, WorkerResultReport report)
	{
		// The nullable profileID and all timing values go to the host as given. The wrapper does
		// not check the order of startTime and completeTime.
		_host.WorkerResultAdd(_context, profileID, tempName, type, result, startTime, completeTime, machineName, itemsArchived, report);
	}

	WorkerResultList SessionContext.WorkerResultList(DateRange dateRangeUtc, long? profileID, string userName)
	{
		return _host.WorkerResultList(_context, dateRangeUtc, profileID, userName);
	}

	WorkerResultReport SessionContext.WorkerResultDownloadReport(long workerResultID)
	{
		return _host.WorkerResultDownloadReport(_context, workerResultID);
	}

	void SessionContext.TerminalCancelAsync(Guid terminalId)
	{
		_host.TerminalCancelAsync(_context, terminalId);
	}

	void SessionContext.TerminalClose(Guid terminalId)
	{
		_host.TerminalClose(_context, terminalId);
	}

	Guid SessionContext.TerminalCreate()
	{
		return _host.TerminalCreate(_context);
	}

	TerminalMessage[] SessionContext.TerminalReadMessages(Guid terminalId, int waitMilliseconds, bool clear)
	{
		// waitMilliseconds and clear are passed through. Any waiting happens in the host, not
		// here.
		return _host.TerminalReadMessages(_context, terminalId, waitMilliseconds, clear);
	}

	void SessionContext.TerminalTest(Guid terminalId)
	{
		_host.TerminalTest(_context, terminalId);
	}

	string SessionContext.TestWait(string input, int waitSeconds, int level)
	{
		return _host.TestWait(_context, input, waitSeconds, level);
	}

	void SessionContext.TestRpc(MSMemoryStream inputData, string inputDataHash, long outputCompressableBytes, long outputUncompressableBytes, out MSMemoryStream outputData, out string outputDataHash)
	{
		// Both outputs are out parameters the host writes. The input hash is forwarded without
		// being checked here.
		_host.TestRpc(_context, inputData, inputDataHash, outputCompressableBytes, outputUncompressableBytes, out outputData, out outputDataHash);
	}

	void SessionContext.UserAdd(String userName, String password, String distinguishedName, String fullName, bool isAdmin, UserRights2 rights, LoginPrivileges loginPrivileges, AuthenticationType auth)
	{
		// rights, loginPrivileges and auth reach the host unchanged. The wrapper checks none of
		// them.
		_host.UserAdd(_context, userName, password, distinguishedName, fullName, isAdmin, rights, loginPrivileges, auth);
	}

	void SessionContext.UserDataDelete(string userName, string folder, string name)
	{
		_host.UserDataDelete(_context, userName, folder, name);
	}

	string[] SessionContext.UserDataList(string userName, string folder)
	{
		return _host.UserDataList(_context, userName, folder);
	}

	string SessionContext.UserDataLoad(string userName, string folder, string name)
	{
		return _host.UserDataLoad(_context, userName, folder, name);
	}

	void SessionContext.UserDataSave(string userName, string folder, string name, string data)
	{
		_host.UserDataSave(_context, userName, folder, name, data);
	}

	void SessionContext.UserDataSaveAppPassword(string userName, string name, string data)
	{
		_host.UserDataSaveAppPassword(_context, userName, name, data);
	}

	void SessionContext.UserDataDeleteAppPassword(string userName, string name)
	{
		_host.UserDataDeleteAppPassword(_context, userName, name);
	}

	void SessionContext.UserDelete(String userName)
	{
		_host.UserDelete(_context, userName);
	}

	void SessionContext.UserRename(string oldUserName, string newUserName)
	{
		_host.UserRename(_context, oldUserName, newUserName);
	}

	ProfileDictionary SessionContext.UserDict()
	{
		return _host.UserDict(_context);
	}

	UserInfo SessionContext.UserGetInfo(String userName, bool includeFolderAccess, bool includeMappings)
	{
		return _host.UserGetInfo(_context, userName, includeFolderAccess, includeMappings);
	}

	UserList SessionContext.UserList(bool includeFolderAccess, bool includeMappings)
	{
		return _host.UserList(_context, includeFolderAccess, includeMappings);
	}

	string SessionContext.UserPrimarySmtpMappingDict()
	{
		return _host.UserPrimarySmtpMappingDict(_context);
	}

	void SessionContext.UserSetFolderAccess(String userName, String folder, FolderAccess access)
	{
		_host.UserSetFolderAccess(_context, userName, folder, access);
	}

	void SessionContext.UserClearFolderAccess(String userName)
	{
		_host.UserClearFolderAccess(_context, userName);
	}

	void SessionContext.UserSetMappings(string userName, string type, string[] objects)
	{
		_host.UserSetMappings(_context, userName, type, objects);
	}

	void SessionContext.UserSetPassword(String userName, String password)
	{
		_host.UserSetPassword(_context, userName, password);
	}

	void SessionContext.UserUpdate(string userName, string distinguishedName, string fullName, bool isAdmin, UserRights2 rights, LoginPrivileges loginPrivileges, AuthenticationType auth)
	{
		_host.UserUpdate(_context, userName, distinguishedName, fullName, isAdmin, rights, loginPrivileges, auth);
	}

	void SessionContext.UserInitializeMFA(string userName)
	{
		_host.UserInitializeMFA(_context, userName);
	}

	void SessionContext.UserDisableMFA(string userName)
	{
		_host.UserDisableMFA(_context, userName);
	}

	void SessionContext.CloudSetArchiveAdminEnabled(bool value)
	{
		_host.CloudSetArchiveAdminEnabled(_context, value);
	}

	bool SessionContext.CloudGetArchiveAdminEnabled()
	{
		return _host.CloudGetArchiveAdminEnabled(_context);
	}

	ProcessStatistics SessionContext.CloudGetProcessLiveStatistics()
	{
		return _host.CloudGetProcessLiveStatistics(_context);
	}

	void SessionContext.CloudGetUserLicenseCount(out int usedLicenseCount, out int activeUserCount)
	{
		// Both counts are out parameters written by the host, and the method returns nothing.
		_host.CloudGetUserLicenseCount(_context, out usedLicenseCount, out activeUserCount);
	}

	TimeZoneList SessionContext.TimeZoneList()
	{
		return _host.TimeZoneList(_context);
	}

	Job SessionContext.JobGetInfo(Int64 jobID)
	{
		return _host.JobGetInfo(_context, jobID);
	}

	void SessionContext.JobDelete(Int64 jobID)
	{
		_host.JobDelete(_context, jobID);
	}

	void SessionContext.JobRun(Int64 jobID)
	{
		_host.JobRun(_context, jobID);
	}

	Job SessionContext.JobAddOrUpdate(Job job)
	{
		return _host.JobAddOrUpdate(_context, job);
	}

	void SessionContext.JobCancelAsync(Int64 jobID)
	{
		_host.JobCancelAsync(_context, jobID);
	}

	JobResultList SessionContext.JobResultList(DateRange dateRangeUtc, Int64? jobID)
	{
		return _host.JobResultList(_context, dateRangeUtc, jobID);
	}

	JobStatusCollection SessionContext.JobStatusList()
	{
		return _host.JobStatusList(_context);
	}

	string SessionContext.JobResultDownload(long jobResultID)
	{
		return _host.JobResultDownload(_context, jobResultID);
	}

	AsyncSearchStatus SessionContext.MessageSearchAsyncRun(MessageSearchCriteria criteria, string sortCriteria, int? waitForResult)
	{
		// A null waitForResult is passed on as null, so the host alone decides what a missing wait
		// means.
		return _host.MessageSearchAsyncRun(_context, criteria, sortCriteria, waitForResult);
	}

	AsyncSearchStatus SessionContext.MessageSearchAsyncGetStatus(string searchID, int? waitForResult)
	{
		return _host.MessageSearchAsyncGetStatus(_context, searchID, waitForResult);
	}

	void SessionContext.MessageSearchAsyncCancelAsync(string searchID)
	{
		_host.MessageSearchAsyncCancelAsync(_context, searchID);
	}

	SearchResult2 SessionContext.MessageSearchAsyncResultGetItems(string cacheID, int? messageIndexStart, int? messageCount, string sortCriteria)
	{
		// The nullable paging values go to the host unchanged, including null.
		return _host.MessageSearchAsyncResultGetItems(_context, cacheID, messageIndexStart, messageCount, sortCriteria);
	}

	SearchResult2 SessionContext.MessageSearchAsyncResultFindItem(string cacheID, int gid, long mid, string sortCriteria)
	{
		return _host.MessageSearchAsyncResultFindItem(_context, cacheID, gid, mid, sortCriteria);
	}

	bool SessionContext.MessageSearchAsyncResultKeepAlive(string cacheID)
	{
		return _host.MessageSearchAsyncResultKeepAlive(_context, cacheID);
	}

	bool SessionContext.MessageSearchAsyncResultFree(string cacheID)
	{
		return _host.MessageSearchAsyncResultFree(_context, cacheID);
	}

	bool SessionContext.MessageSearchAsyncResultRemoveItems(string cacheID, MessageIdentifier[] messageList)
	{
		// The message array is passed as given, including null or empty arrays.
		return _host.MessageSearchAsyncResultRemoveItems(_context, cacheID, messageList);
	}

	string SessionContext.TelemetryGenerateCurrentJSON()
	{
		return _host.TelemetryGenerateCurrentJSON(_context);
	}

	bool SessionContext.TelemetryGetEnabled()
	{
		return _host.TelemetryGetEnabled(_context);
	}

	void SessionContext.TelemetrySetEnabled(bool value)
	{
		_host.TelemetrySetEnabled(_context, value);
	}

	bool? SessionContext.UpdateCheckGetEnabled()
	{
		return _host.UpdateCheckGetEnabled(_context);
	}

	void SessionContext.UpdateCheckSetEnabled(bool value)
	{
		_host.UpdateCheckSetEnabled(_context, value);
	}

	bool SessionContext.LicenseUpdateCheckGetEnabled()
	{
		return _host.LicenseUpdateCheckGetEnabled(_context);
	}

	void SessionContext.LicenseUpdateCheckSetEnabled(bool value)
	{
		_host.LicenseUpdateCheckSetEnabled(_context, value);
	}

	void SessionContext.StatusReportSend(DateRangeType? dateRange, string[] recipients, ReportTimeZone timeZone)
	{
		// The nullable date range, the recipients array and the time zone all go to the host
		// without checks.
		_host.StatusReportSend(_context, dateRange, recipients, timeZone);
	}

	RetentionPolicies SessionContext.RetentionPoliciesGet()
	{
		return _host.RetentionPoliciesGet(_context);
	}

	void SessionContext.RetentionPoliciesSet(RetentionPolicies retentionPolicies)
	{
		_host.RetentionPoliciesSet(_context, retentionPolicies);
	}

	void SessionContext.RetentionPoliciesProcess(Guid terminalID)
	{
		_host.RetentionPoliciesProcess(_context, terminalID);
	}

	void SessionContext.RetentionPoliciesGetRetentionDetails(int gid, long mid, out RetentionPolicy keepPolicy, out RetentionPolicy maximumKeepPolicy, out RetentionPolicy deletePolicy)
	{
		// All three policies are out values that the host assigns.
		_host.RetentionPoliciesGetRetentionDetails(_context, gid, mid, out keepPolicy, out maximumKeepPolicy, out deletePolicy);
	}

	RetentionPolicyErrors SessionContext.RetentionPoliciesGetErrors()
	{
		return _host.RetentionPoliciesGetErrors(_context);
	}

	CredentialList SessionContext.CredentialsGet()
	{
		return _host.CredentialsGet(_context);
	}

	Credential SessionContext.CredentialGet(long credentialID)
	{
		return _host.CredentialGet(_context, credentialID);
	}

	Credential SessionContext.CredentialAdd(Credential credential)
	{
		return _host.CredentialAdd(_context, credential);
	}

	void SessionContext.CredentialChangeDescription(long credentialID, string description)
	{
		_host.CredentialChangeDescription(_context, credentialID, description);
	}

	void SessionContext.CredentialChangeSettings(long credentialID, CredentialSetting setting)
	{
		_host.CredentialChangeSettings(_context, credentialID, setting);
	}

	void SessionContext.CredentialDelete(long credentialID)
	{
		_host.CredentialDelete(_context, credentialID);
	}

	AuthenticationSessionState3 SessionContext.AuthenticationSessionGetState(MSBinaryString sessionId)
	{
		// The last member, forwarded like all the others. A sessionId that is not the current
		// session's passes through without any check here.
		return _host.AuthenticationSessionGetState(_context, sessionId);
	}
}
