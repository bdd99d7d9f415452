/*
 * Keeps one file group in a SQL Server database: folders, messages and their MIME entity trees,
 * search index registrations, statistics and settings, all through an ArchiveDatabase. Command
 * texts, parameter names and column names are all fetched from StringLookup by number. The
 * constructor opens the database, reads stored settings, registers the group with ProfileManager,
 * picks a content store (in the database when no content path is given, on disk otherwise) and
 * fills caches; Dispose releases the database and unregisters. Reads open and commit their own
 * transaction, while writes run in the caller's transaction. Folder IDs read from rows are turned
 * into folders through _folders.
 */
namespace SearchQueries
{
	using System;
	using System.Collections.Generic;
	using System.Data.SqlClient;
	using System.Data;
	using System.Globalization;
	using System.IO;
	using System.Text;

	using FolderCaching;
	using MimeCache;
	using RalviRio;
	using StringResources;
	using DataAccess;
	using Microsoft.Win32;
	using Logging;
	using PathUtils;

	public class SqlRalviRio : FileGroup
	{
		/// <summary>
		/// Every query in this class goes through this database. It is opened in the constructor
		/// and released in Dispose, or in the constructor's catch when construction fails.
		/// </summary>
		internal ArchiveDatabase Database;

		// Internals
		private bool _disposed;
		internal SqlRalviRio(FileGroupHost host, int fileGroupID, string name, bool isCurrent, bool isReadOnly, StorageProperties properties)
			: base(host, fileGroupID, name, string.Empty, properties.ContentPath, properties.IndexPath, isCurrent, isReadOnly)
		{
			try
			{
				// An empty or null content path means message content is kept in the database. The
				// same flag turns recovery records off and skips the content-path space check.
				_contentInDatabase = string.IsNullOrEmpty(ContentPath);

				Log.Info(StringLookup.GetString("", 747678052), new object[] { BasePath });
				Database = new ArchiveDatabase(properties);
				// Settings are read only after the database is open. The content key read below is
				// handed to whichever content store is chosen, so it must be loaded before the
				// store is built.
				_containerPassword = Database.GetSetting(StringLookup.GetString("", 1057975733));

				ProfileManager.Instance.Add(this);

				_contentKey = Database.GetSetting(StringLookup.GetString("", 858605945));

				Log.Info(StringLookup.GetString("", 1676545843));
				Database.ExecuteCommand(StringLookup.GetString("", 1961462772));

				if (_contentInDatabase)
				{
					_contentStore = new DatabaseContentStore(Database);
				}
				else
				{
					_contentStore = new FileContentStore(ContentPath, false);
				}
				_contentStore.Key = _contentKey;

				// The group is marked as needing an upgrade when this setting is absent. Upgrade
				// later writes a timestamp setting and clears the flag.
				UpgradeRequired = Database.GetSetting(StringLookup.GetString("", 784561569)) == null;

				InitBlobContainer();
				_folderCache = new FolderCache(this);
				UpdateSearchIndexFromDatabase();
				InitCachedValues();

				_disposed = false;
			}
			catch
			{
				DisposeHelper.SafeDispose(ref Database);
				throw;
			}
		}

		protected override void Dispose(bool disposing)
		{
			// The flag makes repeated Dispose calls no-ops. Base disposal runs before the database
			// is released.
			if (!_disposed)
			{
				base.Dispose(disposing);
				DisposeHelper.SafeDispose(ref Database);

				_disposed = true;

				// Remove the file group from the profile.
				ProfileManager.Instance.Remove(this);
			}
		}

		public override bool WriteRecoveryRecords
		{
			// Recovery records are written only when content is stored on disk.
			get { return !_contentInDatabase; }
		}

		// DB-ACCESS

		#region Folder

		public override long FolderManager_InsertFolder(DatabaseTransaction tx, string folder)
		{
			// Runs in the caller's transaction. The folder name is sent as NVarChar(255), and the
			// new folder ID comes back through a BigInt output parameter.
			using (SqlCommand cmd = Database.CreateCommand(tx))
			{
				cmd.CommandText = StringLookup.GetString("", 2046740274);
				cmd.Parameters.Add(StringLookup.GetString("", 745139566), System.Data.SqlDbType.NVarChar, 255).Value = folder;
				SqlParameter fid = cmd.Parameters.Add(StringLookup.GetString("", 1995889549), SqlDbType.BigInt);
				fid.Direction = ParameterDirection.Output;
				cmd.ExecuteNonQuery();
				return (long)fid.Value;
			}
		}

		#endregion Folder

		#region Alter Folders

