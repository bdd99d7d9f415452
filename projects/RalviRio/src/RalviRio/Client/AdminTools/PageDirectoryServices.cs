/*
 * Lets an admin pick a directory-sync integration type, edit its settings and run or test a
 * synchronization. The chosen type is stored in the global property "public.ldap.type", and
 * DoRefresh builds the matching subpage control inside the container panel; missing or unknown
 * types fall back to the AD subpage. InternalReadSettings and InternalWriteSettings combine the
 * shared delete-users flag with the subpage's own ReadSettings and WriteSettings through
 * IPageDirectoryServicesSubpage. Test and Synchronize both save settings first, then call
 * DirectorySync on the server under a progress dialog and show the sorted results. Hosts must
 * start the page through Initialize(object[]), because the parameterless IPage.Initialize throws.
 */
using System;
using System.IO;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using RalviRio.Common;
using RalviRio.Common.Progress;
using RalviRio.Common.Types;
using Microsoft.Win32;

using RalviRio.Controls;
using System.ComponentModel;

namespace RalviRio.Client.AdminTools
{
	[HelpTopic("mads_sync")]
	public class PageDirectoryServices : MSUserControl, IPage2, IPage
	{
		/// <summary>
		/// Can be null because the page declares HostOptional, so callers such as DoSynchronize
		/// check it before use.
		/// </summary>
		private IPageHost _host;
		/// <summary>
		/// The current type-specific control; DoRefresh replaces it, and the read and write helpers
		/// cast it to IPageDirectoryServicesSubpage.
		/// </summary>
		private Control _subpage;

		private System.ComponentModel.IContainer components;
		private FormLocalizer localizer;
		private System.Windows.Forms.PictureBox pictureBox;
		private RalviRio.Controls.MSButton btnSynchronize;
		private RalviRio.Controls.MSButton btnTestSettings;
		private System.Windows.Forms.Panel container;
		private RalviRio.Controls.MSLabel lblType;
		private RalviRio.Controls.GroupLabel lblIntegrationModule;
		private RalviRio.Controls.MSComboBox cmbType;
		private RalviRio.Controls.MSLabel lblHelpText;
		private RalviRio.Controls.MSButton btnEditPrivileges;
		private System.Windows.Forms.Panel commonContainer;
		private RalviRio.Controls.MSCheckBox chkDeleteUsers;
		private RalviRio.Controls.GroupLabel lblGeneralOptions;

		public IPageHost Host
		{
			get { return _host; }
			set { _host = value; }
		}

		PageOptions IPage2.Options
		{
			get
			{
				return PageOptions.HostOptional;
			}
		}

		public string GetHelpTopicId()
		{
			return null;
		}

		/// <summary>
		/// Throws so that a host calling the plain IPage entry point fails at once instead of
		/// showing a page with no subpage.
		/// </summary>
		void IPage.Initialize()
		{
			// Page2 initialization is done in Initialize(argv).
			throw new InvalidOperationException();
		}

		/// <summary>
		/// The arguments are ignored; the page takes all of its state from the global properties.
		/// </summary>
		public void Initialize(object[] args)
		{
			DoRefresh();
		}

		public void InitializedAndShown()
		{
		}

		private void DoRefresh()
		{
			// Disposes the previous subpage before the new one is built, so switching types does
			// not leave the old control in the container.
			DisposeHelper.DisposeAndNull(ref _subpage);

			string _type = ClientContext.Current.StoreGetGlobalProperty("public.ldap.type");

			cmbType.SelectValue(_type);

			switch ( _type )
			{
				case "LdapGeneric":
					_subpage = new PageDirectoryServicesLdap();
					break;

				case "MDaemon":
					// This type is skipped in ServiceProviderEdition and falls through to the AD
					// subpage, matching the constructor, which does not offer it there.
					if ( ClientContext.Current.ProductType != ProductType.ServiceProviderEdition )
						_subpage = new PageDirectoryServicesMDaemon();
					break;

				case "Kerio":
					_subpage = new PageDirectoryServicesKerio();
					break;

				case "IceWarp":
					_subpage = new PageDirectoryServicesIceWarp();
					break;

				case "AppIntegration":
					_subpage = new PageDirectoryServicesAppIntegration();
					break;

				case "GoogleApps":
					_subpage = new PageDirectoryServicesGoogleApps();
					break;

				case "Office365OpenIDConnect" :
					_subpage = new PageDirectoryServicesOffice365Global();
					break;

				case "Office365ChinaOpenIDConnect" :
					_subpage = new PageDirectoryServicesOffice365China();
					break;
			}

			// For example, "ActiveDirectory", a null value or any unknown string matches no case
			// and gets the AD subpage.
			if ( _subpage == null )
				_subpage = new PageDirectoryServicesAD();

			_subpage.Location = new Point(0, 0);

			InternalReadSettings();

			container.Controls.Add(_subpage);
			// The container takes the subpage's height and the shared options move below it; for a
			// 200-pixel subpage at top 159, commonContainer.Top becomes 359.
			container.Height = _subpage.Height;
			commonContainer.Top = container.Bottom;
		}

