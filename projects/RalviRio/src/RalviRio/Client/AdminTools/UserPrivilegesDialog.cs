/*
 * Lets an administrator edit one user's rights, login privileges, multi-factor setting and
 * per-folder access in a modal dialog. The static ShowDialog puts the caller's values into private
 * fields, and Initialize turns them into checkbox and combo states. UpdateUI then enables or
 * clears the dependent controls; it does nothing until the initialized flag is set. Folder edits
 * go to the dialog's own folder access list and redraw the list view through
 * RefreshFolderAccessListUI. The ref arguments are overwritten only after btnOK_Click has rebuilt
 * the flags from the controls, passed its warnings and set DialogResult.OK.
 */
namespace RalviRio.Client.AdminTools
{
    using RalviRio.Common.Dialogs;
    using RalviRio.Common.Types;
    using RalviRio.Controls;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    [HelpTopic("umgm_users")]
    public class UserPrivilegesDialog : MSForm
    {
        /// <summary>
        /// Combo box indexes for both mode boxes. The constructor adds the items in this order, so
        /// index 0 is unlimited, 1 is run and 2 is manage, and btnOK_Click switches on these
        /// values.
        /// </summary>
        private const int ImExModeUnlimited = 0;
        private const int ImExModeRun = 1;
        private const int ImExModeManage = 2;

        private IContainer components;
        private MSButton btnOK;
        private MSLabel lblTitle;
        private ImageList folderImage;
        private FormLocalizer localizer;
        /// <summary>
        /// Set only after Initialize has loaded the controls. It keeps UpdateUI from acting on
        /// half-loaded controls while Initialize sets checkboxes and their CheckedChanged events
        /// fire.
        /// </summary>
        private bool initialized;
        /// <summary>
        /// When true, checking multi-factor authentication triggers an extra warning on OK, and the
        /// command-line and IMAP login boxes are disabled and cleared by UpdateUI.
        /// </summary>
        private bool _backendUsesOIDC;

        private MSButton btnCancel;
        private MSButton btnHelp;
        private ListView lvwFolderAccess;
        private ColumnHeader columnFolder;
        private ColumnHeader columnAccess;
        private MSCheckBox chkRightDelete;
        private MSCheckBox chkRightExport;
        private MSCheckBox chkRightImport;
        private MSCheckBox chkRightChangePassword;
        private MSCheckBox chkRightLogin;
        private MSButton btnFolderAccessDelete;
        private MSButton btnFolderAccessEdit;
        private MSButton btnFolderAccessNew;
        private GroupLabel lblPrivileges;
        private MSComboBox cmbRightImportMode;
        private MSComboBox cmbRightExportMode;
        private PictureBox pictureBox;
        /// <summary>
        /// Used as the list view's ItemSorter. It starts on column 0, ascending, and
        /// lvwFolderAccess_ColumnClick changes its column and order.
        /// </summary>
        private ListViewColumnSorter lvwFolderAccessSorter = new ListViewColumnSorter();
        /// <summary>
        /// Working copies of the values passed to ShowDialog. btnOK_Click rewrites these fields
        /// before its warnings, and ShowDialog copies them back only on OK.
        /// </summary>
        private UserRights _rights;
        private LoginPrivilege _loginPrivileges;
        private bool _initializeMfa;
        private FolderAccess _ownFolderAccess;
        private FolderAccessList _folderAccessList;
        private MSCheckBox chkMultiFactorAuthentication;
        private GroupLabel lblGeneral;
        private GroupLabel lblLogOnPrivileges;
        private MSCheckBox chkRightLoginOutlook;
        private MSCheckBox chkRightLoginWebAccess;
        private MSCheckBox chkRightLoginWinClient;
        private MSCheckBox chkRightLoginIMAP;
        private MSCheckBox chkRightLoginWinClientCmd;

        public UserPrivilegesDialog()
        {
            InitializeComponent();

            // The image list is added to components so that Dispose releases it together with the
            // form.
            this.folderImage = ImageListFactory.CreateImageList(16, new Padding(0), new Bitmap[] { RalviRio.Resources.Icons.FolderClosed16 });
            this.components.Add(this.folderImage);
            this.folderImage.TransparentColor = Color.Fuchsia;
            this.lvwFolderAccess.SmallImageList = this.folderImage;

            // Runs after InitializeComponent, because the localizer can only fill in text for
            // controls that already exist.
            this.localizer.Execute(this.GetType().Assembly);

            this.lvwFolderAccess.ListViewItemSorter = this.lvwFolderAccessSorter;

            // Item order must match the ImExMode constants, since the selected index is read back
            // as a mode.
            this.cmbRightImportMode.Items.Clear();
            this.cmbRightImportMode.Items.Add(StringResources.UsersToolImExModeUnlimited);
            this.cmbRightImportMode.Items.Add(StringResources.UsersToolImExModeRun);
            this.cmbRightImportMode.Items.Add(StringResources.UsersToolImExModeManage);
            this.cmbRightImportMode.SelectedIndex = ImExModeUnlimited;

            this.cmbRightExportMode.Items.Clear();
            this.cmbRightExportMode.Items.Add(StringResources.UsersToolImExModeUnlimited);
            this.cmbRightExportMode.Items.Add(StringResources.UsersToolImExModeRun);
            this.cmbRightExportMode.Items.Add(StringResources.UsersToolImExModeManage);
            this.cmbRightExportMode.SelectedIndex = ImExModeUnlimited;
        }

