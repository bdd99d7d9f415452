/*
 * Abstracts a mail store whose folders and messages are addressed by opaque key objects.
 * SelectFolder sets the current folder, EnumMessages and NextMessage walk it, and SupportMask
 * flags which optional operations apply.
 */
using System;
using System.IO;

internal interface IRalviRio : IDisposable
{
    StoreCapabilities SupportMask { get; }
    bool IsReady { get; }
    StoreFolderList GetFolders();
    object CreateFolder(object parentKey, string name);
    void SelectFolder(object key);
    bool IsReadOnlyFolder { get; }
    void CreateMessage(Stream stream, DateTime? internalDate);
    int EnumMessages(ProgressCallback callback);
    MailInfo NextMessage();
    void GetMessage(object key, Stream stream);
    void DeleteMessage(object key);
    void SetMessageStoreHint(object key, string storeHint);
    void Purge();
    void CancelAsync();
}
