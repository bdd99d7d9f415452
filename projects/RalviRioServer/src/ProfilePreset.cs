/// <summary>
/// Which mailbox of a Microsoft 365 user a profile reads besides the primary one (the client and the configuration
/// program call it MailboxKind).
/// </summary>
internal enum ProfilePreset
{
    None = 0,
    PublicFolders = 1,
    ArchiveMailbox = 2,
}
