/*
 * Opens and manages one Firebird database file through the FirebirdSql client. It finds the engine
 * version that can open the file, builds connection strings (embedded by default, server mode when
 * the program's own client library is missing) and hands out transactions. It also runs schema
 * upgrades, stores global properties, compacts files through a gbak backup and restore, encrypts
 * them and checks their indexes. Read-only transactions come from a per-instance TransactionPool,
 * registered by connection string in a process-wide TransactionPoolManager whose timer retires old
 * ones; each write transaction gets its own unpooled connection. Initialize must run first,
 * because it sets the static paths and server name that every connection string and gbak call
 * reads.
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
using RalviRio.Core;
using PathUtils;

internal sealed class FirebirdEmbeddedDatabase : IDisposable
{
	/// <summary>
	/// Version used to create, restore and encrypt databases; IsLatestVersionDatabase compares the
	/// probed version of a file against it.
	/// </summary>
	public static readonly int LatestFirebirdVersion = 4;
	/// <summary>
	/// When the probe with this version fails with an on-disk structure error,
	/// GetFirebirdVersionFromPath throws at once instead of trying further versions; since it
	/// equals the latest and only version, the first such error already ends the probe.
	/// </summary>
	public static readonly int LegacyFirebirdVersion = 4;

	/// <summary>
	/// Versions probed in this order by GetFirebirdVersionFromPath and cleared one by one by Close;
	/// each entry needs a case in GetFirebirdClientLibraryPath and GetFirebirdBasePath, or those
	/// throw ArgumentException.
	/// </summary>
	private static readonly int[] SupportedFirebirdVersions = new[] {
		 4
	};

	/// <summary>
	/// Set once in the constructor; every connection string, pool key and file check of this
	/// instance is derived from it.
	/// </summary>
	private readonly string fullPath;

	/// <summary>
	/// Stays null unless performance counting is configured; transactions created with a null
	/// counter skip all statistics and timing.
	/// </summary>
	private PerformanceCounters performanceCounter;

	/// <summary>
	/// Non-null after a successful constructor; Dispose relies on that and calls it without a null
	/// check.
	/// </summary>
	private TransactionPool readOnlyTransactionPool;

	/// <summary>
	/// Rebuilt on every read from the current FirebirdDBVersion with pooling on, so it changes when
	/// Compact changes the version; TransactionPoolManager keys pools by this exact string.
	/// </summary>
	private string ConnectionString => CreateConnectionString( fullPath, FirebirdDBVersion, true );

	/// <summary>
	/// Serializes the update-then-insert of both SetGlobalProperty overloads within this instance.
	/// </summary>
	private readonly object SetGlobalPropertyLock = new object();

	/// <summary>
	/// Stays 0 until the constructor probes the file; Compact probes again after rebuilding it.
	/// </summary>
	public int FirebirdDBVersion { get; private set; } = 0;

	/// <summary>
	/// Must run before any connection string is built: it fills the static library path, base path
	/// and, when needed, the server name that CreateConnectionString and the gbak helpers read.
	/// </summary>
	public static void Initialize()
	{
		// The lock file name carries the current process id; a failed delete is only logged so
		// startup continues.
		var fb_lckFilepath = Path.Combine( Path.GetTempPath(), $"fb_{Process.GetCurrentProcess().Id}.lck" );
		try
		{
			File.Delete( fb_lckFilepath );
		}
		catch( Exception ex )
		{
			Logger.Exception( "FirebirdEmbeddedDatabase.Initialize", ex );
		}
		// The engine directory depends on process bitness, e.g. Firebird4_x64 under the
		// application directory for a 64-bit process.
		Firebird4BasePath = Path.Combine( MSEnv.AppDir, "Firebird4_" + ( MSEnv.Is64BitProcess ? "x64" : "x86" ) );
		Firebird4ClientLibraryPath = Path.Combine( Firebird4BasePath, "fbclient.dll" );
		if( !File.Exists( Firebird4ClientLibraryPath ) )
		{
			// A bare library name lets the system resolve its own client library; setting
			// FirebirdServer below then switches connection strings to server mode and gbak to the
			// system's executable with host-prefixed database paths.
			Firebird4ClientLibraryPath = "fbclient";
			// without the program's own Firebird the Firebird server of this machine opens the database files
			// (the system's embedded engine hangs in isc_detach_database inside a Mono process)
			FirebirdServer = Environment.GetEnvironmentVariable( "FIREBIRD_SERVER" ) ?? "localhost";
		}
	}
	private static string Firebird4BasePath;
	private static string Firebird4ClientLibraryPath;
	/// <summary>
	/// Null while the program's own client library exists; any non-null value selects server mode
	/// in CreateConnectionString, GetGbakPath and GetGbakDatabasePath.
	/// </summary>
	private static string FirebirdServer;

	/// <summary>
	/// Probes the version, builds the read-only pool, proves the file answers a query, logs header
	/// statistics and creates counters; a failure after the probe disposes the pool, closes the
	/// file and rethrows.
	/// </summary>
	public FirebirdEmbeddedDatabase( string fullPath )
	{
		this.fullPath = fullPath;

		Logger.Info( "Opening database $", this.fullPath );

		// Runs outside the try block, so a missing or unsupported file throws here before any pool
		// exists and nothing needs cleanup.
		this.FirebirdDBVersion = GetFirebirdVersionFromPath( fullPath );

		try
		{
			this.RecreateTransactionPool();
			// Goes through the new pool, so this also proves pooled read transactions work for
			// this connection string.
			this.CheckConnectivity();

			// retrieve database statistics (only for paths without non-ASCII characters)
			if( Encoding.UTF8.GetByteCount( fullPath ) == fullPath.Length )
			{
				// Statistics are informational only; a failure is logged and opening continues.
				try
				{
					DatabaseHeaderInfo stats = this.GetStatistics();

					Logger.Info( "    On-disk version:     $", stats.OdsVersion );
					Logger.Info( "    Oldest transaction:  $", stats.OldestTransaction );
					Logger.Info( "    Oldest active:       $", stats.OldestActive );
					Logger.Info( "    Next transaction:    $", stats.NextTransaction );
				}
				catch( Exception ex )
				{
					Logger.Exception( "can't retrieve database statistics for database " + this.fullPath, ex );
				}
			}
			else
			{
				// Reached when the path holds a non-ASCII character: UTF-8 needs at least two
				// bytes for it, so the byte count exceeds the character count (one 'ä' makes a
				// 10-character path count 11 bytes).
				Logger.Info( "Can't retrieve database statistics for database " + this.fullPath );
			}

			if( PerformanceCounterConfig.DoPerformanceCounting() )
			{
				// The counters are keyed by the full path, so they belong to this one database
				// file.
				this.performanceCounter = new PerformanceCounters( fullPath );
			}
		}
		catch
		{
			// The null-conditional call covers a failure inside RecreateTransactionPool itself,
			// when no pool was stored.
			this.readOnlyTransactionPool?.Dispose();
			this.Close();
			throw;
		}
	}

	/// <summary>
	/// Turns every failure, including a missing file or an unsupported on-disk structure, into
	/// false after logging it.
	/// </summary>
	public static bool IsLatestVersionDatabase( string fullPath )
	{
		try
		{
			return GetFirebirdVersionFromPath( fullPath ) == LatestFirebirdVersion;
		}
		catch( Exception ex )
		{
			Logger.Exception( "Failed determining the database version of " + fullPath, ex );
			return false;
		}
	}

	/// <summary>
	/// Opens a connection with each supported version in list order and returns the first that
	/// succeeds; only the listed error codes count as a version mismatch, any other failure
	/// propagates.
	/// </summary>
	public static int GetFirebirdVersionFromPath( string fullPath )
	{
		if( fullPath == null )
		{
			throw new ArgumentNullException( "fullPath" );
		}

		// A missing file is rejected before any connection attempt so the embedded engine is not
		// asked to open a nonexistent path.
		if( !File.Exists( fullPath ) )
		{
			throw new ArgumentOutOfRangeException( "fullPath" );
		}

		// find first supported DB version of fb we can connect to and return it
		foreach( var version in SupportedFirebirdVersions )
		{
			try
			{
				// Pooling is off so the probe connection is really closed on dispose instead of
				// staying in a pool that Close, which clears only pooled strings, would have to
				// reach.
				using( var connection = new FbConnection( CreateConnectionString( fullPath, version, false ) ) )
				{
					connection.Open();

					// successfully connected
					return version;
				}
			}
			catch( FbException fbex )
			{
				// if we get an on-disk structure error that means this isn't the supported version, move on
				if( fbex.ErrorCode == 336920579 ||
					fbex.ErrorCode == 335544379 ||
					( fbex.InnerException as FbException )?.ErrorCode == 336920579 )
				{
					// With the legacy version reached there is nothing older to try, so the
					// mismatch becomes the unsupported-database error.
					if( version == LegacyFirebirdVersion )
					{
						throw new Exception( SR.FirebirdDatabaseUnsupported );
					}
				}
				else
				{
					// Any other Firebird error means the file could not be opened for another
					// reason, and it propagates unchanged.
					throw;
				}
			}
		}
		// Reached only when the loop ends without success or throw, e.g. a mismatch on a version
		// that is not the legacy one and is last in the list.
		throw new Exception( SR.FirebirdDatabaseUnsupported );
	}

	/// <summary>
	/// Removes the counter instances, commits and disposes idle pooled read transactions, then
	/// closes the file; the pool must go first so no pooled connection holds the file during Close.
	/// </summary>
	public void Dispose()
	{
		if( this.performanceCounter != null )
		{
			this.performanceCounter.Dispose();
		}
		this.readOnlyTransactionPool.Dispose();
		this.Close();
	}

	public void Close()
	{
		Close( this.fullPath );
	}

	/// <summary>
	/// Closes by clearing every pool for the file's connection strings and then opening the file
	/// with no sharing, which fails if any handle still holds it; a missing file throws before
	/// anything is cleared.
	/// </summary>
	private static void Close( string fullPath )
	{
		if( fullPath == null )
		{
			throw new ArgumentNullException( "fullPath" );
		}
		if( !File.Exists( fullPath ) )
		{
			throw new ArgumentOutOfRangeException( "fullPath" );
		}

		// there's no API to close a database file, the only way to do it is
		// ... clear the connection pool
		// ... and dispose the stream to the database file

		foreach( var version in SupportedFirebirdVersions )
		{
			// Every supported version is cleared because static callers such as BackupRestore
			// don't know which version the file was opened with.
			ClearAllPools( CreateConnectionString( fullPath, version, true ) );
		}

		try
		{
			if( File.Exists( fullPath ) )
			{
				// The exclusive open is only a check; the stream is disposed at once and nothing
				// is read or written.
				new FileStream( fullPath, FileMode.Open, FileAccess.ReadWrite, FileShare.None ).Dispose();
			}
		}
		catch
		{
			// one possible cause is that the file is locked by something else
			throw new Exception( "Unable to close database file " + fullPath );
		}
	}

	/// <summary>
	/// Clears this program's transaction pools first, so the connections they hold are released
	/// before the client library's own pool for the same string is cleared.
	/// </summary>
	private static void ClearAllPools( string connectionString )
	{
		TransactionPoolManager.Instance.ClearPool( connectionString );
		FbConnection.ClearPool( connectionString );
	}

	/// <summary>
	/// Maps a supported version to its client library; in server mode that is the bare name set by
	/// Initialize.
	/// </summary>
	private static string GetFirebirdClientLibraryPath( int version )
	{
		switch( version )
		{
		case 4:
			return Firebird4ClientLibraryPath;
		}
		throw new ArgumentException( string.Format( "ClientLibraryPath of invalid Firebird version requested: {0}", version ) );
	}

	/// <summary>
	/// Maps a supported version to the engine directory that holds gbak.exe.
	/// </summary>
	private static string GetFirebirdBasePath( int version )
	{
		switch( version )
		{
		case 4:
			return Firebird4BasePath;
		}
		throw new ArgumentException( string.Format( "BasePath of invalid Firebird version requested: {0}", version ) );
	}

	/// <summary>
	/// Builds an embedded UTF8 connection to the file with the version's client library, switched
	/// to server mode with FirebirdServer as data source when Initialize set one; probes and
	/// statistics pass pooling false, everything Close must be able to clear passes true.
	/// </summary>
	private static string CreateConnectionString( string fullPath, int version, bool pooling )
	{
		var builder = new FbConnectionStringBuilder()
		{
			ServerType = FbServerType.Embedded,
			Charset = "UTF8",
			Database = fullPath,
			UserID = "SYSDBA",
			Password = "masterkey",
			Pooling = pooling,
			ClientLibrary = GetFirebirdClientLibraryPath( version ),
		};
		if( FirebirdServer != null )
		{
			builder.ServerType = FbServerType.Default;
			builder.DataSource = FirebirdServer;
		}
		return builder.ToString();
	}

	/// <summary>
	/// Unlike the private overload this one probes the file, so each call opens a connection to
	/// learn the version.
	/// </summary>
	public static string CreateConnectionString( string fullPath )
	{
		if( fullPath == null )
		{
			throw new ArgumentNullException( "fullPath" );
		}

		if( !File.Exists( fullPath ) )
		{
			throw new ArgumentOutOfRangeException( "fullPath" );
		}

		return CreateConnectionString( fullPath, GetFirebirdVersionFromPath( fullPath ), true );
	}

	public string FullPath => this.fullPath;

	/// <summary>
	/// Only fixed and removable drives count as local; network, optical, RAM and unknown drives
	/// give false, and a DriveInfo constructor failure, such as for a UNC path, leaves Unknown and
	/// so false.
	/// </summary>
	public static bool IsLocalPath( string fullPath )
	{
		DriveType driveType = DriveType.Unknown;
		try
		{
			driveType = new DriveInfo( fullPath ).DriveType;
		}
		catch
		{
		}
		return driveType == DriveType.Fixed || driveType == DriveType.Removable;
	}

	/// <summary>
	/// Throws the localized drive-type error for any path IsLocalPath rejects.
	/// </summary>
	public static void RequireLocalPath( string fullPath )
	{
		if( !IsLocalPath( fullPath ) )
		{
			throw new ApplicationException( SR.FirebirdInvalidDriveType );
		}
	}

	/// <summary>
	/// Creates a new database with the latest version and runs the setup script on it; an existing
	/// file is refused, and any failure after that deletes the partly created file.
	/// </summary>
	public static void CreateDatabase( string fullPath, string script, bool enableEncryption = false )
	{
		if( fullPath == null )
		{
			throw new ArgumentNullException( "fullPath" );
		}
		if( script == null )
		{
			throw new ArgumentNullException( "script" );
		}
		if( File.Exists( fullPath ) )
		{
			throw new IOException( "File exists." );
		}

		var s = new FbScript( script );
		// Parsing before the file is created means a malformed script throws without leaving a
		// file behind.
		s.Parse();

		try
		{
			var cs = CreateConnectionString( fullPath, LatestFirebirdVersion, true );
			try
			{
				// Page size 4096, forced writes on and no overwrite of an existing file.
				FbConnection.CreateDatabase( cs, 4096, true, false );
				File.Move( fullPath, fullPath );

				using( var conn = new FbConnection( cs ) )
				{
					conn.Open();

					var exec = new FbBatchExecution( conn );
					exec.AppendSqlStatements( s );
					// Executes the statements with automatic commit, so no separate transaction is
					// needed here.
					exec.Execute( true );
				}
				// the DbCrypt plugin ships with the program's own Firebird; a system Firebird has none
				if( enableEncryption && File.Exists( Firebird4ClientLibraryPath ) )
				{
					EnableEncryption( fullPath, null );
				}
			}
			finally
			{
				// Runs before the outer catch, so pooled connections to the new file are gone by
				// the time a failure deletes it.
				ClearAllPools( cs );
			}
		}
		catch
		{
			// File.Delete does not throw for a missing file, so this also works when
			// CreateDatabase failed before the file existed.
			File.Delete( fullPath );
			throw;
		}
	}

	/// <summary>
	/// Reads the identifier and, when absent or stored empty, creates a new GUID and stores it; the
	/// read and the write use separate transactions.
	/// </summary>
	public string RequireMSUID()
	{
		string msuid = this.GetGlobalProperty( "msuid" );
		if( msuid == null )
		{
			msuid = Guid.NewGuid().ToString();
			this.SetGlobalProperty( "msuid", msuid );
		}
		return msuid;
	}

	/// <summary>
	/// Called inside the upgrade transaction after the script ran and before commit, with the
	/// version being upgraded from.
	/// </summary>
	public delegate void UpgradeBeforeCommitHandler( FirebirdEmbeddedDatabase db, DatabaseTransaction tx, object obj, string upgradingVersion );

	/// <summary>
	/// Called after the upgrade transaction committed and its pools were cleared, with the version
	/// that was upgraded from.
	/// </summary>
	public delegate void UpgradeAfterCommitHandler( FirebirdEmbeddedDatabase db, string upgradingVersion );

	/// <summary>
	/// Walks the database up one script at a time: with dbversion "3" and required "5" it runs
	/// FBUpgrade3, rereads "4", runs FBUpgrade4, rereads "5" and returns true. It returns false
	/// when no upgrade was needed and throws DatabaseVersionException when upgrading is not allowed
	/// or no script exists for the current version.
	/// </summary>
	public bool RequireDatabaseVersion( string requiredVersion, bool tryUpgrade, Assembly sqlAssembly, string sqlNamespace, object obj, UpgradeBeforeCommitHandler beforeCommit, UpgradeAfterCommitHandler afterCommit, out string initialVersion )
	{
		bool result = false;
		initialVersion = null;
		string databaseVersion;

		for( ; ; )
		{
			// Reread after every step, so each upgrade script must change dbversion or the same
			// script is picked again.
			databaseVersion = this.GetDatabaseVersion();
			if( initialVersion == null )
			{
				// Keeps only the first version read, so callers see where the upgrade started.
				initialVersion = databaseVersion;
			}
			if( databaseVersion == requiredVersion )
			{
				return result;
			}

			// Captured before the upgrade so the pools cleared afterwards are the ones opened with
			// this exact string.
			string connectionString = this.ConnectionString;
			if( !tryUpgrade )
			{
				break;
			}

			// Resource name is namespace, "FBUpgrade" plus the current version, and ".sql", e.g.
			// "Ns.FBUpgrade12.sql"; null ends the walk.
			string sQLScript = FirebirdEmbeddedDatabase.GetSQLScript( sqlAssembly, sqlNamespace, "FBUpgrade" + databaseVersion );
			if( sQLScript == null )
			{
				break;
			}

			ProgressMessage resultBox = new ProgressMessage( "Upgrading database '$' from version $ ...", this.FullPath, databaseVersion );

			var script = new FbScript( sQLScript );

			// Statements the parser does not recognize are skipped instead of failing the parse.
			script.UnknownStatement += new EventHandler< UnknownStatementEventArgs >( (sender, args ) => { args.Ignore = true; } );
			script.Parse();

			// All statements and the beforeCommit callback share one write transaction, so a
			// failure anywhere rolls the whole step back.
			using( DatabaseTransaction tx = this.CreateTransaction( true ) )
			{
				using( FbCommand command = this.CreateCommand( tx ) )
				{
					foreach( var item in script.Results )
					{
						command.CommandText = item.Text;
						command.ExecuteNonQuery();
					}
				}
				if( beforeCommit != null )
				{
					beforeCommit( this, tx, obj, databaseVersion );
				}
				tx.Commit();
			}

			// Drops pooled transactions and connections opened before the upgrade, so none of them
			// is reused afterwards.
			ClearAllPools( connectionString );

			// Records the UTC time of each step under its own key, e.g. "dbversion.upgraded.3".
			SetGlobalProperty( "dbversion.upgraded." + databaseVersion, DateTimeSerializer.Serialize( DateTime.UtcNow ) );

			ClearAllPools( connectionString );

			if( afterCommit != null )
			{
				afterCommit( this, databaseVersion );
				ClearAllPools( connectionString );
			}

			result = true;
			// PrevArgs repeats the path and version given when the progress message was created.
			resultBox.Success( "Successfully upgraded database '$' from version $.", resultBox.PrevArgs );
		}

		// Reached only through a break: upgrading not allowed or no script for the current
		// version.
		throw new DatabaseVersionException( databaseVersion, requiredVersion );
	}

	/// <summary>
	/// Returns the resource text, or null on any failure; a missing resource gives a null stream,
	/// the StreamReader constructor throws and the catch turns that into null.
	/// </summary>
	private static string GetSQLScript( Assembly sqlAssembly, string sqlNamespace, string nameWithoutExt )
	{
		try
		{
			using( var sqlStream = sqlAssembly.GetManifestResourceStream( sqlNamespace + "." + nameWithoutExt + ".sql" ) )
			using( var sqlReader = new StreamReader( sqlStream, Encoding.Default ) )
			{
				return sqlReader.ReadToEnd();
			}
		}
		catch { }

		return null;
	}

	/// <summary>
	/// Reads the dbversion row in a pooled read transaction; a missing row gives null, and any
	/// failure is logged and rethrown as an ApplicationException naming the file.
	/// </summary>
	private string GetDatabaseVersion()
	{
		try
		{
			using( DatabaseTransaction tx = this.CreateTransaction( false ) )
			using( FbCommand command = this.CreateCommand( tx ) )
			{
				command.CommandText = "SELECT \"VALUE\" FROM GlobalProperty WHERE GlobalPropertyID = 'dbversion'";
				var result = (string)command.ExecuteScalar();
				tx.Commit();
				return result;
			}
		}
		catch( Exception ex )
		{
			Logger.Exception( ex );
			throw new ApplicationException(
				string.Format( "RalviRio is unable to check the version of the database file {0}. {1}", fullPath, ex.Message ) );
		}
	}

	/// <summary>
	/// Queries the one-row system table so an unusable connection or transaction fails here rather
	/// than on first real use.
	/// </summary>
	private void CheckConnectivity()
	{
		using( DatabaseTransaction tx = this.CreateTransaction( false ) )
		{
			using( FbCommand command = this.CreateCommand( tx ) )
			{
				command.CommandText = "SELECT * FROM RDB$DATABASE";
				command.ExecuteScalar();
			}
			tx.Commit();
		}
	}

	/// <summary>
	/// Runs the lookup in its own pooled read transaction.
	/// </summary>
	public string GetGlobalProperty( string name )
	{
		string result;
		using( DatabaseTransaction tx = this.CreateTransaction( false ) )
		{
			result = this.GetGlobalProperty( tx, name );
			tx.Commit();
		}
		return result;
	}

	/// <summary>
	/// Empty values become null, so a property set to null, which InternalSetGlobalProperty stores
	/// as empty, reads back as null.
	/// </summary>
	public string GetGlobalProperty( DatabaseTransaction tx, string name )
	{
		if( tx == null )
		{
			throw new ArgumentNullException( "tx" );
		}
		using( FbCommand command = this.CreateCommand( tx ) )
		{
			command.CommandText = "SELECT \"VALUE\" FROM GlobalProperty WHERE GlobalPropertyID = @GlobalPropertyID";
			command.Parameters.AddWithValue( "@GlobalPropertyID", name );

			string result = command.ExecuteScalar() as string;
			if( string.IsNullOrEmpty( result ) )
			{
				return null;
			}
			return result;
		}
	}

	/// <summary>
	/// Uses its own write transaction and commits it while still holding the lock.
	/// </summary>
	public void SetGlobalProperty( string name, string value )
	{
		lock( this.SetGlobalPropertyLock )
		{
			using( DatabaseTransaction tx = this.CreateTransaction( true ) )
			{
				InternalSetGlobalProperty( tx, name, value );
				tx.Commit();
				return;
			}
		}
	}

	/// <summary>
	/// Uses the caller's transaction; committing it stays the caller's job.
	/// </summary>
	public void SetGlobalProperty( DatabaseTransaction tx, string name, string value )
	{
		if( tx == null )
		{
			throw new ArgumentNullException( "tx" );
		}
		lock( this.SetGlobalPropertyLock )
		{
			InternalSetGlobalProperty( tx, name, value );
		}
	}

	/// <summary>
	/// Tries an update and inserts only when no row matched; null is stored as an empty string.
	/// </summary>
	private void InternalSetGlobalProperty( DatabaseTransaction tx, string name, string value )
	{
		if( tx == null )
		{
			throw new ArgumentNullException( "tx" );
		}
		using( FbCommand command = this.CreateCommand( tx ) )
		{
			command.CommandText = "UPDATE GlobalProperty SET \"VALUE\" = @Value WHERE GlobalPropertyID = @GlobalPropertyID";
			command.Parameters.AddWithValue( "@GlobalPropertyID", name );
			command.Parameters.AddWithValue( "@Value", value ?? string.Empty );

			if( command.ExecuteNonQuery() == 0 )
			{
				command.CommandText = "INSERT INTO GlobalProperty (GlobalPropertyID, \"VALUE\") VALUES (@GlobalPropertyID, @Value)";
				command.ExecuteNonQuery();
			}
		}
	}

	/// <summary>
	/// Write transactions get a fresh unpooled connection that Commit commits and Dispose closes;
	/// read transactions come from the pool, where Commit does nothing and Dispose may keep them
	/// for reuse.
	/// </summary>
	public DatabaseTransaction CreateTransaction( bool write )
	{
		if( write )
		{
			var connection = new FbConnection( this.ConnectionString );
			connection.Open();
			// we do not want any pooling for write transactions
			return new FirebirdTransaction( connection, this.performanceCounter, write, pool: null );
		}
		else
		{
			return this.readOnlyTransactionPool.Get();
		}
	}

	/// <summary>
	/// Creates a Command for a given Transaction.
	/// </summary>
	/// <param name="tx"></param>
	/// <returns></returns>
	public FbCommand CreateCommand( DatabaseTransaction tx )
	{
		// Only FirebirdTransaction is accepted; any other DatabaseTransaction throws
		// InvalidCastException.
		return ( ( FirebirdTransaction )tx ).CreateCommand();
	}

	/// <summary>
	/// Takes the next value of the sequence named TABLE_COLUMN_GEN in upper case, e.g. ("Mail",
	/// "Id") reads MAIL_ID_GEN; both names are inserted into the SQL text as they are.
	/// </summary>
	public long CreateID( DatabaseTransaction tx, string table, string column )
	{
		using( FbCommand command = this.CreateCommand( tx ) )
		{
			command.CommandText = string.Format( "SELECT NEXT VALUE FOR {0}_{1}_GEN FROM RDB$DATABASE", table.ToUpperInvariant(), column.ToUpperInvariant() );
			return (long)command.ExecuteScalar();
		}
	}

	/// <summary>
	/// Probes the version before closing, because the probe opens a connection that Close then
	/// clears, and backs up with the gbak of that version.
	/// </summary>
	private static void BackupGBAK( string fromPath, string toPath, ProgressCallback2 callback )
	{
		// Close the file connection to Firebird when doing the backup (because there's shutdown required etc.) ...
		var version = GetFirebirdVersionFromPath( fromPath );
		Close( fromPath );

		var gbakPath = GetGbakPath( version );
		var arguments = "-v -t \"" + GetGbakDatabasePath( fromPath ) + "\" \"" + toPath + "\""; // -v = verbose output, -t = non transactional dump
		RunGBAK( gbakPath, arguments, callback );
	}

	/// <summary>
	/// Restores with the gbak of the latest version into a 4096-byte page database, so restoring
	/// also moves the file to that version.
	/// </summary>
	private static void RestoreGBAK( string fromPath, string toPath, ProgressCallback2 callback )
	{
		if( File.Exists( toPath ) )
		{
			// when overwriting the MSA.FDB, close the file explicitly
			Close( toPath );
		}

		var gbakPath = GetGbakPath( FirebirdEmbeddedDatabase.LatestFirebirdVersion );
		var arguments = "-v -c -p 4096 \"" + fromPath + "\" \"" + GetGbakDatabasePath( toPath ) + "\""; // -v = verbose output, -c = overwrite existing database
		RunGBAK( gbakPath, arguments, callback );
	}

	// without the program's own Firebird: this machine's gbak, reaching the database files through the Firebird server
	private static string GetGbakPath( int version )
	{
		// In server mode the bare name is resolved from the search path; otherwise gbak.exe comes
		// from the version's engine directory.
		return FirebirdServer != null ? "gbak" : Path.Combine( GetFirebirdBasePath( version ), "gbak.exe" );
	}

	private static string GetGbakDatabasePath( string fullPath )
	{
		// In server mode gbak reaches the file through the server, e.g.
		// "localhost:C:\Store\msa.fdb".
		return FirebirdServer != null ? FirebirdServer + ":" + fullPath : fullPath;
	}

	/// <summary>
	/// Starts gbak with the credentials prepended, forwards each output line to the log and
	/// callback, and throws when the exit code is not 0.
	/// </summary>
	private static void RunGBAK( string gbakPath, string arguments, ProgressCallback2 callback )
	{
		Process gbak = Process.Start( new ProcessStartInfo( gbakPath, "-user SYSDBA -password masterkey " + arguments )
		{
			WorkingDirectory = MSEnv.AppDir, // necessary not to run with elevated privileges (e.g. in System32 folder)
			CreateNoWindow = true,
			RedirectStandardOutput = true,
			UseShellExecute = false
		} );

		// Standard output is read to its end before WaitForExit, so gbak never blocks on a full
		// output pipe; standard error is not redirected.
		string s = gbak.StandardOutput.ReadLine();
		while( s != null )
		{
			Logger.Info( s );
			if( callback != null )
			{
				callback( s );
			}
			s = gbak.StandardOutput.ReadLine();
		}

		gbak.WaitForExit();
		int exitCode = gbak.ExitCode;
		gbak.Close();

		if( exitCode != 0 )
		{
			throw new Exception( string.Format( "GBAK exited with code {0}.", exitCode ) );
		}
	}

	/// <summary>
	/// Rebuilds the file through a backup and restore with encryption, then reprobes the version
	/// and replaces the read-only pool when it changed, since its connection string depends on the
	/// version.
	/// </summary>
	public void Compact( ProgressCallback2 callback )
	{
		var versionBefore = this.FirebirdDBVersion;

		BackupRestore( this.fullPath, encrypt: true, callback: callback );

		this.FirebirdDBVersion = GetFirebirdVersionFromPath( this.fullPath );

		if( versionBefore != this.FirebirdDBVersion )
		{
			RecreateTransactionPool();
		}
	}

	/// <summary>
	/// Pooled read transactions live at most 5000 ms from creation before Release or CleanUp stops
	/// reusing them.
	/// </summary>
	private void RecreateTransactionPool()
	{
		if( readOnlyTransactionPool != null )
		{
			DisposeHelper.DisposeAndNull( ref readOnlyTransactionPool );
		}
		readOnlyTransactionPool = new TransactionPool( this, 5000 );
	}

	/// <summary>
	/// Rebuilds a database through gbak with three sibling files: for msa.fdb it backs up to
	/// msa.fdb.temp1, restores into msa.fdb.temp2, moves the original to msa.fdb.temp3 and renames
	/// temp2 to msa.fdb. Stale temp files are deleted first, and on failure the original is moved
	/// back.
	/// </summary>
	public static void BackupRestore( string fullPath, bool encrypt, ProgressCallback2 callback = null )
	{
		if( !File.Exists( fullPath ) )
		{
			throw new Exception( "File not found: " + fullPath );
		}

		// The file must be free before gbak can work on it, so all pools for it are cleared first.
		Close( fullPath );

		// since backup cannot be done on the same file, we need 3 files to be able to do the file-swap

		// NOTE: This has an impact on the disk space we need, make sure there's enough room, otherwise the gbak tool will fail and so should this process

		string oldFullpathKeyFile = KeyManager.KeyFileNameFromDatabaseFilename( fullPath );

		string backupFullpath = fullPath + ".temp1";
		FileOperations.DeleteFile( backupFullpath );
		string newFullpath = fullPath + ".temp2";
		FileOperations.DeleteFile( newFullpath );
		string newFullpathKeyFile = KeyManager.KeyFileNameFromDatabaseFilename( newFullpath );
		FileOperations.DeleteFile( newFullpathKeyFile );
		string oldBackupFullpath = fullPath + ".temp3";
		FileOperations.DeleteFile( oldBackupFullpath );

		try
		{
			BackupGBAK( fullPath, backupFullpath, callback ); // get old fb compatibility by using the installed version of gbak.exe
			if( !File.Exists( backupFullpath ) )
			{
				throw new Exception( "File not found after backup: " + backupFullpath );
			}

			try
			{
				RestoreGBAK( backupFullpath, newFullpath, callback ); // restore using the most current version of gbak
				if( !File.Exists( newFullpath ) )
				{
					throw new Exception( "File not found after restore: " + newFullpath );
				}

				// The original is moved aside before the new file takes its name; if anything
				// fails from here on, the outer finally moves it back.
				FileOperations.RenameFile( fullPath, oldBackupFullpath );

				if( encrypt )
				{
					if( File.Exists( oldFullpathKeyFile ) )
					{
						File.Copy( oldFullpathKeyFile, newFullpathKeyFile );
					}
					// the DbCrypt plugin ships with the program's own Firebird; a system Firebird has none
					if( File.Exists( Firebird4ClientLibraryPath ) )
					{
						EnableEncryption( newFullpath, callback );
					}
				}
				// Once this rename succeeds the new file owns the original name and the
				// moved-aside original is deleted below.
				FileOperations.RenameFile( newFullpath, fullPath );
			}
			finally
			{
				// Removes the restored file and its key file copy if they were not renamed into
				// place.
				FileOperations.DeleteFile( newFullpath );
				FileOperations.DeleteFile( newFullpathKeyFile );
			}
		}
		finally
		{
			FileOperations.DeleteFile( backupFullpath );
			// The original name is missing only if the original was moved aside and the new file
			// did not replace it, so the moved-aside copy is restored.
			if( !File.Exists( fullPath ) )
			{
				FileOperations.RenameFile( oldBackupFullpath, fullPath );
			}
			else
			{
				FileOperations.DeleteFile( oldBackupFullpath );
			}
		}
	}
	/// <summary>
	/// Turns on encryption with the DbCrypt plugin, then polls once a second on a fresh connection
	/// until the encrypted page count equals the total or reads 0, reporting progress; a new
	/// transaction per poll gets current monitoring values.
	/// </summary>
	private static void EnableEncryption( string fullpath, ProgressCallback2 callback )
	{
		var cs = CreateConnectionString( fullpath, LatestFirebirdVersion, true );

		using( var conn = new FbConnection( cs ) )
		{
			conn.Open();
			using( var tx = new FirebirdTransaction( conn, null, write: true ) )
			{
				using( var cmd = tx.CreateCommand() )
				{
					cmd.CommandText = "ALTER DATABASE encrypt WITH DbCrypt";
					cmd.ExecuteNonQuery();
				}
				tx.Commit();
			}
		}

		// Placeholder values, overwritten by the first poll before the loop condition is tested.
		long allPages = 1;
		long encryptedPages = 0;
		do
		{
			using( var conn = new FbConnection( cs ) )
			{
				conn.Open();
				using( var tx = new FirebirdTransaction( conn, null, write: false ) )
				{
					using( var cmd = tx.CreateCommand() )
					{
						cmd.CommandText = @"select MON$PAGES, MON$CRYPT_PAGE from MON$DATABASE";

						using( var r = cmd.ExecuteReader() )
						{
							if( !r.Read() )
							{
								throw new Exception( "Invalid  MON$DATABASE state." );
							}

							allPages = Convert.ToInt64( r[0] );
							encryptedPages = Convert.ToInt64( r[1] );
						}
						if( encryptedPages != 0 )
						{
							// With 1000 pages and 400 encrypted the message reads "600 pages of
							// 1000 pages to go".
							string message = $"Encrypting database. {allPages - encryptedPages} pages of {allPages} pages to go.";
							Logger.Info( message );
							if( callback != null )
							{
								callback( message );
							}
						}

						Thread.Sleep( 1000 );
					}
					tx.Commit();
				}
			}
		}
		while( allPages != encryptedPages && encryptedPages != 0 );
		string finished = "Finished encrypting database.";
		Logger.Info( finished );
		if( callback != null )
		{
			callback( finished );
		}
		// Clears the client's pool for this string so no pooled connection keeps the file open
		// after encryption.
		FbConnection.ClearPool( cs );
	}

	/// <summary>
	/// Splits ids into comma-joined strings of at most 1000 ids each: 2500 ids give chunks of 1000,
	/// 1000 and 500, and an empty list gives an empty result.
	/// </summary>
	public static List<string> CreateCommaLists( List<long> folderIDs )
	{
		var result = new List<string>();
		var builder = new StringBuilder();
		int commaCount = 0;

		for( int c = folderIDs.Count, i = 0; i < c; i++ )
		{
			// The last id always flushes the builder, so a final partial chunk is never lost.
			bool last = ( i == c - 1 );
			if( commaCount != 0 )
			{
				builder.Append( ',' );
			}
			builder.Append( folderIDs[i] );
			commaCount++;

			if( last || commaCount >= 1000 )
			{
				result.Add( builder.ToString() );
				builder.Length = 0;
				commaCount = 0;
			}
		}
		return result;
	}

	/// <summary>
	/// Runs the statistics service for header pages only on a non-pooled connection and collects
	/// its tab-separated output lines into the properties wrapped by DatabaseHeaderInfo.
	/// </summary>
	public DatabaseHeaderInfo GetStatistics()
	{
		ServiceOutputParser container = new ServiceOutputParser();
		FbStatistical statisticalService = new FbStatistical( null );
		statisticalService.ConnectionString = CreateConnectionString( this.fullPath, this.FirebirdDBVersion, pooling: false );
		statisticalService.Options = FbStatisticalFlags.HeaderPages;
		container.properties = new RecoveryProperties();
		container.stop = false;
		statisticalService.ServiceOutput += new EventHandler<ServiceOutputEventArgs>( container.OnServiceOutput );
		statisticalService.Execute();

		return new DatabaseHeaderInfo( container.properties );
	}

	/// <summary>
	/// Returns 0 when the file no longer exists.
	/// </summary>
	public long DatabaseSize
	{
		get
		{
			if( File.Exists( this.fullPath ) )
			{
				FileInfo info = new FileInfo( fullPath );
				return info.Length;
			}
			return 0;
		}
	}

	/// <summary>
	/// Each instance name has a max length and can be cutt off when we have an SPE environment.
	/// How long the cut off is depends on the db path length. Typically that means that the end
	/// of the instance name is cut off (working/Machine-MSA-1.fdb), but if this is really long
	/// then other parts get cut off aswell (.../Machine-M/ge-M-1.fdb).
	/// 
	/// The file name itself is always intact and will always be unique enough to identify the
	/// connections. 
	/// </summary>
	private static string BuildPerformanceCounterInstanceName( string databasePath )
	{
		// The prefix is the instance id plus a dot, or empty without one, and it takes part of the
		// name length budget.
		string prefix = ProductInfo.SPEInstanceID != null ? ProductInfo.SPEInstanceID + "." : "";
		int maxPathLength = PerformanceCounterConfig.MaximumInstanceNameLength - prefix.Length;

		if( databasePath.Length > maxPathLength )
		{
			// Only the path is shortened: with a limit of 128 and prefix "A." the path may use 126
			// characters.
			databasePath = PathHelper.ShortenPath( databasePath, maxPathLength );
		}

		return prefix + databasePath;
	}

	/// <summary>
	/// Returns null for the Home edition or when the counter cannot be created, so callers must
	/// accept a null collection.
	/// </summary>
	private static ICollection<object> CreateActiveConnectionsList( string databasePath )
	{
		if( ProductInfo.ProductType == RalviRio.Common.Types.ProductType.Home )
		{
			// performance counters are not available in RalviRio Home so there's no need to trace active connections.
			return null;
		}

		try
		{
			return new ActiveConnectionCounter<object>( PerformanceCounterConfig.FirebirdConnectionsCategory, "Active Connections", "", BuildPerformanceCounterInstanceName( databasePath ) );
		}
		catch( Exception ex )
		{
			Logger.Exception( "Failed to create performance counter \"" + PerformanceCounterConfig.FirebirdConnectionsCategory + "." + databasePath + "\".", ex );
			return null;
		}
	}

	/// <summary>
	/// Reactivates each inactive index in its own write transaction, reporting through the
	/// callback; the first failure stops the remaining indexes and is only logged and reported, not
	/// thrown.
	/// </summary>
	public void RepairDisabledIndexes( ProgressCallback2 callback )
	{
		if( callback != null )
		{
			callback( "Checking indexes of database '" + this.FullPath + "' ..." );
		}
		var inactiveIndexes = this.GetDisabledIndexes();
		if( inactiveIndexes.Count == 0 )
		{
			if( callback != null )
			{
				callback( "No disabled indexes in database '" + this.FullPath + "' found. Skip repairing." );
			}
			return;
		}

		// note: we cannot update the database with q Connection that is currently used.
		if( callback != null )
		{
			callback( "Reactivating disabled indexes for database " + this.FullPath );
		}
		try
		{
			foreach( var inactive in inactiveIndexes )
			{
				if( callback != null )
				{
					callback( "Index " + inactive.Item2 + " for table " + inactive.Item1 + " needs to be re-enabled ... " );
				}
				using( DatabaseTransaction tx = this.CreateTransaction( true ) )
				{
					using( var command = this.CreateCommand( tx ) )
					{
						command.CommandText = "ALTER INDEX " + inactive.Item2 + " ACTIVE";
						command.ExecuteNonQuery();
					}
					tx.Commit();
					if( callback != null )
					{
						callback( "Index " + inactive.Item2 + " for table " + inactive.Item1 + " has been enabled." );
					}
				}
			}
		}
		catch( Exception ex )
		{
			Logger.ExceptionInContext( "FirebirdEmbeddedDatabase", ex, "RepairDisabledIndexes", 1091 );
			if( callback != null )
			{
				callback( "Failed to reactivate disabled index for database '" + this.FullPath + "'. Error message: " + ex.Message );
			}
		}
	}

	/// <summary>
	/// Returns true when no index is inactive; otherwise sends a report listing each inactive index
	/// to the callback and the warning log and returns false.
	/// </summary>
	public bool HealthCheck( ProgressCallback2 callback )
	{
		if( callback != null )
		{
			callback( "Checking indexes of database '" + this.FullPath + "' ..." );
		}
		var inactiveIndexes = this.GetDisabledIndexes();
		if( inactiveIndexes.Count == 0 )
		{
			if( callback != null )
			{
				callback( "No disabled indexes in database '" + this.FullPath + "' found. OK." );
			}

			return true;
		}
		else
		{
			string report = "List of inactive indexes of database '" + this.FullPath + "': " + "\r\n" + string.Join( "\r\n\t",
				inactiveIndexes.Select( x => ( $"Index {x.Item2} of table {x.Item1} is inactive." ) ) );
			if( callback != null )
			{
				callback( report );
			}
			Logger.Warn( report );
			return false;
		}
	}

	/// <summary>
	/// Lists inactive user indexes as (table, index) pairs, excluding system relations; names are
	/// trimmed because the system tables return them padded with blanks.
	/// </summary>
	private List<Tuple<string, string>> GetDisabledIndexes()
	{
		var result = new List<Tuple<string, string>>();
		using( DatabaseTransaction tx = this.CreateTransaction( false ) )
		{
			using( var command = this.CreateCommand( tx ) )
			{
				command.CommandText = " SELECT r.RDB$RELATION_NAME, r.RDB$INDEX_NAME" + "\r\n" +
									 /* usual select clause */ "     FROM RDB$INDICES r" + "\r\n" +
									 /* exclude sql spec ind */ "    WHERE r.RDB$RELATION_NAME NOT LIKE 'RDB$%'" + "\r\n" +
									 /*index is inactive     */ "      AND r.RDB$INDEX_INACTIVE = 1" + "\r\n" +
									 /* order by index name   */ "    ORDER BY r.RDB$INDEX_NAME desc";
				using( var reader = command.ExecuteReader() )
				{
					while( reader.Read() )
					{
						result.Add( Tuple.Create( reader.GetString( 0 ).Trim(), reader.GetString( 1 ).Trim() ) );
					}
				}
			}

			tx.Commit();
		}
		return result;
	}

	/// <summary>
	/// Wraps one connection and one transaction begun on it; a pooled read transaction stays open
	/// across Commit calls so the pool can hand it out again.
	/// </summary>
	internal class FirebirdTransaction : DatabaseTransaction, IDisposable
	{
		private PerformanceCounters performanceCounter;
		private TransactionPool pool;
		private Stopwatch watch;
		private bool write;
		private FbConnection _connection;
		internal FbTransaction _transaction;

		/// <summary>
		/// UTC creation time, against which the pool measures maxLifeTime.
		/// </summary>
		internal DateTime Created { get; private set; }

		/// <summary>
		/// The stopwatch exists only when counters do, so this is read only through
		/// LogTransactionDuration, which runs only then.
		/// </summary>
		public long ElapsedRuntime => watch.ElapsedMilliseconds;

		public FirebirdTransaction( FbConnection connection, PerformanceCounters performanceCounter, bool write, TransactionPool pool = null )
		{
			this.Created = DateTime.UtcNow;
			this.pool = pool;
			if( performanceCounter != null )
			{
				this.watch = Stopwatch.StartNew();
			}
			this.performanceCounter = performanceCounter;
			this.write = write;
			this._connection = connection;

			var txOptions = new FbTransactionOptions();
			if( write )
			{
				txOptions.TransactionBehavior = FbTransactionBehavior.ReadCommitted | FbTransactionBehavior.Write;
			}
			else
			{
				txOptions.TransactionBehavior = FbTransactionBehavior.ReadCommitted | FbTransactionBehavior.Read;
			}
			// The transaction begins at construction with read-committed isolation, write access
			// or read-only as requested.
			this._transaction = _connection.BeginTransaction( txOptions );
		}

		IDbConnection DatabaseTransaction.Connection => _connection;

		public FbConnection Connection => _connection;

		IDbTransaction DatabaseTransaction.Transaction => _transaction;

		public FbTransaction Transaction => _transaction;

		DbCommand DatabaseTransaction.CreateCommand()
		{
			var cmd = _connection.CreateCommand();
			cmd.Transaction = _transaction;
			return cmd;
		}

		public FbCommand CreateCommand()
		{
			var cmd = _connection.CreateCommand();
			cmd.Transaction = _transaction;
			return cmd;
		}

		public DbParameter AddParameterWithValue( DbCommand command, string paramName, object value )
		{
			var fbCommand = command as FbCommand;
			if(!( command is FbCommand ))
			{
				throw new Exception("command object is not FbCommand.");
			}
			return fbCommand.Parameters.AddWithValue(paramName, value);
		}

		/// <summary>
		/// String and fixed-length string types are mapped with the given size; every other type
		/// falls back to AddWithValue, ignoring type and size.
		/// </summary>
		DbParameter DatabaseTransaction.AddParameterWithValue( DbCommand command, string paramName, object value, DbType type, int size )
		{
			var fbCommand = command as FbCommand;
			if( fbCommand == null )
			{
				throw new Exception( "command object is not SqlCommand." );
			}
			FbDbType fbType;
			switch( type )
			{
			case DbType.String:
				fbType = FbDbType.VarChar;
				break;
			case DbType.StringFixedLength:
				fbType = FbDbType.Char;
				break;
			default:
				return this.AddParameterWithValue( fbCommand, paramName, value );
			}

			var p = fbCommand.Parameters.Add(paramName, fbType, size);
			p.Value = value;
			return p;
		}

		/// <summary>
		/// A pooled read transaction is not committed here so it can be reused; its real commit
		/// happens when Dispose takes it out of use.
		/// </summary>
		public void Commit()
		{
			if (write || pool == null)
			{
				HardCommit();
			}
		}

		/// <summary>
		/// Usage statistics are read before the commit because their query needs the still-open
		/// transaction; the duration is logged afterwards.
		/// </summary>
		private void HardCommit()
		{
			if( performanceCounter != null )
			{
				performanceCounter.LogCurrentUsageStats(this);
			}

			_transaction.Commit();

			if( performanceCounter != null )
			{
				performanceCounter.LogTransactionDuration(this);
			}
		}

		/// <summary>
		/// Write and unpooled transactions are always disposed; a pooled one is disposed only when
		/// the pool declines to keep it, and then gets its deferred commit first.
		/// </summary>
		public void Dispose()
		{
			if( write || pool == null || pool.Release( this ) )
			{
				if( !write && pool != null )
				{
					HardCommit();
				}
				this.InnerDispose();
			}
		}

		/// <summary>
		/// The transaction is disposed before the connection it runs on.
		/// </summary>
		internal void InnerDispose()
		{
			DisposeHelper.DisposeAndNull( ref _transaction );
			DisposeHelper.DisposeAndNull( ref _connection );
		}
	}

	/// <summary>
	/// Creates the Firebird counter category and this database's counter instances, then adds I/O
	/// volumes in KB and transaction figures on each hard commit.
	/// </summary>
	public class PerformanceCounters : IDisposable
	{
		private PerformanceCounter pageReads;
		private PerformanceCounter cacheReads;
		private PerformanceCounter pageWrites;
		private PerformanceCounter cachedWrites;
		private PerformanceCounter reads;

		private PerformanceCounter writes;
		private PerformanceCounter transactions;
		private PerformanceCounter duration;
		private PerformanceCounter durationBase;
		private PerformanceCounter oldestTransaction;

		private PerformanceCounter activeTransaction;
		private PerformanceCounter nextTransaction;

		/// <summary>
		/// Cached on first use by GetPageSize; 0 means not read yet.
		/// </summary>
		private long pageSize; // bytes

		private bool disposed;

		internal PerformanceCounters( string instance )
		{
			var transactionCounterCreationData = new[]
			{
				new CounterCreationData( "oldest Transaction Counter"             , "oldest TransactionID"                , PerformanceCounterType.NumberOfItems64 ),
				new CounterCreationData( "oldest Active Transaction Counter"      , "oldest active TransactionID"         , PerformanceCounterType.NumberOfItems64 ),
				new CounterCreationData( "next Transaction Counter"               , "Next TransactionID used"             , PerformanceCounterType.NumberOfItems64 ),
				new CounterCreationData( "phys. reads KB/Sec"                     , "reads in KB from Harddisk per Second", PerformanceCounterType.RateOfCountsPerSecond64 ),
				new CounterCreationData( "cached reads KB/Sec"                    , "read in KB from the cache per second", PerformanceCounterType.RateOfCountsPerSecond64 ),
				new CounterCreationData( "phys. writes KB/Sec"                    , "KB written to Harddisk per Second"   , PerformanceCounterType.RateOfCountsPerSecond64 ),
				new CounterCreationData( "cached Writes KB/Sec"                   , "KB marked in the cache to be written to the Harddisk per second", PerformanceCounterType.RateOfCountsPerSecond64 ),
				new CounterCreationData( "read KB/Sec"                            , "KB read per Second"                  , PerformanceCounterType.RateOfCountsPerSecond64 ),
				new CounterCreationData( "writes KB/Sec"                          , "KB written per Second"               , PerformanceCounterType.RateOfCountsPerSecond64 ),
				new CounterCreationData( "Transactions/Sec"                       , "Transactions per Second"             , PerformanceCounterType.RateOfCountsPerSecond64 ),
				new CounterCreationData( "aver. duration of Transactions in ms"   , "average Transactionduration in Milliseconds", PerformanceCounterType.AverageCount64 ),
				new CounterCreationData( "aver. duration of Transactions in ms base", "average Transactionduration in Milliseconds", PerformanceCounterType.AverageBase ),
			};

			// The creation data names must match the counter names used below, since each counter
			// is looked up by name.
			PerformanceCounterConfig.InitializeCategory( PerformanceCounterConfig.FirebirdCategory, transactionCounterCreationData, instance );

			this.pageReads = PerformanceCounterConfig.InitializeCounter( PerformanceCounterConfig.FirebirdCategory, "phys. reads KB/Sec", instance );
			this.cacheReads = PerformanceCounterConfig.InitializeCounter( PerformanceCounterConfig.FirebirdCategory, "cached reads KB/Sec", instance );
			this.pageWrites = PerformanceCounterConfig.InitializeCounter( PerformanceCounterConfig.FirebirdCategory, "phys. writes KB/Sec", instance );
			this.cachedWrites = PerformanceCounterConfig.InitializeCounter( PerformanceCounterConfig.FirebirdCategory, "cached Writes KB/Sec", instance );
			this.reads = PerformanceCounterConfig.InitializeCounter( PerformanceCounterConfig.FirebirdCategory, "read KB/Sec", instance );

			this.writes = PerformanceCounterConfig.InitializeCounter( PerformanceCounterConfig.FirebirdCategory, "writes KB/Sec", instance );
			this.transactions = PerformanceCounterConfig.InitializeCounter( PerformanceCounterConfig.FirebirdCategory, "Transactions/Sec", instance );
			this.duration = PerformanceCounterConfig.InitializeCounter( PerformanceCounterConfig.FirebirdCategory, "aver. duration of Transactions in ms", instance );
			this.durationBase = PerformanceCounterConfig.InitializeCounter( PerformanceCounterConfig.FirebirdCategory, "aver. duration of Transactions in ms base", instance );
			this.oldestTransaction = PerformanceCounterConfig.InitializeCounter( PerformanceCounterConfig.FirebirdCategory, "oldest Transaction Counter" , instance );
			this.activeTransaction = PerformanceCounterConfig.InitializeCounter( PerformanceCounterConfig.FirebirdCategory, "oldest Active Transaction Counter", instance );
			this.nextTransaction = PerformanceCounterConfig.InitializeCounter( PerformanceCounterConfig.FirebirdCategory, "next Transaction Counter", instance );
		}

		internal void LogCurrentUsageStats( DatabaseTransaction handle )
		{
			// Page size in KB by integer division, e.g. 4096 bytes gives 4, so each page count
			// below becomes KB by multiplication.
			long pageSizeInK = GetPageSize( handle ) / 1024L;

			using( var command = handle.CreateCommand() )
			{
				// should retrieve the MON$ values of the current Transaction
				command.CommandText = @"
SELECT IO.MON$PAGE_READS, IO.MON$PAGE_WRITES, IO.MON$PAGE_FETCHES, IO.MON$PAGE_MARKS, D.MON$NEXT_TRANSACTION, D.MON$OLDEST_TRANSACTION, D.MON$OLDEST_ACTIVE
  FROM MON$TRANSACTIONS AS T
         JOIN MON$IO_STATS as IO ON (IO.MON$STAT_ID = T.MON$STAT_ID)
         JOIN MON$DATABASE as D on (1 = 1)
 WHERE T.MON$ATTACHMENT_ID = CURRENT_CONNECTION;
";
				// Every row of the current attachment's transactions adds its I/O to the rates and
				// overwrites the transaction numbers.
				using( var data = command.ExecuteReader() )
				{
					// currently there seems to be only one row per attachment
					while( data.Read() )
					{
						// values in KB
						long pageReads = Convert.ToInt64( data[0] ) * pageSizeInK;
						// Columns 0 to 3 are page reads, writes, fetches and marks; fetches feed
						// the cached reads and marks the cached writes.
						long pageWrites = Convert.ToInt64( data[1] ) * pageSizeInK;
						long cacheReads = Convert.ToInt64( data[2] ) * pageSizeInK;
						long cacheWrites = Convert.ToInt64( data[3] ) * pageSizeInK;

						this.pageReads.IncrementBy( pageReads ); // pages read from disk
						this.pageWrites.IncrementBy( pageWrites ); // pages written to disk
						this.cacheReads.IncrementBy( cacheReads ); // page lookups
						this.cachedWrites.IncrementBy( cacheWrites ); // pages marked as dirty

						// Totals combine physical and cached figures, e.g. 8 KB written and 12 KB
						// marked add 20 KB.
						this.writes.IncrementBy( pageWrites + cacheWrites ); // page writes in KB
						this.reads.IncrementBy( pageReads + cacheReads ); // page reads in KB

						// Columns 4 to 6 are next, oldest and oldest active transaction; they set
						// current values rather than adding.
						this.oldestTransaction.RawValue = Convert.ToInt64( data[5] );
						this.activeTransaction.RawValue = Convert.ToInt64( data[6] );
						this.nextTransaction.RawValue = Convert.ToInt64( data[4] );
					}
				}
			}
		}

		internal void LogTransactionDuration( DatabaseTransaction handle)
		{
			// The average counter divides the summed durations by the base count: transactions of
			// 10, 20 and 30 ms add 60 ms over 3 and show 20 ms.
			this.duration.IncrementBy( ( ( FirebirdTransaction ) handle ).ElapsedRuntime );
			this.durationBase.Increment();
			this.transactions.Increment();
		}

		/// <summary>
		/// Reads the page size once from the monitoring table; a failed read falls back to 4096
		/// bytes.
		/// </summary>
		private long GetPageSize( DatabaseTransaction handle )
		{
			if( this.pageSize <= 0L )
			{
				try
				{
					using( var command = handle.CreateCommand() )
					{
						command.CommandText = "SELECT a.MON$PAGE_SIZE FROM MON$DATABASE a";
						using( var data = command.ExecuteReader() )
						{
							data.Read();
							this.pageSize = Convert.ToInt64( data[0] );
						}
					}
				}
				catch( Exception )
				{
					this.pageSize = 4096L;
				}
			}
			return this.pageSize;
		}

		/// <summary>
		/// The finalizer only removes the counter instances; the counter objects are disposed only
		/// by an explicit Dispose.
		/// </summary>
		~PerformanceCounters()
		{
			this.Dispose( false );
		}

		public void Dispose()
		{
			this.Dispose( true );
			GC.SuppressFinalize( this );
		}

		/// <summary>
		/// Instances are removed in both paths and counter objects disposed only when disposing;
		/// the flag makes later calls do nothing, and failures are logged, not thrown.
		/// </summary>
		protected virtual void Dispose( bool disposing )
		{
			if( !this.disposed )
			{
				try
				{
					this.pageReads.RemoveInstance();
					this.cacheReads.RemoveInstance();
					this.pageWrites.RemoveInstance();
					this.cachedWrites.RemoveInstance();
					this.writes.RemoveInstance();
					this.reads.RemoveInstance();
					this.transactions.RemoveInstance();
					this.duration.RemoveInstance();
					this.durationBase.RemoveInstance();

					this.oldestTransaction.RemoveInstance();
					this.activeTransaction.RemoveInstance();
					this.nextTransaction.RemoveInstance();
				}
				catch( Exception ex )
				{
					Logger.Exception( "Exception while removing Firebird PerformanceCounter instances", ex );
				}
				if( disposing )
				{
					try
					{
						this.pageReads.Dispose();
						this.cacheReads.Dispose();
						this.pageWrites.Dispose();
						this.cachedWrites.Dispose();
						this.writes.Dispose();
						this.reads.Dispose();
						this.transactions.Dispose();
						this.duration.Dispose();
						this.durationBase.Dispose();

						this.oldestTransaction.Dispose();
						this.activeTransaction.Dispose();
						this.nextTransaction.Dispose();
					}
					catch( Exception ex )
					{
						Logger.Exception( "Exception while disposing Firebird PerformanceCounter instances", ex );
					}
				}
				this.disposed = true;
			}
		}
	}

	/// <summary>
	/// Keeps idle read transactions in a FIFO queue and handed-out ones in a list, all under one
	/// lock, and registers itself with the manager by its owner's connection string.
	/// </summary>
	internal class TransactionPool : IDisposable
	{
		private object syncObject = new object();
		private Queue<FirebirdTransaction> available = new Queue<FirebirdTransaction>();
		private List<FirebirdTransaction> inUse = new List<FirebirdTransaction>();

		internal FirebirdEmbeddedDatabase Owner { get; private set; }

		/// <summary>
		/// Lifetime in milliseconds measured from each transaction's creation, not from its last
		/// use.
		/// </summary>
		private int maxLifeTime { get; set;  }

		private bool disposed = false;

		internal TransactionPool( FirebirdEmbeddedDatabase owner, int maxLifeTime)
		{
			this.maxLifeTime = maxLifeTime;
			this.Owner = owner;

			TransactionPoolManager.Instance.Add( this );
		}

		/// <summary>
		/// Unregisters, then takes the idle transactions under the lock and commits and disposes
		/// them outside it; handed-out ones are disposed by their holders, whose Release then
		/// returns true.
		/// </summary>
		public void Dispose()
		{
			IEnumerable<FirebirdTransaction> disposeThese;
			TransactionPoolManager.Instance.Remove( this );
			lock( syncObject )
			{
				if( this.disposed )
				{
					return;
				}
				disposeThese = available.ToList();
				available.Clear();
				disposed = true;
				available = null;
				inUse = null;
			}
			InternalCommitAndDisposeTx( disposeThese );
		}

		/// <summary>
		/// Empties the pool but keeps it usable; clearing the in-use list makes transactions still
		/// handed out fail the lookup in Release, so they are disposed instead of requeued.
		/// </summary>
		internal void ClearPool()
		{
			IEnumerable<FirebirdTransaction> disposeThese;
			lock( syncObject )
			{
				if( this.disposed )
				{
					return;
				}
				disposeThese = available.ToList();
				available.Clear();
				inUse.Clear();
			}
			InternalCommitAndDisposeTx( disposeThese );
		}

		internal FirebirdTransaction Get()
		{
			lock( syncObject )
			{
				if( disposed )
				{
					throw new Exception("Transaction Pool is disposed");
				}

				// The oldest idle transaction is reused first; a new one is opened only when none
				// is idle.
				FirebirdTransaction ret = available.Any() ? available.Dequeue() : CreateNew();
				inUse.Add( ret );
				return ret;
			}
		}

		/// <summary>
		/// Returns true when the caller must dispose the transaction: with maxLifeTime 5000, one
		/// released 4.9 s after creation is requeued and false returned, one released after 5.1 s
		/// gets true.
		/// </summary>
		internal bool Release( FirebirdTransaction handle )
		{
			lock( syncObject )
			{
				if( disposed )
				{
					return true; // --> its disposed, the caller may dispose it
				}

				if( inUse.Remove( handle ) )
				{
					if( handle.Created.AddMilliseconds( maxLifeTime ) > DateTime.UtcNow )
					{
						available.Enqueue( handle );
						return false; // --> because its been cached, the caller should not be disposing it
					}
					else
					{
						return true; // --> its old enough to not be cached anymore, the caller may dispose it
					}
				}
				else
				{
					return true; // not our transaction --> return
				}
			}
		}

		/// <summary>
		/// Commit is a no-op for pooled read transactions; Dispose then finds them outside the
		/// in-use list, so they get their real commit and are closed.
		/// </summary>
		internal static void InternalCommitAndDisposeTx( IEnumerable<FirebirdTransaction> txs  )
		{
			if( txs != null && txs.Count() > 0 )
			{
				foreach( FirebirdTransaction tx in txs )
				{
					tx.Commit();
					tx.Dispose( );
				}
			}
		}

		/// <summary>
		/// Retires idle transactions older than maxLifeTime; the timer of the manager calls this
		/// every few seconds.
		/// </summary>
		internal void CleanUp()
		{
			IEnumerable<FirebirdTransaction> disposeThese;
			lock( syncObject )
			{
				if( this.disposed )
				{
					return;
				}

				DateTimeOffset now = DateTimeOffset.UtcNow;

				var toBeKept = available.Where( x => x.Created.AddMilliseconds( maxLifeTime ) > now ).ToArray();
				// Evaluated later, outside the lock, but over the old queue, which nothing changes
				// after the swap below.
				disposeThese = available.Except( toBeKept );
				available = new Queue<FirebirdTransaction>( toBeKept );
			}

			TransactionPool.InternalCommitAndDisposeTx( disposeThese );
		}

		/// <summary>
		/// Opens a new connection with the owner's connection string and counters and ties the read
		/// transaction to this pool.
		/// </summary>
		private FirebirdTransaction CreateNew()
		{
			var connection = new FbConnection( Owner.ConnectionString );
			connection.Open();
			return new FirebirdTransaction( connection, Owner.performanceCounter, false, this );
		}
	}

	/// <summary>
	/// Maps connection strings to their pools and runs CleanUp on all of them from a one-shot timer
	/// that is rearmed after each run, so runs never overlap.
	/// </summary>
	private class TransactionPoolManager
	{
		private Dictionary<string, List<TransactionPool>> poolPool = new Dictionary<string, List<TransactionPool>>();
		private System.Threading.Timer cleanupTimer;
		/// <summary>
		/// Delay in milliseconds between the end of one cleanup run and the next.
		/// </summary>
		private const int DefaultTimerDueTime = 5000;
		private object syncObject = new object();

		public TransactionPoolManager()
		{
			this.cleanupTimer = new System.Threading.Timer( CleanupTimerCallBack, null, DefaultTimerDueTime, Timeout.Infinite );
		}

		internal void Add( TransactionPool pool )
		{
			lock( syncObject )
			{
				List<TransactionPool> pools;
				// Several pools may share a string, e.g. two instances opened on the same file, so
				// each key holds a list.
				if( !this.poolPool.TryGetValue( pool.Owner.ConnectionString, out pools ) )
				{
					pools = new List<TransactionPool>();
					this.poolPool.Add( pool.Owner.ConnectionString, pools );
				}
				pools.Add( pool );
			}
		}

		internal void Remove( TransactionPool pool )
		{
			lock( syncObject )
			{
				List<TransactionPool> pools;
				if( this.poolPool.TryGetValue( pool.Owner.ConnectionString, out pools ) )
				{
					pools.Remove( pool );
					if( pools.Count == 0 )
					{
						this.poolPool.Remove( pool.Owner.ConnectionString );
					}
				}
			}
		}

		private void CleanupTimerCallBack( object state )
		{
			try
			{
				this.CleanUpPools();
				return;
			}
			catch( Exception exception1 )
			{
				Logger.Exception( "FirebirdTransactionPoolManager:CleanupTimerCallBack", exception1 );
				return;
			}
			finally
			{
				// Rearmed in finally so a failing cleanup does not stop later runs.
				this.cleanupTimer.Change( DefaultTimerDueTime, Timeout.Infinite );
			}
		}

		/// <summary>
		/// Copies the pool list under the lock and cleans outside it, so slow commits don't block
		/// Add and Remove; a failure in one pool is logged and the rest continue.
		/// </summary>
		internal void CleanUpPools()
		{
			List<TransactionPool> pools;
			lock( this.syncObject )
			{
				pools = this.poolPool.Values.SelectMany( x => x ).ToList();
			}
			foreach( TransactionPool mpool in pools )
			{
				try
				{
					mpool.CleanUp();
				}
				catch( Exception ex )
				{
					Logger.Exception( "FirebirdTransactionPoolManager:CleanUpPools", ex );
				}
			}
		}

		internal void ClearAllPools()
		{
			lock( this.syncObject )
			{
				foreach( var ftpm in this.poolPool.Values.SelectMany( x => x ).ToList() )
				{
					ftpm.ClearPool();
				}
			}
		}

		/// <summary>
		/// An unknown connection string finds no pools and does nothing.
		/// </summary>
		internal void ClearPool( string connectionString )
		{
			lock( this.syncObject )
			{
				List<TransactionPool> pools;
				if( this.poolPool.TryGetValue( connectionString, out pools ) )
				{
					foreach( var p in pools )
					{
						p.ClearPool();
					}
				}
			}
		}

		/// <summary>
		/// Created on first use of the manager, which also starts the cleanup timer.
		/// </summary>
		internal static readonly TransactionPoolManager Instance = new TransactionPoolManager();
	}

	/// <summary>
	/// Collects service output lines of the form key, tab, value into the given properties until
	/// the "*END*" line.
	/// </summary>
	private sealed class ServiceOutputParser
	{
		/// <summary>
		/// Set once "*END*" arrives; all later lines are ignored.
		/// </summary>
		public bool stop;
		public RecoveryProperties properties;

		internal void OnServiceOutput( object sender, ServiceOutputEventArgs e )
		{
			if( stop )
			{
				return;
			}

			// Lines that normalize to null or empty are skipped.
			string line = StringNormalizer.Normalize( e.Message );
			if( string.IsNullOrEmpty( line ) )
			{
				return;
			}

			if( line == "*END*" )
			{
				stop = true;
				return;
			}

			// The line is split at its first tab, e.g. "A\tB" stores B under A; lines without a
			// tab are ignored.
			int tabIndex = line.IndexOf( '\t' );
			if( tabIndex != -1 )
			{
				string key = StringNormalizer.Normalize( line.Substring( 0, tabIndex ) );
				string value = StringNormalizer.Normalize( line.Substring( tabIndex + 1 ) );
				if( key != null && value != null )
				{
					properties[key] = value;
				}
			}
		}
	}
}
