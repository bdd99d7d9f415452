/*
 * Describes the "Proxy" connector: its display name comes from the SR resource class, and its
 * import profile is a ProxyImportProfile built for the given server context.
 */
using RalviRio.Common;

/// <summary>
/// Proxy Connector.
/// </summary>
internal sealed class ProxyConnector : Connector {

    public override string GetInternalName() {
        return "Proxy";
    }

    public override string GetDisplayName() {
        return RalviRio.Connectors.Proxy.SR.DisplayName;
    }

    public override string GetImageKey() {
        return "ZaldeLio";
    }

    public override ImportProfile2 CreateImportProfile(IServerContext host) {
        return new ProxyImportProfile(host);
    }
}
