/*
 * Plugs PostgreSQL into the archive storage registry: Initialize registers
 * PostgreSqlFileGroupProvider under the key "PostgreSQL", and the provider creates and opens file
 * groups through PostgresFileGroup and probes servers through PostgresDatabase.
 * PostgreSqlTransactionHandle owns one connection and a read-committed transaction on it, and
 * every command it creates is enlisted in that transaction. PostgreSqlUpgradeScripts reads
 * versioned upgrade SQL from resources embedded in a given assembly.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using Npgsql;
using NpgsqlTypes;

internal sealed class PostgreSqlFileGroupProvider : IArchiveStorage
{
	public void Create(IInstanceInfo host, FileGroupProperties properties)
	{
		PostgresFileGroup.InnerCreate(properties);
	}

	/// <summary>
	/// Recovery always throws for this store type, so callers never receive the out values.
	/// </summary>
	public void Recover(IInstanceInfo host, FileGroupProperties properties, string encryptionKey, RecoveryProperties recoveryProperties, bool recoverDeletedMessages, out List<string> filesWithError, out List<long> mailsWithError, out long recoveredMailsCount, out List<string> archivesWithoutIndex)
	{
		throw new Exception("RecoverStore is not supported for external archive stores.");
	}

	public FileGroup2 Get(IInstanceInfo host, int fileGroupID, string name, bool isCurrent, bool isReadOnly, FileGroupProperties properties)
	{
		return new PostgresFileGroup(host, fileGroupID, name, isCurrent, isReadOnly, properties);
	}

	public void CheckConnectivity(FileGroupProperties properties)
	{
		// Succeeds by opening and at once disposing a connection; any connection failure surfaces
		// as the exception thrown here.
		using (var db = new PostgresDatabase(properties))
		using (db.GetOpenConnection())
		{
		}
	}

	public string[] ListOfKnownDatabases(FileGroupProperties properties)
	{
		// Overwrites the caller's DatabaseName, so the passed properties stay changed after the
		// call.
		properties.DatabaseName = "PlaceHolder";
		return PostgresDatabase.GetDatabaseNames(properties);
	}
}

/// <summary>
/// Wraps an NpgsqlTransaction as a DatabaseTransaction
/// </summary>
internal sealed class PostgreSqlTransactionHandle : DatabaseTransaction, IDisposable
{
	private NpgsqlConnection _connection;
	private NpgsqlTransaction _transaction;

	/// <summary>
	/// BeginTransaction needs an already open connection; the handle then owns both objects, and
	/// Dispose releases the transaction before the connection.
	/// </summary>
	public PostgreSqlTransactionHandle(NpgsqlConnection connection)
	{
		_connection = connection;
		_transaction = connection.BeginTransaction(IsolationLevel.ReadCommitted);
	}

	IDbConnection DatabaseTransaction.Connection
	{
		get { return _connection; }
	}

	public NpgsqlConnection Connection
	{
		get { return _connection; }
	}

	IDbTransaction DatabaseTransaction.Transaction
	{
		get { return _transaction; }
	}

	public NpgsqlTransaction Transaction
	{
		get { return _transaction; }
	}

	System.Data.Common.DbCommand DatabaseTransaction.CreateCommand()
	{
		var command = _connection.CreateCommand();
		// Each command is enlisted in the held transaction so its statements run inside it.
		command.Transaction = _transaction;
		return command;
	}

	public NpgsqlCommand CreateCommand()
	{
		var command = Connection.CreateCommand();
		command.Transaction = _transaction;
		return command;
	}

	System.Data.Common.DbParameter DatabaseTransaction.AddParameterWithValue(System.Data.Common.DbCommand cmd, string paramName, object value)
	{
		var command = cmd as NpgsqlCommand;
		if (command == null)
		{
			throw new Exception("command object is not NpgsqlCommand.");
		}
		return AddParameterWithValue(command, paramName, value);
	}

	/// <summary>
	/// Only String and StringFixedLength use the given size, as Varchar or Char; any other DbType,
	/// e.g. Int32, ignores both type and size and lets Npgsql infer the type from the value.
	/// </summary>
	System.Data.Common.DbParameter DatabaseTransaction.AddParameterWithValue(System.Data.Common.DbCommand cmd, string paramName, object value, DbType type, int size)
	{
		var command = cmd as NpgsqlCommand;
		if (command == null)
		{
			throw new Exception("command object is not SqlCommand.");
		}
		NpgsqlDbType paramType;
		switch (type)
		{
			case DbType.String:
				paramType = NpgsqlDbType.Varchar;
				break;
			case DbType.StringFixedLength:
				paramType = NpgsqlDbType.Char;
				break;
			default:
				return AddParameterWithValue(command, paramName, value);
		}
		var param = command.Parameters.Add(paramName, paramType, size);
		param.Value = value;
		return param;
	}

	public NpgsqlParameter AddParameterWithValue(NpgsqlCommand command, string paramName, object value)
	{
		return command.Parameters.AddWithValue(paramName, value);
	}

	public void Commit()
	{
		// Without this call, Dispose disposes the still open transaction, which rolls its work
		// back.
		_transaction.Commit();
	}

	public void Dispose()
	{
		DisposeHelper.DisposeAndNull(ref _transaction);
		DisposeHelper.DisposeAndNull(ref _connection);
	}
}

static class PostgreSqlUpgradeScripts
{
	private const string UpdateScriptBaseFileName = "PostgreSQLUpgrade";
	public const string SqlScriptsNamespace = "RalviRio.FileGroups.PostgreSQL.SQL";

	public static void BeforeCommit(PostgresDatabase db, DatabaseTransaction tx, object obj, string upgradingVersion)
	{
	}

	public static void AfterCommit(PostgresDatabase db, string upgradingVersion)
	{
	}
	public static string GetSQLScript(Assembly sqlAssembly, string sqlNamespace, string currentVersion)
	{
		try
		{
			// With SqlScriptsNamespace and version "5" the resource name is
			// RalviRio.FileGroups.PostgreSQL.SQL.PostgreSQLUpgrade5.sql; a missing resource gives
			// a null stream, the reader constructor then throws, and the catch turns that and any
			// read error into a null result.
			var sqlScriptStream = sqlAssembly.GetManifestResourceStream(sqlNamespace + "." + UpdateScriptBaseFileName + currentVersion + ".sql");
			using (var rdr = new System.IO.StreamReader(sqlScriptStream, System.Text.Encoding.Default))
			{
				return rdr.ReadToEnd();
			}
		}
		catch
		{
			return null;
		}
	}
}

static class PostgreSqlFileGroupRegistration
{
	public static void Initialize()
	{
		Logger.Info("Registering PostgreSQL file groups...");
		FileGroup2.Register<PostgreSqlFileGroupProvider>("PostgreSQL");
	}
}