		public override long FolderManager_InsertFolderCmb(DatabaseTransaction tx, long fromFolderID, long toFolderID, int folderCount, byte[] folders)
		{
			// The folder count and the packed folder bytes are passed as given. The new ID comes
			// back through a BigInt output parameter.
			using (SqlCommand cmd = Database.CreateCommand(tx))
			{
				cmd.CommandText = StringLookup.GetString("", 863532976);
				cmd.Parameters.AddWithValue(StringLookup.GetString("", 569957344), fromFolderID);
				cmd.Parameters.AddWithValue(StringLookup.GetString("", 1021408312), toFolderID);
				cmd.Parameters.AddWithValue(StringLookup.GetString("", 1374734245), folderCount);
				cmd.Parameters.AddWithValue(StringLookup.GetString("", 480319432), folders);
				var ft = cmd.Parameters.Add(StringLookup.GetString("", 301093486), SqlDbType.BigInt);
				ft.Direction = ParameterDirection.Output;
				cmd.ExecuteNonQuery();
				return (long)ft.Value;
			}
		}

		#endregion Alter Folders

		#region Search Index

		public override IEnumerable<SearchIndex> RetrieveSearchIndexes()
		{
			List<SearchIndex> list = new List<SearchIndex>();

			// The transaction is committed only after the reader has been read to the end. The
			// casts unbox column values, so they must match the column types exactly (int, string,
			// short) or an InvalidCastException is thrown.
			using (DatabaseTransaction tx = Database.BeginTransaction())
			{
				using (SqlCommand cmd = Database.CreateCommand(tx))
				{
					cmd.CommandText = StringLookup.GetString("", 856973753);
					using (SqlDataReader dr = cmd.ExecuteReader())
					{
						while (dr.Read())
						{
							int ssid = (int)dr[StringLookup.GetString("", 1258904054)];
							string dir = (string)dr[StringLookup.GetString("", 1056711004)];
							short version = (short)dr[StringLookup.GetString("", 813803213)];

							list.Add(new ContainerSearchIndex(this, ssid, dir, IndexPath, version));
						}
					}
				}
				tx.Commit();
			}

			return list;
		}

		#endregion Search Index

		#region Statistics

		override protected long? GetStatistics()
		{
			// Statistics are kept as a text setting and parsed back into a nullable number.
			return DelimitedText.ToNullableLong(Database.GetSetting(StringLookup.GetString("", 1612397602)));
		}

		override protected void InvalidateStatistics()
		{
			// Writing null to this setting clears the stored statistics.
			Database.SetSetting(StringLookup.GetString("", 1521555161), null);
		}

		override protected void WriteStatistics()
		{
			Log.Info(StringLookup.GetString("", 1332484854), new object[] { this.FileGroupId });
			Database.SetSetting(StringLookup.GetString("", 1695261651), CachedStatistics.ToString());
			Log.Info(StringLookup.GetString("", 875861215));
		}

		override public long StatisticsSize
		{
			get
			{
				// The size is the sum of the database, the folder cache file and the content
				// store. Any failure is logged and 0 is returned, so a 0 can also mean the size
				// could not be read.
				try
				{
					return Database.DatabaseSize + _folderCache.GetFileSize() + _contentStore.GetSize();
				}
				catch (Exception ex)
				{
					Log.Error(StringLookup.GetString("", 1595069325), ex);
					return 0;
				}
			}
		}
		#endregion Statistics

		#region Storage

		/// <summary>
		/// This must run before a group is opened on new storage. Missing content and index
		/// directories are created (empty paths are skipped) and then the database is created.
		/// </summary>
		internal static void InitializeStorage(StorageProperties properties)
		{
			if (!string.IsNullOrEmpty(properties.ContentPath) && !Directory.Exists(properties.ContentPath))
				Directory.CreateDirectory(properties.ContentPath);
			if (!string.IsNullOrEmpty(properties.IndexPath) && !Directory.Exists(properties.IndexPath))
				Directory.CreateDirectory(properties.IndexPath);

			Log.Info(StringLookup.GetString("", 1715146228) + properties.DatabaseName);
			ArchiveDatabase.CreateDatabase(properties);

			Log.Info(StringLookup.GetString("", 46956149));

			// The 32 random bytes become a 44-character Base64 string. That string is stored as a
			// setting together with a new GUID and the current UTC time.
			System.Security.Cryptography.RandomNumberGenerator rng = System.Security.Cryptography.RandomNumberGenerator.Create();
			byte[] data = new byte[32];
			rng.GetBytes(data);
			string password = Convert.ToBase64String(data);

			// set the password
			using (ArchiveDatabase db = new ArchiveDatabase(properties))
			{
				db.SetSetting(StringLookup.GetString("", 1630888487), password);
				db.SetSetting(StringLookup.GetString("", 578297686), Guid.NewGuid().ToString());
				db.SetSetting(StringLookup.GetString("", 304278709), DateTimeText.Format(DateTime.UtcNow));
			}
		}

		public override DatabaseTransaction CreateTransaction(bool write)
		{
			return Database.BeginTransaction();
		}

		#endregion Storage

		#region Create Search Index

