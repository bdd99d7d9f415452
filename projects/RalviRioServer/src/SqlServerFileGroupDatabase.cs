/*
 * Connects to a SQL Server database described by a FileGroupProperties object, sets up its schema
 * from embedded SQL scripts, and runs queries through connections opened per call. Static helpers
 * check the properties, build connection strings and probe the master database.
 * CreateFileGroupDatabase chains these helpers before it returns an instance. Instance members
 * open a new connection for each transaction or property access, and CreateCommand binds commands
 * to that transaction. A GlobalProperty key/value table also holds the schema version, which
 * RequireDatabaseVersion reads and advances by running upgrade scripts in a loop.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;
using RalviRio.Common.Interfaces;
using RalviRio.FileGroups.SqlServer;

public sealed class SqlServerFileGroupDatabase : IDisposable
{
	/// <summary>
	/// Connection settings that each instance call rebuilds its connection string from; assigned
	/// once in the constructor.
	/// </summary>
	private FileGroupProperties _properties;

	public SqlServerFileGroupDatabase(FileGroupProperties properties)
	{
		_properties = properties;
		// Throws ArgumentException when any required field is empty, so a constructed instance has
		// at least passed this check.
		VerifyProperties(properties);
	}

	/// <summary>
	/// Server, database, user and password must all be non-empty; there is no fallback to
	/// integrated security. GetConnectionString repeats this check on every build.
	/// </summary>
	private static void VerifyProperties(FileGroupProperties properties)
	{
		if (String.IsNullOrEmpty(properties.ServerName) ||
			String.IsNullOrEmpty(properties.DatabaseName) ||
			String.IsNullOrEmpty(properties.UserName) ||
			String.IsNullOrEmpty(properties.Password))
		{
			throw new ArgumentException(SR.IncompleteFileGroupProperties);
		}
	}

	private static string GetConnectionString(FileGroupProperties properties)
	{
		return GetConnectionString(properties, string.Empty);
	}

	/// <summary>
	/// An empty or null alternativeDatabaseName selects properties.DatabaseName as the catalog; any
	/// other value replaces it, which is how the master connection is made.
	/// </summary>
	private static string GetConnectionString(FileGroupProperties properties, string alternativeDatabaseName)
	{
		VerifyProperties(properties);
		var csBuilder = new SqlConnectionStringBuilder();

		// Port 0 is passed as the default, so a parsed port of 0 means the server name carried
		// none.
		var endPoint = ServerAddress.Parse(properties.ServerName, 0, ServerAddress.AddressFormat.Legacy);

		if (endPoint.Port == 0)
		{
			csBuilder.DataSource = endPoint.Host;
		}
		else
		{
			// SQL Server expects "host,port" in Data Source; for example host sql01 with port 1433
			// gives "sql01,1433".
			csBuilder.DataSource = endPoint.Host + "," + endPoint.Port;
		}

		if (string.IsNullOrEmpty(alternativeDatabaseName))
		{
			csBuilder.InitialCatalog = properties.DatabaseName;
		}
		else
		{
			csBuilder.InitialCatalog = alternativeDatabaseName;
		}
		csBuilder.UserID = properties.UserName;
		csBuilder.Password = properties.Password;

		return csBuilder.ToString();
	}
 
	internal static SqlConnection GetConnectionToMasterDatabase(FileGroupProperties properties)
	{
		return new SqlConnection(GetConnectionString(properties, "Master"));
	}

	private static SqlConnection GetConnection(FileGroupProperties properties)
	{
		return new SqlConnection(GetConnectionString(properties));
	}

	/// <summary>
	/// The caller owns the returned open connection and must dispose it.
	/// </summary>
	public SqlConnection GetOpenConnection()
	{
		var conn = GetConnection(_properties);
		conn.Open();
		return conn;
	}

	/// <summary>
	/// The order matters: the master connection fails fast on a bad server or bad credentials, and
	/// then the database must already exist and must contain none of the marker tables. Only after
	/// these checks is the schema script run, so a database that already has any of those tables is
	/// never altered.
	/// </summary>
	public static SqlServerFileGroupDatabase CreateFileGroupDatabase(FileGroupProperties properties)
	{
		VerifyProperties(properties);
		TryConnectToServer(properties);
		var exists = IsExistingDatabase(properties);
		if (exists)
		{
			var isPossibleFGDatabase = IsPossibleFileGroupDatabase(properties);
			if (isPossibleFGDatabase)
			{
				string msg = SR.DatabaseContainsRalvirioTables(properties.DatabaseName);
				throw new ServerException(msg);
			}
			CreateSchema(properties);
		}
		else
		{
			string msg = SR.DatabaseDoesNotExistOnThisServer(properties.DatabaseName);
			throw new ServerException(msg);
		}

		return new SqlServerFileGroupDatabase(properties);
	}

	/// <summary>
	/// Reads two embedded SQL scripts and executes them in order on a single open connection, first
	/// the main schema script and then the StringListToBigIntTable function script. Each script is
	/// sent as one command text.
	/// </summary>
	private static void CreateSchema(FileGroupProperties properties)
	{

		var sqlScript = string.Empty;

		using (var sqlScriptStream = typeof(SqlServerFileGroupDatabase).Assembly.GetManifestResourceStream("RalviRio.FileGroups.SqlServer.SQL.SqlServerRalviRioFileGroup.sql"))
		using (var rdr = new StreamReader(sqlScriptStream, System.Text.Encoding.Default))
		{
			sqlScript = rdr.ReadToEnd();
		}

		var coverFunctionStringListToBigIntTable = string.Empty;

		using (var sqlScriptStream = typeof(SqlServerFileGroupDatabase).Assembly.GetManifestResourceStream("RalviRio.FileGroups.SqlServer.SQL.SqlServerRalviRioFn_StringListToBigIntTable.sql"))
		using (var rdr = new StreamReader(sqlScriptStream, System.Text.Encoding.Default))
		{
			coverFunctionStringListToBigIntTable = rdr.ReadToEnd();
		}

		using (var conn = GetConnection(properties))
		{
			conn.Open();
			using (var scriptCommand = new SqlCommand(sqlScript, conn))
			{
				scriptCommand.ExecuteNonQuery();
			}

			using (var coverFunctionStringListToBigIntTableCommand = new SqlCommand(coverFunctionStringListToBigIntTable, conn))
			{
				coverFunctionStringListToBigIntTableCommand.ExecuteNonQuery();
			}
		}
	}

	#region Properties
	/// <summary>
	/// sys.master_files reports size in 8 KB pages, so the sum is multiplied by 8*1024 to get
	/// bytes; 1280 pages give 10,485,760 bytes. A NULL sum, when no files match the name, leaves
	/// the result at 0.
	/// </summary>
	public long DatabaseSize
	{
		get
		{
			long result = 0;
			using (var tx = CreateTransaction())
			{
				using (var cmd = CreateCommand(tx))
				{
					cmd.CommandText = "SELECT CAST(SUM(size) as BigInt)*8*1024 FROM sys.master_files WHERE database_id = DB_ID(@DBName)";
					cmd.Parameters.AddWithValue("@DBName", _properties.DatabaseName);
					object sizeObj = cmd.ExecuteScalar();
					if (sizeObj != null && sizeObj != DBNull.Value)
					{
						result = Convert.ToInt64(sizeObj);
					}
				}
				tx.Commit();
			}
			return result;
		}
	}
	#endregion

	/// <summary>
	/// Opens a fresh connection for each transaction and hands it to the SqlTransactionScope; the
	/// callers in this class dispose the scope with using.
	/// </summary>
	public DatabaseTransaction CreateTransaction()
	{
		var conn = GetConnection(_properties);
		conn.Open();
		return new SqlTransactionScope(conn);
	}

	/// <summary>
	/// Only a SqlTransactionScope is accepted, because the command must run on that scope's
	/// connection and be enlisted in its transaction; any other DatabaseTransaction type throws.
	/// </summary>
	public SqlCommand CreateCommand(DatabaseTransaction tx)
	{
		var clientTx = tx as SqlTransactionScope;
		if (clientTx != null)
		{
			var cmd = clientTx.Connection.CreateCommand();
			cmd.Transaction = clientTx.Transaction;
			return cmd;
		}
		else
		{
			throw new Exception(string.Format("Invalid TransactionHandle Type! Should be '{0}' but is '{1}'.", typeof(SqlTransactionScope).Name, tx.GetType().Name));
		}
	}

	/// <summary>
	/// A missing row makes ExecuteScalar return null, and a stored empty string is also mapped to
	/// null, so callers cannot tell the two apart. The transaction is committed before the value is
	/// inspected.
	/// </summary>
	public string GetGlobalProperty(string name)
	{
		using (var tx = CreateTransaction())
		{
			using (var cmd = CreateCommand(tx))
			{
				cmd.CommandText = "SELECT VALUE FROM GlobalProperty WHERE GlobalPropertyID = @GlobalPropertyID";
				cmd.Parameters.AddWithValue("@GlobalPropertyID", name);
				Object value = (string)cmd.ExecuteScalar();
				tx.Commit();
				if ((value is string) && ((string)value != string.Empty))
				{
					return (string)value;
				}
				else
				{
					return null;
				}
			}
		}
	}

	/// <summary>
	/// Serializes SetGlobalProperty within this instance only; other instances or processes writing
	/// the same table are not covered.
	/// </summary>
	private readonly object SetGlobalPropertyLock = new object();

	/// <summary>
	/// Works as an upsert: the UPDATE runs first, and when it affects no rows the same command,
	/// with the same parameters, is reused for the INSERT. A null value is stored as an empty
	/// string, which GetGlobalProperty then reads back as null.
	/// </summary>
	public void SetGlobalProperty(string name, string value)
	{
		lock (SetGlobalPropertyLock)
		{
			using (var tx = CreateTransaction())
			{
				using (var cmd = CreateCommand(tx))
				{
					cmd.CommandText = @"UPDATE GlobalProperty SET VALUE = @Value WHERE GlobalPropertyID = @GlobalPropertyID";
					cmd.Parameters.AddWithValue("@GlobalPropertyID", name);
					cmd.Parameters.AddWithValue("@Value", value ?? String.Empty);
					if (cmd.ExecuteNonQuery() == 0)
					{
						cmd.CommandText = @"INSERT INTO GlobalProperty (GlobalPropertyID, VALUE) VALUES (@GlobalPropertyID, @Value)";
						cmd.ExecuteNonQuery();
					}
					tx.Commit();
				}
			}
		}
	}

	/// <summary>
	/// Queries sysdatabases in master and returns true only when exactly one database has that
	/// name.
	/// </summary>
	internal static bool IsExistingDatabase(FileGroupProperties properties)
	{
		using (var conn = GetConnectionToMasterDatabase(properties))
		{
			conn.Open();

			using (var findCommand = new SqlCommand("SELECT count(*) FROM sysdatabases where name = @database", conn))
			{
				findCommand.Parameters.AddWithValue("@database", properties.DatabaseName);
				var databasesCount = (int)findCommand.ExecuteScalar();

				return databasesCount == 1;
			}
		}
	}

	/// <summary>
	/// Returns true when at least one of the five listed table names exists in the target database.
	/// CreateFileGroupDatabase uses this to refuse databases that already look initialized.
	/// </summary>
	private static bool IsPossibleFileGroupDatabase(FileGroupProperties properties)
	{
		using (var conn = GetConnection(properties))
		{
			conn.Open();

			using (var cmd = new SqlCommand(
				"select count(*) from INFORMATION_SCHEMA.TABLES where Table_Name in ('GlobalProperty','Content','Mail','MimeEntity','SearchIndex')",
				conn))
			{
				var tableExistCount = (int)cmd.ExecuteScalar();
				return tableExistCount > 0;
			}
		}
	}

	/// <summary>
	/// Succeeds only when the server accepts the login against master; an exception from Open
	/// propagates to the caller.
	/// </summary>
	private static void TryConnectToServer(FileGroupProperties properties)
	{
        using (var conn = GetConnectionToMasterDatabase(properties))
		{
			conn.Open();
		}
    }

	/// <summary>
	/// Lists only databases that the login can access, then drops the four system databases by
	/// exact, case-sensitive name match.
	/// </summary>
	public static string[] GetDatabaseNames(FileGroupProperties properties)
	{
		var result = new List<string>();

		using (var conn = GetConnectionToMasterDatabase(properties))
		{
			conn.Open();
			using (var cmd = new SqlCommand("select name from sys.databases where has_dbaccess(db_name(database_id)) = 1", conn))
			using (var rdr = cmd.ExecuteReader())
			{
				while (rdr.Read())
				{
					var name = rdr[0].ToString();
					if (name != "master" && name != "tempdb" && name != "msdb" && name != "model")
					{
						result.Add(rdr[0].ToString());
					}
				}
			}
		}

		return result.ToArray();
	}

	#region Version Management
	public delegate void BeforeCommitHandler(SqlServerFileGroupDatabase db, DatabaseTransaction tx, object obj, string upgradingVersion);
	public delegate void AfterCommitHandler(SqlServerFileGroupDatabase db, string upgradingVersion);
	/// <summary>
	/// Loops until the stored dbversion equals requiredVersion. Each pass runs the upgrade script
	/// registered for the current version and calls beforeCommit inside the same transaction before
	/// committing. It then records the upgrade time and calls afterCommit. Progress depends on the
	/// script or beforeCommit changing dbversion, because the value is read again on every pass. If
	/// dbversion reads "5", the script for "5" runs and the time is stored under
	/// "dbversion.upgraded.5". When upgrading is off or no script exists for the current version,
	/// DatabaseVersionException is thrown with the current and required versions.
	/// </summary>
	public void RequireDatabaseVersion(string requiredVersion, bool tryUpgrade, Assembly sqlAssembly, string sqlNamespace, object obj, BeforeCommitHandler beforeCommit, AfterCommitHandler afterCommit)
	{
		string currentVersion;
		while (true)
		{
			currentVersion = GetGlobalProperty("dbversion");
			if (currentVersion == requiredVersion)
			{
				return;
			}

			if (!tryUpgrade)
			{
				break;
			}
			var sqlScript = UpgradeScripts.GetSQLScript(sqlAssembly, sqlNamespace, currentVersion);
			if (sqlScript == null)
			{
				break;
			}
			var message = new ProgressMessage("Upgrading SQL Server database from version $ ...", currentVersion);
			using (var tx = CreateTransaction())
			{
				using (var cmd = CreateCommand(tx))
				{
					cmd.CommandText = sqlScript;
					cmd.ExecuteNonQuery();
				}
				if (beforeCommit != null)
				{
					beforeCommit(this, tx, obj, currentVersion);
				}
				tx.Commit();
			}
			// Runs in its own transaction after the upgrade commit, so the timestamp is not atomic
			// with the upgrade.
			SetGlobalProperty("dbversion.upgraded." + currentVersion, DateTimeSerializer.Serialize(DateTime.UtcNow));
			if (afterCommit != null)
			{
				afterCommit(this, currentVersion);
			}
			message.Success("Successfully upgraded SQL Server database from version $.", message.PrevArgs);
		}
		throw new DatabaseVersionException(currentVersion, requiredVersion);
	}
	#endregion

	public void Dispose()
	{

	}
}
