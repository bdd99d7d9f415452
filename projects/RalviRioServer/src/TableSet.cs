/*
 * Holds an ordered list of table descriptions and compares two sets table by table. Equality
 * therefore depends on both the number of tables and their order.
 */
using System;
using System.Collections.Generic;

internal sealed class TableSet : IEquatable<TableSet>
{
	private List<TableInfo> _tables = new List<TableInfo>();

	public List<TableInfo> Tables
	{
		get
		{
			return _tables;
		}
	}

	public bool Equals(TableSet other)
	{
		// Check for equality

		int i;

		// Check: tables

		if (this._tables.Count != other._tables.Count)
		{
			return false;
		}

		for (i = 0; i < this._tables.Count; i++)
		{
			if (!this._tables[i].Equals(other._tables[i]))
			{
				return false;
			}
		}

		return true;
	}
}