		/// <summary>
		/// The index row and the container directory are made inside one transaction. Commit is
		/// reached only when both the row and the container were created. The directory name under
		/// IndexPath is built from the new ID plus a fixed suffix.
		/// </summary>
		protected override SearchIndex CreateSearchIndex(string folder, int? createWithSearchIndexID)
		{
			int sid;
			string dir;
			SearchIndex searchIndex;
			using (DatabaseTransaction tx = CreateTransaction(true))
			{
				sid = PerformSearchIndexCreation(tx, folder, createWithSearchIndexID);

				dir = Path.Combine(IndexPath,
							FileNames.FromId(sid) + StringLookup.GetString("", 392596769));

				ContainerSearchIndex.CreateSearchIndexContainer(dir, this._containerPassword, folder);

				searchIndex = new ContainerSearchIndex(this, sid, folder, IndexPath, 2);
				tx.Commit();
			}
			return searchIndex;
		}

		/// <summary>
		/// The version is always 2. With no ID, a new row is inserted and the database assigns the
		/// ID through an output parameter; with an ID, the row is written under that ID and the
		/// same ID is returned.
		/// </summary>
		int PerformSearchIndexCreation(DatabaseTransaction tx, string folder, int? searchIndexID)
		{
			// Default search index version is 2
			int version = 2;

			if (searchIndexID == null)
			{
				// create new
				using (SqlCommand cmd = Database.CreateCommand(tx))
				{
					cmd.CommandText = StringLookup.GetString("", 1438012882);
					var outParam = cmd.Parameters.Add(StringLookup.GetString("", 1485879928), SqlDbType.Int);
					outParam.Direction = ParameterDirection.Output;

					cmd.Parameters.AddWithValue(StringLookup.GetString("", 1832082820), folder);
					cmd.Parameters.AddWithValue(StringLookup.GetString("", 1041769790), (short)version);

					cmd.ExecuteNonQuery();

					return (int)outParam.Value;
				}
			}
			else
			{
				using (SqlCommand cmd = Database.CreateCommand(tx))
				{
					cmd.CommandText = StringLookup.GetString("", 1192746672);

					cmd.Parameters.AddWithValue(StringLookup.GetString("", 1179070728), searchIndexID.Value);
					cmd.Parameters.AddWithValue(StringLookup.GetString("", 697817912), folder);
					cmd.Parameters.AddWithValue(StringLookup.GetString("", 1017336102), (short)version);

					cmd.ExecuteNonQuery();

					return searchIndexID.Value;
				}
			}
		}

		#endregion Create Search Index

		#region DBStorage

		override protected bool IsSufficientSpaceAvailable(long neededSpace)
		{
			// 100 MB is 104,857,600 bytes, which must be free beyond neededSpace. For example,
			// neededSpace of 50 MB requires 150 MB free on the index path, and also on the content
			// path when content is on disk.
			const long minimumFreeSpace = 100 * 1024 * 1024; // 100MB

			if (!_contentInDatabase && PathHelper.GetAvailableFreeSpace(ContentPath) < minimumFreeSpace + neededSpace)
				return false;

			if (PathHelper.GetAvailableFreeSpace(IndexPath) < minimumFreeSpace + neededSpace)
				return false;

			return true;
		}

		override protected bool GetMimeEntityDataByHash(DatabaseTransaction tx,
									string hash, out long container, out int entry, out bool isDecoded)
		{
			// Looks up the 40-character hash. With no row, the out values are -1, -1 and false.
			// Otherwise the columns are read by position, and the third (a smallint) counts as
			// decoded when it is non-zero.
			using (SqlCommand cmd = Database.CreateCommand(tx))
			{
				cmd.CommandText = StringLookup.GetString("", 1559215562);
				SqlParameter p = cmd.Parameters.Add(StringLookup.GetString("", 1675423206), SqlDbType.Char, 40);
				p.Value = hash;

				using (SqlDataReader dr = cmd.ExecuteReader())
				{
					if (!dr.Read())
					{
						container = -1;
						entry = -1;
						isDecoded = false;
						return false;
					}
					else
					{
						container = dr.GetInt64(0);
						entry = dr.GetInt32(1);
						isDecoded = dr.GetInt16(2) != 0;
						return true;
					}
				}
			}
		}

