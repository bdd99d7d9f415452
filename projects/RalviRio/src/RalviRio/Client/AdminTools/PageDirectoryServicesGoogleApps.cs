/*
 * Edits the cloud-directory sync settings held in the server-wide global properties: a
 * service-account key with its address and thumbprint, an admin user name, the groups to sync, and
 * OpenID sign-in values. ReadSettings loads the stored values into the text boxes and two private
 * fields, and WriteSettings saves them all back before checking the required ones. The key and the
 * group list live in fields rather than editable boxes: the key is filled only by importing a
 * file, and the groups only through the group browser. That browser first calls WriteSettings and
 * then queries the server for the available groups.
 */
using RalviRio.Common.Progress;
using RalviRio.Controls;
using System;
using System.ComponentModel;
using System.Windows.Forms;
using static RalviRio.Client.AdminTools.PageDirectoryServices;

namespace RalviRio.Client.AdminTools
	{
	public class PageDirectoryServicesGoogleApps : MSUserControl, IPageDirectoryServicesSubpage
		{
		/// <summary>
		/// Selected group names as one comma-separated string, null until read or chosen; edtGroups
		/// only shows a formatted copy, so this field, not the text box, is what WriteSettings
		/// stores.
		/// </summary>
		private string _groups = null;
		/// <summary>
		/// Key taken from an imported file or from stored settings; it is never displayed, so its
		/// required-field check marks edtCertificate instead.
		/// </summary>
		private string _privateKey = null;

		#region Public Methods and Constructors

		/// <summary>
		/// Localized texts are applied after the designer controls exist; the refresh below then
		/// formats _groups, which is still null at this point.
		/// </summary>
		public PageDirectoryServicesGoogleApps()
			{
			InitializeComponent();

			localizer.Execute(GetType().Assembly);

			// The display refresh is skipped while the self-test flag is set.
			if(!UiSelfTest.__UISelfTestContext)
				{
				UpdateUI();
				}
			}

		#endregion

		#region Private Methods

		/// <summary>
		/// Disposing components also disposes the localizer registered with that container.
		/// </summary>
		protected override void Dispose(bool disposing)
			{
			if(disposing && (components != null))
				components.Dispose();
			base.Dispose(disposing);
			}

		private void InitializeComponent()
			{
			this.components = new System.ComponentModel.Container();
			this.lblConnection = new RalviRio.Controls.GroupLabel();
			this.localizer = new FormLocalizer(this.components);
			this.lblServiceAccountEmailAddress = new RalviRio.Controls.MSLabel();
			this.edtServiceAccountEmailAddress = new RalviRio.Controls.MSTextBox();
			this.edtCertificate = new RalviRio.Controls.MSTextBox();
			this.lblCertificate = new RalviRio.Controls.MSLabel();
			this.btnCertificateSelect = new RalviRio.Controls.MSButton();
			this.btnGroupsSelect = new RalviRio.Controls.MSButton();
			this.lblGroups = new RalviRio.Controls.MSLabel();
			this.edtGroups = new RalviRio.Controls.MSTextBox();
			this.lblSync = new RalviRio.Controls.GroupLabel();
			this.lblAdminUserName = new RalviRio.Controls.MSLabel();
			this.edtAdminUserName = new RalviRio.Controls.MSTextBox();
			this.lblAuthentication = new RalviRio.Controls.GroupLabel();
			this.edtOpenIDClientSecret = new RalviRio.Controls.MSTextBox();
			this.edtOpenIDClientID = new RalviRio.Controls.MSTextBox();
			this.lblOpenIDClientID = new RalviRio.Controls.MSLabel();
			this.lblOpenIDClientSecret = new RalviRio.Controls.MSLabel();
			this.lblOpenIDRedirectUrl = new RalviRio.Controls.MSLabel();
			this.edtOpenIDRedirectUrl = new RalviRio.Controls.MSTextBox();
			LocalizedComponent localizedComponent = new LocalizedComponent(this.components);
			((System.ComponentModel.ISupportInitialize)(this.localizer)).BeginInit();
			this.SuspendLayout();
			// 
			// localizedComponent
			// 
			this.localizer.SetPropertyName(localizedComponent, "");
			this.localizer.SetResourceName(localizedComponent, "");
			// 
			// lblConnection
			// 
			this.lblConnection.Font = new System.Drawing.Font("Tahoma", 10F);
			this.lblConnection.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(51)))), ((int)(((byte)(153)))));
			this.lblConnection.Location = new System.Drawing.Point(0, 0);
			this.lblConnection.Margin = new System.Windows.Forms.Padding(3, 3, 3, 12);
			this.lblConnection.Name = "lblConnection";
			this.localizer.SetPropertyName(this.lblConnection, "");
			this.localizer.SetResourceName(this.lblConnection, "Connection");
			this.lblConnection.Size = new System.Drawing.Size(610, 21);
			this.lblConnection.TabIndex = 0;
			// 
			// localizer
			// 
			this.localizer.ResourcePrefix = "PageDS_GoogleApps_";
			this.localizer.ResourceSource = "RalviRio.Client.AdminTools.UI";
			// 
			// lblServiceAccountEmailAddress
			// 
			this.lblServiceAccountEmailAddress.AutoSize = true;
			this.lblServiceAccountEmailAddress.Location = new System.Drawing.Point(28, 65);
			this.lblServiceAccountEmailAddress.Name = "lblServiceAccountEmailAddress";
			this.localizer.SetPropertyName(this.lblServiceAccountEmailAddress, "");
			this.localizer.SetResourceName(this.lblServiceAccountEmailAddress, "ServiceAccountEmail");
			this.lblServiceAccountEmailAddress.Size = new System.Drawing.Size(121, 13);
			this.lblServiceAccountEmailAddress.TabIndex = 4;
			// 
			// edtServiceAccountEmailAddress
			// 
			this.edtServiceAccountEmailAddress.Location = new System.Drawing.Point(167, 62);
			this.edtServiceAccountEmailAddress.Name = "edtServiceAccountEmailAddress";
			this.localizer.SetPropertyName(this.edtServiceAccountEmailAddress, "");
			this.edtServiceAccountEmailAddress.ReadOnly = true;
			this.localizer.SetResourceName(this.edtServiceAccountEmailAddress, "");
			this.edtServiceAccountEmailAddress.Size = new System.Drawing.Size(274, 21);
			this.edtServiceAccountEmailAddress.TabIndex = 5;
			// 
			// edtCertificate
			// 
			this.edtCertificate.Location = new System.Drawing.Point(167, 35);
			this.edtCertificate.Name = "edtCertificate";
			this.localizer.SetPropertyName(this.edtCertificate, "");
			this.edtCertificate.ReadOnly = true;
			this.localizer.SetResourceName(this.edtCertificate, "");
			this.edtCertificate.Size = new System.Drawing.Size(274, 21);
			this.edtCertificate.TabIndex = 2;
			// 
			// lblCertificate
			// 
			this.lblCertificate.AutoSize = true;
			this.lblCertificate.Location = new System.Drawing.Point(28, 38);
			this.lblCertificate.Name = "lblCertificate";
			this.localizer.SetPropertyName(this.lblCertificate, "");
			this.localizer.SetResourceName(this.lblCertificate, "KeyID");
			this.lblCertificate.Size = new System.Drawing.Size(52, 13);
			this.lblCertificate.TabIndex = 1;
			// 
			// btnCertificateSelect
			// 
			this.btnCertificateSelect.BackColor = System.Drawing.SystemColors.Control;
			this.btnCertificateSelect.Location = new System.Drawing.Point(447, 33);
			this.btnCertificateSelect.Name = "btnCertificateSelect";
			this.localizer.SetPropertyName(this.btnCertificateSelect, "");
			this.localizer.SetResourceName(this.btnCertificateSelect, "");
			this.btnCertificateSelect.Size = new System.Drawing.Size(30, 23);
			this.btnCertificateSelect.TabIndex = 3;
			this.btnCertificateSelect.Text = "...";
			this.btnCertificateSelect.UseVisualStyleBackColor = true;
			this.btnCertificateSelect.Click += new System.EventHandler(this.btnCertificateSelect_Click);
			// 
			// btnGroupsSelect
			// 
			this.btnGroupsSelect.BackColor = System.Drawing.SystemColors.Control;
			this.btnGroupsSelect.Location = new System.Drawing.Point(447, 161);
			this.btnGroupsSelect.Name = "btnGroupsSelect";
			this.localizer.SetPropertyName(this.btnGroupsSelect, "");
			this.localizer.SetResourceName(this.btnGroupsSelect, "");
			this.btnGroupsSelect.Size = new System.Drawing.Size(30, 23);
			this.btnGroupsSelect.TabIndex = 11;
			this.btnGroupsSelect.Text = "...";
			this.btnGroupsSelect.UseVisualStyleBackColor = true;
			this.btnGroupsSelect.Click += new System.EventHandler(this.btnGroupsSelect_Click);
			// 
			// lblGroups
			// 
			this.lblGroups.AutoSize = true;
			this.lblGroups.Location = new System.Drawing.Point(28, 164);
			this.lblGroups.Name = "lblGroups";
			this.localizer.SetPropertyName(this.lblGroups, "");
			this.localizer.SetResourceName(this.lblGroups, "Groups");
			this.lblGroups.Size = new System.Drawing.Size(57, 13);
			this.lblGroups.TabIndex = 9;
			// 
			// edtGroups
			// 
			this.edtGroups.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.edtGroups.Location = new System.Drawing.Point(167, 161);
			this.edtGroups.Multiline = true;
			this.edtGroups.Name = "edtGroups";
			this.localizer.SetPropertyName(this.edtGroups, "");
			this.edtGroups.ReadOnly = true;
			this.localizer.SetResourceName(this.edtGroups, "");
			this.edtGroups.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.edtGroups.Size = new System.Drawing.Size(274, 58);
			this.edtGroups.TabIndex = 10;
			// 
			// lblSync
			// 
			this.lblSync.Font = new System.Drawing.Font("Tahoma", 10F);
			this.lblSync.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(51)))), ((int)(((byte)(153)))));
			this.lblSync.Location = new System.Drawing.Point(0, 125);
			this.lblSync.Margin = new System.Windows.Forms.Padding(3, 12, 3, 12);
			this.lblSync.Name = "lblSync";
			this.localizer.SetPropertyName(this.lblSync, "");
			this.localizer.SetResourceName(this.lblSync, "Sync");
			this.lblSync.Size = new System.Drawing.Size(610, 21);
			this.lblSync.TabIndex = 8;
			// 
			// lblAdminUserName
			// 
			this.lblAdminUserName.AutoSize = true;
			this.lblAdminUserName.Location = new System.Drawing.Point(28, 92);
			this.lblAdminUserName.Name = "lblAdminUserName";
			this.localizer.SetPropertyName(this.lblAdminUserName, "");
			this.localizer.SetResourceName(this.lblAdminUserName, "AdminUserName");
			this.lblAdminUserName.Size = new System.Drawing.Size(101, 13);
			this.lblAdminUserName.TabIndex = 6;
			// 
			// edtAdminUserName
			// 
			this.edtAdminUserName.Location = new System.Drawing.Point(167, 89);
			this.edtAdminUserName.Name = "edtAdminUserName";
			this.localizer.SetPropertyName(this.edtAdminUserName, "");
			this.localizer.SetResourceName(this.edtAdminUserName, "");
			this.edtAdminUserName.Size = new System.Drawing.Size(274, 21);
			this.edtAdminUserName.TabIndex = 7;
			// 
			// lblAuthentication
			// 
			this.lblAuthentication.Font = new System.Drawing.Font("Tahoma", 10F);
			this.lblAuthentication.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(51)))), ((int)(((byte)(153)))));
			this.lblAuthentication.Location = new System.Drawing.Point(0, 234);
			this.lblAuthentication.Margin = new System.Windows.Forms.Padding(3, 12, 3, 12);
			this.lblAuthentication.Name = "lblAuthentication";
			this.localizer.SetPropertyName(this.lblAuthentication, "");
			this.localizer.SetResourceName(this.lblAuthentication, "Authentication");
			this.lblAuthentication.Size = new System.Drawing.Size(610, 21);
			this.lblAuthentication.TabIndex = 8;
			// 
			// edtOpenIDClientSecret
			// 
			this.edtOpenIDClientSecret.Location = new System.Drawing.Point(167, 297);
			this.edtOpenIDClientSecret.Name = "edtOpenIDClientSecret";
			this.localizer.SetPropertyName(this.edtOpenIDClientSecret, "");
			this.localizer.SetResourceName(this.edtOpenIDClientSecret, "");
			this.edtOpenIDClientSecret.Size = new System.Drawing.Size(274, 21);
			this.edtOpenIDClientSecret.TabIndex = 16;
			this.edtOpenIDClientSecret.UseSystemPasswordChar = true;
			// 
			// edtOpenIDClientID
			// 
			this.edtOpenIDClientID.Location = new System.Drawing.Point(167, 270);
			this.edtOpenIDClientID.Name = "edtOpenIDClientID";
			this.localizer.SetPropertyName(this.edtOpenIDClientID, "");
			this.localizer.SetResourceName(this.edtOpenIDClientID, "");
			this.edtOpenIDClientID.Size = new System.Drawing.Size(274, 21);
			this.edtOpenIDClientID.TabIndex = 15;
			// 
			// lblOpenIDClientID
			// 
			this.lblOpenIDClientID.AutoSize = true;
			this.lblOpenIDClientID.Location = new System.Drawing.Point(28, 273);
			this.lblOpenIDClientID.Name = "lblOpenIDClientID";
			this.localizer.SetPropertyName(this.lblOpenIDClientID, "");
			this.localizer.SetResourceName(this.lblOpenIDClientID, "OpenIDClientID");
			this.lblOpenIDClientID.Size = new System.Drawing.Size(98, 13);
			this.lblOpenIDClientID.TabIndex = 1;
			// 
			// lblOpenIDClientSecret
			// 
			this.lblOpenIDClientSecret.AutoSize = true;
			this.lblOpenIDClientSecret.Location = new System.Drawing.Point(28, 300);
			this.lblOpenIDClientSecret.Name = "lblOpenIDClientSecret";
			this.localizer.SetPropertyName(this.lblOpenIDClientSecret, "");
			this.localizer.SetResourceName(this.lblOpenIDClientSecret, "OpenIDClientSecret");
			this.lblOpenIDClientSecret.Size = new System.Drawing.Size(118, 13);
			this.lblOpenIDClientSecret.TabIndex = 1;
			// 
			// lblOpenIDRedirectUrl
			// 
			this.lblOpenIDRedirectUrl.AutoSize = true;
			this.lblOpenIDRedirectUrl.Location = new System.Drawing.Point(28, 327);
			this.lblOpenIDRedirectUrl.Name = "lblOpenIDRedirectUrl";
			this.localizer.SetPropertyName(this.lblOpenIDRedirectUrl, "");
			this.localizer.SetResourceName(this.lblOpenIDRedirectUrl, "OpenIDRedirectUrl");
			this.lblOpenIDRedirectUrl.Size = new System.Drawing.Size(113, 13);
			this.lblOpenIDRedirectUrl.TabIndex = 1;
			// 
			// edtOpenIDRedirectUrl
			// 
			this.edtOpenIDRedirectUrl.Location = new System.Drawing.Point(167, 324);
			this.edtOpenIDRedirectUrl.Name = "edtOpenIDRedirectUrl";
			this.localizer.SetPropertyName(this.edtOpenIDRedirectUrl, "");
			this.localizer.SetResourceName(this.edtOpenIDRedirectUrl, "");
			this.edtOpenIDRedirectUrl.Size = new System.Drawing.Size(274, 21);
			this.edtOpenIDRedirectUrl.TabIndex = 17;
			// 
			// PageDirectoryServicesGoogleApps
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.edtOpenIDRedirectUrl);
			this.Controls.Add(this.edtOpenIDClientSecret);
			this.Controls.Add(this.edtOpenIDClientID);
			this.Controls.Add(this.lblAdminUserName);
			this.Controls.Add(this.edtAdminUserName);
			this.Controls.Add(this.btnGroupsSelect);
			this.Controls.Add(this.edtGroups);
			this.Controls.Add(this.lblAuthentication);
			this.Controls.Add(this.lblSync);
			this.Controls.Add(this.btnCertificateSelect);
			this.Controls.Add(this.lblOpenIDClientID);
			this.Controls.Add(this.lblOpenIDRedirectUrl);
			this.Controls.Add(this.lblOpenIDClientSecret);
			this.Controls.Add(this.lblCertificate);
			this.Controls.Add(this.edtCertificate);
			this.Controls.Add(this.lblServiceAccountEmailAddress);
			this.Controls.Add(this.edtServiceAccountEmailAddress);
			this.Controls.Add(this.lblConnection);
			this.Controls.Add(this.lblGroups);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.localizer.SetPropertyName(this, "");
			this.localizer.SetResourceName(this, "");
			this.Name = "PageDirectoryServicesGoogleApps";
			this.Size = new System.Drawing.Size(610, 355);
			((System.ComponentModel.ISupportInitialize)(this.localizer)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

			}

		/// <summary>
		/// Rebuilds the read-only group box from _groups whenever the selection or the loaded
		/// settings change.
		/// </summary>
		private void UpdateUI()
			{
			// FormatGroups comes from PageDirectoryServices; the comma matches the separator used
			// when _groups is built and stored.
			edtGroups.Text = FormatGroups(_groups, ',');
			}

		#endregion

		#region Event Handling (UI)

		private void btnGroupsSelect_Click(object sender, EventArgs e)
			{
			// Current settings are saved and checked first; if any required field is empty, the
			// group query never runs.
			if(!WriteSettings())
				{
				// WriteSettings has already marked the empty fields, so this only reports the
				// failure.
				ImageListFactory.ShowValidationFailed(this);
				}
			else
				{
				DirectoryGroup[] groups = null;

				// The fetch runs under a progress dialog; groups is filled inside the delegate and
				// stays null if the call never assigns it.
				ProgressDialog.Show(this, ProgressFlags.Threadsafe | ProgressFlags.FakeCancellable, delegate (ProgressContext context) {
					// This runs only after WriteSettings has stored the values currently on the
					// page.
					groups = ClientContext.Current.Intf.DirectoryGetGroups();
					});

				// The browser edits this list in place; a stored value holding two names yields a
				// two-item list, and on confirmation the edited list is joined back with commas
				// and normalized.
				var groupSet = new System.Collections.Generic.List<string>(TextNormalizer.SafeSplit(_groups ?? string.Empty, ','));
				// If the browser is cancelled, _groups and the box keep their old values; the new
				// list is not stored until WriteSettings runs.
				if(GroupBrowserDialog.ShowDialog(this, groups, groupSet))
					{
					// The edited list replaces _groups, and UpdateUI redraws the read-only box
					// from it.
					_groups = TextNormalizer.Normalize(TextNormalizer.SafeJoin(groupSet.ToArray(), ',', true));
					UpdateUI();
					}
				}
			}
		private void btnCertificateSelect_Click(object sender, EventArgs e)
			{
			// privateKey is read only when the import reports success.
			string privateKey = null;

			// Only a successful import changes anything; a cancelled or failed one leaves the key
			// and both boxes untouched.
			if(ConfigFileImporter.LoadConfigFromFile(this, out privateKey, out string serviceAccountEmailAddress, out string certificateThumbprint))
				{
				// The key is replaced even when the file supplies none, whereas the address and
				// thumbprint keep their old text when missing.
				_privateKey = privateKey;

				// An address missing from the file leaves the box unchanged.
				if(serviceAccountEmailAddress != null)
					{
					edtServiceAccountEmailAddress.Text = serviceAccountEmailAddress;
					// This is the same background WriteSettings passes to Validate for this box,
					// so a box earlier marked as empty is drawn normally again.
					edtServiceAccountEmailAddress.BackColor = ImageListFactory.DefaultReadOnlyTextBoxBackgroundColor;
					}
				if(certificateThumbprint != null)
					{
					edtCertificate.Text = certificateThumbprint;
					// As with the address, the thumbprint box is given the read-only background
					// used by its check in WriteSettings.
					edtCertificate.BackColor = ImageListFactory.DefaultReadOnlyTextBoxBackgroundColor;
					}
				}
			}

		#endregion

		#region IPageDirectoryServicesSubpage Members

		/// <summary>
		/// Every value is overwritten from the store, so edits not yet saved are discarded.
		/// </summary>
		public void ReadSettings()
			{
			GlobalPropertyStore gp = ClientContext.Current.GlobalProperties;

			edtServiceAccountEmailAddress.Text = gp.ReadString("public.ldap.googleApps.serviceAccountEmailAddress");
			edtAdminUserName.Text = gp.ReadString("public.ldap.googleApps.adminUserName");
			// The key goes into _privateKey and is never shown; the thumbprint box is the only
			// visible sign of it.
			_privateKey = gp.ReadPassword("public.ldap.googleApps.privateKey");
			edtCertificate.Text = gp.ReadString("public.ldap.googleApps.certificateThumbprint");
			// The group list goes into the field, not the box; UpdateUI below formats it for
			// display.
			_groups = gp.ReadString("public.ldap.googleApps.groups");
			edtOpenIDClientID.Text = gp.ReadString("public.ldap.googleApps.openId.clientId");
			edtOpenIDClientSecret.Text = gp.ReadPassword("public.ldap.googleApps.openId.clientSecret");
			edtOpenIDRedirectUrl.Text = gp.ReadString("public.ldap.googleApps.openId.redirectUrl");

			// Must run after _groups is loaded, or the box would show the previous selection.
			UpdateUI();
			}

		public bool WriteSettings()
			{
			// success stays true only if all six checks below pass.
			bool success = true;
			GlobalPropertyStore gp = ClientContext.Current.GlobalProperties;

			// Every value is written before any check runs, so a failed check still leaves the
			// entered values stored.
			gp.Write("public.ldap.googleApps.serviceAccountEmailAddress", edtServiceAccountEmailAddress.Text);
			gp.Write("public.ldap.googleApps.adminUserName", edtAdminUserName.Text);
			gp.WritePassword("public.ldap.googleApps.privateKey", _privateKey);
			gp.Write("public.ldap.googleApps.certificateThumbprint", edtCertificate.Text);
			gp.Write("public.ldap.googleApps.groups", _groups);
			gp.Write("public.ldap.googleApps.openId.clientId", edtOpenIDClientID.Text);
			gp.WritePassword("public.ldap.googleApps.openId.clientSecret", this.edtOpenIDClientSecret.Text);
			// Only the redirect URL is written normalized; the other boxes are stored exactly as
			// typed.
			gp.Write("public.ldap.googleApps.openId.redirectUrl", this.edtOpenIDRedirectUrl.TextNormalized);

			// Using &= evaluates each check even after one fails, so every empty required field is
			// marked in a single pass.
			success &= ImageListFactory.Validate(!string.IsNullOrEmpty(_privateKey), ImageListFactory.DefaultReadOnlyTextBoxBackgroundColor, edtCertificate);
			// The address box is read-only, so it can be filled only by a stored value or a file
			// import.
			success &= ImageListFactory.Validate(!string.IsNullOrEmpty(edtServiceAccountEmailAddress.Text), ImageListFactory.DefaultReadOnlyTextBoxBackgroundColor, edtServiceAccountEmailAddress);
			success &= ImageListFactory.ValidateNotEmpty(edtAdminUserName);
			success &= ImageListFactory.ValidateNotEmpty(edtOpenIDClientID);
			success &= ImageListFactory.ValidateNotEmpty(edtOpenIDClientSecret);
			success &= ImageListFactory.ValidateNotEmpty(edtOpenIDRedirectUrl);

			// Example: an empty client ID alone marks that box and returns false, while the values
			// are still stored.
			return success;
			}

		#endregion

		#region Fields (Designer Created)

		/// <summary>
		/// These fields are created in InitializeComponent; components holds the localizer and is
		/// released in Dispose.
		/// </summary>
		private IContainer components;
		private GroupLabel lblConnection;
		private FormLocalizer localizer;
		private MSLabel lblServiceAccountEmailAddress;
		private MSTextBox edtServiceAccountEmailAddress;
		private MSTextBox edtCertificate;
		private MSLabel lblCertificate;
		private MSButton btnCertificateSelect;
		private MSButton btnGroupsSelect;
		private MSLabel lblGroups;
		private MSTextBox edtGroups;
		private GroupLabel lblSync;
		private MSLabel lblAdminUserName;
		private MSTextBox edtAdminUserName;
		private GroupLabel lblAuthentication;
		private MSTextBox edtOpenIDClientSecret;
		private MSTextBox edtOpenIDClientID;
		private MSLabel lblOpenIDClientID;
		private MSLabel lblOpenIDClientSecret;
		private MSLabel lblOpenIDRedirectUrl;
		private MSTextBox edtOpenIDRedirectUrl;

		#endregion
		}
	}
