using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using RalviRio.Common.Dialogs;
using RalviRio.Common.Types;
using RalviRio.Controls;
using RalviRio.Resources;

namespace RalviRio.Client.Profiles
{
    /// <summary>
    /// This user control implements the import target user selection page of
    /// <see cref="ProfileEditorDialog"/>.
    /// </summary>
    /// <threadsafety static="true" instance="false" />
    public class ProfileEditorDialogImpTarget : MSUserControl, IPageValidation
    {
        private ProfileEditorDialog dialog;

        private System.ComponentModel.IContainer components;
        private RalviRio.Controls.SimpleDataGrid grid;
        private RalviRio.Controls.MSButton btnAddUser;
        private ResourceLocalizer localizer;
        private RalviRio.Controls.MSLabel lblHelpText;

        private bool isFirstShow = true;

        #region Initialization etc.
        /// <overloads>Initializes a new instance of the <see cref="ProfileEditorDialogImpTarget" /> class.</overloads>
        /// <summary>
        /// This method is only here to satisfy the Forms designer.
        /// </summary>
        public ProfileEditorDialogImpTarget()
        {
            InitializeComponent();

            this.localizer.Execute(this.GetType().Assembly);

            this.grid.SmallImageList = ImageListFactory.CreateSmallImageList(new Bitmap[] { Icons.User16 });
        }

        /// <param name="dialog">See the <see cref="dialog" /> field.</param>
        public ProfileEditorDialogImpTarget(ProfileEditorDialog dialog)
            : this()
        {
            this.dialog = dialog;
        }
        #endregion

        #region IPageValidation Members
        /// <summary>
        /// This method is called when the page is shown to the user.
        /// </summary>
        /// <param name="testOnly">If true, the method may not change anything but only check if the page is to be shown.</param>
        /// <returns>True on success, false to skip this page.</returns>
        public bool PageShowing(bool testOnly)
        {
            if (!ClientContext.Current.UserInfo.IsAdmin)
                return false; // Do not show in GUI

            ImportProfile2 template = dialog.ProfileTemplate as ImportProfile2;
            if (template == null || !template.ProfileHasSingleTargetArchive)
                return false; // Do not show in GUI

            if (testOnly)
                return true;

            this.dialog.SetPageTitle(StringResources.ProfileEditorDialogImpTarget);

            if (this.isFirstShow)
            {
                this.isFirstShow = false;

                this.PopulateGrid();

                this.grid.SelectedKey = template.TargetUserFolder ?? template.Owner;
            }

			Profile2 profile = dialog.Profile;
			bool readXRalviRioHeaders = false;
            if (profile is FileSystemImportProfile fileSystemImportProfile)
				readXRalviRioHeaders = fileSystemImportProfile.ReadXRalviRioHeaders;

			this.lblHelpText.Text = readXRalviRioHeaders ?
				StringResources.ProfileEditorDialogImpTargetHelpTextWithMSHeaders :
				StringResources.ProfileEditorDialogImpTargetHelpText;

			return true;
        }

        private void PopulateGrid()
        {
            UserInfoList list = ClientContext.Current.Intf.UserList(false, false);
            list.Sort();

            this.grid.Rows.Clear();

			bool isServiceProvider = (ClientContext.Current.ProductType == ProductType.ServiceProviderEdition);
			foreach (UserInfo userInfo in list)
			{
				if (isServiceProvider && userInfo.UserName.StartsWith("$", StringComparison.Ordinal))
					continue;

				grid.Rows.Add(userInfo.UserName, 0, -1, new string[] { userInfo.UserName, userInfo.FullName });
			}

			this.grid.Populate();
        }

