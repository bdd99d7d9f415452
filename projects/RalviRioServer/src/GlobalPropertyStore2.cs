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
				string text;
				if (_cache.TryGetValue(name, out text))
				{
					return text;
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
								if (!fbDataReader.IsDBNull(1))
								{
									text = StringNormalizer.Normalize(fbDataReader.GetString(1));
								}
								else if (!fbDataReader.IsDBNull(0))
								{
									text = StringNormalizer.Normalize(fbDataReader.GetString(0));
								}
							}
						}
					}
					transaction.Commit();
				}
				_cache.Add(name, text);
				return text;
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
						object value2;
						if (value == null || value.Length > 255)
						{
							value2 = DBNull.Value;
						}
						else
						{
							value2 = value;
						}
						fbCommand.Parameters.AddWithValue("@Value", value2);
						object value3;
						if (value == null || value.Length <= 255)
						{
							value3 = DBNull.Value;
						}
						else
						{
							value3 = value;
						}
						fbCommand.Parameters.AddWithValue("@ValueLong", value3);
						if (value == null)
						{
							fbCommand.CommandText = "DELETE FROM GLOBALPROPERTY WHERE GLOBALPROPERTYID = @GlobalPropertyID";
							fbCommand.ExecuteNonQuery();
						}
						else
						{
							fbCommand.CommandText = "UPDATE GLOBALPROPERTY SET \"VALUE\" = @Value, VALUELONG = @ValueLong WHERE GLOBALPROPERTYID = @GlobalPropertyID";
							if (fbCommand.ExecuteNonQuery() == 0)
							{
								fbCommand.CommandText = "INSERT INTO GLOBALPROPERTY (GLOBALPROPERTYID, \"VALUE\", VALUELONG) VALUES (@GlobalPropertyID, @Value, @ValueLong)";
								fbCommand.ExecuteNonQuery();
							}
						}
					}
					transaction.Commit();
				}
				_cache[name] = value;
			}
		}
	}
}
