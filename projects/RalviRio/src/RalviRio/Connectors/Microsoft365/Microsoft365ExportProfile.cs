/*
 * Describes an export to a Microsoft 365 mailbox over EWS, run on the server side over HTTPS.
 * Settings are string properties on the base profile. Credentials are resolved lazily from the
 * stored credential id into EWS credentials and cached until the id changes. Test opens the
 * mailbox once to check the connection, and CreateExportWorker hands the profile to
 * Microsoft365ExportWorker.
 */
using RalviRio.RemoteApi;

namespace RalviRio.Connectors.Microsoft365
{
    internal sealed class Microsoft365ExportProfile: ExportProfile, IConnectionDebugLog, IEwsMailboxSettings, IEwsAuthenticationSource, IServerConnectionSettings, IMicrosoft365Source, IOutboundConnectionInfo
    {
        #region ExportProfile Methods

        public Microsoft365ExportProfile(IServerContext host)
            : base(host)
        {
        }

        #endregion

        #region Public Properties

        public long? CredentialId
        {
            get => GetInt64("credentialId");
            set
            {
                this["credentialId"] = value?.ToString();
                // Drops the cached credentials so the next EwsAuthentication read loads the new
                // credential.
                ewsAuthentication = null;
            }
        }

        public override bool RunOnServerSide => true;

        public override ExportWorker CreateExportWorker() => new Microsoft365ExportWorker(this);
        protected override Connector CreateConnector() => new Microsoft365Connector();

        #endregion

        #region contrib Interfaces

        public string Host => null;

        public string Protocol => "HTTPS";

        public string UserName => null;

        public int Timeout
        {
            get => GetInt32("timeout") ?? 0;
            set => this["timeout"] = value.ToString();
        }

        public bool WriteConnectionDebugLog
        {
            get => DebugLog.Enabled || __ConnectionDebugLogExplicitlyEnabled;
        }

        public string HttpMailbox
        {
            get => this["httpMailbox"];
            set => this["httpMailbox"] = value;
        }

        private EwsCredentials ewsAuthentication = null;
        public EwsCredentials EwsAuthentication
        {
            get
            {
                // CredentialId must be set here, because with no id .Value throws
                // InvalidOperationException. The credential is fetched only once per id.
                if (ewsAuthentication == null)
                {
                    var credential = ProfileHost.Service.CredentialGet(CredentialId.Value);
                    ewsAuthentication = new Microsoft365EwsCredentials(credential.SettingAs<Microsoft365CredentialSetting>(), false);
                }

                return ewsAuthentication;
            }
        }

        /// <summary>
        /// Autodiscover always uses V2 with HttpMailbox as the address, and public folders are
        /// never targeted.
        /// </summary>
        public bool UseExchangeAutodiscoverV2
        {
            get => true;
        }
        public bool PublicFolders
        {
            get => false;
        }

        public string GetEmailAddressForAutoDiscover()
            => HttpMailbox;

        /// <summary>
        /// Success means no exception is thrown; the mailbox is opened and disposed at once.
        /// </summary>
        public void Test()
        {
            MailboxOpener.OpenMailbox(this).Dispose();
        }

        public bool OutboundConnectionSecure => true;
        public bool IsMicrosoft365 => true;

        #endregion
    }
}
