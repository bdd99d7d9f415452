/*
 * Describes the Microsoft 365 connector to the host. It supplies display names from the
 * global-cloud resource strings, the literal "Microsoft365" as both image key and internal name,
 * and factories that build its batch, export and import profiles on the given ProfileHost2.
 */
using RalviRio.Connectors.Microsoft365.Global;

internal sealed class Microsoft365Connector : ConnectorBase
{
    public override string GetDisplayName()
    {
        return RalviRio.Connectors.Microsoft365.Global.SR.DisplayName;
    }

    public string GetDisplayNamePublicFolders()
    {
        return RalviRio.Connectors.Microsoft365.Global.SR.DisplayNamePublicFolders;
    }

    public string GetDisplayNameArchiveMailbox()
    {
        return RalviRio.Connectors.Microsoft365.Global.SR.DisplayNameArchiveMailbox;
    }

    public override string GetImageKey()
    {
        return "Microsoft365";
    }

    public override string GetInternalName()
    {
        return "Microsoft365";
    }

    /// <summary>
    /// Each factory returns a new profile bound to the host passed in; the connector itself keeps
    /// no state.
    /// </summary>
    public override BatchImportProfileBase CreateBatchImportProfile( ProfileHost2 host )
    {
        return new Microsoft365BatchProfile( host );
    }

    public override ExportProfileBase CreateExportProfile( ProfileHost2 host )
    {
        return new Microsoft365ExportProfile( host );
    }

    public override ImportProfileBase CreateImportProfile( ProfileHost2 host )
    {
        return new Microsoft365ImportProfile( host );
    }

    /// <summary>
    /// Static, so the batch display names can be read without creating a connector.
    /// </summary>
    public static string SRDisplayNameBatch
    {
        get { return RalviRio.Connectors.Microsoft365.Global.SR.DisplayNameBatch; }
    }

    public static string SRDisplayNameArchiveMailboxBatch
    {
        get { return RalviRio.Connectors.Microsoft365.Global.SR.DisplayNameArchiveMailboxBatch; }
    }
}
