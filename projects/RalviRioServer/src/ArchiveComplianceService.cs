/*
 * Exposes the server's session-bound API operations and the unchecked store operations of
 * ServiceHost over one shared archive store. The constructor sets up a built-in session for some
 * product types, opens the mailbox cache, rebuilding it if it can't be opened, and creates the
 * worker, job, search and session managers. All store work goes through StoreAccessor:
 * GetStoreHandle leases an instance, and the accessor opens the master database through
 * CreateStoreInstance when it needs one. Most API methods first check product type and caller
 * rights through context.Require, then hold a lease only while they work. Freeze and thaw bracket
 * backups, and each thaw is followed by taking and releasing a fresh handle.
 */
using RalviRio.Common.Interfaces;
using RalviRio.Common.Types;
using RalviRio.Core;
using RalviRio.ServiceFoundation;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Threading;

internal sealed partial class ArchiveComplianceService : IDisposable, ISessionHost<AccessContext>, ServiceHost
{
    private ApiMethodRegistry _apiTypeInfo = new ApiMethodRegistry(typeof(ApiMethods));

    private Dictionary<long, KeyValuePair<MSBinaryString, DateTime>> _profileExecutionLocks = new Dictionary<long, KeyValuePair<MSBinaryString, DateTime>>();
    /// <summary>
    /// CreateStoreInstance writes only the first ten consecutive failures to the event log, and the
    /// tenth adds a notice that further ones are suppressed.
    /// </summary>
    private const int CreateStoreInstanceFailedLogLimit = 10;

    private ICloudInstanceInfo _host;
    private string _dataDirectory;
    private string _installUser;
    private StoreAccessor ralviRioAccess;
    /// <summary>
    /// Replaced on each successful CreateStoreInstance. Being weak, it doesn't keep an instance
    /// alive on its own, and volatile makes a new reference visible to other threads without a
    /// lock.
    /// </summary>
    private volatile WeakReference<ArchiveFileGroupManager> _lockFreeStoreInstance;
    private AuditLogTarget _auditLogConfiguration;
    /// <summary>
    /// Starts unset and is set only by AnnounceDispose. Nothing in this class resets it, so once
    /// set, every later CheckDisposeAnnounced call throws.
    /// </summary>
    private System.Threading.ManualResetEvent _disposeAnnounced = new System.Threading.ManualResetEvent(initialState: false);
    private UserSession _cloudSysAdminSession;
    private UserSession _homeSession;
    private ServerWorkerManager _serverWorkerManager;
    private JobSchedulerManager _jobSchedulerManager;
    private ISessionStore _authenticationSessionManager;
    /// <summary>
    /// Read-only after construction. It is passed to every manager and to
    /// ArchiveFileGroupManager.Open, so all of them see the same safe-mode setting.
    /// </summary>
    private readonly bool _safeMode;
    private FirebirdMailboxCache _mailboxCache;
    private SearchManager _searchManager;
    /// <summary>
    /// Counts consecutive failures only: a successful open sets it back to zero, so a later run of
    /// failures is logged again from the start.
    /// </summary>
    private int _createStoreInstanceFailedCount;
    /// <summary>
    /// Set at construction and set again on each thaw through StoreThawUnchecked.
    /// </summary>
    private DateTime _backupWarningTimestamp = DateTime.UtcNow;

    private const int BackupWarningThreshold = -7;

    private object _licenseInfoCacheSyncObj = new object();
    private LicenseDetails _licenseInfoCache;

    private long UserDatabaseVersion;

    /// <summary>
    /// Volatile so a reader on another thread sees the latest reference without taking a lock.
    /// </summary>
    private volatile AuditConfiguration _complianceConfigCache;
    private object _directorySyncLockObj = new object();
    private readonly object retentionPolicyLock = new object();

    // ------------------------------------------------------------------------------------------------------

