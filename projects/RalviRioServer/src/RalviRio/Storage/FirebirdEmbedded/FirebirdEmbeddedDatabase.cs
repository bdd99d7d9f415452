/*
 * Wraps one embedded Firebird database file. The constructor detects whether the file needs the
 * legacy client library, builds a pool of reusable read-only transactions and logs header
 * statistics. Reads use BeginTransaction(false), which hands out pooled transactions, and writes
 * open a new connection each time; both return a FirebirdTransaction whose Commit and Dispose
 * decide whether a read-only transaction goes back to the pool. A process-wide pool manager, keyed
 * by connection string, lets static helpers flush every pool for a file before it is released,
 * backed up, restored or replaced. PerformStaticInitialization must run first, because every
 * connection string names a client path that it sets.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using FirebirdSql.Data.Common;
using FirebirdSql.Data.FirebirdClient;
using FirebirdSql.Data.Isql;
using FirebirdSql.Data.Services;
using RalviRio.Common;
using RalviRio.Common.Security;
using RalviRio.Common.Types;
using RalviRio.Core;
using RalviRio.SharedHelper;

namespace RalviRio.Storage.FirebirdEmbedded
{

	/// <summary>
	/// Instances own a read-only transaction pool and, when statistics are enabled, a set of
	/// performance counter instances; Dispose releases both and then checks that the file can be
	/// opened exclusively.
	/// </summary>
	public sealed class FirebirdEmbeddedDatabase : IDisposable
	{

		/// <summary>
		/// Invoked inside the upgrade's write transaction after all script statements have run and
		/// before Commit, with the version being upgraded from; if it throws, Commit is never
		/// reached for that step.
		/// </summary>
		public delegate void AdvanceSchemaCallback(FirebirdEmbeddedDatabase db, IDatabaseTransaction tx, object obj, string upgradingVersion);

		/// <summary>
		/// Invoked after a step has been committed and its timestamp stored; pooled connections for
		/// the file are cleared again after it returns.
		/// </summary>
		public delegate void AdvancedSchemaCallback(FirebirdEmbeddedDatabase db, string upgradingVersion);

		private readonly string _fullPath;
		/// <summary>
		/// Selects which client library the connection string names; set in the constructor and
		/// detected again after Repair replaces the file.
		/// </summary>
		private bool _isLegacyDb;
		/// <summary>
		/// These four paths stay null until PerformStaticInitialization runs, and
		/// GetConnectionString and the gbak helpers read them.
		/// </summary>
		private static string _32bitRuntimePath;
		private static string _32bitClientPath;
		private static string _64bitRuntimePath;
		private static string _64bitClientPath;
		/// <summary>
		/// Null unless ServerConfig.UseDbStats() was true at construction; every transaction
		/// receives it, so commits are only counted when it exists.
		/// </summary>
		private CounterProcessingData _cpd;
		/// <summary>
		/// Created in the constructor with a lifetime of 5000 ms per idle read-only transaction.
		/// </summary>
		private FirebirdReadOnlyTransactionPool _connectionPool;

		public bool IsLegacyDB {
			get {
				return _isLegacyDb;
			}
			private set {
				_isLegacyDb = value;
			}
		}

		/// <summary>
		/// Rebuilt on every access from the path and IsLegacyDB with pooling on; the pool manager
		/// uses this exact string as the key for this instance's pool.
		/// </summary>
		private string ConnectionString {
			get {
				return GetConnectionString(_fullPath, IsLegacyDB, true);
			}
		}


		/// <summary>
		/// Removes a per-process fbstat file from the temp directory, resolves the runtime and
		/// client library paths, and registers a factory with the provider; a failed delete is only
		/// logged.
		/// </summary>
		public static void PerformStaticInitialization()
		{
			// For process id 4120 the file is fbstat4120.txt in the current user's temp directory.
			string fbstatFile = Path.Combine(Path.GetTempPath(), string.Format("fbstat{0}.txt", Process.GetCurrentProcess().Id));
			try
			{
				File.Delete(fbstatFile);
			}
			catch (Exception e)
			{
				DebugLog.HandledException("could not remove fbstat file in TEMP", e);
			}

			// Each runtime directory lies under the application directory, and its client library
			// is the fbclient.dll inside it.
			_32bitRuntimePath = Path.Combine(MSEnv.AppDir, "firebirdRT" + (MSEnv.Is64BitProcess ? "_32b" : string.Empty));
			_32bitClientPath = Path.Combine(_32bitRuntimePath, "fbclient.dll");
			_64bitRuntimePath = Path.Combine(MSEnv.AppDir, "firebirdRT" + (MSEnv.Is64BitProcess ? "_32b" : string.Empty));
			_64bitClientPath = Path.Combine(_64bitRuntimePath, "fbclient.dll");

			// Hands the provider the factory defined near the end of this class, which is called
			// with a pool's connection string.
			FbConnection.DiSetupConnectionPoolManager(FirebirdReadOnlyTransactionPoolManager_CreateActiveConnectionsList);
		}

		/// <summary>
		/// Serializes configuration writes on this instance so that the update-then-insert sequence
		/// for a key is not interleaved by two threads.
		/// </summary>
		private readonly object _updateConfigSettingSyncObj = new object();

		/// <summary>
		/// Legacy detection must come before the pool is created, because the pool registers itself
		/// under ConnectionString, which depends on IsLegacyDB. IsLegacyDBFile throws for a null or
		/// missing path before anything is opened.
		/// </summary>
		public FirebirdEmbeddedDatabase(string fullPath)
		{
			_fullPath = fullPath;
			DebugLog.DebugOut("prestart: {0}", _fullPath);
			IsLegacyDB = IsLegacyDBFile(fullPath);
			try
			{
				_connectionPool = new FirebirdReadOnlyTransactionPool(this, 5000);
				// This is the first statement run through the read-only pool, so a failure to open
				// the database surfaces here and reaches the catch below.
				CreateDummyTable();

				// The database header is only read for paths that consist of ASCII characters only.
				if (Encoding.UTF8.GetByteCount(fullPath) == fullPath.Length)
				{
					// Output database header to informational log.
					try {
						// A failure to read the header is logged and does not stop construction.
						AdvStats headerInfo = GetAdvStats();
						DebugLog.DebugOut("Database ODS: {0}", headerInfo.OdsVersion);
						DebugLog.DebugOut("Database Oldest Transaction: {0}", headerInfo.OldestTransaction);
						DebugLog.DebugOut("Database Oldest Active: {0}", headerInfo.OldestActive);
						DebugLog.DebugOut("Database Next Transaction: {0}", headerInfo.NextTransaction);
					}
					catch (Exception exc) {
						DebugLog.HandledException("could not read database header: " + _fullPath, exc);
					}
				}
				else {
					DebugLog.DebugOut("could not check database ODS version: " + _fullPath);
				}
				// The counter instance is named after the full path, so every open database gets
				// its own counter set.
				if (ServerConfig.UseDbStats()) {
					_cpd = new CounterProcessingData(fullPath);
				}
			}
			catch
			{
				// Releases connections opened so far and checks exclusive access before the
				// original exception is rethrown; if that check throws, its exception replaces the
				// original one.
				_connectionPool?.Dispose();
				CleanupFiles();
				throw;
			}
		}

		////<summary>Checks that the given database exists and is a Firebird database.<br /><br />Throws ArgumentNullException if paramater is null.<br />Throws ArgumentOutOfRangeException if database does not exist.</summary>
		public static bool IsLegacyDBFile(string fullPath)
		{
			// The probe opens the file with the non-legacy client and with pooling off, so no
			// pooled attachment is left behind. A successful open means the file is not legacy.
			if (fullPath == null)
				throw new ArgumentNullException("fullPath");
			if (!File.Exists(fullPath))
				throw new ArgumentOutOfRangeException("fullPath");
			
			try
			{
				using (FbConnection connection = new FbConnection(GetConnectionString(fullPath, false, false)))
				{
					connection.Open();
					return false;
				}
			}
			catch (FbException e)
			{
				// Only these listed provider error codes, whether they come wrapped as
				// IscException or as FbException, mark a legacy file; any other FbException
				// propagates to the caller.
				if ((e.InnerException != null && e.InnerException is IscException && ((IscException)e.InnerException).ErrorCode == 336920579) ||
					(e.InnerException != null && e.InnerException is IscException && ((IscException)e.InnerException).ErrorCode == 335544379) ||
					(e.InnerException != null && e.InnerException is FbException && ((FbException)e.InnerException).ErrorCode == 336920579))
				{
					return true;
				}
				throw;
			}
		}

		/// <summary>
		/// The order is counters, then the pool, whose Dispose commits and closes idle
		/// transactions, then CleanupFiles, which throws if the file is missing or still locked.
		/// </summary>
		public void Dispose() {

			// First dispose the connection pool to terminate all database sessions.
			if (_cpd != null) {
				_cpd.Dispose();
			}
			_connectionPool.Dispose();

			// Then dispose the embedded connection handle.
			CleanupFiles();
		}

		public void CleanupFiles() => CleanupFiles(_fullPath);

		/// <summary>
		/// The file may have been opened with either client library, so the pools for both
		/// connection strings are cleared before the file is tested for exclusive access.
		/// </summary>
		public static void CleanupFiles(string fullPath)
		{
			if (fullPath == null) {
				throw new ArgumentNullException("fullPath");
			}
			if (!File.Exists(fullPath)) {
				throw new ArgumentOutOfRangeException("fullPath");
			}

			{
				string connectionString;

				// first clear the legacy connection to flush files that might otherwise be written back when disposing the other one
				connectionString = GetConnectionString(fullPath, true, true);
				ClearConnection(connectionString);

				connectionString = GetConnectionString(fullPath, false, true);
				ClearConnection(connectionString);
			}

			try
			{
				if (File.Exists(fullPath))
				{
					// determine whether the database file can be opened exclusively
					using (new FileStream(fullPath, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }
				}
			}
			catch
			{
				// Any failure to open the file with FileShare.None becomes this generic exception,
				// which carries only the path.
				throw new Exception("Could not release databases files of " + fullPath);
			}
		}

		/// <summary>
		/// Read-only pools registered under the string are flushed first: idle transactions are
		/// committed and closed, and transactions still in use will not be reused. The provider's
		/// connection pool is cleared only after that.
		/// </summary>
		private static void ClearConnection(string connectionString)
		{
			FirebirdTransactionPoolManager.Instance.DisposePools(connectionString);
			FbConnection.DiClearPool(connectionString);
		}

		/// <summary>
		/// The result depends only on the three arguments: the charset is fixed, pooling follows
		/// withPooling, and legacyConnection true selects _64bitClientPath while false selects
		/// _32bitClientPath.
		/// </summary>
		private static string GetConnectionString(string fullPath, bool legacyConnection, bool withPooling)
		{
			return new FbConnectionStringBuilder {
				ServerType = FbServerType.Embedded,
				Charset = "ISO8859_1",
				Database = fullPath,
				UserID = "sysdba",
				Password = "masterkey",
				Pooling = withPooling,
				ClientLibrary = legacyConnection ? _64bitClientPath : _32bitClientPath
			}.ToString();
		}

		/// <summary>Checks that the given database exists and is a Firebird database and returns the connectionsstring.<br /><br />Throws ArgumentNullException if paramater is null.<br />Throws ArgumentOutOfRangeException if database does not exist.</summary>
		public static string GetConnectionString(string fullPath)
		{
			if (fullPath == null) {
				throw new ArgumentNullException("fullPath");
			}
			if (!File.Exists(fullPath)) {
				throw new ArgumentOutOfRangeException("fullPath");
			}

			return GetConnectionString(fullPath, IsLegacyDBFile(fullPath), true);
		}

		public string FullPath {
			get {
				return _fullPath;
			}
		}

		////<summary>Checks that a drive is not a network drive or CD/DVD ROM.</summary>
		public static bool IsDriveOkay(string drivePath)
		{
			if (!MSEnv.IsWindows) {
				return true; // we can't check that, so let people do what they want to do
			}

			DriveType driveType = DriveType.Unknown;
			try
			{
				driveType = new DriveInfo(drivePath).DriveType;
			}
			catch
			{
				// do nothing, return false below, since driveType is Unknown
			}

			return (driveType == DriveType.Fixed || driveType == DriveType.Removable);
		}

		////<summary>Checks that a drive is not a network drive or CD/DVD ROM.<br />Throws an exception if it is.</summary>
		public static void ValidateDrive(string drivePath)
		{
			// The exception message comes from localized resources.
			if (!IsDriveOkay(drivePath)) {
				throw new ApplicationException(LanguageResources.FirebirdInvalidDriveType);
			}
		}

		/// <summary>Creates a new database using the given parameters.<br /><br />Throws ArgumentNullException if fullPath or creationScript is null.<br />Throws IOException if database already exists.</summary>
		public static void CreateDatabase(string fullPath, string creationScript, bool finalizeDatabase = false)
		{
			if (fullPath == null) {
				throw new ArgumentNullException("fullPath");
			}
			if (creationScript == null) {
				throw new ArgumentNullException("creationScript");
			}
			if (File.Exists(fullPath)) {
				throw new IOException("The database file already exists.");
			}

			// Parsing happens before the file is created, so a parse failure leaves nothing to
			// delete.
			FbScript fbs = new FbScript(creationScript);
			fbs.Parse();
			
			try
			{
				string connectionString = GetConnectionString(fullPath, false, true);
				try {
					// Creates the file with a page size of 4096, forced writes on and overwrite
					// off.
					FbConnection.CreateDatabase(connectionString, 4096, true, false);

					File.Move(fullPath, fullPath);

					using (FbConnection connection = new FbConnection(connectionString)) {
						connection.Open();
						FbBatchExecution batchExec = new FbBatchExecution(connection);
						batchExec.AppendSqlStatements(fbs);
						// Runs every parsed statement with autocommit on.
						batchExec.Execute(true);
					}

					// Finalizing runs the Mail_Maintenance procedure that the creation script is
					// expected to define, and waits for it to finish.
					if (finalizeDatabase) {
						FinalizeDatabase(fullPath, null);
					}
				}
				finally {
					// Pools are cleared even on failure so that the catch below can delete the
					// file.
					ClearConnection(connectionString);
				}
			}
			catch
			{
				// Any failure after parsing removes the partly created file and rethrows the
				// original exception.
				File.Delete(fullPath);
				throw;
			}
		}
		
		/// <summary>Gets a new (unique) identifier just to identify this database later on.</summary>
		public string GetUniqueDatabaseGuid()
		{
			string id = GetConfigurationValue("DatabaseUid");
			if (id == null) {
				id = Guid.NewGuid().ToString();
				SetConfigurationValue("DatabaseUid", id);
			}
			return id;
		}

		/// <summary>Upgrades the database schema to the latest version.<br /><br />Returns true if script was run, false if it was not needed.</summary>
		public bool AdvanceSchema(string upgradeScriptName, bool force, Assembly resourceAssembly, string resourceNamespace, object obj, AdvanceSchemaCallback commitCallback, AdvancedSchemaCallback postCommitCallback)
		{
			bool wasUpdated = false;
			string dbCurrentVersion;
			for (;;) {
				dbCurrentVersion = GetSchemaName();
				if (dbCurrentVersion == upgradeScriptName) {
					return wasUpdated;
				}
				// Captured before the step so that the same pools are cleared after the script,
				// the timestamp and the callback.
				string connectionString = ConnectionString;
				if (!force) {
					break;
				}
				string upgradeScript = LoadStringResource(resourceAssembly, resourceNamespace, "Upgrade." + dbCurrentVersion);
				if (upgradeScript == null) {
					break;
				}

				MSOperation operation = new MSOperation("Upgrading database {0} from schema version {1}...", new object[] { FullPath, dbCurrentVersion });
				string upgradingVersion = dbCurrentVersion;
				
				FbScript fbs = new FbScript(upgradeScript);
				// Statements that the parser does not recognize are skipped rather than failing
				// the whole script.
				fbs.UnknownStatement += (s, e) => { e.Ignore = true; };
				fbs.Parse();
				// All statements of one step and the commit callback share one write transaction,
				// so a step is committed completely or not at all.
				using (IDatabaseTransaction tx = BeginTransaction(true)) {
					using (FbCommand cmd = CreateCommand(tx)) {
						foreach (FbStatement fbStatement in fbs.Results) {
							cmd.CommandText = fbStatement.CleanText;
							cmd.ExecuteNonQuery();
						}
					}

					if (commitCallback != null) {
						commitCallback(this, tx, obj, upgradingVersion);
					}

					tx.Commit();
				}

				// Clearing after each write makes later reads open new connections rather than
				// reuse ones opened before the schema changed.
				ClearConnection(connectionString);

				// Records when each step ran, under a key named after the version the step
				// upgraded from.
				SetConfigurationValue("SchemaUpgradeTimestamp." + upgradingVersion, Marshal.DateTimeToFourLetterUtcString(DateTime.UtcNow));

				ClearConnection(connectionString);

				if (postCommitCallback != null) {
					postCommitCallback(this, upgradingVersion);
					ClearConnection(connectionString);
				}

				wasUpdated = true;
				operation.Finish("Upgraded database {0} from schema version {1}.", operation.PrevArgs);
			}
			// Reached only through one of the two breaks: no force, or no script for the current
			// version.
			throw new DatabaseSchemaMismatchException(dbCurrentVersion, upgradeScriptName);
		}

		/// <summary>
		/// The resource name is the namespace, a dot, the given name and ".sql"; for example "A.B"
		/// and "Upgrade.V3" give "A.B.Upgrade.V3.sql". A missing resource yields a null stream,
		/// StreamReader throws, and the catch turns that into null. The text is decoded with the
		/// system's default ANSI code page.
		/// </summary>
		private static string LoadStringResource(Assembly resourceAssembly, string resourceNamespace, string resourceName)
		{
			try {
				using (Stream readStream = resourceAssembly.GetManifestResourceStream(resourceNamespace + '.' + resourceName + ".sql")) {
					return new StreamReader(readStream, Encoding.Default).ReadToEnd();
				}
			}
			catch {
				return null;
			}
		}

		/// <summary>
		/// Takes the smallest description across all rows of rdb$database, which also holds the
		/// configuration rows inserted by SetConfigurationValueUnlocked. Any failure is logged and
		/// rethrown as ApplicationException naming the path.
		/// </summary>
		private string GetSchemaName()
		{
			try {
				using (IDatabaseTransaction fbTransaction = BeginTransaction(false)) {
					using (FbCommand fbCommand = CreateCommand(fbTransaction)) {
						fbCommand.CommandText = "select min(rdb$description) from rdb$database";
						string retval = (string)fbCommand.ExecuteScalar();
						fbTransaction.Commit();
						return retval;
					}
				}
			} catch (Exception exc) {
				DebugLog.HandledException(exc);
				throw new ApplicationException(string.Format("Could not determine the schema version of database {0}: {1}", _fullPath, exc.Message));
			}
		}

		/// <summary>
		/// Runs a simple query through a pooled read-only transaction; the constructor calls it
		/// before reading the header.
		/// </summary>
		private void CreateDummyTable()
		{
			using (IDatabaseTransaction fbTransaction = BeginTransaction(false)) {
				using (FbCommand fbCommand = CreateCommand(fbTransaction)) {
					fbCommand.CommandText = "select count(*) from rdb$database";
					fbCommand.ExecuteScalar();
				}

				fbTransaction.Commit();
			}
		}

		/// <summary>
		/// For a pooled read-only transaction, the Commit below does nothing, and the transaction
		/// goes back to the pool when it is disposed.
		/// </summary>
		public string GetConfigurationValue(string key)
		{
			using (IDatabaseTransaction fbTransaction = BeginTransaction(false)) {
				string retval = GetConfigurationValue(fbTransaction, key);
				fbTransaction.Commit();
				return retval;
			}
		}

		/// <summary>
		/// Looks the key up in rdb$relation_name; a missing row and an empty value both return
		/// null. Because SetConfigurationValue stores null as an empty string, a null that is
		/// written reads back as null.
		/// </summary>
		public string GetConfigurationValue(IDatabaseTransaction fbTransaction, string key)
		{
			if (fbTransaction == null) {
				throw new ArgumentNullException("fbTransaction");
			}

			using (FbCommand fbCommand = CreateCommand(fbTransaction)) {
				fbCommand.CommandText = "select rdb$description from rdb$database where rdb$relation_name = @p1";
				fbCommand.Parameters.AddWithValue("p1", key);
				string result = fbCommand.ExecuteScalar() as string;
				return string.IsNullOrEmpty(result) ? null : result;
			}
		}

		/// <summary>
		/// Holds the lock across the whole write transaction, including its commit.
		/// </summary>
		public void SetConfigurationValue(string key, string data)
		{
			lock (_updateConfigSettingSyncObj) {
				using (IDatabaseTransaction fbTransaction = BeginTransaction(true)) {
					SetConfigurationValueUnlocked(fbTransaction, key, data);
					fbTransaction.Commit();
					return;
				}
			}
		}

		/// <summary>
		/// Uses the caller's transaction; the lock covers only the statements, and the caller
		/// decides when to commit.
		/// </summary>
		public void SetConfigurationValue(IDatabaseTransaction fbTransaction, string key, string data)
		{
			if (fbTransaction == null) {
				throw new ArgumentNullException("fbTransaction");
			}

			lock (_updateConfigSettingSyncObj) {
				SetConfigurationValueUnlocked(fbTransaction, key, data);
			}
		}

		/// <summary>
		/// Upsert: the update runs first, and the insert runs only when no row matched the key.
		/// Both statements reuse the same parameters.
		/// </summary>
		private void SetConfigurationValueUnlocked(IDatabaseTransaction fbTransaction, string key, string data)
		{
			if (fbTransaction == null) {
				throw new ArgumentNullException("fbTransaction");
			}

			using (FbCommand fbCommand = CreateCommand(fbTransaction)) {
				fbCommand.CommandText = "update rdb$database set rdb$description = @p2 where rdb$relation_name = @p1";
				fbCommand.Parameters.AddWithValue("p1", key);
				fbCommand.Parameters.AddWithValue("p2", data ?? string.Empty);
				if (fbCommand.ExecuteNonQuery() == 0) {
					fbCommand.CommandText = "insert into rdb$database (rdb$description, rdb$relation_name) values (@p2, @p1)";
					fbCommand.ExecuteNonQuery();
				}
			}
		}
		
		// This function returns a transaction object to be used for database interaction.
		public IDatabaseTransaction BeginTransaction(bool isWrite)
		{
			if (isWrite) {
				FbConnection newConnection = new FbConnection(ConnectionString);
				newConnection.Open();
				return new FirebirdTransaction(newConnection, _cpd, isWrite, null);
			}

			return _connectionPool.Get();
		}
		
		/// <summary>
		/// Casts to FirebirdTransaction, so passing any other IDatabaseTransaction implementation
		/// throws InvalidCastException.
		/// </summary>
		public FbCommand CreateCommand(IDatabaseTransaction tx) => ((FirebirdTransaction)tx).CreateCommand();

		///////////////////////////////////////////////////////////////////////////////////////////

		public long GetPrimaryKey(IDatabaseTransaction tx, string generatorName, string tableName)
		{
			using (FbCommand command = CreateCommand(tx)) {
				command.CommandText = string.Format("SELECT GEN_ID({0}, 1) FROM rdb$database", generatorName.ToUpperInvariant(), tableName.ToUpperInvariant());
				return (long)command.ExecuteScalar();
			}
		}

		/// <summary>
		/// The legacy check runs before CleanupFiles because it opens its own connection, which
		/// CleanupFiles then releases. The gbak executable comes from the runtime directory that
		/// matches the file.
		/// </summary>
		private static void BackupDatabaseToNbakFile(string databaseFullPath, string backupFullPath, WriteLineCallback writeLineToLog2File)
		{
			bool isLegacy = IsLegacyDBFile(databaseFullPath);
			CleanupFiles(databaseFullPath);

			string fbExePath = Path.Combine(isLegacy ? _64bitRuntimePath : _32bitRuntimePath, "gbak.exe");
			string fireArgs = "-B \"" + databaseFullPath + "\" \"" + backupFullPath + "\"";

			ExecuteExternal(fbExePath, fireArgs, writeLineToLog2File);
		}

		/// <summary>
		/// The restore always uses the gbak executable from _32bitRuntimePath, whatever client the
		/// source file used.
		/// </summary>
		private static void RestoreDatabaseFromNbakFile(string databaseNbakFile, string databaseFullPath, WriteLineCallback writeLineToLog2File)
		{
			if (File.Exists(databaseFullPath)) {
				CleanupFiles(databaseFullPath);
			}

			string fbExePath = Path.Combine(_32bitRuntimePath, "gbak.exe");
			string fireArgs = "-R \"" + databaseNbakFile + "\" \"" + databaseFullPath + "\"";

			ExecuteExternal(fbExePath, fireArgs, writeLineToLog2File);
		}

		/// <summary>
		/// ExecuteExternal prefixes "-M ", so a backup runs as: gbak.exe -M -B "a.fdb" "a.fdb.gbk".
		/// Standard output is read to the end before WaitForExit, so the child cannot block on a
		/// full output pipe. Each line goes to the debug log and the optional callback, and a
		/// non-zero exit code throws.
		/// </summary>
		private static void ExecuteExternal(string fbExePath, string fireArgs, WriteLineCallback writeLineToLog2File)
		{
			Process p = Process.Start(new ProcessStartInfo(fbExePath, string.Concat("-M ", fireArgs)) { WorkingDirectory = MSEnv.AppDir, CreateNoWindow = true, RedirectStandardOutput = true, UseShellExecute = false });

			string line = p.StandardOutput.ReadLine();
			while (line != null) {
				DebugLog.DebugOut(line);
				if (writeLineToLog2File != null) {
					writeLineToLog2File(line);
				}
				line = p.StandardOutput.ReadLine();
			}

			p.WaitForExit();
			int exitCode = p.ExitCode;
			p.Close();
			if (exitCode != 0) {
				throw new Exception(string.Format("External program exited with error code {0}. Check previous log entry for detailed information.", exitCode));
			}
		}

		/// <summary>
		/// The file on disk may have been replaced, so the legacy flag is detected again
		/// afterwards.
		/// </summary>
		public void Repair(WriteLineCallback writeLineToLog2File)
		{
			RepairDatabase(_fullPath, writeLineToLog2File);
			IsLegacyDB = IsLegacyDBFile(_fullPath);
		}

		/// <summary>Repairs a database by backing it up and restoring it into a new file which then replaces the original one.</summary>
		public static void RepairDatabase(string databaseFullPath, WriteLineCallback writeLineToLog2File = null)
		{
			if (!File.Exists(databaseFullPath)) {
				throw new Exception("Repair error: Could not find database file: " + databaseFullPath);
			}

			CleanupFiles(databaseFullPath);

			string keyFile = KeyManagement.GetKeyFilePath(databaseFullPath);
			string backupFile = databaseFullPath + ".gbk";
			FileHelper.DeleteIfExists(backupFile);
			string restoredFile = databaseFullPath + ".restored";
			FileHelper.DeleteIfExists(restoredFile);
			string restoredKeyFile = KeyManagement.GetKeyFilePath(restoredFile);
			FileHelper.DeleteIfExists(restoredKeyFile);
			string oldFile = databaseFullPath + ".old";
			FileHelper.DeleteIfExists(oldFile);

			try {
				BackupDatabaseToNbakFile(databaseFullPath, backupFile, writeLineToLog2File);
				if (!File.Exists(backupFile)) {
					throw new Exception("Repair error: Backup file was not created: " + backupFile);
				}

				try {
					RestoreDatabaseFromNbakFile(backupFile, restoredFile, writeLineToLog2File);
					if (!File.Exists(restoredFile)) {
						throw new Exception("Repair error: Restored database file was not created: " + restoredFile);
					}

					// The original is moved aside before finalizing, and its key file is copied so
					// that the restored file can be opened with the same key.
					FileHelper.Move(databaseFullPath, oldFile);
					if (File.Exists(keyFile)) {
						File.Copy(keyFile, restoredKeyFile);
					}
					FinalizeDatabase(restoredFile, writeLineToLog2File);
					FileHelper.Move(restoredFile, databaseFullPath);
				}
				finally {
					// On success the restored file has already been moved, so only leftovers from
					// a failed step are deleted here.
					FileHelper.DeleteIfExists(restoredFile);
					FileHelper.DeleteIfExists(restoredKeyFile);
				}
			}
			finally {
				FileHelper.DeleteIfExists(backupFile);

				// put the original file back if it has not been replaced
				if (!File.Exists(databaseFullPath)) {
					FileHelper.Move(oldFile, databaseFullPath);
				}
				else {
					FileHelper.DeleteIfExists(oldFile);
				}
			}
		}

		/// <summary>
		/// Runs Mail_Maintenance in a committed write transaction, then polls
		/// Mail_MaintenanceStatus once per second, each time on a new connection. Example: total
		/// 10, remaining 4 logs "6 of 10 done" and polls again; remaining 0 ends the loop. If
		/// remaining equals total, for example 0 of 0 or nothing started yet, the loop also ends
		/// after one poll. The provider pool is cleared at the end.
		/// </summary>
		private static void FinalizeDatabase(string fullPath, WriteLineCallback writeLineToLog2File)
		{
			string connectionString = GetConnectionString(fullPath, false, true);

			using (FbConnection connection = new FbConnection(connectionString)) {
				connection.Open();
				// Null counters and a null pool make this Commit a real commit, with no statistics
				// logged.
				using (FirebirdTransaction tx = new FirebirdTransaction(connection, null, true, null)) {
					using (FbCommand command = tx.CreateCommand()) {
						command.CommandText = "execute procedure Mail_Maintenance";
						command.ExecuteNonQuery();
					}
					tx.Commit();
				}
			}

			// wait until the maintenance has been completed
			long total = 0;
			long remaining = 0;
			do {
				using (FbConnection connection = new FbConnection(connectionString)) {
					connection.Open();
					using (FirebirdTransaction tx = new FirebirdTransaction(connection, null, false, null)) {
						using (FbCommand command = tx.CreateCommand()) {
							command.CommandText = "select Total, Remaining from Mail_MaintenanceStatus";
							using (FbDataReader reader = command.ExecuteReader()) {
								if (!reader.Read()) {
									throw new Exception("Could not read the database maintenance status.");
								}
								total = Convert.ToInt64(reader[0]);
								remaining = Convert.ToInt64(reader[1]);
							}

							if (remaining != 0) {
								string progress = string.Format("Database maintenance in progress: {0} of {1} done.", total - remaining, total);
								DebugLog.DebugOut(progress);
								if (writeLineToLog2File != null) {
									writeLineToLog2File(progress);
								}
							}

							// The one-second sleep runs on every poll, including the last one.
							Thread.Sleep(1000);
						}
						tx.Commit();
					}
				}
			} while (total != remaining && remaining != 0);

			string finished = "Database maintenance finished.";
			DebugLog.DebugOut(finished);
			if (writeLineToLog2File != null) {
				writeLineToLog2File(finished);
			}
			FbConnection.DiClearPool(connectionString);
		}

		/// <summary>Joins the given ids into comma separated lists of at most 1000 ids each.</summary>
		public static List<string> BuildIdLists(List<long> ids)
		{
			List<string> idLists = new List<string>();
			StringBuilder builder = new StringBuilder();
			int count = 0;
			for (int n = ids.Count, i = 0; i < n; i++) {
				if (count != 0) {
					builder.Append(',');
				}
				builder.Append(ids[i]);
				count++;
				if (count >= 1000) {
					idLists.Add(builder.ToString());
					builder.Length = 0;
					count = 0;
				}
			}
			if (count > 0) {
				idLists.Add(builder.ToString());
			}
			return idLists;
		}

		/// <summary>
		/// The table name and the column definition are joined into the DDL text as given, and the
		/// statement runs in the caller's transaction.
		/// </summary>
		public void AddColumn(IDatabaseTransaction tx, string tableName, string columnDefinition)
		{
			using (FbCommand command = CreateCommand(tx)) {
				command.CommandText = "alter table " + tableName + " add " + columnDefinition;
				command.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Finds the first constraint whose index includes the column, drops it, and then adds a
		/// primary key on that column. Names are compared with the stored system values, so they
		/// must match the case stored there, which is upper case for unquoted identifiers.
		/// </summary>
		public void SetPrimaryKey(IDatabaseTransaction tx, string tableName, string columnName)
		{
			string constraintName;
			using (FbCommand command = CreateCommand(tx)) {
				command.CommandText = "select first 1 rc.rdb$constraint_name from rdb$relation_constraints rc join rdb$index_segments s on s.rdb$index_name = rc.rdb$index_name where rc.rdb$relation_name = @p1 and s.rdb$field_name = @p2";
				command.Parameters.AddWithValue("p1", tableName);
				command.Parameters.AddWithValue("p2", columnName);
				// System names are fixed-length and padded, so the result is trimmed; no matching
				// row gives null, and nothing is dropped.
				constraintName = StringUtils.SafeTrim(command.ExecuteScalar() as string);
			}

			if (constraintName != null) {
				using (FbCommand command = CreateCommand(tx)) {
					command.CommandText = "alter table " + tableName + " drop constraint \"" + constraintName + "\"";
					command.ExecuteNonQuery();
				}
			}

			using (FbCommand command = CreateCommand(tx)) {
				command.CommandText = "alter table " + tableName + " add primary key (" + columnName + ")";
				command.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Lists user tables whose system flag is 0 or null, sorted by ordinal name, and reads each
		/// table's columns inside the same pooled read transaction. The type name comes from
		/// rdb$types. A null character length becomes -1. A NOT NULL column, at field or domain
		/// level, has flag 1, which maps to 0, so Nullable is false.
		/// </summary>
		public FirebirdDatabaseMetadata GetDatabaseMetadata()
		{
			FirebirdDatabaseMetadata metadata = new FirebirdDatabaseMetadata();
			using (IDatabaseTransaction tx = BeginTransaction(false)) {
				using (FbCommand command = CreateCommand(tx)) {
					command.CommandText = "select rdb$relation_name from rdb$relations where coalesce(rdb$system_flag, 0) = 0";
					using (FbDataReader reader = command.ExecuteReader()) {
						while (reader.Read()) {
							FirebirdTableMetadata table = new FirebirdTableMetadata();
							table.TableName = StringUtils.SafeTrim(reader.GetValue(0) as string);
							metadata.Tables.Add(table);
						}
					}
				}

				metadata.Tables.Sort((x, y) => string.CompareOrdinal(x.TableName, y.TableName));
				foreach (FirebirdTableMetadata table in metadata.Tables) {
					using (FbCommand command = CreateCommand(tx)) {
						command.CommandText = "select rf.rdb$field_name, t.rdb$type_name, f.rdb$character_length, iif(coalesce(rf.rdb$null_flag, f.rdb$null_flag, 0) = 1, 0, 1) from rdb$relation_fields rf join rdb$fields f on f.rdb$field_name = rf.rdb$field_source join rdb$types t on t.rdb$type = f.rdb$field_type and t.rdb$field_name = 'RDB$FIELD_TYPE' where rf.rdb$relation_name = @p1";
						command.Parameters.AddWithValue("p1", table.TableName);
						using (FbDataReader reader = command.ExecuteReader()) {
							while (reader.Read()) {
								FirebirdColumnMetadata column = new FirebirdColumnMetadata();
								column.ColumnName = StringUtils.SafeTrim(reader.GetValue(0) as string);
								column.DataType = StringUtils.SafeTrim(reader.GetValue(1) as string);
								if (reader.IsDBNull(2)) {
									column.CharacterMaxLength = -1;
								} else {
									column.CharacterMaxLength = Convert.ToInt32(reader.GetValue(2));
								}
								column.Nullable = reader.GetInt32(3) == 1;
								table.Columns.Add(column);
							}
						}
					}
					table.Columns.Sort((x, y) => string.CompareOrdinal(x.ColumnName, y.ColumnName));
				}
				tx.Commit();
			}
			return metadata;
		}

		/// <summary>
		/// The name is quoted with inner quotes doubled, so My"T becomes "My""T" and the match is
		/// case-sensitive. A count that is not short, int or long throws.
		/// </summary>
		public long GetRowCount(string tableName)
		{
			object result;
			long count;
			using (IDatabaseTransaction tx = BeginTransaction(false)) {
				using (FbCommand command = CreateCommand(tx)) {
					command.CommandText = "select count(*) from \"" + tableName.Replace("\"", "\"\"") + "\"";
					result = command.ExecuteScalar();
					if (result is short || result is int || result is long) {
						count = Convert.ToInt64(command.ExecuteScalar());
					}
					else {
						throw new Exception("Unexpected result type of the row count query.");
					}
				}
				tx.Commit();
			}
			return count;
		}

		/// <summary>
		/// Runs the statistics service for header pages over a non-pooled connection. Each output
		/// line of the form "key&lt;TAB&gt;value" is stored until the line "Variable header data:"
		/// appears. Example: "Next transaction\t1234" stores the key "Next transaction" with the
		/// value "1234". Lines without a tab are skipped, and a repeated key keeps its last value.
		/// </summary>
		public AdvStats GetAdvStats()
		{
			bool headerFinished = false;
			PropertySet headerValues = new PropertySet();
			FbStatistical statistical = new FbStatistical(null) { ConnectionString = GetConnectionString(_fullPath, IsLegacyDB, false), Options = FbStatisticalFlags.HeaderPages };
			statistical.ServiceOutput += (sender, e) => {
				if (headerFinished) {
					return;
				}
				string line = StringUtils.SafeTrim(e.Message);
				if (line == null || line.Length == 0) {
					return;
				}
				if (line == "Variable header data:") {
					headerFinished = true;
					return;
				}
				int tabIndex = line.IndexOf('\t');
				if (tabIndex != -1) {
					string key = StringUtils.SafeTrim(line.Substring(0, tabIndex));
					string value = StringUtils.SafeTrim(line.Substring(tabIndex + 1));
					if (key != null && value != null) {
						headerValues[key] = value;
					}
				}
			};
			statistical.Execute();
			return new AdvStats(headerValues);
		}

		// This class wraps around the transaction and connection objects to log performance statistics to the CPD on commit.
		internal sealed class FirebirdTransaction : IDisposable, IDatabaseTransaction
		{
			/// <summary>
			/// When this is null, no stopwatch is started and neither commit hook runs.
			/// </summary>
			private CounterProcessingData _cpd;
			/// <summary>
			/// Non-null only for transactions created by the read-only pool; it makes Commit a
			/// no-op and lets Dispose hand the transaction back to the pool.
			/// </summary>
			private FirebirdReadOnlyTransactionPool _readOnlyTransactionPool;
			private Stopwatch _runtimeSW;
			private bool _isWrite;
			/// <summary>
			/// The pool compares this UTC time plus its lifetime with the current time to decide
			/// whether a transaction may be reused.
			/// </summary>
			private DateTime _created;
			private FbConnection _connection;
			internal FbTransaction _transaction;

			internal DateTime Created {
				get {
					return _created;
				}
				private set {
					_created = value;
				}
			}

			/// <summary>
			/// Only valid when counters are present, since only then is the stopwatch created. It
			/// measures time since construction, so for a reused pooled transaction it covers the
			/// whole time the transaction was pooled.
			/// </summary>
			public long ElapsedRuntime {
				get {
					return _runtimeSW.ElapsedMilliseconds;
				}
			}

			/// <summary>
			/// Both kinds of transaction use read-committed isolation and differ only in the write
			/// or read access flag.
			/// </summary>
			public FirebirdTransaction(FbConnection connection, CounterProcessingData cpd, bool isWrite, FirebirdReadOnlyTransactionPool readOnlyTransactionPool = null)
			{
				Created = DateTime.UtcNow;
				_readOnlyTransactionPool = readOnlyTransactionPool;

				if (cpd != null) {
					_runtimeSW = Stopwatch.StartNew();
				}
				_cpd = cpd;
				_isWrite = isWrite;
				_connection = connection;

				var transOptions = new FbTransactionOptions();
				if (isWrite) {
					transOptions.TransactionBehavior = FbTransactionBehavior.Write | FbTransactionBehavior.ReadCommitted;
				} else {
					transOptions.TransactionBehavior = FbTransactionBehavior.Read | FbTransactionBehavior.ReadCommitted;
				}
				_transaction = _connection.BeginTransaction(transOptions);
			}

			IDbConnection IDatabaseTransaction.Connection {
				get {
					return _connection;
				}
			}

			public FbConnection Connection {
				get {
					return _connection;
				}
			}

			IDbTransaction IDatabaseTransaction.Transaction {
				get {
					return _transaction;
				}
			}

			public FbTransaction Transaction {
				get {
					return _transaction;
				}
			}

			/// <summary>
			/// The same as CreateCommand, but returned as DbCommand so that provider-neutral code,
			/// such as the counter queries, can use it.
			/// </summary>
			DbCommand IDatabaseTransaction.CreateCommandUntyped()
			{
				FbCommand command = _connection.CreateCommand();
				command.Transaction = _transaction;
				return command;
			}
				
			public FbCommand CreateCommand()
			{
				FbCommand command = _connection.CreateCommand();
				command.Transaction = _transaction;
				return command;
			}

			/// <summary>
			/// Lets the provider infer the parameter type from the value.
			/// </summary>
			public DbParameter SetParameterValue(DbCommand cmd, string parameterName, object value)
			{
				FbCommand command = cmd as FbCommand;
				if (command == null) {
					throw new Exception("SetParameterValue: underlying DbCommand type does not match database provider");
				}

				return command.Parameters.AddWithValue(parameterName, value);
			}

			/// <summary>
			/// Only String and StringFixedLength use the given size, as VarChar or Char; every
			/// other DbType falls back to AddWithValue and ignores dbType and size. For example,
			/// DbType.Int32 takes the fallback.
			/// </summary>
			DbParameter IDatabaseTransaction.SetParameterValue(DbCommand cmd, string parameterName, object value, DbType dbType, int size)
			{
				FbCommand command = cmd as FbCommand;
				if (command == null) {
					throw new Exception("SetParameterValue: underlying DbCommand type does not match database provider");
				}

				FbDbType fbDbType;
				switch (dbType) {
				case DbType.String: fbDbType = FbDbType.VarChar; break;
				case DbType.StringFixedLength: fbDbType = FbDbType.Char; break;
				default: return SetParameterValue(command, parameterName, value);
				}

				FbParameter fbparam = command.Parameters.Add(parameterName, fbDbType, size);
				fbparam.Value = value;
				return fbparam;
			}

			/// <summary>
			/// For a pooled read-only transaction this does nothing, so later borrowers keep using
			/// the same transaction; the real commit happens when the pool stops reusing it.
			/// </summary>
			public void Commit()
			{
				if (_isWrite || _readOnlyTransactionPool == null) {
					CommitInternal();
				}
			}

			private void CommitInternal()
			{
				_cpd?.LogTransactionBeforeCommit(this);
				_transaction.Commit();
				_cpd?.LogTransactionAfterCommit(this);
			}

			/// <summary>
			/// A write or unpooled transaction is closed at once, and only an earlier Commit call
			/// has committed its work. A pooled one is offered back to the pool: false means it was
			/// kept for reuse and nothing is closed; true means it is committed and then closed.
			/// </summary>
			public void Dispose()
			{
				if (_isWrite || _readOnlyTransactionPool == null || _readOnlyTransactionPool.ReturnStillPooledTransactions(this)) {
					if (!_isWrite && _readOnlyTransactionPool != null) {
						CommitInternal();
					}

					DisposeInternal();
				}
			}

			/// <summary>
			/// Disposes the transaction first and the connection after it.
			/// </summary>
			internal void DisposeInternal()
			{
				Utils.Dispose(ref _transaction);
				Utils.Dispose(ref _connection);
			}
		}

		// Publishes database I/O and transaction statistics as performance counters.
		public sealed class CounterProcessingData : IDisposable
		{
			private const string ActiveTransactionsCounter = "Active transactions";
			private const string ActiveStatementsCounter = "Active statements";
			private const string ActiveAttachmentsCounter = "Active attachments";
			private const string PageReadsCounter = "Page reads KB/sec";
			private const string PageFetchesCounter = "Page fetches KB/sec";
			private const string PageWritesCounter = "Page writes KB/sec";
			private const string PageMarksCounter = "Page marks KB/sec";
			private const string TotalReadsCounter = "Total reads KB/sec";
			private const string TotalWritesCounter = "Total writes KB/sec";
			private const string CommitsCounter = "Commits/sec";
			private const string AverageRuntimeCounter = "Avg. transaction runtime";
			private const string AverageRuntimeBaseCounter = "Avg. transaction runtime base";
			private const string AverageRuntimeHelp = "Average runtime of a transaction in milliseconds";

			private PerformanceCounter _pageReads;
			private PerformanceCounter _pageFetches;
			private PerformanceCounter _pageWrites;
			private PerformanceCounter _pageMarks;
			private PerformanceCounter _totalReads;
			private PerformanceCounter _totalWrites;
			private PerformanceCounter _commits;
			private PerformanceCounter _averageRuntime;
			private PerformanceCounter _averageRuntimeBase;
			private PerformanceCounter _activeTransactions;
			private PerformanceCounter _activeStatements;
			private PerformanceCounter _activeAttachments;
			private long _pageSize;
			private bool _isDisposed;

			/// <summary>
			/// The counters are created in the shared category under an instance named after the
			/// database path. The AverageBase entry follows its AverageCount64 entry, because .NET
			/// requires a base counter to come directly after the counter it serves.
			/// </summary>
			internal CounterProcessingData(string instanceName)
			{
				CounterCreationData[] counters = new CounterCreationData[] {
					new CounterCreationData(ActiveTransactionsCounter, "Number of active transactions", PerformanceCounterType.NumberOfItems64),
					new CounterCreationData(ActiveStatementsCounter, "Number of active statements", PerformanceCounterType.NumberOfItems64),
					new CounterCreationData(ActiveAttachmentsCounter, "Number of active attachments", PerformanceCounterType.NumberOfItems64),
					new CounterCreationData(PageReadsCounter, "Kilobytes of pages read per second", PerformanceCounterType.RateOfCountsPerSecond64),
					new CounterCreationData(PageFetchesCounter, "Kilobytes of pages fetched per second", PerformanceCounterType.RateOfCountsPerSecond64),
					new CounterCreationData(PageWritesCounter, "Kilobytes of pages written per second", PerformanceCounterType.RateOfCountsPerSecond64),
					new CounterCreationData(PageMarksCounter, "Kilobytes of pages marked per second", PerformanceCounterType.RateOfCountsPerSecond64),
					new CounterCreationData(TotalReadsCounter, "Kilobytes of pages read and fetched per second", PerformanceCounterType.RateOfCountsPerSecond64),
					new CounterCreationData(TotalWritesCounter, "Kilobytes of pages written and marked per second", PerformanceCounterType.RateOfCountsPerSecond64),
					new CounterCreationData(CommitsCounter, "Committed transactions per second", PerformanceCounterType.RateOfCountsPerSecond64),
					new CounterCreationData(AverageRuntimeCounter, AverageRuntimeHelp, PerformanceCounterType.AverageCount64),
					new CounterCreationData(AverageRuntimeBaseCounter, AverageRuntimeHelp, PerformanceCounterType.AverageBase)
				};
				ServerConfig.CreatePerformanceCounterCategory(ServerConfig.PerformanceCounterCategoryName, counters, instanceName);

				_pageReads = ServerConfig.GetPerformanceCounter(ServerConfig.PerformanceCounterCategoryName, PageReadsCounter, instanceName);
				_pageFetches = ServerConfig.GetPerformanceCounter(ServerConfig.PerformanceCounterCategoryName, PageFetchesCounter, instanceName);
				_pageWrites = ServerConfig.GetPerformanceCounter(ServerConfig.PerformanceCounterCategoryName, PageWritesCounter, instanceName);
				_pageMarks = ServerConfig.GetPerformanceCounter(ServerConfig.PerformanceCounterCategoryName, PageMarksCounter, instanceName);
				_totalReads = ServerConfig.GetPerformanceCounter(ServerConfig.PerformanceCounterCategoryName, TotalReadsCounter, instanceName);
				_totalWrites = ServerConfig.GetPerformanceCounter(ServerConfig.PerformanceCounterCategoryName, TotalWritesCounter, instanceName);
				_commits = ServerConfig.GetPerformanceCounter(ServerConfig.PerformanceCounterCategoryName, CommitsCounter, instanceName);
				_averageRuntime = ServerConfig.GetPerformanceCounter(ServerConfig.PerformanceCounterCategoryName, AverageRuntimeCounter, instanceName);
				_averageRuntimeBase = ServerConfig.GetPerformanceCounter(ServerConfig.PerformanceCounterCategoryName, AverageRuntimeBaseCounter, instanceName);
				_activeTransactions = ServerConfig.GetPerformanceCounter(ServerConfig.PerformanceCounterCategoryName, ActiveTransactionsCounter, instanceName);
				_activeStatements = ServerConfig.GetPerformanceCounter(ServerConfig.PerformanceCounterCategoryName, ActiveStatementsCounter, instanceName);
				_activeAttachments = ServerConfig.GetPerformanceCounter(ServerConfig.PerformanceCounterCategoryName, ActiveAttachmentsCounter, instanceName);
			}

			/// <summary>
			/// Must run before the commit, because the query reads the monitoring row of the
			/// current transaction. Page counts are converted to kilobytes: with 4096-byte pages,
			/// 25 page reads add 100 to the reads counter. The totals combine reads with fetches
			/// and writes with marks; the active counts are set as raw values from columns 5, 6 and
			/// 4.
			/// </summary>
			internal void LogTransactionBeforeCommit(IDatabaseTransaction tx)
			{
				long pageKilobytes = GetPageSize(tx) / 1024;
				using (DbCommand command = tx.CreateCommandUntyped()) {
					command.CommandText = "select io.mon$page_reads, io.mon$page_writes, io.mon$page_fetches, io.mon$page_marks, (select count(*) from mon$attachments), (select count(*) from mon$transactions), (select count(*) from mon$statements) from mon$transactions t join mon$io_stats io on io.mon$stat_id = t.mon$stat_id where t.mon$transaction_id = current_transaction";
					using (DbDataReader reader = command.ExecuteReader()) {
						while (reader.Read()) {
							long pageReads = Convert.ToInt64(reader[0]) * pageKilobytes;
							long pageWrites = Convert.ToInt64(reader[1]) * pageKilobytes;
							long pageFetches = Convert.ToInt64(reader[2]) * pageKilobytes;
							long pageMarks = Convert.ToInt64(reader[3]) * pageKilobytes;
							_pageReads.IncrementBy(pageReads);
							_pageWrites.IncrementBy(pageWrites);
							_pageFetches.IncrementBy(pageFetches);
							_pageMarks.IncrementBy(pageMarks);
							_totalWrites.IncrementBy(pageWrites + pageMarks);
							_totalReads.IncrementBy(pageReads + pageFetches);
							_activeTransactions.RawValue = Convert.ToInt64(reader[5]);
							_activeStatements.RawValue = Convert.ToInt64(reader[6]);
							_activeAttachments.RawValue = Convert.ToInt64(reader[4]);
						}
					}
				}
			}

			/// <summary>
			/// Adds the elapsed milliseconds to the average counter and one to its base, so the
			/// counter shows milliseconds per commit; the commit rate is also advanced.
			/// </summary>
			internal void LogTransactionAfterCommit(IDatabaseTransaction tx)
			{
				_averageRuntime.IncrementBy((tx as FirebirdTransaction).ElapsedRuntime);
				_averageRuntimeBase.Increment();
				_commits.Increment();
			}

			/// <summary>
			/// The page size is queried once and cached. Any error, including an empty result,
			/// falls back to 4096 and caches it.
			/// </summary>
			private long GetPageSize(IDatabaseTransaction tx)
			{
				if (_pageSize <= 0) {
					try {
						using (DbCommand command = tx.CreateCommandUntyped()) {
							command.CommandText = "select mon$page_size from mon$database";
							using (DbDataReader reader = command.ExecuteReader()) {
								reader.Read();
								_pageSize = Convert.ToInt64(reader[0]);
							}
						}
					}
					catch (Exception) {
						_pageSize = 4096;
					}
				}
				return _pageSize;
			}

			/// <summary>
			/// The finalizer path removes the counter instances but does not dispose the counter
			/// objects.
			/// </summary>
			~CounterProcessingData()
			{
				Dispose(false);
			}

			public void Dispose()
			{
				Dispose(true);
				GC.SuppressFinalize(this);
			}

			/// <summary>
			/// Removal errors and dispose errors are logged and not rethrown; the flag is set at
			/// the end, so later calls return immediately.
			/// </summary>
			private void Dispose(bool disposing)
			{
				if (_isDisposed) {
					return;
				}

				try {
					_pageReads.RemoveInstance();
					_pageFetches.RemoveInstance();
					_pageWrites.RemoveInstance();
					_pageMarks.RemoveInstance();
					_totalWrites.RemoveInstance();
					_totalReads.RemoveInstance();
					_commits.RemoveInstance();
					_averageRuntime.RemoveInstance();
					_averageRuntimeBase.RemoveInstance();
					_activeTransactions.RemoveInstance();
					_activeStatements.RemoveInstance();
					_activeAttachments.RemoveInstance();
				}
				catch (Exception exc) {
					DebugLog.HandledException("Could not remove performance counter instances.", exc);
				}

				if (disposing) {
					try {
						_pageReads.Dispose();
						_pageFetches.Dispose();
						_pageWrites.Dispose();
						_pageMarks.Dispose();
						_totalWrites.Dispose();
						_totalReads.Dispose();
						_commits.Dispose();
						_averageRuntime.Dispose();
						_averageRuntimeBase.Dispose();
						_activeTransactions.Dispose();
						_activeStatements.Dispose();
						_activeAttachments.Dispose();
					}
					catch (Exception exc) {
						DebugLog.HandledException("Could not dispose performance counters.", exc);
					}
				}

				_isDisposed = true;
			}
		}

		// Pool of read-only transactions that are reused until their lifetime has expired.
		internal sealed class FirebirdReadOnlyTransactionPool : IDisposable
		{
			/// <summary>
			/// This lock guards both collections and the disposed flag.
			/// </summary>
			private object _pad8Locker = new object();
			/// <summary>
			/// Idle transactions ready for reuse, handed out oldest first.
			/// </summary>
			private Queue<FirebirdTransaction> _availTransactions = new Queue<FirebirdTransaction>();
			/// <summary>
			/// Transactions currently handed out. A transaction is in at most one of the two
			/// collections.
			/// </summary>
			private List<FirebirdTransaction> _poolTransactions = new List<FirebirdTransaction>();
			private bool _isDisposed;

			internal FirebirdEmbeddedDatabase Owner { get; private set; }

			/// <summary>
			/// Lifetime in milliseconds, counted from a transaction's creation and not from its
			/// last use.
			/// </summary>
			private int _maxLifeTime;
			private int maxLifeTime {
				get {
					return _maxLifeTime;
				}
				set {
					_maxLifeTime = value;
				}
			}

			/// <summary>
			/// Registers with the process-wide manager under the owner's current connection string.
			/// </summary>
			internal FirebirdReadOnlyTransactionPool(FirebirdEmbeddedDatabase owner, int maxLifeTime)
			{
				this.maxLifeTime = maxLifeTime;
				Owner = owner;

				FirebirdTransactionPoolManager.Instance.Add(this);
			}

			/// <summary>
			/// Deregisters the pool and closes idle transactions outside the lock. Transactions
			/// still handed out are closed when their own Dispose runs, because a disposed pool
			/// always answers true.
			/// </summary>
			public void Dispose()
			{
				IEnumerable<FirebirdTransaction> closeTransArr;
				FirebirdTransactionPoolManager.Instance.Remove(this);
				lock (_pad8Locker) {
					if (_isDisposed) {
						return;
					}


					closeTransArr = _availTransactions.ToList();
					_availTransactions.Clear();

					_isDisposed = true;
					_availTransactions = null;
					_poolTransactions = null;
				}

				// do commit now
				AbortTransactions(closeTransArr);
			}

			/// <summary>
			/// Idle transactions are closed now. Clearing the in-use list makes those transactions
			/// get true from ReturnStillPooledTransactions later, so they are closed instead of
			/// reused. The pool itself stays usable.
			/// </summary>
			internal void FlushTransactions()
			{
				IEnumerable<FirebirdTransaction> closeTransArr;

				lock (_pad8Locker) {
					if (_isDisposed) {
						return;
					}

					closeTransArr = _availTransactions.ToList();
					_availTransactions.Clear();
					_poolTransactions.Clear();
				}

				// do commit now
				AbortTransactions(closeTransArr);
			}

			/// <summary>
			/// Reuses the oldest idle transaction, or opens a new connection when none is idle;
			/// either way the transaction is tracked as handed out.
			/// </summary>
			internal FirebirdTransaction Get()
			{
				lock (_pad8Locker) {
					if (_isDisposed) {
						throw new Exception("Internal error: called GetNewTransaction on disposed object.");
					}

					var trans = _availTransactions.Any() ? _availTransactions.Dequeue() : CreateTransaction();
					_poolTransactions.Add(trans);
					return trans;
				}
			}

			/// <summary>
			/// Returns true when the caller must commit and close. Example with a lifetime of 5000
			/// ms: created at 12:00:00 and returned at 12:00:03 gives false, and it is requeued;
			/// returned at 12:00:06 gives true. A transaction that is not tracked, for example
			/// after a flush, also gives true.
			/// </summary>
			internal bool ReturnStillPooledTransactions(FirebirdTransaction tx)
			{
				lock (_pad8Locker) {
					if (_isDisposed) {
						return true;
					}

					if (_poolTransactions.Remove(tx)) {
						if (tx.Created.AddMilliseconds(maxLifeTime) > DateTime.UtcNow) {
							_availTransactions.Enqueue(tx);
							return false;
						}
					}

					return true;
				}
			}

			/// <summary>
			/// Commit is a no-op for these pooled transactions. Dispose then receives true from the
			/// pool, because they are no longer tracked or the pool is disposed, so each one is
			/// committed and closed.
			/// </summary>
			static internal void AbortTransactions(IEnumerable<FirebirdTransaction> atos)
			{
				if (atos != null && atos.Count() > 0) {
					foreach (var trans in atos) {
						trans.Commit();
						trans.Dispose();
					}
				}
			}

			/// <summary>
			/// Keeps idle transactions younger than the lifetime and closes the rest outside the
			/// lock.
			/// </summary>
			internal void DropOldPoolTransactions()
			{
				FirebirdReadOnlyTransactionPool _this;
				FirebirdTransaction[] keepTransArr;
				IEnumerable<FirebirdTransaction> closeTransArr;

				lock (_pad8Locker) {
					_this = this;
					if (_isDisposed) {
						return;
					}

					var now = DateTimeOffset.UtcNow;
					keepTransArr = _availTransactions.Where(t => t.Created.AddMilliseconds(_this.maxLifeTime) > now).ToArray();
					// Except is evaluated lazily over the queue object captured here, before the
					// reassignment below, so it still yields the expired transactions.
					closeTransArr = _availTransactions.Except(keepTransArr);
					_availTransactions = new Queue<FirebirdTransaction>(keepTransArr);
				}

				// do clean-up outside the lock
				AbortTransactions(closeTransArr);
			}

			/// <summary>
			/// Uses the owner's current connection string and counters, and marks the transaction
			/// as pooled by passing this pool.
			/// </summary>
			private FirebirdTransaction CreateTransaction()
			{
				// Create a read-only transaction if we don't have one.
				var newConnection = new FbConnection(Owner.ConnectionString);
				newConnection.Open();
				return new FirebirdTransaction(newConnection, Owner._cpd, false, this);
			}
		}

		/// <summary>
		/// A single process-wide registry of read-only pools, grouped by connection string so that
		/// several instances of the same file share one entry.
		/// </summary>
		private sealed class FirebirdTransactionPoolManager
		{
			public FirebirdTransactionPoolManager()
			{
				poolDict_ = new Dictionary<string, List<FirebirdReadOnlyTransactionPool>>();
				// A one-shot timer that first fires after 5000 ms and is rearmed after each run,
				// so sweeps never overlap.
				timer_ = new Timer(TimerCallback, null, 5000, Timeout.Infinite);
			}

			internal void Add(FirebirdReadOnlyTransactionPool pool)
			{
				lock (lock_) {
					List<FirebirdReadOnlyTransactionPool> poolList;
					if (!poolDict_.TryGetValue(pool.Owner.ConnectionString, out poolList)) {
						poolList = new List<FirebirdReadOnlyTransactionPool>();
						poolDict_.Add(pool.Owner.ConnectionString, poolList);
					}

					poolList.Add(pool);
				}
			}

			internal void Remove(FirebirdReadOnlyTransactionPool pool)
			{
				lock (lock_) {
					List<FirebirdReadOnlyTransactionPool> poolList;
					if (poolDict_.TryGetValue(pool.Owner.ConnectionString, out poolList)) {
						poolList.Remove(pool);
						if (poolList.Count == 0) {
							poolDict_.Remove(pool.Owner.ConnectionString);
						}
					}
				}
			}

			/// <summary>
			/// Errors are logged, and the finally block always rearms the timer, so a failed sweep
			/// does not stop later sweeps.
			/// </summary>
			private void TimerCallback(object obj)
			{
				try {
					DropOldPoolTransactions();
				}
				catch (Exception exc) {
					RalviRio.Common.DebugLog.HandledException("Failed to drop old pool transactions.", exc);
				}
				finally {
					timer_.Change(5000, Timeout.Infinite);
				}
			}

			internal void DropOldPoolTransactions()
			{
				// Works on a copied list of all pools, and a failure in one pool is logged without
				// skipping the others.
				List<FirebirdReadOnlyTransactionPool> pools;
				lock (lock_) {
					pools = poolDict_.Values.SelectMany(p => p).ToList();
				}
				foreach (var pool in pools) {
					try {
						pool.DropOldPoolTransactions();
					}
					catch (Exception exc) {
						RalviRio.Common.DebugLog.HandledException("Failed to drop old transactions of a pool.", exc);
					}
				}
			}

			internal void FlushTransactions()
			{
				lock (lock_) {
					foreach (var pool in poolDict_.Values.SelectMany(p => p).ToList()) {
						pool.FlushTransactions();
					}
				}
			}

			/// <summary>
			/// Flushes each pool registered for the string; the pools stay registered and usable.
			/// </summary>
			internal void DisposePools(string connectionString)
			{
				lock (lock_) {
					List<FirebirdReadOnlyTransactionPool> poolList;
					if (poolDict_.TryGetValue(connectionString, out poolList)) {
						foreach (var pool in poolList) {
							pool.FlushTransactions();
						}
					}
				}
			}

			/// <summary>
			/// Created on first use of the class, and creating it starts the sweep timer.
			/// </summary>
			internal static readonly FirebirdTransactionPoolManager Instance = new FirebirdTransactionPoolManager();

			private Dictionary<string, List<FirebirdReadOnlyTransactionPool>> poolDict_;
			private object lock_ = new object();
			private Timer timer_;
		}

		/// <summary>
		/// Returns 0 when the file does not exist.
		/// </summary>
		public long DatabaseSize {
			get {
				if (File.Exists(_fullPath)) {
					return new FileInfo(_fullPath).Length;
				}
				return 0;
			}
		}

		/// <summary>
		/// Prefixes the vendor id and a dot, or "NONE" with no dot, and shortens the connection
		/// string to fit ServerConfig.MaxCustomDataLength. Example: a limit of 100 and the prefix
		/// "ABC." leave 96 characters for the connection string.
		/// </summary>
		private static string GetCriticalData(string connectionString)
		{
			string vip = ProductInfo.VendorId != null ? ProductInfo.VendorId + "." : "NONE";
			int spaceLeft = ServerConfig.MaxCustomDataLength - vip.Length;
			if (connectionString.Length > spaceLeft) {
				connectionString = TextUtils.MaxLengthSubstring(connectionString, spaceLeft);
			}
			return vip + connectionString;
		}

		/// <summary>
		/// Returns null for the Home product type or when the list cannot be built; the failure is
		/// logged.
		/// </summary>
		private static ICollection<IDisposable> FirebirdReadOnlyTransactionPoolManager_CreateActiveConnectionsList(string poolConnectionString)
		{
			if (ProductInfo.ProductType == ProductType.Home) {
				return null;
			}

			try {
				return new StaticLockCriticalData<IDisposable>(ServerConfig.UpgradeCode, "ACTIVE_CONNECTIONS", "NONE", GetCriticalData(poolConnectionString));
			}
			catch (Exception exc) {
				DebugLog.HandledException("StaticLockCriticalData with '" + ServerConfig.UpgradeCode + "." + poolConnectionString + "' failed", exc);
				return null;
			}
		}

		/// <summary>
		/// Reads the rows of Mail_ActiveConnections and deletes each one in its own write
		/// transaction. The first failure stops the loop and is logged and reported, not thrown.
		/// The callback, when given, receives progress lines.
		/// </summary>
		public void FlushTransactions(WriteLineCallback writeLine)
		{
			if (writeLine != null) {
				writeLine("Checking for active database connections... (" + FullPath + ')');
			}

			var poolKeys = GetActiveTransactionKeys();
			if (poolKeys.Count == 0) {
				if (writeLine != null) {
					writeLine("No database connections to flush. (" + FullPath + ')');
				}
				return;
			}

			if (writeLine != null) {
				writeLine("Removing active database connections from embedded database: " + FullPath);
			}
			try {
				foreach (var pair in poolKeys) {
					if (writeLine != null) {
						writeLine("(#" + pair.Item2 + ": " + pair.Item1 + ") Removing active database connection from embedded database...");
					}
					using (var trans = BeginTransaction(true)) {
						using (var command = CreateCommand(trans)) {
							command.CommandText = "delete from Mail_ActiveConnections where \"Key\" = @p1";
							command.Parameters.AddWithValue("p1", pair.Item2);
							command.ExecuteNonQuery();
						}
						trans.Commit();
	
						if (writeLine != null) {
							writeLine("(#" + pair.Item2 + ": " + pair.Item1 + ") Removed active database connection from embedded database.");
						}
					}
				}
			}
			catch (Exception exc) {
				DebugLog.HandledException("Failed to flush database connections.", exc, nameof(FlushTransactions), 1255);
				if (writeLine != null) {
					writeLine("Failed to flush database connections. (" + FullPath + "): " + exc.Message);
				}
			}
		}

		/// <summary>Returns true if there are no active connections registered in the database.</summary>
		public bool HasNoActiveTransactions(WriteLineCallback writeLine)
		{
			if (writeLine != null) {
				writeLine("Checking for active database connections... (" + FullPath + ")");
			}

			var poolKeys = GetActiveTransactionKeys();
			if (poolKeys.Count == 0) {
				if (writeLine != null) {
					writeLine("No database connections to flush. (" + FullPath + ")");
				}
				return true;
			}

			string msg = "Active transaction found in database " + FullPath + ": " + string.Join(", ", poolKeys.Select(p => "(#" + p.Item2 + ": " + p.Item1 + ")"));
			if (writeLine != null) {
				writeLine(msg);
			}

			DebugLog.Warning(msg);
			return false;
		}

		/// <summary>
		/// Returns the trimmed "Key" and "Data" values of every row, read in one pooled read
		/// transaction.
		/// </summary>
		private List<Tuple<string, string>> GetActiveTransactionKeys()
		{
			var poolKeys = new List<Tuple<string, string>>();

			using (var trans = BeginTransaction(false)) {
				using (var command = CreateCommand(trans)) {
					command.CommandText = "select \"Key\", \"Data\" from Mail_ActiveConnections";
					using (FbDataReader reader = command.ExecuteReader()) {
						while (reader.Read()) {
							poolKeys.Add(new Tuple<string, string>(reader.GetString(0).Trim(), reader.GetString(1).Trim()));
						}
					}
				}
				trans.Commit();
			}

			return poolKeys;
		}
	}
}
