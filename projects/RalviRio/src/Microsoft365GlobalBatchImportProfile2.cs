/// <summary>
/// Batch import profile for the global cloud. It ties the shared batch logic to the global
/// connector, creates a global single-mailbox import profile for each user, runs with the Microsoft
/// 365 batch worker and shows the global batch display name.
/// </summary>
internal sealed class Microsoft365GlobalBatchImportProfile2
    : Microsoft365BatchImportProfileBase2
{
    public Microsoft365GlobalBatchImportProfile2(IServerContext host)
        : base(host)
    {
    }

    protected override Connector CreateConnector()
    {
        return new Microsoft365GlobalConnector2();
    }

    protected override Microsoft365ImportProfileBase2 GetImportProfile(IServerContext host)
    {
        return new Microsoft365GlobalImportProfile2(host);
    }

    public override ProfileWorker CreateWorker()
    {
        return new Microsoft365BatchImportWorker2(this);
    }

    public override string GetDisplayName()
    {
        return Microsoft365GlobalConnector2.SRDisplayNameBatch;
    }
}
