using RalviRio.Connectors.Microsoft365.Global;

internal sealed class Microsoft365Connector : ConnectorBase
{
    public override string GetDisplayName()
    {
        return SR.DisplayName;
    }

    public string GetDisplayNamePublicFolders()
    {
        return SR.DisplayNamePublicFolders;
    }

    public string GetDisplayNameArchiveMailbox()
    {
        return SR.DisplayNameArchiveMailbox;
    }

    public override string GetImageKey()
    {
        return "Microsoft365";
    }

    public override string GetInternalName()
    {
        return "Microsoft365";
    }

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

    public static string SRDisplayNameBatch
    {
        get { return SR.DisplayNameBatch; }
    }

    public static string SRDisplayNameArchiveMailboxBatch
    {
        get { return SR.DisplayNameArchiveMailboxBatch; }
    }
}
