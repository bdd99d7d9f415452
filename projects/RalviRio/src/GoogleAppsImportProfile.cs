/*
 * Holds the settings for archiving one Gmail or Google Workspace mailbox over IMAP with SSL, and
 * supplies them to the connection, the folder listing and the job configuration. LoginType is set
 * at construction and persisted, and it chooses service-account or installed-app OAuth. That
 * choice decides the connector, the display name and which cached authenticator
 * CreateAuthentication returns. GetSourceFolders offers only the mailbox's all-mail folder, plus
 * its spam folder when IncludeSpamMail is set, and it finds both through IMAP special-use flags.
 * GoogleAppsBatchImportProfile creates instances with service-account login and copies its own
 * settings into them.
 */
using RalviRio.Common.Types;
using System;
using System.Collections.Generic;

internal sealed class GoogleAppsImportProfile : ImportProfile2, IAccountSettings, IConnectionSettings, ICutOffMailFilter, ITimeoutSettings, ITestable, IDeleteFlaggedOptions
{
    private GoogleOAuthAuthenticator _authInstalledApp;
    private ServiceAccountAuthenticator _authServiceAccount;

    /// <summary>
    /// Without an explicit login type, the profile uses installed-app login, which is also what
    /// GoogleMailConnector passes.
    /// </summary>
    public GoogleAppsImportProfile(IServerContext host) : this(host, OAuthClientType.OAuthInstalledApp) { }

    public GoogleAppsImportProfile(IServerContext host, OAuthClientType loginType) : base(host)
    {
        LoginType = loginType;
        // The defaults use the "{p-email}" prefix, and a batch parent overwrites them with its own
        // patterns.
        TargetFolderPatternReceived = DefaultTargetFolderPatternReceived();
        TargetFolderPatternSentItems = DefaultTargetFolderPatternSentItems();
        IncludeSpamMail = false;
    }

    public static string DefaultTargetFolderPatternReceived()
    {
        return "{p-email}/" + GoogleAppsConnector.DefaultInboxTargetFolder();
    }

    public static string DefaultTargetFolderPatternSentItems()
    {
        return "{p-email}/" + GoogleAppsConnector.DefaultSentItemsTargetFolder();
    }

    public override ArchiveSettings GetSummary()
    {
        ArchiveSettings result = base.GetSummary();
        result.Mailbox = EmailAddress;
        return result;
    }
    public override bool RunOnServerSide
    {
        get { return true; }
    }
    bool IConnectionSettings.WriteConnectionDebugLog
    {
        get { return DebugLog.Enabled || __ConnectionDebugLogExplicitlyEnabled; }
    }

    protected override Connector CreateConnector()
    {
        switch (LoginType)
        {
            case OAuthClientType.OAuthServiceAccount:
                return new GoogleAppsConnector();
            case OAuthClientType.OAuthInstalledApp:
                return new GoogleMailConnector();
            default:
                throw new NotSupportedException();
        }
    }

    public override ImportWorker CreateImportWorker()
    {
        return new MailboxImportWorker(this);
    }
    public OAuthClientType LoginType
    {
        // Persisted as an integer under "logintype", so an absent value reads as 0.
        get { return (OAuthClientType)Properties.ReadInt32("logintype").GetValueOrDefault(); }
        set { Properties.Write("logintype", Convert.ToInt64(value)); }
    }

    public string Host
    {
        get { return "imap.gmail.com"; }
    }

    public string Protocol
    {
        get { return "IMAP-SSL"; }
    }

    public string EmailAddress
    {
        get { return this["emailAddress"]; }
        set { this["emailAddress"] = value; }
    }

    public int Timeout
    {
        get { return GetInt32("timeout").GetValueOrDefault(); }
        set { this["timeout"] = value.ToString(); }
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
        get { return TextNormalizer.Normalize(this["targetFolderPatternReceived"]); }
        // Normalized on write and again on read.
        set { this["targetFolderPatternReceived"] = TextNormalizer.Normalize(value); }
    }

