/// <summary>
/// Holds a user name, a folder and that folder's MessageList as read-only values, plus a public
/// __RefCount counter that this class itself never changes.
/// </summary>
internal sealed class MailboxContext
{
    private string _userName;
    private string _folder;
    private MessageList _messageList;
    public int __RefCount;

    public MailboxContext(string userName, string folder, MessageList messageList)
    {
        _userName = userName;
        _folder = folder;
        _messageList = messageList;
    }

    public string UserName => _userName;

    public string Folder => _folder;

    public MessageList MessageList => _messageList;
}
