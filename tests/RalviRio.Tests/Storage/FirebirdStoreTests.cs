/*
 * Tests create a throwaway Firebird database on the local server from a schema script embedded in
 * the assembly of ContainerFile, then insert and read a mailbox cache entry. The test checks that
 * a BlobFieldStream reads a 300000-byte blob exactly to its end and that the other columns of the
 * row come back as they were written.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using FirebirdSql.Data.FirebirdClient;
using FirebirdSql.Data.Isql;
using Xunit;

namespace RalviRio.Tests.Storage
{
    /// <summary>The stores' Firebird databases on this machine's Firebird server (.ci/services/firebird.sh; the embedded engine hangs inside Mono).</summary>
    [Collection("EmbeddedFirebird")]
    public class FirebirdStoreTests
    {
        static string Schema(string resourceName)
        {
            using (var stream = typeof(ContainerFile).Assembly.GetManifestResourceStream(resourceName))
            {
                return new StreamReader(stream).ReadToEnd();
            }
        }

        static string CreateDatabase(string resourceName)
        {
            // Use has an empty body, but calling it runs EmbeddedFirebird's static constructor,
            // which sets FIREBIRD_LOCK before the first connection is made.
            EmbeddedFirebird.Use();
            // Each call creates a new database under a random name in the temp directory.
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".fdb");
            // With pooling off, disposing a connection closes it instead of keeping it open in a
            // pool.
            var cs = new FbConnectionStringBuilder
            {
                ServerType = FbServerType.Default, DataSource = "localhost", Charset = "UTF8", Database = path,
                UserID = "SYSDBA", Password = "masterkey", Pooling = false,
            }.ToString();
            // Creates the database with a page size of 4096 and forced writes, and without
            // overwriting an existing file.
            FbConnection.CreateDatabase(cs, 4096, true, false);
            var script = new FbScript(Schema(resourceName));
            script.Parse();
            using (var connection = new FbConnection(cs))
            {
                connection.Open();
                var batch = new FbBatchExecution(connection);
                batch.AppendSqlStatements(script);
                // The schema script is split into statements by FbScript.Parse and run in order
                // with automatic commit.
                batch.Execute(true);
            }
            return cs;
        }

        [Fact]
        public void MailboxCacheEntryIsReadThroughTheBlobStreamToItsEnd()
        {
            string cs = CreateDatabase("RalviRio.Storage.MailboxCache.FirebirdMailboxCache.sql");
            // The byte values repeat with a period of 251, and 65536 = 251 × 261 + 25, so a
            // 65536-byte chunk copied to the wrong offset would change the data and fail the
            // comparison.
            byte[] data = Enumerable.Range(0, 300000).Select(i => (byte)(i % 251)).ToArray();
            using (var connection = new FbConnection(cs))
            {
                connection.Open();
                using (var insert = new FbCommand("INSERT INTO \"ENTRY\" (\"KEYHASH\", \"KEY\", LASTWRITETIMEUTC, \"DATA\", \"ENCRYPTED\") VALUES (@KeyHash, @Key, @Time, @Data, 1)", connection))
                {
                    insert.Parameters.AddWithValue("@KeyHash", new string('a', 40));
                    insert.Parameters.AddWithValue("@Key", "mailbox|folder");
                    insert.Parameters.AddWithValue("@Time", DateTime.UtcNow);
                    insert.Parameters.AddWithValue("@Data", data);
                    insert.ExecuteNonQuery();
                }
                using (var select = new FbCommand("SELECT \"KEY\", \"DATA\", \"ENCRYPTED\" FROM \"ENTRY\"", connection))
                using (var reader = select.ExecuteReader(CommandBehavior.SequentialAccess))
                {
                    Assert.True(reader.Read());
                    Assert.Equal("mailbox|folder", reader.GetString(0));
                    var copy = new MemoryStream();
                    using (var stream = new BlobFieldStream(reader, 1))
                    {
                        // Length reports the whole blob before any reading, and a read after the
                        // copy returns 0 at the end of the blob.
                        Assert.Equal(data.Length, stream.Length);
                        stream.CopyTo(copy, 65536);
                        Assert.Equal(0, stream.Read(new byte[10], 0, 10));
                    }
                    Assert.Equal(data, copy.ToArray());
                    // The ENCRYPTED value inserted as 1 reads back as a 16-bit integer.
                    Assert.Equal(1, reader.GetInt16(2));
                }
            }
        }
    }
}
