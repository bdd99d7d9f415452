/*
 * Rebuilds a file group's Firebird database from the recovery records in its content directory.
 * Run holds a lock file throughout. It renames any existing database to .bak, makes sure a key
 * file exists, creates an empty database and stamps its global properties. A MailRecovery instance
 * then runs two phases on the new file. The first writes Folder, Mail and MimeEntity rows for each
 * record. The second registers SearchIndex rows, reusing index files whose stored identifier
 * matches the file group identity. After each phase the matching sequences are restarted from the
 * highest ID written. Per-file and per-mail failures go into output lists instead of stopping the
 * run.
 */
using FirebirdSql.Data.FirebirdClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Linq;

#nullable disable
internal sealed class MailRecovery : IDisposable
{
    private readonly FileGroupProperties properties;
    /// <summary>
    /// Connection to the freshly created database; it is opened in the constructor and closed by
    /// Dispose.
    /// </summary>
    private readonly FirebirdEmbeddedDatabase db;
    /// <summary>
    /// File group identity from the recovery properties; an index file is reused only when its
    /// stored identifier equals this value.
    /// </summary>
    private readonly string identity;
    private readonly string encryptionKey;
    /// <summary>
    /// Forwarded to RecoveryRecordStore together with the content path and the key.
    /// </summary>
    private readonly bool flatStorage;

    /// <summary>
    /// Checks its input before opening anything. Null properties throw ArgumentNullException, and
    /// an empty key or identity throws ArgumentException whose message is the parameter name.
    /// </summary>
    private MailRecovery(FileGroupProperties properties, string encryptionKey, string identity, bool flatStorage)
    {
        if (properties == null)
            throw new ArgumentNullException(nameof(properties));
        properties.ValidateSettings();
        if (string.IsNullOrEmpty(encryptionKey))
            throw new ArgumentException(nameof(encryptionKey));
        if (string.IsNullOrEmpty(identity))
            throw new ArgumentException(nameof(identity));
        // Opens the database file that Run has just created, so this constructor must only be
        // called after CreateDatabase.
        this.db = new FirebirdEmbeddedDatabase(properties.DatabaseFilePath);
        this.properties = properties;
        this.identity = identity;
        this.encryptionKey = encryptionKey;
        this.flatStorage = flatStorage;
    }

