/*
 * Registers the MDaemon connector by its internal name, display name and image key, and builds its
 * batch imports with the shared multi-mailbox import profile.
 */
using RalviRio.Common.Types;

internal sealed class MDaemonConnector : Connector
{
    public override string GetInternalName()
    {
        return "MDaemon";
    }

    public override string GetDisplayName()
    {
        return RalviRio.Connectors.MDaemon.SR.DisplayNameMulti;
    }

    public override ImportProfileBase CreateBatchImportProfile(IServerContext host)
    {
        // return the profile reused from MultiMailbox.
        return new MultiMailboxImportProfile(host);
    }

    public override string GetImageKey()
    {
        return "MDaemon";
    }
}
