/*
 * Stores an archive's mail in an embedded Firebird database. Message metadata and the MIME entity
 * tree go into the Mail and MimeEntity tables, while header and body bytes and recovery records go
 * into a content file system that rows reference by container and entry. The constructor runs in a
 * fixed order: lock file, database, identity, registry, machine-ID check, schema upgrade, key,
 * content storage, search indexes. If any step throws, the steps already done are undone. Read
 * methods open their own read-only transaction and commit it at the end. Write methods run inside
 * the transaction the caller passes in and never commit it themselves.
 */
using System;
using RalviRio.Core;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using RalviRio.Common.Interfaces;
using RalviRio.Common.Types;
using FirebirdSql.Data.FirebirdClient;
using System.Data.Common;

/// <summary>
/// Supplies the Firebird-specific overrides of FileGroup2: SQL for folders, messages, MIME
/// entities, search indexes, statistics and upgrades. Shared state such as _contentStorage,
/// _folderManager and _searchIndexManager lives in the base class and is filled in by the
/// constructor.
/// </summary>
internal sealed class FirebirdFileGroup : FileGroup2
{
	#region Variables

	/// <summary>
	/// The one database object every query goes through. It is created in the constructor and
	/// released in Dispose, or in the constructor's catch block if opening fails.
	/// </summary>
	private FirebirdEmbeddedDatabase _db;
	/// <summary>
	/// Makes Dispose do its release work once. It is set to false only at the end of a constructor
	/// run that succeeds.
	/// </summary>
	private bool _disposed;
	/// <summary>
	/// Passed on to ContentFileSystem and RecoveryRecordStore, and picks how GetStatisticsSize
	/// measures disk usage.
	/// </summary>
	private bool _flatStorage;

	/// <summary>
	/// Set only when the file group type is not "FileSystemFlat", and null otherwise.
	/// </summary>
	private LockFile _fslock;

	/// <summary>
	/// The schema version that RequireDatabaseVersion demands when a group is opened. InnerCreate
	/// writes the same value as "dbversion" into the recovery properties of a new group.
	/// </summary>
	public const string CompatibleDBVersion = "F16";

	#endregion

	/// <exception cref="System.ApplicationException">The database belongs to a different RalviRio.</exception>
	internal FirebirdFileGroup(IInstanceInfo host, int fileGroupID, string name, bool isCurrent, bool isReadOnly, bool flatStorage, FileGroupProperties properties)
		: base(host, fileGroupID, name, properties.DatabasePath, properties.ContentPath, properties.IndexPath, isCurrent, isReadOnly)
	{
		// Content is kept in the content file system opened further down, not in database rows.
		_useDatabaseForContent = false;

		_flatStorage = flatStorage;

		string dbPath = properties.DatabasePath;
		string dbName = properties.DatabaseName;

		// Open everything
		try
		{
			// Only the "FileSystemFlat" type skips the lock file. Every other type must take it
			// before the database is touched.
			if (properties.Type != "FileSystemFlat")
			{
				// Acquire exclusive access via lock file
				string dbLockFilePath = dbName + ".lock";
				// The lock file sits in the database directory and is named after the database
				// plus ".lock", so database name "archive" gives "archive.lock".
				Logger.Info("Acquiring exclusive access to the archive via '$'...", dbLockFilePath);

				// The lock carries a label with the group ID and a description with the current
				// process ID and machine name.
				_fslock = new LockFile(Path.Combine(dbPath, dbLockFilePath), "File Group #" + fileGroupID.ToString(),
										 string.Format("RalviRio Process with PID {0} on {1}", Process.GetCurrentProcess().Id, Environment.MachineName));
				// If Acquire throws, control goes to the catch block below, which disposes
				// whatever is already set and rethrows. The database is therefore opened only once
				// the lock is held.
				_fslock.Acquire();
			}

			// Create Database instance
			string dbFilePath = properties.DatabaseFilePath;
			// The key file next to the database file is brought up to date before the database is
			// opened. The decrypted key is read from it further down.
			host.KeyManagement.EnsureKeyFileIsCurrent(dbFilePath, null);
			Logger.Info("Opening database file '$.fdb'...", dbName);
			// From here on _db is set, so a later failure has to dispose it in the catch block.
			_db = new FirebirdEmbeddedDatabase(dbFilePath);

			// Get file group identity string
			_fileGroupIdentity = StringNormalizer.Normalize(_db.GetGlobalProperty("fileGroup.identity"));
			// A null value, after normalization, means the property is missing. A new GUID is then
			// generated and written back, so later opens read the same identity.
			if (_fileGroupIdentity == null)
			{
				_fileGroupIdentity = Guid.NewGuid().ToString(); // Create it if it does not exist
				_db.SetGlobalProperty("fileGroup.identity", _fileGroupIdentity);
			}

			// The group is registered before the machine-ID check and the upgrade. If either
			// throws, the catch block removes it again.
			FileGroupRegistry.Global.Add(this);

			// Compare machine ID
			string msuid = _db.GetGlobalProperty("msuid");
			// A missing or empty msuid is accepted. Only a non-empty value that differs from
			// host.UniqueID rejects the database.
			if (!string.IsNullOrEmpty(msuid) && msuid != host.UniqueID)
			{
				throw new ApplicationException("The database belongs to a different RalviRio.");
			}

			// Upgrade Database
			Logger.Info("Checking database version and upgrading if needed...");
			// This assembly holds the SQL upgrade scripts under the resource prefix passed to
			// RequireDatabaseVersion.
			Assembly assembly = typeof(FirebirdFileGroup).Assembly;
			string sPreviousDBVersion;
			// Brings the schema to CompatibleDBVersion, passing the host and the commit hooks into
			// that upgrade run.
			_db.RequireDatabaseVersion(CompatibleDBVersion, true, assembly, "RalviRio.FileGroups.Firebird.SQL", host, FirebirdCommitHooks.BeforeCommit, FirebirdCommitHooks.AfterCommit, out sPreviousDBVersion);

			// Read key
			_fileGroupEncryptionKey = host.KeyManagement.GetBase64EncodedDecryptedEncryptionKey(_db.FullPath);

			// Open content file system
			Logger.Info("Opening content file system at '$'...", ContentPath);

			// Check if the directory exists
			if (!System.IO.Directory.Exists(ContentPath))
			{
				// Content storage is not created here. A missing content directory stops the open
				// with DirectoryNotFoundException, and the catch block unwinds.
				throw new System.IO.DirectoryNotFoundException(RalviRio.FileGroups.Firebird.SR.FileGroupContentDirectoryNotFound(ContentPath));
			}

			// Both stores get the key read just above, which is why they are created after it.
			_contentStorage = new ContentFileSystem(ContentPath, _flatStorage);
			_contentStorage.EncryptionKey = _fileGroupEncryptionKey;
			_recoveryRecordStore = new RecoveryRecordStore(ContentPath, _fileGroupEncryptionKey, _flatStorage);

			// Conditions
			bool conditionCSFS = _db.GetGlobalProperty("dbversion.milestone2011") == null;
			// The first, third and fourth flags are true when a milestone property is missing,
			// meaning that upgrade step is still pending. conditionFix2024 has the opposite sense:
			// true means the marker is present.
			bool conditionODS = _db.FirebirdDBVersion < FirebirdEmbeddedDatabase.LatestFirebirdVersion;
			bool conditionRR = _db.GetGlobalProperty("dbversion.milestone2018.RecoveryRecordsV2") == null;
			bool conditionSI = _db.GetGlobalProperty("dbversion.milestone2018.searchindex") == null;
			bool conditionFix2024 = _db.GetGlobalProperty("dbversion.milestone2024.RecoveryRecordsAreOK") != null;

			if (conditionCSFS) { Logger.Info("Content file system needs upgrade."); }
			if (conditionODS) { Logger.Info("Database needs ODS upgrade."); }
			if (conditionRR) { Logger.Info("Recovery system needs upgrade."); }
			if (conditionSI) { Logger.Info("Search index needs upgrade."); }
			// Non-short-circuit OR over bools. It is true when any step is pending or the 2024
			// marker is absent. Example: all milestones present, ODS current, but no
			// "RecoveryRecordsAreOK" marker gives true, although nothing was logged.
			NeedsUpgrade = conditionCSFS | conditionODS | conditionSI | conditionRR | (!conditionFix2024);

			// Recovery records
			WriteRecoveryRecords = !conditionRR;

			// The statistics, search index manager, folder manager and search indexes are set up
			// last, once the database and content storage are usable. _searchIndexManager must
			// exist before OpenSearchIndexes runs.
			InitializeStatistics();

			// The index manager wraps this group, which is already fully usable for database and
			// content access at this point.
			_searchIndexManager = new LockedIndexGroup(this);

			FolderManagerInitialize();

			this.OpenSearchIndexes();

			_disposed = false;
		}
		catch
		{
			// Undoes the setup in roughly reverse order, then rethrows the original exception.
			// Fields never reached are still null when their dispose helper is called.
			FileGroupRegistry.Global.Remove(this);

			DisposeHelper.DisposeAndNull<FileGroupSearchIndexManager>(ref _searchIndexManager);
			DisposeHelper.DisposeAndNull<IContainerStore>(ref _contentStorage);

			DisposeHelper.DisposeAndNull<FirebirdEmbeddedDatabase>(ref _db);
			DisposeHelper.DisposeAndNull<LockFile>(ref _fslock);
			throw;
		}
	}

