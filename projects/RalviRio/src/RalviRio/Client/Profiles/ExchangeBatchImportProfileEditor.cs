/*
 * Edits the connection settings of a multi-mailbox profile: protocol, certificate-error handling,
 * host, login and password. ReadFromProfile copies the profile into the controls. WriteToProfile
 * normalises the text back into the profile and then flags invalid fields. The archive flag has no
 * control of its own; it passes through unchanged and picks the suggested profile name and the
 * help topic.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using RalviRio;
using RalviRio.Controls;
using RalviRio.Client;
using RalviRio.Client.AdminTools;

namespace RalviRio.Client.Profiles {

	public class ExchangeBatchImportProfileEditor : ProfileEditorBase, IProfileEditor {

	#region Controls and Designer

		/// <summary>
		/// Set from the profile in ReadFromProfile and written back as-is in WriteToProfile.
		/// </summary>
		private Boolean archiveMailbox = false;

		private System.ComponentModel.IContainer components;
		private RalviRio.Controls.MSLabel lblHost;
		private RalviRio.Controls.MSTextBox edtHost;
		private RalviRio.Controls.MSComboBox cmbProtocol;
		private RalviRio.Controls.MSLabel lblProtocol;
		private RalviRio.Controls.MSLabel lblUserName;
		private RalviRio.Controls.MSTextBox edtPassword;
		private RalviRio.Controls.MSLabel lblPassword;
		private ResourceLocalizer localizer;
		private MSTextBox edtUserName;
		private MSCheckBox chkIgnoreSSLPolicyErrors;
		private MSLabel lblPrompt;

		public ExchangeBatchImportProfileEditor() {
			InitializeComponent();
			localizer.Execute(GetType().Assembly);
		}

		public override void ReadFromProfile(Profile2 profile) {
			base.ReadFromProfile(profile);
			MultiMailboxProfileSetup profile2 = (MultiMailboxProfileSetup)profile;

			cmbProtocol.Text = profile2.Protocol;
			chkIgnoreSSLPolicyErrors.Checked = profile2.IgnoreSSLPolicyErrors;
			edtHost.Text = profile2.Host;
			edtUserName.Text = profile2.UserName;
			edtPassword.Text = profile2.Password;
			archiveMailbox = profile2.ArchiveMailbox;

			// Both calls read values set just above (protocol text and archive flag), so they must
			// come after the fields are loaded.
			UpdateUI();
			DoSuggestProfileName();
		}

		public override void WriteToProfile(Profile2 profile) {
			base.WriteToProfile(profile);
			MultiMailboxProfileSetup profile2 = (MultiMailboxProfileSetup)profile;

			profile2.Protocol = NormStr(cmbProtocol.Text);
			// The checkbox state is saved even while UpdateUI keeps it hidden.
			profile2.IgnoreSSLPolicyErrors = chkIgnoreSSLPolicyErrors.Checked;
			profile2.Host = NormStr(edtHost.Text);
			profile2.UserName = NormStr(edtUserName.Text);
			profile2.Password = NormPasswordStr(edtPassword.Text);
			profile2.ArchiveMailbox = archiveMailbox;

			// Host is optional: a null host passes, and any other host must match the
			// host-and-port pattern. User name and password must be non-null after normalisation.
			Validate(profile2.Host == null || HostValidation.HostAndPort.IsMatch(profile2.Host), edtHost);
			Validate(profile2.UserName != null, edtUserName);
			Validate(profile2.Password != null, edtPassword);
		}

		private void UpdateUI() {
			String protocol = cmbProtocol.Text;
			// Hidden for IMAP and HTTP, so of the listed items only HTTPS shows it. For example,
			// choosing "HTTPS" makes it visible and choosing "HTTP" hides it.
			chkIgnoreSSLPolicyErrors.Visible = protocol != "IMAP" && protocol != "HTTP";
		}

		private void DoSuggestProfileName() {
			SuggestProfileName(archiveMailbox ? ExchangeProfileResources.SRDisplayNameMultiArchiveMailboxes : ExchangeProfileResources.SRDisplayNameMulti);
		}

		private void cmbProtocol_SelectedIndexChanged(object sender, EventArgs e) {
			UpdateUI();
			DoSuggestProfileName();
		}

		public string GetHelpTopicId() {
			return !archiveMailbox ? "xchg_mailboxes" : "xchg_archive_mailboxes";
		}

		/// <summary>
		/// Copies the archive flag from the template into the profile being edited, so that profile
		/// keeps the template's archive mode.
		/// </summary>
		public override void InitializeProfileForEdit(Profile2 profile, Profile2 profileTemplate) {
			base.InitializeProfileForEdit(profile, profileTemplate);
			MultiMailboxProfileSetup p = (MultiMailboxProfileSetup)profile;
			MultiMailboxProfileSetup p2 = (MultiMailboxProfileSetup)profileTemplate;
			p.ArchiveMailbox = p2.ArchiveMailbox;
		}

		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if(components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			this.lblHost = new RalviRio.Controls.MSLabel();
			this.edtHost = new RalviRio.Controls.MSTextBox();
			this.cmbProtocol = new RalviRio.Controls.MSComboBox();
			this.lblProtocol = new RalviRio.Controls.MSLabel();
			this.lblUserName = new RalviRio.Controls.MSLabel();
			this.edtPassword = new RalviRio.Controls.MSTextBox();
			this.lblPassword = new RalviRio.Controls.MSLabel();
			this.localizer = new ResourceLocalizer(this.components);
			this.edtUserName = new RalviRio.Controls.MSTextBox();
			this.chkIgnoreSSLPolicyErrors = new RalviRio.Controls.MSCheckBox();
			this.lblPrompt = new RalviRio.Controls.MSLabel();
			((System.ComponentModel.ISupportInitialize)(this.localizer)).BeginInit();
			this.SuspendLayout();
			// 
			// lblHost
			// 
			this.lblHost.AutoSize = true;
			this.lblHost.Location = new System.Drawing.Point(0, 29);
			this.lblHost.Name = "lblHost";
			this.localizer.SetPropertyName(this.lblHost, "");
			this.localizer.SetResourceName(this.lblHost, "cm:Host");
			this.lblHost.Size = new System.Drawing.Size(62, 13);
			this.lblHost.TabIndex = 28;
			// 
			// edtHost
			// 
			this.edtHost.Location = new System.Drawing.Point(85, 26);
			this.edtHost.Name = "edtHost";
			this.localizer.SetPropertyName(this.edtHost, "CueBanner");
			this.localizer.SetResourceName(this.edtHost, "cm:Autodiscover");
			this.edtHost.Size = new System.Drawing.Size(206, 21);
			this.edtHost.TabIndex = 2;
			// 
			// cmbProtocol
			// 
			this.cmbProtocol.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbProtocol.DropDownWidth = 70;
			this.cmbProtocol.Items.AddRange(new object[] {
            "HTTP",
            "HTTPS"});
			this.cmbProtocol.Location = new System.Drawing.Point(85, 0);
			this.cmbProtocol.Name = "cmbProtocol";
			this.localizer.SetPropertyName(this.cmbProtocol, "");
			this.localizer.SetResourceName(this.cmbProtocol, "");
			this.cmbProtocol.Size = new System.Drawing.Size(70, 21);
			this.cmbProtocol.TabIndex = 0;
			this.cmbProtocol.SelectedIndexChanged += new System.EventHandler(this.cmbProtocol_SelectedIndexChanged);
			// 
			// lblProtocol
			// 
			this.lblProtocol.AutoSize = true;
			this.lblProtocol.Location = new System.Drawing.Point(0, 3);
			this.lblProtocol.Name = "lblProtocol";
			this.localizer.SetPropertyName(this.lblProtocol, "");
			this.localizer.SetResourceName(this.lblProtocol, "cm:Protocol");
			this.lblProtocol.Size = new System.Drawing.Size(79, 13);
			this.lblProtocol.TabIndex = 31;
			// 
			// lblUserName
			// 
			this.lblUserName.AutoSize = true;
			this.lblUserName.Location = new System.Drawing.Point(0, 116);
			this.lblUserName.Name = "lblUserName";
			this.localizer.SetPropertyName(this.lblUserName, "");
			this.localizer.SetResourceName(this.lblUserName, "cm:UserName");
			this.lblUserName.Size = new System.Drawing.Size(89, 13);
			this.lblUserName.TabIndex = 33;
			// 
			// edtPassword
			// 
			this.edtPassword.Location = new System.Drawing.Point(85, 139);
			this.edtPassword.Name = "edtPassword";
			this.localizer.SetPropertyName(this.edtPassword, "");
			this.localizer.SetResourceName(this.edtPassword, "");
			this.edtPassword.Size = new System.Drawing.Size(206, 21);
			this.edtPassword.TabIndex = 4;
			this.edtPassword.UseSystemPasswordChar = true;
			// 
			// lblPassword
			// 
			this.lblPassword.AutoSize = true;
			this.lblPassword.Location = new System.Drawing.Point(0, 142);
			this.lblPassword.Name = "lblPassword";
			this.localizer.SetPropertyName(this.lblPassword, "");
			this.localizer.SetResourceName(this.lblPassword, "cm:Password");
			this.lblPassword.Size = new System.Drawing.Size(86, 13);
			this.lblPassword.TabIndex = 35;
			// 
			// localizer
			// 
			this.localizer.ResourcePrefix = "ExchangeBatchImportProfileEditor_";
			this.localizer.ResourceSource = "RalviRio.Client.Profiles.UI";
			// 
			// edtUserName
			// 
			this.edtUserName.Location = new System.Drawing.Point(85, 113);
			this.edtUserName.Name = "edtUserName";
			this.localizer.SetPropertyName(this.edtUserName, "");
			this.localizer.SetResourceName(this.edtUserName, "");
			this.edtUserName.Size = new System.Drawing.Size(206, 21);
			this.edtUserName.TabIndex = 3;
			// 
			// chkIgnoreSSLPolicyErrors
			// 
			this.chkIgnoreSSLPolicyErrors.AutoSize = true;
			this.chkIgnoreSSLPolicyErrors.Location = new System.Drawing.Point(161, 2);
			this.chkIgnoreSSLPolicyErrors.Name = "chkIgnoreSSLPolicyErrors";
			this.localizer.SetPropertyName(this.chkIgnoreSSLPolicyErrors, "");
			this.localizer.SetResourceName(this.chkIgnoreSSLPolicyErrors, "cm:IgnoreSSLPolicyErrors");
			this.chkIgnoreSSLPolicyErrors.Size = new System.Drawing.Size(164, 17);
			this.chkIgnoreSSLPolicyErrors.TabIndex = 1;
			// 
			// lblPrompt
			// 
			this.lblPrompt.Location = new System.Drawing.Point(0, 58);
			this.lblPrompt.Name = "lblPrompt";
			this.localizer.SetPropertyName(this.lblPrompt, "");
			this.localizer.SetResourceName(this.lblPrompt, "Prompt");
			this.lblPrompt.Size = new System.Drawing.Size(380, 52);
			this.lblPrompt.TabIndex = 51;
			// 
			// ExchangeBatchImportProfileEditor
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.Controls.Add(this.cmbProtocol);
			this.Controls.Add(this.lblPrompt);
			this.Controls.Add(this.chkIgnoreSSLPolicyErrors);
			this.Controls.Add(this.edtUserName);
			this.Controls.Add(this.lblPassword);
			this.Controls.Add(this.edtPassword);
			this.Controls.Add(this.lblUserName);
			this.Controls.Add(this.lblProtocol);
			this.Controls.Add(this.edtHost);
			this.Controls.Add(this.lblHost);
			this.Name = "ExchangeBatchImportProfileEditor";
			this.localizer.SetPropertyName(this, "");
			this.localizer.SetResourceName(this, "");
			this.Size = new System.Drawing.Size(380, 170);
			((System.ComponentModel.ISupportInitialize)(this.localizer)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	#endregion

  }
}
