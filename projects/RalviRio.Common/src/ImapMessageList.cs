using System;
using System.Collections.Generic;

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
}
