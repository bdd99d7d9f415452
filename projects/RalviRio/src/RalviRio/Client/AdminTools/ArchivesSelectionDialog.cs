/*
 * Lets a user pick which archives a retention policy covers: all of them, only the checked ones,
 * or all except the checked ones. The static ShowDialog checks the three caller lists for null,
 * builds the dialog and returns true only when it closes with OK. The private constructor picks a
 * radio button from whichever list is non-empty, fills the grid, sets the enabled state and, when
 * read-only, strips the editing controls. On OK in edit mode the caller's include and exclude
 * lists are cleared and refilled in place, so the caller reads the result from the same list
 * objects it passed in.
 */
using RalviRio.Common.Types;
using RalviRio.Controls;
using RalviRio.Resources;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace RalviRio.Client.AdminTools
{
    [HelpTopic("comp_retention")]
    public class ArchivesSelectionDialog : MSForm
    {
        /// <summary>
        /// These are the caller's own lists. btnOK_Click rewrites them, and at most one of them is
        /// left non-empty.
        /// </summary>
        private readonly List<string> includedArchives;
        private readonly List<string> excludedArchives;
        /// <summary>
        /// These names are shown in the grid even when the backend folder query does not return
        /// them.
        /// </summary>
        private readonly List<string> archivesMaybeNotInBackend;
        private readonly bool readOnly;
        private IContainer components;
        private SimpleDataGrid grid;
        private MSRadioButton rdbAll;
        private MSRadioButton rdbExclude;
        private MSRadioButton rdbInclude;
        private FormLocalizer localizer;
        private MSLabel lblHelpText;
        private MSButton btnOK;
        private MSButton btnCancel;

        public ArchivesSelectionDialog()
        {
            // The parameterless constructor is only usable by the designer or a UI self-test. Real
            // callers must go through ShowDialog.
            if (DesignMode || UiSelfTest.__UISelfTestContext)
            {
                InitializeComponent();
                Text = StringResources.RetentionPolicyArchiveSelectionHeader;
                
                localizer.Execute(GetType().Assembly);
            }
            else
            {
                throw new InvalidOperationException();
            }
        }
        
        private ArchivesSelectionDialog(List<string> includedArchives, List<string> excludedArchives, List<string> archivesMaybeNotInBackend, bool readOnly)
        {
            InitializeComponent();
            Text = StringResources.RetentionPolicyArchiveSelectionHeader;
            
            localizer.Execute(GetType().Assembly);
            grid.SmallImageList = ImageListFactory.CreateSmallImageList(new Bitmap[] { RalviRio.Resources.Icons.FolderClosed16 });
            this.readOnly = readOnly;

            this.includedArchives = includedArchives;
            this.excludedArchives = excludedArchives;
            this.archivesMaybeNotInBackend = archivesMaybeNotInBackend;

            // The radio buttons must be set before PopulateGrid and UpdateUI, which read them. If
            // both lists are non-empty, include wins. For example, an empty include list and
            // exclude list {"A"} selects rdbExclude.
            if (this.includedArchives.Any())
            {
                rdbInclude.Checked = true;
            }
            else if (this.excludedArchives.Any())
            {
                rdbExclude.Checked = true;
            }
            else
            {
                rdbAll.Checked = true;
            }
            PopulateGrid();

            UpdateUI();

            if (this.readOnly)
            {
                MakeReadOnly();
            }
        }

        public static bool ShowDialog(IWin32Window owner, List<string> includedArchives, List<string> excludedArchives, List<string> archivesMaybeNotInBackend, bool readOnly)
        {
            // Any null list is rejected here, before a dialog is created.
            if (includedArchives == null) throw new NullReferenceException(nameof(includedArchives));
            if (excludedArchives == null) throw new NullReferenceException(nameof(excludedArchives));
            if (archivesMaybeNotInBackend == null) throw new NullReferenceException(nameof(archivesMaybeNotInBackend));

            using (var dialog = new ArchivesSelectionDialog(includedArchives, excludedArchives, archivesMaybeNotInBackend, readOnly))
            {
                // The dialog is disposed on return. Closing by any means other than OK yields
                // false.
                return dialog.ShowDialog(owner) == DialogResult.OK;
            }
        }

        /// <summary>
        /// Read-only mode disables the radios and checkboxes and leaves OK as the only button.
        /// </summary>
        private void MakeReadOnly()
        {
            Text = StringResources.RetentionPolicyArchiveSelectionHeaderReadOnly;

            new List<Control> { rdbAll, rdbInclude, rdbExclude }.ForEach(c => c.Enabled = false);
            grid.ShowCheckBoxes = false;
            // Moves OK so that its right edge sits where Cancel's right edge was.
            btnOK.Left = btnCancel.Right - btnOK.Width;
            btnCancel.Visible = false;
            btnCancel.Enabled = false;

            // This doesn't matter for the functionality, but only for the appearance.
            // Hence, it has to be at the very end so that other settings don't mess it up.
            int helpHeight = lblHelpText.Height;
            lblHelpText.Visible = false;
            // If the help label is 34 px tall, the radios and grid move up 34 px, the grid grows
            // by 34 px and the form shrinks by 34 px.
            new List<Control> { rdbAll, rdbExclude, rdbInclude, grid }.ForEach(c => c.Top -= helpHeight);
            grid.Height += helpHeight;
            Height -= helpHeight;
        }

        /// <summary>
        /// Greys every sub-item of a row so the read-only list looks inactive.
        /// </summary>
        private void ReadOnlyUpdateListViewItemsCallback(SimpleDataGrid.SimpleDataGridRow row, ListViewItem item)
        {
            for (int i = 0; i < item.SubItems.Count; i++)
            {
                item.SubItems[i].ForeColor = SystemColors.GrayText;
            }
        }

        private void PopulateGrid()
        {
            grid.Rows.Clear();

            if (!readOnly)
            {
                var children = ClientContext.Current.Intf.FolderGetChildFolders(null, 1, false);

                // Blank names are dropped and the extra names are appended. Duplicates are removed
                // before sorting, so backend {"B","A"} plus extra {"A","C"} gives A, B, C.
                foreach (var item in children.ChildFolders.Where(folderTreeNode => !string.IsNullOrWhiteSpace(folderTreeNode.Name)).Select(folderTreeNode => folderTreeNode.Name)
                                                           .Concat(archivesMaybeNotInBackend)
                                                           .Distinct()
                                                           .OrderBy(archive => archive))
                {
                    // Checked state is later set and read by archive name, so the name is what
                    // identifies a row.
                    grid.Rows.Add(item, 0, -1, item);
                }

                grid.Populate();

                // Restores the saved checks from the same list that chose the radio button.
                if (includedArchives.Any())
                {
                    grid.SetCheckedKeys(includedArchives);
                }
                else if (excludedArchives.Any())
                {
                    grid.SetCheckedKeys(excludedArchives);
                }
            }
            else
            {
                // Read-only mode lists only the stored selection. If both lists are empty the grid
                // stays empty, which matches the "all" choice.
                if (includedArchives.Any())
                {
                    foreach (var archive in includedArchives)
                    {
                        grid.Rows.Add(archive, 0, -1, archive);
                    }
                }
                else if (excludedArchives.Any())
                {
                    foreach (var archive in excludedArchives)
                    {
                        grid.Rows.Add(archive, 0, -1, archive);
                    }
                }

                // Populate is given a callback that greys the items once they exist.
                grid.Populate(() => grid.UpdateListViewItems(ReadOnlyUpdateListViewItemsCallback));
            }


        }

        private void RadioButton_Click(object sender, EventArgs e)
        {
            UpdateUI();
        }

        private void grid_CheckedKeysChanged(object sender, EventArgs e)
        {
            UpdateUI();
        }

        private void UpdateUI()
        {
            grid.Enabled = !rdbAll.Checked;
            // OK stays disabled while include or exclude is chosen with nothing checked. Read-only
            // mode always allows OK.
            btnOK.Enabled = rdbAll.Checked || grid.GetCheckedKeys<string>().Any() || readOnly;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            if (!readOnly)
            {
                // Both lists are cleared first, so the previous selection is fully replaced. With
                // "all" chosen, both end up empty, which the constructor reads back as "all" the
                // next time.
                includedArchives.Clear();
                excludedArchives.Clear();
                if (rdbInclude.Checked)
                {
                    includedArchives.AddRange(grid.GetCheckedKeys<string>());
                }
                else if (rdbExclude.Checked)
                {
                    excludedArchives.AddRange(grid.GetCheckedKeys<string>());
                }
            }
            
            // In read-only mode the caller's lists are returned untouched.
            DialogResult = DialogResult.OK;
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
        }

        protected override void Dispose(bool disposing)
        {
            // components owns the localizer, so disposing it releases the localizer as well.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// This is designer layout. The Text set here is overwritten by the constructor right after
        /// this call.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            grid = new SimpleDataGrid();
            rdbAll = new MSRadioButton();
            rdbExclude = new MSRadioButton();
            rdbInclude = new MSRadioButton();
            localizer = new FormLocalizer(components);
            lblHelpText = new MSLabel();
            btnOK = new MSButton();
            btnCancel = new MSButton();
            ((ISupportInitialize)grid).BeginInit();
            ((ISupportInitialize)localizer).BeginInit();
            SuspendLayout();
            //
            // grid
            //
            grid.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            grid.ColumnTextAligns = null;
            grid.ColumnWidths = "410";
            grid.Location = new Point(12, 115);
            grid.Name = "grid";
            localizer.SetPropertyName(grid, "");
            localizer.SetResourceName(grid, "Grid");
            grid.ShowCheckBoxes = true;
            grid.Size = new Size(440, 386);
            grid.SmallImageList = null;
            grid.StateImageList = null;
            grid.TabIndex = 3;
            grid.CheckedKeysChanged += new EventHandler(grid_CheckedKeysChanged);
            //
            // rdbAll
            //
            rdbAll.AutoSize = true;
            rdbAll.Checked = true;
            rdbAll.Location = new Point(12, 46);
            rdbAll.Name = "rdbAll";
            localizer.SetPropertyName(rdbAll, "");
            localizer.SetResourceName(rdbAll, "All");
            rdbAll.Size = new Size(52, 17);
            rdbAll.TabIndex = 0;
            rdbAll.TabStop = true;
            rdbAll.UseVisualStyleBackColor = true;
            rdbAll.Click += new EventHandler(RadioButton_Click);
            //
            // rdbExclude
            //
            rdbExclude.AutoSize = true;
            rdbExclude.Location = new Point(12, 92);
            rdbExclude.Name = "rdbExclude";
            localizer.SetPropertyName(rdbExclude, "");
            localizer.SetResourceName(rdbExclude, "Exclude");
            rdbExclude.Size = new Size(78, 17);
            rdbExclude.TabIndex = 2;
            rdbExclude.TabStop = true;
            rdbExclude.UseVisualStyleBackColor = true;
            rdbExclude.Click += new EventHandler(RadioButton_Click);
            //
            // rdbInclude
            //
            rdbInclude.AutoSize = true;
            rdbInclude.Location = new Point(12, 69);
            rdbInclude.Name = "rdbInclude";
            localizer.SetPropertyName(rdbInclude, "");
            localizer.SetResourceName(rdbInclude, "Include");
            rdbInclude.Size = new Size(76, 17);
            rdbInclude.TabIndex = 1;
            rdbInclude.TabStop = true;
            rdbInclude.UseVisualStyleBackColor = true;
            rdbInclude.Click += new EventHandler(RadioButton_Click);
            //
            // localizer
            //
            localizer.ResourcePrefix = "ArchivesSelectionDialog_";
            localizer.ResourceSource = "RalviRio.Client.RetentionPolicies.UI";

            //
            // lblHelpText
            //
            lblHelpText.Location = new Point(9, 9);
            lblHelpText.Name = "lblHelpText";
            localizer.SetPropertyName(lblHelpText, "");
            localizer.SetResourceName(lblHelpText, "HelpText");
            lblHelpText.Size = new Size(443, 34);
            lblHelpText.TabIndex = 8;
            //
            // btnOK
            //
            btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnOK.Location = new Point(280, 515);
            btnOK.Name = "btnOK";
            localizer.SetPropertyName(btnOK, "");
            localizer.SetResourceName(btnOK, "OK");
            btnOK.Size = new Size(83, 23);
            btnOK.TabIndex = 4;
            btnOK.Click += new EventHandler(btnOK_Click);
            //
            // btnCancel
            //
            btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnCancel.Location = new Point(369, 515);
            btnCancel.Name = "btnCancel";
            localizer.SetPropertyName(btnCancel, "");
            localizer.SetResourceName(btnCancel, "Cancel");
            btnCancel.Size = new Size(83, 23);
            btnCancel.TabIndex = 5;
            btnCancel.Click += new EventHandler(btnCancel_Click);
            //
            // ArchivesSelectionDialog
            //
            AutoScaleDimensions = new SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            ClientSize = new Size(464, 550);
            Controls.Add(btnCancel);
            Controls.Add(btnOK);
            Controls.Add(lblHelpText);
            Controls.Add(rdbInclude);
            Controls.Add(rdbExclude);
            Controls.Add(rdbAll);
            Controls.Add(grid);
            Name = "ArchivesSelectionDialog";
            localizer.SetPropertyName(this, "");
            localizer.SetResourceName(this, "");
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "[SetByCode]";
            ((ISupportInitialize)grid).EndInit();
            ((ISupportInitialize)localizer).EndInit();
            ResumeLayout(false);
            PerformLayout();

        }
    }
}
