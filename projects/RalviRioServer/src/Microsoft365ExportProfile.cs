/// <summary>
/// Export profile for the global Microsoft 365 cloud: supplies the global connector and reads its
/// authority, EWS scope and AutoDiscover values from CloudEndpoints.GlobalEndpoints, with the
/// shared Microsoft365ExportWorker doing the export.
/// </summary>
internal sealed class Microsoft365ExportProfile : Microsoft365ExportProfileBase
{
    public Microsoft365ExportProfile( ProfileHost2 host )
        : base( host )
    {

    }

    public override ExportWorker CreateExportWorker()
    {
        return new Microsoft365ExportWorker( this );
    }

    protected override ConnectorBase CreateConnector()
    {
        return new Microsoft365Connector();
    }

    /// <summary>
    /// The four values below come from the global endpoint set; the China profile reads the same
    /// members from ChinaEndpoints.
    /// </summary>
    protected override string AuthorityBaseUrl => CloudEndpoints.GlobalEndpoints.AuthorityBaseUrl;

    protected override string EwsApiScope => CloudEndpoints.GlobalEndpoints.EwsApiScope;

    public override string AutoDiscoverV2UrlTemplate => CloudEndpoints.GlobalEndpoints.AutoDiscoverV2UrlTemplate;

    public override string AutoDiscoverDomainName => CloudEndpoints.GlobalEndpoints.AutoDiscoverDomainName;
}
