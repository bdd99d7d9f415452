/*
 * Holds a mailbox's folders and labels as two lists, both started empty, and looks up a folder by
 * name.
 */
using System;
using System.Collections.Generic;

namespace Mailbox.Listing
{
    public class FolderIndex
    {
        private List<Folder> folders;
        private List<Label2> labels;

        public FolderIndex()
        {
            Folders = new List<Folder>();
            Labels = new List<Label2>();
        }

        public List<Folder> Folders
        {
            get { return folders; }
            set { folders = value; }
        }

        public List<Label2> Labels
        {
            get { return labels; }
            set { labels = value; }
        }

        /// <summary>
        /// Returns the first folder whose name matches by ordinal comparison ignoring case, so
        /// "inbox" finds "INBOX"; returns null when none matches or when Folders has been set to
        /// null.
        /// </summary>
        public Folder FindFolder(string name)
        {
            if (Folders != null) 
            {
                foreach (Folder folder in Folders) 
                {
                    if (String.Compare(folder.Name, name, StringComparison.OrdinalIgnoreCase) == 0) 
                    {
                        return folder;
                    }
                }
            }
            return null;
        }

    }
}