    internal static void Run(
        IInstanceInfo host,
        FileGroupProperties properties,
        string encryptionKey,
        RecoveryProperties recoveryProperties,
        bool flatStorage,
        bool recoverDeletedMessages,
        out List<string> filesWithError,
        out List<long> mailsWithError,
        out long recoveredMailsCount,
        out List<string> archivesWithoutIndex)
    {
        // The lock file sits in DatabasePath and is named DatabaseName plus ".lock". Its text
        // records this process's ID and machine name.
        string path = properties.DatabaseName + ".lock";
        using (LockFile lockFile = new LockFile(Path.Combine(properties.DatabasePath, path), "File Group in recovery", string.Format("RalviRio Process with PID {0} on {1}", Process.GetCurrentProcess().Id, Environment.MachineName)))
        {
            // The lock is acquired before any file is changed, and the using block disposes it
            // whether recovery finishes or throws.
            lockFile.Acquire();
            properties.ValidateSettings();
            string databaseFilePath = properties.DatabaseFilePath;
            // An existing database is kept under a .bak name rather than deleted, which frees the
            // path for the new empty file.
            if (File.Exists(databaseFilePath))
                FileOperations.RenameFile(databaseFilePath, databaseFilePath + ".bak");
            string fileGroupIdentity = recoveryProperties["fileGroup.identity"];
            // The key file is created only when it is missing. The key must be valid base64,
            // otherwise Convert.FromBase64String throws FormatException.
            if (!File.Exists(KeyManager.KeyPathFromDatabasePath(properties.DatabaseFilePath)))
                host.KeyManagement.CreateDerivedKeyFile(databaseFilePath, Convert.FromBase64String(encryptionKey));
            ProgressReporter.WriteLine("Creating new empty database file \"" + properties.DatabaseName + "\".");
            FirebirdEmbeddedDatabase.CreateDatabase(databaseFilePath, FirebirdFileGroup.GetDatabaseScript(), true);
            // This connection is closed before MailRecovery opens its own connection to the same
            // file.
            using (FirebirdEmbeddedDatabase database = new FirebirdEmbeddedDatabase(databaseFilePath))
            {
                database.SetGlobalProperty("fileGroup.identity", fileGroupIdentity);
                // All four version markers receive the same UTC timestamp of this recovery.
                string createdUtc = DateTimeSerializer.Serialize(DateTime.UtcNow);
                database.SetGlobalProperty("dbversion.createdViaRecoverStore", createdUtc);
                database.SetGlobalProperty("dbversion.milestone2011", createdUtc);
                database.SetGlobalProperty("dbversion.milestone2018.RecoveryRecordsV2", createdUtc);
                database.SetGlobalProperty("dbversion.milestone2024.RecoveryRecordsAreOK", createdUtc);
                // Recovered dbversion.* keys are written after the fixed markers, so a recovered
                // key with the same name as a marker is set last.
                foreach (string key in recoveryProperties.Keys)
                {
                    if (key.StartsWith("dbversion."))
                        database.SetGlobalProperty(key, recoveryProperties[key]);
                }
            }
            // Mails are written before the indexes because the archive list from the first phase
            // drives the second.
            using (MailRecovery recovery = new MailRecovery(properties, encryptionKey, fileGroupIdentity, flatStorage))
            {
                List<string> archives;
                recovery.WriteMailsFromRecoveryRecords(recoverDeletedMessages, out archives, out filesWithError, out mailsWithError, out recoveredMailsCount);
                // recoverDeletedMessages becomes needsRebuild, so reused index files are flagged
                // for rebuild whenever deleted messages were recovered.
                recovery.RecreateSearchIndexTable(archives, recoverDeletedMessages, out archivesWithoutIndex);
            }
        }
    }

    public void Dispose()
    {
        if (this.db == null)
            return;
        this.db.Dispose();
    }

