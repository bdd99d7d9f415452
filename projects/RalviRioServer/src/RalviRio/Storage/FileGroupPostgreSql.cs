/*
 * Stores one archive's folders, messages and MIME-entity rows in PostgreSQL, and keeps message
 * content either in a local content folder or, when no content path is configured, in a container
 * provider backed by the same database. The constructor opens the database, reads the encryption
 * key and installation ID, installs or upgrades the schema, chooses the content store and derives
 * NeedsUpgrade from three marker properties. Every insert, listing and search then runs through
 * NpgsqlCommands created on transactions from the shared npgsqlProvider. CreateShell must run
 * first to create a new database and its marker properties.
 */
using System;
using System.Data.Common;
using System.Text;
using System.Data;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using Npgsql;
using RalviRio.Common.Types;
using RalviRio.Common;
using RalviRio.Common.Interfaces;
using RalviRio.Common.IO;
using NpgsqlTypes;

namespace RalviRio.Storage
{
    /// <summary>
    /// Sealed PostgreSQL implementation of FileGroup; every instance registers itself in
    /// FileGroupRegistry while it is open.
    /// </summary>
    sealed class FileGroupPostgreSql : FileGroup
    {
        /// <summary>
        /// Owns the database connection settings and the metadata property table; disposed in
        /// Dispose or when the constructor fails.
        /// </summary>
        NpgsqlProvider npgsqlProvider;
        /// <summary>
        /// Guards Dispose so that the base cleanup, the provider disposal and the registry removal
        /// each happen once.
        /// </summary>
        bool isDisposed;

        /// <summary>
        /// The empty-string argument to the base is passed as given; ContentPath and IndexPath come
        /// from the settings, and an empty ContentPath puts the group into sharded mode.
        /// </summary>
        internal FileGroupPostgreSql(FileGroupManager fileGroupManager, int fileGroupID, string name, bool enableWAL, bool runFast, NpgsqlConnectionSettings settings) : base(fileGroupManager, fileGroupID, name, String.Empty, settings.ContentPath, settings.IndexPath, enableWAL, runFast)
        {
            // Any failure below undoes registration and disposes whatever providers were already
            // created before rethrowing, so a half-built instance is never left in the registry.
            try
            {
                // Sharded means content goes through the database-backed container provider and no
                // recovery record file is kept on disk.
                sharded = string.IsNullOrEmpty(this.ContentPath);
                DebugLog.Log("Opening database '{0}'.", name);
                npgsqlProvider = new NpgsqlProvider(settings);

                componentInstallationID = npgsqlProvider.ReadProperty(StorageStatics.COMPONENT_INSTALLATION_ID);
                // Registration happens before schema initialization, which is why the catch block
                // must remove the instance again on failure.
                FileGroupRegistry.Instance.Add(this);
                encryptionKeyStr = npgsqlProvider.ReadProperty(StorageStatics.ENCRYPTION_KEY);

                DebugLog.Log("Reading properties");
                // Creates or upgrades the tables from the embedded schema resource, using the
                // PostgreSQL upgrade and validation callbacks; this must precede any table access
                // further down.
                npgsqlProvider.InitializeSchema(StorageStatics.ARCHIVE_CONTENT_TYPE, true, typeof(FileGroupPostgreSql).Assembly, StorageStatics.ARCHIVE_SCHEMA_RESOURCE, fileGroupManager, PostgreSqlSchemaUpgrades.Upgrade, PostgreSqlSchemaUpgrades.Validate);
                if (sharded)
                {
                    this.contentProvider = new AzureContainerProvider(npgsqlProvider);
                }
                else
                {
                    this.contentProvider = new FileProvider(ContentPath, false);
                    // Only a local content folder gets a recovery record store; recoverProvider
                    // stays null in sharded mode, so SetProperty checks sharded before using it.
                    this.recoverProvider = new RecoveryRecordStore(ContentPath, encryptionKeyStr, false);
                }
                // The key read from the database is handed to whichever content provider was
                // chosen, so content written later is tied to this archive's key.
                contentProvider.EncryptionKey = encryptionKeyStr;

                // A missing marker property means the step has not run; CreateShell writes all
                // three markers, so a freshly created database needs no upgrade.
                bool needsUpgBase = npgsqlProvider.ReadProperty(StorageStatics.BASELINE_SCHEMA_VERSION_UPGRADED) == null;
                if (needsUpgBase)
                {
                    DebugLog.Log("Schema upgrade needed");
                }
                bool needsInitRuntime = npgsqlProvider.ReadProperty(StorageStatics.RUNTIME_INIT_DONE) == null;
                if (needsInitRuntime)
                {
                    // WriteRecoveryRecords reads NeedsUpgrade, which this constructor does not
                    // assign until further down. When no recovery records are to be written,
                    // runtime initialization is marked done at once and does not count toward
                    // NeedsUpgrade.
                    if (!WriteRecoveryRecords)
                    {
                        npgsqlProvider.WriteProperties(StorageStatics.RUNTIME_INIT_DONE, Utils.ConvertToIso8601String(DateTime.UtcNow));
                        needsInitRuntime = false;
                    }
                    else
                    {
                        DebugLog.Log("Runtime init needed");
                    }
                }
                bool needsUpgOptional = npgsqlProvider.ReadProperty(StorageStatics.OPTIONAL_SCHEMA_VERSION_UPGRADED) == null;
                if (needsUpgOptional)
                    DebugLog.Log("Optional schema upgrade needed");
                // Any one of the three pending steps makes the group report that UpgradeSchema is
                // required.
                NeedsUpgrade = needsUpgBase || needsUpgOptional || needsInitRuntime;

                CheckSystemFolders();

                cacheProvider = new CachingProvider(this);

                // Runs after the caching provider exists, because the size and count figures can
                // depend on it.
                RecalculateStatistics();

                SetDBOpenFlag();

                isDisposed = false;
            }
            catch
            {
                FileGroupRegistry.Instance.Remove(this);

                DisposeUtils.SafeDispose(ref cacheProvider);

                DisposeUtils.SafeDispose(ref contentProvider);

                DisposeUtils.SafeDispose(ref npgsqlProvider);
                throw;
            }
        }


