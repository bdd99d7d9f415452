/*
 * Lets an admin edit one folder's access flags in a modal form. The static ShowDialog loads the
 * flags into check boxes, shows the form, and on OK rebuilds the flags from the boxes. Every box's
 * CheckedChanged runs UpdateUI, which ticks and locks the three single rights while full access is
 * ticked. Cancel leaves the caller's value untouched.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using RalviRio.Controls;
using RalviRio.Common.Types;

namespace RalviRio.Client.AdminTools
{
	[HelpTopic("umgm_privileges")]
	public class FolderAccessDialog : MSForm
	{
		/// <summary>
		/// Blocks re-entry: setting Checked inside UpdateUI raises CheckedChanged, which calls
		/// UpdateUI again, and this flag makes that nested call return at once.
		/// </summary>
		private bool inUpdateUI;

		/// <summary>
		/// Holds the localizer, so the Dispose override below releases it with the form.
		/// </summary>
		private IContainer components;

		private MSButton btnOK;

		private MSButton btnCancel;

		private GroupLabel lblFolderName;

		private MSCheckBox chkFullAccess;

		private MSCheckBox chkRead;

		private MSCheckBox chkWrite;

		private MSCheckBox chkDelete;

		private FormLocalizer localizer;

		private MSButton btnHelp;

		public FolderAccessDialog()
		{
			InitializeComponent();
			// Must follow InitializeComponent, which creates the localizer.
			localizer.Execute(GetType().Assembly);
		}

		/// <summary>
		/// Returns true only when the user closes with OK, and only then overwrites access. For
		/// example, Read|Delete in ticks Read and Delete and leaves Write and full access unticked.
		/// </summary>
		public static bool ShowDialog(IWin32Window owner, string folder, ref FolderAccess access)
		{
			using FolderAccessDialog folderAccessDialog = new FolderAccessDialog();
			folderAccessDialog.lblFolderName.Text = folder;
			// Full access is ticked only when the value equals Full exactly; each other box tests
			// its own bit, so Read|Write ticks two boxes.
			folderAccessDialog.chkFullAccess.Checked = access == FolderAccess.Full;
			folderAccessDialog.chkRead.Checked = (access & FolderAccess.Read) == FolderAccess.Read;
			folderAccessDialog.chkWrite.Checked = (access & FolderAccess.Write) == FolderAccess.Write;
			folderAccessDialog.chkDelete.Checked = (access & FolderAccess.Delete) == FolderAccess.Delete;
			// Setting Checked above already raises CheckedChanged, but this call runs after all
			// four assignments. If a later assignment unticked a right that full access had forced
			// on, this ticks and locks it again.
			folderAccessDialog.UpdateUI();
			// Calls the inherited instance ShowDialog, which blocks until the OK or Cancel button
			// sets the dialog result.
			if (folderAccessDialog.ShowDialog(owner) != DialogResult.OK)
			{
				return false;
			}
			// On OK the flags are rebuilt from scratch, and a ticked full access outranks the
			// other boxes.
			access = FolderAccess.None;
			// For example, with full access unticked and Read and Delete ticked, the result is
			// Read|Delete; with nothing ticked it stays None.
			if (folderAccessDialog.chkFullAccess.Checked)
			{
				access = FolderAccess.Full;
			}
			else
			{
				if (folderAccessDialog.chkRead.Checked)
				{
					access |= FolderAccess.Read;
				}
				if (folderAccessDialog.chkWrite.Checked)
				{
					access |= FolderAccess.Write;
				}
				if (folderAccessDialog.chkDelete.Checked)
				{
					access |= FolderAccess.Delete;
				}
			}
			return true;
		}

		/// <summary>
		/// All four boxes share this handler, so any toggle re-applies the full access lock.
		/// </summary>
		private void CheckBox_CheckedChanged(object sender, EventArgs e)
		{
			UpdateUI();
		}

		private void UpdateUI()
		{
			if (inUpdateUI)
			{
				return;
			}
			inUpdateUI = true;
			try
			{
				// Disabling the boxes keeps the user from unticking a single right while full
				// access stays ticked.
				if (chkFullAccess.Checked)
				{
					chkRead.Checked = true;
					chkRead.Enabled = false;
					chkWrite.Checked = true;
					chkWrite.Enabled = false;
					chkDelete.Checked = true;
					chkDelete.Enabled = false;
				}
				else
				{
					// Unticking full access re-enables the boxes but leaves them ticked.
					chkRead.Enabled = true;
					chkWrite.Enabled = true;
					chkDelete.Enabled = true;
				}
			}
			finally
			{
				inUpdateUI = false;
			}
		}

		private void btnHelp_Click(object sender, EventArgs e)
		{
			HelpRequester.ProcessHelpRequest(this);
		}

		protected override void Dispose(bool disposing)
		{
			// components is null only if InitializeComponent never ran.
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds and lays out the controls and wires each check box's CheckedChanged to the shared
		/// handler. It also wires the Help button's Click and makes OK and Cancel the form's accept
		/// and cancel buttons. The localizer is created before the controls are set up, so each one
		/// can be registered with it before EndInit.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.btnOK = new RalviRio.Controls.MSButton();
			this.btnCancel = new RalviRio.Controls.MSButton();
			this.lblFolderName = new RalviRio.Controls.GroupLabel();
			this.chkFullAccess = new RalviRio.Controls.MSCheckBox();
			this.chkRead = new RalviRio.Controls.MSCheckBox();
			this.chkWrite = new RalviRio.Controls.MSCheckBox();
			this.chkDelete = new RalviRio.Controls.MSCheckBox();
			this.localizer = new FormLocalizer(this.components);
			this.btnHelp = new RalviRio.Controls.MSButton();
			((System.ComponentModel.ISupportInitialize)(this.localizer)).BeginInit();
			base.SuspendLayout();
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(44, 140);
			this.btnOK.Name = "btnOK";
			this.localizer.SetPropertyName(this.btnOK, "");
			this.localizer.SetResourceName(this.btnOK, "OK");
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 4;
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(125, 140);
			this.btnCancel.Name = "btnCancel";
			this.localizer.SetPropertyName(this.btnCancel, "");
			this.localizer.SetResourceName(this.btnCancel, "Cancel");
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 5;
			this.lblFolderName.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.lblFolderName.Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Bold);
			this.lblFolderName.Location = new System.Drawing.Point(13, 13);
			this.lblFolderName.Name = "lblFolderName";
			this.localizer.SetPropertyName(this.lblFolderName, "");
			this.localizer.SetResourceName(this.lblFolderName, "");
			this.lblFolderName.Size = new System.Drawing.Size(268, 22);
			this.lblFolderName.TabIndex = 2;
			this.lblFolderName.Text = "Folder Name";
			this.chkFullAccess.AutoSize = true;
			this.chkFullAccess.Location = new System.Drawing.Point(32, 41);
			this.chkFullAccess.Name = "chkFullAccess";
			this.localizer.SetPropertyName(this.chkFullAccess, "");
			this.localizer.SetResourceName(this.chkFullAccess, "FullAccess");
			this.chkFullAccess.Size = new System.Drawing.Size(91, 17);
			this.chkFullAccess.TabIndex = 0;
			this.chkFullAccess.CheckedChanged += new System.EventHandler(CheckBox_CheckedChanged);
			this.chkRead.AutoSize = true;
			this.chkRead.Location = new System.Drawing.Point(32, 61);
			this.chkRead.Name = "chkRead";
			this.localizer.SetPropertyName(this.chkRead, "");
			this.localizer.SetResourceName(this.chkRead, "Read");
			this.chkRead.Size = new System.Drawing.Size(67, 17);
			this.chkRead.TabIndex = 1;
			this.chkRead.CheckedChanged += new System.EventHandler(CheckBox_CheckedChanged);
			this.chkWrite.AutoSize = true;
			this.chkWrite.Location = new System.Drawing.Point(32, 81);
			this.chkWrite.Name = "chkWrite";
			this.localizer.SetPropertyName(this.chkWrite, "");
			this.localizer.SetResourceName(this.chkWrite, "Write");
			this.chkWrite.Size = new System.Drawing.Size(68, 17);
			this.chkWrite.TabIndex = 2;
			this.chkWrite.CheckedChanged += new System.EventHandler(CheckBox_CheckedChanged);
			this.chkDelete.AutoSize = true;
			this.chkDelete.Location = new System.Drawing.Point(32, 101);
			this.chkDelete.Name = "chkDelete";
			this.localizer.SetPropertyName(this.chkDelete, "");
			this.localizer.SetResourceName(this.chkDelete, "Delete");
			this.chkDelete.Size = new System.Drawing.Size(73, 17);
			this.chkDelete.TabIndex = 3;
			this.chkDelete.CheckedChanged += new System.EventHandler(CheckBox_CheckedChanged);
			this.localizer.ResourcePrefix = "FolderAccessDialog_";
			this.localizer.ResourceSource = "RalviRio.Client.AdminTools.UI";
			this.btnHelp.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.btnHelp.Location = new System.Drawing.Point(206, 140);
			this.btnHelp.Name = "btnHelp";
			this.localizer.SetPropertyName(this.btnHelp, "");
			this.localizer.SetResourceName(this.btnHelp, "Help");
			this.btnHelp.Size = new System.Drawing.Size(75, 23);
			this.btnHelp.TabIndex = 6;
			this.btnHelp.Click += new System.EventHandler(btnHelp_Click);
			base.AcceptButton = this.btnOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(96f, 96f);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.BackColor = System.Drawing.SystemColors.Control;
			base.CancelButton = this.btnCancel;
			base.ClientSize = new System.Drawing.Size(294, 176);
			base.Controls.Add(this.btnHelp);
			base.Controls.Add(this.chkDelete);
			base.Controls.Add(this.chkWrite);
			base.Controls.Add(this.chkRead);
			base.Controls.Add(this.chkFullAccess);
			base.Controls.Add(this.lblFolderName);
			base.Controls.Add(this.btnCancel);
			base.Controls.Add(this.btnOK);
			this.Font = new System.Drawing.Font("Tahoma", 8.25f);
			base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			base.MaximizeBox = false;
			base.MinimizeBox = false;
			base.Name = "FolderAccessDialog";
			base.Padding = new System.Windows.Forms.Padding(10);
			this.localizer.SetPropertyName(this, "");
			this.localizer.SetResourceName(this, "Title");
			base.ShowInTaskbar = false;
			base.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			((System.ComponentModel.ISupportInitialize)(this.localizer)).EndInit();
			base.ResumeLayout(false);
			base.PerformLayout();
		}
	}
}
