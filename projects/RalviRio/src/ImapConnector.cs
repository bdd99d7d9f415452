/// <summary>
/// Connector for IMAP that supplies a fixed internal name, a localized display name and the
/// "GlobeDown" image key. It also creates the single import, batch import and export profiles, each
/// built around the given server context.
/// </summary>
sealed class ImapConnector : Connector
{
    public override string GetInternalName()
    {
        return "IMAP";
    }

    public override string GetDisplayName()
    {
        return RalviRio.Connectors.Imap.SR.DisplayName;
    }

    public override ImportProfile2 CreateImportProfile(IServerContext host)
    {
        return new ImapImportProfile(host);
    }

    public override ImportProfileBase CreateBatchImportProfile(IServerContext host)
    {
        return new ImapBatchImportProfile(host);
    }

    public override ExportProfile CreateExportProfile(IServerContext host)
    {
        return new ImapExportProfile(host);
    }

    public override string GetImageKey()
    {
        return "GlobeDown";
    }
}
