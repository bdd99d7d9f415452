/*
 * Tests parse one fixed multipart message with MimeParser, write it into an in-memory Lucene index
 * through MessageIndexInfo and LuceneMessageIndex.MessageWrite, and query it with
 * LuceneMessageIndex.MessageSearch. IndexOne builds a new RAMDirectory on each call, holding the
 * message under the given flags, and Search opens a reader over it. The cases cover the
 * search-text syntax (fields, prefixes, or-lists and exclusions) and how a Bcc address matches
 * depending on the Outgoing flag and the admin switch.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Miscellaneous;
using Lucene.Net.Index;
using Lucene.Net.Search;
using Lucene.Net.Store;
using Lucene.Net.Util;
using RalviRio.Common.Mail;
using RalviRio.Common.Types;
using Xunit;

namespace RalviRio.Tests.Storage
{
    /// <summary>A message goes into the search index through MessageIndexInfo and LuceneMessageIndex, and the
    /// server's search text (SearchHighlighter) finds it through LuceneMessageIndex's query builder.</summary>
    public class LuceneMessageIndexTests
    {
        /// <summary>
        /// Carol appears only in Bcc, the plain part holds the body text, and the HTML attachment
        /// has a style block and an entity whose handling the tests check.
        /// </summary>
        private const string Message =
            "From: Alice Example <alice@example.com>\r\n" +
            "To: bob@example.com\r\n" +
            "Bcc: Carol <carol@example.com>\r\n" +
            "Subject: Invoice March\r\n" +
            "MIME-Version: 1.0\r\n" +
            "Content-Type: multipart/mixed; boundary=\"b1\"\r\n" +
            "\r\n" +
            "--b1\r\n" +
            "Content-Type: text/plain; charset=utf-8\r\n" +
            "\r\n" +
            "Please pay soon.\r\n" +
            "--b1\r\n" +
            "Content-Type: text/html; name=\"notes.html\"\r\n" +
            "Content-Disposition: attachment; filename=\"notes.html\"\r\n" +
            "\r\n" +
            "<html><style>p { color: red }</style><p>Budget &amp; plan</p></html>\r\n" +
            "--b1--\r\n";

        // the analyzer SearchIndexBase gives its index writers
        static Analyzer CreateAnalyzer()
        {
            // The attachments, filename, date, archivedate and size fields get their own
            // analyzers; every other field falls back to SearchAnalyzer.
            var fieldAnalyzers = new Dictionary<string, Analyzer>();
            fieldAnalyzers.Add("attachments", new AttachmentNameAnalyzer());
            fieldAnalyzers.Add("filename", new AttachmentNameAnalyzer());
            fieldAnalyzers.Add("date", new IndexDateFormat.DateAnalyzer());
            fieldAnalyzers.Add("archivedate", new IndexDateFormat.DateAnalyzer());
            fieldAnalyzers.Add("size", new SizeQuery.SizeAnalyzer());
            return new PerFieldAnalyzerWrapper(new SearchAnalyzer(), fieldAnalyzers);
        }

        static Lucene.Net.Store.Directory IndexOne(MessageFlags flags)
        {
            var dir = new RAMDirectory();
            EmailValidator entity = new MimeParser().Parse(new MemoryStream(Encoding.ASCII.GetBytes(Message)), false);
            // Gid 1 and Mid 42 match the ids given to MailMessageOnMimeEntity below, so the index
            // entry and the hit refer to one message.
            var archiveInfo = new MessageArchiveInfo
            {
                Gid = 1, Mid = 42, DateUtc = new DateTime(2024, 3, 5, 10, 0, 0), ArcDateUtc = new DateTime(2024, 3, 6),
                Size = Message.Length, Flags = (int)flags,
            };
            using (var writer = new IndexWriter(dir, new IndexWriterConfig(LuceneVersion.LUCENE_48, CreateAnalyzer())))
            using (var info = MessageIndexInfo.Create(new MailMessageOnMimeEntity(1, 42, entity), new[] { "html" }, false))
            {
                new LuceneMessageIndex().MessageWrite(writer, info, archiveInfo);
                // The document is committed before the directory is returned, so
                // DirectoryReader.Open in Search sees it.
                writer.Commit();
            }
            return dir;
        }

        static SearchResult2 Search(Lucene.Net.Store.Directory dir, MessageSearchCriteria criteria, bool isAdmin = false)
        {
            var result = new SearchResult2();
            using (var reader = DirectoryReader.Open(dir))
            {
                new LuceneMessageIndex().MessageSearch(new IndexSearcher(reader), criteria, result, false, false, isAdmin, 1, null);
            }
            return result;
        }

        static MessageSearchCriteria Text(string query)
        {
            return new MessageSearchCriteria
            {
                Query = query, QuerySubject = true, QueryFromToCcBcc = true, QueryMessageBody = true, QueryAttachments = true,
                QueryAttachmentContents = true,
            };
        }

        [Fact]
        public void AnIndexedMessageIsFoundByItsSearchText()
        {
            var dir = IndexOne(MessageFlags.HasAttachments);

            SearchResult2 hits = Search(dir, Text("invoice"));
            Assert.Single(hits);
            Assert.Equal(42, hits[0].Mid);
            Assert.Equal("Invoice March", hits[0].Subject);
            Assert.Equal(MessageFlags.HasAttachments, hits[0].Flags);
            // FromOrTo shows the sender as "Name [address]".
            Assert.Equal("Alice Example [alice@example.com]", hits[0].FromOrTo);

            Assert.Single(Search(dir, Text("pay")));               // body
            Assert.Single(Search(dir, Text("budget")));            // text of the HTML attachment, tags and style dropped
            // "color" occurs only inside the attachment's style block, which is dropped from the
            // indexed text.
            Assert.Empty(Search(dir, Text("color")));
            Assert.Single(Search(dir, Text("from:alice inv*")));  // field and starts-with
            Assert.Single(Search(dir, Text("(reminder invoice)"))); // or-list: one of them
            // "march" is in the subject, so excluding it removes the only match.
            Assert.Empty(Search(dir, Text("invoice -march")));     // exclusion
            // "pay" occurs only in the body, so restricting it to the subject finds nothing.
            Assert.Empty(Search(dir, Text("subject:pay")));
        }

        [Fact]
        public void BccMatchesOnlyOutgoingMessagesUnlessAdmin()
        {
            // "carol" occurs only in the Bcc header, so any hit here comes from Bcc matching.
            var criteria = new MessageSearchCriteria { To = "carol" };

            var incoming = IndexOne(MessageFlags.None);
            // On an incoming message Bcc does not match for a normal user but does for an admin.
            Assert.Empty(Search(incoming, criteria));
            Assert.Single(Search(incoming, criteria, isAdmin: true));

            var outgoing = IndexOne(MessageFlags.Outgoing);
            SearchResult2 hits = Search(outgoing, criteria);
            Assert.Single(hits);
            // For an outgoing message FromOrTo shows the recipient from To rather than the sender.
            Assert.Equal("bob@example.com", hits[0].FromOrTo);
        }
    }
}