		override protected long InternalWriteMailAndMimeEntity(DatabaseTransaction tx,
															long folderID,
															string messageID, string headerHash, DateTime dateUtc, MessageFlags messageFlags,
															long messageSize,
															CacheEntry mainMimeEntity, long? rrContainer, int? rrEntry,
															string displaySubject, string displayFromOrTo)
		{
			// The message row is inserted first, because its new ID is needed for the MIME entity
			// rows. The root entity is then written with no parent at position 0, in the same
			// transaction.
			Log.Info(StringLookup.GetString("", 408373132), new object[] { folderID });

			long mid;
			SqlParameter mid_p;
			using (SqlCommand cmd = Database.CreateCommand(tx))
			{
				cmd.CommandText = StringLookup.GetString("", 1984779937);
				mid_p = cmd.Parameters.Add(StringLookup.GetString("", 1644468459), SqlDbType.BigInt);
				mid_p.Direction = ParameterDirection.Output;
				cmd.Parameters.Add(StringLookup.GetString("", 440609531), SqlDbType.BigInt).Value = folderID;
				cmd.Parameters.Add(StringLookup.GetString("", 1744804601), SqlDbType.VarChar, 200).Value = messageID;
				cmd.Parameters.Add(StringLookup.GetString("", 1206504323), SqlDbType.Char, 40).Value = headerHash;
				cmd.Parameters.Add(StringLookup.GetString("", 205757887), SqlDbType.DateTime).Value = dateUtc;
				cmd.Parameters.Add(StringLookup.GetString("", 910505428), SqlDbType.Int).Value = (int)messageFlags;
				cmd.Parameters.Add(StringLookup.GetString("", 1484667206), SqlDbType.DateTime).Value = DateTime.UtcNow;
				cmd.Parameters.Add(StringLookup.GetString("", 1984256081), SqlDbType.BigInt).Value = messageSize;
				// The nullable columns start as DBNull and are overwritten only when the caller
				// supplies a value.
				cmd.Parameters.Add(StringLookup.GetString("", 1455216913), SqlDbType.BigInt).Value = DBNull.Value;
				if (rrContainer != null)
					cmd.Parameters[StringLookup.GetString("", 1800501924)].Value = rrContainer;
				cmd.Parameters.Add(StringLookup.GetString("", 784524598), SqlDbType.Int).Value = DBNull.Value;
				if (rrEntry != null)
					cmd.Parameters[StringLookup.GetString("", 780061851)].Value = rrEntry;
				cmd.Parameters.Add(StringLookup.GetString("", 1562676845), SqlDbType.NVarChar).Value = displaySubject;
				cmd.Parameters.Add(StringLookup.GetString("", 1510197729), SqlDbType.NVarChar).Value = displayFromOrTo;

				// execute and collect first parameter value as the inserted message id
				CheckRowCount(cmd.ExecuteNonQuery());
				// The message ID is read from the output parameter, and only after the row count
				// has been checked.
				mid = (long)mid_p.Value;

				Log.Info(StringLookup.GetString("", 2130228377), new object[] { mid });
			}

			// traverse MIME entity
			InternalWriteMimeEntity(tx, mid, null, mainMimeEntity, 0);

			return mid;
		}

		override protected void InternalWriteMimeEntity(DatabaseTransaction tx, long mid, long? parentMimeEntityID, CacheEntry mimeEntity, int mimeEntityPosition)
		{
			long mimeEntityID;
			SqlParameter mimeEntityID_p;
			using (SqlCommand cmd = Database.CreateCommand(tx))
			{
				// Parent and decoded columns start as DBNull. They are filled only for a child
				// entity and for an entity with decoded content.
				cmd.CommandText = StringLookup.GetString("", 81476518);
				mimeEntityID_p = cmd.Parameters.Add(StringLookup.GetString("", 246316544), SqlDbType.BigInt);
				mimeEntityID_p.Direction = ParameterDirection.Output;

				cmd.Parameters.Add(StringLookup.GetString("", 737605420), SqlDbType.BigInt).Value = mid;
				cmd.Parameters.Add(StringLookup.GetString("", 415851787), SqlDbType.BigInt).Value = DBNull.Value;
				cmd.Parameters.Add(StringLookup.GetString("", 166841880), SqlDbType.Int).Value = mimeEntityPosition;
				cmd.Parameters.Add(StringLookup.GetString("", 1691610840), SqlDbType.BigInt).Value = DBNull.Value;
				cmd.Parameters.Add(StringLookup.GetString("", 470936207), SqlDbType.Int).Value = DBNull.Value;
				cmd.Parameters.Add(StringLookup.GetString("", 1279428109), SqlDbType.SmallInt).Value = DBNull.Value;
				cmd.Parameters.Add(StringLookup.GetString("", 1683012031), SqlDbType.Char, 40).Value = DBNull.Value;

				cmd.Parameters.Add(StringLookup.GetString("", 1690135072), SqlDbType.BigInt).Value = mimeEntity.Container.Value;
				cmd.Parameters.Add(StringLookup.GetString("", 1586033289), SqlDbType.Int).Value = mimeEntity.Entry.Value;
				cmd.Parameters.Add(StringLookup.GetString("", 1255830461), SqlDbType.VarChar).Value = mimeEntity.Hash;

				if (parentMimeEntityID != null)
				{
					cmd.Parameters[StringLookup.GetString("", 1825386672)].Value = parentMimeEntityID.Value;
				}

				if (mimeEntity.DecodedContent != null)
				{
					// Decoded content must come with its hash, container and entry. An entity
					// without decoded content must not have a decoded hash either.
					StorageAssert.Check(mimeEntity.DecodedHash != null, StringLookup.GetString("", 561086142));
					StorageAssert.Check(mimeEntity.DecodedContainer != null && mimeEntity.DecodedEntry != null, StringLookup.GetString("", 39374902));
					cmd.Parameters[StringLookup.GetString("", 1402071298)].Value = mimeEntity.DecodedContainer;
					cmd.Parameters[StringLookup.GetString("", 2084458043)].Value = mimeEntity.DecodedEntry;
					cmd.Parameters[StringLookup.GetString("", 1113182029)].Value = mimeEntity.DecodedIsText ? 1 : 0;
					cmd.Parameters[StringLookup.GetString("", 1495188564)].Value = mimeEntity.DecodedHash;
				}
				else
				{
					StorageAssert.Check(mimeEntity.DecodedHash == null, StringLookup.GetString("", 50793192));
				}

				CheckRowCount(cmd.ExecuteNonQuery());
				mimeEntityID = (long)mimeEntityID_p.Value;
			}


			// Children are written after their parent because they need its new ID. Each child's
			// index in Children becomes its position, and the recursion goes as deep as the MIME
			// nesting.
			int chc = mimeEntity.Children.Count;
			for (int i = 0; i < chc; i++)
			{
				CacheEntry child = mimeEntity.Children[i];
				InternalWriteMimeEntity(tx, mid, mimeEntityID, child, i);
			}
		}

