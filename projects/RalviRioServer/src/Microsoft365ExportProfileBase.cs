/// <summary>
/// Holds the settings and connection details for exporting to a Microsoft 365 mailbox over HTTPS,
/// always run on the server. Values are stored by key in the profile's settings (credentialId,
/// timeout, httpMailbox), while derived classes supply the cloud's authority URL, EWS scope and
/// autodiscover values. EwsAuthentication builds an ExchangeAuthentication from the stored
/// credential on first read and caches it, and setting CredentialId drops that cache. Host and
/// UserName are always null, and public folders and archive mailbox are always off, so the export
/// targets the mailbox named by HttpMailbox, which also feeds autodiscover.
/// </summary>
internal abstract class Microsoft365ExportProfileBase : ExportProfileBase, IConnectionSettings, IExchangeSource, IServerSideRunner, IExtendedProfile, IOutboundConnectionSecurity, ICatchallProfile
{
    private EwsCredentials ewsAuthentication;

    protected abstract string AuthorityBaseUrl { get; }

    protected abstract string EwsApiScope { get; }

    public abstract string AutoDiscoverV2UrlTemplate { get; }

    public abstract string AutoDiscoverDomainName { get; }

    public Microsoft365ExportProfileBase( ProfileHost2 host )
        : base( host )
    {

    }

    /// <summary>credential for authentication</summary>
    public long? CredentialId
    {
        get { return GetInt64( "credentialId" ); }

        set { this[ "credentialId" ] = value.HasValue ? value.Value.ToString() : null; ewsAuthentication = null; }
    }

    public override bool RunOnServerSide
    {
        get { return true; }
    }

    public string Host
    {
        get { return null; }
    }

    public string Protocol
    {
        get { return "HTTPS"; }
    }

    public string UserName
    {
        get { return null; }
    }

    /// <summary>
    ///     Timeout in seconds
    /// </summary>
    public int Timeout
    {
        // A missing timeout value reads as 0.
        get { return GetInt32( "timeout" ) ?? 0; }
        set { this[ "timeout" ] = value.ToString(); }
    }

    public bool WriteConnectionDebugLog
    {
        get { return DebugLog.Enabled || __ConnectionDebugLogExplicitlyEnabled; }
    }

    /// <summary>
    ///     HTTP-Mailbox
    /// </summary>
    public string HttpMailbox
    {
        get { return this[ "httpMailbox" ]; }
        set { this[ "httpMailbox" ] = value; }
    }

    public EwsCredentials EwsAuthentication
    {
        get
        {
            // Without a credential the getter returns null and caches nothing, so a CredentialId
            // set later takes effect on the next read.
            if( ewsAuthentication == null )
            {
                if( !CredentialId.HasValue )
                {
                    return null;
                }

                var credentialListItem = ProfileHost.Service.CredentialGet(CredentialId.Value);

                ewsAuthentication = new ExchangeAuthentication(
                    credentialListItem.SettingAs< AzureCredentialSettings >(),
                    publicFolders: false,
                    AuthorityBaseUrl,
                    EwsApiScope );
            }

            return ewsAuthentication;
        }
    }

    public bool UseExchangeAutodiscoverV2
    {
        get { return true; }
    }

    public bool PublicFolders
    {
        get { return false; }
    }

    public bool ArchiveMailbox
    {
        get { return false; }
    }

    public string GetEmailAddressForAutoDiscover()
    {
        return HttpMailbox;
    }

    public void Test()
    {
        // Opens a mailbox and disposes it at once, so a failure to connect surfaces as the
        // exception from OpenMailbox.
        MailboxFactory.OpenMailbox( this ).Dispose();
    }

    public bool OutboundConnectionSecure => true;

    public bool IsMicrosoft365 => true;
}
