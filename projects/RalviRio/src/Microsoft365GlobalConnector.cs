/*
 * Describes the global Microsoft 365 connector: display names from the global resources, an image
 * key, an internal name, and factories for batch import, export and single import profiles. The
 * static properties give the batch profile its names without needing a connector instance.
 */
using RalviRio.Connectors.Microsoft365.Global;

sealed class Microsoft365GlobalConnector : Connector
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
        // The China connector returns the same image key.
        return "Microsoft365";
    }

    public override string GetInternalName()
    {
        // Here the internal name equals the image key; the China connector's internal name is
        // different.
        return "Microsoft365";
    }

    public override ImportProfileBase CreateBatchImportProfile(IServerContext host)
    {
        // Made without presets, so a new batch profile starts in mailbox mode with ArchiveMailbox
        // off.
        return new Microsoft365GlobalBatchImportProfile(host);
    }

    public override ExportProfile CreateExportProfile(IServerContext host)
    {
        return new Microsoft365GlobalExportProfile(host);
    }

    public override ImportProfile2 CreateImportProfile(IServerContext host)
    {
        return new Microsoft365GlobalImportProfile(host);
    }

    public static string SRDisplayNameBatch
    {
        get
        {
            return RalviRio.Connectors.Microsoft365.Global.SR.DisplayNameBatch;
        }
    }

    public static string SRDisplayNameArchiveMailboxBatch
    {
        get
        {
            return RalviRio.Connectors.Microsoft365.Global.SR.DisplayNameArchiveMailboxBatch;
        }
    }
}
