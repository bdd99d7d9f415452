/*
 * Declares the operations the archive server offers its clients. They cover sign-in and audit,
 * file groups, folders, messages, profiles, users, jobs, searches, retention and backups. Messages
 * are mostly addressed by an int folder checksum paired with a long message checksum, and many
 * calls take a Guid rootID naming the archive to act on. Maintenance, recovery and job removal are
 * each split into Begin and End calls on the same key. Searching is split the same way:
 * SearchMessages starts a search, and later calls keyed by a string aid report progress, return
 * results or cancel it.
 */
using System;
using RalviRio.Common.Search;
using RalviRio.Common.Types;
using RalviRio.Core;

namespace RalviRio.Common.Interfaces
{
  public interface IRalviRioService
  {
    SystemUserInfo[] GetSystemUsers();
    
    /// <summary>
    /// Takes the archive rootID, a user name and a PropertySet of further sign-in values, and
    /// answers with a string rather than a success flag.
    /// </summary>
    string Authenticate(Guid rootID, string userName, PropertySet properties);

    string ValidateSession();

    /// <summary>
    /// Sets the whole data-protection configuration in one call: the on/off flag, one separator
    /// char, and separate arrays of public and internal property names.
    /// </summary>
    void ConfigureServerDataProtection(bool enabled, char separator, string[] publicProperties, string[] internalProperties);

    /// <summary>
    /// successOnly is a bool?, so null is a third value beside true and false; maxResultsExceeded,
    /// being out, is always assigned before a normal return.
    /// </summary>
    AuditEvent[] GetAuditEvents(Guid rootID, DateTime startUtc, DateTime endUtc, string user, string computer,
      bool? successOnly, int max, out bool maxResultsExceeded);

    bool LogAuditEvent(AuditEventType eventType);

    VssStorageContainerConfiguration GetStorageContainerConfiguration(DateTime tokenExpiration);

    DirectoryGroupInfo[] GetDirectoryGroups();

    RalviRioInstanceInfo[] GetRalviRioInstances(bool addComputerName);

    bool ValidateCredentials(string userName, string password);

    StoreInfo GetStoreInfo2(string computerName);

    /// <summary>
    /// create is a flag on the lookup itself, so fetching and creating take one call; userName and
    /// computerName travel with the path.
    /// </summary>
    GenericFolder GetGenericFolder(string folderPath, bool create, string userName, string computerName);

    GenericFolder GetGenericSubFolder(string parentPath, string folderName, bool create, string userName, string computerName);

    /// <summary>
    /// ReindexArchives takes only a fullIndex flag, whereas Reindex narrows the work to one rootID
    /// and dbName, and ReindexFolder to one folder path in that database.
    /// </summary>
    void ReindexArchives(bool fullIndex);

    void FreeReindexArchives();

    void Reindex(Guid rootID, string dbName, bool fullIndex);

    void ReindexFolder(Guid rootID, string dbName, string folderPath);

    void FreeReindex(Guid rootID);

    void SetConfigurationValue(string name, string value);

    bool IsIndexingActive();

    IndexStatus GetIndexStatus(bool includeDetails);

    bool IsMaintenanceActive();

    bool SetFileGroupName(int fileGroupID, string name);

    FileGroupStatistics GetFileGroupStatistics(int fileGroupID);

    /// <summary>
    /// Returns an int, the type the other file-group calls take as fileGroupID; the branch and the
    /// initial FileGroupState are fixed at creation.
    /// </summary>
    int AddFileGroup(string branch, FileGroup fileGroup, FileGroupState state);
    FileGroup GetFileGroup(FileGroup fileGroup);

    void RemoveFileGroup(Guid rootID, int fileGroupID);
    void SetFileGroup(FileGroup fileGroup);
    /// <summary>
    /// Takes only the ID and carries no target state, while ChangeFileGroupState2 below names the
    /// new state explicitly.
    /// </summary>
    void ChangeFileGroupState(int fileGroupID);
    void RetryFileGroup(FileGroup fileGroup);

