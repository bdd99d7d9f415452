/*
 * Loads the directory synchronization settings from the global properties into the page's
 * controls, lets the administrator edit them, and writes them back with validation. ReadSettings
 * fills the controls and then calls UpdateUI. UpdateUI keeps visibility and enabled states in step
 * with the authentication mode, the Exchange-only option and the sign-in protocol, and it shows
 * the group list. The group list is never typed in: it lives in _groups, which ReadSettings loads,
 * the group dialog replaces and WriteSettingsInternal stores. The group dialog first runs
 * WriteSettings, because the group query takes no connection arguments. In the service provider
 * edition the server is required, the authentication choice is locked to credentials, and the user
 * name and password are always required.
 */
using System;
using System.Collections.Generic;

using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;


using RalviRio.Client.AdminTools;

namespace RalviRio.Client.AdminTools
{
	public class PageDirectoryServicesAD : RalviRio.Controls.MSUserControl, IPageDirectoryServicesSubpage
	{

		/// <summary>
		/// Comma-separated group list behind the read-only edtGroups box; it changes only through
		/// ReadSettings or the group dialog.
		/// </summary>
		string _groups;
		/// <summary>
		/// Combo item order matters: other methods test SelectedIndex == 1 to mean Windows
		/// authentication in cmbAuthentication and OpenID Connect in cmbADAuthenticationProtocol.
		/// </summary>
		public PageDirectoryServicesAD()
		{
			InitializeComponent();

			localizer.Execute(this.GetType().Assembly);

			// Skip the remaining part of the constructor in self test mode. The controls may not be
			// fully initialized.
			if (UiSelfTest.__UISelfTestContext)
			{
				return;
			}

			if (ClientContext.Current.ProductType == RalviRio.Common.Types.ProductType.ServiceProviderEdition)
			{
				// This runs after localizer.Execute, which assigns the server auto-detect hint as
				// CueBanner. Clearing it here removes that hint in the service provider edition,
				// where an empty server fails validation.
				edtADServer.CueBanner = null;
			}

			cmbProtocol.Items.Clear();
			// The bool value is what public.ldap.ssl stores: false for plain LDAP, true for
			// LDAP-SSL.
			cmbProtocol.Items.Add(new ComboItem<bool>("LDAP", false));
			cmbProtocol.Items.Add(new ComboItem<bool>("LDAP-SSL", true));
			cmbProtocol.SelectedIndex = 0;

			cmbAuthentication.Items.Clear();
			cmbAuthentication.Items.Add(StringResources.AdsSettingsToolAuthStandard);
			cmbAuthentication.Items.Add(StringResources.AdsSettingsToolAuthWindows);
			bool isServiceProvider = ClientContext.Current.ProductType == RalviRio.Common.Types.ProductType.ServiceProviderEdition;
			// Disabling the combo keeps it at index 0, so the service provider edition always uses
			// a user name and password.
			cmbAuthentication.Enabled = !isServiceProvider;
			cmbAuthentication.SelectedIndex = 0;
			
			cmbADMSUserNameFormat.Items.Clear();
			// The second value of each item is the string stored in public.ldap.msUserNameFormat,
			// and ReadSettings selects an item by that string.
			cmbADMSUserNameFormat.Items.Add(new ComboItem<string>("SAM Account Name", "samAccountName"));
			cmbADMSUserNameFormat.Items.Add(new ComboItem<string>("User Principal Name (UPN)", "userPrincipalName"));
			cmbADMSUserNameFormat.Items.Add(new ComboItem<string>("User Principal Name (UPN) Local Part", "userPrincipalNameLocal"));
			cmbADMSUserNameFormat.SelectedIndex = 0;

			cmbADAuthenticationProtocol.Items.Clear();
			cmbADAuthenticationProtocol.Items.Add(new ComboItem<string>("Kerberos / NTLM", "networkAuthentication"));
			cmbADAuthenticationProtocol.Items.Add(new ComboItem<string>("AD FS (OpenID Connect)", "adfsOpenIdConnect"));
			cmbADAuthenticationProtocol.SelectedIndex = 0;
		}

		#region IPageDirectoryServicesSubpage implementation

		public void ReadSettings()
		{
			edtADServer.Text = ClientContext.Current.StoreGetGlobalProperty("public.ldap.server");
			cmbProtocol.SelectValue(ClientContext.Current.GlobalProperties.ReadBoolean("public.ldap.ssl").GetValueOrDefault(false), 0);
			edtADBaseDN.Text = ClientContext.Current.StoreGetGlobalProperty("public.ldap.baseDN");
			edtADUserName.Text = ClientContext.Current.StoreGetGlobalProperty("public.ldap.userName");
			edtADPassword.Text = ClientContext.Current.GlobalProperties.ReadPassword("public.ldap.password");

			// Windows authentication is inferred from a missing user name: a stored name that
			// normalizes to null selects index 1. Changing the index fires
			// cmbAuthentication_SelectedIndexChanged, which runs UpdateUI.
			if (ClientContext.Current.ProductType == RalviRio.Common.Types.ProductType.ServiceProviderEdition)
				cmbAuthentication.SelectedIndex = 0;
			else
				cmbAuthentication.SelectedIndex = edtADUserName.TextNormalized == null ? 1 : 0;

			// Default is to synchronize only Exchange mailboxes.
			chkADExchangeOnly.Checked = ClientContext.Current.StoreGetGlobalProperty("public.ldap.exchangeOnly") != "0";

			// Default is to synchronize only enabled user accounts.
			chkADEnabledOnly.Checked = ClientContext.Current.GlobalProperties.ReadBoolean("public.ldap.enabledOnly").GetValueOrDefault(true);

			// Visible-only applies only together with Exchange-only; without it the box is
			// disabled and unchecked, so the saved value becomes false.
			if (chkADExchangeOnly.Checked)
			{
				// Default is to synchronize only visible mailboxes.
				chkADVisibleOnly.Enabled = true;
				chkADVisibleOnly.Checked = ClientContext.Current.GlobalProperties.ReadBoolean("public.ldap.visibleOnly").GetValueOrDefault(true);
			}
			else
			{
				chkADVisibleOnly.Enabled = false;
				chkADVisibleOnly.Checked = false;
			}

			cmbADMSUserNameFormat.SelectValue(ClientContext.Current.GlobalProperties.ReadString("public.ldap.msUserNameFormat"), 0);

			// Held in the field, not a control; UpdateUI formats it into edtGroups.
			_groups = ClientContext.Current.StoreGetGlobalProperty("public.ldap.group");
			cmbADAuthenticationProtocol.SelectValue(ClientContext.Current.GlobalProperties.ReadString("public.ldap.authenticationProtocol"), 0);
			edtADOpenIdDiscoveryUrl.Text = ClientContext.Current.GlobalProperties.ReadString("public.ldap.openId.discoveryUrl");
			edtADOpenIdClientId.Text = ClientContext.Current.GlobalProperties.ReadString("public.ldap.openId.clientId");
			edtADOpenIdRedirectUrl.Text = ClientContext.Current.GlobalProperties.ReadString("public.ldap.openId.redirectUrl");
			chkADOpenIdForceAdfsLogin.Checked = ClientContext.Current.GlobalProperties.ReadBoolean("public.ldap.openId.forceAdfsLogin").GetValueOrDefault(false);

			UpdateUI();
		}

