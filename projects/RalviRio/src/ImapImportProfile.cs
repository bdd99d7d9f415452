/*
 * Holds the settings of an IMAP import, read and written as named entries in the profile's
 * property store, and turns them into folder trees, authentication and job settings. Protocol
 * defaults to "IMAP-TLS". The server subtype picks the image key and display name. The folder
 * listing opens a mailbox through MailboxFactory and marks the configured sent folders. UserName
 * and IdentityToActAs decide the authentication. Both received and sent mail get the
 * "{p-email}/{folder}" target pattern.
 */
using System;
using System.Collections.Generic;

sealed class ImapImportProfile : ImportProfile2, IAccountSettings, IConnectionSettings, IDeleteFlaggedOptions, ICutOffMailFilter, ISourceFolderFilter, ISentFolderDetection, ITimeoutSettings, ITestable, IOutboundSecurity
{
    public ImapImportProfile(IServerContext host)
    : base(host)
    {
        Protocol = "IMAP-TLS";
    }

    public override ArchiveSettings GetSummary()
    {
        ArchiveSettings summary = base.GetSummary();
        summary.Mailbox = EmailAddress;
        return summary;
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
        return new ImapConnector();
    }

    public override ImportWorker CreateImportWorker()
    {
        return new MailboxImportWorker(this);
    }

    public string EmailAddress
    {
        get { return this["emailAddress"]; }
        set { this["emailAddress"] = value; }
    }

    public string Host
    {
        get { return this["host"]; }
        set { this["host"] = value; }
    }

    public string Protocol
    {
        get { return this["protocol"]; }
        set { this["protocol"] = value; }
    }

    public string UserName
    {
        get { return this["userName"]; }
        set { this["userName"] = value; }
    }

    public string IdentityToActAs
    {
        get { return this["identityToActAs"]; }
        set { this["identityToActAs"] = value; }
    }

    public int Timeout
    {
        get { return GetInt32("timeout").GetValueOrDefault(); }
        // A missing timeout entry reads as 0 through GetValueOrDefault.
        set { this["timeout"] = value.ToString(); }
    }

    public bool ExcludeUnRead
    {
        // Stored as "1" for true and "0" for false; any other stored value, and a missing one,
        // reads as false.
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
        get { return this["deleteInMailbox"]; }
        set { this["deleteInMailbox"] = value; }
    }

    /// <summary>
    /// The delete-condition interface reads and writes the same deleteInMailbox entry as
    /// DeleteInMailbox.
    /// </summary>
    string IDeleteFlaggedOptions.DeleteCondition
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

    public ImapServerType SubType
    {
        // A missing subType entry reads as 0, which is Generic; the enum is written as a 64-bit
        // integer.
        get { return (ImapServerType)Properties.ReadInt32("subType").GetValueOrDefault(); }
        set { Properties.Write("subType", (long)value); }
    }

    public override FolderNode GetSourceFolders(bool withkeys)
    {
        var root = new FolderNode();
        // The mailbox is opened before the try, so if opening fails there is nothing to dispose.
        IMessageStore mailbox = MailboxFactory.OpenMailbox(this);
        try
        {
            var imapMailbox = mailbox as ImapMailbox;
            // Only an ImapMailbox can skip automatic sent-folder detection, and it skips it when
            // DisableAutomaticDetectionOfSentFolders is set; other stores use their plain folder
            // listing.
            if (imapMailbox != null)
                root = imapMailbox.GetFolders((Action<string, string[]>)null, !DisableAutomaticDetectionOfSentFolders);
            else
                root = mailbox.GetFolders();
            InternalSetSentItemsFolders(root);
            // With withkeys the open mailbox is stored on the root node and goes with the tree to
            // its user; otherwise it is disposed right away.
            if (withkeys)
                root.Key = mailbox;
            else
                DisposeHelper.DisposeAndNull(ref mailbox);
        }
        catch
        {
            // On any failure the mailbox is disposed and the exception is rethrown unchanged.
            DisposeHelper.DisposeAndNull(ref mailbox);
            throw;
        }
        root.Sort(true);
        return root;
    }