    string[] GetForeignFilePaths(FileGroup fileGroup);

    FileGroupList GetFileGroups(bool retrieveProperties);
    void ChangeFileGroupState2(int fileGroupID, FileGroupState state);

    /// <summary>
    /// Named Async yet declared void, so this call gives the caller nothing to await or poll.
    /// </summary>
    void IntegrateFileGroupAsync(int fileGroupID, string computerName);
    void SetFileGroupProperties(int fileGroupID, FileGroup fileGroup);

    void ResetExportStatus();

    void ResetImportProfile(Guid rootID, int importProfileID);

    void SetImportMessageOptions(Guid rootID, int? importProfileID, bool redoOnFailure);

    void SetLastImportCompletedUtc(Guid rootID, bool fullExport);

    void SetLastSuccessfulImport(Guid rootID, int count, int folderTotal);

    void DeleteFolder(string path);

    string CreateFolder(string path);

    void EmptyFolder(string path);

    /// <summary>
    /// Returns a bool, unlike the void LockFolder and UnlockFolder, so switching read-only reports
    /// an outcome.
    /// </summary>
    bool SetFolderReadOnly(string path, bool readOnly);

    void LockFolder(string path);

    void UnlockFolder(string path);

    void RebuildFolderIndex(string path);

    FolderTreeNode GetFolderTree(string rootPath, int profileID, bool includeParent);

    FolderTreeNode GetFolderTree2(string rootPath, int profileID, bool includeParent, bool includeFolderSize);

    bool FolderExists(string path);

    void MoveFolder(Guid rootID, string sourcePath, string destinationPath);

    ServerStatistics GetServerStatistics();

    void SetFolderProfile(Guid rootID, string folderPath, int profileID);

    int[] GetRunningProfileIDs();

    void RefreshDirectoryServices();

    void SynchronizeDirectoryServices(Guid rootID);

    /// <summary>
    /// The text comes back as the return value and validity through the out flag, which is always
    /// assigned on a normal return; GetUpdateInfo follows the same shape.
    /// </summary>
    string GetLicenseInfo(out bool isValid);

    string GetUpdateInfo(out bool updateAvailable);

    string GetMaster();
    string GetProvisioning();

    string GetServerVersion();

    bool IsRestartRequired();

    /// <summary>
    /// The out flag restartRequired comes back with the import itself, separately from the
    /// IsRestartRequired query.
    /// </summary>
    void ImportLicense(string licenseKey, out bool restartRequired);

    /// <summary>
    /// One MSMemoryStream of data goes in with an ArchiveItem array, and an ArchiveResult array
    /// comes back; archiveDateUtc may be passed as null.
    /// </summary>
    ArchiveResult[] ArchiveMessages(MSMemoryStream data, ArchiveItem[] items, ArchiveOptions options, DateTime? archiveDateUtc);

    void DeleteMessage(string messageID);

    void MoveMessage(int folderCheckSum, long messageCheckSum, string destinationFolderPath);

    /// <summary>
    /// The input checksum pair is nullable. The archived date and checksum pair come back as three
    /// nullable out values, so the caller gets the stored message's checksum pair without a further
    /// lookup.
    /// </summary>
    ArchiveMessageResult ArchiveMessage(string archiveRootPath, string folderPath, string fileName, bool createFolder,
      DateTime? archiveDateUtc, bool skipDuplicates, bool verify, ArchiveOptions options, int? folderCheckSum,
      long? messageCheckSum, out DateTime? archivedDateUtc, out int? archivedFolderCheckSum, out long? archivedMessageCheckSum);

    bool MessageExists(int folderCheckSum, long messageCheckSum);

    MessageSummary GetMessageSummary(string messageID, bool includeHeaders, bool includeBody);

    MessageLocation FindMessage(string messageID);

