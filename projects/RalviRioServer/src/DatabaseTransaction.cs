using System;
using System.Data;
using System.Data.Common;

/// <summary>
/// One open transaction of a store database (Firebird, PostgreSQL or SQL Server) on its own connection;
/// commands made through it run in the transaction until Commit; Dispose releases it.
/// </summary>
public interface DatabaseTransaction : IDisposable
{
	IDbConnection Connection { get; }

	IDbTransaction Transaction { get; }

	DbCommand CreateCommand();

	DbParameter AddParameterWithValue(DbCommand command, string paramName, object value);

	DbParameter AddParameterWithValue(DbCommand command, string paramName, object value, DbType type, int size);

	void Commit();
}