    private void InternalSetSentItemsFolders(FolderNode root)
    {
        List<string> sentFolders = SentFolders;
        // With no configured sent folders, the purposes set by the mailbox listing are left as
        // they are.
        if (sentFolders == null || sentFolders.Count == 0)
            return;
        List<FolderNode> allFolders = root.GetAllFolders();
        // Because the exclusion list is empty, every folder whose path matches a sent-folder
        // entry, ignoring case, is marked as sent items.
        string[] excludedFolders = new string[0];
        foreach (FolderNode folder in allFolders)
        {
            if (FolderPathHelper.IsFolderIncluded_IgnoreCase(folder.Path, sentFolders, excludedFolders))
            {
                Logger.Info("Found Sent Items Folder: $", new object[] { folder.Path });
                folder.Purpose = SentItemsMode.SentItems;
            }
        }
    }

    public void Test()
    {
        MailboxFactory.OpenMailbox(this).Dispose();
    }

    public override string GetImageKey()
    {
        // Subtypes without their own image, including Generic, fall back to "GlobeDown".
        switch (SubType)
        {
            case ImapServerType.MDaemon:
                return "MDaemon";
            case ImapServerType.Kerio:
                return "Kerio";
            case ImapServerType.IceWarp:
                return "IceWarp";
            default:
                return "GlobeDown";
        }
    }

    public override string GetDisplayName()
    {
        return GetDisplayName(SubType);
    }

    public static string GetDisplayName(ImapServerType subType)
    {
        switch (subType)
        {
            case ImapServerType.MDaemon:
                return RalviRio.Connectors.Imap.SR.DisplayNameMDaemon;
            case ImapServerType.Kerio:
                return RalviRio.Connectors.Imap.SR.DisplayNameKerio;
            case ImapServerType.IceWarp:
                return RalviRio.Connectors.Imap.SR.DisplayNameIceWarp;
            default:
                return RalviRio.Connectors.Imap.SR.DisplayName;
        }
    }

    protected override void PostProcessContext(ArchiveJobConfig context)
    {
        context.SourceEmailAddress = EmailAddress;
        context.TargetFolderPatternReceived = "{p-email}/{folder}";
        // Sent mail reuses the received pattern, so both land in the same target layout.
        context.TargetFolderPatternSent = context.TargetFolderPatternReceived;
    }

    private ImpersonationAuthenticator GetMasterUserAuthentication()
    {
        return new ImpersonationAuthenticator { UserName = UserName, Password = Password, IdentityToActAs = IdentityToActAs };
    }

    private PasswordAuthenticator GetGenericAuthentication()
    {
        return new PasswordAuthenticator { UserName = UserName, Password = Password };
    }

    private KerioMasterPasswordAuthenticator GetKerioMasterUserAuthentication()
    {
        return new KerioMasterPasswordAuthenticator { IdentityToActAs = IdentityToActAs, Password = Password };
    }

    IImapAuthentication IAccountSettings.CreateAuthentication()
    {
        // The first matching rule wins. A UserName equal to this fixed marker selects the Kerio
        // master password with IdentityToActAs. Otherwise a non-empty IdentityToActAs selects
        // impersonation with user name and password. Otherwise the plain user name and password
        // are used.
        if (UserName == "{0FA15A82-A5FF-409E-BCAC-484571B96578}")
            return GetKerioMasterUserAuthentication();
        if (!string.IsNullOrEmpty(IdentityToActAs))
            return GetMasterUserAuthentication();
        return GetGenericAuthentication();
    }

    public ImapProviderType MailboxType
    {
        get { return ImapProviderType.Generic; }
    }

    public bool OutboundConnectionSecure
    {
        get
        {
            // Both conditions must hold: the protocol is a secure one and SSL policy errors are
            // not ignored.
            return MessageIdNormalizer.IsSecureProtocol(this.Protocol) && !IgnoreSSLPolicyErrors;
        }
    }

    /// <summary>
    /// Values are stored by number in the subType entry, so renumbering them would change the
    /// meaning of saved profiles.
    /// </summary>
    public enum ImapServerType : int
    {
        Generic = 0,
        MDaemon = 1,
        Kerio = 2,
        IceWarp = 3,
    }
}
