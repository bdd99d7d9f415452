/*
 * Holds the settings for a server-side import from a mail gateway as string properties of the
 * profile, and turns them into the mailbox connection, the folder listing and the job
 * configuration. SourceType drives most of the behavior. It picks the connector
 * (NoSpamProxyConnector or the generic gateway one) and the name shown on delete. In
 * PostProcessContext it also decides whether journal reports and fixed journal folders are used.
 * MailboxFactory reads the connection data (host, user, the fixed POP3-SSL protocol and the
 * timeout) through the connection interfaces when Test or GetSourceFolders opens the mailbox.
 * Flagged-mail deletion is reported as unsupported.
 */
using System;
using System.Collections.Generic;
using RalviRio.Common.Interfaces;
using RalviRio.Common.Types;

internal sealed class GatewayImportProfile : ImportProfile2, IConnectionSettings, IDirectorySyncOption, ITimeoutSettings, ITestable, IOutboundSecurity, IDeleteFlaggedOptions
{
    public enum SourceKind
    {
        Client,
        ExchangeOnline,
        GSuite,
        MailServer,
        NoSpamProxy
    }
    public GatewayImportProfile(IServerContext host) : base(host)
    {
        // Seeds the three target folder patterns for a new profile: the catch-all folder under the
        // catch-all archive, and inbox and sent under the "{u-email}" token.
        CatchallTargetFolder = ArchiveNames.CatchAllArchiveName + "/" + RalviRio.Connectors.Gateway.SR.DefaultCatchallRelativeTargetFolder;
        InboxRelativeTargetFolder = "{u-email}/INBOX";
        SentRelativeTargetFolder = "{u-email}/" + RalviRio.Connectors.Gateway.SR.DefaultSentRelativeTargetFolder;
    }
    public override string GetDeleteDisplayName()
    {
        // A SourceKind.NoSpamProxy profile shows the plain gateway product name when deleted, and
        // every other source kind uses the regular display name.
        if (SourceType != GatewayImportProfile.SourceKind.NoSpamProxy)
        {
            return GetDisplayName();
        }

        return ProductInfo.GetGatewayName();
    }

    public override bool RunOnServerSide
    {
        get { return true; }
    }
    public override bool ProfileHasSingleTargetArchive
    {
        get { return false; }
    }
    bool IConnectionSettings.WriteConnectionDebugLog
    {
        // Connection debug logging is on when it is enabled globally or explicitly for this
        // profile.
        get { return DebugLog.Enabled || __ConnectionDebugLogExplicitlyEnabled; }
    }

    protected override Connector CreateConnector()
    {
        // The connector follows SourceType, so a profile created by NoSpamProxyConnector reports
        // that connector back.
        if (SourceType != SourceKind.NoSpamProxy)
        {
            return new GatewayConnector();
        }

        return new NoSpamProxyConnector();
    }

    public override ImportWorker CreateImportWorker()
    {
        return new MailboxImportWorker(this);
    }
    public string Host
    {
        get { return this["host"]; }
        set { this["host"] = value; }
    }

    public string Protocol
    {
        get { return "POP3-SSL"; }
    }

    public string UserName
    {
        get { return this["userName"]; }
        set { this["userName"] = value; }
    }

    public int Timeout
    {
        // A missing timeout (null from GetInt32) reads as 0.
        get { return GetInt32("timeout").GetValueOrDefault(); }
        set { this["timeout"] = value.ToString(); }
    }

    public bool PerformDirectorySync
    {
        // Booleans are stored as "1" or "0", so an absent key reads as false.
        get { return this["performDirectorySync"] == "1"; }
        set { this["performDirectorySync"] = Convert.ToInt32(value).ToString(); }
    }

    public SourceKind SourceType
    {
        // Stored as an integer, so an absent value reads as 0, which is SourceKind.Client.
        get { return (SourceKind)Properties.ReadInt32("sourceType").GetValueOrDefault(); }
        set { Properties.Write("sourceType", Convert.ToInt64(value)); }
    }
    public string InboxRelativeTargetFolder
    {
        get { return this["inboxRelativeTargetFolder"]; }
        set { this["inboxRelativeTargetFolder"] = value; }
    }

    public string SentRelativeTargetFolder
    {
        get { return this["sentRelativeTargetFolder"]; }
        set { this["sentRelativeTargetFolder"] = value; }
    }

    public string CatchallTargetFolder
    {
        get { return this["catchallTargetFolder"]; }
        set { this["catchallTargetFolder"] = value; }
    }
    public override FolderNode GetSourceFolders(bool withkeys)
    {
        FolderNode result = new FolderNode();
        IMessageStore mailbox = null;

        try
        {
            // Opens the mailbox from this profile's connection settings, and the cast requires the
            // result to be an IMessageStore.
            mailbox = (IMessageStore)MailboxFactory.OpenMailbox(this);

            result = mailbox.GetFolders();

            // With keys, the open mailbox travels in result.Key and the caller owns its disposal;
            // without keys, it is closed here.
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
            // Any failure, including one in GetFolders, closes the mailbox if it was opened and
            // then rethrows.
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

    protected override void PostProcessContext(ArchiveJobConfig context)
    {
        // Exchange Online sources are treated as journal feeds: journal report processing is
        // switched on, and received and sent mail go to fixed journal folders instead of the
        // configured patterns.
        context.SourceProcessExchangeJournalReports = (SourceType == GatewayImportProfile.SourceKind.ExchangeOnline);
        context.TargetUserName = null;
        if (SourceType == GatewayImportProfile.SourceKind.ExchangeOnline)
        {
            context.TargetFolderPatternReceived = "Journal Incoming";
            context.TargetFolderPatternSent = "Journal Outgoing";
        }
        else
        {
            context.TargetFolderPatternReceived = InboxRelativeTargetFolder;
            context.TargetFolderPatternSent = SentRelativeTargetFolder;
        }
        // The catch-all folder applies to every source kind.
        context.TargetFolderCatchall = CatchallTargetFolder;
    }
    public bool OutboundConnectionSecure
    {
        // The connection counts as secure unless the inherited IgnoreSSLPolicyErrors setting is
        // on.
        get { return !IgnoreSSLPolicyErrors; }
    }

    string IDeleteFlaggedOptions.DeleteCondition
    {
        get { return this["deleteCondition"]; }
        set { this["deleteCondition"] = value; }
    }
    bool IDeleteFlaggedOptions.DeleteFlaggedMailsSupported
    {
        // Flagged-mail deletion is unsupported here: the getter is always false and the setter
        // discards its value, while the delete condition above is still stored.
        get { return false; }
    }
    bool IDeleteFlaggedOptions.DeleteFlaggedMails
    {
        get { return false; }
        set { }
    }
    string IDeleteFlaggedOptions.DeleteFlaggedMailsCheckboxText
    {
        get { return null; }
    }
    string IDeleteFlaggedOptions.DeleteFlaggedMailsSummaryText
    {
        get { return null; }
    }
    public static string DefaultCatchallRelativeTargetFolder
    {
        get { return RalviRio.Connectors.Gateway.SR.DefaultCatchallRelativeTargetFolder; }
    }

}