    public ArchiveComplianceService(ICloudInstanceInfo host, string dataDirectory, string installUser, ArchiveFileGroupManager optionalStoreInstance, AuditLogTarget auditLogConfiguration, string cacheDirectory, bool safeMode)
    {
        _host = host;
        _dataDirectory = dataDirectory;
        _installUser = installUser;
        _auditLogConfiguration = auditLogConfiguration;
        _safeMode = safeMode;

        // Safe mode is reported only for two product types: Server writes to the Windows event log
        // and ServiceProviderEdition to the application log. Other products start in safe mode
        // without a message here.
        if (safeMode)
        {
            switch (_host.ProductType)
            {
                case RalviRio.Common.Types.ProductType.Server:
                    EventLogWriter.Warning("RalviRio Server was started in Safe Mode.");
                    break;
                case RalviRio.Common.Types.ProductType.ServiceProviderEdition:
                    Logger.Warn("Instance was started in Safe Mode.");
                    break;
            }
        }

        // The accessor receives CreateStoreInstance as its factory together with the optional
        // instance, so the constructor does not open the master database itself.
        ralviRioAccess = new StoreAccessor(CreateStoreInstance, optionalStoreInstance);

        if (_host.ProductType == RalviRio.Common.Types.ProductType.ServiceProviderEdition)
        {
            // ServiceProviderEdition gets a fixed built-in administrator session with every right
            // and no anti-XSRF token. It is built here once and is not tied to a login.
            _cloudSysAdminSession = new UserSession();
            _cloudSysAdminSession.SessionID = new MSBinaryString(new byte[1]);
            _cloudSysAdminSession.AntiXsrfToken = null;
            _cloudSysAdminSession.UserName = "$sysadmin";
            _cloudSysAdminSession.UserFullName = "RalviRio System Administrator";
            _cloudSysAdminSession.UserIsAdmin = true;
            _cloudSysAdminSession.UserRights = UserRights2.All;
        }

        if (_host.ProductType == RalviRio.Common.Types.ProductType.Home)
        {
            // Home gets a single built-in session with full rights. Its UI culture is taken from
            // the thread that runs the constructor.
            _homeSession = new UserSession();
            _homeSession.SessionID = new MSBinaryString(new byte[0]);
            _homeSession.AntiXsrfToken = null;
            _homeSession.UserName = "default";
            _homeSession.UserFullName = "RalviRio Home";
            _homeSession.UserIsAdmin = true;
            _homeSession.UserRights = UserRights2.All;
            _homeSession.ClientUICulture = Thread.CurrentThread.CurrentUICulture.Name;
        }

        // CreateDirectory does nothing if the directory already exists, so a restart with an
        // existing cache keeps it.
        Directory.CreateDirectory(cacheDirectory);

        var cacheFile = Path.Combine(cacheDirectory, "MailboxCache.fdb");

        const int retryCount = 3;

        // Makes up to three attempts, each creating the file if it is missing and then opening it.
        // For example, if attempt 1 fails to open, the file is deleted, and attempt 2 creates and
        // opens a new file. If all three attempts fail, the loop ends with _mailboxCache still
        // null.
        for (int i = 1; i <= retryCount; i++)
        {
            if (!File.Exists(cacheFile))
                FirebirdMailboxCache.Create(cacheFile);

            try
            {
                _mailboxCache = new FirebirdMailboxCache(this, cacheFile);
            }
            catch (Exception exception)
            {
                Logger.Exception("Could not access mailbox cache database. Trying to create a new mailbox cache database.", exception);

                try
                {
                    Logger.Info("Trying to delete the corrupt mailbox cache database.");
                    // Deleting the file makes the next pass create a new, empty cache. If the
                    // delete itself fails, the constructor gives up with a ServerException and
                    // stops retrying.
                    File.Delete(cacheFile);
                }
                catch (Exception deleteException)
                {
                    throw new ServerException("Could not access mailbox cache database. Corrupt database can't be deleted automatically.", deleteException);
                }

                // retry with a new cache
                continue;
            }

            // Reached only after a successful open, and it ends the retries.
            break;
        }

        // Created after the cache loop so that the worker manager receives whatever cache instance
        // that loop left.
        _serverWorkerManager = new ServerWorkerManager(this, _mailboxCache, _safeMode);
        _jobSchedulerManager = new JobSchedulerManager(this, _safeMode);
        _searchManager = new SearchManager(this, _safeMode);
        _authenticationSessionManager = new SessionManager();
    }

    public void AnnounceDispose()
    {
        // Only signals the shutdown. Nothing is released here; resources are freed later in
        // Dispose.
        _disposeAnnounced.Set();
    }

    private void CheckDisposeAnnounced()
    {
        // A zero timeout polls the event without blocking, so the check adds no wait to the
        // calling method.
        if (_disposeAnnounced.WaitOne(0))
        {
            throw new ServerUnavailableException("The server is being stopped.");
        }
    }

    // ------------------------------------------------------------------------------------------------------

    void IDisposable.Dispose()
    {
        // Managers that run work are disposed before the cache they use, and the store accessor is
        // disposed last, after the URL validator cleanup.
        DisposeHelper.DisposeAndNull(ref _jobSchedulerManager);
        DisposeHelper.DisposeAndNull(ref _serverWorkerManager);
        DisposeHelper.DisposeAndNull(ref _mailboxCache);
        DisposeHelper.DisposeAndNull(ref _searchManager);
        DisposeHelper.DisposeAndNull(ref _authenticationSessionManager);
        UrlValidator.CleanupInstance();
        DisposeHelper.DisposeAndNull(ref ralviRioAccess);
    }

    // ------------------------------------------------------------------------------------------------------

    private InstanceLease GetStoreHandle([CallerMemberName] string methodName = "")
    {
        // CallerMemberName fills methodName with the name of the calling member, so each lease is
        // tagged with the API method that took it. Each caller must dispose the lease, as every
        // caller in this class does through using or Dispose.
        return ralviRioAccess.GetInstanceHandle(methodName);
    }

