/*
 * Shows a modal dialog for creating or editing a credential of type Office365_Modern, which holds
 * a name, an application ID, a directory (tenant) ID and a certificate. The static ShowDialog is
 * the entry point. For a new credential it generates a self-signed certificate first; for an
 * existing one it loads the values through the Credential setter. On OK the inputs are validated,
 * the name is checked against the server's credential list, and the credential is saved through
 * ClientContext.Current.Intf before the dialog closes. The certificate object lives only in
 * certificateValue, and the disabled text box just shows its display string.
 */
using RalviRio.Controls;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Rebex.Security.Certificates;

namespace RalviRio.Client.CredentialManager
{
	[HelpTopic("cred_microsoft365")]
	public class Office365ModernCredentialsDialog : RalviRio.Controls.MSForm
	{
		/// <summary>
		/// Null until the credential exists on the server; btnOK_Click uses it to choose between
		/// updating and adding.
		/// </summary>
		private long? credentialIdValue;

		/// <summary>
		/// Holds the actual certificate, because edtCertificate is disabled and only displays it.
		/// The certificate therefore changes only through the context menu or the Credential
		/// setter.
		/// </summary>
		private Certificate certificateValue;

		private System.ComponentModel.IContainer components;

		private ResourceLocalizer localizer;

		private System.Windows.Forms.PictureBox pictureBox;

		private RalviRio.Controls.MSLabel lblTitle;

		private RalviRio.Controls.GroupLabel grpLblSettings;

		private RalviRio.Controls.MSLabel lblHelpText;

		private RalviRio.Controls.MSTextBox edtName;

		private RalviRio.Controls.MSLabel lblDirectoryId;

		private RalviRio.Controls.MSTextBox edtApplicationId;

		private RalviRio.Controls.MSTextBox edtDirectoryId;

		private RalviRio.Controls.MSLabel lblName;

		private RalviRio.Controls.MSLabel lblApplicationId;

		private RalviRio.Controls.GroupLabel grpLblAuthentication;

		private RalviRio.Controls.MSTextBox edtCertificate;

		private RalviRio.Controls.MSLabel lblCertificate;

		private RalviRio.Controls.MSButton btnHelp;

		private RalviRio.Controls.MSButton btnCancel;

		private RalviRio.Controls.MSButton btnOK;

		private RalviRio.Controls.MSButton btnProfileCommands;

		private ContextMenuStrip ctxCredentialCommands;

		private ToolStripMenuItem mniCreateCertificate;

		private ToolStripMenuItem mniDownloadCertificate;

		private long? credentialID
		{
			get
			{
				return this.credentialIdValue;
			}
			set
			{
				this.credentialIdValue = value;
			}
		}

		public Credential Credential
		{
			get
			{
				// Builds a new object from the current field values on every read, with the type
				// always set to Office365_Modern.
				Credential credential = new Credential()
				{
					CredentialId = this.credentialID,
					Description = this.edtName.TextNormalized,
					Type = RalviRio.Common.Types.CredentialType.Office365_Modern
				};
				AppCredential setting = new AppCredential()
				{
					ApplicationId = this.edtApplicationId.TextNormalized,
					TenantId = this.edtDirectoryId.TextNormalized,
					Certificate = this.certificate
				};
				credential.Setting = setting;
				return credential;
			}
			set
			{
				// A null value resets every field, including the stored ID and certificate.
				if (value == null)
				{
					this.credentialID = null;
					this.certificate = null;
					this.edtName.Text = null;
					this.edtDirectoryId.Text = null;
					this.edtApplicationId.Text = null;
					this.edtCertificate.Text = null;
				}
				else
				{
					AppCredential settingAs = value.SettingAs<AppCredential>();
					this.credentialID = value.CredentialId;
					this.certificate = settingAs.Certificate;
					this.edtName.Text = value.Description;
					this.edtDirectoryId.Text = settingAs.TenantId;
					this.edtApplicationId.Text = settingAs.ApplicationId;
					this.edtCertificate.Text = this.CertificateDisplayString(settingAs.Certificate);
				}
			}
		}

		private Certificate certificate
		{
			get
			{
				return this.certificateValue;
			}
			set
			{
				this.certificateValue = value;
			}
		}

