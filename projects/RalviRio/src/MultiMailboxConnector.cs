/*
 * Registers the generic multi-mailbox connector: its internal name, localized display name and
 * image key, and a factory for the multi-mailbox batch import profile.
 */
using RalviRio.Common.Types;

internal sealed class MultiMailboxConnector : Connector
{
    public override string GetInternalName()
    {
        return "MultiMailbox";
    }

    public override string GetDisplayName()
    {
        return RalviRio.Connectors.MultiMailbox.SR.DisplayName;
    }

    public override ImportProfileBase CreateBatchImportProfile(IServerContext host)
    {
        return new MultiMailboxImportProfile(host);
    }

    public override string GetImageKey()
    {
        return "GlobeDown";
    }
}
