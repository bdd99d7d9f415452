/*
 * Rebuilds a storage group's Firebird metadata database from the recovery records kept with its
 * content files. The static Recover takes a per-database lock, moves any existing database file
 * aside, writes key information if none exists, creates an empty database with the filegroup
 * schema and seeds its properties. It then hands off to an instance that fills the tables in two
 * passes. The first pass inserts one folder row per distinct folder path, one message row per
 * record and a tree of content rows, then writes the message and folder counters. The second pass
 * matches index files on disk to the top folders it saw, adds index entries for the rest and
 * writes the index counter.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using FirebirdSql.Data.FirebirdClient;
using RalviRio.Common;
using RalviRio.Common.Files;
using RalviRio.Common.IO;
using RalviRio.Common.Security;
using RalviRio.Common.Types;
using RalviRio.FileGroups.FileBased;
using RalviRio.Storage;
using RalviRio.Storage.FirebirdEmbedded;

namespace RalviRio.FileGroups.Firebird
{
    /// <summary>
    /// Holds one open database plus the key, identity and storage layout that both passes share;
    /// only the static Recover builds instances, and it disposes them when both passes are done.
    /// </summary>
    public sealed class FirebirdFilegroupDatabaseRecover : IDisposable
    {
        #region Members

        /// <summary>
        /// Each record, counter and index entry takes its own pooled connection from this database
        /// and commits it separately.
        /// </summary>
        private readonly FirebirdEmbeddedDatabase fbdb;
        private readonly FilegroupDatabaseProperties filegroupDBProperties;
        /// <summary>
        /// identity is compared with the identity stored in each index file to decide whether that
        /// file belongs to this store.
        /// </summary>
        private readonly string encryptionKey, identity;
        /// <summary>
        /// Passed unchanged to RecoveryRecordStore together with the content path and key.
        /// </summary>
        private readonly bool isFlatStorage;

        #endregion Members


        #region Constructor

        private FirebirdFilegroupDatabaseRecover(FilegroupDatabaseProperties properties, string encryptionKey, string identity, bool flatStorage)
        {
            if (properties == null)
            {
                throw new ArgumentNullException(nameof(properties));
            }

            // Validation runs before any database object exists, so invalid properties throw
            // without opening the file.
            properties.Validate();

            if (String.IsNullOrEmpty(encryptionKey))
            {
                throw new ArgumentException(nameof(encryptionKey));
            }

            if (String.IsNullOrEmpty(identity))
            {
                throw new ArgumentException(nameof(identity));
            }

            // Opens the file at DatabaseFilePath, which the static Recover has already created and
            // seeded before building this instance.
            this.fbdb = new FirebirdEmbeddedDatabase(properties.DatabaseFilePath);
            this.filegroupDBProperties = properties;
            this.identity = identity;
            this.encryptionKey = encryptionKey;
            this.isFlatStorage = flatStorage;
        }

        #endregion Constructor


        #region Static Methods

        /// <summary>
        /// force is handed to the record reader and, for matched index files, becomes the HIDDEN
        /// flag of their index entries; all four out values come from the two instance passes.
        /// </summary>
        internal static void Recover(RalviRioServiceSystem mssys, FilegroupDatabaseProperties properties, string encryptionKey, PropertySet parameters, bool flatStorage, bool force,
            out List<string> missingFiles, out List<long> failedMIDs, out long recoveredCount, out List<string> unrecovableFiles)
        {
            const string DEFAULT_LOCK_FILENAME = "Recover.lock";
            // The database name with Recover.lock appended gives each database of a group its own
            // lock file; a database named fg01 gets fg01Recover.lock in DatabasePath.
            string lockFileName = properties.DatabaseName + DEFAULT_LOCK_FILENAME;
            // The lock owner is written as process id and machine name joined by @, for example
            // 4312@HOST.
            using (RecoveryLock recoveryLock = new RecoveryLock(Path.Combine(properties.DatabasePath, lockFileName),
                   "Filegroup",
                   String.Format("{0}@{1}", System.Diagnostics.Process.GetCurrentProcess().Id, Environment.MachineName)))
            {
                // The lock is taken before the database file is moved or recreated, and the using
                // block holds it until both instance passes have returned.
                recoveryLock.TakeLock();

                properties.Validate();

                // backup existing database file
                string filePath = properties.DatabaseFilePath;
                if (File.Exists(filePath))
                {
                    // The old file is kept under a name built from the .removed postfix rather
                    // than deleted, so Create below always starts from a new file.
                    FsUtil.MoveFileAddPostfixAccordingly(filePath, filePath + ".removed");
                }

                // parse identity of content store
                string identity = parameters["instanceIdentifier"];

                // generate encryption key information if it doesn't exist
                if (!File.Exists(KeyManagement.GetEncryptionKeyInformationFilename(properties.DatabaseFilePath)))
                {
                    // encryptionKey is Base64 text; a value that isn't valid Base64 throws
                    // FormatException before the database is created.
                    mssys.KeyManagement.WriteKeyInformation(filePath, Convert.FromBase64String(encryptionKey));
                }

                Terminal.WriteLine("Restoring filegroup record database " + properties.DatabaseName + "...");
                // The schema must exist before SetProperty and the inserts of both passes can run.
                FirebirdEmbeddedDatabase.Create(filePath, FirebirdFileGroupDatabaseInformation.FilegroupDatabaseQueries(), true);

                using (FirebirdEmbeddedDatabase fdb = new FirebirdEmbeddedDatabase(filePath))
                {
                    // set properties of content store
                    fdb.SetProperty("instanceIdentifier", identity);

                    // update datetimes of filegroup properties
                    string timestampString = RalviRio.Common.Utilities.DateAndTime.ToIso8601(DateTime.UtcNow);
                    fdb.SetProperty(FileBasedFilegroupDatabase.LastRecoveryDate, timestampString);
                    fdb.SetProperty(FileBasedFilegroupDatabase.CreationDate, timestampString);
                    fdb.SetProperty(FileBasedFilegroupDatabase.LastCheckDate, timestampString);

                    foreach (string name in parameters.Keys)
                    {
                        // Only parameters whose names start with Mr are copied as properties;
                        // instanceIdentifier is written only by the explicit call above.
                        if (name.StartsWith("Mr"))
                        {
                            fdb.SetProperty(name, parameters[name]);
                        }
                    }
                }

                // execute main process
                using (var recover = new FirebirdFilegroupDatabaseRecover(properties, encryptionKey, identity, flatStorage))
                {
                    // Order matters: Recover fills the folder and message tables and returns the
                    // top folders that AddMissingFilesToIndex matches against index files.
                    recover.Recover(force, out var missingFilesFromIndex, out missingFiles, out failedMIDs, out recoveredCount);
                    recover.AddMissingFilesToIndex(missingFilesFromIndex, force, out unrecovableFiles);
                }
            }
        }

        #endregion Static Methods


        #region Public Methods

        public void Dispose()
        {
            this.fbdb?.Dispose();
        }

        #endregion Public Methods


        #region Private Methods

        // recover files and recovery records
        private void Recover(bool force, out List<string> missingFilesFromIndex, out List<string> missingFilesFromContentStore, out List<long> failedMIDs, out long recoveredCount)
        {
            // Distinct top-level folder names; a HashSet keeps each one once however many records
            // share it.
            HashSet<string> indexPaths = new HashSet<string>();
            // Maps a folder path to its assigned FOLDERID so each path is inserted once; two
            // records in the same folder share one row.
            Dictionary<string, long> folderIds = new Dictionary<string, long>();
            RecoveryRecordStore recordStore = new RecoveryRecordStore(this.filegroupDBProperties.ContentPath,
                this.encryptionKey, this.isFlatStorage);

            long recordCount = 0;
            long maxMid = 0;
            List<string> fileNamesFromContentRecord = new List<string>();
            List<long> failedMessageIDs = new List<long>();
            Terminal.WriteLine("Restoring database from content store ...");
            // The first callback receives a file name and an error and only collects; the second
            // receives one record at a time and writes it to the database.
            recordStore.ReadRecords(force,
                (fileName, error) =>
                {
                    Terminal.WriteLine(fileName);

                    // add to lost&found list
                    fileNamesFromContentRecord.Add(error);
                },
                recoveryRecord =>
                {
                    // log progress every 1000 records
                    if (recordCount > 0 && recordCount % 1000 == 0)
                    {
                        Terminal.WriteLine(String.Format("Added {0} records", recordCount));
                    }

                    try
                    {
                        // Each record runs on its own connection with its own Commit; an exception
                        // skips that Commit and lets the loop go on to the next record.
                        using (PooledFbConnection pooled = this.fbdb.Pooled(true))
                        {
                            // insert/get folderID
                            string topFolder = FolderUtil.FolderNamesFromFolder(recoveryRecord.Folder)[0];
                            indexPaths.Add(topFolder);
                            bool newFolder = !folderIds.TryGetValue(recoveryRecord.Folder, out long folderID);
                            if (newFolder)
                            {
                                folderID = this.InsertFolder(pooled, recoveryRecord.Folder);
                            }

                            this.InsertIntoMessagesTable(pooled, recoveryRecord, folderID);
                            // maxMid is raised before the Commit, so a record that fails on commit
                            // still counts toward the highest MID.
                            maxMid = Math.Max(maxMid, recoveryRecord.Mid);

                            pooled.Commit();
                            // The cache is updated only after the Commit, so a folder row rolled
                            // back with a failed record leaves no ID cached.
                            if (newFolder)
                            {
                                folderIds.Add(recoveryRecord.Folder, folderID);
                            }
                        }

                        // Only records whose commit returned without exception are counted.
                        ++recordCount;
                    }
                    catch (Exception e)
                    {
                        Terminal.WriteLine(e.Message);
                        DebugLog.Error("Error while recovering message to database.", e);

                        // add mid to list
                        failedMessageIDs.Add(recoveryRecord.Mid);
                    }
                }
            );

            Terminal.WriteLine(String.Format("Processed records in file storage: {0} in total.", recordCount));
            Terminal.WriteLine(String.Empty);
            Terminal.WriteLine(String.Format("Highest message id: {0}", maxMid));
            // The message counter gets the highest MID seen, or 0 when no record was read.
            this.SetRecordsToMaxMessageId(FirebirdFileGroupDatabaseInformation.FilegroupCountTableNames.MessageCount.QueryString, maxMid);

            // The folder counter gets the highest FOLDERID handed out; folders assigned 4, 5 and 9
            // give 9, and no folders at all gives 1.
            long nextMessageId = (folderIds.Count > 0) ? folderIds.Max(kvp => kvp.Value) : 1;

            Terminal.WriteLine(String.Format("Set next message id to lowest possible value: {0}", nextMessageId));
            this.SetRecordsToMaxMessageId(FirebirdFileGroupDatabaseInformation.FilegroupCountTableNames.FolderCount.QueryString, nextMessageId);

            // Top folders are returned sorted with the default string comparer.
            missingFilesFromIndex = indexPaths.OrderBy(s => s).ToList();
            missingFilesFromContentStore = fileNamesFromContentRecord;
            failedMIDs = failedMessageIDs;
            recoveredCount = recordCount;
        }

        /// <summary>
        /// Writes the message row, then its content tree rooted at the MIME entity with no parent
        /// and child index 0.
        /// </summary>
        private void InsertIntoMessagesTable(PooledFbConnection pooled, RecoveryRecordV2 record, long folderID)
        {
            // create message record
            using (FbCommand cmd = this.fbdb.Command(pooled))
            {
                // The INSERT names no columns, so the parameter order must match the column order
                // of MESSAGES in the schema.
                cmd.CommandText = "INSERT INTO MESSAGES VALUES (@MID, @FolderID, @MessageID, @HeaderHash, @DateUtc, @Flags, @ArchiveDateUtc, @Size, @DisplaySubject, @DisplayFromOrTo);";
                cmd.Parameters.Add("@MID", FbDbType.BigInt).Value = record.Mid;
                cmd.Parameters.Add("@FolderID", FbDbType.BigInt).Value = folderID;
                cmd.Parameters.Add("@MessageID", FbDbType.VarChar, 200).Value = record.MessageID;
                cmd.Parameters.Add("@HeaderHash", FbDbType.Char, 40).Value = record.HeaderHash;
                cmd.Parameters.Add("@DateUtc", FbDbType.TimeStamp).Value = record.DateUtc;
                cmd.Parameters.Add("@Flags", FbDbType.Integer).Value = record.Flags;
                cmd.Parameters.Add("@ArchiveDateUtc", FbDbType.TimeStamp).Value = record.ArchiveDateUtc;
                cmd.Parameters.Add("@Size", FbDbType.BigInt).Value = record.Size;
                cmd.Parameters.Add("@DisplaySubject", FbDbType.VarChar).Value = record.DisplaySubject;
                cmd.Parameters.Add("@DisplayFromOrTo", FbDbType.VarChar).Value = record.DisplayFromOrTo;

                cmd.ExecuteNonQuery();
            }

            // insert content structure
            this.InsertContentStructure(pooled, record.Mid, record.MimeEntity, null, 0);
        }

        /// <summary>
        /// Depth first: a node's row is written before its children, so each child can store nodeID
        /// as its parent. A root with two children gives three rows; the children carry the root's
        /// ID with ChildIndex 0 and 1.
        /// </summary>
        private void InsertContentStructure(PooledFbConnection pooled, long mid, FileGroupContentEntity entity, long? parentNodeID, int childIndex)
        {
            // A new ID is requested for every node right before its insert, including each
            // recursive child.
            long nodeID = this.fbdb.LastInsertedRowID(pooled, "CONTENTS", "NODEID");

            using (FbCommand cmd = this.fbdb.Command(pooled))
            {
                cmd.CommandText = "INSERT INTO CONTENTS VALUES (@NodeID, @MID, @ParentNodeID, @ChildIndex, @ContentContainer, @ContentEntry, @ContentIsdecoded, @ContentHash, @HeaderContainer, @HeaderEntry, @HeaderHash);";
                cmd.Parameters.Add("@NodeID", FbDbType.BigInt).Value = nodeID;
                cmd.Parameters.Add("@MID", FbDbType.BigInt).Value = mid;
                // DBNull marks the root node of a message.
                cmd.Parameters.Add("@ParentNodeID", FbDbType.BigInt).Value = (object)parentNodeID ?? DBNull.Value;
                cmd.Parameters.Add("@ChildIndex", FbDbType.Integer).Value = childIndex;
                cmd.Parameters.Add("@ContentContainer", FbDbType.BigInt).Value = (object)entity.ContentContainer ?? DBNull.Value;
                cmd.Parameters.Add("@ContentEntry", FbDbType.Integer).Value = (object)entity.ContentEntry ?? DBNull.Value;
                // A null ContentIsDecoded is stored as 0, the same as false.
                cmd.Parameters.Add("@ContentIsdecoded", FbDbType.SmallInt).Value = (entity.ContentIsDecoded == true) ? 1 : 0;
                // A null hash string falls back to DBNull for the content hash; the header hash
                // below is passed as is.
                cmd.Parameters.Add("@ContentHash", FbDbType.Char, 40).Value = RalviRio.Common.Types.Hash.ToString(entity.ContentHash) ?? (object)DBNull.Value;
                cmd.Parameters.Add("@HeaderContainer", FbDbType.BigInt).Value = entity.HeaderContainer;
                cmd.Parameters.Add("@HeaderEntry", FbDbType.Integer).Value = entity.HeaderEntry;
                cmd.Parameters.Add("@HeaderHash", FbDbType.Char, 40).Value = RalviRio.Common.Types.Hash.ToString(entity.HeaderHash);

                cmd.ExecuteNonQuery();
            }

            // child entities
            if (entity.ChildEntities != null)
            {
                for (int i = 0; i < entity.ChildEntities.Length; ++i)
                {
                    this.InsertContentStructure(pooled, mid, entity.ChildEntities[i], nodeID, i);
                }
            }
        }

        /// <summary>
        /// Requests an ID, inserts the path under it and returns it; the caller caches the result
        /// in folderIds.
        /// </summary>
        private long InsertFolder(PooledFbConnection pooled, string folder)
        {
            long folderID = this.fbdb.LastInsertedRowID(pooled, "FOLDERS", "FOLDERID");

            using (FbCommand cmd = this.fbdb.Command(pooled))
            {
                cmd.CommandText = "INSERT INTO FOLDERS VALUES (@FolderID, @Path);";
                cmd.Parameters.AddWithValue("@FolderID", folderID);
                cmd.Parameters.AddWithValue("@Path", folder);

                cmd.ExecuteNonQuery();
            }

            return folderID;
        }

        /// <summary>
        /// Starts with every top folder marked unrecovered and clears those that a readable index
        /// file with this store's identity names. The rest get new index entries numbered after the
        /// highest index number seen.
        /// </summary>
        private void AddMissingFilesToIndex(List<string> topFolders, bool force, out List<string> unrecovableFiles)
        {
            Terminal.WriteLine("Restoring missing index files ...");

            // After the database has been recovered, check the filesystem index against the contents of the recovered database
            // and individually create new index files for any folders that have no records in the database.

            // ensure the index directory exists
            Directory.CreateDirectory(this.filegroupDBProperties.IndexPath);

            // retrieve all index files in order of their number
            List<string> foundFilenames = Directory.GetFiles(this.filegroupDBProperties.IndexPath, "*.08index").OrderBy(s => s).ToList();

            // build a list of folder names from the existing files in the top level index directory by retrieving the comment section of each file.
            unrecovableFiles = new List<string>(topFolders);
            // Tracks the highest index number used, so entries created at the end never reuse an
            // existing number.
            int currentIndex = 0;
            if (foundFilenames.Count > 0)
            {
                // remember directories without content records
                List<string> unrecovableIndexes = new List<string>(foundFilenames);

                // retrieve folder name of each file
                foreach (string filePath in foundFilenames)
                {
                    // parse index ID from file name
                    string folderPath = null;
                    // Strips the FbShardedIndex prefix and parses the rest as the index number; a
                    // name whose remainder isn't an integer is skipped and doesn't raise
                    // currentIndex.
                    string fileNamePart = Path.GetFileNameWithoutExtension(filePath)?.Substring(FbShardedIndex.FileNamePrefix.Length);
                    if (Int32.TryParse(fileNamePart, out int indexID))
                    {
                        // get folder of index and remember it
                        try
                        {
                            // Both continue branches jump past the currentIndex update below, so
                            // they raise the counter before they continue.
                            if (!IndexFile.Read(filePath, out string openedIdentity, out folderPath))
                            {
                                // file empty (no ralvirio index) or wrong type (no index style), checking identities doesn't make sense here
                                currentIndex = Math.Max(currentIndex, indexID);
                                continue;
                            }
                            else if (openedIdentity != this.identity)
                            {
                                // file contains foreign identity, ignore it
                                currentIndex = Math.Max(currentIndex, indexID);
                                continue;
                            }
                        }
                        // bad index file or unsupported formatted file
                        catch
                        {
                            // A file that throws while being read still raises currentIndex, so a
                            // newly created index never takes its number.
                            if (indexID > currentIndex)
                            {
                                currentIndex = indexID;
                            }

                            continue;
                        }

                        // only the first index file of each existing top folder is processed, others are ignored
                        if (unrecovableFiles.Contains(folderPath))
                        {
                            // Entries for existing files get HIDDEN from force; the entries
                            // created further down always pass true.
                            this.AddFolderToIndexIfFound(folderPath, indexID, force);

                            // remove folder from unrecovered folder list
                            unrecovableFiles.Remove(folderPath);
                            // remove found index path from search for unrecovered index paths
                            unrecovableIndexes.Remove(filePath);
                        }

                        // remember index ID, to not overwrite it (files with different identity too)
                        if (indexID > currentIndex)
                        {
                            currentIndex = indexID;
                        }
                    }
                }

                // show unable to recover files
                if (unrecovableIndexes.Count > 0)
                {
                    Terminal.WriteLine("Unable to recover the following files:");
                    foreach (string filePath in unrecovableIndexes)
                    {
                        Terminal.WriteLine("  " + filePath);
                    }
                    Terminal.WriteLine(String.Empty);
                }
            }

            // if directory has no index then create one with the requested identifier
            if (unrecovableFiles.Count > 0)
            {
                Terminal.WriteLine("No index files for some folders, creating new files:");
                foreach (string folderPath in unrecovableFiles)
                {
                    currentIndex++;
                    this.AddFolderToIndexIfFound(folderPath, currentIndex, true);
                    Terminal.WriteLine("  " + folderPath);
                }
                Terminal.WriteLine(String.Empty);
            }

            // inserting index count table value
            Terminal.WriteLine(String.Format("Final index count: {0}", currentIndex));
            // The index counter holds the highest index number used or seen, or 0 when there were
            // no files and no top folders.
            this.SetRecordsToMaxMessageId(FirebirdFileGroupDatabaseInformation.FilegroupCountTableNames.IndexCount.QueryString, currentIndex);
        }

        /// <summary>
        /// Inserts one row holding the value into the named counter table and commits it. The name
        /// is formatted into the SQL text, and the callers pass only the QueryString values of
        /// FilegroupCountTableNames.
        /// </summary>
        private void SetRecordsToMaxMessageId(string tableName, long maxMessageId)
        {
            // inserting counting table values
            using (PooledFbConnection pooled = this.fbdb.Pooled(true))
            {
                using (FbCommand cmd = this.fbdb.Command(pooled))
                {
                    cmd.CommandText = String.Format("INSERT INTO {0} VALUES (@MaxMessageId);", tableName);
                    cmd.Parameters.AddWithValue("@MaxMessageId", maxMessageId);
                    cmd.ExecuteNonQuery();
                }

                // commit changes
                pooled.Commit();
            }
        }

        /// <summary>
        /// Inserts one index entry with TYPE 2 and HIDDEN set to 1 when force is true, otherwise 0,
        /// and commits it on its own connection.
        /// </summary>
        private void AddFolderToIndexIfFound(string folderPath, int indexId, bool force = false)
        {
            // insert index into index files table
            using (PooledFbConnection pooled = this.fbdb.Pooled(true))
            {
                using (FbCommand cmd = this.fbdb.Command(pooled))
                {
                    cmd.CommandText = FirebirdFileGroupDatabaseInformation.QueryInsertIndexFile;
                    cmd.Parameters.AddWithValue("@ID", indexId);
                    cmd.Parameters.AddWithValue("@PATH", folderPath);
                    cmd.Parameters.AddWithValue("@TYPE", (short)2);
                    cmd.Parameters.AddWithValue("@HIDDEN", (force) ? 1 : 0);

                    cmd.ExecuteNonQuery();
                }

                // commit changes
                pooled.Commit();
            }
        }

        #endregion Private Methods
    }
}