    private ArchiveFileGroupManager CreateStoreInstance()
    {
        try
        {
            // Outside ServiceProviderEdition, a missing RalviRioMaster.fdb is created before it is
            // opened. ServiceProviderEdition never creates the master database here, so for it the
            // open below must find an existing one.
            if (_host.ProductType != RalviRio.Common.Types.ProductType.ServiceProviderEdition && !File.Exists(Path.Combine(_dataDirectory, "RalviRioMaster.fdb")))
            {
                Logger.Info("Creating new RalviRio master database at $", _dataDirectory);
                ArchiveFileGroupManager.Create(_dataDirectory, _host.ProductType, _installUser, LicenseInfo.ProductKey);
            }

            Logger.Info("Opening RalviRio master database at $", _dataDirectory);
            // The license getter and cache invalidator are passed as callbacks, so the opened
            // instance can read and reset the service's license cache.
            var instance = ArchiveFileGroupManager.Open(
                _dataDirectory,
                _host.ProductType,
                _auditLogConfiguration,
                GetLicenseInfo,
                InvalidateLicenseInfoCache,
                null,
                LicenseInfo.ProductKey,
                false,
                _safeMode
            );
            _lockFreeStoreInstance = new WeakReference<ArchiveFileGroupManager>(instance);

            Logger.Info("RalviRio master database at $ opened successfully.", _dataDirectory);
            // A successful open clears the failure streak.
            _createStoreInstanceFailedCount = 0;
            return instance;
        }
        catch (Exception exception)
        {
            Logger.Exception("RalviRioServiceFoundation." + nameof(CreateStoreInstance), exception);

            // Example: failures 1 to 9 write the formatted exception to the event log, failure 10
            // adds the suppression notice, and from failure 11 on only the application log
            // receives them.
            _createStoreInstanceFailedCount++;

            if (_createStoreInstanceFailedCount <= CreateStoreInstanceFailedLogLimit)
            {
                var message = ExceptionFormatter.Format(exception);

                if (_createStoreInstanceFailedCount == CreateStoreInstanceFailedLogLimit)
                {
                    message += Environment.NewLine + Environment.NewLine + SR.WindowsEventLogSuppressedMessage(_createStoreInstanceFailedCount, ProductInfo.GetFullAppName(_host.ProductType, false));
                }

                EventLogWriter.Error(message);
            }

            // Rethrowing keeps the original stack and lets the accessor pass the failure on to the
            // caller that wanted a handle.
            throw;
        }
    }

    // ------------------------------------------------------------------------------------------------------

    string ISessionHost<AccessContext>.TestWait(AccessContext context, string input, int waitSeconds, int level)
    {
        // The level picks what is held during the wait. Level 0 sleeps without the store, 1 sleeps
        // while holding a lease, 2 to 4 hand the wait to the store instance, and any other level
        // returns the input at once. For example, waitSeconds 5 gives Thread.Sleep(5000).
        context.Require(p => p.IsSysAdmin || p.IsArchiveAdmin);

        switch (level)
        {
            case 0:
                Thread.Sleep(waitSeconds * 1000);
                break;
            case 1:
                using (GetStoreHandle())
                    Thread.Sleep(waitSeconds * 1000);
                break;
            case 2:
            case 3:
            case 4:
                using (var handle = GetStoreHandle())
                {
                    handle.Instance.TestWait(waitSeconds, level);
                }
                break;
        }

        return input;
    }

    void ISessionHost<AccessContext>.TestRpc(AccessContext context, MSMemoryStream inputData, string inputDataHash, long outputCompressableBytes, long outputUncompressableBytes, out MSMemoryStream outputData, out string outputDataHash)
    {
        context.Require(p => p.IsSysAdmin || p.IsArchiveAdmin);

        // Rewinding makes the hash cover the whole stream, whatever its position was on arrival.
        inputData.Seek(0, SeekOrigin.Begin);
        if (StreamHelper.ComputeHash(inputData) != inputDataHash)
        {
            throw new ServerException("The computed input data hash does not match the submitted input data hash.");
        }

        // Capacity is the total requested size. For example, 10000 compressible bytes plus 5000
        // random ones reserve 15000.
        outputData = new MSMemoryStream(outputCompressableBytes + outputUncompressableBytes);

        try
        {
            byte[] buffer = new byte[4096];

            if (outputCompressableBytes != 0)
            {
                // The compressible part repeats one constant byte, so it compresses well. For
                // example, 10000 bytes are written in chunks of 4096, 4096 and 1808.
                for (int i = 0; i < buffer.Length; i++)
                    buffer[i] = 123;

                while (outputCompressableBytes > 0)
                {
                    int length = (int)Math.Min(outputCompressableBytes, buffer.Length);
                    outputData.Write(buffer, 0, length);
                    outputCompressableBytes -= length;
                }
            }

            if (outputUncompressableBytes != 0)
            {
                // The random part comes from the cryptographic generator, so it does not compress.
                // It reuses the same buffer, overwriting the constant bytes, and the last chunk is
                // trimmed to the bytes that remain.
                RandomNumberGenerator random = RandomNumberGenerator.Create();

                while (outputUncompressableBytes > 0)
                {
                    random.GetBytes(buffer);
                    int length = (int)Math.Min(outputUncompressableBytes, buffer.Length);
                    outputData.Write(buffer, 0, length);
                    outputUncompressableBytes -= length;
                }
            }

            // Rewinds so the hash covers all the output and the caller reads it from the start.
            outputData.Seek(0, SeekOrigin.Begin);
            outputDataHash = StreamHelper.ComputeHash(outputData);
        }
        catch
        {
            // On any failure the partly written stream is disposed before rethrowing, so the
            // caller is not left holding it.
            DisposeHelper.DisposeAndNull(ref outputData);
            throw;
        }
    }

