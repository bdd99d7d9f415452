/*
 * Expands one stored batch configuration into a separate import profile for each user in the
 * host's user-to-primary-SMTP mapping, filtered by a user list in exclude or include mode. Scalar
 * settings live as string properties reached through the base indexer and the Get/Set helpers,
 * while the user list sits in its own field that ReadProperties fills from, and WriteProperties
 * writes back to, the "userList" property as a ':'-separated string. CreateImportProfiles gets
 * each child from the abstract GetImportProfile factory, so the subclass decides the regional
 * profile type, and copies the shared settings into it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalviRio.Connectors;
using RalviRio.Connectors.Microsoft365.Global;

abstract class Microsoft365BatchImportProfileBase : ImportProfileBase, IConnectionSettings, IDeleteFlaggedOptions, ICutOffMailFilter, ISourceFolderFilter, ITimeoutSettings, IUserListFilter, IDirectorySyncOption, IThreadLimit, IOutboundSecurity
{
    /// <summary>
    /// Called once per mapped user inside CreateImportProfiles. Each call must yield a new object,
    /// because every child gets its own mailbox, name and target folder and is added to the list
    /// separately; a shared instance would leave every entry holding the last user's values.
    /// </summary>
    protected abstract Microsoft365ImportProfileBase GetImportProfile(IServerContext host);

    /// <summary>
    /// Kept outside the property bag, so edits reach storage only when WriteProperties runs.
    /// </summary>
    private readonly List<string> userList = new System.Collections.Generic.List<string>();

    public Microsoft365BatchImportProfileBase(IServerContext host) : base(host)
    {
        // Exclude mode with an empty list means every mapped user is imported.
        this.UserListExclude = true;
    }

    public Microsoft365BatchImportProfileBase(IServerContext host, MailboxKind presets)
        : base(host)
    {
        this.UserListExclude = true;
        // The archive preset also turns off automatic source-folder exclusion, which matches
        // AutoExcludedSourceFolders returning null for archives.
        if (presets == MailboxKind.ArchiveMailbox)
        {
            this.ArchiveMailbox = true;
            this.DisableAutoExcludeSourceFolders = true;
        }
    }

    public override string AutoExcludedSourceFolders
    {
        get
        {
            if (false == this.ArchiveMailbox)
            {
                return RalviRio.Connectors.Microsoft365.SR.AutoExcludedSourceFolders;
            }
            return null;
        }
    }

    public override bool RunOnServerSide
    {
        get { return true; }
    }

    public long? CredentialId
    {
        get { return GetInt64("credentialId"); }
        // Null is stored as a null property; any other value is stored as its decimal string,
        // which GetInt64 parses back.
        set { this["credentialId"] = value == null ? null : value.Value.ToString(); }
    }

    public override System.Collections.Generic.List<ImportProfile2> CreateImportProfiles()
    {
        var dictionary = ProfileHost.UserPrimarySmtpMappingDictByUserName();

        if (this.UserListExclude)
        {
            foreach (var user in this.UserList)
            {
                // Only users named in the list are dropped; every other mapping entry stays.
                dictionary.Remove(user);
            }
        }
        else
        {
            // The keys are copied first so entries can be removed inside the loop without changing
            // the collection being enumerated.
            foreach (var user in new List<string>(dictionary.Keys))
            {
                // List.Contains compares strings ordinally and case-sensitively, so a list entry
                // "Alice" does not keep a mapped user "alice".
                if (false == this.UserList.Contains(user))
                {
                    dictionary.Remove(user);
                }
            }
        }

        var list = new System.Collections.Generic.List<ImportProfile2>();

        foreach (var kv in dictionary)
        {
            var userName = kv.Key;
            var email = kv.Value;
            var ip = GetImportProfile(this.ProfileHost);
            // Name is the user name followed by the address in angle brackets.
            ip.Name = string.Format("{0} <{1}>", userName, email);
            ip.CredentialId = this.CredentialId;
            ip.HttpMailbox = email;
            ip.ExcludeUnRead = this.ExcludeUnRead;
            ip.CutOffBeforeDate = this.CutOffBeforeDate;
            ip.CutOffBeforeDateVariable = this.CutOffBeforeDateVariable;
            ip.CutOffDate = this.CutOffDate;
            ip.CutOffDateVariable = this.CutOffDateVariable;
            ip.DeleteCondition = this.DeleteCondition;
            ip.DeleteFlaggedMails = this.DeleteFlaggedMails;
            ip.Timeout = this.Timeout;
            ip.IgnoreSSLPolicyErrors = this.IgnoreSSLPolicyErrors;
            ip.ArchiveMailbox = this.ArchiveMailbox;

            ip.DisableAutoExcludeSourceFolders = this.DisableAutoExcludeSourceFolders;

            // Clearing before AddRange replaces any folders the new child starts with instead of
            // merging them with the batch's lists.
            ip.IncludeSourceFolders.Clear();
            ip.IncludeSourceFolders.AddRange(this.IncludeSourceFolders);
            ip.ExcludeSourceFolders.Clear();
            ip.ExcludeSourceFolders.AddRange(this.ExcludeSourceFolders);

            ip.Owner = this.Owner;
            // Each user's mail lands in a target folder named after that user.
            ip.TargetUserFolder = userName;

            // Any server-side execution setting on the batch gives each child a new manual
            // setting; the batch's own setting is not copied.
            if (this.ServerSideExecution != null)
            {
                ip.ServerSideExecution = ServerSideExecution2.CreateManual();
            }

            ip.__ConnectionDebugLogExplicitlyEnabled = __ConnectionDebugLogExplicitlyEnabled;

            list.Add(ip);
        }

        return list;
    }

    protected override void ReadProperties()
    {
        base.ReadProperties();
        // Clearing first keeps a repeated read from appending duplicates.
        this.UserList.Clear();

        string value;
        // When the property is absent the list stays empty, which in exclude mode excludes nobody.
        if (null != (value = this.Properties["userList"]))
        {
            this.UserList.AddRange(TextNormalizer.SafeSplit(value, ':'));
        }
    }

    protected override void WriteProperties()
    {
        base.WriteProperties();
        this.Properties["userList"] = TextNormalizer.SafeJoin(this.UserList.ToArray(), ':', false);
    }

    /// <summary>
    /// The batch names no single host or account; each child gets its mailbox in
    /// CreateImportProfiles.
    /// </summary>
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
        // A null from GetInt32 reads as 0.
        get { return GetInt32("timeout") ?? 0; }
        set { this["timeout"] = value.ToString(); }
    }

    public bool WriteConnectionDebugLog
    {
        get { return DebugLog.Enabled || __ConnectionDebugLogExplicitlyEnabled; }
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

    public bool ArchiveMailbox
    {
        get { return GetBool("archiveMailbox"); }
        set { SetBool("archiveMailbox", value); }
    }

    public bool UserListExclude
    {
        get { return GetBool("userListExclude"); }
        set { SetBool("userListExclude", value); }
    }

    public List<string> UserList
    {
        get { return userList; }
    }

    public bool PerformDirectorySync
    {
        get { return GetBool("performDirectorySync"); }
        set { SetBool("performDirectorySync", value); }
    }

    public bool OutboundConnectionSecure
    {
        get { return true; }
    }

    public override ArchiveSettings GetSummary()
    {
        var summary = base.GetSummary();
        // Protocol is reported as EWS although the connection settings report HTTPS.
        summary.Protocol = ConnectorResources.ProfileSummaryProtocol("EWS");
        if (this.ArchiveMailbox)
        {
            summary.ArchiveMailbox = GetDisplayName();
        }
        return summary;
    }
}
