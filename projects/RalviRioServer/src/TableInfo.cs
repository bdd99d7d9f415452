/*
 * Describes one table by its name and ordered column list. Equality needs the same name, compared
 * ordinally, and equal columns at each position, so reordered columns make two tables unequal.
 */
using System;
using System.Collections.Generic;

internal sealed class TableInfo : IEquatable<TableInfo>
{
	private string _tableName;
	public string TableName
	{
		get { return _tableName; }
		set { _tableName = value; }
	}

	private List<ColumnInfo> _columns = new List<ColumnInfo>();
	public List<ColumnInfo> Columns
	{
		get { return _columns; }
		set { _columns = value; }
	}

	/// <summary>
	/// Returns null until TableName is set.
	/// </summary>
	public override string ToString()
	{
		return _tableName;
	}

	public bool Equals(TableInfo other)
	{
		// Check for equality

		if (this._tableName != other._tableName)
		{
			return false;
		}

		// Check: columns

		if (this._columns.Count != other._columns.Count)
		{
			return false;
		}

		for (int i = 0; i < this._columns.Count; i++)
		{
			if (!this._columns[i].Equals(other._columns[i]))
			{
				return false;
			}
		}

		return true;
	}
}