    void ServiceHost.StoreKickOffUnchecked()
    {
        // Taking and releasing a handle makes the accessor open a store instance if it has none.
        // No rights are checked, unlike the ISessionHost methods.
        GetStoreHandle().Dispose();
    }

    // ------------------------------------------------------------------------------------------------------

    ServerConfiguration ISessionHost<AccessContext>.ServerGetConfiguration(AccessContext context)
    {
        // The product check comes before the rights check, so on other products even a system
        // administrator gets access denied.
        if (_host.ProductType != RalviRio.Common.Types.ProductType.Server)
        {
            throw new ServerAccessDeniedException();
        }

        context.Require(p => p.IsSysAdmin);

        return ServerConfiguration.Instance;
    }

    EnvironmentInfo ISessionHost<AccessContext>.ServerGetEnvironmentInfo(AccessContext context)
    {
        // Builds its result from host and audit settings only. It takes no store handle and makes
        // no Require call.
        var environmentInfo = new EnvironmentInfo();

        environmentInfo.ProductType = _host.ProductType;

        if (_auditLogConfiguration != null)
        {
            environmentInfo.AuditLogType = _auditLogConfiguration.Type;
        }
        else
        {
            // With no audit log configured, the result reports AuditLogType.None.
            environmentInfo.AuditLogType = RalviRio.Common.Types.AuditLogType.None;
        }

        environmentInfo.CloudInstanceID = _host.CloudInstanceID;
        environmentInfo.SoftwareProvidedBy = _host.SoftwareProvidedBy;
        return environmentInfo;
    }

    string[] ISessionHost<AccessContext>.ServerGetMissingFilters(AccessContext context, string[] extensions)
    {
        context.Require(p => p.IsSysAdmin);

        // Every entry is checked before any lookup, so bad input gives no partial result. Null
        // throws ArgumentNullException and an empty array throws ArgumentOutOfRangeException.
        if (extensions == null)
        {
            throw new ArgumentNullException(nameof(extensions));
        }

        if (extensions.Length == 0)
        {
            throw new ArgumentOutOfRangeException(nameof(extensions));
        }

        foreach (string item in extensions)
        {
            ArgumentValidator.String(item, nameof(extensions) + "[]");

            // Each entry must start with a dot and already be lower case. For example, ".pdf"
            // passes, while "pdf" and ".PDF" are rejected.
            if (!item.StartsWith(".", StringComparison.Ordinal) || item.ToLowerInvariant() != item)
            {
                throw new ArgumentOutOfRangeException(nameof(extensions) + "[]");
            }
        }

        var missingFilters = new List<string>();

        // Returns the extensions with no registered filter, in input order. Duplicates in the
        // input appear more than once.
        foreach (string item in extensions)
        {
            if (DocumentFilterRegistry.Global.GetFilter(item) == null)
            {
                missingFilters.Add(item);
            }
        }

        return missingFilters.ToArray();
    }

    void ISessionHost<AccessContext>.ServerLiveDebugLogSetEnabled(AccessContext context, bool value)
    {
        context.Require(p => p.IsSysAdmin);

        Logger.SetLiveDebugLogEnabled(value);
    }

    bool ISessionHost<AccessContext>.ServerCheckForUpdates(AccessContext context)
    {
        // ServiceProviderEdition is rejected before the rights check, whatever role the caller
        // has.
        if (_host.ProductType == RalviRio.Common.Types.ProductType.ServiceProviderEdition)
        {
            throw new ServerAccessDeniedException();
        }

        context.Require(p => p.IsSysAdmin);

        using (var handle = GetStoreHandle())
        {
            return handle.Instance.CheckForUpdates(true);
        }
    }

    void ISessionHost<AccessContext>.ServerSetCertificateByThumbprint(AccessContext context, string thumbprint)
    {
        if (_host.ProductType == RalviRio.Common.Types.ProductType.ServiceProviderEdition)
        {
            throw new ServerAccessDeniedException();
        }

        context.Require(p => p.IsSysAdmin);

        // Validation of thumbprint
        CertificateStore.GetEffectiveCertificateFromStore(true, thumbprint);

        // The host's thumbprint changes only after the certificate store lookup above returns
        // without throwing.
        _host.UpdateCertificateThumbprint(thumbprint);
    }

