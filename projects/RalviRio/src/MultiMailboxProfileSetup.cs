/*
 * Profile for importing many mailboxes with one set of connection settings, stored as strings in
 * the base class's property bag. CreateImportProfiles expands it into one ExchangeProfile for each
 * mailbox in the host's user-to-primary-SMTP map that passes the user-list filter. Each generated
 * profile copies this setup's connection, cut-off, delete, timeout, folder and owner settings. It
 * uses the SMTP address as its HTTP mailbox and the user name as its target folder. The user list
 * lives in a field and is moved to and from the bag as a colon-joined string by ReadProperties and
 * WriteProperties.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using RalviRio.Common.Types;

internal sealed class MultiMailboxProfileSetup : ImportProfileBase, IConnectionSettings, IDeleteFlaggedOptions, ICutOffMailFilter, ISourceFolderFilter, ITimeoutSettings, IUserListFilter, IDirectorySyncOption, IThreadLimit, IOutboundSecurity
{
    // Fields

    private List<string> userList = new List<string>();

    // Methods

    public MultiMailboxProfileSetup(IServerContext host)
        : base(host)
    {
        // New setups default to HTTPS and treat the user list as an exclusion list, so an empty
        // list imports every mailbox.
        this.Protocol = "HTTPS";

        this.UserListExclude = true;
    }

    public MultiMailboxProfileSetup(IServerContext host, MailboxKind presets) : this(host)
    {
        // Only the archive-mailbox preset changes the defaults; it also turns off automatic
        // source-folder exclusion, in line with AutoExcludedSourceFolders returning null in
        // archive mode.
        if (presets == MailboxKind.ArchiveMailbox)
        {
            this.ArchiveMailbox = true;
            this.DisableAutoExcludeSourceFolders = true;
        }
    }

    protected override Connector CreateConnector()
    {
        return new ExchangeProfileResources();
    }

    public override ProfileWorker CreateWorker()
    {
        return new ExchangeBatchImportWorker(this);
    }

    [SuppressMessage("Microsoft.Naming", "CA1720")]
    public string Host { get { return this["host"]; } set { this["host"] = value; } }

    public string Protocol { get { return this["protocol"]; } set { this["protocol"] = value; } }

    [SuppressMessage("Microsoft.Naming", "CA1720")]
    public string UserName { get { return this["userName"]; } set { this["userName"] = value; } }

    /// <summary>
    /// Booleans are stored as "1" or "0"; any other stored value, including a missing one, reads as
    /// false.
    /// </summary>
    public bool ExcludeUnRead { get { return this["excludeUnRead"] == "1"; } set { this["excludeUnRead"] = Convert.ToInt32(value).ToString(); } }

    bool ICutOffMailFilter.ExcludeUnReadSupported { get { return true; } }

    public DateTime? CutOffDate { get { return this.GetDate("cutOffDate"); } set { this.SetDate("cutOffDate", value); } }

    public string CutOffDateVariable { get { return this["cutOffDateVariable"]; } set { this["cutOffDateVariable"] = value; } }

    public DateTime? CutOffBeforeDate { get { return this.GetDate("cutOffBeforeDate"); } set { this.SetDate("cutOffBeforeDate", value); } }

    public string CutOffBeforeDateVariable { get { return this["cutOffBeforeDateVariable"]; } set { this["cutOffBeforeDateVariable"] = value; } }

    public string DeleteInMailbox { get { return this["deleteInMailbox"]; } set { this["deleteInMailbox"] = value; } }
    string IDeleteFlaggedOptions.DeleteCondition { get { return this.DeleteInMailbox; } set { this.DeleteInMailbox = value; } }

    public bool DeleteFlaggedMailsSupported { get { return true; } }

    public bool DeleteFlaggedMails { get { return this.GetBool("deleteFlaggedMails"); } set { this.SetBool("deleteFlaggedMails", value); } }
    public string DeleteFlaggedMailsCheckboxText { get { return DeleteConditionSR.DeleteFollowUpMails_CheckboxText; } }
    public string DeleteFlaggedMailsSummaryText { get { return DeleteConditionSR.DeleteFollowUpMails_SummaryText; } }

    /// <summary>
    /// A missing timeout reads as 0.
    /// </summary>
    public int Timeout { get { return this.GetInt32("timeout") ?? 0; } set { this["timeout"] = value.ToString(); } }

    public bool PerformDirectorySync { get { return this["activeDirectorySync"] == "1"; } set { this["activeDirectorySync"] = Convert.ToInt32(value).ToString(); } }

    /// <summary>
    /// Archive mode auto-excludes no folders; otherwise the list comes from localized resources.
    /// </summary>
    public override string AutoExcludedSourceFolders { get { return (this.ArchiveMailbox ? null : RalviRio.Connectors.Exchange.SR.AutoExcludedSourceFolders); } }

    public bool UserListExclude { get { return this["userListExclude"] == "1"; } set { this["userListExclude"] = Convert.ToInt32(value).ToString(); } }
    /// <summary>
    /// Returns the live list, so callers edit it in place; changes reach the property bag only when
    /// WriteProperties runs.
    /// </summary>
    public List<string> UserList { get { return this.userList; } }

    public bool ArchiveMailbox
    {
        get
        {
            return this.GetBool("archiveMailbox");
        }
        set
        {
            this.SetBool("archiveMailbox", value);
        }
    }

    protected override void ReadProperties()
    {
        base.ReadProperties();

        // The list is cleared first so repeated reads don't add duplicates; a missing key leaves
        // it empty.
        userList.Clear();
        string strlist;
        if ((strlist = this.Properties["userList"]) != null)
            userList.AddRange(TextNormalizer.SafeSplit(strlist, ':'));
    }

    protected override void WriteProperties()
    {
        base.WriteProperties();

        // The key is written even when the list is empty.
        this.Properties["userList"] = TextNormalizer.SafeJoin(this.userList.ToArray(), ':', false);
    }

    public override bool RunOnServerSide { get { return true; } }

    bool IConnectionSettings.WriteConnectionDebugLog
    {
        // Debug logging is on when it is enabled globally or requested explicitly for this
        // profile.
        get { return DebugLog.Enabled || this.__ConnectionDebugLogExplicitlyEnabled; }
    }

    public override List<ImportProfile2> CreateImportProfiles()
    {
        var userSmtpMap = this.ProfileHost.UserPrimarySmtpMappingDictByUserName();

        // Exclude mode removes each listed user; listed names that are not in the map are ignored.
        if (this.UserListExclude)
        {
            foreach (string excludeUserName in this.userList)
            {
                userSmtpMap.Remove(excludeUserName);
            }
        }
        else
        {
            // Include mode keeps only listed users. The keys are copied first because the
            // dictionary can't be changed while it is being enumerated. For example, map {a, b, c}
            // with list [b, d] keeps only b.
            foreach (var userSmtpMapKey in new List<string>(userSmtpMap.Keys))
            {
                if (!this.userList.Contains(userSmtpMapKey))
                    userSmtpMap.Remove(userSmtpMapKey);
            }
        }

        var importProfiles = new List<ImportProfile2>();
        foreach (string userName in userSmtpMap.Keys)
        {
            string priSmtp = userSmtpMap[userName];

            var profile = this.CreateImportProfile(userName, priSmtp);
            importProfiles.Add(profile);
        }
        return importProfiles;
    }

    private ExchangeProfile CreateImportProfile(string userName, string priSmtp)
    {
        var profile = new ExchangeProfile(this.ProfileHost);
        // The profile name joins user and address, e.g. user u1 with address s1 gives "u1 <s1>".
        profile.Name = String.Format("{0} <{1}>", userName, priSmtp);
        profile.Protocol = this.Protocol;
        profile.Host = this.Host;
        profile.UserName = this.UserName;
        profile.Password = this.Password;
        profile.HttpMailbox = priSmtp;
        profile.ExcludeUnRead = this.ExcludeUnRead;
        profile.CutOffBeforeDate = this.CutOffBeforeDate;
        profile.CutOffBeforeDateVariable = this.CutOffBeforeDateVariable;
        profile.CutOffDate = this.CutOffDate;
        profile.CutOffDateVariable = this.CutOffDateVariable;
        profile.DeleteInMailbox = this.DeleteInMailbox;
        profile.DeleteFlaggedMails = this.DeleteFlaggedMails;
        profile.Timeout = this.Timeout;
        profile.IgnoreSSLPolicyErrors = this.IgnoreSSLPolicyErrors;
        profile.ArchiveMailbox = this.ArchiveMailbox;
        profile.DisableAutoExcludeSourceFolders = this.DisableAutoExcludeSourceFolders;
        // The folder filters are cleared and then refilled, so each profile holds its own copies
        // of this setup's lists.
        profile.IncludeSourceFolders.Clear();
        profile.IncludeSourceFolders.AddRange(this.IncludeSourceFolders);
        profile.ExcludeSourceFolders.Clear();
        profile.ExcludeSourceFolders.AddRange(this.ExcludeSourceFolders);
        profile.Owner = this.Owner;
        profile.TargetUserFolder = userName;
        // Any server-side schedule on the setup becomes a new manual schedule on each generated
        // profile instead of a shared one.
        if (this.ServerSideExecution != null)
            profile.ServerSideExecution = ServerSideExecution2.CreateManual();
        profile.__ConnectionDebugLogExplicitlyEnabled = this.__ConnectionDebugLogExplicitlyEnabled;
        return profile;
    }

    public override string GetDisplayName() { return (this.ArchiveMailbox ? RalviRio.Connectors.Exchange.SR.DisplayNameMultiArchiveMailboxes : RalviRio.Connectors.Exchange.SR.DisplayNameMulti); }

    /// <summary>
    /// Counts as secure only when the protocol is a secure one and certificate policy errors are
    /// not ignored.
    /// </summary>
    public bool OutboundConnectionSecure { get { return MessageIdNormalizer.IsSecureProtocol(this.Protocol) && !this.IgnoreSSLPolicyErrors; } }

    public override ArchiveSettings GetSummary()
    {
        var summary = base.GetSummary();
        // The summary names the archive mode only when it is on.
        if (this.ArchiveMailbox)
            summary.ArchiveMailbox = this.GetDisplayName();
        return summary;
    }
}