		override protected bool MessageDelete(DatabaseTransaction tx,
												long mid)
		{
			using (SqlCommand cmd = Database.CreateCommand(tx))
			{
				cmd.CommandText = StringLookup.GetString("", 435251684);
				cmd.Parameters.Add(StringLookup.GetString("", 1997748371), SqlDbType.BigInt).Value = mid;
				// Returns true when at least one row was deleted, and false when the ID matched
				// nothing.
				return (cmd.ExecuteNonQuery() > 0);
			}
		}

		override public List<MessageListItem> MessageList(string messageID, string headerHash)
		{
			List<MessageListItem> list = new List<MessageListItem>();

			using (DatabaseTransaction tx = Database.BeginTransaction())
			{
				using (SqlCommand cmd = Database.CreateCommand(tx))
				{
					// With a header hash, both the message ID and the hash must match. Without
					// one, the query matches on the message ID alone.
					if (headerHash != null)
					{
						cmd.CommandText = StringLookup.GetString("", 508641905);
						cmd.Parameters.AddWithValue(StringLookup.GetString("", 1988681909), messageID);
						cmd.Parameters.AddWithValue(StringLookup.GetString("", 720383059), headerHash);
					}
					else
					{
						cmd.CommandText = StringLookup.GetString("", 1241114127);
						cmd.Parameters.AddWithValue(StringLookup.GetString("", 467506275), messageID);
					}

					using (SqlDataReader dr = cmd.ExecuteReader())
					{
						while (dr.Read())
						{
							MessageListItem mm = new MessageListItem();
							mm.GroupId = FileGroupId;
							mm.MessageId = dr.GetInt64(0);
							mm.Folder = _folders[dr.GetInt64(1)];
							mm.DateUtc = dr.GetDateTime(2);
							mm.ArchivedUtc = dr.GetDateTime(3);

							mm.Flags = (MessageFlags)dr.GetInt32(4);

							list.Add(mm);
						}
					}
				}
				tx.Commit();
			}

			return list;
		}

		override protected void MessageList(long folderID, bool complete, MessageListResult result)
		{
			using (DatabaseTransaction tx = Database.BeginTransaction())
			{
				using (SqlCommand cmd = Database.CreateCommand(tx))
				{
					// Only the complete query returns the display columns and flags. Otherwise
					// those fields stay unset on each item.
					if (complete)
					{
						cmd.CommandText = StringLookup.GetString("", 1084863503);
					}
					else
					{
						cmd.CommandText = StringLookup.GetString("", 1784994605);
					}

					cmd.Parameters.AddWithValue(StringLookup.GetString("", 701355330), folderID);

					using (SqlDataReader dr = cmd.ExecuteReader())
					{
						while (dr.Read())
						{
							MessageListItem mm = new MessageListItem();
							mm.GroupId = FileGroupId;
							mm.MessageId = dr.GetInt64(0);
							mm.Folder = _folders[folderID];
							mm.DateUtc = dr.GetDateTime(1);
							mm.ArchivedUtc = dr.GetDateTime(2);
							if (complete)
							{
								mm.DisplaySubject = dr.GetString(3);
								mm.DisplayFromOrTo = dr.GetString(4);
								mm.Flags = (MessageFlags)dr.GetInt32(5);
							}

							result.Add(mm);
						}
					}
				}
				tx.Commit();
			}
		}