    MSBinaryString ISessionHost<AccessContext>.ServerWorkerRunProfile(AccessContext context, long profileID, bool debugLogEnabled, bool writeConnectionDebugLog)
    {
        // Each ServerWorker method checks this field first and fails with a plain Exception when
        // it is null.
        if (_serverWorkerManager == null)
            throw new Exception("Server worker manager is not available.");
        
        ProfileInfo profileInfo;
        using (var handle = GetStoreHandle())
        {
            // The lookup must match exactly one profile. Zero or several matches are both rejected
            // with the same message.
            var archiveProfiles = handle.Instance.ProfileList(profileID, null, null);
            if (archiveProfiles.Count != 1)
                throw new Exception("The profile can't be found, or it is not configured to run on the server side.");

            profileInfo = archiveProfiles[0];
        }
        // The lease is released before the rights checks and the worker start. Together the two
        // checks require CanExportMessages for type 'E' profiles and CanArchiveMessages for every
        // other type.
        context.Require(p => (profileInfo.Type == 'E') ? p.CanExportMessages : p.IsSysAdmin || p.CanArchiveMessages);
        context.Require(p => (profileInfo.Type == 'E') ? p.CanExportMessages : p.CanArchiveMessages);
        // Version is nullable, and .Value throws InvalidOperationException if the profile has
        // none. The returned ID is the key used by the cancel, status, log and free methods.
        return _serverWorkerManager.StartManualWorker(context.RemoteInfo, MSEnv.AppVersion, context.Session.UserName, context.Session.UserAgent, context.Session.MachineName, profileID, profileInfo.Version.Value, debugLogEnabled, writeConnectionDebugLog);
    }

    MSBinaryString ISessionHost<AccessContext>.ServerWorkerRunTemporaryProfile(AccessContext context, string name, string connector, char type, RecoveryProperties properties, bool debugLogEnabled, bool writeConnectionDebugLog)
    {
        if (_serverWorkerManager == null)
            throw new Exception("Server worker manager is not available.");

        // The caller chooses the type, so the export or archive right is checked against that
        // value, on top of general archive access.
        context.Require(p => p.HasArchiveAccess);
        context.Require(p => (type == 'E') ? p.CanExportMessages : p.CanArchiveMessages);
        return _serverWorkerManager.StartManualWorker(context.RemoteInfo, MSEnv.AppVersion, context.Session.UserName, context.Session.UserAgent, context.Session.MachineName, name, connector, type, properties, debugLogEnabled, writeConnectionDebugLog);
    }

    void ISessionHost<AccessContext>.ServerWorkerCancelAsync(AccessContext context, MSBinaryString serverWorkerID)
    {
        if (_serverWorkerManager == null)
            throw new Exception("Server worker manager is not available.");

        // Passes the worker ID from StartManualWorker straight to the manager. The same holds for
        // status, debug log download and free below.
        _serverWorkerManager.CancelWorkerAsync(serverWorkerID);
    }

    WorkerStatus ISessionHost<AccessContext>.ServerWorkerGetStatus(AccessContext context, MSBinaryString serverWorkerID, long fromVersion, int millisecondsTimeout)
    {
        if (_serverWorkerManager == null)
            throw new Exception("Server worker manager is not available.");

        // fromVersion and millisecondsTimeout are passed through unchanged, so how long the call
        // waits is decided by the manager.
        return _serverWorkerManager.GetWorkerStatus(serverWorkerID, fromVersion, millisecondsTimeout);
    }

    MSMemoryStream ISessionHost<AccessContext>.ServerWorkerDownloadDebugLog(AccessContext context, MSBinaryString serverWorkerID)
    {
        if (_serverWorkerManager == null)
            throw new Exception("Server worker manager is not available.");

        return _serverWorkerManager.DownloadWorkerDebugLog(serverWorkerID);
    }

    void ISessionHost<AccessContext>.ServerWorkerFree(AccessContext context, MSBinaryString serverWorkerID)
    {
        if (_serverWorkerManager == null)
            throw new Exception("Server worker manager is not available.");

        _serverWorkerManager.FreeWorker(serverWorkerID);
    }

    WorkerInfo[] ISessionHost<AccessContext>.ServerWorkerList(AccessContext context)
    {
        context.Require(p => p.IsArchiveAdmin);
        // Unlike the other worker methods, this one checks the caller's rights and skips the
        // manager null check.
        return _serverWorkerManager.GetWorkerList();
    }

    // ------------------------------------------------------------------------------------------------------

    void ISessionHost<AccessContext>.StoreFreeze(AccessContext context, bool isLongRunning)
    {
        context.Require(p => p.IsSysAdmin);
        // The session must not expire while the store is frozen, because StoreThaw clears this
        // flag again. The cast below is needed because the unchecked method is an explicit
        // interface implementation.
        context.Session.DontExpire = true;

        ((ServiceHost)this).StoreFreezeUnchecked(isLongRunning);
    }

    void ServiceHost.StoreFreezeUnchecked(bool isLongRunning)
    {
        ralviRioAccess.Freeze(isLongRunning);
    }

    void ISessionHost<AccessContext>.StoreThaw(AccessContext context)
    {
        context.Require(p => p.IsSysAdmin);
        // Clears the flag set by StoreFreeze before the store is actually thawed.
        context.Session.DontExpire = false;

        ((ServiceHost)this).StoreThawUnchecked();
    }

