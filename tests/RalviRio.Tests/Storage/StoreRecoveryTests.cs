/*
 * Archives one message into a fresh store, disables its file group, reads the database key,
 * deletes the database file and rebuilds it with StoreRecover from the recovery records in the
 * content path. The key is taken through KeyManager while the database file still exists. The
 * group is then set back to Normal and the message is read from the rebuilt database.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using RalviRio.Common.Types;
using Xunit;

namespace RalviRio.Tests.Storage
{
    /// <summary>
    /// An archive store whose database is lost is rebuilt from its recovery records (the steps ACS.StoreRecover takes:
    /// store disabled, key from the key file, recovery properties from rr.prop, AFGM.StoreRecover), and the archived
    /// message reads back from the recovered store.
    /// </summary>
    [Collection("EmbeddedFirebird")]
    public class StoreRecoveryTests
    {
        [Fact]
        public void ALostStoreDatabaseIsRecoveredFromItsRecoveryRecords()
        {
            using (var fresh = new FreshStore("RalviRioRecover"))
            {
                string mime = "From: alice@example.com\r\nTo: bob@example.com\r\nSubject: recover me\r\n" +
                    "Message-ID: <recover@example.com>\r\n\r\nRecovered body\r\n";
                // MessageArchive gives one result per ArchiveJob; the result's Gid is the file
                // group that holds the message.
                var archived = fresh.Store.MessageArchive(null, new MemoryStream(Encoding.ASCII.GetBytes(mime)),
                    new[] { new ArchiveJob { Folder = "alice@example.com", MessageID = "recover@example.com",
                        HeaderHash = StreamHelper.ComputeHash(Encoding.ASCII.GetBytes("recover")), DateUtc = new DateTime(2024, 3, 5) } }, null)[0];
                int gid = archived.Gid;

                fresh.Store.FileGroupSetRequestedState(gid, FileGroupState.Disabled);
                var fileGroup = fresh.Store.FileGroupList(false).FindByID(gid);
                string databasePath = fileGroup.Properties.DatabaseFilePath;
                // The key is read before the delete below.
                string key = KeyManager.FromKeyFile(databasePath).GetBase64EncodedDecryptedEncryptionKey(databasePath);
                File.Delete(databasePath);

                // The third argument is true only for the FileSystemFlat layout;
                // ReadRecoveryProperties loads the properties kept with the records, which
                // StoreRecover takes together with the key.
                var recoveryProperties = new RecoveryRecordStore(fileGroup.Properties.ContentPath, key,
                    fileGroup.Properties.Type == "FileSystemFlat").ReadRecoveryProperties();
                fresh.Store.StoreRecover(gid, key, fileGroup.Properties, recoveryProperties, false,
                    out var errorFiles, out var notRecovered, out var recovered, out var errorIndexes);
                Assert.True(File.Exists(databasePath));
                // One message was archived, so exactly one is expected back and none reported as
                // not recovered.
                Assert.Equal(1, recovered);
                Assert.Empty(notRecovered);

                fresh.Store.FileGroupSetRequestedState(gid, FileGroupState.Normal);
                // The mid is taken from the rebuilt group by listing its mids with a null prefix,
                // instead of reusing the archive result.
                long mid = fresh.Store.FileGroupGetMidsStartingWith(gid, null).Single();
                using (var stream = fresh.Store.MessageRetrieveMimeStream(gid, mid, false, false))
                    Assert.Contains("Recovered body", Encoding.ASCII.GetString(stream.ToArray()));
            }
        }
    }
}