	/// <summary>
	/// The base class is disposed first and the database and lock after it. Registry removal comes
	/// last. Calls after the first one do nothing.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		if (!_disposed)
		{
			base.Dispose(disposing);

			DisposeHelper.DisposeAndNull<FirebirdEmbeddedDatabase>(ref _db);
			DisposeHelper.SafeDisposeAndNull<LockFile>(ref _fslock);

			_disposed = true;

			FileGroupRegistry.Global.Remove(this);
		} // if (!_disposed)
	}

	public override bool IsFirebirdFileGroup	{ get { return true;       } }

	/// <summary>
	/// The constructor sets this to false when the RecoveryRecordsV2 milestone is missing, and
	/// Upgrade sets it to true.
	/// </summary>
	public override bool WriteRecoveryRecords
	{
		get { return _writeRecoveryRecords; }
		protected set {this._writeRecoveryRecords = value; }
	}
	private bool _writeRecoveryRecords;

	#region Folders

	/// <summary>
	/// Allocates the next FolderID through CreateID inside the caller's transaction and inserts the
	/// row. The caller must commit tx for the folder to persist.
	/// </summary>
	public override long FolderManager_InsertFolder(DatabaseTransaction tx, string folder)
	{
		long folderID = _db.CreateID(tx, "Folder", "FolderID");

		using (FbCommand command = _db.CreateCommand(tx))
		{
			command.CommandText = "INSERT INTO Folder(FolderID, Name) VALUES(@FolderID, @Name)";
			command.Parameters.AddWithValue("@FolderID", folderID);
			command.Parameters.AddWithValue("@Name", folder);
			command.ExecuteNonQuery();
		}

		return folderID;
	}

	#endregion

	#region FolderCmbTable

	/// <summary>
	/// Same allocate-then-insert pattern as FolderManager_InsertFolder. The folders byte array is
	/// stored as given, together with the from/to range and count.
	/// </summary>
	public override long FolderManager_InsertFolderCmb(DatabaseTransaction tx, long fromFolderID, long toFolderID, int folderCount, byte[] folders)
	{
		long id = _db.CreateID(tx, "FolderCmb", "FolderCmbID");

		using (FbCommand command = _db.CreateCommand(tx))
		{
			command.CommandText = "INSERT INTO FolderCmb (FolderCmbID, FromFolderID, ToFolderID, FolderCount, Folders) VALUES (@FolderCmbID, @FromFolderID, @ToFolderID, @FolderCount, @Folders)";
			command.Parameters.AddWithValue("@FolderCmbID", id);
			command.Parameters.AddWithValue("@FromFolderID", fromFolderID);
			command.Parameters.AddWithValue("@ToFolderID", toFolderID);
			command.Parameters.AddWithValue("@FolderCount", folderCount);
			command.Parameters.AddWithValue("@Folders", folders);
			command.ExecuteNonQuery();
		}

		return id;
	}

	#endregion

	#region Statistics

	/// <summary>
	/// The message count is cached as a string global property. InvalidateStatistics clears it and
	/// WriteStatistics stores it again.
	/// </summary>
	protected override long? GetStatistics()
	{
		return StringNormalizer.ToInt64(this._db.GetGlobalProperty("stat.numberOfMessages"));
	}

	/// <summary>
	/// Setting the property to null drops the cached count, so the next GetStatistics reads no
	/// stored value.
	/// </summary>
	protected override void InvalidateStatistics()
	{
		_db.SetGlobalProperty("stat.numberOfMessages", null);
	}

	/// <summary>
	/// Writes the base class's current count as a decimal string. GetStatistics reads it back with
	/// StringNormalizer.ToInt64.
	/// </summary>
	protected override void WriteStatistics()
	{
		Logger.Info("Writing statistics of file group $...", this.FileGroupID);
		_db.SetGlobalProperty("stat.numberOfMessages", this.StatisticsNumberOfMessages.ToString());
		Logger.Info("Statistics written successfully.");
	}

	/// <summary>
	/// Any exception while measuring is logged and reported as size 0, so this method does not
	/// throw.
	/// </summary>
	public override long GetStatisticsSize()
	{
		try
		{
			if (!_flatStorage)
			{
				// Non-flat storage adds up three separately measured parts: database file, search
				// index files and content storage.
				return _db.DatabaseSize + _searchIndexManager.GetFileSize() + this._contentStorage.GetFileSize();
			}
			else
			{
				// Flat storage measures the whole DatabasePath directory instead of the three
				// parts.
				return FileSizeCalculator.GetDirectorySize(this.DatabasePath);
			}
		}
		catch (Exception ex)
		{
			Logger.Exception("FileGroup.StatisticsSize", ex);
			return 0;
		}
	}

	/// <summary>
	/// Unlike GetStatisticsSize, this has no exception handling and does not branch on flat
	/// storage. Each of the three sizes is read directly.
	/// </summary>
	public override void GetStatisticsSizeEx(out long databaseFileBytes, out long contentFileBytes, out long indexFileBytes)
	{
		databaseFileBytes = _db.DatabaseSize;
		contentFileBytes = _contentStorage.GetFileSize();
		indexFileBytes = _searchIndexManager.GetFileSize();
	}

	#endregion

	#region Create FileGroup

	/// <exception cref="System.Exception">The directory '" + path + "' already exists.</exception>
	private static void CheckFolder(string path)
	{
		// A directory that already exists and holds entries is rejected. A missing or empty
		// directory passes.
		if (!PathHelper.IsDirectoryNewOrEmpty(path))
		{
			throw new Exception("The directory '" + path + "' already exists.");
		}
	}

	/// <summary>
	/// Creates a new group on disk in this order: directories, encryption key and key file,
	/// database from the embedded script, global properties, recovery properties. Flat storage
	/// skips the empty-directory checks, so existing directories are reused.
	/// </summary>
	internal static void InnerCreate(IInstanceInfo host, FileGroupProperties properties, bool flatStorage)
	{
		string dbDir = properties.DatabasePath;
		string indexDir = properties.IndexPath;
		string contentDir = properties.ContentPath;
		string dbName = properties.DatabaseName;

		if (!flatStorage)
		{
			CheckFolder(dbDir);
			CheckFolder(indexDir);
			CheckFolder(contentDir);
		}

		Directory.CreateDirectory(dbDir);
		Directory.CreateDirectory(indexDir);
		ContentFileSystem.Create(contentDir, flatStorage);

		string dbFile = properties.DatabaseFilePath;

		// One fresh key goes into the derived key file and, as Base64, into the recovery record
		// store, so both hold the same key.
		byte[] key = KeyManager.CreateNewEncryptionKey();
		host.KeyManagement.CreateDerivedKeyFile(dbFile, key);

		Logger.Info("Creating database file '$.fdb'...", dbName);

		// The schema comes from the SQL resource that GetDatabaseScript reads.
		FirebirdEmbeddedDatabase.CreateDatabase(dbFile, GetDatabaseScript(), true);

		// Props
		string now = DateTimeSerializer.Serialize(DateTime.UtcNow);
		// The same identity and timestamp go into the database and into the recovery properties,
		// so both copies agree. All milestones are set, so the constructor later finds only the
		// ODS check able to make NeedsUpgrade true.
		string identity = Guid.NewGuid().ToString();

		using (FirebirdEmbeddedDatabase db = new FirebirdEmbeddedDatabase(dbFile))
		{
			db.SetGlobalProperty("fileGroup.identity", identity);
			db.SetGlobalProperty("dbversion.milestone2011", now);
			db.SetGlobalProperty("dbversion.milestone2018.searchindex", now);
			db.SetGlobalProperty("dbversion.milestone2018.RecoveryRecordsV2", now);
			db.SetGlobalProperty("dbversion.milestone2024.RecoveryRecordsAreOK", now);
		}

		// The recovery properties also record "dbversion", which the database side gets from its
		// schema script rather than a property.
		RecoveryRecordStore rr = new RecoveryRecordStore(contentDir, Convert.ToBase64String(key), flatStorage);
		rr.WriteRecoveryProperties(delegate(RecoveryProperties prop)
		{
			prop["fileGroup.identity"] = identity;
			prop["dbversion"] = CompatibleDBVersion;
			prop["dbversion.milestone2011"] = now;
			prop["dbversion.milestone2018.searchindex"] = now;
			prop["dbversion.milestone2018.RecoveryRecordsV2"] = now;
			prop["dbversion.milestone2024.RecoveryRecordsAreOK"] = now;
		});
	}

	public static string GetDatabaseScript()
	{
		// Reads the schema script from the manifest resource under the fixed name, decoded with
		// Encodings.Encoding.
		using (Stream stream = typeof(FirebirdFileGroup).Assembly.GetManifestResourceStream("RalviRio.FileGroups.Firebird.SQL.FBRalviRioFileGroup.sql"))
		{
			return new StreamReader(stream, Encodings.Encoding).ReadToEnd();
		}
	}
	#endregion

	#region Transactions

	/// <summary>
	/// The write flag is passed through to the database.
	/// </summary>
	public override DatabaseTransaction CreateTransaction(bool write)
	{
		return _db.CreateTransaction(write);
	}

	#endregion

	#region Indexing

	/// <summary>
	/// Inserts the SearchIndex row, creates the index file, builds the index object, then commits.
	/// If anything throws before Commit, the transaction is disposed without committing.
	/// </summary>
	protected override SearchIndexBase CreateSearchIndex(string folder, int? createWithSearchIndexID)
	{
		SearchIndexBase searchIndex;
		using (DatabaseTransaction tx = this.CreateTransaction(true))
		{
			int searchIndexID = this.InsertSearchIndex(tx, folder, createWithSearchIndexID);

			// The file name comes from the index ID through PasswordHasher.CreateIndexName plus
			// ".dat", inside IndexPath.
			string indexFilePath = Path.Combine(this.IndexPath, PasswordHasher.CreateIndexName(searchIndexID) + ".dat");

			byte[] key = Convert.FromBase64String(this._fileGroupEncryptionKey);
			LuceneSearchIndex.Create(indexFilePath, _fileGroupIdentity, folder);
			searchIndex = new LuceneSearchIndex(this, searchIndexID, folder, IndexPath, 2);

			tx.Commit();
		}
		return searchIndex;
	}

	/// <summary>
	/// Uses the caller's ID when one is given and allocates one through CreateID otherwise. The row
	/// is stored with Version 2 as a smallint, and the ID actually used is returned.
	/// </summary>
	private int InsertSearchIndex(DatabaseTransaction tx, string folder, int? searchIndexID)
	{
		const int DefaultVersion = 2;

		if (!searchIndexID.HasValue) { searchIndexID = (int)_db.CreateID(tx, "SearchIndex", "SearchIndexID"); }
		using (FbCommand command = _db.CreateCommand(tx))
		{
			command.CommandText =
					@"INSERT INTO SearchIndex (SearchIndexID, Name, Version)
                            VALUES (@SearchIndexID, @Folder, @Version)";
			command.Parameters.AddWithValue("@SearchIndexID", searchIndexID.Value);
			command.Parameters.AddWithValue("@Folder", folder);
			command.Parameters.AddWithValue("@Version", (short)DefaultVersion);
			command.ExecuteNonQuery();
		}
		return searchIndexID.Value;
	}

	#endregion

	#region Import

	/// <summary>
	/// Each of the three locations must separately have 100 MiB (104,857,600 bytes) plus the needed
	/// space free. Example: needing 50 MiB means each path needs at least 150 MiB free, checked per
	/// path and never summed.
	/// </summary>
	protected override bool IsSufficientSpaceAvailable(long neededSpace)
	{
		const long reserved = 100 * 1024L * 1024L;

		if (FileNameHelper.SafeGetAvailableFreeSpace(this.DatabasePath)  < reserved + neededSpace) { return false; }
		if (FileNameHelper.SafeGetAvailableFreeSpace(this.IndexPath)     < reserved + neededSpace) { return false; }
		if (FileNameHelper.SafeGetAvailableFreeSpace(this.ContentPath)   < reserved + neededSpace) { return false; }

		return true;
	}

	/// <summary>
	/// Finds any one stored MIME entity whose content has the given hash, so its container and
	/// entry can be reused. With no match, the outputs are set to -1, -1 and false, and false is
	/// returned.
	/// </summary>
	protected override bool GetMimeEntityDataByHash(DatabaseTransaction tx, string hash, out long container, out int entry, out bool isDecoded)
	{
		using (FbCommand command = _db.CreateCommand(tx))
		{
			command.CommandText = "SELECT FIRST 1 ContentContainer, ContentEntry, ContentIsDecoded FROM MimeEntity WHERE ContentHash = @ContentHash";
			command.Parameters.AddWithValue("@ContentHash", hash);
			using (FbDataReader reader = command.ExecuteReader())
			{
				if (!reader.Read())
				{
					container = -1;
					entry = -1;
					isDecoded = false;
					return false;
				}
				container = reader.GetInt64(0);
				entry = reader.GetInt32(1);
				// ContentIsDecoded is stored as a smallint. Any nonzero value counts as decoded.
				isDecoded = reader.GetInt16(2) != 0;
				return true;
			}
		}
	}

	/// <summary>
	/// Allocates a MailID, inserts the Mail row with RRContainer and RREntry left null, then writes
	/// the MIME tree from the root at position 0 with no parent. Everything happens in the caller's
	/// transaction.
	/// </summary>
	protected override long InternalWriteMailAndMimeEntity(DatabaseTransaction tx, long folderID, string messageID, string headerHash, DateTime dateUtc, DateTime arcDateUtc, MessageFlags messageFlags, long messageSize, EmailValidator mainMimeEntity, string displaySubject, string displayFromOrTo)
	{
		long mid = _db.CreateID(tx, "Mail", "MailID");
		Logger.Info("Writing e-mail message with ID $ into database; folder ID is $", mid, folderID);

		using (FbCommand command = _db.CreateCommand(tx))
		{
			command.CommandText =
					@"INSERT INTO Mail (MailID, FolderID, MessageID, HeaderHash, ""DATE"", Flags, ArcDate, ""SIZE"", RRContainer, RREntry, DisplaySubject, DisplayFromOrTo)
                        VALUES (@MailID, @FolderID, @MessageID, @HeaderHash, @Date, @Flags, @ArcDate, @Size, null, null, @DisplaySubject, @DisplayFromOrTo)";
			// Explicit Firebird types and sizes are used here, for example CHAR(40) for the header
			// hash and VARCHAR(200) for the message ID.
			command.Parameters.Add("@MailID", FbDbType.BigInt).Value = mid;
			command.Parameters.Add("@FolderID", FbDbType.BigInt).Value = folderID;
			command.Parameters.Add("@MessageID", FbDbType.VarChar, 200).Value = messageID;
			command.Parameters.Add("@HeaderHash", FbDbType.Char, 40).Value = headerHash;
			command.Parameters.Add("@Date", FbDbType.TimeStamp).Value = dateUtc;
			command.Parameters.Add("@Flags", FbDbType.Integer).Value = (int)messageFlags;
			command.Parameters.Add("@ArcDate", FbDbType.TimeStamp).Value = arcDateUtc;
			command.Parameters.Add("@Size", FbDbType.BigInt).Value = messageSize;
			command.Parameters.Add("@DisplaySubject", FbDbType.VarChar).Value = displaySubject;
			command.Parameters.Add("@DisplayFromOrTo", FbDbType.VarChar).Value = displayFromOrTo;
			// The affected-row count is passed to CheckRecordAffected right after the insert.
			CheckRecordAffected(command.ExecuteNonQuery());
		}
		InternalWriteMimeEntity(tx, mid, null, mainMimeEntity, 0);
		return mid;
	}

	/// <summary>
	/// Inserts one MimeEntity row, then recurses into the children depth-first. Each child gets
	/// this entity's ID as its parent and its list index as position. Content parameters start as
	/// DBNull and are filled only when the entity has data.
	/// </summary>
	protected override void InternalWriteMimeEntity(DatabaseTransaction tx, long mid, long? parentMimeEntityID, EmailValidator mimeEntity, int mimeEntityPosition)
	{
		long mimeEntityID = _db.CreateID(tx, "MimeEntity", "MimeEntityID");

		using (FbCommand command = _db.CreateCommand(tx))
		{
			command.CommandText =
					@"INSERT INTO MimeEntity (MimeEntityID, MailID, ParentMimeEntityID, ""POSITION"", ContentContainer, ContentEntry, ContentIsDecoded, ContentHash, HeaderContainer, HeaderEntry, HeaderHash)
                    VALUES (@MimeEntityID, @MailID, @ParentMimeEntityID, @Position, @ContentContainer, @ContentEntry, @ContentIsDecoded, @ContentHash, @HeaderContainer, @HeaderEntry, @HeaderHash)";
			command.Parameters.Add("@MimeEntityID", FbDbType.BigInt).Value = mimeEntityID;
			command.Parameters.Add("@MailID", FbDbType.BigInt).Value = mid;
			command.Parameters.Add("@ParentMimeEntityID", FbDbType.BigInt).Value = DBNull.Value;
			command.Parameters.Add("@Position", FbDbType.Integer).Value = mimeEntityPosition;
			command.Parameters.Add("@ContentContainer", FbDbType.BigInt).Value = DBNull.Value;
			command.Parameters.Add("@ContentEntry", FbDbType.Integer).Value = DBNull.Value;
			command.Parameters.Add("@ContentIsDecoded", FbDbType.SmallInt).Value = DBNull.Value;
			command.Parameters.Add("@ContentHash", FbDbType.Char, 40).Value = DBNull.Value;
			// HeaderContainer and HeaderEntry are nullables read through .Value, which throws
			// InvalidOperationException when the header was not written to content storage first.
			command.Parameters.Add("@HeaderContainer", FbDbType.BigInt).Value = mimeEntity.HeaderContainer.Value;
			command.Parameters.Add("@HeaderEntry", FbDbType.Integer).Value = mimeEntity.HeaderEntry.Value;
			command.Parameters.Add("@HeaderHash", FbDbType.VarChar).Value = mimeEntity.HeaderHash;
			// The root has no parent and keeps the DBNull set above.
			if (parentMimeEntityID.HasValue) { command.Parameters["@ParentMimeEntityID"].Value = parentMimeEntityID.Value; }
			// An entity with data must have a content hash and both a container and an entry. One
			// without data must have no hash. The Guard checks enforce both cases before the
			// insert.
			if (mimeEntity.Data != null)
			{
				// Has data
				Guard.Check(mimeEntity.ContentHash != null, "FileGroup.InternalWriteMimeEntity:MEDN");
				Guard.Check(mimeEntity.ContentContainer.HasValue && mimeEntity.ContentEntry.HasValue, "FileGroup.InternalWriteMimeEntity:COCE");
				command.Parameters["@ContentContainer"].Value = mimeEntity.ContentContainer;
				command.Parameters["@ContentEntry"].Value = mimeEntity.ContentEntry;
				// Stored as 1 or 0, matching how the read paths test ContentIsDecoded.
				command.Parameters["@ContentIsDecoded"].Value = mimeEntity.ContentIsDecoded ? 1 : 0;
				command.Parameters["@ContentHash"].Value = mimeEntity.ContentHash;
			}
			else
			{
				Guard.Check(mimeEntity.ContentHash == null, "FileGroup.InternalWriteMimeEntity:DNUL");
			}
			CheckRecordAffected(command.ExecuteNonQuery());
		}

		// Write Child-MimeEntities
		int childCount = mimeEntity.ChildEntities.Count;
		// Example: a root with two parts writes the root at position 0, then child 0 and child 1
		// with parent set to the root's new ID, each followed by its own children.
		for (int i = 0; i < childCount; i++)
		{
			EmailValidator childEntity = mimeEntity.ChildEntities[i];
			InternalWriteMimeEntity(tx, mid, mimeEntityID, childEntity, i);
		}
	}

	#endregion

	#region Delete Messages

	protected override bool MessageDelete(DatabaseTransaction tx, long mid)
	{
		using (FbCommand command = _db.CreateCommand(tx))
		{
			command.CommandText = "DELETE FROM MimeEntity WHERE MailID = @MailID";
			command.Parameters.Add("@MailID", FbDbType.BigInt).Value = mid;
			command.ExecuteNonQuery();

			command.CommandText = "DELETE FROM Mail WHERE MailID = @MailID";
			return command.ExecuteNonQuery() >= 1;
		}
	}

	#endregion

	#region MessageList

	/// <summary>
	/// Finds every stored copy of a Message-ID, optionally narrowed to one MailID, inside its own
	/// read-only transaction.
	/// </summary>
	public override List<MessageInfo> MessageListForGetRequiredAction(string messageID, long? mid)
	{
		List<MessageInfo> messageList = new List<MessageInfo>();
		using (DatabaseTransaction tx = _db.CreateTransaction(false))
		{
			using (FbCommand command = _db.CreateCommand(tx))
			{
				// The MailID condition and its parameter are added only when mid has a value, so
				// the SQL and the parameter list always match.
				command.CommandText = @"SELECT MailID, FolderID, ""DATE"", ArcDate, Flags, HeaderHash FROM Mail WHERE MessageID = @MessageID" + (mid.HasValue ? " AND MailID = @MailID" : "");
				command.Parameters.AddWithValue("@MessageID", messageID);
				if (mid.HasValue) { command.Parameters.AddWithValue("@MailID", mid.Value); }
				using (FbDataReader reader = command.ExecuteReader())
				{
					while (reader.Read())
					{
						MessageInfo msgInfo = new MessageInfo();
						msgInfo.Gid = this.FileGroupID;
						msgInfo.Mid = reader.GetInt64(0);
						// Folder IDs are turned into folder names through the folder manager's
						// indexer.
						msgInfo.Folder = this._folderManager[reader.GetInt64(1)];
						msgInfo.Date = reader.GetDateTime(2);
						msgInfo.ArcDate = reader.GetDateTime(3);
						msgInfo.Flags = (MessageFlags)reader.GetInt32(4);
						// "as string" turns a DBNull HeaderHash into null instead of throwing.
						msgInfo.HeaderHash = reader[5] as string;

						messageList.Add(msgInfo);
					}
				}
			}
			tx.Commit();
		}
		return messageList;
	}

	/// <summary>
	/// When complete is false, only MailID and the two dates are selected, and MessageID,
	/// HeaderHash and Flags stay at their defaults in each result.
	/// </summary>
	protected override void MessageList(long folderID, bool complete, MessageInfoList result)
	{
		using (DatabaseTransaction tx = _db.CreateTransaction(false))
		{
			using (FbCommand command = _db.CreateCommand(tx))
			{
				if (complete)
				{
					command.CommandText = @"SELECT MailID, ""DATE"", ArcDate, MessageID, HeaderHash, Flags FROM Mail WHERE FolderID = @FolderID";
				}
				else
				{
					command.CommandText = @"SELECT MailID, ""DATE"", ArcDate FROM Mail WHERE FolderID = @FolderID";
				}
				command.Parameters.AddWithValue("@FolderID", folderID);

				using (FbDataReader reader = command.ExecuteReader())
				{
					while (reader.Read())
					{
						MessageInfo info = new MessageInfo();
						info.Gid = this.FileGroupID;
						info.Mid = reader.GetInt64(0);
						// All rows share the queried folder, so its name is looked up from the
						// parameter rather than per row.
						info.Folder = _folderManager[folderID];
						info.Date = reader.GetDateTime(1);
						info.ArcDate = reader.GetDateTime(2);
						if (complete)
						{
							info.MessageID = reader[3] as string;

							info.HeaderHash = reader[4] as string;

							// Flags
							info.Flags = (MessageFlags)reader.GetInt32(5);
						}

						result.Add(info);
					}
				}
			}
			tx.Commit();
		}
	}

	/// <summary>
	/// Lists every message in one folder with ID, date and size for IMAP use, inside its own
	/// read-only transaction.
	/// </summary>
	protected override void MessageListImap(long folderID, List<ImapMessage> result)
	{
		using (DatabaseTransaction tx = _db.CreateTransaction(false))
		{
			using (FbCommand command = _db.CreateCommand(tx))
			{
				command.CommandText = @"SELECT MailID, ""DATE"", ""SIZE"" FROM Mail WHERE FolderID = @FolderID";
				command.Parameters.AddWithValue("@FolderID", folderID);

				using (FbDataReader reader = command.ExecuteReader())
				{
					while (reader.Read())
					{
						ImapMessage info = new ImapMessage(this.FileGroupID, reader.GetInt32(0), reader.GetDateTime(1), reader.GetInt64(2));
						result.Add(info);
					}
				}
			}
			tx.Commit();
		}
	}
	#endregion

	#region Retrieve

	/// <summary>
	/// Works in two phases in one read-only transaction. First the Mail row fills archiveInfo, and
	/// a missing row throws ServerException with ResourceNotFound. Then, if requested, all
	/// MimeEntity rows are read flat and rebuilt into a tree under the root entity.
	/// </summary>
	public override void MessageRetrieve(long mid, bool includeMimeEntity, MimeDetailLevel includeMimeEntityLevel, out MessageArchiveInfo archiveInfo, out EmailValidator mimeEntity)
	{
		using (DatabaseTransaction tx = _db.CreateTransaction(false))
		{
			using (FbCommand command = _db.CreateCommand(tx))
			{
				command.CommandText =
					@"SELECT FolderID, MessageID, HeaderHash, ""DATE"", Flags, ArcDate, ""SIZE""
                        FROM Mail
                        WHERE MailID = @MailID";
				command.Parameters.Add("@MailID", FbDbType.BigInt).Value = mid;

				using (FbDataReader reader = command.ExecuteReader())
				{
					if (!reader.Read()) { throw new ServerException(RalviRio.Storage.SR.DBStorageMailNotFound, ApiErrorCode.ResourceNotFound); }
					archiveInfo = new MessageArchiveInfo();
					archiveInfo.Gid = this.FileGroupID;
					archiveInfo.Mid = mid;
					archiveInfo.Folder = this._folderManager[reader.GetInt64(0)];

					// Columns are read by name here, while the FolderID above is read by index.
					archiveInfo.MessageID = reader["MessageID"] as string;
					archiveInfo.HeaderHash = reader["HeaderHash"] as string;
					archiveInfo.DateUtc = (DateTime)reader["Date"];
					archiveInfo.ArcDateUtc = (DateTime)reader["ArcDate"];
					archiveInfo.Size = (long)reader["Size"];
					archiveInfo.Flags = (int)reader["Flags"];
				}
			}

			// Read MimeEntity List
			mimeEntity = null;
			// With includeMimeEntity false, mimeEntity stays null and only archiveInfo is filled.
			if (includeMimeEntity)
			{
				MimeEntityList flatMimeEntityList = new MimeEntityList();
				Dictionary<long, long> mimeEntityIdPidDictionary = new Dictionary<long, long>();

				using (FbCommand command = _db.CreateCommand(tx))
				{
					command.CommandText =
						@"SELECT MimeEntityID, ParentMimeEntityID, ""POSITION"", HeaderString, HeaderContainer, HeaderEntry, HeaderHash, ContentContainer, ContentEntry, ContentIsDecoded, ContentHash
                            FROM MimeEntity
                            WHERE MailID = @MailID";
					command.Parameters.Add("@MailID", FbDbType.BigInt).Value = mid;

					using (FbDataReader reader = command.ExecuteReader())
					{
						while (reader.Read())
						{
							EmailValidator info = new EmailValidator();
							flatMimeEntityList.Add(info);

							info.MimeEntityID = (long)reader["MimeEntityID"];
							// Maps each non-root entity ID to its parent ID for the later
							// arrangement. The row with a null parent becomes the root, and if
							// several rows have none, the last one read wins.
							if (reader["ParentMimeEntityID"] != DBNull.Value) { mimeEntityIdPidDictionary.Add(info.MimeEntityID.Value, (long)reader["ParentMimeEntityID"]); }
							else { mimeEntity = info; }

							// Position
							info.__Position = (int)reader["Position"];

							// Header
							string headerString = reader["HeaderString"] as string;
							// A non-null HeaderString is an inline header as stored before the
							// upgrade. Otherwise the header is loaded from content storage through
							// the stored container, entry and hash.
							if (headerString != null) { info.HeaderString = headerString; }
							else
							{
								info.HeaderContainer = (long)reader["HeaderContainer"];
								info.HeaderEntry = (int)reader["HeaderEntry"];
								info.HeaderHash = (string)reader["HeaderHash"];
								InternalCompleteMimeEntityHeaderStringFromContentFS(info);
							}

							// Content
							if (reader["ContentContainer"] != DBNull.Value)
							{
								// Content fields are read only when ContentContainer is set.
								// Entities without content keep these properties unset.
								info.ContentContainer = (long)reader["ContentContainer"];
								info.ContentEntry = (int)reader["ContentEntry"];
								info.ContentIsDecoded = (short)reader["ContentIsDecoded"] == 1;
								if (reader["ContentHash"] != DBNull.Value) { info.ContentHash = (string)reader["ContentHash"]; }
								// None loads no content data. Body loads it only for body entities
								// or "application/ms-tnef" parts. Any other level loads content
								// for every entity that has it.
								if (includeMimeEntityLevel != MimeDetailLevel.None)
								{
									if (includeMimeEntityLevel != MimeDetailLevel.Body || info.IsBody(reader["ParentMimeEntityID"] == DBNull.Value) || info.ContentType == "application/ms-tnef")
									{
										this.InternalRetrieveMimeEntityData(info);
									}
								}
							}
						}
					}

					// Without a root row the tree cannot be built, so the method throws with the
					// mail-not-found text.
					if (mimeEntity == null) { throw new Exception(RalviRio.Storage.SR.DBStorageMailNotFound); }
					// Uses the ID-to-parent map to attach each flat entity under its parent,
					// starting from the root found above.
					this.MessageReadArrangeMimeEntities(mimeEntity, flatMimeEntityList, mimeEntityIdPidDictionary);
				}
			}

			tx.Commit();
		} // using tx
	}

	#endregion

	#region Recovery Records
	#region Prepare Commands

	/// <summary>
	/// Selects the MIME rows of all mails with MailID in the inclusive range [firstMid, lastMid],
	/// ordered by MailID so the rows of each message arrive together. Example: 100 to 199 covers
	/// both ends.
	/// </summary>
	protected override System.Data.Common.DbDataReader GetRecoveryRecordsForMids_PrepareMimeEntityReader(DbCommand command, long firstMid, long lastMid)
	{
		((command as FbCommand)).CommandText =
			@"SELECT MimeEntityID, ParentMimeEntityID, ""POSITION"", HeaderString, HeaderContainer, HeaderEntry, HeaderHash, ContentContainer, ContentEntry, ContentIsDecoded, ContentHash, MailID
                                  FROM MimeEntity
                                 WHERE MailID >= @firstMid AND MailID <= @lastMid
                                 ORDER BY MailID";
		// The command comes from the caller as a DbCommand and is used as an FbCommand here.
		FbCommand cmd = (command as FbCommand);
		cmd.Parameters.Add("@firstMid", FbDbType.BigInt).Value = firstMid;
		cmd.Parameters.Add("@lastMid", FbDbType.BigInt).Value = lastMid;
		return cmd.ExecuteReader();
	}

	/// <summary>
	/// Reads the Mail rows for the same inclusive MailID range. Unlike the MIME query, it has no
	/// ORDER BY.
	/// </summary>
	protected override System.Data.Common.DbDataReader GetRecoveryRecordsForMids_PrepareMailReader(DbCommand command, long firstMid, long lastMid)
	{
		((command as FbCommand)).CommandText =
			@"SELECT FolderID, MessageID, HeaderHash, ""DATE"", Flags, ArcDate, ""SIZE"", MailID, DisplaySubject, DisplayFromOrTo
                                  FROM Mail
                                 WHERE MailID >= @firstMid AND MailID <= @lastMid";
		FbCommand cmd = (command as FbCommand);
		cmd.Parameters.Add("@firstMid", FbDbType.BigInt).Value = firstMid;
		cmd.Parameters.Add("@lastMid", FbDbType.BigInt).Value = lastMid;
		return cmd.ExecuteReader();
	}
	#endregion
	#endregion

	#region Metadata Operations

	/// <summary>
	/// This is an iterator, so nothing runs until the caller enumerates. The read transaction opens
	/// on the first MoveNext and stays open while the caller consumes pairs. IDs with no Mail row
	/// yield nothing, and an empty array yields nothing without opening a transaction.
	/// </summary>
	protected override IEnumerable<MidFolderPair> InternalGetFolderIDsForMids(long[] midList)
	{
		if (midList.Length != 0)
		{
			using (DatabaseTransaction tx = _db.CreateTransaction(false))
			{
				const int MidsPerQuery = 1000;
				for (int i = 0; i < midList.Length; i += MidsPerQuery)
				{
					// A cancellation point between batches. Cancelling here happens while the read
					// transaction is still open.
					ProgressReporter.SafeToCancel();
					// Batches hold 1000 IDs. For 2500 IDs, last is 999, then 1999, then
					// Math.Min(3000, 2500) - 1 = 2499.
					int last = Math.Min(i + MidsPerQuery, midList.Length) - 1;
					using (FbCommand command = _db.CreateCommand(tx))
					{
						StringBuilder sb = new StringBuilder("SELECT MailID, FolderID FROM Mail WHERE MailID IN (");
						for (int j = i; j <= last; j++)
						{
							if (j > i) { sb.Append(','); }
							// IDs are written into the SQL text rather than passed as parameters,
							// giving "IN (1,2,3)".
							sb.Append(midList[j].ToString());
						}
						sb.Append(')');
						command.CommandText = sb.ToString();
						using (FbDataReader reader = command.ExecuteReader())
						{
							while (reader.Read())
							{
								yield return new FileGroup2.MidFolderPair(reader.GetInt64(0), reader.GetInt64(1));
							}
						}
					}
				}
				tx.Commit();
			}
		}
	}

	#endregion

	#region Compact Database

	/// <summary>
	/// Compaction is done entirely by the database object, which reports through the callback.
	/// </summary>
	public override void InternalCompactDatabase(ProgressCallback2 callback)
	{
		_db.Compact(callback);
	}

	#endregion

	#region Search

	/// <summary>
	/// Builds a WHERE clause from each filter that is set, joined with AND, with inclusive bounds.
	/// Every row goes into result. The returned list holds only items still missing subject or
	/// sender/recipient text, for later completion. With idsOnly set, no display fields are read
	/// and the returned list stays empty.
	/// </summary>
	protected override List<SearchResultItem> MessageSearchViaDatabase(DatabaseTransaction tx, string folderIDs, DateTime? dateRangeFrom, DateTime? dateRangeTo, DateTime? archiveDateRangeFrom, DateTime? archiveDateRangeTo, long? sizeMin, long? sizeMax, SearchResult2 result, bool idsOnly)
	{
		List<SearchResultItem> incom = new List<SearchResultItem>();

		using (FbCommand command = _db.CreateCommand(tx))
		{
			List<string> clause = new List<string>();
			if (!string.IsNullOrEmpty(folderIDs))
			{
				// The folder list is normalized by ToIdList before being written into the SQL. A
				// single ID uses "=", several use IN. Example: "3, 7" becomes "3,7" and then
				// "FolderID IN (3,7)".
				folderIDs = ToIdList(folderIDs);
				if (folderIDs.IndexOf(',') == -1) { clause.Add("FolderID = " + folderIDs); }
				else { clause.Add("FolderID IN (" + folderIDs + ")"); }
			}
			if (dateRangeFrom.HasValue)
			{
				clause.Add("\"DATE\" >= @DateRangeFrom");
				command.Parameters.AddWithValue("@DateRangeFrom", dateRangeFrom.Value);
			}
			if (dateRangeTo.HasValue)
			{
				clause.Add("\"DATE\" <= @DateRangeTo");
				command.Parameters.AddWithValue("@DateRangeTo", dateRangeTo.Value);
			}
			if (archiveDateRangeFrom.HasValue)
			{
				clause.Add("\"ARCDATE\" >= @ArchiveDateRangeFrom");
				command.Parameters.AddWithValue("@ArchiveDateRangeFrom", archiveDateRangeFrom.Value);
			}
			if (archiveDateRangeTo.HasValue)
			{
				clause.Add("\"ARCDATE\" <= @ArchiveDateRangeTo");
				command.Parameters.AddWithValue("@ArchiveDateRangeTo", archiveDateRangeTo.Value);
			}
			if (sizeMin.HasValue)
			{
				clause.Add("\"SIZE\" >= @SizeMin");
				command.Parameters.AddWithValue("@SizeMin", sizeMin.Value);
			}
			if (sizeMax.HasValue)
			{
				clause.Add("\"SIZE\" <= @SizeMax");
				command.Parameters.AddWithValue("@SizeMax", sizeMax.Value);
			}
			StringBuilder sb;
			if (idsOnly)
			{
				sb = new StringBuilder(@"SELECT MailID FROM Mail");
			}
			else
			{
				sb = new StringBuilder(@"SELECT MailID, FolderID, ""DATE"", ""ARCDATE"", Flags, DisplaySubject, DisplayFromOrTo FROM Mail");
			}
			// Two clauses give " WHERE a AND b". With no filters, no WHERE is added and every Mail
			// row is returned.
			for (int i = 0; i < clause.Count; i++)
			{
				if (i == 0) { sb.Append(" WHERE "); }
				else { sb.Append(" AND ");}
				sb.Append(clause[i]);
			}
			command.CommandText = sb.ToString();
			using (FbDataReader reader = command.ExecuteReader())
			{
				while (reader.Read())
				{
					SearchResultItem item = new SearchResultItem();
					item.Gid = this.FileGroupID;
					item.Mid = reader.GetInt64(0);
					if (!idsOnly)
					{
						item.Folder = this._folderManager[reader.GetInt64(1)];
						item.Date = reader.GetDateTime(2);
						item.ArcDate = reader.GetDateTime(3);
						item.Flags = (MessageFlags)reader.GetInt32(4);
						item.Subject = reader[5] as string;
						item.FromOrTo = reader[6] as string;
						if (item.Subject == null || item.FromOrTo == null)
						{
							incom.Add(item);
						}
					}
					result.Add(item);
				}
			}
		}
		return incom;
	}

	private static string ToIdList(string ids)
	{
		// Each part is trimmed, parsed as a long in invariant culture and formatted again. A
		// non-numeric or empty part, such as in "1,,2", makes long.Parse throw FormatException,
		// and an out-of-range one throws OverflowException.
		string[] parts = ids.Split(',');
		for (int i = 0; i < parts.Length; i++)
		{
			parts[i] = long.Parse(parts[i].Trim(), CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
		}
		return string.Join(",", parts);
	}

	/// <summary>
	/// Fills subject and sender/recipient text for items found without them. The list is sorted by
	/// MidOrderComparer so BinarySearch can find each returned MailID. The header of each root MIME
	/// entity is read in batches of 1000 IDs, and the display fields are computed from it, each
	/// batch in its own read-only transaction.
	/// </summary>
	protected override void InternalCompatibilityCompleteDisplayFields(List<SearchResultItem> list)
	{
		const int BatchSize = 1000;

		MidOrderComparer comparer = new MidOrderComparer();
		list.Sort(comparer);
		SearchResultItem comparee = new SearchResultItem();

		// Ceiling division: 2500 items give 2 + 1 = 3 batches, 2000 items give 2, and an empty
		// list gives none.
		int listSelectCount = list.Count / BatchSize;
		if (list.Count % BatchSize != 0) { listSelectCount++; }
		for (int i = 0; i < listSelectCount; i++)
		{
			int from = i * BatchSize;
			// For 2500 items, batch 2 runs from 2000 to Math.Min(2999, 2499) = 2499.
			int to = Math.Min((i + 1) * BatchSize - 1, list.Count - 1);

			StringBuilder sb = new StringBuilder(@"SELECT MailID, HeaderString, HeaderContainer, HeaderEntry, HeaderHash FROM MimeEntity WHERE ParentMimeEntityID IS NULL AND MailID IN (");
			for (int j = from; j <= to; j++)
			{
				if (j != from) { sb.Append(','); }
				sb.Append(list[j].Mid.ToString());
			}
			sb.Append(')');

			using (DatabaseTransaction tx = _db.CreateTransaction(false))
			{
				using (FbCommand command = _db.CreateCommand(tx))
				{
					command.CommandText = sb.ToString();
					using (FbDataReader reader = command.ExecuteReader())
					{
						while (reader.Read())
						{
							string headerString;
							// An inline HeaderString is used when present. Otherwise the header is
							// read from content storage.
							if (!reader.IsDBNull(1)) { headerString = reader.GetString(1); }
							else
							{
								long headerContainer = reader.GetInt64(2);
								int headerEntry = reader.GetInt32(3);
								string headerHash = reader.GetString(4);

								try
								{
									headerString = this.InternalReadHeaderStringFromContentFS(headerContainer, headerEntry, headerHash);
								}
								catch
								{
									// A header that cannot be read gets fixed error text instead,
									// so one bad entry does not stop the batch.
									headerString = "Error: Header not available";
								}
							}

							comparee.Mid = reader.GetInt64(0);
							// BinarySearch is valid only because the list was sorted with the same
							// comparer. A MailID not found returns a negative index and is
							// skipped. The same comparee object is reused for every row.
							var index = list.BinarySearch(comparee, comparer);
							if (index >= 0)
							{
								var item = list[index];
								using (EmailValidator root = new EmailValidator())
								{
									root.HeaderString = headerString;

									string displaySubject, displayFromOrTo;
									// The parsed header and whether the Outgoing flag is set are
									// passed in to produce the two display strings.
									InternalGetDisplayFieldValues(root, (item.Flags & MessageFlags.Outgoing) == MessageFlags.Outgoing, out displaySubject, out displayFromOrTo);
									item.Subject = displaySubject;
									item.FromOrTo = displayFromOrTo;
								}
							}
						}
					}
				}
				tx.Commit();
			}
		}
	}

	#endregion

	#region Create comma lists for queries

	public override IEnumerable<string> CreateCommaLists(List<long> ids)
	{
		// Splitting is done entirely by the Firebird database helper.
		return FirebirdEmbeddedDatabase.CreateCommaLists(ids);
	}
	#endregion

	#region FolderStatistics

	/// <summary>
	/// Counts messages and sums sizes per folder in one grouped query.
	/// </summary>
	public override FolderStatistics FolderStatList()
	{
		FolderStatistics result = new FolderStatistics();
		using (DatabaseTransaction tx = _db.CreateTransaction(false))
		{
			using (FbCommand command = _db.CreateCommand(tx))
			{
				command.CommandText = "SELECT FolderID+0, COUNT(*), SUM(\"SIZE\") FROM Mail GROUP BY FolderID+0";
				using (FbDataReader reader = command.ExecuteReader())
				{
					while (reader.Read())
					{
						FolderStatItem stat = new FolderStatItem();
						// Each group is one folder, so COUNT(*) and SUM("SIZE") here are that
						// folder's message count and total size.
						stat.Folder = _folderManager[reader.GetInt64(0)];
						stat.Count = reader.GetInt64(1);
						stat.Size = reader.GetInt64(2);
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

	/// <summary>
	/// Runs four steps, each given a quarter of the progress range. Records are upgraded first,
	/// then the ODS compaction, then the search index and the recovery record store. Only after all
	/// four return are NeedsUpgrade cleared and recovery records enabled.
	/// </summary>
	public override void Upgrade()
	{
		ProgressContext progressContext = new ProgressContext();
		this.UpgradeMails        (progressContext.GetChildContext(0, 4));
		this.UpgradeOdsVersion   (progressContext.GetChildContext(1, 4));
		this.UpgradeSearchIndex  (progressContext.GetChildContext(2, 4));
		this.UpgradeRecoveryRecordStore(progressContext.GetChildContext(3, 4));
		NeedsUpgrade = false;
		WriteRecoveryRecords = true;
		ProgressReporter.SetPercentProgress(100);
	}

	/// <summary>
	/// Runs only when the milestone2011 property is missing, in three thirds of the progress range.
	/// The milestone is written before the compaction, so if compaction throws, a later Upgrade
	/// does not repeat the record steps.
	/// </summary>
	private void UpgradeMails(ProgressContext progressContext)
	{
		int step = 0, stepCount = 3;

		if (_db.GetGlobalProperty("dbversion.milestone2011") == null)
		{
			// MIME entities go first, moving inline headers into content storage. The mail step
			// then reads those entities through MessageRetrieve.
			this.InternalUpgradeMimeEntityRecords(progressContext.GetChildContext(step++, stepCount));
			this.InternalUpgradeMailRecords      (progressContext.GetChildContext(step++, stepCount));
			_db.SetGlobalProperty("dbversion.milestone2011", DateTimeSerializer.Serialize(DateTime.UtcNow));

			// Compact db
			this.InternalCompact(FileGroup2.CompactOptions.Database, progressContext.GetChildContext(step++, stepCount));
		}
	}

	/// <summary>
	/// Runs a database compaction when the file's Firebird version is below LatestFirebirdVersion,
	/// the same test the constructor logs as needing an ODS upgrade.
	/// </summary>
	private void UpgradeOdsVersion(ProgressContext progressContext)
	{
		if (this._db.FirebirdDBVersion < FirebirdEmbeddedDatabase.LatestFirebirdVersion)
		{
			this.InternalCompact(FileGroup2.CompactOptions.Database, progressContext);
		}
	}

	/// <summary>
	/// Moves inline headers into content storage. It first collects the IDs of entities with a
	/// HeaderString, then upgrades each one in its own write transaction. Each entity is committed
	/// separately, so an interrupted run resumes with the entities whose HeaderString is still set.
	/// </summary>
	private void InternalUpgradeMimeEntityRecords(ProgressContext progressContext)
	{
		// Get list of all mimeentity-id's
		ProgressReporter.WriteLine("Creating a list of MIME entities to be upgraded...");
		using (LongList midList = new LongList())
		{
			using (DatabaseTransaction tx = _db.CreateTransaction(false))
			{
				using (FbCommand command = _db.CreateCommand(tx))
				{
					command.CommandText = "SELECT MimeEntityID FROM MimeEntity WHERE HeaderString IS NOT NULL";
					using (FbDataReader reader = command.ExecuteReader())
					{
						while (reader.Read()) { midList.Add(reader.GetInt64(0)); }
					}
				}
				tx.Commit();
			}

			ProgressReporter.WriteLine(midList.Count.ToString() + " MIME entities are about to be upgraded.");
			ProgressReporter.WriteLine("Upgrading...");

			int index = -1;
			foreach (long mimeEntityID in midList)
			{
				index++;
				ProgressReporter.SafeToCancel();
				using (DatabaseTransaction tx = _db.CreateTransaction(true))
				{
					string headerString;
					long? containerID;
					int? entryID;
					string contentHash;
					using (FbCommand command = _db.CreateCommand(tx))
					{
						command.CommandText = "SELECT HeaderString, ContentContainer, ContentEntry, ContentHash FROM MimeEntity WHERE MimeEntityID = @MimeEntityID";
						command.Parameters.AddWithValue("@MimeEntityID", mimeEntityID);
						using (FbDataReader reader = command.ExecuteReader())
						{
							// The entity must still exist, because its ID was collected in an
							// earlier, separate transaction.
							Guard.Check(reader.Read(), "FileGroup.Upgrade:SelectFromMimeEntity");
							// Leading and trailing whitespace is removed before the header is
							// written, so the stored bytes can differ from the old column value.
							headerString = reader.GetString(0).Trim(); // None of the headers should have tailing or leading linebreaks
							if (!reader.IsDBNull(1))
							{
								containerID = reader.GetInt64(1);
								entryID = reader.GetInt32(2);
								contentHash = reader.GetValue(3) as string;
							}
							else
							{
								containerID = null;
								entryID = null;
								contentHash = null;
							}
						}
					}
					// A hash is computed only for entities that have content but no stored hash.
					// If computing it fails, the error is logged and 40 'f' characters are stored
					// so the upgrade can go on.
					if (containerID.HasValue && contentHash == null)
					{
						try
						{
							contentHash = this._contentStorage.ComputeEntryHash(containerID.Value, entryID.Value);
						}
						catch (Exception exc)
						{
							Logger.Exception("FirebirdFileGroup.InternalUpgradeMimeEntityRecords:ComputeEntryHash", exc);
							contentHash = new string('f', 40);
						}
						using (FbCommand command = _db.CreateCommand(tx))
						{
							command.CommandText = "UPDATE MimeEntity SET ContentHash = @ContentHash WHERE MimeEntityID = @MimeEntityID";
							command.Parameters.Add("@ContentHash", FbDbType.Char, 40).Value = contentHash;
							command.Parameters.Add("@MimeEntityID", FbDbType.BigInt).Value = mimeEntityID;
							command.ExecuteNonQuery();
						}
					}

					// Write MimeEntity to CSFS
					long headerContainer;
					int headerEntry;
					string headerHash;
					using (MSMemoryStream stream = new MSMemoryStream((long)headerString.Length))
					{
						// The writer is not disposed, which leaves the underlying stream open for
						// the rewinds that follow.
						StreamWriter writer = new StreamWriter(stream, Encodings.Encoding);
						writer.Write(headerString);
						writer.Flush();
						stream.Seek(0, SeekOrigin.Begin);
						_contentStorage.WriteEntry(stream, true, out headerContainer, out headerEntry);

						// Compute header hash
						stream.Seek(0, SeekOrigin.Begin);
						headerHash = StreamHelper.ComputeHash(stream);
					}

					using (FbCommand command = _db.CreateCommand(tx))
					{
						// The container, entry and hash are set together with clearing
						// HeaderString, so after commit the entity is read from content storage.
						command.CommandText = "UPDATE MimeEntity SET HeaderContainer = @HeaderContainer, HeaderEntry = @HeaderEntry, HeaderHash = @HeaderHash, HeaderString = NULL WHERE MimeEntityID = @MimeEntityID";
						command.Parameters.AddWithValue("@HeaderContainer", headerContainer);
						command.Parameters.AddWithValue("@HeaderEntry", headerEntry);
						command.Parameters.AddWithValue("@HeaderHash", headerHash);
						command.Parameters.AddWithValue("@MimeEntityID", mimeEntityID);
						command.ExecuteNonQuery();
					}
					tx.Commit();
				}
				// Progress is reported every 100 entities. Index 99 prints "100 MIME entities
				// upgraded", index 199 prints 200.
				if (index % 100 == 99)
				{
					ProgressReporter.WriteLine("  " + (index + 1).ToString() + " MIME entities upgraded...");
					ProgressReporter.SetPercentProgress(progressContext.GetProgressPercentage(index + 1, midList.Count));
				}
			}
			ProgressReporter.WriteLine(midList.Count.ToString() + " MIME entites have been upgraded.");
		}
	}

	/// <summary>
	/// For every Mail row without a recovery record, this fixes bad dates and sizes, builds display
	/// fields and a recovery record, writes the record to content storage and stores its reference.
	/// Each message gets its own write transaction. Any exception logs the group and message ID and
	/// rethrows, which stops the whole upgrade.
	/// </summary>
	private void InternalUpgradeMailRecords(ProgressContext progressContext)
	{
		using (LongList list = new LongList())
		{
			// Get list of all mailids
			ProgressReporter.WriteLine("Creating a list of messages to be upgraded...");
			using (DatabaseTransaction tx = _db.CreateTransaction(false))
			{
				using (FbCommand command = _db.CreateCommand(tx))
				{
					command.CommandText = "SELECT MailID FROM Mail WHERE RRContainer IS NULL";
					using (FbDataReader reader = command.ExecuteReader())
					{
						while (reader.Read()) { list.Add(reader.GetInt64(0)); }
					}
				}
				tx.Commit();
			}

			ProgressReporter.WriteLine(list.Count.ToString() + " messages are about to be upgraded.");

			int index = -1;
			foreach (long mid in list)
			{
				index++;
				ProgressReporter.SafeToCancel();
				try
				{
					using (DatabaseTransaction tx = _db.CreateTransaction(true))
					{
						// Load message
						DateTime dateUtc;
						string folder, messageID, headerHash;
						bool isOutgoing, isRead;
						EmailValidator root;
						string displaySubject, displayFromOrTo;
						MimeEntityInfo rr;
						MessageArchiveInfo archiveInfo;
						// MessageRetrieve opens its own read-only transaction, separate from tx.
						// The first load takes the tree without content data.
						this.MessageRetrieve(mid, true, FileGroup2.MimeDetailLevel.None, out archiveInfo, out root);

						try
						{
							// Fixup bad dates
							if (archiveInfo.DateUtc.Year < 100)
							{
								// A year below 100 is replaced through
								// DateTimeSerializer.FixupYear. The month, day and time are kept,
								// the result is marked as UTC and written back.
								DateTime originalDate = archiveInfo.DateUtc;
								archiveInfo.DateUtc = new DateTime(DateTimeSerializer.FixupYear(originalDate.Year), originalDate.Month, originalDate.Day, originalDate.Hour, originalDate.Minute, originalDate.Second, DateTimeKind.Utc);
								using (FbCommand command = _db.CreateCommand(tx))
								{
									command.CommandText = @"UPDATE Mail SET ""DATE"" = @Date WHERE MailID = @MailID";
									command.Parameters.Add("@Date", FbDbType.TimeStamp).Value = archiveInfo.DateUtc;
									command.Parameters.Add("@MailID", FbDbType.BigInt).Value = mid;
									command.ExecuteNonQuery();
								}
							}

							// Fixup bad sizes
							if (archiveInfo.Size == 0)
							{
								// A stored size of 0 is recomputed. The tree is reloaded with all
								// content, rebuilt as a MIME message into a CountingStream, and
								// the counted length is written as the size.
								DisposeHelper.DisposeAndNull<EmailValidator>(ref root);
								this.MessageRetrieve(mid, true, FileGroup2.MimeDetailLevel.All, out archiveInfo, out root);
								using (CountingStream msRfc822 = new CountingStream())
								{
									MimeBuilder encoder = new MimeBuilder();
									encoder.Build(msRfc822, root, true, null);
									archiveInfo.Size = msRfc822.Length;
									using (FbCommand command = _db.CreateCommand(tx))
									{
										command.CommandText = @"UPDATE Mail SET ""SIZE"" = @Size WHERE MailID = @MailID";
										command.Parameters.Add("@Size", FbDbType.BigInt).Value = archiveInfo.Size;
										command.Parameters.Add("@MailID", FbDbType.BigInt).Value = mid;
										command.ExecuteNonQuery();
									}
								}
							}

							// Read flags
							dateUtc = archiveInfo.DateUtc;
							folder = archiveInfo.Folder;
							messageID = archiveInfo.MessageID;
							headerHash = archiveInfo.HeaderHash;
							// Both flags are tested with bit masks on the integer Flags value.
							isOutgoing = (archiveInfo.Flags & (int)MessageFlags.Outgoing) == (int)MessageFlags.Outgoing;
							isRead = (archiveInfo.Flags & (int)MessageFlags.Read) == (int)MessageFlags.Read;

							InternalGetDisplayFieldValues(root, isOutgoing, out displaySubject, out displayFromOrTo);
							rr = this.InternalCreateRecoveryMimeEntity(root);
						}
						finally
						{
							// The tree is disposed even if building the display fields or the
							// recovery entity throws.
							DisposeHelper.DisposeAndNull<EmailValidator>(ref root);
						}

						// Write RR to CSFS
						long rrContainer;
						int rrEntry;
						using (MSMemoryStream stream = new MSMemoryStream())
						{
							BinaryWriter sw = new BinaryWriter(stream);
							// The recovery record combines the MIME summary with date, folder,
							// Message-ID, header hash and the read and outgoing flags, serialized
							// in binary into memory.
							new RecoveryRecord(rr, dateUtc, folder, messageID, headerHash, isRead, isOutgoing, true).Serialize(sw);
							sw.Flush();
							stream.Seek(0, SeekOrigin.Begin);

							_contentStorage.WriteEntry(stream, false, out rrContainer, out rrEntry);
						}

						// Write to db
						using (FbCommand command = _db.CreateCommand(tx))
						{
							// The recovery record reference and the display fields are stored
							// together, so after commit the row no longer matches the RRContainer
							// IS NULL selection.
							command.CommandText = "UPDATE Mail SET RRContainer = @RRContainer, RREntry = @RREntry, DisplaySubject = @DisplaySubject, DisplayFromOrTo = @DisplayFromOrTo WHERE MailID = @MailID";
							command.Parameters.Add("@RRContainer", FbDbType.BigInt).Value = rrContainer;
							command.Parameters.Add("@RREntry", FbDbType.BigInt).Value = rrEntry;
							command.Parameters.Add("@DisplaySubject", FbDbType.VarChar).Value = displaySubject;
							command.Parameters.Add("@DisplayFromOrTo", FbDbType.VarChar).Value = displayFromOrTo;
							command.Parameters.Add("@MailID", FbDbType.BigInt).Value = mid;
							command.ExecuteNonQuery();
						}

						tx.Commit();
					}
				}
				catch
				{
					// The message is named as "FileGroupID:MailID", for example "3:1042".
					ProgressReporter.WriteLine("  Exception thrown while upgrading message " + this.FileGroupID.ToString() + ":" + mid.ToString());
					throw;
				}
				if (index % 100 == 99)
				{
					ProgressReporter.WriteLine("  " + (index + 1).ToString() + " messages upgraded...");
					ProgressReporter.SetPercentProgress(progressContext.GetProgressPercentage(index + 1, list.Count));
				}
			}
			ProgressReporter.WriteLine(list.Count.ToString() + " messages have been upgraded.");
		}
	}

	/// <summary>
	/// Flattens a MIME tree in pre-order, so each parent is added before its children.
	/// </summary>
	private void InternalGetAllMimeEntites(EmailValidator mimeEntity, List<EmailValidator> list)
	{
		list.Add(mimeEntity);
		foreach (EmailValidator childMimeEntity in mimeEntity.ChildEntities)
		{
			this.InternalGetAllMimeEntites(childMimeEntity, list);
		}
	}

	#endregion

	#region Global Properties

	public override string GetGlobalProperty(string name)
	{
		return _db.GetGlobalProperty(name);
	}

	/// <summary>
	/// Names starting with "dbversion." and "fileGroup.identity" are written to the recovery
	/// properties first, then to the database. Other names, such as "stat.numberOfMessages", go to
	/// the database only.
	/// </summary>
	public override void SetGlobalProperty(string name, string value)
	{
		if (name.StartsWith("dbversion.") || name == "fileGroup.identity")
		{
			this._recoveryRecordStore.WriteRecoveryProperties(delegate(RecoveryProperties prop) { prop[name] = value; });
		}
		_db.SetGlobalProperty(name, value);
	}
	#endregion

	#region Database Health Checking
	/// <summary>
	/// When the database check fails, an event-log warning names the store and its ID, and false is
	/// returned.
	/// </summary>
	public override bool HealthCheck(ProgressCallback2 callback)
	{
		var result = _db.HealthCheck(callback);
		if (!result)
		{
			EventLogWriter.Warning(string.Format("The database index health check for archive store '{0}' (ID = {1}) has failed. At least one database index seems to be inactive.", this.Name, this.FileGroupID));
			return false;
		}
		return true;
	}

	public override void RepairDatabase(ProgressCallback2 callback)
	{
		// Repair is done by the database object, which works on the disabled indexes the health
		// check looks for.
		_db.RepairDisabledIndexes(callback);
	}
	#endregion
}
