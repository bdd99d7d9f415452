/*
 * Holds one table's name and its ordered column list, and compares two such layouts so that stored
 * table structures can be checked against each other.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace RalviRio.Storage.FirebirdEmbedded
{
    public sealed class FirebirdTableMetadata : IEquatable<FirebirdTableMetadata>
	{
		private string _tableName;
		public string TableName
		{
			get { return _tableName; }
			set { _tableName = value; }
		}

        private List<FirebirdColumnMetadata> _columns =
            new List<FirebirdColumnMetadata>();
		public List<FirebirdColumnMetadata> Columns
		{
			get { return _columns; }
            set { _columns = value; }
		}

		public override string ToString()
		{
			return _tableName;
		}

		/// <summary>
		/// Layouts match only when the names are equal case-sensitively and the column lists have
		/// the same length with equal columns at each position, so the same columns in another
		/// order count as different.
		/// </summary>
		public bool Equals(FirebirdTableMetadata other)
		{
			if (other == null)
			{
				return false;
			}

			if (_tableName != other._tableName)
			{
				return false;
			}

			if (_columns.Count != other._columns.Count)
			{
				return false;
			}

			for (int i = 0; i < _columns.Count; i++)
			{
				if (!_columns[i].Equals(other._columns[i]))
				{
					return false;
				}
			}

			return true;
		}
	}
}
