/// <summary>
/// Batch import profile for the China cloud. It ties the shared batch logic to the China connector,
/// creates a China single-mailbox import profile for each user, runs with the Microsoft 365 batch
/// worker and shows the China batch display name.
/// </summary>
internal sealed class Microsoft365ChinaBatchImportProfile2
    : Microsoft365BatchImportProfileBase2
{
    public Microsoft365ChinaBatchImportProfile2(IServerContext host)
        : base(host)
    {
    }

    protected override Connector CreateConnector()
    {
        return new Microsoft365ChinaConnector2();
    }

    protected override Microsoft365ImportProfileBase2 GetImportProfile(IServerContext host)
    {
        return new Microsoft365ChinaImportProfile2(host);
    }

    public override ProfileWorker CreateWorker()
    {
        return new Microsoft365BatchImportWorker2(this);
    }

    public override string GetDisplayName()
    {
        return Microsoft365ChinaConnector2.SRDisplayNameBatch;
    }
}