		/// <summary>
		/// The interface entry point; it always passes true.
		/// </summary>
		public bool WriteSettings() => WriteSettingsInternal(true);

		/// <summary>
		/// Every value is written before any check runs, so incomplete input is still stored, and a
		/// false return only tells the caller that validation failed.
		/// </summary>
		public bool WriteSettingsInternal(bool validateGroup)
		{
			ClientContext.Current.StoreSetGlobalProperty("public.ldap.server", edtADServer.TextNormalized, null);
			ClientContext.Current.GlobalProperties.Write("public.ldap.ssl", new bool?(cmbProtocol.GetSelectedListItemValue<bool>()));
			ClientContext.Current.StoreSetGlobalProperty("public.ldap.baseDN", edtADBaseDN.TextNormalized, null);
			// With Windows authentication the stored user name and password are cleared to null.
			// In the service provider edition the typed credentials are always written, because
			// index 1 cannot be chosen there.
			if (ClientContext.Current.ProductType != RalviRio.Common.Types.ProductType.ServiceProviderEdition && cmbAuthentication.SelectedIndex == 1)
			{
				ClientContext.Current.StoreSetGlobalProperty("public.ldap.userName", null, null);
				ClientContext.Current.GlobalProperties.WritePassword("public.ldap.password", null);
			}
			else
			{
				ClientContext.Current.StoreSetGlobalProperty("public.ldap.userName", edtADUserName.TextNormalized, null);
				ClientContext.Current.GlobalProperties.WritePassword("public.ldap.password", edtADPassword.Text);
			}
			// Written as a "1"/"0" string to match the comparison with "0" in ReadSettings.
			ClientContext.Current.StoreSetGlobalProperty("public.ldap.exchangeOnly", chkADExchangeOnly.Checked ? "1" : "0", null);
			ClientContext.Current.GlobalProperties.Write("public.ldap.enabledOnly", new bool?(chkADEnabledOnly.Checked));
			ClientContext.Current.GlobalProperties.Write("public.ldap.visibleOnly", new bool?(chkADVisibleOnly.Checked));
			ClientContext.Current.StoreSetGlobalProperty("public.ldap.group", _groups, null);
			ClientContext.Current.GlobalProperties.Write("public.ldap.msUserNameFormat", cmbADMSUserNameFormat.GetSelectedListItemValue<string>());
			ClientContext.Current.GlobalProperties.Write("public.ldap.authenticationProtocol", cmbADAuthenticationProtocol.GetSelectedListItemValue<string>());
			ClientContext.Current.GlobalProperties.Write("public.ldap.openId.discoveryUrl", edtADOpenIdDiscoveryUrl.TextNormalized);
			ClientContext.Current.GlobalProperties.Write("public.ldap.openId.clientId", edtADOpenIdClientId.TextNormalized);
			ClientContext.Current.GlobalProperties.Write("public.ldap.openId.redirectUrl", edtADOpenIdRedirectUrl.TextNormalized);
			ClientContext.Current.GlobalProperties.Write("public.ldap.openId.forceAdfsLogin", new bool?(chkADOpenIdForceAdfsLogin.Checked));

			// The checks combine with &= rather than short-circuiting, so every ValidateNotEmpty
			// call runs even after an earlier one fails.
			bool valid = true;

			if (ClientContext.Current.ProductType == RalviRio.Common.Types.ProductType.ServiceProviderEdition)
				valid &= ImageListFactory.ValidateNotEmpty(new TextBox[] { edtADServer });
			if (ClientContext.Current.ProductType == RalviRio.Common.Types.ProductType.ServiceProviderEdition || cmbAuthentication.SelectedIndex == 0)
				valid &= ImageListFactory.ValidateNotEmpty(new TextBox[] { edtADUserName, edtADPassword });

			// The three OpenID fields are required only when index 1, AD FS (OpenID Connect), is
			// selected, which is also when their panel is visible.
			if (cmbADAuthenticationProtocol.SelectedIndex == 1)
			{
				valid &= ImageListFactory.ValidateNotEmpty(new TextBox[] { edtADOpenIdDiscoveryUrl });
				valid &= ImageListFactory.ValidateNotEmpty(new TextBox[] { edtADOpenIdClientId });
				valid &= ImageListFactory.ValidateNotEmpty(new TextBox[] { edtADOpenIdRedirectUrl });
			}

			return valid;
		}

		#endregion

