/*
 * Batch import profile for the China Microsoft 365 cloud. It puts the shared batch logic together
 * with the China connector and creates Microsoft365ChinaImportProfile children, so each per-user
 * profile it produces uses the China endpoints.
 */
using System.Windows.Forms;
using RalviRio.Connectors.Microsoft365.China;

sealed class Microsoft365ChinaBatchImportProfile : Microsoft365BatchImportProfileBase
{
    public Microsoft365ChinaBatchImportProfile(IServerContext host) : base(host)
    {
    }
    public Microsoft365ChinaBatchImportProfile(IServerContext host, MailboxKind presets) : base(host, presets)
    {
    }

    protected override Connector CreateConnector()
    {
        return new Microsoft365ChinaConnector();
    }

    /// <summary>
    /// Called by the base class once per selected user, and it returns a new instance on each call.
    /// </summary>
    protected override Microsoft365ImportProfileBase GetImportProfile(IServerContext host)
    {
        return new Microsoft365ChinaImportProfile(host);
    }

    public override ProfileWorker CreateWorker()
    {
        return new Microsoft365BatchImportWorker(this);
    }

    /// <summary>
    /// The name follows ArchiveMailbox, which the archive preset turns on in the base constructor.
    /// </summary>
    public override string GetDisplayName()
    {
        if (this.ArchiveMailbox)
        {
            return Microsoft365ChinaConnector.SRDisplayNameArchiveMailboxBatch;
        }
        else
        {
            return Microsoft365ChinaConnector.SRDisplayNameBatch;
        }
    }
}
