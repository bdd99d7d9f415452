/*
 * Defines the profile for importing one Outlook.com mailbox over IMAP. The connection settings are
 * fixed: the Outlook.com IMAP host, IMAP-SSL, and the email address as the user name.
 * Authentication goes through an OutlookComAuthenticator fed with the refresh token kept in
 * Password. GetSourceFolders opens the mailbox, lists its folders, marks the configured sent
 * folders, and then either hands the open mailbox to the caller or disposes it. PostProcessContext
 * sends both received and sent mail to the same target folder pattern.
 */
using System;
using System.Collections.Generic;
using RalviRio.Common.Types;

internal sealed class OutlookComImportProfile : ImportProfile2, IAccountSettings, IConnectionSettings, IDeleteFlaggedOptions, ICutOffMailFilter, ISourceFolderFilter, ISentFolderDetection, ITimeoutSettings, ITestable
{
    public OutlookComImportProfile(IServerContext host)
        : base(host)
    {
    }

    public override Boolean RunOnServerSide
    {
        get { return true; }
    }

    Boolean IConnectionSettings.WriteConnectionDebugLog
    {
        // The connection log is written when the global debug log is on or when this profile's
        // flag is set.
        get { return DebugLog.Enabled || __ConnectionDebugLogExplicitlyEnabled; }
    }

    protected override Connector CreateConnector()
    {
        return new OutlookComConnector();
    }

    public override ImportWorker CreateImportWorker()
    {
        return new MailboxImportWorker(this);
    }

    #region IAccountSettings

    public String EmailAddress { get { return this["emailAddress"]; } set { this["emailAddress"] = value; } }
    public Int32 Timeout { get { return this.GetInt32("timeout").GetValueOrDefault(); } set { this["timeout"] = value.ToString(); } }

    #endregion

    #region ICutOffMailFilter

    public Boolean ExcludeUnRead { get { return (this["excludeUnRead"] == "1"); } set { this["excludeUnRead"] = Convert.ToInt32(value).ToString(); } }
    Boolean ICutOffMailFilter.ExcludeUnReadSupported { get { return true; } }
    public DateTime? CutOffDate { get { return this.GetDate("cutOffDate"); } set { SetDate("cutOffDate", value); } }
    public String CutOffDateVariable { get { return this["cutOffDateVariable"]; } set { this["cutOffDateVariable"] = value; } }
    public DateTime? CutOffBeforeDate { get { return this.GetDate("cutOffBeforeDate"); } set { SetDate("cutOffBeforeDate", value); } }
    public String CutOffBeforeDateVariable { get { return this["cutOffBeforeDateVariable"]; } set { this["cutOffBeforeDateVariable"] = value; } }

    #endregion

    #region IConnectionSettings

    /// <summary>
    /// The host and protocol come from code rather than from stored properties, so they cannot be
    /// edited.
    /// </summary>
    String IConnectionSettings.Host { get { return OutlookComSettings.ImapServerHostname; } }
    String IConnectionSettings.Protocol { get { return "IMAP-SSL"; } }
    String IConnectionSettings.UserName { get { return this.EmailAddress; } }

    #endregion

    /// <summary>
    /// With withkeys true, the open mailbox is stored on root.Key and the caller takes over
    /// disposing it; with withkeys false, it is disposed before returning. On any exception the
    /// mailbox is disposed and the exception is rethrown.
    /// </summary>
    public override FolderNode GetSourceFolders(Boolean withkeys)
    {
        FolderNode root;
        IMessageStore mailbox = MailboxFactory.OpenMailbox(this);
        try
        {
            if (mailbox is ImapMailbox imapMailbox)
                root = imapMailbox.GetFolders((Action<String, String[]>)null, !this.DisableAutomaticDetectionOfSentFolders);
            else
                root = mailbox.GetFolders();

            // Configured sent folders are applied after listing, on top of any detection results.
            InternalSetSentItemsFolders(root);

            if (withkeys)
                root.Key = mailbox;
            else
                DisposeHelper.DisposeAndNull(ref mailbox);
        }
        catch
        {
            DisposeHelper.DisposeAndNull(ref mailbox);
            throw;
        }
        root.Sort(true);
        return root;
    }

    private void InternalSetSentItemsFolders(FolderNode root)
    {
        List<String> sentFolders = this.SentFolders;
        // With no configured sent folders, the method returns and leaves the folder purposes
        // unchanged.
        if (sentFolders == null || sentFolders.Count == 0)
            return;

        List<FolderNode> allFolders = root.GetAllFolders();
        // An empty exclude list means only the configured sent folders decide a match, and the
        // match ignores case.
        String[] excludedFolders = new String[0];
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

    protected override void PostProcessContext(ArchiveJobConfig context)
    {
        context.SourceEmailAddress = this.EmailAddress;
        // Sent mail uses the same target pattern as received mail.
        context.TargetFolderPatternReceived = "{p-email}/{folder}";
        context.TargetFolderPatternSent = context.TargetFolderPatternReceived;
    }

    IImapAuthentication IAccountSettings.CreateAuthentication()
    {
        return new OutlookComAuthenticator()
        {
            UserName = this.EmailAddress,

            // we named the property "Password" because of 'pass-by-name' semantics gets these properties in the UI automatically without changes in AbToken.xslt
            // the property will not have a real password, but a refresh token. A refresh token lets this Add-On to obtain a new, shorter-lived access token.
            RefreshToken = this.Password
        };
    }

    public ImapProviderType MailboxType
    {
        get { return ImapProviderType.OutlookCom; }
    }

    #region IDeleteFlaggedOptions

    /// <summary>
    /// This value is stored under the key "deleteInMailbox", whose name differs from the
    /// property's.
    /// </summary>
    public String DeleteCondition { get { return this["deleteInMailbox"]; } set { this["deleteInMailbox"] = value; } }
    public Boolean DeleteFlaggedMailsSupported { get { return true; } }
    public Boolean DeleteFlaggedMails { get { return this.GetBool("deleteFlaggedMails"); } set { this.SetBool("deleteFlaggedMails", value); } }
    public String DeleteFlaggedMailsCheckboxText { get { return RalviRio.Common.Types.DeleteConditionSR.DeleteFlaggedMails_CheckboxText; } }
    public String DeleteFlaggedMailsSummaryText { get { return RalviRio.Common.Types.DeleteConditionSR.DeleteFlaggedMails_SummaryText; } }

    #endregion
}
