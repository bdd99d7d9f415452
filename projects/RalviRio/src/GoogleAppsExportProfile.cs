/*
 * Holds the settings for exporting into a Gmail mailbox over IMAP with SSL, stored as profile
 * properties. LoginType selects between service-account and installed-app OAuth. It decides which
 * connector the profile reports and which authenticator CreateAuthentication hands to the IMAP
 * connection. Each authenticator is cached per instance but refreshed from the current properties
 * on every call. The export itself runs in GoogleAppsExportWorker.
 */
using System;
using System.Collections.Generic;

internal sealed class GoogleAppsExportProfile : ExportProfile, IConnectionSettings, IAccountSettings, ITimeoutSettings, ITestable
{
    private GoogleOAuthAuthenticator _authInstalledApp;
    private ServiceAccountAuthenticator _authServiceAccount;

    /// <summary>
    /// Without an explicit login type, the profile uses installed-app login.
    /// </summary>
    public GoogleAppsExportProfile(IServerContext host) : this(host, OAuthClientType.OAuthInstalledApp) { }

    public GoogleAppsExportProfile(IServerContext host, OAuthClientType loginType) : base(host)
    {
        LoginType = loginType;
    }

    public override bool RunOnServerSide
    {
        get { return true; }
    }

    public override ArchiveSettings GetSummary()
    {
        ArchiveSettings result = base.GetSummary();
        result.Mailbox = EmailAddress;
        return result;
    }
    public OAuthClientType LoginType
    {
        // Persisted as an integer under "logintype", so an absent value reads as 0.
        get { return (OAuthClientType)Properties.ReadInt32("logintype").GetValueOrDefault(); }
        set { Properties.Write("logintype", Convert.ToInt64(value)); }
    }

    public string Host
    {
        get { return "imap.gmail.com"; }
    }

    public string Protocol
    {
        get { return "IMAP-SSL"; }
    }

    public string EmailAddress
    {
        get { return this["emailAddress"]; }
        set { this["emailAddress"] = value; }
    }

    public int Timeout
    {
        get { return GetInt32("timeout").GetValueOrDefault(); }
        set { this["timeout"] = value.ToString(); }
    }

    public string UserName
    {
        get { return this["userName"]; }
        set { this["userName"] = value; }
    }

    public string CertificateThumbprint
    {
        get { return this["certificateThumbprint"]; }
        set { this["certificateThumbprint"] = value; }
    }
    bool IConnectionSettings.WriteConnectionDebugLog
    {
        get { return DebugLog.Enabled || __ConnectionDebugLogExplicitlyEnabled; }
    }

    public void Test()
    {
        using (MailboxFactory.OpenMailbox(this));
    }
    public ImapProviderType MailboxType
    {
        get { return ImapProviderType.Gmail; }
    }

    /// <summary>
    /// The cached authenticator is reused, but its fields are reset on each call, so later changes
    /// to EmailAddress or Password take effect. For installed-app login, Password holds the refresh
    /// token.
    /// </summary>
    private IImapAuthentication CreateInstalledAppAuthentication()
    {
        if (_authInstalledApp == null)
        {
            _authInstalledApp = new GoogleOAuthAuthenticator();
        }

        _authInstalledApp.ClientID = GoogleOAuthClient.ClientID;
        _authInstalledApp.ClientSecret = GoogleOAuthClient.ClientSecret;
        _authInstalledApp.IdentityToActAs = EmailAddress;
        _authInstalledApp.RefreshToken = Password;

        return _authInstalledApp;
    }

    private IImapAuthentication CreateServiceAccountAuthentication()
    {
        if (_authServiceAccount == null)
        {
            _authServiceAccount = new ServiceAccountAuthenticator();
        }

        // For service-account login, UserName is the service account address, Password is its
        // private key and EmailAddress is the mailbox to act as.
        _authServiceAccount.ServiceAccountEmailAddress = UserName;
        _authServiceAccount.PrivateKey = Password;
        _authServiceAccount.IdentityToActAs = EmailAddress;
        return _authServiceAccount;
    }
    IImapAuthentication IAccountSettings.CreateAuthentication()
    {
        switch (LoginType)
        {
            case OAuthClientType.OAuthServiceAccount:
                return CreateServiceAccountAuthentication();
            case OAuthClientType.OAuthInstalledApp:
                return CreateInstalledAppAuthentication();
            default:
                // Any other stored login type is rejected with NotSupportedException, both here
                // and in CreateConnector.
                throw new NotSupportedException("The requested GoogleApps login type is not yet supported.");
        }
    }

    protected override Connector CreateConnector()
    {
        switch (LoginType)
        {
            case OAuthClientType.OAuthServiceAccount:
                // Service-account profiles report the Google Workspace connector, and
                // installed-app profiles report the Google Mail connector.
                return new GoogleAppsConnector();
            case OAuthClientType.OAuthInstalledApp:
                return new GoogleMailConnector();
            default:
                throw new NotSupportedException();
        }
    }

    public override ExportWorker CreateExportWorker()
    {
        return new GoogleAppsExportWorker(this);
    }
}
