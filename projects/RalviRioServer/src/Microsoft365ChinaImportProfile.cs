/*
 * Import profile for the China Microsoft 365 cloud: supplies the China connector, takes authority,
 * EWS scope and AutoDiscover values from CloudEndpoints.ChinaEndpoints, and chooses a display name
 * from the China resources. Everything else is inherited from Microsoft365ImportProfileBase.
 */
using RalviRio.Connectors.Microsoft365.China;

internal sealed class Microsoft365ChinaImportProfile : Microsoft365ImportProfileBase
{
    public Microsoft365ChinaImportProfile( ProfileHost2 host )
        : base( host )
    {

    }

    public Microsoft365ChinaImportProfile( ProfileHost2 host, ProfilePreset presets )
        : base( host, presets )
    {
    }

    protected override ConnectorBase CreateConnector()
    {
        return new Microsoft365ChinaConnector();
    }

    /// <summary>
    /// These four overrides are the only place where this profile's endpoints differ from the
    /// global cloud.
    /// </summary>
    protected override string AuthorityBaseUrl => CloudEndpoints.ChinaEndpoints.AuthorityBaseUrl;

    protected override string EwsApiScope => CloudEndpoints.ChinaEndpoints.EwsApiScope;

    public override string AutoDiscoverV2UrlTemplate => CloudEndpoints.ChinaEndpoints.AutoDiscoverV2UrlTemplate;

    public override string AutoDiscoverDomainName => CloudEndpoints.ChinaEndpoints.AutoDiscoverDomainName;

    public override string GetDisplayName()
    {
        // Archive mailbox is checked first, so a profile with both flags set shows the
        // archive-mailbox name.
        if ( ArchiveMailbox )
        {
            return RalviRio.Connectors.Microsoft365.China.SR.DisplayNameArchiveMailbox;
        }

        if ( PublicFolders )
        {
            return RalviRio.Connectors.Microsoft365.China.SR.DisplayNamePublicFolders;
        }

        return RalviRio.Connectors.Microsoft365.China.SR.DisplayName;
    }
}