		public Office365ModernCredentialsDialog()
		{
			this.InitializeComponent();
			// Must follow InitializeComponent, which creates the localizer.
			this.localizer.Execute(base.GetType().Assembly);
		}

		private void btnHelp_Click(object sender, EventArgs e)
		{
			HelpService.ProcessHelpRequest(this);
		}

		private void btnOK_Click(object sender, EventArgs e)
		{
			// Saving happens only after both checks pass; otherwise DialogResult stays unset and
			// the dialog stays open.
			if (this.ControlsAreValid())
			{
				if (this.CheckUniqueCredentialDescription())
				{
					// An existing credential is updated with two separate server calls, the
					// description first and then the settings.
					if (this.credentialID.HasValue)
					{
						AppCredential settingAs = new AppCredential()
						{
							ApplicationId = this.edtApplicationId.TextNormalized,
							TenantId = this.edtDirectoryId.TextNormalized,
							Certificate = this.certificate
						};
						ClientContext.Current.Intf.CredentialChangeDescription(this.credentialID.Value, this.edtName.TextNormalized);
						ClientContext.Current.Intf.CredentialChangeSettings(this.credentialID.Value, settingAs);
					}
					else
					{
						// Storing the returned ID means ShowDialog returns a Credential that
						// carries the new server ID.
						this.credentialID = ClientContext.Current.Intf.CredentialAdd(this.Credential).CredentialId;
					}
					// btnOK has no DialogResult of its own, so setting it here is what closes the
					// modal dialog with OK.
					base.DialogResult = DialogResult.OK;
				}
			}
		}

		public string CertificateDisplayString(Certificate certificate)
		{
			if (certificate == null)
			{
				return string.Empty;
			}
			// Shows the thumbprint followed by the expiration date in parentheses, in the current
			// culture's short date format.
			return string.Concat(certificate.Thumbprint, " (", certificate.GetExpirationDate().ToShortDateString(), ")");
		}

		private bool CheckUniqueCredentialDescription()
		{
			CredentialList credentialsGet = ClientContext.Current.Intf.CredentialsGet();
			// Removing the edited credential keeps its unchanged name from counting as a
			// duplicate. For example, editing ID 7 named Mail against a list of 7 Mail and 9
			// Backup leaves only Backup, so the check passes.
			if (this.credentialID.HasValue)
			{
				credentialsGet.RemoveAll((Credential x) => x.CredentialId.Value == this.credentialID.Value);
			}
			// string.Equals compares ordinally, so names that differ only in case are not
			// duplicates.
			if (credentialsGet.FirstOrDefault((Credential x) => x.Description.Equals(this.edtName.TextNormalized)) != null)
			{
				MessageDisplay.Information(this, RalviRio.Client.CredentialManager.SR.CredentialDescriptionDuplicateWarning);
				ImageListFactory.Validate(false, new Control[] { this.edtName });
				return false;
			}
			return true;
		}

