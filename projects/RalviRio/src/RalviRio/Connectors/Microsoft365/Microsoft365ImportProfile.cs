/*
 * Holds a Microsoft 365 mailbox import profile. Its settings are stored as text under named keys
 * of the base profile and handed out through the connection interfaces it implements. It runs on
 * the server side with an EwsImportWorker, and it opens the mailbox through MailboxOpener to list
 * folders and to test the connection. The EWS credentials are built on first read from the stored
 * credential id and kept. They are dropped whenever CredentialId is set or PublicFolders changes,
 * so the next read builds them again from the new values.
 */
using RalviRio.RemoteApi;
using System;

namespace RalviRio.Connectors.Microsoft365
{
    internal sealed class Microsoft365ImportProfile: ImportProfile2, IConnectionDebugLog, IEwsMailboxSettings, IEwsAuthenticationSource, IDeleteConditionSource, IExcludeUnReadOption, ICutOffDateOption, IServerConnectionSettings, IMicrosoft365Source, IOutboundConnectionInfo
    {
        public Microsoft365ImportProfile(IServerContext host)
            : base(host)
        {
        }

        public Microsoft365ImportProfile(IServerContext host, ImportProfilePresets presets)
            : base(host)
        {
            // Only the PublicFolders preset changes anything: it sets the flag, points the target
            // at the localized public folders name, and empties the excluded folders. It also
            // turns off automatic exclusion so that none come back. Other presets keep the
            // defaults.
            switch (presets)
            {
                case ImportProfilePresets.PublicFolders:
                    PublicFolders = true;
                    TargetFolder = SR.PublicFolders;
                    ExcludeSourceFolders.Clear();
                    DisableAutoExcludeSourceFolders = true;
                    break;
            }
        }

        #region ImportProfile Properties

        public long? CredentialId
        {
            get => GetInt64("credentialId");
            set
            {
                this["credentialId"] = value?.ToString();
                // Drops the cached credentials on every set, even when the id is the same, because
                // the setter does not compare.
                ewsAuthentication = null;
            }
        }

        public string TargetFolder
        {
            get => this["targetFolder"];
            set => this["targetFolder"] = value;
        }

        #endregion

        #region Source Folders

        public override string AutoExcludedSourceFolders => SR.AutoExcludedSourceFolders;

        #endregion

        #region Overrides

        public override bool RunOnServerSide => true;

        public override ImportWorker CreateImportWorker() => new EwsImportWorker(this);

        protected override Connector CreateConnector() => new Microsoft365Connector();

        #endregion

        #region Public Methods

        public override SourceFolder GetSourceFolders(bool withkeys)
        {
            MailboxSession session = MailboxOpener.OpenMailbox(this);
            try
            {
                var result = session.GetFolders();
                // With withkeys the open session goes to the result's Key, and the local is set to
                // null so that the finally disposes nothing; the caller then owns the session.
                // Without withkeys, or when GetFolders throws, the finally disposes it.
                if (withkeys)
                {
                    result.Key = session;
                    session = null;
                }
                result.Sort(true);
                return result;
            }
            finally
            {
                ObjectDisposer.DisposeAndNull(ref session);
            }
        }

        #endregion

        #region Protected Methods

        protected override void PostProcessContext(SyncContext context)
        {
            context.SourceMailboxName = ExchangeMailboxHelper.GetMailboxDisplayName(null, HttpMailbox);
            if (PublicFolders)
            {
                // Example: TargetFolder "/Public/" is trimmed to "Public", which gives the pattern
                // "Public/{folder}". Received and sent mail share one pattern in both branches.
                context.TargetFolderPatternReceived = TargetFolder.Trim('/') + "/{folder}";
                context.TargetFolderPatternSent = context.TargetFolderPatternReceived;
            }
            else
            {
                context.TargetFolderPatternReceived = "Exchange {p-mailbox}/{folder}";
                context.TargetFolderPatternSent = context.TargetFolderPatternReceived;
            }
            context.TargetUseDate = true;
        }

        #endregion

        #region contrib properties

        public string Host => null;

        public string Protocol => "HTTPS";

        public string UserName => null;

        public int Timeout
        {
            // Reads 0 when GetInt32 gives no value.
            get => GetInt32("timeout") ?? 0;
            set => this["timeout"] = value.ToString();
        }

        public bool WriteConnectionDebugLog
        {
            // The connection log is written when the profile's debug log is on or the connection
            // log was turned on by itself.
            get => DebugLog.Enabled || __ConnectionDebugLogExplicitlyEnabled;
        }

        public string HttpMailbox
        {
            get => this["mailbox"];
            set => this["mailbox"] = value;
        }

        private EwsCredentials ewsAuthentication = null;
        public EwsCredentials EwsAuthentication
        {
            get
            {
                if (ewsAuthentication == null)
                {
                    // CredentialId.Value throws InvalidOperationException when no id is stored, so
                    // a credential must be set before the first read.
                    var credential = ProfileHost.Service.CredentialGet(CredentialId.Value);
                    ewsAuthentication = new Microsoft365EwsCredentials(credential.SettingAs<Microsoft365CredentialSetting>(), PublicFolders);
                }

                return ewsAuthentication;
            }
        }

        public bool UseExchangeAutodiscoverV2
        {
            get => true;
        }

        public bool PublicFolders
        {
            get => GetBool("publicFolders");
            set
            {
                // The old value is compared first, so setting the same value again keeps the
                // cached credentials.
                var oldValue = GetBool("publicFolders");
                SetBool("publicFolders", value);
                if (oldValue != value)
                {
                    ewsAuthentication = null;
                }
            }
        }

        public string GetEmailAddressForAutoDiscover()
            => HttpMailbox;

        public string DeleteCondition
        {
            get => this["deleteCondition"];
            set => this["deleteCondition"] = value;
        }

        public bool ExcludeUnRead
        {
            get => GetBool("excludeUnRead");
            set => SetBool("excludeUnRead", value);
        }

        public bool ExcludeUnReadSupported => true;

        public DateTime? CutOffDate
        {
            get => GetDate("cutOffDate");
            set => SetDate("cutOffDate", value);
        }

        public string CutOffDateVariable
        {
            get => this["cutOffDateVariable"];
            set => this["cutOffDateVariable"] = value;
        }

        public void Test()
        {
            // Opening the mailbox is the whole test, and the session is disposed at once. A
            // failure surfaces as the exception from OpenMailbox.
            MailboxOpener.OpenMailbox(this).Dispose();
        }

        public bool OutboundConnectionSecure => true;
        public bool IsMicrosoft365 => true;

        #endregion
    }
}
