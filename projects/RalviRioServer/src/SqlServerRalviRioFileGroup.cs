/*
 * Stores archive content in a SQL Server CONTENT table, one row per entry, while
 * SqlServerFileGroupProvider hands out SqlServerFileGroup instances and probes the server.
 * SqlServerContentStore writes an entry by inserting a row for its flags and original length, then
 * streaming bytes through optional gzip and encryption into SqlServerContentWriteStream, which
 * fills the row's CONTENT column chunk by chunk; reads reverse that chain over
 * SqlDataReaderStream. Row ids map to the (container, entry) pairs callers use, with 1024 entries
 * per container, and Compact deletes rows that no MimeEntity pair references.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.IO.Compression;

internal sealed class SqlServerFileGroupProvider : IArchiveStorage
{
	public void Create(IInstanceInfo host, FileGroupProperties properties)
	{
		SqlServerFileGroup.InnerCreate(properties);
	}

	public void Recover(IInstanceInfo host, FileGroupProperties properties, string encryptionKey, RecoveryProperties recoveryProperties, bool recoverDeletedMessages, out List<string> filesWithError, out List<long> mailsWithError, out long recoveredMailsCount, out List<string> archivesWithoutIndex)
	{
		throw new Exception("RecoverStore is not supported for external archive stores.");
	}

	public FileGroup2 Get(IInstanceInfo host, int fileGroupID, string name, bool isCurrent, bool isReadOnly, FileGroupProperties properties)
	{
		return new SqlServerFileGroup(host, fileGroupID, name, isCurrent, isReadOnly, properties);
	}

	public void CheckConnectivity(FileGroupProperties properties)
	{
		// A connection that opens and disposes without error counts as reachable.
		using (var db = new SqlServerFileGroupDatabase(properties))
		using (db.GetOpenConnection())
		{
		}
	}

	public string[] ListOfKnownDatabases(FileGroupProperties properties)
	{
		properties.DatabaseName = "PlaceHolder";
		return SqlServerFileGroupDatabase.GetDatabaseNames(properties);
	}
}

/// <summary>
/// Read-only, forward-only view of one binary column of the current row; it suits a reader opened
/// with SequentialAccess, since each read continues at _position and seeking is refused.
/// </summary>
class SqlDataReaderStream : Stream
{
	private SqlDataReader _reader;
	private int _fieldIndex;
	private long _length;
	private long _position;

	public SqlDataReaderStream(SqlDataReader reader, int fieldIndex)
	{
		_reader = reader;
		_fieldIndex = fieldIndex;
		// GetBytes with a null buffer returns the field's total byte length instead of copying,
		// which fixes the end-of-stream point.
		_length = reader.GetBytes(_fieldIndex, 0, null, 0, 0);
		_position = 0;
	}

	public override int Read(byte[] buffer, int offset, int count)
	{
		// Terminate on EOF
		if (_position == _length)
		{
			return 0;
		}
		if (count == 0)
		{
			return 0;
		}

		// Clamps the request to the bytes left, e.g. 100 bytes left and count 8040 reads 100.
		if (count > _length - _position)
		{
			count = (int)(_length - _position);
		}

		var readBytes = (int)_reader.GetBytes(_fieldIndex, _position, buffer, offset, count);

		// Wrote block, advance Position
		_position += readBytes;
		return readBytes;
	}

	public override bool CanRead { get { return true; } }

	public override bool CanSeek { get { return false; } }

	public override bool CanWrite { get { return false; } }

	public override void Flush()
	{
	}

	public override long Length
	{
		get { return _length; }
	}

	public override long Position
	{
		get
		{
			return _position;
		}
		set
		{
			throw new NotSupportedException();
		}
	}

	public override long Seek(long offset, SeekOrigin origin)
	{
		throw new NotSupportedException();
	}

	public override void SetLength(long value)
	{
		throw new NotSupportedException();
	}

	public override void Write(byte[] buffer, int offset, int count)
	{
		throw new NotSupportedException();
	}
}

/// <summary>
/// Write-only stream that fills the CONTENT column of one existing row inside the caller's
/// SqlTransactionScope.
/// </summary>
internal sealed class SqlServerContentWriteStream : Stream
{
	private SqlCommand _commandFirstBytes;
	private SqlCommand _commandAppendBytes;
	private SqlParameter paramData;
	private SqlParameter paramLength;
	private long _contentId;
	private bool _contentInitialized;

	public SqlServerContentWriteStream(DatabaseTransaction tx, long contentId)
	{
		var scope = tx as SqlTransactionScope;
		if (scope == null)
		{
			throw new Exception("Wrong TransaktionHandle Type is '" + tx.GetType().Name + "' but should be '" + typeof(SqlTransactionScope).Name + "'");
		}
		_contentId = contentId;

		_commandFirstBytes = scope.CreateCommand();
		_commandFirstBytes.CommandText = "UPDATE CONTENT SET CONTENT.CONTENT = @data WHERE CONTENTID = @ContentId";
		_commandFirstBytes.Parameters.AddWithValue("@ContentId", contentId);

		_commandAppendBytes = scope.CreateCommand();
		// .WRITE with a NULL offset appends @data to the end of the current value; it cannot act
		// on a NULL column, which is why the first chunk goes through the plain assignment in
		// _commandFirstBytes.
		_commandAppendBytes.CommandText = "UPDATE CONTENT SET CONTENT.WRITE(@data, NULL, @length) WHERE CONTENTID = @ContentId";
		_commandAppendBytes.Parameters.AddWithValue("@ContentId", contentId);
		paramData = _commandAppendBytes.Parameters.Add("@data", SqlDbType.VarBinary, -1);
		paramLength = _commandAppendBytes.Parameters.Add("@length", SqlDbType.BigInt);
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing)
		{
			// Disposal flushes so a row that never got a Write still receives an empty value
			// rather than staying NULL.
			Flush();
		}
		base.Dispose(disposing);
	}

	public override bool CanRead { get { return false; } }

	public override bool CanSeek { get { return false; } }

	public override bool CanWrite { get { return true; } }

	public override long Length
	{
		get { throw new NotSupportedException(); }
	}

	public override long Position
	{
		get
		{
			throw new NotSupportedException();
		}
		set
		{
			throw new NotSupportedException();
		}
	}

	public override int Read(byte[] buffer, int offset, int count)
	{
		throw new NotSupportedException();
	}

	public override long Seek(long offset, SeekOrigin origin)
	{
		throw new NotSupportedException();
	}

	public override void SetLength(long value)
	{
		throw new NotSupportedException();
	}

	public override void Flush()
	{
		// Acts only before the first chunk has been written; after that Flush does nothing, since
		// each Write has already reached the database.
		if (!_contentInitialized)
		{
			_commandFirstBytes.Parameters.AddWithValue("@data", new byte[0]);
			_commandFirstBytes.ExecuteNonQuery();
			_contentInitialized = true;
		}
	}

	public override void Write(byte[] buffer, int index, int count)
	{
		if (count == 0)
		{
			return;
		}

		var data = buffer;
		// Parameter values take a whole array, so a partial range is copied out; a full buffer
		// starting at offset 0 is passed as is.
		if (index != 0 || buffer.Length != count)
		{
			data = new byte[count];
			Buffer.BlockCopy(buffer, index, data, 0, count);
		}

		// The first chunk replaces the column value and sets @data only once; the flag then routes
		// every later chunk to the append command.
		if (!_contentInitialized)
		{
			_commandFirstBytes.Parameters.AddWithValue("@data", data);
			_commandFirstBytes.ExecuteNonQuery();
			_contentInitialized = true;
			return;
		}

		paramData.Value = data;
		paramLength.Value = count;
		_commandAppendBytes.ExecuteNonQuery();
	}

	public override void WriteByte(byte value)
	{
		Write(new byte[] { value }, 0, 1);
	}
}

/// <summary>
/// Maps the (container, entry) addressing of IContainerStore onto CONTENT rows; EncryptionKey must
/// be set before writing or reading encrypted rows.
/// </summary>
class SqlServerContentStore : IContainerStore, IDisposable
{
	private SqlServerFileGroupDatabase _db;
	private byte[] _masterKey;

	public SqlServerContentStore(SqlServerFileGroupDatabase db)
	{
		_db = db;
	}

	public void ReadEntry(long container, int entry, Stream toStream)
	{
		// Convert the container and entry to a global blob key.
		var contentId = GetContentID(container, entry);
		ReadEntry(contentId, fromStream => StreamHelper.CopyToEnd(fromStream, toStream));
	}

	public long ReadEntryLength(long container, int entry)
	{
		// Convert the container and entry to a global blob key.
		var contentId = GetContentID(container, entry);

		long length = 0;
		using (var tx = _db.CreateTransaction())
		using (var cmd = _db.CreateCommand(tx))
		{
			cmd.CommandText = "SELECT CONTENT.ORIGINALLENGTH FROM CONTENT WHERE CONTENTID = @ContentId";
			cmd.Parameters.AddWithValue("@ContentId", contentId);
			// Returns ORIGINALLENGTH, the length of the input before compression and encryption,
			// not the stored byte count; a missing row yields null and the cast throws.
			length = (long)cmd.ExecuteScalar();

			tx.Commit();
		}
		return length;


	}

	public string ComputeEntryHash(long container, int entry)
	{
		// Convert the container and entry to a global blob key.
		var contentId = GetContentID(container, entry);
		string hash = null;
		// The hash is taken inside the callback, while the reader and transaction are still open.
		ReadEntry(contentId, stream => { hash = StreamHelper.ComputeHashNoSeek(stream); });
		return hash;
	}

	const int BufferSize = 8040;

	public void WriteEntry(Stream fromStream, bool compress, out long container, out int entry)
	{
		long contentId = 0;
		var uncompressedLength = fromStream.Length;
		var encrypted = _masterKey != null;
		using (var tx = _db.CreateTransaction())
		{
			using (var cmd = _db.CreateCommand(tx))
			{
				// The row is created first, holding the flags and original length, so its id
				// exists for the write stream; @@IDENTITY returns that id through the output
				// parameter.
				cmd.CommandText = @"INSERT INTO CONTENT(COMPRESSED, ENCRYPTED, ORIGINALLENGTH)
                            VALUES (@Compressed, @Encrypted, @OriginalLength);
                            SELECT @ContentId = @@IDENTITY";

				var p = cmd.Parameters.Add("@ContentId", SqlDbType.BigInt);
				p.Direction = ParameterDirection.Output;

				cmd.Parameters.AddWithValue("@Compressed", compress);
				cmd.Parameters.AddWithValue("@Encrypted", encrypted);
				cmd.Parameters.AddWithValue("@OriginalLength", uncompressedLength);
				cmd.ExecuteNonQuery();

				contentId = (long)p.Value;

				// The streams nest so data flows from fromStream through gzip, then encryption,
				// then the buffer into the row: compression runs before encryption, and ReadEntry
				// undoes them in reverse order.
				Stream stream = new BufferedStream(new SqlServerContentWriteStream(tx, contentId), BufferSize);
				try
				{
					if (encrypted)
					{
						stream = CryptoStreamFactory.CreateCryptoStreamWrite(stream, _masterKey, null);
					}

					if (compress)
					{
						stream = new GZipStream(stream, System.IO.Compression.CompressionMode.Compress, false);
					}

					// Rewinds first, so fromStream must be seekable; its Length has already been
					// stored as ORIGINALLENGTH.
					fromStream.Seek(0, SeekOrigin.Begin);
					StreamHelper.CopyToEnd(fromStream, stream);
				}
				finally
				{
					// Disposing before Commit lets the gzip trailer and the final writes happen
					// inside the transaction.
					stream.Dispose();
				}
			}

			tx.Commit();
		}

		// The new row id becomes the pair returned to the caller, e.g. id 2050 gives container 3,
		// entry 2.
		GetContainerAndEntry(contentId, out container, out entry);
	}

	public void Compact(long container, System.Collections.BitArray entries)
	{
		using (var tx = _db.CreateTransaction())
		using (var cmd = _db.CreateCommand(tx))
		{
			cmd.CommandTimeout = 600;
			// Deletes every CONTENT row whose id matches no MimeEntity content or header pair,
			// computing ids with the same (container-1)*1024+entry formula as GetContentID; the
			// timeout is 600 seconds.
			cmd.CommandText = @"DELETE FROM Content 
   WHERE ContentId NOT IN (SELECT DISTINCT(((ContentContainer-1)*1024)+ContentEntry) 
                             FROM MimeEntity
                            WHERE ContentContainer is not null
                           UNION 
                           SELECT DISTINCT(((HeaderContainer-1)*1024)+HeaderEntry) 
                             FROM MimeEntity
                            WHERE HeaderContainer is not null
                          )";
			cmd.ExecuteNonQuery();
			tx.Commit();
		}
	}

	public string EncryptionKey
	{
		set
		{
			if (value != null)
			{
				const int minKeyBits = 256;
				// Only the first 32 bytes of the decoded key are kept; a shorter key makes
				// BlockCopy throw, and null switches encryption off for later writes.
				var keyBytes = Convert.FromBase64String(value);
				var masterKey = new byte[minKeyBits / 8];
				Buffer.BlockCopy(keyBytes, 0, masterKey, 0, masterKey.Length);
				_masterKey = masterKey;
			}
			else
			{
				_masterKey = null;
			}
		}
	}

	public void Dispose()
	{
	}

	#region Content ID calculation

	private long GetContentID(long container, int entry)
	{
		if (entry > entryBitMask || entry < 0 || container < 1)
		{
			throw new ArgumentOutOfRangeException("container, entry",
				string.Format("container:{0}, entry:{1}", container.ToString(CultureInfo.InvariantCulture),
					entry.ToString(CultureInfo.InvariantCulture)));
		}

		// Shifts container-1 above the 10 entry bits, e.g. container 3, entry 2 gives (2 << 10) |
		// 2 = 2050; entries run from 0 to 1023 and containers start at 1.
		return ((container - 1) << entryBitCount) | (entry & entryBitMask);
	}

	private void GetContainerAndEntry(long contentId, out long container, out int entry)
	{
		if (contentId < 0)
		{
			throw new ArgumentOutOfRangeException("contentId", "contentId:" + contentId.ToString(CultureInfo.InvariantCulture));
		}

		// Inverse of GetContentID: 2050 >> 10 is 2, plus 1 gives container 3, and 2050 & 1023
		// gives entry 2.
		container = (contentId >> entryBitCount) + 1;
		entry = (int)(contentId & (int)(Math.Pow(2, entryBitCount) - 1));
	}

	private int entryBitCount = 10;
	private uint entryBitMask = (uint)(Math.Pow(2, 10) - 1);

	#endregion

	private void ReadEntry(long contentId, Action<Stream> stream)
	{
		using (var tx = _db.CreateTransaction())
		{
			using (var cmd = _db.CreateCommand(tx))
			{
				cmd.CommandText = "SELECT COMPRESSED, ENCRYPTED, CONTENT.CONTENT FROM CONTENT WHERE CONTENTID = @ContentId";
				cmd.Parameters.AddWithValue("@ContentId", contentId);

				using (var reader = cmd.ExecuteReader(CommandBehavior.SequentialAccess))
				{
					if (reader.HasRows)
					{
						reader.Read();

						// SequentialAccess requires reading columns in order, so both flags are
						// read before the content stream starts; a missing row raises
						// ArgumentOutOfRangeException below.
						var isCompressed = reader.GetBoolean(0);
						var isEncrypted = reader.GetBoolean(1);

						// Decryption wraps the raw bytes and gzip wraps decryption, mirroring
						// WriteEntry; the callback must consume the stream before it returns,
						// because the whole chain is disposed afterwards.
						using (var contentStream = new SqlDataReaderStream(reader, 2))
						using (var bufferedStream = new BufferedStream(contentStream, BufferSize))
                        using (var readerStream = isCompressed
                            ? (Stream)new GZipStream(isEncrypted ? CryptoStreamFactory.CreateCryptoStreamRead(bufferedStream, _masterKey, null) : bufferedStream, System.IO.Compression.CompressionMode.Decompress, false)
                            : (isEncrypted ? CryptoStreamFactory.CreateCryptoStreamRead(bufferedStream, _masterKey, null) : bufferedStream))
						{
							stream(readerStream);
						}
					}
					else
					{
						throw new ArgumentOutOfRangeException("contentId");
					}
				}
			}

			tx.Commit();
		}
	}

	public long GetFileSize()
	{
		return 0;
	}

	// The content lives in the CONTENT table, not in container files: there are none to list.
	public Dictionary<long, string> GetAllContainers()
	{
		return new Dictionary<long, string>();
	}

}