		override protected void MessageListImap(long folderID, List<MessageInfo> result)
		{
			using (DatabaseTransaction tx = Database.BeginTransaction())
			{
				using (SqlCommand cmd = Database.CreateCommand(tx))
				{
					DateTime? messageDateLimit = null;

					// Limit the listing to items of the last 30 days.
					bool limitToRecent = (!ImapSettings.Enabled ||
						ImapSettings.Current.LimitToRecentItems);

					// The limit applies when IMAP is disabled or when the setting asks for recent
					// items. The cutoff is midnight UTC 30 days before today; for example, a call
					// on the 31st at 15:00 gives the 1st at 00:00. The extra query fragment and
					// its parameter are added only when that limit is set.
					if (limitToRecent)
					{
						DateTime cd = DateTime.UtcNow;
						messageDateLimit = cd.Date.AddDays(-30);
					}

					cmd.CommandText = StringLookup.GetString("", 1052020969) + (messageDateLimit != null ? StringLookup.GetString("", 1626576592) : "");
					cmd.Parameters.AddWithValue(StringLookup.GetString("", 1830032590), folderID);
					if (messageDateLimit != null)
						cmd.Parameters.AddWithValue(StringLookup.GetString("", 1196325998), messageDateLimit.Value);

					using (SqlDataReader dr = cmd.ExecuteReader())
					{
						while (dr.Read())
						{
							MessageInfo mm = new MessageInfo(
								FileGroupId, dr.GetInt64(0), dr.GetDateTime(1), dr.GetInt64(2));
							result.Add(mm);
						}
					}
				}
				tx.Commit();
			}
		}

		override public void MessageRetrieve(long mid, bool includeMimeEntity, MimeEntityLoadLevel includeMimeEntityLevel,
											out FileReference archiveInfo, out CacheEntry mimeEntity)
		{
			using (DatabaseTransaction tx = Database.BeginTransaction())
			{
				using (SqlCommand cmd = Database.CreateCommand(tx))
				{
					cmd.CommandText = StringLookup.GetString("", 616341394);

					cmd.Parameters.Add(StringLookup.GetString("", 771019558), SqlDbType.BigInt).Value = mid;

					using (SqlDataReader dr = cmd.ExecuteReader())
					{
						// A missing message throws here, before any MIME entity is read.
						if (!dr.Read())
							throw new Exception(RalviRio.Storage.SR.DBStorageMailNotFound);

						archiveInfo = new FileReference
						{
							GroupId = FileGroupId,
							MessageId = mid,
							Folder = _folders[dr.GetInt64(0)],
							DisplaySubject = (string)dr[StringLookup.GetString("", 821610142)],
							DisplayFromOrTo = (string)dr[StringLookup.GetString("", 1259571419)],
							DateUtc = (DateTime)dr[StringLookup.GetString("", 241531252)],
							ArchivedUtc = (DateTime)dr[StringLookup.GetString("", 293169097)],
							Size = (long)dr[StringLookup.GetString("", 1173532252)],
							Flags = (int)dr[StringLookup.GetString("", 1308665069)]
						};
					}

				}

				mimeEntity = null;
				if (includeMimeEntity)
				{
					// The entity rows come back flat. The row whose parent column is null is the
					// root, and the other rows are recorded in parents (entity ID to parent ID) so
					// that BuildMimeTree can link them afterwards.
					CacheEntryList mes = new CacheEntryList();
					Dictionary<long, long> parents = new Dictionary<long, long>();

					// retrieve mime entities and get first mime entity
					using (SqlCommand cmd = Database.CreateCommand(tx))
					{
						cmd.CommandText = StringLookup.GetString("", 61792570);

						cmd.Parameters.Add(StringLookup.GetString("", 1663852898), SqlDbType.BigInt).Value = mid;

						using (SqlDataReader dr = cmd.ExecuteReader())
						{
							while (dr.Read())
							{
								CacheEntry mm = new CacheEntry();

								mes.Add(mm);

								mm.Id = (long)dr[StringLookup.GetString("", 767208245)];
								if (dr[StringLookup.GetString("", 1802158614)] != DBNull.Value)
								{
									parents.Add(mm.Id.Value, (long)dr[StringLookup.GetString("", 1806764181)]);
								}
								else
								{
									mimeEntity = mm;
								}

								mm._position = (int)dr[StringLookup.GetString("", 1423169939)];

								// An entity either has its data inline or points to a container
								// entry and hash; only the second kind goes through
								// ResolveEntityData.
								var data = dr[StringLookup.GetString("", 1415842011)] as string;
								if (data != null)
								{
									mm.InlineData = data;
								}
								else
								{
									mm.Container = (long)dr[StringLookup.GetString("", 398430626)];
									mm.Entry = (int)dr[StringLookup.GetString("", 847550202)];
									mm.Hash = (string)dr[StringLookup.GetString("", 1814363469)];
									ResolveEntityData(mm);
								}

								if (dr[StringLookup.GetString("", 67488281)] != DBNull.Value)
								{
									mm.DecodedContainer = (long)dr[StringLookup.GetString("", 1459404537)];
									mm.DecodedEntry = (int)dr[StringLookup.GetString("", 1694976693)];
									mm.DecodedIsText = ((short)dr[StringLookup.GetString("", 231211794)]) == 1;
									if (dr[StringLookup.GetString("", 1885158286)] != DBNull.Value)
									{
										mm.DecodedHash = (string)dr[StringLookup.GetString("", 896407158)];
									}

									// StructureOnly never loads decoded data. TextOnly loads it
									// only when HasNoDecodedData is true or the content type
									// matches one particular value. Every other level always loads
									// it.
									if (includeMimeEntityLevel != MimeEntityLoadLevel.StructureOnly)
									{
										if (includeMimeEntityLevel != MimeEntityLoadLevel.TextOnly ||
											mm.HasNoDecodedData(dr[StringLookup.GetString("", 1842952375)] == DBNull.Value) ||
											mm.ContentType == StringLookup.GetString("", 1073211400))
										{
											// load binary data
											LoadDecodedData(mm);
										}
									}
								}
							}
						}
						// If no row had a null parent, the message is treated as not found.
						if (mimeEntity == null)
							throw new Exception(RalviRio.Storage.SR.DBStorageMailNotFound);

						BuildMimeTree(mimeEntity, mes, parents);
					}
				}

				tx.Commit();
			}
		}