        /// <summary>
        /// Base cleanup runs before the database provider is disposed, then the instance leaves the
        /// registry; later calls do nothing.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!isDisposed)
            {
                base.Dispose(disposing);

                DisposeUtils.SafeDispose(ref npgsqlProvider);

                isDisposed = true;


                FileGroupRegistry.Instance.Remove(this);
            }
        }

        /// <summary>
        /// Recovery records are written only for local content storage and only once no schema
        /// upgrade is pending.
        /// </summary>
        public override bool WriteRecoveryRecords
        {
            get
            {
                return !this.sharded
                    && !this.NeedsUpgrade;
            }
        }

        /// <summary>
        /// Takes the next folder ID from the "nextfolderid" counter in the metadata table inside
        /// the caller's transaction, so a rollback discards both the counter change and the new
        /// row.
        /// </summary>
        public override long CreateFolder(TransactionBase transaction, string folder)
        {
            long folderID = npgsqlProvider.GetPrimaryKeyAndIncrement(transaction, "metadata", "nextfolderid");
            using (NpgsqlCommand cmd = npgsqlProvider.CreateCommand(transaction))
            {
                cmd.CommandText = "INSERT INTO folders (PK_FolderID, Name) VALUES (:p_folderid, :p_name)";
                cmd.Parameters.Add("p_folderid", NpgsqlDbType.Bigint).Value = folderID;
                cmd.Parameters.Add("p_name", NpgsqlDbType.Varchar, -1).Value = folder;
                cmd.ExecuteNonQuery();
            }
            return folderID;
        }

        /// <summary>
        /// Stores a metadata blob for a message under its folder and restriction ID; the key comes
        /// from its own counter in the metadata table, all inside the caller's transaction.
        /// </summary>
        public override long AddMessageArchiveParameterCache(TransactionBase transaction, long folderID, long messageID,
            int restrictionID, byte[] metadataBlob)
        {
            long pkMessageArchiveParameterCache = npgsqlProvider.GetPrimaryKeyAndIncrement(transaction, "metadata", "nextmessagearchiveparametercacheid");
            using (NpgsqlCommand cmd = npgsqlProvider.CreateCommand(transaction))
            {
                cmd.CommandText = @"INSERT INTO messagearchiveparametercache (PK_MessageArchiveParameterCacheID, FK_FolderID, FK_MessageID, FK_RestrictionId, Stream) "
                                        + "    VALUES(:p_messagearchiveparametercacheid, :p_folderid, :p_messageid, :p_FK_RestrictionId, :p_metadata)";
                cmd.Parameters.AddWithValue("p_messagearchiveparametercacheid", pkMessageArchiveParameterCache);
                cmd.Parameters.AddWithValue("p_folderid", folderID);
                cmd.Parameters.AddWithValue("p_messageid", messageID);
                cmd.Parameters.AddWithValue("p_FK_RestrictionId", restrictionID);
                cmd.Parameters.AddWithValue("p_metadata", metadataBlob);
                cmd.ExecuteNonQuery();
            }
            return pkMessageArchiveParameterCache;
        }



        /// <summary>
        /// The message count lives as a string in the metadata property "m0001";
        /// BasicUtils.ConvertNullable turns it into a long, and the property is absent after a
        /// reset.
        /// </summary>
        protected override long? GetStatisticsNumberOfMessages() {
            return BasicUtils.ConvertNullable<string, long>(npgsqlProvider.ReadProperty("m0001"));
        }

        /// <summary>
        /// Writing null for "m0001" clears the stored count.
        /// </summary>
        protected override void ResetStatisticsNumberOfMessages() {
            npgsqlProvider.WriteProperties("m0001", null);
        }

        /// <summary>
        /// Persists the in-memory StatisticsNumberOfMessages as text, overwriting the previous
        /// "m0001" value.
        /// </summary>
        protected override void ApplyStatisticsNumberOfMessages() {
            DebugLog.Log("Saving number of messages '{0}' to metadata table.", this.FileGroupID);
            npgsqlProvider.WriteProperties("m0001", this.StatisticsNumberOfMessages.ToString());
            DebugLog.Log("Saving OK");
        }

        /// <summary>
        /// Total footprint is the database size plus the cached sizes of the attachment cache and
        /// the content provider; any failure is logged and reported as 0, so callers see the same
        /// value for an empty archive and for an error.
        /// </summary>
        public override long GetCurrentContentSize()
        {
            try
            {
                return npgsqlProvider.DatabaseSize + cacheProvider.GetCachedSize() + contentProvider.GetCachedSize();
            }
            catch (Exception ex)
            {
                DebugLog.LogError("Obtaining database size failed. Error was '{0}'.", ex);
                return 0;
            }
        }

        /// <summary>
        /// Unlike GetCurrentContentSize, failures here propagate to the caller; content comes from
        /// the content provider and attachment from the caching provider.
        /// </summary>
        public override void GetSize(out long database, out long content, out long attachment)
        {
            database = npgsqlProvider.DatabaseSize;
            content = contentProvider.GetCachedSize();
            attachment = cacheProvider.GetCachedSize();
        }

