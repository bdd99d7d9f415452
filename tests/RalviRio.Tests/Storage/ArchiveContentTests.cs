/*
 * Tests archive messages through the ArchiveFileGroupManager of a FreshStore and read their MIME
 * text back with MessageRetrieveMimeStream, addressing each stored message by the Gid and Mid of
 * the first MessageArchive result. Message builds a complete MIME text whose subject and
 * Message-ID come from one id, and Job builds the single ArchiveJob that goes with it. The cases
 * are a kept message surviving the deletion and compaction of another, a message stored with
 * neither Message-ID nor header hash, and a multipart message whose parts keep their order and
 * whose file group passes verification.
 */
using System;
using System.IO;
using System.Text;
using RalviRio.Common.Types;
using Xunit;

namespace RalviRio.Tests.Storage
{
    /// <summary>
    /// Messages archived into a fresh store (the automatically created Firebird store, content in its container files)
    /// come back whole, also after a deleted message's content has been compacted out of the containers.
    /// </summary>
    [Collection("EmbeddedFirebird")]
    public class ArchiveContentTests
    {
        static string Message(string id, string body)
        {
            return "From: alice@example.com\r\nTo: bob@example.com\r\nSubject: " + id + "\r\n" +
                "Date: Tue, 05 Mar 2024 10:00:00 +0000\r\nMessage-ID: <" + id + "@example.com>\r\n\r\n" + body + "\r\n";
        }

        // as a connector hands a message over: its folder, Message-ID, header hash and date
        static ArchiveJob[] Job(string id)
        {
            // MessageID matches the header Message writes but without angle brackets; the header
            // hash is computed over the id's ASCII bytes only, not over the headers.
            return new[] { new ArchiveJob { Folder = "alice@example.com", MessageID = id + "@example.com",
                HeaderHash = StreamHelper.ComputeHash(Encoding.ASCII.GetBytes(id)), DateUtc = new DateTime(2024, 3, 5) } };
        }

        [Fact]
        public void AKeptMessageReadsBackWholeAfterADeletedOneIsCompactedAway()
        {
            using (var fresh = new FreshStore("RalviRioContent"))
            {
                // The body holds over 5000 characters, so the assertion on it compares a long run
                // of content rather than a single short line.
                string keptBody = "Kept body " + new string('k', 5000);
                var deleted = fresh.Store.MessageArchive(null, new MemoryStream(Encoding.ASCII.GetBytes(Message("deleted", "Deleted body"))),
                    Job("deleted"), null)[0];
                var kept = fresh.Store.MessageArchive(null, new MemoryStream(Encoding.ASCII.GetBytes(Message("kept", keptBody))),
                    Job("kept"), null)[0];

                // The other message is deleted first, so the compaction of the kept message's file
                // group below has deleted content to remove before the kept message is read back.
                fresh.Store.MessageDelete(deleted.Gid, deleted.Mid);
                fresh.Store.FileGroupCompact(kept.Gid, false);

                using (var stream = fresh.Store.MessageRetrieveMimeStream(kept.Gid, kept.Mid, false, false))
                {
                    string text = Encoding.ASCII.GetString(stream.ToArray());
                    Assert.Contains("Subject: kept", text);
                    Assert.Contains(keptBody, text);
                }
                // Once deleted, the message can no longer be read; any exception type satisfies
                // the assertion.
                Assert.ThrowsAny<Exception>(() => fresh.Store.MessageRetrieveMimeStream(deleted.Gid, deleted.Mid, false, false));
            }
        }

        [Fact]
        public void AMessageWithoutMessageIdOrHeaderHashReadsBack()
        {
            using (var fresh = new FreshStore("RalviRioContent"))
            {
                string mime = "From: alice@example.com\r\nTo: bob@example.com\r\nSubject: no id\r\n\r\nNo Message-ID here\r\n";
                var archived = fresh.Store.MessageArchive(null, new MemoryStream(Encoding.ASCII.GetBytes(mime)),
                    new[] { new ArchiveJob { Folder = "alice@example.com", DateUtc = new DateTime(2024, 3, 5) } }, null)[0];

                // MessageRetrieve returns the stored archive info and the parsed message through
                // out parameters.
                MessageArchiveInfo info;
                EmailValidator root;
                fresh.Store.MessageRetrieve(archived.Gid, archived.Mid, false, false, out info, out root);
                // With no Message-ID header and no MessageID or HeaderHash on the job, both fields
                // are stored as null.
                Assert.Null(info.MessageID);
                Assert.Null(info.HeaderHash);
                using (var stream = fresh.Store.MessageRetrieveMimeStream(archived.Gid, archived.Mid, false, false))
                    Assert.Contains("No Message-ID here", Encoding.ASCII.GetString(stream.ToArray()));
            }
        }

        [Fact]
        public void AMultipartMessageReadsBackWithItsPartsInOrderAndVerifies()
        {
            using (var fresh = new FreshStore("RalviRioContent"))
            {
                // Message("multi", "") ends with ">\r\n\r\n\r\n"; Replace matches only the first
                // "\r\n\r\n" there, which adds the Content-Type header and leaves one extra CRLF
                // before the first boundary.
                string mime = Message("multi", "").Replace("\r\n\r\n", "\r\nContent-Type: multipart/mixed; boundary=b\r\n\r\n") +
                    "--b\r\nContent-Type: text/plain\r\n\r\nPart one\r\n--b\r\nContent-Type: text/plain\r\n\r\nPart two\r\n" +
                    "--b\r\nContent-Type: text/plain\r\n\r\nPart three\r\n--b--\r\n";
                var archived = fresh.Store.MessageArchive(null, new MemoryStream(Encoding.ASCII.GetBytes(mime)), Job("multi"), null)[0];

                using (var stream = fresh.Store.MessageRetrieveMimeStream(archived.Gid, archived.Mid, false, false))
                {
                    string text = Encoding.ASCII.GetString(stream.ToArray());
                    // If a part were missing its IndexOf would be -1; this only fails when two or
                    // more parts are missing or out of order.
                    Assert.True(text.IndexOf("Part one") < text.IndexOf("Part two") && text.IndexOf("Part two") < text.IndexOf("Part three"), text);
                    // The order check alone would still pass if only "Part one" were missing,
                    // since -1 is below every other index; this line catches that case.
                    Assert.True(text.IndexOf("Part one") > 0);
                }
                // The test expects verification of the file group to complete without throwing.
                fresh.Store.FileGroupVerify(archived.Gid, false);
            }
        }
    }
}
