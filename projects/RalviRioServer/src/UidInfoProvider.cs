/*
 * Keeps a per-folder IMAP UID mapping table inside a container file and updates it with a message
 * list. Each call opens the container or recreates it if opening fails, loads the folder's stored
 * table or starts a new one, maps the messages, and writes the table back under the folder's name.
 * A single static lock runs all calls one at a time across the process.
 */
using System;
using System.IO;
using RalviRio.Core;

internal static class UidInfoProvider
{
    public static void ProvideUniqueIdInfo(string path, string folder, MessageList messageList)
    {
        if (path == null)
        {
            throw new ArgumentNullException(nameof(path));
        }

        if (messageList == null)
        {
            throw new ArgumentNullException(nameof(messageList));
        }

        lock (PragmaLockObj)
        {
            ContainerFile volume = null;

            try
            {
                try
                {
                    Logger.Info("IMAP Server is trying to open / create file $...", path);
                    volume = new ContainerFile(path);
                }
                catch
                {
                    // If the container cannot be opened it is deleted and recreated empty, so the
                    // tables of all folders in it are lost and rebuilt from scratch.
                    Logger.Info("IMAP Server is re-creating file $...", path);
                    FileOperations.DeleteFile(path);
                    ContainerFile.Create(path);
                    volume = new ContainerFile(path);
                }

                ImapUidMap map;
                try
                {
                    Logger.Info("IMAP Server will now open the existing UID mapping table for folder $...", folder);
                    using (Stream stream = volume.OpenStreamReadOnly(folder))
                    {
                        map = ImapUidMap.CreateFromStream(stream);
                    }
                }
                catch
                {
                    Logger.Info("IMAP Server will now create a new UID mapping table for folder $...", folder);
                    map = ImapUidMap.CreateNew();
                }

                map.Map(messageList);
                using (MSMemoryStream stream = new MSMemoryStream())
                {
                    map.WriteToStream(stream);
                    // The table is serialized to memory first and rewound so CreateStream receives
                    // its full length from the start.
                    stream.Seek(0, SeekOrigin.Begin);

                    volume.CreateStream(folder, stream, stream.Length);
                }
            }
            finally
            {
                DisposeHelper.DisposeAndNull(ref volume);
            }
        }
    }

    private static readonly object PragmaLockObj = new object();
}
