/*
 * Export profile that writes to an IMAP server and runs on the server side. Host, protocol, user
 * name and timeout live in the string-keyed property store and serve directly as the
 * IConnectionSettings values. Test opens and closes a mailbox with these settings, and
 * ImapExportWorker carries out the export.
 */
using RalviRio;
using RalviRio.Common;
using RalviRio.Common.Interfaces;
using System.Windows.Forms;

   internal sealed class ImapExportProfile : ExportProfileBase, IConnectionSettings, IExtendedProfile, IOutboundConnectionSecurity, ICatchallProfile {

      public ImapExportProfile(ProfileHost2 host)
          : base(host) {
            // New profiles start with IMAP-TLS, stored in the "protocol" entry like the other
            // settings.
            this.Protocol = "IMAP-TLS";
        }

        public override bool RunOnServerSide {
            get { return true; }
        }

        bool IConnectionSettings.WriteConnectionDebugLog {
           get { return DebugLog.Enabled || this.__ConnectionDebugLogExplicitlyEnabled; }
        }

        protected override ConnectorBase CreateConnector()
        {
            return new ImapConnector();
        }

        public override ExportWorker CreateExportWorker()
        {
            return new ImapExportWorker(this);
        }

        public string Host
        {
            get
            {
                return this["host"];
            }
            set
            {
                this["host"] = value;
            }
        }

        public string Protocol
        {
            get
            {
                return this["protocol"];
            }
            set
            {
                this["protocol"] = value;
            }
        }

        public string UserName
        {
            get
            {
                return this["userName"];
            }
            set
            {
                this["userName"] = value;
            }
        }

        /// <summary>
        /// A null from GetInt32 reads as 0, and the setter stores the decimal string.
        /// </summary>
        public int Timeout {
            get {
                return this.GetInt32("timeout") ?? 0;
            }
            set {
                this["timeout"] = value.ToString();
            }
        }

        public void Test() {
            MailboxFactory.OpenMailbox(this).Dispose();
        }

        /// <summary>
        /// True only when the protocol counts as secure and certificate policy errors are not
        /// ignored. Turning on IgnoreSSLPolicyErrors therefore reports the connection as not
        /// secure, whatever the protocol.
        /// </summary>
        public bool OutboundConnectionSecure {
            get { return HashHelper.IsSecureProtocol(this.Protocol) && !this.IgnoreSSLPolicyErrors; }
        }
    }
