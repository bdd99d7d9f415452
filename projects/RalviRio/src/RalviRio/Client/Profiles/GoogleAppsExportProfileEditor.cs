/*
 * Edits a GoogleAppsExportProfile in one of two login modes set by the profile's LoginType. In
 * service-account mode, a key, service account email and certificate thumbprint come from an
 * imported config file. In installed-app mode, a refresh token comes from a consent dialog.
 * ReadFromProfile loads the profile into the controls and the private secret fields, shows only
 * the panel for that mode, then calls RefreshUI; WriteToProfile writes values back and validates
 * them. The secrets never sit in a textbox, and the _googleApps flag steers the help topic, the
 * suggested name and RefreshUI.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using RalviRio.Controls;


namespace RalviRio.Client.Profiles {

	public class GoogleAppsExportProfileEditor : ProfileEditorBase, IProfileEditor {

		/// <summary>
		/// Service-account key text; it is loaded from the profile's Password or replaced by a
		/// config file import, and is checked by ValidatePrivateKey on write.
		/// </summary>
		private string _privateKey;
		private bool _googleApps;
		/// <summary>
		/// Installed-app refresh token, also kept in the profile's Password; null means not yet
		/// authorized, which RefreshUI and btnAuthorizeApp_Click both test.
		/// </summary>
		private string _googleMailRefreshToken;

		private IContainer components;
		private ResourceLocalizer localizer;
		private Panel pnlAuthInstalledApp;
		private Panel pnlAuthServiceAccount;
		private MSButton btnSelectCertificate;
		private MSLabel lblCertificate;
		private MSLabel lblServiceAccountEmailAddress;
		private MSTextBoxEx edtServiceAccountEmailAddress;
		private MSTextBoxEx edtCertificate;
		private Panel pnlAccount;
		private MSTextBoxEx edtEmailAddress;
		private MSLabel lblEmailAddress;
		private MSLabel lblAuthorizationStatus;
		private MSButton btnAuthorizeApp;

		public GoogleAppsExportProfileEditor() {

			InitializeComponent();

			// Runs after InitializeComponent so the localizer and the controls it was given exist.
			localizer.Execute(GetType().Assembly);
		}

		public override void ReadFromProfile(Profile2 profile) {

			base.ReadFromProfile(profile);

			var googleProfile = (GoogleAppsExportProfile)profile;

			_googleApps = (googleProfile.LoginType == OAuthClientType.OAuthServiceAccount);

			pnlAuthInstalledApp.Visible = (googleProfile.LoginType == OAuthClientType.OAuthInstalledApp);
			pnlAuthServiceAccount.Visible = (googleProfile.LoginType == OAuthClientType.OAuthServiceAccount);

			edtEmailAddress.Text = googleProfile.EmailAddress;

			// Password holds a different secret per mode, so only the field of the active mode is
			// loaded and the other is cleared.
			switch (googleProfile.LoginType) {
				case OAuthClientType.OAuthServiceAccount:
					edtServiceAccountEmailAddress.Text = googleProfile.UserName;
					_privateKey = googleProfile.Password;
					edtCertificate.Text = googleProfile.CertificateThumbprint;

					_googleMailRefreshToken = null;

					break;

				case OAuthClientType.OAuthInstalledApp:
					_googleMailRefreshToken = googleProfile.Password;

					edtCertificate.Text = null;
					edtServiceAccountEmailAddress.Text = null;

					break;

				default:
					throw new NotSupportedException("The requested GoogleApps login type is not yet supported.");
			}

			// Must follow the switch, because RefreshUI reads the token just set.
			RefreshUI();
		}

		public override void WriteToProfile(Profile2 profile) {

			base.WriteToProfile(profile);

			var googleProfile = (GoogleAppsExportProfile)profile;

			googleProfile.EmailAddress = NormStr(edtEmailAddress.Text);

			// Branches on the profile's stored LoginType, so the profile must already carry it.
			switch (googleProfile.LoginType) {
				case OAuthClientType.OAuthServiceAccount:
					googleProfile.UserName = NormStr(edtServiceAccountEmailAddress.Text);
					googleProfile.Password = NormStr(_privateKey);
					googleProfile.CertificateThumbprint = NormStr(edtCertificate.Text);

					Validate(googleProfile.UserName != null && EmailValidator.IsEmailAddress(googleProfile.UserName), edtServiceAccountEmailAddress);
					// Fails when the key is null or cannot be parsed; the certificate box is the
					// control passed with it.
					ValidatePrivateKey(googleProfile.Password, edtCertificate);

					break;

				case OAuthClientType.OAuthInstalledApp:
					googleProfile.Password = NormStr(_googleMailRefreshToken);
					googleProfile.UserName = null;

					// The token is only required to exist; no control is passed with it.
					Validate(googleProfile.Password != null);

					break;

				default:
					throw new NotSupportedException("The requested GoogleApps login type is not yet supported.");
			}

			// The main email address is checked for both modes, after the mode-specific checks.
			Validate(googleProfile.EmailAddress != null && EmailValidator.IsEmailAddress(googleProfile.EmailAddress), edtEmailAddress);
		}

		internal override string GetSuggestedProfileName() {

			var emailAddress = NormStr(edtEmailAddress.Text);

			if (emailAddress == null) {
				if (_googleApps) {
					return new GoogleAppsConnector().GetDisplayName();
				}
				else {
					return new GoogleMailConnector().GetDisplayName();
				}
			}

			return emailAddress;
		}

		private void btnSelectCertificate_Click(object sender, EventArgs e) {

			string privateKey;
			string serviceAccountEmail;
			string certificateThumbprint;

			// On success the key is always replaced, but email and thumbprint are only overwritten
			// when the file supplied them, so earlier values survive a partial file.
			if (ConfigFileImporter.LoadConfigFromFile(this, out privateKey, out serviceAccountEmail, out certificateThumbprint)) {
				_privateKey = privateKey;

				if (serviceAccountEmail != null) {
					edtServiceAccountEmailAddress.Text = serviceAccountEmail;
				}
				if (certificateThumbprint != null) {
					edtCertificate.Text = certificateThumbprint;
				}
			}
		}

		public override void InitializeProfileForEdit(Profile2 profile, Profile2 profileTemplate) {

			base.InitializeProfileForEdit(profile, profileTemplate);

			var gmailProfile = (GoogleAppsExportProfile)profile;
			var gmailProfileTemplate = (GoogleAppsExportProfile)profileTemplate;

			gmailProfile.LoginType = gmailProfileTemplate.LoginType;
			// The flag is derived from the template's login type here too, so the help topic and
			// suggested name reflect that mode.
			_googleApps = (gmailProfile.LoginType == OAuthClientType.OAuthServiceAccount);
		}

		public string GetHelpTopicId() {

			if (_googleApps) {
				return "expo_googleapps";
			}

			return "expo_googlemail_installed_app";
		}

		/// <summary>
		/// A null key fails; a non-null key is parsed as UTF-8 by Rebex SshPrivateKey with no
		/// passphrase, and any exception fails validation on the given controls.
		/// </summary>
		private void ValidatePrivateKey(string privateKey, params Control[] controls) {
			Validate(privateKey != null, controls);

			if (privateKey != null) {
				try {
					new Rebex.Net.SshPrivateKey(Encoding.UTF8.GetBytes(privateKey), null);
				}
				catch (Exception) {
					Validate(false, controls);
				}
			}
		}

		private void RefreshUI() {

			// Only installed-app mode uses these controls; once a token exists the email box is
			// locked so the address matches the authorized account.
			if (!_googleApps) {
				lblAuthorizationStatus.Text = _googleMailRefreshToken == null ? StringResources.GoogleMailAuthorizationRequired : StringResources.GoogleMailLoginCredentialsAvailable;
				btnAuthorizeApp.Text = _googleMailRefreshToken == null ? StringResources.GoogleMailAuthorize : StringResources.GoogleMailConnectionTest;

				edtEmailAddress.ReadOnly = (_googleMailRefreshToken != null);
			}
		}

		private bool TestGoogleMailConnection() {

			// && short-circuits, so the interactive test runs only when the host accepts the page
			// first.
			return ProfileEditorHost.InvokePageAccepting() && ProfileEditorHost.InteractiveTestWithResult();
		}

		#region - Event Handlers -

		private void btnAuthorizeApp_Click(object sender, EventArgs e) {

			if (TextNormalizer.Normalize(edtEmailAddress.Text) == null) {
				MessageDisplay.Show(this, StringResources.GoogleAppsEmailAddressMissing, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			// With a token the button tests the connection, and a failed test clears the token so
			// the next click starts authorization again.
			if (_googleMailRefreshToken != null) {
				if (!TestGoogleMailConnection()) {
					_googleMailRefreshToken = null;
				}
			}
			else {
				_googleMailRefreshToken = GoogleMailConsentDialog.AuthorizeGoogleMailAccess(this, edtEmailAddress.Text);
			}

			RefreshUI();
		}

		#endregion

		protected override void Dispose(bool disposing) {

			if (disposing && components != null) {
				components.Dispose();
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// The three panels dock to the top in reverse add order, so pnlAccount ends up first, then
		/// the service-account panel, then the installed-app panel.
		/// </summary>
		private void InitializeComponent() {
			this.components = new Container();
			this.localizer = new ResourceLocalizer(this.components);
			this.pnlAuthInstalledApp = new Panel();
			this.lblAuthorizationStatus = new MSLabel();
			this.btnAuthorizeApp = new MSButton();
			this.pnlAuthServiceAccount = new Panel();
			this.btnSelectCertificate = new MSButton();
			this.lblCertificate = new MSLabel();
			this.edtServiceAccountEmailAddress = new MSTextBoxEx();
			this.edtCertificate = new MSTextBoxEx();
			this.lblServiceAccountEmailAddress = new MSLabel();
			this.pnlAccount = new Panel();
			this.edtEmailAddress = new MSTextBoxEx();
			this.lblEmailAddress = new MSLabel();
			((ISupportInitialize)this.localizer).BeginInit();
			this.pnlAuthInstalledApp.SuspendLayout();
			this.pnlAuthServiceAccount.SuspendLayout();
			this.pnlAccount.SuspendLayout();
			this.SuspendLayout();
			// 
			// localizer
			// 
			this.localizer.ResourcePrefix = "GoogleAppsExportProfileEditor_";
			this.localizer.ResourceSource = "RalviRio.Client.Profiles.UI";
			// 
			// pnlAuthInstalledApp
			// 
			this.pnlAuthInstalledApp.Controls.Add(this.lblAuthorizationStatus);
			this.pnlAuthInstalledApp.Controls.Add(this.btnAuthorizeApp);
			this.pnlAuthInstalledApp.Dock = DockStyle.Top;
			this.pnlAuthInstalledApp.Location = new Point(0, 88);
			this.pnlAuthInstalledApp.Margin = new Padding(0);
			this.pnlAuthInstalledApp.Name = "pnlAuthInstalledApp";
			this.localizer.SetPropertyName(this.pnlAuthInstalledApp, "");
			this.localizer.SetResourceName(this.pnlAuthInstalledApp, "");
			this.pnlAuthInstalledApp.Size = new Size(380, 36);
			this.pnlAuthInstalledApp.TabIndex = 2;
			// 
			// lblAuthorizationStatus
			// 
			this.lblAuthorizationStatus.AutoSize = true;
			this.lblAuthorizationStatus.Location = new Point(100, 8);
			this.lblAuthorizationStatus.Name = "lblAuthorizationStatus";
			this.localizer.SetPropertyName(this.lblAuthorizationStatus, "");
			this.localizer.SetResourceName(this.lblAuthorizationStatus, "");
			this.lblAuthorizationStatus.Size = new Size(125, 13);
			this.lblAuthorizationStatus.TabIndex = 1;
			this.lblAuthorizationStatus.Text = "[Authorization Required]";
			// 
			// btnAuthorizeApp
			// 
			this.btnAuthorizeApp.Location = new Point(297, 3);
			this.btnAuthorizeApp.Name = "btnAuthorizeApp";
			this.localizer.SetPropertyName(this.btnAuthorizeApp, "");
			this.localizer.SetResourceName(this.btnAuthorizeApp, "");
			this.btnAuthorizeApp.Size = new Size(80, 23);
			this.btnAuthorizeApp.TabIndex = 0;
			this.btnAuthorizeApp.Text = "[Authorize]";
			this.btnAuthorizeApp.UseVisualStyleBackColor = true;
			this.btnAuthorizeApp.Click += new EventHandler(this.btnAuthorizeApp_Click);
			// 
			// pnlAuthServiceAccount
			// 
			this.pnlAuthServiceAccount.Controls.Add(this.btnSelectCertificate);
			this.pnlAuthServiceAccount.Controls.Add(this.lblCertificate);
			this.pnlAuthServiceAccount.Controls.Add(this.edtServiceAccountEmailAddress);
			this.pnlAuthServiceAccount.Controls.Add(this.edtCertificate);
			this.pnlAuthServiceAccount.Controls.Add(this.lblServiceAccountEmailAddress);
			this.pnlAuthServiceAccount.Dock = DockStyle.Top;
			this.pnlAuthServiceAccount.Location = new Point(0, 23);
			this.pnlAuthServiceAccount.Margin = new Padding(0);
			this.pnlAuthServiceAccount.Name = "pnlAuthServiceAccount";
			this.localizer.SetPropertyName(this.pnlAuthServiceAccount, "");
			this.localizer.SetResourceName(this.pnlAuthServiceAccount, "");
			this.pnlAuthServiceAccount.Size = new Size(380, 65);
			this.pnlAuthServiceAccount.TabIndex = 1;
			// 
			// btnSelectCertificate
			// 
			this.btnSelectCertificate.Location = new Point(347, 1);
			this.btnSelectCertificate.Name = "btnSelectCertificate";
			this.localizer.SetPropertyName(this.btnSelectCertificate, "");
			this.localizer.SetResourceName(this.btnSelectCertificate, "");
			this.btnSelectCertificate.Size = new Size(30, 23);
			this.btnSelectCertificate.TabIndex = 2;
			this.btnSelectCertificate.Text = "...";
			this.btnSelectCertificate.UseVisualStyleBackColor = true;
			this.btnSelectCertificate.Click += new EventHandler(this.btnSelectCertificate_Click);
			// 
			// lblCertificate
			// 
			this.lblCertificate.AutoSize = true;
			this.lblCertificate.Location = new Point(0, 6);
			this.lblCertificate.Name = "lblCertificate";
			this.localizer.SetPropertyName(this.lblCertificate, "");
			this.localizer.SetResourceName(this.lblCertificate, "KeyID");
			this.lblCertificate.Size = new Size(52, 13);
			this.lblCertificate.TabIndex = 0;
			// 
			// edtServiceAccountEmailAddress
			// 
			this.edtServiceAccountEmailAddress.BackColor = SystemColors.Control;
			this.edtServiceAccountEmailAddress.Location = new Point(103, 30);
			this.edtServiceAccountEmailAddress.Name = "edtServiceAccountEmailAddress";
			this.localizer.SetPropertyName(this.edtServiceAccountEmailAddress, "");
			this.edtServiceAccountEmailAddress.ReadOnly = true;
			this.localizer.SetResourceName(this.edtServiceAccountEmailAddress, "");
			this.edtServiceAccountEmailAddress.Size = new Size(274, 21);
			this.edtServiceAccountEmailAddress.TabIndex = 4;
			// 
			// edtCertificate
			// 
			this.edtCertificate.BackColor = SystemColors.Control;
			this.edtCertificate.Location = new Point(103, 3);
			this.edtCertificate.Name = "edtCertificate";
			this.localizer.SetPropertyName(this.edtCertificate, "");
			this.edtCertificate.ReadOnly = true;
			this.localizer.SetResourceName(this.edtCertificate, "");
			this.edtCertificate.Size = new Size(238, 21);
			this.edtCertificate.TabIndex = 1;
			// 
			// lblServiceAccountEmailAddress
			// 
			this.lblServiceAccountEmailAddress.AutoSize = true;
			this.lblServiceAccountEmailAddress.Location = new Point(0, 33);
			this.lblServiceAccountEmailAddress.Name = "lblServiceAccountEmailAddress";
			this.localizer.SetPropertyName(this.lblServiceAccountEmailAddress, "");
			this.localizer.SetResourceName(this.lblServiceAccountEmailAddress, "ServiceAccountEmail");
			this.lblServiceAccountEmailAddress.Size = new Size(121, 13);
			this.lblServiceAccountEmailAddress.TabIndex = 3;
			// 
			// pnlAccount
			// 
			this.pnlAccount.Controls.Add(this.edtEmailAddress);
			this.pnlAccount.Controls.Add(this.lblEmailAddress);
			this.pnlAccount.Dock = DockStyle.Top;
			this.pnlAccount.Location = new Point(0, 0);
			this.pnlAccount.Margin = new Padding(0);
			this.pnlAccount.Name = "pnlAccount";
			this.localizer.SetPropertyName(this.pnlAccount, "");
			this.localizer.SetResourceName(this.pnlAccount, "");
			this.pnlAccount.Size = new Size(380, 23);
			this.pnlAccount.TabIndex = 0;
			// 
			// edtEmailAddress
			// 
			this.edtEmailAddress.Location = new Point(103, 0);
			this.edtEmailAddress.Name = "edtEmailAddress";
			this.localizer.SetPropertyName(this.edtEmailAddress, "");
			this.localizer.SetResourceName(this.edtEmailAddress, "");
			this.edtEmailAddress.Size = new Size(274, 21);
			this.edtEmailAddress.TabIndex = 1;
			// 
			// lblEmailAddress
			// 
			this.lblEmailAddress.AutoSize = true;
			this.lblEmailAddress.Location = new Point(0, 3);
			this.lblEmailAddress.Name = "lblEmailAddress";
			this.localizer.SetPropertyName(this.lblEmailAddress, "");
			this.localizer.SetResourceName(this.lblEmailAddress, "cm:EmailAddress");
			this.lblEmailAddress.Size = new Size(103, 13);
			this.lblEmailAddress.TabIndex = 0;
			// 
			// GoogleAppsExportProfileEditor
			// 
			this.AutoScaleDimensions = new SizeF(96F, 96F);
			this.AutoScaleMode = AutoScaleMode.Dpi;
			this.Controls.Add(this.pnlAuthInstalledApp);
			this.Controls.Add(this.pnlAuthServiceAccount);
			this.Controls.Add(this.pnlAccount);
			this.Name = "GoogleAppsExportProfileEditor";
			this.localizer.SetPropertyName(this, "");
			this.localizer.SetResourceName(this, "");
			this.Size = new Size(380, 146);
			((ISupportInitialize)this.localizer).EndInit();
			this.pnlAuthInstalledApp.ResumeLayout(false);
			this.pnlAuthInstalledApp.PerformLayout();
			this.pnlAuthServiceAccount.ResumeLayout(false);
			this.pnlAuthServiceAccount.PerformLayout();
			this.pnlAccount.ResumeLayout(false);
			this.pnlAccount.PerformLayout();
			this.ResumeLayout(false);
		}
	}
}
