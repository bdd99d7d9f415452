/// <summary>
/// Single-mailbox Graph import profile for the global cloud. It takes authority URL, Graph base URL
/// and scope from EndpointRegistry's global endpoints, reports the global environment and
/// connector, and shows the global display name.
/// </summary>
internal sealed class Microsoft365GlobalImportProfile2
    : Microsoft365ImportProfileBase2
{
    public Microsoft365GlobalImportProfile2(IServerContext host)
        : base(host)
    {
    }

public override string GetDisplayName()
    {
        return global::RalviRio.Connectors.Microsoft365.Global.SR.DisplayName;
    }

    protected override Connector CreateConnector()
    {
        return new Microsoft365GlobalConnector2();
    }

    protected override string AuthorityBaseUrl => EndpointRegistry.GlobalEndpoints.AuthorityBaseUrl;
    protected override string GraphApiBaseUrl => EndpointRegistry.GlobalEndpoints.GraphApiBaseUrl;
    protected override string GraphApiScope => EndpointRegistry.GlobalEndpoints.GraphApiScope;

    public override EndpointRegistry.CloudEnvironment Environment => EndpointRegistry.CloudEnvironment.Global;
}
