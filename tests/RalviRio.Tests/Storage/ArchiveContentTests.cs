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
            return new[] { new ArchiveJob { Folder = "alice@example.com", MessageID = id + "@example.com",
                HeaderHash = StreamHelper.ComputeHash(Encoding.ASCII.GetBytes(id)), DateUtc = new DateTime(2024, 3, 5) } };
        }

        [Fact]
        public void AKeptMessageReadsBackWholeAfterADeletedOneIsCompactedAway()
        {
            EmbeddedFirebird.Use();
            ComponentInitializer.Initialize();
            FirebirdFileGroupRegistration.Initialize();
            string directory = Path.Combine(Path.GetTempPath(), "RalviRioContent-" + Guid.NewGuid().ToString("N"));
            try
            {
                ArchiveFileGroupManager.Create(directory, ProductType.Server, null, "recovery passphrase");
                using (var store = ArchiveFileGroupManager.Open(directory, ProductType.Server, null, () => null, () => { }, null,
                    "recovery passphrase", false, true))
                {
                    string keptBody = "Kept body " + new string('k', 5000);
                    var deleted = store.MessageArchive(null, new MemoryStream(Encoding.ASCII.GetBytes(Message("deleted", "Deleted body"))),
                        Job("deleted"), null)[0];
                    var kept = store.MessageArchive(null, new MemoryStream(Encoding.ASCII.GetBytes(Message("kept", keptBody))),
                        Job("kept"), null)[0];

                    store.MessageDelete(deleted.Gid, deleted.Mid);
                    store.FileGroupCompact(kept.Gid, false);

                    using (var stream = store.MessageRetrieveMimeStream(kept.Gid, kept.Mid, false, false))
                    {
                        string text = Encoding.ASCII.GetString(stream.ToArray());
                        Assert.Contains("Subject: kept", text);
                        Assert.Contains(keptBody, text);
                    }
                    Assert.ThrowsAny<Exception>(() => store.MessageRetrieveMimeStream(deleted.Gid, deleted.Mid, false, false));
                }
            }
            finally
            {
                try { Directory.Delete(directory, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
            }
        }

        [Fact]
        public void AMessageWithoutMessageIdOrHeaderHashReadsBack()
        {
            EmbeddedFirebird.Use();
            ComponentInitializer.Initialize();
            FirebirdFileGroupRegistration.Initialize();
            string directory = Path.Combine(Path.GetTempPath(), "RalviRioContent-" + Guid.NewGuid().ToString("N"));
            try
            {
                ArchiveFileGroupManager.Create(directory, ProductType.Server, null, "recovery passphrase");
                using (var store = ArchiveFileGroupManager.Open(directory, ProductType.Server, null, () => null, () => { }, null,
                    "recovery passphrase", false, true))
                {
                    string mime = "From: alice@example.com\r\nTo: bob@example.com\r\nSubject: no id\r\n\r\nNo Message-ID here\r\n";
                    var archived = store.MessageArchive(null, new MemoryStream(Encoding.ASCII.GetBytes(mime)),
                        new[] { new ArchiveJob { Folder = "alice@example.com", DateUtc = new DateTime(2024, 3, 5) } }, null)[0];

                    MessageArchiveInfo info;
                    EmailValidator root;
                    store.MessageRetrieve(archived.Gid, archived.Mid, false, false, out info, out root);
                    Assert.Null(info.MessageID);
                    Assert.Null(info.HeaderHash);
                    using (var stream = store.MessageRetrieveMimeStream(archived.Gid, archived.Mid, false, false))
                        Assert.Contains("No Message-ID here", Encoding.ASCII.GetString(stream.ToArray()));
                }
            }
            finally
            {
                try { Directory.Delete(directory, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
            }
        }
    }
}
