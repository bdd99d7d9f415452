/*
 * Keeps a persistent cache of mailbox data in an embedded Firebird database, storing each entry's
 * payload compressed and then AES-encrypted, and reversing both steps on read. The constructor
 * checks and upgrades the schema, reopens the database after an upgrade, deletes entries older
 * than seven days and only then creates the named lock that every read, write and touch holds
 * around its database work. Rows are found by a SHA-1 hex hash of the key, and reads compare the
 * stored key to reject hash collisions. Callers can pass the last write time from TryReadEntry to
 * ShouldTouch to decide whether to refresh the entry with TouchEntryMayCollide.
 */
using System;
using System.Data;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using FirebirdSql.Data.FirebirdClient;
using RalviRio.Core;

internal sealed class FirebirdMailboxCache : IDisposable, IMailboxCache {
    #region Construction and destruction

    /// <summary>
    /// Wait limit passed to every lock acquisition in this class.
    /// </summary>
    private const int DefaultTimeout = 15000;

    public FirebirdMailboxCache(ServiceHost serviceInProc, string path) {
        if (serviceInProc == null) throw new ArgumentNullException("serviceInProc");

        _serviceInProc = serviceInProc;

        // The version check runs before anything is opened and fails with a plain Exception.
        if (!FirebirdEmbeddedDatabase.IsLatestVersionDatabase(path)) throw new Exception("Cache Database version check failed.");

        // On any failure the partly opened database is disposed and the exception rethrown, so a
        // failed construction leaves no open handle.
        try {
            _db = new FirebirdEmbeddedDatabase(path);

            string reason;

            if (_db.RequireDatabaseVersion("MC2", true, GetType().Assembly,
                                           "RalviRio.Storage.MailboxCache", null,
                                           new FirebirdEmbeddedDatabase.UpgradeBeforeCommitHandler(UpdateBeforeCommit),
                                           new FirebirdEmbeddedDatabase.UpgradeAfterCommitHandler(UpdateAfterCommit),
                                           out reason)) {
                // Database version upgraded; open it once again
                DisposeHelper.DisposeAndNull(ref _db);
                _db = new FirebirdEmbeddedDatabase(path);
            }

            // Runs before _xlock exists, so this cleanup is not guarded by the lock.
            InternalCleanup();
        } catch {
            DisposeHelper.DisposeAndNull(ref _db);
            throw;
        }

        _xlock = new NamedLock("FirebirdMailboxCache", false);
    }

    /// <summary>
    /// Upgrade hooks handed to RequireDatabaseVersion; neither does any extra work.
    /// </summary>
    private void UpdateBeforeCommit(FirebirdEmbeddedDatabase db, DatabaseTransaction tx, object obj, string upgradingVersion) { }

    private void UpdateAfterCommit(FirebirdEmbeddedDatabase db, string upgradingVersion) { }

    public void Dispose() {
        DisposeHelper.DisposeAndNull(ref _xlock);
        DisposeHelper.DisposeAndNull(ref _db);
    }

    /// <summary>
    /// Static: builds the database file from the embedded script without opening a cache instance.
    /// </summary>
    public static void Create(string path) {
        Logger.Info("Creating new mailbox cache database in " + path + ".");

        FirebirdEmbeddedDatabase.CreateDatabase(path, GetDatabaseScript(), false);
    }

    private static string GetDatabaseScript() {
        // The script is read from a resource in the assembly that contains
        // ArchiveFileGroupManager, decoded with Encodings.Encoding.
        using (Stream stream = typeof(ArchiveFileGroupManager).Assembly.GetManifestResourceStream(
                                   "RalviRio.Storage.MailboxCache.FirebirdMailboxCache.sql"))
        using (var reader = new StreamReader(stream, Encodings.Encoding))
            return reader.ReadToEnd();
    }

