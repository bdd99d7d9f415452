/*
 * One message a search found (SearchResult2, the search result cache): where it is (file group,
 * message ID, folder), its date, sender or recipient, subject and flags, and its position in the
 * sorted result (Index).
 */
using System;

namespace RalviRio.Common.Types
{
    public sealed class SearchResultItem
    {
        public int Gid { get; set; }

        public long Mid { get; set; }

        public string Folder { get; set; }

        public DateTime Date { get; set; }

        public DateTime? ArcDate { get; set; }

        public string FromOrTo { get; set; }

        public string Subject { get; set; }

        public MessageFlags Flags { get; set; }

        public int Index { get; set; }

        public bool HasAttachment
        {
            get { return (Flags & MessageFlags.HasAttachments) != 0; }
        }

        public bool Outgoing
        {
            get { return (Flags & MessageFlags.Outgoing) != 0; }
        }
    }
}
