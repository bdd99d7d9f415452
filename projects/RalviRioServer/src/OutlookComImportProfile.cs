/*
 * Import profile for a single Outlook.com mailbox, reached over IMAP-SSL with OAuth. EmailAddress
 * serves as the login name and the stored Password is sent as the refresh token. Settings live in
 * the profile's string property bag. GetSourceFolders opens the mailbox, reads its folder tree,
 * and marks folders matching SentFolders as sent items. It then either attaches the open mailbox
 * to the tree root or disposes it. Imported messages go to the same "{p-email}/{folder}" pattern
 * whether received or sent.
 */
using System;
using RalviRio.Common.Types;
using RalviRio.Connectors.OutlookCom;

internal sealed class OutlookComImportProfile : ImportProfileBase, IAuthenticatingProfile, IConnectionSettings, IDeleteConditional, IExcludeUnReadOption, IDateFilterable, IFolderFilterable, IExtendedProfile, IOutboundConnectionSecurity
{
    public OutlookComImportProfile( ProfileHost2 host )
        : base( host )
    {

    }

    public override bool RunOnServerSide
    {
        get { return true; }
    }

    /// <summary>
    /// Implemented explicitly, so it is reachable only through IConnectionSettings; logging is on
    /// when enabled globally or for this profile.
    /// </summary>
    bool IConnectionSettings.WriteConnectionDebugLog
    {
        get { return DebugLog.Enabled || __ConnectionDebugLogExplicitlyEnabled; }
    }

    protected override ConnectorBase CreateConnector()
    {
        return new OutlookComConnector();
    }

    public override ImportWorker CreateImportWorker()
    {
        return new ProfileImportWorker( this );
    }

    /// <summary>
    ///     E-Mail-Address of Mailbox for which to import Mail Messages.
    /// </summary>
    public string EmailAddress
    {
        get { return this[ "emailAddress" ]; }
        set { this[ "emailAddress" ] = value; }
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

    /// <summary>
    ///     Do not import messages that have not been read
    /// </summary>
    public bool ExcludeUnRead
    {
        // Only the exact string "1" reads as true; the setter writes "1" or "0" through
        // Convert.ToInt32, unlike DeleteFlaggedMails, which uses GetBool and SetBool.
        get { return "1".Equals( this[ "excludeUnRead" ] ); }
        set { this[ "excludeUnRead" ] = Convert.ToInt32( value ).ToString(); }
    }

    bool IExcludeUnReadOption.ExcludeUnReadSupported => true;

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

    string IConnectionSettings.Host
    {
        // The host comes from the server-wide IMAP setting, not from the profile.
        get { return ServerSettings.ImapServerHostname; }
    }

    string IConnectionSettings.Protocol
    {
        get { return "IMAP-SSL"; }
    }

    string IConnectionSettings.UserName
    {
        // The mailbox address doubles as the login name.
        get { return EmailAddress; }
    }

    public override FolderTree GetSourceFolders( bool withkeys )
    {
        var root = new FolderTree();

        var mailbox = MailboxFactory.OpenMailbox( this );

        try
        {
            // Only an AutoDiscoverMailboxSession honours the sent-folder detection setting; any
            // other mailbox falls back to its parameterless GetFolders.
            if ( mailbox is AutoDiscoverMailboxSession treeableMailbox )
            {
                root = treeableMailbox.GetFolders( null, !DisableAutomaticDetectionOfSentFolders );
            }
            else
            {
                root = mailbox.GetFolders();
            }

            // Runs before the optional key attachment and the sort, on the complete tree.
            InternalSetSentItemsFolders( root );

            if ( withkeys )
            {
                // With keys the mailbox stays open and travels with the tree, so whoever receives
                // the tree owns it and must dispose it.
                root.Key = mailbox;
            }
            else
            {
                DisposeHelper.DisposeAndNull( ref mailbox );
            }
        }
        catch
        {
            // Any failure releases the mailbox before the exception is rethrown unchanged.
            DisposeHelper.DisposeAndNull( ref mailbox );
            throw;
        }

        root.Sort( true );

        return root;
    }

    private void InternalSetSentItemsFolders( FolderTree root )
    {
        var sentFolders = SentFolders;
        // A null or empty SentFolders list leaves every folder's purpose as it was.
        if ( sentFolders == null || sentFolders.Count == 0 )
        {
            return;
        }

        var allFolders = root.GetAllFolders();
        // An empty exclude list means a folder is marked only when its path matches an include
        // entry.
        var emptyArray = new string[ 0 ];

        foreach ( var folder in allFolders )
        {
            // Matching ignores case, so "sent items" matches a folder named "Sent Items".
            if ( FolderFilter.IsFolderIncluded_IgnoreCase( folder.Path, sentFolders, emptyArray ) )
            {
                Logger.Info( "Found Sent Items Folder: $", folder.Path );
                folder.Purpose = FolderPurpose.SentItems;
            }
        }
    }

    public void Test()
    {
        // Opens the mailbox and closes it at once; any connection or authentication failure
        // surfaces as an exception.
        MailboxFactory.OpenMailbox( this ).Dispose();
    }

    protected override void PostProcessContext( ImportContext context )
    {
        context.SourceEmailAddress = EmailAddress;

        context.TargetFolderPatternReceived = "{p-email}/{folder}";
        // Sent messages use the same folder pattern as received ones.
        context.TargetFolderPatternSent = context.TargetFolderPatternReceived;
    }

    Authentication IAuthenticatingProfile.CreateAuthentication()
    {
        // The Password property holds the OAuth refresh token and is not sent as a password.
        return new OAuthCredentials { UserName = EmailAddress, RefreshToken = Password };
    }

    public MailboxKind MailboxType
    {
        get { return MailboxKind.OutlookCom; }
    }

    public string DeleteCondition
    {
        // Stored under the key "deleteInMailbox", not "deleteCondition" as in the Microsoft 365
        // batch profile.
        get { return this[ "deleteInMailbox" ]; }
        set { this[ "deleteInMailbox" ] = value; }
    }

    public bool DeleteFlaggedMailsSupported => true;

    public bool DeleteFlaggedMails
    {
        get { return GetBool( "deleteFlaggedMails" ); }
        set { SetBool( "deleteFlaggedMails", value ); }
    }

    public string DeleteFlaggedMailsCheckboxText
    {
        get { return DeleteConditionSR.DeleteFlaggedMails_CheckboxText; }
    }

    public string DeleteFlaggedMailsSummaryText
    {
        get { return DeleteConditionSR.DeleteFlaggedMails_SummaryText; }
    }
}
