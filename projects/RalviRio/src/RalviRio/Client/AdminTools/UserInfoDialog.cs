/*
 * Shows and edits one user's account settings in a modal form. The static ShowDialog creates the
 * form, and Initialize loads the user's info, app-password names and the OpenID Connect flag from
 * ClientContext.Current.Intf into the controls; UpdateUI then enforces the dependencies between
 * controls. Folder-access edits and credential menu commands are sent to the server as soon as
 * they are confirmed. The OK handler turns the checkboxes and mode combos into UserRights and
 * LoginPrivilege flags, asks for confirmation on risky combinations and validates the mapping text
 * before writing anything. The initialized flag keeps UpdateUI inert until loading is done.
 */
using RalviRio.Common.Dialogs;
using RalviRio.Common.Types;
using RalviRio.Controls;
using RalviRio.Resources;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace RalviRio.Client.AdminTools
{
    [HelpTopic("umgm_users")]
    public class UserInfoDialog : MSForm
    {
        /// <summary>
        /// Indexes into cmbRightImportMode and cmbRightExportMode, matching the order in which the
        /// constructor adds the items. 0 grants both the run right and the manage-profiles right, 1
        /// grants only the run right, and 2 grants only the manage right.
        /// </summary>
        private const int ImExModeUnlimited = 0;
        private const int ImExModeRun = 1;
        private const int ImExModeManage = 2;

        /// <summary>
        /// Single-icon image list for folder rows. The constructor adds it to components so that
        /// Dispose releases it along with the designer components.
        /// </summary>
        private System.Windows.Forms.ImageList folderImage;

        /// <summary>
        /// False until ShowDialog has run Initialize. While it is false, UpdateUI returns at once,
        /// so the change events raised while Initialize fills the controls don't apply the
        /// dependency rules to half-loaded state.
        /// </summary>
        private bool initialized;
        /// <summary>
        /// Login name of the edited user. ShowDialog sets it before Initialize, and it is the key
        /// for every server call in the form.
        /// </summary>
        private string userName;
        /// <summary>
        /// These flags are set by the TextChanged handlers and cleared at the end of Initialize. A
        /// mapping is therefore written back in btnOK_Click only when its text was edited after
        /// loading.
        /// </summary>
        private bool emailAddressesChanged;
        private bool pop3UserNamesChanged;
        /// <summary>
        /// MFA state as loaded from the server. btnOK_Click compares the checkbox with it to decide
        /// whether to initialize or disable MFA. UpdateUI enables reinitialization only when this
        /// state is Active.
        /// </summary>
        private ActivationState initialMfaStatus;
        /// <summary>
        /// Context names of the user's app passwords, loaded once. miRemoveAppPasswords_Click
        /// empties the list as it deletes them, and its count enables the menu item.
        /// </summary>
        private List<string> appPasswordContextNames;
        /// <summary>
        /// Whether the backend uses OpenID Connect. With directory-services authentication it makes
        /// the auth settings invalid in UpdateUI and triggers the MFA warning in btnOK_Click.
        /// </summary>
        private bool backendUsesOIDC;

        private IContainer components;
        private MSButton btnOK;
        private MSLabel lblTitle;
        private FormLocalizer localizer;
        private GroupLabel lblGeneral;
        private MSCheckBox chkIsAdmin;
        private MSLabel lblAuth;
        private MSLabel labelControl4;
        private MSTextBox edtFullName;
        private MSButton btnCancel;
        private MSLabel lblLoginName;
        private MSTextBox edtUserName;
        private MSButton btnCredentialCommands;
        private MSComboBox cmbAuth;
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
        private MessageBoxControl msgFolderAccessAdmin;
        private GroupLabel lblPrivileges;
        private GroupLabel lblIntegration;
        private MSTextBox edtEmailAddresses;
        private MSTextBox edtPop3UserNames;
        private MSLabel lblEmailAddresses;
        private MSLabel lblPop3UserNames;
        private MSLabel lblEmailAddressesDesc;
        private MSLabel lblPop3UserNamesDesc;
        private MSLabel lblDistinguishedName;
        private MSTextBox edtDistinguishedName;
        private MSComboBox cmbRightImportMode;
        private MSComboBox cmbRightExportMode;
        private PictureBox pictureBox;
        private ContextMenuStrip cmCredentials;
        private ToolStripMenuItem miChangePassword;
        private ToolStripSeparator miSeparator;
        private ToolStripMenuItem miReinitializeMfa;
        private ToolStripMenuItem miRemoveAppPasswords;
        private MSCheckBox chkMultiFactorAuthentication;
        private GroupLabel lblLogOnPrivileges;
        private MSCheckBox chkRightLoginWinClient;
        private MSCheckBox chkRightLoginWebAccess;
        private MSCheckBox chkRightLoginOutlook;
        private MSCheckBox chkRightLoginWinClientCmd;
        private MSCheckBox chkRightLoginIMAP;
        private MSCheckBox chkRightLoginMgmtAPI;

        /// <summary>
        /// Assigned to the list view in the constructor. lvwFolderAccess_ColumnClick changes its
        /// column and order.
        /// </summary>
        private ListViewColumnSorter lvwFolderAccessSorter = new ListViewColumnSorter();

        public UserInfoDialog()
        {
            InitializeComponent();

            folderImage = ImageListFactory.CreateImageList(16, new Padding(0), new Bitmap[] { Icons.FolderClosed16 });
            components.Add(folderImage);
            folderImage.TransparentColor = Color.Fuchsia;
            lvwFolderAccess.SmallImageList = folderImage;

            // The admin message takes the list's place, and UpdateUI shows one or the other
            // depending on the admin checkbox.
            msgFolderAccessAdmin.Bounds = lvwFolderAccess.Bounds;

            // Localizes the control texts using the resource prefix and source that
            // InitializeComponent set on the localizer.
            localizer.Execute(GetType().Assembly);

            lvwFolderAccess.ListViewItemSorter = lvwFolderAccessSorter;

            // Index 0 means integrated authentication and 1 means directory services. Initialize,
            // UpdateUI and btnOK_Click all rely on this order.
            cmbAuth.Items.Clear();
            cmbAuth.Items.Add(StringResources.UsersToolAuthIntegrated);
            cmbAuth.Items.Add(StringResources.UsersToolAuthDirectoryServices);
            cmbAuth.SelectedIndex = 0;

            cmbRightImportMode.Items.Clear();
            cmbRightImportMode.Items.Add(StringResources.UsersToolImExModeUnlimited);
            cmbRightImportMode.Items.Add(StringResources.UsersToolImExModeRun);
            cmbRightImportMode.Items.Add(StringResources.UsersToolImExModeManage);
            // Starts at unlimited; Initialize later selects the mode that matches the stored
            // rights.
            cmbRightImportMode.SelectedIndex = ImExModeUnlimited;

            cmbRightExportMode.Items.Clear();
            cmbRightExportMode.Items.Add(StringResources.UsersToolImExModeUnlimited);
            cmbRightExportMode.Items.Add(StringResources.UsersToolImExModeRun);
            cmbRightExportMode.Items.Add(StringResources.UsersToolImExModeManage);
            cmbRightExportMode.SelectedIndex = ImExModeUnlimited;
        }

        /// <summary>
        /// The order matters: userName must be set before Initialize reads from the server, and
        /// initialized is set only after Initialize, so UpdateUI runs once on complete data before
        /// the form appears. The method returns true only when btnOK_Click set DialogResult.OK
        /// after its writes, and the using block disposes the form either way.
        /// </summary>
        public static bool ShowDialog(IWin32Window owner, string userName)
        {
            using (var dlg = new UserInfoDialog())
            {
                dlg.userName = userName;
                dlg.Initialize();
                dlg.initialized = true;
                dlg.UpdateUI();

                return dlg.ShowDialog(owner) == DialogResult.OK;
            }
        }

        void Initialize()
        {
            RalviRio.Common.Types.UserInfo info;

            // Any exception from these three server calls propagates out of ShowDialog before the
            // form is shown.
            info = ClientContext.Current.Intf.UserGetInfo(userName, true, true);

            // Copied into a List so that miRemoveAppPasswords_Click can remove entries as it
            // deletes them.
            appPasswordContextNames = new List<string>(ClientContext.Current.Intf.UserDataList(userName, "AppPassword"));

            backendUsesOIDC = ClientContext.Current.Intf.UseOpenIDConnect();

            lblTitle.Text = info.UserName;

            edtUserName.Text = info.UserName;
            edtDistinguishedName.Text = info.DistinguishedName;
            edtFullName.Text = info.FullName;
            initialMfaStatus = info.MFAStatus;

            LoginPrivilege loginPrivileges = info.LoginPrivileges;

            // Selects index 0 for integrated authentication and index 1 for any other mode; the
            // constants used here hold those two values.
            cmbAuth.SelectedIndex = (info.Auth == AuthenticationMode.Integrated) ? ImExModeUnlimited : ImExModeRun;
            chkIsAdmin.Checked = info.IsAdmin;
            // The admin checkbox is locked when the dialog edits the signed-in user's own account.
            chkIsAdmin.Enabled = (info.UserName != ClientContext.Current.UserName);

            UserRights rights = info.Rights;

            chkRightLogin.Checked = FlagsHelper.IsSet(rights, UserRights.Login);
            chkRightChangePassword.Checked = FlagsHelper.IsSet(rights, UserRights.ChangePassword);
            // Any MFA state other than Disabled shows as checked.
            chkMultiFactorAuthentication.Checked = (info.MFAStatus != ActivationState.Disabled);
            chkRightDelete.Checked = FlagsHelper.IsSet(rights, UserRights.Delete);

            chkRightLoginWinClient.Checked = FlagsHelper.IsSet(loginPrivileges, LoginPrivilege.WinClient);
            chkRightLoginWebAccess.Checked = FlagsHelper.IsSet(loginPrivileges, LoginPrivilege.WebAccess);
            chkRightLoginOutlook.Checked = FlagsHelper.IsSet(loginPrivileges, LoginPrivilege.Outlook);
            chkRightLoginWinClientCmd.Checked = FlagsHelper.IsSet(loginPrivileges, LoginPrivilege.WinClientCmd);
            chkRightLoginIMAP.Checked = FlagsHelper.IsSet(loginPrivileges, LoginPrivilege.IMAP);
            chkRightLoginMgmtAPI.Checked = FlagsHelper.IsSet(loginPrivileges, LoginPrivilege.ManagementAPI);

            // Keeps only the two import bits. Import alone selects the run mode,
            // ModifyImportProfiles alone selects manage, and both select unlimited; with neither,
            // the checkbox is cleared. Example: rights holding Login, Import and
            // ModifyImportProfiles mask to both import bits, which gives index 0.
            UserRights impRights = rights & (UserRights.Import | UserRights.ModifyImportProfiles);

            chkRightImport.Checked = (impRights != UserRights.None);

            if (impRights != UserRights.None)
            {
                if (impRights == UserRights.Import)
                {
                    cmbRightImportMode.SelectedIndex = ImExModeRun;
                }
                else if (impRights == UserRights.ModifyImportProfiles)
                {
                    cmbRightImportMode.SelectedIndex = ImExModeManage;
                }
                else
                {
                    cmbRightImportMode.SelectedIndex = ImExModeUnlimited;
                }

                // The combo is disabled in both branches. UpdateUI, which runs after Initialize,
                // enables it for non-admins whose import box is checked.
                cmbRightImportMode.Enabled = false;
            }
            else
            {
                cmbRightImportMode.SelectedIndex = ImExModeUnlimited;
                cmbRightImportMode.Enabled = false;
            }

            // Export bits map to the export combo the same way the import bits do above.
            UserRights expRights = rights & (UserRights.Export | UserRights.ModifyExportProfiles);

            chkRightExport.Checked = (expRights != UserRights.None);

            if (expRights != UserRights.None)
            {
                if (expRights == UserRights.Export)
                {
                    cmbRightExportMode.SelectedIndex = ImExModeRun;
                }
                else if (expRights == UserRights.ModifyExportProfiles)
                {
                    cmbRightExportMode.SelectedIndex = ImExModeManage;
                }
                else
                {
                    cmbRightExportMode.SelectedIndex = ImExModeUnlimited;
                }

                cmbRightExportMode.Enabled = false;
            }
            else
            {
                cmbRightExportMode.SelectedIndex = ImExModeUnlimited;
                cmbRightExportMode.Enabled = false;
            }

            RefreshFolderAccess(info);

            string[] sa;
            string[] pu;

            // Mappings are stored per type key: SMTP holds the email addresses and POP3 the POP3
            // user names. Each is shown as comma-joined text.
            sa = InternalGetMappings(info, "SMTP");
            pu = InternalGetMappings(info, "POP3");

            edtEmailAddresses.Text = TextNormalizer.SafeJoin(sa, ',', true);
            edtPop3UserNames.Text = TextNormalizer.SafeJoin(pu, ',', true);

            // Setting Text above raised TextChanged and set these flags, so they are reset to mark
            // the loaded values as unchanged.
            emailAddressesChanged = false;
            pop3UserNamesChanged = false;
        }

        /// <summary>
        /// Returns the array stored for type, or an empty array when the key is absent or maps to
        /// null, so the caller can join the result without checks.
        /// </summary>
        static string[] InternalGetMappings(RalviRio.Common.Types.UserInfo info, string type)
        {
            string[] mappings;

            if (info.Mappings.TryGetValue(type, out mappings) && (mappings != null)) return mappings;

            return new string[0];
        }

        /// <summary>
        /// Rebuilds the list from info. Each row holds the folder name, the formatted access and,
        /// as a third subitem, the numeric FolderAccess value that the edit handler parses back.
        /// Only two columns are defined, so the number isn't displayed.
        /// </summary>
        void RefreshFolderAccess(RalviRio.Common.Types.UserInfo info)
        {
            // BeginUpdate and EndUpdate inside try/finally stop a redraw per item and make drawing
            // resume even if formatting throws.
            lvwFolderAccess.BeginUpdate();

            try
            {
                lvwFolderAccess.Items.Clear();

                FolderAccessList list = info.FolderAccessList;

                foreach (string folderName in list.Keys)
                {
                    FolderAccess access = list[folderName];
                    string accessName = FolderAccessFormatter.Format(access);

                    lvwFolderAccess.Items.Add(new ListViewItem(new string[] { folderName, accessName, ((int)access).ToString() }, 0));
                }
            }
            finally
            {
                lvwFolderAccess.EndUpdate();
            }
        }

        /// <summary>
        /// Builds the rights from the checkboxes, then runs the warnings and validations, any of
        /// which can return and leave the dialog open. Only after that does it write to the server,
        /// in this order: user record, MFA change, admin folder access, mappings. DialogResult is
        /// set last.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            UserRights rights = UserRights.None;

            if (chkRightLogin.Checked) rights |= UserRights.Login;
            if (chkRightChangePassword.Checked) rights |= UserRights.ChangePassword;
            if (chkRightDelete.Checked) rights |= UserRights.Delete;

            LoginPrivilege loginPrivileges = LoginPrivilege.None;

            if (chkRightLoginWinClient.Checked) loginPrivileges |= LoginPrivilege.WinClient;
            if (chkRightLoginWebAccess.Checked) loginPrivileges |= LoginPrivilege.WebAccess;
            if (chkRightLoginOutlook.Checked) loginPrivileges |= LoginPrivilege.Outlook;
            if (chkRightLoginWinClientCmd.Checked) loginPrivileges |= LoginPrivilege.WinClientCmd;
            if (chkRightLoginIMAP.Checked) loginPrivileges |= LoginPrivilege.IMAP;
            if (chkRightLoginMgmtAPI.Checked) loginPrivileges |= LoginPrivilege.ManagementAPI;

            // Example: with import checked, mode 1 adds only Import, and mode 0 adds both Import
            // and ModifyImportProfiles. An unchecked box adds neither bit, whatever mode is
            // selected.
            if (chkRightImport.Checked)
            {
                switch (cmbRightImportMode.SelectedIndex)
                {
                    case ImExModeUnlimited: rights |= UserRights.Import | UserRights.ModifyImportProfiles; break;
                    case ImExModeRun: rights |= UserRights.Import; break;
                    case ImExModeManage: rights |= UserRights.ModifyImportProfiles; break;
                }
            }

            if (chkRightExport.Checked)
            {
                switch (cmbRightExportMode.SelectedIndex)
                {
                    case ImExModeUnlimited: rights |= UserRights.Export | UserRights.ModifyExportProfiles; break;
                    case ImExModeRun: rights |= UserRights.Export; break;
                    case ImExModeManage: rights |= UserRights.ModifyExportProfiles; break;
                }
            }

            // For a non-admin with the import right, warns when the stored folder list is not
            // empty but ContainsFolderAccess(Write) is false. The list is fetched fresh because
            // folder edits go to the server directly. Cancel returns before anything is saved, and
            // an empty list shows no warning.
            if ((!chkIsAdmin.Checked) && ((rights & UserRights.Import) == UserRights.Import))
            {
                FolderAccessList list = ClientContext.Current.Intf.UserGetInfo(userName, true, false).FolderAccessList;

                if ((list.Count > 0) && (!list.ContainsFolderAccess(FolderAccess.Write)))
                {
                    if (MessageReporter.Show(this, StringResources.UsersToolWarningImpButNoWriteAccess, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) != DialogResult.OK) return;
                }
            }

            // Same check for the delete right, against FolderAccess.Delete.
            if ((!chkIsAdmin.Checked) && ((rights & UserRights.Delete) == UserRights.Delete))
            {
                FolderAccessList list = ClientContext.Current.Intf.UserGetInfo(userName, true, false).FolderAccessList;

                if ((list.Count > 0) && (!list.ContainsFolderAccess(FolderAccess.Delete)))
                {
                    if (MessageReporter.Show(this, StringResources.UsersToolWarningDelButNoSuchAccess, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) != DialogResult.OK) return;
                }
            }

            AuthenticationMode auth = (cmbAuth.SelectedIndex == 0) ? AuthenticationMode.Integrated : AuthenticationMode.DirectoryServices;

            // Directory services on an OpenID Connect backend is a case UpdateUI treats as
            // invalid. Here the user may still confirm it with MFA on, or cancel without saving.
            if (chkMultiFactorAuthentication.Checked && (auth == AuthenticationMode.DirectoryServices) && backendUsesOIDC)
            {
                if (MessageReporter.Show(this, StringResources.UsersToolWarningOIDCMFAIncompatibility, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) != DialogResult.OK) return;
            }

            // the mappings are checked before anything is stored, so an invalid one leaves the user as it was
            if (emailAddressesChanged && TextNormalizer.SafeSplit(edtEmailAddresses.Text, ',').Any(s => !EmailValidator.IsEmailAddress(s.ToLowerInvariant())))
            {
                MessageReporter.Error(this, StringResources.UsersToolMappingAddSMTPInvalid);
                return;
            }

            // A POP3 name is rejected only when it contains a space character.
            if (pop3UserNamesChanged && TextNormalizer.SafeSplit(edtPop3UserNames.Text, ',').Any(s => s.Contains(" ")))
            {
                MessageReporter.Error(this, StringResources.UsersToolMappingAddPOP3Invalid);
                return;
            }

            // The distinguished name and full name pass through TextNormalizer.Normalize before
            // they are stored.
            ClientContext.Current.Intf.UserUpdate(userName, TextNormalizer.Normalize(edtDistinguishedName.Text), TextNormalizer.Normalize(edtFullName.Text), chkIsAdmin.Checked, rights, loginPrivileges, auth);

            // MFA calls are made only when the checkbox differs from the loaded state. Checking it
            // from Disabled initializes MFA, and clearing it from any other state disables MFA; an
            // unchanged box sends nothing.
            if (initialMfaStatus == ActivationState.Disabled)
            {
                if (chkMultiFactorAuthentication.Checked)
                {
                    ClientContext.Current.Intf.UserInitializeMFA(userName);
                }
            }
            else
            {
                if (!chkMultiFactorAuthentication.Checked)
                {
                    ClientContext.Current.Intf.UserDisableMFA(userName);
                }
            }

            // For an admin, all folder entries are cleared and a single Full entry is set, for the
            // folder named by userName.
            if (chkIsAdmin.Checked)
            {
                ClientContext.Current.Intf.UserClearFolderAccess(userName);
                ClientContext.Current.Intf.UserSetFolderAccess(userName, userName, FolderAccess.Full);
            }

            // Entries are lowercased and added once each with ordinal comparison, so two entries
            // that differ only in case are stored as one address.
            if (emailAddressesChanged)
            {
                AddressList amail = new AddressList();

                foreach (string s in TextNormalizer.SafeSplit(edtEmailAddresses.Text, ','))
                {
                    string s2 = s.ToLowerInvariant();

                    if (!EmailValidator.IsEmailAddress(s2))
                    {
                        MessageReporter.Error(this, StringResources.UsersToolMappingAddSMTPInvalid);
                        return;
                    }

                    amail.AddIfNotInList(s2, StringComparison.Ordinal);
                }

                ClientContext.Current.Intf.UserSetMappings(userName, "SMTP", amail.ToArray());
            }

            // POP3 names are also lowercased and deduplicated before they are sent under the POP3
            // key.
            if (pop3UserNamesChanged)
            {
                AddressList amail = new AddressList();

                foreach (string s in TextNormalizer.SafeSplit(edtPop3UserNames.Text, ','))
                {
                    string s2 = s.ToLowerInvariant();

                    if (s2.Contains(" "))
                    {
                        MessageReporter.Error(this, StringResources.UsersToolMappingAddPOP3Invalid);
                        return;
                    }

                    amail.AddIfNotInList(s2, StringComparison.Ordinal);
                }

                ClientContext.Current.Intf.UserSetMappings(userName, "POP3", amail.ToArray());
            }

            // Closes the modal dialog with OK only after every write has been issued.
            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Edits the focused row by parsing the access from the hidden third subitem. The change
        /// goes to the server at once rather than on OK, so cancelling the main dialog doesn't undo
        /// it. The list is then reloaded from the server.
        /// </summary>
        private void btnFolderAccessEdit_Click(object sender, EventArgs e)
        {
            ListViewItem item = lvwFolderAccess.FocusedItem;

            // Nothing happens when no row has focus.
            if (item == null) return;

            string folderName = item.SubItems[0].Text;
            FolderAccess access = (FolderAccess)Convert.ToInt32(item.SubItems[2].Text);

            if (FolderAccessDialog.ShowDialog(this, folderName, ref access))
            {
                ClientContext.Current.Intf.UserSetFolderAccess(userName, folderName, access);

                RefreshFolderAccess(ClientContext.Current.Intf.UserGetInfo(userName, true, false));
            }
        }

        /// <summary>
        /// Reuses the edit handler, which ignores its sender and arguments.
        /// </summary>
        private void lvwFolderAccess_DoubleClick(object sender, EventArgs e)
        {
            btnFolderAccessEdit_Click(null, null);
        }

        private void btnFolderAccessDelete_Click(object sender, EventArgs e)
        {
            ListViewItem item = lvwFolderAccess.FocusedItem;

            if (item == null) return;

            string folderName = item.SubItems[0].Text;

            // Removes the entry by setting FolderAccess.None, again immediately on the server.
            ClientContext.Current.Intf.UserSetFolderAccess(userName, folderName, FolderAccess.None);

            RefreshFolderAccess(ClientContext.Current.Intf.UserGetInfo(userName, true, false));
        }

        /// <summary>
        /// The offered folders come from FolderGetChildFolders(null, 1, false). Each child name is
        /// opened in a fresh FolderNode with a new object as its Key, and the list is sorted by
        /// name ignoring case before the browser shows it.
        /// </summary>
        private void btnFolderAccessNew_Click(object sender, EventArgs e)
        {
            RalviRio.Common.Types.FolderTreeNode main;

            main = ClientContext.Current.Intf.FolderGetChildFolders(null, 1, false);

            FolderNode folders = new FolderNode();

            if (main.HasChildFolders)
            {
                foreach (RalviRio.Common.Types.FolderTreeNode node in main.ChildFolders)
                {
                    folders.Open(node.Name, true).Key = new object();
                }
            }

            folders.Folders.Sort(delegate(FolderNode a, FolderNode b) { return string.Compare(a.Name, b.Name, StringComparison.CurrentCultureIgnoreCase); });

            FolderNode result;

            result = RalviRio.Common.Dialogs.GenericFolderBrowserDialog.ShowDialog(this, folders, StringResources.UsersToolAddFolderAccess, false);

            // A null result or the root node itself is ignored, because neither names a folder. A
            // new entry starts with Read access in FolderAccessDialog.
            if ((result != null) && (!object.ReferenceEquals(result, folders)))
            {
                string folderName = result.Name;
                FolderAccess access = FolderAccess.Read;

                if (FolderAccessDialog.ShowDialog(this, folderName, ref access))
                {
                    ClientContext.Current.Intf.UserSetFolderAccess(userName, folderName, access);

                    RefreshFolderAccess(ClientContext.Current.Intf.UserGetInfo(userName, true, false));
                }
            }
        }

        private void cmbAuth_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateUI();
        }

        private void chkIsAdmin_CheckedChanged(object sender, EventArgs e)
        {
            UpdateUI();
        }

        private void chkMultiFactorAuthentication_CheckedChanged(object sender, EventArgs e)
        {
            UpdateUI();
        }

        /// <summary>
        /// Reapplies the rules that tie the controls together; it runs after Initialize and from
        /// the change handlers. Admin status forces login, password change, import, export and
        /// delete on, and unchecking admin leaves those rights checked.
        /// </summary>
        private void UpdateUI()
        {
            if (!initialized) return;

            // The compliance property is read from the server on every call. Only the exact value
            // "1" counts as blocked.
            bool adminPreviewBlocked = (ClientContext.Current.Intf.StoreGetGlobalProperty("compliance.adminPreviewBlocked") == "1");

            bool isAdmin = chkIsAdmin.Checked;
            bool authIntegrated = (cmbAuth.SelectedIndex == 0);
            bool multiFactorAuthenticationEnabled = chkMultiFactorAuthentication.Checked;

            bool isServer = (ClientContext.Current.ProductType == ProductType.Server);

            // Auth settings are valid for integrated authentication, or for directory services
            // when the backend doesn't use OpenID Connect and MFA is off. Example: directory
            // services with MFA on gives false, which clears and disables the command-line client,
            // IMAP and management API login boxes below.
            bool validUserAuthSettings = authIntegrated || !backendUsesOIDC && !multiFactorAuthenticationEnabled;

            miChangePassword.Enabled = authIntegrated;
            miReinitializeMfa.Enabled = initialMfaStatus == ActivationState.Active;
            miRemoveAppPasswords.Enabled = appPasswordContextNames.Count > 0;

            // Changing Checked here raises chkRightLogin's CheckedChanged, which re-enters
            // UpdateUI. Each rule gives the same result on a second pass, so the recursion stops
            // there.
            chkRightLogin.Checked = chkRightLogin.Checked || isAdmin;
            chkRightChangePassword.Checked = chkRightChangePassword.Checked || isAdmin;
            // Import and export are wired to Click rather than CheckedChanged, so setting Checked
            // here doesn't re-enter UpdateUI.
            chkRightImport.Checked = chkRightImport.Checked || isAdmin;

            // Admins, and users without the right, are shown the unlimited mode. btnOK_Click
            // ignores the mode when the box is unchecked.
            if (isAdmin || (!chkRightImport.Checked))
                cmbRightImportMode.SelectedIndex = ImExModeUnlimited;

            chkRightExport.Checked = chkRightExport.Checked || isAdmin;

            if (isAdmin || (!chkRightExport.Checked))
                cmbRightExportMode.SelectedIndex = ImExModeUnlimited;

            chkRightDelete.Checked = chkRightDelete.Checked || isAdmin;

            chkRightLogin.Enabled = !isAdmin;
            // Password change is editable only for non-admins with integrated authentication. Its
            // Checked value is still sent on OK while the box is disabled.
            chkRightChangePassword.Enabled = (!isAdmin) & authIntegrated;
            // These boxes are editable only while general login is checked, but they keep their
            // values when disabled, and btnOK_Click sends them either way.
            chkRightLoginWinClient.Enabled = chkRightLogin.Checked;
            chkRightLoginWebAccess.Enabled = chkRightLogin.Checked;
            chkRightLoginOutlook.Enabled = chkRightLogin.Checked;
            chkRightLoginWinClientCmd.Enabled = chkRightLogin.Checked & validUserAuthSettings;
            chkRightLoginWinClientCmd.Checked = chkRightLoginWinClientCmd.Checked & validUserAuthSettings;
            chkRightLoginIMAP.Enabled = chkRightLogin.Checked & validUserAuthSettings;
            chkRightLoginIMAP.Checked = chkRightLoginIMAP.Checked & validUserAuthSettings;
            // The management API box is visible only for the Server product type. It can stay
            // checked only for admins with valid auth settings, and it is editable only when login
            // is also checked.
            chkRightLoginMgmtAPI.Visible = isServer;
            chkRightLoginMgmtAPI.Enabled = chkRightLogin.Checked & isServer & isAdmin & validUserAuthSettings;
            chkRightLoginMgmtAPI.Checked = chkRightLoginMgmtAPI.Checked & isServer & isAdmin & validUserAuthSettings;
            chkRightImport.Enabled = !isAdmin;
            cmbRightImportMode.Enabled = (!isAdmin && chkRightImport.Checked);
            chkRightExport.Enabled = !isAdmin;
            cmbRightExportMode.Enabled = (!isAdmin && chkRightExport.Checked);
            chkRightDelete.Enabled = !isAdmin;
            // The list and the admin message share the same bounds. Admins see the message instead
            // of the list, and its text depends on the compliance property.
            lvwFolderAccess.Visible = !isAdmin;

            msgFolderAccessAdmin.Text = adminPreviewBlocked ? StringResources.UsersToolFolderAccessAdminBlocked : StringResources.UsersToolFolderAccessAdminNotBlocked;
            msgFolderAccessAdmin.Visible = isAdmin;
            lvwFolderAccess.Enabled = !isAdmin;
            btnFolderAccessNew.Enabled = !isAdmin;
            btnFolderAccessEdit.Enabled = !isAdmin;
            btnFolderAccessDelete.Enabled = !isAdmin;

            // Re-sorts with the sorter's current column and order whenever the list is visible.
            if (lvwFolderAccess.Visible) lvwFolderAccess.Sort();
        }

        private void btnHelp_Click(object sender, EventArgs e)
        {
            HelpRequester.ProcessHelpRequest(this);
        }

        private void edtEmailAddresses_TextChanged(object sender, EventArgs e)
        {
            emailAddressesChanged = true;
        }

        private void edtPop3UserNames_TextChanged(object sender, EventArgs e)
        {
            pop3UserNamesChanged = true;
        }

        private void chkRightLogin_CheckedChanged(object sender, EventArgs e)
        {
            UpdateUI();
        }

        private void chkRightImport_Click(object sender, EventArgs e)
        {
            UpdateUI();
        }

        private void chkRightExport_Click(object sender, EventArgs e)
        {
            UpdateUI();
        }

        /// <summary>
        /// The callback captures the copy in a local. It returns null on success or the exception's
        /// message on failure, so no exception escapes the callback into PasswordDialog.
        /// </summary>
        private void miChangePassword_Click(object sender, EventArgs e)
        {
            string userName = this.userName;

            PasswordDialog.ChangeUserPassword(this, StringResources.ChangePasswordToolTitle, lblLoginName.Text, userName, password =>
            {
                try
                {
                    ClientContext.Current.Intf.UserSetPassword(userName, password);
                    return null;
                }
                catch (Exception ex)
                {
                    return ex.Message;
                }
            }, PasswordDialog.HelpTopicIDPasswordComplexity);
        }

        /// <summary>
        /// Takes effect on the server right after the yes/no confirmation, regardless of OK or
        /// Cancel.
        /// </summary>
        private void miReinitializeMfa_Click(object sender, EventArgs e)
        {
            if (MessageReporter.ConfirmYesNo(this, StringResources.ReinitializeMFAConfirmation))
            {
                ClientContext.Current.Intf.UserInitializeMFA(userName);
            }
        }

        /// <summary>
        /// Deletes from the end of the list and removes each name only after its server call
        /// returns. If a call throws, the list still holds the names not yet deleted. The menu item
        /// is disabled once the list is empty.
        /// </summary>
        private void miRemoveAppPasswords_Click(object sender, EventArgs e)
        {
            if (MessageReporter.ConfirmYesNo(this, StringResources.UsersToolConfirmDeleteAppPasswords(userName)))
            {
                while (appPasswordContextNames.Count > 0)
                {
                    ClientContext.Current.Intf.UserDataDeleteAppPassword(userName, appPasswordContextNames.Last());
                    appPasswordContextNames.RemoveAt(appPasswordContextNames.Count - 1);
                }

                miRemoveAppPasswords.Enabled = false;
            }
        }

        /// <summary>
        /// Class implements the IComparer interface required by the ListView.ListViewItemSorter property.
        /// </summary>

        private class ListViewColumnSorter : IComparer
        {
            // Private member variables.

            IComparer _comparer;
            int _sortColumn;
            SortOrder _sortOrder;
            IComparer _actualComparer;

            // Constructors.

            /// <summary>
            /// Initialises default values for sorting.
            /// </summary>

            public ListViewColumnSorter()
                : this(new CaseInsensitiveComparer(), 0, SortOrder.Ascending)
            {
            }

            /// <summary>
            /// Initialises default values for sorting.
            /// </summary>
            /// <param name="comparer">Object that compares strings.</param>
            /// <param name="sortColumn">Column to sort.</param>
            /// <param name="sortOrder">Order to sort by.</param>

            public ListViewColumnSorter(IComparer comparer, int sortColumn, SortOrder sortOrder)
            {
                // The parameterless constructor passes a CaseInsensitiveComparer, column 0 and
                // ascending order.
                SortColumn = sortColumn;
                SortOrder = sortOrder;
                _comparer = comparer;
            }

            /// <summary>
            /// This method is inherited from the IComparer interface. It 
            /// compares the two objects passed using the configured comparer.
            /// </summary>
            /// <param name="x">First object to be compared.</param>
            /// <param name="y">Second object to be compared.</param>
            /// <returns>The result of the comparison.</returns>

            public int Compare(object x, object y)
            {
                // SortOrder.None makes every pair compare equal.
                if (SortOrder == SortOrder.None) return 0;

                ListViewItem itemx = (ListViewItem)x;
                ListViewItem itemy = (ListViewItem)y;

                // Compares the subitem text, so the access column sorts by its formatted name
                // rather than the numeric value.
                int compareResult = _comparer.Compare(itemx.SubItems[SortColumn].Text, itemy.SubItems[SortColumn].Text);

                // Descending order negates the result; for example, -1 from the comparer becomes
                // 1.
                return (SortOrder == SortOrder.Ascending) ? compareResult : -compareResult;
            }

            // Public properties.

            /// <summary>
            /// Gets or sets the number of the column by which to sort.
            /// </summary>

            public int SortColumn
            {
                get { return _sortColumn; }
                set { _sortColumn = value; }
            }

            /// <summary>
            /// Gets or sets the order of sorting to use.
            /// </summary>

            public SortOrder SortOrder
            {
                get { return _sortOrder; }
                set { _sortOrder = value; }
            }

            public IComparer ActualComparer
            {
                get { return _actualComparer; }
                set { _actualComparer = value; }
            }
        }

        private void lvwFolderAccess_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            // Determine if clicked column is already the column that is being sorted.
            if (e.Column == lvwFolderAccessSorter.SortColumn)
            {
                // Reverse the current sort direction for this column.
                if (lvwFolderAccessSorter.SortOrder == SortOrder.Ascending)
                {
                    lvwFolderAccessSorter.SortOrder = SortOrder.Descending;
                }
                else
                {
                    lvwFolderAccessSorter.SortOrder = SortOrder.Ascending;
                }
            }
            else
            {
                // Set the column number that is to be sorted; default to ascending.
                lvwFolderAccessSorter.SortColumn = e.Column;
                // Only SortColumn and SortOrder change here; the comparer set at construction
                // stays the same.
                lvwFolderAccessSorter.SortOrder = SortOrder.Ascending;
            }

            // Perform the sort with these new sort options.
            lvwFolderAccess.Sort();
        }

        /// <summary>
        /// Disposing components also releases the localizer, the context menu and the folder image
        /// list that the constructor added.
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
        /// Creates the controls, wires the event handlers and sets the localizer resource names.
        /// Layout stays suspended while the properties are set and resumes at the end.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            this.btnOK = new MSButton();
            this.lblTitle = new MSLabel();
            this.localizer = new FormLocalizer(this.components);
            this.lblGeneral = new GroupLabel();
            this.chkIsAdmin = new MSCheckBox();
            this.lblAuth = new MSLabel();
            this.labelControl4 = new MSLabel();
            this.edtFullName = new MSTextBox();
            this.btnCancel = new MSButton();
            this.lblLoginName = new MSLabel();
            this.edtUserName = new MSTextBox();
            this.btnCredentialCommands = new MSButton();
            this.cmCredentials = new ContextMenuStrip(this.components);
            this.miChangePassword = new ToolStripMenuItem();
            this.miSeparator = new ToolStripSeparator();
            this.miReinitializeMfa = new ToolStripMenuItem();
            this.miRemoveAppPasswords = new ToolStripMenuItem();
            this.cmbAuth = new MSComboBox();
            this.btnHelp = new MSButton();
            this.msgFolderAccessAdmin = new MessageBoxControl();
            this.lvwFolderAccess = new ListView();
            this.columnFolder = new ColumnHeader();
            this.columnAccess = new ColumnHeader();
            this.chkRightDelete = new MSCheckBox();
            this.chkRightExport = new MSCheckBox();
            this.chkRightImport = new MSCheckBox();
            this.chkRightChangePassword = new MSCheckBox();
            this.chkRightLogin = new MSCheckBox();
            this.btnFolderAccessDelete = new MSButton();
            this.btnFolderAccessEdit = new MSButton();
            this.btnFolderAccessNew = new MSButton();
            this.lblPrivileges = new GroupLabel();
            this.lblIntegration = new GroupLabel();
            this.edtEmailAddresses = new MSTextBox();
            this.edtPop3UserNames = new MSTextBox();
            this.lblEmailAddresses = new MSLabel();
            this.lblPop3UserNames = new MSLabel();
            this.lblEmailAddressesDesc = new MSLabel();
            this.lblPop3UserNamesDesc = new MSLabel();
            this.lblDistinguishedName = new MSLabel();
            this.edtDistinguishedName = new MSTextBox();
            this.cmbRightImportMode = new MSComboBox();
            this.cmbRightExportMode = new MSComboBox();
            this.pictureBox = new PictureBox();
            this.chkMultiFactorAuthentication = new MSCheckBox();
            this.lblLogOnPrivileges = new GroupLabel();
            this.chkRightLoginWinClient = new MSCheckBox();
            this.chkRightLoginWebAccess = new MSCheckBox();
            this.chkRightLoginOutlook = new MSCheckBox();
            this.chkRightLoginWinClientCmd = new MSCheckBox();
            this.chkRightLoginIMAP = new MSCheckBox();
            this.chkRightLoginMgmtAPI = new MSCheckBox();
            ((ISupportInitialize)(this.localizer)).BeginInit();
            this.cmCredentials.SuspendLayout();
            ((ISupportInitialize)(this.pictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // btnOK
            // 
            this.btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnOK.Location = new Point(351, 649);
            this.btnOK.Name = "btnOK";
            this.localizer.SetPropertyName(this.btnOK, "");
            this.localizer.SetResourceName(this.btnOK, "OK");
            this.btnOK.Size = new Size(80, 23);
            this.btnOK.TabIndex = 25;
            this.btnOK.Click += new EventHandler(this.btnOK_Click);
            // 
            // lblTitle
            // 
            this.lblTitle.AutoSize = true;
            this.lblTitle.Font = new Font("Tahoma", 13F, FontStyle.Bold);
            this.lblTitle.Location = new Point(81, 18);
            this.lblTitle.Name = "lblTitle";
            this.localizer.SetPropertyName(this.lblTitle, "");
            this.localizer.SetResourceName(this.lblTitle, "");
            this.lblTitle.Size = new Size(133, 22);
            this.lblTitle.TabIndex = 0;
            this.lblTitle.Text = "[Login Name]";
            // 
            // localizer
            // 
            this.localizer.ResourcePrefix = "UserInfoDialog_";
            this.localizer.ResourceSource = "RalviRio.Client.AdminTools.UI";
            // 
            // lblGeneral
            // 
            this.lblGeneral.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.lblGeneral.Font = new Font("Tahoma", 8.25F, FontStyle.Bold);
            this.lblGeneral.Location = new Point(85, 56);
            this.lblGeneral.Name = "lblGeneral";
            this.localizer.SetPropertyName(this.lblGeneral, "");
            this.localizer.SetResourceName(this.lblGeneral, "General");
            this.lblGeneral.Size = new Size(518, 20);
            this.lblGeneral.TabIndex = 1;
            // 
            // chkIsAdmin
            // 
            this.chkIsAdmin.AutoSize = true;
            this.chkIsAdmin.Location = new Point(214, 186);
            this.chkIsAdmin.Name = "chkIsAdmin";
            this.localizer.SetPropertyName(this.chkIsAdmin, "");
            this.localizer.SetResourceName(this.chkIsAdmin, "IsAdmin");
            this.chkIsAdmin.Size = new Size(80, 17);
            this.chkIsAdmin.TabIndex = 6;
            this.chkIsAdmin.CheckedChanged += new EventHandler(this.chkIsAdmin_CheckedChanged);
            // 
            // lblAuth
            // 
            this.lblAuth.AutoSize = true;
            this.lblAuth.Font = new Font("Tahoma", 8.25F);
            this.lblAuth.Location = new Point(85, 140);
            this.lblAuth.Name = "lblAuth";
            this.localizer.SetPropertyName(this.lblAuth, "");
            this.localizer.SetResourceName(this.lblAuth, "Auth");
            this.lblAuth.Size = new Size(46, 13);
            this.lblAuth.TabIndex = 6;
            // 
            // labelControl4
            // 
            this.labelControl4.AutoSize = true;
            this.labelControl4.Font = new Font("Tahoma", 8.25F);
            this.labelControl4.Location = new Point(85, 114);
            this.labelControl4.Name = "labelControl4";
            this.localizer.SetPropertyName(this.labelControl4, "");
            this.localizer.SetResourceName(this.labelControl4, "FullName");
            this.labelControl4.Size = new Size(66, 13);
            this.labelControl4.TabIndex = 4;
            // 
            // edtFullName
            // 
            this.edtFullName.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.edtFullName.Location = new Point(214, 110);
            this.edtFullName.Name = "edtFullName";
            this.localizer.SetPropertyName(this.edtFullName, "");
            this.localizer.SetResourceName(this.edtFullName, "");
            this.edtFullName.Size = new Size(295, 21);
            this.edtFullName.TabIndex = 1;
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(437, 649);
            this.btnCancel.Name = "btnCancel";
            this.localizer.SetPropertyName(this.btnCancel, "");
            this.localizer.SetResourceName(this.btnCancel, "Cancel");
            this.btnCancel.Size = new Size(80, 23);
            this.btnCancel.TabIndex = 26;
            // 
            // lblLoginName
            // 
            this.lblLoginName.AutoSize = true;
            this.lblLoginName.Font = new Font("Tahoma", 8.25F);
            this.lblLoginName.Location = new Point(85, 88);
            this.lblLoginName.Name = "lblLoginName";
            this.localizer.SetPropertyName(this.lblLoginName, "");
            this.localizer.SetResourceName(this.lblLoginName, "LoginName");
            this.lblLoginName.Size = new Size(75, 13);
            this.lblLoginName.TabIndex = 2;
            // 
            // edtUserName
            // 
            this.edtUserName.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.edtUserName.Location = new Point(214, 84);
            this.edtUserName.Name = "edtUserName";
            this.localizer.SetPropertyName(this.edtUserName, "");
            this.edtUserName.ReadOnly = true;
            this.localizer.SetResourceName(this.edtUserName, "");
            this.edtUserName.Size = new Size(295, 21);
            this.edtUserName.TabIndex = 0;
            // 
            // btnCredentialCommands
            // 
            this.btnCredentialCommands.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnCredentialCommands.BackColor = SystemColors.Control;
            this.btnCredentialCommands.DropDown = this.cmCredentials;
            this.btnCredentialCommands.Image = Icons.ArrowDown11x4;
            this.btnCredentialCommands.ImageAlign = ContentAlignment.MiddleRight;
            this.btnCredentialCommands.Location = new Point(417, 135);
            this.btnCredentialCommands.Name = "btnCredentialCommands";
            this.localizer.SetPropertyName(this.btnCredentialCommands, "");
            this.localizer.SetResourceName(this.btnCredentialCommands, "Commands");
            this.btnCredentialCommands.Size = new Size(92, 23);
            this.btnCredentialCommands.TabIndex = 3;
            this.btnCredentialCommands.UseVisualStyleBackColor = true;
            // 
            // cmCredentials
            // 
            this.cmCredentials.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.cmCredentials.Items.AddRange(new ToolStripItem[] {
                this.miChangePassword,
                this.miSeparator,
                this.miReinitializeMfa,
                this.miRemoveAppPasswords});
            this.cmCredentials.Name = "cmCredentials";
            this.localizer.SetPropertyName(this.cmCredentials, "");
            this.localizer.SetResourceName(this.cmCredentials, "");
            this.cmCredentials.Size = new Size(200, 76);
            // 
            // miChangePassword
            // 
            this.miChangePassword.Name = "miChangePassword";
            this.localizer.SetPropertyName(this.miChangePassword, "");
            this.localizer.SetResourceName(this.miChangePassword, "ChangePassword");
            this.miChangePassword.Size = new Size(199, 22);
            this.miChangePassword.Click += new EventHandler(this.miChangePassword_Click);
            // 
            // miSeparator
            // 
            this.miSeparator.Name = "miSeparator";
            this.localizer.SetPropertyName(this.miSeparator, "");
            this.localizer.SetResourceName(this.miSeparator, "");
            this.miSeparator.Size = new Size(196, 6);
            // 
            // miReinitializeMfa
            // 
            this.miReinitializeMfa.Name = "miReinitializeMfa";
            this.localizer.SetPropertyName(this.miReinitializeMfa, "");
            this.localizer.SetResourceName(this.miReinitializeMfa, "ReinitializeMfa");
            this.miReinitializeMfa.Size = new Size(199, 22);
            this.miReinitializeMfa.Click += new EventHandler(this.miReinitializeMfa_Click);
            // 
            // miRemoveAppPasswords
            // 
            this.miRemoveAppPasswords.Name = "miRemoveAppPasswords";
            this.localizer.SetPropertyName(this.miRemoveAppPasswords, "");
            this.localizer.SetResourceName(this.miRemoveAppPasswords, "RemoveAppPasswords");
            this.miRemoveAppPasswords.Size = new Size(199, 22);
            this.miRemoveAppPasswords.Click += new EventHandler(this.miRemoveAppPasswords_Click);
            // 
            // cmbAuth
            // 
            this.cmbAuth.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.cmbAuth.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbAuth.DropDownWidth = 160;
            this.cmbAuth.Location = new Point(214, 136);
            this.cmbAuth.Name = "cmbAuth";
            this.localizer.SetPropertyName(this.cmbAuth, "");
            this.localizer.SetResourceName(this.cmbAuth, "");
            this.cmbAuth.Size = new Size(197, 21);
            this.cmbAuth.TabIndex = 2;
            this.cmbAuth.SelectedIndexChanged += new EventHandler(this.cmbAuth_SelectedIndexChanged);
            // 
            // btnHelp
            // 
            this.btnHelp.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnHelp.Location = new Point(523, 649);
            this.btnHelp.Name = "btnHelp";
            this.localizer.SetPropertyName(this.btnHelp, "");
            this.localizer.SetResourceName(this.btnHelp, "Help");
            this.btnHelp.Size = new Size(80, 23);
            this.btnHelp.TabIndex = 27;
            this.btnHelp.Click += new EventHandler(this.btnHelp_Click);
            // 
            // msgFolderAccessAdmin
            // 
            this.msgFolderAccessAdmin.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.msgFolderAccessAdmin.Location = new Point(163, 555);
            this.msgFolderAccessAdmin.Name = "msgFolderAccessAdmin";
            this.localizer.SetPropertyName(this.msgFolderAccessAdmin, "");
            this.localizer.SetResourceName(this.msgFolderAccessAdmin, "");
            this.msgFolderAccessAdmin.Size = new Size(272, 58);
            this.msgFolderAccessAdmin.TabIndex = 35;
            this.msgFolderAccessAdmin.Text = "[FolderAccessAdmin]";
            // 
            // lvwFolderAccess
            // 
            this.lvwFolderAccess.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.lvwFolderAccess.CausesValidation = false;
            this.lvwFolderAccess.Columns.AddRange(new ColumnHeader[] {
                this.columnFolder,
                this.columnAccess});
            this.lvwFolderAccess.FullRowSelect = true;
            this.lvwFolderAccess.GridLines = true;
            this.lvwFolderAccess.HideSelection = false;
            this.lvwFolderAccess.Location = new Point(88, 521);
            this.lvwFolderAccess.Name = "lvwFolderAccess";
            this.localizer.SetPropertyName(this.lvwFolderAccess, "");
            this.localizer.SetResourceName(this.lvwFolderAccess, "");
            this.lvwFolderAccess.Size = new Size(421, 112);
            this.lvwFolderAccess.Sorting = SortOrder.Ascending;
            this.lvwFolderAccess.TabIndex = 21;
            this.lvwFolderAccess.UseCompatibleStateImageBehavior = false;
            this.lvwFolderAccess.View = View.Details;
            this.lvwFolderAccess.ColumnClick += new ColumnClickEventHandler(this.lvwFolderAccess_ColumnClick);
            this.lvwFolderAccess.DoubleClick += new EventHandler(this.lvwFolderAccess_DoubleClick);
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
            this.chkRightDelete.Location = new Point(88, 496);
            this.chkRightDelete.Name = "chkRightDelete";
            this.localizer.SetPropertyName(this.chkRightDelete, "");
            this.localizer.SetResourceName(this.chkRightDelete, "PrivDelete");
            this.chkRightDelete.Size = new Size(91, 17);
            this.chkRightDelete.TabIndex = 20;
            // 
            // chkRightExport
            // 
            this.chkRightExport.AutoSize = true;
            this.chkRightExport.Location = new Point(88, 472);
            this.chkRightExport.Name = "chkRightExport";
            this.localizer.SetPropertyName(this.chkRightExport, "");
            this.localizer.SetResourceName(this.chkRightExport, "PrivExport");
            this.chkRightExport.Size = new Size(92, 17);
            this.chkRightExport.TabIndex = 18;
            this.chkRightExport.Click += new EventHandler(this.chkRightExport_Click);
            // 
            // chkRightImport
            // 
            this.chkRightImport.AutoSize = true;
            this.chkRightImport.Location = new Point(88, 448);
            this.chkRightImport.Name = "chkRightImport";
            this.localizer.SetPropertyName(this.chkRightImport, "");
            this.localizer.SetResourceName(this.chkRightImport, "PrivImport");
            this.chkRightImport.Size = new Size(92, 17);
            this.chkRightImport.TabIndex = 16;
            this.chkRightImport.Click += new EventHandler(this.chkRightImport_Click);
            // 
            // chkRightChangePassword
            // 
            this.chkRightChangePassword.AutoSize = true;
            this.chkRightChangePassword.Location = new Point(417, 163);
            this.chkRightChangePassword.Name = "chkRightChangePassword";
            this.localizer.SetPropertyName(this.chkRightChangePassword, "");
            this.localizer.SetResourceName(this.chkRightChangePassword, "PrivChangePassword");
            this.chkRightChangePassword.Size = new Size(143, 17);
            this.chkRightChangePassword.TabIndex = 5;
            // 
            // chkRightLogin
            // 
            this.chkRightLogin.AutoSize = true;
            this.chkRightLogin.Location = new Point(88, 229);
            this.chkRightLogin.Name = "chkRightLogin";
            this.localizer.SetPropertyName(this.chkRightLogin, "");
            this.localizer.SetResourceName(this.chkRightLogin, "PrivLogin");
            this.chkRightLogin.Size = new Size(85, 17);
            this.chkRightLogin.TabIndex = 21;
            this.chkRightLogin.CheckedChanged += new EventHandler(this.chkRightLogin_CheckedChanged);
            // 
            // btnFolderAccessDelete
            // 
            this.btnFolderAccessDelete.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnFolderAccessDelete.Location = new Point(515, 579);
            this.btnFolderAccessDelete.Name = "btnFolderAccessDelete";
            this.localizer.SetPropertyName(this.btnFolderAccessDelete, "");
            this.localizer.SetResourceName(this.btnFolderAccessDelete, "FolderAccessDelete");
            this.btnFolderAccessDelete.Size = new Size(88, 23);
            this.btnFolderAccessDelete.TabIndex = 24;
            this.btnFolderAccessDelete.Click += new EventHandler(this.btnFolderAccessDelete_Click);
            // 
            // btnFolderAccessEdit
            // 
            this.btnFolderAccessEdit.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnFolderAccessEdit.Location = new Point(515, 550);
            this.btnFolderAccessEdit.Name = "btnFolderAccessEdit";
            this.localizer.SetPropertyName(this.btnFolderAccessEdit, "");
            this.localizer.SetResourceName(this.btnFolderAccessEdit, "FolderAccessEdit");
            this.btnFolderAccessEdit.Size = new Size(88, 23);
            this.btnFolderAccessEdit.TabIndex = 23;
            this.btnFolderAccessEdit.Click += new EventHandler(this.btnFolderAccessEdit_Click);
            // 
            // btnFolderAccessNew
            // 
            this.btnFolderAccessNew.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnFolderAccessNew.Location = new Point(515, 521);
            this.btnFolderAccessNew.Name = "btnFolderAccessNew";
            this.localizer.SetPropertyName(this.btnFolderAccessNew, "");
            this.localizer.SetResourceName(this.btnFolderAccessNew, "FolderAccessAdd");
            this.btnFolderAccessNew.Size = new Size(88, 23);
            this.btnFolderAccessNew.TabIndex = 22;
            this.btnFolderAccessNew.Click += new EventHandler(this.btnFolderAccessNew_Click);
            // 
            // lblPrivileges
            // 
            this.lblPrivileges.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.lblPrivileges.Font = new Font("Tahoma", 8.25F, FontStyle.Bold);
            this.lblPrivileges.Location = new Point(85, 420);
            this.lblPrivileges.Name = "lblPrivileges";
            this.localizer.SetPropertyName(this.lblPrivileges, "");
            this.localizer.SetResourceName(this.lblPrivileges, "Privileges");
            this.lblPrivileges.Size = new Size(518, 20);
            this.lblPrivileges.TabIndex = 20;
            // 
            // lblIntegration
            // 
            this.lblIntegration.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.lblIntegration.Font = new Font("Tahoma", 8.25F, FontStyle.Bold);
            this.lblIntegration.Location = new Point(85, 318);
            this.lblIntegration.Name = "lblIntegration";
            this.localizer.SetPropertyName(this.lblIntegration, "");
            this.localizer.SetResourceName(this.lblIntegration, "Integration");
            this.lblIntegration.Size = new Size(518, 20);
            this.lblIntegration.TabIndex = 11;
            // 
            // edtEmailAddresses
            // 
            this.edtEmailAddresses.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.edtEmailAddresses.Location = new Point(214, 370);
            this.edtEmailAddresses.Name = "edtEmailAddresses";
            this.localizer.SetPropertyName(this.edtEmailAddresses, "");
            this.localizer.SetResourceName(this.edtEmailAddresses, "");
            this.edtEmailAddresses.Size = new Size(295, 21);
            this.edtEmailAddresses.TabIndex = 14;
            this.edtEmailAddresses.TextChanged += new EventHandler(this.edtEmailAddresses_TextChanged);
            // 
            // edtPop3UserNames
            // 
            this.edtPop3UserNames.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.edtPop3UserNames.Location = new Point(214, 397);
            this.edtPop3UserNames.Name = "edtPop3UserNames";
            this.localizer.SetPropertyName(this.edtPop3UserNames, "");
            this.localizer.SetResourceName(this.edtPop3UserNames, "");
            this.edtPop3UserNames.Size = new Size(295, 21);
            this.edtPop3UserNames.TabIndex = 15;
            this.edtPop3UserNames.TextChanged += new EventHandler(this.edtPop3UserNames_TextChanged);
            // 
            // lblEmailAddresses
            // 
            this.lblEmailAddresses.AutoSize = true;
            this.lblEmailAddresses.Font = new Font("Tahoma", 8.25F);
            this.lblEmailAddresses.Location = new Point(85, 373);
            this.lblEmailAddresses.Name = "lblEmailAddresses";
            this.localizer.SetPropertyName(this.lblEmailAddresses, "");
            this.localizer.SetResourceName(this.lblEmailAddresses, "EmailAddresses");
            this.lblEmailAddresses.Size = new Size(97, 13);
            this.lblEmailAddresses.TabIndex = 14;
            // 
            // lblPop3UserNames
            // 
            this.lblPop3UserNames.AutoSize = true;
            this.lblPop3UserNames.Font = new Font("Tahoma", 8.25F);
            this.lblPop3UserNames.Location = new Point(85, 400);
            this.lblPop3UserNames.Name = "lblPop3UserNames";
            this.localizer.SetPropertyName(this.lblPop3UserNames, "");
            this.localizer.SetResourceName(this.lblPop3UserNames, "Pop3UserNames");
            this.lblPop3UserNames.Size = new Size(101, 13);
            this.lblPop3UserNames.TabIndex = 17;
            // 
            // lblEmailAddressesDesc
            // 
            this.lblEmailAddressesDesc.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.lblEmailAddressesDesc.AutoSize = true;
            this.lblEmailAddressesDesc.Font = new Font("Tahoma", 7F);
            this.lblEmailAddressesDesc.Location = new Point(513, 375);
            this.lblEmailAddressesDesc.Name = "lblEmailAddressesDesc";
            this.localizer.SetPropertyName(this.lblEmailAddressesDesc, "");
            this.localizer.SetResourceName(this.lblEmailAddressesDesc, "EmailAddressesDesc");
            this.lblEmailAddressesDesc.Size = new Size(108, 12);
            this.lblEmailAddressesDesc.TabIndex = 16;
            // 
            // lblPop3UserNamesDesc
            // 
            this.lblPop3UserNamesDesc.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.lblPop3UserNamesDesc.AutoSize = true;
            this.lblPop3UserNamesDesc.Font = new Font("Tahoma", 7F);
            this.lblPop3UserNamesDesc.Location = new Point(513, 402);
            this.lblPop3UserNamesDesc.Name = "lblPop3UserNamesDesc";
            this.localizer.SetPropertyName(this.lblPop3UserNamesDesc, "");
            this.localizer.SetResourceName(this.lblPop3UserNamesDesc, "Pop3UserNamesDesc");
            this.lblPop3UserNamesDesc.Size = new Size(112, 12);
            this.lblPop3UserNamesDesc.TabIndex = 19;
            // 
            // lblDistinguishedName
            // 
            this.lblDistinguishedName.AutoSize = true;
            this.lblDistinguishedName.Font = new Font("Tahoma", 8.25F);
            this.lblDistinguishedName.Location = new Point(85, 346);
            this.lblDistinguishedName.Name = "lblDistinguishedName";
            this.localizer.SetPropertyName(this.lblDistinguishedName, "");
            this.localizer.SetResourceName(this.lblDistinguishedName, "DistinguishedName");
            this.lblDistinguishedName.Size = new Size(113, 13);
            this.lblDistinguishedName.TabIndex = 12;
            // 
            // edtDistinguishedName
            // 
            this.edtDistinguishedName.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.edtDistinguishedName.Location = new Point(214, 343);
            this.edtDistinguishedName.Name = "edtDistinguishedName";
            this.localizer.SetPropertyName(this.edtDistinguishedName, "");
            this.localizer.SetResourceName(this.edtDistinguishedName, "");
            this.edtDistinguishedName.Size = new Size(295, 21);
            this.edtDistinguishedName.TabIndex = 13;
            // 
            // cmbRightImportMode
            // 
            this.cmbRightImportMode.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.cmbRightImportMode.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbRightImportMode.FormattingEnabled = true;
            this.cmbRightImportMode.Location = new Point(214, 446);
            this.cmbRightImportMode.Name = "cmbRightImportMode";
            this.localizer.SetPropertyName(this.cmbRightImportMode, "");
            this.localizer.SetResourceName(this.cmbRightImportMode, "");
            this.cmbRightImportMode.Size = new Size(214, 21);
            this.cmbRightImportMode.TabIndex = 17;
            // 
            // cmbRightExportMode
            // 
            this.cmbRightExportMode.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.cmbRightExportMode.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbRightExportMode.FormattingEnabled = true;
            this.cmbRightExportMode.Location = new Point(214, 470);
            this.cmbRightExportMode.Name = "cmbRightExportMode";
            this.localizer.SetPropertyName(this.cmbRightExportMode, "");
            this.localizer.SetResourceName(this.cmbRightExportMode, "");
            this.cmbRightExportMode.Size = new Size(214, 21);
            this.cmbRightExportMode.TabIndex = 19;
            // 
            // pictureBox
            // 
            this.pictureBox.Image = Icons.User48;
            this.pictureBox.Location = new Point(13, 13);
            this.pictureBox.Name = "pictureBox";
            this.localizer.SetPropertyName(this.pictureBox, "");
            this.localizer.SetResourceName(this.pictureBox, "");
            this.pictureBox.Size = new Size(48, 48);
            this.pictureBox.SizeMode = PictureBoxSizeMode.Zoom;
            this.pictureBox.TabIndex = 101;
            this.pictureBox.TabStop = false;
            // 
            // chkMultiFactorAuthentication
            // 
            this.chkMultiFactorAuthentication.AutoSize = true;
            this.chkMultiFactorAuthentication.Location = new Point(214, 163);
            this.chkMultiFactorAuthentication.Name = "chkMultiFactorAuthentication";
            this.localizer.SetPropertyName(this.chkMultiFactorAuthentication, "");
            this.localizer.SetResourceName(this.chkMultiFactorAuthentication, "MultiFactorAuthentication");
            this.chkMultiFactorAuthentication.Size = new Size(165, 17);
            this.chkMultiFactorAuthentication.TabIndex = 4;
            this.chkMultiFactorAuthentication.UseVisualStyleBackColor = true;
            this.chkMultiFactorAuthentication.CheckedChanged += new EventHandler(this.chkMultiFactorAuthentication_CheckedChanged);
            // 
            // lblLogOnPrivileges
            // 
            this.lblLogOnPrivileges.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.lblLogOnPrivileges.Font = new Font("Tahoma", 8.25F, FontStyle.Bold);
            this.lblLogOnPrivileges.Location = new Point(85, 203);
            this.lblLogOnPrivileges.Name = "lblLogOnPrivileges";
            this.localizer.SetPropertyName(this.lblLogOnPrivileges, "");
            this.localizer.SetResourceName(this.lblLogOnPrivileges, "LogOnPrivileges");
            this.lblLogOnPrivileges.Size = new Size(518, 20);
            this.lblLogOnPrivileges.TabIndex = 102;
            // 
            // chkRightLoginWinClient
            // 
            this.chkRightLoginWinClient.AutoSize = true;
            this.chkRightLoginWinClient.Location = new Point(107, 253);
            this.chkRightLoginWinClient.Name = "chkRightLoginWinClient";
            this.localizer.SetPropertyName(this.chkRightLoginWinClient, "");
            this.localizer.SetResourceName(this.chkRightLoginWinClient, "PrivLoginWinClient");
            this.chkRightLoginWinClient.Size = new Size(130, 17);
            this.chkRightLoginWinClient.TabIndex = 7;
            // 
            // chkRightLoginWebAccess
            // 
            this.chkRightLoginWebAccess.AutoSize = true;
            this.chkRightLoginWebAccess.Location = new Point(107, 275);
            this.chkRightLoginWebAccess.Name = "chkRightLoginWebAccess";
            this.localizer.SetPropertyName(this.chkRightLoginWebAccess, "");
            this.localizer.SetResourceName(this.chkRightLoginWebAccess, "PrivLoginWebAccess");
            this.chkRightLoginWebAccess.Size = new Size(140, 17);
            this.chkRightLoginWebAccess.TabIndex = 8;
            // 
            // chkRightLoginOutlook
            // 
            this.chkRightLoginOutlook.AutoSize = true;
            this.chkRightLoginOutlook.Location = new Point(107, 297);
            this.chkRightLoginOutlook.Name = "chkRightLoginOutlook";
            this.localizer.SetPropertyName(this.chkRightLoginOutlook, "");
            this.localizer.SetResourceName(this.chkRightLoginOutlook, "PrivLoginOutlook");
            this.chkRightLoginOutlook.Size = new Size(122, 17);
            this.chkRightLoginOutlook.TabIndex = 9;
            // 
            // chkRightLoginWinClientCmd
            // 
            this.chkRightLoginWinClientCmd.AutoSize = true;
            this.chkRightLoginWinClientCmd.Location = new Point(351, 253);
            this.chkRightLoginWinClientCmd.Name = "chkRightLoginWinClientCmd";
            this.localizer.SetPropertyName(this.chkRightLoginWinClientCmd, "");
            this.localizer.SetResourceName(this.chkRightLoginWinClientCmd, "PrivLoginWinClientCmd");
            this.chkRightLoginWinClientCmd.Size = new Size(151, 17);
            this.chkRightLoginWinClientCmd.TabIndex = 10;
            // 
            // chkRightLoginIMAP
            // 
            this.chkRightLoginIMAP.AutoSize = true;
            this.chkRightLoginIMAP.Location = new Point(351, 275);
            this.chkRightLoginIMAP.Name = "chkRightLoginIMAP";
            this.localizer.SetPropertyName(this.chkRightLoginIMAP, "");
            this.localizer.SetResourceName(this.chkRightLoginIMAP, "PrivLoginIMAP");
            this.chkRightLoginIMAP.Size = new Size(110, 17);
            this.chkRightLoginIMAP.TabIndex = 11;
            // 
            // chkRightLoginMgmtAPI
            // 
            this.chkRightLoginMgmtAPI.AutoSize = true;
            this.chkRightLoginMgmtAPI.Location = new Point(351, 297);
            this.chkRightLoginMgmtAPI.Name = "chkRightLoginMgmtAPI";
            this.localizer.SetPropertyName(this.chkRightLoginMgmtAPI, "");
            this.localizer.SetResourceName(this.chkRightLoginMgmtAPI, "PrivLoginMgmtAPI");
            this.chkRightLoginMgmtAPI.Size = new Size(128, 17);
            this.chkRightLoginMgmtAPI.TabIndex = 12;
            // 
            // UserInfoDialog
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.BackColor = SystemColors.Control;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(616, 685);
            this.Controls.Add(this.chkRightLoginMgmtAPI);
            this.Controls.Add(this.chkRightLoginIMAP);
            this.Controls.Add(this.chkRightLoginWinClientCmd);
            this.Controls.Add(this.chkRightLoginOutlook);
            this.Controls.Add(this.chkRightLoginWebAccess);
            this.Controls.Add(this.chkRightLoginWinClient);
            this.Controls.Add(this.lblLogOnPrivileges);
            this.Controls.Add(this.chkMultiFactorAuthentication);
            this.Controls.Add(this.pictureBox);
            this.Controls.Add(this.cmbRightExportMode);
            this.Controls.Add(this.cmbRightImportMode);
            this.Controls.Add(this.edtDistinguishedName);
            this.Controls.Add(this.lblPop3UserNamesDesc);
            this.Controls.Add(this.lblEmailAddressesDesc);
            this.Controls.Add(this.lblEmailAddresses);
            this.Controls.Add(this.edtPop3UserNames);
            this.Controls.Add(this.edtEmailAddresses);
            this.Controls.Add(this.lblIntegration);
            this.Controls.Add(this.lblPrivileges);
            this.Controls.Add(this.btnFolderAccessDelete);
            this.Controls.Add(this.msgFolderAccessAdmin);
            this.Controls.Add(this.btnFolderAccessEdit);
            this.Controls.Add(this.btnFolderAccessNew);
            this.Controls.Add(this.lvwFolderAccess);
            this.Controls.Add(this.chkRightDelete);
            this.Controls.Add(this.cmbAuth);
            this.Controls.Add(this.btnHelp);
            this.Controls.Add(this.chkRightExport);
            this.Controls.Add(this.btnCredentialCommands);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.chkRightImport);
            this.Controls.Add(this.chkIsAdmin);
            this.Controls.Add(this.chkRightChangePassword);
            this.Controls.Add(this.lblAuth);
            this.Controls.Add(this.chkRightLogin);
            this.Controls.Add(this.labelControl4);
            this.Controls.Add(this.edtFullName);
            this.Controls.Add(this.lblLoginName);
            this.Controls.Add(this.edtUserName);
            this.Controls.Add(this.lblGeneral);
            this.Controls.Add(this.lblTitle);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.lblDistinguishedName);
            this.Controls.Add(this.lblPop3UserNames);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new Size(576, 623);
            this.Name = "UserInfoDialog";
            this.Padding = new Padding(10);
            this.localizer.SetPropertyName(this, "");
            this.localizer.SetResourceName(this, "DialogTitle");
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = SizeGripStyle.Hide;
            this.StartPosition = FormStartPosition.CenterParent;
            ((ISupportInitialize)(this.localizer)).EndInit();
            this.cmCredentials.ResumeLayout(false);
            ((ISupportInitialize)(this.pictureBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
