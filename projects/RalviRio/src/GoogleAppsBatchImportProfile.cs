/*
 * Describes a batch archive of many Google Workspace mailboxes and expands it into one
 * service-account import profile per selected user. The constructor rejects non-administrator
 * sessions and then seeds defaults. The user list lives in a field. ReadProperties fills it from
 * the colon-joined "userList" property and WriteProperties stores it back, so edits made through
 * UserList persist only when WriteProperties runs. CreateImportProfiles filters the host's
 * user-to-address mapping by that list. It then copies the shared credentials and the filter,
 * deletion, folder and timeout settings into each child profile. CreateWorker hands the profile to
 * GoogleAppsBatchImportWorker.
 */
using System;
using System.Collections.Generic;

internal sealed class GoogleAppsBatchImportProfile : ImportProfileBase, ICutOffMailFilter, ITimeoutSettings, IThreadLimit, IUserListFilter, IDirectorySyncOption, IDeleteFlaggedOptions
{
    /// <summary>
    /// Users named by the batch filter; UserListExclude decides whether they are skipped or are the
    /// only ones archived.
    /// </summary>
    private List<string> _userList = new List<string>();

    public GoogleAppsBatchImportProfile(IServerContext host) : base(host)
    {
        // The admin check runs before any property is written, so a non-administrator session gets
        // a ServerException and no profile.
        if (!host.Service.SessionGetUserIsAdmin())
        {
            throw new ServerException("The Google Workspace batch archiver can only be accessed by administrators.");
        }
        TargetFolderPatternReceived = DefaultTargetFolderPatternReceived();
        TargetFolderPatternSentItems = DefaultTargetFolderPatternSentItems();
        // The defaults exclude spam and use exclude mode with an empty list, which selects every
        // user.
        IncludeSpamMail = false;
        UserListExclude = true;
    }

    public static string DefaultTargetFolderPatternReceived()
    {
        // The batch default uses the "{u-email}" prefix, whereas the GoogleAppsImportProfile
        // default uses "{p-email}". The batch copies its own pattern into each child, so this
        // value wins there.
        return "{u-email}/" + GoogleAppsConnector.DefaultInboxTargetFolder();
    }

    public static string DefaultTargetFolderPatternSentItems()
    {
        return "{u-email}/" + GoogleAppsConnector.DefaultSentItemsTargetFolder();
    }

    protected override Connector CreateConnector()
    {
        return new GoogleAppsConnector();
    }

    public override ProfileWorker CreateWorker()
    {
        return new GoogleAppsBatchImportWorker(this);
    }

    public override bool RunOnServerSide
    {
        get { return true; }
    }

    protected override void ReadProperties()
    {
        base.ReadProperties();
        // The list is cleared first so that reading again does not append a second copy of the
        // users; an absent property leaves the list empty.
        _userList.Clear();

        string data;
        if ((data = Properties["userList"]) != null)
        {
            _userList.AddRange(TextNormalizer.SafeSplit(data, ':'));
        }
    }

