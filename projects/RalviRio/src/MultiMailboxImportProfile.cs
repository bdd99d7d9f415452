/*
 * Holds the settings for a batch import that fans out into one IMAP import profile per user.
 * Scalar settings live as strings in the base profile's keyed store, while the user list is kept
 * in memory and converted to and from one colon-separated value by ReadProperties and
 * WriteProperties. CreateImportProfiles takes the host's map of user names to primary SMTP
 * addresses, filters it by the user list in include or exclude mode, and copies the shared
 * settings into a new ImapImportProfile for each remaining user. SubType picks the server family,
 * which changes the login name, the identity to act as, the icon and the display name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using RalviRio.Common.Types;

internal sealed class MultiMailboxImportProfile : ImportProfileBase, IDeleteFlaggedOptions, ICutOffMailFilter, ISourceFolderFilter, ISentFolderDetection, ITimeoutSettings, IUserListFilter, IDirectorySyncOption, IThreadLimit, IOutboundSecurity
{
    /// <summary>
    /// This list is refilled by ReadProperties and persisted only when WriteProperties runs.
    /// </summary>
    private List<string> _userList = new List<string>();

    public MultiMailboxImportProfile(IServerContext host)
        : base(host)
    {
        // Exclude mode with an empty user list means every user from the host mapping is imported.
        this.Protocol = "IMAP-TLS";
        this.UserListExclude = true;
    }

    protected override Connector CreateConnector()
    {
        return new MultiMailboxConnector();
    }

    public override ProfileWorker CreateWorker()
    {
        return new MultiMailboxImportWorker(this);
    }


    public String Host { get { return this["host"]; } set { this["host"] = value; } }
    public String Protocol { get { return this["protocol"]; } set { this["protocol"] = value; } }
    public String UserName { get { return this["userName"]; } set { this["userName"] = value; } }
    /// <summary>
    /// Flags are stored as "1" or "0", and any other stored value reads as false.
    /// </summary>
    public Boolean ExcludeUnRead { get { return (this["excludeUnRead"] == "1"); } set { this["excludeUnRead"] = Convert.ToInt32(value).ToString(); } }
    Boolean ICutOffMailFilter.ExcludeUnReadSupported { get { return true; } }
    public DateTime? CutOffDate { get { return this.GetDate("cutOffDate"); } set { SetDate("cutOffDate", value); } }
    public String CutOffDateVariable { get { return this["cutOffDateVariable"]; } set { this["cutOffDateVariable"] = value; } }
    public DateTime? CutOffBeforeDate { get { return this.GetDate("cutOffBeforeDate"); } set { SetDate("cutOffBeforeDate", value); } }
    public String CutOffBeforeDateVariable { get { return this["cutOffBeforeDateVariable"]; } set { this["cutOffBeforeDateVariable"] = value; } }
    public String DeleteCondition { get { return this["deleteCondition"]; } set { this["deleteCondition"] = value; } }
    public Boolean DeleteFlaggedMailsSupported { get { return true; } }
    public Boolean DeleteFlaggedMails { get { return this.GetBool("deleteFlaggedMails"); } set { this.SetBool("deleteFlaggedMails", value); } }
    public String DeleteFlaggedMailsCheckboxText { get { return RalviRio.Common.Types.DeleteConditionSR.DeleteFlaggedMails_CheckboxText; } }
    public String DeleteFlaggedMailsSummaryText { get { return RalviRio.Common.Types.DeleteConditionSR.DeleteFlaggedMails_SummaryText; } }
    public Int32 Timeout { get { return this.GetInt32("timeout").GetValueOrDefault(); } set { this["timeout"] = value.ToString(); } }

    #region UserList and Exclude/Include Property

    /// <summary>
    /// When true, the list names users to skip; when false, only the listed users are imported.
    /// </summary>
    public Boolean UserListExclude { get { return (this["userListExclude"] == "1"); } set { this["userListExclude"] = Convert.ToInt32(value).ToString(); } }
    /// <summary>
    /// Returns the live list, so callers edit it in place, and their changes are saved on the next
    /// WriteProperties.
    /// </summary>
    public List<string> UserList { get { return _userList; } }

    #endregion

    #region FEATURE:87116 - LDAP sync
    public Boolean PerformDirectorySync { get { return (this["performDirectorySync"] == "1"); } set { this["performDirectorySync"] = Convert.ToInt32(value).ToString(); } }
    #endregion


    #region FEATURE:88305 - Impersonation

    #region SubType

    /// <summary>
    /// Stored as an integer; a missing value reads as 0, which is Generic. An unknown integer falls
    /// through to the default branches of the switches below.
    /// </summary>
    public MultiMailboxSubType SubType { get { return (MultiMailboxSubType)(this.Properties.ReadInt32("subType") ?? 0); } set { this.Properties.Write("subType", (Int32)value); } }

    #endregion

    #region IdentityToActAsType

    /// <summary>
    /// A missing value reads as 0, which is PrimaryEmailAddress.
    /// </summary>
    public IdentityToActAsKind IdentityToActAsType { get { return (IdentityToActAsKind)(this.Properties.ReadInt32("identityToActAs") ?? 0); } set { this.Properties.Write("identityToActAs", (Int32)value); } }
    #endregion

    #endregion


    protected override void ReadProperties()
    {
        base.ReadProperties();

        // The list is cleared first so that reading the properties again does not duplicate
        // entries.
        _userList.Clear();
        String str;
        // When the key is absent, the list stays empty.
        if ((str = this.Properties["userList"]) != null)
            _userList.AddRange(TextNormalizer.SafeSplit(str, ':'));
    }

    protected override void WriteProperties()
    {
        base.WriteProperties();

        // The list is written with the same ':' separator that ReadProperties splits on.
        this.Properties["userList"] = TextNormalizer.SafeJoin(_userList.ToArray(), ':');
    }

    public override Boolean RunOnServerSide
    {
        get { return true; }
    }


    #region FEATURE:88305 - Impersonation

    internal static String GetIdentityToActAs(IdentityToActAsKind identityToActAs, String emailAddress, String username)
    {
        switch (identityToActAs)
        {
            case IdentityToActAsKind.PrimaryEmailAddress:
                return emailAddress;
            case IdentityToActAsKind.PrimaryEmailAddressLocalPart:
                int mailboxNameEnd = emailAddress.LastIndexOf("@", StringComparison.InvariantCultureIgnoreCase);
                return mailboxNameEnd == -1 ? emailAddress : emailAddress.Substring(0, mailboxNameEnd);
            case IdentityToActAsKind.Username:
                return username;
            case IdentityToActAsKind.UsernameLocalPart:
                int usernameNameEnd = username.LastIndexOf("@", StringComparison.InvariantCultureIgnoreCase);
                return usernameNameEnd == -1 ? username : username.Substring(0, usernameNameEnd);
            default:
                throw new InvalidEnumArgumentException(String.Format("Unknown '{0}' value: {1}.", "IdentityToActAsType", identityToActAs));
        }
    }

    #endregion


    public override List<ImportProfile2> CreateImportProfiles()
    {
        // Maps each user name to its primary SMTP address; the filtering below removes entries
        // from this returned dictionary.
        var importProfiles = this.ProfileHost.UserPrimarySmtpMappingDictByUserName();

        // remove mailboxes not in userlist
        if (this.UserListExclude == true)
        {
            foreach (String mailboxToBeExcluded in _userList)
                importProfiles.Remove(mailboxToBeExcluded);
        }
        else
        {
            // The keys are copied first because a dictionary cannot be changed while its keys are
            // being enumerated. Contains is case-sensitive: with the list ["anna"], the keys
            // "anna" and "Bob" leave only "anna".
            foreach (String mailBox in new List<string>(importProfiles.Keys))
            {
                if (!_userList.Contains(mailBox))
                    importProfiles.Remove(mailBox);
            }
        }

        #region Create ImportProfile for each user
        var list = new List<ImportProfile2>();
        foreach (String userName in importProfiles.Keys)
        {
            String emailAddress = importProfiles[userName];
            ImapImportProfile newprofile = new ImapImportProfile(this.ProfileHost)
            {
                Name = userName + " <" + emailAddress + ">",
                EmailAddress = emailAddress,
                Protocol = this.Protocol,
                Host = this.Host,
                ExcludeUnRead = this.ExcludeUnRead,
                CutOffBeforeDate = this.CutOffBeforeDate,
                CutOffBeforeDateVariable = this.CutOffBeforeDateVariable,
                CutOffDate = this.CutOffDate,
                CutOffDateVariable = this.CutOffDateVariable,
                DeleteInMailbox = this.DeleteCondition,
                DeleteFlaggedMails = this.DeleteFlaggedMails,
                Timeout = this.Timeout,
                IgnoreSSLPolicyErrors = this.IgnoreSSLPolicyErrors,
            };
            // The new profile's sent folders are cleared before the batch's folders are copied in,
            // so the two sets do not mix.
            newprofile.SentFolders.Clear();
            newprofile.SentFolders.AddRange(this.SentFolders);
            newprofile.DisableAutomaticDetectionOfSentFolders = this.DisableAutomaticDetectionOfSentFolders;

            #region FEATURE:88305 - Impersonation
            // Kerio logins use a fixed constant in place of the configured user name.
            newprofile.UserName = this.SubType == MultiMailboxSubType.Kerio
                ? "{0FA15A82-A5FF-409E-BCAC-484571B96578}"
                : this.UserName;
            newprofile.Password = this.Password;
            // Only the Generic subtype uses the configurable identity; every other subtype acts as
            // the user's email address.
            newprofile.IdentityToActAs = this.SubType == MultiMailboxSubType.Generic
                ? MultiMailboxImportProfile.GetIdentityToActAs(this.IdentityToActAsType, emailAddress, userName)
                : emailAddress;
            #endregion

            newprofile.DisableAutoExcludeSourceFolders = this.DisableAutoExcludeSourceFolders;
            newprofile.IncludeSourceFolders.Clear();
            newprofile.IncludeSourceFolders.AddRange(this.IncludeSourceFolders);
            newprofile.ExcludeSourceFolders.Clear();
            newprofile.ExcludeSourceFolders.AddRange(this.ExcludeSourceFolders);

            newprofile.Owner = this.Owner;
            // Each user's mail goes under a target folder named after that user.
            newprofile.TargetUserFolder = userName;

            // The per-user profile gets a new manual schedule only when the batch profile has
            // server-side execution set.
            if (ServerSideExecution != null)
                newprofile.ServerSideExecution = ServerSideExecution2.CreateManual();
            newprofile.__ConnectionDebugLogExplicitlyEnabled = __ConnectionDebugLogExplicitlyEnabled;
            list.Add(newprofile);
        }
        #endregion

        return list;
    }



    public override string GetImageKey()
    {
        // Generic and any unknown subtype use the same globe icon.
        switch (this.SubType)
        {
            case MultiMailboxSubType.MDaemon:
                return "MDaemon";
            case MultiMailboxSubType.Kerio:
                return "Kerio";
            case MultiMailboxSubType.IceWarp:
                return "IceWarp";
            default:
                return "GlobeDown";
        }
    }

    public override string GetDisplayName()
    {
        return GetDisplayName(this.SubType);
    }

    /// <summary>
    /// Static so a display name can be resolved for a subtype without a profile instance.
    /// </summary>
    public static String GetDisplayName(MultiMailboxSubType subType) => subType switch
    {
        MultiMailboxSubType.MDaemon => RalviRio.Connectors.MultiMailbox.SR.DisplayNameMDaemon,
        MultiMailboxSubType.Kerio => RalviRio.Connectors.MultiMailbox.SR.DisplayNameKerio,
        MultiMailboxSubType.IceWarp => RalviRio.Connectors.MultiMailbox.SR.DisplayNameIceWarp,
        _ => RalviRio.Connectors.MultiMailbox.SR.DisplayName,
    };

    public Boolean OutboundConnectionSecure
    {
        get { return MessageIdNormalizer.IsSecureProtocol(this.Protocol) && !this.IgnoreSSLPolicyErrors; }
    }

    /// <summary>
    /// The values are persisted as integers under "subType", so renumbering them would change what
    /// stored profiles mean.
    /// </summary>
    public enum MultiMailboxSubType
    {
        Generic = 0,
        MDaemon = 1,
        Kerio = 2,
        IceWarp = 3,
    }

    /// <summary>
    /// Persisted as integers under "identityToActAs"; keep the existing numbers.
    /// </summary>
    public enum IdentityToActAsKind
    {
        PrimaryEmailAddress = 0,
        PrimaryEmailAddressLocalPart = 1,
        Username = 2,
        UsernameLocalPart = 3,
    }
}
