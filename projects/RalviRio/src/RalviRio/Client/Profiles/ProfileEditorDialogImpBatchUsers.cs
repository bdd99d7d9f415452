/*
 * Lets the user pick which mailboxes a batch profile covers. On its first showing, the page reads
 * the user filter from the dialog's profile template and turns the exclude flag and user list into
 * one of three radio choices plus checked grid rows. Later showings only refresh which controls
 * are enabled. On accept, it writes the choice and the directory sync flag to the dialog's
 * profile, not to the template. The grid is keyed by user name, so checked keys and the saved list
 * are always user names.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using RalviRio.Controls;
using RalviRio.Client.AdminTools;

namespace RalviRio.Client.Profiles {

	public class ProfileEditorDialogImpBatchUsers : MSUserControl, IPageValidation {

		private ProfileEditorDialog dialog;
		/// <summary>
		/// Cleared on the first call to PageShowing, so the template is read only once and the
		/// user's changes survive going back to this page.
		/// </summary>
		private bool isFirstShow = true;

	#region Controls and Designer

		private System.ComponentModel.IContainer components;
		private SimpleDataGrid grid;
		private MSRadioButton rdbAll;
		private MSRadioButton rdbExclude;
		private MSRadioButton rdbInclude;
		private MSButton btnCheckAll;
		private MSButton btnUncheckAll;
		private MSCheckBox chkActiveDirectorySync;
		private ResourceLocalizer localizer;
		private MSLabel lblHelpText;
		private MSButton btnDirectorySyncConfigure;

		public ProfileEditorDialogImpBatchUsers() {
			InitializeComponent();
			localizer.Execute(GetType().Assembly);
			grid.SmallImageList = ImageListFactory.CreateSmallImageList(new System.Drawing.Bitmap[] {
				RalviRio.Resources.Icons.User16
			});
		}

		public ProfileEditorDialogImpBatchUsers(ProfileEditorDialog dialog) : this() {
			this.dialog = dialog;
		}

		/// <summary>
		/// Returns false without touching any control when the template has no user filter, and
		/// true once the page is set up.
		/// </summary>
		public bool PageShowing(bool testOnly) {
			if(!(dialog.ProfileTemplate is IUserListFilter)) {
				return false;
			}
			if(testOnly) {
				return true;
			}
			IUserListFilter profileTemplate = (IUserListFilter)dialog.ProfileTemplate;
			dialog.SetPageTitle(StringResources.ProfileEditorDialogImpBatchUsers);
			if(isFirstShow) {
				isFirstShow = false;
				PopulateGrid();
				bool userListExclude = profileTemplate.UserListExclude;
				List<string> userList = profileTemplate.UserList;
				// Exclude with an empty list means every user (All). Exclude with names is the
				// exclude list. Any include flag picks Include, even with an empty list.
				if(userListExclude) {
					if(userList.Count == 0) {
						rdbAll.Checked = true;
					} else {
						rdbExclude.Checked = true;
					}
				} else {
					rdbInclude.Checked = true;
				}
				// This must run after PopulateGrid, because the check marks apply to the rows just
				// rebuilt.
				grid.SetCheckedKeys(new ArrayList(userList));
				chkActiveDirectorySync.Checked = profileTemplate.PerformDirectorySync;
			}
			UpdateUI();
			return true;
		}

		/// <summary>
		/// Rebuilds all rows from the session's user-name-to-SMTP map, sorted by user name. Each
		/// row's key is the user name and its two columns are name and primary address.
		/// </summary>
		private void PopulateGrid() {
			grid.Rows.Clear();
			Dictionary<string, string> userDictionary = ClientContext.Current.UserPrimarySmtpMappingDictByUserName();
			List<string> sortedNames = new List<string>(userDictionary.Keys);
			sortedNames.Sort();
			foreach(string userName in sortedNames) {
				string emailAddress = userDictionary[userName];
				grid.Rows.Add(userName, 0, -1, new string[] { userName, emailAddress });
			}
			grid.Populate();
		}

		public bool PageAccepting() {
			IUserListFilter profile = (IUserListFilter)dialog.Profile;
			// All is stored as exclude with an empty list, which is exactly the form PageShowing
			// reads back as All.
			if(rdbAll.Checked) {
				profile.UserListExclude = true;
				profile.UserList.Clear();
			} else {
				profile.UserListExclude = rdbExclude.Checked;
				// The list is cleared before the checked keys are copied in, so names unchecked
				// since the last accept are not left behind.
				profile.UserList.Clear();
				foreach(string key in grid.GetCheckedKeys()) {
					profile.UserList.Add(key);
				}
			}
			profile.PerformDirectorySync = chkActiveDirectorySync.Checked;
			return true;
		}

		private void RadioButton_Click(object sender, EventArgs e) {
			UpdateUI();
		}

		private void UpdateUI() {
			// The grid and its check buttons only matter for the include and exclude choices, so
			// they are turned off or hidden for All.
			bool isEnabled = !rdbAll.Checked;
			grid.Enabled = isEnabled;
			btnCheckAll.Visible = isEnabled;
			btnUncheckAll.Visible = isEnabled;
		}

		private void btnCheckAll_Click(object sender, EventArgs e) {
			grid.CheckAll();
		}

		private void btnUncheckAll_Click(object sender, EventArgs e) {
			grid.UncheckAll();
		}

		private void btnDirectorySyncConfigure_Click(object sender, EventArgs e) {
			// Directory settings may change the session's user list. The check marks are captured
			// before the grid is rebuilt and then reapplied, since PopulateGrid clears every row.
			PageHostDialog.ShowDialog(this, dialog.PageHost, typeof(PageDirectoryServices), btnDirectorySyncConfigure.Text.TrimEnd('.'));
			ArrayList checkedKeys = grid.GetCheckedKeys();
			PopulateGrid();
			grid.SetCheckedKeys(checkedKeys);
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
            this.grid = new RalviRio.Controls.SimpleDataGrid();
            this.rdbAll = new RalviRio.Controls.MSRadioButton();
            this.rdbExclude = new RalviRio.Controls.MSRadioButton();
            this.rdbInclude = new RalviRio.Controls.MSRadioButton();
            this.btnCheckAll = new RalviRio.Controls.MSButton();
            this.btnUncheckAll = new RalviRio.Controls.MSButton();
            this.chkActiveDirectorySync = new RalviRio.Controls.MSCheckBox();
            this.localizer = new ResourceLocalizer(this.components);
            this.lblHelpText = new RalviRio.Controls.MSLabel();
            this.btnDirectorySyncConfigure = new RalviRio.Controls.MSButton();
            ((System.ComponentModel.ISupportInitialize)(this.grid)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.localizer)).BeginInit();
            this.SuspendLayout();
            // 
            // grid
            // 
            this.grid.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.grid.ColumnTextAligns = null;
            this.grid.ColumnWidths = "140;200";
            this.grid.Location = new System.Drawing.Point(0, 115);
            this.grid.Name = "grid";
            this.localizer.SetPropertyName(this.grid, "");
            this.localizer.SetResourceName(this.grid, "Grid");
            this.grid.ShowCheckBoxes = true;
            this.grid.Size = new System.Drawing.Size(380, 108);
            this.grid.SmallImageList = null;
            this.grid.StateImageList = null;
            this.grid.TabIndex = 3;
            // 
            // rdbAll
            // 
            this.rdbAll.AutoSize = true;
            this.rdbAll.Checked = true;
            this.rdbAll.Location = new System.Drawing.Point(0, 46);
            this.rdbAll.Name = "rdbAll";
            this.localizer.SetPropertyName(this.rdbAll, "");
            this.localizer.SetResourceName(this.rdbAll, "All");
            this.rdbAll.Size = new System.Drawing.Size(247, 17);
            this.rdbAll.TabIndex = 0;
            this.rdbAll.TabStop = true;
            this.rdbAll.UseVisualStyleBackColor = true;
            this.rdbAll.Click += new System.EventHandler(this.RadioButton_Click);
            // 
            // rdbExclude
            // 
            this.rdbExclude.AutoSize = true;
            this.rdbExclude.Location = new System.Drawing.Point(0, 69);
            this.rdbExclude.Name = "rdbExclude";
            this.localizer.SetPropertyName(this.rdbExclude, "");
            this.localizer.SetResourceName(this.rdbExclude, "Exclude");
            this.rdbExclude.Size = new System.Drawing.Size(168, 17);
            this.rdbExclude.TabIndex = 1;
            this.rdbExclude.TabStop = true;
            this.rdbExclude.UseVisualStyleBackColor = true;
            this.rdbExclude.Click += new System.EventHandler(this.RadioButton_Click);
            // 
            // rdbInclude
            // 
            this.rdbInclude.AutoSize = true;
            this.rdbInclude.Location = new System.Drawing.Point(0, 92);
            this.rdbInclude.Name = "rdbInclude";
            this.localizer.SetPropertyName(this.rdbInclude, "");
            this.localizer.SetResourceName(this.rdbInclude, "Include");
            this.rdbInclude.Size = new System.Drawing.Size(137, 17);
            this.rdbInclude.TabIndex = 2;
            this.rdbInclude.TabStop = true;
            this.rdbInclude.UseVisualStyleBackColor = true;
            this.rdbInclude.Click += new System.EventHandler(this.RadioButton_Click);
            // 
            // btnCheckAll
            // 
            this.btnCheckAll.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnCheckAll.Location = new System.Drawing.Point(0, 229);
            this.btnCheckAll.Name = "btnCheckAll";
            this.localizer.SetPropertyName(this.btnCheckAll, "");
            this.localizer.SetResourceName(this.btnCheckAll, "CheckAll");
            this.btnCheckAll.Size = new System.Drawing.Size(110, 23);
            this.btnCheckAll.TabIndex = 4;
            this.btnCheckAll.UseVisualStyleBackColor = true;
            this.btnCheckAll.Click += new System.EventHandler(this.btnCheckAll_Click);
            // 
            // btnUncheckAll
            // 
            this.btnUncheckAll.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnUncheckAll.Location = new System.Drawing.Point(116, 229);
            this.btnUncheckAll.Name = "btnUncheckAll";
            this.localizer.SetPropertyName(this.btnUncheckAll, "");
            this.localizer.SetResourceName(this.btnUncheckAll, "UncheckAll");
            this.btnUncheckAll.Size = new System.Drawing.Size(110, 23);
            this.btnUncheckAll.TabIndex = 5;
            this.btnUncheckAll.UseVisualStyleBackColor = true;
            this.btnUncheckAll.Click += new System.EventHandler(this.btnUncheckAll_Click);
            // 
            // chkActiveDirectorySync
            // 
            this.chkActiveDirectorySync.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.chkActiveDirectorySync.AutoSize = true;
            this.chkActiveDirectorySync.Location = new System.Drawing.Point(0, 267);
            this.chkActiveDirectorySync.Name = "chkActiveDirectorySync";
            this.localizer.SetPropertyName(this.chkActiveDirectorySync, "");
            this.localizer.SetResourceName(this.chkActiveDirectorySync, "ActiveDirectorySync");
            this.chkActiveDirectorySync.Size = new System.Drawing.Size(297, 17);
            this.chkActiveDirectorySync.TabIndex = 6;
            this.chkActiveDirectorySync.UseVisualStyleBackColor = true;
            // 
            // localizer
            // 
            this.localizer.ResourcePrefix = "PEDImpBatchUsers_";
            this.localizer.ResourceSource = "RalviRio.Client.Profiles.UI";
            // 
            // lblHelpText
            // 
            this.lblHelpText.Location = new System.Drawing.Point(0, 0);
            this.lblHelpText.Name = "lblHelpText";
            this.localizer.SetPropertyName(this.lblHelpText, "");
            this.localizer.SetResourceName(this.lblHelpText, "HelpText");
            this.lblHelpText.Size = new System.Drawing.Size(380, 43);
            this.lblHelpText.TabIndex = 8;
            // 
            // btnDirectorySyncConfigure
            // 
            this.btnDirectorySyncConfigure.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnDirectorySyncConfigure.Location = new System.Drawing.Point(297, 263);
            this.btnDirectorySyncConfigure.Name = "btnDirectorySyncConfigure";
            this.localizer.SetPropertyName(this.btnDirectorySyncConfigure, "");
            this.localizer.SetResourceName(this.btnDirectorySyncConfigure, "DirectorySyncConfigure");
            this.btnDirectorySyncConfigure.Size = new System.Drawing.Size(83, 23);
            this.btnDirectorySyncConfigure.TabIndex = 7;
            this.btnDirectorySyncConfigure.Click += new System.EventHandler(this.btnDirectorySyncConfigure_Click);
            // 
            // ProfileEditorDialogImpBatchUsers
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.btnDirectorySyncConfigure);
            this.Controls.Add(this.lblHelpText);
            this.Controls.Add(this.chkActiveDirectorySync);
            this.Controls.Add(this.btnUncheckAll);
            this.Controls.Add(this.btnCheckAll);
            this.Controls.Add(this.rdbInclude);
            this.Controls.Add(this.rdbExclude);
            this.Controls.Add(this.rdbAll);
            this.Controls.Add(this.grid);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.Name = "ProfileEditorDialogImpBatchUsers";
            this.localizer.SetPropertyName(this, "");
            this.localizer.SetResourceName(this, "");
            this.Size = new System.Drawing.Size(380, 287);
            ((System.ComponentModel.ISupportInitialize)(this.grid)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.localizer)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion
	#endregion

  }
}
