/*
 * Connector for Outlook.com mailboxes that provides internal name, display name and image key, and
 * creates import profiles only.
 */
using RalviRio.Connectors.OutlookCom;

internal sealed class OutlookComConnector : ConnectorBase
{
    public override string GetInternalName()
    {
        return "OutlookCom";
    }

    public override string GetDisplayName()
    {
        return RalviRio.Connectors.OutlookCom.SR.DisplayName;
    }

    public override ImportProfileBase CreateImportProfile( ProfileHost2 host )
    {
        return new OutlookComImportProfile( host );
    }

    public override string GetImageKey()
    {
        return "Outlook";
    }
}