    public string TargetFolderPatternSentItems
    {
        get { return TextNormalizer.Normalize(this["targetFolderPatternSentItems"]); }
        set { this["targetFolderPatternSentItems"] = TextNormalizer.Normalize(value); }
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
    public string DeleteInMailbox
    {
        // Stored under "deleteInMailbox"; DeleteCondition is an alias for this same property.
        get { return this["deleteInMailbox"]; }
        set { this["deleteInMailbox"] = value; }
    }

    public string DeleteCondition
    {
        get { return DeleteInMailbox; }
        set { DeleteInMailbox = value; }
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
    public override FolderNode GetSourceFolders(bool withkeys)
    {
        FolderNode result = new FolderNode();
        IMessageStore mailbox = null;

        try
        {
            result = new FolderNode();
            mailbox = (IMessageStore)MailboxFactory.OpenMailbox(this);
            Dictionary<string, string[]> folderRawFlags = new Dictionary<string, string[]>();
            // The cast requires an IMAP mailbox, and any other type throws and is disposed in the
            // catch below. The callback records each folder's raw IMAP flags by folder name so
            // they can be matched to the folder tree afterwards.
            var tmpResult = ((ImapMailbox)mailbox).GetFolders((string name, string[] rawFlags) =>
            {
                folderRawFlags[name] = rawFlags;
            }, false);
            FolderNode root = null;
            FolderNode spamFolder = null;
            // Only folders whose key string appeared in the callback are examined. The result is
            // flat and holds just the matched folders as direct children.
            foreach (var folder in tmpResult.GetAllFolders())
            {
                string[] rawFlags;
                if (folder.Key != null && folderRawFlags.TryGetValue((string)folder.Key, out rawFlags))
                {
                    foreach (var rawFlag in rawFlags)
                    {
                        // \All is the IMAP special-use flag for the folder holding all messages.
                        // If several folders carried it, each would be added and root would point
                        // to the last one.
                        if (string.Compare(rawFlag, "\\All", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            root = new FolderNode(folder.Name, folder.Key);
                            result.Folders.Add(root);
                        }
                        else if (IncludeSpamMail && string.Compare(rawFlag, "\\Junk", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            // \Junk is considered only when spam is included, so without
                            // IncludeSpamMail no spam folder is added even if one exists.
                            spamFolder = new FolderNode(folder.Name, folder.Key);
                            result.Folders.Add(spamFolder);
                        }
                    }
                }
            }


            // A mailbox without an \All folder cannot be archived by this profile, and the thrown
            // exception reaches the catch, which closes the mailbox.
            if (root == null)
            {
                throw new Exception(RalviRio.Connectors.GoogleApps.SR.AllMailFolderNotFound);
            }

            // Asking for spam on a mailbox with no \Junk folder fails the same way instead of
            // silently skipping spam.
            if (IncludeSpamMail && spamFolder == null)
            {
                throw new Exception(RalviRio.Connectors.GoogleApps.SR.SpamMailFolderNotFound);
            }

            // With keys, the open mailbox travels in result.Key and the caller must dispose it;
            // otherwise it is closed before returning.
            if (withkeys)
            {
                result.Key = mailbox;
            }
            else
            {
                DisposeHelper.DisposeAndNull(ref mailbox);
            }
        }
        catch
        {
            DisposeHelper.DisposeAndNull(ref mailbox);
            throw;
        }

        return result;
    }

    public void Test()
    {
        // Opening the mailbox and disposing it at once is the whole test, so any failure comes out
        // as the exception thrown by OpenMailbox.
        using (MailboxFactory.OpenMailbox(this));
    }
    public override string GetImageKey()
    {
        return "GoogleMail";
    }

    public override string GetDisplayName()
    {
        // Installed-app profiles are shown with the Google Mail name, and every other login type
        // with the Google Apps name.
        if (LoginType == OAuthClientType.OAuthInstalledApp)
        {
            return RalviRio.Connectors.GoogleApps.SR.DisplayNameGoogleMail;
        }
        return RalviRio.Connectors.GoogleApps.SR.DisplayNameGoogleApps;
    }

    protected override void PostProcessContext(ArchiveJobConfig context)
    {
        // The job records the same address that the authenticators act as, and both folder
        // patterns pass through their normalizing getters.
        context.SourceEmailAddress = EmailAddress;
        context.TargetFolderPatternReceived = TargetFolderPatternReceived;
        context.TargetFolderPatternSent = TargetFolderPatternSentItems;
    }

    /// <summary>
    /// Reuses one authenticator per profile but reloads the client ID, secret, identity and refresh
    /// token (kept in Password) on every call.
    /// </summary>
    private IImapAuthentication CreateInstalledAppAuthentication()
    {
        if (_authInstalledApp == null)
        {
            _authInstalledApp = new GoogleOAuthAuthenticator();
        }

        _authInstalledApp.ClientID = GoogleOAuthClient.ClientID;
        _authInstalledApp.ClientSecret = GoogleOAuthClient.ClientSecret;
        _authInstalledApp.IdentityToActAs = EmailAddress;
        _authInstalledApp.RefreshToken = Password;

        return _authInstalledApp;
    }

    private IImapAuthentication CreateServiceAccountAuthentication()
    {
        if (_authServiceAccount == null)
        {
            _authServiceAccount = new ServiceAccountAuthenticator();
        }

        // For service-account login, UserName is the service account address, Password is its
        // private key and EmailAddress is the user to act as; a batch parent fills all three.
        _authServiceAccount.ServiceAccountEmailAddress = UserName;
        _authServiceAccount.PrivateKey = Password;
        _authServiceAccount.IdentityToActAs = EmailAddress;
        return _authServiceAccount;
    }
    IImapAuthentication IAccountSettings.CreateAuthentication()
    {
        switch (LoginType)
        {
            case OAuthClientType.OAuthServiceAccount:
                return CreateServiceAccountAuthentication();
            case OAuthClientType.OAuthInstalledApp:
                return CreateInstalledAppAuthentication();
            default:
                // Unknown stored login types fail here and in CreateConnector.
                throw new NotSupportedException("The requested GoogleApps login type is not yet supported.");
        }
    }

    public ImapProviderType MailboxType
    {
        get { return ImapProviderType.Gmail; }
    }
}