        /// <summary>
        /// Creates a new, empty archive: checks the content folder, creates the index folder,
        /// creates the database, then stores a fresh encryption key, installation ID and the three
        /// marker properties.
        /// </summary>
        internal static void CreateShell(NpgsqlConnectionSettings settings)
        {
            bool fileStorageUsed = !string.IsNullOrEmpty(settings.ContentPath);
            if (fileStorageUsed)
            {
                FileProvider.ValidateLocalPath(settings.ContentPath, false);
            }
            if (!string.IsNullOrEmpty(settings.IndexPath))
            {
                System.IO.Directory.CreateDirectory(settings.IndexPath);
            }

            DebugLog.Log("Preparing server-specific database");
            NpgsqlProvider.CreateShell(settings);

            DebugLog.Log("Preparing shell database");
            // 256 / 8 gives 32 random bytes, stored as Base64 text and later read back by the
            // constructor as the encryption key.
            RandomNumberGenerator randomNumberGenerator = RandomNumberGenerator.Create();
            byte[] encryptionKeyBytes = new byte[256 / 8];
            randomNumberGenerator.GetBytes(encryptionKeyBytes);
            string encryptionKey = Convert.ToBase64String(encryptionKeyBytes);
            // One timestamp is used for all three markers, so the constructor sees every upgrade
            // step as already done and reports no upgrade.
            string creationTime = Utils.ConvertToIso8601String(DateTime.UtcNow);
            string componentInstallationID = Guid.NewGuid().ToString();
            using (NpgsqlProvider databaseProvider = new NpgsqlProvider(settings))
            {
                databaseProvider.WriteProperties(StorageStatics.ENCRYPTION_KEY, encryptionKey);
                databaseProvider.WriteProperties(StorageStatics.COMPONENT_INSTALLATION_ID, componentInstallationID);
                databaseProvider.WriteProperties(StorageStatics.BASELINE_SCHEMA_VERSION_UPGRADED, creationTime);
                databaseProvider.WriteProperties(StorageStatics.OPTIONAL_SCHEMA_VERSION_UPGRADED, creationTime);
                databaseProvider.WriteProperties(StorageStatics.RUNTIME_INIT_DONE, creationTime);
            }
            // With local storage, the same installation ID, content type and markers are mirrored
            // into the recovery record file next to the content.
            if (fileStorageUsed)
            {
                RecoveryRecordStore recoveryStore = new RecoveryRecordStore(settings.ContentPath, encryptionKey, false);
                recoveryStore.Write((record) =>
                {
                    record[StorageStatics.COMPONENT_INSTALLATION_ID] = componentInstallationID;
                    record[RecoveryRecordStore.DATA_CONTENT_TYPE_RECORD_KEY] = StorageStatics.ARCHIVE_CONTENT_TYPE;
                    record[StorageStatics.BASELINE_SCHEMA_VERSION_UPGRADED] = creationTime;
                    record[StorageStatics.OPTIONAL_SCHEMA_VERSION_UPGRADED] = creationTime;
                    record[StorageStatics.RUNTIME_INIT_DONE] = creationTime;
                });
            }
        }

        /// <summary>
        /// canCreateNew is ignored; every call opens a new database transaction.
        /// </summary>
        public override TransactionBase BeginTransaction(bool canCreateNew)
        {
            return npgsqlProvider.BeginTransaction();
        }

        /// <summary>
        /// Registers the index row and creates the Xapian index folder in one transaction; the
        /// commit comes only after the folder is created, so a failure there leaves no
        /// searchindices row.
        /// </summary>
        protected override SearchIndex CreateSearchIndex(string indexingSource, int? indexingBatchSize)
        {
            int indexSeed;
            SearchIndex rv;
            using (TransactionBase tx = BeginTransaction(true))
            {
                indexSeed = CreateSearchIndex(tx, indexingSource, indexingBatchSize);
                // The folder name is the seed in hexadecimal plus the index suffix, under
                // IndexPath; the same seed is passed to the SearchIndexXapian constructor below.
                SearchIndexXapian.Create(Path.Combine(IndexPath, HexUtils.ToHexString(indexSeed) + SearchIndexXapian.FOLDER_INDEX_SUFFIX), this.componentInstallationID, indexingSource);
                // The provider number 2 matches the searchProviderId stored with the row in the
                // private overload.
                rv = new SearchIndexXapian(this, indexSeed, indexingSource, IndexPath, 2);
                tx.Commit();
            }
            return rv;
        }


        /// <summary>
        /// Writes the searchindices row for a new index and returns the seed that names the index
        /// folder.
        /// </summary>
        private int CreateSearchIndex(TransactionBase transaction, string indexingSource, int? indexingBatchSize)
        {
            // Stored in FK_SearchProviderId as a smallint, hence the short cast when it is bound
            // below.
            const int searchProviderId = 2;// SearchIndexXapian

            int seed;
            if (!indexingBatchSize.HasValue)
                seed = (int)npgsqlProvider.GetPrimaryKeyAndIncrement(transaction, "metadata", "nextsearchindexseed");
            else
                seed = (int)npgsqlProvider.GetPrimaryKeyAndIncrement(transaction, "metadata", "nextsearchindexseed");
            using (NpgsqlCommand cmd = npgsqlProvider.CreateCommand(transaction))
            {
                cmd.CommandText = @"INSERT INTO searchindices (FK_FolderID, Name, FK_SearchProviderId) VALUES (:p_folderid, :p_name, :p_searchproviderid)";
                // The seed goes into the FK_FolderID column of searchindices.
                cmd.Parameters.AddWithValue("p_folderid", seed);
                cmd.Parameters.AddWithValue("p_name", indexingSource);
                cmd.Parameters.AddWithValue("p_searchproviderid", (short)searchProviderId);
                cmd.ExecuteNonQuery();
            }
            return seed;
        }


