/// <summary>
/// Export worker for the Exchange profile; it keeps a typed reference alongside the one given to
/// the base class.
/// </summary>
internal sealed class ExchangeExportWorker : MailboxExportWorkerBase
{
    private ExchangeExportProfile exchangeExportProfile;

    public ExchangeExportWorker(ExchangeExportProfile exchangeExportProfile) : base(exchangeExportProfile)
    {
        this.exchangeExportProfile = exchangeExportProfile;
    }
}
