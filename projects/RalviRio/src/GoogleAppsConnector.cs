/// <summary>
/// Connector for Google Workspace accounts reached through a service account. It names itself
/// "GoogleApps" and builds single import and export profiles with service-account login, as well as
/// batch import profiles. Its static default folder names come from resources and form the end of
/// the default target folder patterns in both Google import profiles.
/// </summary>
internal sealed class GoogleAppsConnector : Connector
{
    public override string GetInternalName()
    {
        return "GoogleApps";
    }

    public override string GetDisplayName()
    {
        return RalviRio.Connectors.GoogleApps.SR.DisplayNameGoogleApps;
    }

    public override ImportProfile2 CreateImportProfile(IServerContext host)
    {
        return new GoogleAppsImportProfile(host, OAuthClientType.OAuthServiceAccount);
    }

    public override ImportProfileBase CreateBatchImportProfile(IServerContext host)
    {
        return new GoogleAppsBatchImportProfile(host);
    }

    public override ExportProfile CreateExportProfile(IServerContext host)
    {
        return new GoogleAppsExportProfile(host, OAuthClientType.OAuthServiceAccount);
    }

    public override string GetImageKey()
    {
        return "GoogleMail";
    }
    public static string DefaultInboxTargetFolder()
    {
        return RalviRio.Connectors.GoogleApps.SR.DefaultInboxTargetFolder;
    }

    public static string DefaultSentItemsTargetFolder()
    {
        return RalviRio.Connectors.GoogleApps.SR.DefaultSentItemsTargetFolder;
    }
}
