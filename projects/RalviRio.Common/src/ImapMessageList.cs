using System;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// One archived message as the server's IMAP listener lists a folder: where it is stored (file group and
/// message ID), its date and size, and the IMAP UID the listener gave it.
/// </summary>
public struct ImapMessage
{
    public int Gid;
    public long Mid;
    public DateTime InternalDate;
    public long EstimatedSize;
    public int __UniqueId;

    public ImapMessage(int gid, long mid, DateTime internalDate, long estimatedSize)
    {
        this.Gid = gid;
        this.Mid = mid;
        this.InternalDate = internalDate;
        this.EstimatedSize = estimatedSize;
        this.__UniqueId = 0;
    }
}

/// <summary>
/// The messages of an archive folder as the IMAP listener sees them, with the folder's UID validity, the UIDs
/// of the messages (in list order) and the next UID to hand out.
/// </summary>
public sealed class ImapMessageList : List<ImapMessage>
{
    public int UniqueIdValidity { get; set; }

    public int[] UniqueIdList { get; set; }

    public int NextUniqueId { get; set; }

    /// <summary>
    /// The whole list over the RPC (as a JSON array it would lose the UID fields).
    /// </summary>
    public void Serialize(BinaryWriter writer)
    {
        writer.Write(UniqueIdValidity);
        writer.Write(NextUniqueId);
        writer.Write(UniqueIdList != null);
        if (UniqueIdList != null)
        {
            writer.Write(UniqueIdList.Length);
            foreach (int uid in UniqueIdList)
            {
                writer.Write(uid);
            }
        }
        writer.Write(Count);
        foreach (ImapMessage message in this)
        {
            writer.Write(message.Gid);
            writer.Write(message.Mid);
            writer.Write(message.InternalDate.ToBinary());
            writer.Write(message.EstimatedSize);
            writer.Write(message.__UniqueId);
        }
    }

    public static ImapMessageList Deserialize(BinaryReader reader)
    {
        var result = new ImapMessageList();
        result.UniqueIdValidity = reader.ReadInt32();
        result.NextUniqueId = reader.ReadInt32();
        if (reader.ReadBoolean())
        {
            result.UniqueIdList = new int[reader.ReadInt32()];
            for (int i = 0; i < result.UniqueIdList.Length; i++)
            {
                result.UniqueIdList[i] = reader.ReadInt32();
            }
        }
        int count = reader.ReadInt32();
        for (int i = 0; i < count; i++)
        {
            var message = new ImapMessage(reader.ReadInt32(), reader.ReadInt64(), DateTime.FromBinary(reader.ReadInt64()), reader.ReadInt64());
            message.__UniqueId = reader.ReadInt32();
            result.Add(message);
        }
        return result;
    }
}
