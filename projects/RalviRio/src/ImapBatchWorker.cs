/// <summary>
/// Batch import worker for IMAP that passes its profile to the base class and also keeps it.
/// </summary>
sealed class ImapBatchWorker : BatchImportWorkerBase
{
    ImapBatchImportProfile imapBatchImportProfile;

    public ImapBatchWorker(ImapBatchImportProfile imapBatchImportProfile)
        : base(imapBatchImportProfile)

    {
        this.imapBatchImportProfile = imapBatchImportProfile;
    }
}
