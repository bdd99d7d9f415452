/*
 * Wraps a data reader as a result set that tolerates a missing or closed reader, where Read then
 * returns false and GetValue null. Large-object columns are not read as content: for any column
 * whose type name starts with "blob" in any letter case, GetValue returns the column's 64-bit id.
 */
using System.Data.Common;


namespace FirebirdSql.Data.Server
{
	public sealed class FbResultSet : IResultSet
	{
		private DbDataReader reader;

        /// <summary>Initialized a new instance of the class.</summary>
        public FbResultSet()
        {
        }

		/// <summary>Initialized a new instance of the class.</summary>
		public FbResultSet(DbDataReader reader)
        {
			this.reader = reader;
        }


		/// <summary>Close the result set and release any resources.</summary>
		public void Close()
		{
			if (reader != null)
			{
				reader.Close();
				// Clearing the field makes a second Close a no-op.
				reader = null;
			}
		}


        /// <summary>Move to the next record of the result set.</summary>
		public bool Read()
        {
			if (reader == null)
				return false;
			return reader.Read();
        }


		/// <summary>Retrieve the value of the specified column.</summary>
        public object GetValue(int i)
        {
			if (reader == null)
				return null;

			// Primitive support for Blob fields
			// Retrieve the blobs by parameter id
			if (reader.GetDataTypeName(i).ToLower().StartsWith("blob"))
				return reader.GetInt64(i);

			return reader.GetValue(i);
        }
	}    
}