        public static bool ShowDialog(IWin32Window owner, bool backendUsesOIDC, ref UserRights rights, ref LoginPrivilege loginPrivileges, ref FolderAccess ownFolderAccess, ref FolderAccessList folderAccessList, ref bool initializeMfa)
        {
            // The using block disposes the form whether the user confirms or cancels. The caller's
            // values are only read when OK is returned.
            using (UserPrivilegesDialog dlg = new UserPrivilegesDialog())
            {
                dlg._backendUsesOIDC = backendUsesOIDC;
                dlg._rights = rights;
                dlg._loginPrivileges = loginPrivileges;
                dlg._initializeMfa = initializeMfa;
                dlg._ownFolderAccess = ownFolderAccess;
                dlg._folderAccessList = folderAccessList.Clone();
                // The order is fixed: the fields must be set before Initialize reads them, and
                // UpdateUI only acts once initialized is true.
                dlg.Initialize();
                dlg.initialized = true;
                dlg.UpdateUI();

                if (dlg.ShowDialog(owner) == DialogResult.OK)
                {
                    rights = dlg._rights;
                    loginPrivileges = dlg._loginPrivileges;
                    initializeMfa = dlg._initializeMfa;
                    ownFolderAccess = dlg._ownFolderAccess;
                    folderAccessList = dlg._folderAccessList.Clone();
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Loads the controls from the stored fields. Both mode combos are left disabled here, and
        /// UpdateUI, called right after by ShowDialog, enables each one whose checkbox is checked.
        /// </summary>
        private void Initialize()
        {
            this.chkRightLogin.Checked = FlagsHelper.IsSet<UserRights>(this._rights, UserRights.Login);
            this.chkMultiFactorAuthentication.Checked = _initializeMfa;
            this.chkRightChangePassword.Checked = FlagsHelper.IsSet<UserRights>(this._rights, UserRights.ChangePassword);
            this.chkRightDelete.Checked = FlagsHelper.IsSet<UserRights>(this._rights, UserRights.Delete);

            this.chkRightLoginWinClient.Checked = FlagsHelper.IsSet<LoginPrivilege>(this._loginPrivileges, LoginPrivilege.WinClient);
            this.chkRightLoginWebAccess.Checked = FlagsHelper.IsSet<LoginPrivilege>(this._loginPrivileges, LoginPrivilege.WebAccess);
            this.chkRightLoginOutlook.Checked = FlagsHelper.IsSet<LoginPrivilege>(this._loginPrivileges, LoginPrivilege.Outlook);
            this.chkRightLoginWinClientCmd.Checked = FlagsHelper.IsSet<LoginPrivilege>(this._loginPrivileges, LoginPrivilege.WinClientCmd);
            this.chkRightLoginIMAP.Checked = FlagsHelper.IsSet<LoginPrivilege>(this._loginPrivileges, LoginPrivilege.IMAP);

            // Masks out the two import bits to pick a mode. For example, Import alone gives Run
            // (1), ModifyImportProfiles alone gives Manage (2), both give Unlimited (0), and
            // neither leaves the checkbox unchecked.
            UserRights imExFlags = this._rights & (UserRights.Import | UserRights.ModifyImportProfiles);
            this.chkRightImport.Checked = imExFlags != UserRights.None;
            if (imExFlags != UserRights.None)
            {
                if (imExFlags == UserRights.Import)
                {
                    this.cmbRightImportMode.SelectedIndex = ImExModeRun;
                }
                else if (imExFlags == UserRights.ModifyImportProfiles)
                {
                    this.cmbRightImportMode.SelectedIndex = ImExModeManage;
                }
                else
                {
                    this.cmbRightImportMode.SelectedIndex = ImExModeUnlimited;
                }
                this.cmbRightImportMode.Enabled = false;
            }
            else
            {
                this.cmbRightImportMode.SelectedIndex = ImExModeUnlimited;
                this.cmbRightImportMode.Enabled = false;
            }

            // Same mapping as for import, applied to the export pair of flags.
            UserRights imExFlags2 = this._rights & (UserRights.Export | UserRights.ModifyExportProfiles);
            this.chkRightExport.Checked = imExFlags2 != UserRights.None;
            if (imExFlags2 != UserRights.None)
            {
                if (imExFlags2 == UserRights.Export)
                {
                    this.cmbRightExportMode.SelectedIndex = ImExModeRun;
                }
                else if (imExFlags2 == UserRights.ModifyExportProfiles)
                {
                    this.cmbRightExportMode.SelectedIndex = ImExModeManage;
                }
                else
                {
                    this.cmbRightExportMode.SelectedIndex = ImExModeUnlimited;
                }
                this.cmbRightExportMode.Enabled = false;
            }
            else
            {
                this.cmbRightExportMode.SelectedIndex = ImExModeUnlimited;
                this.cmbRightExportMode.Enabled = false;
            }

            RefreshFolderAccessListUI();
        }

        /// <summary>
        /// Rebuilds every row from the stored fields. The own-folder row is always first and has no
        /// Tag; folder rows carry their key in Tag. The edit and delete handlers rely on that Tag
        /// difference to tell the rows apart.
        /// </summary>
        private void RefreshFolderAccessListUI()
        {
            this.lvwFolderAccess.BeginUpdate();
            try
            {
                this.lvwFolderAccess.Items.Clear();

                // If the normalized access text comes back null, the own-folder row shows the
                // "none" string instead.
                this.lvwFolderAccess.Items.Add(new ListViewItem(new string[] { StringResources.UsersToolPrivilegesOwnFolder, (TextNormalizer.Normalize(FolderAccessFormatter.Format(this._ownFolderAccess)) ?? StringResources.UsersToolPrivilegesOwnFolderNone) }, 0));

                List<KeyValuePair<string, FolderAccess>> sortedFolderList = new List<KeyValuePair<string, FolderAccess>>(this._folderAccessList);
                // Pre-sorts folder names case-insensitively in the current culture. The list
                // view's own sorter still reorders rows later, when UpdateUI or a column click
                // calls Sort.
                sortedFolderList.Sort((a, b) => string.Compare(a.Key, b.Key, StringComparison.CurrentCultureIgnoreCase));

                foreach (var kvp in sortedFolderList)
                {
                    // Tag holds the dictionary key, and column 0 shows the same text.
                    // btnFolderAccessEdit_Click and btnFolderAccessDelete_Click read the name back
                    // from column 0.
                    this.lvwFolderAccess.Items.Add(new ListViewItem(new string[] { kvp.Key, FolderAccessFormatter.Format(kvp.Value) }, 0) { Tag = kvp.Key });
                }
            }
            finally
            {
                this.lvwFolderAccess.EndUpdate();
            }
        }

        /// <summary>
        /// Rebuilds the rights and login flags from the controls, starting from None. Only the bits
        /// these controls map are set again; any other bits of the incoming values are not carried
        /// over.
        /// </summary>
        private void btnOK_Click(object sender, System.EventArgs e)
        {
            this._rights = UserRights.None;

            if (this.chkRightLogin.Checked) { this._rights |= UserRights.Login; }
            if (this.chkRightChangePassword.Checked) { this._rights |= UserRights.ChangePassword; }
            if (this.chkRightDelete.Checked) { this._rights |= UserRights.Delete; }

            this._initializeMfa = this.chkMultiFactorAuthentication.Checked;

            this._loginPrivileges = LoginPrivilege.None;

            if (this.chkRightLoginWinClient.Checked) { this._loginPrivileges |= LoginPrivilege.WinClient; }
            if (this.chkRightLoginWebAccess.Checked) { this._loginPrivileges |= LoginPrivilege.WebAccess; }
            if (this.chkRightLoginOutlook.Checked) { this._loginPrivileges |= LoginPrivilege.Outlook; }
            if (this.chkRightLoginWinClientCmd.Checked) { this._loginPrivileges |= LoginPrivilege.WinClientCmd; }
            if (this.chkRightLoginIMAP.Checked) { this._loginPrivileges |= LoginPrivilege.IMAP; }

            // Reverses the mapping used in Initialize. For example, with the box checked and index
            // 0, both Import and ModifyImportProfiles are set, so an unlimited value survives a
            // round trip unchanged.
            if (this.chkRightImport.Checked)
            {
                switch (this.cmbRightImportMode.SelectedIndex)
                {
                    case ImExModeUnlimited:
                        this._rights |= UserRights.Import | UserRights.ModifyImportProfiles;
                        break;

                    case ImExModeRun:
                        this._rights |= UserRights.Import;
                        break;

                    case ImExModeManage:
                        this._rights |= UserRights.ModifyImportProfiles;
                        break;
                }
            }

            if (this.chkRightExport.Checked)
            {
                switch (this.cmbRightExportMode.SelectedIndex)
                {
                    case ImExModeUnlimited:
                        this._rights |= UserRights.Export | UserRights.ModifyExportProfiles;
                        break;

                    case ImExModeRun:
                        this._rights |= UserRights.Export;
                        break;

                    case ImExModeManage:
                        this._rights |= UserRights.ModifyExportProfiles;
                        break;
                }
            }

            // Only the Import bit is tested. Manage mode, which sets only ModifyImportProfiles,
            // does not raise the write-access warning.
            if ((this._rights & UserRights.Import) == UserRights.Import)
            {
                // Write access counts whether it is on the own folder or on any listed folder.
                if (!(FlagsHelper.IsSet<FolderAccess>(this._ownFolderAccess, FolderAccess.Write) || this._folderAccessList.ContainsFolderAccess(FolderAccess.Write)))
                {
                    if (MessageReporter.Show(this, StringResources.UsersToolWarningImpButNoWriteAccess, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) != DialogResult.OK)
                    {
                        // Returning without setting DialogResult keeps the dialog open so the user
                        // can adjust. btnOK has no DialogResult of its own in the designer.
                        return;
                    }
                }
            }

            if ((this._rights & UserRights.Delete) == UserRights.Delete)
            {
                if (!(FlagsHelper.IsSet<FolderAccess>(this._ownFolderAccess, FolderAccess.Delete) || this._folderAccessList.ContainsFolderAccess(FolderAccess.Delete)))
                {
                    if (MessageReporter.Show(this, StringResources.UsersToolWarningDelButNoSuchAccess, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) != DialogResult.OK)
                    {
                        return;
                    }
                }
            }

            if ((this._initializeMfa == true) && (this._backendUsesOIDC == true))
            {
                if (MessageReporter.Show(this, StringResources.UsersToolWarningOIDCMFAIncompatibility, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) != DialogResult.OK)
                {
                    return;
                }
            }

            // Setting DialogResult closes the modal dialog, and ShowDialog then copies the fields
            // back.
            this.DialogResult = DialogResult.OK;
        }

        private void btnFolderAccessEdit_Click(object sender, EventArgs e)
        {
            // Works on the focused row, not on the selection. The edit applies to whichever row
            // holds focus.
            ListViewItem item = this.lvwFolderAccess.FocusedItem;
            if (item == null) { return; }

            string folderName;
            FolderAccess access;
            // A row without a Tag is the own-folder row. It is edited in place and never removed,
            // even when set to None.
            if (item.Tag == null)
            {
                folderName = null;
                access = this._ownFolderAccess;
            }
            else
            {
                folderName = item.SubItems[0].Text;
                access = this._folderAccessList[folderName];
            }

            if (FolderAccessDialog.ShowDialog(this, folderName ?? StringResources.UsersToolPrivilegesOwnFolder, ref access))
            {
                if (folderName == null)
                {
                    this._ownFolderAccess = access;
                }
                else
                {
                    // For listed folders, choosing None removes the entry, so the list never keeps
                    // a folder with no access.
                    if (access == FolderAccess.None)
                    {
                        this._folderAccessList.Remove(folderName);
                    }
                    else
                    {
                        this._folderAccessList[folderName] = access;
                    }
                }
                this.RefreshFolderAccessListUI();
            }
        }

        private void lvwFolderAccess_DoubleClick(object sender, EventArgs e)
        {
            // The event arguments are ignored by the edit handler, so null is passed.
            this.btnFolderAccessEdit_Click(null, null);
        }

        private void btnFolderAccessDelete_Click(object sender, EventArgs e)
        {
            ListViewItem item = this.lvwFolderAccess.FocusedItem;
            // The own-folder row has no Tag, so it cannot be deleted; the call just returns.
            if ((item == null) || (item.Tag == null)) { return; }
            string folderName = item.SubItems[0].Text;

            this._folderAccessList.Remove(folderName);
            this.RefreshFolderAccessListUI();
        }

        private void btnFolderAccessNew_Click(object sender, EventArgs e)
        {
            // Get the root folder.
            FolderTreeNode fr = ClientContext.Current.Intf.FolderGetChildFolders(null, 1, false);

            // excludeNode acts as an unnamed root. Each server root folder becomes one child of
            // it, and each child is given a non-null Key object.
            FolderNode excludeNode = new FolderNode();
            if (fr.HasChildFolders)
            {
                foreach (FolderTreeNode item in fr.ChildFolders)
                {
                    // Create a node in the exclude tree for every root folder.
                    var node = excludeNode.Open(item.Name, true);
                    node.Key = new object();
                }
            }

            // Sort the root folders in the exclude node.
            excludeNode.Folders.Sort((a, b) => string.Compare(a.Name, b.Name, StringComparison.CurrentCultureIgnoreCase));

            // Show the folder browser dialog.
            FolderNode selectedFolder = GenericFolderBrowserDialog.ShowDialog(this, excludeNode, StringResources.UsersToolAddFolderAccess, false);

            // A null result or the unnamed root itself counts as no folder chosen.
            if ((selectedFolder == null) || (selectedFolder == excludeNode))
            {
                // Cancelled.
                return;
            }

            string path = selectedFolder.Name;
            // A new entry starts at Read access. If the path already exists, the indexer
            // assignment overwrites its earlier access.
            FolderAccess access = FolderAccess.Read;

            if (FolderAccessDialog.ShowDialog(this, path, ref access))
            {
                this._folderAccessList[path] = access;
                this.RefreshFolderAccessListUI();
            }
        }

        /// <summary>
        /// Keeps dependent controls consistent. Login sub-boxes follow the login box, mode combos
        /// follow their checkboxes, and the list is re-sorted when visible.
        /// </summary>
        private void UpdateUI()
        {
            if (!this.initialized) { return; }

            // True only when multi-factor is unchecked and the backend does not use OIDC.
            bool allowInsecureAuthentication = ((this.chkMultiFactorAuthentication.Checked == false) && (this._backendUsesOIDC == false));

            this.chkRightLoginWinClient.Enabled = this.chkRightLogin.Checked;
            this.chkRightLoginWebAccess.Enabled = this.chkRightLogin.Checked;
            this.chkRightLoginOutlook.Enabled = this.chkRightLogin.Checked;
            this.chkRightLoginWinClientCmd.Enabled = (this.chkRightLogin.Checked == true) && (allowInsecureAuthentication == true);
            // Once cleared here, the box stays cleared. For example, checking multi-factor unticks
            // the command-line login box, and unchecking multi-factor again only re-enables it; it
            // does not tick it again.
            this.chkRightLoginWinClientCmd.Checked = this.chkRightLoginWinClientCmd.Checked && (allowInsecureAuthentication == true);
            this.chkRightLoginIMAP.Enabled = (this.chkRightLogin.Checked == true) && (allowInsecureAuthentication == true);
            this.chkRightLoginIMAP.Checked = this.chkRightLoginIMAP.Checked && (allowInsecureAuthentication == true);

            // Resets an unchecked mode to Unlimited (0), so re-checking the box always starts from
            // Unlimited.
            if (!this.chkRightImport.Checked) { this.cmbRightImportMode.SelectedIndex = 0; }
            if (!this.chkRightExport.Checked) { this.cmbRightExportMode.SelectedIndex = 0; }

            this.cmbRightImportMode.Enabled = this.chkRightImport.Checked;
            this.cmbRightExportMode.Enabled = this.chkRightExport.Checked;

            if (this.lvwFolderAccess.Visible) { this.lvwFolderAccess.Sort(); }
        }

        private void btnHelp_Click(object sender, EventArgs e)
        {
            HelpRequester.ProcessHelpRequest(this);
        }

        private void chkRightImport_Click(object sender, EventArgs e)
        {
            this.UpdateUI();
        }

        private void chkRightExport_Click(object sender, EventArgs e)
        {
            this.UpdateUI();
        }

        private void chkRightLogin_CheckedChanged(object sender, EventArgs e)
        {
            this.UpdateUI();
        }

        private void chkMultiFactorAuthentication_CheckedChanged(object sender, EventArgs e)
        {
            this.UpdateUI();
        }

        #region ListView events

        private void lvwFolderAccess_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            // Clicking the current column flips the order. Clicking another column sorts it
            // ascending, so for example column 1 clicked twice sorts descending.
            if (e.Column == this.lvwFolderAccessSorter.SortColumn)
            {
                if (this.lvwFolderAccessSorter.SortOrder == SortOrder.Ascending)
                {
                    this.lvwFolderAccessSorter.SortOrder = SortOrder.Descending;
                }
                else
                {
                    this.lvwFolderAccessSorter.SortOrder = SortOrder.Ascending;
                }
            }
            else
            {
                this.lvwFolderAccessSorter.SortColumn = e.Column;
                this.lvwFolderAccessSorter.SortOrder = SortOrder.Ascending;
            }

            this.lvwFolderAccess.Sort();
        }

        #endregion ListView events

        #region ListViewColumnSorter

        /// <summary>
        /// Compares list rows by the text of one sub-item. The default comparer is
        /// case-insensitive, and the sort direction is chosen through SortOrder.
        /// </summary>
        private class ListViewColumnSorter : IComparer
        {
            #region IComparer Members

            public ListViewColumnSorter()
                : this(new CaseInsensitiveComparer(), 0, SortOrder.Ascending)
            {
            }

            public ListViewColumnSorter(IComparer comparer, int sortColumn, SortOrder sortOrder)
            {
                this.SortColumn = sortColumn;
                this.SortOrder = sortOrder;
                this._comparer = comparer;
            }

            public int Compare(object x, object y)
            {
                // With SortOrder None, every pair compares equal, so the order is left to the sort
                // itself.
                if (this.SortOrder == SortOrder.None)
                {
                    return 0;
                }

                ListViewItem lviX = (ListViewItem)x;
                ListViewItem lviY = (ListViewItem)y;

                // SortColumn must be a valid sub-item index for both rows. Every row here has two
                // columns, so 0 and 1 are valid.
                int compareResult = this._comparer.Compare(lviX.SubItems[this.SortColumn].Text, lviY.SubItems[this.SortColumn].Text);

                if (this.SortOrder == SortOrder.Ascending)
                {
                    return compareResult;
                }
                else
                {
                    // Negating the result turns the ascending order into descending. For example,
                    // a comparer result of -1 for "a" vs "b" becomes 1.
                    return -compareResult;
                }
            }
            #endregion // IComparer Members

            #region Public properties

            public int SortColumn { get; set; }

            public SortOrder SortOrder { get; set; }

            public IComparer ActualComparer { get; set; }

            #endregion Public properties

            #region Private fields

            private IComparer _comparer;

            #endregion Private fields
        }

        #endregion ListViewColumnSorter

        #region Dispose

        protected override void Dispose(bool disposing)
        {
            // components holds the localizer and the folder image list, so both are released here.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// btnOK closes the form only through btnOK_Click, because no DialogResult is set on it
        /// here. btnCancel carries DialogResult.Cancel and closes the form directly. Control text
        /// comes from the localizer, using each control's resource name with the
        /// UserPrivilegesDialog_ prefix.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.btnOK = new RalviRio.Controls.MSButton();
            this.lblTitle = new RalviRio.Controls.MSLabel();
            this.localizer = new FormLocalizer(this.components);
            this.btnCancel = new RalviRio.Controls.MSButton();
            this.btnHelp = new RalviRio.Controls.MSButton();
            this.lvwFolderAccess = new System.Windows.Forms.ListView();
            this.columnFolder = new System.Windows.Forms.ColumnHeader();
            this.columnAccess = new System.Windows.Forms.ColumnHeader();
            this.chkRightDelete = new RalviRio.Controls.MSCheckBox();
            this.chkRightExport = new RalviRio.Controls.MSCheckBox();
            this.chkRightImport = new RalviRio.Controls.MSCheckBox();
            this.chkRightChangePassword = new RalviRio.Controls.MSCheckBox();
            this.chkRightLogin = new RalviRio.Controls.MSCheckBox();
            this.btnFolderAccessDelete = new RalviRio.Controls.MSButton();
            this.btnFolderAccessEdit = new RalviRio.Controls.MSButton();
            this.btnFolderAccessNew = new RalviRio.Controls.MSButton();
            this.lblPrivileges = new RalviRio.Controls.GroupLabel();
            this.cmbRightImportMode = new RalviRio.Controls.MSComboBox();
            this.cmbRightExportMode = new RalviRio.Controls.MSComboBox();
            this.pictureBox = new System.Windows.Forms.PictureBox();
            this.chkMultiFactorAuthentication = new RalviRio.Controls.MSCheckBox();
            this.lblGeneral = new RalviRio.Controls.GroupLabel();
            this.lblLogOnPrivileges = new RalviRio.Controls.GroupLabel();
            this.chkRightLoginOutlook = new RalviRio.Controls.MSCheckBox();
            this.chkRightLoginWebAccess = new RalviRio.Controls.MSCheckBox();
            this.chkRightLoginWinClient = new RalviRio.Controls.MSCheckBox();
            this.chkRightLoginIMAP = new RalviRio.Controls.MSCheckBox();
            this.chkRightLoginWinClientCmd = new RalviRio.Controls.MSCheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.localizer)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // btnOK
            // 
            this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOK.Location = new System.Drawing.Point(273, 474);
            this.btnOK.Name = "btnOK";
            this.localizer.SetPropertyName(this.btnOK, "");
            this.localizer.SetResourceName(this.btnOK, "OK");
            this.btnOK.Size = new System.Drawing.Size(88, 23);
            this.btnOK.TabIndex = 17;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // lblTitle
            // 
            this.lblTitle.AutoSize = true;
            this.lblTitle.Font = new System.Drawing.Font("Tahoma", 13F, System.Drawing.FontStyle.Bold);
            this.lblTitle.Location = new System.Drawing.Point(81, 18);
            this.lblTitle.Name = "lblTitle";
            this.localizer.SetPropertyName(this.lblTitle, "");
            this.localizer.SetResourceName(this.lblTitle, "Title");
            this.lblTitle.Size = new System.Drawing.Size(79, 22);
            this.lblTitle.TabIndex = 0;
            // 
            // localizer
            // 
            this.localizer.ResourcePrefix = "UserPrivilegesDialog_";
            this.localizer.ResourceSource = "RalviRio.Client.AdminTools.UI";
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(367, 474);
            this.btnCancel.Name = "btnCancel";
            this.localizer.SetPropertyName(this.btnCancel, "");
            this.localizer.SetResourceName(this.btnCancel, "Cancel");
            this.btnCancel.Size = new System.Drawing.Size(88, 23);
            this.btnCancel.TabIndex = 18;
            // 
            // btnHelp
            // 
            this.btnHelp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnHelp.Location = new System.Drawing.Point(461, 474);
            this.btnHelp.Name = "btnHelp";
            this.localizer.SetPropertyName(this.btnHelp, "");
            this.localizer.SetResourceName(this.btnHelp, "Help");
            this.btnHelp.Size = new System.Drawing.Size(88, 23);
            this.btnHelp.TabIndex = 19;
            this.btnHelp.Click += new System.EventHandler(this.btnHelp_Click);
            // 
            // lvwFolderAccess
            // 
            this.lvwFolderAccess.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lvwFolderAccess.CausesValidation = false;
            this.lvwFolderAccess.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnFolder,
            this.columnAccess});
            this.lvwFolderAccess.FullRowSelect = true;
            this.lvwFolderAccess.GridLines = true;
            this.lvwFolderAccess.HideSelection = false;
            this.lvwFolderAccess.Location = new System.Drawing.Point(88, 314);
            this.lvwFolderAccess.Name = "lvwFolderAccess";
            this.localizer.SetPropertyName(this.lvwFolderAccess, "");
            this.localizer.SetResourceName(this.lvwFolderAccess, "");
            this.lvwFolderAccess.Size = new System.Drawing.Size(367, 146);
            this.lvwFolderAccess.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.lvwFolderAccess.TabIndex = 16;
            this.lvwFolderAccess.UseCompatibleStateImageBehavior = false;
            this.lvwFolderAccess.View = System.Windows.Forms.View.Details;
            this.lvwFolderAccess.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.lvwFolderAccess_ColumnClick);
            this.lvwFolderAccess.DoubleClick += new System.EventHandler(this.lvwFolderAccess_DoubleClick);
            // 
            // columnFolder
            // 
            this.localizer.SetPropertyName(this.columnFolder, "");
            this.localizer.SetResourceName(this.columnFolder, "ColumnFolder");
            this.columnFolder.Width = 200;
            // 
            // columnAccess
            // 
            this.localizer.SetPropertyName(this.columnAccess, "");
            this.localizer.SetResourceName(this.columnAccess, "ColumnAccess");
            this.columnAccess.Width = 100;
            // 
            // chkRightDelete
            // 
            this.chkRightDelete.AutoSize = true;
            this.chkRightDelete.Location = new System.Drawing.Point(88, 287);
            this.chkRightDelete.Name = "chkRightDelete";
            this.localizer.SetPropertyName(this.chkRightDelete, "");
            this.localizer.SetResourceName(this.chkRightDelete, "PrivDelete");
            this.chkRightDelete.Size = new System.Drawing.Size(91, 17);
            this.chkRightDelete.TabIndex = 12;
            // 
            // chkRightExport
            // 
            this.chkRightExport.AutoSize = true;
            this.chkRightExport.Location = new System.Drawing.Point(88, 263);
            this.chkRightExport.Name = "chkRightExport";
            this.localizer.SetPropertyName(this.chkRightExport, "");
            this.localizer.SetResourceName(this.chkRightExport, "PrivExport");
            this.chkRightExport.Size = new System.Drawing.Size(92, 17);
            this.chkRightExport.TabIndex = 10;
            this.chkRightExport.Click += new System.EventHandler(this.chkRightExport_Click);
            // 
            // chkRightImport
            // 
            this.chkRightImport.AutoSize = true;
            this.chkRightImport.Location = new System.Drawing.Point(88, 239);
            this.chkRightImport.Name = "chkRightImport";
            this.localizer.SetPropertyName(this.chkRightImport, "");
            this.localizer.SetResourceName(this.chkRightImport, "PrivImport");
            this.chkRightImport.Size = new System.Drawing.Size(92, 17);
            this.chkRightImport.TabIndex = 8;
            this.chkRightImport.Click += new System.EventHandler(this.chkRightImport_Click);
            // 
            // chkRightChangePassword
            // 
            this.chkRightChangePassword.AutoSize = true;
            this.chkRightChangePassword.Location = new System.Drawing.Point(314, 82);
            this.chkRightChangePassword.Name = "chkRightChangePassword";
            this.localizer.SetPropertyName(this.chkRightChangePassword, "");
            this.localizer.SetResourceName(this.chkRightChangePassword, "PrivChangePassword");
            this.chkRightChangePassword.Size = new System.Drawing.Size(143, 17);
            this.chkRightChangePassword.TabIndex = 1;
            // 
            // chkRightLogin
            // 
            this.chkRightLogin.AutoSize = true;
            this.chkRightLogin.Location = new System.Drawing.Point(88, 128);
            this.chkRightLogin.Name = "chkRightLogin";
            this.localizer.SetPropertyName(this.chkRightLogin, "");
            this.localizer.SetResourceName(this.chkRightLogin, "PrivLogin");
            this.chkRightLogin.Size = new System.Drawing.Size(85, 17);
            this.chkRightLogin.TabIndex = 2;
            this.chkRightLogin.CheckedChanged += new System.EventHandler(this.chkRightLogin_CheckedChanged);
            // 
            // btnFolderAccessDelete
            // 
            this.btnFolderAccessDelete.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnFolderAccessDelete.Location = new System.Drawing.Point(461, 370);
            this.btnFolderAccessDelete.Name = "btnFolderAccessDelete";
            this.localizer.SetPropertyName(this.btnFolderAccessDelete, "");
            this.localizer.SetResourceName(this.btnFolderAccessDelete, "FolderAccessDelete");
            this.btnFolderAccessDelete.Size = new System.Drawing.Size(88, 23);
            this.btnFolderAccessDelete.TabIndex = 15;
            this.btnFolderAccessDelete.Click += new System.EventHandler(this.btnFolderAccessDelete_Click);
            // 
            // btnFolderAccessEdit
            // 
            this.btnFolderAccessEdit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnFolderAccessEdit.Location = new System.Drawing.Point(461, 341);
            this.btnFolderAccessEdit.Name = "btnFolderAccessEdit";
            this.localizer.SetPropertyName(this.btnFolderAccessEdit, "");
            this.localizer.SetResourceName(this.btnFolderAccessEdit, "FolderAccessEdit");
            this.btnFolderAccessEdit.Size = new System.Drawing.Size(88, 23);
            this.btnFolderAccessEdit.TabIndex = 14;
            this.btnFolderAccessEdit.Click += new System.EventHandler(this.btnFolderAccessEdit_Click);
            // 
            // btnFolderAccessNew
            // 
            this.btnFolderAccessNew.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnFolderAccessNew.Location = new System.Drawing.Point(461, 313);
            this.btnFolderAccessNew.Name = "btnFolderAccessNew";
            this.localizer.SetPropertyName(this.btnFolderAccessNew, "");
            this.localizer.SetResourceName(this.btnFolderAccessNew, "FolderAccessAdd");
            this.btnFolderAccessNew.Size = new System.Drawing.Size(88, 23);
            this.btnFolderAccessNew.TabIndex = 13;
            this.btnFolderAccessNew.Click += new System.EventHandler(this.btnFolderAccessNew_Click);
            // 
            // lblPrivileges
            // 
            this.lblPrivileges.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblPrivileges.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.lblPrivileges.Location = new System.Drawing.Point(85, 214);
            this.lblPrivileges.Name = "lblPrivileges";
            this.localizer.SetPropertyName(this.lblPrivileges, "");
            this.localizer.SetResourceName(this.lblPrivileges, "Privileges");
            this.lblPrivileges.Size = new System.Drawing.Size(464, 20);
            this.lblPrivileges.TabIndex = 1;
            // 
            // cmbRightImportMode
            // 
            this.cmbRightImportMode.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cmbRightImportMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbRightImportMode.FormattingEnabled = true;
            this.cmbRightImportMode.Location = new System.Drawing.Point(214, 237);
            this.cmbRightImportMode.Name = "cmbRightImportMode";
            this.localizer.SetPropertyName(this.cmbRightImportMode, "");
            this.localizer.SetResourceName(this.cmbRightImportMode, "");
            this.cmbRightImportMode.Size = new System.Drawing.Size(160, 21);
            this.cmbRightImportMode.TabIndex = 9;
            // 
            // cmbRightExportMode
            // 
            this.cmbRightExportMode.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cmbRightExportMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbRightExportMode.FormattingEnabled = true;
            this.cmbRightExportMode.Location = new System.Drawing.Point(214, 261);
            this.cmbRightExportMode.Name = "cmbRightExportMode";
            this.localizer.SetPropertyName(this.cmbRightExportMode, "");
            this.localizer.SetResourceName(this.cmbRightExportMode, "");
            this.cmbRightExportMode.Size = new System.Drawing.Size(160, 21);
            this.cmbRightExportMode.TabIndex = 11;
            // 
            // pictureBox
            // 
            this.pictureBox.Image = global::RalviRio.Resources.Icons.User48;
            this.pictureBox.Location = new System.Drawing.Point(13, 13);
            this.pictureBox.Name = "pictureBox";
            this.localizer.SetPropertyName(this.pictureBox, "");
            this.localizer.SetResourceName(this.pictureBox, "");
            this.pictureBox.Size = new System.Drawing.Size(48, 48);
            this.pictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBox.TabIndex = 101;
            this.pictureBox.TabStop = false;
            // 
            // chkMultiFactorAuthentication
            // 
            this.chkMultiFactorAuthentication.AutoSize = true;
            this.chkMultiFactorAuthentication.Location = new System.Drawing.Point(88, 82);
            this.chkMultiFactorAuthentication.Name = "chkMultiFactorAuthentication";
            this.localizer.SetPropertyName(this.chkMultiFactorAuthentication, "");
            this.localizer.SetResourceName(this.chkMultiFactorAuthentication, "MultiFactorAuthentication");
            this.chkMultiFactorAuthentication.Size = new System.Drawing.Size(165, 17);
            this.chkMultiFactorAuthentication.TabIndex = 0;
            this.chkMultiFactorAuthentication.UseVisualStyleBackColor = true;
            this.chkMultiFactorAuthentication.CheckedChanged += new System.EventHandler(this.chkMultiFactorAuthentication_CheckedChanged);
            // 
            // lblGeneral
            // 
            this.lblGeneral.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lblGeneral.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.lblGeneral.Location = new System.Drawing.Point(85, 56);
            this.lblGeneral.Name = "lblGeneral";
            this.localizer.SetPropertyName(this.lblGeneral, "");
            this.localizer.SetResourceName(this.lblGeneral, "General");
            this.lblGeneral.Size = new System.Drawing.Size(464, 20);
            this.lblGeneral.TabIndex = 102;
            // 
            // lblLogOnPrivileges
            // 
            this.lblLogOnPrivileges.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblLogOnPrivileges.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.lblLogOnPrivileges.Location = new System.Drawing.Point(85, 102);
            this.lblLogOnPrivileges.Name = "lblLogOnPrivileges";
            this.localizer.SetPropertyName(this.lblLogOnPrivileges, "");
            this.localizer.SetResourceName(this.lblLogOnPrivileges, "LogOnPrivileges");
            this.lblLogOnPrivileges.Size = new System.Drawing.Size(464, 20);
            this.lblLogOnPrivileges.TabIndex = 103;
            // 
            // chkRightLoginOutlook
            // 
            this.chkRightLoginOutlook.AutoSize = true;
            this.chkRightLoginOutlook.Location = new System.Drawing.Point(107, 197);
            this.chkRightLoginOutlook.Name = "chkRightLoginOutlook";
            this.localizer.SetPropertyName(this.chkRightLoginOutlook, "");
            this.localizer.SetResourceName(this.chkRightLoginOutlook, "PrivLoginOutlook");
            this.chkRightLoginOutlook.Size = new System.Drawing.Size(122, 17);
            this.chkRightLoginOutlook.TabIndex = 5;
            // 
            // chkRightLoginWebAccess
            // 
            this.chkRightLoginWebAccess.AutoSize = true;
            this.chkRightLoginWebAccess.Location = new System.Drawing.Point(107, 174);
            this.chkRightLoginWebAccess.Name = "chkRightLoginWebAccess";
            this.localizer.SetPropertyName(this.chkRightLoginWebAccess, "");
            this.localizer.SetResourceName(this.chkRightLoginWebAccess, "PrivLoginWebAccess");
            this.chkRightLoginWebAccess.Size = new System.Drawing.Size(140, 17);
            this.chkRightLoginWebAccess.TabIndex = 4;
            // 
            // chkRightLoginWinClient
            // 
            this.chkRightLoginWinClient.AutoSize = true;
            this.chkRightLoginWinClient.Location = new System.Drawing.Point(107, 151);
            this.chkRightLoginWinClient.Name = "chkRightLoginWinClient";
            this.localizer.SetPropertyName(this.chkRightLoginWinClient, "");
            this.localizer.SetResourceName(this.chkRightLoginWinClient, "PrivLoginWinClient");
            this.chkRightLoginWinClient.Size = new System.Drawing.Size(130, 17);
            this.chkRightLoginWinClient.TabIndex = 3;
            // 
            // chkRightLoginIMAP
            // 
            this.chkRightLoginIMAP.AutoSize = true;
            this.chkRightLoginIMAP.Location = new System.Drawing.Point(314, 174);
            this.chkRightLoginIMAP.Name = "chkRightLoginIMAP";
            this.localizer.SetPropertyName(this.chkRightLoginIMAP, "");
            this.localizer.SetResourceName(this.chkRightLoginIMAP, "PrivLoginIMAP");
            this.chkRightLoginIMAP.Size = new System.Drawing.Size(110, 17);
            this.chkRightLoginIMAP.TabIndex = 7;
            // 
            // chkRightLoginWinClientCmd
            // 
            this.chkRightLoginWinClientCmd.AutoSize = true;
            this.chkRightLoginWinClientCmd.Location = new System.Drawing.Point(314, 151);
            this.chkRightLoginWinClientCmd.Name = "chkRightLoginWinClientCmd";
            this.localizer.SetPropertyName(this.chkRightLoginWinClientCmd, "");
            this.localizer.SetResourceName(this.chkRightLoginWinClientCmd, "PrivLoginWinClientCmd");
            this.chkRightLoginWinClientCmd.Size = new System.Drawing.Size(151, 17);
            this.chkRightLoginWinClientCmd.TabIndex = 6;
            // 
            // UserPrivilegesDialog
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(562, 510);
            this.Controls.Add(this.chkRightLoginIMAP);
            this.Controls.Add(this.chkRightLoginWinClientCmd);
            this.Controls.Add(this.lblLogOnPrivileges);
            this.Controls.Add(this.lblGeneral);
            this.Controls.Add(this.chkMultiFactorAuthentication);
            this.Controls.Add(this.pictureBox);
            this.Controls.Add(this.cmbRightExportMode);
            this.Controls.Add(this.cmbRightImportMode);
            this.Controls.Add(this.lblPrivileges);
            this.Controls.Add(this.btnFolderAccessDelete);
            this.Controls.Add(this.btnFolderAccessEdit);
            this.Controls.Add(this.btnFolderAccessNew);
            this.Controls.Add(this.lvwFolderAccess);
            this.Controls.Add(this.chkRightDelete);
            this.Controls.Add(this.btnHelp);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.chkRightChangePassword);
            this.Controls.Add(this.chkRightLogin);
            this.Controls.Add(this.lblTitle);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.chkRightLoginWebAccess);
            this.Controls.Add(this.chkRightLoginWinClient);
            this.Controls.Add(this.chkRightLoginOutlook);
            this.Controls.Add(this.chkRightImport);
            this.Controls.Add(this.chkRightExport);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UserPrivilegesDialog";
            this.Padding = new System.Windows.Forms.Padding(10);
            this.localizer.SetPropertyName(this, "");
            this.localizer.SetResourceName(this, "DialogTitle");
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            ((System.ComponentModel.ISupportInitialize)(this.localizer)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
