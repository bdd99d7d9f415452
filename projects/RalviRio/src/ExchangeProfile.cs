/*
 * Stores an Exchange import profile's settings as strings in the profile's property store,
 * covering the normal, archive mailbox and public folder variants. The constructors set defaults
 * and apply a MailboxKind preset, and ReadProperties folds older domain and mailbox values into
 * the user name. Before a mailbox is opened for a folder list or a test,
 * EnsureProtocolCompatibility rejects IMAP combined with an archive mailbox, public folders or a
 * set HttpMailbox. PostProcessContext then tunes the archive job for the protocol, and
 * GetDisplayName and GetSummary name the profile after its variant.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using RalviRio.Common.Types;

[SuppressMessage("Microsoft.Design", "CA1055")]
internal sealed class ExchangeProfile : ImportProfile2, IEwsMailboxSettings, IHttpMailboxSettings, IConnectionSettings, IDeleteFlaggedOptions, ICutOffMailFilter, ISourceFolderFilter, ITimeoutSettings, ITestable, IOutboundSecurity
{
    // Methods

    public static ExchangeProfile Create(IServerContext profileHost, string owner, MailHostType hostType, string host, string mailAddress, string userName, string password, bool ignoreSSLPolicyErrors)
    {
        // Builds a profile from the given values: Protocol comes from the host type and the mail
        // address becomes HttpMailbox, which a value of /public turns into a public folders
        // profile.
        var profile = new ExchangeProfile(profileHost);
        profile.Owner = owner;
        profile.Protocol = hostType.Protocol;
        profile.IgnoreSSLPolicyErrors = ignoreSSLPolicyErrors;
        profile.Host = host;
        profile.UserName = userName;
        profile.Password = password;
        profile.HttpMailbox = mailAddress;
        return profile;
    }

    public ExchangeProfile(IServerContext host) : base(host)
    {
        this.Protocol = "HTTPS";
        // Outside the service provider edition the user name defaults to the detected user
        // principal name, or to a placeholder address when detection returns null.
        if (host.ProductType != ProductType.ServiceProviderEdition)
            this.UserName = DirectorySynchronizer.DetectUserPrincipalName() ?? "user@domain.local";
    }

    public ExchangeProfile(IServerContext host, MailboxKind presets)
        : this(host)
    {
        // Both presets empty the exclusion list and switch off auto-exclusion. Public folders are
        // marked by HttpMailbox being /public and the archive mailbox by its own flag; any other
        // MailboxKind keeps the plain defaults.
        switch (presets)
        {
            case MailboxKind.PublicFolders:
                this.HttpMailbox = "/public";
                this.ExcludeSourceFolders.Clear();
                this.DisableAutoExcludeSourceFolders = true;
                break;
            case MailboxKind.ArchiveMailbox:
                this.ExcludeSourceFolders.Clear();
                this.DisableAutoExcludeSourceFolders = true;
                this.ArchiveMailbox = true;
                break;
        }
    }

    public override bool RunOnServerSide { get { return true; } }

    bool IConnectionSettings.WriteConnectionDebugLog
    {
        get { return DebugLog.Enabled || this.__ConnectionDebugLogExplicitlyEnabled; }
    }

    protected override void ReadProperties()
    {
        base.ReadProperties();

        // Migrate deprecated properties "domain" and "mailbox" to
        // fully-qualified user name as the user name.
        if (this.Depr_Domain != null && this.UserName != null && this.Depr_Mailbox != null)
        {
            // Example: domain CORP, user jdoe and mailbox JDOE match case-insensitively and give
            // CORP\jdoe, while mailbox sales gives CORP/jdoe/sales. Nulling both old keys
            // afterwards keeps a later load from migrating again.
            if (String.Compare(this.UserName, this.Depr_Mailbox, StringComparison.InvariantCultureIgnoreCase) == 0)
                this.UserName = this.Depr_Domain + @"\" + this.UserName;
            else
                this.UserName = String.Concat(this.Depr_Domain, "/",
                    this.UserName, "/",
                    this.Depr_Mailbox);
            this.Depr_Domain = null;
            this.Depr_Mailbox = null;
        }
    }

    protected override Connector CreateConnector()
    {
        return new ExchangeProfileResources();
    }

    public override ImportWorker CreateImportWorker()
    {
        return new MailboxImportWorker(this);
    }

    [SuppressMessage("Microsoft.Naming", "CA1720")]
    public string Host { get { return this["host"]; } set { this["host"] = value; } }

    public string Protocol { get { return this["protocol"]; } set { this["protocol"] = value; } }

    [SuppressMessage("Microsoft.Naming", "CA1720")]
    public string Depr_Domain { get { return this["domain"]; } set { this["domain"] = value; } }

    [SuppressMessage("Microsoft.Naming", "CA1720")]
    public string UserName { get { return this["userName"]; } set { this["userName"] = value; } }

    [SuppressMessage("Microsoft.Naming", "CA1720")]
    public string Depr_Mailbox { get { return this["mailbox"]; } set { this["mailbox"] = value; } }

    [SuppressMessage("Microsoft.Naming", "CA1720")]
    public string HttpMailbox { get { return this["httpMailbox"]; } set { this["httpMailbox"] = value; } }

    /// <summary>
    /// Stored as 1 or 0; a missing value or any other text reads as false.
    /// </summary>
    public bool ExcludeUnRead { get { return this["excludeUnRead"] == "1"; } set { this["excludeUnRead"] = Convert.ToInt32(value).ToString(); } }

    bool ICutOffMailFilter.ExcludeUnReadSupported
    {
        get { return true; }
    }

    public DateTime? CutOffDate { get { return this.GetDate("cutOffDate"); } set { this.SetDate("cutOffDate", value); } }

    public string CutOffDateVariable { get { return this["cutOffDateVariable"]; } set { this["cutOffDateVariable"] = value; } }

    public DateTime? CutOffBeforeDate { get { return this.GetDate("cutOffBeforeDate"); } set { this.SetDate("cutOffBeforeDate", value); } }

    public string CutOffBeforeDateVariable { get { return this["cutOffBeforeDateVariable"]; } set { this["cutOffBeforeDateVariable"] = value; } }

    public string DeleteInMailbox { get { return this["deleteInMailbox"]; } set { this["deleteInMailbox"] = value; } }
    string IDeleteFlaggedOptions.DeleteCondition { get { return this.DeleteInMailbox; } set { this.DeleteInMailbox = value; } }

    public bool DeleteFlaggedMailsSupported { get { return true; } }
    /// <summary>
    /// Deleting flagged mails is always reported as supported, and its checkbox and summary texts
    /// come from the shared delete condition resources.
    /// </summary>
    public bool DeleteFlaggedMails { get { return this.GetBool("deleteFlaggedMails"); } set { this.SetBool("deleteFlaggedMails", value); } }
    public string DeleteFlaggedMailsCheckboxText { get { return DeleteConditionSR.DeleteFollowUpMails_CheckboxText; } }
    public string DeleteFlaggedMailsSummaryText { get { return DeleteConditionSR.DeleteFollowUpMails_SummaryText; } }

    /// <summary>
    /// When GetInt32 yields no value, the timeout reads as 0.
    /// </summary>
    public int Timeout { get { return this.GetInt32("timeout") ?? 0; } set { this["timeout"] = value.ToString(); } }

    public override string AutoExcludedSourceFolders
    {
        get
        {
            switch (this.Protocol)
            {
                case "IMAP":
                case "IMAP-TLS":
                case "IMAP-SSL":
                    return null;
                case "HTTP":
                case "HTTPS":
                    // Over HTTP or HTTPS the localized auto-excluded list applies only to a normal
                    // mailbox; archive mailboxes and public folders get null, as IMAP does. A
                    // protocol other than the five listed strings, null included, throws.
                    if (!this.ArchiveMailbox && !this.PublicFolders)
                        return RalviRio.Connectors.Exchange.SR.AutoExcludedSourceFolders;
                    break;
                default:
                    throw new InvalidOperationException();
            }
            return null;
        }
    }

    private void EnsureProtocolCompatibility()
    {
        // For IMAP, an archive mailbox, public folders or any non-empty HttpMailbox throws
        // InvalidOperationException with a localized message; other protocols pass unchecked.
        // Public folders are tested before the general HttpMailbox check, so /public gets its own
        // message.
        if (this.Protocol.StartsWith("IMAP", StringComparison.Ordinal))
        {
            if (this.ArchiveMailbox)
                throw new InvalidOperationException(RalviRio.Connectors.Exchange.SR.ImapArchiveMailboxError);
            if (this.PublicFolders)
                throw new InvalidOperationException(RalviRio.Connectors.Exchange.SR.ImapPublicFoldersError);
            if (!String.IsNullOrEmpty(this.HttpMailbox)) // have to check before resolving
                throw new InvalidOperationException(RalviRio.Connectors.Exchange.SR.ImapImpersonationError);
        }
    }

    public override FolderNode GetSourceFolders(bool withkeys)
    {
        this.EnsureProtocolCompatibility();

        var service = MailboxFactory.OpenMailbox(this);
        try
        {
            FolderNode folders = service.GetFolders();
            // With keys, the opened service is handed to the tree as its Key and the local is
            // cleared, so the finally block disposes the service only when no key took it.
            if (withkeys)
            {
                folders.Key = service;
                service = null;
            }
            folders.Sort(true);
            return folders;
        }
        finally
        { DisposeHelper.DisposeAndNull(ref service); }
    }

    public void Test()
    {
        this.EnsureProtocolCompatibility();

        // open mailbox does a test
        MailboxFactory.OpenMailbox(this).Dispose();
    }

    /// <summary>
    /// The source mailbox name ignores HttpMailbox for IMAP, and received and sent mail share one
    /// target folder pattern.
    /// </summary>
    protected override void PostProcessContext(ArchiveJobConfig context)
    {
        // PREAPRE SPECIFIC PROPERTIES

        if (this.Protocol.StartsWith("IMAP", StringComparison.Ordinal))
        {
            context.SourceMailboxName = MailboxNaming.GetMailboxDisplayName(this.UserName, null);
        }
        else
        {
            context.SourceMailboxName = MailboxNaming.GetMailboxDisplayName(this.UserName, this.HttpMailbox);
        }
        context.TargetFolderPatternReceived = "Exchange {p-mailbox}/{folder}";
        context.TargetFolderPatternSent = context.TargetFolderPatternReceived;

        // Adjusting context by Exchange connector specific settings

        if (context.SourceMailbox is ImapMailbox)
        {
            // An IMAP source gets a warning and no header hash. A delete condition without any
            // include or exclude folders is replaced by None, with an error message.
            UserMessageList.Current.Warning(RalviRio.Connectors.Exchange.SR.ImapNotRecommended, false);
            context.TargetUseHeaderHash = false;

            // Prevent usage of delete function without include/exclude configuration.
            if ((context.DeleteCondition.Type != DeletionTiming.None) &&
                (context.SourceFoldersInclude.Length == 0) && (context.SourceFoldersExclude.Length == 0))
            {
                UserMessageList.Current.Error(RalviRio.Connectors.Exchange.SR.ImapDeleteDisabledError, false);
                context.DeleteCondition = global::DeleteCondition.None;
            }
        }
        // Date matching is switched on for every protocol, IMAP included.
        context.TargetUseDate = true;
    }

    /// <summary>
    /// Secure only when the protocol passes the IsSecureProtocol check and certificate policy
    /// errors are not ignored.
    /// </summary>
    public bool OutboundConnectionSecure { get { return MessageIdNormalizer.IsSecureProtocol(this.Protocol) && !this.IgnoreSSLPolicyErrors; } }

    /// <summary>
    /// EWS always authenticates with the stored user name and password.
    /// </summary>
    public IEwsAuthenticationHandler EwsAuthentication { get { return new PasswordEwsAuthenticator(this.UserName, this.Password); } }

    public bool UseExchangeAutodiscoverV2 { get { return false; } }
    public string AutoDiscoverV2UrlTemplate { get { return null; } }
    public string AutoDiscoverDomainName { get { return null; } }

    public bool PublicFolders
    {
        get
        {
            return this.HttpMailbox == "/public";
        }
    }

    /// <summary>
    /// Public folders use the user name. Otherwise the normalized HttpMailbox is used, falling back
    /// to the user name when that gives null.
    /// </summary>
    public string GetEmailAddressForAutoDiscover() { return this.PublicFolders ? this.UserName : (TextNormalizer.Normalize(this.HttpMailbox) ?? this.UserName); }

    public bool ArchiveMailbox { get { return this.GetBool("archiveMailbox"); } set { this.SetBool("archiveMailbox", value); } }

    /// <inheritdoc />
    public bool IsMicrosoft365 => false;

    public override ArchiveSettings GetSummary()
    {
        var summary = base.GetSummary();
        // The summary's ArchiveMailbox entry is filled only for archive mailbox profiles, with the
        // text GetDisplayName returns.
        if (this.ArchiveMailbox)
            summary.ArchiveMailbox = this.GetDisplayName();
        return summary;
    }

    public override string GetDisplayName()
    {
        // The archive mailbox flag wins over public folders, and a profile with neither gets the
        // plain display name.
        if (this.ArchiveMailbox)
            return RalviRio.Connectors.Exchange.SR.DisplayNameArchiveMailbox;
        else if (this.PublicFolders)
            return RalviRio.Connectors.Exchange.SR.DisplayNamePublicFolders;
        else
            return RalviRio.Connectors.Exchange.SR.DisplayName;
    }
}
