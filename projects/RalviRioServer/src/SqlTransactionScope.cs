/*
 * Wraps an open SqlConnection together with a ReadCommitted transaction begun on it, and exposes
 * both through DatabaseTransaction. Every command it creates is already enlisted in that
 * transaction. The scope owns both objects: Commit must come before Dispose for the work to stand,
 * and Dispose releases the transaction before the connection that carries it.
 */
using System;
using System.Data.Common;
using System.Data.SqlClient;
using static System.Data.IsolationLevel;

internal sealed class SqlTransactionScope :
				DatabaseTransaction, IDisposable
{
	private SqlConnection _connection;
	private SqlTransaction _transaction;

	public SqlTransactionScope(SqlConnection connection)
	{
		this._connection = connection;
		// BeginTransaction needs a connection that is already open; ReadCommitted comes from the
		// static import of IsolationLevel.
		this._transaction = connection.BeginTransaction(ReadCommitted);
	}

	System.Data.IDbConnection DatabaseTransaction.Connection => this._connection;

	public SqlConnection Connection => this._connection;

	System.Data.IDbTransaction DatabaseTransaction.Transaction => this._transaction;

	public SqlTransaction Transaction => this._transaction;

	DbCommand DatabaseTransaction.CreateCommand()
	{
		SqlCommand command = this._connection.CreateCommand();
		// SqlClient refuses to run a command on a connection with a pending transaction unless the
		// command carries that transaction.
		command.Transaction = this._transaction;

		return command;
	}

	public SqlCommand CreateCommand()
	{
		SqlCommand command = this.Connection.CreateCommand();
		command.Transaction = this._transaction;

		return command;
	}

	DbParameter DatabaseTransaction.AddParameterWithValue(DbCommand command, string paramName, object value)
	{
		var cmd = command as SqlCommand;
		if (cmd == null)
		{
			// Parameters are added through the SqlClient API, so only a SqlCommand is accepted.
			throw new Exception("command object is not SqlCommand.");
		}

		return AddParameterWithValue(cmd, paramName, value);
	}

	DbParameter DatabaseTransaction.AddParameterWithValue(DbCommand command, string paramName, object value, System.Data.DbType type, int size)
	{
		var cmd = command as SqlCommand;
		if (cmd == null)
		{
			throw new Exception("command object is not SqlCommand.");
		}

		System.Data.SqlDbType sdbType;
		switch (type)
		{
			case System.Data.DbType.String:
				{
					// DbType.String maps to non-Unicode VarChar, so a size of 50 gives
					// VarChar(50). Any type other than the two strings falls back to AddWithValue,
					// which infers the type from the value and ignores size.
					sdbType = System.Data.SqlDbType.VarChar;
					break;
				}
			case System.Data.DbType.StringFixedLength:
				{
					sdbType = System.Data.SqlDbType.Char;
					break;
				}
			default:
				return AddParameterWithValue(cmd, paramName, value);
		}

		var p = cmd.Parameters.Add(paramName, sdbType, size);
		p.Value = value;

		return p;
	}

	public SqlParameter AddParameterWithValue(SqlCommand command, string paramName, object value)
	{

		return command.Parameters.AddWithValue(paramName, value);
	}

	public void Commit()
	{
		this._transaction.Commit();
	}

	public void Dispose()
	{
		// Disposing a SqlTransaction that was never committed rolls it back.
		DisposeHelper.DisposeAndNull(ref this._transaction);
		DisposeHelper.DisposeAndNull(ref this._connection);
	}
}