		private bool ControlsAreValid()
		{
			// The non-short-circuit & runs every Validate call, so all missing fields are marked
			// at once; a null TextNormalized counts as missing.
			bool valid = ImageListFactory.Validate(this.edtName.TextNormalized != null, new Control[] { this.edtName }) & ImageListFactory.Validate(this.edtApplicationId.TextNormalized != null, new Control[] { this.edtApplicationId }) & ImageListFactory.Validate(this.edtDirectoryId.TextNormalized != null, new Control[] { this.edtDirectoryId }) & ImageListFactory.Validate(this.certificate != null, new Control[] { this.edtCertificate });
			if (!valid)
			{
				ImageListFactory.ShowValidationFailed(this);
			}
			return valid;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void ctxCredentialCommands_Opening(object sender, CancelEventArgs e)
		{
			// Download is offered only while a certificate is held.
			this.mniDownloadCertificate.Enabled = this.certificate != null;
		}

		private void GenerateCertificate()
		{
			// The certificate name comes from the cloud instance ID on the service provider
			// edition and from the server service display name otherwise.
			string current = ProductInfo.ProductType == RalviRio.Common.Types.ProductType.ServiceProviderEdition ? ClientContext.Current.ServerEnvironmentInfo.CloudInstanceID : ProductInfo.GetServerServiceDisplayName();
			try
			{
				this.certificate = CertificateHelper.CreateNewSelfSignedCertificate(current, RalviRio.Core.MSConstants.Microsoft365AppCertificateLifetimeInDays);
				this.edtCertificate.Text = this.CertificateDisplayString(this.certificate);
			}
			catch (Exception exception)
			{
				// On failure the previous certificate and its display text stay as they were,
				// since both assignments come after the creation call.
				MessageDisplay.Exception(this, exception, RalviRio.Client.CredentialManager.SR.SelfSignedCertificateFailedToCreate);
			}
		}

		public static Credential ShowDialog(IWin32Window owner, Credential credential)
		{
			// A null credential is allowed and means create; any other type is rejected.
			if (credential != null && credential.Type != RalviRio.Common.Types.CredentialType.Office365_Modern)
			{
				throw new ArgumentException(string.Format("credential is of wrong type {0}", credential.Type), "credential");
			}
			Credential result;
			using (RalviRio.Client.CredentialManager.Office365ModernCredentialsDialog office365ModernCredentialsDialog = new RalviRio.Client.CredentialManager.Office365ModernCredentialsDialog())
			{
				// A credential without an ID is also treated as new. It gets the create title and
				// a fresh certificate, and its other values are not loaded.
				if (credential == null || !credential.CredentialId.HasValue)
				{
					office365ModernCredentialsDialog.lblTitle.Text = RalviRio.Client.CredentialManager.SR.CredManagerOffice365MDialog_CreateTitle;
					office365ModernCredentialsDialog.GenerateCertificate();
				}
				else
				{
					office365ModernCredentialsDialog.lblTitle.Text = RalviRio.Client.CredentialManager.SR.CredManagerOffice365MDialog_EditTitle;
					office365ModernCredentialsDialog.Credential = credential;
				}
				// The Credential is read before the using block disposes the form; Cancel or
				// closing the dialog returns null.
				result = (office365ModernCredentialsDialog.ShowDialog(owner) != DialogResult.OK ? null : office365ModernCredentialsDialog.Credential);
			}
			return result;
		}

		/// <summary>
		/// edtCertificate is created disabled, and btnCancel is both the CancelButton and carries
		/// DialogResult.Cancel, so Escape and Cancel close without saving.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new Container();
			this.localizer = new ResourceLocalizer(this.components);
			this.pictureBox = new PictureBox();
			this.lblTitle = new RalviRio.Controls.MSLabel();
			this.grpLblSettings = new RalviRio.Controls.GroupLabel();
			this.lblHelpText = new RalviRio.Controls.MSLabel();
			this.edtName = new RalviRio.Controls.MSTextBox();
			this.lblDirectoryId = new RalviRio.Controls.MSLabel();
			this.edtApplicationId = new RalviRio.Controls.MSTextBox();
			this.edtDirectoryId = new RalviRio.Controls.MSTextBox();
			this.lblName = new RalviRio.Controls.MSLabel();
			this.lblApplicationId = new RalviRio.Controls.MSLabel();
			this.grpLblAuthentication = new RalviRio.Controls.GroupLabel();
			this.edtCertificate = new RalviRio.Controls.MSTextBox();
			this.lblCertificate = new RalviRio.Controls.MSLabel();
			this.btnHelp = new RalviRio.Controls.MSButton();
			this.btnCancel = new RalviRio.Controls.MSButton();
			this.btnOK = new RalviRio.Controls.MSButton();
			this.btnProfileCommands = new RalviRio.Controls.MSButton();
			this.ctxCredentialCommands = new ContextMenuStrip(this.components);
			this.mniCreateCertificate = new ToolStripMenuItem();
			this.mniDownloadCertificate = new ToolStripMenuItem();
			((ISupportInitialize)this.localizer).BeginInit();
			((ISupportInitialize)this.pictureBox).BeginInit();
			this.ctxCredentialCommands.SuspendLayout();
			base.SuspendLayout();
			this.localizer.ResourcePrefix = "CredOffice365MDialog_";
			this.localizer.ResourceSource = "RalviRio.Client.CredentialManager.UI";
			this.pictureBox.Image = RalviRio.Resources.Icons.Key48;
			this.pictureBox.Location = new System.Drawing.Point(13, 13);
			this.pictureBox.Name = "pictureBox";
			this.localizer.SetPropertyName(this.pictureBox, "");
			this.localizer.SetResourceName(this.pictureBox, "");
			this.pictureBox.Size = new System.Drawing.Size(48, 48);
			this.pictureBox.SizeMode = PictureBoxSizeMode.Zoom;
			this.pictureBox.TabIndex = 104;
			this.pictureBox.TabStop = false;
			this.lblTitle.AutoSize = true;
			this.lblTitle.Font = new System.Drawing.Font("Tahoma", 13f, System.Drawing.FontStyle.Bold);
			this.lblTitle.Location = new System.Drawing.Point(79, 18);
			this.lblTitle.Name = "lblTitle";
			this.localizer.SetPropertyName(this.lblTitle, "");
			this.localizer.SetResourceName(this.lblTitle, "");
			this.lblTitle.Size = new System.Drawing.Size(122, 22);
			this.lblTitle.TabIndex = 102;
			this.lblTitle.Text = "[DialogTitle]";
			this.grpLblSettings.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.grpLblSettings.Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Bold);
			this.grpLblSettings.Location = new System.Drawing.Point(81, 104);
			this.grpLblSettings.Name = "grpLblSettings";
			this.localizer.SetPropertyName(this.grpLblSettings, "");
			this.localizer.SetResourceName(this.grpLblSettings, "Settings");
			this.grpLblSettings.Size = new System.Drawing.Size(491, 23);
			this.grpLblSettings.TabIndex = 106;
			this.lblHelpText.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.lblHelpText.Location = new System.Drawing.Point(82, 56);
			this.lblHelpText.Name = "lblHelpText";
			this.localizer.SetPropertyName(this.lblHelpText, "");
			this.localizer.SetResourceName(this.lblHelpText, "HelpText");
			this.lblHelpText.Size = new System.Drawing.Size(488, 45);
			this.lblHelpText.TabIndex = 105;
			this.edtName.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.edtName.Location = new System.Drawing.Point(220, 134);
			this.edtName.Name = "edtName";
			this.localizer.SetPropertyName(this.edtName, "");
			this.localizer.SetResourceName(this.edtName, "");
			this.edtName.Size = new System.Drawing.Size(352, 21);
			this.edtName.TabIndex = 0;
			this.lblDirectoryId.AutoSize = true;
			this.lblDirectoryId.Font = new System.Drawing.Font("Tahoma", 8.25f);
			this.lblDirectoryId.Location = new System.Drawing.Point(82, 191);
			this.lblDirectoryId.Name = "lblDirectoryId";
			this.localizer.SetPropertyName(this.lblDirectoryId, "");
			this.localizer.SetResourceName(this.lblDirectoryId, "DirectoryId");
			this.lblDirectoryId.Size = new System.Drawing.Size(77, 13);
			this.lblDirectoryId.TabIndex = 110;
			this.edtApplicationId.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.edtApplicationId.Location = new System.Drawing.Point(220, 161);
			this.edtApplicationId.Name = "edtApplicationId";
			this.localizer.SetPropertyName(this.edtApplicationId, "");
			this.localizer.SetResourceName(this.edtApplicationId, "");
			this.edtApplicationId.Size = new System.Drawing.Size(352, 21);
			this.edtApplicationId.TabIndex = 1;
			this.edtDirectoryId.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.edtDirectoryId.Location = new System.Drawing.Point(220, 188);
			this.edtDirectoryId.Name = "edtDirectoryId";
			this.localizer.SetPropertyName(this.edtDirectoryId, "");
			this.localizer.SetResourceName(this.edtDirectoryId, "");
			this.edtDirectoryId.Size = new System.Drawing.Size(352, 21);
			this.edtDirectoryId.TabIndex = 2;
			this.lblName.AutoSize = true;
			this.lblName.Font = new System.Drawing.Font("Tahoma", 8.25f);
			this.lblName.Location = new System.Drawing.Point(82, 137);
			this.lblName.Name = "lblName";
			this.localizer.SetPropertyName(this.lblName, "");
			this.localizer.SetResourceName(this.lblName, "Name");
			this.lblName.Size = new System.Drawing.Size(50, 13);
			this.lblName.TabIndex = 112;
			this.lblApplicationId.AutoSize = true;
			this.lblApplicationId.Font = new System.Drawing.Font("Tahoma", 8.25f);
			this.lblApplicationId.Location = new System.Drawing.Point(82, 164);
			this.lblApplicationId.Name = "lblApplicationId";
			this.localizer.SetPropertyName(this.lblApplicationId, "");
			this.localizer.SetResourceName(this.lblApplicationId, "ApplicationId");
			this.lblApplicationId.Size = new System.Drawing.Size(85, 13);
			this.lblApplicationId.TabIndex = 111;
			this.grpLblAuthentication.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.grpLblAuthentication.Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Bold);
			this.grpLblAuthentication.Location = new System.Drawing.Point(81, 221);
			this.grpLblAuthentication.Name = "grpLblAuthentication";
			this.localizer.SetPropertyName(this.grpLblAuthentication, "");
			this.localizer.SetResourceName(this.grpLblAuthentication, "Authentication");
			this.grpLblAuthentication.Size = new System.Drawing.Size(491, 23);
			this.grpLblAuthentication.TabIndex = 113;
			this.edtCertificate.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.edtCertificate.Enabled = false;
			this.edtCertificate.Location = new System.Drawing.Point(220, 250);
			this.edtCertificate.Name = "edtCertificate";
			this.localizer.SetPropertyName(this.edtCertificate, "");
			this.localizer.SetResourceName(this.edtCertificate, "");
			this.edtCertificate.Size = new System.Drawing.Size(323, 21);
			this.edtCertificate.TabIndex = 3;
			this.lblCertificate.AutoSize = true;
			this.lblCertificate.Font = new System.Drawing.Font("Tahoma", 8.25f);
			this.lblCertificate.Location = new System.Drawing.Point(82, 253);
			this.lblCertificate.Name = "lblCertificate";
			this.localizer.SetPropertyName(this.lblCertificate, "");
			this.localizer.SetResourceName(this.lblCertificate, "Certificate");
			this.lblCertificate.Size = new System.Drawing.Size(73, 13);
			this.lblCertificate.TabIndex = 115;
			this.btnHelp.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.btnHelp.Location = new System.Drawing.Point(492, 296);
			this.btnHelp.Name = "btnHelp";
			this.localizer.SetPropertyName(this.btnHelp, "");
			this.localizer.SetResourceName(this.btnHelp, "Help");
			this.btnHelp.Size = new System.Drawing.Size(80, 23);
			this.btnHelp.TabIndex = 7;
			this.btnHelp.Click += new EventHandler(this.btnHelp_Click);
			this.btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.btnCancel.DialogResult = DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(406, 296);
			this.btnCancel.Name = "btnCancel";
			this.localizer.SetPropertyName(this.btnCancel, "");
			this.localizer.SetResourceName(this.btnCancel, "Cancel");
			this.btnCancel.Size = new System.Drawing.Size(80, 23);
			this.btnCancel.TabIndex = 6;
			this.btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.btnOK.Location = new System.Drawing.Point(320, 296);
			this.btnOK.Name = "btnOK";
			this.localizer.SetPropertyName(this.btnOK, "");
			this.localizer.SetResourceName(this.btnOK, "OK");
			this.btnOK.Size = new System.Drawing.Size(80, 23);
			this.btnOK.TabIndex = 5;
			this.btnOK.Click += new EventHandler(this.btnOK_Click);
			this.btnProfileCommands.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.btnProfileCommands.BackColor = System.Drawing.SystemColors.Control;
			this.btnProfileCommands.DropDown = this.ctxCredentialCommands;
			this.btnProfileCommands.Image = RalviRio.Resources.Icons.ArrowDown11x4;
			this.btnProfileCommands.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.btnProfileCommands.Location = new System.Drawing.Point(549, 249);
			this.btnProfileCommands.Name = "btnProfileCommands";
			this.localizer.SetPropertyName(this.btnProfileCommands, "");
			this.localizer.SetResourceName(this.btnProfileCommands, "");
			this.btnProfileCommands.Size = new System.Drawing.Size(23, 23);
			this.btnProfileCommands.TabIndex = 4;
			this.btnProfileCommands.UseVisualStyleBackColor = true;
			this.ctxCredentialCommands.Items.AddRange(new ToolStripItem[] { this.mniCreateCertificate, this.mniDownloadCertificate });
			this.ctxCredentialCommands.Name = "ctxEmailAccountAdvanced";
			this.localizer.SetPropertyName(this.ctxCredentialCommands, "");
			this.localizer.SetResourceName(this.ctxCredentialCommands, "");
			this.ctxCredentialCommands.Size = new System.Drawing.Size(199, 48);
			this.ctxCredentialCommands.Opening += new CancelEventHandler(this.ctxCredentialCommands_Opening);
			this.mniCreateCertificate.Name = "mniCreateCertificate";
			this.localizer.SetPropertyName(this.mniCreateCertificate, "");
			this.localizer.SetResourceName(this.mniCreateCertificate, "CreateCertificate");
			this.mniCreateCertificate.Size = new System.Drawing.Size(198, 22);
			this.mniCreateCertificate.Click += new EventHandler(this.mniCreateCertificate_Click);
			this.mniDownloadCertificate.Name = "mniDownloadCertificate";
			this.localizer.SetPropertyName(this.mniDownloadCertificate, "");
			this.localizer.SetResourceName(this.mniDownloadCertificate, "DownloadCertificate");
			this.mniDownloadCertificate.Size = new System.Drawing.Size(198, 22);
			this.mniDownloadCertificate.Click += new EventHandler(this.mniDownloadCertificate_Click);
			base.AutoScaleDimensions = new System.Drawing.SizeF(96f, 96f);
			base.AutoScaleMode = AutoScaleMode.Dpi;
			base.CancelButton = this.btnCancel;
			base.ClientSize = new System.Drawing.Size(584, 331);
			base.Controls.Add(this.btnProfileCommands);
			base.Controls.Add(this.btnHelp);
			base.Controls.Add(this.btnCancel);
			base.Controls.Add(this.btnOK);
			base.Controls.Add(this.edtCertificate);
			base.Controls.Add(this.lblCertificate);
			base.Controls.Add(this.grpLblAuthentication);
			base.Controls.Add(this.edtName);
			base.Controls.Add(this.lblDirectoryId);
			base.Controls.Add(this.edtApplicationId);
			base.Controls.Add(this.edtDirectoryId);
			base.Controls.Add(this.lblName);
			base.Controls.Add(this.lblApplicationId);
			base.Controls.Add(this.grpLblSettings);
			base.Controls.Add(this.lblHelpText);
			base.Controls.Add(this.pictureBox);
			base.Controls.Add(this.lblTitle);
			base.FormBorderStyle = FormBorderStyle.FixedDialog;
			base.MaximizeBox = false;
			base.MinimizeBox = false;
			base.Name = "Office365ModernCredentialsDialog";
			this.localizer.SetPropertyName(this, "");
			this.localizer.SetResourceName(this, "Title");
			base.ShowInTaskbar = false;
			base.StartPosition = FormStartPosition.CenterParent;
			((ISupportInitialize)this.localizer).EndInit();
			((ISupportInitialize)this.pictureBox).EndInit();
			this.ctxCredentialCommands.ResumeLayout(false);
			base.ResumeLayout(false);
			base.PerformLayout();
		}

		private void mniCreateCertificate_Click(object sender, EventArgs e)
		{
			// Confirmation is asked only when an existing certificate would be replaced; declining
			// keeps it.
			if (this.certificate == null || MessageDisplay.ConfirmYesNo(this, RalviRio.Client.CredentialManager.SR.CreateCertificateReplacementWarning))
			{
				this.GenerateCertificate();
			}
		}

		private void mniDownloadCertificate_Click(object sender, EventArgs e)
		{
			if (this.certificate == null)
			{
				return;
			}
			CertificateHelper.ExportAsCer(this, this.certificate);
		}
	}
}
