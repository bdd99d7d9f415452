/*
 * ShowDialog is the entry point. For a new credential it sets the create title and generates a
 * certificate at once. For an existing one it loads the id, name and certificate through the
 * Credential setter. OK saves at the server and only then closes with DialogResult.OK. The
 * returned Credential is rebuilt from the fields, so it carries the server-assigned id for a new
 * entry. The form is built entirely in the constructor with two table columns: labels on the left,
 * inputs and buttons on the right.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Rebex.Security.Certificates;

namespace RalviRio.Client.CredentialManager
{
    /// <summary>
    /// Creates or edits a signed-envelope credential: its name and the self-signed certificate the archive signs with
    /// (made anew for a new credential or on request; its public part can be saved as .cer). Saves it at the server as the
    /// Microsoft 365 credential dialog does (CredentialAdd, or CredentialChangeDescription + CredentialChangeSettings).
    /// </summary>
    internal sealed class SignedEnvelopeCredentialsDialog : Form
    {
        private readonly Label lblTitle = new Label { AutoSize = true, Font = new Font(SystemFonts.DefaultFont, FontStyle.Bold) };
        private readonly TextBox edtName = new TextBox { Width = 300 };
        private readonly TextBox edtCertificate = new TextBox { Width = 300, ReadOnly = true };
        /// <summary>
        /// Null means a new credential not yet saved. It is set by the Credential setter or by the
        /// id CredentialAdd returns.
        /// </summary>
        private long? credentialID;
        /// <summary>
        /// Stays null until generated or loaded. While it is null, OK does nothing and "Save as
        /// .cer" does nothing.
        /// </summary>
        private Certificate certificate;

        private SignedEnvelopeCredentialsDialog()
        {
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Text = SR.CredentialTypeSignedEnvelope;

            var table = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Padding = new Padding(8), Dock = DockStyle.Fill };
            table.Controls.Add(lblTitle, 0, 0);
            table.SetColumnSpan(lblTitle, 2);
            table.Controls.Add(new Label { Text = "Name:", AutoSize = true }, 0, 1);
            table.Controls.Add(edtName, 1, 1);
            table.Controls.Add(new Label { Text = "Certificate:", AutoSize = true }, 0, 2);
            table.Controls.Add(edtCertificate, 1, 2);
            var commands = new FlowLayoutPanel { AutoSize = true };
            var btnNew = new Button { Text = "New certificate", AutoSize = true };
            btnNew.Click += delegate { GenerateCertificate(); };
            var btnExport = new Button { Text = "Save as .cer", AutoSize = true };
            btnExport.Click += delegate { if (certificate != null) CertificateHelper.ExportAsCer(this, certificate); };
            commands.Controls.Add(btnNew);
            commands.Controls.Add(btnExport);
            table.Controls.Add(commands, 1, 3);
            var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
            // Only Cancel closes the form by itself. OK has no DialogResult, so the form stays
            // open until BtnOK_Click sets one after a successful save.
            var btnCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            var btnOK = new Button { Text = "OK" };
            btnOK.Click += BtnOK_Click;
            buttons.Controls.Add(btnCancel);
            buttons.Controls.Add(btnOK);
            table.Controls.Add(buttons, 1, 4);
            Controls.Add(table);
            AcceptButton = btnOK;
            CancelButton = btnCancel;
        }

        /// <summary>
        /// Each read builds a new Credential from the current id, normalized name and certificate.
        /// The setter copies these back, and the certificate is null when SettingAs gives no
        /// SignedEnvelopeSettings.
        /// </summary>
        private Credential Credential
        {
            get
            {
                return new Credential
                {
                    CredentialId = credentialID,
                    Description = TextNormalizer.Normalize(edtName.Text),
                    Type = RalviRio.Common.Types.CredentialType.SignedEnvelope,
                    Setting = new SignedEnvelopeSettings { Certificate = certificate },
                };
            }
            set
            {
                credentialID = value.CredentialId;
                edtName.Text = value.Description;
                certificate = value.SettingAs<SignedEnvelopeSettings>()?.Certificate;
                ShowCertificate();
            }
        }

        private void GenerateCertificate()
        {
            try
            {
                // For ServiceProviderEdition the subject is the cloud instance ID, otherwise the
                // server service's display name. On failure the previous certificate, possibly
                // null, is kept and the error is shown.
                string subject = ProductInfo.ProductType == RalviRio.Common.Types.ProductType.ServiceProviderEdition ? ClientContext.Current.ServerEnvironmentInfo.CloudInstanceID : ProductInfo.GetServerServiceDisplayName();
                certificate = CertificateHelper.CreateNewSelfSignedCertificate(subject, RalviRio.Core.MSConstants.Microsoft365AppCertificateLifetimeInDays);
                ShowCertificate();
            }
            catch (Exception ex)
            {
                MessageDisplay.Exception(this, ex, SR.SelfSignedCertificateFailedToCreate);
            }
        }

        private void ShowCertificate()
        {
            // Shows the thumbprint followed by the expiry as a short date in parentheses, or
            // nothing when there is no certificate.
            edtCertificate.Text = certificate == null ? string.Empty : certificate.Thumbprint + " (" + certificate.GetExpirationDate().ToShortDateString() + ")";
        }

        private void BtnOK_Click(object sender, EventArgs e)
        {
            string name = TextNormalizer.Normalize(edtName.Text);
            // Returns with no message when the name normalizes to null or no certificate exists,
            // leaving the dialog open.
            if (name == null || certificate == null)
                return;
            try
            {
                CredentialList credentials = ClientContext.Current.Intf.CredentialsGet();
                // Another credential with the same description, compared with case-sensitive
                // string.Equals, blocks the save. The credential's own id is excluded, so keeping
                // the name while editing passes.
                if (credentials.Any(c => c.CredentialId != credentialID && string.Equals(c.Description, name)))
                {
                    MessageDisplay.Information(this, SR.CredentialDescriptionDuplicateWarning);
                    return;
                }
                // Editing sends the name and the settings as two separate calls. Creating sends
                // one CredentialAdd built from the Credential getter.
                if (credentialID.HasValue)
                {
                    ClientContext.Current.Intf.CredentialChangeDescription(credentialID.Value, name);
                    ClientContext.Current.Intf.CredentialChangeSettings(credentialID.Value, new SignedEnvelopeSettings { Certificate = certificate });
                }
                else
                {
                    credentialID = ClientContext.Current.Intf.CredentialAdd(Credential).CredentialId;
                }
                DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                MessageDisplay.Exception(this, ex);
            }
        }

        public static Credential ShowDialog(IWin32Window owner, Credential credential)
        {
            using (var dialog = new SignedEnvelopeCredentialsDialog())
            {
                // A null credential or one without an id is treated as creation. Its other
                // contents are not loaded.
                if (credential == null || !credential.CredentialId.HasValue)
                {
                    dialog.lblTitle.Text = SR.SignedEnvelopeCredentialsDialog_CreateTitle;
                    dialog.GenerateCertificate();
                }
                else
                {
                    dialog.lblTitle.Text = SR.SignedEnvelopeCredentialsDialog_EditTitle;
                    dialog.Credential = credential;
                }
                // Returns null when the dialog was cancelled or closed without a successful save.
                return dialog.ShowDialog(owner) == DialogResult.OK ? dialog.Credential : null;
            }
        }
    }
}
