/*
 * Stores content entries as PostgreSQL large objects, with one Content row per entry that records
 * the large-object id, the flags for compression and encryption, and the original length. Callers
 * address an entry by a container and entry pair, which GetContentID packs into a single ContentId
 * and GetContainerAndEntry unpacks again. Writes pass the data through optional gzip and then
 * optional encryption into memory before copying it into a new large object. Reads reverse those
 * layers according to the row's flags while the transaction is still open. Setting EncryptionKey
 * decides whether later writes are encrypted.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Data;
using Npgsql;
using RalviRio.Core;

internal sealed class ContentStore : IContainerStore, IDisposable
{
    private readonly PostgresDatabase _db;
    /// <summary>
    /// Null means new entries are written unencrypted; it is set only through EncryptionKey.
    /// </summary>
    private byte[] _masterKey;
    private const int BufferSize = 4096;
    /// <summary>
    /// The low 10 bits of a ContentId hold the entry, so each container has entries 0..1023.
    /// </summary>
    private static readonly int entryBitCount = 10;
    /// <summary>
    /// 2^10 - 1 = 1023, the largest allowed entry number.
    /// </summary>
    private static readonly uint entryBitMask = (uint)(Math.Pow(2, entryBitCount) - 1);

    public ContentStore(PostgresDatabase db) {
        _db = db;
    }

    /// <summary>
    /// Looks up the entry and copies its decoded bytes (decrypted and decompressed) into toStream,
    /// using the private ReadEntry.
    /// </summary>
    public void ReadEntry(Int64 container, int entry, Stream toStream)
    {
        Int64 contentId = GetContentID(container, entry);
        ReadEntry(contentId, delegate(Stream fromStream) { StreamHelper.CopyToEnd(fromStream, toStream); });
    }

    /// <summary>
    /// Returns the length stored at write time, so the size is known without reading or decoding
    /// the large object.
    /// </summary>
    public Int64 ReadEntryLength(Int64 container, int entry)
    {
        Int64 contentId = GetContentID(container, entry);
        Int64 originalLengthDB = 0;
        using (DatabaseTransaction txh = _db.CreateTransaction())
        {
            using (NpgsqlCommand comm = _db.CreateCommand(txh))
            {
                comm.CommandText = "SELECT OriginalLength FROM Content WHERE ContentId = @ContentId";
                comm.Parameters.AddWithValue("@ContentId", contentId);
                originalLengthDB = (Int64)comm.ExecuteScalar();
            }
            txh.Commit();
        }
        return originalLengthDB;
    }

    /// <summary>
    /// The hash is taken from the decoded stream inside the callback, because that stream is only
    /// usable while ReadEntry holds its transaction open.
    /// </summary>
    public string ComputeEntryHash(Int64 container, int entry)
    {
        Int64 contentId = GetContentID(container, entry);
        string hash = null;
        ReadEntry(contentId, delegate(Stream stream)
        {
            hash = StreamHelper.ComputeHashNoSeek(stream);
        });
        return hash;
    }

    // writes all data to oid without compressing it and without reset of the position
    //  returns the Id of the Lo just generated
    private static UInt32 CopyDataIntoOid(Stream fromStream, NpgsqlLargeObjectManager lbm)
    {
        // Create large object
        UInt32 oid = lbm.Create(0);
        // Note that fromStream is supposed to be set to position 0 beforehand 
        using (NpgsqlLargeObjectStream los = lbm.OpenReadWrite(oid))
        {
            // processed counts the copied bytes but is not read afterwards.
            Int64 processed = 0;
            byte[] buffer = new byte[BufferSize];
            // Copies in BufferSize (4096) chunks until Read returns 0.
            int bufferBytes = fromStream.Read(buffer, 0, BufferSize);
            while (bufferBytes > 0)
            {
                los.Write(buffer, 0, bufferBytes);
                processed += bufferBytes;

                bufferBytes = fromStream.Read(buffer, 0, BufferSize);
            }

            los.Close();
        }
        return oid;
    }

    public void WriteEntry(Stream fromStream, bool compress, out Int64 container, out int entry)
    {
        // The length is taken before compression or encryption; ReadEntryLength returns this
        // value.
        Int64 originalLength = fromStream.Length;
        bool encrypt = (_masterKey != null);
        PostgreSqlTransactionHandle txh = (PostgreSqlTransactionHandle)_db.CreateTransaction();
        try {
            UInt32 oid = 0;
            Int64 contentId;

            // write output stream to compressed memory stream!
            using (MSMemoryStream ms = new MSMemoryStream())
            {
                // Layers are stacked inward: gzip (if any) writes into the cipher (if any), which
                // writes into ms, so data is compressed before it is encrypted.
                Stream encryptOrCompressStream = ms;
                if (encrypt)
                {
                    encryptOrCompressStream = CryptoStreamFactory.CreateCryptoStreamWrite(encryptOrCompressStream, _masterKey, null);
                }
                if (compress)
                {
                    encryptOrCompressStream = new GZipStream(encryptOrCompressStream, CompressionMode.Compress, false); // Compression level auto selection is used
                }

                // fromStream must be seekable; it is rewound so that the whole input is stored
                // whatever its position was.
                fromStream.Seek(0, SeekOrigin.Begin);
                StreamHelper.CopyToEnd(fromStream, encryptOrCompressStream);
                // Disposing the chain writes the final gzip and cipher blocks into ms;
                // IgnoreDispose is raised only for that call because ms is rewound and read
                // afterwards.
                ms.IgnoreDispose = true;
                encryptOrCompressStream.Dispose();
                ms.IgnoreDispose = false;

                // The new ContentId comes from the database and is split into the container and
                // entry values returned to the caller, e.g. 2053 gives container 3, entry 5.
                contentId = _db.CreateID(txh, "Content", "contentId");
                GetContainerAndEntry(contentId, out container, out entry);

                ms.Position = 0;
                oid = CopyDataIntoOid(ms, new NpgsqlLargeObjectManager(txh.Connection));
            }

            using (NpgsqlCommand comm = _db.CreateCommand(txh))
            {
                comm.CommandText = @"INSERT INTO Content(ContentId, Content, Compressed, ""encrypted"", OriginalLength, ContentContainer, ContentEntry)
                            VALUES (@ContentId, @Content, @Compressed, @Encrypted, @OriginalLength, @ContentContainer, @ContentEntry)";
                comm.Parameters.AddWithValue("@ContentId", contentId);
                // The large-object id is stored as a signed int, and ReadEntry casts it back to
                // UInt32.
                comm.Parameters.AddWithValue("@Content", (int)oid);
                comm.Parameters.AddWithValue("@Compressed", compress);
                comm.Parameters.AddWithValue("@Encrypted", encrypt);
                comm.Parameters.AddWithValue("@OriginalLength", originalLength);
                comm.Parameters.AddWithValue("@ContentContainer", container);
                comm.Parameters.AddWithValue("@ContentEntry", entry);
                comm.ExecuteNonQuery();
            }

            // The large object and the Content row are committed together; if anything throws
            // first, the transaction is disposed without a commit.
            txh.Commit();
        } finally {
            if (txh != null){
                txh.Dispose();
            }
        }
    }

    #region Compacting
    // implement function to compact a container / group of containers
    public void Compact(long container, BitArray entries)
    {
        // The container and entries arguments are not used in the queries, which look at the whole
        // Content table.
        using (PostgreSqlTransactionHandle txh = (PostgreSqlTransactionHandle)_db.CreateTransaction())
        {
            using (NpgsqlCommand comm = _db.CreateCommand(txh))
            {
                // Allows up to 600 seconds, since the queries scan Content against MimeEntity.
                comm.CommandTimeout = 600;

                // Finds large objects whose Content row is referenced by no MimeEntity, neither as
                // body content nor as header.
                comm.CommandText =
@" SELECT Content
     FROM Content 
    WHERE NOT EXISTS (SELECT * FROM MimeEntity WHERE MimeEntity.ContentContainer = Content.ContentContainer AND MimeEntity.ContentEntry = Content.ContentEntry)                                   
INTERSECT  
   SELECT Content
     FROM Content
    WHERE NOT EXISTS (SELECT * FROM MimeEntity WHERE MimeEntity.HeaderContainer = Content.ContentContainer AND MimeEntity.HeaderEntry = Content.ContentEntry)";
                List<UInt32> oidsToBeDeleted = new List<uint>();
                using (NpgsqlDataReader reader = comm.ExecuteReader(CommandBehavior.Default))
                {
                    while (reader.Read())
                    {
                        oidsToBeDeleted.Add((UInt32)reader.GetInt32(0));
                    }
                }

                if (oidsToBeDeleted.Count > 0)
                {
                    NpgsqlLargeObjectManager manager = new NpgsqlLargeObjectManager(txh.Connection);
                    foreach (UInt32 uid in oidsToBeDeleted)
                    {
                        // Each large object is unlinked first, and its Content row is deleted by
                        // the statement below in the same transaction, so a failure before the
                        // commit leaves both in place.
                        manager.Unlink(uid);
                        ProgressReporter.SafeToCancel();
                    }

                    // The same unreferenced condition as the SELECT above, this time yielding
                    // ContentIds so that the rows can be removed.
                    comm.CommandText =
@" DELETE FROM Content WHERE ContentId IN
  (SELECT ContentId
     FROM Content 
    WHERE NOT EXISTS (SELECT * FROM MimeEntity WHERE MimeEntity.ContentContainer = Content.ContentContainer AND MimeEntity.ContentEntry = Content.ContentEntry)                                   
INTERSECT  
   SELECT ContentId
     FROM Content
    WHERE NOT EXISTS (SELECT * FROM MimeEntity WHERE MimeEntity.HeaderContainer = Content.ContentContainer AND MimeEntity.HeaderEntry = Content.ContentEntry))";
                    comm.ExecuteNonQuery();
                }
            }

            txh.Commit();
        }
    }
    #endregion

    #region Encryption support
    public string EncryptionKey
    {
        set
        {
            // The value is Base64; only the first 32 decoded bytes become the master key. Null
            // turns off encryption for later writes.
            if (value != null)
            {
                byte[] masterKey = new byte[32];
                Buffer.BlockCopy(Convert.FromBase64String(value), 0, masterKey, 0, 32);
                _masterKey = masterKey;
            }
            else
            {
                _masterKey = null;
            }
        }
    }

    #endregion

    public void Dispose()
    {
    }

    #region Private Helpers
    /// <summary>
    /// Packs container and entry as ((container - 1) &lt;&lt; 10) | entry; e.g. container 3, entry
    /// 5 gives (2 &lt;&lt; 10) | 5 = 2053. Container 1 covers ContentIds 0..1023.
    /// </summary>
    private Int64 GetContentID(Int64 container, int entry)
    {
        // Rejects an entry outside 0..1023 and a container below 1, so each valid pair maps to
        // exactly one ContentId.
        if (entry > entryBitMask || entry < 0 || container < 1)
        {
            throw new ArgumentOutOfRangeException("container, entry", "container:" + container.ToString() + ", entry:" + entry.ToString());
        }
        return ((container - 1) << entryBitCount) | (entry & entryBitMask);
    }

    private void GetContainerAndEntry(Int64 contentId, out Int64 container, out int entry)
    {
        if (contentId < 0)
        {
            throw new ArgumentOutOfRangeException("contentId", "contentId:" + contentId.ToString());
        }
        // The inverse of GetContentID: 2053 >> 10 = 2, plus 1 gives container 3, and 2053 & 1023
        // gives entry 5.
        container = (contentId >> entryBitCount) + 1;
        entry = (int)(contentId & ((uint)Math.Pow(2, entryBitCount) - 1));
    }

    /// <summary>
    /// Opens the decoded content of a Content row and passes it to processStream; the stream is
    /// only valid during that callback.
    /// </summary>
    private void ReadEntry(Int64 contentId, Action<Stream> processStream)
    {
        bool compress;
        bool encrypted;
        UInt32 oid;
        PostgreSqlTransactionHandle txh = (PostgreSqlTransactionHandle)_db.CreateTransaction();
        try {
            using (NpgsqlCommand comm = _db.CreateCommand(txh))
            {
                comm.CommandText = "SELECT Content, Compressed, encrypted FROM Content WHERE ContentId = @ContentId";
                comm.Parameters.AddWithValue("@ContentId", contentId);
                // With this construct, this can only return a single row ever
                using (NpgsqlDataReader reader = comm.ExecuteReader(CommandBehavior.Default))
                {
                    if (reader.HasRows)
                    {
                        reader.Read();
                        oid = (UInt32) reader.GetInt32(0);
                        compress = reader.GetBoolean(1);
                        encrypted = reader.GetBoolean(2);
                    }
                    else
                    {
                        // A ContentId with no Content row is reported as out of range.
                        throw new ArgumentOutOfRangeException("contentId");
                    }
                }
            }

            NpgsqlLargeObjectManager manager = new NpgsqlLargeObjectManager(txh.Connection);
            // The large object is read through the same connection, inside the open transaction,
            // as PostgreSQL large-object access requires.
            Stream stream = manager.OpenRead(oid);
            try
            {
                stream = new BufferedStream(stream, BufferSize);
                // The layers are removed in the reverse order of WriteEntry: decrypt the stored
                // bytes first, then decompress. The row's flags decide this, not the current key
                // setting.
                if (encrypted)
                {
                    stream = CryptoStreamFactory.CreateCryptoStreamRead(stream, _masterKey, null);
                }
                if (compress)
                {
                    stream = new GZipStream(stream, CompressionMode.Decompress);
                }

                processStream(stream);
            }
            finally
            {
                // The stream is disposed before the commit, including when processStream throws.
                DisposeHelper.DisposeAndNull(ref stream);
            }
            txh.Commit();
        } finally {
            if (txh != null){
                txh.Dispose();
            }
        }
    }
    #endregion

    public Int64 GetFileSize()
    {
        return 0;
    }

    // The content lives in the Content table, not in container files: there are none to list.
    public Dictionary<long, string> GetAllContainers()
    {
        return new Dictionary<long, string>();
    }
}
