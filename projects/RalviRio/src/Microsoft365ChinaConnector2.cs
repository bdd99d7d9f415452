/*
 * Connector for Microsoft 365 in the China cloud. It creates the China batch import, export and
 * single import profiles and supplies their display names, image key and internal name.
 */
using RalviRio.Common.Interfaces;

internal sealed class Microsoft365ChinaConnector2
    : Connector
{
    public override string GetDisplayName()
    {
        return global::RalviRio.Connectors.Microsoft365.China.SR.DisplayName;
    }

    public override string GetImageKey()
    {
        // Uses the same image key as the global connector.
        return "Microsoft365";
    }

    public override string GetInternalName()
    {
        // Distinguishes this connector from the global one, whose internal name is
        // MS365GraphGlobal.
        return "MS365GraphChina";
    }

    public override ImportProfileBase CreateBatchImportProfile(IServerContext host)
    {
        return new Microsoft365ChinaBatchImportProfile2(host);
    }

    public override ExportProfile CreateExportProfile(IServerContext host)
    {
        return new Microsoft365ChinaExportProfile2(host);
    }

    public override ImportProfile2 CreateImportProfile(IServerContext host)
    {
        return new Microsoft365ChinaImportProfile2(host);
    }

    #region Service Receiving Infos

    public static string SRDisplayNameBatch => global::RalviRio.Connectors.Microsoft365.China.SR.DisplayNameBatch;
    #endregion
}
