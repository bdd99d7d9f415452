/*
 * Export profile for the China cloud. The base class holds the export logic, and this subclass
 * supplies only the China connector, the worker, and the authority URL, EWS scope and AutoDiscover
 * values taken from EndpointRegistry.ChinaEndpoints.
 */
using RalviRio.Connectors.Microsoft365.China;

sealed class Microsoft365ChinaExportProfile : Microsoft365ExportProfileBase
{
    public Microsoft365ChinaExportProfile(IServerContext host)
        : base(host)
    {
    }

    public override ExportWorker CreateExportWorker()
    {
        // The global profile uses this same worker type, so the two regions differ only in the
        // endpoint values below.
        return new Microsoft365ExportWorker(this);
    }

    protected override Connector CreateConnector()
    {
        return new Microsoft365ChinaConnector();
    }

    protected override string AuthorityBaseUrl
    {
        get
        {
           return EndpointRegistry.ChinaEndpoints.AuthorityBaseUrl;
        }
    }

    protected override string EwsApiScope
    {
        get
        {
            return EndpointRegistry.ChinaEndpoints.EwsApiScope;
        }
    }

    public override string AutoDiscoverV2UrlTemplate
    {
        get
        {
            return EndpointRegistry.ChinaEndpoints.AutoDiscoverV2UrlTemplate;
        }
    }

    public override string AutoDiscoverDomainName
    {
        get
        {
            return EndpointRegistry.ChinaEndpoints.AutoDiscoverDomainName;
        }
    }
}
