/*
 * Edits an OutlookExportProfile whose target is one of two modes: a named Outlook profile from the
 * combo box (rdbAuto), or a PST file with an optional password (rdbPST). The constructor loads the
 * installed profile names and the default name once. ReadFromProfile picks the mode from the
 * stored OutlookProfile value, and WriteToProfile writes back only the fields of the checked mode.
 * UpdateUI keeps the inactive mode's controls disabled and empty, and each radio click reruns it.
 * DoFinalCheck checks the path only in PST mode.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Collections.Generic;
using System.Resources;
using System.Windows.Forms;
using RalviRio.Controls;

namespace RalviRio.Client.Profiles
{
	public class OutlookExportProfileEditor : ProfileEditorBase, IFinalCheck
	{
		/// <summary>
		/// Default Outlook profile name reported by OutlookInstallation, used when a loaded profile
		/// stores no name. It stays null if the lookup throws.
		/// </summary>
		private string defaultProfileName;

		#region Controls
		private System.ComponentModel.IContainer components;
		private ResourceLocalizer localizer;
		private RalviRio.Controls.MSLabel lblPSTFileName;
		private RalviRio.Controls.MSLabel lblProfile;
		private RalviRio.Controls.MSTextBox edtPSTPassword;
		private RalviRio.Controls.MSLabel lblPSTPassword;
		private RalviRio.Controls.MSRadioButton rdbPST;
		private RalviRio.Controls.MSTextBox edtPSTFileName;
		private RalviRio.Controls.MSRadioButton rdbAuto;
		private RalviRio.Controls.MSButton btnPSTFileNameBrowse;
		private RalviRio.Controls.MSComboBox cmbProfile;
		private RalviRio.Controls.MSCheckBox chkRetainFolder;
		private RalviRio.Controls.GroupLabel lblFolders;
		private RalviRio.Controls.GroupLabel lblExportTarget;
		private RalviRio.Controls.MSPictureBox pictureBoxFolder;
		#endregion

		#region Initialization

		public OutlookExportProfileEditor()
		{
			this.InitializeComponent();
			this.localizer.Execute(this.GetType().Assembly);

			this.cmbProfile.Items.Clear();

			// Any failure while reading the Outlook profiles leaves the combo box empty instead of
			// keeping the editor from opening.
			try
			{
				string[] outlookProfileNames = OutlookInstallation.GetOutlookProfiles(out this.defaultProfileName);
				this.cmbProfile.Items.AddRange(outlookProfileNames);
			}
			catch { }

			BrowserLauncher.AutoCompleteFiles(this.edtPSTFileName);
		}

		#endregion

		public override void ReadFromProfile(Profile2 profile)
		{
			base.ReadFromProfile(profile);
			OutlookExportProfile fileProfile = (OutlookExportProfile)profile;

			// A stored value containing a backslash is taken as a PST file path, so
			// "C:\Mail\archive.pst" selects PST mode while a plain name such as "Outlook" selects
			// profile mode.
			if ((fileProfile.OutlookProfile != null) && (fileProfile.OutlookProfile.Contains("\\")))
			{
				this.rdbPST.Checked = true;
				this.cmbProfile.Text = null;
				this.edtPSTFileName.Text = fileProfile.OutlookProfile;
				this.edtPSTPassword.Text = fileProfile.Password;
			}
			else
			{
				this.rdbAuto.Checked = true;
				// A null stored name falls back to the default profile, which may itself be null.
				this.cmbProfile.Text = fileProfile.OutlookProfile ?? this.defaultProfileName;
				this.edtPSTFileName.Text = null;
				this.edtPSTPassword.Text = null;
			}

			this.chkRetainFolder.Checked = fileProfile.RetainFolderStructure;

			SuggestProfileName(new OutlookConnector().GetDisplayName());
			// Runs after the fields are filled because UpdateUI clears the inactive mode's inputs
			// and resets their colors.
			this.UpdateUI();
		}

		public override void WriteToProfile(Profile2 profile)
		{
			base.WriteToProfile(profile);
			OutlookExportProfile fileProfile = (OutlookExportProfile)profile;

			if (this.rdbPST.Checked)
			{
				fileProfile.OutlookProfile = NormStr(this.edtPSTFileName.Text);
				fileProfile.Password = NormPasswordStr(this.edtPSTPassword.Text);
			}
			else
			{
				fileProfile.OutlookProfile = NormStr(this.cmbProfile.Text);
				fileProfile.Password = null;
			}

			// The inactive mode's control always gets true, so only the active mode's input can be
			// marked invalid.
			if (this.rdbPST.Checked)
			{
				this.Validate(true, this.cmbProfile);
				this.Validate(fileProfile.OutlookProfile != null, this.edtPSTFileName);
			}
			else
			{
				this.Validate(fileProfile.OutlookProfile != null, this.cmbProfile);
				this.Validate(true, this.edtPSTFileName);
			}

			fileProfile.RetainFolderStructure = this.chkRetainFolder.Checked;
		}

		public bool DoFinalCheck()
		{
			if (this.rdbPST.Checked)
			{
				return ShowInvalidFilePathInputReaction(this.edtPSTFileName, "pst");
			}
			return true;
		}

		private void UpdateUI()
		{
			bool selection = this.rdbPST.Checked;

			// Switching to PST mode empties the combo text, and switching back empties both PST
			// fields, so values do not survive a mode toggle.
			this.cmbProfile.Enabled = !selection;
			if (selection)
			{
				this.cmbProfile.Text = null;
			}

			this.edtPSTFileName.Enabled = selection;
			this.btnPSTFileNameBrowse.Enabled = selection;
			if (!selection)
			{
				this.edtPSTFileName.Text = null;
			}

			this.lblPSTPassword.Visible = selection;
			this.edtPSTPassword.Visible = selection;
			if (!selection)
			{
				this.edtPSTPassword.Text = null;
			}

			// Enabled inputs get the window color and disabled ones the control color, so the
			// inactive mode looks greyed.
			this.ResetBackColor(this.cmbProfile);
			this.ResetBackColor(this.edtPSTFileName);
			this.ResetBackColor(this.edtPSTPassword);
		}

		private void ResetBackColor(Control control)
		{
			if (control.Enabled)
			{
				control.BackColor = SystemColors.Window;
			}
			else
			{
				control.BackColor = SystemColors.Control;
			}
		}

		private void btnBrowse_Click(object sender, EventArgs e)
		{
			using (SaveFileDialog dialog = new SaveFileDialog())
			{
				// With OverwritePrompt off, choosing an existing .pst file returns it without a
				// confirmation prompt.
				dialog.OverwritePrompt = false;
				dialog.Title = "Outlook PST";
				dialog.Filter = "Outlook PST Files (*.pst)|*.pst";

				if (dialog.ShowDialog(this) == DialogResult.OK)
				{
					this.edtPSTFileName.Text = dialog.FileName;
				}
			}
		}

		private void RadioButtonClick(object sender, EventArgs e)
		{
			// On switching to profile mode with an empty combo, the first listed profile is
			// preselected. If no profiles were loaded, nothing is selected.
			if ((sender == this.rdbAuto) && string.IsNullOrEmpty(this.cmbProfile.Text))
			{
				if (this.cmbProfile.Items.Count > 0)
				{
					this.cmbProfile.SelectedIndex = 0;
				}
			}

			this.UpdateUI();
		}

		private void edtPSTFileName_KeyPress(object sender, KeyPressEventArgs e)
		{
			ProfileEditorBase.CheckValidInputChar(e);
		}

		#region Designer-generated code
		#region Initialization and Disposal

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}

			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.localizer = new ResourceLocalizer(this.components);
			this.lblPSTFileName = new RalviRio.Controls.MSLabel();
			this.lblProfile = new RalviRio.Controls.MSLabel();
			this.edtPSTPassword = new RalviRio.Controls.MSTextBox();
			this.lblPSTPassword = new RalviRio.Controls.MSLabel();
			this.rdbPST = new RalviRio.Controls.MSRadioButton();
			this.edtPSTFileName = new RalviRio.Controls.MSTextBox();
			this.rdbAuto = new RalviRio.Controls.MSRadioButton();
			this.btnPSTFileNameBrowse = new RalviRio.Controls.MSButton();
			this.cmbProfile = new RalviRio.Controls.MSComboBox();
			this.chkRetainFolder = new RalviRio.Controls.MSCheckBox();
			this.pictureBoxFolder = new RalviRio.Controls.MSPictureBox();
			this.lblFolders = new RalviRio.Controls.GroupLabel();
			this.lblExportTarget = new RalviRio.Controls.GroupLabel();
			((System.ComponentModel.ISupportInitialize)(this.localizer)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxFolder)).BeginInit();
			this.SuspendLayout();
			// 
			// localizer
			// 
			this.localizer.ResourcePrefix = "OutlookExportProfileEditor_";
			this.localizer.ResourceSource = "RalviRio.Client.Profiles.UI";
			// 
			// lblPSTFileName
			// 
			this.lblPSTFileName.AutoSize = true;
			this.lblPSTFileName.Location = new System.Drawing.Point(40, 104);
			this.lblPSTFileName.Name = "lblPSTFileName";
			this.localizer.SetPropertyName(this.lblPSTFileName, "");
			this.localizer.SetResourceName(this.lblPSTFileName, "PSTFileName");
			this.lblPSTFileName.Size = new System.Drawing.Size(84, 13);
			this.lblPSTFileName.TabIndex = 66;
			// 
			// lblProfile
			// 
			this.lblProfile.AutoSize = true;
			this.lblProfile.Location = new System.Drawing.Point(40, 54);
			this.lblProfile.Name = "lblProfile";
			this.localizer.SetPropertyName(this.lblProfile, "");
			this.localizer.SetResourceName(this.lblProfile, "Profile");
			this.lblProfile.Size = new System.Drawing.Size(53, 13);
			this.lblProfile.TabIndex = 65;
			// 
			// edtPSTPassword
			// 
			this.edtPSTPassword.Location = new System.Drawing.Point(187, 128);
			this.edtPSTPassword.Name = "edtPSTPassword";
			this.localizer.SetPropertyName(this.edtPSTPassword, "");
			this.localizer.SetResourceName(this.edtPSTPassword, "");
			this.edtPSTPassword.Size = new System.Drawing.Size(142, 21);
			this.edtPSTPassword.TabIndex = 61;
			this.edtPSTPassword.UseSystemPasswordChar = true;
			// 
			// lblPSTPassword
			// 
			this.lblPSTPassword.AutoSize = true;
			this.lblPSTPassword.Location = new System.Drawing.Point(40, 131);
			this.lblPSTPassword.Name = "lblPSTPassword";
			this.localizer.SetPropertyName(this.lblPSTPassword, "");
			this.localizer.SetResourceName(this.lblPSTPassword, "Password");
			this.lblPSTPassword.Size = new System.Drawing.Size(69, 13);
			this.lblPSTPassword.TabIndex = 64;
			// 
			// rdbPST
			// 
			this.rdbPST.AutoSize = true;
			this.rdbPST.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
			this.rdbPST.Location = new System.Drawing.Point(0, 78);
			this.rdbPST.Name = "rdbPST";
			this.localizer.SetPropertyName(this.rdbPST, "");
			this.localizer.SetResourceName(this.rdbPST, "PST");
			this.rdbPST.Size = new System.Drawing.Size(64, 17);
			this.rdbPST.TabIndex = 63;
			this.rdbPST.UseVisualStyleBackColor = true;
			this.rdbPST.Click += new System.EventHandler(this.RadioButtonClick);
			// 
			// edtPSTFileName
			// 
			this.edtPSTFileName.Location = new System.Drawing.Point(132, 103);
			this.edtPSTFileName.Name = "edtPSTFileName";
			this.localizer.SetPropertyName(this.edtPSTFileName, "");
			this.localizer.SetResourceName(this.edtPSTFileName, "");
			this.edtPSTFileName.Size = new System.Drawing.Size(197, 21);
			this.edtPSTFileName.TabIndex = 59;
			this.edtPSTFileName.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.edtPSTFileName_KeyPress);
			// 
			// rdbAuto
			// 
			this.rdbAuto.AutoSize = true;
			this.rdbAuto.Checked = true;
			this.rdbAuto.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
			this.rdbAuto.Location = new System.Drawing.Point(0, 28);
			this.rdbAuto.Name = "rdbAuto";
			this.localizer.SetPropertyName(this.rdbAuto, "");
			this.localizer.SetResourceName(this.rdbAuto, "Auto");
			this.rdbAuto.Size = new System.Drawing.Size(70, 17);
			this.rdbAuto.TabIndex = 62;
			this.rdbAuto.TabStop = true;
			this.rdbAuto.UseVisualStyleBackColor = true;
			this.rdbAuto.Click += new System.EventHandler(this.RadioButtonClick);
			// 
			// btnPSTFileNameBrowse
			// 
			this.btnPSTFileNameBrowse.Location = new System.Drawing.Point(335, 99);
			this.btnPSTFileNameBrowse.Name = "btnPSTFileNameBrowse";
			this.localizer.SetPropertyName(this.btnPSTFileNameBrowse, "");
			this.localizer.SetResourceName(this.btnPSTFileNameBrowse, "");
			this.btnPSTFileNameBrowse.Size = new System.Drawing.Size(30, 23);
			this.btnPSTFileNameBrowse.TabIndex = 60;
			this.btnPSTFileNameBrowse.Text = "...";
			this.btnPSTFileNameBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
			// 
			// cmbProfile
			// 
			this.cmbProfile.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
			this.cmbProfile.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
			this.cmbProfile.DropDownWidth = 206;
			this.cmbProfile.Location = new System.Drawing.Point(132, 51);
			this.cmbProfile.Margin = new System.Windows.Forms.Padding(4);
			this.cmbProfile.Name = "cmbProfile";
			this.localizer.SetPropertyName(this.cmbProfile, "");
			this.localizer.SetResourceName(this.cmbProfile, "");
			this.cmbProfile.Size = new System.Drawing.Size(197, 21);
			this.cmbProfile.TabIndex = 58;
			// 
			// chkRetainFolder
			// 
			this.chkRetainFolder.AutoSize = true;
			this.chkRetainFolder.Location = new System.Drawing.Point(50, 192);
			this.chkRetainFolder.Margin = new System.Windows.Forms.Padding(6);
			this.chkRetainFolder.Name = "chkRetainFolder";
			this.localizer.SetPropertyName(this.chkRetainFolder, "");
			this.localizer.SetResourceName(this.chkRetainFolder, "RetainFolder");
			this.chkRetainFolder.Size = new System.Drawing.Size(103, 17);
			this.chkRetainFolder.TabIndex = 4;
			// 
			// pictureBoxFolder
			// 
			this.pictureBoxFolder.Image = RalviRio.Resources.Icons.Folder16;
			this.pictureBoxFolder.Location = new System.Drawing.Point(26, 192);
			this.pictureBoxFolder.Name = "pictureBoxFolder";
			this.localizer.SetPropertyName(this.pictureBoxFolder, "");
			this.localizer.SetResourceName(this.pictureBoxFolder, "");
			this.pictureBoxFolder.Size = new System.Drawing.Size(17, 15);
			this.pictureBoxFolder.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			this.pictureBoxFolder.TabIndex = 12;
			this.pictureBoxFolder.TabStop = false;
			// 
			// lblFolders
			// 
			this.lblFolders.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.lblFolders.Location = new System.Drawing.Point(0, 160);
			this.lblFolders.Margin = new System.Windows.Forms.Padding(3, 8, 3, 3);
			this.lblFolders.Name = "lblFolders";
			this.localizer.SetPropertyName(this.lblFolders, "");
			this.localizer.SetResourceName(this.lblFolders, "Folders");
			this.lblFolders.Size = new System.Drawing.Size(380, 23);
			this.lblFolders.TabIndex = 0;
			// 
			// lblExportTarget
			// 
			this.lblExportTarget.Dock = System.Windows.Forms.DockStyle.Top;
			this.lblExportTarget.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.lblExportTarget.Location = new System.Drawing.Point(0, 0);
			this.lblExportTarget.Name = "lblExportTarget";
			this.localizer.SetPropertyName(this.lblExportTarget, "");
			this.localizer.SetResourceName(this.lblExportTarget, "ExportTarget");
			this.lblExportTarget.Size = new System.Drawing.Size(380, 23);
			this.lblExportTarget.TabIndex = 0;
			// 
			// OutlookExportProfileEditor
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.Controls.Add(this.lblExportTarget);
			this.Controls.Add(this.lblFolders);
			this.Controls.Add(this.edtPSTPassword);
			this.Controls.Add(this.cmbProfile);
			this.Controls.Add(this.lblPSTFileName);
			this.Controls.Add(this.lblProfile);
			this.Controls.Add(this.lblPSTPassword);
			this.Controls.Add(this.rdbPST);
			this.Controls.Add(this.edtPSTFileName);
			this.Controls.Add(this.rdbAuto);
			this.Controls.Add(this.btnPSTFileNameBrowse);
			this.Controls.Add(this.chkRetainFolder);
			this.Controls.Add(this.pictureBoxFolder);
			this.Margin = new System.Windows.Forms.Padding(6);
			this.Name = "OutlookExportProfileEditor";
			this.localizer.SetPropertyName(this, "");
			this.localizer.SetResourceName(this, "");
			this.Size = new System.Drawing.Size(380, 217);
			((System.ComponentModel.ISupportInitialize)(this.localizer)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxFolder)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
		#endregion
	}
}
