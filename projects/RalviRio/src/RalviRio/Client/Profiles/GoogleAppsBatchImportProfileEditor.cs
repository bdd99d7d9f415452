/*
 * Moves the settings of a batch import profile between the profile object and this WinForms
 * editor's controls. ReadFromProfile fills the controls from the profile, and WriteToProfile
 * copies them back through NormStr and then runs the checks. The private key text lives only in
 * _privateKey. It changes when a profile is read or when the "..." button imports a config file,
 * and that import can also fill the read-only email and thumbprint boxes.
 */
using System;
using System.Text;
using System.Windows.Forms;

using RalviRio.Connectors.GoogleApps;
using Rebex.Net;

namespace RalviRio.Client.Profiles
{
	public class GoogleAppsBatchImportProfileEditor : ProfileEditorBase, IHelpTopicProvider
	{
		private System.ComponentModel.IContainer components = null;
		private ResourceLocalizer localizer;

		private Panel pnlAuthServiceAccount;
		private RalviRio.Controls.MSButton btnSelectCertificate;
		private RalviRio.Controls.MSLabel lblCertificate;
		private RalviRio.Controls.MSLabel lblServiceAccountEmailAddress;
		private RalviRio.Controls.MSTextBoxEx edtServiceAccountEmailAddress;
		private RalviRio.Controls.MSTextBoxEx edtCertificate;

		/// <summary>
		/// Key text kept outside any control; WriteToProfile stores it in the profile's Password.
		/// </summary>
		private string _privateKey;
		private Panel pnlTargetFolders;
		private RalviRio.Controls.MSTextBox edtSentRelativeTargetFolder;
		private RalviRio.Controls.MSTextBox edtInboxRelativeTargetFolder;
		private RalviRio.Controls.MSLabel lblSentRelativeTargetFolderUser;
		private RalviRio.Controls.MSLabel lblSentRelativeTargetFolder;
		private RalviRio.Controls.MSLabel lblInboxRelativeTargetFolderUser;
		private RalviRio.Controls.MSLabel lblInboxRelativeTargetFolder;
		private RalviRio.Controls.GroupLabel lblOptions;
		private RalviRio.Controls.MSCheckBox chkIncludeSpamMail;
		private RalviRio.Controls.GroupLabel lblTargetFolders;

		public GoogleAppsBatchImportProfileEditor()
		{
			InitializeComponent();
			// Must follow InitializeComponent, which creates localizer.
			localizer.Execute(this.GetType().Assembly);
		}

		public override void ReadFromProfile(Profile2 profile)
		{
			base.ReadFromProfile(profile);

			var gmailProfile = (GoogleAppsBatchImportProfile)profile;
			edtServiceAccountEmailAddress.Text = gmailProfile.UserName;
			// Password carries the private key text here, not a typed password.
			_privateKey = gmailProfile.Password;
			edtInboxRelativeTargetFolder.Text = gmailProfile.TargetFolderPatternReceived;
			edtSentRelativeTargetFolder.Text = gmailProfile.TargetFolderPatternSentItems;
			chkIncludeSpamMail.Checked = gmailProfile.IncludeSpamMail;
			edtCertificate.Text = gmailProfile.CertificateThumbprint;
			DoSuggestProfileName();
		}

		public override void WriteToProfile(Profile2 profile)
		{
			base.WriteToProfile(profile);

			var gmailProfile = (GoogleAppsBatchImportProfile)profile;

			gmailProfile.UserName = NormStr(edtServiceAccountEmailAddress.Text);
			gmailProfile.Password = NormStr(_privateKey);
			gmailProfile.CertificateThumbprint = NormStr(edtCertificate.Text);
			gmailProfile.TargetFolderPatternReceived = NormStr(edtInboxRelativeTargetFolder.Text);
			gmailProfile.TargetFolderPatternSentItems = NormStr(edtSentRelativeTargetFolder.Text);
			gmailProfile.IncludeSpamMail = chkIncludeSpamMail.Checked;

			// Each check names the control to associate with its result; the email must be
			// non-null and pass EmailValidator.
			Validate(gmailProfile.UserName != null && EmailValidator.IsEmailAddress(gmailProfile.UserName), edtServiceAccountEmailAddress);
			Validate(gmailProfile.TargetFolderPatternReceived != null, edtInboxRelativeTargetFolder);
			Validate(gmailProfile.TargetFolderPatternSentItems != null, edtSentRelativeTargetFolder);

			// The key has no control of its own, so its result is tied to the certificate box.
			ValidatePrivateKey(gmailProfile.Password, edtCertificate);
		}

