/*
 * Round-trips two API types through ApiSerializer.Write and Read over one memory stream, rewound
 * between the two calls. The fields read back are compared with those written.
 */
using System.IO;
using RalviRio.Common.Types;
using Xunit;

namespace RalviRio.Tests.Common
{
    /// <summary>A search result page crosses the RPC with its cache ID and total count, not only its messages; a store's settings cross as they are.</summary>
    public class ApiSerializerTests
    {
        [Fact]
        public void SearchResultKeepsItsCacheIdCountAndMessages()
        {
            var page = new SearchResult2 { CacheID = "c1", MessageCount = 42 };
            // With one item written, exactly one must come back with Mid 7, and its HasAttachments
            // flag must read as HasAttachment true.
            page.Add(new SearchResultItem { Gid = 1, Mid = 7, Subject = "Hello", Flags = MessageFlags.HasAttachments });

            var stream = new MemoryStream();
            ApiSerializer.Write(new BinaryWriter(stream), page);
            stream.Position = 0;
            SearchResult2 back = ApiSerializer.Read<SearchResult2>(new BinaryReader(stream));

            Assert.Equal("c1", back.CacheID);
            Assert.Equal(42, back.MessageCount);
            Assert.Equal(7, Assert.Single(back).Mid);
            Assert.True(back[0].HasAttachment);
        }

        [Fact]
        public void PostgreSqlStoreSettingsCrossWithoutADatabasePath()
        {
            // The PostgreSQL store is given by server and database name only; no database path is
            // set before writing.
            var properties = new FileGroupProperties { Type = FileGroupProperties.TypePostgreSQL, ServerName = "db1", DatabaseName = "rrdb" };

            var stream = new MemoryStream();
            ApiSerializer.Write(new BinaryWriter(stream), properties);
            stream.Position = 0;
            FileGroupProperties back = ApiSerializer.Read<FileGroupProperties>(new BinaryReader(stream));

            Assert.Equal("db1", back.ServerName);
            Assert.Equal("rrdb", back.DatabaseName);
        }
    }
}
