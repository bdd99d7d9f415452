/*
 * An abstract settings page for syncing users and groups from Office 365. It loads and saves the
 * credential, the sync filters, the selected groups and the OpenID redirect URL in the client's
 * global property store. Each subclass supplies the property key names, so the same page can edit
 * more than one set of keys. ReadSettings fills the fields and check boxes and then calls
 * UpdateUI, which rebuilds the group text and the credential combo from the cached credential
 * list. WriteSettings stores everything and then validates it, and the group picker relies on that
 * write and validation before it queries the server.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using RalviRio;
using RalviRio.Common;
using RalviRio.Common.Progress;
using RalviRio.Controls;
using RalviRio.Client.CredentialManager;

namespace RalviRio.Client.AdminTools
{
	/// <summary>
	/// Subclasses only supply key names through the six abstract properties; all loading, saving
	/// and UI logic lives here.
	/// </summary>
	public abstract class PageDirectoryServicesOffice365Base : MSUserControl, IPageDirectoryServicesSubpage
	{
		#region Settings

		/// <summary>
		/// A comma-separated list of selected group names, or null when none is stored; edtGroups
		/// only shows a formatted copy of it.
		/// </summary>
		string groups;
		/// <summary>
		/// The selected credential id; it is null when nothing is chosen or when the stored id is
		/// not among the Office365_Modern credentials.
		/// </summary>
		long? credId;

		#endregion

		public PageDirectoryServicesOffice365Base()
		{
			InitializeComponent();
			localizer.Execute(GetType().Assembly);

			// Under the UI self-test the constructor stops before UpdateUI, so the server is not
			// asked for credentials.
			if (UiSelfTest.__UISelfTestContext)
				return;

			UpdateUI();
		}

		#region IPageDirectoryServicesSubpage Interface

		public void ReadSettings()
		{
			GlobalPropertyStore globalProperties = ClientContext.Current.GlobalProperties;
			this.credId = globalProperties.ReadInt64(GlobalPropertyOffice365Credential);
			// A missing value defaults to checked for the Exchange Online filter, and to unchecked
			// for the other two check boxes.
			this.chkExchangeOnly.Checked = (globalProperties.ReadBoolean(GlobalPropertyOffice365LicensedExchangeOnlineOnly).GetValueOrDefault(true));
			this.chkEnabledOnly.Checked = (globalProperties.ReadBoolean(GlobalPropertyOffice365EnabledOnly).GetValueOrDefault(false));
			this.groups = globalProperties.ReadString(GlobalPropertyOffice365Groups);
			this.chkM365GroupsAsUsers.Checked = (globalProperties.ReadBoolean(GlobalPropertyOffice365SyncMicrosoft365GroupsAsUsers).GetValueOrDefault(false));
			edtOpenIDRedirectUrl.Text = globalProperties.ReadString(GlobalPropertyOffice365RedirectUrl);

			// UpdateUI checks credId against the credential list and drops it if it is no longer
			// there.
			UpdateUI();
		}

		public bool WriteSettings()
		{
			// The values are written before validation, so they reach the store even when this
			// method returns false.
			bool ok = true;
			GlobalPropertyStore globalProperties = ClientContext.Current.GlobalProperties;
			globalProperties.Write(GlobalPropertyOffice365Credential, this.credId);
			globalProperties.Write(GlobalPropertyOffice365LicensedExchangeOnlineOnly, new bool?(this.chkExchangeOnly.Checked));
			globalProperties.Write(GlobalPropertyOffice365EnabledOnly, new bool?(this.chkEnabledOnly.Checked));
			globalProperties.Write(GlobalPropertyOffice365Groups, this.groups);
			globalProperties.Write(GlobalPropertyOffice365SyncMicrosoft365GroupsAsUsers, new bool?(this.chkM365GroupsAsUsers.Checked));
			globalProperties.Write(GlobalPropertyOffice365RedirectUrl, edtOpenIDRedirectUrl.TextNormalized);
			// Validation fails whenever credId is null, which includes a stored id that UpdateUI
			// dropped because it is no longer listed.
			ok &= ImageListFactory.Validate(this.credId.HasValue, ImageListFactory.DefaultReadOnlyTextBoxBackgroundColor, this.cmbCredentials);
			ok &= ImageListFactory.ValidateNotEmpty(edtOpenIDRedirectUrl);
			return ok;
		}

		#endregion

		#region UI Management

		private void UpdateUI()
		{
			this.edtGroups.Text = PageDirectoryServices.FormatGroups(this.groups, ',');

			// The list is fetched from the server only while it is null;
			// btnCredentialManager_Click sets it back to null to force a reload.
			if (this.credentialList == null)
			{
				this.credentialList = new CredentialList();
				this.credentialList.AddRange(
					from x in ClientContext.Current.Intf.CredentialsGet()
					where x.Type == RalviRio.Common.Types.CredentialType.Office365_Modern
					select x
				);
			}

			this.cmbCredentials.Items.Clear();
			this.cmbCredentials.Items.AddRange(this.credentialList.ToArray());
			this.cmbCredentials.DisplayMember = "Description";
			this.cmbCredentials.ValueMember = "CredentialId";

			if (this.credId != null)
			{
				// This matches by id rather than by instance, so a selection survives a reload of
				// the list.
				Credential entry = this.credentialList.FirstOrDefault(x => x.CredentialId == this.credId.Value);
				if (entry != null)
				{
					this.cmbCredentials.SelectedItem = entry;
				}
				else
				{
					// Clearing credId here means the next WriteSettings stores null and reports a
					// validation failure.
					this.credId = null;
					this.cmbCredentials.SelectedIndex = -1;
				}
			}
			else
			{
				this.cmbCredentials.SelectedIndex = -1;
			}
		}

		private void btnGroupsSelect_Click(object sender, EventArgs e)
		{
			// Groups are only fetched once the current settings are valid and written to the
			// store.
			if (!WriteSettings())
			{
				ImageListFactory.ShowValidationFailed(this);
				return;
			}

			DirectoryGroup[] groups = null;
			// The fetch runs inside a progress dialog, and the delegate hands its result back
			// through the captured local.
			ProgressDialog.Show(this, ProgressFlags.Threadsafe | ProgressFlags.FakeCancellable, delegate(ProgressContext x)
			{
				groups = ClientContext.Current.Intf.DirectoryGetGroups();
			});

			// A null group setting is treated as an empty selection; for example, "A,B" becomes
			// the list [A, B].
			List<string> selectedGroups = new List<string>(TextNormalizer.SafeSplit(this.groups ?? String.Empty, ','));

			if (GroupBrowserDialog.ShowDialog(this, groups, selectedGroups))
			{
				// The picked names are joined back with commas and normalized, and then UpdateUI
				// redraws the group text.
				this.groups = TextNormalizer.Normalize(TextNormalizer.SafeJoin(selectedGroups.ToArray(), ',', true));
				UpdateUI();
			}
		}

		#endregion

		private void btnCredentialManager_Click(object sender, EventArgs e)
		{
			// A null result keeps the earlier credId, but the list is still reloaded below.
			long? newCredId = CredentialManagerDialog.ShowDialog(this, this.credId, RalviRio.Common.Types.CredentialType.Office365_Modern);
			if (newCredId != null)
				this.credId = newCredId;

			// The credential list entries need to be refreshed, due to the potential name change the user may have performed.
			this.credentialList = null;
			UpdateUI();
		}

		private void cmbCredentials_SelectionChangeCommitted(object sender, EventArgs e)
		{
			// The as-cast gives null when no Credential is selected, which clears credId.
			this.credId = (this.cmbCredentials.SelectedItem as Credential)?.CredentialId;
		}

		private void cmbCredentials_DrawItem(object sender, DrawItemEventArgs e)
		{
			// Index is -1 when the combo has no item to draw.
			if (e.Index < 0)
				return;

			Credential entry = this.cmbCredentials.Items[e.Index] as Credential;
			StringFormat stringFormat = new StringFormat(StringFormat.GenericDefault)
			{
				LineAlignment = StringAlignment.Center
			};

			// Selected rows use the system highlight colours and all other rows use the control
			// colours, each centred vertically.
			if ((e.State & DrawItemState.Selected) == DrawItemState.Selected)
			{
				e.Graphics.FillRectangle(SystemBrushes.Highlight, e.Bounds);
				e.Graphics.DrawString(entry.Description, e.Font, SystemBrushes.HighlightText, e.Bounds, stringFormat);
			}
			else
			{
				e.Graphics.FillRectangle(SystemBrushes.Control, e.Bounds);
				e.Graphics.DrawString(entry.Description, e.Font, SystemBrushes.ControlText, e.Bounds, stringFormat);
			}
			stringFormat.Dispose();
			e.DrawFocusRectangle();
		}

		/// <summary>
		/// This is the global property key for the credential id; it is read with ReadInt64 and
		/// written as a nullable long.
		/// </summary>
		protected abstract string GlobalPropertyOffice365Credential
		{
			get;
		}

		protected abstract string GlobalPropertyOffice365LicensedExchangeOnlineOnly
		{
			get;
		}

		protected abstract string GlobalPropertyOffice365EnabledOnly
		{
			get;
		}

		protected abstract string GlobalPropertyOffice365Groups
		{
			get;
		}

		protected abstract string GlobalPropertyOffice365RedirectUrl
		{
			get;
		}

		protected abstract string GlobalPropertyOffice365SyncMicrosoft365GroupsAsUsers
		{
			get;
		}

		/// <summary>
		/// This disposes the designer container, which owns the localizer and the localized
		/// component.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
				components.Dispose();

			base.Dispose(disposing);
		}

		#region Designer

		private IContainer components;
		private GroupLabel lblConnection;
		private FormLocalizer localizer;
		private MSLabel lblCredentials;
		private MSButton btnGroupsSelect;
		private MSLabel lblGroups;
		private MSTextBox edtGroups;
		private GroupLabel lblSync;
		private MSCheckBox chkExchangeOnly;
		private MSCheckBox chkEnabledOnly;
		private MSComboBox cmbCredentials;
		private MSButton btnCredentialManager;
		/// <summary>
		/// This is a cache of Office365_Modern credentials, shared by UpdateUI and
		/// btnCredentialManager_Click.
		/// </summary>
		private CredentialList credentialList;
		private GroupLabel lblAuthentication;
		private MSTextBox edtOpenIDRedirectUrl;
		private MSLabel lblOpenIDRedirectUrl;
		private MSCheckBox chkM365GroupsAsUsers;

		private void InitializeComponent()
		{
			this.components = new Container();
			this.lblConnection = new GroupLabel();
			this.localizer = new FormLocalizer(this.components);
			this.lblCredentials = new RalviRio.Controls.MSLabel();
			this.btnGroupsSelect = new MSButton();
			this.lblGroups = new MSLabel();
			this.edtGroups = new MSTextBox();
			this.lblSync = new GroupLabel();
			this.chkExchangeOnly = new MSCheckBox();
			this.chkEnabledOnly = new MSCheckBox();
			this.cmbCredentials = new MSComboBox();
			this.btnCredentialManager = new MSButton();
			this.lblAuthentication = new GroupLabel();
			this.edtOpenIDRedirectUrl = new RalviRio.Controls.MSTextBox();
			this.lblOpenIDRedirectUrl = new RalviRio.Controls.MSLabel();
			this.chkM365GroupsAsUsers = new RalviRio.Controls.MSCheckBox();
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
			this.lblConnection.Font = new Font("Tahoma", 10F);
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
			this.localizer.ResourcePrefix = "PageDS_Office365_";
			this.localizer.ResourceSource = "RalviRio.Client.AdminTools.UI";
			// 
			// lblCredentials
			// 
			this.lblCredentials.AutoSize = true;
			this.lblCredentials.Location = new System.Drawing.Point(28, 38);
			this.lblCredentials.Name = "lblCredentials";
			this.localizer.SetPropertyName(this.lblCredentials, "");
			this.localizer.SetResourceName(this.lblCredentials, "Credentials");
			this.lblCredentials.Size = new System.Drawing.Size(77, 13);
			this.lblCredentials.TabIndex = 1;
			// 
			// btnGroupsSelect
			// 
			this.btnGroupsSelect.BackColor = SystemColors.Control;
			this.btnGroupsSelect.Location = new System.Drawing.Point(447, 153);
			this.btnGroupsSelect.Name = "btnGroupsSelect";
			this.localizer.SetPropertyName(this.btnGroupsSelect, "");
			this.localizer.SetResourceName(this.btnGroupsSelect, "");
			this.btnGroupsSelect.Size = new System.Drawing.Size(30, 23);
			this.btnGroupsSelect.TabIndex = 9;
			this.btnGroupsSelect.Text = "...";
			this.btnGroupsSelect.UseVisualStyleBackColor = true;
			this.btnGroupsSelect.Click += new System.EventHandler(this.btnGroupsSelect_Click);
			// 
			// lblGroups
			// 
			this.lblGroups.AutoSize = true;
			this.lblGroups.Location = new System.Drawing.Point(28, 157);
			this.lblGroups.Name = "lblGroups";
			this.localizer.SetPropertyName(this.lblGroups, "");
			this.localizer.SetResourceName(this.lblGroups, "Groups");
			this.lblGroups.Size = new System.Drawing.Size(57, 13);
			this.lblGroups.TabIndex = 7;
			// 
			// edtGroups
			// 
			this.edtGroups.Font = new Font("Tahoma", 8.25F);
			this.edtGroups.Location = new System.Drawing.Point(234, 154);
			this.edtGroups.Multiline = true;
			this.edtGroups.Name = "edtGroups";
			this.localizer.SetPropertyName(this.edtGroups, "");
			this.edtGroups.ReadOnly = true;
			this.localizer.SetResourceName(this.edtGroups, "");
			this.edtGroups.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.edtGroups.Size = new System.Drawing.Size(207, 58);
			this.edtGroups.TabIndex = 8;
			// 
			// lblSync
			// 
			this.lblSync.Font = new Font("Tahoma", 10F);
			this.lblSync.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(51)))), ((int)(((byte)(153)))));
			this.lblSync.Location = new System.Drawing.Point(0, 67);
			this.lblSync.Margin = new System.Windows.Forms.Padding(3, 12, 3, 12);
			this.lblSync.Name = "lblSync";
			this.localizer.SetPropertyName(this.lblSync, "");
			this.localizer.SetResourceName(this.lblSync, "Sync");
			this.lblSync.Size = new System.Drawing.Size(610, 21);
			this.lblSync.TabIndex = 4;
			// 
			// chkExchangeOnly
			// 
			this.chkExchangeOnly.AutoSize = true;
			this.chkExchangeOnly.Location = new System.Drawing.Point(31, 105);
			this.chkExchangeOnly.Name = "chkExchangeOnly";
			this.localizer.SetPropertyName(this.chkExchangeOnly, "");
			this.localizer.SetResourceName(this.chkExchangeOnly, "ExchangeOnlineOnly");
			this.chkExchangeOnly.Size = new System.Drawing.Size(141, 17);
			this.chkExchangeOnly.TabIndex = 5;
			this.chkExchangeOnly.UseVisualStyleBackColor = true;
			// 
			// chkEnabledOnly
			// 
			this.chkEnabledOnly.AutoSize = true;
			this.chkEnabledOnly.Location = new System.Drawing.Point(31, 128);
			this.chkEnabledOnly.Name = "chkEnabledOnly";
			this.localizer.SetPropertyName(this.chkEnabledOnly, "");
			this.localizer.SetResourceName(this.chkEnabledOnly, "AzureADEnabledOnly");
			this.chkEnabledOnly.Size = new System.Drawing.Size(144, 17);
			this.chkEnabledOnly.TabIndex = 6;
			this.chkEnabledOnly.UseVisualStyleBackColor = true;
			// 
			// cmbCredentials
			// 
			this.cmbCredentials.BackColor = SystemColors.Control;
			this.cmbCredentials.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.cmbCredentials.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbCredentials.Location = new System.Drawing.Point(167, 35);
			this.cmbCredentials.Name = "cmbCredentials";
			this.localizer.SetPropertyName(this.cmbCredentials, "");
			this.localizer.SetResourceName(this.cmbCredentials, "");
			this.cmbCredentials.Size = new System.Drawing.Size(274, 22);
			this.cmbCredentials.Sorted = true;
			this.cmbCredentials.TabIndex = 2;
			this.cmbCredentials.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.cmbCredentials_DrawItem);
			this.cmbCredentials.SelectionChangeCommitted += new System.EventHandler(this.cmbCredentials_SelectionChangeCommitted);
			// 
			// btnCredentialManager
			// 
			this.btnCredentialManager.BackColor = SystemColors.Control;
			this.btnCredentialManager.Location = new System.Drawing.Point(447, 34);
			this.btnCredentialManager.Name = "btnCredentialManager";
			this.localizer.SetPropertyName(this.btnCredentialManager, "");
			this.localizer.SetResourceName(this.btnCredentialManager, "");
			this.btnCredentialManager.Size = new System.Drawing.Size(30, 23);
			this.btnCredentialManager.TabIndex = 3;
			this.btnCredentialManager.Text = "...";
			this.btnCredentialManager.UseVisualStyleBackColor = true;
			this.btnCredentialManager.Click += new System.EventHandler(this.btnCredentialManager_Click);
			// 
			// lblAuthentication
			// 
			this.lblAuthentication.Font = new Font("Tahoma", 10F);
			this.lblAuthentication.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(51)))), ((int)(((byte)(153)))));
			this.lblAuthentication.Location = new System.Drawing.Point(0, 259);
			this.lblAuthentication.Margin = new System.Windows.Forms.Padding(3, 12, 3, 12);
			this.lblAuthentication.Name = "lblAuthentication";
			this.localizer.SetPropertyName(this.lblAuthentication, "");
			this.localizer.SetResourceName(this.lblAuthentication, "Authentication");
			this.lblAuthentication.Size = new System.Drawing.Size(610, 21);
			this.lblAuthentication.TabIndex = 10;
			// 
			// edtOpenIDRedirectUrl
			// 
			this.edtOpenIDRedirectUrl.Location = new System.Drawing.Point(167, 295);
			this.edtOpenIDRedirectUrl.Name = "edtOpenIDRedirectUrl";
			this.localizer.SetPropertyName(this.edtOpenIDRedirectUrl, "");
			this.localizer.SetResourceName(this.edtOpenIDRedirectUrl, "");
			this.edtOpenIDRedirectUrl.Size = new System.Drawing.Size(274, 21);
			this.edtOpenIDRedirectUrl.TabIndex = 12;
			// 
			// lblOpenIDRedirectUrl
			// 
			this.lblOpenIDRedirectUrl.AutoSize = true;
			this.lblOpenIDRedirectUrl.Location = new System.Drawing.Point(28, 298);
			this.lblOpenIDRedirectUrl.Name = "lblOpenIDRedirectUrl";
			this.localizer.SetPropertyName(this.lblOpenIDRedirectUrl, "");
			this.localizer.SetResourceName(this.lblOpenIDRedirectUrl, "OpenIDRedirectUrl");
			this.lblOpenIDRedirectUrl.Size = new System.Drawing.Size(113, 13);
			this.lblOpenIDRedirectUrl.TabIndex = 11;
			// 
			// chkM365GroupsAsUsers
			// 
			this.chkM365GroupsAsUsers.AutoSize = true;
			this.chkM365GroupsAsUsers.Location = new System.Drawing.Point(31, 227);
			this.chkM365GroupsAsUsers.Name = "chkM365GroupsAsUsers";
			this.localizer.SetPropertyName(this.chkM365GroupsAsUsers, "");
			this.localizer.SetResourceName(this.chkM365GroupsAsUsers, "AzureADM365GroupsEnabled");
			this.chkM365GroupsAsUsers.Size = new System.Drawing.Size(182, 17);
			this.chkM365GroupsAsUsers.TabIndex = 13;
			this.chkM365GroupsAsUsers.UseVisualStyleBackColor = true;
			// 
			// PageDirectoryServicesOffice365Base
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.chkM365GroupsAsUsers);
			this.Controls.Add(this.edtOpenIDRedirectUrl);
			this.Controls.Add(this.lblOpenIDRedirectUrl);
			this.Controls.Add(this.lblAuthentication);
			this.Controls.Add(this.btnCredentialManager);
			this.Controls.Add(this.cmbCredentials);
			this.Controls.Add(this.chkEnabledOnly);
			this.Controls.Add(this.chkExchangeOnly);
			this.Controls.Add(this.btnGroupsSelect);
			this.Controls.Add(this.lblGroups);
			this.Controls.Add(this.edtGroups);
			this.Controls.Add(this.lblSync);
			this.Controls.Add(this.lblCredentials);
			this.Controls.Add(this.lblConnection);
			this.Font = new Font("Tahoma", 8.25F);
			this.Name = "PageDirectoryServicesOffice365Base";
			this.localizer.SetPropertyName(this, "");
			this.localizer.SetResourceName(this, "");
			this.Size = new System.Drawing.Size(610, 320);
			((System.ComponentModel.ISupportInitialize)(this.localizer)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

	}
}