    protected override void WriteProperties()
    {
        base.WriteProperties();
        // Joined with ':' because ReadProperties splits on that same separator.
        Properties["userList"] = TextNormalizer.SafeJoin(_userList.ToArray(), ':', false);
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

    public bool IncludeSpamMail
    {
        get { return this["includeSpamMail"] == "1"; }
        set { this["includeSpamMail"] = Convert.ToInt32(value).ToString(); }
    }

    public string TargetFolderPatternReceived
    {
        // Normalized both on write and on read, so a stored value that did not pass through this
        // setter is normalized too.
        get { return TextNormalizer.Normalize(this["targetFolderPatternReceived"]); }
        set { this["targetFolderPatternReceived"] = TextNormalizer.Normalize(value); }
    }

    public string TargetFolderPatternSentItems
    {
        get { return TextNormalizer.Normalize(this["targetFolderPatternSentItems"]); }
        set { this["targetFolderPatternSentItems"] = TextNormalizer.Normalize(value); }
    }

    public bool UserListExclude
    {
        // True means the listed users are excluded; false means only the listed users are
        // archived.
        get { return this["userListExclude"] == "1"; }
        set { this["userListExclude"] = Convert.ToInt32(value).ToString(); }
    }

    public List<string> UserList
    {
        // Returns the live list rather than a copy, so callers edit it in place.
        get { return _userList; }
    }

    public bool ExcludeUnRead
    {
        get { return this["excludeUnRead"] == "1"; }
        set { this["excludeUnRead"] = Convert.ToInt32(value).ToString(); }
    }
    bool ICutOffMailFilter.ExcludeUnReadSupported
    {
        get { return true; }
    }

    public DateTime? CutOffDate
    {
        get { return GetDate("cutOffDate"); }
        set { SetDate("cutOffDate", value); }
    }
    public string CutOffDateVariable
    {
        get { return this["cutOffDateVariable"]; }
        set { this["cutOffDateVariable"] = value; }
    }
    public DateTime? CutOffBeforeDate
    {
        get { return GetDate("cutOffBeforeDate"); }
        set { SetDate("cutOffBeforeDate", value); }
    }
    public string CutOffBeforeDateVariable
    {
        get { return this["cutOffBeforeDateVariable"]; }
        set { this["cutOffBeforeDateVariable"] = value; }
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
        get { return RalviRio.Common.Types.DeleteConditionSR.DeleteFlaggedMails_CheckboxText; }
    }

    public string DeleteFlaggedMailsSummaryText
    {
        get { return RalviRio.Common.Types.DeleteConditionSR.DeleteFlaggedMails_SummaryText; }
    }

    public int Timeout
    {
        get { return GetInt32("timeout").GetValueOrDefault(); }
        set { this["timeout"] = value.ToString(); }
    }

    public override List<ImportProfile2> CreateImportProfiles()
    {
        // Maps each user name to its primary SMTP address; the code below removes entries from
        // this mapping in place.
        var userPrimarySmtpMappingDictByUserName = ProfileHost.UserPrimarySmtpMappingDictByUserName();

        // Example: with the mapping {alice→a@x, bob→b@x} and the list [bob], exclude mode leaves
        // only alice and include mode leaves only bob.
        if (UserListExclude)
        {
            foreach (var item in _userList)
            {
                userPrimarySmtpMappingDictByUserName.Remove(item);
            }
        }
        else
        {
            // Loops over a copy of the keys so that entries can be removed from the mapping during
            // the loop.
            foreach (var item in new List<string>(userPrimarySmtpMappingDictByUserName.Keys))
            {
                // List.Contains uses the default string equality, so the match is case-sensitive,
                // and listed names missing from the mapping have no effect.
                if (!_userList.Contains(item))
                {
                    userPrimarySmtpMappingDictByUserName.Remove(item);
                }
            }
        }

        var list = new List<ImportProfile2>();
        foreach (string item in userPrimarySmtpMappingDictByUserName.Keys)
        {
            string value = userPrimarySmtpMappingDictByUserName[item];
            // Each child uses service-account login: the batch's UserName and Password become the
            // service account address and private key, and EmailAddress is the user to act as.
            var importProfile = new GoogleAppsImportProfile(ProfileHost, OAuthClientType.OAuthServiceAccount);
            // The name combines user and address, for example "alice <a@x>".
            importProfile.Name = string.Format("{0} <{1}>", item, value);
            importProfile.EmailAddress = value;
            importProfile.UserName = UserName;
            importProfile.Password = Password;
            importProfile.ExcludeUnRead = ExcludeUnRead;
            importProfile.CutOffBeforeDate = CutOffBeforeDate;
            importProfile.CutOffBeforeDateVariable = CutOffBeforeDateVariable;
            importProfile.CutOffDate = CutOffDate;
            importProfile.CutOffDateVariable = CutOffDateVariable;
            // The batch's DeleteCondition lands in the child's DeleteInMailbox, which is the same
            // property that the child's DeleteCondition reads.
            importProfile.DeleteInMailbox = DeleteCondition;
            importProfile.DeleteFlaggedMails = DeleteFlaggedMails;
            importProfile.Timeout = Timeout;
            importProfile.DisableAutoExcludeSourceFolders = DisableAutoExcludeSourceFolders;
            // Both folder lists are cleared before copying, so each child ends up with exactly the
            // batch's lists.
            importProfile.IncludeSourceFolders.Clear();
            importProfile.IncludeSourceFolders.AddRange(IncludeSourceFolders);
            importProfile.ExcludeSourceFolders.Clear();
            importProfile.ExcludeSourceFolders.AddRange(ExcludeSourceFolders);
            importProfile.TargetFolderPatternReceived = TargetFolderPatternReceived;
            importProfile.TargetFolderPatternSentItems = TargetFolderPatternSentItems;
            importProfile.IncludeSpamMail = IncludeSpamMail;
            importProfile.Owner = Owner;
            // Each user's target folder is the user-name key from the mapping.
            importProfile.TargetUserFolder = item;

            // If the batch has server-side execution, each child gets a fresh manual execution
            // setting rather than the batch's own.
            if (ServerSideExecution != null)
            {
                importProfile.ServerSideExecution = ServerSideExecution2.CreateManual();
            }

            importProfile.__ConnectionDebugLogExplicitlyEnabled = __ConnectionDebugLogExplicitlyEnabled;
            list.Add(importProfile);
        }

        return list;
    }

    public override string GetDisplayName()
    {
        return RalviRio.Connectors.GoogleApps.SR.DisplayNameMulti;
    }
    public bool PerformDirectorySync
    {
        get { return this["performDirectorySync"] == "1"; }
        set { this["performDirectorySync"] = Convert.ToInt32(value).ToString(); }
    }
}
