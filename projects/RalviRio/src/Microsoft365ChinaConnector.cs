/*
 * Describes the China Microsoft 365 connector: display names from the China resources, an image
 * key, an internal name, and factories for batch import, export and single import profiles. The
 * static properties give the batch profile its names without needing a connector instance.
 */
using RalviRio.Connectors.Microsoft365.China;

sealed class Microsoft365ChinaConnector : Connector
{
    public override string GetDisplayName()
    {
        return RalviRio.Connectors.Microsoft365.China.SR.DisplayName;
    }

    public string GetDisplayNamePublicFolders()
    {
        return RalviRio.Connectors.Microsoft365.China.SR.DisplayNamePublicFolders;
    }

    public string GetDisplayNameArchiveMailbox()
    {
        return RalviRio.Connectors.Microsoft365.China.SR.DisplayNameArchiveMailbox;
    }

    public override string GetImageKey()
    {
        // The global connector returns the same image key.
        return "Microsoft365";
    }

    public override string GetInternalName()
    {
        // Unlike the image key, this differs from the global connector's internal name, which
        // keeps the two connectors apart wherever this name is compared.
        return "M365China";
    }

    public override ImportProfileBase CreateBatchImportProfile(IServerContext host)
    {
        // Made without presets, so a new batch profile starts in mailbox mode with ArchiveMailbox
        // off.
        return new Microsoft365ChinaBatchImportProfile(host);
    }

    public override ExportProfile CreateExportProfile(IServerContext host)
    {
        return new Microsoft365ChinaExportProfile(host);
    }

    public override ImportProfile2 CreateImportProfile(IServerContext host)
    {
        return new Microsoft365ChinaImportProfile(host);
    }

    public static string SRDisplayNameBatch
    {
        get
        {
            return RalviRio.Connectors.Microsoft365.China.SR.DisplayNameBatch;
        }
    }

    public static string SRDisplayNameArchiveMailboxBatch
    {
        get
        {
            return RalviRio.Connectors.Microsoft365.China.SR.DisplayNameArchiveMailboxBatch;
        }
    }
}