		/// <summary>
		/// Runs after ReadSettings and after each change of authentication mode, Exchange-only
		/// option or sign-in protocol. Choosing Windows authentication clears the user name and
		/// password, so switching back shows empty fields.
		/// </summary>
		private void UpdateUI()
		{
			if (cmbAuthentication.SelectedIndex == 1)
			{
				lblUserName.Visible = false;
				edtADUserName.Text = null;

				edtADUserName.Visible = false;
				lblPassword.Visible = false;
				edtADPassword.Text = null;
				edtADPassword.Visible = false;
				msgWindowsAuthenticationInfo.Visible = true;
			}
			else
			{
				lblUserName.Visible = true;
				edtADUserName.Visible = true;
				lblPassword.Visible = true;
				edtADPassword.Visible = true;
				msgWindowsAuthenticationInfo.Visible = false;
			}

			// Same rule as in ReadSettings; unchecking Exchange-only also unchecks visible-only.
			if (chkADExchangeOnly.Checked)
			{
				chkADVisibleOnly.Enabled = true;
			}
			else
			{
				chkADVisibleOnly.Enabled = false;
				chkADVisibleOnly.Checked = false;
			}

			// Rebuilt from _groups on every call, so a new selection from the group dialog shows
			// up once it calls UpdateUI.
			edtGroups.Text = PageDirectoryServices.FormatGroups(_groups, ',');
			pnlADOpenId.Visible = cmbADAuthenticationProtocol.SelectedIndex == 1;
		}

		private void cmbAuthentication_SelectedIndexChanged(object sender, EventArgs e)
		{
			UpdateUI();
		}

		/// <summary>
		/// Connects with the values currently typed in, not the saved ones, after the same server
		/// and credential checks as WriteSettingsInternal. Nothing is saved here.
		/// </summary>
		private void btnADBaseDNBrowse_Click(object sender, EventArgs e)
		{
			bool valid = true;

			if (ClientContext.Current.ProductType == RalviRio.Common.Types.ProductType.ServiceProviderEdition)
				valid &= ImageListFactory.ValidateNotEmpty(new TextBox[] { edtADServer });
			if (ClientContext.Current.ProductType == RalviRio.Common.Types.ProductType.ServiceProviderEdition || cmbAuthentication.SelectedIndex == 0)
				valid &= ImageListFactory.ValidateNotEmpty(new TextBox[] { edtADUserName, edtADPassword });

			if (!valid)
			{
				ImageListFactory.ShowValidationFailed(this);
				return;
			}

			string server = edtADServer.TextNormalized;
			bool protocol = cmbProtocol.GetSelectedListItemValue<bool>();
			string userName = null;
			string password = null;

			// Windows authentication leaves user name and password null. In the service provider
			// edition the combo is locked at 0, so credentials are always passed.
			if (cmbAuthentication.SelectedIndex == 0)
			{
				userName = edtADUserName.TextNormalized;
				password = edtADPassword.Text;
			}

			FolderNode computerInfo = ClientContext.Current.Intf.DirectoryGetADBaseDNBrowseTree(server, protocol, userName, password);

			bool? disableCreateNewFolder = null;

            FolderNode result = RalviRio.Common.Dialogs.GenericFolderBrowserDialog.ShowDialog(
                this,
                computerInfo, 
                StringResources.AdsSettingsBrowseBaseDNTitle, 
                StringResources.AdsSettingsBrowseBaseDNPrompt, 
                false, 
                ref disableCreateNewFolder
            );

			// A null result, or a node whose Key is not a string, leaves the base DN text
			// unchanged.
			if (result != null && result.Key is string)
				edtADBaseDN.Text = (string)result.Key;
		}

		/// <summary>
		/// The settings are saved and validated first; on failure a message is shown and the dialog
		/// does not open. The dialog edits selectedGroups in place, and on true the list is joined
		/// back with commas, for example "A,B" plus a chosen "C" gives "A,B,C". The new _groups is
		/// stored only by the next WriteSettings.
		/// </summary>
		private void btnGroupsSelect_Click(object sender, EventArgs e)
		{
			if (!WriteSettings())
			{
				ImageListFactory.ShowValidationFailed(this);
				return;
			}

			DirectoryGroup[] groups = ClientContext.Current.Intf.DirectoryGetGroups();

			List<string> selectedGroups = new List<string> { };
			// A null _groups is split as an empty string.
			selectedGroups.AddRange(TextNormalizer.SafeSplit(_groups ?? String.Empty, ','));

			if (GroupBrowserDialog.ShowDialog(this, groups, selectedGroups))
			{
				_groups = TextNormalizer.Normalize(TextNormalizer.SafeJoin(selectedGroups.ToArray(), ',', true));
				UpdateUI();
			}
		}

		private void chkADExchangeOnly_CheckedChanged(object sender, EventArgs e)
		{
			UpdateUI();
		}

		private void cmbADAuthenticationProtocol_SelectedIndexChanged(object sender, EventArgs e)
		{
			UpdateUI();
		}

		#region Designer

