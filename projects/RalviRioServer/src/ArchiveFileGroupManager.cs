/*
 * Opens, creates and closes an archive: an exclusive lock file, a named lock, a master key file
 * and an embedded Firebird master database, plus the file groups that hold the messages. Create
 * builds an empty directory with a key file and a database, then runs the same InternalOpen with
 * creating set, and seeds file groups, properties, users and scheduled jobs. InternalOpen checks
 * in a fixed order: lock file, named lock, key file, database version, product type, schema and
 * file groups. Only on success does the instance own the lock file, which Dispose releases last.
 * Folder listing and statistics read the open file groups while holding the named lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;

using RalviRio.Common.Interfaces;
using RalviRio.Common.Security;
using RalviRio.Common.Types;
using RalviRio.Storage;

using FbParameter = FirebirdSql.Data.FirebirdClient.FbParameter;
using FbCommand = FirebirdSql.Data.FirebirdClient.FbCommand;
using FbDataReader = FirebirdSql.Data.FirebirdClient.FbDataReader;

sealed partial class ArchiveFileGroupManager : IDisposable, IInstanceInfo
{
    /// <summary>
    /// Created inside the archive directory by InternalOpen and held for as long as the instance is
    /// open, so only one process opens the archive at a time.
    /// </summary>
    const string LockFileName = "RalviRio.lock";

    /// <summary>
    /// "RalviRioMaster.fdb" -- NEVER CHANGE THIS FOR THE LIFE OF THE UNIVERSE!
    /// </summary>
    public const string DatabaseFileName = "RalviRioMaster.fdb";

    /// <summary>
    /// Worked out from DatabaseFileName, so the key file always sits next to the master database
    /// and follows its name.
    /// </summary>
    public static string DatabaseKeyFileName => KeyManager.KeyFileNameFromDatabaseFilename(DatabaseFileName);

    /// <summary>
    /// Passed to RequireDatabaseVersion when the master database is opened; on an existing archive
    /// the schema is checked against this version and may be upgraded to it.
    /// </summary>
    public const string CompatibleDBVersion = "M41";

    /// <summary>
    /// Compared with the number after the first character of the schema version found at open. For
    /// example, "M34" gives 34, which is below 35, so recovery records are marked as OK.
    /// </summary>
    public const int BrokenRecoveryRecordDBVersion = 35;

    /// <summary>
    /// Used as the wait limit, in milliseconds, for every acquisition of the named lock in this
    /// file and as the interval passed to the heartbeat timer.
    /// </summary>
    const int DefaultTimeout = 15000; // 15 seconds

    /// <summary>
    /// Loaded from the key file in InternalOpen; it supplies the master key ID and the decrypted
    /// key that the file-system audit log uses.
    /// </summary>
    KeyManager keyManagement = null;

    TelemetryCollector telemetry = null;

    TelemetrySettings telemetrySettings = null;

    UpdateCheckSettings updateCheckSettings = null;
    LicenseUpdateCheckSettings licenseUpdateCheckSettings = null;

    /// <summary>
    /// Starts at the earliest possible DateTime.
    /// </summary>
    DateTime nextLicenseUpdateCheck = DateTime.MinValue;

    public UpdateStatus UpdateStatus => updateStatus;

    #region " Fields "

    ProductType _productType;
    /// <summary>
    /// Set once in InternalOpen and never changed afterwards.
    /// </summary>
    string _fullPath = null;

    string _uniqueID;

    /// <summary>
    /// Assigned only after every step of InternalOpen has succeeded. If a step fails, the outer
    /// catch in InternalOpen releases the lock instead of Dispose.
    /// </summary>
    LockFile _fslock = null;
    /// <summary>
    /// Held while file groups are enumerated or summed, and disposed early in Dispose, before the
    /// file groups and the database are closed.
    /// </summary>
    NamedLock _xlock = null;

    FirebirdEmbeddedDatabase _db = null;
    StoreProperties _props = null;

    // open file groups
    List<FileGroup2> _fileGroupInstances;
    /// <summary>
    /// The two lock objects below are the only objects this file declares for guarding this list.
    /// </summary>
    FileGroupList _fileGroupsMetaData;

    object _fileGroupsMetaDataInvalidateLock = new object();
    object _fileGroupsMetaDataRecreateLock = new object();

    HeartbeatTimer _heartbeatTimer;

    /// <summary>
    /// Keyed by a long ID; filled outside this file.
    /// </summary>
    Dictionary<long, FileGroupOpenError> _fileGroupOpenFailureErrors = new Dictionary<long, FileGroupOpenError>();

    IAuditLogStore _auditLogProvider;

    Func<LicenseDetails> licenseInfoGetter;
    Action invalidateLicenseInfoAction;

    object lockInitTelemetry = new object();
    object lockUpdateCheckSettings = new object();
    object lockLicenseUpdateCheckSettings = new object();

    #endregion

    internal Func<LicenseDetails> GetLicenseInfo
    {
        get { return licenseInfoGetter; }
        private set { licenseInfoGetter = value; }
    }

    internal Action InvalidateLicenseInfo
    {
        get { return invalidateLicenseInfoAction; }
        private set { invalidateLicenseInfoAction = value; }
    }

    public string UniqueID => _uniqueID;

    public string FullPath => _fullPath;

    /// <summary>
    /// Private, so instances can only come from Create, through InternalOpen, or from Open.
    /// </summary>
    private ArchiveFileGroupManager()
    {
    }

    /// <summary>
    /// Works only on a missing or empty directory, and any existing file or subdirectory makes it
    /// throw. It writes the key file from the product key before the database is created, because
    /// InternalOpen reads that key file. The open uses creating=true, skips the heartbeat and
    /// passes no audit log or license delegates. Every failure is logged and rethrown wrapped in a
    /// MasterCreateFailed message, with the original as the inner exception.
    /// </summary>
    public static void Create(string fullPath, ProductType productType, string installUser, string productKey)
    {
        try
        {
            Logger.Info("Creating a new archive at '$'...", fullPath);
            Logger.Info("Checking if the directory does not exist or is empty...");
            if (Directory.Exists(fullPath))
            {
                // Hidden files count too, since GetFiles and GetDirectories return them, so a
                // directory with only a hidden file is rejected.
                if (Directory.GetFiles(fullPath).Length != 0 || Directory.GetDirectories(fullPath).Length != 0)
                    throw new ApplicationException(SR.RalviRio_DirectoryAlreadyExists(fullPath));
            }

            Logger.Info("Ensuring that the directory exists.");
            Directory.CreateDirectory(fullPath);

            string databaseFilePath = Path.Combine(fullPath, DatabaseFileName);
            Logger.Info("Creating RalviRioMaster.key file.");
            KeyManager.CreateNewArchiveKeyFile(databaseFilePath, PassphraseKind.ProductKey, Encoding.UTF8.GetBytes(productKey));

            Logger.Info("Creating 'RalviRioMaster.fdb' master database...");
            FirebirdEmbeddedDatabase.CreateDatabase(databaseFilePath, GetDatabaseScript(), true);

            Logger.Info("About to open master database.");
            // The instance is disposed at the end of the using block, which also releases the lock
            // file, so the new archive is closed again when Create returns.
            using (ArchiveFileGroupManager instance = InternalOpen(fullPath, productType, null, null, null, null, productKey, false, true, true))
            {
                // A Home archive gets one Firebird flat file group named "RalviRioFileGroup"
                // placed directly in the archive directory. Every other product type gets a store
                // created and attached automatically, plus the default LDAP, compliance, audit and
                // auto-create properties.
                if (productType == ProductType.Home)
                {
                    Logger.Info("Creating a new RalviRio Home archive store...");
                    FileGroupProperties fileGroupProperties = FileGroupProperties.CreateFirebirdFlatProperties(fullPath, "RalviRioFileGroup");
                    FileGroup2.Create(instance, fullPath, fileGroupProperties);
                    Logger.Info("New RalviRio Home archive store created.");
                }
                else
                {
                    Logger.Info("About to create the first archive store.");
                    instance.InternalFileGroupCreateAttachAuto();
                    instance.Properties.Write("public.ldap.type", "ActiveDirectory");

                    if (productType == ProductType.Server)
                    {
                        // On a primary domain controller no LDAP user name is stored. On any other
                        // Server machine the installing user's name is stored. Service Provider
                        // Edition writes no LDAP user name here.
                        if (ServerEnvironment.Instance.DomainRole.HasValue &&
                            ServerEnvironment.Instance.DomainRole.Value == ServerEnvironment.DomainRoleKind.PrimaryDomainController)
                        {
                            instance.Properties.Write("public.ldap.userName", (string)null);
                        }
                        else
                        {
                            instance.Properties.Write("public.ldap.userName", installUser);
                        }
                    }

                    instance.Properties.Write("compliance.adminPreviewBlocked", "1");
                    instance.Properties.Write("compliance.passwordPolicyEnabled", "1");
                    instance.Properties.Write(AuditEventNames.FromAuditEventType(AuditEventType.MessageDelete), "1");
                    instance.Properties.Write("system.storeAutoCreate.mode", "automatic");
                    instance.Properties.Write("system.storeAutoCreate.status", "ok");
                    // The first automatic store creation is scheduled one yearly interval ahead.
                    // If the calculator returns no time, the current UTC time is used, so the
                    // schedule is due at once.
                    DateTime nextRunTime = JobScheduleCalculator.CalculateNextRunTime(AutoCreateInterval.Yearly).GetValueOrDefault(DateTime.UtcNow);
                    instance.Properties.Write("system.storeAutoCreate.nextRunTime", DateTimeSerializer.SerializeDateISO(nextRunTime));
                }

                // Server and Service Provider Edition get an "admin" user and Home gets a
                // "default" user. Each has all rights and full access to the folder of the same
                // name. Any other product type gets no user here.
                if (EnumFlags.In(productType, new[] { ProductType.Server, ProductType.ServiceProviderEdition }))
                {
                    Logger.Info("About to create default 'admin' user.");
                    instance.UserAdd("admin", "admin", null, "Administrator", true, UserRights2.All, LoginPrivileges.All, AuthenticationType.Integrated, null);
                    instance.UserSetFolderAccess("admin", "admin", FolderAccess.Full);
                }
                else if (productType == ProductType.Home)
                {
                    Logger.Info("About to create user 'default' for standalone use.");
                    instance.UserAdd("default", "default", null, "default", true, UserRights2.All, LoginPrivileges.All, AuthenticationType.Integrated, null);
                    instance.UserSetFolderAccess("default", "default", FolderAccess.Full);
                }

                CreateInitialJobs(instance, productType);
            }

            Logger.Info("New archive creation succeeded.");
        }
        catch (Exception ex)
        {
            Logger.Exception("RalviRio_.Create", ex);
            ExceptionFormatter.PreserveStackTraceBeforeRethrow(ex);
            throw new Exception(SR.MasterCreateFailed(fullPath, ExceptionFormatter.Format(ex)), ex);
        }
    }

    /// <summary>
    /// Server gets both the master key renewal job and the retention job, Service Provider Edition
    /// gets only the retention job, and Home gets neither.
    /// </summary>
    static void CreateInitialJobs(ArchiveFileGroupManager ms, ProductType productType)
    {
        if (productType == ProductType.Server)
        {
            CreateMasterKeyRenewalJob(ms);
        }

        if (productType == ProductType.Server || productType == ProductType.ServiceProviderEdition)
        {
            CreateProcessRetentionPoliciesJob(ms);
        }
    }

    /// <summary>
    /// Runs monthly at 03:00 local time on today's day of the month, capped at 28. Every month has
    /// a 28th, so an archive created on the 31st renews on the 28th and no month is skipped.
    /// </summary>
    static void CreateMasterKeyRenewalJob(ArchiveFileGroupManager ms)
    {
        Job job = new Job
        {
            Name = "RenewMasterKey (System)",
            Action = "RenewMasterKey",
            Owner = "admin",
            JobSchedule = new JobSchedule
            {
                Enabled = true,
                Kind = ScheduleKind.Monthly,
                TimeZoneID = TimeZoneInfo.Local.Id,
                DayOfMonth = Math.Min(DateTime.Today.Day, 28),
                Time = new TimeSpan(3, 0, 0)
            }
        };
        ms.JobAddOrUpdate(job);
    }

    /// <summary>
    /// Runs daily at 03:30 local time, half an hour after the monthly key renewal, under the
    /// "admin" owner.
    /// </summary>
    static void CreateProcessRetentionPoliciesJob(ArchiveFileGroupManager ms)
    {
        Job job = new Job
        {
            Name = "ProcessRetentionPolicies (System)",
            Action = "ProcessRetentionPolicies",
            Owner = "admin",
            JobSchedule = new JobSchedule
            {
                Enabled = true,
                Kind = ScheduleKind.Daily,
                TimeZoneID = TimeZoneInfo.Local.Id,
                Time = new TimeSpan(3, 30, 0)
            }
        };
        ms.JobAddOrUpdate(job);
    }

    /// <summary>
    /// Reads the embedded master schema script. If the resource is missing, the stream is null and
    /// the StreamReader constructor throws ArgumentNullException.
    /// </summary>
    public static string GetDatabaseScript()
    {
        using (Stream stream = typeof(ArchiveFileGroupManager).Assembly.GetManifestResourceStream("RalviRio.Storage.SQL.FBRalviRioMaster.sql"))
        {
            return new StreamReader(stream, Encodings.Encoding).ReadToEnd();
        }
    }

    /// <summary>
    /// The public entry point for an existing archive. It always passes creating=false, so product
    /// type and schema checks, telemetry and, unless disabled, the heartbeat all apply.
    /// </summary>
    public static ArchiveFileGroupManager Open(
        string fullPath,
        ProductType productType,
        AuditLogTarget auditLogConfiguration,
        Func<LicenseDetails> getLicenseInfo,
        Action invalidateLicenseInfo,
        byte[] masterKeyPassword,
        string productKey,
        bool skipSynchronizeFileGroups,
        bool disableHeartbeat = false)
    {
        return InternalOpen(fullPath, productType, auditLogConfiguration, getLicenseInfo, invalidateLicenseInfo, masterKeyPassword, productKey, skipSynchronizeFileGroups, false, disableHeartbeat);
    }

    /// <summary>
    /// Any exception is logged and rethrown wrapped in a MasterOpenFailed message that keeps the
    /// original as the inner exception. The inner try disposes the half-built instance. The middle
    /// try releases the lock file, which the instance does not own yet at that point.
    /// </summary>
    static ArchiveFileGroupManager InternalOpen(
        string fullPath,
        ProductType productType,
        AuditLogTarget auditLogConfiguration,
        Func<LicenseDetails> getLicenseInfo,
        Action invalidateLicenseInfo,
        byte[] masterKeyPassword,
        string productKey,
        bool skipSynchronizeFileGroups,
        bool creating,
        bool disableHeartbeat)
    {
        try
        {
            Logger.Info("Opening existing archive at $...", fullPath);
            Logger.Info("Checking if the archive directory exists...");
            if (!Directory.Exists(fullPath))
                throw new ApplicationException(
                    SR.RalviRio_RalviRioDoesNotExist(
                        fullPath));

            Logger.Info("Acquiring exclusive access to the archive via 'RalviRio.lock'...");
            LockFile fslock = new LockFile(Path.Combine(fullPath, LockFileName),
                "Master Database",
                string.Format("RalviRio Process with PID {0} on {1}", Process.GetCurrentProcess().Id, Environment.MachineName));

            // Acquired before anything inside the archive is touched, so every later check runs
            // while this process holds the archive.
            fslock.Acquire();
            try
            {
                ArchiveFileGroupManager instance = new ArchiveFileGroupManager();
                instance._fullPath = fullPath;
                instance._productType = productType;

                try
                {
                    instance._xlock = new NamedLock("Master", true);

                    var databaseFilePath = Path.Combine(fullPath, DatabaseFileName);
                    var isKeyFileNotExist = false;
                    // A missing key file is rebuilt from the product key. It then counts as new,
                    // so the health check, the passphrase update and the plugin key refresh below
                    // are all skipped for this open.
                    if (!File.Exists(KeyManager.KeyPathFromDatabasePath(databaseFilePath)))
                    {
                        // Keyfile was lost. We can't regenerate the master key though... At least we can recreate the key file.
                        Logger.Info("Creating RalviRioMaster.key file while opening archive.");
                        KeyManager.CreateNewArchiveKeyFile(databaseFilePath, PassphraseKind.ProductKey, Encoding.UTF8.GetBytes(productKey));
                        isKeyFileNotExist = true;
                    }
                    Logger.Info("Initializing RalviRioMaster.key.");
                    instance.keyManagement = KeyManager.FromKeyFile(databaseFilePath);
                    if (masterKeyPassword != null)
                    {
                        instance.keyManagement.SetPassword(masterKeyPassword);
                    }

                    // The health check runs only for non-Home products with a key file that
                    // already existed. If it fails, the open is aborted. If it succeeds, the
                    // passphrase is brought up to date with the product key.
                    if (!isKeyFileNotExist)
                    {
                        // update the key file header if possible
                        // Home users don't have a productKey.
                        if (productType != ProductType.Home)
                        {
                            if (instance.keyManagement.EnsureKeyFileHealth(productKey))
                            {
                                instance.keyManagement.EnsureKeyFilePassphraseIsCurrent(productKey);
                            }
                            else
                            {
                                throw new Exception("EnsureKeyFileHealth was not successful.");
                            }
                        }

                        // refresh the database encryption key for plugin objects if needed
                        try
                        {
                            instance.keyManagement.RefreshEncryptionKeyForPlugin();
                        }
                        catch (KeyManager.PluginKeyException ex)
                        {
                            EventLogWriter.Error("Refreshing encryption key for plugin failed. " + ExceptionFormatter.Format(ex));
                        }
                    }

                    // Checked before the database is opened, so a file from an unsupported
                    // Firebird version is refused without being attached.
                    if (!FirebirdEmbeddedDatabase.IsLatestVersionDatabase(databaseFilePath))
                    {
                        Logger.Info("Master database is not a supported Firebird version.");
                        throw new Exception("Master database is not a supported Firebird version.");
                    }

                    Logger.Info("Opening the master database 'RalviRioMaster.fdb'...");
                    instance._db = new FirebirdEmbeddedDatabase(databaseFilePath);

                    // A new database records the product type. An existing one must already carry
                    // the same integer. If the property is missing, a Server or Home product
                    // adopts it by writing its own value, and any other product fails as a
                    // mismatch. A value that is not an integer makes int.Parse throw, which also
                    // aborts the open.
                    if (creating)
                    {
                        instance._db.SetGlobalProperty("productType", ((int)productType).ToString(CultureInfo.InvariantCulture));
                    }
                    else
                    {
                        Logger.Info("Checking the product type...");
                        var productTypeString = StringNormalizer.Normalize(instance._db.GetGlobalProperty("productType"));
                        int? parsedProductType = productTypeString is null
                            ? null
                            : (int?)int.Parse(productTypeString, CultureInfo.InvariantCulture);

                        var productTypeMismatch = false;
                        if (parsedProductType.HasValue) // has product type
                        {
                            if (parsedProductType.Value != (int)productType) // incompatible product type
                            {
                                productTypeMismatch = true;
                            }
                        }
                        else if (productType == ProductType.Server || productType == ProductType.Home)
                        {
                            instance._db.SetGlobalProperty("productType", ((int)productType).ToString(CultureInfo.InvariantCulture));
                        }
                        else
                            productTypeMismatch = true;

                        if (productTypeMismatch)
                        {
                            throw new Exception("The master database has been created with a different product.");
                        }
                    }

                    // The lambda captures the local copy and not the instance, so
                    // ProductInfo.UniqueID keeps returning this ID without holding a reference to
                    // the manager.
                    instance._uniqueID = instance._db.RequireMSUID();
                    var uniqueId = instance._uniqueID;
                    ProductInfo.UniqueID = () => uniqueId;

                    Logger.Info("Checking master database version...");
                    string initialVersion;
                    // The out parameter receives the schema version found before any upgrade; the
                    // recovery record check below uses it.
                    instance._db.RequireDatabaseVersion(CompatibleDBVersion, !creating, typeof(ArchiveFileGroupManager).Assembly, "RalviRio.Storage.SQL", instance, SchemaUpgrader.BeforeCommit, SchemaUpgrader.AfterCommit, out initialVersion);

                    // A failed index health check only writes a warning to the event log; the open
                    // goes on.
                    if (!instance._db.HealthCheck(null))
                    {
                        EventLogWriter.Warning("The database index health check for the MasterDatabase has failed. At least one database index seems to be inactive.");
                    }

                    instance._props = new GlobalPropertyStore2(instance._db);
                    instance._fileGroupInstances = new List<FileGroup2>();
                    // The list is created empty here; for an existing archive,
                    // InternalSynchronizeFileGroups fills it unless skipSynchronizeFileGroups is
                    // set.
                    instance.MakeMasterKeyKnown(instance.keyManagement.GetMasterKeyId());

                    if (!creating && !skipSynchronizeFileGroups)
                    {
                        Logger.Info("Opening all file groups marked as 'active'...");
                        instance.InternalSynchronizeFileGroups();
                    }

                    // This test reads the global ProductInfo.ProductType, not the productType
                    // argument. For non-Home products the milestone is set only when the starting
                    // schema number is below BrokenRecoveryRecordDBVersion; a version without a
                    // numeric tail fails TryParse and skips it. For Home it is set on every normal
                    // open of an existing archive.
                    if (ProductInfo.ProductType != ProductType.Home)
                    {
                        Logger.Info("Checking for broken RecoveryRecords, initial version was " + initialVersion + "...");
                        if (int.TryParse(initialVersion.Substring(1), out int v) && v < BrokenRecoveryRecordDBVersion)
                        {
                            instance.FileGroupSetMilestone2024RecoveryRecordsAreOK();
                        }
                    }
                    else if (!creating && !skipSynchronizeFileGroups)
                    {
                        instance.FileGroupSetMilestone2024RecoveryRecordsAreOK();
                    }

                    // Without a configuration, or with a type other than EventLog or FileSystem,
                    // no audit log provider is created and _auditLogProvider stays null.
                    if (auditLogConfiguration != null)
                    {
                        if (auditLogConfiguration.Type == AuditLogType.EventLog)
                        {
                            Logger.Info("Creating audit log provider for the event log...");
                            instance._auditLogProvider = new WindowsEventLogAuditLogProvider();
                        }
                        else if (auditLogConfiguration.Type == AuditLogType.FileSystem)
                        {
                            Logger.Info("Creating audit log provider for the file system -> $", auditLogConfiguration.Path);
                            instance._auditLogProvider = new FileSystemAuditLogProvider(auditLogConfiguration.Path, instance.keyManagement.DecryptedEncryptionKey);
                        }
                    }

                    instance.GetLicenseInfo = getLicenseInfo;
                    instance.InvalidateLicenseInfo = invalidateLicenseInfo;
                }
                catch
                {
                    instance.Dispose();
                    throw;
                }

                // From here on Dispose releases the lock file. Telemetry and heartbeat setup below
                // are no longer covered by the catch that disposes the instance.
                instance._fslock = fslock;

                // When creating a new archive, it's not required to set telemetry.
                if (!creating)
                {
                    instance.InitTelemetry();

                    if (!disableHeartbeat)
                        instance._heartbeatTimer = new HeartbeatTimer(instance.Heartbeat, null, DefaultTimeout);
                }

                return instance;
            }
            catch
            {
                DisposeHelper.DisposeAndNull(ref fslock);
                throw;
            }
        }
        catch (Exception ex)
        {
            Logger.Exception("RalviRio_.Open", ex);
            ExceptionFormatter.PreserveStackTraceBeforeRethrow(ex);
            throw new Exception(SR.MasterOpenFailed(fullPath, ExceptionFormatter.Format(ex)), ex);
        }
    }

    #region " Legacy & user password "

    /// <summary>
    /// SHA-1 of the UTF-16 bytes of the lower-cased msuid, the lower-cased user name, the password
    /// as typed and a fixed suffix. Case in the msuid and user name therefore does not change the
    /// hash, while case in the password does. Any null argument throws.
    /// </summary>
    internal static string GeneratePasswordHashLegacy(string msuid, string userName, string password)
    {
        if (msuid is null) throw new ArgumentNullException("msuid");
        if (userName is null) throw new ArgumentNullException("userName");
        if (password is null) throw new ArgumentNullException("password");

        Logger.Info("Generating new password hash for user $...", userName);

        string data =
            msuid.ToLowerInvariant() +
            userName.ToLowerInvariant() +
            password +
            "<legacy-password-pepper>";

        return PasswordHasher.GetSHA1HashHex(Encoding.Unicode.GetBytes(data));
    }

    internal static string GenerateUserPasswordHash(string msuid, string userName, int userID, string password)
    {
        return GeneratePasswordHash(PasswordType.UserPassword, msuid, userName, userID, password);
    }

    internal static string GenerateAppPasswordHash(string msuid, string userName, int userID, string password)
    {
        return GeneratePasswordHash(PasswordType.AppPassword, msuid, userName, userID, password);
    }

    /// <summary>
    /// Salted PBKDF2 over the string built by PrepareHashString. User and app passwords use
    /// different suffixes, so the same password gives hashes that never verify across the two
    /// types. The userID must be positive.
    /// </summary>
    internal static string GeneratePasswordHash(PasswordType passwordType, string msuid, string userName, int userID, string password)
    {
        if (msuid is null) throw new ArgumentNullException("msuid");
        if (userName is null) throw new ArgumentNullException("userName");
        if (password is null) throw new ArgumentNullException("password");
        if (userID <= 0) throw new ArgumentOutOfRangeException("userID");

        Logger.Info("Generating new " + (passwordType == PasswordType.AppPassword ? "app" : "user") + " password hash for user " + userName + "...");

        return PasswordHasher.GetPBKDF2SaltedHash(PrepareHashString(msuid, userID, password, passwordType));
    }

    /// <summary>
    /// Rebuilds the same string GeneratePasswordHash used and lets PasswordHasher check it against
    /// the stored hash. Any change to PrepareHashString stops every existing hash from verifying.
    /// </summary>
    static bool CheckUserPasswordHash(string passwordHash, string msuid, int userID, string password)
    {
        string dataString = PrepareHashString(msuid, userID, password, PasswordType.UserPassword);

        return PasswordHasher.IsPBKDF2HashOf(passwordHash, dataString);
    }

    static bool CheckAppPasswordHash(string passwordHash, string msuid, int userID, string password)
    {
        string dataString = PrepareHashString(msuid, userID, password, PasswordType.AppPassword);

        return PasswordHasher.IsPBKDF2HashOf(passwordHash, dataString);
    }

    /// <summary>
    /// Joins the lower-cased msuid, the decimal userID, the password and a per-type suffix with no
    /// separator. For example, userID 7 and password "pw" give msuid + "7" + "pw" + suffix. Any
    /// other PasswordType throws ArgumentException.
    /// </summary>
    static string PrepareHashString(string msuid, int userID, string password, PasswordType passwordType)
    {
        switch (passwordType)
        {
            case PasswordType.UserPassword:
                return
                    msuid.ToLowerInvariant() +
                    userID.ToString() +
                    password +
                    "<user-password-pepper>";
            case PasswordType.AppPassword:
                return
                        msuid.ToLowerInvariant() +
                        userID.ToString() +
                        password +
                        "<app-password-pepper>";
            default:
                throw new ArgumentException("passwordType");
        }
    }

    #endregion

    #region DB legacy methods

    string IInstanceInfo.GetLegacyMasterKey()
    {
        // Returns the raw "security.masterKey" global property as stored.
        return _props["security.masterKey"];
    }

    /// <summary>
    /// Loads the whole Folder table into memory, then walks each folder up through its parents to
    /// build its path. Only a null ParentFolderID, read as -1, ends a walk, so every parent ID must
    /// exist in the table.
    /// </summary>
    static Dictionary<long, string> GetLegacyFolderListInternal(FirebirdEmbeddedDatabase db, DatabaseTransaction tx)
    {
        Dictionary<long, KeyValuePair<long /* parentFolderId */, string /* folderName */>> dict = new Dictionary<long, KeyValuePair<long, string>>();

        using (FbCommand cmd = db.CreateCommand(tx))
        {
            cmd.CommandText = "SELECT FolderID, ParentFolderID, Name FROM Folder";
            using (FbDataReader rdr = cmd.ExecuteReader())
            {
                while (rdr.Read())
                {
                    long folderId = rdr.GetInt64(0);
                    long parentFolderId = rdr.IsDBNull(1) ? -1 : rdr.GetInt64(1);
                    string folderName = rdr.GetString(2);
                    dict[folderId] = new KeyValuePair<long, string>(parentFolderId, folderName);
                }
            }
        }

        // construct the full folder path for each folderId
        Dictionary<long, string> res = new Dictionary<long, string>();

        foreach (long folderId in dict.Keys)
        {
            // get the folder path for folderId

            List<string> parts = new List<string>();
            long currentFolderId = folderId;
            for (; ; )
            {
                // Example: root 1 (no parent), 2 "Inbox" under 1, 3 "Sub" under 2. For folder 3
                // the walk adds "Sub", then "Inbox", and stops at 1 without adding the root's own
                // name. The reversed list is ["Inbox", "Sub"].
                var pair = dict[currentFolderId];
                if (pair.Key == -1)
                {
                    break;
                }
                parts.Add(pair.Value);
                currentFolderId = pair.Key;
            }

            // Only the root has no named ancestors, so it is left out of the result; every other
            // folder maps to its encoded path.
            if (parts.Count == 0)
            {
                continue; // this is the folderId of the "RalviRio" root folder
            }

            parts.Reverse();

            res[folderId] = FolderPath.FromPath(parts);
        }

        return res;
    }

    Dictionary<long, string> IInstanceInfo.GetLegacyFolderList()
    {
        // A single transaction gives the folder query one consistent view of the table; it is
        // disposed without an explicit commit.
        using (DatabaseTransaction tx = _db.CreateTransaction(false))
        {
            return GetLegacyFolderListInternal(_db, tx);
        }
    }

    #endregion


    #region IDisposable members

    /// <summary>
    /// Disposes in a fixed order: heartbeat timer, named lock, file groups, master database, audit
    /// log, then the lock file. The archive stays locked on disk until every other resource is
    /// closed. The null check on the file group list lets a partly opened instance from
    /// InternalOpen be disposed.
    /// </summary>
    public void Dispose()
    {
        Logger.Info("Closing archive...");

        DisposeHelper.DisposeAndNull(ref _heartbeatTimer);

        DisposeHelper.DisposeAndNull(ref _xlock);

        // close all open file groups
        Logger.Info("Closing all open file groups...");
        if (_fileGroupInstances != null)
        {
            foreach (FileGroup2 fg in _fileGroupInstances)
            {
                fg.Dispose();
            }
            _fileGroupInstances.Clear();
        }

        // close the open master database
        DisposeHelper.DisposeAndNull(ref _db);

        DisposeHelper.DisposeAndNull(ref _auditLogProvider);

        // unlock RalviRio.lock
        Logger.Info("Closing 'RalviRio.lock'...");
        DisposeHelper.DisposeAndNull(ref _fslock);

        Logger.Info("The archive has been closed.");

        GC.SuppressFinalize(this);
    }

    #endregion

    public long StatisticsNumberOfMessages
    {
        get
        {
            long total = 0;
            // Sums the message counts of the open file groups under the named lock. With no open
            // file groups the result is 0.
            using (_xlock.Acquire(false, DefaultTimeout, false, false, "StatisticsNumberOfMessages"))
            {
                foreach (FileGroup2 fg in _fileGroupInstances)
                {
                    total += fg.StatisticsNumberOfMessages;
                }
            }
            return total;
        }
    }

    /// <summary>
    /// The master database file size is read before the lock is taken and added to each file
    /// group's sizes. A file group that throws is logged and counts as zero, so the totals still
    /// come back but may undercount.
    /// </summary>
    public void GetStatisticsSizeEx(out long databaseFileBytes, out long contentFileBytes, out long indexFileBytes)
    {
        databaseFileBytes = new FileInfo(_db.FullPath).Length;
        contentFileBytes = 0;
        indexFileBytes = 0;

        using (_xlock.Acquire(false, DefaultTimeout, false, false, "GetStatisticsSizeEx"))
        {
            _ = new FileInfo(_db.FullPath).Length;

            foreach (FileGroup2 fg in _fileGroupInstances)
            {
                long fgDatabaseFileBytes;
                long fgContentFileBytes;
                long fgIndexFileBytes;

                try
                {
                    fg.GetStatisticsSizeEx(out fgDatabaseFileBytes, out fgContentFileBytes, out fgIndexFileBytes);
                }
                catch (Exception ex)
                {
                    Logger.Exception("RalviRio_.GetStatisticsSizeEx", ex);

                    fgDatabaseFileBytes = 0;
                    fgContentFileBytes = 0;
                    fgIndexFileBytes = 0;
                }

                databaseFileBytes += fgDatabaseFileBytes;
                contentFileBytes += fgContentFileBytes;
                indexFileBytes += fgIndexFileBytes;
            }
        }
    }

    /// <summary>
    /// Passes true to RefreshStatistics on every open file group while holding the named lock; any
    /// exception from a group ends the loop.
    /// </summary>
    public void RefreshStatistics()
    {
        using (_xlock.Acquire(false, DefaultTimeout, false, false, "RefreshStatistics"))
        {
            foreach (FileGroup2 fg in _fileGroupInstances)
            {
                fg.RefreshStatistics(true);
            }
        }
    }

    /// <summary>
    /// Written outside this file; readers copy the volatile reference once and iterate that
    /// snapshot without taking any lock.
    /// </summary>
    volatile WeakReference<FileGroup2>[] _lockFreeFileGroups = null; // weak references to all open file groups
    volatile int _lockFreeFgOpenFailed;

    /// <summary>
    /// Reports counts without taking the named lock. The open-failure count is read as is. Upgrade
    /// and write-protect flags are counted per file group, and the index rebuild flag is true if
    /// any group needs one. File groups already collected by the GC are skipped. With no snapshot,
    /// all outputs are zero or false.
    /// </summary>
    public void LockFreeGetServiceStatus(out int fgOpenFailed, out int fgUpgradeNeeded, out int fgWriteProtected, out bool ixRebuildRequired)
    {
        fgOpenFailed = _lockFreeFgOpenFailed;

        fgUpgradeNeeded = 0;
        fgWriteProtected = 0;
        ixRebuildRequired = false;

        WeakReference<FileGroup2>[] lockFreeFileGroups = _lockFreeFileGroups;
        if (lockFreeFileGroups != null)
        {
            foreach (WeakReference<FileGroup2> fgWeakReference in lockFreeFileGroups)
            {
                if (fgWeakReference.TryGetTarget(out FileGroup2 fg))
                {
                    fg.LockFreeGetServiceStatus(out bool isUpgradeNeeded, out bool isWriteProtected, out bool isIxRebuildRequired);
                    if (isUpgradeNeeded)
                    {
                        ++fgUpgradeNeeded;
                    }
                    if (isWriteProtected)
                    {
                        ++fgWriteProtected;
                    }
                    ixRebuildRequired |= isIxRebuildRequired;
                }
            }
        }
    }

    DateTime? _autoCreateFileGroupLastSizeCheck = null;
    DateTime? _deleteRecentWorkerResultsLastRuntime = null;
    DateTime? _deleteJobResultsLastRuntime = null;

    #region " Folders "

    /// <summary>
    /// Builds a folder tree for a user. An admin, or a null userName, sees every user's top-level
    /// folder unless admin preview is blocked; then the admin is treated like a normal user. A
    /// normal user sees only folders listed in UserFolder with nonzero access. File group folders
    /// are then added, and the subtree under folder is cut to maxLevels levels.
    /// </summary>
    public FolderTreeNode FolderGetChildFolders(string userName, string folder, int maxLevels, bool filterIfAdminPreviewBlocked)
    {
        FolderFilterContext context = new FolderFilterContext();
        var sw = Stopwatch.StartNew();
        if (maxLevels < 1)
        {
            throw new ArgumentOutOfRangeException("maxLevels");
        }

        string[] folderParts;
        if (folder != null)
        {
            folderParts = FolderPath.ToPath(folder);
        }
        else
        {
            folderParts = null;
        }

        // Depth limit counted from the root. Example: a folder of two parts with maxLevels 1 gives
        // 2 + 1 + 1 = 4. int.MaxValue means no limit and is kept as is so the sum cannot overflow.
        if (maxLevels != int.MaxValue)
            context.maxLevelsFromRoot = (folderParts?.Length ?? 0) + maxLevels + 1;
        else
            context.maxLevelsFromRoot = int.MaxValue;

        context.rawFolders = new FolderTree();

        using (_xlock.Acquire(false, DefaultTimeout, false, false, "FolderGetChildFolders"))
        {
            bool isAdmin;

            // determine whether the user is admin or not
            DatabaseTransaction tx = _db.CreateTransaction(false);
            try
            {

                // An unknown user name throws before any folder is read. A null user name skips
                // the lookup and counts as admin.
                if (userName != null)
                {
                    using (FbCommand cmd = _db.CreateCommand(tx))
                    {
                        cmd.Parameters.AddWithValue("@UserName", userName);
                        cmd.CommandText = "SELECT IsAdmin FROM \"USER\" WHERE UserName = @UserName";

                        using (FbDataReader rdr = cmd.ExecuteReader())
                        {
                            if (!rdr.Read())
                            {
                                throw new Exception("User not found");
                            }
                            isAdmin = rdr.GetInt16(0) == 1;
                        }
                    }
                }
                else
                    isAdmin = true;

                var adminPreviewBlocked = false;
                // Blocking applies only to admins outside Home when the caller asks for filtering.
                // It holds for cloud archive admins, cloud system admins, or when the compliance
                // property is "1".
                if (isAdmin && filterIfAdminPreviewBlocked && ProductInfo.ProductType != ProductType.Home)
                {
                    adminPreviewBlocked = UserInfo.GetIsCloudArchiveAdmin(isAdmin, userName, ProductInfo.ProductType)
                        || UserInfo.GetIsCloudSysAdmin(isAdmin, userName, ProductInfo.ProductType)
                        || this.Properties["compliance.adminPreviewBlocked"] == "1";
                }

                if (isAdmin && !adminPreviewBlocked)
                {
                    if (folder != null)
                    {
                        context.includeFolders = new[] { folder };
                    }
                    else
                    {
                        using (FbCommand cmd = _db.CreateCommand(tx))
                        {
                            // One reused single-element array gives each user name a one-level top
                            // folder. Service Provider Edition skips names starting with "$".
                            var userNames = new string[1];
                            cmd.CommandText = "SELECT UserName FROM \"USER\"";
                            {
                                using (FbDataReader rdr = cmd.ExecuteReader())
                                {
                                    while (rdr.Read())
                                    {
                                        userNames[0] = rdr.GetString(0);
                                        if (!(_productType == ProductType.ServiceProviderEdition && userNames[0].StartsWith("$", StringComparison.Ordinal))) // exclude dummy users
                                        {
                                            context.rawFolders.CreateFolderTree(userNames, 1);
                                        }
                                    }
                                }
                            }
                        }
                        // A null include list, with no folder given, is the case that allows the
                        // fast first-level path below.
                        context.includeFolders = null;
                    }
                }
                else // non-admin
                {
                    if (folder != null)
                    {
                        // first check that the user has access to this folder at all

                        string topLevelFolder = FolderPath.EncodePart(FolderPath.ToPath(folder)[0]);

                        using (FbCommand cmd = _db.CreateCommand(tx))
                        {
                            cmd.CommandText = @"
                                    SELECT uf.Access
                                    FROM UserFolder uf
                                    INNER JOIN ""USER"" u ON u.UserID = uf.UserID
                                    WHERE u.UserName = @UserName AND uf.Folder = @Folder";
                            cmd.Parameters.AddWithValue("@UserName", userName);
                            cmd.Parameters.AddWithValue("@Folder", topLevelFolder);
                            object access = cmd.ExecuteScalar();
                            // No matching row gives null from ExecuteScalar, and a stored 0 means
                            // no access; both throw ServerAccessDeniedException. Only a nonzero
                            // short lets the listing go on.
                            if (access is short)
                            {
                                if ((short)access == 0)
                                {
                                    throw new ServerAccessDeniedException();
                                }
                            }
                            else
                            {
                                throw new ServerAccessDeniedException();
                            }

                            context.includeFolders = new[] { folder };
                        }
                    }
                    else
                    {
                        using (FbCommand cmd = _db.CreateCommand(tx))
                        {
                            cmd.CommandText = @"
                                    SELECT uf.Folder
                                    FROM UserFolder uf
                                    INNER JOIN ""USER"" u ON u.UserID = uf.UserID
                                    WHERE u.UserName = @UserName AND uf.Access <> 0";
                            cmd.Parameters.AddWithValue("@UserName", userName);
                            using (FbDataReader rdr = cmd.ExecuteReader())
                            {
                                List<string> folders = new List<string>();
                                while (rdr.Read())
                                {
                                    folders.Add(rdr.GetString(0));
                                }
                                context.includeFolders = folders.ToArray();
                            }
                        }
                    }
                }

                // Every query above ran in this one transaction; it is committed only if none of
                // them threw, and disposed either way.
                tx.Commit();
            }
            finally
            {
                if (tx != null)
                {
                    tx.Dispose();
                }
            }

            // An admin asking for the top level alone, with no folder, takes the fast path and
            // does not build the full tree through the folder filter context.
            if (folder == null && context.includeFolders == null && maxLevels == 1)
            {
                // very quick first level main folder retrieval
                GetFirstLevelFoldersFast(context.rawFolders);
            }
            else
            {
                context.fpRecycled = null;

                // The buffer is only sized when depth is bounded; with no limit it stays null.
                if (context.maxLevelsFromRoot != int.MaxValue)
                    context.fpRecycled = new string[context.maxLevelsFromRoot];

                foreach (FileGroup2 fg in _fileGroupInstances)
                {
                    fg.FolderList(context.ProcessFolderEnumeration);
                }
            }
        }

        // now construct the result tree
        FolderTreeNode result = new FolderTreeNode(null, null, false);

        FolderTree bof = context.rawFolders;
        // Walks the collected tree along the requested folder's parts. If any part is missing,
        // nothing is appended and an empty root node is returned.
        if (folder != null)
        {
            foreach (string part in folderParts)
            {
                FolderTree found;
                if (bof.TryGetValue(part, out found))
                {
                    bof = found;
                }
                else
                {
                    bof = null;
                    break;
                }
            }
        }
        if (bof != null)
        {
            bof.AppendChildrenToFolderTreeNode(result, maxLevels);
        }

        sw.Stop();
        Logger.Info("RalviRio_.FolderGetChildFolders took $", sw.Elapsed);

        return result;
    }

    /// <summary>
    /// Lists only the first level of folders from the open file groups, with no user filter and
    /// without taking the named lock.
    /// </summary>
    public FolderTreeNode GetFirstLevelFolders()
    {
        // very quick first level main folder retrieval

        FolderTree folders = new FolderTree();
        GetFirstLevelFoldersFast(folders);

        FolderTreeNode res = new FolderTreeNode(null, null, false);

        folders.AppendChildrenToFolderTreeNode(res, 1);

        return res;
    }

    private void GetFirstLevelFoldersFast(FolderTree folders)
    {
        // A two-slot path buffer with its second slot fixed to "$" is shared by the
        // BuildFolderTrees callback across all file groups, which add their folders into the same
        // tree.
        FolderPathContext context = new FolderPathContext();
        context.folders = folders;
        context.PathBuffer = new string[2];
        context.PathBuffer[1] = @"$";

        foreach (FileGroup2 fg in _fileGroupInstances)
        {
            fg.FolderList(context.BuildFolderTrees);
        }
    }

    #endregion
}