    /// <summary>
    /// Produces 40 lowercase hex characters from the 20-byte SHA-1 of the key's UTF-8 bytes; a byte
    /// 0x0A becomes "0a". Only null is rejected, so an empty key still hashes.
    /// </summary>
    private static string ComputeKeyHash(string key) {
        if (key == null) throw new ArgumentNullException("key");

        var sh1 = new SHA1CryptoServiceProvider();

        byte[] hash = sh1.ComputeHash(Encoding.UTF8.GetBytes(key));

        var result = new StringBuilder();
        foreach (byte b in hash)
            result.Append(b.ToString("x2"));

        return result.ToString();
    }

    #endregion

    #region Private helpers

    /// <summary>
    /// Read on each use, so every encryption or decryption takes the key management's current key.
    /// </summary>
    private byte[] EncryptionKey { get { return _serviceInProc.KeyManagement.DecryptedEncryptionKey; } }

    #endregion

    #region Implementation of IMailboxCache

    public bool TryReadEntry(string key, out MSMemoryStream stream, out DateTime lastWriteTimeUtc) {
        if (key == null) throw new ArgumentNullException("key");

        Logger.Info("Trying to find an entry in the mailbox cache. Key: $", new object[] { key });

        // Reset first so a miss returns null and the default time.
        stream             = null;
        lastWriteTimeUtc   = default(DateTime);

        try {
            using (_xlock.Acquire(false, DefaultTimeout, false, false, "TryReadEntry")) {
                using (DatabaseTransaction trans = _db.CreateTransaction(false)) {
                    using (FbCommand command = _db.CreateCommand(trans)) {
                        command.CommandText = "SELECT \"KEY\", \"LASTWRITETIMEUTC\", \"DATA\", \"ENCRYPTED\" " +
                                              "FROM \"ENTRY\" " +
                                              "WHERE \"KEYHASH\" = @KeyHash";
                        command.Parameters.AddWithValue("@KeyHash", ComputeKeyHash(key));

                        using (FbDataReader reader = command.ExecuteReader(CommandBehavior.SequentialAccess)) {
                            // Only the first matching row is examined; if its stored key differs
                            // from the requested one, the lookup counts as a miss.
                            if (reader.Read() && (reader.GetString(0) == key)) {    // Entry found.
                                lastWriteTimeUtc = reader.GetDateTime(1);

                                // Decompress the data.
                                Stream sourceStream = new BlobFieldStream(reader, 2);
                                try {
                                    // Decrypt the data if it is encrypted in the Firebird database field.
                                    if (reader.GetInt16(3) == 1) {
                                        // Wrapping the blob stream puts decryption beneath
                                        // decompression; rows whose flag is not 1 are decompressed
                                        // directly.
                                        sourceStream = CryptoStreamFactory.CreateCryptoStreamRead(sourceStream, EncryptionKey, null);
                                    }

                                    stream = new MSMemoryStream();
                                    StreamHelper.CopyToEndDecompress(sourceStream, stream);
                                    // Rewound so the caller reads the entry from its start.
                                    stream.Seek(0, SeekOrigin.Begin);
                                } finally {
                                    // Disposes the outermost wrapper, which is the crypto stream
                                    // when the row was encrypted.
                                    sourceStream.Dispose();
                                }
                            }
                        }

                    }
                    trans.Commit();
                }
            }
        } catch {
            // A partly filled result stream is released and the out value nulled before
            // rethrowing.
            DisposeHelper.DisposeAndNull(ref stream);
            throw;
        }

        if (stream != null) {
            Logger.Info("The entry was found in the mailbox cache. " +
                    "Uncompressed size: $ bytes. Last write time (UTC): $",
                    new object[] { stream.Length, lastWriteTimeUtc });
            return true;
        } else {
            Logger.Info("The entry was not found in the mailbox cache.");
            return false;
        }
    }

    private void InternalCleanup() {
        Logger.Info("Deleting entries older than 7 days from the mailbox cache...");

        using (DatabaseTransaction trans = _db.CreateTransaction(true)) {
            using (FbCommand command = _db.CreateCommand(trans)) {
                command.CommandText = "DELETE FROM \"ENTRY\" " +
                                      "WHERE LASTWRITETIMEUTC < @LastWriteTimeUtc";
                // Cutoff is seven days before now: an entry last written eight days ago is
                // deleted, one written six days ago survives.
                command.Parameters.AddWithValue("@LastWriteTimeUtc", DateTime.UtcNow.AddDays(-7));
                command.ExecuteNonQuery();
            }
            trans.Commit();
        }
    }