    void SetMessageComment(int folderCheckSum, long messageCheckSum, string comment);

    /// <summary>
    /// Both results are out values, so archiveInfo and headerInfo are assigned on every normal
    /// return, whatever the include flags.
    /// </summary>
    void GetMessageArchiveInfo(int folderCheckSum, long messageCheckSum, bool includeRetention, bool includeHeaders,
      out MessageArchiveInfo archiveInfo, out MessageHeaderInfo headerInfo);

    MSMemoryStream ReadMessageHeader(int folderFileID, long messageFile, long cutOff);

    MSMemoryStream ReadMessageBody(int folderCheckSum, long messageCheckSum, bool htmlMessageBody);

    string ReadMessageFullText(int folderCheckSum, long messageCheckSum);

    MSMemoryStream ReadMessageFile(int folderCheckSum, long messageCheckSum, long cutOff);

    /// <summary>
    /// Takes exactly the arguments of ReadMessageFile, so a caller can ask for the length of a read
    /// before fetching its stream.
    /// </summary>
    long ReadMessageFileLength(int folderCheckSum, long messageCheckSum, long cutOff);

    SearchResultList FindMessages(Guid rootID, MessageSearchCriteria criteria, bool includeDeleted);

    void SendMail(string from, string to, string cc, string subject, string body, MSMemoryStream message);

    void SetMessageFullTextStatus(int folderCheckSum, long messageCheckSum, bool indexable);

    /// <summary>
    /// profileID is passed by ref, so the string a caller sends may be replaced by the call; the
    /// method also returns a long, the type the other profile calls take as profileID.
    /// </summary>
    long CreateProfile(string userName, char profileType, string name, ref string profileID, PropertySet properties, string description);

    void RenameProfile(long profileID, string name);

    void DeleteProfile(long profileID);

    /// <summary>
    /// profileType is char?, so null may stand in for a type; GetProfileSummaries takes an array of
    /// types instead.
    /// </summary>
    ProfileList GetProfiles(string userName, char? profileType);

    ProfileSummary[] GetProfileSummaries(string userName, char[] profileTypes);

    ProfileInfo GetProfile(long profileID);

    ServerSettings GetServerSettings();

    void SetProfileProperties(long profileID, PropertySet properties, string description);

    void UpdateProfileOwner(long profileID, ref string userName);

    void SaveProfile(string userName, char profileType, string name, PropertySet properties, bool overwrite);

    GenericFolder SaveProfileFolder(string userName, char profileType, string name, PropertySet properties, bool overwrite);

    StorePathInfo GetStorePathInfo(string path);

    StoreCheckResult CheckStorePath(string path, string userName, string password, string domain, bool create, bool encrypt);

    MSBinaryString ReadProfileData(long profileID);

    void WriteProfileData(long profileID, MSBinaryString data);

    void WriteProfileState(long profileID, MSBinaryString state);

    StorageSettings GetStorageSettings();

    SmtpSettings GetSmtpSettings();

    string[] NormalizeUserNames(string[] userNames);

    void SetMaintenanceMode(bool enabled);

    bool GetMaintenanceMode();

    void SetSmtpCredentials(string userName, string password);

    void SetProxyCredentials(string userName, string password);

    void ClearSmtpCredentials();

    void ClearProxyCredentials();

    string GetSmtpUserName();

    bool IsSmtpConfigured();

    string GetProxyUserName();

    bool TestSmtpConnection(string recipient, string subject);

    string NormalizeUserName(string userName);

    string GetComputerName();

    long GetArchiveSize();

    /// <summary>
    /// All three sizes arrive as out longs assigned on normal return, so total, used and free come
    /// from a single call.
    /// </summary>
    void GetStorageUsage(out long total, out long used, out long free);

    /// <summary>
    /// maxDepth is int?, so null may be passed instead of a depth.
    /// </summary>
    ArchiveStatistics GetArchiveStatistics(Guid rootID, bool includeFolders, int? maxDepth);

