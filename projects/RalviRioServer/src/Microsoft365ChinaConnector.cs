/*
 * Connector for the China-operated Microsoft 365 cloud. It takes display names from the China
 * resource set, reuses the "Microsoft365" image key of the global connector, reports the internal
 * name "M365China", and creates China-specific batch, export and import profiles for a given host.
 */
using China = RalviRio.Connectors.Microsoft365.China;

internal sealed class Microsoft365ChinaConnector : ConnectorBase
{
    public override string GetDisplayName()
    {
        return China.SR.DisplayName;
    }

    public string GetDisplayNamePublicFolders()
    {
        return China.SR.DisplayNamePublicFolders;
    }

    public string GetDisplayNameArchiveMailbox()
    {
        return China.SR.DisplayNameArchiveMailbox;
    }

    public override string GetImageKey()
    {
        // Same icon key as the global cloud, so both appear with one image.
        return "Microsoft365";
    }

    public override string GetInternalName()
    {
        // This name, not the image key, tells the China connector apart from the global one.
        return "M365China";
    }

    public override BatchImportProfileBase CreateBatchImportProfile( ProfileHost2 host )
    {
        return new Microsoft365ChinaBatchProfile( host );
    }

    public override ExportProfileBase CreateExportProfile( ProfileHost2 host )
    {
        return new Microsoft365ChinaExportProfile( host );
    }

    public override ImportProfileBase CreateImportProfile( ProfileHost2 host )
    {
        return new Microsoft365ChinaImportProfile( host );
    }

    /// <summary>
    /// Static so batch profiles can fetch their names without creating a connector.
    /// </summary>
    public static string SRDisplayNameBatch
    {
        get { return China.SR.DisplayNameBatch; }
    }

    public static string SRDisplayNameArchiveMailboxBatch
    {
        get { return China.SR.DisplayNameArchiveMailboxBatch; }
    }
}
