/// <summary>
/// Mailbox variants: none, public folders or an archive mailbox; None is zero.
/// </summary>
internal enum MailboxKind
{
    None = 0,
    PublicFolders = 1,
    ArchiveMailbox = 2
}