    public bool ShouldTouch(DateTime lastWriteTimeUtc) {
        // True only when the last write is more than 24 hours old: 25 hours ago gives true, 23
        // hours gives false, which limits touch writes to about once a day per entry.
        return lastWriteTimeUtc < DateTime.UtcNow.AddHours(-24);
    }

    public void WriteEntry(string key, MSMemoryStream stream) {
        if (key    == null) throw new ArgumentNullException("key");
        if (stream == null) throw new ArgumentNullException("stream");

        Logger.Info("Writing an entry to the mailbox cache. Uncompressed size: $ bytes. Key: $",
                new object[] { stream.Length, key });

        // Rewinds so the whole input is stored whatever the caller's position; the stream is left
        // at its end afterwards.
        stream.Seek(0, SeekOrigin.Begin);
        var compressedStream = new MSMemoryStream();

        // Compression and encryption run before the lock is taken, so only the database write
        // holds it.
        using (AesCryptoStream dataStream = CryptoStreamFactory.CreateCryptoStreamWrite(compressedStream, EncryptionKey, null)) {
            StreamHelper.CopyToEndCompress(stream, dataStream);
            // Writes the final cipher block into compressedStream; ToArray below would otherwise
            // miss the last bytes.
            dataStream.FlushFinalBlock();

            using (_xlock.Acquire(false, DefaultTimeout, false, false, "WriteEntry")) {
                using (DatabaseTransaction trans = _db.CreateTransaction(true)) {
                    using (FbCommand command = _db.CreateCommand(trans)) {
                        // Firebird upsert keyed on the hash alone: a different key with the same
                        // hash overwrites that row. New writes always set ENCRYPTED to 1.
                        command.CommandText = "UPDATE OR INSERT INTO \"ENTRY\" " +
                                              "(\"KEYHASH\", \"KEY\", LASTWRITETIMEUTC, \"DATA\", \"ENCRYPTED\") " +
                                              "VALUES " +
                                              "(@KeyHash, @Key, @LastWriteTimeUtc, @Data, 1) " +
                                              "MATCHING (\"KEYHASH\")";
                        command.Parameters.AddWithValue("@KeyHash", ComputeKeyHash(key));
                        command.Parameters.AddWithValue("@Key", key);
                        command.Parameters.AddWithValue("@LastWriteTimeUtc", DateTime.UtcNow);
                        command.Parameters.AddWithValue("@Data", compressedStream.ToArray());
                        command.ExecuteNonQuery();
                    }
                    trans.Commit();
                }
            }
        }
    }

    /// <summary>
    /// Matches by hash only, so a colliding key's row may be touched; returns true when at least
    /// one row was updated, false when none was.
    /// </summary>
    public bool TouchEntryMayCollide(string key) {
        if (key == null) throw new ArgumentNullException("key");

        Logger.Info("Touching an entry to the mailbox cache (collisions accepted). Key: $",
                new object[] { key });

        using (_xlock.Acquire(false, DefaultTimeout, false, false, "TouchEntryMayCollide"))
        using (DatabaseTransaction trans = _db.CreateTransaction(true))
        using (FbCommand command = _db.CreateCommand(trans)) {
            command.CommandText = "UPDATE \"ENTRY\" " +
                                  "SET LASTWRITETIMEUTC = @LastWriteTimeUtc " +
                                  "WHERE \"KEYHASH\" = @KeyHash";
            command.Parameters.AddWithValue("@KeyHash", ComputeKeyHash(key));
            command.Parameters.AddWithValue("@LastWriteTimeUtc", DateTime.UtcNow);
            bool result = command.ExecuteNonQuery() != 0;
            trans.Commit();
            return result;
        }
    }

    #endregion

    private readonly ServiceHost _serviceInProc;
    /// <summary>
    /// Replaced during construction when an upgrade forces a reopen.
    /// </summary>
    private          FirebirdEmbeddedDatabase _db;
    private          NamedLock _xlock;
}