    /// <summary>
    /// Streams every record through ReadAllEntries and writes each mail in its own transaction.
    /// Unreadable files and failed mails are collected and returned, not thrown.
    /// </summary>
    private void WriteMailsFromRecoveryRecords(
        bool recoverDeletedMessages,
        out List<string> archives,
        out List<string> filesWithErrors,
        out List<long> mailsWithErrors,
        out long recoveredMailsCount)
    {
        // Maps folder path to FolderID. An entry is added only after a successful commit, so a
        // folder rolled back with a failed mail is inserted again for the next record that needs
        // it.
        Dictionary<string, long> folders = new Dictionary<string, long>();
        // Holds the first element of FolderPath.ToPath for each record's folder, with duplicates
        // removed.
        HashSet<string> newArchives = new HashSet<string>();
        RecoveryRecordStore recordStore = new RecoveryRecordStore(this.properties.ContentPath, this.encryptionKey, this.flatStorage);
        long count = 0;
        // Largest record Mid reached before commit; it reseeds the mail ID sequence afterwards.
        long maxMid = 0;
        List<string> localFilesWithErrors = new List<string>();
        List<long> localMailsWithErrors = new List<long>();
        ProgressReporter.WriteLine("Recreating mail entries.");
        // The first callback receives per-file read errors and the file name; the second receives
        // each record.
        recordStore.ReadAllEntries(recoverDeletedMessages, (error, fileName) =>
        {
            ProgressReporter.WriteLine(error);
            localFilesWithErrors.Add(fileName);
        }, record =>
        {
            // Prints a status line at 1000, 2000 and so on; count 0 is excluded so nothing is
            // printed before the first success.
            if (count > 0L && count % 1000L == 0L)
                ProgressReporter.WriteLine(string.Format("[Status] {0} mail entries recovered.", count));
            try
            {
                // One transaction per record means a failure rolls back only that mail, its MIME
                // entities and any folder it created.
                using (DatabaseTransaction tx = this.db.CreateTransaction(true))
                {
                    // The archive is the first element of the folder path.
                    string archive = FolderPath.ToPath(record.Folder)[0];
                    newArchives.Add(archive);
                    long folderID;
                    // A folder seen for the first time is inserted inside the same transaction as
                    // its mail.
                    bool newFolder = !folders.TryGetValue(record.Folder, out folderID);
                    if (newFolder)
                    {
                        folderID = this.WriteFolder(tx, record.Folder);
                    }
                    this.WriteMail(tx, record, folderID);
                    // MailID is taken straight from the record, not from a generator, so the
                    // sequence must be reseeded afterwards.
                    maxMid = Math.Max(maxMid, record.Mid);
                    tx.Commit();
                    if (newFolder)
                        folders.Add(record.Folder, folderID);
                    ++count;
                }
            }
            catch (Exception ex)
            {
                // Any exception from the inserts or the commit is reported and logged, and the
                // record's Mid is kept. Processing then continues with the next record.
                ProgressReporter.WriteLine(ex.Message);
                Logger.ExceptionInContext("FirebirdFilegroupDatabaseRecover", ex, nameof (WriteMailsFromRecoveryRecords), 164);
                localMailsWithErrors.Add(record.Mid);
            }
        });
        ProgressReporter.WriteLine(string.Format("{0} mails have been recovered.", count));
        ProgressReporter.WriteLine("");
        ProgressReporter.WriteLine(string.Format("Reseed MAIL_MAILID_GEN to {0}.", maxMid));
        // Restarts the mail sequence from the highest Mid so later inserts start past the
        // recovered IDs.
        this.AlterSequence("MAIL_MAILID_GEN", maxMid);
        // This is the largest FolderID created, or 1 when no folder was written. For example,
        // folders with IDs 3 and 7 give 7.
        long newval = folders.Count > 0 ? folders.Max<KeyValuePair<string, long>>(x => x.Value) : 1L;
        ProgressReporter.WriteLine(string.Format("Reseed FOLDER_FOLDERID_GEN to {0}.", newval));
        this.AlterSequence("FOLDER_FOLDERID_GEN", newval);
        // Archive names are returned sorted and without duplicates.
        archives = newArchives.OrderBy<string, string>(x => x).ToList<string>();
        filesWithErrors = localFilesWithErrors;
        mailsWithErrors = localMailsWithErrors;
        recoveredMailsCount = count;
    }

    /// <summary>
    /// Inserts the Mail row, then the record's MIME tree, all inside the caller's transaction.
    /// </summary>
    private void WriteMail(DatabaseTransaction tx, ArchivedMessageRecord recoveryRecord, long folderID)
    {
        using (FbCommand fbCommand = this.db.CreateCommand(tx))
        {
            // RRContainer and RREntry are written as SQL null.
            fbCommand.CommandText = "INSERT INTO Mail (MailID, FolderID, MessageID, HeaderHash, \"DATE\", Flags, ArcDate, \"SIZE\", RRContainer, RREntry, DisplaySubject, DisplayFromOrTo)\r\n                        VALUES (@MailID, @FolderID, @MessageID, @HeaderHash, @Date, @Flags, @ArcDate, @Size, null, null, @DisplaySubject, @DisplayFromOrTo)";
            fbCommand.Parameters.Add("@MailID", FbDbType.BigInt).Value = recoveryRecord.Mid;
            fbCommand.Parameters.Add("@FolderID", FbDbType.BigInt).Value = folderID;
            fbCommand.Parameters.Add("@MessageID", FbDbType.VarChar, 200).Value = recoveryRecord.MessageID;
            fbCommand.Parameters.Add("@HeaderHash", FbDbType.Char, 40).Value = recoveryRecord.HeaderHash;
            fbCommand.Parameters.Add("@Date", FbDbType.TimeStamp).Value = recoveryRecord.DateUtc;
            fbCommand.Parameters.Add("@Flags", FbDbType.Integer).Value = recoveryRecord.Flags;
            fbCommand.Parameters.Add("@ArcDate", FbDbType.TimeStamp).Value = recoveryRecord.ArchiveDateUtc;
            fbCommand.Parameters.Add("@Size", FbDbType.BigInt).Value = recoveryRecord.Size;
            fbCommand.Parameters.Add("@DisplaySubject", FbDbType.VarChar).Value = recoveryRecord.DisplaySubject;
            fbCommand.Parameters.Add("@DisplayFromOrTo", FbDbType.VarChar).Value = recoveryRecord.DisplayFromOrTo;
            fbCommand.ExecuteNonQuery();
        }
        // The root entity has no parent and position 0.
        this.WriteMimeEntity(tx, recoveryRecord.Mid, recoveryRecord.MimeEntity, new long?(), 0);
    }

