/// <summary>
/// Single-mailbox Graph import profile for the China cloud. It takes authority URL, Graph base URL
/// and scope from EndpointRegistry's China endpoints, reports the China environment and connector,
/// and shows the China display name.
/// </summary>
internal sealed class Microsoft365ChinaImportProfile2
    : Microsoft365ImportProfileBase2
{
    public Microsoft365ChinaImportProfile2(IServerContext host)
        : base(host)
    {
    }

public override string GetDisplayName()
    {
        return global::RalviRio.Connectors.Microsoft365.China.SR.DisplayName;
    }

    protected override Connector CreateConnector()
    {
        return new Microsoft365ChinaConnector2();
    }

    protected override string AuthorityBaseUrl => EndpointRegistry.ChinaEndpoints.AuthorityBaseUrl;
    protected override string GraphApiBaseUrl => EndpointRegistry.ChinaEndpoints.GraphApiBaseUrl;
    protected override string GraphApiScope => EndpointRegistry.ChinaEndpoints.GraphApiScope;

    public override EndpointRegistry.CloudEnvironment Environment => EndpointRegistry.CloudEnvironment.China;
}
