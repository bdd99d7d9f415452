/*
 * Names one archived message across file groups (MessageSendBulk, removing items from a search
 * result): its file group ID and its ID in that file group's storage.
 */
namespace RalviRio.Common.Types
{
    public sealed class MessageIdentifier
    {
        public MessageIdentifier()
        {
        }

        public MessageIdentifier(int fileGroupID, long storageID)
        {
            FileGroupID = fileGroupID;
            StorageID = storageID;
        }

        public int FileGroupID { get; set; }

        public long StorageID { get; set; }
    }
}
