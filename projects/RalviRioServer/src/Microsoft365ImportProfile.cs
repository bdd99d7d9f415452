/*
 * Binds the import profile base to the global Microsoft 365 cloud. Authority, EWS scope and
 * autodiscover values come from CloudEndpoints.GlobalEndpoints, and the connector is a
 * Microsoft365Connector.
 */
using RalviRio.Connectors.Microsoft365.Global;

internal sealed class Microsoft365ImportProfile : Microsoft365ImportProfileBase
{
    public Microsoft365ImportProfile( ProfileHost2 host )
        : base( host )
    {

    }

    public Microsoft365ImportProfile( ProfileHost2 host, ProfilePreset presets )
        : base( host, presets )
    {
    }

    protected override ConnectorBase CreateConnector()
    {
        return new Microsoft365Connector();
    }

    protected override string AuthorityBaseUrl => CloudEndpoints.GlobalEndpoints.AuthorityBaseUrl;

    protected override string EwsApiScope => CloudEndpoints.GlobalEndpoints.EwsApiScope;

    public override string AutoDiscoverV2UrlTemplate => CloudEndpoints.GlobalEndpoints.AutoDiscoverV2UrlTemplate;

    public override string AutoDiscoverDomainName => CloudEndpoints.GlobalEndpoints.AutoDiscoverDomainName;

    /// <summary>
    /// ArchiveMailbox is checked first, so a profile with both flags set is named as the archive
    /// mailbox.
    /// </summary>
    public override string GetDisplayName()
    {
        if ( ArchiveMailbox )
        {
            return RalviRio.Connectors.Microsoft365.Global.SR.DisplayNameArchiveMailbox;
        }

        if ( PublicFolders )
        {
            return RalviRio.Connectors.Microsoft365.Global.SR.DisplayNamePublicFolders;
        }

        return RalviRio.Connectors.Microsoft365.Global.SR.DisplayName;
    }
}
