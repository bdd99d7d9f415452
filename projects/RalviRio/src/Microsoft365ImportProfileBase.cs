/*
 * Abstract base for Microsoft 365 import profiles that read a mailbox over EWS. It keeps its
 * options in the profile's string key-value settings: credential, mailbox, target folder, timeout,
 * public-folder and archive switches, deletion and unread options, and cut-off dates. Subclasses
 * supply the authority URL and the EWS scope, and EwsAuthentication combines these with the stored
 * credential and the PublicFolders flag into a cached TokenEwsAuthenticator. Changing either the
 * credential or PublicFolders clears that cache. During a job, CreateImportWorker hands the
 * profile to a MailboxImportWorker. PostProcessContext derives the mailbox display name and the
 * target folder patterns, which depend on whether public folders are imported.
 */
using System;
using RalviRio.Connectors;
using RalviRio.Connectors.Microsoft365.Global;

abstract class Microsoft365ImportProfileBase : ImportProfile2, IEwsMailboxSettings, IHttpMailboxSettings, IConnectionSettings, IDeleteFlaggedOptions, ICutOffMailFilter, ISourceFolderFilter, ITimeoutSettings, ITestable, IOutboundSecurity
{
    IEwsAuthenticationHandler ewsAuthentication;

    abstract protected string AuthorityBaseUrl { get; }

    abstract protected string EwsApiScope { get; }

    abstract public string AutoDiscoverV2UrlTemplate { get; }

    abstract public string AutoDiscoverDomainName { get; }

    public Microsoft365ImportProfileBase(IServerContext host)
        : base(host)
    {
    }

    /// <summary>
    /// Applies the presets for the chosen mailbox kind. Any kind other than PublicFolders or
    /// ArchiveMailbox leaves the defaults unchanged.
    /// </summary>
    public Microsoft365ImportProfileBase(IServerContext host, MailboxKind presets)
        : base(host)
    {
        switch (presets)
        {
            case MailboxKind.PublicFolders:
                this.PublicFolders = true;
                this.TargetFolder = RalviRio.Connectors.Microsoft365.SR.PublicFolders;
                // Public folders replace the default exclusions: the list is emptied and automatic
                // exclusion is turned off.
                this.ExcludeSourceFolders.Clear();
                this.DisableAutoExcludeSourceFolders = true;
                break;

            case MailboxKind.ArchiveMailbox:
                this.ArchiveMailbox = true;
                this.DisableAutoExcludeSourceFolders = true;
                break;
        }
    }

    public long? CredentialId
    {
        get
        {
            return GetInt64("credentialId");
        }
        set
        {
            this["credentialId"] = value == null ? null : value.Value.ToString();
            ewsAuthentication = null;
        }
    }

    public string TargetFolder
    {
        get
        {
            return this["targetFolder"];
        }
        set
        {
            this["targetFolder"] = value;
        }
    }

    public override string AutoExcludedSourceFolders
    {
        get
        {
            // Automatic folder exclusion applies only to a regular mailbox. Archive and
            // public-folder imports get null here, so no folders are excluded.
            if (false == this.ArchiveMailbox && false == this.PublicFolders)
            {
                return RalviRio.Connectors.Microsoft365.SR.AutoExcludedSourceFolders;
            }
            return null;
        }
    }

    public override bool RunOnServerSide
    {
        get
        {
            return true;
        }
    }

    public override ImportWorker CreateImportWorker()
    {
        return new MailboxImportWorker(this);
    }

    public override FolderNode GetSourceFolders(bool withkeys)
    {
        // The connection is owned locally unless withkeys passes it on. The finally block disposes
        // whatever connection is still held, including when GetFolders throws.
        IMessageStore connection = MailboxFactory.OpenMailbox(this);
        try
        {
            var folders = connection.GetFolders();
            if (withkeys)
            {
                // Passes ownership of the open connection to the returned tree, so later steps can
                // reuse it. Setting the local to null keeps the finally block from disposing it.
                folders.Key = connection;
                connection = null;
            }
            folders.Sort(true);
            return folders;
        }
        finally
        {
            DisposeHelper.DisposeAndNull(ref connection);
        }
    }

