/*
 * Extension overloads that add a typed parameter to a Firebird parameter collection in one call. A
 * null argument becomes DBNull, so the column is written as SQL NULL rather than left without a
 * value.
 */
using FirebirdSql.Data.FirebirdClient;

// Various FbParameterCollection extension methods
internal static class FirebirdParameterExtensions
{
	/// <summary>
	/// Shortcut to add an extended string type parameter.
	/// </summary>
	public static void AddEx(this FbParameterCollection coll, string parameterName, int maxLength, string value)
	{
		FbParameter p = coll.Add(parameterName, FbDbType.VarChar, maxLength);
		if (value != null)
		{
			// Strings that are too long are cut instead of rejected: with maxLength 5, "abcdefg"
			// is stored as "abcde".
			if (value.Length > maxLength)
			{
				value = value.Substring(0, maxLength);
			}
			p.Value = value;
		}
		else
		{
			p.Value = System.DBNull.Value;
		}
	}

	/// <summary>
	/// Shortcut to add an extended Integer type parameter.
	/// </summary>
	public static void AddEx(this FbParameterCollection coll, string parameterName, int? value)
	{
		// For nullable overloads, HasValue decides between the unwrapped value and DBNull. The
		// same pattern repeats for BigInt, TimeStamp and Binary.
		FbParameter p = coll.Add(parameterName, FbDbType.Integer);
		if (value != null)
		{
			p.Value = value.Value;
		}
		else
		{
			p.Value = System.DBNull.Value;
		}
	}

	public static void AddEx(this FbParameterCollection coll, string parameterName, long? value)
	{
		FbParameter p = coll.Add(parameterName, FbDbType.BigInt);
		if (value != null)
		{
			p.Value = value.Value;
		}
		else
		{
			p.Value = System.DBNull.Value;
		}
	}

	public static void AddEx(this FbParameterCollection coll, string parameterName, System.DateTime? value)
	{
		FbParameter p = coll.Add(parameterName, FbDbType.TimeStamp);
		if (value != null)
		{
			p.Value = value.Value;
		}
		else
		{
			p.Value = System.DBNull.Value;
		}
	}

	/// <summary>
	/// No length limit is applied here, unlike the string overload.
	/// </summary>
	public static void AddEx(this FbParameterCollection coll, string parameterName, byte[] value)
	{
		FbParameter p = coll.Add(parameterName, FbDbType.Binary);
		if (value != null)
		{
			p.Value = value;
		}
		else
		{
			p.Value = System.DBNull.Value;
		}
	}
}
