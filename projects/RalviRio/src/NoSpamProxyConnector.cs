/// <summary>
/// Gateway connector variant whose import profiles are gateway profiles with SourceType set to
/// SourceKind.NoSpamProxy, and such profiles report this connector back.
/// </summary>
internal sealed class NoSpamProxyConnector : GatewayConnector
{
    public override string GetInternalName()
    {
        return "NoSpamProxy";
    }

    public override string GetDisplayName()
    {
        return "NoSpamProxy";
    }

    public override ImportProfile2 CreateImportProfile(IServerContext host)
    {
        return new GatewayImportProfile(host) { SourceType = GatewayImportProfile.SourceKind.NoSpamProxy };
    }

    public override string GetImageKey()
    {
        return "NoSpamProxy";
    }
}
