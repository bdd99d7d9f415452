/*
 * Runs a search index on SQL Server tables named after the index ID. It creates those tables from
 * embedded scripts when they are missing. It hands out postings, term, phrase and criteria
 * searchers bound to the same database and index ID, and turns matched message IDs into search
 * hits. GetSearchResult splits the IDs into comma-separated batches and reads each batch through
 * ReadSearchHits inside one transaction. ThrowSearchIndexFailedException maps failures to
 * SearchIndexException, flagging missing-schema and unclassified errors apart from known ones.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using RalviRio.Storage;
using DBConnectionManager = System.Data.SqlClient;

namespace SearchQueries
{
	public class FirebirdSearchIndex : FieldValues.SearchIndexBase
	{
		/// <summary>
		/// Database taken from the file group; every connection, command and transaction in this
		/// class comes from it.
		/// </summary>
		private SearchDatabase _database;

		public FirebirdSearchIndex(SqlRalviRio filegroup, int searchIndexID, string folder, int version) : base(filegroup, searchIndexID, folder, version)
		{
			_database = filegroup.Database;
		}

		/// <summary>
		/// Returns whether all four tables for this index ID already existed. When any is missing,
		/// it runs the embedded table script and then the index script, both formatted with the
		/// index ID, and still returns false.
		/// </summary>
		public override bool EnsureIndexTablesExist()
		{
			using (var connection = _database.OpenConnection()) // SqlConnection
			{
				bool exists = true;

				string query = "SELECT count(TABLE_NAME) FROM INFORMATION_SCHEMA.TABLES where TABLE_NAME in ('X{0}','TERMS{0}','POSTINGS{0}','HITMASK{0}')";
				query = string.Format(query, SearchIndexId);
				using (var cmd = new DBConnectionManager.SqlCommand(query, connection))
				{
					// Only a count of exactly 4 counts as present, so a partial set also leads to
					// both scripts being run.
					exists = Convert.ToInt32(cmd.ExecuteScalar()) == 4;
				}

				if (!exists)
				{
					string tablesScript = string.Empty;
					using (Stream tablesStream = base.GetType().Assembly.GetManifestResourceStream(String.Intern(StringTables.StringLookup.DecodeString("", 2013912192))))
					{
						tablesScript = (new StreamReader(tablesStream, System.Text.Encoding.Default).ReadToEnd());
						tablesScript = String.Format(tablesScript, this.SearchIndexId);
					}
					string indexScript = string.Empty;
					using (Stream indexStream = typeof(SearchDatabase).Assembly.GetManifestResourceStream(String.Intern(StringTables.StringLookup.DecodeString("", 658597371))))
					{
						indexScript = (new StreamReader(indexStream, System.Text.Encoding.Default).ReadToEnd());
						indexScript = string.Format(indexScript, this.SearchIndexId);
					}
					using (var cmd = new DBConnectionManager.SqlCommand(tablesScript, connection))
					{
						cmd.ExecuteNonQuery();
					}
					using (var cmd = new DBConnectionManager.SqlCommand(indexScript, connection))
					{
						cmd.ExecuteNonQuery();
					}
				}

				return exists;
			}
		}

		public override FieldValues.IPostingsSearch GetNewPostings()
		{
			return new SqlPostings(this._database, this.SearchIndexId);
		}

		public override FieldValues.ITermSearch GetNewTermSearch()
		{
			return new SqlTermSearch(this._database, this.SearchIndexId);
		}

		public override FieldValues.IPhraseSearch GetNewPhraseSearch()
		{
			return new SqlPhraseSearch(this._database, this.SearchIndexId);
		}

		public override FieldValues.ISearchCriteriaSearch GetNewSearchCriteriasSearch()
		{
			return new SqlSearchCriteriaSearch(this._database, this.SearchIndexId);
		}

		/// <summary>
		/// Does nothing for a null or empty list. Each ID is appended followed by a comma, and a
		/// batch is flushed once the text reaches 8000 characters, with the trailing comma dropped;
		/// IDs 12 and 345 give "12,345". All batches share one transaction, which commits after the
		/// last one.
		/// </summary>
		protected override void GetSearchResult(List<long> mailhits, RalviRio.SearchResult result, List<string> attachmentTermText)
		{
			if ((mailhits != null) && (mailhits.Count > 0))
			{
				using (var tx = _database.BeginTransaction())
				{
					StringBuilder sb = new StringBuilder();
					foreach (var mailhit in mailhits)
					{
						sb.Append(mailhit).Append(',');
						if (sb.Length >= 8000)
						{
							ReadSearchHits(sb.Remove(sb.Length - 1, 1).ToString(), result, tx);
							sb = new StringBuilder();
						}
					}
					// A fresh builder is empty, so a length above 1 means IDs remain after the
					// last flush.
					if (sb.Length > 1)
					{
						ReadSearchHits(sb.Remove(sb.Length - 1, 1).ToString(), result, tx);
					}
					tx.Commit();
				}
			}
		}

		/// <summary>
		/// Runs the stored query, formatted with the ID list and the index ID, and adds one hit per
		/// row. Column 0 is the message ID, 1 the date, 2 the hit type and 3 the optional title.
		/// The description comes from column 5 for attachment hits and from column 4 otherwise, and
		/// stays unset when that column is null.
		/// </summary>
		private void ReadSearchHits(string mailIds, RalviRio.SearchResult result, Transactions.DatabaseTransaction transaction)
		{
			using (var cmd = this._database.CreateCommand(transaction))
			{
				cmd.CommandText = string.Format(String.Intern(StringTables.StringLookup.DecodeString("", 2141789555)), mailIds, this.SearchIndexId.ToString());
				using (var reader = cmd.ExecuteReader())
				{
					while (reader.Read())
					{
						RalviRio.SearchHit hit = new RalviRio.SearchHit();
						hit.FileGroupId = this.FileGroupId;
						hit.MessageId = Convert.ToInt64(reader[0]);
						hit.Date = Convert.ToDateTime(reader[1]);
						hit.HitType = (RalviRio.SearchHitType)reader[2];
						if (reader[3] != DBNull.Value)
						{
							hit.Title = (String)reader[3];
						}
						if (RalviRio.SearchHitTypes.Contains(hit.HitType, RalviRio.SearchHitType.Attachment))
						{
							if (reader[5] != DBNull.Value)
							{
								hit.Description = (String)reader[5];
							}
						}
						else if (reader[4] != DBNull.Value)
						{
							hit.Description = (String)reader[4];
						}
						result.Add(hit);
					}
				}
			}
		}

		public override Transactions.DatabaseTransaction CreateTransaction()
		{
			return _database.BeginTransaction();
		}

		/// <summary>
		/// Always throws. SQL errors 207 and 208, and any error that matches no other case, produce
		/// an exception with the index-corrupt message and its last argument true. Other SQL
		/// errors, corrupt-index faults and known errors pass false.
		/// </summary>
		protected override void ThrowSearchIndexFailedException(string errorMessage, System.Exception innerException)
		{
			if (innerException is System.Data.SqlClient.SqlException)
			{
				var e = (System.Data.SqlClient.SqlException)innerException;
				switch (e.Number)
				{
					case 207: // Invalid Column Name 
					case 208: // Invalid Object Name
						{
							throw new FolderCaching.SearchIndexException(errorMessage + String.Intern(StringTables.StringLookup.DecodeString("", 1380758721)) + RalviRio.Storage.SR.SearchIndexPubReadCorruptError, e, true);
						}

					default:
						{
							throw new FolderCaching.SearchIndexException(errorMessage + String.Intern(StringTables.StringLookup.DecodeString("", 1749645624)) + innerException.Message, e, false);
						}

				}
			}
			if (innerException is Faults.CorruptIndexException)
			{
				throw new FolderCaching.SearchIndexException(Logging.ExceptionClassifier.GetMessage(innerException), innerException, false);
			}
			if (Logging.ExceptionClassifier.IsKnownError(innerException))
			{
				throw new FolderCaching.SearchIndexException(errorMessage + String.Intern(StringTables.StringLookup.DecodeString("", 724509784)) + Logging.ExceptionClassifier.GetMessage(innerException), innerException, false);
			}
			throw new FolderCaching.SearchIndexException(errorMessage + String.Intern(StringTables.StringLookup.DecodeString("", 868386372)) + RalviRio.Storage.SR.SearchIndexPubReadCorruptError, innerException, true);
		}

		/// <summary>
		/// Runs a stored command, formatted with the index ID, inside the caller's transaction; the
		/// caller commits or rolls back.
		/// </summary>
		public override void DeleteSearchIndexData(Transactions.DatabaseTransaction tx)
		{
			using (var cmd =    _database.CreateCommand(tx))
			{
				cmd.CommandText = string.Format(String.Intern(StringTables.StringLookup.DecodeString("", 1121736574)), SearchIndexId.ToString());
				cmd.ExecuteNonQuery();
			}
		}
	}
}
