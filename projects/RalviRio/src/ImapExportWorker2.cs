/// <summary>
/// Mailbox export worker that adds nothing to its base beyond taking the IMAP export profile.
/// </summary>
internal sealed class ImapExportWorker2
    : MailboxExportWorkerBase
{
    public ImapExportWorker2(ImapExportProfileBase exportProfile)
        : base(exportProfile)
    {
    }
}