    void ServiceHost.StoreThawUnchecked()
    {
        ralviRioAccess.Thaw();
        // Thawing also resets the backup warning timestamp to the current time.
        _backupWarningTimestamp = DateTime.UtcNow;

        // Prevent using the thawed old store instance:
        try
        {
            GetStoreHandle().Dispose();
        }
        catch (Exception exception)
        {
            // If opening a fresh instance fails, the error is only logged, so the thaw still
            // counts as done.
            Logger.Exception("RalviRioServiceFoundation." + nameof(ServiceHost.StoreThawUnchecked), exception);
        }
    }

    AuditLogFile[] ServiceHost.StoreGetFileListUnchecked(bool excludeIndex)
    {
        // Collects the store's own files first and then adds the IMAP state directory, but only if
        // that directory exists.
        var list = new List<AuditLogFile>();

        using (var handle = GetStoreHandle())
        {
            list.AddRange(handle.Instance.StoreGetFileList(excludeIndex));
        }

        var imapPath = InternalGetImapServerPath();

        if (Directory.Exists(imapPath))
        {
            // add a fake fileInfo for the UIDL directory holding IMAP server state information

            var info = new AuditLogFile();
            info.LogicalPath = "IMAP Server UID Database";
            info.PhysicalPath = imapPath;
            info.PhysicalNamePattern = "*.uidl";
            // Not recursive, so only *.uidl files directly in that directory are included.
            info.Recursive = false;
            list.Add(info);
        }

        return list.ToArray();
    }

    void ISessionHost<AccessContext>.StoreBackupHome(AccessContext context, Guid terminalID, string sourceDirectory, string targetDirectory)
    {
        // The target path is validated before the rights check, so a relative path fails for every
        // caller.
        ArgumentValidator.AbsolutePath(targetDirectory, nameof(targetDirectory));

        context.Require(p => p.IsSysAdmin);

        ProgressReporter.Attach(terminalID);
        try
        {
            ProgressReporter.SetPercentProgress(0);

            ProgressReporter.WriteLine(SR.BackupFreezingArchive);
            // The freeze is long-running, and the finally block below always thaws, even if the
            // backup throws.
            ralviRioAccess.Freeze(isLongRunning: true);
            var isErrorRef = false;
            try
            {
                var safeTargetPath = targetDirectory;
                // Builds the backup folder from the given target. For example, D:\Backups becomes
                // D:\Backups\RalviRioBackup, plus \Data when the installation is not portable. The
                // original path is passed on separately.
                targetDirectory = Path.Combine(targetDirectory, "RalviRioBackup");

                if (!AppEnvironment.IsPortable)
                    targetDirectory = Path.Combine(targetDirectory, "Data");

                // isErrorRef collects errors that don't stop the backup. It is checked only after
                // the thaw.
                InternalStoreBackup(sourceDirectory, targetDirectory, safeTargetPath, true, ref isErrorRef, "*", new ProgressContext());
            }
            finally
            {
                ProgressReporter.WriteLine(SR.BackupThawingArchive);
                ralviRioAccess.Thaw();
                // Prevent using the thawed old store instance:
                try
                {
                    GetStoreHandle().Dispose();
                }
                catch (Exception exception)
                {
                    Logger.Exception("RalviRioServiceFoundation." + nameof(ISessionHost<AccessContext>.StoreBackupHome), exception);
                }
            }

            ProgressReporter.SetPercentProgress(100);
            // Backup errors are reported after the thaw and the 100 percent progress, so the store
            // is never left frozen by a failed copy.
            if (isErrorRef)
            {
                throw new Exception(SR.BackupErrors);
            }

            ProgressReporter.WriteLine(SR.BackupNoErrors);
        }
        finally
        {
            // The outer finally flushes and detaches the progress output on every path, including
            // the exception thrown above.
            ProgressReporter.Detach(flush: true);
        }
    }

    // ------------------------------------------------------------------------------------------------------

    void ISessionHost<AccessContext>.StoreRenewMasterKey(AccessContext context, Guid terminalID)
    {
        bool started = true;

        // Reading the flag outside the lock lets a caller that sees it set fail at once. The
        // second read inside the lock makes sure only one thread sets it.
        if (storeRenewMasterKeyRunning)
        {
            started = false;
        }
        else
        {
            lock (storeRenewMasterKeySync)
            {
                if (storeRenewMasterKeyRunning)
                {
                    started = false;
                }
                else
                {
                    // The flag is set before the rights check, and the finally below clears it
                    // even when Require or the renewal throws.
                    storeRenewMasterKeyRunning = true;

                    try
                    {
                        context.Require(p => p.IsSysAdmin);

                        ProgressReporter.Attach(terminalID);
                        try
                        {
                            ProgressReporter.WriteLine(SR.StoreRenewMasterKeyStart);

                            using (var handle = GetStoreHandle())
                            {
                                KeyManager km = ((IInstanceInfo)handle.Instance).KeyManagement;
                                // The order matters: the key is renewed, then the store is told
                                // the new master key ID, and only then are the key files rewritten
                                // for that key.
                                km.RenewMasterKey();

                                handle.Instance.MakeMasterKeyKnown(km.GetMasterKeyId());

                                ProgressReporter.WriteLine(SR.StoreRenewMasterKeyMasterFileRenewed);

                                handle.Instance.EnsureKeyFilesAreCurrent();
                            }
                        }
                        finally
                        {
                            ProgressReporter.Detach(flush: true);
                        }
                    }
                    finally
                    {
                        storeRenewMasterKeyRunning = false;
                    }
                }
            }
        }

        // The exception is thrown after the lock is released, so waiting threads are not held up
        // by it.
        if (!started)
        {
            throw new InvalidOperationException("Only one instance of RenewMasterKey is allowed to be running at a time.");
        }
    }