    void ResetOpenIDEvents();

    void SetOpenIDConfiguration(string clientID, string clientSecret);

    void UpdateOpenIDConfiguration(string clientID, string clientSecret, string clientCertificatePassphrase);

    void CleanupExportLocation(Guid rootID);

    void StartSynchronization(Guid rootID, int profileID);

    void SetProfileFilter(Guid rootID, int profileID, string filter, bool enabled);

    void SetEncryptionKey(Guid rootID, byte[] key);

    void StopSynchronization(Guid rootID, int profileID);

    TlsCertificateInfo GetTlsCertificateInfo();

    void SetTlsCertificate(TlsCertificateData certificate);

    /// <summary>
    /// Maintenance and recovery each open with a Begin call and close with an End call on the same
    /// rootID.
    /// </summary>
    void BeginMaintenance(Guid rootID);

    void EndMaintenance(Guid rootID);

    /// <summary>
    /// includePasswords and includeState choose what goes into the exported binary string;
    /// ExportProfileTemplate takes the same flags for a profile described by name, type and
    /// properties.
    /// </summary>
    MSBinaryString ExportProfile(long profileID, bool includePasswords, bool includeState);

    MSBinaryString ExportProfileTemplate(string userName, string name, char profileType, PropertySet properties, bool includePasswords, bool includeState);

    void ImportProfile(MSBinaryString data);

    ProfileImportResult ImportProfileData(MSBinaryString data, long profileID, int version);

    MSMemoryStream DecryptData(MSBinaryString data);

    void ValidateProfileData(MSBinaryString data);

    WorkerInfo[] GetWorkers();

    /// <summary>
    /// jobID is long? and may be null; start and end times are passed as UTC with an int result
    /// code and a JobStatistics record.
    /// </summary>
    void WriteJobResult(long? jobID, string userName, char jobType, int profileID, DateTime startTimeUtc, DateTime endTimeUtc,
      string computerName, int result, JobStatistics statistics);

    JobResultList GetJobResults(JobResultFilter filter, long? maxCount, string userName);

    JobStatistics GetJobStatistics(long jobID);

    void BeginRecovery(Guid rootID);

    void EndRecovery(Guid rootID);

    Guid GetRootId();

    ArchiveDatabaseInfo[] GetDatabases(Guid rootID, int profileID, bool includeSize);

    void CompactDatabases(Guid rootID);

    string GetLogFile(string fileName, int offset, int length);

    /// <summary>
    /// offset and totalLength are long, so uploads beyond 2 GB can be described; the response
    /// stream and uploadID are out values, assigned on normal return.
    /// </summary>
    void ProcessUpload(MSMemoryStream data, string fileName, long offset, long totalLength, out MSMemoryStream response, out string uploadID);

    /// <summary>
    /// rights combines UserRights flags with |, for example Login|ChangePassword|Export gives
    /// 0x0013; authentication picks one UserAuth mode.
    /// </summary>
    void CreateUser(string userName, string fullName, string emailAddress, string password, bool enabled, UserRights rights, UserAuth authentication);

    void RenameUser(string userName, string newUserName, string fullName);

    string[] FindUsers(string filter, string domain);

    string GetUserSetting(string userName, string name, string defaultValue);

    void SetUserDirectoryInfo(string userName, string distinguishedName, string domain, string objectGuid);

    void DeleteUser(string userName);

    void SetUserPassword(string userName, string password);

    ServerSettings GetDefaultServerSettings();

    UserInfo GetUserInfo(string userName, bool includePrivileges, bool includeFolderAccess);

    UserList GetUsers(bool includeDisabled, bool includeDetails);

    string GetCurrentUserName();

    /// <summary>
    /// access is FolderAccess flags: Read|Write gives 0x03, while Full is 0xFF and also sets bits
    /// beyond the three named ones.
    /// </summary>
    void SetUserFolderAccess(string userName, string folderPath, FolderAccess access);

