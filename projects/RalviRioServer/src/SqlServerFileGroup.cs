/*
 * Keeps a file group's message records in SQL Server and its message content either in that
 * database, when no content path is set, or in a content file system with a recovery record store
 * on disk. The constructor opens the database, reads the group identity and key, registers the
 * group globally, brings the schema up to the required version and reads milestone properties to
 * work out NeedsUpgrade and WriteRecoveryRecords. It then opens folders and search indexes, and
 * undoes everything on failure. A message is stored as one Mail row plus a tree of MimeEntity
 * rows, and MessageRetrieve rebuilds that tree. InnerCreate stamps every milestone on a new group,
 * so opening it later finds nothing to upgrade.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using RalviRio.Common;
using RalviRio.Common.Interfaces;
using RalviRio.Common.Types;
using RalviRio.Storage;

/// <summary>
/// The base class drives the generic archive logic; this class supplies the SQL Server statements
/// and the decision whether content and recovery records live on disk.
/// </summary>
internal sealed class SqlServerFileGroup : FileGroup2
{
   /// <summary>
   /// Every query, transaction and global property goes through this object. Both Dispose and a
   /// failing constructor dispose it and set it to null.
   /// </summary>
   internal SqlServerFileGroupDatabase _db;
   /// <summary>
   /// Makes Dispose run only once, so the database is not disposed and the group is not removed
   /// from the registry a second time.
   /// </summary>
   private bool _disposed;

   /// <summary>
   /// Passed to RequireDatabaseVersion when opening. InnerCreate also writes it as the "dbversion"
   /// recovery property of a new disk-based group.
   /// </summary>
   public const string CompatibleDBVersion = "MS16";

   #region c'tor/d'tor

   internal SqlServerFileGroup(IInstanceInfo host, int fileGroupID, string name, bool isCurrent, bool isReadOnly, FileGroupProperties properties)
      : base(host, fileGroupID, name, string.Empty, properties.ContentPath, properties.IndexPath, isCurrent, isReadOnly)
   {
      try
      {
         // An empty content path means message content is kept in the database. This flag then
         // picks the content store, turns off recovery records, skips the disk-space check for
         // content and stops global properties from being copied into recovery properties.
         _useDatabaseForContent = string.IsNullOrEmpty(ContentPath);

         Logger.Info("Opening database '$'...", Name);

         _db = new SqlServerFileGroupDatabase(properties);

         // Read before registering and before opening indexes, because CreateSearchIndex later
         // stamps this identity into each new Lucene index file.
         _fileGroupIdentity = _db.GetGlobalProperty("fileGroup.identity");

         // Registered before the version check and upgrade. The catch block removes the
         // registration if any later step throws.
         FileGroupRegistry.Global.Add(this);

         // The Base64 key that InnerCreate generated. It is handed to whichever content store is
         // chosen and to the recovery record store.
         _fileGroupEncryptionKey = _db.GetGlobalProperty("fileGroup.securityKey");

         Logger.Info("Checking database version and upgrading if needed...");

         // Runs the SQL scripts embedded in this assembly under the given namespace until the
         // database matches CompatibleDBVersion, with callbacks before and after the upgrade
         // commits.
         _db.RequireDatabaseVersion(
            CompatibleDBVersion,
            true,
            typeof(SqlServerFileGroup).Assembly,
            "RalviRio.FileGroups.SqlServer.SQL",
            host,
            UpgradeScripts.BeforeCommit,
            UpgradeScripts.AfterCommit);

         if (_useDatabaseForContent)
         {
            _contentStorage = new SqlServerContentStore(_db);
         }
         else
         {
            // The recovery record store exists only for on-disk content. It stays null for
            // database content, which is why SetGlobalProperty checks _useDatabaseForContent
            // before touching it.
            _contentStorage = new ContentFileSystem(ContentPath, false);
            _recoveryRecordStore = new RecoveryRecordStore(ContentPath, _fileGroupEncryptionKey, false);
         }
         // Set after either branch, so both kinds of content store encrypt with the same group
         // key.
         _contentStorage.EncryptionKey = _fileGroupEncryptionKey;

         // A missing milestone only marks the group as needing an upgrade here. Upgrade later
         // stamps this property.
         var needsUpgradeContent = _db.GetGlobalProperty("dbversion.milestone2011") == null;
         if (needsUpgradeContent)
         {
            Logger.Info("Content file system needs upgrade.");
         }

         var needsUpgradeRecovery = _db.GetGlobalProperty("dbversion.milestone2018.RecoveryRecordsV2") == null;
         if (needsUpgradeRecovery)
         {
            // Database content has no recovery records to convert, so the V2 milestone is stamped
            // at once and does not count towards NeedsUpgrade.
            if (_useDatabaseForContent)
            {
               _db.SetGlobalProperty("dbversion.milestone2018.RecoveryRecordsV2", DateTimeSerializer.Serialize(DateTime.UtcNow));
               needsUpgradeRecovery = false;
            }
            else
            {
               Logger.Info("Recovery system needs upgrade.");
            }
         }

         // A missing search-index milestone adds to NeedsUpgrade only. Nothing is changed here.
         var needsUpgradeSearchIndex = _db.GetGlobalProperty("dbversion.milestone2018.searchindex") == null;
         if (needsUpgradeSearchIndex)
         {
            Logger.Info("Search index needs upgrade.");
         }

         // This milestone is stamped whenever it is missing and never makes the group need an
         // upgrade.
         if (_db.GetGlobalProperty("dbversion.milestone2024.RecoveryRecordsAreOK") == null)
         {
            _db.SetGlobalProperty("dbversion.milestone2024.RecoveryRecordsAreOK", DateTimeSerializer.Serialize(DateTime.UtcNow));
         }

         // Example: a disk-based group that has the 2011 and search-index stamps but lacks
         // RecoveryRecordsV2 gets NeedsUpgrade true and WriteRecoveryRecords false until Upgrade
         // runs.
         NeedsUpgrade = needsUpgradeContent || needsUpgradeSearchIndex || needsUpgradeRecovery;

         // Recovery records are written only for on-disk content whose recovery store is already
         // in the V2 format. Upgrade turns this on for on-disk groups.
         WriteRecoveryRecords = !_useDatabaseForContent && !needsUpgradeRecovery;

         InitializeStatistics();

         // The index manager is created before OpenSearchIndexes is called, and the catch block
         // disposes it if a later step fails.
         _searchIndexManager = new LockedIndexGroup(this);

         FolderManagerInitialize();

         OpenSearchIndexes();

         _disposed = false;
      }
      catch
      {
         // Undoes the registration and disposes whatever was already created, then rethrows the
         // original exception unchanged.
         FileGroupRegistry.Global.Remove(this);

         DisposeHelper.DisposeAndNull(ref _searchIndexManager);
         DisposeHelper.DisposeAndNull(ref _contentStorage);
         DisposeHelper.DisposeAndNull(ref _db);
         throw;
      }
   }

   /// <summary>
   /// The base class is disposed before the database, and the group leaves the global registry
   /// last, after it is marked disposed.
   /// </summary>
   protected override void Dispose(bool disposing)
   {
      if (!_disposed)
      {
         base.Dispose(disposing);

         DisposeHelper.DisposeAndNull(ref _db);

         _disposed = true;

         FileGroupRegistry.Global.Remove(this);
      }
   }

   #endregion

   #region Properties

   private bool _writeRecoveryRecords;

   /// <summary>
   /// Set by the constructor from the content location and recovery milestone, and set again by
   /// Upgrade.
   /// </summary>
   public override bool WriteRecoveryRecords { get { return _writeRecoveryRecords; } protected set { _writeRecoveryRecords = value; } }

   #endregion

   public override long FolderManager_InsertFolder(DatabaseTransaction tx, string folder)
   {
      using (var cmd = _db.CreateCommand(tx))
      {
         cmd.CommandText = @"INSERT INTO Folder(Name) VALUES(@Name);
                                      SELECT @FolderId = @@IDENTITY";

         cmd.Parameters.Add("@Name", SqlDbType.NVarChar, -1).Value = folder;
         var prmFolderID = cmd.Parameters.Add("@FolderId", SqlDbType.BigInt);
         prmFolderID.Direction = ParameterDirection.Output;

         cmd.ExecuteNonQuery();

         return (long) prmFolderID.Value;
      }
   }

   /// <summary>
   /// Same pattern as FolderManager_InsertFolder for the FolderCmb table. The byte array is stored
   /// as given, together with its range bounds and folder count.
   /// </summary>
   public override long FolderManager_InsertFolderCmb(DatabaseTransaction tx, long fromFolderID, long toFolderID, int folderCount, byte[] folders)
   {
      using (var cmd = _db.CreateCommand(tx))
      {

         cmd.CommandText = @"INSERT INTO FolderCmb (FromFolderID, ToFolderID, FolderCount, Folders) VALUES (@FromFolderID, @ToFolderID, @FolderCount, @Folders); SELECT @FolderCmbId = @@IDENTITY";

         cmd.Parameters.AddWithValue("@FromFolderID", fromFolderID);
         cmd.Parameters.AddWithValue("@ToFolderID", toFolderID);
         cmd.Parameters.AddWithValue("@FolderCount", folderCount);
         cmd.Parameters.AddWithValue("@Folders", folders);
         var prmFolderCmbID = cmd.Parameters.Add("@FolderCmbId", SqlDbType.BigInt);
         prmFolderCmbID.Direction = ParameterDirection.Output;

         cmd.ExecuteNonQuery();

         return (long) prmFolderCmbID.Value;
      }
   }

   /// <summary>
   /// The message count is cached in a global property. InvalidateStatistics clears it, and
   /// WriteStatistics fills it again.
   /// </summary>
   protected override long? GetStatistics()
   {
      return StringNormalizer.ToInt64(_db.GetGlobalProperty("stat.numberOfMessages"));
   }

   protected override void InvalidateStatistics()
   {
      // Clearing the property makes GetStatistics see no cached value until WriteStatistics stores
      // a new count.
      _db.SetGlobalProperty("stat.numberOfMessages", null);
   }

   protected override void WriteStatistics()
   {
      Logger.Info("Writing statistics of file group $...", FileGroupID);

      // Stored as the number's text form, which GetStatistics parses back through
      // StringNormalizer.ToInt64.
      _db.SetGlobalProperty("stat.numberOfMessages", StatisticsNumberOfMessages.ToString());

      Logger.Info("Statistics written successfully.");
   }

   /// <summary>
   /// Adds the database size, the index files and the content store. Any failure is logged and
   /// reported as 0, while GetStatisticsSizeEx lets the same exceptions through.
   /// </summary>
   public override long GetStatisticsSize()
   {
      try
      {
         return _db.DatabaseSize + _searchIndexManager.GetFileSize() + _contentStorage.GetFileSize();
      }
      catch (Exception ex)
      {
         Logger.Exception("FileGroup.StatisticsSize", ex);
      }
      return 0;
   }

   public override void GetStatisticsSizeEx(out long databaseFileBytes, out long contentFileBytes, out long indexFileBytes)
   {
      databaseFileBytes = _db.DatabaseSize;
      contentFileBytes = _contentStorage.GetFileSize();
      indexFileBytes = _searchIndexManager.GetFileSize();
   }

   /// <summary>
   /// Prepares storage for a new group: directories, the database, a random 32-byte key stored as
   /// Base64 (44 characters) and a new GUID identity. It stamps all four milestones with one
   /// timestamp, so the constructor later finds nothing to upgrade. For on-disk content the same
   /// identity, version and milestones are mirrored into the recovery properties.
   /// </summary>
   internal static void InnerCreate(FileGroupProperties properties)
   {
      var contentPathAvailable = !string.IsNullOrEmpty(properties.ContentPath);

      if (contentPathAvailable)
      {
         // Only on-disk groups get a content file system. For database content, ContentPath stays
         // empty and the constructor picks the SQL content store.
         ContentFileSystem.Create(properties.ContentPath, false);
      }

      if (!string.IsNullOrEmpty(properties.IndexPath))
      {
         Directory.CreateDirectory(properties.IndexPath);
      }

      Logger.Info("Creating database " + properties.DatabaseName);

      SqlServerFileGroupDatabase.CreateFileGroupDatabase(properties);

      Logger.Info("Creating a new filegroup security key...");

      var rng = RandomNumberGenerator.Create();
      var securityKey = new byte[32];
      rng.GetBytes(securityKey);
      var securityKeyB64 = Convert.ToBase64String(securityKey);
      {
         var now = DateTimeSerializer.Serialize(DateTime.UtcNow);
         string identity = Guid.NewGuid().ToString();

         // The using block disposes this database object before the recovery properties are
         // written. The key is not a recovery property; it goes to the RecoveryRecordStore
         // constructor.
         using (SqlServerFileGroupDatabase db = new SqlServerFileGroupDatabase(properties))
         {
            db.SetGlobalProperty("fileGroup.securityKey", securityKeyB64);
            db.SetGlobalProperty("fileGroup.identity", identity);

            db.SetGlobalProperty("dbversion.milestone2011", now);
            db.SetGlobalProperty("dbversion.milestone2018.searchindex", now);
            db.SetGlobalProperty("dbversion.milestone2018.RecoveryRecordsV2", now);
            db.SetGlobalProperty("dbversion.milestone2024.RecoveryRecordsAreOK", now);
         }

         if (contentPathAvailable)
         {
            var rrs = new RecoveryRecordStore(properties.ContentPath, securityKeyB64, false);
            rrs.WriteRecoveryProperties(
               (prop) =>
                  {
                     prop["fileGroup.identity"] = identity;
                     prop["dbversion"] = CompatibleDBVersion;
                     prop["dbversion.milestone2011"] = now;
                     prop["dbversion.milestone2018.searchindex"] = now;
                     prop["dbversion.milestone2018.RecoveryRecordsV2"] = now;
                     prop["dbversion.milestone2024.RecoveryRecordsAreOK"] = now;
                  });
         }
      }
   }

   /// <summary>
   /// The write flag is ignored. Read and write callers get the same kind of transaction from the
   /// database object.
   /// </summary>
   public override DatabaseTransaction CreateTransaction(bool write)
   {
      return _db.CreateTransaction();
   }

   /// <summary>
   /// The SearchIndex row is inserted, the Lucene file is created under IndexPath with a name
   /// derived from the new ID, and only then does the transaction commit. An exception before
   /// Commit leaves the row uncommitted.
   /// </summary>
   protected override SearchIndexBase CreateSearchIndex(string folder, int? createWithSearchIndexID)
   {
      SearchIndexBase ret;

      using (DatabaseTransaction tx = CreateTransaction(true))
      {
         int searchIndexID = InsertSearchIndex(tx, folder, createWithSearchIndexID);
         LuceneSearchIndex.Create(Path.Combine(IndexPath, PasswordHasher.CreateIndexName(searchIndexID) + ".dat"), _fileGroupIdentity, folder);
         ret = new LuceneSearchIndex(this, searchIndexID, folder, IndexPath, 2);
         tx.Commit();
      }

      return ret;
   }

   /// <summary>
   /// Returns the ID of a new SearchIndex row. With no ID given, SQL Server assigns one through the
   /// identity column. With an ID, IDENTITY_INSERT is switched on just for that insert so the given
   /// value is stored.
   /// </summary>
   private int InsertSearchIndex(DatabaseTransaction tx, string folder, int? searchIndexID)
   {
      // Stored in the Version column of every SearchIndex row inserted here.
      const int DB4_FORMAT_VERSION = 2;

      int newSearchIndexID;

      if (!searchIndexID.HasValue)
      {
         using (var cmd = _db.CreateCommand(tx))
         {
            cmd.CommandText = @"INSERT INTO SearchIndex(Name, Version)
                            VALUES (@Folder, @Version);
                            SELECT @NewSearchIndex = @@IDENTITY";
            SqlParameter prmNewSearchIndexID = cmd.Parameters.Add("@NewSearchIndex", SqlDbType.Int);
            prmNewSearchIndexID.Direction = ParameterDirection.Output;

            cmd.Parameters.AddWithValue("@Folder", folder);
            cmd.Parameters.AddWithValue("@Version", (short)DB4_FORMAT_VERSION);

            cmd.ExecuteNonQuery();
            newSearchIndexID = (int)prmNewSearchIndexID.Value;
         }
      }
      else
      {
         using (var cmd = _db.CreateCommand(tx))
         {
            cmd.CommandText = @"SET IDENTITY_INSERT SearchIndex ON; INSERT INTO SearchIndex (SearchIndexID, Name, Version)
                            VALUES (@SearchIndexID, @Folder, @Version); SET IDENTITY_INSERT SearchIndex OFF";

            cmd.Parameters.AddWithValue("@SearchIndexID", searchIndexID.Value);
            cmd.Parameters.AddWithValue("@Folder", folder);
            cmd.Parameters.AddWithValue("@Version", (short)DB4_FORMAT_VERSION);

            cmd.ExecuteNonQuery();
            newSearchIndexID = searchIndexID.Value;
         }
      }

      return newSearchIndexID;
   }

   /// <summary>
   /// Each checked path needs a 100 MiB (104,857,600 bytes) reserve on top of the requested space.
   /// Example: needing 50 MiB requires at least 150 MiB free on the index drive and, for on-disk
   /// content, on the content drive as well.
   /// </summary>
   protected override bool IsSufficientSpaceAvailable(long neededSpace)
   {
      const int SAFE_DISK_SPACE_LIMIT = 100 * 1024 * 1024;

      if (!_useDatabaseForContent && FileNameHelper.SafeGetAvailableFreeSpace(ContentPath) < SAFE_DISK_SPACE_LIMIT + neededSpace)
      {
         return false;
      }

      if (FileNameHelper.SafeGetAvailableFreeSpace(IndexPath) < SAFE_DISK_SPACE_LIMIT + neededSpace)
      {
         return false;
      }

      return true;
   }

   /// <summary>
   /// Finds stored content with the same 40-character hash so it can be reused. Without a match it
   /// returns false and sets -1, -1 and false. With several matching rows, the first row read is
   /// used. A nonzero ContentIsDecoded value counts as decoded.
   /// </summary>
   protected override bool GetMimeEntityDataByHash(DatabaseTransaction tx, string hash, out long container, out int entry, out bool isDecoded)
   {
      using (var cmd = _db.CreateCommand(tx))
      {
         cmd.CommandText = "SELECT ContentContainer, ContentEntry, ContentIsDecoded FROM MimeEntity WITH (ROWLOCK) WHERE ContentHash = @ContentHash";
         cmd.Parameters.Add("@ContentHash", SqlDbType.Char, 40).Value = hash;

         using (var reader = cmd.ExecuteReader())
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
            isDecoded = (reader.GetInt16(2) != 0);

            return true;
         }
      }
   }

   /// <summary>
   /// Inserts the Mail row with the recovery-record columns left null, then writes the whole MIME
   /// tree starting at the main entity, which has no parent and position 0. The returned MailID
   /// links every MimeEntity row to this message.
   /// </summary>
   protected override long InternalWriteMailAndMimeEntity(DatabaseTransaction tx, long folderID, string messageID, string headerHash, DateTime dateUtc, DateTime arcDateUtc, MessageFlags messageFlags, long messageSize, EmailValidator mainMimeEntity, string displaySubject, string displayFromOrTo)
   {
      Logger.Info("Start writing e-mail message to database; folder ID is $", folderID);

      long mid;

      using (var cmd = _db.CreateCommand(tx))
      {
         cmd.CommandText = @"INSERT INTO Mail (FolderID, MessageID, HeaderHash, ""DATE"", Flags, ArcDate, ""SIZE"", RRContainer, RREntry, DisplaySubject, DisplayFromOrTo)
                        VALUES (@FolderID, @MessageID, @HeaderHash, @Date, @Flags, @ArcDate, @Size, null, null, @DisplaySubject, @DisplayFromOrTo);
                      SELECT @MailID = @@Identity";
         var prmMailID = cmd.Parameters.Add("@MailID", SqlDbType.BigInt);
         prmMailID.Direction = ParameterDirection.Output;
         cmd.Parameters.Add("@FolderID", SqlDbType.BigInt).Value = folderID;
         cmd.Parameters.Add("@MessageID", SqlDbType.VarChar, 200).Value = messageID;
         cmd.Parameters.Add("@HeaderHash", SqlDbType.Char, 40).Value = headerHash;
         cmd.Parameters.Add("@Date", SqlDbType.DateTime).Value = dateUtc;
         cmd.Parameters.Add("@Flags", SqlDbType.Int).Value = (int)messageFlags;
         cmd.Parameters.Add("@ArcDate", SqlDbType.DateTime).Value = arcDateUtc;
         cmd.Parameters.Add("@Size", SqlDbType.BigInt).Value = messageSize;
         cmd.Parameters.Add("@DisplaySubject", SqlDbType.NVarChar).Value = displaySubject;
         cmd.Parameters.Add("@DisplayFromOrTo", SqlDbType.NVarChar).Value = displayFromOrTo;

         CheckRecordAffected(cmd.ExecuteNonQuery());

         mid = ((long)prmMailID.Value);

         Logger.Info("Written e-mail message has MailID $", mid);
      }

      // Both the Mail row and the MIME rows use the caller's transaction, so they commit or fail
      // together.
      InternalWriteMimeEntity(tx, mid, null, mainMimeEntity, 0);

      return mid;
   }

   /// <summary>
   /// Writes one MimeEntity row and then recurses into its children, depth first, with each child
   /// pointing at this row's new ID. Header location and hash are always stored, while content
   /// columns are filled only for entities that carry data.
   /// </summary>
   protected override void InternalWriteMimeEntity(DatabaseTransaction tx, long mid, long? parentMimeEntityID, EmailValidator mimeEntity, int mimeEntityPosition)
   {
      long mimeEntityID;

      using (var cmd = _db.CreateCommand(tx))
      {
         cmd.CommandText = @"INSERT INTO MimeEntity (MailID, ParentMimeEntityID, ""POSITION"", ContentContainer, ContentEntry, ContentIsDecoded, ContentHash, HeaderContainer, HeaderEntry, HeaderHash)
                    VALUES (@MailID, @ParentMimeEntityID, @Position, @ContentContainer, @ContentEntry, @ContentIsDecoded, @ContentHash, @HeaderContainer, @HeaderEntry, @HeaderHash);
                     SELECT @MimeEntityID = @@Identity";

         var prmMimeEntityID = cmd.Parameters.Add("@MimeEntityID", SqlDbType.BigInt);
         prmMimeEntityID.Direction = ParameterDirection.Output;
         cmd.Parameters.Add("@MailID", SqlDbType.BigInt).Value = mid;
         // Null by default and replaced just below when a parent ID is given. The root entity
         // therefore keeps a null parent, which MessageRetrieve uses to find it.
         cmd.Parameters.Add("@ParentMimeEntityID", SqlDbType.BigInt).Value = DBNull.Value;
         cmd.Parameters.Add("@Position", SqlDbType.Int).Value = mimeEntityPosition;
         cmd.Parameters.Add("@ContentContainer", SqlDbType.BigInt).Value = DBNull.Value;
         cmd.Parameters.Add("@ContentEntry", SqlDbType.Int).Value = DBNull.Value;
         cmd.Parameters.Add("@ContentIsDecoded", SqlDbType.SmallInt).Value = DBNull.Value;
         cmd.Parameters.Add("@ContentHash", SqlDbType.Char, 40).Value = DBNull.Value;
         cmd.Parameters.Add("@HeaderContainer", SqlDbType.BigInt).Value = mimeEntity.HeaderContainer.Value;
         cmd.Parameters.Add("@HeaderEntry", SqlDbType.Int).Value = mimeEntity.HeaderEntry.Value;
         cmd.Parameters.Add("@HeaderHash", SqlDbType.VarChar).Value = mimeEntity.HeaderHash;

         if (parentMimeEntityID.HasValue)
         {
            cmd.Parameters["@ParentMimeEntityID"].Value = parentMimeEntityID.Value;
         }

         // An entity with data must already have a hash and a storage location. One without data
         // must have no hash, so the hash column and the content location are set or left null
         // together.
         if (mimeEntity.Data != null)
         {
            Guard.Check(mimeEntity.ContentHash != null, "FileGroup.InternalWriteMimeEntity:MEDN");
            Guard.Check(mimeEntity.ContentContainer.HasValue && mimeEntity.ContentEntry.HasValue, "FileGroup.InternalWriteMimeEntity:COCE");
            cmd.Parameters["@ContentContainer"].Value = mimeEntity.ContentContainer;
            cmd.Parameters["@ContentEntry"].Value = mimeEntity.ContentEntry;
            cmd.Parameters["@ContentIsDecoded"].Value = mimeEntity.ContentIsDecoded ? 1 : 0;
            cmd.Parameters["@ContentHash"].Value = mimeEntity.ContentHash;
         }
         else
         {
            Guard.Check(mimeEntity.ContentHash == null, "FileGroup.InternalWriteMimeEntity:DNUL");
         }

         CheckRecordAffected(cmd.ExecuteNonQuery());

         mimeEntityID = (long)prmMimeEntityID.Value;
      }

      {
         // The child's index in ChildEntities becomes its stored position. Example: the third
         // child is written with position 2 under its parent's MimeEntityID.
         int organicCount = mimeEntity.ChildEntities.Count;
         for (int i = 0; i < organicCount; ++i)
         {
            var child = mimeEntity.ChildEntities[i];
            InternalWriteMimeEntity(tx, mid, mimeEntityID, child, i);
         }
      }
   }

   /// <summary>
   /// Deletes the message row and all of its MIME rows in one batch. Returns true when the batch
   /// reports any affected rows, so a mid with no rows gives false.
   /// </summary>
   protected override bool MessageDelete(DatabaseTransaction tx, long mid)
   {
      using (var cmd = _db.CreateCommand(tx))
      {
         cmd.CommandText = @"DELETE FROM Mail WITH (ROWLOCK) WHERE MailID = @MailID;
                                        DELETE FROM MimeEntity WITH (ROWLOCK) WHERE MailID = @MailID;";
         cmd.Parameters.Add("@MailID", SqlDbType.BigInt).Value = mid;

         return cmd.ExecuteNonQuery() > 0;
      }
   }

   public override List<MessageInfo> MessageListForGetRequiredAction(string messageID, long? mid)
   {
      var ret = new List<MessageInfo>();

      using (DatabaseTransaction tx = _db.CreateTransaction())
      using (var cmd = _db.CreateCommand(tx))
      {
         // The MailID filter is added to the SQL only when a mid is given, and its parameter is
         // added to match.
         cmd.CommandText = "SELECT MailID, FolderID, \"DATE\", ArcDate, Flags, HeaderHash FROM Mail WHERE MessageID = @MessageID" + (mid.HasValue ? " AND MailID = @MailID" : "");
         cmd.Parameters.Add("@MessageID", SqlDbType.VarChar).Value = messageID;
         if (mid.HasValue)
         {
            cmd.Parameters.AddWithValue("@MailID", mid.Value);
         }

         using (var reader = cmd.ExecuteReader())
         {
            while (reader.Read())
            {
               var item = new MessageInfo();
               item.Gid = this.FileGroupID;
               item.Mid = reader.GetInt64(0);
               // The stored folder ID is turned into the folder object through the folder manager.
               item.Folder = _folderManager[reader.GetInt64(1)];
               item.Date = reader.GetDateTime(2);
               item.ArcDate = reader.GetDateTime(3);
               item.Flags = (MessageFlags)reader.GetInt32(4);
               item.HeaderHash = reader[5] as string;

               ret.Add(item);
            }
         }

         tx.Commit();
      }

      return ret;
   }

   /// <summary>
   /// With complete false, only ID, date and archive date are read. MessageID, HeaderHash and Flags
   /// stay at their defaults.
   /// </summary>
   protected override void MessageList(long folderID, bool complete, MessageInfoList result)
   {
      using (DatabaseTransaction tx = _db.CreateTransaction())
      using (var cmd = _db.CreateCommand(tx))
      {
         if (complete)
         {
            cmd.CommandText = "SELECT MailID, \"DATE\", ArcDate, MessageID, HeaderHash, Flags FROM Mail WHERE FolderID = @FolderID";
         }
         else
         {
            cmd.CommandText = "SELECT MailID, \"DATE\", ArcDate FROM Mail WHERE FolderID = @FolderID";
         }

         cmd.Parameters.AddWithValue("@FolderID", folderID);

         using (var reader = cmd.ExecuteReader())
         {
            while (reader.Read())
            {
               var msg = new MessageInfo();
               msg.Gid = this.FileGroupID;
               msg.Mid = reader.GetInt64(0);
               msg.Folder = _folderManager[folderID];
               msg.Date = reader.GetDateTime(1);
               msg.ArcDate = reader.GetDateTime(2);

               if (complete)
               {
                  msg.MessageID = reader[3] as string;
                  msg.HeaderHash = reader[4] as string;
                  msg.Flags = (MessageFlags)reader.GetInt32(5);
               }

               result.Add(msg);
            }
         }

         tx.Commit();
      }
   }

   /// <summary>
   /// Reads one ImapMessage per message in the folder, with its ID, date and size.
   /// </summary>
   protected override void MessageListImap(long folderID, List<ImapMessage> result)
   {
      using (DatabaseTransaction tx = _db.CreateTransaction())
      using (var cmd = _db.CreateCommand(tx))
      {
         cmd.CommandText = "SELECT MailID, \"DATE\", \"SIZE\" FROM Mail WHERE FolderID = @FolderID";
         cmd.Parameters.AddWithValue("@FolderID", folderID);

         using (var reader = cmd.ExecuteReader())
         {
            while (reader.Read())
            {
               var msg = new ImapMessage(this.FileGroupID, reader.GetInt64(0), reader.GetDateTime(1), reader.GetInt64(2));
               result.Add(msg);
            }
         }

         tx.Commit();
      }
   }

   /// <summary>
   /// Loads the Mail row and throws a ResourceNotFound ServerException if it is missing. If MIME
   /// entities are requested, it loads every MimeEntity row of the message, treats the row with a
   /// null parent as the root, records each child's parent in a dictionary, and lets
   /// MessageReadArrangeMimeEntities assemble the tree. When includeMimeEntity is false, mimeEntity
   /// comes back null.
   /// </summary>
   public override void MessageRetrieve(long mid, bool includeMimeEntity, FileGroup2.MimeDetailLevel includeMimeEntityLevel, out MessageArchiveInfo archiveInfo, out EmailValidator mimeEntity)
   {
      using (DatabaseTransaction tx = _db.CreateTransaction())
      {
         using (var cmd = _db.CreateCommand(tx))
         {
            cmd.CommandText = @"SELECT FolderID, MessageID, HeaderHash, ""DATE"", Flags, ArcDate, ""SIZE""
                        FROM Mail
                        WHERE MailID = @MailID";
            cmd.Parameters.Add("@MailID", SqlDbType.BigInt).Value = mid;

            using (var reader = cmd.ExecuteReader())
            {
               if (!reader.Read())
               {
                  throw new ServerException(SR.DBStorageMailNotFound, ApiErrorCode.ResourceNotFound);
               }

               archiveInfo = new MessageArchiveInfo();
               archiveInfo.Gid = this.FileGroupID;
               archiveInfo.Mid = mid;
               archiveInfo.Folder = _folderManager[(long)reader["FolderID"]];
               archiveInfo.MessageID = reader["MessageID"] as string;
               archiveInfo.HeaderHash = reader["HeaderHash"] as string;
               archiveInfo.DateUtc = (DateTime)reader["Date"];
               archiveInfo.ArcDateUtc = (DateTime)reader["ArcDate"];
               archiveInfo.Size = (long)reader["Size"];
               archiveInfo.Flags = (int)reader["Flags"];
            }
         }

         mimeEntity = null;
         if (includeMimeEntity)
         {
            var mimeEntities = new MimeEntityList();
            var parentChainDictionary = new Dictionary<long, long>();

            using (var cmd = _db.CreateCommand(tx))
            {
               cmd.CommandText = @"SELECT MimeEntityID, ParentMimeEntityID, ""POSITION"", HeaderString, HeaderContainer, HeaderEntry, HeaderHash, ContentContainer, ContentEntry, ContentIsDecoded, ContentHash
                            FROM MimeEntity
                            WHERE MailID = @MailID";
               cmd.Parameters.Add("@MailID", SqlDbType.BigInt).Value = mid;

               using (var reader = cmd.ExecuteReader())
               {
                  while (reader.Read())
                  {
                     var entity = new EmailValidator();
                     mimeEntities.Add(entity);

                     entity.MimeEntityID = (long)reader["MimeEntityID"];

                     if (reader["ParentMimeEntityID"] != DBNull.Value)
                     {
                        parentChainDictionary.Add(entity.MimeEntityID.Value, (long)reader["ParentMimeEntityID"]);
                     }
                     else
                     {
                        mimeEntity = entity;
                     }

                     entity.__Position = (int)reader["Position"];

                     var str = reader["HeaderString"] as string;

                     // A header text stored in the row is used as is. Otherwise the header is read
                     // from the content store at the stored location.
                     if (str != null)
                     {
                        entity.HeaderString = str;
                     }
                     else
                     {
                        entity.HeaderContainer = (long)reader["HeaderContainer"];
                        entity.HeaderEntry = (int)reader["HeaderEntry"];
                        entity.HeaderHash = (string)reader["HeaderHash"];

                        InternalCompleteMimeEntityHeaderStringFromContentFS(entity);
                     }

                     if (reader["ContentContainer"] != DBNull.Value)
                     {
                        entity.ContentContainer = (long)reader["ContentContainer"];
                        entity.ContentEntry = (int)reader["ContentEntry"];
                        entity.ContentIsDecoded = ((short)reader["ContentIsDecoded"] == 1);
                        if (reader["ContentHash"] != DBNull.Value)
                        {
                           entity.ContentHash = (string)reader["ContentHash"];
                        }

                        // Content is loaded only when the level is not None. At Body level, only
                        // body entities, with root status passed in, and application/ms-tnef parts
                        // are loaded. Any other level loads every entity that has content.
                        if (includeMimeEntityLevel != FileGroup2.MimeDetailLevel.None)
                        {
                           if (includeMimeEntityLevel != FileGroup2.MimeDetailLevel.Body || entity.IsBody(reader["ParentMimeEntityID"] == DBNull.Value) || entity.ContentType == "application/ms-tnef")
                           {
                              InternalRetrieveMimeEntityData(entity);
                           }
                        }
                     }
                  }
               }

               // Rows exist but none has a null parent, so no root can be built.
               if (mimeEntity == null)
               {
                  throw new Exception(SR.DBStorageMailNotFound);
               }

               MessageReadArrangeMimeEntities(mimeEntity, mimeEntities, parentChainDictionary);
            }
         }

         tx.Commit();
      }
   }

   /// <summary>
   /// Prepares the caller's command to read MIME rows for an inclusive MailID range. The rows are
   /// sorted by MailID, so all rows of one message arrive together.
   /// </summary>
   protected override DbDataReader GetRecoveryRecordsForMids_PrepareMimeEntityReader(DbCommand command, long firstMid, long lastMid)
   {
      (command as SqlCommand).CommandText =
         @"SELECT MimeEntityID, ParentMimeEntityID, ""position"", HeaderString, HeaderContainer, HeaderEntry, HeaderHash, ContentContainer, ContentEntry, ContentIsDecoded, ContentHash, MailID
                                  FROM MimeEntity
                                 WHERE MailID >= @firstMid AND MailID <= @lastMid
                                 ORDER BY MailID";
      var cmd1 = command as SqlCommand;
      cmd1.Parameters.Add("@firstMid", SqlDbType.BigInt).Value = firstMid;
      cmd1.Parameters.Add("@lastMid", SqlDbType.BigInt).Value = lastMid;

      return cmd1.ExecuteReader();
   }

   /// <summary>
   /// Same inclusive MailID range for Mail rows, including the display fields. The rows come back
   /// in no particular order.
   /// </summary>
   protected override DbDataReader GetRecoveryRecordsForMids_PrepareMailReader(DbCommand command, long firstMid, long lastMid)
   {
      (command as SqlCommand).CommandText =
         @"SELECT FolderID, MessageID, HeaderHash, Date, Flags, ArcDate, Size, MailID, DisplaySubject, DisplayFromOrTo
                                  FROM Mail
                                 WHERE MailID >= @firstMid AND MailID <= @lastMid";
      var cmd1 = command as SqlCommand;
      cmd1.Parameters.Add("@firstMid", SqlDbType.BigInt).Value = firstMid;
      cmd1.Parameters.Add("@lastMid", SqlDbType.BigInt).Value = lastMid;

      return cmd1.ExecuteReader();
   }

   /// <summary>
   /// An iterator: nothing runs until it is enumerated. The transaction stays open while the caller
   /// reads, and Commit runs only if enumeration reaches the end. An empty array yields nothing and
   /// opens no transaction.
   /// </summary>
   protected override IEnumerable<FileGroup2.MidFolderPair> InternalGetFolderIDsForMids(long[] midList)
   {
      if (midList.Length == 0)
      {
         yield break;
      }

      using (DatabaseTransaction tx = CreateTransaction(false))
      {
         StringBuilder sb = new StringBuilder();
         for (int i = 0; i < midList.Length; i++)
         {
            // IDs are gathered as a comma-separated string. A batch is sent once the text reaches
            // 8000 characters or the last ID is added, after its trailing comma is removed.
            sb.Append(midList[i].ToString()).Append(',');

            if (sb.Length >= 8000 || (i == midList.Length - 1 && sb.Length > 1))
            {
               sb.Remove(sb.Length - 1, 1);

               using (var cmd = _db.CreateCommand(tx))
               {
                  // The batch is expanded into rows by fn_StringListToBigIntTable and joined to
                  // Mail. IDs with no Mail row produce no pair.
                  cmd.CommandText = string.Format("SELECT MailID, FolderID FROM Mail INNER JOIN fn_StringListToBigIntTable('{0}') A ON A.Value = Mail.MailID", sb.ToString());
                  // The builder is reset before the reader runs, so the next batch starts empty
                  // while pairs are yielded from this one.
                  sb = new StringBuilder();
                  using (var reader = cmd.ExecuteReader())
                  {
                     while (reader.Read())
                     {
                        yield return new FileGroup2.MidFolderPair(reader.GetInt64(0), reader.GetInt64(1));
                     }
                  }
               }
            }
         }

         tx.Commit();
      }
   }

   public override void InternalCompactDatabase(ProgressCallback2 callback)
   {
   }

   #region Search

   /// <summary>
   /// Builds a Mail query from only the filters given and joins them with AND. Every matching
   /// message is added to result. When full rows are read, the returned list holds only the items
   /// whose subject or sender/recipient is null. With idsOnly, only MailID is read and the list
   /// stays empty.
   /// </summary>
   protected override List<SearchResultItem> MessageSearchViaDatabase(
         DatabaseTransaction tx,
         string folderIDs,
         DateTime? dateRangeFrom,
         DateTime? dateRangeTo,
         DateTime? archiveDateRangeFrom,
         DateTime? archiveDateRangeTo,
         long? sizeMin,
         long? sizeMax,
         SearchResult2 result,
         bool idsOnly)
   {
      var list = new List<SearchResultItem>();

      using (var cmd = _db.CreateCommand(tx))
      {
         var whereConditions = new List<string>();

         if (!string.IsNullOrEmpty(folderIDs))
         {
            // Each folder ID is parsed as a long and written back in invariant form, so a
            // non-numeric entry throws before any SQL runs. Example: "5, 7" becomes "5,7".
            var safeFolderIDs = string.Join(",", folderIDs.Split(',').Select(id => long.Parse(id.Trim(), CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture)));

            // One ID gives "FolderID = 5". Two or more give "FolderID IN (5,7)".
            if (folderIDs.IndexOf(',') == -1)
            {
               whereConditions.Add("FolderID = " + safeFolderIDs);
            }
            else
            {
               whereConditions.Add("FolderID IN (" + safeFolderIDs + ")");
            }
         }

         if (dateRangeFrom != null)
         {
            // Clamped so that bounds outside the SQL Server datetime range still work as
            // parameters.
            dateRangeFrom = ClampToSqlDateTimeRange(dateRangeFrom.Value);
            whereConditions.Add("\"DATE\" >= @DateRangeFrom");
            cmd.Parameters.AddWithValue("@DateRangeFrom", dateRangeFrom.Value);
         }
         if (dateRangeTo != null)
         {
            dateRangeTo = ClampToSqlDateTimeRange(dateRangeTo.Value);
            whereConditions.Add("\"DATE\" <= @DateRangeTo");
            cmd.Parameters.AddWithValue("@DateRangeTo", dateRangeTo.Value);
         }

         if (archiveDateRangeFrom != null)
         {
            archiveDateRangeFrom = ClampToSqlDateTimeRange(archiveDateRangeFrom.Value);
            whereConditions.Add("\"ARCDATE\" >= @ArchiveDateRangeFrom");
            cmd.Parameters.AddWithValue("@ArchiveDateRangeFrom", archiveDateRangeFrom.Value);
         }
         if (archiveDateRangeTo != null)
         {
            archiveDateRangeTo = ClampToSqlDateTimeRange(archiveDateRangeTo.Value);
            whereConditions.Add("\"ARCDATE\" <= @ArchiveDateRangeTo");
            cmd.Parameters.AddWithValue("@ArchiveDateRangeTo", archiveDateRangeTo.Value);
         }

         if (sizeMin != null)
         {
            whereConditions.Add("\"SIZE\" >= @SizeMin");
            cmd.Parameters.AddWithValue("@SizeMin", sizeMin.Value);
         }
         if (sizeMax != null)
         {
            whereConditions.Add("\"SIZE\" <= @SizeMax");
            cmd.Parameters.AddWithValue("@SizeMax", sizeMax.Value);
         }

         StringBuilder builder;

         if (idsOnly)
         {
            builder = new StringBuilder(@"SELECT MailID FROM Mail");
         }
         else
         {
            builder = new StringBuilder(@"SELECT MailID, FolderID, ""DATE"", ""ARCDATE"", Flags, DisplaySubject, DisplayFromOrTo FROM Mail");
         }

         for (var n = 0; n < whereConditions.Count; n++)
         {
            if (n == 0)
            {
               builder.Append(" WHERE ");
            }
            else
            {
               builder.Append(" AND ");
            }
            builder.Append(whereConditions[n]);
         }

         cmd.CommandText = builder.ToString();

         using (var reader = cmd.ExecuteReader())
         {
            while (reader.Read())
            {
               var x = new SearchResultItem();
               x.Gid = this.FileGroupID;
               x.Mid = (long)reader[0];

               if (!idsOnly)
               {
                  x.Folder = _folderManager[(long)reader[1]];
                  x.Date = (DateTime)reader[2];
                  x.ArcDate = ((DateTime)reader[3]);
                  x.Flags = (MessageFlags)reader[4];
                  x.Subject = reader[5] as string;
                  x.FromOrTo = reader[6] as string;

                  // Collects rows whose display fields are not filled, which the base class can
                  // complete later. These items are also added to result.
                  if (x.Subject == null || x.FromOrTo == null)
                  {
                     list.Add(x);
                  }
               }

               result.Add(x);
            }
         }
      }

      return list;
   }

   protected override void InternalCompatibilityCompleteDisplayFields(List<SearchResultItem> list)
   {
   }

   #endregion

   #region Static helpers

   /// <summary>
   /// SQL Server datetime covers only 1753-01-01 to 9999-12-31. Values outside that are moved to
   /// the nearer end, marked as UTC. Example: DateTime.MinValue becomes 1753-01-01 00:00 UTC.
   /// </summary>
   internal static DateTime ClampToSqlDateTimeRange(DateTime value)
   {
      var time1 = DateTime.SpecifyKind(SqlDateTime.MinValue.Value, DateTimeKind.Utc);
      var time2 = DateTime.SpecifyKind(SqlDateTime.MaxValue.Value, DateTimeKind.Utc);

      if (value < time1)
      {
         return time1;
      }
      if (value > time2)
      {
         return time2;
      }

      return value;
   }

   /// <summary>
   /// Splits values into comma-separated strings. A chunk is closed as soon as it reaches 2000
   /// characters, so it may run past 2000 by up to one number. An empty list gives no strings.
   /// </summary>
   public override IEnumerable<string> CreateCommaLists(List<long> values)
   {
      var maxLength = 2000;
      var list = new List<string>();

      var listSB = new StringBuilder();
      foreach (long n in values)
      {
         if (listSB.Length != 0)
         {
            listSB.Append(',');
         }
         listSB.Append(n);
         // Example: after appending a 19-digit ID to a 1985-character chunk, the length is 2005,
         // so the chunk is closed and the next starts empty.
         if (listSB.Length >= maxLength)
         {
            list.Add(listSB.ToString());
            listSB.Length = 0;
         }
      }

      if (listSB.Length > 0)
      {
         list.Add(listSB.ToString());
      }

      return list;
   }

   #endregion

   /// <summary>
   /// Returns one entry per folder that holds messages, with its message count and total size.
   /// Folders without mail get no entry.
   /// </summary>
   public override FolderStatistics FolderStatList()
   {
      var list = new FolderStatistics();

      using (DatabaseTransaction tx = _db.CreateTransaction())
      using (var cmd = _db.CreateCommand(tx))
      {
         cmd.CommandText = @"SELECT FolderID, COUNT(*), SUM(""SIZE"") FROM Mail GROUP BY FolderID";

         using (var reader = cmd.ExecuteReader())
         {
            while (reader.Read())
            {
               FolderStatItem stat = new FolderStatItem();
               stat.Folder = _folderManager[reader.GetInt64(0)];
               stat.Count = reader.GetInt32(1);
               stat.Size = reader.GetInt64(2);
               list.Add(stat);
            }
         }

         tx.Commit();
      }

      return list;
   }

   #region Database upgrade

   /// <summary>
   /// Stamps the 2011 content milestone, gives the first half of the progress range to the search
   /// index upgrade and the second half to the recovery record upgrade, then clears NeedsUpgrade
   /// and enables recovery records for on-disk content.
   /// </summary>
   public override void Upgrade()
   {
      var progress = new ProgressContext();

      _db.SetGlobalProperty("dbversion.milestone2011", DateTimeSerializer.Serialize(DateTime.UtcNow));

      this.UpgradeSearchIndex(progress.GetChildContext(0, 2));
      UpgradeRecoveryRecordStore(progress.GetChildContext(1, 2));

      NeedsUpgrade = false;
      WriteRecoveryRecords = !_useDatabaseForContent;

      ProgressReporter.SetPercentProgress(100);
   }

   #endregion

   public override string GetGlobalProperty(string name)
   {
      return _db.GetGlobalProperty(name);
   }

   /// <summary>
   /// For on-disk content, version milestones and the group identity are written into the recovery
   /// properties before the database, so both hold the same value. For database content, no
   /// recovery store exists and only the database is written.
   /// </summary>
   public override void SetGlobalProperty(string name, string value)
   {
      if (!_useDatabaseForContent)
      {
         if (name.StartsWith("dbversion.") || name == "fileGroup.identity")
         {
            _recoveryRecordStore.WriteRecoveryProperties(
               (prop) =>
               {
                  prop[name] = value;
               });
         }
      }

      _db.SetGlobalProperty(name, value);
   }

   public override bool HealthCheck(ProgressCallback2 callback)
   {
      return true;
   }

   public override void RepairDatabase(ProgressCallback2 callback)
   {
   }
}
