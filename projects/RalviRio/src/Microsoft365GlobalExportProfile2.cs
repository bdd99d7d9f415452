/// <summary>
/// IMAP export profile for the global cloud. It takes host, protocol, authority URL and IMAP scope
/// from EndpointRegistry's global endpoints, reports the global connector and runs exports through
/// ImapExportWorker2.
/// </summary>
internal sealed class Microsoft365GlobalExportProfile2
    : ImapExportProfileBase
{
    public Microsoft365GlobalExportProfile2(IServerContext host)
        : base(host)
    {
    }

    public override ExportWorker CreateExportWorker()
    {
        return new ImapExportWorker2(this);
    }

    protected override Connector CreateConnector()
    {
        return new Microsoft365GlobalConnector2();
    }

    public override string Protocol => EndpointRegistry.GlobalEndpoints.ImapServerGlobalProtocol;

    public override string Host => EndpointRegistry.GlobalEndpoints.ImapServerGlobalHostname;

    protected override string AuthorityBaseUrl => EndpointRegistry.GlobalEndpoints.AuthorityBaseUrl;

    protected override string IMAPApiScope => EndpointRegistry.GlobalEndpoints.IMAPApiScope;
}