    /// <summary>
    /// Writes one MIME entity and then its children depth-first. Each entity gets a new ID from
    /// CreateID before its insert, and each child gets that ID as its parent. For example, a root
    /// with two children gives rows with positions 0, 0 and 1, where the last two point to the
    /// root's ID.
    /// </summary>
    private void WriteMimeEntity(
        DatabaseTransaction tx,
        long mid,
        MimeEntityRecord recoveryMimeEntity,
        long? parentMimeEntityID,
        int mimeEntityPosition)
    {
        long id = this.db.CreateID(tx, "MimeEntity", "MimeEntityID");
        using (FbCommand fbCommand = this.db.CreateCommand(tx))
        {
            fbCommand.CommandText = "INSERT INTO MimeEntity (MimeEntityID, MailID, ParentMimeEntityID, \"POSITION\", ContentContainer, ContentEntry, ContentIsDecoded, ContentHash, HeaderContainer, HeaderEntry, HeaderHash)\r\n                    VALUES (@MimeEntityID, @MailID, @ParentMimeEntityID, @Position, @ContentContainer, @ContentEntry, @ContentIsDecoded, @ContentHash, @HeaderContainer, @HeaderEntry, @HeaderHash)";
            fbCommand.Parameters.Add("@MimeEntityID", FbDbType.BigInt).Value = id;
            fbCommand.Parameters.Add("@MailID", FbDbType.BigInt).Value = mid;
            // A null parent is stored as SQL NULL through DBNull.Value.
            fbCommand.Parameters.Add("@ParentMimeEntityID", FbDbType.BigInt).Value = (object)parentMimeEntityID ?? DBNull.Value;
            fbCommand.Parameters.Add("@Position", FbDbType.Integer).Value = mimeEntityPosition;
            // A null ContentContainer or ContentEntry is stored as SQL NULL.
            fbCommand.Parameters.Add("@ContentContainer", FbDbType.BigInt).Value = (object)recoveryMimeEntity.ContentContainer ?? DBNull.Value;
            fbCommand.Parameters.Add("@ContentEntry", FbDbType.Integer).Value = (object)recoveryMimeEntity.ContentEntry ?? DBNull.Value;
            // A missing ContentIsDecoded value is stored as 0.
            fbCommand.Parameters.Add("@ContentIsDecoded", FbDbType.Boolean).Value = recoveryMimeEntity.ContentIsDecoded.GetValueOrDefault() ? 1 : 0;
            FbParameter fbParameter = fbCommand.Parameters.Add("@ContentHash", FbDbType.Char, 40);
            object contentHashValue;
            // The content hash is converted to text. If the conversion yields no string, the
            // column is set to SQL NULL.
            if (!(ByteArrayUtility.ToString(recoveryMimeEntity.ContentHash) is string contentHash))
                contentHashValue = DBNull.Value;
            else
                contentHashValue = contentHash;
            fbParameter.Value = contentHashValue;
            fbCommand.Parameters.Add("@HeaderContainer", FbDbType.BigInt).Value = recoveryMimeEntity.HeaderContainer;
            fbCommand.Parameters.Add("@HeaderEntry", FbDbType.Integer).Value = recoveryMimeEntity.HeaderEntry;
            // Unlike the content hash, the header hash result is assigned without a null-to-DBNull
            // mapping.
            fbCommand.Parameters.Add("@HeaderHash", FbDbType.Char, 40).Value = ByteArrayUtility.ToString(recoveryMimeEntity.HeaderHash);
            fbCommand.ExecuteNonQuery();
        }
        // A leaf entity with no ChildEntities array ends the recursion here.
        if (recoveryMimeEntity.ChildEntities == null)
            return;
        for (int index = 0; index < recoveryMimeEntity.ChildEntities.Length; ++index)
            this.WriteMimeEntity(tx, mid, recoveryMimeEntity.ChildEntities[index], new long?(id), index);
    }

