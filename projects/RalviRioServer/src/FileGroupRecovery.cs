/*
 * Rebuilds a file group's Firebird database from the recovery records read from its content path.
 * Run first takes a file lock and moves any existing database file aside to a .bak file. It then
 * makes sure a derived key file exists, creates a fresh database from the schema script and writes
 * the identity and dbversion properties. A FileGroupRecovery instance opened on the new file
 * writes Folder, Mail and MimeEntity rows from each recovered record and restarts the ID
 * generators at the highest IDs used. It then registers existing index files whose identity and
 * folder match as SearchIndex rows, and adds rebuild-flagged rows for archives without one.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using FirebirdSql.Data.FirebirdClient;

/// <summary>
/// Each instance holds one FirebirdDatabase connection to the new database for its whole lifetime.
/// Instances are created only inside Run, after the database file exists, and Dispose closes the
/// connection.
/// </summary>
internal sealed class FileGroupRecovery : IDisposable
{
    #region instances & classes

    private readonly FileGroupProperties properties;
    private readonly FirebirdDatabase db;
    /// <summary>
    /// This is the fileGroup.identity value written into the new database. An existing index file
    /// is reused only when its stored identifier equals it.
    /// </summary>
    private readonly string identity;
    private readonly string encryptionKey;
    /// <summary>
    /// Passed unchanged to MailEntryReader together with the content path and the encryption key.
    /// </summary>
    private readonly bool flatStorage;

    /// <summary>
    /// All checks run before the connection is opened, so a bad argument throws without creating a
    /// FirebirdDatabase. The null check comes first because ValidateSettings dereferences
    /// properties.
    /// </summary>
    private FileGroupRecovery(FileGroupProperties properties, string encryptionKey,
        string identity, bool flatStorage)
    {
        if (properties == null)
        {
            throw new ArgumentNullException(nameof(properties));
        }

        properties.ValidateSettings();
        if (String.IsNullOrEmpty(encryptionKey))
        {
            throw new ArgumentException(nameof(encryptionKey));
        }
        if (String.IsNullOrEmpty(identity))
        {
            throw new ArgumentException(nameof(identity));
        }
        // Opens the database at DatabaseFilePath, which Run has just created. The connection is
        // held until Dispose.
        db = new FirebirdDatabase(properties.DatabaseFilePath);
        this.properties = properties;
        this.identity = identity;
        this.encryptionKey = encryptionKey;
        this.flatStorage = flatStorage;
    }

    #endregion

    #region static methods

    /// <summary>
    /// The steps run in a fixed order while the lock is held: move the old file aside, ensure the
    /// key file, create the database, set the properties, write the mails, then the search indexes.
    /// The index step needs the archive list that the mail step returns. Results come back only
    /// through the out parameters, and an exception propagates out after the using block disposes
    /// the lock.
    /// </summary>
    internal static void Run(FileGroupHost host, FileGroupProperties properties, string encryptionKey,
        ProfileProperties recoveryProperties, bool flatStorage, bool recoverDeletedMessages,
        out List<string> filesWithError, out List<long> mailsWithError, out long recoveredMailsCount,
        out List<string> archivesWithoutIndex)
    {
        // The lock file is the database name plus '.lock' in DatabasePath. Its description carries
        // the current process ID and machine name.
        var lockFilePath = properties.DatabaseName + ".lock";
        using (var interprocessLock =
            new FileLock(
                Path.Combine(properties.DatabasePath, lockFilePath),
                "File Group in recovery",
                string.Format("RalviRio Process with PID {0} on {1}",
                    Process.GetCurrentProcess().Id, Environment.MachineName)))
        {
            interprocessLock.Acquire();
            // The settings are validated again, this time only after the lock is held.
            properties.ValidateSettings();

            var newDbFilePath = properties.DatabaseFilePath;
            // An existing database is renamed rather than deleted, so CreateDatabase starts from
            // an empty file. For example, 'fg.fdb' becomes 'fg.fdb.bak'.
            if (File.Exists(newDbFilePath))
            {
                FileOperations.RenameFile(newDbFilePath, newDbFilePath + ".bak");
            }
            // Create new Database
            var newIdentity = recoveryProperties["fileGroup.identity"];

            // The key file path is derived from the database path. An existing key file is kept;
            // otherwise one is created from the base64-decoded encryption key, and
            // Convert.FromBase64String throws a FormatException if the key is not valid base64.
            if (!File.Exists(KeyFileLocator.KeyPathFromDatabasePath(properties.DatabaseFilePath)))
            {
                host.KeyManagement.CreateDerivedKeyFile(newDbFilePath,
                    Convert.FromBase64String(encryptionKey));
            }
            LogWriter.WriteLine("Creating new empty database file \"" + properties.DatabaseName + "\".");
            FirebirdDatabase.CreateDatabase(newDbFilePath, FirebirdFileGroup.GetDatabaseScript(), true);

            using (var fgdb = new FirebirdDatabase(newDbFilePath))
            {
                // The identity comes from recoveryProperties. RecreateSearchIndexTable compares
                // index files against this same value.
                fgdb.SetGlobalProperty("fileGroup.identity", newIdentity);
                // One UTC timestamp is written to three dbversion properties: the
                // created-by-recovery marker and the two milestones.
                var milestone = DateSerializer.Serialize(DateTime.UtcNow);
                fgdb.SetGlobalProperty("dbversion.createdViaRecoverStore", milestone);
                fgdb.SetGlobalProperty("dbversion.milestone2011", milestone);
                fgdb.SetGlobalProperty("dbversion.milestone2018.RecoveryRecordsV2", milestone);
                // Every dbversion.* entry in recoveryProperties is copied after the timestamps, so
                // where a key matches it overwrites the value just set.
                foreach (var property in recoveryProperties.Keys)
                {
                    if (property.StartsWith("dbversion."))
                    {
                        fgdb.SetGlobalProperty(property, recoveryProperties[property]);
                    }
                }
            }

            // The recovery connection opens only after the setup connection above has been
            // disposed.
            using (var recover = new FileGroupRecovery(properties, encryptionKey, newIdentity,
                flatStorage))
            {
                List<string> archives;
                recover.WriteMailsFromRecoveryRecords(recoverDeletedMessages, out archives, out filesWithError,
                    out mailsWithError, out recoveredMailsCount);
                // archives is the sorted list of top-level folder names seen during mail recovery.
                // recoverDeletedMessages is passed as needsRebuild, so reused indexes are flagged
                // for rebuild whenever deleted mails were restored.
                recover.RecreateSearchIndexTable(archives, recoverDeletedMessages, out archivesWithoutIndex);
            }
        }
    }

    #endregion

    #region methods

    public void Dispose()
    {
        if (db != null)
        {
            db.Dispose();
        }
    }

    /// <summary>
    /// Streams every recovery record through two callbacks: one for unreadable files and one for
    /// each recovered mail. Each mail is written in its own transaction, so a mail that fails is
    /// not committed and is recorded by ID without stopping the rest.
    /// </summary>
    private void WriteMailsFromRecoveryRecords(bool recoverDeletedMessages, out List<string> archives,
        out List<string> filesWithErrors, out List<long> mailsWithErrors, out long recoveredMailsCount)
    {
        // folders caches folder string to FolderID so that each distinct folder gets one Folder
        // row. newArchives collects the first path segment of each folder.
        var folders = new Dictionary<string, long>();
        var newArchives = new HashSet<string>();
        var reader = new MailEntryReader(properties.ContentPath, encryptionKey, flatStorage);
        long count = 0;
        long maxMid = 0;
        var localFilesWithErrors = new List<string>();
        var localMailsWithErrors = new List<long>();

        LogWriter.WriteLine("Recreating mail entries.");
        reader.ReadAllEntries(recoverDeletedMessages,
            delegate(string error, string fileName)
            {
                LogWriter.WriteLine(error);
                localFilesWithErrors.Add(fileName);
            },
            delegate(RecoveredMail record)
            {
                // The check runs before the record is written, so progress is logged when 1000,
                // 2000 and so on mails have already been recovered. A count of 0 is skipped by the
                // first test.
                if (count > 0 && count % 1000 == 0)
                {
                    LogWriter.WriteLine(string.Format("[Status] {0} mail entries recovered.", count));
                }
                try
                {
                    using (var trans = db.CreateTransaction(true))
                    {
                        // The archive is element 0 of the path from FolderNameCodec.ToPath; for
                        // example, ['Sales', 'Inbox'] adds 'Sales'. It is added before the write,
                        // so an archive stays in the list even if its mail then fails.
                        var folderName = FolderNameCodec.ToPath(record.Folder)[0];
                        newArchives.Add(folderName);
                        long fid;
                        // A new folder's ID is cached only after Commit. If the transaction fails,
                        // its Folder row is not kept, and a later mail in the same folder must
                        // insert it again.
                        var isNewFolder = !folders.TryGetValue(record.Folder, out fid);
                        if (isNewFolder)
                        {
                            fid = WriteFolder(trans, record.Folder);
                        }
                        WriteMail(trans, record, fid);
                        // Mails keep the IDs from their records instead of getting generated ones.
                        // maxMid tracks the highest of these for reseeding the generator.
                        maxMid = Math.Max(maxMid, record.Mid);
                        trans.Commit();
                        if (isNewFolder)
                        {
                            folders.Add(record.Folder, fid);
                        }
                        count++;
                    }
                }
                catch (Exception ex)
                {
                    LogWriter.WriteLine(ex.Message);
                    Logger.ExceptionInContext("FirebirdFilegroupDatabaseRecover", ex,
                        "WriteMailsFromRecoveryRecords");
                    // A failure is logged and the record's Mid is collected. The reader then goes
                    // on with the next record.
                    localMailsWithErrors.Add(record.Mid);
                }
            });

        LogWriter.WriteLine(string.Format("{0} mails have been recovered.", count));

        LogWriter.WriteLine("");

        // The generators are restarted at the highest IDs used so that later generated IDs follow
        // them. With no mails, maxMid stays 0.
        LogWriter.WriteLine(string.Format("Reseed MAIL_MAILID_GEN to {0}.", maxMid));
        AlterSequence("MAIL_MAILID_GEN", maxMid);
        // With no folders written, the folder generator is restarted at 1.
        var maxFid = folders.Count > 0 ? folders.Max(x => x.Value) : 1;
        LogWriter.WriteLine(string.Format("Reseed FOLDER_FOLDERID_GEN to {0}.", maxFid));
        AlterSequence("FOLDER_FOLDERID_GEN", maxFid);
        // Names come from a HashSet, so the list has no duplicates, and it is sorted with the
        // default string comparer.
        archives = newArchives.OrderBy(x => x).ToList();
        filesWithErrors = localFilesWithErrors;
        mailsWithErrors = localMailsWithErrors;
        recoveredMailsCount = count;
    }

    /// <summary>
    /// Inserts the Mail row with the record's own MailID and the given FolderID, leaving
    /// RRContainer and RREntry null. It then writes the root MIME entity, with no parent and
    /// position 0, and through it the whole tree, all in the caller's transaction.
    /// </summary>
    private void WriteMail(DatabaseTransaction tx, RecoveredMail recoveryRecord, long folderID)
    {
        // MAIL
        using (var cmd = db.CreateCommand(tx))
        {
            cmd.CommandText = "INSERT INTO Mail (MailID, FolderID, MessageID, HeaderHash, \"DATE\", Flags, ArcDate, \"SIZE\", RRContainer, RREntry, DisplaySubject, DisplayFromOrTo)\r\n                        VALUES (@MailID, @FolderID, @MessageID, @HeaderHash, @Date, @Flags, @ArcDate, @Size, null, null, @DisplaySubject, @DisplayFromOrTo)";
            cmd.Parameters.Add("@MailID", FbDbType.BigInt).Value = recoveryRecord.Mid;
            cmd.Parameters.Add("@FolderID", FbDbType.BigInt).Value = folderID;
            cmd.Parameters.Add("@MessageID", FbDbType.VarChar, 200).Value = recoveryRecord.MessageID;
            cmd.Parameters.Add("@HeaderHash", FbDbType.Char, 40).Value = recoveryRecord.HeaderHash;
            cmd.Parameters.Add("@Date", FbDbType.TimeStamp).Value = recoveryRecord.DateUtc;
            cmd.Parameters.Add("@Flags", FbDbType.Integer).Value = recoveryRecord.Flags;
            cmd.Parameters.Add("@ArcDate", FbDbType.TimeStamp).Value = recoveryRecord.ArchiveDateUtc;
            cmd.Parameters.Add("@Size", FbDbType.BigInt).Value = recoveryRecord.Size;
            cmd.Parameters.Add("@DisplaySubject", FbDbType.VarChar).Value = recoveryRecord.DisplaySubject;
            cmd.Parameters.Add("@DisplayFromOrTo", FbDbType.VarChar).Value = recoveryRecord.DisplayFromOrTo;
            cmd.ExecuteNonQuery();
        }

        // MIMEENTITY
        WriteMimeEntity(tx, recoveryRecord.Mid, recoveryRecord.MimeEntity, null, 0);
    }

    /// <summary>
    /// Writes the tree depth-first. This entity's row is inserted with a new ID, then each child is
    /// written with that ID as its parent and its array index as its position. For example, a
    /// multipart root (position 0) with two parts gives child rows at positions 0 and 1.
    /// </summary>
    private void WriteMimeEntity(DatabaseTransaction tx, long mid, RecoveredMimeEntity recoveryMimeEntity,
        long? parentMimeEntityID, int mimeEntityPosition)
    {
        var id = db.CreateID(tx, "MimeEntity", "MimeEntityID");

        using (var cmd = db.CreateCommand(tx))
        {
            cmd.CommandText = "INSERT INTO MimeEntity (MimeEntityID, MailID, ParentMimeEntityID, \"POSITION\", ContentContainer, ContentEntry, ContentIsDecoded, ContentHash, HeaderContainer, HeaderEntry, HeaderHash)\r\n                    VALUES (@MimeEntityID, @MailID, @ParentMimeEntityID, @Position, @ContentContainer, @ContentEntry, @ContentIsDecoded, @ContentHash, @HeaderContainer, @HeaderEntry, @HeaderHash)";
            cmd.Parameters.Add("@MimeEntityID", FbDbType.BigInt).Value = id;
            cmd.Parameters.Add("@MailID", FbDbType.BigInt).Value = mid;
            cmd.Parameters.Add("@ParentMimeEntityID", FbDbType.BigInt).Value =
                (Object)parentMimeEntityID ?? DBNull.Value;
            cmd.Parameters.Add("@Position", FbDbType.Integer).Value = mimeEntityPosition;

            // The content columns take DBNull when the container, entry or converted hash is null,
            // while the header columns are always written with values.
            cmd.Parameters.Add("@ContentContainer", FbDbType.BigInt).Value =
                (Object)recoveryMimeEntity.ContentContainer ?? DBNull.Value;
            cmd.Parameters.Add("@ContentEntry", FbDbType.Integer).Value =
                (Object)recoveryMimeEntity.ContentEntry ?? DBNull.Value;
            // 1 is stored only when ContentIsDecoded is true; false and null both store 0.
            cmd.Parameters.Add("@ContentIsDecoded", FbDbType.SmallInt).Value =
                recoveryMimeEntity.ContentIsDecoded == true ? 1 :
                recoveryMimeEntity.ContentIsDecoded == false ? 0 : 0;
            cmd.Parameters.Add("@ContentHash", FbDbType.Char, 40).Value =
                (Object)HashConverter.ToString(recoveryMimeEntity.ContentHash) ?? DBNull.Value;

            cmd.Parameters.Add("@HeaderContainer", FbDbType.BigInt).Value = recoveryMimeEntity.HeaderContainer;
            cmd.Parameters.Add("@HeaderEntry", FbDbType.Integer).Value = recoveryMimeEntity.HeaderEntry;
            cmd.Parameters.Add("@HeaderHash", FbDbType.Char, 40).Value = HashConverter.ToString(recoveryMimeEntity.HeaderHash);

            cmd.ExecuteNonQuery();
        }

        // A null ChildEntities ends the recursion, the same way an empty array does.
        if (recoveryMimeEntity.ChildEntities != null)
        {
            for (int i = 0; i < recoveryMimeEntity.ChildEntities.Length; i++)
            {
                WriteMimeEntity(tx, mid, recoveryMimeEntity.ChildEntities[i], id, i);
            }
        }
    }

    /// <summary>
    /// Takes a FolderID from CreateID inside the mail's transaction and stores the record's folder
    /// string as the name.
    /// </summary>
    private long WriteFolder(DatabaseTransaction tx, string folder)
    {
        var fid = db.CreateID(tx, "Folder", "FolderID");

        using (var cmd = db.CreateCommand(tx))
        {
            cmd.CommandText = "INSERT INTO Folder(FolderID, Name) VALUES(@FolderID, @Name)";
            cmd.Parameters.AddWithValue("@FolderID", fid);
            cmd.Parameters.AddWithValue("@Name", folder);
            cmd.ExecuteNonQuery();
        }

        return fid;
    }

    /// <summary>
    /// Matches existing Index&lt;N&gt;.dat files to recovered archives, taking the files in sorted
    /// name order. A file is reused when its number parses, its stored identifier equals this
    /// group's identity and its folder still lacks an index. Remaining archives get new IDs above
    /// the highest number seen and are flagged NeedsRebuild, and then the search index generator is
    /// restarted at that highest ID.
    /// </summary>
    private void RecreateSearchIndexTable(List<string> archives, bool needsRebuild,
        out List<string> archivesWithoutIndex)
    {
        LogWriter.WriteLine("Try to reuse existing index files.");
        Directory.CreateDirectory(properties.IndexPath);
        // List all files matching Index*.dat
        var indexFiles = Directory.GetFiles(properties.IndexPath, "Index*.dat").OrderBy(x => x).ToList();
        archivesWithoutIndex = new List<string>(archives);
        int greatest = 0;
        if (indexFiles.Count > 0)
        {
            List<string> orphanedIndexFiles = new List<string>(indexFiles);
            foreach (var indexFile in indexFiles)
            {
                string folder = null;
                int searchIndexID;
                // The text after the 'Index' prefix is the SearchIndexID; for example,
                // 'Index12.dat' gives 12. Names that don't parse, such as 'IndexOld.dat', are
                // skipped and do not count towards greatest.
                if (Int32.TryParse(
                    Path.GetFileNameWithoutExtension(indexFile)?.Substring("Index".Length), out searchIndexID))
                {
                    // greatest includes every number that parses, even for files that are
                    // unreadable, belong to another identity or are not reused. This way new IDs
                    // never take the number of an existing file.
                    greatest = searchIndexID > greatest ? searchIndexID : greatest;
                    try
                    {
                        // Files whose identifier can't be read, or that belong to another file
                        // group, stay in the orphan list.
                        if (
                            !IndexFileInspector.TryRetrieveIdentifierAndFolder(indexFile, out var retrievedIdentifier,
                                out folder))
                        {
                            continue;
                        }
                        if (retrievedIdentifier != identity)
                        {
                            continue;
                        }
                    }
                    catch
                    {
                        //Blind catch needed here because Lucene can throw different Exceptions like IOExceptions and InvalidCastExceptions when it can't read the specified file
                        greatest = searchIndexID > greatest ? searchIndexID : greatest;
                        continue; //File is a .dat file but can not be opened for some reason
                    }
                    // Only archives still in archivesWithoutIndex are matched, so a second file
                    // for the same folder is left orphaned.
                    if (archivesWithoutIndex.Contains(folder))
                    {
                        InsertSearchIndex(folder, searchIndexID, needsRebuild);
                        archivesWithoutIndex.Remove(folder);
                        orphanedIndexFiles.Remove(indexFile);
                    }
                    greatest = searchIndexID > greatest ? searchIndexID : greatest;
                }
            }
            // Orphaned files are only logged; they are left on disk.
            if (orphanedIndexFiles.Count > 0)
            {
                LogWriter.WriteLine("Orphaned index files that could not be reused for an archive.");
                foreach (var orphanedIndexFile in orphanedIndexFiles)
                {
                    LogWriter.WriteLine(" - " + orphanedIndexFile);
                }
                LogWriter.WriteLine("");
            }
        }
        if (archivesWithoutIndex.Count > 0)
        {
            LogWriter.WriteLine(
                "Archives where no existing index could be found. These need to be recreated and will be marked as broken.");
            foreach (var archive in archivesWithoutIndex)
            {
                // New IDs continue from greatest. For example, with Index3.dat and Index7.dat
                // present and two archives left, those archives get 8 and 9.
                greatest++;
                InsertSearchIndex(archive, greatest, true);
                LogWriter.WriteLine(" - " + archive);
            }
            LogWriter.WriteLine("");
        }
        LogWriter.WriteLine(string.Format("Reseed SEARCHINDEX_SEARCHINDEXID_GEN to {0}.", greatest));
        // greatest is 0 when there are no parseable files and no archives left.
        AlterSequence("SEARCHINDEX_SEARCHINDEXID_GEN", greatest);
    }

    /// <summary>
    /// Runs in its own transaction, committed at once. The callers in this class pass only fixed
    /// generator names and numeric values.
    /// </summary>
    private void AlterSequence(string sequence, long newval)
    {
        // sequence cannot be set with parameters, must be concatenated
        using (var tx = db.CreateTransaction(true))
        {
            using (var cmd = db.CreateCommand(tx))
            {
                cmd.CommandText = string.Format("ALTER SEQUENCE {0} RESTART WITH {1}", sequence, newval);
                cmd.ExecuteNonQuery();
            }
            tx.Commit();
        }
    }

    /// <summary>
    /// Each row is committed in its own transaction with Version 2, and NeedsRebuild is stored as 1
    /// or 0.
    /// </summary>
    private void InsertSearchIndex(string folder, int searchIndexID, bool needsRebuild = false)
    {
        using (var tx = db.CreateTransaction(true))
        {
            using (var cmd = db.CreateCommand(tx))
            {
                cmd.CommandText =
                    "INSERT INTO SearchIndex (SearchIndexID, Name, Version, NeedsRebuild)\r\n                            VALUES (@SearchIndexID, @Folder, @Version, @NeedsRebuild)";
                cmd.Parameters.AddWithValue("@SearchIndexID", searchIndexID);
                cmd.Parameters.AddWithValue("@Folder", folder);
                cmd.Parameters.AddWithValue("@Version", (short)2);
                cmd.Parameters.AddWithValue("@NeedsRebuild", needsRebuild ? 1 : 0);
                cmd.ExecuteNonQuery();
            }
            tx.Commit();
        }
    }

    #endregion
}
