/*
 * Single-mailbox Microsoft 365 import profile that reads the mailbox through the Graph API.
 * Subclasses supply the cloud environment, authority URL, Graph base URL and scope.
 * GraphAuthentication joins these with the stored app credential into a token provider, which is
 * built once and then cached. GetSourceFolders and Test open the mailbox by passing this profile
 * to HttpMailboxFactory, and imports run through MailboxImportWorker. Mailbox, credential, cut-off
 * dates and delete options are stored as strings in the property store.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Threading;

using RalviRio.Connectors.Microsoft365;

abstract class Microsoft365ImportProfileBase2
    : ImportProfile2, IGraphMailboxSettings, IConnectionSettings, IDeleteFlaggedOptions, ICutOffMailFilter, ISourceFolderFilter, ITestable, IOutboundSecurity, ITimeoutSettings
{
    public abstract EndpointRegistry.CloudEnvironment Environment { get; }
    protected abstract string AuthorityBaseUrl { get; }
    protected abstract string GraphApiBaseUrl { get; }
    protected abstract string GraphApiScope { get; }

    public Microsoft365ImportProfileBase2(IServerContext host)
        : base(host)
    {
    }

    public override string AutoExcludedSourceFolders => SR.AutoExcludedSourceFolders;

    public override bool RunOnServerSide => true;

    public override ImportWorker CreateImportWorker()
    {
        return new MailboxImportWorker(this);
    }

    /// <summary>
    /// Returns the folder tree after sorting it. With withkeys set, the open connection becomes the
    /// root's Key, and the caller takes ownership of it. Otherwise the finally block disposes the
    /// connection, including when GetFolders or Sort throws.
    /// </summary>
    public override FolderNode GetSourceFolders(bool withkeys)
    {
        var conmgr = HttpMailboxFactory.OpenMailboxGraph(this);
        try
        {
            var result = conmgr.GetFolders();
            if (withkeys)
            {
                result.Key = conmgr;
                conmgr = null; // make sure it is not disposed in the finally block
            }
            result.Sort(true);
            return result;
        }
        finally
        {
            DisposeHelper.DisposeAndNull(ref conmgr);
        }
    }

    /// <summary>
    /// Every job from this profile files both received and sent mail under the pattern "Exchange
    /// {p-mailbox}/{folder}", with TargetUseDate on. The source mailbox name is derived from the
    /// Mailbox setting.
    /// </summary>
    protected override void PostProcessContext(ArchiveJobConfig context)
    {
        context.SourceMailboxName = MailboxNaming.GetMailboxDisplayName(null, this.Mailbox);
        context.TargetFolderPatternReceived = "Exchange {p-mailbox}/{folder}";
        context.TargetFolderPatternSent = context.TargetFolderPatternReceived;
        context.TargetUseDate = true;
    }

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

    public string Mailbox
    {
        get { return this["mailbox"]; }
        set { this["mailbox"] = value; }
    }

    public long? CredentialId
    {
        get { return GetInt64("credentialId"); }
        // Stored as a decimal string under "credentialId"; setting null stores null.
        set { this["credentialId"] = value == null ? null : value.Value.ToString(); }
    }

    /// <summary>
    /// Fetched from the service on every read; null when no credential id is stored.
    /// </summary>
    public Credential? Credential
    {
        get
        {
            if (!this.CredentialId.HasValue)
                return null;

            return this.ProfileHost.Service.CredentialGet(CredentialId.Value);
        }
    }

    /// <summary>
    /// Cached token provider; GraphAuthentication creates it on first use.
    /// </summary>
    IGraphAuthentication? graphAuthentication;

    public IGraphAuthentication? GraphAuthentication
    {
        get
        {
            // Built only once. Later changes to CredentialId, the endpoints or the timeout do not
            // reach a provider that already exists.
            if (this.graphAuthentication is null)
            {
                // With no credential id, null is returned and nothing is cached, so a later read
                // tries again.
                if (!this.CredentialId.HasValue)
                    return null;

                var credential = this.ProfileHost.Service.CredentialGet(CredentialId.Value);

                // The timeout comes from MailboxFactory.GetEffectiveMillisecondsTimeout for this
                // profile, and the certificate callback comes from
                // RemoteCertificateValidationCallback.
                this.graphAuthentication = new GraphApiTokenProvider(credential.SettingAs<AppCredential>(), this.AuthorityBaseUrl, this.GraphApiBaseUrl, this.GraphApiScope,
                    this.RemoteCertificateValidationCallback, MailboxFactory.GetEffectiveMillisecondsTimeout(this));
            }

            return this.graphAuthentication;
        }
    }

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

    /// <summary>
    /// Succeeds when the Graph mailbox opens. The connection is disposed at once, with no further
    /// call.
    /// </summary>
    public void Test()
    {
        using (HttpMailboxFactory.OpenMailboxGraph(this))
        {
        }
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
