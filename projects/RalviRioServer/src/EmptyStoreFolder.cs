/*
 * Presents a mailbox with no messages to the IMAP layer. The count is zero, the unique-id list is
 * empty, the validity and next unique id are both 1, and a search matches nothing. Every
 * per-message accessor throws ArgumentOutOfRangeException, because no index can be valid when the
 * count is zero. Dispose has nothing to release.
 */
using System;
using System.IO;
using Rebex.Net;

internal sealed class EmptyStoreFolder : IImapFolder, IDisposable
{
    #region Constructor and Disposer

    public EmptyStoreFolder()
    {
    }

    #endregion

    #region Properties

    public int GetMessageCount() { return 0; }

    public int GetUniqueIdValidity() { return 1; }

    public int GetNextUniqueId() { return 1; }

    public int[] GetUniqueIdList() { return new int[0]; }

    public long GetMessageEstimatedSize(int index)
    {
        throw new ArgumentOutOfRangeException("index");
    }

    public long GetMessageSize(int index)
    {
        throw new ArgumentOutOfRangeException("index");
    }

    public DateTime GetMessageInternalDate(int index)
    {
        throw new ArgumentOutOfRangeException("index");
    }

    public Stream GetMessageStream(int index, MessageParts content)
    {
        throw new ArgumentOutOfRangeException("index");
    }

    public IMimeEntity GetMessageMimeEntity(int index, MimeEntityScope content)
    {
        throw new ArgumentOutOfRangeException("index");
    }

    /// <summary>
    /// Returns an empty array, not null, to report a search that ran and matched nothing;
    /// StoreFolder.Search uses null for a search shape it cannot handle.
    /// </summary>
    public int[] Search(ImapSearchParameter searchParameter)
    {
        return new int[0];
    }

    public void Dispose()
    {
    }

    #endregion
}
