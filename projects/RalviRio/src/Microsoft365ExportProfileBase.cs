/*
 * Abstract base for Microsoft 365 export profiles that reach a mailbox over EWS. It keeps the
 * credential ID, timeout and mailbox address in the profile's string settings, and it reports
 * fixed connection facts: HTTPS, server-side running, Autodiscover v2, a secure outbound
 * connection, and no public folders or archive mailbox. Subclasses supply the authority URL and
 * the EWS scope. EwsAuthentication combines these with the stored app credential into a cached
 * TokenEwsAuthenticator. Setting CredentialId clears that cache, so the next read builds an
 * authenticator from the new credential.
 */
using System.Windows.Forms;
using RalviRio.Connectors;

abstract class Microsoft365ExportProfileBase : ExportProfile, IConnectionSettings, IEwsMailboxSettings, IHttpMailboxSettings, ITimeoutSettings, ITestable, IOutboundSecurity
{
    IEwsAuthenticationHandler ewsAuthentication;

    abstract protected string AuthorityBaseUrl { get; }

    abstract protected string EwsApiScope { get; }

    abstract public string AutoDiscoverV2UrlTemplate { get; }

    abstract public string AutoDiscoverDomainName { get; }

    public Microsoft365ExportProfileBase(IServerContext host)
        : base(host)
    {
    }

    public long? CredentialId
    {
        get
        {
            return GetInt64("credentialId");
        }
        set
        {
            // Stores null or the decimal text of the ID. The cache is cleared so no authenticator
            // built for the old credential is reused.
            this["credentialId"] = value == null ? null : value.Value.ToString();
            ewsAuthentication = null;
        }
    }

    public override bool RunOnServerSide
    {
        get
        {
            return true;
        }
    }

    public string Host
    {
        get
        {
            // No host name is given here; the mailbox address and Autodiscover are used to locate
            // the server instead.
            return null;
        }
    }

    public string Protocol
    {
        get
        {
            return "HTTPS";
        }
    }

    public string UserName
    {
        get
        {
            return null;
        }
    }

    public int Timeout
    {
        get
        {
            // A missing or unreadable timeout setting gives 0.
            return GetInt32("timeout") ?? 0;
        }
        set
        {
            this["timeout"] = value.ToString();
        }
    }

    public bool WriteConnectionDebugLog
    {
        get
        {
            // Logging is on when global debug logging is enabled or when it was explicitly enabled
            // for connections.
            return DebugLog.Enabled || __ConnectionDebugLogExplicitlyEnabled;
        }
    }

    public string HttpMailbox
    {
        get
        {
            return this["httpMailbox"];
        }
        set
        {
            this["httpMailbox"] = value;
        }
    }

    public IEwsAuthenticationHandler EwsAuthentication
    {
        get
        {
            // The authenticator is created lazily on the first read and then reused. It returns
            // null while no credential is set, and nothing is cached in that case.
            if (this.ewsAuthentication == null)
            {
                if (this.CredentialId == null)
                {
                    return null;
                }
                var credentialSettings = this.ProfileHost.Service.CredentialGet(this.CredentialId.Value);
                // The second argument is false because export profiles never target public
                // folders.
                this.ewsAuthentication = new TokenEwsAuthenticator(credentialSettings.SettingAs<AppCredential>(), false, this.AuthorityBaseUrl, this.EwsApiScope);
            }
            return this.ewsAuthentication;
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
        // Opening the mailbox checks the settings and credential; any failure surfaces as an
        // exception. The connection is disposed at once.
        MailboxFactory.OpenMailbox(this).Dispose();
    }

    public bool OutboundConnectionSecure
    {
        get { return true; }
    }

    public bool IsMicrosoft365
    {
        get { return true; }
    }
    public override ArchiveSettings GetSummary()
    {
        var summary = base.GetSummary();
        // Overrides only the protocol text of the base summary.
        summary.Protocol = ConnectorResources.ProfileSummaryProtocol("EWS");
        return summary;
    }
}
