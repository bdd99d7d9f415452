/// <summary>
/// China-cloud counterpart of the Microsoft 365 batch profile: supplies the China connector and
/// Microsoft365ChinaImportProfile children, runs through the shared Microsoft365BatchWorker, and
/// chooses its display name from the China resources by the archive-mailbox flag.
/// </summary>
internal sealed class Microsoft365ChinaBatchProfile : Microsoft365BatchProfileBase
{
    public Microsoft365ChinaBatchProfile( ProfileHost2 host )
        : base( host )
    {
    }

    public Microsoft365ChinaBatchProfile( ProfileHost2 host, ProfilePreset presets )
        : base( host, presets )
    {
    }

    protected override ConnectorBase CreateConnector()
    {
        return new Microsoft365ChinaConnector();
    }

    protected override Microsoft365ImportProfileBase GetImportProfile( ProfileHost2 host )
    {
        return new Microsoft365ChinaImportProfile( host );
    }

    public override IWorker CreateWorker()
    {
        return new Microsoft365BatchWorker( this );
    }

    public override string GetDisplayName()
    {
        // Archive-mailbox batches use their own name; every other batch uses the plain China batch
        // name.
        if ( ArchiveMailbox )
        {
            return Microsoft365ChinaConnector.SRDisplayNameArchiveMailboxBatch;
        }

        return Microsoft365ChinaConnector.SRDisplayNameBatch;
    }
}
