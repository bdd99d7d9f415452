/*
 * Global-cloud Microsoft 365 batch profile: supplies the global connector, creates one
 * Microsoft365ImportProfile per user for the base class, runs through Microsoft365BatchWorker, and
 * picks its display name by the archive-mailbox flag.
 */
using RalviRio.Connectors.Microsoft365;

internal sealed class Microsoft365BatchProfile : Microsoft365BatchProfileBase
{
    public Microsoft365BatchProfile( ProfileHost2 host )
        : base( host )
    {
    }

    public Microsoft365BatchProfile( ProfileHost2 host, ProfilePreset presets )
        : base( host, presets )
    {
    }

    protected override ConnectorBase CreateConnector()
    {
        return new Microsoft365Connector();
    }

    protected override Microsoft365ImportProfileBase GetImportProfile( ProfileHost2 host )
    {
        return new Microsoft365ImportProfile( host );
    }

    public override IWorker CreateWorker()
    {
        return new Microsoft365BatchWorker( this );
    }

    public override string GetDisplayName()
    {
        // Archive-mailbox batches get their own display name; all other batches share the plain
        // batch name.
        if ( ArchiveMailbox )
        {
            return Microsoft365Connector.SRDisplayNameArchiveMailboxBatch;
        }

        return Microsoft365Connector.SRDisplayNameBatch;
    }
}
