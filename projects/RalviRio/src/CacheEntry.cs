using RalviRio.Core;
using System;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// meta data exchange web service cached durring last retrieve,
/// caching the data allows us to avoid getting message contents of already existing mails,
/// if they haven't changed.
/// </summary>
internal sealed class CacheEntry
{
    /// <summary>
    /// exchange online item id
    /// </summary>
    public string ItemId { get; private set; }

    /// <summary>
    /// last modification date of message
    /// </summary>
    public DateTime LastModificationTime { get; private set; }

    /// <summary>
    /// computed normalized message id
    /// </summary>
    public string ComputedNormalizedMessageID { get; private set; }

    /// <summary>
    /// computerted normalized header hash as it would be calculated by the Message class for its headers
    /// </summary>
    public string ComputedNormalizedHeaderHash { get; private set; }

    ///<summary>
    ///indicates that the generated header has was calculated using Mapi and not custom internet header fields
    ///</summary>
    public bool ComputedHeaderHashMapi { get; private set; }

    /// <summary>
    /// indicates this message requests a follow up call by the recipient
    /// </summary>
    public bool IsFollowUpRequired { get; private set; }

    ///<summary>
    /// message subject, not converted in any kind
    ///</summary>
    public string Subject { get; private set; }

    /// <summary>
    /// computed date in utc of message
    /// </summary>
    public DateTime ComputedDateUtc { get; private set; }

    /// <summary>
    /// indicates that this message is probably outgoing
    /// </summary>
    public bool HasSentMailEntryID { get; private set; }

    /// <summary>
    /// hint for the store task where to place the message
    /// </summary>
    public string StoreHint { get; private set; }

    private CacheEntry()
    {
    }

    /// <summary>
    /// creates a new cached object, please bring all values already into the exchange's expected format
    /// </summary>
    /// <param name="itemId">exchange online item id</param>
    /// <param name="lastModificationTime">last modification date of message</param>
    /// <param name="computedNormalizedMessageID">computed normalized message id</param>
    /// <param name="computedNormalizedHeaderHash">computerted normalized header hash as it would be calculated by the Message class for its headers</param>
    /// <param name="computedHeaderHashMapi">indicates the generated header has was calculated using Mapi and not custom internet header fields</param>
    /// <param name="isFollowUpRequired">indicates this message requests a follow up call by the recipient</param>
    /// <param name="subject">message subject, not converted in any kind</param>
    /// <param name="computedDateUtc">computed date in utc of message</param>
    /// <param name="hasSentMailEntryID">indicates that this message is probably outgoing</param>
    /// <param name="storeHint">hint for the store task where to place the message</param>
    internal CacheEntry
    (
        string itemId,
        DateTime lastModificationTime,
        string computedNormalizedMessageID,
        string computedNormalizedHeaderHash,
        bool computedHeaderHashMapi,
        bool isFollowUpRequired,
        string subject,
        DateTime computedDateUtc,
        bool hasSentMailEntryID,
        string storeHint
    )
    {
        this.ItemId = itemId;
        this.LastModificationTime = lastModificationTime;
        this.ComputedNormalizedMessageID = computedNormalizedMessageID;
        this.ComputedNormalizedHeaderHash = computedNormalizedHeaderHash;
        this.ComputedHeaderHashMapi = computedHeaderHashMapi;
        this.IsFollowUpRequired = isFollowUpRequired;
        this.Subject = subject;
        this.ComputedDateUtc = computedDateUtc;
        this.HasSentMailEntryID = hasSentMailEntryID;
        this.StoreHint = storeHint;
    }

    public static void SerializeEntries(BinaryWriter writer, IEnumerable<CacheEntry> entries)
    {
        SignatureHelper.WriteSignature(writer, "EMCE2");
        foreach (CacheEntry exchangeCacheSerializable in entries)
        {
            writer.Write(true);
            BinaryWriterHelper.MSWriteBinaryString(writer, new MSBinaryString(Convert.FromBase64String(exchangeCacheSerializable.ItemId)));
            BinaryWriterHelper.MSWriteDateTimeUtc(writer, exchangeCacheSerializable.LastModificationTime);
            writer.Write(exchangeCacheSerializable.ComputedNormalizedMessageID);
            BinaryWriterHelper.MSWriteBinaryString(writer, new MSBinaryString(exchangeCacheSerializable.ComputedNormalizedHeaderHash));
            writer.Write(exchangeCacheSerializable.ComputedHeaderHashMapi);
            writer.Write(exchangeCacheSerializable.IsFollowUpRequired);
            BinaryWriterHelper.MSWriteString(writer, exchangeCacheSerializable.Subject);
            BinaryWriterHelper.MSWriteDateTimeUtc(writer, exchangeCacheSerializable.ComputedDateUtc);
            writer.Write(exchangeCacheSerializable.HasSentMailEntryID);
            BinaryWriterHelper.MSWriteString(writer, exchangeCacheSerializable.StoreHint);
        }
        writer.Write(false);
    }

    public static void DeserializeItems(BinaryReader reader, Action<CacheEntry> action)
    {
        SignatureHelper.RequireSignature(reader, "EMCE2");
        while (reader.ReadBoolean())
        {
            CacheEntry exchangeCacheSerializable = new CacheEntry()
            {
                ItemId = Convert.ToBase64String((BinaryReaderHelper.MSReadBinaryString(reader, 1024).ToByteArray())),
                LastModificationTime = BinaryReaderHelper.MSReadDateTimeUtc(reader),
                ComputedNormalizedMessageID = reader.ReadString(),
                ComputedNormalizedHeaderHash = BinaryReaderHelper.MSReadBinaryString(reader, 20).ToString(),
                ComputedHeaderHashMapi = reader.ReadBoolean(),
                IsFollowUpRequired = reader.ReadBoolean(),
                Subject = BinaryReaderHelper.MSReadString(reader),
                ComputedDateUtc = BinaryReaderHelper.MSReadDateTimeUtc(reader),
                HasSentMailEntryID = reader.ReadBoolean(),
                StoreHint = BinaryReaderHelper.MSReadString(reader)
            };
            action(exchangeCacheSerializable);
        }
    }

    public bool EqualsCacheEntry(CacheEntry other)
    {
        if (object.ReferenceEquals(this, other))
        {
            return true;
        }
        return (other.ItemId == this.ItemId) &&
        (other.LastModificationTime == this.LastModificationTime) &&
        (other.ComputedNormalizedMessageID == this.ComputedNormalizedMessageID) &&
        (other.ComputedNormalizedHeaderHash == this.ComputedNormalizedHeaderHash) &&
        (other.ComputedHeaderHashMapi == this.ComputedHeaderHashMapi) &&
        (other.IsFollowUpRequired == this.IsFollowUpRequired) &&
        (other.Subject == this.Subject) &&
        (other.ComputedDateUtc == this.ComputedDateUtc) &&
        (other.HasSentMailEntryID == this.HasSentMailEntryID) &&
        (other.StoreHint == this.StoreHint);
    }
}
