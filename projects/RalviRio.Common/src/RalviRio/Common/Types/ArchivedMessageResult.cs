/*
 * Where an archived message was stored (MessageArchive's answer per job): file group and message ID.
 * The client calls it ArchiveResult.
 */
namespace RalviRio.Common.Types
{
    public sealed class ArchivedMessageResult
    {
        public int Gid { get; set; }

        public long Mid { get; set; }
    }
}
