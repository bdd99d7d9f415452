/*
 * Export profile for the global cloud. The base class holds the export logic, and this subclass
 * supplies only the global connector, the worker, and the authority URL, EWS scope and
 * AutoDiscover values taken from EndpointRegistry.GlobalEndpoints.
 */
using RalviRio.Connectors.Microsoft365.Global;

sealed class Microsoft365GlobalExportProfile : Microsoft365ExportProfileBase
{
    public Microsoft365GlobalExportProfile(IServerContext host)
        : base(host)
    {
    }

    public override ExportWorker CreateExportWorker()
    {
        // The China profile uses this same worker type, so the two regions differ only in the
        // endpoint values below.
        return new Microsoft365ExportWorker(this);
    }

    protected override Connector CreateConnector()
    {
        return new Microsoft365GlobalConnector();
    }

    protected override string AuthorityBaseUrl
    {
        get
        {
            return EndpointRegistry.GlobalEndpoints.AuthorityBaseUrl;
        }
    }

    protected override string EwsApiScope
    {
        get
        {
            return EndpointRegistry.GlobalEndpoints.EwsApiScope;
        }
    }

    public override string AutoDiscoverV2UrlTemplate
    {
        get
        {
            return EndpointRegistry.GlobalEndpoints.AutoDiscoverV2UrlTemplate;
        }
    }

    public override string AutoDiscoverDomainName
    {
        get
        {
            return EndpointRegistry.GlobalEndpoints.AutoDiscoverDomainName;
        }
    }
}