    void ISessionHost<AccessContext>.StoreChangeMasterKeyPassword(AccessContext context, string oldPassword, string newPassword)
    {
        // Only Home allows this. No Require call follows; the product check is the only gate.
        if (_host.ProductType != RalviRio.Common.Types.ProductType.Home)
        {
            throw new InvalidOperationException("The KeyManagementChangePassword method is only available in RalviRio Home.");
        }

        // Exactly one of three actions follows: an empty old password with a new one creates
        // protection, an old password with an empty new one removes it, and both given changes it.
        // Both empty is rejected here.
        if (String.IsNullOrEmpty(oldPassword) && String.IsNullOrEmpty(newPassword))
        {
            throw new InvalidOperationException("Either an old and/or a new password must be specified.");
        }

        using (var handle = GetStoreHandle())
        {
            var km = ((IInstanceInfo)handle.Instance).KeyManagement;

            if ((String.IsNullOrEmpty(oldPassword)) && (!String.IsNullOrEmpty(newPassword)))
            {
                // Create a new password
                if (km.MasterKeyIsPasswordProtected)
                {
                    throw new InvalidOperationException("The master key is already password protected. You must specify the old password.");
                }

                km.InitializePasswordProtection(newPassword);
            }
            else if ((!String.IsNullOrEmpty(oldPassword)) && (String.IsNullOrEmpty(newPassword)))
            {
                // Remove password protection from the master key
                if (!km.MasterKeyIsPasswordProtected)
                {
                    throw new InvalidOperationException("The master key is not protected by a password. You can't remove the password protection.");
                }

                km.RemovePassword(oldPassword);
            }
            else
            {
                // Change the password.
                if (!km.MasterKeyIsPasswordProtected)
                {
                    throw new InvalidOperationException("The master key is not protected by a password.");
                }

                km.ChangePassword(newPassword, oldPassword);
            }

            // After any of the three actions the store is told the master key ID and the key files
            // are refreshed, the same sequence as in key renewal.
            handle.Instance.MakeMasterKeyKnown(km.GetMasterKeyId());
            handle.Instance.EnsureKeyFilesAreCurrent();
        }
    }

    bool ISessionHost<AccessContext>.StoreMasterKeyIsPasswordProtected(AccessContext context)
    {
        if (_host.ProductType != RalviRio.Common.Types.ProductType.Home)
        {
            throw new InvalidOperationException("The KeyManagementMasterKeyIsPasswordProtected method is only available in RalviRio Home.");
        }

        using (var handle = GetStoreHandle())
        {
            var km = ((IInstanceInfo)handle.Instance).KeyManagement;
            return km.MasterKeyIsPasswordProtected;
        }
    }

    RecoveryKey ISessionHost<AccessContext>.StoreGenerateRecoveryKey(AccessContext context, bool storePassphrase)
    {
        context.Require(p => p.IsSysAdmin);

        using (var handle = GetStoreHandle())
        {
            var km = ((IInstanceInfo)handle.Instance).KeyManagement;

            // The new recovery key is registered with the store and the key files are refreshed
            // before it is returned to the caller.
            var result = km.GenerateRecoveryKey(storePassphrase);

            handle.Instance.MakeMasterKeyKnown(km.GetMasterKeyId());
            handle.Instance.EnsureKeyFilesAreCurrent();

            return result;
        }
    }

    bool ISessionHost<AccessContext>.StoreCanRunArchiveProfiles(AccessContext context)
    {
        // Either the archive right or system administrator rights are enough here.
        context.Require(p => p.CanArchiveMessages || p.IsSysAdmin);

        using (var handle = GetStoreHandle())
        {
            return handle.Instance.CanRunArchiveProfiles();
        }
    }

    void ISessionHost<AccessContext>.StoreRecreateRecoveryRecord(AccessContext context, Guid terminalID, int gid)
    {
        context.Require(p => p.IsSysAdmin);

        ProgressReporter.Attach(terminalID);

        try
        {
            using (var handle = GetStoreHandle())
            {
                // WriteFinished is reached only if the recreate returns normally. A failure skips
                // it but still detaches the progress output.
                handle.Instance.StoreRecreateRecoveryRecord(gid, ProgressContext.Default);

                ProgressReporter.WriteFinished();
            }
        }
        finally
        {
            ProgressReporter.Detach(flush: true);
        }
    }

