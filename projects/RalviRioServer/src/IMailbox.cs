using System;
using System.IO;

/// <summary>
/// A source or target mailbox of a connector profile: its folder tree, the messages of the selected
/// folder (EnumMessages, then NextMessage until null), and reading, writing and deleting messages.
/// </summary>
internal interface IMailbox : IDisposable
{
    AccessMode SupportMask { get; }

    bool IsReady { get; }

    FolderTree GetFolders();

    object CreateFolder(object parentKey, string name);

    void SelectFolder(object key);

    bool IsReadOnlyFolder { get; }

    void CreateMessage(Stream stream, DateTime? internalDate);

    int EnumMessages(IMessageCallback callback);

    MessageEntry NextMessage();

    void GetMessage(object key, Stream stream);

    void DeleteMessage(object key);

    void Purge();

    void SetMessageStoreHint(object key, string storeHint);

    void CancelAsync();
}

/// <summary>
/// How a mailbox's messages can be reached.
/// </summary>
[Flags]
internal enum AccessMode
{
    None = 0,
    RandomAccess = 1,
}

/// <summary>
/// Passed to IMailbox.EnumMessages by the worker that reads the mailbox.
/// </summary>
internal interface IMessageCallback
{
}

/// <summary>
/// One message listed by IMailbox.NextMessage: its key for GetMessage/DeleteMessage and what the
/// worker needs to decide whether and where to archive it.
/// </summary>
internal sealed class MessageEntry
{
    public object Key { get; set; }

    public string DisplayName { get; set; }

    public DateTime DateUtc { get; set; }

    public string NormalizedMessageID { get; set; }

    public string NormalizedHeaderHash { get; set; }

    public bool IsRead { get; set; }

    public bool IsSent { get; set; }

    public bool IsFlaggedOrFollowUpRequired { get; set; }

    public string OverrideFolder { get; set; }

    public bool DeliveryInfoAvailable { get; set; }

    public string[] DeliverySenderEmailAddresses { get; set; }

    public string[] DeliveryRecipientEmailAddresses { get; set; }

    public string[] DeliveryRecipientPop3UserNames { get; set; }
}
