/*
 * Routes listing requests to one of several sources based on a selector value read from the
 * PropertyBag, with a different selector key for each method. GetMailboxes passes the whole bag to
 * the chosen source and falls back to DefaultSource for any unmatched value. GetFolders does the
 * same, except that one value throws NotSupportedException and another reads the folder index
 * directly with RalviRioReader.
 */
using System;
using System.Collections.Generic;
using RalviRio;
using Parameters;

namespace Mailbox.Listing
{
    public static class ProviderDispatch
    {
        public static List<MessageRecord> GetMailboxes(PropertyBag parameters)
        {
            // A value matching no case, including null, goes to DefaultSource.
            switch (parameters["fhlDE1LgHF0Q"])
            {
                case "6osBF47mokfR":
                    return ArchiveSource.GetMailboxes(parameters);
                case "0iFNSyDMqp9Y":
                    return MessageQuery.QueryMessages(parameters);
                case "tHZRKa6A352o":
                    return RemoteSource.GetMailboxes(parameters);
                case "Bf9CmL0IunrH":
                    return ServerSource.GetMailboxes(parameters);
                default:
                    return DefaultSource.GetMailboxes(parameters);
            }
        }

        public static FolderInfo[] GetFolders(PropertyBag parameters)
        {
            switch (parameters["CJlTvVdiEjqi"])
            {
                case "MhSgQbpIridO":
                    throw new NotSupportedException();
                case "bOZXapENdvzD":
                {
                    List<FolderInfo> folders = new List<FolderInfo>();
                    // The reader is opened from another entry in the bag and disposed once the
                    // folder index has been read.
                    using (RalviRioReader reader = new RalviRioReader(parameters["1M4zxmL66asJ"]))
                    {
                        FolderIndex index = reader.ReadFolderIndex();
                        foreach (Label2 label in index.Labels)
                        {
                            // One entry per label, carrying that label's count of folders.
                            folders.Add(new FolderInfo(label.Id, label.Name, label.Folders.Count));
                        }
                    }
                    // The order comes from FolderInfo's own comparison, so the returned array is
                    // sorted rather than in index order.
                    folders.Sort();
                    return folders.ToArray();
                }
                case "Xyx7azzfbYFB":
                    return RemoteSource.GetFolders(parameters);
                case "bmRxP8n26rLM":
                    return ServerSource.GetFolders(parameters);
                default:
                    return DefaultSource.GetFolders(parameters);
            }
        }
    }
}
