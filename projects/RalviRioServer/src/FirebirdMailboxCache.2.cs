/*
 * Keeps mailbox cache entries in a Firebird database, one row per key, found by the SHA-1 hash of
 * the key string. The constructor opens the file, upgrades the schema when needed and reopens it,
 * and deletes entries older than seven days, all before the named lock exists. Reads, writes and
 * touches each take that lock, open a transaction, run one statement and commit. Written data is
 * compressed and then encrypted, while rows flagged ENCRYPTED = 0 are only decompressed on read.
 * ShouldTouch reports whether a timestamp is over a day old, and TouchEntryMayCollide refreshes it
 * so cleanup keeps the row.
 */
using System;
using System.Data;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using FirebirdSql.Data.FirebirdClient;
using RalviRio.Core;

internal sealed class FirebirdMailboxCache : IDisposable, IMailboxCache
{
	/// <summary>
	/// Timeout passed to every lock acquisition in this class.
	/// </summary>
	private const int DefaultTimeout = 15000;

	private readonly ServiceContext _serviceInProc;
	private FirebirdDatabase _db;
	private NamedLock _xlock;

	public FirebirdMailboxCache(ServiceContext serviceInProc, string path)
	{
		if (serviceInProc == null)
		{
			throw new ArgumentNullException("serviceInProc");
		}

		_serviceInProc = serviceInProc;

		try
		{
			_db = new FirebirdDatabase(path);

			if (_db.RequireDatabaseVersion("MC2", true, GetType().Assembly, "RalviRio.Storage.MailboxCache", null, UpdateBeforeCommit, UpdateAfterCommit))
			{
				// The schema was upgraded, reopen the file.
				DisposeHelper.DisposeAndNull(ref _db);
				_db = new FirebirdDatabase(path);
			}

			InternalCleanup();
		}
		catch
		{
			// On any failure the half-opened database is disposed before rethrowing; the lock has
			// not been created yet, so nothing else needs releasing.
			DisposeHelper.DisposeAndNull(ref _db);
			throw;
		}

		// Created last, so the upgrade and cleanup above run without it.
		_xlock = new NamedLock("FirebirdMailboxCache", false);
	}

	private void UpdateBeforeCommit(FirebirdDatabase db, DatabaseTransaction tx, object obj, string upgradingVersion)
	{
	}

	private void UpdateAfterCommit(FirebirdDatabase db, string upgradingVersion)
	{
		// Rows written under MC1 are marked unencrypted, so TryReadEntry decompresses them without
		// trying to decrypt.
		if (upgradingVersion == "MC1")
		{
			// New assumption: Everything is now compressed (and might be encrypted).
			using (DatabaseTransaction tx = _db.CreateTransaction(true))
			{
				using (FbCommand cmd = _db.CreateCommand(tx))
				{
					cmd.CommandText = "UPDATE \"ENTRY\" SET \"ENCRYPTED\" = 0";
					cmd.ExecuteNonQuery();
				}
				tx.Commit();
			}
		}
	}

	public void Dispose()
	{
		// The lock is released before the database it guards.
		DisposeHelper.DisposeAndNull(ref _xlock);
		DisposeHelper.DisposeAndNull(ref _db);
	}

	public static void Create(string path)
	{
		Logger.Info("Creating new mailbox cache database in " + path + ".");
		FirebirdDatabase.CreateDatabase(path, GetDatabaseScript(), false);
	}

	private static string GetDatabaseScript()
	{
		using (Stream stream = typeof(UserStore).Assembly.GetManifestResourceStream("RalviRio.Storage.MailboxCache.FirebirdMailboxCache.sql"))
		{
			return new StreamReader(stream, NetworkErrorCodes.Encoding).ReadToEnd();
		}
	}

	private static string ComputeKeyHash(string key)
	{
		if (key == null)
		{
			throw new ArgumentNullException("key");
		}

		// Each byte becomes two lowercase hex characters, so the 20-byte SHA-1 gives a
		// 40-character string.
		SHA1 hashProvider = new SHA1CryptoServiceProvider();
		byte[] hash = hashProvider.ComputeHash(Encoding.UTF8.GetBytes(key));
		StringBuilder hashString = new StringBuilder();
		foreach (byte p in hash)
		{
			hashString.Append(p.ToString("x2"));
		}
		return hashString.ToString();
	}

	/// <summary>
	/// Fetched from key management on each use, not cached here.
	/// </summary>
	private byte[] EncryptionKey { get { return _serviceInProc.KeyManagement.DecryptedEncryptionKey; } }

