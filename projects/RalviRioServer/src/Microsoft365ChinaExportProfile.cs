/// <summary>
/// Export profile for the China Microsoft 365 cloud; it differs from the global export profile only
/// in its connector and in the four endpoint values read from CloudEndpoints.ChinaEndpoints, and it
/// uses the shared Microsoft365ExportWorker.
/// </summary>
internal sealed class Microsoft365ChinaExportProfile : Microsoft365ExportProfileBase
{
    public Microsoft365ChinaExportProfile( ProfileHost2 host )
        : base( host )
    {

    }

    public override ExportWorker CreateExportWorker()
    {
        return new Microsoft365ExportWorker( this );
    }

    protected override ConnectorBase CreateConnector()
    {
        return new Microsoft365ChinaConnector();
    }

    /// <summary>
    /// Authority, EWS scope and both AutoDiscover values all come from the China endpoint set.
    /// </summary>
    protected override string AuthorityBaseUrl => CloudEndpoints.ChinaEndpoints.AuthorityBaseUrl;

    protected override string EwsApiScope => CloudEndpoints.ChinaEndpoints.EwsApiScope;

    public override string AutoDiscoverV2UrlTemplate => CloudEndpoints.ChinaEndpoints.AutoDiscoverV2UrlTemplate;

    public override string AutoDiscoverDomainName => CloudEndpoints.ChinaEndpoints.AutoDiscoverDomainName;
}