		/// <summary>
		/// Disposing components also disposes the localizer, which InitializeComponent creates
		/// inside that container.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Creates the controls and wires the four change and click handlers. edtADServer and
		/// edtADBaseDN have their localized resource mapped to CueBanner. chkADVisibleOnly starts
		/// disabled until UpdateUI or ReadSettings enables it.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.localizer = new FormLocalizer(this.components);
			this.chkADExchangeOnly = new RalviRio.Controls.MSCheckBox();
			this.edtADPassword = new RalviRio.Controls.MSTextBox();
			this.lblPassword = new RalviRio.Controls.MSLabel();
			this.lblUserName = new RalviRio.Controls.MSLabel();
			this.edtADUserName = new RalviRio.Controls.MSTextBox();
			this.lblBaseDN = new RalviRio.Controls.MSLabel();
			this.edtADBaseDN = new RalviRio.Controls.MSTextBox();
			this.lblSync = new RalviRio.Controls.GroupLabel();
			this.lblConnection = new RalviRio.Controls.GroupLabel();
			this.edtADServer = new RalviRio.Controls.MSTextBox();
			this.lblServer = new RalviRio.Controls.MSLabel();
			this.cmbAuthentication = new RalviRio.Controls.MSComboBox();
			this.label1 = new RalviRio.Controls.MSLabel();
			this.btnADBaseDNBrowse = new RalviRio.Controls.MSButton();
			this.msgWindowsAuthenticationInfo = new RalviRio.Controls.MessageBoxControl();
			this.btnGroupsSelect = new RalviRio.Controls.MSButton();
			this.lblGroups = new RalviRio.Controls.MSLabel();
			this.edtGroups = new RalviRio.Controls.MSTextBox();
			this.chkADEnabledOnly = new RalviRio.Controls.MSCheckBox();
			this.chkADVisibleOnly = new RalviRio.Controls.MSCheckBox();
			this.cmbADMSUserNameFormat = new RalviRio.Controls.MSComboBox();
			this.lblADMSUserNameFormat = new RalviRio.Controls.MSLabel();
			this.lblProtocol = new RalviRio.Controls.MSLabel();
			this.cmbProtocol = new RalviRio.Controls.MSComboBox();
			this.lblADAuthentication = new RalviRio.Controls.GroupLabel();
			this.cmbADAuthenticationProtocol = new RalviRio.Controls.MSComboBox();
			this.pnlADOpenId = new RalviRio.Controls.MSPanel();
			this.chkADOpenIdForceAdfsLogin = new RalviRio.Controls.MSCheckBox();
			this.lblADOpenIdDiscoveryUrl = new RalviRio.Controls.MSLabel();
			this.lblADOpenIdRedirectUrl = new RalviRio.Controls.MSLabel();
			this.lblADOpenIdClientId = new RalviRio.Controls.MSLabel();
			this.edtADOpenIdRedirectUrl = new RalviRio.Controls.MSTextBox();
			this.edtADOpenIdClientId = new RalviRio.Controls.MSTextBox();
			this.edtADOpenIdDiscoveryUrl = new RalviRio.Controls.MSTextBox();
			this.lblADAuthenticationProtocol = new RalviRio.Controls.MSLabel();
			LocalizedComponent resourceComponent1 = new LocalizedComponent(this.components);
			((System.ComponentModel.ISupportInitialize)(this.localizer)).BeginInit();
			this.pnlADOpenId.SuspendLayout();
			this.SuspendLayout();
			// 
			// localizer
			// 
			this.localizer.SetPropertyName(resourceComponent1, "");
			this.localizer.SetResourceName(resourceComponent1, "");
			this.localizer.ResourcePrefix = "PageDS_AD_";
			this.localizer.ResourceSource = "RalviRio.Client.AdminTools.UI";
			// 
			// chkADExchangeOnly
			// 
			this.chkADExchangeOnly.AutoSize = true;
			this.chkADExchangeOnly.Location = new System.Drawing.Point(31, 251);
			this.chkADExchangeOnly.Name = "chkADExchangeOnly";
			this.localizer.SetPropertyName(this.chkADExchangeOnly, "");
			this.localizer.SetResourceName(this.chkADExchangeOnly, "ExchangeOnly");
			this.chkADExchangeOnly.Size = new System.Drawing.Size(111, 17);
			this.chkADExchangeOnly.TabIndex = 16;
			this.chkADExchangeOnly.UseVisualStyleBackColor = true;
			this.chkADExchangeOnly.CheckedChanged += new System.EventHandler(this.chkADExchangeOnly_CheckedChanged);
			// 
			// edtADPassword
			// 
			this.edtADPassword.Location = new System.Drawing.Point(167, 170);
			this.edtADPassword.Name = "edtADPassword";
			this.localizer.SetPropertyName(this.edtADPassword, "");
			this.localizer.SetResourceName(this.edtADPassword, "");
			this.edtADPassword.Size = new System.Drawing.Size(274, 21);
			this.edtADPassword.TabIndex = 13;
			this.edtADPassword.UseSystemPasswordChar = true;
			// 
			// lblPassword
			// 
			this.lblPassword.AutoSize = true;
			this.lblPassword.Location = new System.Drawing.Point(28, 173);
			this.lblPassword.Name = "lblPassword";
			this.localizer.SetPropertyName(this.lblPassword, "");
			this.localizer.SetResourceName(this.lblPassword, "Password");
			this.lblPassword.Size = new System.Drawing.Size(69, 13);
			this.lblPassword.TabIndex = 12;
			// 
			// lblUserName
			// 
			this.lblUserName.AutoSize = true;
			this.lblUserName.Location = new System.Drawing.Point(28, 146);
			this.lblUserName.Name = "lblUserName";
			this.localizer.SetPropertyName(this.lblUserName, "");
			this.localizer.SetResourceName(this.lblUserName, "UserName");
			this.lblUserName.Size = new System.Drawing.Size(72, 13);
			this.lblUserName.TabIndex = 10;
			// 
			// edtADUserName
			// 
			this.edtADUserName.Location = new System.Drawing.Point(167, 143);
			this.edtADUserName.Name = "edtADUserName";
			this.localizer.SetPropertyName(this.edtADUserName, "");
			this.localizer.SetResourceName(this.edtADUserName, "");
			this.edtADUserName.Size = new System.Drawing.Size(274, 21);
			this.edtADUserName.TabIndex = 11;
			// 
			// lblBaseDN
			// 
			this.lblBaseDN.AutoSize = true;
			this.lblBaseDN.Location = new System.Drawing.Point(28, 92);
			this.lblBaseDN.Name = "lblBaseDN";
			this.localizer.SetPropertyName(this.lblBaseDN, "");
			this.localizer.SetResourceName(this.lblBaseDN, "BaseDN");
			this.lblBaseDN.Size = new System.Drawing.Size(60, 13);
			this.lblBaseDN.TabIndex = 5;
			// 
			// edtADBaseDN
			// 
			this.edtADBaseDN.Location = new System.Drawing.Point(167, 89);
			this.edtADBaseDN.Name = "edtADBaseDN";
			this.localizer.SetPropertyName(this.edtADBaseDN, "CueBanner");
			this.localizer.SetResourceName(this.edtADBaseDN, "ADBaseDNAutoDetect");
			this.edtADBaseDN.Size = new System.Drawing.Size(274, 21);
			this.edtADBaseDN.TabIndex = 6;
			// 
			// lblSync
			// 
			this.lblSync.Font = new System.Drawing.Font("Tahoma", 10F);
			this.lblSync.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(51)))), ((int)(((byte)(153)))));
			this.lblSync.Location = new System.Drawing.Point(0, 213);
			this.lblSync.Margin = new System.Windows.Forms.Padding(3, 9, 3, 3);
			this.lblSync.Name = "lblSync";
			this.localizer.SetPropertyName(this.lblSync, "");
			this.localizer.SetResourceName(this.lblSync, "SynchronizeTitle");
			this.lblSync.Size = new System.Drawing.Size(610, 21);
			this.lblSync.TabIndex = 15;
			// 
			// lblConnection
			// 
			this.lblConnection.Font = new System.Drawing.Font("Tahoma", 10F);
			this.lblConnection.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(51)))), ((int)(((byte)(153)))));
			this.lblConnection.Location = new System.Drawing.Point(0, 0);
			this.lblConnection.Margin = new System.Windows.Forms.Padding(3, 3, 3, 11);
			this.lblConnection.Name = "lblConnection";
			this.localizer.SetPropertyName(this.lblConnection, "");
			this.localizer.SetResourceName(this.lblConnection, "Connection");
			this.lblConnection.Size = new System.Drawing.Size(610, 21);
			this.lblConnection.TabIndex = 0;
			// 
			// edtADServer
			// 
			this.edtADServer.Location = new System.Drawing.Point(167, 35);
			this.edtADServer.Name = "edtADServer";
			this.localizer.SetPropertyName(this.edtADServer, "CueBanner");
			this.localizer.SetResourceName(this.edtADServer, "ADServerAutoDetect");
			this.edtADServer.Size = new System.Drawing.Size(274, 21);
			this.edtADServer.TabIndex = 2;
			// 
			// lblServer
			// 
			this.lblServer.AutoSize = true;
			this.lblServer.Location = new System.Drawing.Point(28, 38);
			this.lblServer.Name = "lblServer";
			this.localizer.SetPropertyName(this.lblServer, "");
			this.localizer.SetResourceName(this.lblServer, "Server");
			this.lblServer.Size = new System.Drawing.Size(55, 13);
			this.lblServer.TabIndex = 1;
			// 
			// cmbAuthentication
			// 
			this.cmbAuthentication.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbAuthentication.DropDownWidth = 247;
			this.cmbAuthentication.Location = new System.Drawing.Point(167, 116);
			this.cmbAuthentication.Name = "cmbAuthentication";
			this.localizer.SetPropertyName(this.cmbAuthentication, "");
			this.localizer.SetResourceName(this.cmbAuthentication, "");
			this.cmbAuthentication.Size = new System.Drawing.Size(274, 21);
			this.cmbAuthentication.TabIndex = 9;
			this.cmbAuthentication.SelectedIndexChanged += new System.EventHandler(this.cmbAuthentication_SelectedIndexChanged);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(28, 119);
			this.label1.Name = "label1";
			this.localizer.SetPropertyName(this.label1, "");
			this.localizer.SetResourceName(this.label1, "Authentication");
			this.label1.Size = new System.Drawing.Size(93, 13);
			this.label1.TabIndex = 8;
			// 
			// btnADBaseDNBrowse
			// 
			this.btnADBaseDNBrowse.BackColor = System.Drawing.SystemColors.Control;
			this.btnADBaseDNBrowse.Location = new System.Drawing.Point(447, 87);
			this.btnADBaseDNBrowse.Name = "btnADBaseDNBrowse";
			this.localizer.SetPropertyName(this.btnADBaseDNBrowse, "");
			this.localizer.SetResourceName(this.btnADBaseDNBrowse, "");
			this.btnADBaseDNBrowse.Size = new System.Drawing.Size(30, 23);
			this.btnADBaseDNBrowse.TabIndex = 7;
			this.btnADBaseDNBrowse.Text = "...";
			this.btnADBaseDNBrowse.UseVisualStyleBackColor = true;
			this.btnADBaseDNBrowse.Click += new System.EventHandler(this.btnADBaseDNBrowse_Click);
			// 
			// msgWindowsAuthenticationInfo
			// 
			this.msgWindowsAuthenticationInfo.Location = new System.Drawing.Point(28, 143);
			this.msgWindowsAuthenticationInfo.Name = "msgWindowsAuthenticationInfo";
			this.localizer.SetPropertyName(this.msgWindowsAuthenticationInfo, "");
			this.localizer.SetResourceName(this.msgWindowsAuthenticationInfo, "WindowsAuthenticationInfo");
			this.msgWindowsAuthenticationInfo.Size = new System.Drawing.Size(413, 58);
			this.msgWindowsAuthenticationInfo.TabIndex = 14;
			this.msgWindowsAuthenticationInfo.UseCustomBackColor = true;
			this.msgWindowsAuthenticationInfo.Visible = false;
			// 
			// btnGroupsSelect
			// 
			this.btnGroupsSelect.BackColor = System.Drawing.SystemColors.Control;
			this.btnGroupsSelect.Location = new System.Drawing.Point(447, 330);
			this.btnGroupsSelect.Name = "btnGroupsSelect";
			this.localizer.SetPropertyName(this.btnGroupsSelect, "");
			this.localizer.SetResourceName(this.btnGroupsSelect, "");
			this.btnGroupsSelect.Size = new System.Drawing.Size(32, 23);
			this.btnGroupsSelect.TabIndex = 21;
			this.btnGroupsSelect.Text = "...";
			this.btnGroupsSelect.UseVisualStyleBackColor = true;
			this.btnGroupsSelect.Click += new System.EventHandler(this.btnGroupsSelect_Click);
			// 
			// lblGroups
			// 
			this.lblGroups.AutoSize = true;
			this.lblGroups.Location = new System.Drawing.Point(28, 333);
			this.lblGroups.Name = "lblGroups";
			this.localizer.SetPropertyName(this.lblGroups, "");
			this.localizer.SetResourceName(this.lblGroups, "Groups");
			this.lblGroups.Size = new System.Drawing.Size(57, 13);
			this.lblGroups.TabIndex = 19;
			// 
			// edtGroups
			// 
			this.edtGroups.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.edtGroups.Location = new System.Drawing.Point(167, 330);
			this.edtGroups.Multiline = true;
			this.edtGroups.Name = "edtGroups";
			this.localizer.SetPropertyName(this.edtGroups, "");
			this.edtGroups.ReadOnly = true;
			this.localizer.SetResourceName(this.edtGroups, "");
			this.edtGroups.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.edtGroups.Size = new System.Drawing.Size(274, 58);
			this.edtGroups.TabIndex = 20;
			// 
			// chkADEnabledOnly
			// 
			this.chkADEnabledOnly.AutoSize = true;
			this.chkADEnabledOnly.Location = new System.Drawing.Point(31, 297);
			this.chkADEnabledOnly.Name = "chkADEnabledOnly";
			this.localizer.SetPropertyName(this.chkADEnabledOnly, "");
			this.localizer.SetResourceName(this.chkADEnabledOnly, "ADEnabledOnly");
			this.chkADEnabledOnly.Size = new System.Drawing.Size(116, 17);
			this.chkADEnabledOnly.TabIndex = 18;
			this.chkADEnabledOnly.UseVisualStyleBackColor = true;
			// 
			// chkADVisibleOnly
			// 
			this.chkADVisibleOnly.AutoSize = true;
			this.chkADVisibleOnly.Enabled = false;
			this.chkADVisibleOnly.Location = new System.Drawing.Point(50, 274);
			this.chkADVisibleOnly.Name = "chkADVisibleOnly";
			this.localizer.SetPropertyName(this.chkADVisibleOnly, "");
			this.localizer.SetResourceName(this.chkADVisibleOnly, "ADVisibleOnly");
			this.chkADVisibleOnly.Size = new System.Drawing.Size(107, 17);
			this.chkADVisibleOnly.TabIndex = 17;
			this.chkADVisibleOnly.UseVisualStyleBackColor = true;
			// 
			// cmbADMSUserNameFormat
			// 
			this.cmbADMSUserNameFormat.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbADMSUserNameFormat.FormattingEnabled = true;
			this.cmbADMSUserNameFormat.Location = new System.Drawing.Point(167, 406);
			this.cmbADMSUserNameFormat.Name = "cmbADMSUserNameFormat";
			this.localizer.SetPropertyName(this.cmbADMSUserNameFormat, "");
			this.localizer.SetResourceName(this.cmbADMSUserNameFormat, "");
			this.cmbADMSUserNameFormat.Size = new System.Drawing.Size(274, 21);
			this.cmbADMSUserNameFormat.TabIndex = 23;
			// 
			// lblADMSUserNameFormat
			// 
			this.lblADMSUserNameFormat.AutoSize = true;
			this.lblADMSUserNameFormat.Location = new System.Drawing.Point(28, 409);
			this.lblADMSUserNameFormat.Name = "lblADMSUserNameFormat";
			this.localizer.SetPropertyName(this.lblADMSUserNameFormat, "");
			this.localizer.SetResourceName(this.lblADMSUserNameFormat, "MSUserNameFormat");
			this.lblADMSUserNameFormat.Size = new System.Drawing.Size(120, 13);
			this.lblADMSUserNameFormat.TabIndex = 22;
			// 
			// lblProtocol
			// 
			this.lblProtocol.AutoSize = true;
			this.lblProtocol.Location = new System.Drawing.Point(28, 65);
			this.lblProtocol.Name = "lblProtocol";
			this.localizer.SetPropertyName(this.lblProtocol, "");
			this.localizer.SetResourceName(this.lblProtocol, "Protocol");
			this.lblProtocol.Size = new System.Drawing.Size(62, 13);
			this.lblProtocol.TabIndex = 3;
			// 
			// cmbProtocol
			// 
			this.cmbProtocol.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbProtocol.FormattingEnabled = true;
			this.cmbProtocol.Location = new System.Drawing.Point(167, 62);
			this.cmbProtocol.Name = "cmbProtocol";
			this.localizer.SetPropertyName(this.cmbProtocol, "");
			this.localizer.SetResourceName(this.cmbProtocol, "");
			this.cmbProtocol.Size = new System.Drawing.Size(100, 21);
			this.cmbProtocol.TabIndex = 4;
			// 
			// lblADAuthentication
			// 
			this.lblADAuthentication.Font = new System.Drawing.Font("Tahoma", 10F);
			this.lblADAuthentication.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(51)))), ((int)(((byte)(153)))));
			this.lblADAuthentication.Location = new System.Drawing.Point(0, 439);
			this.lblADAuthentication.Margin = new System.Windows.Forms.Padding(3, 9, 3, 11);
			this.lblADAuthentication.Name = "lblADAuthentication";
			this.localizer.SetPropertyName(this.lblADAuthentication, "");
			this.localizer.SetResourceName(this.lblADAuthentication, "AuthenticationTitle");
			this.lblADAuthentication.Size = new System.Drawing.Size(610, 21);
			this.lblADAuthentication.TabIndex = 24;
			// 
			// cmbADAuthenticationProtocol
			// 
			this.cmbADAuthenticationProtocol.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbADAuthenticationProtocol.FormattingEnabled = true;
			this.cmbADAuthenticationProtocol.Location = new System.Drawing.Point(167, 474);
			this.cmbADAuthenticationProtocol.Name = "cmbADAuthenticationProtocol";
			this.localizer.SetPropertyName(this.cmbADAuthenticationProtocol, "");
			this.localizer.SetResourceName(this.cmbADAuthenticationProtocol, "");
			this.cmbADAuthenticationProtocol.Size = new System.Drawing.Size(274, 21);
			this.cmbADAuthenticationProtocol.TabIndex = 26;
			this.cmbADAuthenticationProtocol.SelectedIndexChanged += new System.EventHandler(this.cmbADAuthenticationProtocol_SelectedIndexChanged);
			// 
			// pnlADOpenId
			// 
			this.pnlADOpenId.Controls.Add(this.chkADOpenIdForceAdfsLogin);
			this.pnlADOpenId.Controls.Add(this.lblADOpenIdDiscoveryUrl);
			this.pnlADOpenId.Controls.Add(this.lblADOpenIdRedirectUrl);
			this.pnlADOpenId.Controls.Add(this.lblADOpenIdClientId);
			this.pnlADOpenId.Controls.Add(this.edtADOpenIdRedirectUrl);
			this.pnlADOpenId.Controls.Add(this.edtADOpenIdClientId);
			this.pnlADOpenId.Controls.Add(this.edtADOpenIdDiscoveryUrl);
			this.pnlADOpenId.Location = new System.Drawing.Point(0, 501);
			this.pnlADOpenId.Name = "pnlADOpenId";
			this.localizer.SetPropertyName(this.pnlADOpenId, "");
			this.localizer.SetResourceName(this.pnlADOpenId, "");
			this.pnlADOpenId.SeparatorColor = null;
			this.pnlADOpenId.Size = new System.Drawing.Size(610, 103);
			this.pnlADOpenId.TabIndex = 27;
			// 
			// chkADOpenIdForceAdfsLogin
			// 
			this.chkADOpenIdForceAdfsLogin.AutoSize = true;
			this.chkADOpenIdForceAdfsLogin.Location = new System.Drawing.Point(167, 81);
			this.chkADOpenIdForceAdfsLogin.Name = "chkADOpenIdForceAdfsLogin";
			this.localizer.SetPropertyName(this.chkADOpenIdForceAdfsLogin, "");
			this.localizer.SetResourceName(this.chkADOpenIdForceAdfsLogin, "OpenIdForceAdfsLogin");
			this.chkADOpenIdForceAdfsLogin.Size = new System.Drawing.Size(152, 17);
			this.chkADOpenIdForceAdfsLogin.TabIndex = 6;
			this.chkADOpenIdForceAdfsLogin.UseVisualStyleBackColor = true;
			// 
			// lblADOpenIdDiscoveryUrl
			// 
			this.lblADOpenIdDiscoveryUrl.AutoSize = true;
			this.lblADOpenIdDiscoveryUrl.Location = new System.Drawing.Point(28, 3);
			this.lblADOpenIdDiscoveryUrl.Name = "lblADOpenIdDiscoveryUrl";
			this.localizer.SetPropertyName(this.lblADOpenIdDiscoveryUrl, "");
			this.localizer.SetResourceName(this.lblADOpenIdDiscoveryUrl, "OpenIdDiscoveryUrl");
			this.lblADOpenIdDiscoveryUrl.Size = new System.Drawing.Size(119, 13);
			this.lblADOpenIdDiscoveryUrl.TabIndex = 0;
			// 
			// lblADOpenIdRedirectUrl
			// 
			this.lblADOpenIdRedirectUrl.AutoSize = true;
			this.lblADOpenIdRedirectUrl.Location = new System.Drawing.Point(28, 57);
			this.lblADOpenIdRedirectUrl.Name = "lblADOpenIdRedirectUrl";
			this.localizer.SetPropertyName(this.lblADOpenIdRedirectUrl, "");
			this.localizer.SetResourceName(this.lblADOpenIdRedirectUrl, "OpenIdRedirectUrl");
			this.lblADOpenIdRedirectUrl.Size = new System.Drawing.Size(112, 13);
			this.lblADOpenIdRedirectUrl.TabIndex = 4;
			// 
			// lblADOpenIdClientId
			// 
			this.lblADOpenIdClientId.AutoSize = true;
			this.lblADOpenIdClientId.Location = new System.Drawing.Point(28, 30);
			this.lblADOpenIdClientId.Name = "lblADOpenIdClientId";
			this.localizer.SetPropertyName(this.lblADOpenIdClientId, "");
			this.localizer.SetResourceName(this.lblADOpenIdClientId, "OpenIdClientId");
			this.lblADOpenIdClientId.Size = new System.Drawing.Size(96, 13);
			this.lblADOpenIdClientId.TabIndex = 2;
			// 
			// edtADOpenIdRedirectUrl
			// 
			this.edtADOpenIdRedirectUrl.Location = new System.Drawing.Point(167, 54);
			this.edtADOpenIdRedirectUrl.Name = "edtADOpenIdRedirectUrl";
			this.localizer.SetPropertyName(this.edtADOpenIdRedirectUrl, "");
			this.localizer.SetResourceName(this.edtADOpenIdRedirectUrl, "");
			this.edtADOpenIdRedirectUrl.Size = new System.Drawing.Size(274, 21);
			this.edtADOpenIdRedirectUrl.TabIndex = 5;
			// 
			// edtADOpenIdClientId
			// 
			this.edtADOpenIdClientId.Location = new System.Drawing.Point(167, 27);
			this.edtADOpenIdClientId.Name = "edtADOpenIdClientId";
			this.localizer.SetPropertyName(this.edtADOpenIdClientId, "");
			this.localizer.SetResourceName(this.edtADOpenIdClientId, "");
			this.edtADOpenIdClientId.Size = new System.Drawing.Size(274, 21);
			this.edtADOpenIdClientId.TabIndex = 3;
			// 
			// edtADOpenIdDiscoveryUrl
			// 
			this.edtADOpenIdDiscoveryUrl.Location = new System.Drawing.Point(167, 0);
			this.edtADOpenIdDiscoveryUrl.Name = "edtADOpenIdDiscoveryUrl";
			this.localizer.SetPropertyName(this.edtADOpenIdDiscoveryUrl, "");
			this.localizer.SetResourceName(this.edtADOpenIdDiscoveryUrl, "");
			this.edtADOpenIdDiscoveryUrl.Size = new System.Drawing.Size(274, 21);
			this.edtADOpenIdDiscoveryUrl.TabIndex = 1;
			// 
			// lblADAuthenticationProtocol
			// 
			this.lblADAuthenticationProtocol.AutoSize = true;
			this.lblADAuthenticationProtocol.Location = new System.Drawing.Point(28, 477);
			this.lblADAuthenticationProtocol.Name = "lblADAuthenticationProtocol";
			this.localizer.SetPropertyName(this.lblADAuthenticationProtocol, "");
			this.localizer.SetResourceName(this.lblADAuthenticationProtocol, "AuthenticationProtocol");
			this.lblADAuthenticationProtocol.Size = new System.Drawing.Size(132, 13);
			this.lblADAuthenticationProtocol.TabIndex = 25;
			// 
			// PageDirectoryServicesAD
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.pnlADOpenId);
			this.Controls.Add(this.cmbADAuthenticationProtocol);
			this.Controls.Add(this.lblADAuthentication);
			this.Controls.Add(this.lblADAuthenticationProtocol);
			this.Controls.Add(this.lblProtocol);
			this.Controls.Add(this.cmbProtocol);
			this.Controls.Add(this.lblADMSUserNameFormat);
			this.Controls.Add(this.cmbADMSUserNameFormat);
			this.Controls.Add(this.chkADVisibleOnly);
			this.Controls.Add(this.chkADEnabledOnly);
			this.Controls.Add(this.edtGroups);
			this.Controls.Add(this.btnGroupsSelect);
			this.Controls.Add(this.lblGroups);
			this.Controls.Add(this.btnADBaseDNBrowse);
			this.Controls.Add(this.cmbAuthentication);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.lblServer);
			this.Controls.Add(this.chkADExchangeOnly);
			this.Controls.Add(this.edtADServer);
			this.Controls.Add(this.edtADPassword);
			this.Controls.Add(this.lblConnection);
			this.Controls.Add(this.lblPassword);
			this.Controls.Add(this.lblUserName);
			this.Controls.Add(this.lblSync);
			this.Controls.Add(this.edtADUserName);
			this.Controls.Add(this.edtADBaseDN);
			this.Controls.Add(this.lblBaseDN);
			this.Controls.Add(this.msgWindowsAuthenticationInfo);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.Name = "PageDirectoryServicesAD";
			this.localizer.SetPropertyName(this, "");
			this.localizer.SetResourceName(this, "");
			this.Size = new System.Drawing.Size(610, 605);
			((System.ComponentModel.ISupportInitialize)(this.localizer)).EndInit();
			this.pnlADOpenId.ResumeLayout(false);
			this.pnlADOpenId.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		/// <summary>
		/// Container that owns the localizer and is disposed in Dispose.
		/// </summary>
		private IContainer components;
		private FormLocalizer localizer;
		private RalviRio.Controls.MSCheckBox chkADExchangeOnly;
		private RalviRio.Controls.MSTextBox edtADPassword;
		private RalviRio.Controls.MSLabel lblPassword;
		private RalviRio.Controls.MSLabel lblUserName;
		private RalviRio.Controls.MSTextBox edtADUserName;
		private RalviRio.Controls.MSLabel lblBaseDN;
		private RalviRio.Controls.MSTextBox edtADBaseDN;
		private RalviRio.Controls.MSTextBox edtADServer;
		private RalviRio.Controls.MSLabel lblServer;
		private RalviRio.Controls.GroupLabel lblSync;
		private RalviRio.Controls.GroupLabel lblConnection;
		private RalviRio.Controls.MSComboBox cmbAuthentication;
		private RalviRio.Controls.MSLabel label1;
		private RalviRio.Controls.MSButton btnADBaseDNBrowse;
		private RalviRio.Controls.MessageBoxControl msgWindowsAuthenticationInfo;
		private RalviRio.Controls.MSButton btnGroupsSelect;
		private RalviRio.Controls.MSLabel lblGroups;
		private RalviRio.Controls.MSTextBox edtGroups;
		private RalviRio.Controls.MSCheckBox chkADEnabledOnly;
		private RalviRio.Controls.MSCheckBox chkADVisibleOnly;
		private RalviRio.Controls.MSComboBox cmbADMSUserNameFormat;
		private RalviRio.Controls.MSLabel lblADMSUserNameFormat;
		private RalviRio.Controls.MSLabel lblProtocol;
		private RalviRio.Controls.MSComboBox cmbProtocol;
		private RalviRio.Controls.GroupLabel lblADAuthentication;
		private RalviRio.Controls.MSComboBox cmbADAuthenticationProtocol;
		private RalviRio.Controls.MSPanel pnlADOpenId;
		private RalviRio.Controls.MSTextBox edtADOpenIdRedirectUrl;
		private RalviRio.Controls.MSTextBox edtADOpenIdClientId;
		private RalviRio.Controls.MSTextBox edtADOpenIdDiscoveryUrl;
		private RalviRio.Controls.MSLabel lblADOpenIdRedirectUrl;
		private RalviRio.Controls.MSLabel lblADOpenIdClientId;
		private RalviRio.Controls.MSLabel lblADAuthenticationProtocol;
		private RalviRio.Controls.MSLabel lblADOpenIdDiscoveryUrl;
		private RalviRio.Controls.MSCheckBox chkADOpenIdForceAdfsLogin;

		#endregion

	}

}
