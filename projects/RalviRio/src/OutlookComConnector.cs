/// <summary>
/// Connector for OutlookCom imports. It provides an internal name, a display name and an image key,
/// and of the profile factories overrides only the single import profile.
/// </summary>
sealed class OutlookComConnector : Connector
{
    public override string GetInternalName()
    {
        return "OutlookCom";
    }

    public override string GetDisplayName()
    {
        return RalviRio.Connectors.OutlookCom.SR.DisplayName;
    }

    public override ImportProfile2 CreateImportProfile(IServerContext host)
    {
        return new OutlookComImportProfile(host);
    }

    public override string GetImageKey()
    {
        return "Outlook";
    }
}