	public bool TryReadEntry(string key, out MSMemoryStream stream, out DateTime lastWriteTimeUtc)
	{
		if (key == null)
		{
			throw new ArgumentNullException("key");
		}

		Logger.Info("Trying to find an entry in the mailbox cache. Key: $", key);

		stream = null;
		lastWriteTimeUtc = default(DateTime);

		try
		{
			using (_xlock.Acquire(false, DefaultTimeout, false, false, "TryReadEntry"))
			{
				using (DatabaseTransaction tx = _db.CreateTransaction(false))
				{
					using (FbCommand cmd = _db.CreateCommand(tx))
					{
						cmd.CommandText = "SELECT \"KEY\", \"LASTWRITETIMEUTC\", \"DATA\", \"ENCRYPTED\" FROM \"ENTRY\" WHERE \"KEYHASH\" = @KeyHash";
						cmd.Parameters.AddWithValue("@KeyHash", ComputeKeyHash(key));
						using (FbDataReader reader = cmd.ExecuteReader(CommandBehavior.SequentialAccess))
						{
							// The stored full key is compared because two keys could share a hash;
							// a mismatch is treated as not found.
							if (reader.Read() && reader.GetString(0) == key)
							{
								lastWriteTimeUtc = reader.GetDateTime(1);
								Stream streamDb = new ReaderColumnStream(reader, 2);
								try
								{
									if (reader.GetInt16(3) == 1)
									{
										streamDb = CryptoStreams.CreateCryptoStreamRead(streamDb, EncryptionKey, null);
									}

									stream = new MSMemoryStream();
									StreamCompression.CopyToEndDecompress(streamDb, stream);
									// Rewound so the caller reads the entry from its start.
									stream.Seek(0, SeekOrigin.Begin);
								}
								finally
								{
									streamDb.Dispose();
								}
							}
						}
					}
					tx.Commit();
				}
			}
		}
		catch
		{
			// A partly filled stream is disposed and the out value set back to null before the
			// error propagates.
			DisposeHelper.DisposeAndNull(ref stream);
			throw;
		}

		if (stream != null)
		{
			Logger.Info("The entry was found in the mailbox cache. Uncompressed size: $ bytes. Last write time (UTC): $", stream.Length, lastWriteTimeUtc);
			return true;
		}
		else
		{
			Logger.Info("The entry was not found in the mailbox cache.");
			return false;
		}
	}

	private void InternalCleanup()
	{
		Logger.Info("Deleting entries older than 7 days from the mailbox cache...");

		using (DatabaseTransaction tx = _db.CreateTransaction(true))
		{
			using (FbCommand cmd = _db.CreateCommand(tx))
			{
				cmd.CommandText = "DELETE FROM \"ENTRY\" WHERE LASTWRITETIMEUTC < @LastWriteTimeUtc";
				// Cutoff is seven days before now; if now is the 10th at noon, rows written before
				// the 3rd at noon are deleted.
				cmd.Parameters.AddWithValue("@LastWriteTimeUtc", DateTime.UtcNow.AddDays(-7));
				cmd.ExecuteNonQuery();
			}
			tx.Commit();
		}
	}

	public bool ShouldTouch(DateTime lastWriteTimeUtc)
	{
		// True only when the write time is more than 24 hours old; an entry written 25 hours ago
		// returns true, one written 23 hours ago false.
		return lastWriteTimeUtc < DateTime.UtcNow.AddHours(-24);
	}

	public void WriteEntry(string key, MSMemoryStream stream)
	{
		if (key == null)
		{
			throw new ArgumentNullException("key");
		}
		if (stream == null)
		{
			throw new ArgumentNullException("stream");
		}

		Logger.Info("Writing an entry to the mailbox cache. Uncompressed size: $ bytes. Key: $", stream.Length, key);

		// Rewinding means the whole stream is stored, whatever position the caller left it at.
		stream.Seek(0, SeekOrigin.Begin);

		MSMemoryStream streamDb = new MSMemoryStream();
		// Compression and encryption are done before the lock is taken, so the lock covers only
		// the database write.
		using (CryptoWriteStream streamEnc = CryptoStreams.CreateCryptoStreamWrite(streamDb, EncryptionKey, null))
		{
			StreamCompression.CopyToEndCompress(stream, streamEnc);
			// The final block must be flushed before ToArray below, or the end of the ciphertext
			// would be missing.
			streamEnc.FlushFinalBlock();

			using (_xlock.Acquire(false, DefaultTimeout, false, false, "WriteEntry"))
			{
				using (DatabaseTransaction tx = _db.CreateTransaction(true))
				{
					using (FbCommand cmd = _db.CreateCommand(tx))
					{
						// MATCHING on KEYHASH replaces any row with the same hash, even one stored
						// for a different key; new data is always flagged encrypted.
						cmd.CommandText = "UPDATE OR INSERT INTO \"ENTRY\" (\"KEYHASH\", \"KEY\", LASTWRITETIMEUTC, \"DATA\", \"ENCRYPTED\") VALUES (@KeyHash, @Key, @LastWriteTimeUtc, @Data, 1) MATCHING (\"KEYHASH\")";
						cmd.Parameters.AddWithValue("@KeyHash", ComputeKeyHash(key));
						cmd.Parameters.AddWithValue("@Key", key);
						cmd.Parameters.AddWithValue("@LastWriteTimeUtc", DateTime.UtcNow);
						cmd.Parameters.AddWithValue("@Data", streamDb.ToArray());
						cmd.ExecuteNonQuery();
					}
					tx.Commit();
				}
			}
		}
	}

	public bool TouchEntryMayCollide(string key)
	{
		if (key == null)
		{
			throw new ArgumentNullException("key");
		}

		Logger.Info("Touching an entry to the mailbox cache (collisions accepted). Key: $", key);

		bool touched;

		using (_xlock.Acquire(false, DefaultTimeout, false, false, "TouchEntryMayCollide"))
		{
			using (DatabaseTransaction tx = _db.CreateTransaction(true))
			{
				using (FbCommand cmd = _db.CreateCommand(tx))
				{
					// Matched on the hash alone, so a different key with the same hash would also
					// be touched; the result is true when at least one row changed.
					cmd.CommandText = "UPDATE \"ENTRY\" SET LASTWRITETIMEUTC = @LastWriteTimeUtc WHERE \"KEYHASH\" = @KeyHash";
					cmd.Parameters.AddWithValue("@KeyHash", ComputeKeyHash(key));
					cmd.Parameters.AddWithValue("@LastWriteTimeUtc", DateTime.UtcNow);
					touched = cmd.ExecuteNonQuery() != 0;
				}
				tx.Commit();
			}
		}

		return touched;
	}
}
