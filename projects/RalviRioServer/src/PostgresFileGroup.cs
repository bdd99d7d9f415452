/*
 * Implements a file group that keeps message metadata in a PostgreSQL database and keeps message
 * content either in that database or in a content directory with a recovery record store beside
 * it. The constructor opens the database, runs schema upgrades and reads milestone markers to set
 * NeedsUpgrade and WriteRecoveryRecords, then opens content storage, statistics, folders and
 * search indexes; InnerCreate prepares a new group on disk and in the database before it is
 * opened. Each message is written as one Mail row plus a tree of MimeEntity rows in the caller's
 * transaction, and read back by rebuilding that tree from a flat row list. Global properties hold
 * the shared state: milestone markers, security key, identity and the cached message count, with
 * identity and dbversion keys also written to the recovery properties when content is file-based.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;

using Npgsql;

using RalviRio.Common.Interfaces;
using RalviRio.Common.Types;

/// <summary>
/// PostgreSQL-backed FileGroup2. The constructor must succeed before any member is used, because
/// every query goes through the database field it opens, and Dispose releases that database.
/// </summary>
internal sealed class PostgresFileGroup:FileGroup2
{
	#region Fields

	private const string _contentDirectory = "Content";
	
	/// <summary>
	/// Opened in the constructor and set to null on failure or Dispose through
	/// DisposeHelper.DisposeAndNull; every SQL member dereferences it directly.
	/// </summary>
	internal PostgresDatabase database;
	/// <summary>
	/// Guards Dispose so a second call does nothing and the group is not removed from the registry
	/// twice.
	/// </summary>
	private bool _disposed;
	/// <summary>
	/// Backing field for WriteRecoveryRecords; true only for file-based content whose recovery
	/// records need no upgrade.
	/// </summary>
	private bool _writeRecoveryRecords;

	/// <summary>
	/// Schema version demanded from RequireDatabaseVersion on open, and stored under "dbversion" in
	/// the recovery properties of a new file-based group.
	/// </summary>
	public const string CompatibleDBVersion = "PG16";

	#endregion

	#region Construction
	
	/// <summary>
	/// Opening order matters: the database must exist before identity, key and markers can be read,
	/// the content store needs the key, and search indexes are opened last because they rely on the
	/// folder manager and the created index group.
	/// </summary>
	internal PostgresFileGroup(IInstanceInfo host, int fileGroupID, string name, bool isCurrent, bool isReadOnly, FileGroupProperties properties)
		: base(host, fileGroupID, name, string.Empty, properties.ContentPath, properties.IndexPath, isCurrent, isReadOnly)
	{
		// Any failure rolls back registration and disposes what was opened so far, then rethrows
		// the original exception.
		try
		{
			// An empty or null ContentPath selects database-held content; the same test is
			// repeated in InnerCreate so creation and opening agree on the layout.
			_useDatabaseForContent = string.IsNullOrEmpty(ContentPath);

			// SQL database ...
			Logger.Info("Opening database '$'...", name);

			//
			// ** Database open **
			//
			database = new PostgresDatabase(properties);
			// Read before registration so the identity is already set when the group becomes
			// visible in the global registry.
			_fileGroupIdentity = database.GetGlobalProperty("fileGroup.identity");
			// Registered early; the catch block removes the entry again if any later step throws.
			FileGroupRegistry.Global.Add(this);

			// get the encryption key, as used for content files
			_fileGroupEncryptionKey = database.GetGlobalProperty("fileGroup.securityKey");

			// **
			// *** Upgrade database as necessary
			// **

			Logger.Info("Checking database version and upgrading if needed...");
			// Runs the version check and upgrade before any content store, statistics or index is
			// opened.
			database.RequireDatabaseVersion(CompatibleDBVersion, true, typeof(PostgresFileGroup).Assembly, "RalviRio.FileGroups.PostgreSQL.SQL", host, new PostgresDatabase.BeforeCommitHandler(PostgreSqlUpgradeScripts.BeforeCommit), new PostgresDatabase.AfterCommitHandler(PostgreSqlUpgradeScripts.AfterCommit));


			// now open stores
			if (_useDatabaseForContent)
			{
				// Database mode has no recovery record store, so _recoveryRecordStore stays null
				// and every use of it is guarded by !_useDatabaseForContent.
				_contentStorage = new ContentStore(database);
			}
			else
			{
				_contentStorage = new ContentFileSystem(ContentPath, false);
				// The recovery store receives the same file group key as the content storage.
				_recoveryRecordStore = new RecoveryRecordStore(ContentPath, _fileGroupEncryptionKey, false);
			}

			// Both storage kinds get the key read from the "fileGroup.securityKey" global
			// property.
			_contentStorage.EncryptionKey = _fileGroupEncryptionKey;

			// check whether the content storage system has the milestone2011 marker (i.e. whether it was upgraded)
			bool needsContentUpgrade = database.GetGlobalProperty("dbversion.milestone2011") == null;
			// A missing marker means the content still needs the upgrade; InnerCreate writes this
			// marker for new groups, so only older groups hit this path.
			if (needsContentUpgrade)
				Logger.Info("Content file system needs upgrade.");

			// check whether the recovery storage system has the milestone2018 marker (i.e. whether it was upgraded)
			bool needsRecoveryUpgrade = database.GetGlobalProperty("dbversion.milestone2018.RecoveryRecordsV2") == null;
			// Recovery records exist only for file-based content, so database mode has nothing to
			// upgrade and just records the marker.
			if (needsRecoveryUpgrade)
			{
				if (_useDatabaseForContent)
				{
					// Stores the current UTC time as the marker value; only the marker's presence
					// is checked elsewhere.
					database.SetGlobalProperty("dbversion.milestone2018.RecoveryRecordsV2", DateTimeSerializer.Serialize(DateTime.UtcNow));
					needsRecoveryUpgrade = false;
				}
				else
				{
					Logger.Info("Recovery system needs upgrade.");
				}
			}

			// check the search index
			bool needsSearchIndexUpgrade = database.GetGlobalProperty("dbversion.milestone2018.searchindex") == null;
			// The search index marker is only read here; Upgrade handles the index through
			// UpgradeSearchIndex.
			if (needsSearchIndexUpgrade)
				Logger.Info("Search index needs upgrade.");

			// check whether recovery records were fixed
			if(database.GetGlobalProperty("dbversion.milestone2024.RecoveryRecordsAreOK") == null)
			{
				// Set when missing without changing NeedsUpgrade, so this marker alone never
				// triggers an upgrade.
				database.SetGlobalProperty("dbversion.milestone2024.RecoveryRecordsAreOK", DateTimeSerializer.Serialize(DateTime.UtcNow));
			}

			// Example: an old file-based group missing only the RecoveryRecordsV2 marker gives
			// NeedsUpgrade true and WriteRecoveryRecords false until Upgrade runs.
			NeedsUpgrade = needsContentUpgrade || needsSearchIndexUpgrade || needsRecoveryUpgrade;
			// Recovery records are written only when content is on disk and the recovery store is
			// already at the current format.
			WriteRecoveryRecords = !_useDatabaseForContent && !needsRecoveryUpgrade;

			// Statistics are set up after the markers and before the search index group is built.
			InitializeStatistics();

			// **
			// *** Search Index ***
			// **
			_searchIndexManager = new LockedIndexGroup(this);
			
			// Folder manager is initialized before the indexes are opened and before any message
			// listing resolves folder IDs through _folderManager.
			FolderManagerInitialize();
			OpenSearchIndexes();
			// Cleared only after every step succeeded, so Dispose on a fully built group does real
			// work.
			_disposed = false;
		}
		catch
		{
			// Undoes the registry entry added right after the database was opened.
			FileGroupRegistry.Global.Remove(this);
			DisposeHelper.DisposeAndNull(ref _searchIndexManager);
			DisposeHelper.DisposeAndNull(ref _contentStorage);
			DisposeHelper.DisposeAndNull(ref database);
			// Plain rethrow keeps the original stack trace for the caller.
			throw;
		}
	}

	#endregion

	#region Disposing

	#region Dispose
	/// <summary>
	/// Base disposal runs first, while the database is still open, then the database is released
	/// and the group leaves the registry.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		// Makes Dispose idempotent; later calls fall through without touching the already nulled
		// database.
		if (_disposed == false)
		{
			base.Dispose(disposing);
			DisposeHelper.DisposeAndNull(ref database);
			_disposed = true;
			FileGroupRegistry.Global.Remove(this);
		}
	}
	#endregion

	#endregion

	#region Properties

	/// <summary>
	/// WriteRecoveryRecords
	/// </summary>
	public override bool WriteRecoveryRecords
	{
		// Returns the value fixed in the constructor and changed again only by Upgrade.
		get { return _writeRecoveryRecords; }

		protected set { _writeRecoveryRecords = value; }
	}

	#endregion

	#region Folder Manager

	/// <summary>
	/// Takes a new FolderID from CreateID and inserts the row with its name in one statement inside
	/// the caller's transaction, returning the ID.
	/// </summary>
	public override long FolderManager_InsertFolder(DatabaseTransaction tx, string folder)
	{
		// this saves one SQL insert since the folder name is saved immediately

		// get new unique ID
		long newFolderID = database.CreateID(tx, "Folder", "FolderID");

		// insert folder
		using(NpgsqlCommand command = database.CreateCommand(tx))
		{
			// The name goes in with the ID, so no later update of the row is needed.
			command.CommandText = "INSERT INTO Folder(FolderID, Name) VALUES(@FolderID, @Name)";

			command.Parameters.Add("@FolderID", NpgsqlTypes.NpgsqlDbType.Bigint).Value = newFolderID;
			command.Parameters.Add("@Name", NpgsqlTypes.NpgsqlDbType.Varchar, -1).Value = folder;

			command.ExecuteNonQuery();
		}

		return newFolderID;
	}

	/// <summary>
	/// Stores a folder combination row with a fresh FolderCmbID; the folders byte array is written
	/// as given, and the new ID is returned.
	/// </summary>
	public override long FolderManager_InsertFolderCmb(DatabaseTransaction tx, long fromFolderID, long toFolderID, int folderCount, byte[] folders)
	{
		// Create new id
		long newFolderCmbID = database.CreateID(tx, "FolderCmb", "FolderCmbID");

		using(NpgsqlCommand command = database.CreateCommand(tx))
		{
			// All five values are bound as parameters whose types Npgsql infers from the CLR
			// values.
			command.CommandText = "INSERT INTO FolderCmb (FolderCmbID, FromFolderID, ToFolderID, FolderCount, Folders) VALUES (@FolderCmbID, @FromFolderID, @ToFolderID, @FolderCount, @Folders)";

			command.Parameters.AddWithValue("@FolderCmbID", newFolderCmbID);
			command.Parameters.AddWithValue("@FromFolderID", fromFolderID);
			command.Parameters.AddWithValue("@ToFolderID", toFolderID);
			command.Parameters.AddWithValue("@FolderCount", folderCount);
			command.Parameters.AddWithValue("@Folders", folders);

			command.ExecuteNonQuery();
		}

		return newFolderCmbID;
	}


	#endregion

	#region Statistics. See FileGroup2.

	/// <summary>
	/// Reads the cached message count from the "stat.numberOfMessages" global property and converts
	/// it with StringNormalizer.ToInt64.
	/// </summary>
	protected override long? GetStatistics()
	{
		return StringNormalizer.ToInt64(database.GetGlobalProperty("stat.numberOfMessages"));
	}
	
	/// <summary>
	/// Writes null to the same property that GetStatistics reads, so the cached count no longer
	/// applies.
	/// </summary>
	protected override void InvalidateStatistics()
	{
		database.SetGlobalProperty("stat.numberOfMessages", null);
	}

	/// <summary>
	/// Persists the in-memory StatisticsNumberOfMessages as a string in the property read by
	/// GetStatistics.
	/// </summary>
	protected override void WriteStatistics()
	{
		Logger.Info("Writing statistics of file group $...", FileGroupID);
		// ToString uses the current culture; the value is read back through
		// StringNormalizer.ToInt64.
		database.SetGlobalProperty("stat.numberOfMessages", StatisticsNumberOfMessages.ToString());
		Logger.Info("Statistics written successfully.");
	}
	#endregion
	
	#region GetStatisticsSize
	/// <summary>
	/// Adds database, search index and content storage sizes; any exception is logged and reported
	/// as 0 bytes rather than thrown.
	/// </summary>
	public override long GetStatisticsSize()
	{
		try
		{
			return database.DatabaseSize + _searchIndexManager.GetFileSize() + _contentStorage.GetFileSize();
		}
		catch (Exception e)
		{
			Logger.Exception("FileGroup.StatisticsSize", e);
			return 0L;
		}
	}

	/// <summary>
	/// Same three sizes as GetStatisticsSize, but separated and without a catch, so failures reach
	/// the caller.
	/// </summary>
	public override void GetStatisticsSizeEx(out long databaseFileBytes, out long contentFileBytes, out long indexFileBytes)
	{
		databaseFileBytes = database.DatabaseSize;
		contentFileBytes = _contentStorage.GetFileSize();
		indexFileBytes = _searchIndexManager.GetFileSize();
	}
	#endregion

	#region Methods

	#region InnerCreate
	/// <summary>
	/// Creates the on-disk folders, the database, a new key and identity, and milestone markers;
	/// the group can then be opened by the constructor without triggering an upgrade.
	/// </summary>
	internal new static void InnerCreate(FileGroupProperties properties)
	{
		// Same rule as the constructor: no content path means content lives in the database.
		bool useDatabaseForContent = string.IsNullOrEmpty(properties.ContentPath);

		// content file system
		if (!useDatabaseForContent)
			ContentFileSystem.Create(properties.ContentPath, false);

		// it is safe to not exist the index path
		if (!string.IsNullOrEmpty(properties.IndexPath))
			Directory.CreateDirectory(properties.IndexPath);

		// database
		Logger.Info("Creating database ...");
		// The database must exist before the global properties below can be written into it.
		PostgresDatabase.CreateFileGroupDatabase(properties);

		Logger.Info("Creating a new filegroup security key...");
		// 256 / 8 gives a 32-byte key from a cryptographic random generator; Base64 turns it into
		// a 44-character string for storage as a property.
		RandomNumberGenerator rng = RandomNumberGenerator.Create();
		byte[] b = new byte[256 / 8];
		rng.GetBytes(b);
		string securityKey = Convert.ToBase64String(b);

		// One timestamp is shared by all markers so the database and the recovery properties
		// record the same value.
		string now = DateTimeSerializer.Serialize(DateTime.UtcNow);			
		string identity = Guid.NewGuid().ToString();

		// decorate fields
		using (PostgresDatabase db = new PostgresDatabase(properties))
		{
			// The key is stored in the database and read back by the constructor for the content
			// and recovery stores.
			db.SetGlobalProperty("fileGroup.securityKey", securityKey);
			db.SetGlobalProperty("fileGroup.identity", identity);

			// don't upgrade the database of a new filegroup
			db.SetGlobalProperty("dbversion.milestone2011", now);
			// Writing every milestone marker makes the constructor see no pending upgrade, so
			// NeedsUpgrade starts false for a new group.
			db.SetGlobalProperty("dbversion.milestone2018.searchindex", now);
			db.SetGlobalProperty("dbversion.milestone2018.RecoveryRecordsV2", now);
			db.SetGlobalProperty("dbversion.milestone2024.RecoveryRecordsAreOK", now);
		}

		// content storage
		if (!useDatabaseForContent)
		{
			// Opened with the same key so the recovery store of the new group matches the one the
			// constructor will create.
			RecoveryRecordStore recoveryStore = new RecoveryRecordStore(properties.ContentPath, securityKey, false);
			// Mirrors identity, schema version and markers into the recovery properties, the same
			// keys SetGlobalProperty mirrors later.
			recoveryStore.WriteRecoveryProperties(delegate(RecoveryProperties prop)
			{
				prop["fileGroup.identity"] = identity;
				prop["dbversion"] = CompatibleDBVersion;

				// don't upgrade the database of a new filegroup
				prop["dbversion.milestone2011"] = now;
				prop["dbversion.milestone2018.searchindex"] = now;
				prop["dbversion.milestone2018.RecoveryRecordsV2"] = now;
				prop["dbversion.milestone2024.RecoveryRecordsAreOK"] = now;
			}
			);
		}
	}
	#endregion
	
	#region Search Index Manager

	#region CreateTransaction
	/// <summary>
	/// The write flag is ignored; reads and writes get the same kind of database transaction.
	/// </summary>
	public override DatabaseTransaction CreateTransaction(bool write)
	{
		return database.CreateTransaction();
	}
	#endregion

	#region ISearchIndexStore Members
	/// <summary>
	/// Inserts the SearchIndex row, creates the index files, builds the LuceneSearchIndex object
	/// and commits only after all three succeed.
	/// </summary>
	protected override SearchIndexBase CreateSearchIndex(string folder, int? createWithSearchIndexID)
	{
		SearchIndexBase result;
		using(DatabaseTransaction tx = CreateTransaction(true))
		{
			// A null createWithSearchIndexID lets InsertSearchIndex allocate a new ID; a given
			// value is used as it is.
			int searchIndexID = InsertSearchIndex(tx, folder, createWithSearchIndexID);
			// The file name is derived from the search index ID through
			// PasswordHasher.CreateIndexName plus ".dat", placed under IndexPath.
			LuceneSearchIndex.Create(Path.Combine(IndexPath, PasswordHasher.CreateIndexName(searchIndexID) + ".dat"), _fileGroupIdentity, folder);
			
			// create SearchIndex object
			result = new LuceneSearchIndex(this, searchIndexID, folder, this.IndexPath, 2);
			// Commit is the last step, so a failure while creating the index files or object
			// leaves the transaction uncommitted.
			tx.Commit();
		}
		return result;
	}

	/// <summary>
	/// Returns the ID used, either the one passed in or a new one from CreateID narrowed to int.
	/// </summary>
	private int InsertSearchIndex(DatabaseTransaction tx, string folder, int? searchIndexID)
	{
		// Written as version 2, the same value handed to the LuceneSearchIndex constructor in
		// CreateSearchIndex.
		int version = 2;

		// create new search index
		if (searchIndexID == null)
			searchIndexID = (int)database.CreateID(tx, "SearchIndex", "SearchIndexID");

		// save new id in db with empty version because the actual index files do not exist until the next commit
		using (NpgsqlCommand command = database.CreateCommand(tx))
		{
			// "version" is quoted in the SQL statement.
			command.CommandText = "INSERT INTO SearchIndex (SearchIndexID, Name, \"version\") VALUES (@SearchIndexID, @Folder, @Version)";

			command.Parameters.AddWithValue("@SearchIndexID", searchIndexID.Value);
			command.Parameters.AddWithValue("@Folder", folder);
			// Cast to short so the inferred parameter type is smallint.
			command.Parameters.AddWithValue("@Version", (short) version);

			command.ExecuteNonQuery();
		}
		return searchIndexID.Value;
	}
	#endregion

	#region IsSufficientSpaceAvailable
	/// <summary>
	/// Keeps 100 MiB free on each checked volume in addition to the requested space; example:
	/// neededSpace of 10 MiB needs 110 MiB (115,343,360 bytes) free on both content and index
	/// volumes.
	/// </summary>
	protected override bool IsSufficientSpaceAvailable(long neededSpace)
	{
		// 1024 * 1024 * 100 = 104,857,600 bytes.
		long REQUIRED_FREE_SPACE_ON_DISK = 1024 * 1024 * 100;

		// content
		if (!_useDatabaseForContent && FileNameHelper.SafeGetAvailableFreeSpace(ContentPath) < REQUIRED_FREE_SPACE_ON_DISK + neededSpace)
			return false;

		// index
		if (FileNameHelper.SafeGetAvailableFreeSpace(IndexPath) < REQUIRED_FREE_SPACE_ON_DISK + neededSpace)
			return false;

		// Reached only when the index volume and, for file-based content, the content volume both
		// have room.
		return true;
	}

	#endregion
	#endregion

	#region Write To FileGroup

	#region GetMimeEntityDataByHash
	/// <summary>
	/// Finds stored content with the given hash so an identical MIME body can reuse its container
	/// and entry; returns false with -1, -1, false when no row matches.
	/// </summary>
	protected override bool GetMimeEntityDataByHash(DatabaseTransaction tx, string hash, out long container, out int entry, out bool isDecoded)
	{
		using (NpgsqlCommand command = database.CreateCommand(tx))
		{
			command.CommandText = "SELECT ContentContainer, ContentEntry, ContentIsDecoded FROM MimeEntity WHERE ContentHash = @ContentHash";
			// Hash bound as char(40), the same type used for ContentHash when MIME entities are
			// written.
			command.Parameters.Add("@ContentHash", NpgsqlTypes.NpgsqlDbType.Char, 40).Value = hash;

			using (NpgsqlDataReader dr = command.ExecuteReader(CommandBehavior.Default))
			{
				if (!dr.Read())
				{
					container = -1;
					entry = -1;
					isDecoded = false;
					return false;
				}
				// With several matching rows only the first one returned is used.
				container = dr.GetInt64(0);
				entry = dr.GetInt32(1);
				isDecoded = dr.GetInt16(2) != 0; // because the db does not have boolean support
				return true;
			}
		}
	}
	#endregion

	#region InternalWriteMailAndMimeEntity
	/// <summary>
	/// Allocates a MailID, inserts the Mail row, then writes the whole MIME tree under it, all in
	/// the caller's transaction.
	/// </summary>
	protected override long InternalWriteMailAndMimeEntity(DatabaseTransaction tx, long folderID, string messageID, string headerHash, DateTime dateUtc, DateTime arcDateUtc, MessageFlags messageFlags, long messageSize, EmailValidator mainMimeEntity, string displaySubject, string displayFromOrTo)
	{
		// get new id
		long mailID = database.CreateID(tx, "Mail", "MailID");

		Logger.Info("Start writing e-mail message to database; folder ID is $", folderID);
		using (NpgsqlCommand cmd = database.CreateCommand(tx))
		{
			// Both dates lose their kind so the UTC values are written unchanged into the
			// timestamp columns.
			dateUtc = DateTime.SpecifyKind(dateUtc, DateTimeKind.Unspecified);
			arcDateUtc = DateTime.SpecifyKind(arcDateUtc, DateTimeKind.Unspecified);

			// RRContainer and RREntry are always inserted as null here.
			cmd.CommandText = @"INSERT INTO Mail (MailID, FolderID, MessageID, HeaderHash, Date, Flags, ArcDate, Size, RRContainer, RREntry, DisplaySubject, DisplayFromOrTo)
                        VALUES (@MailID, @FolderID, @MessageID, @HeaderHash, @Date, @Flags, @ArcDate, @Size, null, null, @DisplaySubject, @DisplayFromOrTo)";

			cmd.Parameters.Add("@MailID", NpgsqlTypes.NpgsqlDbType.Bigint).Value = mailID;

			cmd.Parameters.Add("@FolderID", NpgsqlTypes.NpgsqlDbType.Bigint).Value = folderID;
			// A null message ID or header hash is stored as SQL NULL.
			cmd.Parameters.Add("@MessageID", NpgsqlTypes.NpgsqlDbType.Varchar, 200).Value = (object)messageID ?? DBNull.Value;
			cmd.Parameters.Add("@HeaderHash", NpgsqlTypes.NpgsqlDbType.Char, 40).Value = (object)headerHash ?? DBNull.Value;
			cmd.Parameters.Add("@Date", NpgsqlTypes.NpgsqlDbType.Timestamp).Value = dateUtc;
			cmd.Parameters.Add("@Flags", NpgsqlTypes.NpgsqlDbType.Integer).Value = (int)messageFlags;
			cmd.Parameters.Add("@ArcDate", NpgsqlTypes.NpgsqlDbType.Timestamp).Value = arcDateUtc;
			cmd.Parameters.Add("@Size", NpgsqlTypes.NpgsqlDbType.Bigint).Value = messageSize;
			cmd.Parameters.Add("@DisplaySubject", NpgsqlTypes.NpgsqlDbType.Varchar).Value = displaySubject;
			cmd.Parameters.Add("@DisplayFromOrTo", NpgsqlTypes.NpgsqlDbType.Varchar).Value = displayFromOrTo;

			int cntRows = cmd.ExecuteNonQuery();
			// Fails the write unless the insert reported the expected row count.
			CheckRecordAffected(cntRows);

			Logger.Info("Written e-mail message has MailID $", mailID);
		}

		// write Mime Entities
		InternalWriteMimeEntity(tx, mailID, null, mainMimeEntity, 0);

		return mailID;

	}
	#endregion

	#region InternalWriteMimeEntity
	/// <summary>
	/// Inserts one MimeEntity row and then calls itself for each child, so rows are written
	/// depth-first with each child pointing to its parent's new ID.
	/// </summary>
	protected override void InternalWriteMimeEntity(DatabaseTransaction tx, long mid, long? parentMimeEntityID, EmailValidator mimeEntity, int mimeEntityPosition)
	{
		// New ID for mime entity
		long mimeEntityID = database.CreateID(tx, "MimeEntity", "MimeEntityID");

		// Write Mime Entity to db
		using (NpgsqlCommand cmd = database.CreateCommand(tx))
		{
			cmd.CommandText = @"INSERT INTO MimeEntity (MimeEntityID, MailID, ParentMimeEntityID, ""position"", ContentContainer, ContentEntry, ContentIsDecoded, ContentHash, HeaderContainer, HeaderEntry, HeaderHash)
                    VALUES (@MimeEntityID, @MailID, @ParentMimeEntityID, @Position, @ContentContainer, @ContentEntry, @ContentIsDecoded, @ContentHash, @HeaderContainer, @HeaderEntry, @HeaderHash)";

			cmd.Parameters.Add("@MimeEntityID", NpgsqlTypes.NpgsqlDbType.Bigint).Value = mimeEntityID;
			cmd.Parameters.Add("@MailID", NpgsqlTypes.NpgsqlDbType.Bigint).Value = mid;
			// Starts as NULL and is replaced below only for non-root entities.
			cmd.Parameters.Add("@ParentMimeEntityID", NpgsqlTypes.NpgsqlDbType.Bigint).Value = DBNull.Value;
			cmd.Parameters.Add("@Position", NpgsqlTypes.NpgsqlDbType.Integer).Value = mimeEntityPosition;
			// Content columns default to NULL and are filled only when the entity carries data.
			cmd.Parameters.Add("@ContentContainer", NpgsqlTypes.NpgsqlDbType.Bigint).Value = DBNull.Value;
			cmd.Parameters.Add("@ContentEntry", NpgsqlTypes.NpgsqlDbType.Integer).Value = DBNull.Value;
			cmd.Parameters.Add("@ContentIsDecoded", NpgsqlTypes.NpgsqlDbType.Smallint).Value = DBNull.Value;
			cmd.Parameters.Add("@ContentHash", NpgsqlTypes.NpgsqlDbType.Char, 40).Value = DBNull.Value;
			// HeaderContainer and HeaderEntry are nullable, so .Value throws if either is unset.
			cmd.Parameters.Add("@HeaderContainer", NpgsqlTypes.NpgsqlDbType.Bigint).Value = mimeEntity.HeaderContainer.Value;
			cmd.Parameters.Add("@HeaderEntry", NpgsqlTypes.NpgsqlDbType.Integer).Value = mimeEntity.HeaderEntry.Value;
			cmd.Parameters.Add("@HeaderHash", NpgsqlTypes.NpgsqlDbType.Varchar).Value = mimeEntity.HeaderHash;

			if (parentMimeEntityID != null)
				cmd.Parameters["@ParentMimeEntityID"].Value = parentMimeEntityID.Value;

			// Invariant: an entity with data must have a content hash and a container and entry;
			// an entity without data must have no hash.
			if (mimeEntity.Data != null)
			{
				Guard.Check(mimeEntity.ContentHash != null, "FileGroup.InternalWriteMimeEntity:MEDN");
				// Write real content
				Guard.Check(mimeEntity.ContentContainer != null && mimeEntity.ContentEntry != null, "FileGroup.InternalWriteMimeEntity:COCE");
				cmd.Parameters["@ContentContainer"].Value = mimeEntity.ContentContainer;
				cmd.Parameters["@ContentEntry"].Value = mimeEntity.ContentEntry;
				// Stored as smallint 1 or 0; MessageRetrieve treats 1 as true.
				cmd.Parameters["@ContentIsDecoded"].Value = mimeEntity.ContentIsDecoded ? 1 : 0; // because the db does not have boolean support
				cmd.Parameters["@ContentHash"].Value = mimeEntity.ContentHash;
			}
			else
			{
				Guard.Check(mimeEntity.ContentHash == null, "FileGroup.InternalWriteMimeEntity:DNUL");
			}

			// Checked after the conditional columns are set, so a failed guard never reaches the
			// insert.
			int cntRows = cmd.ExecuteNonQuery();
			CheckRecordAffected(cntRows);
		}

		// write children of this mime entity recursively
		int numSubEntities = mimeEntity.ChildEntities.Count;
		// Child position is its index in ChildEntities, e.g. the third child gets position 2.
		for (int i = 0; i < numSubEntities; i++)
		{
			var subEntity = mimeEntity.ChildEntities[i];
			InternalWriteMimeEntity(tx, mid, mimeEntityID, subEntity, i);
		}
	}
	#endregion		
	#endregion		
	
	#region Message List and Delete

	#region MessageDelete
	/// <summary>
	/// Returns true only if exactly one Mail row and at least one MimeEntity row were removed; both
	/// deletes run even when the first finds nothing.
	/// </summary>
	protected override bool MessageDelete(DatabaseTransaction tx, long mid)
	{
		using (NpgsqlCommand cmd = database.CreateCommand(tx))
		{
			cmd.CommandText = "DELETE FROM Mail WHERE MailID = @MailID";
			cmd.Parameters.Add("@MailID", NpgsqlTypes.NpgsqlDbType.Bigint).Value = mid;
			bool result = cmd.ExecuteNonQuery() == 1;

			// The command is reused, so the bound @MailID parameter carries over to the second
			// statement.
			cmd.CommandText = "DELETE FROM MimeEntity WHERE MailID = @MailID";
			return (cmd.ExecuteNonQuery() > 0) && result;
		}
	}
	#endregion

	#region MessageListForGetRequiredAction
	/// <summary>
	/// Lists messages with the given Message-ID, narrowed to one MailID when mid is given; no match
	/// gives an empty list.
	/// </summary>
	public override List<MessageInfo> MessageListForGetRequiredAction(string messageID, long? mid)
	{
		List<MessageInfo> result = new List<MessageInfo>();

		using (DatabaseTransaction tx = database.CreateTransaction())
		{
			using (NpgsqlCommand cmd = database.CreateCommand(tx))
			{
				// The MailID condition and its parameter are added together, so the SQL text and
				// the parameter set always match.
				cmd.CommandText = "SELECT MailID, FolderID, Date, ArcDate, Flags, HeaderHash FROM Mail WHERE MessageID = @MessageID" + (mid != null ? " AND MailID = @MailID" : "");
				cmd.Parameters.AddWithValue("@MessageID", messageID);
				if (mid != null)
					cmd.Parameters.AddWithValue("@MailID", mid.Value);

				using (NpgsqlDataReader dr = cmd.ExecuteReader(CommandBehavior.Default))
				{
					while (dr.Read())
					{
						MessageInfo ri = new MessageInfo();
						ri.Gid = FileGroupID;
						ri.Mid = dr.GetInt64(0);
						// Folder IDs are turned into folder objects through _folderManager.
						ri.Folder = _folderManager[dr.GetInt64(1)];
						ri.Date = dr.GetDateTime(2);
						ri.ArcDate = dr.GetDateTime(3);
						ri.Flags = (MessageFlags)dr.GetInt32(4);
						// The as cast turns a NULL header hash into null instead of throwing.
						ri.HeaderHash = dr[5] as string;
						result.Add(ri);
					}
				}
			}
			tx.Commit();
		}
		return result;
	}
	#endregion

	#region MessageList
	/// <summary>
	/// Fills result with every message in one folder; complete adds Message-ID, header hash and
	/// flags to the columns read.
	/// </summary>
	protected override void MessageList(long folderID, bool complete, MessageInfoList result)
	{
		using (DatabaseTransaction tx = database.CreateTransaction())
		{
			using (NpgsqlCommand cmd = database.CreateCommand(tx))
			{
				if (complete)
				{
					cmd.CommandText = "SELECT MailID, Date, ArcDate, MessageID, HeaderHash, Flags FROM Mail WHERE FolderID = @FolderID";
				}
				else
				{
					cmd.CommandText = "SELECT MailID, Date, ArcDate FROM Mail WHERE FolderID = @FolderID";
				}

				cmd.Parameters.AddWithValue("@FolderID", folderID);

				using (NpgsqlDataReader dr = cmd.ExecuteReader(CommandBehavior.Default))
				{
					while (dr.Read())
					{
						MessageInfo ri = new MessageInfo();
						ri.Gid = FileGroupID;
						ri.Mid = dr.GetInt64(0);
						// The folder comes from the argument, since every row shares it.
						ri.Folder = _folderManager[folderID];
						ri.Date = dr.GetDateTime(1);
						ri.ArcDate = dr.GetDateTime(2);
						// Columns 3 to 5 exist only in the complete query, so they are read only
						// in that case.
						if (complete)
						{
							ri.MessageID = dr[3] as string;
							ri.HeaderHash = dr[4] as string;
							ri.Flags = (MessageFlags)dr.GetInt32(5);
						}
						result.Add(ri);
					}
				}
			}
			tx.Commit();
		}
	}
	#endregion
	
	#region MessageListImap
	/// <summary>
	/// Lists ID, date and size of every message in a folder for IMAP use, adding them to the
	/// caller's list.
	/// </summary>
	protected override void MessageListImap(long folderID, List<ImapMessage> result)
	{
		using (DatabaseTransaction tx = database.CreateTransaction())
		{
			using (NpgsqlCommand cmd = database.CreateCommand(tx))
			{
				cmd.CommandText = "SELECT MailID, Date, Size FROM Mail WHERE FolderID = @FolderID";
				cmd.Parameters.AddWithValue("@FolderID", folderID);

				using (NpgsqlDataReader dr = cmd.ExecuteReader(CommandBehavior.Default))
				{
					while (dr.Read())
					{
						ImapMessage result1 = new ImapMessage(FileGroupID, dr.GetInt64(0), dr.GetDateTime(1), dr.GetInt64(2));
						result.Add(result1);
					}
				}
			}
			tx.Commit();
		}
	}
	#endregion



	#endregion		
	
	#region MessageRetrieve
	/// <summary>
	/// Reads one message's Mail row and, when requested, its MIME tree in one transaction; throws
	/// ServerException with ResourceNotFound when the MailID does not exist.
	/// </summary>
	public override void MessageRetrieve(long mid, bool includeMimeEntity, FileGroup2.MimeDetailLevel includeMimeEntityLevel, out MessageArchiveInfo archiveInfo, out EmailValidator mimeEntity)
	{
		using (DatabaseTransaction tx = database.CreateTransaction())
		{
			// Read Mail Header
            using (NpgsqlCommand cmd = database.CreateCommand(tx))
			{
				cmd.CommandText = @"SELECT FolderID, MessageID, HeaderHash, Date, Flags, ArcDate, Size
                        FROM Mail
                        WHERE MailID = @MailID";
				cmd.Parameters.Add("@MailID", NpgsqlTypes.NpgsqlDbType.Bigint).Value = mid;

				using (NpgsqlDataReader dr = cmd.ExecuteReader(CommandBehavior.Default))
				{
					if (!dr.Read())
					{
						throw new ServerException(RalviRio.Storage.SR.DBStorageMailNotFound, ApiErrorCode.ResourceNotFound);
					}

					archiveInfo = new MessageArchiveInfo();
					archiveInfo.Gid = FileGroupID;
					archiveInfo.Mid = mid;
					// FolderID is resolved to a folder object through _folderManager.
					archiveInfo.Folder = _folderManager[(long)dr["FolderID"]];
					archiveInfo.MessageID = dr["MessageID"] as string;
					archiveInfo.HeaderHash = dr["HeaderHash"] as string;
					archiveInfo.DateUtc = (DateTime)dr["Date"];
					archiveInfo.ArcDateUtc = (DateTime)dr["ArcDate"];
					archiveInfo.Size = (long)dr["Size"];
					// Flags is read as a plain int here, unlike the MessageFlags cast used in the
					// list methods.
					archiveInfo.Flags = (int)dr["Flags"];
				}
			}



			// Stays null when includeMimeEntity is false, so callers get archive info only.
			mimeEntity = null;
			if (includeMimeEntity)
			{
				MimeEntityList flat = new MimeEntityList();
				// Maps each child MimeEntityID to its parent's ID; the flat list and this map are
				// turned into a tree by MessageReadArrangeMimeEntities.
				Dictionary<long, long> parentIDs = new Dictionary<long, long>();

				// Read Mime Entities for this mail from database
                using (NpgsqlCommand cmd = database.CreateCommand(tx))
				{
                    cmd.CommandText = @"SELECT MimeEntityID, ParentMimeEntityID, ""position"", HeaderString, HeaderContainer, HeaderEntry, HeaderHash, ContentContainer, ContentEntry, ContentIsDecoded, ContentHash
                            FROM MimeEntity
                            WHERE MailID = @MailID";
                    cmd.Parameters.Add("@MailID", NpgsqlTypes.NpgsqlDbType.Bigint).Value = mid;

					using (NpgsqlDataReader dr = cmd.ExecuteReader(CommandBehavior.Default))
					{
						while (dr.Read())
						{
							EmailValidator entity = new EmailValidator();
							flat.Add(entity);
							entity.MimeEntityID = (long)dr["MimeEntityID"];
							if (dr["ParentMimeEntityID"] != DBNull.Value)
							{
								parentIDs.Add(entity.MimeEntityID.Value, (long)dr["ParentMimeEntityID"]);
							}
							else
							{
								// A row without a parent is the root entity returned to the
								// caller.
								mimeEntity = entity;
							}
							entity.__Position = (int)dr["Position"];

							// The header is either stored inline in HeaderString or read from
							// content storage using container, entry and hash.
							string headerString = dr["HeaderString"] as string;
							if (headerString != null)
							{
								entity.HeaderString = headerString;
							}
							else
							{
								entity.HeaderContainer = (long)dr["HeaderContainer"];
								entity.HeaderEntry = (int)dr["HeaderEntry"];
								entity.HeaderHash = (string)dr["HeaderHash"];
								InternalCompleteMimeEntityHeaderStringFromContentFS(entity);
							}

							// Entities without a content container have no stored body, so content
							// fields and data loading are skipped.
							if (dr["ContentContainer"] != DBNull.Value)
							{
								entity.ContentContainer = (long)dr["ContentContainer"];
								entity.ContentEntry = (int)dr["ContentEntry"];
								// Mirrors the 1/0 smallint written by InternalWriteMimeEntity.
								entity.ContentIsDecoded = (short)dr["ContentIsDecoded"] == 1; // 1 == true
								if (dr["ContentHash"] != DBNull.Value)
								{
									entity.ContentHash = (string)dr["ContentHash"];
								}

								// Retrieve content?
								if (includeMimeEntityLevel != MimeDetailLevel.None)
								{
									// None loads no data; Body loads only body entities (the root
									// flag is passed to IsBody) and application/ms-tnef parts; any
									// other level loads data for every entity with content.
									if (includeMimeEntityLevel != MimeDetailLevel.Body || entity.IsBody(dr["ParentMimeEntityID"] == DBNull.Value) || entity.ContentType == "application/ms-tnef")
									{
										InternalRetrieveMimeEntityData(entity);
									}
								}
							}
						}
					}
					
					// No parentless row means no MIME tree can be built, e.g. when the Mail row
					// has no MimeEntity rows at all.
					if (mimeEntity == null)
					{
						throw new Exception(RalviRio.Storage.SR.DBStorageMailNotFound);
					}

					// Arrange mime entities
					MessageReadArrangeMimeEntities(mimeEntity, flat, parentIDs);
				}
			}
			tx.Commit();
		}
	}
	#endregion


	#region Recovery

	#region GetRecoveryRecordsForMids_PrepareMimeEntityReader
	/// <summary>
	/// Runs a reader over all MIME entities of an inclusive MailID range, sorted by MailID, with
	/// MailID as the last column.
	/// </summary>
	protected override DbDataReader GetRecoveryRecordsForMids_PrepareMimeEntityReader(DbCommand command, long firstMid, long lastMid)
	{
		(command as NpgsqlCommand).CommandText = @"SELECT MimeEntityID, ParentMimeEntityID, ""position"", HeaderString, HeaderContainer, HeaderEntry, HeaderHash, ContentContainer, ContentEntry, ContentIsDecoded, ContentHash, MailID
                                  FROM MimeEntity
                                 WHERE MailID >= @firstMid AND MailID <= @lastMid
                                 ORDER BY MailID";

		// The incoming DbCommand must be an NpgsqlCommand; otherwise the as cast gives null and
		// the parameter calls throw.
		NpgsqlCommand nCommand = (command as NpgsqlCommand);
		nCommand.Parameters.Add("@firstMid", NpgsqlTypes.NpgsqlDbType.Bigint).Value = firstMid;
		nCommand.Parameters.Add("@lastMid", NpgsqlTypes.NpgsqlDbType.Bigint).Value = lastMid;

		return nCommand.ExecuteReader(CommandBehavior.Default);
	}
	#endregion

	#region GetRecoveryRecordsForMids_PrepareMailReader
	/// <summary>
	/// Runs a reader over the Mail rows of the same inclusive MailID range; unlike the MIME entity
	/// reader, it sets no order.
	/// </summary>
	protected override DbDataReader GetRecoveryRecordsForMids_PrepareMailReader(DbCommand command, long firstMid, long lastMid)
	{
        (command as NpgsqlCommand).CommandText = @"SELECT FolderID, MessageID, HeaderHash, Date, Flags, ArcDate, Size, MailID, DisplaySubject, DisplayFromOrTo
                                  FROM Mail
                                 WHERE MailID >= @firstMid AND MailID <= @lastMid";

		NpgsqlCommand nCommand = (command as NpgsqlCommand);
		nCommand.Parameters.Add("@firstMid", NpgsqlTypes.NpgsqlDbType.Bigint).Value = firstMid;
		nCommand.Parameters.Add("@lastMid", NpgsqlTypes.NpgsqlDbType.Bigint).Value = lastMid;

		return nCommand.ExecuteReader(CommandBehavior.Default);
	}
	#endregion

	#region InternalGetFolderIDsForMids

	/// <summary>
	/// Lazily yields MailID and FolderID pairs for the given IDs, querying the database in batches
	/// of about 8000 characters of comma-separated IDs; MailIDs without a Mail row are left out.
	/// </summary>
	protected override IEnumerable<FileGroup2.MidFolderPair> InternalGetFolderIDsForMids(long[] midList)
	{
		// An empty array yields nothing and never opens a transaction.
		if (midList.Length == 0)
			yield break;

		// Because this is an iterator, the transaction stays open while the caller enumerates, and
		// Commit runs only when enumeration finishes.
		using (DatabaseTransaction tx = CreateTransaction(false))
		{
			StringBuilder cmdList = new StringBuilder();
			for (int i = 0; i < midList.Length; i++)
			{
				cmdList.Append(midList[i].ToString()).Append(',');

				// now fill string builder with max. 1000 SQL commands* and send it to the db
				// *: one command has ca. 10 bytes in a BulkCopy
				const int MAX_COMMAND_LIST_SIZE = 1000 * 8;
				// Flushes when the buffer reaches the limit or at the last ID; example: [5, 17]
				// builds "5,17,", flushes at i = 1 and sends "5,17" after the trailing comma is
				// removed.
				if (cmdList.Length >= MAX_COMMAND_LIST_SIZE || (i == midList.Length - 1 && cmdList.Length > 1))
				{
					cmdList.Remove(cmdList.Length - 1, 1);

					using (NpgsqlCommand cmd = database.CreateCommand(tx))
					{
						// The ID list is placed into the SQL text as a string and split by the
						// database function fn_StringListToBigIntTable.
						cmd.CommandText = string.Format("SELECT MailID, FolderID FROM Mail INNER JOIN fn_StringListToBigIntTable('{0}') A ON A = Mail.MailID", cmdList.ToString());
						// A fresh builder starts the next batch before rows are yielded.
						cmdList = new StringBuilder();
						using (NpgsqlDataReader reader = cmd.ExecuteReader())
						{
							while (reader.Read())
							{
								yield return new MidFolderPair(reader.GetInt64(0), reader.GetInt64(1));
							}
						}
					}
				}
			}
			tx.Commit();
		}
	}
	#endregion
	
	#endregion









	#region CompactDatabase. See FileGroup2.
	/// <summary>
	/// Intentionally empty; compaction is a no-op for this file group.
	/// </summary>
	public override void InternalCompactDatabase(ProgressCallback2 callback)
	{
		// nothing to compact on postgres databases
	}
	#endregion






	#region Search

	#region MessageSearchViaDatabase. See FileGroup2.
	/// <summary>
	/// Builds a Mail query from the optional filters, joined with AND, and adds each row to result;
	/// returns the items whose subject or sender/recipient display text is missing, which is always
	/// empty when idsOnly is true.
	/// </summary>
	protected override List<SearchResultItem> MessageSearchViaDatabase(DatabaseTransaction tx, string folderIDs, DateTime? dateRangeFrom, DateTime? dateRangeTo, DateTime? archiveDateRangeFrom, DateTime? archiveDateRangeTo, long? sizeMin, long? sizeMax, SearchResult2 result, bool idsOnly)
	{
		// Evaluate parameters
		List<SearchResultItem> searchResultItemRetrieveList = new List<SearchResultItem>();

		using (NpgsqlCommand cmd = database.CreateCommand(tx))
		{
			List<string> whereClauses = new List<string>();
			if (!string.IsNullOrEmpty(folderIDs))
			{
				// A single ID uses plain equality; several IDs are parsed into a long array and
				// matched with ANY. Example: "3, 7" becomes [3, 7]. A non-numeric entry makes
				// long.Parse throw FormatException.
				if (folderIDs.IndexOf(',') == -1)
				{
					// the list has only one item, this is the fastest query then
					whereClauses.Add("FolderID = @FolderID");
					cmd.Parameters.AddWithValue("@FolderID", long.Parse(folderIDs.Trim(), CultureInfo.InvariantCulture));
				}
				else
				{
					whereClauses.Add("FolderID = ANY(@FolderIDs)");
					cmd.Parameters.AddWithValue("@FolderIDs", Array.ConvertAll(folderIDs.Split(','), s => long.Parse(s.Trim(), CultureInfo.InvariantCulture)));
				}
			}
			// All range bounds are inclusive; each set bound adds one clause and one parameter.
			if (dateRangeFrom != null)
			{
				whereClauses.Add("Date >= @DateRangeFrom");
				cmd.Parameters.AddWithValue("@DateRangeFrom", dateRangeFrom.Value);
			}
			if (dateRangeTo != null)
			{
				whereClauses.Add("Date <= @DateRangeTo");
				cmd.Parameters.AddWithValue("@DateRangeTo", dateRangeTo.Value);
			}
			if (archiveDateRangeFrom != null)
			{
				whereClauses.Add("ArcDate >= @ArchiveDateRangeFrom");
				cmd.Parameters.AddWithValue("@ArchiveDateRangeFrom", archiveDateRangeFrom.Value);
			}
			if (archiveDateRangeTo != null)
			{
				whereClauses.Add("ArcDate <= @ArchiveDateRangeTo");
				cmd.Parameters.AddWithValue("@ArchiveDateRangeTo", archiveDateRangeTo.Value);
			}
			if (sizeMin != null)
			{
				whereClauses.Add("Size >= @SizeMin");
				cmd.Parameters.AddWithValue("@SizeMin", sizeMin.Value);
			}
			if (sizeMax != null)
			{
				whereClauses.Add("Size <= @SizeMax");
				cmd.Parameters.AddWithValue("@SizeMax", sizeMax.Value);
			}

			// Query Mails
			StringBuilder queryString;
			if (idsOnly)
			{
				queryString = new StringBuilder("SELECT MailID FROM Mail");
			}
			else
			{
				queryString = new StringBuilder("SELECT MailID, FolderID, Date, ArcDate, Flags, DisplaySubject, DisplayFromOrTo FROM Mail");
			}
			// With no filters the query has no WHERE and returns every Mail row.
			for (int i = 0; i < whereClauses.Count; i++)
			{
				if (i == 0)
				{
					queryString.Append(" WHERE ");
				}
				else
				{
					queryString.Append(" AND ");
				}
				queryString.Append(whereClauses[i]);
			}
			cmd.CommandText = queryString.ToString();

			using (NpgsqlDataReader dr = cmd.ExecuteReader(CommandBehavior.Default))
			{
				while (dr.Read())
				{
					SearchResultItem item = new SearchResultItem();
					item.Gid = FileGroupID;
					item.Mid = dr.GetInt64(0);
					if (!idsOnly)
					{
						// Retrieve data from search results
						item.Folder = _folderManager[dr.GetInt64(1)];
						item.Date = dr.GetDateTime(2);
						item.ArcDate = dr.GetDateTime(3);
						item.Flags = (MessageFlags)dr.GetInt32(4);
						item.Subject = dr[5] as string;
						item.FromOrTo = dr[6] as string;

						// Items missing either display field are also added to result, and
						// additionally returned to the caller.
						if (item.Subject == null || item.FromOrTo == null)
						{
							// remember the item for later updating
							searchResultItemRetrieveList.Add(item);
						}
					}

					result.Add(item);
				}
			}
		}

		return searchResultItemRetrieveList;
	}
	#endregion

	/// <summary>
	/// Leaves the list unchanged.
	/// </summary>
	protected override void InternalCompatibilityCompleteDisplayFields(List<SearchResultItem> list)
	{
	}
	#region CreateCommaLists. See FileGroup2.
	/// <summary>
	/// Splits IDs into comma-separated strings of about 2000 characters; a chunk is closed once its
	/// length reaches 2000, so it may run a few characters over. An empty input gives an empty
	/// list.
	/// </summary>
	public override IEnumerable<string> CreateCommaLists(List<long> values)
	{
		int maxLen = 2000;
		List<string> result = new List<string>();
		StringBuilder sb = new StringBuilder();
		foreach (long id in values)
		{
			if (sb.Length != 0)
			{
				sb.Append(',');
			}
			sb.Append(id);
			// IDs are never split across chunks; the check runs only after a whole ID is appended.
			if (sb.Length >= maxLen)
			{
				result.Add(sb.ToString());
				sb.Length = 0;
			}
		}
		if (sb.Length > 0)
		{
			result.Add(sb.ToString());
		}
		return result;
	}
	#endregion

	#endregion
	
	#region FolderStatList
	/// <summary>
	/// Returns message count and total size per folder from one grouped query.
	/// </summary>
	public override FolderStatistics FolderStatList()
	{
		FolderStatistics result = new FolderStatistics();

		using (DatabaseTransaction tx = database.CreateTransaction())
		{
			using (NpgsqlCommand cmd = database.CreateCommand(tx))
			{
				cmd.CommandText = "SELECT FolderID, COUNT(*), SUM(Size) FROM Mail GROUP BY FolderID";

				using (NpgsqlDataReader dr = cmd.ExecuteReader(CommandBehavior.Default))
				{
					while (dr.Read())
					{
						FolderStatItem stat = new FolderStatItem();
						stat.Folder = _folderManager[dr.GetInt64(0)];
						// COUNT(*) comes back as bigint; Convert.ToInt32 throws OverflowException
						// above int.MaxValue.
						stat.Count = Convert.ToInt32(dr.GetInt64(1));
						// SUM over a bigint column yields numeric in PostgreSQL, so the value is
						// read as object and converted rather than read with GetInt64.
						stat.Size = Convert.ToInt64(dr[2]);
						result.Add(stat);
					}
				}
			}
			tx.Commit();
		}
		return result;
	}
	#endregion

	#region Upgrade

	#region Upgrade. See FileGroup2.
	/// <summary>
	/// Sets the 2011 content marker, upgrades the search index and recovery store with half of the
	/// progress each, then clears NeedsUpgrade and enables recovery records for file-based content.
	/// </summary>
	public override void Upgrade()
	{
		ProgressContext progress = new ProgressContext();

		// Written first, so the content marker is already recorded before the search index and
		// recovery upgrades run.
		database.SetGlobalProperty("dbversion.milestone2011", DateTimeSerializer.Serialize(DateTime.UtcNow));
		UpgradeSearchIndex(progress.GetChildContext(0, 2));
		UpgradeRecoveryRecordStore(progress.GetChildContext(1, 2));

		NeedsUpgrade = false;
		// Matches the constructor rule once the recovery upgrade is done: records are written only
		// when content is file-based.
		WriteRecoveryRecords = !_useDatabaseForContent;

		ProgressReporter.SetPercentProgress(100);
	}
	#endregion



	#endregion

	#region GetGlobalProperty

	/// <summary>
	/// Reads straight from the database; recovery properties are not consulted.
	/// </summary>
	public override string GetGlobalProperty(string name)
	{
		return database.GetGlobalProperty(name);
	}
	#endregion

	#region SetGlobalProperty

	/// <summary>
	/// For file-based content, keys starting with "dbversion." and "fileGroup.identity" are also
	/// written to the recovery properties, before the database value is set.
	/// </summary>
	public override void SetGlobalProperty(string name, string value)
	{
		if (!_useDatabaseForContent)
		{
			if (name.StartsWith("dbversion.") || name == "fileGroup.identity")
			{
				_recoveryRecordStore.WriteRecoveryProperties((prop) => prop[name] = value);
			}
		}

		database.SetGlobalProperty(name, value);
	}
	#endregion


	#region HealthCheck
	/// <summary>
	/// Always reports healthy without running any check.
	/// </summary>
	public override bool HealthCheck(ProgressCallback2 callback)
	{
		// there is nothing to check that npgsql or postgresql does not also control ...
		return true;
	}
	#endregion
	
	#region RepairDatabase
	/// <summary>
	/// Intentionally empty; repair is a no-op for this file group.
	/// </summary>
	public override void RepairDatabase(ProgressCallback2 callback)
	{
	}
	#endregion
	
	#endregion
}