    /// <summary>
    /// Creates the folder row inside the caller's transaction, so it rolls back together with the
    /// mail that needed it.
    /// </summary>
    private long WriteFolder(DatabaseTransaction tx, string folder)
    {
        long id = this.db.CreateID(tx, "Folder", "FolderID");
        using (FbCommand fbCommand = this.db.CreateCommand(tx))
        {
            fbCommand.CommandText = "INSERT INTO Folder(FolderID, Name) VALUES(@FolderID, @Name)";
            fbCommand.Parameters.AddWithValue("@FolderID", id);
            fbCommand.Parameters.AddWithValue("@Name", folder);
            fbCommand.ExecuteNonQuery();
        }
        return id;
    }

    /// <summary>
    /// Registers one SearchIndex row per archive. It first reuses Index*.dat files whose identifier
    /// matches this group, then adds new rows flagged for rebuild for the archives that are left.
    /// </summary>
    private void RecreateSearchIndexTable(
        List<string> archives,
        bool needsRebuild,
        out List<string> archivesWithoutIndex)
    {
        ProgressReporter.WriteLine("Try to reuse existing index files.");
        Directory.CreateDirectory(this.properties.IndexPath);
        // Files are sorted by name as strings, so Index10.dat comes before Index2.dat.
        List<string> indexFiles = Directory.GetFiles(this.properties.IndexPath, "Index*.dat").OrderBy<string, string>(x => x).ToList<string>();
        // Starts with every archive and drops each one as a matching index file is found.
        archivesWithoutIndex = new List<string>(archives);
        // Tracks the highest numeric suffix among the index files, so that new IDs come after
        // every existing file's number.
        int lastSearchIndexID = 0;
        if (indexFiles.Count > 0)
        {
            List<string> unusedIndexFiles = new List<string>(indexFiles);
            foreach (string indexFile in indexFiles)
            {
                string folder = null;
                // For example, "Index12.dat" becomes "12" and parses to 12. A non-numeric suffix
                // fails the parse, so that file is skipped and later listed as orphaned.
                string indexNumber = Path.GetFileNameWithoutExtension(indexFile)?.Substring("Index".Length);
                int searchIndexID;
                if (int.TryParse(indexNumber, out searchIndexID))
                {
                    // The number counts toward the maximum even when the file ends up unused.
                    if (searchIndexID > lastSearchIndexID)
                        lastSearchIndexID = searchIndexID;
                    try
                    {
                        string identifier;
                        // A file whose identifier and folder cannot be read, or whose identifier
                        // belongs to another group, is skipped and stays in the unused list.
                        if (!LuceneSearchIndex.TryRetrieveIdentifierAndFolder(indexFile, out identifier, out folder))
                            continue;
                        if (identifier != this.identity)
                            continue;
                    }
                    catch
                    {
                        // A file that throws while being read is also left unused.
                        if (searchIndexID > lastSearchIndexID)
                            lastSearchIndexID = searchIndexID;
                        continue;
                    }
                    // Only the first file found for an archive is used, because the archive is
                    // removed from the list. A later file for the same archive stays orphaned.
                    if (archivesWithoutIndex.Contains(folder))
                    {
                        this.InsertSearchIndex(folder, searchIndexID, needsRebuild);
                        archivesWithoutIndex.Remove(folder);
                        unusedIndexFiles.Remove(indexFile);
                    }
                    if (searchIndexID >= lastSearchIndexID)
                        lastSearchIndexID = searchIndexID;
                }
            }
            // Unused files are only reported here; they are not deleted.
            if (unusedIndexFiles.Count > 0)
            {
                ProgressReporter.WriteLine("Orphaned index files that could not be reused for an archive.");
                foreach (string indexFile in unusedIndexFiles)
                    ProgressReporter.WriteLine(" - " + indexFile);
                ProgressReporter.WriteLine("");
            }
        }
        if (archivesWithoutIndex.Count > 0)
        {
            ProgressReporter.WriteLine("Archives where no existing index could be found. These need to be recreated and will be marked as broken.");
            foreach (string folder in archivesWithoutIndex)
            {
                // New IDs continue after the highest one seen. For example, with a highest ID of
                // 12 and two archives left, the new IDs are 13 and 14, both flagged for rebuild.
                ++lastSearchIndexID;
                this.InsertSearchIndex(folder, lastSearchIndexID, true);
                ProgressReporter.WriteLine(" - " + folder);
            }
            ProgressReporter.WriteLine("");
        }
        ProgressReporter.WriteLine(string.Format("Reseed SEARCHINDEX_SEARCHINDEXID_GEN to {0}.", lastSearchIndexID));
        // Restarts the SearchIndex sequence from the highest ID used, which is 0 when there were
        // neither index files nor archives.
        this.AlterSequence("SEARCHINDEX_SEARCHINDEXID_GEN", lastSearchIndexID);
    }

