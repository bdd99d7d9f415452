/*
 * Batch import profile for the global Microsoft 365 cloud. It puts the shared batch logic together
 * with the global connector and creates Microsoft365GlobalImportProfile children, so each per-user
 * profile it produces uses the global endpoints.
 */
using System.Windows.Forms;
using RalviRio.Connectors.Microsoft365.Global;

sealed class Microsoft365GlobalBatchImportProfile : Microsoft365BatchImportProfileBase
{
    public Microsoft365GlobalBatchImportProfile(IServerContext host) : base(host)
    {
    }
    public Microsoft365GlobalBatchImportProfile(IServerContext host, MailboxKind presets) : base(host, presets)
    {
    }

    protected override Connector CreateConnector()
    {
        return new Microsoft365GlobalConnector();
    }

    protected override Microsoft365ImportProfileBase GetImportProfile(IServerContext host)
    {
        // Called by the base class once per selected user, and it returns a new instance on each
        // call.
        return new Microsoft365GlobalImportProfile(host);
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
            return Microsoft365GlobalConnector.SRDisplayNameArchiveMailboxBatch;
        }
        else
        {
            return Microsoft365GlobalConnector.SRDisplayNameBatch;
        }
    }
}
