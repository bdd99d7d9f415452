/*
 * Writes three records to a RecoveryRecordStore, deletes one, then reads them through a second
 * instance opened on the same base path and key. What comes back therefore reflects what the store
 * kept, not the first instance's memory.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace RalviRio.Tests.Storage
{
    /// <summary>The recovery records a file group keeps beside its database (one encrypted record per archived message).</summary>
    public class RecoveryRecordStoreTests
    {
        static ArchivedMessageRecord Record(long mid)
        {
            // Every field derives from mid, so two calls with the same mid give equal records,
            // which the comparisons below depend on; mid 2 gives byte arrays filled with 2 and 3
            // and a size of 1002.
            var mimeEntity = new MimeEntityRecord(10 + mid, 1, Enumerable.Repeat((byte)mid, 20).ToArray(), 20 + mid, 2, Enumerable.Repeat((byte)(mid + 1), 20).ToArray(), true, null);
            return new ArchivedMessageRecord(mimeEntity, mid, new DateTime(2026, 12, 18, 10, 0, 0, DateTimeKind.Utc), new DateTime(2026, 12, 17, 9, 30, 0, DateTimeKind.Utc),
                "Inbox\\Projects", "<m" + mid + "@example.test>", "hash" + mid, 1000 + mid, "Subject " + mid, "someone@example.test", MessageFlags.None);
        }

        [Fact]
        public void WrittenRecordsReadBackAndADeletedOneOnlyWhenRecoveringDeletedMessages()
        {
            string basePath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            // A fixed 32-byte key in Base64; the same string is given to the reopened store so it
            // can read what the first one wrote.
            string key = Convert.ToBase64String(Enumerable.Range(1, 32).Select(i => (byte)(i * 5)).ToArray());
            var store = new RecoveryRecordStore(basePath, key, true);
            store.WriteEntry(Record(1));
            store.WriteEntry(Record(2));
            store.WriteEntry(Record(3));
            store.DeleteEntry(2);

            var reopened = new RecoveryRecordStore(basePath, key, true);
            // ReadAllEntries takes a mid range and whether deleted records are included: with
            // false, mid 2 is left out.
            Assert.Equal(new[] { Record(1), Record(3) }, reopened.ReadAllEntries(1, 10, false).ToArray());
            // With true, the deleted record comes back as well, so all three mids appear in order.
            Assert.Equal(new long[] { 1, 2, 3 }, reopened.ReadAllEntries(1, 10, true).Select(r => r.Mid).ToArray());
            // The range 3 to 3 yields record 3 alone, so both bounds are inclusive.
            Assert.Equal(new[] { Record(3) }, reopened.ReadAllEntries(3, 3, false).ToArray());
        }
    }
}
