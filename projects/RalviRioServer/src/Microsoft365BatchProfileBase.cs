/*
 * Keeps Microsoft 365 batch settings in the profile's string property bag and expands them into
 * one import profile per user. CreateImportProfiles takes the host's map of user names to primary
 * SMTP addresses and filters it by UserList, which acts as an exclude or an include list depending
 * on UserListExclude. For each remaining user, the subclass's GetImportProfile supplies a new
 * profile that receives copies of the shared settings. UserList is held in a private list that
 * ReadProperties fills from the colon-separated "userList" property and WriteProperties writes
 * back, so list edits persist only once WriteProperties runs.
 */
using System;
using System.Collections.Generic;
using RalviRio.Common.Types;

internal abstract class Microsoft365BatchProfileBase : BatchImportProfileBase, IConnectionSettings, IDeleteConditional, IExcludeUnReadOption, IDateFilterable, IExtendedProfile, IPublicFoldersSupport, IBatchProfileOptions, IDirectorySyncOptions, ICatchallProfile
{
    /// <summary>
    /// Called once per remaining user inside CreateImportProfiles, so each call must return a new
    /// profile.
    /// </summary>
    protected abstract Microsoft365ImportProfileBase GetImportProfile( ProfileHost2 host );

    /// <summary>
    /// Backing store for UserList; the getter returns this same instance, so callers change it in
    /// place.
    /// </summary>
    private readonly List<string> userNames = new List<string>();

    public Microsoft365BatchProfileBase( ProfileHost2 host )
        : base( host )
    {
        // Exclude mode with an empty list selects every user from the host map.
        UserListExclude = true;
    }

    public Microsoft365BatchProfileBase( ProfileHost2 host, ProfilePreset presets )
        : base( host )
    {
        // Only the ArchiveMailbox preset sets these three flags; any other preset leaves them
        // untouched, and unlike the one-argument constructor this one never sets UserListExclude
        // itself.
        if ( presets == ProfilePreset.ArchiveMailbox )
        {
            ArchiveMailbox = true;
            UserListExclude = true;
            DisableAutoExcludeSourceFolders = true;
        }
    }

    public override string AutoExcludedSourceFolders
    {
        get
        {
            // Archive-mailbox profiles have no automatically excluded source folders.
            if ( ArchiveMailbox )
            {
                return null;
            }

            return RalviRio.Connectors.Microsoft365.SR.AutoExcludedSourceFolders;
        }
    }

    public override bool RunOnServerSide
    {
        get { return true; }
    }

    /// <summary>credential for authentication</summary>
    public long? CredentialId
    {
        get { return GetInt64( "credentialId" ); }

        // Null removes the value; otherwise it is stored as a decimal string.
        set { this[ "credentialId" ] = value.HasValue ? value.Value.ToString() : null; }
    }

    public override List<ImportProfileBase> CreateImportProfiles()
    {
        var userDict = ProfileHost.UserPrimarySmtpMappingDictByUserName();

        // Example: map users a, b and c with UserList [b]: exclude mode keeps a and c, include
        // mode keeps only b.
        if ( UserListExclude )
        {
            foreach ( var excludedUserName in UserList )
            {
                userDict.Remove( excludedUserName );
            }
        }
        else
        {
            // Keys are copied into a new list first so entries can be removed from the map while
            // looping.
            foreach ( var userName in new List<string>( userDict.Keys ) )
            {
                // List<string>.Contains compares ordinally, so "Alice" in the list does not keep
                // "alice".
                if ( !UserList.Contains( userName ) )
                {
                    userDict.Remove( userName );
                }
            }
        }

        var result = new List<ImportProfileBase>();

        foreach ( var pair in userDict )
        {
            var userName = pair.Key;
            var emailAddress = pair.Value;

            var profile = GetImportProfile( ProfileHost );
            profile.Name = $"{userName} <{emailAddress}>";
            profile.CredentialId = CredentialId;
            profile.HttpMailbox = emailAddress;

            profile.ExcludeUnRead = ExcludeUnRead;
            profile.CutOffBeforeDate = CutOffBeforeDate;
            profile.CutOffBeforeDateVariable = CutOffBeforeDateVariable;
            profile.CutOffDate = CutOffDate;
            profile.CutOffDateVariable = CutOffDateVariable;
            profile.DeleteCondition = DeleteCondition;
            profile.DeleteFlaggedMails = DeleteFlaggedMails;
            profile.Timeout = Timeout;
            profile.IgnoreSSLPolicyErrors = IgnoreSSLPolicyErrors;
            profile.ArchiveMailbox = ArchiveMailbox;
            profile.DisableAutoExcludeSourceFolders = DisableAutoExcludeSourceFolders;
            // Folder lists are cleared before copying so any defaults of the new profile do not
            // mix with the batch's lists.
            profile.IncludeSourceFolders.Clear();
            profile.IncludeSourceFolders.AddRange( IncludeSourceFolders );
            profile.ExcludeSourceFolders.Clear();
            profile.ExcludeSourceFolders.AddRange( ExcludeSourceFolders );
            profile.Owner = Owner;
            // Each user's messages are placed under a target folder named after the user name.
            profile.TargetUserFolder = userName;

            // Each child gets a new manual execution object rather than sharing the batch's own.
            if ( ServerSideExecution != null )
            {
                profile.ServerSideExecution = ServerSideExecutionFactory.CreateManual();
            }

            profile.__ConnectionDebugLogExplicitlyEnabled = __ConnectionDebugLogExplicitlyEnabled;

            result.Add( profile );
        }

        return result;
    }

