/*
 * Shares one loaded message list per user and folder among all IMAP sessions, and counts
 * references so the list stays cached while any session holds it. GetFolderContents first checks
 * the cache under a lock. If the folder is absent, it loads and sorts the list outside the lock,
 * then checks again before inserting. ReleaseFolderContents decrements the count and drops the
 * entry when it reaches zero. Each GetFolderContents call must be matched by exactly one
 * ReleaseFolderContents call with the returned context, or the entry stays cached.
 */
using System;
using System.Collections.Generic;
using RalviRio.Common.Types;

internal sealed class FolderContentsProvider
{
    #region Methods for StoreService

    /// <summary>
    /// The key pairs user name with folder name, so two users' folders of the same name stay apart.
    /// All access is guarded by lock(this).
    /// </summary>
    private Dictionary<KeyValuePair<string, string>, MailboxContext> _dict = new Dictionary<KeyValuePair<string, string>, MailboxContext>();

    public MailboxContext GetFolderContents(SessionContext service, string folder)
    {
        Logger.Info("IMAP Server will now retrieve the contents of folder $...", folder);

        MailboxContext fc;
        var userName = service.SessionGetUserName();
        var key = new KeyValuePair<string, string>(userName, folder);
        // Fast path: another session of the same user already has this folder open, so the cached
        // context is reused and its count raised.
        lock (this)
        {
            if (_dict.TryGetValue(key, out fc))
            {
                System.Threading.Interlocked.Increment(ref fc.__RefCount);
                Logger.Info("IMAP Server will use the IMAP folder opened by another session of the same user. New reference count is $.", fc.__RefCount);
                return fc;
            }
        }

        //retrieve the message list
        var messageList = service.MessageListImap(folder);

        //fill UniqueIds from the store and sort
        var uniqueIds = messageList.UniqueIdList;
        // Pairs each message with the unique id at the same position in UniqueIdList, so the ids
        // move with their messages through the sort.
        for (int i = 0; i < messageList.Count; i++)
        {
            var mii = messageList[i];
            mii.__UniqueId = uniqueIds[i];
            messageList[i] = mii;
        }
        // Sorting by unique id and then writing the ids back keeps the messages and UniqueIdList
        // in the same ascending order. For example, ids 7,3,5 become messages ordered 3,5,7 and a
        // list of 3,5,7.
        messageList.Sort(CompareByUniqueId);
        for (int i = 0; i < messageList.Count; i++)
        {
            uniqueIds[i] = messageList[i].__UniqueId;
        }

        //create IMAP folder
        lock (this)
        {
            // The check is repeated because the list was loaded outside the lock. If another
            // session inserted this folder meanwhile, its context is returned and the list just
            // loaded is discarded.
            if (_dict.TryGetValue(key, out fc))
            {
                System.Threading.Interlocked.Increment(ref fc.__RefCount);
                Logger.Info("IMAP Server will use the IMAP folder opened by another session of the same user. New reference count is $.", fc.__RefCount);
                return fc;
            }
            else
            {
                fc = new MailboxContext(userName, folder, messageList);
                // A new context starts with one reference, held by this caller.
                System.Threading.Interlocked.Exchange(ref fc.__RefCount, 1);
                _dict.Add(key, fc);
                return fc;
            }
        }
    }

    private static int CompareByUniqueId(ImapMessage a, ImapMessage b)
    {
        return a.__UniqueId.CompareTo(b.__UniqueId);
    }

    public void ReleaseFolderContents(MailboxContext folderContents)
    {
        // A null context does nothing.
        if (folderContents != null)
        {
            Logger.Info("IMAP Server is releasing the contents of folder $...", folderContents.Folder);
            lock (this)
            {
                int rc = System.Threading.Interlocked.Decrement(ref folderContents.__RefCount);
                Logger.Info("New reference count is $.", rc);
                // At zero no session holds the folder, so the entry is removed and the next
                // GetFolderContents reloads the list from the store.
                if (rc == 0)
                {
                    var key = new KeyValuePair<string, string>(folderContents.UserName, folderContents.Folder);
                    _dict.Remove(key);
                }
            }
        }
    }

    #endregion
}
