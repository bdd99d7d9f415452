/*
 * Tests archive one message into a FreshStore and look it up with the store's MessageSearch, which
 * fills a SearchResult2 with its hits. Text turns a search string into criteria that cover the
 * subject, addresses, body, attachment names and attachment contents. The cases are a plain
 * message found by a word of its subject (with no hit for an absent word), a word inside an HTML
 * body, and a PDF attachment found both by its own text and by a file embedded in it, after store
 * properties switch on attachment indexing.
 */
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
        /// <summary>
        /// The one blank line separates headers from body; the other tests add headers by replacing
        /// that "\r\n\r\n".
        /// </summary>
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
            using (var fresh = new FreshStore("RalviRioSearch"))
            {
                var job = new ArchiveJob { Folder = "alice@example.com", DateUtc = new DateTime(2024, 3, 5, 10, 0, 0) };
                fresh.Store.MessageArchive(null, new MemoryStream(Encoding.ASCII.GetBytes(Message)), new[] { job }, null);

                var hits = new SearchResult2();
                fresh.Store.MessageSearch(Text("invoice"), hits, false, true);
                Assert.Single(hits);
                // MessageArchive writes the Mid it assigned back into the job it was given, and
                // the hit must carry that same Mid.
                Assert.Equal(job.__Mid, hits[0].Mid);
                Assert.Equal("Invoice March", hits[0].Subject);

                var none = new SearchResult2();
                // A word that appears nowhere in the message must give an empty result, not a
                // loose match.
                fresh.Store.MessageSearch(Text("reminder"), none, false, true);
                Assert.Empty(none);
            }
        }

        [Fact]
        public void AWordOfAnHtmlBodyIsFound()
        {
            using (var fresh = new FreshStore("RalviRioSearch"))
            {
                // The first Replace turns the body into HTML, and the second wraps "soon" in tags,
                // so the match must come from the text with its markup removed.
                string html = Message.Replace("\r\n\r\n", "\r\nContent-Type: text/html; charset=utf-8\r\n\r\n")
                    .Replace("Please pay soon.", "<p>Please pay <b>soon</b>.</p>");
                fresh.Store.MessageArchive(null, new MemoryStream(Encoding.ASCII.GetBytes(html)), new[] { new ArchiveJob { Folder = "alice@example.com" } }, null);

                var hits = new SearchResult2();
                // Only the body is searched here, so the hit cannot come from the subject or the
                // headers.
                fresh.Store.MessageSearch(new MessageSearchCriteria { Query = "soon", QueryMessageBody = true }, hits, false, true);
                Assert.Single(hits);
            }
        }

        [Fact]
        public void APdfAttachmentIsFoundByAWordOfItsTextAndOfItsEmbeddedFile()
        {
            using (var fresh = new FreshStore("RalviRioSearch"))
            {
                // Both properties are set before MessageArchive, since the message is indexed when
                // it is archived.
                fresh.Store.Properties["system.archiving.indexAttachments"] = "pdf txt";
                fresh.Store.Properties["system.archiving.indexPDFAttachments"] = StoreProperties.TrueValue;
                // The PDF carries the text "Walrus tusks" and an embedded file, notes.txt,
                // containing "narwhal horn".
                string pdf = Convert.ToBase64String(RalviRio.Tests.Extractor.ExtractorTests.PdfWithAttachments("Walrus tusks", ("notes.txt", "narwhal horn")));
                string mime = Message.Replace("\r\n\r\n", "\r\nContent-Type: multipart/mixed; boundary=b\r\n\r\n") +
                    "--b\r\nContent-Type: application/pdf\r\nContent-Disposition: attachment; filename=a.pdf\r\nContent-Transfer-Encoding: base64\r\n\r\n" +
                    pdf + "\r\n--b--\r\n";
                var job = new ArchiveJob { Folder = "alice@example.com", DateUtc = new DateTime(2024, 3, 5, 10, 0, 0) };
                fresh.Store.MessageArchive(null, new MemoryStream(Encoding.ASCII.GetBytes(mime)), new[] { job }, null);

                // "walrus" is found in the PDF's own text and "narwhal" only in its embedded file;
                // each search must give exactly one hit, although the queries are lowercase.
                foreach (string word in new[] { "walrus", "narwhal" })
                {
                    var hits = new SearchResult2();
                    fresh.Store.MessageSearch(Text(word), hits, false, true);
                    Assert.Single(hits);
                }
            }
        }
    }
}