		/// <summary>
		/// Always allows closing; the validation result of the write is ignored here.
		/// </summary>
		public bool CloseQuery()
		{
			InternalWriteSettings();
			return true;
		}

		public PageDirectoryServices()
		{
			InitializeComponent();

			this.localizer.Execute(this.GetType().Assembly);

			// Under the UI self-test, returns before the combo is filled, so ClientContext is not
			// touched.
			if ( UiSelfTest.__UISelfTestContext )
				return;

			cmbType.Items.Clear();
			cmbType.Items.Add(new ComboItem<string>("Active Directory", "ActiveDirectory"));
			cmbType.Items.Add(new ComboItem<string>("Application Integration", "AppIntegration"));
			cmbType.Items.Add(new ComboItem<string>("Google Workspace", "GoogleApps"));
			cmbType.Items.Add(new ComboItem<string>("IceWarp Server", "IceWarp"));
			cmbType.Items.Add(new ComboItem<string>("Kerio Connect", "Kerio"));
			cmbType.Items.Add(new ComboItem<string>("LDAP Generic", "LdapGeneric"));

			if ( ClientContext.Current.ProductType != ProductType.ServiceProviderEdition )
				cmbType.Items.Add(new ComboItem<string>("MDaemon USERLIST.DAT", "MDaemon"));

			cmbType.Items.Add(new ComboItem<string>("Microsoft 365", "Office365OpenIDConnect"));
			cmbType.Items.Add(new ComboItem<string>("Microsoft 365 operated by 21Vianet", "Office365ChinaOpenIDConnect"));
		}

		private void btnTestSettings_Click(object sender, EventArgs e)
		{
			DoSynchronize(true);
		}

		private void btnSynchronize_Click(object sender, EventArgs e)
		{
			DoSynchronize(false);
		}

		private void DoSynchronize(bool dryRun)
		{
			// A failed subpage validation stops the run before any server call.
			if ( !InternalWriteSettings() )
			{
				ImageListFactory.ShowValidationFailed(this);
				return;
			}

			DirectorySyncResult[] userList = null;

			// The delegate assigns the captured userList; a dry run also hides progress detail.
			ProgressDialog.Show(this, ProgressFlags.NoStop | (dryRun ? ProgressFlags.NoDetail : 0), delegate(ProgressContext monitor) {
				userList = ClientContext.Current.Intf.DirectorySync(dryRun);
			});

			// Host folders are refreshed only after a real run, and only when at least one result
			// has a nonzero State.
			if ( !dryRun )
			{
				if ( Array.FindIndex(userList, delegate(DirectorySyncResult m) {
					return m.State != 0;
				}) != -1 )
				{
					if ( Host != null )
						Host.RefreshFolders();
				}
			}

			// Sorts by DirectorySyncResult's own comparison before showing the results.
			Array.Sort(userList);

			DirectoryServicesTestResultDialog.ShowDialog(this, userList, dryRun);
		}

		private void cmbType_SelectionChangeCommitted(object sender, EventArgs e)
		{
			// Saves the outgoing subpage's edits before the type changes, because DoRefresh
			// disposes that subpage.
			InternalWriteSettings();

			ClientContext.Current.StoreSetGlobalProperty("public.ldap.type", cmbType.GetSelectedListItemValue<string>());

			DoRefresh();
		}

