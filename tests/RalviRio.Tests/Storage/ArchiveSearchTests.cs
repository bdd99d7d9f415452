using System;
using System.IO;
using System.Text;
using RalviRio.Common.Types;
using Xunit;

namespace RalviRio.Tests.Storage
{
    /// <summary>
    /// A message archived into a fresh store (ArchiveFileGroupManager over a new data directory with its automatically
    /// created Firebird archive store) goes into the store's search index (LuceneSearchIndex), and the store's search
    /// finds it by its text.
    /// </summary>
    [Collection("EmbeddedFirebird")]
    public class ArchiveSearchTests
    {
        private const string Message =
            "From: Alice Example <alice@example.com>\r\n" +
            "To: bob@example.com\r\n" +
            "Subject: Invoice March\r\n" +
            "Date: Tue, 05 Mar 2024 10:00:00 +0000\r\n" +
            "Message-ID: <invoice-march@example.com>\r\n" +
            "\r\n" +
            "Please pay soon.\r\n";

        static MessageSearchCriteria Text(string query)
        {
            return new MessageSearchCriteria
            {
                Query = query, QuerySubject = true, QueryFromToCcBcc = true, QueryMessageBody = true, QueryAttachments = true,
                QueryAttachmentContents = true,
            };
        }

        [Fact]
        public void AnArchivedMessageIsFoundThroughTheSearchIndexOfItsStore()
        {
            EmbeddedFirebird.Use();
            FirebirdEmbeddedDatabase.Initialize();
            FirebirdFileGroupRegistration.Initialize();
            string directory = Path.Combine(Path.GetTempPath(), "RalviRioSearch-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(directory);
            ArchiveFileGroupManager.Create(directory, ProductType.Server, null, "recovery passphrase");

            using (var store = ArchiveFileGroupManager.Open(directory, ProductType.Server, null, () => null, () => { }, null,
                "recovery passphrase", false, true))
            {
                var job = new ArchiveJob { Folder = "alice@example.com", DateUtc = new DateTime(2024, 3, 5, 10, 0, 0) };
                store.MessageArchive(null, new MemoryStream(Encoding.ASCII.GetBytes(Message)), new[] { job }, null);

                var hits = new SearchResult2();
                store.MessageSearch(Text("invoice"), hits, false, true);
                Assert.Single(hits);
                Assert.Equal(job.__Mid, hits[0].Mid);
                Assert.Equal("Invoice March", hits[0].Subject);

                var none = new SearchResult2();
                store.MessageSearch(Text("reminder"), none, false, true);
                Assert.Empty(none);
            }
            try { Directory.Delete(directory, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }
    }
}
