/*
 * Edits a shared, multi-recipient mailbox import profile: the source path (a folder or a PST
 * file), inbox and sent relative target folders, an optional catch-all target folder and a
 * directory synchronization flag. ReadFromProfile copies a MultipleMailboxProfile into the
 * controls and then calls UpdateUI, so the catch-all editor's enabled state follows the radio
 * buttons. WriteToProfile copies the controls back and only then validates the required fields.
 * Both catch-all radio buttons share one click handler, which fills in a default folder when
 * catch-all is switched on over an empty field.
 */
using System;

using RalviRio.Controls;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing.Design;
using RalviRio.Resources;
using System.IO;

namespace RalviRio.Client.Profiles
{
    /// <summary>
    /// Profiles passed in must be MultipleMailboxProfile instances, since ReadFromProfile and
    /// WriteToProfile cast to that type and any other type throws InvalidCastException.
    /// </summary>
    public class FileSystemMultidropImportProfileEditor : ProfileEditorBase, IFinalCheck
    {
        private System.ComponentModel.IContainer components;
        private MSTextBox edtPath;
        private MSLabel lblPath;
        private ResourceLocalizer localizer;
        private GroupLabel groupLabel1;
        private MSLabel label1;
        private MSTextBox edtInboxRelativeTargetFolder;
        private MSLabel label2;
        private MSLabel label3;
        private MSLabel label4;
        private MSTextBox edtSentRelativeTargetFolder;
        private GroupLabel groupLabel2;
        private MSRadioButton rdbCatchallEnabled;
        private MSRadioButton rdbCatchallDisabled;
        private MSTextBoxEx edtCatchallTargetFolder;
        private MSButton btnCatchallTargetFolderBrowse;
        private MSButton btnDirectorySyncConfigure;
        private MSCheckBox chkDirectorySync;
        private GroupLabel lblDirectoryServices;
        private MSButton btnPathBrowseDirectory;
        private MSButton btnPathBrowseFile;

        public FileSystemMultidropImportProfileEditor()
        {
            this.InitializeComponent();

            // Must run after InitializeComponent, which creates the localizer and registers each
            // control's resource name with it; before that the field is null.
            this.localizer.Execute(this.GetType().Assembly);
        }

        public override void ReadFromProfile(Profile2 profile)
        {
            base.ReadFromProfile(profile);

            MultipleMailboxProfile ilocalprofile = (MultipleMailboxProfile)profile;
            edtPath.Text = ilocalprofile.Path;
            edtInboxRelativeTargetFolder.Text = ilocalprofile.InboxRelativeTargetFolder;
            edtSentRelativeTargetFolder.Text = ilocalprofile.SentRelativeTargetFolder;

            edtCatchallTargetFolder.Text = ilocalprofile.CatchallTargetFolder;
            // A null catch-all folder means catch-all is off, and the two buttons are set as exact
            // opposites; for example, a stored folder yields Enabled checked and the folder text
            // filled in.
            rdbCatchallEnabled.Checked = ilocalprofile.CatchallTargetFolder != null;
            rdbCatchallDisabled.Checked = ilocalprofile.CatchallTargetFolder == null;

            chkDirectorySync.Checked = ilocalprofile.PerformDirectorySync;

            // Setting Checked in code does not raise the Click handlers that normally call
            // UpdateUI, so without this call the catch-all box and browse button would keep their
            // previous enabled state.
            this.UpdateUI();
        }

        public override void WriteToProfile(Profile2 profile)
        {
            base.WriteToProfile(profile);

            MultipleMailboxProfile ilocalprofile = (MultipleMailboxProfile)profile;
            ilocalprofile.Path = this.NormStr(edtPath.Text);
            ilocalprofile.InboxRelativeTargetFolder = this.NormStr(edtInboxRelativeTargetFolder.Text);
            ilocalprofile.SentRelativeTargetFolder = this.NormStr(edtSentRelativeTargetFolder.Text);

            // With catch-all disabled the folder is stored as null even if text remains in the
            // box, which is the same null that ReadFromProfile reads back as disabled.
            ilocalprofile.CatchallTargetFolder = this.rdbCatchallEnabled.Checked ? this.NormStr(edtCatchallTargetFolder.Text) : null;

            ilocalprofile.PerformDirectorySync = chkDirectorySync.Checked;

            // Runs after every value has been written, so the profile already holds the edited
            // values; each call pairs a condition with the control it concerns.
            this.Validate(ilocalprofile.Path != null, this.edtPath);
            this.Validate(ilocalprofile.InboxRelativeTargetFolder != null, this.edtInboxRelativeTargetFolder);
            this.Validate(ilocalprofile.SentRelativeTargetFolder != null, this.edtSentRelativeTargetFolder);

            // The catch-all folder is required only while catch-all is enabled: with Disabled
            // checked the condition is true whatever the folder holds.
            this.Validate(ilocalprofile.CatchallTargetFolder != null || this.rdbCatchallDisabled.Checked, this.edtCatchallTargetFolder);
        }

