/*
 * Single-mailbox import profile for the global cloud. It supplies the global connector and takes
 * its authority URL, EWS scope and AutoDiscover settings from EndpointRegistry.GlobalEndpoints,
 * matching the global export profile. The global batch profile creates it once for each user.
 */
using RalviRio.Connectors.Microsoft365.Global;

sealed class Microsoft365GlobalImportProfile : Microsoft365ImportProfileBase
{
    public Microsoft365GlobalImportProfile(IServerContext host)
        : base(host)
    {
    }

    /// <summary>
    /// Passes presets to the base class, which decides which flags each kind sets.
    /// </summary>
    public Microsoft365GlobalImportProfile(IServerContext host, MailboxKind presets)
        : base(host, presets)
    {
    }

    protected override Connector CreateConnector()
    {
        return new Microsoft365GlobalConnector();
    }

    /// <summary>
    /// Same source as the export profile's override, so import and export point at one authority.
    /// </summary>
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

    /// <summary>
    /// Archive is checked before public folders, so a profile with both flags set shows the archive
    /// name; with neither set it shows the plain name.
    /// </summary>
    public override string GetDisplayName()
    {
        if (this.ArchiveMailbox)
        {
            return RalviRio.Connectors.Microsoft365.Global.SR.DisplayNameArchiveMailbox;
        }
        else if (this.PublicFolders)
        {
            return RalviRio.Connectors.Microsoft365.Global.SR.DisplayNamePublicFolders;
        }
        else
        {
            return RalviRio.Connectors.Microsoft365.Global.SR.DisplayName;
        }
    }
}
