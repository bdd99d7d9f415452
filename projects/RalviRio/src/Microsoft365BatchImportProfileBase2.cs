/*
 * Batch import profile for Microsoft 365 that expands into one import profile per user.
 * CreateImportProfiles takes the host's map of user names to primary SMTP addresses and filters it
 * by the user list, used as an exclude or include list. For each user left, it asks the subclass
 * for a new single-mailbox profile and copies the credential, filters, delete options, timeout and
 * owner onto it. ReadProperties and WriteProperties move the user list between a field and the
 * colon-separated "userList" property. The other settings go straight through the string-keyed
 * property store.
 */
using System.Collections.Generic;

using RalviRio.Connectors.Microsoft365;

abstract class Microsoft365BatchImportProfileBase2
    : ImportProfileBase, IConnectionSettings, IDeleteFlaggedOptions, ICutOffMailFilter, ISourceFolderFilter, IUserListFilter, IDirectorySyncOption, IThreadLimit, IOutboundSecurity, ITimeoutSettings
{
    /// <summary>
    /// Must return a new cloud-specific profile on each call, because every user gets their own.
    /// </summary>
    protected abstract Microsoft365ImportProfileBase2 GetImportProfile(IServerContext host);

    public Microsoft365BatchImportProfileBase2(IServerContext host)
        : base(host)
    {
        // A new batch profile starts in exclude mode, so an empty user list imports every user.
        UserListExclude = true;
    }

    public override string AutoExcludedSourceFolders => SR.AutoExcludedSourceFolders;

    public override bool RunOnServerSide => true;

    /// <summary>
    /// ReadProperties fills this list and WriteProperties saves it. The list object itself is never
    /// replaced.
    /// </summary>
    readonly List<string> userList = new List<string>();

    public long? CredentialId
    {
        get { return GetInt64("credentialId"); }
        set { this["credentialId"] = value == null ? null : value.Value.ToString(); }
    }

    public override List<ImportProfile2> CreateImportProfiles()
    {
        // Keys are user names and values are primary SMTP addresses. Entries are removed from this
        // dictionary below.
        var userPrimarySmtpMappingDict = ProfileHost.UserPrimarySmtpMappingDictByUserName();
        if (UserListExclude)
        {
            // Exclude mode removes each listed user; names that are not in the map are simply not
            // found. With map keys u1, u2, u3 and list [u2], the result keeps u1 and u3.
            foreach (var ex in UserList)
            {
                userPrimarySmtpMappingDict.Remove(ex);
            }
        }
        else
        {
            // Include mode keeps only the listed users; with the same example only u2 remains. The
            // keys are copied first because the dictionary cannot be changed while its keys are
            // being enumerated.
            foreach (var item in new List<string>(userPrimarySmtpMappingDict.Keys))
            {
                if (!UserList.Contains(item)) userPrimarySmtpMappingDict.Remove(item);
            }
        }

        var result = new List<ImportProfile2>();
        foreach (var userPrimarySmtpMappingKeyValue in userPrimarySmtpMappingDict)
        {
            var mailbox = userPrimarySmtpMappingKeyValue.Value;
            var importProfile = GetImportProfile(ProfileHost);

            var userName = userPrimarySmtpMappingKeyValue.Key;
            // Named after the user name followed by the address in angle brackets, such as "u1
            // <mailbox>".
            importProfile.Name = string.Format("{0} <{1}>", userName, mailbox);
            importProfile.CredentialId = CredentialId;
            importProfile.Mailbox = mailbox;
            importProfile.ExcludeUnRead = ExcludeUnRead;
            importProfile.CutOffBeforeDate = CutOffBeforeDate;
            importProfile.CutOffBeforeDateVariable = CutOffBeforeDateVariable;
            importProfile.CutOffDate = CutOffDate;
            importProfile.CutOffDateVariable = CutOffDateVariable;
            importProfile.DeleteCondition = DeleteCondition;
            importProfile.DeleteFlaggedMails = DeleteFlaggedMails;
            importProfile.IgnoreSSLPolicyErrors = IgnoreSSLPolicyErrors;
            importProfile.DisableAutoExcludeSourceFolders = DisableAutoExcludeSourceFolders;
            // The lists are cleared before AddRange so that they replace, not extend, any folders
            // the new profile started with.
            importProfile.IncludeSourceFolders.Clear();
            importProfile.IncludeSourceFolders.AddRange(IncludeSourceFolders);
            importProfile.ExcludeSourceFolders.Clear();
            importProfile.ExcludeSourceFolders.AddRange(ExcludeSourceFolders);
            importProfile.Owner = Owner;
            // Each user's mail goes to a target folder named after the user name.
            importProfile.TargetUserFolder = userName;
            importProfile.Timeout = Timeout;

            // A child gets a new ServerSideExecution2 from CreateManual, and only when the batch
            // profile has one; it does not share the batch's object.
            if (ServerSideExecution != null)
            {
                importProfile.ServerSideExecution = ServerSideExecution2.CreateManual();
            }

            importProfile.__ConnectionDebugLogExplicitlyEnabled = __ConnectionDebugLogExplicitlyEnabled;

            result.Add(importProfile);
        }
        return result;
    }

    protected override void ReadProperties()
    {
        base.ReadProperties();

        UserList.Clear();
        string val;
        // If the property is absent, the list stays empty. Otherwise the value is split on ':'.
        if ((val = Properties["userList"]) != null) UserList.AddRange(TextNormalizer.SafeSplit(val, ':'));
    }

    protected override void WriteProperties()
    {
        base.WriteProperties();

        // Saved joined by ':'. This is the form that ReadProperties splits again.
        Properties["userList"] = TextNormalizer.SafeJoin(UserList.ToArray(), ':', false);
    }

    /// <summary>
    /// Host and user name are null, and the protocol is reported as HTTPS.
    /// </summary>
    public string Host => null;

    public string Protocol => "HTTPS";

    public string UserName => null;

    public int Timeout
    {
        // A missing value reads as 0.
        get { return GetInt32("timeout").GetValueOrDefault(); }
        set { this["timeout"] = value.ToString(); }
    }

    public bool WriteConnectionDebugLog => DebugLog.Enabled || __ConnectionDebugLogExplicitlyEnabled;

    /// <summary>
    /// Gets or sets delete condition.
    /// </summary>
    public string DeleteCondition
    {
        get { return this["deleteCondition"]; }
        set { this["deleteCondition"] = value; }
    }

    public bool DeleteFlaggedMailsSupported => true;

    public bool DeleteFlaggedMails
    {
        get { return GetBool("deleteFlaggedMails"); }
        set { SetBool("deleteFlaggedMails", value); }
    }

    public string DeleteFlaggedMailsCheckboxText => RalviRio.Common.Types.DeleteConditionSR.DeleteFollowUpMails_CheckboxText;

    public string DeleteFlaggedMailsSummaryText => RalviRio.Common.Types.DeleteConditionSR.DeleteFollowUpMails_SummaryText;

    public bool ExcludeUnRead
    {
        get { return GetBool("excludeUnRead"); }
        set { SetBool("excludeUnRead", value); }
    }

    public bool ExcludeUnReadSupported => true;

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

    public bool UserListExclude
    {
        get { return GetBool("userListExclude"); }
        set { SetBool("userListExclude", value); }
    }

    /// <summary>
    /// Returns the live list, so changes made through it are saved by the next WriteProperties.
    /// </summary>
    public List<string> UserList => userList;

    public bool PerformDirectorySync
    {
        get { return GetBool("performDirectorySync"); }
        set { SetBool("performDirectorySync", value); }
    }

    public bool OutboundConnectionSecure => true;

    public override ArchiveSettings GetSummary()
    {
        var summary = base.GetSummary();
        // The summary shows Graph as its protocol.
        summary.Protocol = ConnectorResources.ProfileSummaryProtocol("Graph");
        return summary;
    }
}