        private void UpdateUI()
        {
            this.edtCatchallTargetFolder.Enabled = this.rdbCatchallEnabled.Checked;
            this.btnCatchallTargetFolderBrowse.Enabled = this.rdbCatchallEnabled.Checked;
        }

        private void rdbCatchall_Click(object sender, EventArgs e)
        {
            // Fires for both radio buttons, but fills in a default only when Enabled is now
            // checked and the box has no normalized text, so an existing folder is kept when
            // toggling back and forth.
            if (rdbCatchallEnabled.Checked && edtCatchallTargetFolder.TextNormalized == null)
            {
                edtCatchallTargetFolder.Text = ArchiveNames.CatchAllArchiveName + "/" + StringResources.DefaultCatchallRelativeTargetFolder;
            }

            this.UpdateUI();
        }

        private void btnCatchallTargetFolderBrowse_Click(object sender, EventArgs e)
        {
            ConfigureCatchAllTargetFolder(this, edtCatchallTargetFolder, MultidropMailboxProfile.DefaultCatchallRelativeTargetFolder);
        }

        public override string OverrideHelpText
        {
            get
            {
                return StringResources.MaildropHelpText;
            }
        }

        public bool DoFinalCheck()
        {
            // The IFinalCheck caller receives the outcome of the path check on edtPath unchanged.
            return this.ShowInvalidPathInputReaction(this.edtPath);
        }

        private void btnDirectorySyncConfigure_Click(object sender, EventArgs e)
        {
            // The dialog title reuses the button caption with trailing dots removed; for example,
            // "Configure..." becomes "Configure".
            PageHostDialog.ShowDialog(this, this.PageHost, typeof(RalviRio.Client.AdminTools.PageDirectoryServices), btnDirectorySyncConfigure.Text.TrimEnd('.'));
        }

        private void btnPathBrowseDirectory_Click(object sender, EventArgs e)
        {
            using (FolderBrowserDialog fd = new FolderBrowserDialog())
            {
                if (fd.ShowDialog() == DialogResult.OK)
                {
                    // Both browse buttons write into the same edtPath, so the profile path may
                    // name a folder or a PST file; cancelling leaves the text unchanged.
                    edtPath.Text = fd.SelectedPath;
                }
            }
        }

