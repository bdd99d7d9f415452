/*
 * Defines the settings profile for exporting mail to an Exchange mailbox over EWS, with each
 * setting kept as a string in the base profile's keyed property store. The constructor sets the
 * protocol to HTTPS. Outside the service provider edition it also presets the user name from
 * directory detection. ReadProperties merges legacy domain and mailbox values into UserName after
 * the base class has loaded them. Test opens and disposes a mailbox built from these settings, and
 * CreateExportWorker hands the profile to an ExchangeExportWorker.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using Exchange = Microsoft.Exchange.WebServices.Data;

internal sealed class ExchangeExportProfile : ExportProfile, IConnectionSettings, IEwsMailboxSettings, IHttpMailboxSettings, ITimeoutSettings, ITestable, IOutboundSecurity
{
    public ExchangeExportProfile(IServerContext host) : base(host)
    {
        this.Protocol = "HTTPS";

        if (host.ProductType != RalviRio.Common.Types.ProductType.ServiceProviderEdition)
        {
            // When detection returns null, a placeholder name is stored so the field is never
            // empty on a new profile.
            this.UserName = DirectorySynchronizer.DetectUserPrincipalName() ?? "user@domain.local";
        }
    }

    public override Boolean RunOnServerSide
    {
        get { return true; }
    }

    Boolean IConnectionSettings.WriteConnectionDebugLog
    {
        // The connection debug log is written when the global debug log is on or when this
        // profile's own flag is set.
        get { return DebugLog.Enabled || __ConnectionDebugLogExplicitlyEnabled; }
    }

    protected override void ReadProperties()
    {
        base.ReadProperties();

        #region FEATURE:89140 - Remove mailbox'ish argument from Username property
        // The merge runs only when all three values are present. For example, domain "CORP" with
        // user "jdoe" and mailbox "JDoe" gives "CORP\jdoe", because the match ignores case. With
        // mailbox "sales" it gives "CORP/jdoe/sales".
        if (this.Depr_Domain != null && this.UserName != null && this.Depr_Mailbox != null)
        {
            if (String.Compare(this.UserName, this.Depr_Mailbox, StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                this.UserName = this.Depr_Domain + "\\" + this.UserName;
            }
            else
            {
                this.UserName = this.Depr_Domain + "/" + this.UserName + "/" + this.Depr_Mailbox;
            }
            // The legacy fields are cleared after merging, so the condition above fails if it is
            // checked again and the name is not prefixed a second time.
            this.Depr_Domain = null;
            this.Depr_Mailbox = null;
        }
        #endregion
    }

    protected override Connector CreateConnector()
    {
        return new ExchangeProfileResources();
    }

    public override ExportWorker CreateExportWorker()
    {
        return new ExchangeExportWorker(this);
    }

    public String Host { get { return this["host"]; } set { this["host"] = value; } }
    public String Protocol { get { return this["protocol"]; } set { this["protocol"] = value; } }

    public String Depr_Domain { get { return this["domain"]; } set { this["domain"] = value; } }

    public String UserName { get { return this["userName"]; } set { this["userName"] = value; } }

    public String Depr_Mailbox { get { return this["mailbox"]; } set { this["mailbox"] = value; } }

    public String HttpMailbox { get { return this["httpMailbox"]; } set { this["httpMailbox"] = value; } }

    /// <summary>
    /// A missing timeout reads as 0 through GetValueOrDefault.
    /// </summary>
    public Int32 Timeout { get { return this.GetInt32("timeout").GetValueOrDefault(); } set { this["timeout"] = value.ToString(); } }

    public void Test()
    {
        // Opens a connection with the current settings and disposes it at once, so any connection
        // or login failure reaches the caller as an exception.
        MailboxFactory.OpenMailbox(this).Dispose();
    }

    public Boolean OutboundConnectionSecure
    {
        // Reported as secure only when the protocol counts as secure and SSL policy errors are not
        // ignored.
        get { return MessageIdNormalizer.IsSecureProtocol(this.Protocol) && !this.IgnoreSSLPolicyErrors; }
    }

    public IEwsAuthenticationHandler EwsAuthentication
    {
        // Each read builds a new authenticator from the current user name and password.
        get { return new PasswordEwsAuthenticator(this.UserName, this.Password); }
    }

    /// <summary>
    /// Autodiscover v2, public folders, archive mailbox and Microsoft 365 mode are all fixed off
    /// for this profile.
    /// </summary>
    public Boolean UseExchangeAutodiscoverV2 => false;
    public String AutoDiscoverV2UrlTemplate => null;
    public String AutoDiscoverDomainName => null;
    public Boolean PublicFolders => false;
    public Boolean ArchiveMailbox => false;
    public Boolean IsMicrosoft365 => false;

    public String GetEmailAddressForAutoDiscover()
    {
        // Autodiscover prefers the normalized HTTP mailbox address and falls back to UserName when
        // Normalize returns null.
        return TextNormalizer.Normalize(this.HttpMailbox) ?? this.UserName;
    }
}