		private void DoSuggestProfileName()
		{
			SuggestProfileName(RalviRio.Connectors.GoogleApps.SR.DisplayNameMulti + " via IMAP-SSL");
		}

		private void cmbProtocol_SelectedIndexChanged(object sender, EventArgs e)
		{
			DoSuggestProfileName();
		}

		public string GetHelpTopicId()
		{
			return "arch_googleapps_batch";
		}

		private void btnSelectCertificate_Click(object sender, EventArgs e)
		{
			string privateKey;
			string emailAddress;
			string thumbprint;

			// Fields change only when the import returns true. The key is always replaced, but
			// email and thumbprint are replaced only when non-null, so a file lacking them keeps
			// the earlier values.
			if (ConfigFileImporter.LoadConfigFromFile(this, out privateKey, out emailAddress, out thumbprint))
			{
				_privateKey = privateKey;

				if (emailAddress != null)
				{
					edtServiceAccountEmailAddress.Text = emailAddress;
				}
				if (thumbprint != null)
				{
					edtCertificate.Text = thumbprint;
				}
			}
		}

		/// <summary>
		/// A null key fails the check. A non-null key is parsed from UTF-8 bytes with a null
		/// passphrase, and any exception fails it. The parsed key is discarded; only whether
		/// parsing throws matters.
		/// </summary>
		private void ValidatePrivateKey(string privateKey, params Control[] controls)
		{
			Validate(privateKey != null, controls);

			if (privateKey != null)
			{
				try
				{
					// ReSharper disable once ReturnValueOfPureMethodIsNotUsed
					new SshPrivateKey(Encoding.UTF8.GetBytes(privateKey), null);
				}
				catch (Exception)
				{
					Validate(false, controls);
					return;
				}
			}
		}