    /// <summary>
    /// Runs in its own committed transaction, with the sequence name and value formatted into the
    /// SQL text. Callers pass only the fixed sequence names used in this class.
    /// </summary>
    private void AlterSequence(string sequence, long newval)
    {
        using (DatabaseTransaction tx = this.db.CreateTransaction(true))
        {
            using (FbCommand fbCommand = this.db.CreateCommand(tx))
            {
                fbCommand.CommandText = string.Format("ALTER SEQUENCE {0} RESTART WITH {1}", sequence, newval);
                fbCommand.ExecuteNonQuery();
            }
            tx.Commit();
        }
    }

    /// <summary>
    /// Inserts one SearchIndex row in its own committed transaction. Version is always 2, and
    /// needsRebuild is stored as 1 or 0.
    /// </summary>
    private void InsertSearchIndex(string folder, int searchIndexID, bool needsRebuild = false)
    {
        using (DatabaseTransaction tx = this.db.CreateTransaction(true))
        {
            using (FbCommand fbCommand = this.db.CreateCommand(tx))
            {
                fbCommand.CommandText = "INSERT INTO SearchIndex (SearchIndexID, Name, Version, NeedsRebuild)\r\n                            VALUES (@SearchIndexID, @Folder, @Version, @NeedsRebuild)";
                fbCommand.Parameters.AddWithValue("@SearchIndexID", searchIndexID);
                fbCommand.Parameters.AddWithValue("@Folder", folder);
                fbCommand.Parameters.AddWithValue("@Version", (short)2);
                fbCommand.Parameters.AddWithValue("@NeedsRebuild", needsRebuild ? 1 : 0);
                fbCommand.ExecuteNonQuery();
            }
            tx.Commit();
        }
    }
}
