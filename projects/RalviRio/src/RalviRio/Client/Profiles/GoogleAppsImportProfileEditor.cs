/*
 * A WinForms editor page that copies a GoogleAppsImportProfile into its controls and back, in one
 * of two modes chosen by the profile's LoginType. In service-account mode, a private key loaded
 * from a config file stays hidden in a field and only its thumbprint is shown. In installed-app
 * mode, a refresh token comes from a consent dialog, and the page shows whether one is present.
 * ReadFromProfile fills the controls and the hidden fields, and WriteToProfile writes them back
 * before validating. InitializeProfileForEdit and ReadFromProfile both set the mode flag that the
 * panels, help topic and suggested name depend on.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;
using RalviRio.Controls;
using Rebex.Net;

namespace RalviRio.Client.Profiles
{
	/// <summary>
	/// User interface for editing a <see cref="GoogleAppsImportProfile"/>.
	/// </summary>
	public class GoogleAppsImportProfileEditor : ProfileEditorBase, IHelpTopicProvider
	{
		/// <summary>
		/// Service-account key text, set by ReadFromProfile or the certificate button and written
		/// to Password by WriteToProfile; it is never put into a control.
		/// </summary>
		private string _privateKey;
		/// <summary>
		/// True only for OAuthServiceAccount; any other login type counts as installed-app mode for
		/// the help topic, suggested name and RefreshUI.
		/// </summary>
		private bool _googleApps;
		/// <summary>
		/// Installed-app refresh token; null means not yet authorized, which drives the status
		/// label, the button text and the lock on the email box.
		/// </summary>
		private string _googleMailRefreshToken;
		private System.Windows.Forms.Panel pnlAccount;
		private RalviRio.Controls.MSTextBoxEx edtEmailAddress;
		private RalviRio.Controls.MSLabel lblEmailAddress;
		private System.Windows.Forms.Panel pnlAuthServiceAccount;
		private RalviRio.Controls.MSButton btnSelectCertificate;
		private RalviRio.Controls.MSLabel lblCertificate;
		private RalviRio.Controls.MSLabel lblServiceAccountEmailAddress;
		private RalviRio.Controls.MSTextBoxEx edtServiceAccountEmailAddress;
		private RalviRio.Controls.MSTextBoxEx edtCertificate;
		private System.Windows.Forms.Panel pnlAuthInstalledApp;
		private RalviRio.Controls.MSButton btnAuthorizeApp;
		private System.Windows.Forms.Panel pnlTargetFolders;
		private RalviRio.Controls.GroupLabel lblTargetFolders;
		private RalviRio.Controls.MSTextBox edtSentRelativeTargetFolder;
		private RalviRio.Controls.MSTextBox edtInboxRelativeTargetFolder;
		private RalviRio.Controls.MSLabel lblSentRelativeTargetFolderUser;
		private RalviRio.Controls.MSLabel lblSentRelativeTargetFolder;
		private RalviRio.Controls.MSLabel lblInboxRelativeTargetFolderUser;
		private RalviRio.Controls.MSLabel lblInboxRelativeTargetFolder;
		private RalviRio.Controls.MSLabel lblAuthorizationStatus;
		private System.Windows.Forms.Panel pnlOptions;
		private RalviRio.Controls.GroupLabel lblOptions;
		private RalviRio.Controls.MSCheckBox chkIncludeSpamMail;

		/// <summary>Designer support - no direct access</summary>
		private IContainer components = null;
		private ResourceLocalizer localizer;

		/// <summary>
		/// Initializes a new instance of the <see cref="GoogleAppsImportProfileEditor"/> class.
		/// </summary>
		public GoogleAppsImportProfileEditor()
		{
			InitializeComponent();
			// Needs InitializeComponent first, because that is where localizer is created.
			localizer.Execute(GetType().Assembly);
		}

		/// <summary>
		/// Update the dialog to reflect the state of the <paramref name="profile"/>.
		/// </summary>
		/// <param name="profile">Profile whose settings to apply to the dialog.</param>
		/// <exception cref="InvalidCastException">If the <paramref name="profile"/> is of an invalid type.</exception>
		public override void ReadFromProfile(Profile2 profile)
		{
			base.ReadFromProfile(profile);

			var settings = (GoogleAppsImportProfile)profile;

			_googleApps = settings.LoginType == OAuthClientType.OAuthServiceAccount;

			// The two auth panels are exclusive, and the target-folder panel appears only in
			// service-account mode.
			pnlAuthInstalledApp.Visible = settings.LoginType == OAuthClientType.OAuthInstalledApp;
			pnlAuthServiceAccount.Visible = _googleApps;
			pnlTargetFolders.Visible = _googleApps;

			edtEmailAddress.Text = settings.EmailAddress;

			edtInboxRelativeTargetFolder.Text = settings.TargetFolderPatternReceived;
			edtSentRelativeTargetFolder.Text = settings.TargetFolderPatternSentItems;
			chkIncludeSpamMail.Checked = settings.IncludeSpamMail;

			switch (settings.LoginType)
			{
				case OAuthClientType.OAuthServiceAccount:
					edtServiceAccountEmailAddress.Text = settings.UserName;
					// Show only the thumbprint to the user - the actual private key is kept separately.
					_privateKey = settings.Password;
					edtCertificate.Text = settings.CertificateThumbprint;
					// Clears the other mode's state so a token from an earlier read cannot survive
					// a switch to a service-account profile.
					_googleMailRefreshToken = null;
					break;
				case OAuthClientType.OAuthInstalledApp:
					// In installed-app mode, Password stores the refresh token instead.
					_googleMailRefreshToken = settings.Password;
					edtCertificate.Text = null;
					edtServiceAccountEmailAddress.Text = null;
					break;
				default:
					throw new NotSupportedException("The requested GoogleApps login type is not yet supported.");
			}

			// Must run after the token is set, since RefreshUI reads it to pick the label and
			// button texts.
			RefreshUI();
		}

		/// <summary>
		/// Write settings from the dialog to an <see cref="Profile2"/> object.
		/// </summary>
		/// <param name="profile">Profile to which the dialog settings should be applied.</param>
		/// <exception cref="InvalidCastException">If the <paramref name="profile"/> is of an invalid type.</exception>
		public override void WriteToProfile(Profile2 profile)
		{
			base.WriteToProfile(profile);

			var settings = (GoogleAppsImportProfile)profile;

			settings.EmailAddress = NormStr(edtEmailAddress.Text);

			settings.TargetFolderPatternReceived = NormStr(edtInboxRelativeTargetFolder.Text);
			settings.TargetFolderPatternSentItems = NormStr(edtSentRelativeTargetFolder.Text);
			settings.IncludeSpamMail = chkIncludeSpamMail.Checked;

			switch (settings.LoginType)
			{
				case OAuthClientType.OAuthServiceAccount:
					settings.UserName = NormStr(edtServiceAccountEmailAddress.Text);
					// The key comes from the hidden field, not from edtCertificate.
					settings.Password = NormStr(_privateKey);
					settings.CertificateThumbprint = NormStr(edtCertificate.Text);

					// Service-account mode needs a well-formed account address and a key that
					// parses; see ValidatePrivateKey.
					Validate(settings.UserName != null && EmailValidator.IsEmailAddress(settings.UserName), edtServiceAccountEmailAddress);
					ValidatePrivateKey(settings.Password, edtCertificate);
					break;
				case OAuthClientType.OAuthInstalledApp:
					settings.Password = NormStr(_googleMailRefreshToken);
					settings.UserName = null;

					// Fails when no token was ever obtained, for example if Authorize was never
					// used.
					Validate(settings.Password != null);
					break;
				default:
					throw new NotSupportedException("The requested GoogleApps login type is not yet supported.");
			}

			// These checks run in both modes, so the folder patterns must be non-null even in
			// installed-app mode, where their panel is hidden.
			Validate(settings.EmailAddress != null && EmailValidator.IsEmailAddress(settings.EmailAddress), edtEmailAddress);
			Validate(settings.TargetFolderPatternReceived != null, edtInboxRelativeTargetFolder);
			Validate(settings.TargetFolderPatternSentItems != null, edtSentRelativeTargetFolder);
		}

		internal override string GetSuggestedProfileName()
		{
			var emailAddress = NormStr(edtEmailAddress.Text);
			// When no address is entered, the name falls back to the connector display name for
			// the current mode.
			if (emailAddress == null)
			{
				return _googleApps ? new GoogleAppsConnector().GetDisplayName() : new GoogleMailConnector().GetDisplayName();
			}

			return emailAddress;
		}

		public string GetHelpTopicId()
		{
			return _googleApps ? "arch_googleapps" : "arch_googlemail_installed_app";
		}

		private void btnSelectCertificate_Click(object sender, EventArgs e)
		{
			string privateKey;
			string serviceAccountEmailAddress;
			string certificateThumbprint;
			// If the import returns false, nothing changes. On success the key is always replaced,
			// but the address and thumbprint are overwritten only when the file supplied them.
			if (ConfigFileImporter.LoadConfigFromFile(this, out privateKey, out serviceAccountEmailAddress, out certificateThumbprint))
			{
				_privateKey = privateKey;
				if (serviceAccountEmailAddress != null)
				{
					edtServiceAccountEmailAddress.Text = serviceAccountEmailAddress;
				}
				if (certificateThumbprint != null)
				{
					edtCertificate.Text = certificateThumbprint;
				}
			}
		}

		private void RefreshUI()
		{
			if (!_googleApps)
			{
				lblAuthorizationStatus.Text = _googleMailRefreshToken == null
					? StringResources.GoogleMailAuthorizationRequired
					: StringResources.GoogleMailLoginCredentialsAvailable;
				btnAuthorizeApp.Text = _googleMailRefreshToken == null ? StringResources.GoogleMailAuthorize : StringResources.GoogleMailConnectionTest;
				// Locks the address once a token exists, because the token was requested for the
				// address typed at that moment.
				edtEmailAddress.ReadOnly = _googleMailRefreshToken != null;
			}
		}

		private bool TestGoogleMailConnection()
		{
			// Short-circuits, so the interactive test runs only when the host accepts the page
			// first.
			return ProfileEditorHost.InvokePageAccepting() && ProfileEditorHost.InteractiveTestWithResult();
		}

		private void btnAuthorizeApp_Click(object sender, EventArgs e)
		{
			// An address is required in both branches, because the consent dialog is given it.
			if (TextNormalizer.Normalize(edtEmailAddress.Text) == null)
			{
				MessageDisplay.Show(this, StringResources.GoogleAppsEmailAddressMissing, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			// With a token the button acts as a connection test, and a failed test drops the token
			// so the next click asks for consent again.
			if (_googleMailRefreshToken != null)
			{
				if (!TestGoogleMailConnection())
				{
					_googleMailRefreshToken = null;
				}
			}
			else
			{
				// Whatever the dialog returns, null included, becomes the token, and RefreshUI
				// then shows the matching state.
				_googleMailRefreshToken = GoogleMailConsentDialog.AuthorizeGoogleMailAccess(this, edtEmailAddress.Text);
			}

			RefreshUI();
		}

		public override void InitializeProfileForEdit(Profile2 profile, Profile2 profileTemplate)
		{
			base.InitializeProfileForEdit(profile, profileTemplate);

			var settings = (GoogleAppsImportProfile) profile;
			var templateSettings = (GoogleAppsImportProfile) profileTemplate;

			// The login type is copied from the template, and the mode flag is set here so the
			// help topic and suggested name are right before the profile is read.
			settings.LoginType = templateSettings.LoginType;
			_googleApps = settings.LoginType == OAuthClientType.OAuthServiceAccount;
		}

		private void ValidatePrivateKey(string privateKey, params Control[] controls)
		{
			// A null key fails. A non-null key is parsed from its UTF-8 bytes with no passphrase,
			// and any exception becomes a validation failure on the given controls. The parsed key
			// object itself is discarded.
			Validate(privateKey != null, controls);
			if (privateKey != null)
			{
				try
				{
					var key = new SshPrivateKey(Encoding.UTF8.GetBytes(privateKey), (string)null);
				}
				catch (Exception)
				{
					Validate(false, controls);
				}
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Disposes the designer container, which owns localizer.
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            this.localizer = new ResourceLocalizer(this.components);
            this.pnlAccount = new System.Windows.Forms.Panel();
            this.edtEmailAddress = new RalviRio.Controls.MSTextBoxEx();
            this.lblEmailAddress = new RalviRio.Controls.MSLabel();
            this.pnlAuthServiceAccount = new System.Windows.Forms.Panel();
            this.btnSelectCertificate = new RalviRio.Controls.MSButton();
            this.lblCertificate = new RalviRio.Controls.MSLabel();
            this.edtServiceAccountEmailAddress = new RalviRio.Controls.MSTextBoxEx();
            this.edtCertificate = new RalviRio.Controls.MSTextBoxEx();
            this.lblServiceAccountEmailAddress = new RalviRio.Controls.MSLabel();
            this.pnlAuthInstalledApp = new System.Windows.Forms.Panel();
            this.lblAuthorizationStatus = new RalviRio.Controls.MSLabel();
            this.btnAuthorizeApp = new RalviRio.Controls.MSButton();
            this.pnlTargetFolders = new System.Windows.Forms.Panel();
            this.edtSentRelativeTargetFolder = new RalviRio.Controls.MSTextBox();
            this.edtInboxRelativeTargetFolder = new RalviRio.Controls.MSTextBox();
            this.lblSentRelativeTargetFolderUser = new RalviRio.Controls.MSLabel();
            this.lblSentRelativeTargetFolder = new RalviRio.Controls.MSLabel();
            this.lblInboxRelativeTargetFolderUser = new RalviRio.Controls.MSLabel();
            this.lblInboxRelativeTargetFolder = new RalviRio.Controls.MSLabel();
            this.lblTargetFolders = new RalviRio.Controls.GroupLabel();
            this.pnlOptions = new System.Windows.Forms.Panel();
            this.lblOptions = new RalviRio.Controls.GroupLabel();
            this.chkIncludeSpamMail = new RalviRio.Controls.MSCheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.localizer)).BeginInit();
            this.pnlAccount.SuspendLayout();
            this.pnlAuthServiceAccount.SuspendLayout();
            this.pnlAuthInstalledApp.SuspendLayout();
            this.pnlTargetFolders.SuspendLayout();
            this.pnlOptions.SuspendLayout();
            this.SuspendLayout();
            // 
            // localizer
            // 
            this.localizer.ResourcePrefix = "GoogleAppsImportProfileEditor_";
            this.localizer.ResourceSource = "RalviRio.Client.Profiles.UI";
            // 
            // pnlAccount
            // 
            this.pnlAccount.Controls.Add(this.edtEmailAddress);
            this.pnlAccount.Controls.Add(this.lblEmailAddress);
            this.pnlAccount.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlAccount.Location = new System.Drawing.Point(0, 0);
            this.pnlAccount.Margin = new System.Windows.Forms.Padding(0);
            this.pnlAccount.Name = "pnlAccount";
            this.localizer.SetPropertyName(this.pnlAccount, "");
            this.localizer.SetResourceName(this.pnlAccount, "");
            this.pnlAccount.Size = new System.Drawing.Size(380, 23);
            this.pnlAccount.TabIndex = 0;
            // 
            // edtEmailAddress
            // 
            this.edtEmailAddress.Location = new System.Drawing.Point(103, 0);
            this.edtEmailAddress.Name = "edtEmailAddress";
            this.localizer.SetPropertyName(this.edtEmailAddress, "");
            this.localizer.SetResourceName(this.edtEmailAddress, "");
            this.edtEmailAddress.Size = new System.Drawing.Size(274, 21);
            this.edtEmailAddress.TabIndex = 1;
            // 
            // lblEmailAddress
            // 
            this.lblEmailAddress.AutoSize = true;
            this.lblEmailAddress.Location = new System.Drawing.Point(0, 3);
            this.lblEmailAddress.Name = "lblEmailAddress";
            this.localizer.SetPropertyName(this.lblEmailAddress, "");
            this.localizer.SetResourceName(this.lblEmailAddress, "cm:EmailAddress");
            this.lblEmailAddress.Size = new System.Drawing.Size(103, 13);
            this.lblEmailAddress.TabIndex = 0;
            // 
            // pnlAuthServiceAccount
            // 
            this.pnlAuthServiceAccount.Controls.Add(this.btnSelectCertificate);
            this.pnlAuthServiceAccount.Controls.Add(this.lblCertificate);
            this.pnlAuthServiceAccount.Controls.Add(this.edtServiceAccountEmailAddress);
            this.pnlAuthServiceAccount.Controls.Add(this.edtCertificate);
            this.pnlAuthServiceAccount.Controls.Add(this.lblServiceAccountEmailAddress);
            this.pnlAuthServiceAccount.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlAuthServiceAccount.Location = new System.Drawing.Point(0, 23);
            this.pnlAuthServiceAccount.Margin = new System.Windows.Forms.Padding(0);
            this.pnlAuthServiceAccount.Name = "pnlAuthServiceAccount";
            this.localizer.SetPropertyName(this.pnlAuthServiceAccount, "");
            this.localizer.SetResourceName(this.pnlAuthServiceAccount, "");
            this.pnlAuthServiceAccount.Size = new System.Drawing.Size(380, 65);
            this.pnlAuthServiceAccount.TabIndex = 1;
            // 
            // btnSelectCertificate
            // 
            this.btnSelectCertificate.Location = new System.Drawing.Point(347, 1);
            this.btnSelectCertificate.Name = "btnSelectCertificate";
            this.localizer.SetPropertyName(this.btnSelectCertificate, "");
            this.localizer.SetResourceName(this.btnSelectCertificate, "");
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
            this.localizer.SetPropertyName(this.lblCertificate, "");
            this.localizer.SetResourceName(this.lblCertificate, "KeyID");
            this.lblCertificate.Size = new System.Drawing.Size(52, 13);
            this.lblCertificate.TabIndex = 0;
            // 
            // edtServiceAccountEmailAddress
            // 
            this.edtServiceAccountEmailAddress.Location = new System.Drawing.Point(103, 30);
            this.edtServiceAccountEmailAddress.Name = "edtServiceAccountEmailAddress";
            this.localizer.SetPropertyName(this.edtServiceAccountEmailAddress, "");
            this.edtServiceAccountEmailAddress.ReadOnly = true;
            this.localizer.SetResourceName(this.edtServiceAccountEmailAddress, "");
            this.edtServiceAccountEmailAddress.Size = new System.Drawing.Size(274, 21);
            this.edtServiceAccountEmailAddress.TabIndex = 4;
            // 
            // edtCertificate
            // 
            this.edtCertificate.Location = new System.Drawing.Point(103, 3);
            this.edtCertificate.Name = "edtCertificate";
            this.localizer.SetPropertyName(this.edtCertificate, "");
            this.edtCertificate.ReadOnly = true;
            this.localizer.SetResourceName(this.edtCertificate, "");
            this.edtCertificate.Size = new System.Drawing.Size(238, 21);
            this.edtCertificate.TabIndex = 1;
            // 
            // lblServiceAccountEmailAddress
            // 
            this.lblServiceAccountEmailAddress.AutoSize = true;
            this.lblServiceAccountEmailAddress.Location = new System.Drawing.Point(0, 33);
            this.lblServiceAccountEmailAddress.Name = "lblServiceAccountEmailAddress";
            this.localizer.SetPropertyName(this.lblServiceAccountEmailAddress, "");
            this.localizer.SetResourceName(this.lblServiceAccountEmailAddress, "ServiceAccountEmail");
            this.lblServiceAccountEmailAddress.Size = new System.Drawing.Size(121, 13);
            this.lblServiceAccountEmailAddress.TabIndex = 3;
            // 
            // pnlAuthInstalledApp
            // 
            this.pnlAuthInstalledApp.Controls.Add(this.lblAuthorizationStatus);
            this.pnlAuthInstalledApp.Controls.Add(this.btnAuthorizeApp);
            this.pnlAuthInstalledApp.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlAuthInstalledApp.Location = new System.Drawing.Point(0, 88);
            this.pnlAuthInstalledApp.Margin = new System.Windows.Forms.Padding(0);
            this.pnlAuthInstalledApp.Name = "pnlAuthInstalledApp";
            this.localizer.SetPropertyName(this.pnlAuthInstalledApp, "");
            this.localizer.SetResourceName(this.pnlAuthInstalledApp, "");
            this.pnlAuthInstalledApp.Size = new System.Drawing.Size(380, 36);
            this.pnlAuthInstalledApp.TabIndex = 2;
            // 
            // lblAuthorizationStatus
            // 
            this.lblAuthorizationStatus.AutoSize = true;
            this.lblAuthorizationStatus.Location = new System.Drawing.Point(100, 8);
            this.lblAuthorizationStatus.Name = "lblAuthorizationStatus";
            this.localizer.SetPropertyName(this.lblAuthorizationStatus, "");
            this.localizer.SetResourceName(this.lblAuthorizationStatus, "");
            this.lblAuthorizationStatus.Size = new System.Drawing.Size(125, 13);
            this.lblAuthorizationStatus.TabIndex = 3;
            this.lblAuthorizationStatus.Text = "[Authorization Required]";
            // 
            // btnAuthorizeApp
            // 
            this.btnAuthorizeApp.Location = new System.Drawing.Point(297, 3);
            this.btnAuthorizeApp.Name = "btnAuthorizeApp";
            this.localizer.SetPropertyName(this.btnAuthorizeApp, "");
            this.localizer.SetResourceName(this.btnAuthorizeApp, "");
            this.btnAuthorizeApp.Size = new System.Drawing.Size(80, 23);
            this.btnAuthorizeApp.TabIndex = 2;
            this.btnAuthorizeApp.Text = "[Authorize]";
            this.btnAuthorizeApp.UseVisualStyleBackColor = true;
            this.btnAuthorizeApp.Click += new System.EventHandler(this.btnAuthorizeApp_Click);
            // 
            // pnlTargetFolders
            // 
            this.pnlTargetFolders.Controls.Add(this.edtSentRelativeTargetFolder);
            this.pnlTargetFolders.Controls.Add(this.edtInboxRelativeTargetFolder);
            this.pnlTargetFolders.Controls.Add(this.lblSentRelativeTargetFolderUser);
            this.pnlTargetFolders.Controls.Add(this.lblSentRelativeTargetFolder);
            this.pnlTargetFolders.Controls.Add(this.lblInboxRelativeTargetFolderUser);
            this.pnlTargetFolders.Controls.Add(this.lblInboxRelativeTargetFolder);
            this.pnlTargetFolders.Controls.Add(this.lblTargetFolders);
            this.pnlTargetFolders.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlTargetFolders.Location = new System.Drawing.Point(0, 124);
            this.pnlTargetFolders.Margin = new System.Windows.Forms.Padding(0);
            this.pnlTargetFolders.Name = "pnlTargetFolders";
            this.localizer.SetPropertyName(this.pnlTargetFolders, "");
            this.localizer.SetResourceName(this.pnlTargetFolders, "");
            this.pnlTargetFolders.Size = new System.Drawing.Size(380, 93);
            this.pnlTargetFolders.TabIndex = 3;
            // 
            // edtSentRelativeTargetFolder
            // 
            this.edtSentRelativeTargetFolder.Location = new System.Drawing.Point(176, 56);
            this.edtSentRelativeTargetFolder.Name = "edtSentRelativeTargetFolder";
            this.localizer.SetPropertyName(this.edtSentRelativeTargetFolder, "");
            this.localizer.SetResourceName(this.edtSentRelativeTargetFolder, "");
            this.edtSentRelativeTargetFolder.Size = new System.Drawing.Size(201, 21);
            this.edtSentRelativeTargetFolder.TabIndex = 13;
            // 
            // edtInboxRelativeTargetFolder
            // 
            this.edtInboxRelativeTargetFolder.Location = new System.Drawing.Point(176, 29);
            this.edtInboxRelativeTargetFolder.Name = "edtInboxRelativeTargetFolder";
            this.localizer.SetPropertyName(this.edtInboxRelativeTargetFolder, "");
            this.localizer.SetResourceName(this.edtInboxRelativeTargetFolder, "");
            this.edtInboxRelativeTargetFolder.Size = new System.Drawing.Size(201, 21);
            this.edtInboxRelativeTargetFolder.TabIndex = 10;
            // 
            // lblSentRelativeTargetFolderUser
            // 
            this.lblSentRelativeTargetFolderUser.AutoSize = true;
            this.lblSentRelativeTargetFolderUser.Location = new System.Drawing.Point(100, 59);
            this.lblSentRelativeTargetFolderUser.Name = "lblSentRelativeTargetFolderUser";
            this.localizer.SetPropertyName(this.lblSentRelativeTargetFolderUser, "");
            this.localizer.SetResourceName(this.lblSentRelativeTargetFolderUser, "SentRelativeTargetFolder2");
            this.lblSentRelativeTargetFolderUser.Size = new System.Drawing.Size(152, 13);
            this.lblSentRelativeTargetFolderUser.TabIndex = 12;
            // 
            // lblSentRelativeTargetFolder
            // 
            this.lblSentRelativeTargetFolder.AutoSize = true;
            this.lblSentRelativeTargetFolder.Location = new System.Drawing.Point(0, 59);
            this.lblSentRelativeTargetFolder.Name = "lblSentRelativeTargetFolder";
            this.localizer.SetPropertyName(this.lblSentRelativeTargetFolder, "");
            this.localizer.SetResourceName(this.lblSentRelativeTargetFolder, "SentRelativeTargetFolder1");
            this.lblSentRelativeTargetFolder.Size = new System.Drawing.Size(152, 13);
            this.lblSentRelativeTargetFolder.TabIndex = 11;
            // 
            // lblInboxRelativeTargetFolderUser
            // 
            this.lblInboxRelativeTargetFolderUser.AutoSize = true;
            this.lblInboxRelativeTargetFolderUser.Location = new System.Drawing.Point(100, 32);
            this.lblInboxRelativeTargetFolderUser.Name = "lblInboxRelativeTargetFolderUser";
            this.localizer.SetPropertyName(this.lblInboxRelativeTargetFolderUser, "");
            this.localizer.SetResourceName(this.lblInboxRelativeTargetFolderUser, "InboxRelativeTargetFolder2");
            this.lblInboxRelativeTargetFolderUser.Size = new System.Drawing.Size(158, 13);
            this.lblInboxRelativeTargetFolderUser.TabIndex = 9;
            // 
            // lblInboxRelativeTargetFolder
            // 
            this.lblInboxRelativeTargetFolder.AutoSize = true;
            this.lblInboxRelativeTargetFolder.Location = new System.Drawing.Point(0, 32);
            this.lblInboxRelativeTargetFolder.Name = "lblInboxRelativeTargetFolder";
            this.localizer.SetPropertyName(this.lblInboxRelativeTargetFolder, "");
            this.localizer.SetResourceName(this.lblInboxRelativeTargetFolder, "InboxRelativeTargetFolder1");
            this.lblInboxRelativeTargetFolder.Size = new System.Drawing.Size(158, 13);
            this.lblInboxRelativeTargetFolder.TabIndex = 8;
            // 
            // lblTargetFolders
            // 
            this.lblTargetFolders.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblTargetFolders.Location = new System.Drawing.Point(0, 0);
            this.lblTargetFolders.Margin = new System.Windows.Forms.Padding(3, 12, 3, 3);
            this.lblTargetFolders.Name = "lblTargetFolders";
            this.localizer.SetPropertyName(this.lblTargetFolders, "");
            this.localizer.SetResourceName(this.lblTargetFolders, "TargetFolders");
            this.lblTargetFolders.Size = new System.Drawing.Size(380, 23);
            this.lblTargetFolders.TabIndex = 0;
            // 
            // pnlOptions
            // 
            this.pnlOptions.Controls.Add(this.lblOptions);
            this.pnlOptions.Controls.Add(this.chkIncludeSpamMail);
            this.pnlOptions.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlOptions.Location = new System.Drawing.Point(0, 217);
            this.pnlOptions.Name = "pnlOptions";
            this.localizer.SetPropertyName(this.pnlOptions, "");
            this.localizer.SetResourceName(this.pnlOptions, "");
            this.pnlOptions.Size = new System.Drawing.Size(380, 55);
            this.pnlOptions.TabIndex = 4;
            // 
            // lblOptions
            // 
            this.lblOptions.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblOptions.Location = new System.Drawing.Point(0, 0);
            this.lblOptions.Margin = new System.Windows.Forms.Padding(3, 12, 3, 3);
            this.lblOptions.Name = "lblOptions";
            this.localizer.SetPropertyName(this.lblOptions, "");
            this.localizer.SetResourceName(this.lblOptions, "Options");
            this.lblOptions.Size = new System.Drawing.Size(380, 23);
            this.lblOptions.TabIndex = 16;
            // 
            // chkIncludeSpamMail
            // 
            this.chkIncludeSpamMail.AutoSize = true;
            this.chkIncludeSpamMail.Location = new System.Drawing.Point(3, 29);
            this.chkIncludeSpamMail.Name = "chkIncludeSpamMail";
            this.localizer.SetPropertyName(this.chkIncludeSpamMail, "");
            this.localizer.SetResourceName(this.chkIncludeSpamMail, "IncludeSpamMail");
            this.chkIncludeSpamMail.Size = new System.Drawing.Size(121, 17);
            this.chkIncludeSpamMail.TabIndex = 15;
            this.chkIncludeSpamMail.UseVisualStyleBackColor = true;
            // 
            // GoogleAppsImportProfileEditor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.pnlOptions);
            this.Controls.Add(this.pnlTargetFolders);
            this.Controls.Add(this.pnlAuthInstalledApp);
            this.Controls.Add(this.pnlAuthServiceAccount);
            this.Controls.Add(this.pnlAccount);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "GoogleAppsImportProfileEditor";
            this.localizer.SetPropertyName(this, "");
            this.localizer.SetResourceName(this, "");
            this.Size = new System.Drawing.Size(380, 298);
            ((System.ComponentModel.ISupportInitialize)(this.localizer)).EndInit();
            this.pnlAccount.ResumeLayout(false);
            this.pnlAccount.PerformLayout();
            this.pnlAuthServiceAccount.ResumeLayout(false);
            this.pnlAuthServiceAccount.PerformLayout();
            this.pnlAuthInstalledApp.ResumeLayout(false);
            this.pnlAuthInstalledApp.PerformLayout();
            this.pnlTargetFolders.ResumeLayout(false);
            this.pnlTargetFolders.PerformLayout();
            this.pnlOptions.ResumeLayout(false);
            this.pnlOptions.PerformLayout();
            this.ResumeLayout(false);
		}
		#endregion
	}
}
