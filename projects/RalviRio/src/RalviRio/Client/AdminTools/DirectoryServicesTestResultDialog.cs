/*
 * Shows the result of a directory synchronisation test as a filterable grid of users, each with a
 * change kind, and lets an administrator try to sign in as a selected user. The static ShowDialog
 * fills _userList, sets the result message, appends per-kind counts to the four filter checkboxes,
 * builds the grid and then shows the form modally. Checkbox clicks rebuild the grid, while
 * selection changes only re-evaluate whether the test button is enabled. The test button asks the
 * server which authentication type applies. It then runs a password prompt loop, polls an OpenID
 * Connect session after opening the browser, or shows the server's error.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Forms;
using RalviRio.Common.Dialogs;
using RalviRio.Common.Interfaces;
using RalviRio.Common.Progress;
using RalviRio.Resources;

namespace RalviRio.Client.AdminTools
{
    [SuppressMessage("ReSharper", "FunctionComplexityOverflow")]
    public class DirectoryServicesTestResultDialog : RalviRio.Controls.MSForm
    {
        /// <summary>
        /// Assigned only by ShowDialog, before SuffixCount, RepopulateList and GetSelectedUserInfo
        /// enumerate it; those methods need it to be non-null.
        /// </summary>
        private DirectorySyncResult[] _userList;

        public DirectoryServicesTestResultDialog()
        {
            InitializeComponent();

            // Applies localized texts to the controls registered in InitializeComponent, so it
            // must follow that call; it also sets the checkbox texts that SuffixCount later
            // appends counts to.
            this.localizer.Execute(this.GetType().Assembly);

            // In the UI self-test context the constructor stops here, so the grid gets no image
            // list.
            if (UiSelfTest.__UISelfTestContext)
            {
                return;
            }

            // The order fixes the image indices used by RepopulateList: 0 unmodified, 1 added, 2
            // modified, 3 deleted.
            this.grid.SmallImageList = ImageListFactory.CreateSmallImageList(
                Icons.User16,
                Icons.UserAdd16,
                Icons.UserEdit16,
                Icons.UserDelete16
                );
        }

        public static void ShowDialog(IWin32Window owner, DirectorySyncResult[] userList, bool dryRun)
        {
            using (var dialog = new DirectoryServicesTestResultDialog())
            {
                dialog._userList = userList;

                if (dryRun)
                {
                    dialog.messageBoxControl.Text = StringResources.DirServTestResSucceededDryRun;
                }
                else
                {
                    dialog.messageBoxControl.Text = StringResources.DirServTestResSucceeded;
                }

                // Each call appends to the current text, so each checkbox must be suffixed only
                // once; with 3 added users, "Show added" becomes "Show added (3)".
                dialog.SuffixCount(dialog.chkUnmodified, ChangeKind.None);
                dialog.SuffixCount(dialog.chkModified,   ChangeKind.Modified);
                dialog.SuffixCount(dialog.chkAdded,      ChangeKind.Added);
                dialog.SuffixCount(dialog.chkDeleted,    ChangeKind.Deleted);

                // The first fill uses the designer defaults, where modified, added and deleted are
                // checked and unmodified is not.
                dialog.RepopulateList();

                dialog.ShowDialog(owner);
            }
        }

        /// <summary>
        /// Counts users whose State equals the given kind exactly, in one pass over _userList.
        /// </summary>
        private void SuffixCount(CheckBox checkBox, ChangeKind directoryUserState)
        {
            int count = 0;
            foreach (var userInfo in this._userList)
            {
                if (userInfo.State == directoryUserState)
                {
                    ++count;
                }
            }

            checkBox.Text = checkBox.Text + " (" + count + ")";
        }

        private void CheckBox_Click(object sender, EventArgs e)
        {
            UpdateUI(true);
        }

        private void RepopulateList()
        {
            bool showUnmodified = this.chkUnmodified.Checked;
            bool showModified = this.chkModified.Checked;
            bool showAdded = this.chkAdded.Checked;
            bool showDeleted = this.chkDeleted.Checked;

            // Clears the old rows so a rebuild after a filter change does not duplicate them.
            this.grid.Rows.Clear();

            // Any state other than Added, Modified or Deleted falls through to the unmodified
            // branch and image 0.
            foreach (var userInfo in this._userList)
            {
                int imageIndex;
                if (userInfo.State == ChangeKind.Added)
                {
                    if (!showAdded)
                    {
                        continue;
                    }

                    imageIndex = 1;
                }
                else if (userInfo.State == ChangeKind.Modified)
                {
                    if (!showModified)
                    {
                        continue;
                    }

                    imageIndex = 2;
                }
                else if (userInfo.State == ChangeKind.Deleted)
                {
                    if (!showDeleted)
                    {
                        continue;
                    }

                    imageIndex = 3;
                }
                else
                {
                    if (!showUnmodified)
                    {
                        continue;
                    }

                    imageIndex = 0;
                }

                // The row key is UserName, which GetSelectedUserInfo maps back to a result; the
                // SMTP addresses are joined with commas into one cell.
                this.grid.Rows.Add(userInfo.UserName, imageIndex, -1, new[] { userInfo.UserName, userInfo.FullName, userInfo.DistinguishedName, TextNormalizer.SafeJoin(userInfo.SmtpAddresses, ',', true) });
            }

            // Called once after all rows are added.
            this.grid.Populate();
        }

        private void UpdateUI(bool refreshList)
        {
            if (refreshList)
            {
                RepopulateList();
            }

            // Recomputed on every refresh, so the button follows both the selection and the
            // current filter.
            this.btnTestAuthentication.Enabled = ItemHasBeenSelectedAndIsTestable();
        }

        private bool TestAuthentication(DirectorySyncResult info, string password)
        {
            bool passwordValid = false;
            string loginName;
            // Yields the first SMTP address, or false when the user has none.
            var tryGetSmtpAddress = new DirectoryIdentifierResolver.EmailResolver(
                delegate(out string email)
                {
                    email = null;
                    if (info.SmtpAddresses == null || info.SmtpAddresses.Length == 0)
                    {
                        return false;
                    }

                    email = info.SmtpAddresses[0];
                    return true;
                }
                );

            // The LDAP type from the global properties is passed with the user name, distinguished
            // name and e-mail callback; if no login name can be derived, the test fails without
            // contacting the server.
            var ldapType = ClientContext.Current.GlobalProperties["public.ldap.type"];
            if (!DirectoryIdentifierResolver.TryGetIdentifierFromType(ldapType, info.UserName, info.DistinguishedName, tryGetSmtpAddress, out loginName))
            {
                return false;
            }

            // The server check runs inside a thread-safe progress dialog, and its result leaves
            // the delegate through the captured passwordValid local.
            ProgressDialog.Show(
                this,
                ProgressFlags.Threadsafe,
                delegate(ProgressContext dialog)
                {
                   passwordValid = ClientContext.Current.Intf.DirectoryTestAuthentication(loginName, password);
                }
                );

            return passwordValid;
        }

        private void btnTestAuthentication_Click(object sender, EventArgs e)
        {
            // Same guard as the button's enabled state: a user must be selected and must not be
            // deleted.
            if (!ItemHasBeenSelectedAndIsTestable())
            {
                return;
            }

            var info = GetSelectedUserInfo();
            if (info == null)
            {
                return;
            }

            // The server decides, per user name, whether to test with a password, OpenID Connect
            // or neither.
            var initResponse = ClientContext.Current.Intf.DirectoryInitOpenIDAuthenticationTest(info.UserName);
            switch (initResponse.AuthenticationType)
            {
                case OpenIdAuthenticationType.Internal:
                    bool retryAuthentication = true;
                    // A cancelled prompt (null) ends the test, and a success shows a message and
                    // returns; after a failure, answering Yes prompts again and No leaves the
                    // loop.
                    do
                    {
                        string password = InputBox.Show(this, StringResources.DirServTestAuthMessage(info.UserName), true);
                        if (password == null)
                        {
                            return;
                        }

                        if (TestAuthentication(info, password))
                        {
                            MessageReporter.Information(this, StringResources.DirServTestAuthSuccess);
                            return;
                        }

                        retryAuthentication = MessageReporter.Show(this, StringResources.DirServTestAuthFailure, MessageBoxButtons.YesNo, MessageBoxIcon.Error) == DialogResult.Yes;
                    }
                    while (retryAuthentication);
                    break;

                case OpenIdAuthenticationType.OpenIDConnect:
                    try
                    {
                        // If the browser cannot be opened, the exception is reported and polling
                        // never starts.
                        BrowserLauncher.OpenInWebBrowser(initResponse.SigninUrl, true);
                    }
                    catch (Exception ex)
                    {
                        MessageReporter.Exception(this, ex);
                        break;
                    }
                    
                    AuthenticationSessionState sessionStateResponse = null;
                    try
                    {
                        ProgressDialog.Show(
                            this,
                            StringResources.OpenIDConnectTestProgressDialogMessage,
                            ProgressFlags.Threadsafe | ProgressFlags.FakeCancellable,
                            delegate(ProgressContext dialog)
                            {
                                // Polls the session state every 500 ms until it leaves
                                // OpenIDConnectInProgress or cancellation is requested;
                                // SafeToCancel marks the points where cancelling may take effect.
                                while (true)
                                {
                                    if (dialog.CancellationRequested)
                                    {
                                        break;
                                    }

                                    dialog.SafeToCancel();
                                    sessionStateResponse = ClientContext.Current.Intf.AuthenticationSessionGetState(initResponse.AuthenticationSessionID.Value);
                                    if (sessionStateResponse.State != OpenIdStatus.OpenIDConnectInProgress)
                                    {
                                        break;
                                    }

                                    dialog.SafeToCancel();
                                    System.Threading.Thread.Sleep(500);
                                }
                            }
                        );
                        // A state still in progress after cancelling falls to the default case and
                        // shows nothing.
                        switch (sessionStateResponse.State)
                        {
                            case OpenIdStatus.NotFound:
                                MessageReporter.Error(this, StringResources.OpenIDConnectSessionNotFound);
                                break;

                            case OpenIdStatus.OpenIDConnectFailed:
                                // The server's error detail, when present, follows the generic
                                // failure text after a blank line.
                                MessageReporter.Error(this, StringResources.OpenIDConnectFailed + (string.IsNullOrEmpty(sessionStateResponse.OpenIDError) ? "" : ("\n\n" + sessionStateResponse.OpenIDError)));
                                break;

                            case OpenIdStatus.OpenIDAuthenticated:
                                MessageReporter.Information(this, StringResources.OpenIDConnectSuccessful(sessionStateResponse.UserName));
                                break;

                            default:
                                break;
                        }
                    }
                    catch (ServerCancelledException)
                    {
                        // A server-side cancellation ends the test without a message.
                        break;
                    }
                    break;

                case OpenIdAuthenticationType.None:
                    // With no authentication type, an error is shown only if the server sent one.
                    if (!string.IsNullOrEmpty(initResponse.ErrorMessage))
                    {
                        MessageReporter.Error(this, initResponse.ErrorMessage);
                    }
                    break;

                default:
                    break;
            }
        }

        private void grid_SelectedKeyChanged(object sender, EventArgs e)
        {
            UpdateUI(false);
        }

        private DirectorySyncResult GetSelectedUserInfo()
        {
            // SelectedKey holds the UserName stored as the row key; with duplicate names,
            // FirstOrDefault returns the first match.
            string selectedUserName = (string)this.grid.SelectedKey;
            return this._userList.FirstOrDefault(u => u.UserName == selectedUserName);
        }

        private bool ItemHasBeenSelectedAndIsTestable()
        {
            var info = GetSelectedUserInfo();
            if (info == null)
            {
                return false;
            }

            // Deleted users cannot be tested.
            return info.State != ChangeKind.Deleted;
        }

        #region Vom Designer generiert

        protected override void Dispose(bool disposing)
        {
            // components owns the localizer created in InitializeComponent, so disposing it also
            // releases the localizer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.btnClose = new RalviRio.Controls.MSButton();
            this.grid = new RalviRio.Controls.SimpleDataGrid();
            this.chkUnmodified = new System.Windows.Forms.CheckBox();
            this.chkModified = new System.Windows.Forms.CheckBox();
            this.chkAdded = new System.Windows.Forms.CheckBox();
            this.messageBoxControl = new RalviRio.Controls.MessageBoxControl();
            this.localizer = new FormLocalizer(this.components);
            this.chkDeleted = new System.Windows.Forms.CheckBox();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.picModified = new System.Windows.Forms.PictureBox();
            this.picAdded = new System.Windows.Forms.PictureBox();
            this.picUnmodified = new System.Windows.Forms.PictureBox();
            this.btnTestAuthentication = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.grid)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.localizer)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picModified)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picAdded)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picUnmodified)).BeginInit();
            this.SuspendLayout();
            // 
            // btnClose
            // 
            this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnClose.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnClose.Location = new System.Drawing.Point(591, 446);
            this.btnClose.Name = "btnClose";
            this.localizer.SetPropertyName(this.btnClose, "Text");
            this.localizer.SetResourceName(this.btnClose, "Close");
            this.btnClose.Size = new System.Drawing.Size(80, 23);
            this.btnClose.TabIndex = 5;
            // 
            // grid
            // 
            this.grid.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.grid.ColumnTextAligns = null;
            this.grid.ColumnWidths = null;
            this.grid.Location = new System.Drawing.Point(13, 143);
            this.grid.Name = "grid";
            this.localizer.SetPropertyName(this.grid, "Headers");
            this.localizer.SetResourceName(this.grid, "Grid");
            this.grid.Size = new System.Drawing.Size(658, 293);
            this.grid.SmallImageList = null;
            this.grid.StateImageList = null;
            this.grid.TabIndex = 4;
            this.grid.SelectedKeyChanged += new System.EventHandler(this.grid_SelectedKeyChanged);
            // 
            // chkUnmodified
            // 
            this.chkUnmodified.AutoSize = true;
            this.chkUnmodified.Location = new System.Drawing.Point(39, 53);
            this.chkUnmodified.Name = "chkUnmodified";
            this.localizer.SetPropertyName(this.chkUnmodified, "Text");
            this.localizer.SetResourceName(this.chkUnmodified, "ShowUnmodified");
            this.chkUnmodified.Size = new System.Drawing.Size(121, 17);
            this.chkUnmodified.TabIndex = 0;
            this.chkUnmodified.UseVisualStyleBackColor = true;
            this.chkUnmodified.Click += new System.EventHandler(this.CheckBox_Click);
            // 
            // chkModified
            // 
            this.chkModified.AutoSize = true;
            this.chkModified.Checked = true;
            this.chkModified.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkModified.Location = new System.Drawing.Point(39, 74);
            this.chkModified.Name = "chkModified";
            this.localizer.SetPropertyName(this.chkModified, "Text");
            this.localizer.SetResourceName(this.chkModified, "ShowModified");
            this.chkModified.Size = new System.Drawing.Size(108, 17);
            this.chkModified.TabIndex = 1;
            this.chkModified.UseVisualStyleBackColor = true;
            this.chkModified.Click += new System.EventHandler(this.CheckBox_Click);
            // 
            // chkAdded
            // 
            this.chkAdded.AutoSize = true;
            this.chkAdded.Checked = true;
            this.chkAdded.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkAdded.Location = new System.Drawing.Point(39, 95);
            this.chkAdded.Name = "chkAdded";
            this.localizer.SetPropertyName(this.chkAdded, "Text");
            this.localizer.SetResourceName(this.chkAdded, "ShowAdded");
            this.chkAdded.Size = new System.Drawing.Size(99, 17);
            this.chkAdded.TabIndex = 2;
            this.chkAdded.UseVisualStyleBackColor = true;
            this.chkAdded.Click += new System.EventHandler(this.CheckBox_Click);
            // 
            // messageBoxControl
            // 
            this.messageBoxControl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.messageBoxControl.Location = new System.Drawing.Point(13, 13);
            this.messageBoxControl.Name = "messageBoxControl";
            this.localizer.SetPropertyName(this.messageBoxControl, "Text");
            this.localizer.SetResourceName(this.messageBoxControl, "Message");
            this.messageBoxControl.Size = new System.Drawing.Size(658, 30);
            this.messageBoxControl.TabIndex = 11;
            this.messageBoxControl.Text = "[]";
            // 
            // localizer
            // 
            this.localizer.ResourcePrefix = "DirServTestResDialog_";
            this.localizer.ResourceSource = "RalviRio.Client.AdminTools.UI";
            // 
            // chkDeleted
            // 
            this.chkDeleted.AutoSize = true;
            this.chkDeleted.Checked = true;
            this.chkDeleted.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkDeleted.Location = new System.Drawing.Point(39, 116);
            this.chkDeleted.Name = "chkDeleted";
            this.localizer.SetPropertyName(this.chkDeleted, "Text");
            this.localizer.SetResourceName(this.chkDeleted, "ShowDeleted");
            this.chkDeleted.Size = new System.Drawing.Size(105, 17);
            this.chkDeleted.TabIndex = 3;
            this.chkDeleted.UseVisualStyleBackColor = true;
            this.chkDeleted.Click += new System.EventHandler(this.CheckBox_Click);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = global::RalviRio.Resources.Icons.UserDelete16;
            this.pictureBox1.Location = new System.Drawing.Point(13, 116);
            this.pictureBox1.Name = "pictureBox1";
            this.localizer.SetPropertyName(this.pictureBox1, "Image");
            this.localizer.SetResourceName(this.pictureBox1, "UserDeleteIcon");
            this.pictureBox1.Size = new System.Drawing.Size(16, 16);
            this.pictureBox1.TabIndex = 13;
            this.pictureBox1.TabStop = false;
            // 
            // picModified
            // 
            this.picModified.Image = global::RalviRio.Resources.Icons.UserEdit16;
            this.picModified.Location = new System.Drawing.Point(13, 74);
            this.picModified.Name = "picModified";
            this.localizer.SetPropertyName(this.picModified, "Image");
            this.localizer.SetResourceName(this.picModified, "UserModifiedIcon");
            this.picModified.Size = new System.Drawing.Size(16, 16);
            this.picModified.TabIndex = 10;
            this.picModified.TabStop = false;
            // 
            // picAdded
            // 
            this.picAdded.Image = global::RalviRio.Resources.Icons.UserAdd16;
            this.picAdded.Location = new System.Drawing.Point(13, 95);
            this.picAdded.Name = "picAdded";
            this.localizer.SetPropertyName(this.picAdded, "Image");
            this.localizer.SetResourceName(this.picAdded, "UserAddedIcon");
            this.picAdded.Size = new System.Drawing.Size(16, 16);
            this.picAdded.TabIndex = 8;
            this.picAdded.TabStop = false;
            // 
            // picUnmodified
            // 
            this.picUnmodified.Image = global::RalviRio.Resources.Icons.User16;
            this.picUnmodified.Location = new System.Drawing.Point(13, 53);
            this.picUnmodified.Name = "picUnmodified";
            this.localizer.SetPropertyName(this.picUnmodified, "Image");
            this.localizer.SetResourceName(this.picUnmodified, "UserUnmodifiedIcon");
            this.picUnmodified.Size = new System.Drawing.Size(16, 16);
            this.picUnmodified.TabIndex = 6;
            this.picUnmodified.TabStop = false;
            // 
            // btnTestAuthentication
            // 
            this.btnTestAuthentication.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnTestAuthentication.Enabled = false;
            this.btnTestAuthentication.Location = new System.Drawing.Point(13, 446);
            this.btnTestAuthentication.Name = "btnTestAuthentication";
            this.localizer.SetPropertyName(this.btnTestAuthentication, "Text");
            this.localizer.SetResourceName(this.btnTestAuthentication, "TestAuthentication");
            this.btnTestAuthentication.Size = new System.Drawing.Size(164, 23);
            this.btnTestAuthentication.TabIndex = 14;
            this.btnTestAuthentication.UseVisualStyleBackColor = true;
            this.btnTestAuthentication.Click += new System.EventHandler(this.btnTestAuthentication_Click);
            // 
            // DirectoryServicesTestResultDialog
            // 
            this.AcceptButton = this.btnClose;
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.CancelButton = this.btnClose;
            this.ClientSize = new System.Drawing.Size(684, 482);
            this.Controls.Add(this.btnTestAuthentication);
            this.Controls.Add(this.chkDeleted);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.messageBoxControl);
            this.Controls.Add(this.picModified);
            this.Controls.Add(this.chkAdded);
            this.Controls.Add(this.picAdded);
            this.Controls.Add(this.chkModified);
            this.Controls.Add(this.picUnmodified);
            this.Controls.Add(this.chkUnmodified);
            this.Controls.Add(this.grid);
            this.Controls.Add(this.btnClose);
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.Name = "DirectoryServicesTestResultDialog";
            this.Padding = new System.Windows.Forms.Padding(10);
            this.localizer.SetPropertyName(this, "Text");
            this.localizer.SetResourceName(this, "DialogTitle");
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            ((System.ComponentModel.ISupportInitialize)(this.grid)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.localizer)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picModified)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picAdded)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picUnmodified)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        /// <summary>
        /// Container that owns non-control components such as the localizer; Dispose releases it.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private RalviRio.Controls.MSButton btnClose;
        private RalviRio.Controls.SimpleDataGrid grid;
        private System.Windows.Forms.CheckBox chkUnmodified;
        private System.Windows.Forms.PictureBox picUnmodified;
        private System.Windows.Forms.PictureBox picAdded;
        private System.Windows.Forms.CheckBox chkModified;
        private System.Windows.Forms.PictureBox picModified;
        private System.Windows.Forms.CheckBox chkAdded;
        private RalviRio.Controls.MessageBoxControl messageBoxControl;
        /// <summary>
        /// Its ResourcePrefix and ResourceSource are set in InitializeComponent, and the
        /// constructor applies it.
        /// </summary>
        private FormLocalizer localizer;
        private CheckBox chkDeleted;
        /// <summary>
        /// Shows the delete icon next to chkDeleted, matching image index 3 in the grid.
        /// </summary>
        private PictureBox pictureBox1;
        private Button btnTestAuthentication;
        #endregion
    }
}
