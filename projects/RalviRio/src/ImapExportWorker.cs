/// <summary>
/// Mailbox export worker for IMAP that hands its profile to the base class.
/// </summary>
sealed class ImapExportWorker : MailboxExportWorkerBase
{
    ImapExportProfile imapExportProfile;

    public ImapExportWorker(ImapExportProfile imapExportProfile)
    : base(imapExportProfile)
    {
        this.imapExportProfile = imapExportProfile;
    }
}
