/*
 * Holds the settings and behaviour for importing from a Microsoft 365 mailbox, its archive mailbox
 * or public folders, run on the server. Every setting lives under a string key in the profile's
 * store and is read and written through the base class's typed accessors. A preset given to the
 * constructor switches the profile to public folders or the archive mailbox. Those flags then
 * steer the credential built for EWS, the auto-excluded source folders, the target folder pattern,
 * the display name and the summary. Derived classes supply the cloud's authority URL, EWS scope
 * and autodiscover values.
 */
using System;
using RalviRio.Common.Types;
using RalviRio.Connectors.Microsoft365;

internal abstract class Microsoft365ImportProfileBase : ImportProfileBase, IExchangeSource, IServerSideRunner, IConnectionSettings, IDeleteConditional, IExcludeUnReadOption, IDateFilterable, IExtendedProfile, IOutboundConnectionSecurity, ICatchallProfile
{
    private EwsCredentials ewsAuthentication;

    protected abstract string AuthorityBaseUrl { get; }

    protected abstract string EwsApiScope { get; }

    public abstract string AutoDiscoverV2UrlTemplate { get; }

    public abstract string AutoDiscoverDomainName { get; }

    public Microsoft365ImportProfileBase( ProfileHost2 host )
        : base( host )
    {

    }

    /// <summary>
    /// Presets other than PublicFolders and ArchiveMailbox keep the defaults; both handled presets
    /// turn off automatic source folder exclusion.
    /// </summary>
    public Microsoft365ImportProfileBase( ProfileHost2 host, ProfilePreset presets )
        : base( host )
    {
        switch ( presets )
        {
            case ProfilePreset.PublicFolders:
                // Public folder imports go under a target folder named by the resource string,
                // with every explicit exclusion cleared.
                PublicFolders = true;
                TargetFolder = RalviRio.Connectors.Microsoft365.SR.PublicFolders;
                ExcludeSourceFolders.Clear();
                DisableAutoExcludeSourceFolders = true;
                break;

            case ProfilePreset.ArchiveMailbox:
                ArchiveMailbox = true;
                DisableAutoExcludeSourceFolders = true;
                break;
        }
    }

    /// <summary>credential for authentication</summary>
    public long? CredentialId
    {
        get { return GetInt64( "credentialId" ); }

        set
        {
            this[ "credentialId" ] = value.HasValue ? value.Value.ToString() : null;

            // Drops the cached EWS credential so the next EwsAuthentication read uses the new
            // credential.
            ewsAuthentication = null;
        }
    }

    public string TargetFolder
    {
        get { return this[ "targetFolder" ]; }
        set { this[ "targetFolder" ] = value; }
    }

    public override string AutoExcludedSourceFolders
    {
        get
        {
            // Archive mailboxes and public folders have no folders excluded by default; only the
            // primary mailbox gets the resource list.
            if ( ArchiveMailbox || PublicFolders )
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

    public override ImportWorker CreateImportWorker()
    {
        return new ProfileImportWorker( this );
    }

    /// <summary>
    /// With withkeys the open factory is handed to the root folder's Key and the local reference is
    /// nulled, so the finally block leaves it open and the caller owns it. Without withkeys, or
    /// when GetFolders throws, the factory is disposed.
    /// </summary>
    public override FolderTree GetSourceFolders( bool withkeys )
    {
        var factory = MailboxFactory.OpenMailbox( this );

        try
        {
            var rootFolder = factory.GetFolders();

            if ( withkeys )
            {
                rootFolder.Key = factory;

                factory = null;
            }

            rootFolder.Sort( true );

            return rootFolder;
        }
        finally
        {
            DisposeHelper.DisposeAndNull( ref factory );
        }
    }

    protected override void PostProcessContext( ImportContext context )
    {
        context.SourceMailboxName = MailboxNameHelper.GetMailboxDisplayName( null, HttpMailbox );

        if ( PublicFolders )
        {
            // TargetFolder must be set here; leading and trailing slashes are trimmed, so
            // "/Public/" gives "Public/{folder}". Received and sent mail share one pattern.
            context.TargetFolderPatternReceived = TargetFolder.Trim( '/' ) + "/{folder}";
            context.TargetFolderPatternSent = context.TargetFolderPatternReceived;
        }
        else
        {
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

    /// <summary>
    ///     Timeout in seconds
    /// </summary>
    public int Timeout
    {
        get { return GetInt32( "timeout" ) ?? 0; }
        set { this[ "timeout" ] = value.ToString(); }
    }

    public bool WriteConnectionDebugLog
    {
        get { return DebugLog.Enabled || __ConnectionDebugLogExplicitlyEnabled; }
    }

    /// <summary>
    ///     HTTP-Mailbox
    /// </summary>
    public string HttpMailbox
    {
        // Stored under "mailbox", unlike the export profile's "httpMailbox" key.
        get { return this[ "mailbox" ]; }
        set { this[ "mailbox" ] = value; }
    }

    public EwsCredentials EwsAuthentication
    {
        get
        {
            // Built once and reused until CredentialId is set or PublicFolders changes; without a
            // credential it returns null and caches nothing.
            if( ewsAuthentication == null )
            {
                if( !CredentialId.HasValue )
                {
                    return null;
                }

                var credentialListItem = ProfileHost.Service.CredentialGet(CredentialId.Value);

                ewsAuthentication = new ExchangeAuthentication(
                    credentialListItem.SettingAs< AzureCredentialSettings >(),
                    PublicFolders,
                    AuthorityBaseUrl,
                    EwsApiScope );
            }

            return ewsAuthentication;
        }
    }

    public bool UseExchangeAutodiscoverV2
    {
        get { return true; }
    }

    /// <summary>
    ///     Download from public folders
    /// </summary>
    public bool PublicFolders
    {
        get { return GetBool( "publicFolders" ); }

        set
        {
            // The cached credential is cleared only on a real change, since it is built either for
            // mailboxes or for public folders.
            var oldValue = GetBool( "publicFolders" );

            SetBool( "publicFolders", value );

            if( oldValue != value )
            {
                ewsAuthentication = null;
            }
        }
    }

    /// <summary>
    ///     Download from archive mailbox
    /// </summary>
    public bool ArchiveMailbox
    {
        get { return GetBool( "archiveMailbox" ); }
        // Unlike PublicFolders, changing this keeps the cached credential, as ArchiveMailbox is
        // not passed to ExchangeAuthentication.
        set { SetBool( "archiveMailbox", value ); }
    }

    public string GetEmailAddressForAutoDiscover()
    {
        return HttpMailbox;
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

    public void Test()
    {
        // Opens a mailbox and disposes it at once, so a failure to connect surfaces as the
        // exception from OpenMailbox.
        MailboxFactory.OpenMailbox( this ).Dispose();
    }

    public bool OutboundConnectionSecure => true;

    public bool IsMicrosoft365 => true;

    public override ProfileSummary GetSummary()
    {
        var summary = base.GetSummary();

        // Only archive mailbox profiles add their display name to the summary; other profiles
        // return the base summary unchanged.
        if ( ArchiveMailbox )
        {
            summary.ArchiveMailbox = GetDisplayName();
        }

        return summary;
    }
}