    protected override void ReadProperties()
    {
        base.ReadProperties();

        userNames.Clear();
        // A missing property leaves the list empty after the Clear above.
        var userList = Properties[ "userList" ];
        if ( userList != null )
        {
            userNames.AddRange( StringNormalizer.SafeSplit( userList, ':' ) );
        }
    }

    protected override void WriteProperties()
    {
        base.WriteProperties();

        // Mirrors ReadProperties: entries are joined with ':' and no brackets.
        Properties[ "userList" ] = StringNormalizer.SafeJoin( userNames.ToArray(), ':', inBrackets: false );
    }

    public string Host
    {
        // Host and UserName are null and Protocol is fixed to HTTPS; no per-profile server or
        // login is kept here.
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

    /// <summary>
    ///     Timeout in seconds
    /// </summary>
    public int Timeout
    {
        // A missing or unreadable timeout reads as 0.
        get { return GetInt32( "timeout" ) ?? 0; }
        set { this[ "timeout" ] = value.ToString(); }
    }

    public bool WriteConnectionDebugLog
    {
        // Debug logging is on when enabled globally or explicitly for this profile.
        get { return DebugLog.Enabled || __ConnectionDebugLogExplicitlyEnabled; }
    }

    /// <summary>
    ///     DELETE-Modus
    /// </summary>
    public string DeleteCondition
    {
        get { return this[ "deleteCondition" ]; }
        set { this[ "deleteCondition" ] = value; }
    }

    public bool DeleteFlaggedMailsSupported => true;

    public bool DeleteFlaggedMails
    {
        get { return GetBool( "deleteFlaggedMails" ); }
        set { SetBool( "deleteFlaggedMails", value ); }
    }

    public string DeleteFlaggedMailsCheckboxText
    {
        get { return DeleteConditionSR.DeleteFollowUpMails_CheckboxText; }
    }

    public string DeleteFlaggedMailsSummaryText
    {
        get { return DeleteConditionSR.DeleteFollowUpMails_SummaryText; }
    }

    /// <summary>
    ///     Exclude unread e-mail messages.
    /// </summary>
    public bool ExcludeUnRead
    {
        get { return GetBool( "excludeUnRead" ); }
        set { SetBool( "excludeUnRead", value ); }
    }

    public bool ExcludeUnReadSupported => true;

    /// <summary>
    ///     Do not import messages on or after this date.
    /// </summary>
    public DateTime? CutOffDate
    {
        get { return GetDate( "cutOffDate" ); }
        set { SetDate( "cutOffDate", value ); }
    }

    public string CutOffDateVariable
    {
        get { return this[ "cutOffDateVariable" ]; }
        set { this[ "cutOffDateVariable" ] = value; }
    }

    /// <summary>
    ///     Do not import messages before this date.
    /// </summary>
    public DateTime? CutOffBeforeDate
    {
        get { return GetDate( "cutOffBeforeDate" ); }
        set { SetDate( "cutOffBeforeDate", value ); }
    }

    public string CutOffBeforeDateVariable
    {
        get { return this[ "cutOffBeforeDateVariable" ]; }
        set { this[ "cutOffBeforeDateVariable" ] = value; }
    }

    public bool ArchiveMailbox
    {
        get { return GetBool( "archiveMailbox" ); }
        set { SetBool( "archiveMailbox", value ); }
    }

    public bool UserListExclude
    {
        get { return GetBool( "userListExclude" ); }
        set { SetBool( "userListExclude", value ); }
    }

    /// <summary>
    ///     include or exclude this users from the batch import
    /// </summary>
    public List<string> UserList
    {
        get
        {
            // Returns the live list, not a copy.
            return userNames;
        }
    }

    public bool PerformDirectorySync
    {
        get { return GetBool( "performDirectorySync" ); }
        set { SetBool( "performDirectorySync", value ); }
    }

    public bool OutboundConnectionSecure => true;

    public override ProfileSummary GetSummary()
    {
        var summary = base.GetSummary();

        // The archive-mailbox name is added to the summary only for archive batches.
        if ( ArchiveMailbox )
        {
            summary.ArchiveMailbox = GetDisplayName();
        }

        return summary;
    }
}
