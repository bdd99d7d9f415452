/*
 * Named string settings stored in the Firebird GLOBALPROPERTY table, with every read and write
 * going through a per-instance cache under one lock. A read queries the database once per name and
 * caches the result, including null for a missing property. A write normalizes the value, stores
 * up to 255 chars in VALUE and longer text in VALUELONG, deletes the row for null, and then
 * updates the cache.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using FirebirdSql.Data.FirebirdClient;

internal sealed class GlobalPropertyStore2 : StoreProperties
{
	private FirebirdEmbeddedDatabase _db;
	private Dictionary<string, string> _cache = new Dictionary<string, string>();
	private object _cacheLock = new object();

	public GlobalPropertyStore2(FirebirdEmbeddedDatabase db)
	{
		if (db == null)
		{
			throw new ArgumentNullException("db");
		}
		_db = db;
	}
	public override string this[string name]
	{
		get
		{
			lock (_cacheLock)
			{
				string propertyValue;
				// Once a name is cached, later reads never reach the database, so changes made
				// outside this instance are not seen.
				if (_cache.TryGetValue(name, out propertyValue))
				{
					return propertyValue;
				}
				using (var transaction = _db.CreateTransaction(false))
				{
					using (var fbCommand = _db.CreateCommand(transaction))
					{
						fbCommand.CommandText = "SELECT \"VALUE\", \"VALUELONG\" FROM GLOBALPROPERTY WHERE GLOBALPROPERTYID = @GlobalPropertyID";
						FirebirdParameterExtensions.AddEx(fbCommand.Parameters, "@GlobalPropertyID", 64, name);
						using (var fbDataReader = fbCommand.ExecuteReader())
						{
							if (fbDataReader.Read())
							{
								// VALUELONG wins when it is set, otherwise VALUE is used; if both
								// are null, or there is no row, the result stays null.
								if (!fbDataReader.IsDBNull(1))
								{
									propertyValue = StringNormalizer.Normalize(fbDataReader.GetString(1));
								}
								else if (!fbDataReader.IsDBNull(0))
								{
									propertyValue = StringNormalizer.Normalize(fbDataReader.GetString(0));
								}
							}
						}
					}
					transaction.Commit();
				}
				// Add can't collide, because the lookup above missed under the same lock; caching
				// null keeps a missing property from being queried again.
				_cache.Add(name, propertyValue);
				return propertyValue;
			}
		}
		set
		{
			value = StringNormalizer.Normalize(value);
			lock (_cacheLock)
			{
				using (var transaction = _db.CreateTransaction(true))
				{
					using (var fbCommand = _db.CreateCommand(transaction))
					{
						FirebirdParameterExtensions.AddEx(fbCommand.Parameters, "@GlobalPropertyID", 64, name);
						object shortValue;
						// Exactly one column gets the text. Example: a 255-char value goes into
						// VALUE with VALUELONG null, and a 256-char value the other way round.
						if (value == null || value.Length > 255)
						{
							shortValue = DBNull.Value;
						}
						else
						{
							shortValue = value;
						}
						fbCommand.Parameters.AddWithValue("@Value", shortValue);
						object longValue;
						if (value == null || value.Length <= 255)
						{
							longValue = DBNull.Value;
						}
						else
						{
							longValue = value;
						}
						fbCommand.Parameters.AddWithValue("@ValueLong", longValue);
						if (value == null)
						{
							fbCommand.CommandText = "DELETE FROM GLOBALPROPERTY WHERE GLOBALPROPERTYID = @GlobalPropertyID";
							fbCommand.ExecuteNonQuery();
						}
						else
						{
							fbCommand.CommandText = "UPDATE GLOBALPROPERTY SET \"VALUE\" = @Value, VALUELONG = @ValueLong WHERE GLOBALPROPERTYID = @GlobalPropertyID";
							// The update runs first; zero affected rows means no row exists yet,
							// so the same parameters are reused for an insert.
							if (fbCommand.ExecuteNonQuery() == 0)
							{
								fbCommand.CommandText = "INSERT INTO GLOBALPROPERTY (GLOBALPROPERTYID, \"VALUE\", VALUELONG) VALUES (@GlobalPropertyID, @Value, @ValueLong)";
								fbCommand.ExecuteNonQuery();
							}
						}
					}
					transaction.Commit();
				}
				// The cache changes only after commit; a failed write throws before reaching this
				// line.
				_cache[name] = value;
			}
		}
	}
}