		/// <summary>
		/// Get all folder IDs of messages provided by an array of message IDs
		/// </summary>
		/// <param name="midList">The message IDs</param>
		/// <returns>List of folder IDs</returns>
		override protected IEnumerable<MidFolderPair> InternalGetFolderIDsForMids(long[] midList)
		{
			// An empty array yields nothing and opens no transaction. Because this is an iterator,
			// the transaction stays open while the caller enumerates, and it is committed only
			// when enumeration runs to the end.
			if (midList.Length == 0)
				yield break;

			using (DatabaseTransaction tx = CreateTransaction(false))
			{
				StringBuilder sb = new StringBuilder();
				for (int i = 0; i < midList.Length; i++)
				{
					// The IDs are gathered as comma-joined text and flushed into one query when
					// the text reaches 8000 characters or the last ID has been added. For example,
					// the IDs 5 and 17 make the single list "5,17".
					sb.Append(midList[i].ToString()).Append(',');
					if ((sb.Length < 8000) && ((i != midList.Length - 1) || (sb.Length <= 1)))
						continue;
					// The trailing comma is removed before the list is put into the query text,
					// and a fresh builder starts the next batch.
					sb.Remove(sb.Length - 1, 1);
					using (SqlCommand cmd = Database.CreateCommand(tx))
					{
						cmd.CommandText = String.Format(StringLookup.GetString("", 1607322344), sb.ToString());
						sb = new StringBuilder();
						using (SqlDataReader dr = cmd.ExecuteReader())
						{
							while (dr.Read())
							{
								yield return new MidFolderPair(dr.GetInt64(0), dr.GetInt64(1));
							}
						}
					}
				}
				tx.Commit();
			}
		}

		#endregion DBStorage

		#region Compact Database

		override public void InternalCompactDatabase(ProgressCallback callback)
		{
			// NOP
		}
		#endregion Compact Database

		#region Search

