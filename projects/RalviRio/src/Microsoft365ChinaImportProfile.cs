/*
 * Single-mailbox import profile for the China cloud. It supplies the China connector and takes its
 * authority URL, EWS scope and AutoDiscover settings from EndpointRegistry.ChinaEndpoints,
 * matching the China export profile. The China batch profile creates it once for each user.
 */
using RalviRio.Connectors.Microsoft365.China;

sealed class Microsoft365ChinaImportProfile : Microsoft365ImportProfileBase
{
    public Microsoft365ChinaImportProfile(IServerContext host)
        : base(host)
    {
    }

    /// <summary>
    /// Passes presets to the base class, which decides which flags each kind sets.
    /// </summary>
    public Microsoft365ChinaImportProfile(IServerContext host, MailboxKind presets)
        : base(host, presets)
    {
    }

    protected override Connector CreateConnector()
    {
        return new Microsoft365ChinaConnector();
    }

    /// <summary>
    /// Same source as the export profile's override, so import and export point at one authority.
    /// </summary>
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

    /// <summary>
    /// Archive is checked before public folders, so a profile with both flags set shows the archive
    /// name; with neither set it shows the plain name.
    /// </summary>
    public override string GetDisplayName()
    {
        if (this.ArchiveMailbox)
        {
            return RalviRio.Connectors.Microsoft365.China.SR.DisplayNameArchiveMailbox;
        }
        else if (this.PublicFolders)
        {
            return RalviRio.Connectors.Microsoft365.China.SR.DisplayNamePublicFolders;
        }
        else
        {
            return RalviRio.Connectors.Microsoft365.China.SR.DisplayName;
        }
    }
}
