/*
 * Messages per archive folder (StoreGetFolderStatistics, the file groups' FolderStatList): for each
 * folder the message count and total size, and whether a user of that name exists.
 */
using System.Collections.Generic;

namespace RalviRio.Common.Types
{
    public sealed class FolderStatItem
    {
        public string Folder { get; set; }

        public long Count { get; set; }

        public long Size { get; set; }

        public bool HasCorrespondingUser { get; set; }
    }

    public sealed class FolderStatistics : List<FolderStatItem>
    {
        public FolderStatistics()
        {
        }

        public FolderStatistics(IEnumerable<FolderStatItem> items)
            : base(items)
        {
        }
    }
}