        private void btnPathBrowseFile_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog fd = new OpenFileDialog())
            {
                fd.Title = "Outlook PST";
                fd.Filter = "Outlook PST Files (*.pst)|*.pst";

                if (fd.ShowDialog(this) == DialogResult.OK)
                {
                    edtPath.Text = fd.FileName;
                }
            }
        }

        private void edtPath_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Only typed keys pass through this screening; text set by the browse dialogs or
            // pasted in does not raise KeyPress.
            CheckValidInputChar(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// The catch-all folder box starts read-only with Enabled checked, so its value normally
        /// comes from the browse button or from the default filled in on click.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.edtPath = new RalviRio.Controls.MSTextBox();
            this.lblPath = new RalviRio.Controls.MSLabel();
            this.localizer = new ResourceLocalizer(this.components);
            this.groupLabel1 = new RalviRio.Controls.GroupLabel();
            this.label1 = new RalviRio.Controls.MSLabel();
            this.edtInboxRelativeTargetFolder = new RalviRio.Controls.MSTextBox();
            this.label2 = new RalviRio.Controls.MSLabel();
            this.label3 = new RalviRio.Controls.MSLabel();
            this.label4 = new RalviRio.Controls.MSLabel();
            this.edtSentRelativeTargetFolder = new RalviRio.Controls.MSTextBox();
            this.groupLabel2 = new RalviRio.Controls.GroupLabel();
            this.rdbCatchallEnabled = new RalviRio.Controls.MSRadioButton();
            this.rdbCatchallDisabled = new RalviRio.Controls.MSRadioButton();
            this.edtCatchallTargetFolder = new RalviRio.Controls.MSTextBoxEx();
            this.btnCatchallTargetFolderBrowse = new RalviRio.Controls.MSButton();
            this.btnDirectorySyncConfigure = new RalviRio.Controls.MSButton();
            this.chkDirectorySync = new RalviRio.Controls.MSCheckBox();
            this.lblDirectoryServices = new RalviRio.Controls.GroupLabel();
            this.btnPathBrowseDirectory = new RalviRio.Controls.MSButton();
            this.btnPathBrowseFile = new RalviRio.Controls.MSButton();
            LocalizedComponent localizedComponent1 = new LocalizedComponent(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.localizer)).BeginInit();
            this.SuspendLayout();
            // 
            // localizedComponent1
            // 
            this.localizer.SetPropertyName(localizedComponent1, "");
            this.localizer.SetResourceName(localizedComponent1, "");
            // 
            // edtPath
            // 
            this.localizer.SetPropertyName(this.edtPath, "");
            this.localizer.SetResourceName(this.edtPath, "");
            this.edtPath.Location = new System.Drawing.Point(146, 3);
            this.edtPath.Name = "edtPath";
            this.edtPath.Size = new System.Drawing.Size(231, 21);
            this.edtPath.TabIndex = 0;
            this.edtPath.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.edtPath_KeyPress);
            // 
            // lblPath
            // 
            this.localizer.SetPropertyName(this.lblPath, "");
            this.localizer.SetResourceName(this.lblPath, "Path");
            this.lblPath.AutoSize = true;
            this.lblPath.Location = new System.Drawing.Point(0, 6);
            this.lblPath.Name = "lblPath";
            this.lblPath.Size = new System.Drawing.Size(45, 13);
            this.lblPath.TabIndex = 31;
            // 
            // localizer
            // 
            this.localizer.ResourcePrefix = "FileSystemMultidropImportProfileEditor_";
            this.localizer.ResourceSource = "RalviRio.Client.Profiles.UI";
            // 
            // groupLabel1
            // 
            this.localizer.SetPropertyName(this.groupLabel1, "");
            this.localizer.SetResourceName(this.groupLabel1, "TargetFolders");
            this.groupLabel1.Location = new System.Drawing.Point(0, 64);
            this.groupLabel1.Name = "groupLabel1";
            this.groupLabel1.Size = new System.Drawing.Size(377, 23);
            this.groupLabel1.TabIndex = 48;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.localizer.SetPropertyName(this.label1, "");
            this.localizer.SetResourceName(this.label1, "InboxRelativeTargetFolder1");
            this.label1.Location = new System.Drawing.Point(0, 96);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(158, 13);
            this.label1.TabIndex = 50;
            // 
            // edtInboxRelativeTargetFolder
            // 
            this.localizer.SetPropertyName(this.edtInboxRelativeTargetFolder, "");
            this.localizer.SetResourceName(this.edtInboxRelativeTargetFolder, "");
            this.edtInboxRelativeTargetFolder.Location = new System.Drawing.Point(146, 93);
            this.edtInboxRelativeTargetFolder.Name = "edtInboxRelativeTargetFolder";
            this.edtInboxRelativeTargetFolder.Size = new System.Drawing.Size(231, 21);
            this.edtInboxRelativeTargetFolder.TabIndex = 3;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.localizer.SetPropertyName(this.label2, "");
            this.localizer.SetResourceName(this.label2, "InboxRelativeTargetFolder2");
            this.label2.Location = new System.Drawing.Point(82, 96);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(158, 13);
            this.label2.TabIndex = 51;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.localizer.SetPropertyName(this.label3, "");
            this.localizer.SetResourceName(this.label3, "SentRelativeTargetFolder2");
            this.label3.Location = new System.Drawing.Point(82, 123);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(152, 13);
            this.label3.TabIndex = 54;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.localizer.SetPropertyName(this.label4, "");
            this.localizer.SetResourceName(this.label4, "SentRelativeTargetFolder1");
            this.label4.Location = new System.Drawing.Point(0, 123);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(152, 13);
            this.label4.TabIndex = 53;
            // 
            // edtSentRelativeTargetFolder
            // 
            this.localizer.SetPropertyName(this.edtSentRelativeTargetFolder, "");
            this.localizer.SetResourceName(this.edtSentRelativeTargetFolder, "");
            this.edtSentRelativeTargetFolder.Location = new System.Drawing.Point(146, 120);
            this.edtSentRelativeTargetFolder.Name = "edtSentRelativeTargetFolder";
            this.edtSentRelativeTargetFolder.Size = new System.Drawing.Size(231, 21);
            this.edtSentRelativeTargetFolder.TabIndex = 4;
            // 
            // groupLabel2
            // 
            this.localizer.SetPropertyName(this.groupLabel2, "");
            this.localizer.SetResourceName(this.groupLabel2, "cm:Catchall");
            this.groupLabel2.Location = new System.Drawing.Point(0, 155);
            this.groupLabel2.Name = "groupLabel2";
            this.groupLabel2.Size = new System.Drawing.Size(377, 23);
            this.groupLabel2.TabIndex = 55;
            // 
            // rdbCatchallEnabled
            // 
            this.rdbCatchallEnabled.AutoSize = true;
            this.rdbCatchallEnabled.Checked = true;
            this.localizer.SetPropertyName(this.rdbCatchallEnabled, "");
            this.localizer.SetResourceName(this.rdbCatchallEnabled, "cm:CatchallEnabled");
            this.rdbCatchallEnabled.Location = new System.Drawing.Point(3, 184);
            this.rdbCatchallEnabled.Name = "rdbCatchallEnabled";
            this.rdbCatchallEnabled.Size = new System.Drawing.Size(134, 17);
            this.rdbCatchallEnabled.TabIndex = 5;
            this.rdbCatchallEnabled.TabStop = true;
            this.rdbCatchallEnabled.UseVisualStyleBackColor = true;
            this.rdbCatchallEnabled.Click += new System.EventHandler(this.rdbCatchall_Click);
            // 
            // rdbCatchallDisabled
            // 
            this.rdbCatchallDisabled.AutoSize = true;
            this.localizer.SetPropertyName(this.rdbCatchallDisabled, "");
            this.localizer.SetResourceName(this.rdbCatchallDisabled, "cm:CatchallDisabled");
            this.rdbCatchallDisabled.Location = new System.Drawing.Point(3, 207);
            this.rdbCatchallDisabled.Name = "rdbCatchallDisabled";
            this.rdbCatchallDisabled.Size = new System.Drawing.Size(136, 17);
            this.rdbCatchallDisabled.TabIndex = 8;
            this.rdbCatchallDisabled.UseVisualStyleBackColor = true;
            this.rdbCatchallDisabled.Click += new System.EventHandler(this.rdbCatchall_Click);
            // 
            // edtCatchallTargetFolder
            // 
            this.edtCatchallTargetFolder.BackColor = System.Drawing.SystemColors.Control;
            this.localizer.SetPropertyName(this.edtCatchallTargetFolder, "");
            this.localizer.SetResourceName(this.edtCatchallTargetFolder, "");
            this.edtCatchallTargetFolder.Location = new System.Drawing.Point(146, 183);
            this.edtCatchallTargetFolder.Name = "edtCatchallTargetFolder";
            this.edtCatchallTargetFolder.ReadOnly = true;
            this.edtCatchallTargetFolder.Size = new System.Drawing.Size(193, 21);
            this.edtCatchallTargetFolder.TabIndex = 6;
            // 
            // btnCatchallTargetFolderBrowse
            // 
            this.btnCatchallTargetFolderBrowse.BackColor = System.Drawing.SystemColors.Control;
            this.localizer.SetPropertyName(this.btnCatchallTargetFolderBrowse, "");
            this.localizer.SetResourceName(this.btnCatchallTargetFolderBrowse, "");
            this.btnCatchallTargetFolderBrowse.Location = new System.Drawing.Point(347, 183);
            this.btnCatchallTargetFolderBrowse.Name = "btnCatchallTargetFolderBrowse";
            this.btnCatchallTargetFolderBrowse.Size = new System.Drawing.Size(30, 23);
            this.btnCatchallTargetFolderBrowse.TabIndex = 7;
            this.btnCatchallTargetFolderBrowse.Text = "...";
            this.btnCatchallTargetFolderBrowse.UseVisualStyleBackColor = true;
            this.btnCatchallTargetFolderBrowse.Click += new System.EventHandler(this.btnCatchallTargetFolderBrowse_Click);
            // 
            // btnDirectorySyncConfigure
            // 
            this.btnDirectorySyncConfigure.BackColor = System.Drawing.SystemColors.Control;
            this.localizer.SetPropertyName(this.btnDirectorySyncConfigure, "");
            this.localizer.SetResourceName(this.btnDirectorySyncConfigure, "DirectorySyncConfigure");
            this.btnDirectorySyncConfigure.Location = new System.Drawing.Point(298, 263);
            this.btnDirectorySyncConfigure.Name = "btnDirectorySyncConfigure";
            this.btnDirectorySyncConfigure.Size = new System.Drawing.Size(79, 23);
            this.btnDirectorySyncConfigure.TabIndex = 11;
            this.btnDirectorySyncConfigure.UseVisualStyleBackColor = true;
            this.btnDirectorySyncConfigure.Click += new System.EventHandler(this.btnDirectorySyncConfigure_Click);
            // 
            // chkDirectorySync
            // 
            this.chkDirectorySync.AutoSize = true;
            this.localizer.SetPropertyName(this.chkDirectorySync, "");
            this.localizer.SetResourceName(this.chkDirectorySync, "ActiveDirectorySync");
            this.chkDirectorySync.Location = new System.Drawing.Point(3, 267);
            this.chkDirectorySync.Name = "chkDirectorySync";
            this.chkDirectorySync.Size = new System.Drawing.Size(139, 17);
            this.chkDirectorySync.TabIndex = 10;
            this.chkDirectorySync.UseVisualStyleBackColor = true;
            // 
            // lblDirectoryServices
            // 
            this.localizer.SetPropertyName(this.lblDirectoryServices, "");
            this.localizer.SetResourceName(this.lblDirectoryServices, "DirectoryServices");
            this.lblDirectoryServices.Location = new System.Drawing.Point(0, 238);
            this.lblDirectoryServices.Name = "lblDirectoryServices";
            this.lblDirectoryServices.Size = new System.Drawing.Size(377, 23);
            this.lblDirectoryServices.TabIndex = 61;
            // 
            // btnPathBrowseDirectory
            // 
            this.localizer.SetPropertyName(this.btnPathBrowseDirectory, "");
            this.localizer.SetResourceName(this.btnPathBrowseDirectory, "PathBrowseDirectory");
            this.btnPathBrowseDirectory.Location = new System.Drawing.Point(146, 31);
            this.btnPathBrowseDirectory.Name = "btnPathBrowseDirectory";
            this.btnPathBrowseDirectory.Size = new System.Drawing.Size(90, 23);
            this.btnPathBrowseDirectory.TabIndex = 1;
            this.btnPathBrowseDirectory.UseVisualStyleBackColor = true;
            this.btnPathBrowseDirectory.Click += new System.EventHandler(this.btnPathBrowseDirectory_Click);
            // 
            // btnPathBrowseFile
            // 
            this.localizer.SetPropertyName(this.btnPathBrowseFile, "");
            this.localizer.SetResourceName(this.btnPathBrowseFile, "PathBrowseFile");
            this.btnPathBrowseFile.Location = new System.Drawing.Point(242, 31);
            this.btnPathBrowseFile.Name = "btnPathBrowseFile";
            this.btnPathBrowseFile.Size = new System.Drawing.Size(90, 23);
            this.btnPathBrowseFile.TabIndex = 2;
            this.btnPathBrowseFile.UseVisualStyleBackColor = true;
            this.btnPathBrowseFile.Click += new System.EventHandler(this.btnPathBrowseFile_Click);
            // 
            // FileSystemMultidropImportProfileEditor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.btnPathBrowseFile);
            this.Controls.Add(this.btnPathBrowseDirectory);
            this.Controls.Add(this.edtSentRelativeTargetFolder);
            this.Controls.Add(this.edtInboxRelativeTargetFolder);
            this.Controls.Add(this.lblDirectoryServices);
            this.Controls.Add(this.btnDirectorySyncConfigure);
            this.Controls.Add(this.chkDirectorySync);
            this.Controls.Add(this.btnCatchallTargetFolderBrowse);
            this.Controls.Add(this.edtCatchallTargetFolder);
            this.Controls.Add(this.rdbCatchallDisabled);
            this.Controls.Add(this.rdbCatchallEnabled);
            this.Controls.Add(this.groupLabel2);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.groupLabel1);
            this.Controls.Add(this.lblPath);
            this.Controls.Add(this.edtPath);
            this.localizer.SetPropertyName(this, "");
            this.localizer.SetResourceName(this, "");
            this.Name = "FileSystemMultidropImportProfileEditor";
            this.Size = new System.Drawing.Size(380, 292);
            ((System.ComponentModel.ISupportInitialize)(this.localizer)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