        /// <summary>
        /// This method is called after the user has decided to continue to the next page, but before the page is removed.
        /// It should check the given data and return false if it's not valid.
        /// If returning true, the data is saved between page changes.
        /// </summary>
        /// <returns>True to allow the page to be removed, false to keep the page in display.</returns>
        public bool PageAccepting()
        {
            string selected = this.grid.SelectedKey as string;
            if (selected == null)
            {
                MessageDisplay.Information(this, StringResources.ProfileEditorDialogImpTargetPleaseSelect);
                return false;
            }

            ImportProfile2 profile = (ImportProfile2)dialog.Profile;
            if (selected == profile.Owner)
                profile.TargetUserFolder = null;
            else
                profile.TargetUserFolder = selected;

            return true;
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Shows "add user" dialog, adds specified user and refreshes user list
        /// </summary>
        private void btnAddUser_Click(object sender, EventArgs e)
        {
            string userName = InputBox.Show(this, StringResources.ProfileEditorDialogAddUser, false);
            if (userName == null)
                return;

            string fullName = userName;
            userName = userName.ToLowerInvariant();

            // Create the user and ensure it has read access on its very own mailbox
			ClientContext.Current.Intf.UserAdd(userName, PasswordGenerator.Generate(userName), null, fullName, false, UserRights.Login | UserRights.ChangePassword, LoginPrivilege.All, AuthenticationMode.Integrated);
			ClientContext.Current.Intf.UserSetFolderAccess(userName, userName, FolderAccess.Read);

            this.PopulateGrid();
            this.grid.SelectedKey = userName;
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
                this.components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.grid = new RalviRio.Controls.SimpleDataGrid();
            this.btnAddUser = new RalviRio.Controls.MSButton();
            this.localizer = new ResourceLocalizer(this.components);
            this.lblHelpText = new RalviRio.Controls.MSLabel();
            ((System.ComponentModel.ISupportInitialize)(this.grid)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.localizer)).BeginInit();
            this.SuspendLayout();
            //
            // grid
            //
            this.grid.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom
                | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.grid.ColumnTextAligns = null;
            this.grid.ColumnWidths = "140;200";
            this.grid.Location = new System.Drawing.Point(0, 46);
            this.grid.Name = "grid";
            this.localizer.SetPropertyName(this.grid, "");
            this.localizer.SetResourceName(this.grid, "Grid");
            this.grid.SelectedKey = null;
            this.grid.Size = new System.Drawing.Size(380, 98);
            this.grid.SmallImageList = null;
            this.grid.StateImageList = null;
            this.grid.TabIndex = 0;
            //
            // btnAddUser
            //
            this.btnAddUser.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.btnAddUser.Location = new System.Drawing.Point(0, 150);
            this.btnAddUser.Name = "btnAddUser";
            this.localizer.SetPropertyName(this.btnAddUser, "");
            this.localizer.SetResourceName(this.btnAddUser, "AddUser");
            this.btnAddUser.Size = new System.Drawing.Size(160, 23);
            this.btnAddUser.TabIndex = 1;
            this.btnAddUser.UseVisualStyleBackColor = true;
            this.btnAddUser.Click += new System.EventHandler(this.btnAddUser_Click);
            //
            // localizer
            //
            this.localizer.ResourcePrefix = "PEDImpTarget_";
            this.localizer.ResourceSource = "RalviRio.Client.Profiles.UI";
            //
            // lblHelpText
            //
            this.lblHelpText.Location = new System.Drawing.Point(0, 0);
            this.lblHelpText.Name = "lblHelpText";
            this.localizer.SetPropertyName(this.lblHelpText, "");
            this.localizer.SetResourceName(this.lblHelpText, "");
            this.lblHelpText.Size = new System.Drawing.Size(380, 43);
            this.lblHelpText.TabIndex = 2;
            this.lblHelpText.Text = "<HelpText>";
            //
            // ProfileEditorDialogImpTarget
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.lblHelpText);
            this.Controls.Add(this.btnAddUser);
            this.Controls.Add(this.grid);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.Name = "ProfileEditorDialogImpTarget";
            this.localizer.SetPropertyName(this, "");
            this.localizer.SetResourceName(this, "");
            this.Size = new System.Drawing.Size(380, 173);
            ((System.ComponentModel.ISupportInitialize)(this.grid)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.localizer)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
