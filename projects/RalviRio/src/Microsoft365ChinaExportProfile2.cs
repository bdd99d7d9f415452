/// <summary>
/// IMAP export profile for the China cloud. It takes host, protocol, authority URL and IMAP scope
/// from EndpointRegistry's China endpoints, reports the China connector and runs exports through
/// ImapExportWorker2.
/// </summary>
internal sealed class Microsoft365ChinaExportProfile2
    : ImapExportProfileBase
{
    public Microsoft365ChinaExportProfile2(IServerContext host)
        : base(host)
    {
    }

    public override ExportWorker CreateExportWorker()
    {
        return new ImapExportWorker2(this);
    }

    protected override Connector CreateConnector()
    {
        return new Microsoft365ChinaConnector2();
    }

    public override string Protocol => EndpointRegistry.ChinaEndpoints.ImapServerChinaProtocol;

    public override string Host => EndpointRegistry.ChinaEndpoints.ImapServerChinaHostname;

    protected override string AuthorityBaseUrl => EndpointRegistry.ChinaEndpoints.AuthorityBaseUrl;

    protected override string IMAPApiScope => EndpointRegistry.ChinaEndpoints.IMAPApiScope;
}