    void ISessionHost<AccessContext>.StoreRecoverHome(AccessContext context, Guid terminalID, byte[] masterKeyPassword)
    {
        // Switches this thread's UI culture to en-US, before anything else runs, so the messages
        // written below are in English.
        Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");

        context.Require(p => p.IsSysAdmin);

        ProgressReporter.Attach(terminalID);

        try
        {
            using (var handle = GetStoreHandle())
            {
                // Only the first file group is used, and it must be of type FileSystemFlat.
                FileGroup fg = handle.Instance.FileGroupList(includeSize: false)[0];

                if (fg.Properties.Type != "FileSystemFlat")
                {
                    throw new InvalidOperationException("StoreRecoverHome should only be used with a FileSystemFlat Filegroup.");
                }

                string keyPath = KeyManager.KeyPathFromDatabasePath(fg.Properties.DatabaseFilePath);
                if (!File.Exists(keyPath))
                {
                    // This return, like the two below, ends the call without an exception. The
                    // caller learns why only from the progress output.
                    ProgressReporter.WriteLine("No key file for database found.");
                    return;
                }

                // The key file is brought up to date before it is read below.
                handle.Instance.FileGroupEnsureKeyFileIsCurrent(1, null, true);

                KeyManager masterKeyManagement = KeyManager.FromKeyFile(keyPath);
                // The password is applied only when one is given, before the encryption key is
                // decrypted.
                if (masterKeyPassword != null)
                {
                    masterKeyManagement.SetPassword(masterKeyPassword);
                }
                string base64EncodedEncryptionKey = masterKeyManagement.GetBase64EncodedDecryptedEncryptionKey(fg.Properties.DatabaseFilePath);

                // The recovery record is read from the content path with the decrypted key.
                // Without recovery properties or a file group identity, there is nothing to
                // rebuild from.
                var archiveStore = new RecoveryRecordStore(fg.Properties.ContentPath, base64EncodedEncryptionKey, true);
                var recoveryProperties = archiveStore.ReadRecoveryProperties();
                if (recoveryProperties == null)
                {
                    ProgressReporter.WriteLine("Archive store does not seem to have valid recovery record properties (rr.prop).");
                    return;
                }

                string identity = recoveryProperties["fileGroup.identity"];
                if (identity == null)
                {
                    ProgressReporter.WriteLine("Could not determine identity for database to be recovered.");
                    return;
                }

                ProgressReporter.WriteLine("Recovering database for archive store");
                ProgressReporter.WriteLine($" gid : {fg.FileGroupID}");
                ProgressReporter.WriteLine(" name : " + fg.Name);
                ProgressReporter.WriteLine(" database path : " + fg.Properties.DatabaseFilePath);
                ProgressReporter.WriteLine(" archive store identity : " + identity);
                ProgressReporter.WriteLine("");

                // The out lists report what could not be recovered. They decide below whether
                // index rebuild and verify run.
                handle.Instance.StoreRecover(fg.FileGroupID, base64EncodedEncryptionKey, fg.Properties, recoveryProperties, false, out List<string> extractDroppedErrors, out List<long> missingEmls, out long missingEmlsLength, out List<string> nonEmpyIndexSlots);

                ProgressReporter.WriteLine("");
                ProgressReporter.WriteLine("Recovered database for archive store.");
                ProgressReporter.WriteLine("");

                // Synchronizes the file groups after recovery, whether or not recovery reported
                // errors.
                handle.Instance.FileGroupSynchronize();

                // Index rebuild and verify run only when no extract was dropped and no EML file is
                // missing. Otherwise the method throws after synchronizing.
                if (extractDroppedErrors.Count == 0 && missingEmls.Count == 0)
                {
                    bool hadIndexError = false;

                    if (nonEmpyIndexSlots.Count > 0)
                    {
                        foreach (var slot in nonEmpyIndexSlots)
                        {
                            try
                            {
                                ProgressReporter.WriteLine("Rebuild index for recovered archive store.");
                                using (ProgressReporter.Indent())
                                {
                                    handle.Instance.IndexRebuild(terminalID, slot, fg.FileGroupID);
                                }
                                ProgressReporter.WriteLine("");
                            }
                            catch
                            {
                                // A failing slot is recorded but does not stop the remaining
                                // slots. For example, with three slots and the second failing, the
                                // third is still rebuilt, then verify is skipped and an exception
                                // is thrown.
                                hadIndexError = true;
                            }
                        }
                    }

                    if (!hadIndexError)
                    {
                        ProgressReporter.WriteLine("Verify recovered archive store (with search indexes).");
                        using (ProgressReporter.Indent())
                        {
                            handle.Instance.FileGroupVerify(fg.FileGroupID, includeIndexes: true);
                        }
                        ProgressReporter.WriteFinished();
                    }
                    else
                    {
                        throw new Exception("Index rebuild has finished with errors. A verify of the archive store will be omitted." + Environment.NewLine + "Please review the output for errors. If still feasible, start a verify manually afterwards.");
                    }
                }
                else
                {
                    throw new Exception("Inline recovery has finished with errors. A verify of the archive store will be omitted." + Environment.NewLine + "Please review the output for errors. If still feasible, start a verify manually afterwards.");
                }
            }
        }
        finally
        {
            // Detaches and flushes the progress output on every path, including the early returns.
            ProgressReporter.Detach(flush: true);
        }
    }
}
