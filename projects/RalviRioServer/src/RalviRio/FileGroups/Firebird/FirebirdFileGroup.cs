/*
 * Archives messages for one group in an embedded Firebird database, with content and search-index
 * files kept beside it. The constructor opens an existing group in a fixed order: it takes the
 * lock, opens the database, checks the UUID and SystemID, initializes the schema, loads the key,
 * opens the stores and decides whether an upgrade is needed. If any step fails, everything opened
 * so far is undone. Storing a message draws IDs from named sequences, inserts the MESSAGE row,
 * then writes one MIMEENTITY row per MIME part through the recursive StoreHeader. GetMessage
 * reverses this by relinking children to parents. Write methods run on the caller's IRDBConnection
 * so several inserts share one transaction, while read methods open and commit their own read-only
 * connection.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Text;

using FirebirdSql.Data.FirebirdClient;

using RalviRio.Common;
using RalviRio.Common.Interfaces;
using RalviRio.Common.IO;
using RalviRio.Common.Security;
using RalviRio.Common.Types;
using RalviRio.Core;
using RalviRio.Storage;
using RalviRio.Storage.FirebirdEmbedded;

namespace RalviRio.FileGroups.Firebird
{
    #region class FirebirdFileGroup
    internal sealed partial class FirebirdFileGroup : FileGroup
    {
        /// <summary>
        /// Opens an existing group. The order matters: the lock comes before the database is
        /// opened, the UUID is settled before the group is registered, and the schema is
        /// initialized before the encryption key and stores are read. The catch block unregisters
        /// the group and disposes what was opened, so a failed open never stays in OpenFileGroups.
        /// </summary>
        internal FirebirdFileGroup(IFileGroupService aFileGroupService, int aRegistryID, string aName, bool aCreateNew, bool isNew, bool aOptimizeStorage, FileGroupConfiguration aFileGroupConfiguration)
          : base(aFileGroupService, aRegistryID, aName, aFileGroupConfiguration.DatabasePath, aFileGroupConfiguration.ContentPath, aFileGroupConfiguration.IndexPath, aCreateNew, isNew)
        {
            // Closed is cleared before any step can fail, and _disposed is only cleared at the
            // very end of a successful open.
            this.Closed = false;
            this._optimizeStorage = aOptimizeStorage;

            string storagePath = aFileGroupConfiguration.DatabasePath;
            string aTitle = aFileGroupConfiguration.DatabaseName;

            try
            {
                // Only a configuration whose Type is exactly "Recovery" opens without a DBLock.
                // Every other type holds the lock until Dispose unlocks it.
                if (aFileGroupConfiguration.Type != "Recovery")
                {
                    string fileGroupName = aTitle + "-";
                    DebugLog.Info("Creating DBLock properties for {0}", fileGroupName);
                    // The lock is based on the storage path joined with the title plus a dash, so
                    // a title "Archive" gives the base name "Archive-". The owner text records the
                    // current process ID and machine name.
                    this._databaseLock = new DBLock(Path.Combine(storagePath, fileGroupName), "FileGroup" + aRegistryID.ToString(), string.Format("Process ID: {0}, Machine Name: {1}", System.Diagnostics.Process.GetCurrentProcess().Id, System.Environment.MachineName));
                    this._databaseLock.Lock();
                }

                string databaseFilePath = aFileGroupConfiguration.DatabaseFilePath;

                // Encryption detection runs on the database file before FirebirdEmbeddedDatabase
                // opens it, and passes null as the second argument.
                aFileGroupService.KeyManagement.AutoDetectEncryption(databaseFilePath, null);

                DebugLog.Info("Opening FileGroup {0}.", aTitle);

                this._database = new FirebirdEmbeddedDatabase(databaseFilePath);

                // A group whose database has no UUID property gets a new GUID, which is written
                // back at once. From here on GroupGuid is never null, and GetKeywordInternal
                // relies on it when building index files.
                this.GroupGuid = DBConvert.ToNullableString(this._database.GetProperty("UUID"));
                if (this.GroupGuid == null)
                {
                    this.GroupGuid = (Guid.NewGuid().ToString());
                    this._database.SetProperty("UUID", this.GroupGuid);
                }

                // The group is registered before the SystemID check, so a mismatch that throws
                // goes through the catch block, which removes the registration again.
                FileGroupService.OpenFileGroups.Add(this);

                // A missing or empty SystemID is accepted. Only a non-empty value that differs
                // from the service's UniqueID is rejected. For example, a stored value "A" against
                // UniqueID "B" throws, while an empty value passes.
                string existingFgId = this._database.GetProperty("SystemID");
                if (!string.IsNullOrEmpty(existingFgId) && existingFgId != aFileGroupService.UniqueID)
                {
                    throw new ApplicationException("The selected FileGroup is not valid for this server installation.");
                }

                DebugLog.Info("Initializing Database.");

                // Initialize receives both embedded script resource names and the FBUpgrade
                // progress callbacks, so any schema upgrade it performs reports through them.
                this._database.Initialize("RalviRio.Storage.Firebird.FirebirdDB.sql", true, typeof(FirebirdFileGroup).Assembly, "RalviRio.FileGroups.Firebird.FirebirdDB.sql", aFileGroupService, FBUpgrade.UpdateProgress, FBUpgrade.UpdateBadProgress);

                // The key is fetched by the database's full path only after Initialize, and the
                // same key text is handed to both the content store and the recovery record store.
                this.EncryptionKey = aFileGroupService.KeyManagement.GetEncryptionKey(this._database.FullPath);
                DebugLog.Info("ContentPath: {0}", this.ContentPath);
                // The content directory must already exist. If it is missing, a
                // DirectoryNotFoundException is thrown and the catch block unwinds the half-opened
                // group.
                if (!Directory.Exists(this.ContentPath))
                {
                    throw new DirectoryNotFoundException(FileGroupMessages.CouldNotFindPath(this.ContentPath));
                }

                this._contentStore = new ContentStore(this.ContentPath, this._optimizeStorage);
                this._contentStore.EncryptionKey = this.EncryptionKey;

                this._recoveryRecordStore = new RecoveryRecordStore(this.ContentPath, this.EncryptionKey, this._optimizeStorage);
                // The four checks below only record and log what is missing. The actual work is
                // left to Upgrade, which tests the same conditions again before acting.
                bool createSystemID = this._database.GetProperty("IncrementalBackupSystemID") == null;
                if (createSystemID)
                {
                    DebugLog.Info("Creating firebird incremental backup SystemID");
                }
                bool isFirebirdV2 = this._database.IsLegacyDB;
                if (isFirebirdV2)
                {
                    DebugLog.Info("Preparing Firebird incremental backup / restore to Firebird v3");
                }
                bool createLastMsgStoredOnUTC = this._database.GetProperty("FglLastMsgStoredOnUTC") == null;
                if (createLastMsgStoredOnUTC)
                {
                    DebugLog.Info("Creating fgl last msg stored on utc value");
                }
                bool createLastAccessMsgUTC = this._database.GetProperty("LastAccessMsgUTC") == null;
                if (createLastAccessMsgUTC)
                {
                    DebugLog.Info("Creating fgl last access msg utc value");
                }

                // NeedsUpgrade is true if any single check hit. While it stays true,
                // WriteRecoveryRecords returns false.
                this.NeedsUpgrade = createSystemID || isFirebirdV2 || createLastAccessMsgUTC || createLastMsgStoredOnUTC;

                // Folder info is loaded before SearchIndexStore is built around this instance.
                // CheckIntegrity and InitializeStatics run last, once every store exists.
                this.InitializeFolderInfo();
                this._searchIndexStore = new SearchIndexStore(this);
                this.CheckIntegrity();
                this.InitializeStatics();

                this._disposed = false;
            }
            catch
            {
                // The cleanup disposes the search index, the content store, the database and the
                // lock, then rethrows so the caller sees the original exception.
                FileGroupService.OpenFileGroups.RemoveFileGroup(this);
                Disposer.DisposeAndNull(ref this._searchIndexStore);
                Disposer.DisposeAndNull(ref this._contentStore);
                Disposer.DisposeAndNull(ref this._database);
                Disposer.DisposeAndNull(ref this._databaseLock);
                throw;
            }
        }


        /// <summary>
        /// Runs only once because of the _disposed flag. The base class is disposed first, then the
        /// database, and the lock is unlocked as well as disposed before the group is unregistered.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!this._disposed)
            {
                base.Dispose(disposing);

                Disposer.DisposeAndNull(ref this._database);

                Disposer.UnlockDisposeAndNull(ref this._databaseLock);

                this._disposed = true;
                FileGroupService.OpenFileGroups.RemoveFileGroup(this);
            }
        }

        public override bool IsFirebirdFileGroup  { get { return true; } }
        /// <summary>
        /// Recovery records are written only once every pending upgrade step has completed.
        /// </summary>
        public override bool WriteRecoveryRecords { get { return !this.NeedsUpgrade; } }

        /// <summary>
        /// Takes the next value of the IDLocation sequence as the new key and inserts it with the
        /// location text. Everything runs on the caller's connection, so committing is the caller's
        /// job.
        /// </summary>
        public override long CreateLocationRecord(IRDBConnection aConnection, string aLocation)
        {
            long idLocation = this._database.GetNextSequenceValue(aConnection, "IDLocation", "bokxB5h5wja9XdyRb3CxUt3thT7ikw");

            using (FbCommand cmd = this._database.CreateCommand(aConnection))
            {
                cmd.CommandText = ("INSERT INTO LOCATION (IDLOCATION, LOCATION)\n\nVALUES (@IDLOCATION, @LOCATION)");
                cmd.Parameters.AddWithValue("@IDLOCATION", idLocation);
                cmd.Parameters.AddWithValue("@LOCATION", aLocation);
                cmd.ExecuteNonQuery();
            }

            return idLocation;
        }


        /// <summary>
        /// Draws its ID from the IDMessageEntry sequence and stores the bytes in MESSAGEONCOMPRESS
        /// with their start position and order within the message. It commits nothing itself.
        /// </summary>
        public override long CreateMessageEntry(IRDBConnection aConnection, long aLocationID, long aMessageStart, int aOrderWithinMessage, byte[] aBytes)
        {
            long IDMessageEntry = this._database.GetNextSequenceValue(aConnection, "IDMessageEntry", "CiHbEww4V3Gwz8yiU3Gn9SMkirYk5Axt");

            using (FbCommand cmd = this._database.CreateCommand(aConnection))
            {
                cmd.CommandText = ("INSERT INTO MESSAGEENTRY (IDMESSAGEENTRY, IDLOCATION, POSMESSAGESTART, ORDERWITHINMESSAGE, MESSAGEONCOMPRESS)\n\nVALUES (@IDMESSAGEENTRY, @IDLOCATION, @POSMESSAGESTART, @ORDERWITHINMESSAGE, @MESSAGEONCOMPRESS)");
                cmd.Parameters.AddWithValue("@IDMESSAGEENTRY", IDMessageEntry);
                cmd.Parameters.AddWithValue("@IDLOCATION", aLocationID);
                cmd.Parameters.AddWithValue("@POSMESSAGESTART", aMessageStart);
                cmd.Parameters.AddWithValue("@ORDERWITHINMESSAGE", aOrderWithinMessage);
                cmd.Parameters.AddWithValue("@MESSAGEONCOMPRESS", aBytes);
                cmd.ExecuteNonQuery();
            }

            return IDMessageEntry;
        }

        /// <summary>
        /// Returns null when the LastMsgStoredOnUTC property is missing, and otherwise the stored
        /// text converted through DBConvert.ToNullableLong.
        /// </summary>
        protected override Nullable<long> GetLastMsgStoredOnUTC()
        {
            return DBConvert.ToNullableLong(this._database.GetProperty("LastMsgStoredOnUTC"));
        }

        protected override void ClearLastMsgStoredOnUTC()
        {
            // Writing null to the property makes GetLastMsgStoredOnUTC return null afterwards.
            this._database.SetProperty("LastMsgStoredOnUTC", null);
        }

        protected override void SetMessageStoredOnForContentRecovery()
        {
            DebugLog.Info("FileGroup ID {0}: LastMsgStoredOnUTC was missing or null, setting NumberOfMessages", this.FileGroupID);
            // The property is filled with the current message count written as text, not with a
            // timestamp.
            this._database.SetProperty("LastMsgStoredOnUTC", this.StatisticsNumberOfMessages.ToString());
            DebugLog.Info("FileGroup done.");
        }


        /// <summary>
        /// Without storage optimization, the result is the sum of the database, index and content
        /// sizes. With it, the result is the size of the DatabasePath directory only. Any exception
        /// is logged and turned into 0, so 0 is also what a failure returns.
        /// </summary>
        public override long GetStorageSize()
        {
            try
            {
                if (!this._optimizeStorage)
                {
                    return this._database.DatabaseSize + this._searchIndexStore.GetSize() + this._contentStore.GetSize();
                }
                else
                {
                    return DirectoryTools.GetDirectorySize(this.DatabasePath);
                }
            }
            catch (Exception ex)
            {
                DebugLog.Error("Error determining FileGroup storage size", ex);
                return 0;
            }
        }

        /// <summary>
        /// Unlike GetStorageSize this method catches nothing, so an error from any of the three
        /// size queries reaches the caller.
        /// </summary>
        public override void GetFileGroupSize(out long aDatabaseBytes, out long aContentBytes, out long aIndexBytes)
        {
            aDatabaseBytes = this._database.DatabaseSize;
            aContentBytes = this._contentStore.GetSize();
            aIndexBytes = this._searchIndexStore.GetSize();
        }

        /// <summary>
        /// Throws when the given directory does not exist and does nothing otherwise. The parameter
        /// is the path being checked.
        /// </summary>
        private static void Calculate(string aError)
        {
            if (!PathTools.DirectoryExists(aError))
            {
                throw new Exception("The path " + aError + " does not exist.");
            }
        }

        /// <summary>
        /// Creates a new group on disk. The paths are checked, the directories and content store
        /// are prepared, and a fresh key is registered before the database exists. Then the
        /// database is built from the creation script, its properties are seeded, and the recovery
        /// record store is given the same values.
        /// </summary>
        internal static void CreateFileStores(IFileGroupService aFileGroupService, FileGroupConfiguration aFileGroupConfiguration, bool aOptimizeStorage)
        {
            string DatabasePath = aFileGroupConfiguration.DatabasePath;
            string IndexPath = aFileGroupConfiguration.IndexPath;
            string ContentPath = aFileGroupConfiguration.ContentPath;
            string aTitle = aFileGroupConfiguration.DatabaseName;

            // When storage is optimized, the three paths need not exist beforehand because the
            // next calls create them. Otherwise each must already exist, or an exception stops
            // creation before anything is written.
            if (!aOptimizeStorage) 
            {
                Calculate(DatabasePath);
                Calculate(IndexPath);
                Calculate(ContentPath);
            }

            Directory.CreateDirectory(DatabasePath);
            Directory.CreateDirectory(IndexPath);
            ContentStore.Provision(ContentPath, aOptimizeStorage);

            string dbFilePath = aFileGroupConfiguration.DatabaseFilePath;

            // The key is registered under the database file path before CreateDatabase runs, so
            // the new file is associated with its key from the start.
            byte[] FileGroupEncryptionKey = KeyManagement.GenerateFileGroupEncryptionKey();
            aFileGroupService.KeyManagement.AddKeyForFile(dbFilePath, FileGroupEncryptionKey);

            DebugLog.Info("Initializing new FileGroup \"{0}\".", aTitle);
            FirebirdEmbeddedDatabase.CreateDatabase(dbFilePath, GetFirebirdCreationScript(), true);

            // One timestamp is shared by the three date properties, so the database and the
            // recovery record store hold identical values.
            string creationDate = TimeTools.ToPropertyString(DateTime.UtcNow);

            string groupGuid = Guid.NewGuid().ToString();

            // The database is opened only long enough to set the four properties, and is disposed
            // at the end of the using block.
            using (FirebirdEmbeddedDatabase db = new FirebirdEmbeddedDatabase(dbFilePath))
            {
                db.SetProperty("UUID", groupGuid);
                db.SetProperty("IncrementalBackupSystemID", creationDate);
                db.SetProperty("LastAccessMsgUTC", creationDate);
                db.SetProperty("FglLastMsgStoredOnUTC", creationDate);
            }

            // The recovery store gets the key as Base64 text, the same form EncryptionKey has
            // elsewhere: GetKeywordInternal decodes it with Convert.FromBase64String.
            RecoveryRecordStore r = new RecoveryRecordStore(ContentPath, System.Convert.ToBase64String(FileGroupEncryptionKey), aOptimizeStorage);
            // Mirrors the database properties and adds DatabaseType, so the recovery store
            // describes the group even without the database file.
            r.UpdateProperties(delegate (PropertySet p)
            {
                p["UUID"] = groupGuid;
                p["DatabaseType"] = "RalviRio.Storage.Firebird.FirebirdDB.sql";
                p["IncrementalBackupSystemID"] = creationDate;
                p["LastAccessMsgUTC"] = creationDate;
                p["FglLastMsgStoredOnUTC"] = creationDate;
            });
        }

        public static string GetFirebirdCreationScript()
        {
            // Reads the whole embedded script resource as UTF-8 text and returns it as one string.
            using (Stream stream = typeof(FirebirdFileGroup).Assembly.GetManifestResourceStream("RalviRio.FileGroups.Firebird.Firebird.1.sql"))
            {
                return new StreamReader(stream, TextEncodings.UTF8).ReadToEnd();
            }
        }

        public override IRDBConnection StartTransaction(bool aCanWrite)
        {
            // A transaction here is simply a connection opened for reading only or for writing.
            return this._database.OpenConnection(aCanWrite);
        }

        /// <summary>
        /// Saves the keyword row, creates its index data file, builds the SearchIndexTablePage and
        /// only then commits. If the file cannot be built, Commit is never reached.
        /// </summary>
        protected override SearchIndex GetKeywordInternal(string aKeyword, Nullable<int> aKeywordID)
        {
            int KeywordID;
            SearchIndex Keyword;

            using (IRDBConnection t = this.StartTransaction(true))
            {
                KeywordID = this.SaveKeyWord(t, aKeyword, aKeywordID);

                // The file name is the Base32 form of the keyword ID followed by ".indexdata",
                // placed directly in IndexPath.
                string path = System.IO.Path.Combine(this.IndexPath, string.Concat(Base32.ToBase32String(KeywordID), ".indexdata"));

                byte[] key = Convert.FromBase64String(this.EncryptionKey);
                SearchIndexTablePage.BuildStoreForNewKeyWord(path, this.GroupGuid, aKeyword);

                // Storage type 2 here matches the KEYWORDSTORAGETYPE value that SaveKeyWord
                // writes.
                Keyword = new SearchIndexTablePage(this, KeywordID, aKeyword, this.IndexPath, 2);
                t.Commit();
            }
            return Keyword;
        }

        /// <summary>
        /// When no ID is passed, the next IDKeyword sequence value becomes the key. A given ID is
        /// inserted exactly as supplied. The method returns the ID actually used.
        /// </summary>
        private int SaveKeyWord(IRDBConnection aConnection, string aKeyword, Nullable<int> aKeywordID)
        {
            short keywordStorageType = 2;
            if (!aKeywordID.HasValue)
            {
                aKeywordID = (int)(this._database.GetNextSequenceValue(aConnection, "IDKeyword", "y9xMvVxLxlJvew6CSrIfIpAg98Bba1"));
            }

            using (FbCommand cmd = this._database.CreateCommand(aConnection))
            {
                cmd.CommandText = ("INSERT INTO KEYWORD (IDKEYWORD, KEYWORD, KEYWORDSTORAGETYPE)\n\nVALUES (@IDKEYWORD, @KEYWORD, @KEYWORDSTORAGETYPE)");
                cmd.Parameters.AddWithValue("@IDKEYWORD", aKeywordID.Value);
                cmd.Parameters.AddWithValue("@KEYWORD", aKeyword);
                cmd.Parameters.AddWithValue("@KEYWORDSTORAGETYPE", keywordStorageType);
                cmd.ExecuteNonQuery();
            }

            return aKeywordID.Value;
        }

        /// <summary>
        /// Each of the three paths must on its own have 100 MiB plus the requested size free. The
        /// free space is not summed across paths. For example, a request of 50 MiB needs at least
        /// 150 MiB free on the database, index and content locations alike.
        /// </summary>
        protected override bool CheckFilesystemFree(long aFileSizeNeeded)
        {
            // Despite the name, the value is in bytes: 100 × 1024 × 1024 = 104,857,600.
            const long MinSizeInMBReserved = 100L * 1024 * 1024;

            if (DiskTools.FreeDiskSpace(this.DatabasePath) < MinSizeInMBReserved + aFileSizeNeeded) { return false; }
            if (DiskTools.FreeDiskSpace(this.IndexPath) < MinSizeInMBReserved + aFileSizeNeeded) { return false; }
            if (DiskTools.FreeDiskSpace(this.ContentPath) < MinSizeInMBReserved + aFileSizeNeeded) { return false; }
            return true;
        }

        /// <summary>
        /// Looks up the content row for the hash. When there is no row, the out values are set to
        /// -1, -1 and false and the method returns false. A non-zero compression flag means
        /// compressed.
        /// </summary>
        protected override bool TryGetContentLocation(IRDBConnection aConnection, string aHash, out long aStartOffset, out int aContainerNum, out bool aCompressed)
        {
            using (FbCommand cmd = this._database.CreateCommand(aConnection))
            {
                cmd.CommandText = ("SELECT POSCONTENTSTART, LENCONTENTLENGTH, CONTENTBCOMPRESSED\n\nFROM CONTENT\n\nWHERE CONTENTHASH = @CONTENTHASH");
                cmd.Parameters.AddWithValue("@CONTENTHASH", aHash);
                using (FbDataReader r = cmd.ExecuteReader())
                {
                    if (!r.Read())
                    {
                        aStartOffset = -1;
                        aContainerNum = -1;
                        aCompressed = false;
                        return false;
                    }
                    aStartOffset = r.GetInt64(0);
                    aContainerNum = r.GetInt32(1);
                    aCompressed = r.GetInt16(2) != 0;
                    return true;
                }
            }
        }

        /// <summary>
        /// Inserts the MESSAGE row on the caller's connection with explicitly typed parameters: the
        /// subject as VarChar of 200, the body hash as Char of 40. It then stores the MIME tree
        /// below it, starting at the root with no parent and position 0.
        /// </summary>
        protected override long StoreMessage(
          IRDBConnection aConnection, long aLocationID,  string aSubject, string aBodyHash, DateTime aReceived, DateTime aStored, MessageOptions aOptions, long aTotalMessageSize, HeaderEntity aHeader, string aFromString, string aToString)
        {
            long iDMessage = this._database.GetNextSequenceValue(aConnection, "IDMessage", "bhVZS788VTjXkMYXwmhCS0tMWFmAjR");
            DebugLog.Info("Store_Trace(FBFileGroup). StoreMessage. aMessageID {0},  aLocationId {1}  ", iDMessage, aLocationID);

            using (FbCommand cmd = this._database.CreateCommand(aConnection))
            {
                cmd.CommandText = ("INSERT INTO MESSAGE ( IDMESSAGE, IDLOCATION, SUBJECT, BODYHASH, RECEIVED, STORED, OPTIONS, TOTALMESSAGESIZE, FROMSTRING, TOSTRING)  VALUES ( @IDMESSAGE, @IDLOCATION, @SUBJECT, @BODYHASH, @RECEIVED, @STORED, @OPTIONS, @TOTALMESSAGESIZE, @FROMSTRING, @TOSTRING)");
                cmd.Parameters.Add("@IDMESSAGE", FbDbType.BigInt).Value = iDMessage;
                cmd.Parameters.Add("@IDLOCATION", FbDbType.BigInt).Value = aLocationID;
                cmd.Parameters.Add("@SUBJECT", FbDbType.VarChar, 200).Value = aSubject;
                cmd.Parameters.Add("@BODYHASH", FbDbType.Char, 40).Value = aBodyHash;
                cmd.Parameters.Add("@RECEIVED", FbDbType.TimeStamp).Value = aReceived;
                cmd.Parameters.Add("@OPTIONS", FbDbType.Integer).Value = (int)aOptions;
                cmd.Parameters.Add("@STORED", FbDbType.TimeStamp).Value = aStored;
                cmd.Parameters.Add("@TOTALMESSAGESIZE", FbDbType.BigInt).Value = aTotalMessageSize;
                cmd.Parameters.Add("@FROMSTRING", FbDbType.VarChar).Value = aFromString;
                cmd.Parameters.Add("@TOSTRING", FbDbType.VarChar).Value = aToString;

                // The affected-row count from the insert is passed on to CheckAndUpdateSeen.
                this.CheckAndUpdateSeen(cmd.ExecuteNonQuery());
            }

            this.StoreHeader(aConnection, iDMessage, null, aHeader, 0);

            return iDMessage;
        }

        /// <summary>
        /// Writes one MIMEENTITY row per part, depth first. Each part gets its own ID, and children
        /// receive that ID as their parent with their index as position. For example, a root with
        /// two children gives a row with no parent at position 0, then two rows pointing at the
        /// root at positions 0 and 1.
        /// </summary>
        protected override void StoreHeader(IRDBConnection aConnection, long aMessageID, Nullable<long> parentEntityID, HeaderEntity anEntity, int anEntityOrder)

        {
            long IDMIMEEntity = this._database.GetNextSequenceValue(aConnection, "IDMIMEEntity", "bY7rgZd9hzkl5MnY61nzX8xoyLlmmw");
            using (FbCommand cmd = this._database.CreateCommand(aConnection))
            {
                cmd.CommandText = ("INSERT INTO MIMEENTITY (IDMIMEENTITY, IDMESSAGE, IDPARENTMIMEENTITY, HEADERCONTAINERID, HEADERENTRYID, HEADERHASH, CONTENTCONTAINERID, CONTENTENTRYID, CONTENTISENCODEDOUTPUT, " +
                    " CONTENTHASH, POSITIONWITHINMESSAGE)  VALUES (@IDMIMEENTITY, @IDMESSAGE, @IDPARENTMIMEENTITY, @HEADERCONTAINERID, @HEADERENTRYID, @HEADERHASH, @CONTENTCONTAINERID,  " +
                    "@CONTENTENTRYID, @CONTENTISENCODEDOUTPUT, @CONTENTHASH, @POSITIONWITHINMESSAGE)");
                cmd.Parameters.Add("@IDMIMEENTITY", FbDbType.BigInt).Value = IDMIMEEntity;
                cmd.Parameters.Add("@IDMESSAGE", FbDbType.BigInt).Value = aMessageID;
                // Every parent and content column starts as DBNull and is overwritten only when a
                // value exists, so header-only parts keep NULL content columns.
                cmd.Parameters.Add("@IDPARENTMIMEENTITY", FbDbType.BigInt).Value = DBNull.Value;
                cmd.Parameters.Add("@POSITIONWITHINMESSAGE", FbDbType.Integer).Value = anEntityOrder;
                cmd.Parameters.Add("@CONTENTCONTAINERID", FbDbType.BigInt).Value = DBNull.Value;
                cmd.Parameters.Add("@CONTENTENTRYID", FbDbType.Integer).Value = DBNull.Value;
                cmd.Parameters.Add("@CONTENTISENCODEDOUTPUT", FbDbType.SmallInt).Value = DBNull.Value;
                cmd.Parameters.Add("@CONTENTHASH", FbDbType.Char, 40).Value = DBNull.Value;
                // The header must already be placed in the content store, because its container,
                // entry and hash are written unconditionally.
                cmd.Parameters.Add("@HEADERCONTAINERID", FbDbType.BigInt).Value = anEntity.HeaderContainer.Value;
                cmd.Parameters.Add("@HEADERENTRYID", FbDbType.Integer).Value = anEntity.HeaderEntry.Value;
                cmd.Parameters.Add("@HEADERHASH", FbDbType.VarChar).Value = anEntity.HeaderHash;
                if (parentEntityID.HasValue)
                {
                    cmd.Parameters["@IDPARENTMIMEENTITY"].Value = parentEntityID.Value;
                }
                // A part with Data must carry a content hash, a container and an entry, and the
                // assertions enforce this. A part without Data must have no hash.
                if (anEntity.Data != null)
                {
                    Assertion.Check((anEntity.ContentHash != null), "aEntity.ContentHash != null");
                    Assertion.Check((anEntity.ContentContainer.HasValue && anEntity.ContentEntry.HasValue), "anEntity.ContentContainer.HasValue && aEntity.ContentEntry.HasValue");
                    cmd.Parameters["@CONTENTCONTAINERID"].Value = anEntity.ContentContainer;
                    cmd.Parameters["@CONTENTENTRYID"].Value = anEntity.ContentEntry;
                    // The decoded flag is stored as 1 or 0, and GetMessage turns it back into a
                    // bool by comparing with 1.
                    cmd.Parameters["@CONTENTISENCODEDOUTPUT"].Value = anEntity.ContentIsDecoded ? 1 : 0;
                    cmd.Parameters["@CONTENTHASH"].Value = anEntity.ContentHash;
                }
                else
                {
                    Assertion.Check((anEntity.ContentHash == null), "aEntity.ContentHash == null");
                }
                this.CheckAndUpdateSeen(cmd.ExecuteNonQuery());
            }

            // The child count is read once before the loop, and each child is passed its loop
            // index as its order under this part's new ID.
            for (int c = anEntity.ChildEntities.Count, i = 0; i < c; i++)
            {
                HeaderEntity childEntity = anEntity.ChildEntities[i];
                this.StoreHeader(aConnection, aMessageID, IDMIMEEntity, childEntity, i);
            }
        }

        /// <summary>
        /// Keyword links for the message are always deleted. The MESSAGE row is removed only when
        /// BADDITIONALCOPY is 0, and the method returns true only if that delete hit a row.
        /// </summary>
        protected override bool DeleteMessageIfPresent(IRDBConnection aConnection, long aMessageID)
        {
            using (FbCommand cmd = this._database.CreateCommand(aConnection))
            {
                cmd.CommandText = ("DELETE FROM MESSAGEKEYWORD WHERE IDMESSAGE = @IDMESSAGE");
                cmd.Parameters.Add("@IDMESSAGE", FbDbType.BigInt).Value = aMessageID;
                cmd.ExecuteNonQuery();

                cmd.CommandText = ("DELETE FROM MESSAGE WHERE IDMESSAGE = @IDMESSAGE AND BADDITIONALCOPY = 0");
                return (cmd.ExecuteNonQuery() >= 1);
            }
        }

        /// <summary>
        /// CONTAINING is Firebird's case-insensitive substring test. The folder condition and its
        /// parameter are added only when a folder ID is given, and otherwise every folder is
        /// searched.
        /// </summary>
        public override List<MessageDescriptor> SearchInFromInternal(string aFromQuery, Nullable<long> aFolderID)
        {
            List<MessageDescriptor> list = new List<MessageDescriptor>();
            using (IRDBConnection connection = this._database.OpenConnection(false))
            {
                using (FbCommand cmd = this._database.CreateCommand(connection))
                {
                    // Both the SQL text and the parameter list depend on aFolderID in the same
                    // way, so the @FOLDERID placeholder is always matched by a parameter.
                    cmd.CommandText = "SELECT IDMESSAGE, FOLDERID, RECEIVED, STORED, OPTIONS, SUBJECT FROM MESSAGE WHERE FROMSTRING CONTAINING (@FROM)" + ((aFolderID.HasValue) ? " AND FOLDERID = @FOLDERID " : "");
                    cmd.Parameters.AddWithValue("@FROM", aFromQuery);
                    if (aFolderID.HasValue)
                    {
                        cmd.Parameters.AddWithValue("@FOLDERID", aFolderID.Value);
                    }

                    using (FbDataReader reader = cmd.ExecuteReader())
                    {
                        MessageDescriptor messageDescriptor;
                        while (reader.Read())
                        {
                            messageDescriptor = new MessageDescriptor();
                            messageDescriptor.FileGroupID = this.FileGroupID;
                            messageDescriptor.MessageID = reader.GetInt64(0);
                            messageDescriptor.Folder = this.Folders[reader.GetInt64(1)];
                            messageDescriptor.Received = reader.GetDateTime(2);
                            messageDescriptor.Stored = reader.GetDateTime(3);
                            messageDescriptor.Options = (MessageOptions)reader.GetInt32(4);
                            messageDescriptor.Subject = reader.GetString(5);

                            list.Add(messageDescriptor);
                        }
                    }
                }
                connection.Commit();
            }
            return list;

        }

        /// <summary>
        /// Collects the messages at one location. Delete-marked messages also bring To, Subject and
        /// Options, while unmarked ones carry only ID and dates. Every descriptor gets its folder
        /// from aLocationID rather than from the row.
        /// </summary>
        protected override void SearchByTo(long aLocationID, bool aDeleteMarked, MessageDescriptorList MessageListStored)
        {
            using (IRDBConnection connection = this._database.OpenConnection(false))
            {
                using (FbCommand cmd = this._database.CreateCommand(connection))
                {
                    if (aDeleteMarked)
                    {
                        cmd.CommandText = ("SELECT IDMESSAGE, RECEIVED, STORED, TOSTRING, SUBJECT, OPTIONS FROM MESSAGE WHERE IDLOCATION=@IDLOCATION AND BREMOVEFROMZALDELIO=1");
                    }
                    else
                    {
                        cmd.CommandText = ("SELECT IDMESSAGE, RECEIVED, STORED FROM MESSAGE WHERE IDLOCATION=@IDLOCATION AND BREMOVEFROMZALDELIO<>1");
                    }

                    cmd.Parameters.AddWithValue("@IDLOCATION", aLocationID);

                    using (FbDataReader reader = cmd.ExecuteReader())
                    {
                        MessageDescriptor md;
                        while (reader.Read())
                        {
                            md = new MessageDescriptor();
                            md.FileGroupID = this.FileGroupID;
                            md.MessageID = reader.GetInt64(0);
                            md.Folder = this.Folders[aLocationID];
                            md.Received = reader.GetDateTime(1);
                            md.Stored = reader.GetDateTime(2);
                            // Columns 3 to 5 exist only in the delete-marked query, which is why
                            // they are read only in that mode.
                            if (aDeleteMarked)
                            {
                                md.To = reader.GetString(3);
                                md.Subject = reader.GetString(4);
                                md.Options = (MessageOptions)reader.GetInt32(5);
                            }

                            MessageListStored.Add(md);
                        }
                    }
                }
                connection.Commit();
            }
        }

        /// <summary>
        /// Adds one MessageFolderInfo per message in the folder to the caller's list. The list is
        /// not cleared first, so calls for several folders accumulate into it.
        /// </summary>
        protected override void ReIndexMessagesInFolder(long aFolderID, List<MessageFolderInfo> aMessageInfoList)
        {
            using (IRDBConnection connection = this._database.OpenConnection(false))
            {
                using (FbCommand cmd = this._database.CreateCommand(connection))
                {
                    cmd.CommandText = "SELECT IDMESSAGE , RECEIVED , OPTIONS FROM MESSAGE WHERE FOLDERID = @FLDID";
                    cmd.Parameters.AddWithValue("@FLDID", aFolderID);

                    using (FbDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            MessageFolderInfo mfi = new MessageFolderInfo(this.FileGroupID, reader.GetInt32(0), reader.GetDateTime(1), reader.GetInt64(2));
                            aMessageInfoList.Add(mfi);
                        }
                    }
                }
                connection.Commit();
            }


        }

        /// <summary>
        /// Reads the MESSAGE row and then, on request, the MIME parts, all through one read-only
        /// connection that is committed at the end. A missing message row raises a ServerException
        /// with ResourceNotFound.
        /// </summary>
        public override void GetMessage(long aMessageID, bool aLoadMimeEntities, FileGroup.ContentLevelToOpen aContentLevel, out MessageArchiveInfo aMessageInfo, out HeaderEntity aMIMEHeader)
        {

            using (IRDBConnection connection = this._database.OpenConnection(false))
            {
                using (FbCommand cmd = this._database.CreateCommand(connection))
                {
                    cmd.CommandText = ("SELECT IDLOCATION,SUBJECT,BODYHASH,RECEIVED,STORED, TOTALMESSAGESIZE, OPTIONS, FROMSTRING, TOSTRING FROM MESSAGE WHERE IDMESSAGE = @IDMESSAGE");
                    cmd.Parameters.Add("@IDMESSAGE", FbDbType.BigInt).Value = aMessageID;
                    using (FbDataReader reader = cmd.ExecuteReader())
                    {
                        if (!reader.Read())
                        {
                            throw new ServerException(StorageTexts.DBStorageMailNotFound, ApiErrorCode.ResourceNotFound);
                        }


                        aMessageInfo = new MessageArchiveInfo();
                        aMessageInfo.FileGroupID = this.FileGroupID;
                        aMessageInfo.MessageID = aMessageID;
                        aMessageInfo.Folder = this.Folders[reader.GetInt64(0)];
                        aMessageInfo.Subject = (string)reader["SUBJECT"];
                        aMessageInfo.BodyHash = (string)reader["BODYHASH"];
                        aMessageInfo.Received = (DateTime)reader["RECEIVED"];
                        aMessageInfo.Stored = (DateTime)reader["STORED"];
                        aMessageInfo.TotalMessageSize = (long)reader["TOTALMESSAGESIZE"];
                        aMessageInfo.Options = (int)reader["OPTIONS"];
                    }

                }
                // Stays null when MIME parts are not requested. Otherwise it is set to the part
                // that has no parent.
                aMIMEHeader = null;
                if (aLoadMimeEntities)
                {

                    HeaderEntityContainer headerEntityContainer = new HeaderEntityContainer();

                    // Maps each child part's ID to its parent's ID. PopulateChildEntities uses
                    // this map to build the tree once all rows are read.
                    Dictionary<long, long> HashEntities = new Dictionary<long, long>();

                    using (FbCommand cmd = this._database.CreateCommand(connection))
                    {

                        // Rows are joined with the part's Content-Type header item, so the TYPE
                        // column carries that value where it exists.
                        cmd.CommandText = ("SELECT E.IDMIMEENTITY, E.HEADERSTRING, E.HEADERCONTAINERID, E.HEADERENTRYID, E.HEADERHASH,\n\nE.CONTENTCONTAINERID, E.CONTENTENTRYID, E.CONTENTISENCODEDOUTPUT, E.CONTENTHASH, E.IDPARENTMIMEENTITY, E.POSITIONWITHINMESSAGE,\n\nTYPE FROM MIMEENTITY E LEFT JOIN MIMEHEADERITEM I ON E.IDMIMEENTITY=I.IDMIMEENTITY WHERE E.IDMESSAGE=@IDMESSAGE AND (I.HEADERITEMNAME='CONTENT-TYPE' OR I.HEADERITEMNAME IS NULL) ORDER BY E.ORDERWITHINPARENTENTITY");
                        cmd.Parameters.Add("@IDMESSAGE", FbDbType.BigInt).Value = aMessageID;


                        using (FbDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                HeaderEntity e = new HeaderEntity();
                                headerEntityContainer.Add(e);
                                e.MimeEntityID = (long)reader["IDMIMEENTITY"];


                                if (reader["IDPARENTMIMEENTITY"] != DBNull.Value)
                                {
                                    HashEntities.Add((long)e.MimeEntityID, (long)reader["IDPARENTMIMEENTITY"]);
                                }
                                else
                                {
                                    aMIMEHeader = e;
                                }

                                e.__Position = (int)reader["POSITIONWITHINMESSAGE"];

                                // A header stored inline in HEADERSTRING is used directly.
                                // Otherwise the row's container, entry and hash locate it, and
                                // FetchHeader reads it.
                                string headerString = reader["HEADERSTRING"] as string;
                                if (headerString != null)
                                {
                                    e.HeaderString = headerString;
                                }
                                else
                                {
                                    e.HeaderContainer = (long)reader["HEADERCONTAINERID"];
                                    e.HeaderEntry = (int)reader["HEADERENTRYID"];
                                    e.HeaderHash = (string)reader["HEADERHASH"];

                                    this.FetchHeader(e);
                                }

                                // stream open only if there is stream data
                                if (reader["CONTENTCONTAINERID"] != DBNull.Value)
                                {
                                    e.ContentContainer = (long)reader["CONTENTCONTAINERID"];
                                    e.ContentEntry = (int)reader["CONTENTENTRYID"];
                                    e.ContentIsDecoded = ((short)reader["CONTENTISENCODEDOUTPUT"] == 1);
                                    if (reader["CONTENTHASH"] != DBNull.Value)
                                    {
                                        e.ContentHash = (string)reader["CONTENTHASH"];
                                    }


                                    // With None, no content is opened. With TopLevel, only the
                                    // message body or a text/rtf part is opened. Any other level
                                    // opens every part that has content.
                                    if (aContentLevel != FileGroup.ContentLevelToOpen.None)
                                    {
                                        if (aContentLevel != FileGroup.ContentLevelToOpen.TopLevel ||
                                             e.IsMessageBody(reader["IDPARENTMIMEENTITY"] == DBNull.Value) || e.ContentType == "text/rtf")
                                        {
                                            this.FetchStream(e);
                                        }
                                    }
                                }
                            }
                        }

                        // Message rows whose parts include no root row fail here with a plain
                        // Exception rather than a ServerException.
                        if (aMIMEHeader == null)
                        {

                            throw new Exception(StorageTexts.DBStorageMailNotFound);

                        }
                        else
                        {
                            this.PopulateChildEntities(aMIMEHeader, headerEntityContainer, HashEntities);
                        }

                    }

                }
                connection.Commit();
            }
        }


        /// <summary>
        /// Returns only parts without content, starting at ID aStartPos. The content columns are
        /// selected as NULL so the column layout matches GetMIMEContent and GetMessage. The caller
        /// owns both the command and the returned reader.
        /// </summary>
        protected override DbDataReader GetMIMEHeaders(DbCommand aCommand, long aMessageID, long aStartPos)
        {
            (aCommand as FbCommand).CommandText = "SELECT E.IDMIMEENTITY, E.HEADERSTRING, E.HEADERCONTAINERID, E.HEADERENTRYID, E.HEADERHASH, NULL AS CONTENTCONTAINERID, NULL AS CONTENTENTRYID, NULL AS CONTENTISENCODEDOUTPUT, NULL AS CONTENTHASH, E.IDPARENTMIMEENTITY, E.POSITIONWITHINMESSAGE, TYPE FROM MIMEENTITY E LEFT JOIN MIMEHEADERITEM I ON E.IDMIMEENTITY=I.IDMIMEENTITY WHERE CONTENTENTRYID IS NULL AND E.IDMESSAGE=@IDMESSAGE AND E.IDMIMEENTITY >= @STARTPOS AND (I.HEADERITEMNAME='CONTENT-TYPE' OR I.HEADERITEMNAME IS NULL) ORDER BY E.ORDERWITHINPARENTENTITY";
            FbCommand cmd = (aCommand as FbCommand);

            cmd.Parameters.Add("@IDMESSAGE", FbDbType.BigInt).Value = aMessageID;
            cmd.Parameters.Add("@STARTPOS", FbDbType.BigInt).Value = aStartPos;
            return cmd.ExecuteReader();
        }

        /// <summary>
        /// The counterpart of GetMIMEHeaders: the same columns and filter, but only for parts that
        /// have content.
        /// </summary>
        protected override DbDataReader GetMIMEContent(DbCommand aCommand, long aMessageID, long aStartPos)
        {
            (aCommand as FbCommand).CommandText = "SELECT E.IDMIMEENTITY, E.HEADERSTRING, E.HEADERCONTAINERID, E.HEADERENTRYID, E.HEADERHASH, E.CONTENTCONTAINERID, E.CONTENTENTRYID, E.CONTENTISENCODEDOUTPUT, E.CONTENTHASH, E.IDPARENTMIMEENTITY, E.POSITIONWITHINMESSAGE, TYPE FROM MIMEENTITY E LEFT JOIN MIMEHEADERITEM I ON E.IDMIMEENTITY=I.IDMIMEENTITY WHERE CONTENTENTRYID IS NOT NULL AND E.IDMESSAGE=@IDMESSAGE AND E.IDMIMEENTITY >= @STARTPOS AND (I.HEADERITEMNAME='CONTENT-TYPE' OR I.HEADERITEMNAME IS NULL) ORDER BY E.ORDERWITHINPARENTENTITY";
            FbCommand cmd = (aCommand as FbCommand);

            cmd.Parameters.Add("@IDMESSAGE", FbDbType.BigInt).Value = aMessageID;
            cmd.Parameters.Add("@STARTPOS", FbDbType.BigInt).Value = aStartPos;
            return cmd.ExecuteReader();
        }


        /// <summary>
        /// Runs as an iterator, so no query starts until the result is enumerated, and the
        /// connection stays open between yields. An empty ID array returns before any connection is
        /// opened, and Commit runs only if enumeration reaches the end.
        /// </summary>
        protected override IEnumerable<FileGroup.SetIsContentConvertedToTextParameters> AssignLocationIDAndFetchMIMEEntities(long[] aMessageIDs)
        {
            if (aMessageIDs.Length == 0)
            {
                yield break;
            }

            using (IRDBConnection aConnection = this.StartTransaction(false))
            {
                const int MaximumNumberIDsPerQuery = 1000;
                for (int numberIDsHandled = 0; numberIDsHandled < aMessageIDs.Length; numberIDsHandled += MaximumNumberIDsPerQuery)
                {
                    Terminal.ReportProgress();

                    // For example, 2500 IDs give the batches 0–999, 1000–1999 and 2000–2499. In
                    // the last batch the end index is min(3000, 2500) − 1 = 2499.
                    int lastToBeProcessed = Math.Min(numberIDsHandled + MaximumNumberIDsPerQuery, aMessageIDs.Length) - 1;
                    using (FbCommand cmd = this._database.CreateCommand(aConnection))
                    {
                        // The query starts with a text resource and ends with a comma-separated
                        // list of the numeric IDs and a closing parenthesis, with no comma before
                        // the first ID.
                        StringBuilder messageIDsList = new StringBuilder(TextResources.SQLGetMessagesToConvertIDsListStart_);
                        for (int t1 = numberIDsHandled; t1 <= lastToBeProcessed; t1++)
                        {
                            if (t1 > numberIDsHandled)
                            {
                                messageIDsList.Append(',');
                            }
                            messageIDsList.Append(aMessageIDs[t1].ToString());
                        }
                        messageIDsList.Append(')');
                        cmd.CommandText = messageIDsList.ToString();
                        using (FbDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                yield return new FileGroup.SetIsContentConvertedToTextParameters(reader.GetInt64(0), reader.GetInt64(1));
                            }
                        }
                    }
                }
                aConnection.Commit();
            }
        }

        public override void SweepDatabase(WriteLineCallback aProgressUpdateDelegate)
        {
            // Passes the sweep to the database along with the progress callback.
            this._database.Sweep(aProgressUpdateDelegate);
        }

        /// <summary>
        /// Builds a WHERE clause from the criteria that were given, joined by AND. With aUseLike
        /// set, only message IDs are fetched. Items still lacking Sender or Recipient are also
        /// returned in a second list, for FetchFromTo to complete.
        /// </summary>
        protected override List<SearchResultItem> RetrieveMessagesBySearchParameters(IRDBConnection aConnection, string aSubject, Nullable<DateTime> aMinDate, Nullable<DateTime> aMaxdate, Nullable<DateTime> aMinDateStored, Nullable<DateTime> aMaxDateStored, Nullable<long> aMaxSize, Nullable<long> aMinSize, SearchResultList aResults, bool aUseLike)
        {
            List<SearchResultItem> currentMatchesWithoutFolders = new List<SearchResultItem>();

            using (FbCommand cmd = this._database.CreateCommand(aConnection))
            {
                List<string> whereClauses = new List<string>();

                if (!String.IsNullOrEmpty(aSubject))
                {
                    // A subject containing commas becomes an OR of one CONTAINING test per part,
                    // with numbered parameters. For example, "invoice,order" gives "(SUBJECT
                    // containing @SUBJECT0 OR SUBJECT containing @SUBJECT1)". The parts are not
                    // trimmed, so "a, b" searches for " b".
                    if (aSubject.IndexOf(',') == -1)
                    {
                        whereClauses.Add("SUBJECT containing @SUBJECT");
                        cmd.Parameters.AddWithValue("@SUBJECT", aSubject);
                    }
                    else
                    {
                        string[] subjectParts = aSubject.Split(',');
                        StringBuilder subjectClause = new StringBuilder("(");
                        for (int s = 0; s < subjectParts.Length; s++)
                        {
                            if (s > 0)
                            {
                                subjectClause.Append(" OR ");
                            }
                            subjectClause.Append("SUBJECT containing @SUBJECT" + s.ToString());
                            cmd.Parameters.AddWithValue("@SUBJECT" + s.ToString(), subjectParts[s]);
                        }
                        subjectClause.Append(")");
                        whereClauses.Add(subjectClause.ToString());
                    }
                }

                if (aMinDate.HasValue)
                {
                    whereClauses.Add("RECEIVED >= @RECEIVEDMIN");
                    cmd.Parameters.AddWithValue("@RECEIVEDMIN", aMinDate.Value);
                }

                if (aMaxdate.HasValue)
                {
                    whereClauses.Add("RECEIVED <= @RECEIVEDMAX");
                    cmd.Parameters.AddWithValue("@RECEIVEDMAX", aMaxdate.Value);
                }

                if (aMinDateStored.HasValue)
                {
                    whereClauses.Add("STORED >= @STOREDMIN");
                    cmd.Parameters.AddWithValue("@STOREDMIN", aMinDateStored.Value);
                }


                if (aMaxDateStored.HasValue)
                {
                    whereClauses.Add("STORED <= @STOREDMAX");
                    cmd.Parameters.AddWithValue("@STOREDMAX", aMaxDateStored.Value);
                }

                if (aMaxSize.HasValue)
                {
                    whereClauses.Add("TOTALMESSAGESIZE >= @SIZEMIN");
                    cmd.Parameters.AddWithValue("@SIZEMIN", aMaxSize.Value);
                }

                if (aMinSize.HasValue)
                {
                    whereClauses.Add("TOTALMESSAGESIZE <= @SIZEMAX");
                    cmd.Parameters.AddWithValue("@SIZEMAX", aMinSize.Value);
                }

                StringBuilder sb;
                if (aUseLike)
                {
                    sb = new StringBuilder("SELECT IDMESSAGE FROM MESSAGE WHERE ");
                }
                else
                {
                    sb = new StringBuilder("SELECT IDMESSAGE, FOLDERID, RECEIVED, STORED, OPTIONS, SUBJECT, FROMSTRING, TOSTRING FROM MESSAGE WHERE ");
                }

                // The BREMOVEFROMZALDELIO=0 condition is written once, in front of the first
                // clause or alone when there is none, so it applies to the whole AND chain.
                for (int i = 0; i < whereClauses.Count; i++)
                {
                    if (i == 0)
                    {
                        sb.Append("BREMOVEFROMZALDELIO=0 AND ");
                    }
                    else
                    {
                        sb.Append(" AND ");
                    }
                    sb.Append(whereClauses[i]);
                }
                if (whereClauses.Count == 0)
                {
                    sb.Append("BREMOVEFROMZALDELIO=0");
                }
                cmd.CommandText = sb.ToString();

                using (FbDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        SearchResultItem item = new SearchResultItem();
                        item.FileGroupID = this.FileGroupID;
                        item.MessageID = reader.GetInt64(0);
                        // In aUseLike mode each result carries only its group and message ID.
                        if (!aUseLike)
                        {
                            item.Folder = this.Folders[reader.GetInt64(1)];
                            item.Received = reader.GetDateTime(2);
                            item.Stored = reader.GetDateTime(3);
                            item.Options = (MessageOptions)reader.GetInt32(4);
                            item.Sender = reader[5] as string;
                            item.Recipient = reader[6] as string;
                            // Every item goes into aResults in any case. Only those with a missing
                            // Sender or Recipient are also gathered for the follow-up lookup.
                            if ((item.Sender == null) || (item.Recipient == null))
                            {
                                currentMatchesWithoutFolders.Add(item);
                            }
                        }

                        aResults.Add(item);
                    }
                }
            }

            return currentMatchesWithoutFolders;
        }

        /// <summary>
        /// Sorts the list by message ID so that BinarySearch can match result rows back to items,
        /// then queries them in batches of 1000. Each batch uses its own read-only connection.
        /// </summary>
        protected override void FetchFromTo(List<SearchResultItem> aCurrentMatchesWithoutFolders)
        {

            FileGroup.MessageIdComparer comparer = new FileGroup.MessageIdComparer();
            aCurrentMatchesWithoutFolders.Sort(comparer);

            // A single probe item is reused for every BinarySearch, and only its MessageID is set
            // before each lookup.
            SearchResultItem item = new SearchResultItem();

            // Rounds the batch count up. For example, 2500 items give 2 full batches plus 1, which
            // is 3, while 2000 items give exactly 2.
            int numberOfGroupsToFetchFolders = aCurrentMatchesWithoutFolders.Count / 1000;
            if (aCurrentMatchesWithoutFolders.Count % 1000 != 0)
            {
                numberOfGroupsToFetchFolders += 1;
            }


            for (int i = 0; i < numberOfGroupsToFetchFolders; i++)
            {
                int firstToBeQueried = i * 1000;
                int lastToBeQueried = Math.Min((i + 1) * 1000 - 1, aCurrentMatchesWithoutFolders.Count - 1);
                StringBuilder idsList = new StringBuilder("SELECT IDMESSAGE, HEADERSTRING, HEADERCONTAINERID, HEADERENTRYID, HEADERHASH FROM MIMEENTITY WHERE IDPARENTMIMEENTITY IS NULL AND IDMESSAGE IN (");
                for (int t1 = firstToBeQueried; t1 <= lastToBeQueried; t1++)
                {
                    if (t1 != firstToBeQueried)
                    {
                        idsList.Append(',');
                    }
                    idsList.Append(aCurrentMatchesWithoutFolders[t1].MessageID.ToString());
                }
                idsList.Append(')');

                using (IRDBConnection connection = this._database.OpenConnection(false))
                {
                    using (FbCommand cmd = this._database.CreateCommand(connection))
                    {
                        cmd.CommandText = idsList.ToString();
                        using (FbDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                string messageHeader;
                                // When column 1 is null, columns 2 to 4 are read as header
                                // container, entry and hash, and the header is fetched from the
                                // store. If that fetch fails, a fixed marker string is used
                                // instead, so one bad row does not stop the batch.
                                if (!reader.IsDBNull(1))
                                {
                                    messageHeader = reader.GetString(1);
                                }
                                else
                                {
                                    long headerContainerID = reader.GetInt64(2);
                                    int headerEntryID = reader.GetInt32(3);
                                    string hash = reader.GetString(4);
                                    try
                                    {
                                        messageHeader = this.GetHeaderFromStoreByIDs(headerContainerID, headerEntryID, hash);
                                    }
                                    catch
                                    {
                                        messageHeader = "FirebirdFileGroup.ErrorRetrievingHeader";
                                    }
                                }

                                item.MessageID = reader.GetInt64(0);
                                // A negative result means the row's ID is not in the list, and
                                // that row is skipped.
                                int matchOffset = aCurrentMatchesWithoutFolders.BinarySearch(item, comparer);
                                if (matchOffset >= 0)
                                {
                                    var match = aCurrentMatchesWithoutFolders[matchOffset];
                                    using (HeaderEntity e = new HeaderEntity())
                                    {
                                        e.HeaderString = messageHeader;
                                        string Sender;
                                        string Recipient;
                                        // The flag passed on is true only when Options has the
                                        // PartAndMessageBodyContainHeader bit set.
                                        FileGroup.GetSenderAndRecipient(e, (match.Options & MessageOptions.PartAndMessageBodyContainHeader) == MessageOptions.PartAndMessageBodyContainHeader, out Sender, out Recipient);
                                        match.Sender = Sender;
                                        match.Recipient = Recipient;
                                    }
                                }
                            }
                        }
                    }
                    connection.Commit();
                }
            }
        }

        public override IEnumerable<string> GetPathsForStorageLocations(List<long> aLocationIDs)
        {
            // Hands the whole lookup to the static FirebirdEmbeddedDatabase method, without using
            // this group's state.
            return FirebirdEmbeddedDatabase.GetPathsForStorageLocations(aLocationIDs);
        }

        /// <summary>
        /// Each result row supplies a folder ID, a message count and a total size, turned into one
        /// FolderStat each on a read-only connection.
        /// </summary>
        public override FolderStatList GetFolderStatistics()
        {
            FolderStatList statistics = new FolderStatList();
            using (IRDBConnection connection = this._database.OpenConnection(false))
            {
                using (FbCommand cmd = this._database.CreateCommand(connection))
                {
                    cmd.CommandText = TextResources.GetFolderStatistics;
                    using (FbDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            FolderStat folderStat = new FolderStat();
                            folderStat.Folder = this.Folders[reader.GetInt64(0)];
                            folderStat.Count = reader.GetInt64(1);
                            folderStat.Size = reader.GetInt64(2);
                            statistics.Add(folderStat);
                        }
                    }
                }
                connection.Commit();
            }
            return statistics;
        }

        /// <summary>
        /// Runs four steps, each given one quarter of the progress range (sub-sections 0 to 3 of
        /// 4). NeedsUpgrade is cleared only after all four return, so an exception leaves it set
        /// and WriteRecoveryRecords keeps returning false.
        /// </summary>
        public override void Upgrade()
        {
            ProgressSection progress = new ProgressSection();
            this.UpgradeSystemID(progress.GetSubSection(0, 4));
            this.UpgradeLegacyDatabase(progress.GetSubSection(1, 4));
            this.UpgradeLastMsgStoredOnUTC(progress.GetSubSection(2, 4));
            this.UpgradeLastAccessMsgUTC(progress.GetSubSection(3, 4));
            this.NeedsUpgrade = false;
            Terminal.SetProgress(100);
        }

        /// <summary>
        /// Acts only when IncrementalBackupSystemID is missing. It fixes header records, then
        /// upgrades the content store, then writes the property, and last rewrites all recovery
        /// records.
        /// </summary>
        private void UpgradeSystemID(ProgressSection aProgress)
        {
            // The step++ calls hand out sub-sections 0, 1 and 2 of 3, in the order they appear.
            int step = 0;
            int stepCount = 3;
            if (this._database.GetProperty("IncrementalBackupSystemID") == null)
            {
                this.FixMessagesWithoutHeader(aProgress.GetSubSection(step++, stepCount));
                this.UpgradeContentStore(aProgress.GetSubSection(step++, stepCount));
                this._database.SetProperty("IncrementalBackupSystemID", TimeTools.ToPropertyString(DateTime.UtcNow));
                this.UpdateRecoveryRecords(FileGroup.RecoveryRecordScope.All, aProgress.GetSubSection(step++, stepCount));
            }
        }

        private void UpgradeLegacyDatabase(ProgressSection aProgress)
        {
            // A legacy database gets all its recovery records rewritten, using the whole progress
            // section given to this step.
            if (this._database.IsLegacyDB)
            {
                this.UpdateRecoveryRecords(FileGroup.RecoveryRecordScope.All, aProgress);
            }
        }

        /// <summary>
        /// Works in two phases. First it collects the affected MIME entity IDs on one read-only
        /// connection. Then it repairs each ID on its own writeable connection and commits it
        /// separately, so a failure only loses the item being repaired.
        /// </summary>
        private void FixMessagesWithoutHeader(ProgressSection aProgress)
        {
            Terminal.WriteLine("Fix message records missing header information...");

            using (IdList _items = new IdList())
            {
                using (IRDBConnection connection = this._database.OpenConnection(false))
                {
                    using (FbCommand getMessagesWithoutHeader = this._database.CreateCommand(connection))
                    {
                        getMessagesWithoutHeader.CommandText = TextResources.GetMessagesWithoutHeader;

                        using (FbDataReader reader = getMessagesWithoutHeader.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                _items.Add(reader.GetInt64(0));
                            }
                        }
                    }
                    connection.Commit();
                }

                Terminal.WriteLine(_items.Count.ToString() + " messages with entities without header found.");

                Terminal.WriteLine(" --> decodeMessagesWithoutHeader starting...");

                // Starts at −1 so that the first increment makes it 0, the index of the current
                // item.
                int sliceIndex = -1;
                foreach (long messagesID in _items)
                {
                    sliceIndex++;

                    Terminal.ReportProgress();

                    using (IRDBConnection connection = this._database.OpenConnection(true))
                    {
                        /* Get header container and header entry id */
                        string definitive_hash;
                        Nullable<long> headerContainerID;
                        Nullable<int> headerEntryID;
                        string headerString;
                        using (FbCommand fbCommand = this._database.CreateCommand(connection))
                        {
                            fbCommand.CommandText = TextResources.HIDGetHeader;
                            fbCommand.Parameters.AddWithValue("@IDMIMEENTITY", messagesID);
                            using (FbDataReader fbDataReader = fbCommand.ExecuteReader())
                            {
                                // The header query must return a row for every collected ID, and
                                // the assertion stops the repair otherwise.
                                Assertion.Check(fbDataReader.Read(), "Unexpected: Message sub entry not found.");

                                // The first column is trimmed before use, which removes trailing
                                // padding such as that of a CHAR column.
                                definitive_hash = fbDataReader.GetString(0).Trim();
                                if (!(fbDataReader.IsDBNull(1)))
                                {
                                    headerContainerID = new Nullable<long>(fbDataReader.GetInt64(1));
                                    headerEntryID = new Nullable<int>(fbDataReader.GetInt32(2));
                                    headerString = (fbDataReader.GetValue(3) as string);
                                }
                                else
                                {
                                    headerContainerID = null;
                                    headerEntryID = null;
                                    headerString = null;
                                }
                            }
                        }

                        // Only a part whose header is in the content store but has no inline
                        // string is read back here. A read failure is logged and replaced by a
                        // fallback value, so the repair continues.
                        if (headerContainerID.HasValue && (headerString == null))
                        {
                            try
                            {
                                /* Fetch header string from the content store */
                                headerString = this._contentStore.ReadContent(headerContainerID.Value, headerEntryID.Value);
                            }
                            catch (Exception ex)
                            {
                                DebugLog.Error("Error while fetching message header.", ex);
                                headerString = new string('f', 40);
                            }

                            using (FbCommand fbCommand = this._database.CreateCommand(connection))
                            {
                                fbCommand.CommandText = TextResources.SetHEaderHash;
                                fbCommand.Parameters.Add("@HEADERHASH", FbDbType.Char, 40).Value = headerString;
                                fbCommand.Parameters.Add("@IDMIMEENTITY", FbDbType.BigInt).Value = messagesID;
                                fbCommand.ExecuteNonQuery();
                            }
                        }

                        long headerLength;
                        int headerCompressedLength;
                        string headerHashSum;
                        // The UTF-8 bytes of the trimmed value are stored compressed in the
                        // content store. The stream is then rewound, because both the writer and
                        // StoreBytes leave the position at the end, so that SHA-1 is computed over
                        // the same bytes.
                        using (MSMemoryStream ms = new MSMemoryStream((long)definitive_hash.Length))
                        {
                            StreamWriter sw = new StreamWriter(ms, TextEncodings.UTF8);
                            sw.Write(definitive_hash);
                            sw.Flush();
                            ms.Seek(0, SeekOrigin.Begin);
                            this._contentStore.StoreBytes(ms, true, out headerLength, out headerCompressedLength);
                            ms.Seek(0, SeekOrigin.Begin);
                            headerHashSum = SecureHash.ComputeSHA1Hash(ms);
                        }

                        /* Store header length and hash sum to database*/
                        using (FbCommand fbCommand = this._database.CreateCommand(connection))
                        {
                            fbCommand.CommandText = TextResources.SetHeaderLength;
                            fbCommand.Parameters.AddWithValue("@LENHEADERLENGTH", headerLength);
                            fbCommand.Parameters.AddWithValue("@POSHEADERLENGTH", headerCompressedLength);
                            fbCommand.Parameters.AddWithValue("@HEADERHASH", headerHashSum);
                            fbCommand.Parameters.AddWithValue("@IDMIMEENTITY", messagesID);
                            fbCommand.ExecuteNonQuery();
                        }

                        // Each item's changes are committed as soon as it is done, so items
                        // already fixed stay fixed if a later one fails.
                        connection.Commit();
                    }

                    // Reports every 100th item. For example, sliceIndex 99 means 100 items are
                    // done, which prints the count and sets progress to 100 out of the total.
                    if ((sliceIndex % 100) == 99)
                    {
                        Terminal.WriteLine("Fix message records missing header information  -  Corrupt messages checked:" + (sliceIndex + 1).ToString() + "...");

                        Terminal.SetProgress(aProgress.GetPercentage(sliceIndex + 1, (int)_items.Count));
                    }
                }
                Terminal.WriteLine(_items.Count.ToString() + " messages with entities fixed.");
            }
        }

        private void PopulateEntityIDMapping(HeaderEntity a, List<HeaderEntity> b)
        {
            // Adds the part itself before its children, giving a depth-first list in the same
            // order StoreHeader writes rows.
            b.Add(a);
            foreach (HeaderEntity mimeEntity in a.ChildEntities)
            {
                this.PopulateEntityIDMapping(mimeEntity, b);
            }
        }



        public override string GetProperty(string aKey)
        {
            return this._database.GetProperty(aKey);
        }

        /// <summary>
        /// Keys starting with "ResentDate", or exactly "UUID", are also written to the recovery
        /// record store, before the database. For example, "ResentDate2" is mirrored, while
        /// "LastAccessMsgUTC" goes only to the database.
        /// </summary>
        public override void SetProperty(string aKey, string aValue)
        {
            if (aKey.StartsWith("ResentDate") || (aKey == "UUID"))
            {
                this._recoveryRecordStore.UpdateProperties(delegate (PropertySet p)
                {
                    p[aKey] = aValue;
                });
            }
            this._database.SetProperty(aKey, aValue);
        }

        /// <summary>
        /// When the database check fails, an error naming the group and its ID is printed and false
        /// is returned. The check's own output goes to the progress callback.
        /// </summary>
        public override bool TestDatabaseIntegrity(WriteLineCallback aProgressUpdateDelegate)
        {
            if (!this._database.CheckDatabaseIntegrity(aProgressUpdateDelegate))
            {
                TextOut.Error(string.Format("Firebird database of group '{0}' (ID {1}) is damaged. Please contact customer support.", this.Name, this.FileGroupID));
                return false;
            }

            return true;
        }

        public override void GetDatabaseInfo(WriteLineCallback aProgressUpdateDelegate)
        {
            // Passes the request to the database, which reports its information through the
            // callback.
            this._database.GetDatabaseInfo(aProgressUpdateDelegate);
        }
    }
    #endregion

}
