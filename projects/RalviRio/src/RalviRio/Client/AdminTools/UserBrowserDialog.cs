/*
 * Shows a modal grid of users (user name and full name) for picking one user, or for checking
 * several by name. Both static entry points fill one grid row per list entry, keyed by the entry's
 * index. That index key is how a selected or checked row maps back to userList. The dialog is
 * disposed when each call returns.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using RalviRio.Common.Types;
using RalviRio.Controls;

namespace RalviRio.Client.AdminTools
{
    public class UserBrowserDialog : MSForm
    {
        private IContainer components;
        private MSButton btnOK;
        private MSButton btnCancel;
        private FormLocalizer localizer;
        private MSButton btnHelp;
        private SimpleDataGrid grid;

        public UserBrowserDialog()
        {
            this.InitializeComponent();
            this.localizer.Execute(base.GetType().Assembly);

            this.grid.SmallImageList = ImageListFactory.CreateSmallImageList(
                new Bitmap[]
                {
                    Resources.Icons.User16
                }
            );
        }

        /// <summary>
        /// Returns the user whose row is selected when the dialog closes with OK. Returns null on
        /// cancel, or when the selected key is not an int.
        /// </summary>
        public static UserInfo ShowDialog(IWin32Window owner, UserInfoList userList)
        {
            if (userList == null)
            {
                throw new ArgumentNullException("userList");
            }

            using (UserBrowserDialog dialog = new UserBrowserDialog())
            {
                dialog.grid.Rows.Clear();

                for (int i = 0; i < userList.Count; i++)
                {
                    UserInfo info = userList[i];
                    // The row key i is the index into userList that the selection is later
                    // resolved with.
                    dialog.grid.Rows.Add(i, 0, -1, new string[] { info.UserName, info.FullName });
                }

                dialog.grid.Populate();
                dialog.UpdateUI();

                if (dialog.ShowDialog(owner) == DialogResult.OK)
                {
                    object key = dialog.grid.SelectedKey;

                    if (key is int)
                    {
                        return userList[(int)key];
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// userNames must not be null, since it is enumerated to pre-check rows. Names not found in
        /// the list are skipped, and FindIndex matches only the first user with a given name. On
        /// OK, userNames is replaced by the checked users' names in the order GetCheckedKeys
        /// returns them, possibly an empty array, and the method returns true. On cancel it stays
        /// unchanged and the method returns false.
        /// </summary>
        public static bool ShowDialogMultiSelect(IWin32Window owner, UserInfoList userList, ref string[] userNames)
        {
            if (userList == null)
            {
                throw new ArgumentNullException("userList");
            }

            using (UserBrowserDialog dialog = new UserBrowserDialog())
            {
                dialog.grid.Rows.Clear();

                for (int i = 0; i < userList.Count; i++)
                {
                    UserInfo info = userList[i];
                    dialog.grid.Rows.Add(i, 0, -1, new string[] { info.UserName, info.FullName });
                }

                dialog.grid.Populate();
                // Turning on checkboxes before UpdateUI makes OK permanently enabled for this
                // dialog.
                dialog.grid.ShowCheckBoxes = true;

                List<int> checkedItems = new List<int>();
                foreach (var userName in userNames)
                {
                    int idx = userList.FindIndex(m => m.UserName == userName);
                    if (idx != -1)
                    {
                        checkedItems.Add(idx);
                    }
                }

                dialog.grid.SetCheckedKeys(checkedItems);
                dialog.UpdateUI();

                if (dialog.ShowDialog(owner) == DialogResult.OK)
                {
                    checkedItems = dialog.grid.GetCheckedKeys<int>();
                    userNames = new string[checkedItems.Count];
                    for (int i = 0; i < checkedItems.Count; i++)
                    {
                        userNames[i] = userList[checkedItems[i]].UserName;
                    }

                    return true;
                }

                return false;
            }
        }

        private void btnHelp_Click(object sender, EventArgs e)
        {
            HelpRequester.ProcessHelpRequest(this);
        }

        private void grid_SelectedKeyChanged(object sender, EventArgs e)
        {
            this.UpdateUI();
        }

        /// <summary>
        /// In single-select mode, OK needs a selected row; in checkbox mode it is always enabled,
        /// so an empty selection can be confirmed.
        /// </summary>
        private void UpdateUI()
        {
            btnOK.Enabled = grid.ShowCheckBoxes || (grid.SelectedKey != null);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// OK and Cancel return their dialog results directly and double as the Accept and Cancel
        /// buttons. SelectedKeyChanged keeps OK's enabled state current. The two column widths
        /// match the user name and full name cells added per row.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            this.btnOK = new MSButton();
            this.btnCancel = new MSButton();
            this.localizer = new FormLocalizer(this.components);
            this.btnHelp = new MSButton();
            this.grid = new SimpleDataGrid();
            ((ISupportInitialize)this.localizer).BeginInit();
            ((ISupportInitialize)this.grid).BeginInit();
            base.SuspendLayout();

            this.btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnOK.DialogResult = DialogResult.OK;
            this.btnOK.Location = new Point(174, 236);
            this.btnOK.Name = "btnOK";
            this.localizer.SetPropertyName(this.btnOK, "");
            this.localizer.SetResourceName(this.btnOK, "OK");
            this.btnOK.Size = new Size(75, 23);
            this.btnOK.TabIndex = 1;

            this.btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(255, 236);
            this.btnCancel.Name = "btnCancel";
            this.localizer.SetPropertyName(this.btnCancel, "");
            this.localizer.SetResourceName(this.btnCancel, "Cancel");
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.TabIndex = 2;
            this.localizer.ResourcePrefix = "UserBrowserDialog_";
            this.localizer.ResourceSource = "RalviRio.Client.AdminTools.UI";

            this.btnHelp.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnHelp.Location = new Point(336, 236);
            this.btnHelp.Name = "btnHelp";
            this.localizer.SetPropertyName(this.btnHelp, "");
            this.localizer.SetResourceName(this.btnHelp, "Help");
            this.btnHelp.Size = new Size(75, 23);
            this.btnHelp.TabIndex = 3;
            this.btnHelp.Click += new EventHandler(this.btnHelp_Click);

            this.grid.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.grid.ColumnTextAligns = null;
            this.grid.ColumnWidths = "140;220";
            this.grid.Location = new Point(13, 13);
            this.grid.Name = "grid";
            this.localizer.SetPropertyName(this.grid, "");
            this.localizer.SetResourceName(this.grid, "Grid");
            this.grid.Size = new Size(398, 213);
            this.grid.SmallImageList = null;
            this.grid.StateImageList = null;
            this.grid.TabIndex = 0;
            this.grid.SelectedKeyChanged += new EventHandler(this.grid_SelectedKeyChanged);

            base.AcceptButton = this.btnOK;
            base.AutoScaleDimensions = new SizeF(96f, 96f);
            base.AutoScaleMode = AutoScaleMode.Dpi;
            this.BackColor = SystemColors.Control;
            base.CancelButton = this.btnCancel;
            base.ClientSize = new Size(424, 272);
            base.Controls.Add(this.grid);
            base.Controls.Add(this.btnHelp);
            base.Controls.Add(this.btnCancel);
            base.Controls.Add(this.btnOK);
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "UserBrowserDialog";
            base.Padding = new Padding(10);
            this.localizer.SetPropertyName(this, "");
            this.localizer.SetResourceName(this, "Title");
            base.ShowIcon = false;
            base.ShowInTaskbar = false;
            base.StartPosition = FormStartPosition.CenterParent;
            ((ISupportInitialize)this.localizer).EndInit();
            ((ISupportInitialize)this.grid).EndInit();
            base.ResumeLayout(false);
        }
    }
}