    void ClearUserFolderAccess(string userName);

    void SetUserEmailAddresses(string userName, string fullName, string[] emailAddresses);

    void SetUserFullName(string userName, string fullName);

    void SetUserInfo(string userName, string fullName, string emailAddress, bool enabled, UserRights rights, UserAuth authentication);

    void SetAllowUserPasswordChange(bool allow);

    bool GetAllowUserPasswordChange();

    DirectoryServicesConfiguration GetDirectoryServicesConfiguration();

    void GetUserCount(out int licensed, out int used);

    MSTimeZoneInfoList GetTimeZones();

    Job GetJob(long jobID);
    /// <summary>
    /// Job removal is split into BeginRemoveJob and EndRemoveJob, both keyed by the same jobID.
    /// </summary>
    void BeginRemoveJob(long jobID);
    void EndRemoveJob(long jobID); 
    Job SaveJob(Job job); 
    void BeginWriteJobLog(long jobID);

    JobList GetJobs(JobResultFilter filter, long? maxCount);
    Multipurpose GetMultipurpose();

    string GetJobLog(long jobID);

    // Search
    AsyncSearchStatus SearchMessages(MessageSearchCriteria criteria, string userName, int? chunkCount);

    AsyncSearchStatus GetSearchProgress(string aid, int? chunkCount);
    void CancelAsyncSearch(string aid); 
    /// <summary>
    /// Pages by a nullable startIndex and count, whereas GetSearchResults2 addresses results by an
    /// int pool group and a long pool index.
    /// </summary>
    SearchResultList GetSearchResults(string aid, int? startIndex, int? count, string locale);

    SearchResultList GetSearchResults2(string aid, int poolGroupId, long poolIndex, string locale);

    bool ContainsMessages(string aid);

    bool IsSearchCanceled(string aid);
    bool GetCachePathFlag(string aid, MessageIdentifier[] messageIDs);

    string GetSearchIndexPath();

    /// <summary>
    /// Where a getter below returns bool? but its setter takes bool, null can be read back yet
    /// never written through that pair.
    /// </summary>
    bool GetRmoveFullText();
    void SetRmoveFullText(bool removeFullText);

    bool? GetSAXErrorToEML();
    void SetSAXErrorToEML(bool saxErrorToEML);

    bool GetDumpMsgOnError();
    void SetDumpMsgOnError(bool dumpMsgOnError);

    bool? GetArchiveAttachmentsOnError();
    void SetArchiveAttachmentsOnError(bool archiveAttachmentsOnError);

    bool? GetHtmlOnly();
    void SetHtmlOnly(bool htmlToPdf);

    DownloadMessageOptions? GetDownloadMessageOptions();

    ExportOptions GetExportOptions();

    void SetSearchDefaults(DateRangeType? dateRange, string[] fields, MSTimeZoneInfo timeZone);
    
    // RetentionPolicies
    RetentionPolicies GetRetentionPolicies();
    void SetRetentionPolicies(RetentionPolicies retentionPolicies);

    void BeginArchiveRetentionDates(Guid rootID);
    /// <summary>
    /// The current policy, the expiration candidate and the deletion-preventing policy come back as
    /// three out values, all assigned on normal return.
    /// </summary>
    void GetMessageRetentionPolicies(int folderFileID, long messageFile, out RetentionPolicy current, out RetentionPolicy expirationCandidate, out RetentionPolicy preventDeletion);
    QueryInfo GetQueryInfo();

    BackupConfiguration GetBackupConfiguration();

    BackupJob GetBackupJob(long jobID);

    BackupJob SaveBackupJob(BackupJob job);

    void RenameBackupJob(long jobID, string name);

    void SetBackupSchedule(long jobID, BackupSchedule schedule);

    void DeleteBackupJob(long jobID);

    CertificateCheckResult CheckCertificate(MSBinaryString certificateData);
  }
}