		#region Component Designer Code

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Both panels dock Top. Docking runs from the last-added control, so
		/// pnlAuthServiceAccount, added last, sits above pnlTargetFolders.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.localizer = new ResourceLocalizer(this.components);
			this.pnlAuthServiceAccount = new System.Windows.Forms.Panel();
			this.edtServiceAccountEmailAddress = new RalviRio.Controls.MSTextBoxEx();
			this.btnSelectCertificate = new RalviRio.Controls.MSButton();
			this.lblCertificate = new RalviRio.Controls.MSLabel();
			this.lblServiceAccountEmailAddress = new RalviRio.Controls.MSLabel();
			this.edtCertificate = new RalviRio.Controls.MSTextBoxEx();
			this.pnlTargetFolders = new System.Windows.Forms.Panel();
			this.edtSentRelativeTargetFolder = new RalviRio.Controls.MSTextBox();
			this.edtInboxRelativeTargetFolder = new RalviRio.Controls.MSTextBox();
			this.lblSentRelativeTargetFolderUser = new RalviRio.Controls.MSLabel();
			this.lblSentRelativeTargetFolder = new RalviRio.Controls.MSLabel();
			this.lblInboxRelativeTargetFolderUser = new RalviRio.Controls.MSLabel();
			this.lblInboxRelativeTargetFolder = new RalviRio.Controls.MSLabel();
			this.lblOptions = new RalviRio.Controls.GroupLabel();
			this.chkIncludeSpamMail = new RalviRio.Controls.MSCheckBox();
			this.lblTargetFolders = new RalviRio.Controls.GroupLabel();
			((System.ComponentModel.ISupportInitialize)(this.localizer)).BeginInit();
			this.pnlAuthServiceAccount.SuspendLayout();
			this.pnlTargetFolders.SuspendLayout();
			this.SuspendLayout();
			// 
			// localizer
			// 
			this.localizer.ResourcePrefix = "GoogleAppsBatchImportProfileEditor_";
			this.localizer.ResourceSource = "RalviRio.Client.Profiles.UI";
			// 
			// pnlAuthServiceAccount
			// 
			this.pnlAuthServiceAccount.Controls.Add(this.edtServiceAccountEmailAddress);
			this.pnlAuthServiceAccount.Controls.Add(this.btnSelectCertificate);
			this.pnlAuthServiceAccount.Controls.Add(this.lblCertificate);
			this.pnlAuthServiceAccount.Controls.Add(this.lblServiceAccountEmailAddress);
			this.pnlAuthServiceAccount.Controls.Add(this.edtCertificate);
			this.pnlAuthServiceAccount.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnlAuthServiceAccount.Location = new System.Drawing.Point(0, 0);
			this.pnlAuthServiceAccount.Margin = new System.Windows.Forms.Padding(0);
			this.pnlAuthServiceAccount.Name = "pnlAuthServiceAccount";
			localizer.SetPropertyName(this.pnlAuthServiceAccount, "");
			localizer.SetResourceName(this.pnlAuthServiceAccount, "");
			this.pnlAuthServiceAccount.Size = new System.Drawing.Size(380, 66);
			this.pnlAuthServiceAccount.TabIndex = 0;
			// 
			// edtServiceAccountEmailAddress
			// 
			this.edtServiceAccountEmailAddress.Location = new System.Drawing.Point(103, 30);
			this.edtServiceAccountEmailAddress.Name = "edtServiceAccountEmailAddress";
			localizer.SetPropertyName(this.edtServiceAccountEmailAddress, "edtServiceAccountEmailAddress");
			this.edtServiceAccountEmailAddress.ReadOnly = true;
			localizer.SetResourceName(this.edtServiceAccountEmailAddress, "");
			this.edtServiceAccountEmailAddress.Size = new System.Drawing.Size(238, 21);
			this.edtServiceAccountEmailAddress.TabIndex = 4;
			// 
			// btnSelectCertificate
			// 
			this.btnSelectCertificate.Location = new System.Drawing.Point(347, 1);
			this.btnSelectCertificate.Name = "btnSelectCertificate";
			localizer.SetPropertyName(this.btnSelectCertificate, "btnSelectCertificate");
			localizer.SetResourceName(this.btnSelectCertificate, "");
			this.btnSelectCertificate.Size = new System.Drawing.Size(30, 23);
			this.btnSelectCertificate.TabIndex = 2;
			this.btnSelectCertificate.Text = "...";
			this.btnSelectCertificate.UseVisualStyleBackColor = true;
			this.btnSelectCertificate.Click += new System.EventHandler(this.btnSelectCertificate_Click);
			// 
			// lblCertificate
			// 
			this.lblCertificate.AutoSize = true;
			this.lblCertificate.Location = new System.Drawing.Point(0, 6);
			this.lblCertificate.Name = "lblCertificate";
			localizer.SetPropertyName(this.lblCertificate, "lblCertificate");
			localizer.SetResourceName(this.lblCertificate, "KeyID");
			this.lblCertificate.Size = new System.Drawing.Size(52, 13);
			this.lblCertificate.TabIndex = 0;
			// 
			// lblServiceAccountEmailAddress
			// 
			this.lblServiceAccountEmailAddress.AutoSize = true;
			this.lblServiceAccountEmailAddress.Location = new System.Drawing.Point(0, 33);
			this.lblServiceAccountEmailAddress.Name = "lblServiceAccountEmailAddress";
			localizer.SetPropertyName(this.lblServiceAccountEmailAddress, "lblServiceAccountEmailAddress");
			localizer.SetResourceName(this.lblServiceAccountEmailAddress, "ServiceAccountEmail");
			this.lblServiceAccountEmailAddress.Size = new System.Drawing.Size(121, 13);
			this.lblServiceAccountEmailAddress.TabIndex = 3;
			// 
			// edtCertificate
			// 
			this.edtCertificate.Location = new System.Drawing.Point(103, 3);
			this.edtCertificate.Name = "edtCertificate";
			localizer.SetPropertyName(this.edtCertificate, "edtCertificate");
			this.edtCertificate.ReadOnly = true;
			localizer.SetResourceName(this.edtCertificate, "");
			this.edtCertificate.Size = new System.Drawing.Size(238, 21);
			this.edtCertificate.TabIndex = 1;
			// 
			// pnlTargetFolders
			// 
			this.pnlTargetFolders.Controls.Add(this.edtSentRelativeTargetFolder);
			this.pnlTargetFolders.Controls.Add(this.edtInboxRelativeTargetFolder);
			this.pnlTargetFolders.Controls.Add(this.lblSentRelativeTargetFolderUser);
			this.pnlTargetFolders.Controls.Add(this.lblSentRelativeTargetFolder);
			this.pnlTargetFolders.Controls.Add(this.lblInboxRelativeTargetFolderUser);
			this.pnlTargetFolders.Controls.Add(this.lblInboxRelativeTargetFolder);
			this.pnlTargetFolders.Controls.Add(this.lblOptions);
			this.pnlTargetFolders.Controls.Add(this.chkIncludeSpamMail);
			this.pnlTargetFolders.Controls.Add(this.lblTargetFolders);
			this.pnlTargetFolders.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnlTargetFolders.Location = new System.Drawing.Point(0, 66);
			this.pnlTargetFolders.Margin = new System.Windows.Forms.Padding(0);
			this.pnlTargetFolders.Name = "pnlTargetFolders";
			localizer.SetPropertyName(this.pnlTargetFolders, "");
			localizer.SetResourceName(this.pnlTargetFolders, "");
			this.pnlTargetFolders.Size = new System.Drawing.Size(380, 146);
			this.pnlTargetFolders.TabIndex = 4;
			// 
			// edtSentRelativeTargetFolder
			// 
			this.edtSentRelativeTargetFolder.Location = new System.Drawing.Point(176, 56);
			this.edtSentRelativeTargetFolder.Name = "edtSentRelativeTargetFolder";
			localizer.SetPropertyName(this.edtSentRelativeTargetFolder, "edtSentRelativeTargetFolder");
			localizer.SetResourceName(this.edtSentRelativeTargetFolder, "");
			this.edtSentRelativeTargetFolder.Size = new System.Drawing.Size(201, 21);
			this.edtSentRelativeTargetFolder.TabIndex = 13;
			// 
			// edtInboxRelativeTargetFolder
			// 
			this.edtInboxRelativeTargetFolder.Location = new System.Drawing.Point(176, 29);
			this.edtInboxRelativeTargetFolder.Name = "edtInboxRelativeTargetFolder";
			localizer.SetPropertyName(this.edtInboxRelativeTargetFolder, "edtInboxRelativeTargetFolder");
			localizer.SetResourceName(this.edtInboxRelativeTargetFolder, "");
			this.edtInboxRelativeTargetFolder.Size = new System.Drawing.Size(201, 21);
			this.edtInboxRelativeTargetFolder.TabIndex = 10;
			// 
			// lblSentRelativeTargetFolderUser
			// 
			this.lblSentRelativeTargetFolderUser.AutoSize = true;
			this.lblSentRelativeTargetFolderUser.Location = new System.Drawing.Point(100, 59);
			this.lblSentRelativeTargetFolderUser.Name = "lblSentRelativeTargetFolderUser";
			localizer.SetPropertyName(this.lblSentRelativeTargetFolderUser, "lblSentRelativeTargetFolderUser");
			localizer.SetResourceName(this.lblSentRelativeTargetFolderUser, "SentRelativeTargetFolder2");
			this.lblSentRelativeTargetFolderUser.Size = new System.Drawing.Size(152, 13);
			this.lblSentRelativeTargetFolderUser.TabIndex = 12;
			// 
			// lblSentRelativeTargetFolder
			// 
			this.lblSentRelativeTargetFolder.AutoSize = true;
			this.lblSentRelativeTargetFolder.Location = new System.Drawing.Point(0, 59);
			this.lblSentRelativeTargetFolder.Name = "lblSentRelativeTargetFolder";
			localizer.SetPropertyName(this.lblSentRelativeTargetFolder, "lblSentRelativeTargetFolder");
			localizer.SetResourceName(this.lblSentRelativeTargetFolder, "SentRelativeTargetFolder1");
			this.lblSentRelativeTargetFolder.Size = new System.Drawing.Size(152, 13);
			this.lblSentRelativeTargetFolder.TabIndex = 11;
			// 
			// lblInboxRelativeTargetFolderUser
			// 
			this.lblInboxRelativeTargetFolderUser.AutoSize = true;
			this.lblInboxRelativeTargetFolderUser.Location = new System.Drawing.Point(100, 32);
			this.lblInboxRelativeTargetFolderUser.Name = "lblInboxRelativeTargetFolderUser";
			localizer.SetPropertyName(this.lblInboxRelativeTargetFolderUser, "lblInboxRelativeTargetFolderUser");
			localizer.SetResourceName(this.lblInboxRelativeTargetFolderUser, "InboxRelativeTargetFolder2");
			this.lblInboxRelativeTargetFolderUser.Size = new System.Drawing.Size(158, 13);
			this.lblInboxRelativeTargetFolderUser.TabIndex = 9;
			// 
			// lblInboxRelativeTargetFolder
			// 
			this.lblInboxRelativeTargetFolder.AutoSize = true;
			this.lblInboxRelativeTargetFolder.Location = new System.Drawing.Point(0, 32);
			this.lblInboxRelativeTargetFolder.Name = "lblInboxRelativeTargetFolder";
			localizer.SetPropertyName(this.lblInboxRelativeTargetFolder, "lblInboxRelativeTargetFolder");
			localizer.SetResourceName(this.lblInboxRelativeTargetFolder, "InboxRelativeTargetFolder1");
			this.lblInboxRelativeTargetFolder.Size = new System.Drawing.Size(158, 13);
			this.lblInboxRelativeTargetFolder.TabIndex = 8;
			// 
			// lblOptions
			// 
			this.lblOptions.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.lblOptions.Location = new System.Drawing.Point(0, 92);
			this.lblOptions.Margin = new System.Windows.Forms.Padding(3, 12, 3, 3);
			this.lblOptions.Name = "lblOptions";
			localizer.SetPropertyName(this.lblOptions, "lblOptions");
			localizer.SetResourceName(this.lblOptions, "Options");
			this.lblOptions.Size = new System.Drawing.Size(380, 23);
			this.lblOptions.TabIndex = 14;
			// 
			// chkIncludeSpamMail
			// 
			this.chkIncludeSpamMail.AutoSize = true;
			this.chkIncludeSpamMail.Location = new System.Drawing.Point(3, 121);
			this.chkIncludeSpamMail.Name = "chkIncludeSpamMail";
			localizer.SetPropertyName(this.chkIncludeSpamMail, "chkIncludeSpamMail");
			localizer.SetResourceName(this.chkIncludeSpamMail, "IncludeSpamMail");
			this.chkIncludeSpamMail.Size = new System.Drawing.Size(121, 17);
			this.chkIncludeSpamMail.TabIndex = 15;
			this.chkIncludeSpamMail.UseVisualStyleBackColor = true;
			// 
			// lblTargetFolders
			// 
			this.lblTargetFolders.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.lblTargetFolders.Location = new System.Drawing.Point(0, 0);
			this.lblTargetFolders.Margin = new System.Windows.Forms.Padding(3, 12, 3, 3);
			this.lblTargetFolders.Name = "lblTargetFolders";
			localizer.SetPropertyName(this.lblTargetFolders, "lblTargetFolders");
			localizer.SetResourceName(this.lblTargetFolders, "TargetFolders");
			this.lblTargetFolders.Size = new System.Drawing.Size(380, 23);
			this.lblTargetFolders.TabIndex = 0;
			// 
			// GoogleAppsBatchImportProfileEditor
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.Controls.Add(this.pnlTargetFolders);
			this.Controls.Add(this.pnlAuthServiceAccount);
			this.Name = "GoogleAppsBatchImportProfileEditor";
			localizer.SetPropertyName(this, "GoogleAppsBatchImportProfileEditor");
			localizer.SetResourceName(this, "");
			this.Size = new System.Drawing.Size(380, 212);
			((System.ComponentModel.ISupportInitialize)(this.localizer)).EndInit();
			this.pnlAuthServiceAccount.ResumeLayout(false);
			this.pnlAuthServiceAccount.PerformLayout();
			this.pnlTargetFolders.ResumeLayout(false);
			this.pnlTargetFolders.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion
	}
}