		/// <summary>
		/// Folder IDs are placed into the query text only after NormalizeIdList has re-parsed them;
		/// the date and size bounds go in as parameters. The first condition is joined with one
		/// fragment and each further one with another. Every row goes into result. The returned
		/// list holds only full rows whose subject or from/to column is null, so it stays empty
		/// when idsOnly is set.
		/// </summary>
		override protected List<SearchResultItem> MessageSearchViaDatabase(DatabaseTransaction tx,
													string folderIDs, DateTime? dateRangeFrom, DateTime? dateRangeTo,
													long? sizeMin, long? sizeMax,
													SearchResult result, bool idsOnly)
		{
			List<SearchResultItem> resultList = new List<SearchResultItem>();
			using (SqlCommand cmd = Database.CreateCommand(tx))
			{
				List<string> wherecase = new List<string>();
				if (!string.IsNullOrEmpty(folderIDs))
				{
					string safeFolderIDs = NormalizeIdList(folderIDs);
					// A single ID uses a plain comparison fragment, and a comma-separated list
					// uses the list form.
					if (safeFolderIDs.IndexOf(',') == -1)
					{
						// most cases will have one folder only, no need for IN
						wherecase.Add(StringLookup.GetString("", 1224104565) + safeFolderIDs);
					}
					else
					{
						wherecase.Add(StringLookup.GetString("", 1533556351) + safeFolderIDs + StringLookup.GetString("", 1641917151));
					}
				}
				if (dateRangeFrom != null)
				{
					wherecase.Add(StringLookup.GetString("", 981656701));
					cmd.Parameters.AddWithValue(StringLookup.GetString("", 638114103), dateRangeFrom.Value);
				}
				if (dateRangeTo != null)
				{
					wherecase.Add(StringLookup.GetString("", 2106940344));
					cmd.Parameters.AddWithValue(StringLookup.GetString("", 1573281518), dateRangeTo.Value);
				}
				if (sizeMin != null)
				{
					wherecase.Add(StringLookup.GetString("", 629060674));
					cmd.Parameters.AddWithValue(StringLookup.GetString("", 2092228395), sizeMin.Value);
				}
				if (sizeMax != null)
				{
					wherecase.Add(StringLookup.GetString("", 1415838991));
					cmd.Parameters.AddWithValue(StringLookup.GetString("", 580461156), sizeMax.Value);
				}

				StringBuilder sb;
				if (idsOnly)
				{
					sb = new StringBuilder(StringLookup.GetString("", 824886624));
				}
				else
				{
					sb = new StringBuilder(StringLookup.GetString("", 871650777));
				}

				for (int i = 0; i < wherecase.Count; i++)
				{
					if (i == 0)
						sb.Append(StringLookup.GetString("", 1202019467));
					else
						sb.Append(StringLookup.GetString("", 1024744587));

					sb.Append(wherecase[i]);
				}

				cmd.CommandText = sb.ToString();

				using (SqlDataReader dr = cmd.ExecuteReader())
				{
					while (dr.Read())
					{
						SearchResultItem smm = new SearchResultItem();
						smm.GroupId = FileGroupId;
						smm.MessageId = dr.GetInt64(0);
						if (!idsOnly)
						{
							smm.Folder = _folders[dr.GetInt64(1)];
							smm.DateUtc = dr.GetDateTime(2);
							smm.Flags = (MessageFlags)dr.GetInt32(3);
							smm.Subject = dr[4] as string;
							smm.FromOrTo = dr[5] as string;
							if ((smm.Subject == null) || (smm.FromOrTo == null))
							{
								resultList.Add(smm);
							}
						}
						result.Add(smm);
					}
				}
			}
			return resultList;
		}

		/// <summary>
		/// Each entry is parsed as a long and printed back in invariant form. Surrounding
		/// whitespace is accepted, so " 12, 7" becomes "12,7". An empty or non-numeric entry throws
		/// FormatException, and an out-of-range one throws OverflowException.
		/// </summary>
		private static string NormalizeIdList(string ids)
		{
			string[] parts = ids.Split(',');
			for (int i = 0; i < parts.Length; i++)
				parts[i] = long.Parse(parts[i], NumberStyles.Integer, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
			return string.Join(",", parts);
		}

		override protected void InternalCompatibilityCompleteDisplayFields(List<SearchResultItem> list)
		{
			// NOP
		}
		#endregion Search

		#region Optimized MessageList

		/// <summary>
		/// A chunk is closed once its text reaches 2000 characters. The value that crosses the
		/// limit stays in that chunk, so a chunk can run a little over 2000. Empty input gives an
		/// empty list.
		/// </summary>
		public override IEnumerable<string> CreateCommaLists(List<long> values)
		{
			const int charlimit = 2000;

			var comma = new List<string>();
			StringBuilder sb = new StringBuilder();
			foreach (long value in values)
			{
				if (sb.Length != 0)
					sb.Append(',');

				sb.Append(value);

				if (sb.Length < charlimit)
					continue;

				comma.Add(sb.ToString());
				sb.Length = 0;
			}

			if (sb.Length > 0)
				comma.Add(sb.ToString());

			return comma;
		}

		#endregion Optimized MessageList

		#region Folder Statistics

		public override FolderStatisticsList FolderStatList()
		{
			FolderStatisticsList list = new FolderStatisticsList();

			using (DatabaseTransaction tx = Database.BeginTransaction())
			{
				using (SqlCommand cmd = Database.CreateCommand(tx))
				{
					// Each row is one folder's message count (int) and total size (long), read by
					// position.
					cmd.CommandText = StringLookup.GetString("", 1274070262);

					using (SqlDataReader dr = cmd.ExecuteReader())
					{
						while (dr.Read())
						{
							FolderStatistics m = new FolderStatistics();
							m.Folder = _folders[dr.GetInt64(0)];
							m.Count = dr.GetInt32(1);
							m.Size = dr.GetInt64(2);

							list.Add(m);
						}
					}
				}
				tx.Commit();
			}
			return list;
		}

		#endregion Folder Statistics

		#region Upgrade

		/// <summary>
		/// The upgrade only writes a UTC timestamp setting and clears UpgradeRequired; no data is
		/// changed here.
		/// </summary>
		public override void Upgrade()
		{
			new ProgressUI.UpgradeProgress();

			// Mark as upgraded to the new version.
			Database.SetSetting(StringLookup.GetString("", 1935955801),
				DateTimeText.Format(System.DateTime.UtcNow));
			UpgradeRequired = false;
		}

		#endregion Upgrade
	}
}