		/// <summary>
		/// Turns a separator-delimited group list into one group per line; null or empty input
		/// yields the all-users text, and Trim drops the last line break.
		/// </summary>
		internal static string FormatGroups(string str, char separator)
		{
			string[] arr = TextNormalizer.SafeSplit(str ?? string.Empty, separator);
			if ( arr.Length == 0 )
				return StringResources.DirServGroupsAllUsers;

			StringBuilder sb = new StringBuilder();
			foreach ( string x in arr )
				sb.AppendLine(x);

			return sb.ToString().Trim();
		}

		private void InternalReadSettings()
		{
			((IPageDirectoryServicesSubpage)_subpage).ReadSettings();

			var p = ClientContext.Current.GlobalProperties;
			// A missing property counts as false.
			chkDeleteUsers.Checked = p.ReadBoolean("public.ldap.general.deleteUsers") ?? false;
		}

		private bool InternalWriteSettings()
		{
			ClientContext.Current.GlobalProperties.Write("public.ldap.general.deleteUsers", chkDeleteUsers.Checked);

			// The delete-users flag is saved even when the subpage's validation fails.
			return ((IPageDirectoryServicesSubpage)_subpage).WriteSettings();
		}

		private void btnEditPrivileges_Click(object sender, EventArgs e)
		{
			DoEditPrivileges();
		}

		private void DoEditPrivileges()
		{
			InternalWriteSettings();

			var p = ClientContext.Current.GlobalProperties;

			// Defaults apply when a property is absent: Login rights, all logins, no MFA and read
			// access to the user's own folder. Values are written back as long.
			UserRights rights = (UserRights)(p.ReadInt32("public.ldap.defaultPriv.rights") ?? (int)UserRights.Login);
			LoginPrivilege logins = (LoginPrivilege)(p.ReadInt32("public.ldap.defaultPriv.login") ?? (int)LoginPrivilege.All);
			bool requireMultiFactorAuth = p.ReadBoolean("public.ldap.defaultPriv.mfa") ?? false;
			FolderAccess ownFolderAccess = (FolderAccess)(p.ReadInt32("public.ldap.defaultPriv.ownFolderAccess") ?? (int)FolderAccess.Read);
			FolderAccessList folderAccess = FolderAccessList.Deserialize(p.ReadString("public.ldap.defaultPriv.folderAccessList"));

			// The values are changed only through the ref parameters and saved only if the dialog
			// returns true.
			if ( UserPrivilegesDialog.ShowDialog(this, ClientContext.Current.Intf.UseOpenIDConnect(), ref rights, ref logins, ref ownFolderAccess, ref folderAccess, ref requireMultiFactorAuth) )
			{
				p.Write("public.ldap.defaultPriv.rights", (long)rights);
				p.Write("public.ldap.defaultPriv.login", (long)logins);
				p.Write("public.ldap.defaultPriv.mfa", requireMultiFactorAuth);
				p.Write("public.ldap.defaultPriv.ownFolderAccess", (long)ownFolderAccess);
				p.Write("public.ldap.defaultPriv.folderAccessList", folderAccess.Serialize());
			}
		}

