/*
 * Holds the settings of an IMAP mailbox export and keeps them as string-keyed properties, which
 * several connection and account interfaces then expose. Subclasses supply the host, protocol,
 * authority URL and IMAP scope. CreateAuthentication joins those values with the stored credential
 * and mailbox to build a certificate authenticator. Test passes this profile to MailboxFactory to
 * open the mailbox, then lists its folders.
 */
#nullable enable

using RalviRio.Common.Interfaces;
using RalviRio.Connectors.Mailboxes;

abstract class ImapExportProfileBase
    : ExportProfile, IConnectionSettings, ICredentialAccount, IAccountSettings, ITimeoutSettings, ITestable, IOutboundSecurity
{
    /// <summary>
    /// Each cloud-specific subclass provides this, and CreateAuthentication passes it with
    /// IMAPApiScope to the certificate authenticator.
    /// </summary>
    protected abstract string AuthorityBaseUrl { get; }
    protected abstract string IMAPApiScope { get; }

    public abstract string Host { get; }
    public abstract string Protocol { get; }

    public ImapExportProfileBase(IServerContext host)
        : base(host)
    {
    }

    public override bool RunOnServerSide
    {
        get { return true; }
    }

    #region IConnectionSettings

    public string UserName
    {
        get { throw new System.NotImplementedException(); }
    }

    public bool WriteConnectionDebugLog
    {
        // True when global debug logging is on or when this profile has turned on connection
        // logging itself.
        get { return DebugLog.Enabled || __ConnectionDebugLogExplicitlyEnabled; }
    }

    /// <summary>
    /// Any failure while opening or listing is rethrown as a UserErrorException. Its message is the
    /// access-denied text, a blank line, then the original message, and the original exception is
    /// kept as the inner exception.
    /// </summary>
    public void Test()
    {
        try
        {
            using (var mailbox = MailboxFactory.OpenMailbox(this))
            {
                mailbox.GetFolders();
            }
        }
        catch (System.Exception ex)
        {
            throw new UserErrorException(SR.M365AccessDenied + System.Environment.NewLine + System.Environment.NewLine + ex.Message, ex);
        }
    }

    #endregion

    /// <summary>
    /// Stored as a decimal string under "credentialId"; setting null stores null.
    /// </summary>
    public long? CredentialId
    {
        get { return GetInt64("credentialId"); }
        set { this["credentialId"] = value == null ? null : value.Value.ToString(); }
    }

    public string Mailbox
    {
        get { return this["mailbox"]; }
        set { this["mailbox"] = value; }
    }

    /// <summary>
    /// Always M365, whatever the subclass.
    /// </summary>
    public ImapProviderType MailboxType => ImapProviderType.M365;

    public int Timeout
    {
        // A missing value reads as 0.
        get { return GetInt32("timeout").GetValueOrDefault(); }
        set { this["timeout"] = value.ToString(); }
    }

    public bool OutboundConnectionSecure => true;

    public override ArchiveSettings GetSummary()
    {
        var summary = base.GetSummary();
        summary.Protocol = ConnectorResources.ProfileSummaryProtocol("IMAP");
        return summary;
    }

    #region IAccountSettings

    /// <summary>
    /// This is an explicit interface implementation, so it can be called only through
    /// IAccountSettings. It throws when no credential id is set. Otherwise it fetches the
    /// credential by id from the host service and reads its setting as an AppCredential.
    /// </summary>
    IImapAuthentication IAccountSettings.CreateAuthentication()
    {
        if (!this.CredentialId.HasValue)
            throw new System.Exception("CredentialId not set.");

        var credential = this.ProfileHost.Service.CredentialGet(this.CredentialId.Value);

        return new CertificateAuthenticator(credential.SettingAs<AppCredential>(), this.Mailbox, this.AuthorityBaseUrl, this.IMAPApiScope);
    }

    #endregion
}
