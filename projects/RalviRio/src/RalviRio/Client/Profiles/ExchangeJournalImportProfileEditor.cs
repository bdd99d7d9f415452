/*
 * Moves an Exchange journal import profile into the panel's controls and back. ReadFromProfile
 * fills the controls, then calls UpdateUI to set which controls are visible and enabled and which
 * warning is shown. Changing the protocol or the catch-all radio buttons calls UpdateUI again.
 * WriteToProfile copies the controls into the profile, dropping the mailbox unless the protocol is
 * HTTP, then validates host, credentials and catch-all folder. GetSuggestedProfileName builds a
 * name from the connector name and the account.
 */
using System;
using System.Windows.Forms;


namespace RalviRio.Client.Profiles
{
    [HelpTopic("xchg_jour_intro")]
    public partial class ExchangeJournalImportProfileEditor
        : ProfileEditorBase
    {
        public ExchangeJournalImportProfileEditor()
        {
            this.InitializeComponent();
            this.localizer.Execute(this.GetType().Assembly);

            // Do manual control inits which cannot be performed by the visual designer here
            _edtHostHttpCueBanner = this.edtHost.CueBanner;
        }

        /// <summary>
        /// Cue banner text read in the constructor after localizer.Execute, so it holds whatever
        /// that call applied; UpdateUI clears the banner for non-HTTP protocols and restores it
        /// from here.
        /// </summary>
        private string _edtHostHttpCueBanner;


        #region Properties

        public override string OverrideHelpText
        {
            get { return StringResources.ExchangeJournalHelpText; }
        }

        #endregion


        #region ProfileEditorBase implementation

        public override void ReadFromProfile(Profile2 profile)
        {
            base.ReadFromProfile(profile);

            var impProfile = (ExchangeJournalImportProfile)profile;

            this.cmbProtocol.Text = impProfile.Protocol;
            this.chkIgnoreSSLPolicyErrors.Checked = impProfile.IgnoreSSLPolicyErrors;
            this.edtHost.Text = impProfile.Host;
            this.edtUserName.Text = impProfile.UserName;
            this.edtPassword.Text = impProfile.Password;
            this.edtHttpMailbox.Text = impProfile.HttpMailbox;

            this.chkActiveDirectorySync.Checked = impProfile.PerformDirectorySync;

            this.edtCatchallTargetFolder.Text = impProfile.CatchallTargetFolder;
            // Catch-all is on exactly when the profile has a folder; both buttons are set so the
            // pair never disagrees.
            this.rdbCatchallEnabled.Checked = (impProfile.CatchallTargetFolder != null);
            this.rdbCatchallDisabled.Checked = (impProfile.CatchallTargetFolder == null);

            // Runs last because it reads the protocol and catch-all state just loaded, and clears
            // the mailbox box when the protocol is not HTTP.
            this.UpdateUI();
        }


        public override void WriteToProfile(Profile2 profile)
        {
            base.WriteToProfile(profile);

            var impProfile = (ExchangeJournalImportProfile)profile;

            impProfile.Protocol = this.NormStr(this.cmbProtocol.Text);
            impProfile.IgnoreSSLPolicyErrors = this.chkIgnoreSSLPolicyErrors.Checked;
            impProfile.Host = this.NormStr(this.edtHost.Text);
            impProfile.UserName = this.NormStr(this.edtUserName.Text);
            impProfile.Password = this.NormPasswordStr(this.edtPassword.Text);
            // A mailbox typed earlier is never stored for POP3 or IMAP; those protocols always
            // write null.
            impProfile.HttpMailbox = ExchangeImportProfileEditor.IsHttpProtocol(impProfile.Protocol) ? this.NormStr(this.edtHttpMailbox.Text) : null;

            impProfile.PerformDirectorySync = this.chkActiveDirectorySync.Checked;

            impProfile.CatchallTargetFolder = this.rdbCatchallEnabled.Checked
                ? this.NormStr(this.edtCatchallTargetFolder.Text)
                : null;

            // An empty host passes only for an HTTP protocol; otherwise the host must match
            // HostAndPort. For example, IMAP with an empty host fails, while an HTTP protocol with
            // an empty host passes.
            this.Validate(
                ((impProfile.Host == null) && ExchangeImportProfileEditor.IsHttpProtocol(impProfile.Protocol))
                || ((impProfile.Host != null) && HostValidation.HostAndPort.IsMatch(impProfile.Host)),
                this.edtHost);
            this.Validate(impProfile.UserName != null, this.edtUserName);
            this.Validate(impProfile.Password != null, this.edtPassword);

            // The folder is required only while catch-all is enabled.
            this.Validate(impProfile.CatchallTargetFolder != null
                || this.rdbCatchallDisabled.Checked, this.edtCatchallTargetFolder);
        }


        private void UpdateUI()
        {
            var proto = this.cmbProtocol.Text;

            // The option is hidden for plain IMAP, HTTP and POP3, and shown for HTTPS and the -TLS
            // and -SSL entries.
            this.chkIgnoreSSLPolicyErrors.Visible = (proto != "IMAP") && (proto != "HTTP") && (proto != "POP3");

            var isHttp = ExchangeImportProfileEditor.IsHttpProtocol(proto);
            this.lblHttpMailbox.Enabled = isHttp;
            this.edtHttpMailbox.Enabled = isHttp;

            // Switching away from HTTP discards the mailbox text, so it cannot reappear later.
            if (!edtHttpMailbox.Enabled)
                edtHttpMailbox.Text = null;

            switch (proto)
            {
                case "IMAP":
                case "IMAP-TLS":
                case "IMAP-SSL":
                    warning.Text = ExchangeProfileResources.SRImapNotRecommended;
                    break;
                case "POP3":
                case "POP3-TLS":
                case "POP3-SSL":
                    warning.Text = ExchangeProfileResources.SRPop3NotRecommended;
                    break;
                // For a protocol that matches no case and is not HTTP, the warning keeps its
                // previous text.
                default:
                    if (ExchangeImportProfileEditor.IsHttpProtocol(proto))
                    {
                        warning.Text = StringResources.ExchangeJournalInitHttpMailbox;
                    }
                    break;
            }

            // Both the folder box and Browse button follow the enabled radio button.
            this.edtCatchallTargetFolder.Enabled = this.rdbCatchallEnabled.Checked;
            this.btnCatchallTargetFolderBrowse.Enabled = this.rdbCatchallEnabled.Checked;

            this.edtHost.CueBanner = isHttp ? _edtHostHttpCueBanner : null;

            if (isHttp)
            {
                // Passes true for the host on HTTP, which matches the WriteToProfile rule that
                // accepts an empty host there.
                ImageListFactory.Validate(true, this.edtHost);
            }
        }


        internal override string GetSuggestedProfileName()
        {
            string hostmb = null;

            // The mailbox counts only for HTTP protocols; otherwise only the user name feeds the
            // display name.
            if (ExchangeImportProfileEditor.IsHttpProtocol(this.cmbProtocol.Text))
            {
                hostmb = this.NormStr(this.edtHttpMailbox.Text);
            }

            string usermb = MailboxNaming.GetMailboxDisplayName(
                    this.NormStr(this.edtUserName.Text),
                    this.NormStr(hostmb));

            // With no usable account details the suggestion is the connector name alone; otherwise
            // the account text is appended after a space.
            if (usermb == null)
            {
                return new ExchangeJournalConnector().GetDisplayName();
            }
            return new ExchangeJournalConnector().GetDisplayName() + " " + usermb;
        }

        #endregion


        #region UI Events

        private void cmbProtocol_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.UpdateUI();
        }

        private void btnTest_Click(object sender, EventArgs e)
        {
            // The connection test runs only when the host accepts the page.
            if (this.ProfileEditorHost.InvokePageAccepting())
            {
                this.ProfileEditorHost.InteractiveTest();
            }
        }
        #endregion

        private void rdbCatchall_Click(object sender, EventArgs e)
        {
            // Enabling catch-all with an empty folder fills in a default: the catch-all archive
            // name, a slash, then the default relative folder.
            if (this.rdbCatchallEnabled.Checked && (this.edtCatchallTargetFolder.TextNormalized == null))
            {
                this.edtCatchallTargetFolder.Text =
                    ArchiveNames.CatchAllArchiveName + "/" + StringResources.DefaultCatchallRelativeTargetFolder;
            }
            this.UpdateUI();
        }

        private void btnCatchallTargetFolderBrowse_Click(object sender, EventArgs e)
        {
            ProfileEditorBase.ConfigureCatchAllTargetFolder(this, this.edtCatchallTargetFolder,
                ExchangeJournalImportProfile.DefaultCatchallRelativeTargetFolder);
        }
    }
}
