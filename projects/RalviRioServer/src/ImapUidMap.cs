/*
 * Keeps a table that gives each message, keyed by group id and message id, a numeric IMAP UID,
 * along with a UID validity value and the next UID to issue. Instances come from CreateNew, which
 * gets a fresh validity, or from CreateFromStream. Map brings the table in line with the folder's
 * current message list. It drops entries for messages that are gone, gives unseen messages new
 * ascending UIDs, and writes the validity, a per-position UID array and the next UID back onto the
 * list. WriteToStream writes the fields in the same order CreateFromStream reads them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

internal sealed class ImapUidMap
{
    /// <summary>
    /// The signature is written first and required on read, so a stream in another format is
    /// rejected before any field is read.
    /// </summary>
    const string Signature = "RalviRioIMAPUniqueIdMappingv1:";

    ImapUidMap()
    {
    }

    /// <summary>
    /// The stream holds the signature, then the validity, the next UID and the entry count, then
    /// gid, mid and UID for each entry. Any change here has to be mirrored in CreateFromStream. The
    /// writer is flushed but not disposed, so the caller's stream stays open.
    /// </summary>
    public void WriteToStream( Stream stream )
    {
        BinaryWriter bw = new BinaryWriter(stream);
        SerializationHelper.WriteSignature(bw, ImapUidMap.Signature);

        BinaryStringWriter.MSWriteVInt32(bw, uniqueIdValidity);
        BinaryStringWriter.MSWriteVInt32(bw, nextUniqueId);

        BinaryStringWriter.MSWriteVInt32(bw, uniqueIdDict.Count);
        foreach ( KeyValuePair<MessageKey,int> kvp in uniqueIdDict )
        {
            BinaryStringWriter.MSWriteVInt32(bw, kvp.Key.Gid);
            BinaryStringWriter.MSWriteVInt64(bw, kvp.Key.Mid);
            BinaryStringWriter.MSWriteVInt32(bw, kvp.Value);
        }
        bw.Flush();
    }

    public static ImapUidMap CreateFromStream( Stream stream )
    {
        ImapUidMap uniqueIdMapping = new ImapUidMap();

        BinaryReader br = new BinaryReader(stream);
        SerializationHelper.RequireSignature(br, ImapUidMap.Signature);

        uniqueIdMapping.uniqueIdValidity = BinaryStringReader.MSReadVInt32(br);
        uniqueIdMapping.nextUniqueId = BinaryStringReader.MSReadVInt32(br);

        int count = BinaryStringReader.MSReadVInt32(br);
        for ( int i = 0; i < count; ++i )
        {
            int gid = BinaryStringReader.MSReadVInt32(br);
            long mid = BinaryStringReader.MSReadVInt64(br);
            int uniqueId = BinaryStringReader.MSReadVInt32(br);

            // Dictionary.Add throws on a repeated key, so a stream listing the same gid and mid
            // twice fails to load.
            uniqueIdMapping.uniqueIdDict.Add( new MessageKey(gid, mid), uniqueId);
        }

        return uniqueIdMapping;
    }

    public static ImapUidMap CreateNew()
    {
        // The next UID of 1 and the empty table come from the field initializers.
        return new ImapUidMap(){ uniqueIdValidity = ImapUidMap.CreateUniqueIdValidity() };
    }

    /// <summary>
    /// Process-wide record of the last validity issued, guarded by the lock object above.
    /// </summary>
    static object LastUniqueIdValidityLock = new object();
    static int LastUniqueIdValidity = 0;

    /// <summary>
    /// Returns whole seconds since 2000-01-01 UTC. If that is not above the last value issued (two
    /// calls in the same second, or a clock set back), it returns the last value plus 1 instead.
    /// For example, if the last value was 800000000 and now also computes to 800000000, the result
    /// is 800000001. Values issued in one process therefore strictly increase.
    /// </summary>
    private static int CreateUniqueIdValidity()
    {
        lock ( LastUniqueIdValidityLock )
        {
            int result = (int) ( DateTime.UtcNow - new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc) ).TotalSeconds;
            if ( result <= ImapUidMap.LastUniqueIdValidity )
            {
                result = ImapUidMap.LastUniqueIdValidity + 1;
            }
                
            ImapUidMap.LastUniqueIdValidity = result;

            return result;
        }
    }

    public void Map( MessageList messageList )
    {
        Logger.Info("IMAP Server will now lookup / create UID's for RalviRio message identifiers. UID validity is $.", new object[]{ this.uniqueIdValidity } );

        // Every key starts as a removal candidate, and each key found in the message list is taken
        // back out.
        HashSet<MessageKey> toBeRemoved = new HashSet<MessageKey>(this.uniqueIdDict.Keys);

        foreach ( ImapMessage entry in messageList )
        {
            MessageKey uniqueIdMapKey = new MessageKey(entry.Gid, entry.Mid);
            if ( this.uniqueIdDict.ContainsKey(uniqueIdMapKey) )
            {
                toBeRemoved.Remove(uniqueIdMapKey);
            }
        }

        foreach ( MessageKey key in toBeRemoved )
        {
            this.uniqueIdDict.Remove(key);
        }

        Logger.Info("IMAP Server removed $ entries from the folder's UID mapping table.", new object[]{ toBeRemoved.Count } );

        // The array runs in parallel to messageList. For example, with table {A:1, B:2}, next UID
        // 3 and list [B, C], A is dropped, B keeps 2 and C gets 3, giving [2, 3] and next UID 4.
        // UIDs are never reused, because nextUniqueId only grows.
        int[] list = new int[messageList.Count];
        int nNew = 0;

        for ( int i = 0; i < messageList.Count; ++i )
        {
            ImapMessage entry = messageList[i];

            MessageKey uniqueIdMapKey = new MessageKey(entry.Gid, entry.Mid);

            int uniqueId;
            // If the same message appears twice in the list, both positions get the UID added on
            // its first appearance.
            if ( !this.uniqueIdDict.TryGetValue(uniqueIdMapKey, out uniqueId) )
            {
                uniqueId = this.nextUniqueId;
                ++this.nextUniqueId;

                this.uniqueIdDict.Add( uniqueIdMapKey, uniqueId);
                ++nNew;
            }
            list[i] = uniqueId;
        }

        Logger.Info("IMAP Server added $ entries to the folder's UID mapping table. Next UID is $.", new object[]{ nNew, this.nextUniqueId } );

        messageList.UniqueIdValidity = this.uniqueIdValidity;
        messageList.UniqueIdList = list;
        messageList.NextUniqueId = this.nextUniqueId;
    }

    struct MessageKey
    {
        public int Gid;
        public long Mid;

        public MessageKey(int gid, long mid)
        {
            this.Gid = gid;
            this.Mid = mid;
        }

        public override int GetHashCode()
        {
            // Combines the low 32 bits of Mid, shifted left 12, with Gid. Equals compares both
            // fields, so a hash collision costs only lookup speed.
            return ( (int) this.Mid << 12 ) ^ this.Gid;
        }

        public override bool Equals(object obj)
        {
            if ( !( obj is MessageKey ) ) return false;
            return ((MessageKey) obj).Mid == this.Mid && ((MessageKey) obj).Gid == this.Gid;
        }
    }

    int uniqueIdValidity = 1;
    Dictionary<MessageKey,int> uniqueIdDict = new Dictionary<MessageKey, int>();
    int nextUniqueId = 1;
}
