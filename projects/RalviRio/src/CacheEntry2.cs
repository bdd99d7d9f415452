/*
 * Holds one cached message record for a persistent client cache and reads and writes lists of such
 * records in a binary format. SerializeEntries writes the "IMCE1" signature, then each entry
 * preceded by a true marker, and ends the list with a false marker. DeserializeEntries checks the
 * same signature and reads fields in exactly the written order, handing each rebuilt entry to a
 * callback. An empty list is stored as the signature plus one false, and reading it invokes the
 * callback zero times. EqualsCacheEntry compares entries field by field.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Rebex;
using RalviRio.Core;

/// <summary>
/// Cache entry for client persistent caching stores.
/// </summary>
internal sealed class CacheEntry2
{
    public string UniqueId { get; private set; }
    public string NormalizedMessageID { get; private set; }
    public string NormalizedHeaderHash { get; private set; }
    public DateTime DateUtc { get; private set; }
    public string DisplayName { get; private set; }
    public string StoreHint { get; private set; }

    internal CacheEntry2(string uniqueId, string normalizedMessageID, string normalizedHeaderHash, DateTime dateUtc, string displayName, string storeHint)
    {
        UniqueId = uniqueId;
        NormalizedMessageID = normalizedMessageID;
        NormalizedHeaderHash = normalizedHeaderHash;
        DateUtc = dateUtc;
        DisplayName = displayName;
        StoreHint = storeHint;
    }

    /// <summary>
    /// UniqueId and NormalizedMessageID go through BinaryWriter.Write(string), which rejects null,
    /// so both must be set on every entry.
    /// </summary>
    public static void SerializeEntries(BinaryWriter writer, IEnumerable<CacheEntry2> entries)
    {
        SignatureHelper.WriteSignature(writer, "IMCE1");
        foreach (var entry in entries)
        {
            writer.Write(true);
            writer.Write(entry.UniqueId);
            writer.Write(entry.NormalizedMessageID);
            // The hash is written as an MSBinaryString and read back with a length argument of 20
            // before being turned back into a string.
            BinaryWriterHelper.MSWriteBinaryString(writer, new MSBinaryString(entry.NormalizedHeaderHash));
            BinaryWriterHelper.MSWriteDateTimeUtc(writer, entry.DateUtc);
            BinaryWriterHelper.MSWriteString(writer, entry.DisplayName);
            BinaryWriterHelper.MSWriteString(writer, entry.StoreHint);
        }
        // The false terminator is what stops the read loop in DeserializeEntries, so it must
        // follow the last entry.
        writer.Write(false);
    }

    public static void DeserializeEntries(BinaryReader reader, Action<CacheEntry2> action)
    {
        SignatureHelper.RequireSignature(reader, "IMCE1");
        // Each true marker means one more entry follows; reading stops at the first false.
        while (reader.ReadBoolean())
        {
            var uniqueId = reader.ReadString();
            var normalizedMessageID = reader.ReadString();
            var normalizedHeaderHash = BinaryReaderHelper.MSReadBinaryString(reader, 20).ToString();
            var dateUtc = BinaryReaderHelper.MSReadDateTimeUtc(reader);
            var displayName = BinaryReaderHelper.MSReadString(reader);
            var storeHint = BinaryReaderHelper.MSReadString(reader);
            // Entries are passed on one at a time as they are read, not collected into a list.
            action.Invoke(new CacheEntry2(uniqueId, normalizedMessageID, normalizedHeaderHash, dateUtc, displayName, storeHint));
        }
    }

    public bool EqualsCacheEntry(CacheEntry2 other)
    {
        // The reference check short-circuits when an entry is compared with itself.
        if (this == other)
        {
            return true;
        }
        // Strings compare by ordinal value, and DateTime equality compares ticks only.
        return other.UniqueId == UniqueId &&
            other.NormalizedMessageID == NormalizedMessageID &&
            other.NormalizedHeaderHash == NormalizedHeaderHash &&
            other.DateUtc == DateUtc &&
            other.DisplayName == DisplayName &&
            other.StoreHint == StoreHint;
    }
}