        /// <summary>
        /// Each drive in use must keep 100 MB (104,857,600 bytes) free beyond the request; asking
        /// for 50 MB therefore needs 150 MB free on both the content drive and the index drive.
        /// </summary>
        protected override bool ValidateStorageAvailability(long bytesSizeToAllocate)
        {
            const long mbToBytesMultiplier = 1024L * 1024;       // 1 MB to bytes
            const long minimumExtraMbRequired = 100;             // additional 100 MB is required
            const long bytesExtraToCheck = minimumExtraMbRequired * mbToBytesMultiplier;

            // In sharded mode there is no local content folder, so only the index drive is
            // checked.
            if (!sharded && Utils.GetDriveFreeAvailableBytes(ContentPath) < bytesExtraToCheck + bytesSizeToAllocate)
            {
                return false;
            }
            if (Utils.GetDriveFreeAvailableBytes(IndexPath) < bytesExtraToCheck + bytesSizeToAllocate)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Looks a message up by its 40-character virtual MIME file name, which the
        /// existing-message check relies on.
        /// </summary>
        protected override bool TryGetMessageIDAndSize(TransactionBase transaction, string virtualMimeFile,
            out long messageID, out int contentLength, out bool hasAttachments)
        {
            using (NpgsqlCommand cmd = npgsqlProvider.CreateCommand(transaction))
            {
                cmd.CommandText = "SELECT PK_MessageID, ContentLength, HasAttachments FROM messages WHERE VirtualMimeFile = :p_virtualmimefile";
                cmd.Parameters.Add("p_virtualmimefile", NpgsqlDbType.Char, 40).Value = virtualMimeFile;
                using (NpgsqlDataReader reader = cmd.ExecuteReader())
                {
                    // When no row matches, all outputs get -1/false placeholders and the method
                    // returns false.
                    if (!reader.Read())
                    {
                        messageID = -1;
                        contentLength = -1;
                        hasAttachments = false;
                        return false;
                    }
                    else
                    {
                        messageID = reader.GetInt64(0);
                        contentLength = reader.GetInt32(1);
                        // HasAttachments is stored as a smallint; any non-zero value counts as
                        // true.
                        hasAttachments = reader.GetInt16(2) != 0;
                        return true;
                    }
                }
            }
        }

        /// <summary>
        /// Inserts the message row and then its whole MIME-entity tree inside the caller's
        /// transaction, so a rollback removes both.
        /// </summary>
        protected override long AddMessageToDatabase(TransactionBase transaction, long folderID, string title, string virtualMimeFile, DateTime TimestampIMAP, DateTime TimestampReceived, MessageFlags flags, long messageSize, MimeEntity mimeEntity, string caseID, string archiveMessageType)
        {
            // The ID comes from the "nextmessageid" counter in the metadata table, taken inside
            // the same transaction.
            long messageID = npgsqlProvider.GetPrimaryKeyAndIncrement(transaction, "metadata", "nextmessageid");
            DebugLog.Log("Created message with internal ID {0}", folderID);

            using (NpgsqlCommand cmd = npgsqlProvider.CreateCommand(transaction))
            {
                cmd.CommandText = @"INSERT INTO messages (PK_MessageID, FK_FolderID, Subject, VirtualMimeFile, TimestampIMAP, Flags, TimestampReceived, ContentLength, CaseName, ArchiveMessageType) "
                    + "    VALUES(:p_messageid, :p_folderid, :p_subject, :p_virtualmimefile, :p_timestampimap, :p_flags, :p_timestampreceived, :p_contentlength, :p_casename, :p_archivemessagetype)";
                cmd.Parameters.Add("p_messageid", NpgsqlDbType.Bigint).Value = messageID;
                cmd.Parameters.Add("p_folderid", NpgsqlDbType.Bigint).Value = folderID;
                cmd.Parameters.Add("p_subject", NpgsqlDbType.Varchar, 200).Value = title;
                cmd.Parameters.Add("p_virtualmimefile", NpgsqlDbType.Char, 40).Value = virtualMimeFile;
                cmd.Parameters.Add("p_timestampimap", NpgsqlDbType.Timestamp).Value = TimestampIMAP;
                cmd.Parameters.Add("p_flags", NpgsqlDbType.Integer).Value = (int)flags;
                cmd.Parameters.Add("p_timestampreceived", NpgsqlDbType.Timestamp).Value = TimestampReceived;
                cmd.Parameters.Add("p_contentlength", NpgsqlDbType.Bigint).Value = messageSize;
                cmd.Parameters.Add("p_casename", NpgsqlDbType.Varchar).Value = caseID;
                cmd.Parameters.Add("p_archivemessagetype", NpgsqlDbType.Varchar).Value = archiveMessageType;
                // ExecuteNonQuery returns 1 for the single inserted row, which adds one to the
                // message-count statistic.
                AdjustStatisticsNumberOfMessages(cmd.ExecuteNonQuery());
                DebugLog.Log("Created file message with internal ID {0}", messageID);
            }
            // The root entity has no parent and position 0; its children are saved by the
            // recursion in SaveMimeEntityToDatabase.
            SaveMimeEntityToDatabase(transaction, messageID, null, mimeEntity, 0);
            return messageID;
        }


        /// <summary>
        /// Creates the message-entity-relationship by associating the parent message ID to all linked (child) entities in addition to the entity being added.
        /// </summary>
        /// <param name="transaction">The caller's transaction to be used for any SQL command executions.</param>
        /// <param name="messageID">The message identifier to which this entity has to be associated to.</param>
        /// <param name="parentMimeEntityID">The parent's entity identifier to which this entity was appended to.</param>
        /// <param name="mimeEntity">The entity being added to the database.</param>
        /// <param name="ordinalNumber">The order of the children being added to the parent.</param>
        protected override void SaveMimeEntityToDatabase(TransactionBase transaction, long messageID, long? parentMimeEntityID, MimeEntity mimeEntity, int ordinalNumber)
        {
            // Each entity gets its own key from the "nextmimeentityid" counter, and that key
            // becomes the parent ID of its children further down.
            long mimeEntityID = npgsqlProvider.GetPrimaryKeyAndIncrement(transaction, "metadata", "nextmimeentityid");
            using (NpgsqlCommand cmd = npgsqlProvider.CreateCommand(transaction))
            {
                cmd.CommandText = @"INSERT INTO mimeentities (PK_MimeEntityID, FK_MessageID, FK_ParentMimeEntityID, Position, HeaderContainer, HeaderEntry, HeaderHash, DataContainer, DataEntry, IsDecoded, DataHash) "
                        + "    VALUES(:p_mimeentityid, :p_messageid, :p_parentmimeentityid, :p_position, :p_headercontainer, :p_headerentry, :p_headerhash, :p_datacontainer, :p_dataentry, :p_isdecoded, :p_datahash)";
                cmd.Parameters.Add("p_mimeentityid", NpgsqlDbType.Bigint).Value = mimeEntityID;
                cmd.Parameters.Add("p_messageid", NpgsqlDbType.Bigint).Value = messageID;
                // Parent and content columns are first bound to NULL and overwritten only when the
                // entity has a parent or data, which keeps the parameter list the same for every
                // row.
                cmd.Parameters.Add("p_parentmimeentityid", NpgsqlDbType.Bigint).Value = DBNull.Value;
                cmd.Parameters.Add("p_position", NpgsqlDbType.Integer).Value = ordinalNumber;
                cmd.Parameters.Add("p_datacontainer", NpgsqlDbType.Bigint).Value = DBNull.Value;
                cmd.Parameters.Add("p_dataentry", NpgsqlDbType.Integer).Value = DBNull.Value;
                cmd.Parameters.Add("p_isdecoded", NpgsqlDbType.Smallint).Value = DBNull.Value;
                cmd.Parameters.Add("p_datahash", NpgsqlDbType.Char, 40).Value = DBNull.Value;
                // The header location must be set: reading .Value on a null HeaderContainer or
                // HeaderEntry throws InvalidOperationException before anything is inserted.
                cmd.Parameters.Add("p_headercontainer", NpgsqlDbType.Bigint).Value = mimeEntity.HeaderContainer.Value;
                cmd.Parameters.Add("p_headerentry", NpgsqlDbType.Integer).Value = mimeEntity.HeaderEntry.Value;
                cmd.Parameters.Add("p_headerhash", NpgsqlDbType.Varchar).Value = mimeEntity.HeaderHash;
                if (parentMimeEntityID.HasValue)
                    cmd.Parameters["p_parentmimeentityid"].Value = parentMimeEntityID.Value;
                // An entity with data must have a content hash and a container/entry location; an
                // entity without data must have no hash. Breaking either rule fails the
                // Validation.Check before the insert.
                if (mimeEntity.Data != null)
                {
                    Validation.Check(mimeEntity.ContentHash != null, "The content hash of the MIME entity is missing.");
                    Validation.Check(
                        mimeEntity.ContentContainer.HasValue && mimeEntity.ContentEntry.HasValue, "The content location of the MIME entity is missing."
                    );
                    cmd.Parameters["p_datacontainer"].Value = mimeEntity.ContentContainer;
                    cmd.Parameters["p_dataentry"].Value = mimeEntity.ContentEntry;
                    // IsDecoded is stored as a smallint, 1 or 0.
                    cmd.Parameters["p_isdecoded"].Value = (mimeEntity.ContentIsDecoded ? 1 : 0);
                    cmd.Parameters["p_datahash"].Value = mimeEntity.ContentHash;
                }
                else
                {
                    Validation.Check(mimeEntity.ContentHash == null, "The MIME entity has a content hash but no content.");
                }
                cmd.ExecuteNonQuery();
            }

            // Call this method recursively in order for this function
            // to include all child entities.
            int length = mimeEntity.ChildEntities.Count;
            // Children are saved depth-first, and the loop index becomes each child's Position;
            // for three attachments the positions are 0, 1 and 2 under this entity's ID.
            for (int i = 0; i < length; ++i)
            {
                var child = mimeEntity.ChildEntities[i];

                SaveMimeEntityToDatabase(transaction, messageID, mimeEntityID, child, i);
            }
        }

        /// <summary>
        /// Clears the archive message type of one message and deletes cache rows; the second
        /// statement reuses the same command and its bound parameter.
        /// </summary>
        protected override bool UpdateMessageFlags(TransactionBase transaction, long messageID)
        {
            using (NpgsqlCommand cmd = npgsqlProvider.CreateCommand(transaction))
            {
                cmd.CommandText = "UPDATE messages SET archivemessagetype = '' WHERE pk_messageID = :pk_messageid";
                cmd.Parameters.Add("pk_messageid", NpgsqlDbType.Bigint).Value = messageID;
                bool messageArchiveParamsUpdated = cmd.ExecuteNonQuery() == 1;

                cmd.CommandText = "DELETE FROM messagearchiveparametercache WHERE fk_messageid = :pk_messageid";
                // True only when exactly one message row was updated and at least one cache row
                // was deleted.
                return cmd.ExecuteNonQuery() > 0 && messageArchiveParamsUpdated;
            }
        }

        /// <summary>
        /// Lists messages whose subject matches exactly, optionally limited to one folder, in a
        /// read-only transaction of its own.
        /// </summary>
        public override List<MessageListItem> GetMessagesBySubject(string title, long? folderId)
        {
            List<MessageListItem> rv = new List<MessageListItem>();

            using (TransactionBase tx = npgsqlProvider.BeginTransaction()) {
                using (NpgsqlCommand cmd = npgsqlProvider.CreateCommand(tx))
                {
                    cmd.CommandText = "SELECT PK_MessageID, FK_FolderID, TimestampIMAP, TimestampReceived, Flags, VirtualMimeFile FROM messages WHERE Subject=:p_subject" +
                        (folderId.HasValue ? " AND FK_FolderID=:p_folderid" : "");
                    cmd.Parameters.AddWithValue("p_subject", title);
                    if (folderId.HasValue)
                    {
                        cmd.Parameters.AddWithValue("p_folderid", folderId.Value);
                    }
                    using (NpgsqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            MessageListItem mli = new MessageListItem();
                            mli.FileGroupID = this.FileGroupID;
                            mli.MessageID = reader.GetInt64(0);
                            // folderIDCache maps a folder ID to its folder object; a folder ID
                            // missing from the cache makes the indexer throw.
                            mli.Folder = this.folderIDCache[reader.GetInt64(1)];
                            mli.TimeReceived = reader.GetDateTime(2);
                            mli.TimeSent = reader.GetDateTime(3);
                            mli.Flags = (MessageFlags)reader.GetInt32(4);
                            mli.VirtualMimeFile = reader.GetString(5);
                            rv.Add(mli);
                        }
                    }
                }
                tx.Commit();
            }
            return rv;
        }


