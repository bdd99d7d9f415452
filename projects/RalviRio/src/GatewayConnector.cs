/// <summary>
/// Registers the gateway connector with a fixed internal name and image key and a display name
/// built from the gateway product name, and it creates single gateway import profiles.
/// </summary>
internal class GatewayConnector : Connector
{
    public override string GetInternalName()
    {
        return "Gateway";
    }

    public override string GetDisplayName()
    {
        return RalviRio.Connectors.Gateway.SR.WizardGatewayTitle(ProductInfo.GetGatewayName());
    }

    public override ImportProfile2 CreateImportProfile(IServerContext host)
    {
        return new GatewayImportProfile(host);
    }

    public override string GetImageKey()
    {
        return "ZaldeLio";
    }
}