    protected override void PostProcessContext(ArchiveJobConfig context)
    {
        context.SourceMailboxName = MailboxNaming.GetMailboxDisplayName(null, this.HttpMailbox);
        if (this.PublicFolders)
        {
            // Leading and trailing slashes are trimmed so the join has exactly one separator; for
            // example, a target of "/Public/" gives "Public/{folder}".
            context.TargetFolderPatternReceived = TargetFolder.Trim(new char[] { '/' }) + "/{folder}";
            context.TargetFolderPatternSent = context.TargetFolderPatternReceived;
        }
        else
        {
            // Regular and archive mailboxes use the same pattern, built from the mailbox
            // placeholder and the folder. Sent items get the same pattern as received items.
            context.TargetFolderPatternReceived = "Exchange {p-mailbox}/{folder}";
            context.TargetFolderPatternSent = context.TargetFolderPatternReceived;
        }
        context.TargetUseDate = true;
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

    public int Timeout
    {
        get { return GetInt32("timeout") ?? 0; }
        // A missing timeout reads as 0; the setter stores the decimal text.
        set { this["timeout"] = value.ToString(); }
    }

    public bool WriteConnectionDebugLog
    {
        get
        {
            return DebugLog.Enabled || __ConnectionDebugLogExplicitlyEnabled;
        }
    }

    public string HttpMailbox
    {
        get
        {
            // Stored under the key "mailbox", while the export profile uses "httpMailbox".
            return this["mailbox"];
        }
        set
        {
            this["mailbox"] = value;
        }
    }

    public IEwsAuthenticationHandler EwsAuthentication
    {
        get
        {
            // Built lazily and then cached. While no credential is set, it returns null and caches
            // nothing.
            if (this.ewsAuthentication == null)
            {
                if (this.CredentialId == null)
                {
                    return null;
                }
                var credentialSettings = this.ProfileHost.Service.CredentialGet(this.CredentialId.Value);
                // PublicFolders is passed to the authenticator, which is why the PublicFolders
                // setter clears this cache when the value changes.
                this.ewsAuthentication = new TokenEwsAuthenticator(credentialSettings.SettingAs<AppCredential>(), this.PublicFolders, this.AuthorityBaseUrl, this.EwsApiScope);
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
        get
        {
            return GetBool("publicFolders");
        }
        set
        {
            // The old value is read first so that setting the same value again keeps the cached
            // authenticator.
            var oldValue = GetBool("publicFolders");
            SetBool("publicFolders", value);
            if (oldValue != value)
            {
                ewsAuthentication = null;
            }
        }
    }

    public bool ArchiveMailbox
    {
        get
        {
            return GetBool("archiveMailbox");
        }
        set
        {
            // Unlike PublicFolders, this does not clear the authenticator cache, because the
            // archive flag is not passed to it.
            SetBool("archiveMailbox", value);
        }
    }

    public string GetEmailAddressForAutoDiscover()
    {
        return this.HttpMailbox;
    }

    public string DeleteCondition
    {
        get { return this["deleteCondition"]; }
        set { this["deleteCondition"] = value; }
    }

    public bool DeleteFlaggedMailsSupported
    {
        get { return true; }
    }

    public bool DeleteFlaggedMails
    {
        get { return GetBool("deleteFlaggedMails"); }
        set { SetBool("deleteFlaggedMails", value); }
    }

    public string DeleteFlaggedMailsCheckboxText
    {
        get { return RalviRio.Common.Types.DeleteConditionSR.DeleteFollowUpMails_CheckboxText; }
    }

    public string DeleteFlaggedMailsSummaryText
    {
        get { return RalviRio.Common.Types.DeleteConditionSR.DeleteFollowUpMails_SummaryText; }
    }

    public bool ExcludeUnRead
    {
        get { return GetBool("excludeUnRead"); }
        set { SetBool("excludeUnRead", value); }
    }

    public bool ExcludeUnReadSupported
    {
        get { return true; }
    }

    /// <summary>
    /// The cut-off dates are stored through the date setting helpers. Each date has a matching
    /// variable-name property that holds its own separate text setting.
    /// </summary>
    public System.DateTime? CutOffDate
    {
        get { return GetDate("cutOffDate"); }
        set { SetDate("cutOffDate", value); }
    }

    public string CutOffDateVariable
    {
        get { return this["cutOffDateVariable"]; }
        set { this["cutOffDateVariable"] = value; }
    }

    public System.DateTime? CutOffBeforeDate
    {
        get { return GetDate("cutOffBeforeDate"); }
        set { SetDate("cutOffBeforeDate", value); }
    }

    public string CutOffBeforeDateVariable
    {
        get { return this["cutOffBeforeDateVariable"]; }
        set { this["cutOffBeforeDateVariable"] = value; }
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
        summary.Protocol = ConnectorResources.ProfileSummaryProtocol("EWS");
        if (this.ArchiveMailbox)
        {
            // For archive imports, the summary also shows the profile's display name in its
            // archive mailbox field.
            summary.ArchiveMailbox = GetDisplayName();
        }
        return summary;
    }
}
