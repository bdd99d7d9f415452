/*
 * Manages the PostgreSQL database behind a file group: it checks connection properties, builds
 * Npgsql connection strings, creates the schema in an existing database and runs queries through
 * transaction handles. Static helpers work only from FileGroupProperties and open short-lived
 * connections, often to the server's "postgres" database for catalog queries. Instance methods use
 * the properties stored at construction and open a fresh pooled connection per CreateTransaction.
 * CreateCommand accepts only the handles that CreateTransaction returns. The GlobalProperty table
 * holds string values, including "dbversion", which RequireDatabaseVersion reads and advances by
 * running upgrade scripts until it matches.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Data;
using Npgsql;
using System.Reflection;
using System.Collections.Generic;
using RalviRio.Common.Interfaces;
using RalviRio.FileGroups.PostgreSQL;

internal sealed class PostgresDatabase : IDisposable
{
    /// <summary>
    /// Checked in the constructor and read by every instance method to open connections.
    /// </summary>
    private FileGroupProperties _properties;
    /// <summary>
    /// Serializes SetGlobalProperty only among threads sharing this instance; other instances have
    /// their own lock.
    /// </summary>
    object SetGlobalPropertyLock = new object();
    /// <summary>
    /// Stores the properties, then validates them; an incomplete set throws ArgumentException
    /// before any connection is attempted.
    /// </summary>
    public PostgresDatabase(FileGroupProperties properties) {
        _properties = properties;
        VerifyProperties(properties);
    }

    /// <summary>
    /// Nothing is held here; connections belong to the handles, commands and connections that
    /// callers dispose.
    /// </summary>
    public void Dispose() {
    }

    /// <summary>
    /// Only checks that the four fields are non-empty; a whitespace value passes, and the TLS flags
    /// are not checked.
    /// </summary>
    private static void VerifyProperties(FileGroupProperties properties)
    {
        if (String.IsNullOrEmpty(properties.ServerName)
            || String.IsNullOrEmpty(properties.DatabaseName)
            || String.IsNullOrEmpty(properties.UserName)
            || String.IsNullOrEmpty(properties.Password))
        {
            throw new ArgumentException(SR.IncompleteFileGroupProperties);
        }
    }

    private static string GetConnectionString(FileGroupProperties properties, bool pooling) {
        // An empty alternative name makes the builder use the configured DatabaseName.
        return GetConnectionString(properties, string.Empty, pooling);
    }

    private static string GetConnectionString(FileGroupProperties properties, string alternativeDatabaseName, bool pooling)
    {
        VerifyProperties(properties);

        // 5432, the standard PostgreSQL port, is passed to the parser together with the server
        // name.
        ServerAddress hostPort = ServerAddress.Parse(properties.ServerName, 5432, ServerAddress.AddressFormat.Legacy);
        // TLS flags are nullable, so only an explicit true counts: UseTls true with
        // IgnoreTlsWarnings null gives SslMode.Require without trusting the certificate, and
        // UseTls null gives Disable whatever the other flag is.
        var builder = new NpgsqlConnectionStringBuilder()
        {
            Host             = hostPort.Host,
            Port             = hostPort.Port,
            SslMode          = properties.DatabaseUseTls == true ? SslMode.Require : SslMode.Disable,
            TrustServerCertificate = properties.DatabaseUseTls == true && properties.DatabaseIgnoreTlsWarnings == true,
            Database         = String.IsNullOrEmpty(alternativeDatabaseName) ? properties.DatabaseName : alternativeDatabaseName,
            Username         = properties.UserName, 
            Password         = properties.Password,
            Pooling          = pooling,
            
        };
        return builder.ToString();
    }

    /// <summary>
    /// Pooling defaults to on; GetOpenConnection and GetDatabaseNames pass false.
    /// </summary>
    internal static NpgsqlConnection GetConnection(FileGroupProperties properties, bool pooling = true) {
        return new NpgsqlConnection(GetConnectionString(properties, pooling));
    }

    internal static NpgsqlConnection GetConnectionToPostgresDatabase(FileGroupProperties properties, bool pooling = true)
    {
        // Same credentials and host, but database "postgres", for catalog queries that run outside
        // the target database.
        return new NpgsqlConnection(GetConnectionString(properties, "postgres", pooling));
    }

    public NpgsqlConnection GetOpenConnection()
    {
        // Unpooled and already open; the caller owns it and must dispose it.
        NpgsqlConnection conn = GetConnection(_properties, false);
        conn.Open();
        return conn;
    }

    public Int64 CreateID(DatabaseTransaction tx, string table, string column) {
        using (NpgsqlCommand cmd = CreateCommand(tx)) {
            cmd.CommandText = "SELECT nextval(CAST(@SequenceName AS regclass))";
            // The sequence name is built as TABLE_COLUMN_GEN, e.g. table "mail" and column "id"
            // give "MAIL_ID_GEN"; the regclass cast follows PostgreSQL identifier rules, so this
            // unquoted name is looked up in lower case.
            cmd.Parameters.AddWithValue("@SequenceName", string.Format("{0}_{1}_GEN", table.ToUpperInvariant(), column.ToUpperInvariant()));
            // Runs inside tx's transaction, so the value is drawn on that handle's connection.
            return Convert.ToInt64(cmd.ExecuteScalar());
        }
    }

    public static PostgresDatabase CreateFileGroupDatabase(FileGroupProperties properties)
    {
        VerifyProperties(properties);
        // Opens a connection first, so unreachable servers or rejected credentials fail before any
        // database checks.
        TryConnectToServer(properties);

        // The database must already exist and contain none of the checked tables; only then are
        // the creation scripts run, and the database itself is never created here.
        if (IsExistingDatabase(properties)) {
            if (IsPossibleFileGroupDatabase(properties)) {
                throw new ServerException(SR.DatabaseContainsRalvirioTables(properties.DatabaseName));
            }
            else {
                CreateSchema(properties);
            }
        }
        else
        {
            throw new ServerException(SR.DatabaseDoesNotExistOnThisServer(properties.DatabaseName));
        }

        return new PostgresDatabase(properties);
    }

    private static void CreateSchema(FileGroupProperties properties) {
        int encoding; string encodingName;

        // Need to use a connection to database 'postgres' for information concerning databases.
        using (NpgsqlConnection pgConn = GetConnectionToPostgresDatabase(properties))
        {
            pgConn.Open();
            // Reads the numeric encoding and its name from pg_database for the target database.
            using (NpgsqlCommand comm = new NpgsqlCommand("SELECT encoding, pg_encoding_to_char(encoding) FROM pg_database WHERE datname = @database", pgConn))
            {
                comm.Parameters.AddWithValue("@database", properties.DatabaseName);
                // query database database to his encoding
                using (NpgsqlDataReader reader = comm.ExecuteReader(CommandBehavior.Default))
                {
                    // No row means the database is not listed on this server.
                    if (!reader.Read()) 
                    {
                        throw new Exception(SR.DatabaseDoesNotExistOnThisServer(properties.DatabaseName));
                    }
                    encoding = Convert.ToInt32(reader.GetValue(0));
                    encodingName = reader.GetString(1);
                    // 6 = UTF-8
                    if (encoding != 6)
                    {
                        throw new Exception(SR.DatabaseHasWrongEncoding(properties.DatabaseName, encodingName, "UTF8"));
                    }
                }
            }
        }

        // Connection to RalviRio database is needed for the rest.
        using (NpgsqlConnection conn = GetConnection(properties))
        {
            conn.Open();
            // check if language "plpgsql" is available
            using (NpgsqlCommand comm = new NpgsqlCommand("select count(*) from pg_language where lanname = 'plpgsql'", conn))
            {
                // The creation scripts are only run when plpgsql is registered in the target
                // database.
                if (Convert.ToInt32(comm.ExecuteScalar()) < 1)
                {
                    throw new Exception(SR.DatabaseHasNoplpgsqlLanguageRegistered(properties.DatabaseName));
                }
            }
        }

        // Load RalviRio Filegroup SQL Script
        string ralviRioFileGroupSQL = string.Empty;

        // Both scripts come from embedded resources of this assembly, read fully into strings
        // before any is executed.
        using (Stream sqlFile = typeof(PostgresDatabase).Assembly.GetManifestResourceStream("RalviRio.FileGroups.PostgreSQL.SQL.PostgreSQLRalviRioFileGroup.sql"))
        {
            ralviRioFileGroupSQL = new StreamReader(sqlFile, System.Text.Encoding.Default).ReadToEnd();
        }

        // Load StringList SQL Script
        string RalviRioFnStringListToBigIntTable = string.Empty;
        using (Stream sqlFile = typeof(PostgresDatabase).Assembly.GetManifestResourceStream("RalviRio.FileGroups.PostgreSQL.SQL.PostgreSQLRalviRioFn_StringListToBigIntTable.sql"))
        {
            RalviRioFnStringListToBigIntTable = new StreamReader(sqlFile, System.Text.Encoding.Default).ReadToEnd();
        }
        // The file group script runs before the StringList function script on one connection; an
        // exception in the first stops the second.
        using (NpgsqlConnection conn = GetConnection(properties))
        {
            conn.Open();
            using (NpgsqlCommand comm = new NpgsqlCommand(ralviRioFileGroupSQL, conn))
            {
                comm.ExecuteNonQuery();
            }
            using (NpgsqlCommand comm = new NpgsqlCommand(RalviRioFnStringListToBigIntTable, conn))
            {
                comm.ExecuteNonQuery();
            }
        }
    }

    // Creates a new transaction handle
    public DatabaseTransaction CreateTransaction()
    {
        NpgsqlConnection conn = GetConnection(_properties);
        conn.Open();
        // The open connection is handed to the handle, so disposing the handle is the cleanup path
        // for it.
        return new PostgreSqlTransactionHandle(conn);
    }

    // Creates a new command for a given TransactionHandle
    public NpgsqlCommand CreateCommand(DatabaseTransaction tx)
    {
        // The command is bound to the handle's connection and transaction, so it runs and commits
        // with that handle.
        if (tx  is PostgreSqlTransactionHandle sth)
        {
            NpgsqlCommand comm = sth.Connection.CreateCommand();
            comm.Transaction = sth.Transaction;
            return comm;
        }
        else
        {
            throw new Exception(string.Format("Invalid TransactionHandle Type! Should be '{0}' but is '{1}'.", typeof(PostgreSqlTransactionHandle).Name, tx.GetType().Name));
        }
    }

    // Returns a global property entry. Returns null if the entry does not exist.
    public string GetGlobalProperty(string name) {
        // Each read opens its own transaction and connection, committed after the single SELECT.
        using (DatabaseTransaction txh = CreateTransaction()) {
            using (NpgsqlCommand cmd = CreateCommand(txh)) {
                cmd.CommandText = "SELECT Value FROM GlobalProperty WHERE GlobalPropertyID = @GlobalPropertyID";
                cmd.Parameters.AddWithValue("@GlobalPropertyID", name);
                object result = (string)cmd.ExecuteScalar();
                txh.Commit();
                // An empty stored value is reported as null, pairing with SetGlobalProperty
                // storing "" for null: after SetGlobalProperty("x", null), GetGlobalProperty("x")
                // returns null.
                return (result is string && (string) result != "") ? (string) result : null;
            }
        }
    }

    // Sets a global property entry. Sets the entry to null if the value is null.
    public void SetGlobalProperty(string name, string value) {
        // Locking is important here, because SetGlobalProperty should be usable from different threads
        lock (SetGlobalPropertyLock)
        {
            using (DatabaseTransaction txh = CreateTransaction())
            {
                using (NpgsqlCommand cmd = CreateCommand(txh))
                {
                    // First, try to perform an update
                    cmd.CommandText = "UPDATE GlobalProperty SET Value = @Value WHERE GlobalPropertyID = @GlobalPropertyID";
                    // Both parameters are added once and reused by the INSERT below after
                    // CommandText changes.
                    cmd.Parameters.AddWithValue("@GlobalPropertyID", name);
                    cmd.Parameters.AddWithValue("@Value", value ?? "");
                    // Zero affected rows means no entry exists yet; the lock keeps this
                    // update-then-insert pair from interleaving with another call on this
                    // instance.
                    if (cmd.ExecuteNonQuery() == 0)
                    {
                        // The update was unsuccessful, so we insert the parameter
                        cmd.CommandText = "INSERT INTO GlobalProperty (GlobalPropertyID, Value) VALUES (@GlobalPropertyID, @Value)";
                        cmd.ExecuteNonQuery();
                    }
                    // Commits after either the update or the insert, so one call changes one row.
                    txh.Commit();
                }
            }
        }
    }

    internal static bool IsExistingDatabase(FileGroupProperties properties) {
        // Need to use a connection to server since not all functionalities work if we are directly connected to the database.
        using (NpgsqlConnection pgConn = GetConnectionToPostgresDatabase(properties))
        {
            pgConn.Open();
            using (NpgsqlCommand comm = new NpgsqlCommand("SELECT count(*) FROM pg_database WHERE datname =  @database", pgConn))
            {
                comm.Parameters.AddWithValue("@database", properties.DatabaseName);
                // Exactly one matching pg_database row counts as existing.
                return Convert.ToInt64(comm.ExecuteScalar()) == 1;
            }
        }
    }

    private static bool IsPossibleFileGroupDatabase(FileGroupProperties properties) {
        // Conncetion to database has to be established since Information_Schema is not accessible otherwise.
        using (NpgsqlConnection conn = GetConnection(properties))
        {
            conn.Open();
            // Any one of the five listed table names is enough to treat the database as already
            // holding file group tables.
            using (NpgsqlCommand comm = new NpgsqlCommand("select count(*) from Information_Schema.Tables where Table_Name in ('GLOBALPROPERTY','CONTENT','MAIL','MIMEENTITY','SEARCHINDEX')", conn))
            {
                return Convert.ToInt64(comm.ExecuteScalar()) > 0;
            }
        }
    }

    private static void TryConnectToServer(FileGroupProperties properties) {
        using (NpgsqlConnection conn = GetConnectionToPostgresDatabase(properties))
        {
            // Open throws if the server cannot be reached or rejects the credentials; the
            // connection is closed on dispose.
            conn.Open();
            // Simply trying connection
        }
    }

    #region Environment & database properties

    // Gets the size of the database in bytes (this is more expensive!)
    public Int64 DatabaseSize {
        get {
            Int64 ret = 0;
            using (DatabaseTransaction txh = CreateTransaction()) {
                using (NpgsqlCommand comm = CreateCommand(txh)) {
                    // pg_database_size returns the size in bytes for the configured database, read
                    // inside its own committed transaction.
                    comm.CommandText = "SELECT pg_database_size(@DBName)";
                    comm.Parameters.AddWithValue("@DBName", _properties.DatabaseName);
                    ret = Convert.ToInt64(comm.ExecuteScalar());
                }
                txh.Commit();
            }
            return ret;
        }
    }
    #endregion

    public static string[] GetDatabaseNames(FileGroupProperties properties)
    {
        List<string> dbNames = new List<string>();
        // Unpooled connection; template databases and "postgres" itself are left out of the
        // result.
        using (NpgsqlConnection conn = GetConnectionToPostgresDatabase(properties, false))
        {
            conn.Open();
            using (NpgsqlCommand comm = new NpgsqlCommand("select datname from pg_database where datistemplate = false", conn))
            {
                using (NpgsqlDataReader reader = comm.ExecuteReader(CommandBehavior.Default))
                {
                    while (reader.Read())
                    {
                        if (reader[0].ToString() != "postgres")
                        {
                            dbNames.Add(reader[0].ToString());
                        }
                    }
                }
            }
        }
        return dbNames.ToArray();
    }

    // Upgrades the database automatically if enabled and required.
    // Throws a DatabaseVersionException if no upgrade to the required version is possible.
    public void RequireDatabaseVersion(string requiredVersion, bool tryUpgrade, Assembly sqlAssembly, string sqlNamespace, object obj, BeforeCommitHandler beforeCommit, AfterCommitHandler afterCommit) {
        // Holds the last version read, reported by the exception if no upgrade path remains.
        string actualVersion;
        // Each pass reads dbversion, runs the script for that version and loops; it only advances
        // if the script or beforeCommit changes dbversion. E.g. actual "3", required "5": script
        // for "3", then for "4", then the match returns.
        while (true) {
            actualVersion = GetGlobalProperty("dbversion");
            if (actualVersion == requiredVersion) {
                // successful termination, actual version matches required
                return;
            } else {
                if (!tryUpgrade) {
                    break;
                }
                // Looks up the upgrade script keyed by the current version; null means no further
                // upgrade exists.
                string scriptFile = PostgreSqlUpgradeScripts.GetSQLScript(sqlAssembly, sqlNamespace, actualVersion);
                if (scriptFile == null) {
                    break;
                }
                ProgressMessage message = new ProgressMessage("Upgrading PostgreSQL database from version $ ...", new object[] { actualVersion });
                // The script and beforeCommit share one transaction, so a failure in either
                // prevents the commit.
                using (DatabaseTransaction txh = CreateTransaction()) {
                    using (NpgsqlCommand comm = CreateCommand(txh)) {
                        comm.CommandText = scriptFile; 
                        comm.ExecuteNonQuery();
                    }
                    if (beforeCommit != null) {
                        beforeCommit(this, txh, obj, actualVersion);
                    }
                    txh.Commit();
                }
                // This is only informational, hence setting this property can happen outside the commit's scope
                SetGlobalProperty("dbversion.upgraded." + actualVersion, DateTimeSerializer.Serialize(DateTime.UtcNow));
                if (afterCommit != null) {
                    afterCommit(this, actualVersion);
                }
                // Reuses the version arguments given when the message was created.
                message.Success("Successfully upgraded PostgreSQL database from version $.", message.PrevArgs);
            }
        }
        // Reached when upgrading is disabled or no script exists for the current version.
        throw new DatabaseVersionException(actualVersion, requiredVersion);
    }

    #region Delegates
    // A delegate definition for Upgrade
    public delegate void BeforeCommitHandler(PostgresDatabase db, DatabaseTransaction tx, object obj, string upgradingVersion);

    /// <summary>
    /// Called after the commit and after the upgrade timestamp is stored.
    /// </summary>
    public delegate void AfterCommitHandler(PostgresDatabase db, string upgradingVersion);
    #endregion
}
