/*
 * What the archive knows of one stored message (MessageRetrieve, the file groups' message records):
 * where it is (file group and message ID), its folder, Message-ID and header hash, its date and
 * archiving date (UTC), its size and flags (1 sent, 2 has attachments, 4 header hash from MAPI).
 */
using System;

namespace RalviRio.Common.Types
{
    public sealed class MessageArchiveInfo
    {
        public int Gid { get; set; }

        public long Mid { get; set; }

        public string Folder { get; set; }

        public string MessageID { get; set; }

        public string HeaderHash { get; set; }

        public DateTime DateUtc { get; set; }

        public DateTime ArcDateUtc { get; set; }

        public long Size { get; set; }

        public int Flags { get; set; }
    }
}