		protected override void Dispose(bool disposing)
		{
			if ( disposing && components != null )
				components.Dispose();

			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PageDirectoryServices));
			this.localizer = new FormLocalizer(this.components);
			this.pictureBox = new System.Windows.Forms.PictureBox();
			this.btnTestSettings = new RalviRio.Controls.MSButton();
			this.btnSynchronize = new RalviRio.Controls.MSButton();
			this.container = new System.Windows.Forms.Panel();
			this.lblType = new RalviRio.Controls.MSLabel();
			this.lblIntegrationModule = new RalviRio.Controls.GroupLabel();
			this.cmbType = new RalviRio.Controls.MSComboBox();
			this.lblHelpText = new RalviRio.Controls.MSLabel();
			this.btnEditPrivileges = new RalviRio.Controls.MSButton();
			this.commonContainer = new System.Windows.Forms.Panel();
			this.chkDeleteUsers = new RalviRio.Controls.MSCheckBox();
			this.lblGeneralOptions = new RalviRio.Controls.GroupLabel();
			LocalizedComponent localizedComponent = new LocalizedComponent(this.components);
			((System.ComponentModel.ISupportInitialize)(this.localizer)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox)).BeginInit();
			this.commonContainer.SuspendLayout();
			this.SuspendLayout();
			//
			// localizedComponent
			//
			this.localizer.SetPropertyName(localizedComponent, "");
			this.localizer.SetResourceName(localizedComponent, "");
			//
			// localizer
			//
			this.localizer.ResourcePrefix = "PageDS_Main_";
			this.localizer.ResourceSource = "RalviRio.Client.AdminTools.UI";
			//
			// pictureBox
			//
			this.pictureBox.Image = RalviRio.Resources.Icons.DirectorySync48;
			this.pictureBox.Location = new System.Drawing.Point(16, 10);
			this.pictureBox.Name = "pictureBox";
			this.localizer.SetPropertyName(this.pictureBox, "");
			this.localizer.SetResourceName(this.pictureBox, "");
			this.pictureBox.Size = new System.Drawing.Size(48, 48);
			this.pictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			this.pictureBox.TabIndex = 59;
			this.pictureBox.TabStop = false;
			//
			// btnTestSettings
			//
			this.btnTestSettings.BackColor = System.Drawing.SystemColors.Control;
			this.btnTestSettings.Location = new System.Drawing.Point(235, 92);
			this.btnTestSettings.Name = "btnTestSettings";
			this.localizer.SetPropertyName(this.btnTestSettings, "");
			this.localizer.SetResourceName(this.btnTestSettings, "TestSettings");
			this.btnTestSettings.Size = new System.Drawing.Size(100, 23);
			this.btnTestSettings.TabIndex = 6;
			this.btnTestSettings.UseVisualStyleBackColor = true;
			this.btnTestSettings.Click += new System.EventHandler(this.btnTestSettings_Click);
			//
			// btnSynchronize
			//
			this.btnSynchronize.BackColor = System.Drawing.SystemColors.Control;
			this.btnSynchronize.Location = new System.Drawing.Point(341, 92);
			this.btnSynchronize.Name = "btnSynchronize";
			this.localizer.SetPropertyName(this.btnSynchronize, "");
			this.localizer.SetResourceName(this.btnSynchronize, "Synchronize");
			this.btnSynchronize.Size = new System.Drawing.Size(100, 23);
			this.btnSynchronize.TabIndex = 7;
			this.btnSynchronize.UseVisualStyleBackColor = true;
			this.btnSynchronize.Click += new System.EventHandler(this.btnSynchronize_Click);
			//
			// container
			//
			this.container.Location = new System.Drawing.Point(77, 159);
			this.container.Name = "container";
			this.localizer.SetPropertyName(this.container, "");
			this.localizer.SetResourceName(this.container, "");
			this.container.Size = new System.Drawing.Size(610, 90);
			this.container.TabIndex = 1;
			//
			// lblType
			//
			this.lblType.AutoSize = true;
			this.lblType.Location = new System.Drawing.Point(105, 120);
			this.lblType.Name = "lblType";
			this.localizer.SetPropertyName(this.lblType, "");
			this.localizer.SetResourceName(this.lblType, "Type");
			this.lblType.Size = new System.Drawing.Size(47, 13);
			this.lblType.TabIndex = 96;
			//
			// lblIntegrationModule
			//
			this.lblIntegrationModule.Font = new System.Drawing.Font("Tahoma", 10F);
			this.lblIntegrationModule.ForeColor = System.Drawing.Color.FromArgb(0, 51, 153);
			this.lblIntegrationModule.Location = new System.Drawing.Point(77, 82);
			this.lblIntegrationModule.Name = "lblIntegrationModule";
			this.localizer.SetPropertyName(this.lblIntegrationModule, "");
			this.localizer.SetResourceName(this.lblIntegrationModule, "IntegrationModule");
			this.lblIntegrationModule.Size = new System.Drawing.Size(610, 21);
			this.lblIntegrationModule.TabIndex = 97;
			//
			// cmbType
			//
			this.cmbType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbType.FormattingEnabled = true;
			this.cmbType.Location = new System.Drawing.Point(244, 117);
			this.cmbType.Name = "cmbType";
			this.localizer.SetPropertyName(this.cmbType, "");
			this.localizer.SetResourceName(this.cmbType, "");
			this.cmbType.Size = new System.Drawing.Size(274, 21);
			this.cmbType.TabIndex = 0;
			this.cmbType.SelectionChangeCommitted += new System.EventHandler(this.cmbType_SelectionChangeCommitted);
			//
			// lblHelpText
			//
			this.lblHelpText.Location = new System.Drawing.Point(78, 16);
			this.lblHelpText.Name = "lblHelpText";
			this.localizer.SetPropertyName(this.lblHelpText, "");
			this.localizer.SetResourceName(this.lblHelpText, "HelpText");
			this.lblHelpText.Size = new System.Drawing.Size(609, 46);
			this.lblHelpText.TabIndex = 99;
			//
			// btnEditPrivileges
			//
			this.btnEditPrivileges.BackColor = System.Drawing.SystemColors.Control;
			this.btnEditPrivileges.Location = new System.Drawing.Point(69, 92);
			this.btnEditPrivileges.Name = "btnEditPrivileges";
			this.localizer.SetPropertyName(this.btnEditPrivileges, "");
			this.localizer.SetResourceName(this.btnEditPrivileges, "EditPrivileges");
			this.btnEditPrivileges.Size = new System.Drawing.Size(160, 23);
			this.btnEditPrivileges.TabIndex = 5;
			this.btnEditPrivileges.UseVisualStyleBackColor = true;
			this.btnEditPrivileges.Click += new System.EventHandler(this.btnEditPrivileges_Click);
			//
			// commonContainer
			//
			this.commonContainer.Controls.Add(this.chkDeleteUsers);
			this.commonContainer.Controls.Add(this.lblGeneralOptions);
			this.commonContainer.Controls.Add(this.btnSynchronize);
			this.commonContainer.Controls.Add(this.btnEditPrivileges);
			this.commonContainer.Controls.Add(this.btnTestSettings);
			this.commonContainer.Location = new System.Drawing.Point(77, 255);
			this.commonContainer.Name = "commonContainer";
			this.localizer.SetPropertyName(this.commonContainer, "");
			this.localizer.SetResourceName(this.commonContainer, "");
			this.commonContainer.Size = new System.Drawing.Size(610, 127);
			this.commonContainer.TabIndex = 100;
			//
			// chkDeleteUsers
			//
			this.chkDeleteUsers.AutoSize = true;
			this.chkDeleteUsers.Location = new System.Drawing.Point(31, 53);
			this.chkDeleteUsers.Name = "chkDeleteUsers";
			this.localizer.SetPropertyName(this.chkDeleteUsers, "");
			this.localizer.SetResourceName(this.chkDeleteUsers, "DeleteUsers");
			this.chkDeleteUsers.Size = new System.Drawing.Size(100, 17);
			this.chkDeleteUsers.TabIndex = 0;
			this.chkDeleteUsers.UseVisualStyleBackColor = true;
			//
			// lblGeneralOptions
			//
			this.lblGeneralOptions.Font = new System.Drawing.Font("Tahoma", 10F);
			this.lblGeneralOptions.ForeColor = System.Drawing.Color.FromArgb(0, 51, 153);
			this.lblGeneralOptions.Location = new System.Drawing.Point(0, 15);
			this.lblGeneralOptions.Name = "lblGeneralOptions";
			this.localizer.SetPropertyName(this.lblGeneralOptions, "");
			this.localizer.SetResourceName(this.lblGeneralOptions, "GeneralOptions");
			this.lblGeneralOptions.Size = new System.Drawing.Size(610, 21);
			this.lblGeneralOptions.TabIndex = 105;
			//
			// PageDirectoryServices
			//
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.commonContainer);
			this.Controls.Add(this.lblHelpText);
			this.Controls.Add(this.pictureBox);
			this.Controls.Add(this.cmbType);
			this.Controls.Add(this.lblType);
			this.Controls.Add(this.lblIntegrationModule);
			this.Controls.Add(this.container);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.Name = "PageDirectoryServices";
			this.localizer.SetPropertyName(this, "");
			this.localizer.SetResourceName(this, "");
			this.Size = new System.Drawing.Size(700, 600);
			((System.ComponentModel.ISupportInitialize)(this.localizer)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox)).EndInit();
			this.commonContainer.ResumeLayout(false);
			this.commonContainer.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