        /// <summary>
        /// Fills the caller's collection with a folder's messages in ascending ID order;
        /// loadDetails decides whether subject, virtual file and flags are read as well.
        /// </summary>
        protected override void ListFolderMessages(long folderId, bool loadDetails, MessageListItemCollection messages)
        {
            using (TransactionBase tx = npgsqlProvider.BeginTransaction()) {
                using (NpgsqlCommand cmd = npgsqlProvider.CreateCommand(tx))
                {
                    // The two queries share their first three columns, so indices 0-2 are read in
                    // both cases and indices 3-5 only with details.
                    if (loadDetails) {
                        cmd.CommandText = "SELECT pk_messageid, TimestampIMAP, TimestampReceived, Subject, VirtualMimeFile, Flags FROM messages WHERE fk_folderID=:p_folderID order by pk_messageid;" ;
                    }
                    else {
                        cmd.CommandText = "SELECT pk_messageid, TimestampIMAP, TimestampReceived FROM messages WHERE fk_folderID=:p_folderID order by pk_messageid;" ;
                    }

                    cmd.Parameters.AddWithValue("p_folderID", folderId);
                    using (NpgsqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            MessageListItem message = new MessageListItem();
                            message.FileGroupID = this.FileGroupID;
                            message.MessageID = reader.GetInt64(0);
                            message.Folder = this.folderIDCache[folderId];
                            message.TimeReceived = reader.GetDateTime(1);
                            message.TimeSent = reader.GetDateTime(2);
                            if (loadDetails)
                            {
                                message.Title = reader.GetString(3);
                                message.VirtualMimeFile = reader.GetString(4);
                                message.Flags = (MessageFlags)reader.GetInt32(5);
                            }
                            messages.Add(message);
                        }
                    }
                }
                tx.Commit();
            }
        }

        /// <summary>
        /// Appends ID, timestamp and stored content length for every message in the folder, with no
        /// particular order.
        /// </summary>
        protected override void GetMessagesWithSizeByFolder(long folderId, List<MessageSizeItem> result)
        {
            using (TransactionBase tx = npgsqlProvider.BeginTransaction())
            {
                using (NpgsqlCommand cmd = npgsqlProvider.CreateCommand(tx))
                {
                    cmd.CommandText = "SELECT PK_MessageID, TimestampIMAP, ContentLength FROM messages WHERE FK_FolderID=:p_folderid";
                    cmd.Parameters.AddWithValue("p_folderid", folderId);

                    using (NpgsqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            MessageSizeItem message = new MessageSizeItem(this.FileGroupID, reader.GetInt64(0), reader.GetDateTime(1), reader.GetInt64(2));
                            result.Add(message);
                        }
                    }
                }
                tx.Commit();
            }
        }

        /// <summary>
        /// Loads archive metadata for one message and, on request, rebuilds its MIME tree; an
        /// unknown ID raises a ResourceNotFound ServerException.
        /// </summary>
        public override void GetMessageArchiveInformation(long messageID, bool loadMimeEntities, FileGroup.MessageLoadAttachments loadAttachments, 
                out MessageArchiveInfo info, out MimeEntity rootEntity)
        {
            using (TransactionBase tx = npgsqlProvider.BeginTransaction()) {
                using (NpgsqlCommand cmd = npgsqlProvider.CreateCommand(tx))
                {
                    cmd.CommandText = @"SELECT FK_FolderID, FirstImportedTo, LastImportedTo, ReceivedDate, ArchiveDate, SourceOffset, SourceLength FROM messages WHERE PK_MessageID=:p_messageid";
                    cmd.Parameters.Add("p_messageid", NpgsqlDbType.Bigint).Value = messageID;
                    using (NpgsqlDataReader reader = cmd.ExecuteReader())
                    {
                        if (!reader.Read())
                            throw new ServerException(MSSRRes.DBStorageMailNotFound, ApiErrorCode.ResourceNotFound);
                        info = new MessageArchiveInfo();
                        info.FileGroupID = this.FileGroupID;
                        info.MessageID = messageID;
                        info.Folder = this.folderIDCache[reader.GetInt64(0)];
                        // Columns are read by name and cast directly, so each must hold a value of
                        // the matching CLR type.
                        info.FirstImportedTo = (string)reader["FirstImportedTo"];
                        info.LastImportedTo = (string)reader["LastImportedTo"];
                        info.ReceivedDate = (DateTime)reader["ReceivedDate"];
                        info.ArchiveDate = (DateTime)reader["ArchiveDate"];
                        info.SourceOffset = (long)reader["SourceOffset"];
                        info.SourceLength = (int)reader["SourceLength"];
                    }
                }

                // rootEntity stays null when MIME entities are not requested.
                rootEntity = null;
                if (loadMimeEntities)
                {
                    // Loading parts
                    MimeEntityCollection entities = new MimeEntityCollection();
                    // Maps each child's entity ID to its parent's ID; the root is the only row
                    // with a NULL parent and is not put in this map.
                    Dictionary<long, long> parentIDs = new Dictionary<long, long>();
                    using (NpgsqlCommand cmd = npgsqlProvider.CreateCommand(tx))
                    {
                        cmd.CommandText = @"SELECT PK_MimeEntityID, FK_ParentMimeEntityID, Position, Header, HeaderContainer, HeaderEntry, HeaderHash, DataContainer, DataEntry, IsDecoded, DataHash FROM mimeentities WHERE FK_MessageID=:p_messageid";
                        cmd.Parameters.Add("p_messageid", NpgsqlDbType.Bigint).Value = messageID;
                        using (NpgsqlDataReader reader = cmd.ExecuteReader()) {
                            while (reader.Read())
                            {
                                var child = new MimeEntity();
                                entities.Add(child);
                                child.MimeEntityID = (long)reader["PK_MimeEntityID"];
                                if (reader["FK_ParentMimeEntityID"] != DBNull.Value)
                                {
                                    parentIDs.Add(child.MimeEntityID.Value, (long)reader["FK_ParentMimeEntityID"]);
                                }
                                else
                                {
                                    rootEntity = child;
                                }

                                child.__Position = (int)reader["Position"];

                                // Rows with inline header text use it directly; otherwise the
                                // header is located by container, entry and hash and read through
                                // ApplyHeaderProperties.
                                string headerText = reader["Header"] as string;

                                if (headerText != null)
                                {
                                    child.HeaderString = headerText;
                                }
                                else
                                {
                                    child.HeaderContainer = (long)reader["HeaderContainer"];
                                    child.HeaderEntry = (int)reader["HeaderEntry"];
                                    child.HeaderHash = (string)reader["HeaderHash"];
                                    ApplyHeaderProperties(child);
                                }

                                // A NULL DataContainer marks an entity without content, matching
                                // the NULL binding in SaveMimeEntityToDatabase.
                                if (reader["DataContainer"] != DBNull.Value)
                                {
                                    child.ContentContainer = (long)reader["DataContainer"];
                                    child.ContentEntry = (int)reader["DataEntry"];
                                    child.ContentIsDecoded = (short)reader["IsDecoded"] == 1;
                                    if (reader["DataHash"] != DBNull.Value) {
                                        child.ContentHash = (string)reader["DataHash"];
                                    }
                                    // With None no content is loaded; with Headers only body parts
                                    // (the root is passed as such) and text/plain parts load
                                    // content; any other setting loads every part's content.
                                    if (loadAttachments != FileGroup.MessageLoadAttachments.None) {
                                        if (loadAttachments != FileGroup.MessageLoadAttachments.Headers || child.IsBodyPart(reader["FK_ParentMimeEntityID"] == DBNull.Value) || child.ContentType == MimeTypes.TEXT_PLAIN) {
                                            ApplyContentProperties(child);
                                        }
                                    }
                                }
                            }
                        }

                        // A message whose entity rows lack a root cannot be rebuilt, so it is
                        // reported as not found.
                        if (rootEntity == null) {
                            throw new Exception(MSSRRes.DBStorageMailNotFound);
                        }

                        // building hierarchy (connection childs to parents)
                        ReconnectParents(rootEntity, entities, parentIDs);
                    }
                }
                tx.Commit();
            }
        }

        /// <summary>
        /// Executes on a command owned by the caller, who also disposes the returned reader; rows
        /// come newest first by TimestampIMAP, skipping the first offset rows.
        /// </summary>
        protected override DbDataReader GetMessagesByFolder(DbCommand cmd, long folder, long offset) {
            ((NpgsqlCommand)cmd).CommandText = "SELECT PK_MessageID, FK_FolderID, TimestampIMAP, TimestampReceived" +
                                                " FROM messages WHERE FK_FolderID=:p_folderid order by timestampimap desc offset :p_offset;";
            var _cmd = (NpgsqlCommand)cmd;
            _cmd.Parameters.Add("p_folderid", NpgsqlDbType.Bigint).Value = folder;
            _cmd.Parameters.Add("p_offset", NpgsqlDbType.Bigint).Value = offset;
            return _cmd.ExecuteReader();
        }

        /// <summary>
        /// Same ordering and offset as GetMessagesByFolder, but the result also carries subject,
        /// virtual file, flags and archive message type.
        /// </summary>
        protected override DbDataReader GetMessagesByFolderDateDescending(DbCommand cmd, long folder, long offset)
        {
            ((NpgsqlCommand)cmd).CommandText = "SELECT PK_MessageID, FK_FolderID, TimestampIMAP, TimestampReceived, Subject, VirtualMimeFile, Flags, ArchiveMessageType"
                                                + " FROM messages WHERE FK_FolderID=:p_folderid order by timestampimap desc offset :p_offset;";
            var _cmd = (NpgsqlCommand)cmd;
            _cmd.Parameters.Add("p_folderid", NpgsqlDbType.Bigint).Value = folder;
            _cmd.Parameters.Add("p_offset", NpgsqlDbType.Bigint).Value = offset;
            return _cmd.ExecuteReader();
        }

        /// <summary>
        /// Lazy iterator: the transaction opens on the first MoveNext and stays open until
        /// enumeration finishes or the enumerator is disposed.
        /// </summary>
        protected override IEnumerable<MsgID> GetAllMessages(long[] messageIDs)
        {
            if (messageIDs.Length == 0)
            {
                yield break;
            }
            using (TransactionBase tx = BeginTransaction(false))
            {

                StringBuilder sb = new StringBuilder();
                // IDs are sent in batches inside an IN list, a batch closing once its text reaches
                // 8000 characters or at the last ID; the order by applies only within each batch.
                for (int i = 0; i < messageIDs.Length; ++i)
                {
                    sb.Append(messageIDs[i].ToString()).Append(',');

                    // The trailing comma is dropped before the query: for IDs 1, 2, 3 the text
                    // "1,2,3," becomes "1,2,3"; the builder is then replaced for the next batch.
                    if (sb.Length >= 8000 || i == messageIDs.Length - 1 && sb.Length > 1) {
                        sb.Remove(sb.Length - 1, 1);
                        using (NpgsqlCommand cmd = npgsqlProvider.CreateCommand(tx)) {

                            // The IN list holds only the decimal text of long values, built above.
                            cmd.CommandText = string.Format("select pk_messageid, fk_folderid from messages where pk_messageid in ({0}) order by timestampimap desc", sb.ToString());
                            sb = new StringBuilder();

                            using (NpgsqlDataReader reader = cmd.ExecuteReader()) {
                                while (reader.Read()) {
                                    yield return new MsgID(reader.GetInt64(0), reader.GetInt64(1));
                                }
                            }

                        }
                    }
                }
                tx.Commit();
            }
        }

        /// <summary>
        /// No page file is used by this backend; the callback is never called.
        /// </summary>
        public override void SetPageFile(WriteLineCallback writeLine)
        {
        }

        /// <summary>
        /// Builds a SELECT over messages from whichever filters are set, joined with AND; with no
        /// filters every message is returned.
        /// </summary>
        protected override List<SearchResultItem> ExecuteSearchQuery(TransactionBase transaction, string subject, DateTime? receivedAfter, DateTime? receivedBefore, DateTime? sentAfter, DateTime? sentBefore, long? messageIDMin, long? messageIDMax, SearchResultCollection results, bool onlyCount)
        {
            List<SearchResultItem> rv = new List<SearchResultItem>();
            using (NpgsqlCommand cmd = npgsqlProvider.CreateCommand(transaction))
            {
                List<string> parts = new List<string>();

                if (!string.IsNullOrEmpty(subject))
                {
                    // A single subject is matched as a substring; a comma-separated value becomes
                    // an exact-match list, e.g. "a,b" yields Subject IN (:p_subject0,
                    // :p_subject1).
                    if (subject.IndexOf(',') == -1)
                    {
                        parts.Add("LOWER(Subject) LIKE '%' || LOWER(:p_subject) || '%'");
                        cmd.Parameters.AddWithValue("p_subject", subject);
                    }
                    else
                    {
                        string[] subjects = subject.Split(',');
                        List<string> subjectParameters = new List<string>();
                        for (int s = 0; s < subjects.Length; ++s)
                        {
                            subjectParameters.Add(":p_subject" + s);
                            cmd.Parameters.AddWithValue("p_subject" + s, subjects[s]);
                        }
                        parts.Add("Subject IN (" + string.Join(", ", subjectParameters) + ")");
                    }
                }

                if (receivedAfter.HasValue)
                {
                    parts.Add("TimestampReceived>=:p_receivedafter");
                    cmd.Parameters.AddWithValue("p_receivedafter", receivedAfter.Value);
                }
                if (receivedBefore.HasValue)
                {
                    parts.Add("TimestampReceived<=:p_receivedbefore");
                    cmd.Parameters.AddWithValue("p_receivedbefore", receivedBefore.Value);
                }
                if (sentAfter.HasValue)
                {
                    parts.Add("TimestampIMAP>=:p_sentafter");
                    cmd.Parameters.AddWithValue("p_sentafter", sentAfter.Value);
                }
                if (sentBefore.HasValue)
                {
                    parts.Add("TimestampIMAP<=:p_sentbefore");
                    cmd.Parameters.AddWithValue("p_sentbefore", sentBefore.Value);
                }
                if (messageIDMin.HasValue)
                {
                    parts.Add("PK_MessageID>=:p_messageidmin");
                    cmd.Parameters.AddWithValue("p_messageidmin", messageIDMin.Value);
                }
                if (messageIDMax.HasValue)
                {
                    parts.Add("PK_MessageID<=:p_messageidmax");
                    cmd.Parameters.AddWithValue("p_messageidmax", messageIDMax.Value);
                }

                StringBuilder query;
                // Counting needs only the message ID, so the other columns are neither fetched nor
                // read.
                if (onlyCount) {
                    query = new StringBuilder("SELECT PK_Messageid FROM messages");
                } else {
                    query = new StringBuilder("SELECT PK_MessageID, FK_FolderID, TimestampReceived, TimestampIMAP, Flags, Subject, VirtualMimeFile FROM messages");
                }

                for (int i = 0; i < parts.Count; ++i)
                {
                    if (i == 0)
                        query.Append(" WHERE ");
                    else
                        query.Append(" AND ");
                    query.Append(parts[i]);
                }

                cmd.CommandText = query.ToString();

                using (NpgsqlDataReader reader = cmd.ExecuteReader()) {
                    while (reader.Read())
                    {
                        SearchResultItem sri = new SearchResultItem();
                        sri.FileGroupID = this.FileGroupID;
                        sri.MessageID = reader.GetInt64(0);
                        if (!onlyCount) {
                            sri.Folder = this.folderIDCache[reader.GetInt64(1)];
                            sri.TimeReceived = reader.GetDateTime(2);
                            sri.TimeSent = reader.GetDateTime(3);
                            sri.Flags = (MessageFlags)reader.GetInt32(4);
                            sri.Title = reader[5] as string;
                            sri.VirtualMimeFile = reader[6] as string;
                            // Every item goes into results, but the returned list holds only the
                            // items whose subject or virtual file came back null.
                            if (sri.Title == null || sri.VirtualMimeFile == null) {
                                rv.Add(sri);
                            }
                        }
                        results.Add(sri);
                    }
                }
            }
            return rv;
        }

        /// <summary>
        /// Nothing needs cleaning for this backend; the list is left unchanged.
        /// </summary>
        protected override void CleanSearchResults(List<SearchResultItem> results)
        {}

        /// <summary>
        /// Splits message IDs into comma-separated strings for SQL IN lists, closing a chunk once
        /// its text reaches 2000 characters; IDs 10 and 20 give one string "10,20", and an empty
        /// list gives no strings.
        /// </summary>
        public override IEnumerable<string> UpdateMessageFlagsGetSqlString(List<long> messageIDs) {
            int maxParamCount = 2000;
            List<string> result = new List<string>();
            StringBuilder sb = new StringBuilder();
            foreach (var messageID in messageIDs) {
                if (sb.Length != 0)
                    sb.Append(',');
                sb.Append(messageID);
                if (sb.Length >= maxParamCount) {
                    result.Add(sb.ToString());
                    sb.Length = 0;
                }
            }
            if (sb.Length > 0)
                result.Add(sb.ToString());
            return result;
        }

        /// <summary>
        /// Returns message count and total content length per folder from a single GROUP BY query.
        /// </summary>
        public override FolderStatistics GetFolderStatistics()
        {
            FolderStatistics result = new FolderStatistics();

            using (TransactionBase tx = npgsqlProvider.BeginTransaction()){
                using (NpgsqlCommand cmd = npgsqlProvider.CreateCommand(tx))
                {
                    cmd.CommandText = "SELECT fk_folderid, count(*), sum(contentlength) FROM messages GROUP BY fk_folderid";
                    using (NpgsqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            FolderStat folderStats = new FolderStat();
                            folderStats.Folder = this.folderIDCache[reader.GetInt64(0)];
                            // count(*) is a bigint; Convert.ToInt32 throws OverflowException for a
                            // folder with more than int.MaxValue messages.
                            folderStats.Count = Convert.ToInt32(reader.GetInt64(1));
                            // sum over a bigint column comes back from PostgreSQL as numeric, so
                            // it is read as an object and converted to long.
                            folderStats.Size = Convert.ToInt64(reader[2]);
                            result.Add(folderStats);
                        }
                    }
                }
                tx.Commit();
            }
            return result;
        }

        /// <summary>
        /// Marks the baseline upgrade as done, applies the baseline schema type and then the
        /// optional one, and clears NeedsUpgrade so WriteRecoveryRecords can turn true.
        /// </summary>
        public override void UpgradeSchema()
        {
            SchemaUpgrade upgrade = new SchemaUpgrade();

            npgsqlProvider.WriteProperties(StorageStatics.BASELINE_SCHEMA_VERSION_UPGRADED, Utils.ConvertToIso8601String(DateTime.UtcNow));

            ApplyBaselineSchema(upgrade.GetSchemaType(0, 2));
            ApplyOptionalSchema(upgrade.GetSchemaType(1, 2));

            NeedsUpgrade = false;

            Terminal.PrintProgress(100);
        }

        public override string GetProperty(string name)
        {
            return npgsqlProvider.ReadProperty(name);
        }

        /// <summary>
        /// Well-known properties and the installation ID are first mirrored into the local recovery
        /// record file when content is stored locally; every property is then written to the
        /// database.
        /// </summary>
        public override void SetProperty(string name, string value)
        {
            if (!sharded)
            {
                if (name.StartsWith(FileGroup.WELLKNOWN_PROPERTY_PREFIX) || name == StorageStatics.COMPONENT_INSTALLATION_ID)
                {
                    recoverProvider.Write(delegate (PropertySet r)
                    {
                        r[name] = value;
                    });
                }
            }
            npgsqlProvider.WriteProperties(name, value);
        }

        /// <summary>
        /// Always reports success; the callback is not used.
        /// </summary>
        public override bool VerifyDatabase(WriteLineCallback writeLine)
        {
            return true;
        }

        /// <summary>
        /// Does nothing for this backend.
        /// </summary>
        public override void AnalyzeSearchIndex(WriteLineCallback writeLine)
        {
        }
    }
}
