/*
 * Connector for Microsoft 365 in the global cloud. It creates the global batch import, export and
 * single import profiles and supplies their display names, image key and internal name.
 */
using RalviRio.Common.Interfaces;

internal sealed class Microsoft365GlobalConnector2
    : Connector
{
    public override string GetDisplayName()
    {
        return global::RalviRio.Connectors.Microsoft365.Global.SR.DisplayName;
    }

    public override string GetImageKey()
    {
        // Uses the same image key as the China connector.
        return "Microsoft365";
    }

    public override string GetInternalName()
    {
        // Distinguishes this connector from the China one, whose internal name is MS365GraphChina.
        return "MS365GraphGlobal";
    }

    public override ImportProfileBase CreateBatchImportProfile(IServerContext host)
    {
        return new Microsoft365GlobalBatchImportProfile2(host);
    }

    public override ExportProfile CreateExportProfile(IServerContext host)
    {
        return new Microsoft365GlobalExportProfile2(host);
    }

    public override ImportProfile2 CreateImportProfile(IServerContext host)
    {
        return new Microsoft365GlobalImportProfile2(host);
    }

    #region Service Receiving Infos

    public static string SRDisplayNameBatch => global::RalviRio.Connectors.Microsoft365.Global.SR.DisplayNameBatch;
    #endregion
}
