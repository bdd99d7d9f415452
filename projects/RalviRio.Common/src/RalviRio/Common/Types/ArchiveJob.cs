/*
 * One message to archive (MessageArchive): the target folder, its Message-ID and header hash (the
 * hash taken from MAPI properties when HeaderHashMapi is set), its date (UTC) and whether it was
 * sent. The store sets __Mid to the ID the message got.
 */
using System;

namespace RalviRio.Common.Types
{
    public sealed class ArchiveJob
    {
        public string Folder { get; set; }

        public string MessageID { get; set; }

        public string HeaderHash { get; set; }

        public bool HeaderHashMapi { get; set; }

        public DateTime DateUtc { get; set; }

        public bool IsSent { get; set; }

        public long __Mid { get; set; }

        /// <summary>
        /// Keeps one job per target folder (the first; folder names compared without case), so that a message mapped to
        /// one archive by several addresses is archived there once.
        /// </summary>
        public static void RemoveDuplicatesFromList(System.Collections.Generic.List<ArchiveJob> jobs)
        {
            var folders = new System.Collections.Generic.HashSet<string>(StringComparer.OrdinalIgnoreCase);
            jobs.RemoveAll(job => !folders.Add(job.Folder ?? string.Empty));
        }
    }
}
