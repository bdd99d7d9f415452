using System.Windows.Forms;
using RalviRio.Controls;
using RalviRio.Resources;
using System.Drawing;

namespace RalviRio.Client.AdminTools
{
	partial class PageProfiles
	{
		/// <summary> 
		/// 	Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary> 
		///     Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">
		/// 	True if managed resources should be disposed; otherwise, false.
		/// </param>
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
		/// 	Required method for Designer support - do not modify 
		/// 	the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PageProfiles));
            this.components = new System.ComponentModel.Container();
            this.profileContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.miProfileRun = new System.Windows.Forms.ToolStripMenuItem();
            this.miProfileCreateShortcutOnDesktopSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.miProfileCreateShortcutOnDesktop = new System.Windows.Forms.ToolStripMenuItem();
            this.miProfileScheduleSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.miProfileSchedule = new System.Windows.Forms.ToolStripMenuItem();
            this.miProfileOpenScheduledTasks = new System.Windows.Forms.ToolStripMenuItem();
            this.miProfileSsxSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.miProfileSsxAutomatic = new System.Windows.Forms.ToolStripMenuItem();
            this.miProfileSsxManual = new System.Windows.Forms.ToolStripMenuItem();
            this.separator2 = new System.Windows.Forms.ToolStripSeparator();
            this.miProfileCut = new System.Windows.Forms.ToolStripMenuItem();
            this.miProfileCopy = new System.Windows.Forms.ToolStripMenuItem();
            this.miProfilePaste = new System.Windows.Forms.ToolStripMenuItem();
            this.miProfileDelete = new System.Windows.Forms.ToolStripMenuItem();
            this.separator3 = new System.Windows.Forms.ToolStripSeparator();
            this.miProfileRename = new System.Windows.Forms.ToolStripMenuItem();
            this.miProfileChangeUserName = new System.Windows.Forms.ToolStripMenuItem();
            this.miProfileProperties = new System.Windows.Forms.ToolStripMenuItem();
            this.localizer = new FormLocalizer(this.components);
            this.btnCopyToClipboard = new RalviRio.Controls.MSButton();
            this.btnRefresh = new RalviRio.Controls.MSButton();
            this.chkAllUsers = new RalviRio.Controls.MSCheckBox();
            this.btnProfileCommands = new RalviRio.Controls.MSButton();
            this.btnProfileProperties = new RalviRio.Controls.MSButton();
            this.pictureBox = new System.Windows.Forms.PictureBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.grid = new RalviRio.Controls.SimpleDataGrid();
            this.profileInfoContainer = new System.Windows.Forms.Panel();
            this.btnProfileAllResults = new RalviRio.Controls.MSButton();
            this.btnProfileRun = new RalviRio.Controls.MSButton();
            this.lblProfileLastRun = new RalviRio.Controls.MSLabel();
            this.btnProfileLastResultDetails = new RalviRio.Controls.MSButton();
            this.lblProfileLastRunTitle = new RalviRio.Controls.GroupLabel();
            this.lblProfileStatus = new RalviRio.Controls.MSLabel();
            this.lblProfileStatusTitle = new RalviRio.Controls.GroupLabel();
            this.lblProfileSummaryTitle = new RalviRio.Controls.GroupLabel();
            this.lblProfileName = new RalviRio.Controls.MSLabel();
            this.picProfile32px = new System.Windows.Forms.PictureBox();
            this.pnlProfileSummary = new System.Windows.Forms.Panel();
            this.lblProfiles = new RalviRio.Controls.GroupLabel();
            this.lblWizards = new RalviRio.Controls.GroupLabel();
            this.lblHelpText = new RalviRio.Controls.MSLabel();
            this.lblHelpTextExportBackup = new RalviRio.Controls.MSLabel();
            this.lnkTrademarks = new System.Windows.Forms.LinkLabel();
            this.progressIndicator = new System.Windows.Forms.PictureBox();
            this.progressIndicatorTimer = new System.Windows.Forms.Timer(this.components);
            this.profileStatusListUpdateTimer = new System.Windows.Forms.Timer(this.components);
            this.pnlCreateProfile = new System.Windows.Forms.Panel();
            this.pnlEmailAccountProfileWizard = new System.Windows.Forms.Panel();
            this.btnEmailAccountAdvanced = new RalviRio.Controls.MSButton();
            this.ctxEmailAccountAdvanced = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.btnEmailAccountStart = new RalviRio.Controls.MSButton();
            this.edtEmailAccountEmailAddress = new RalviRio.Controls.MSTextBox();
            this.lblEmailAccountHelpText = new RalviRio.Controls.MSLabel();
            LocalizedComponent textResources = new LocalizedComponent(this.components);
            this.profileContextMenu.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.localizer)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).BeginInit();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grid)).BeginInit();
            this.profileInfoContainer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picProfile32px)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.progressIndicator)).BeginInit();
            this.pnlEmailAccountProfileWizard.SuspendLayout();
            this.SuspendLayout();
            // 
            // textResources
            // 
            this.localizer.SetPropertyName(textResources, "");
            this.localizer.SetResourceName(textResources, "");
            // 
            // profileContextMenu
            // 
            this.profileContextMenu.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.profileContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miProfileRun,
            this.miProfileCreateShortcutOnDesktopSeparator,
            this.miProfileCreateShortcutOnDesktop,
            this.miProfileScheduleSeparator,
            this.miProfileSchedule,
            this.miProfileOpenScheduledTasks,
            this.miProfileSsxSeparator,
            this.miProfileSsxAutomatic,
            this.miProfileSsxManual,
            this.separator2,
            this.miProfileCut,
            this.miProfileCopy,
            this.miProfilePaste,
            this.miProfileDelete,
            this.separator3,
            this.miProfileRename,
            this.miProfileChangeUserName,
            this.miProfileProperties});
            this.profileContextMenu.Name = "profileContextMenu";
            this.localizer.SetPropertyName(this.profileContextMenu, "");
            this.localizer.SetResourceName(this.profileContextMenu, "");
            this.profileContextMenu.Size = new System.Drawing.Size(235, 320);
            // 
            // miProfileRun
            // 
            this.miProfileRun.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.miProfileRun.Name = "miProfileRun";
            this.localizer.SetPropertyName(this.miProfileRun, "");
            this.localizer.SetResourceName(this.miProfileRun, "CtxRun");
            this.miProfileRun.Size = new System.Drawing.Size(234, 22);
            this.miProfileRun.Click += new System.EventHandler(this.miProfileRun_Click);
            // 
            // miProfileCreateShortcutOnDesktopSeparator
            // 
            this.miProfileCreateShortcutOnDesktopSeparator.Name = "miProfileCreateShortcutOnDesktopSeparator";
            this.localizer.SetPropertyName(this.miProfileCreateShortcutOnDesktopSeparator, "");
            this.localizer.SetResourceName(this.miProfileCreateShortcutOnDesktopSeparator, "");
            this.miProfileCreateShortcutOnDesktopSeparator.Size = new System.Drawing.Size(231, 6);
            // 
            // miProfileCreateShortcutOnDesktop
            // 
            this.miProfileCreateShortcutOnDesktop.Name = "miProfileCreateShortcutOnDesktop";
            this.localizer.SetPropertyName(this.miProfileCreateShortcutOnDesktop, "");
            this.localizer.SetResourceName(this.miProfileCreateShortcutOnDesktop, "CtxCreateShortcutOnDesktop");
            this.miProfileCreateShortcutOnDesktop.Size = new System.Drawing.Size(234, 22);
            this.miProfileCreateShortcutOnDesktop.Click += new System.EventHandler(this.miProfileCreateShortcutOnDesktop_Click);
            // 
            // miProfileScheduleSeparator
            // 
            this.miProfileScheduleSeparator.Name = "miProfileScheduleSeparator";
            this.localizer.SetPropertyName(this.miProfileScheduleSeparator, "");
            this.localizer.SetResourceName(this.miProfileScheduleSeparator, "");
            this.miProfileScheduleSeparator.Size = new System.Drawing.Size(231, 6);
            // 
            // miProfileSchedule
            // 
            this.miProfileSchedule.Image = global::RalviRio.Resources.Icons.Schedule16;
            this.miProfileSchedule.ImageTransparentColor = System.Drawing.Color.Fuchsia;
            this.miProfileSchedule.Name = "miProfileSchedule";
            this.localizer.SetPropertyName(this.miProfileSchedule, "");
            this.localizer.SetResourceName(this.miProfileSchedule, "");
            this.miProfileSchedule.Size = new System.Drawing.Size(234, 22);
            this.miProfileSchedule.Text = "[Schedule]";
            this.miProfileSchedule.Click += new System.EventHandler(this.miProfileSchedule_Click);
            // 
            // miProfileOpenScheduledTasks
            // 
            this.miProfileOpenScheduledTasks.Name = "miProfileOpenScheduledTasks";
            this.localizer.SetPropertyName(this.miProfileOpenScheduledTasks, "");
            this.localizer.SetResourceName(this.miProfileOpenScheduledTasks, "ProfileOpenScheduledTasks");
            this.miProfileOpenScheduledTasks.Size = new System.Drawing.Size(234, 22);
            this.miProfileOpenScheduledTasks.Click += new System.EventHandler(this.miProfileOpenScheduledTasks_Click);
            // 
            // miProfileSsxSeparator
            // 
            this.miProfileSsxSeparator.Name = "miProfileSsxSeparator";
            this.localizer.SetPropertyName(this.miProfileSsxSeparator, "");
            this.localizer.SetResourceName(this.miProfileSsxSeparator, "");
            this.miProfileSsxSeparator.Size = new System.Drawing.Size(231, 6);
            // 
            // miProfileSsxAutomatic
            // 
            this.miProfileSsxAutomatic.Name = "miProfileSsxAutomatic";
            this.localizer.SetPropertyName(this.miProfileSsxAutomatic, "");
            this.localizer.SetResourceName(this.miProfileSsxAutomatic, "ProfileSsxAutomatic");
            this.miProfileSsxAutomatic.Size = new System.Drawing.Size(234, 22);
            this.miProfileSsxAutomatic.Click += new System.EventHandler(this.miProfileSsxAutomatic_Click);
            // 
            // miProfileSsxManual
            // 
            this.miProfileSsxManual.Name = "miProfileSsxManual";
            this.localizer.SetPropertyName(this.miProfileSsxManual, "");
            this.localizer.SetResourceName(this.miProfileSsxManual, "ProfileSsxManual");
            this.miProfileSsxManual.Size = new System.Drawing.Size(234, 22);
            this.miProfileSsxManual.Click += new System.EventHandler(this.miProfileSsxManual_Click);
            // 
            // separator2
            // 
            this.separator2.Name = "separator2";
            this.localizer.SetPropertyName(this.separator2, "");
            this.localizer.SetResourceName(this.separator2, "");
            this.separator2.Size = new System.Drawing.Size(231, 6);
            // 
            // miProfileCut
            // 
            this.miProfileCut.Image = global::RalviRio.Resources.Icons.Cut16;
            this.miProfileCut.ImageTransparentColor = System.Drawing.Color.Fuchsia;
            this.miProfileCut.Name = "miProfileCut";
            this.localizer.SetPropertyName(this.miProfileCut, "");
            this.localizer.SetResourceName(this.miProfileCut, "CtxCut");
            this.miProfileCut.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.X)));
            this.miProfileCut.Size = new System.Drawing.Size(234, 22);
            this.miProfileCut.Click += new System.EventHandler(this.miProfileCut_Click);
            // 
            // miProfileCopy
            // 
            this.miProfileCopy.Image = global::RalviRio.Resources.Icons.Copy16;
            this.miProfileCopy.ImageTransparentColor = System.Drawing.Color.Fuchsia;
            this.miProfileCopy.Name = "miProfileCopy";
            this.localizer.SetPropertyName(this.miProfileCopy, "");
            this.localizer.SetResourceName(this.miProfileCopy, "CtxCopy");
            this.miProfileCopy.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.C)));
            this.miProfileCopy.Size = new System.Drawing.Size(234, 22);
            this.miProfileCopy.Click += new System.EventHandler(this.miProfileCopy_Click);
            // 
            // miProfilePaste
            // 
            this.miProfilePaste.Image = global::RalviRio.Resources.Icons.Paste16;
            this.miProfilePaste.ImageTransparentColor = System.Drawing.Color.Fuchsia;
            this.miProfilePaste.Name = "miProfilePaste";
            this.localizer.SetPropertyName(this.miProfilePaste, "");
            this.localizer.SetResourceName(this.miProfilePaste, "CtxPaste");
            this.miProfilePaste.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.V)));
            this.miProfilePaste.Size = new System.Drawing.Size(234, 22);
            this.miProfilePaste.Click += new System.EventHandler(this.miProfilePaste_Click);
            // 
            // miProfileDelete
            // 
            this.miProfileDelete.Image = global::RalviRio.Resources.Icons.Delete16;
            this.miProfileDelete.ImageTransparentColor = System.Drawing.Color.Fuchsia;
            this.miProfileDelete.Name = "miProfileDelete";
            this.localizer.SetPropertyName(this.miProfileDelete, "");
            this.localizer.SetResourceName(this.miProfileDelete, "CtxDelete");
            this.miProfileDelete.ShortcutKeys = System.Windows.Forms.Keys.Delete;
            this.miProfileDelete.Size = new System.Drawing.Size(234, 22);
            this.miProfileDelete.Click += new System.EventHandler(this.miProfileDelete_Click);
            // 
            // separator3
            // 
            this.separator3.Name = "separator3";
            this.localizer.SetPropertyName(this.separator3, "");
            this.localizer.SetResourceName(this.separator3, "");
            this.separator3.Size = new System.Drawing.Size(231, 6);
            // 
            // miProfileRename
            // 
            this.miProfileRename.Name = "miProfileRename";
            this.localizer.SetPropertyName(this.miProfileRename, "");
            this.localizer.SetResourceName(this.miProfileRename, "CtxRename");
            this.miProfileRename.ShortcutKeys = System.Windows.Forms.Keys.F2;
            this.miProfileRename.Size = new System.Drawing.Size(234, 22);
            this.miProfileRename.Click += new System.EventHandler(this.miProfileRename_Click);
            // 
            // miProfileChangeUserName
            // 
            this.miProfileChangeUserName.Name = "miProfileChangeUserName";
            this.localizer.SetPropertyName(this.miProfileChangeUserName, "");
            this.localizer.SetResourceName(this.miProfileChangeUserName, "CtxChangeUserName");
            this.miProfileChangeUserName.Size = new System.Drawing.Size(234, 22);
            this.miProfileChangeUserName.Click += new System.EventHandler(this.miProfileChangeUserName_Click);
            // 
            // miProfileProperties
            // 
            this.miProfileProperties.Name = "miProfileProperties";
            this.localizer.SetPropertyName(this.miProfileProperties, "");
            this.localizer.SetResourceName(this.miProfileProperties, "CtxProperties");
            this.miProfileProperties.Size = new System.Drawing.Size(234, 22);
            this.miProfileProperties.Click += new System.EventHandler(this.miProfileProperties_Click);
            // 
            // localizer
            // 
            this.localizer.ResourcePrefix = "ProfileManager_";
            this.localizer.ResourceSource = "RalviRio.Client.UI";
            // 
            // btnCopyToClipboard
            // 
            this.btnCopyToClipboard.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCopyToClipboard.BackColor = System.Drawing.SystemColors.Control;
            this.btnCopyToClipboard.Image = global::RalviRio.Resources.Icons.Copy16;
            this.btnCopyToClipboard.Location = new System.Drawing.Point(411, 413);
            this.btnCopyToClipboard.Name = "btnCopyToClipboard";
            this.localizer.SetPropertyName(this.btnCopyToClipboard, "");
            this.localizer.SetResourceName(this.btnCopyToClipboard, "");
            this.btnCopyToClipboard.Size = new System.Drawing.Size(30, 25);
            this.btnCopyToClipboard.TabIndex = 2;
            this.btnCopyToClipboard.UseVisualStyleBackColor = true;
            this.btnCopyToClipboard.Click += new System.EventHandler(this.btnCopyToClipboard_Click);
            // 
            // btnRefresh
            // 
            this.btnRefresh.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnRefresh.BackColor = System.Drawing.SystemColors.Control;
            this.btnRefresh.Image = global::RalviRio.Resources.Icons.Refresh16;
            this.btnRefresh.Location = new System.Drawing.Point(447, 413);
            this.btnRefresh.Name = "btnRefresh";
            this.localizer.SetPropertyName(this.btnRefresh, "");
            this.localizer.SetResourceName(this.btnRefresh, "");
            this.btnRefresh.Size = new System.Drawing.Size(30, 25);
            this.btnRefresh.TabIndex = 3;
            this.btnRefresh.UseVisualStyleBackColor = true;
            this.btnRefresh.Click += new System.EventHandler(this.btnRefresh_Click);
            // 
            // chkAllUsers
            // 
            this.chkAllUsers.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.chkAllUsers.AutoSize = true;
            this.chkAllUsers.Location = new System.Drawing.Point(4, 418);
            this.chkAllUsers.Name = "chkAllUsers";
            this.localizer.SetPropertyName(this.chkAllUsers, "");
            this.localizer.SetResourceName(this.chkAllUsers, "AllUsers");
            this.chkAllUsers.Size = new System.Drawing.Size(80, 17);
            this.chkAllUsers.TabIndex = 1;
            this.chkAllUsers.UseVisualStyleBackColor = true;
            this.chkAllUsers.CheckedChanged += new System.EventHandler(this.chkAllUsers_CheckedChanged);
            // 
            // btnProfileCommands
            // 
            this.btnProfileCommands.BackColor = System.Drawing.SystemColors.Control;
            this.btnProfileCommands.DropDown = this.profileContextMenu;
            this.btnProfileCommands.Image = global::RalviRio.Resources.Icons.ArrowDown11x4;
            this.btnProfileCommands.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnProfileCommands.Location = new System.Drawing.Point(146, 140);
            this.btnProfileCommands.Name = "btnProfileCommands";
            this.localizer.SetPropertyName(this.btnProfileCommands, "");
            this.localizer.SetResourceName(this.btnProfileCommands, "Commands");
            this.btnProfileCommands.Size = new System.Drawing.Size(85, 23);
            this.btnProfileCommands.TabIndex = 1;
            this.btnProfileCommands.UseVisualStyleBackColor = true;
            // 
            // btnProfileProperties
            // 
            this.btnProfileProperties.BackColor = System.Drawing.SystemColors.Control;
            this.btnProfileProperties.Location = new System.Drawing.Point(31, 140);
            this.btnProfileProperties.Name = "btnProfileProperties";
            this.localizer.SetPropertyName(this.btnProfileProperties, "");
            this.localizer.SetResourceName(this.btnProfileProperties, "Properties");
            this.btnProfileProperties.Size = new System.Drawing.Size(109, 23);
            this.btnProfileProperties.TabIndex = 0;
            this.btnProfileProperties.UseVisualStyleBackColor = true;
            this.btnProfileProperties.Click += new System.EventHandler(this.btnProfileProperties_Click);
            // 
            // pictureBox
            // 
            this.pictureBox.Location = new System.Drawing.Point(16, 10);
            this.pictureBox.Name = "pictureBox";
            this.localizer.SetPropertyName(this.pictureBox, "");
            this.localizer.SetResourceName(this.pictureBox, "");
            this.pictureBox.Size = new System.Drawing.Size(48, 48);
            this.pictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBox.TabIndex = 1;
            this.pictureBox.TabStop = false;
            // 
            // panel1
            // 
            this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel1.Controls.Add(this.grid);
            this.panel1.Controls.Add(this.profileInfoContainer);
            this.panel1.Controls.Add(this.btnRefresh);
            this.panel1.Controls.Add(this.btnCopyToClipboard);
            this.panel1.Controls.Add(this.chkAllUsers);
            this.panel1.Controls.Add(this.lblProfiles);
            this.panel1.Location = new System.Drawing.Point(77, 151);
            this.panel1.Name = "panel1";
            this.localizer.SetPropertyName(this.panel1, "");
            this.localizer.SetResourceName(this.panel1, "");
            this.panel1.Size = new System.Drawing.Size(735, 449);
            this.panel1.TabIndex = 1;
            // 
            // grid
            // 
            this.grid.AllowDrop = true;
            this.grid.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.grid.ColumnTextAligns = null;
            this.grid.ColumnWidths = "200;125;110";
            this.grid.ContextMenuStrip = this.profileContextMenu;
            this.grid.Location = new System.Drawing.Point(4, 36);
            this.grid.MultiSelect = true;
            this.grid.Name = "grid";
            this.localizer.SetPropertyName(this.grid, "");
            this.localizer.SetResourceName(this.grid, "Grid");
            this.grid.Size = new System.Drawing.Size(473, 371);
            this.grid.SmallImageList = null;
            this.grid.StateImageList = null;
            this.grid.TabIndex = 0;
            this.grid.ItemActivate += new System.EventHandler(this.grid_ItemActivate);
            this.grid.SelectedKeyChanged += new System.EventHandler(this.grid_SelectedKeyChanged);
            this.grid.DragDrop += new System.Windows.Forms.DragEventHandler(this.grid_DragDrop);
            this.grid.DragEnter += new System.Windows.Forms.DragEventHandler(this.grid_DragEnter);
            this.grid.KeyDown += new System.Windows.Forms.KeyEventHandler(this.grid_KeyDown);
            // 
            // profileInfoContainer
            // 
            this.profileInfoContainer.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.profileInfoContainer.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.profileInfoContainer.Controls.Add(this.btnProfileAllResults);
            this.profileInfoContainer.Controls.Add(this.btnProfileRun);
            this.profileInfoContainer.Controls.Add(this.lblProfileLastRun);
            this.profileInfoContainer.Controls.Add(this.btnProfileLastResultDetails);
            this.profileInfoContainer.Controls.Add(this.lblProfileLastRunTitle);
            this.profileInfoContainer.Controls.Add(this.lblProfileStatus);
            this.profileInfoContainer.Controls.Add(this.lblProfileStatusTitle);
            this.profileInfoContainer.Controls.Add(this.btnProfileCommands);
            this.profileInfoContainer.Controls.Add(this.btnProfileProperties);
            this.profileInfoContainer.Controls.Add(this.lblProfileSummaryTitle);
            this.profileInfoContainer.Controls.Add(this.lblProfileName);
            this.profileInfoContainer.Controls.Add(this.picProfile32px);
            this.profileInfoContainer.Controls.Add(this.pnlProfileSummary);
            this.profileInfoContainer.Location = new System.Drawing.Point(485, 36);
            this.profileInfoContainer.Name = "profileInfoContainer";
            this.localizer.SetPropertyName(this.profileInfoContainer, "");
            this.localizer.SetResourceName(this.profileInfoContainer, "");
            this.profileInfoContainer.Size = new System.Drawing.Size(250, 402);
            this.profileInfoContainer.TabIndex = 4;
            // 
            // btnProfileAllResults
            // 
            this.btnProfileAllResults.BackColor = System.Drawing.SystemColors.Control;
            this.btnProfileAllResults.Location = new System.Drawing.Point(122, 300);
            this.btnProfileAllResults.Name = "btnProfileAllResults";
            this.localizer.SetPropertyName(this.btnProfileAllResults, "");
            this.localizer.SetResourceName(this.btnProfileAllResults, "ProfileAllResults");
            this.btnProfileAllResults.Size = new System.Drawing.Size(109, 23);
            this.btnProfileAllResults.TabIndex = 4;
            this.btnProfileAllResults.UseVisualStyleBackColor = true;
            this.btnProfileAllResults.Click += new System.EventHandler(this.btnProfileAllResults_Click);
            // 
            // btnProfileRun
            // 
            this.btnProfileRun.BackColor = System.Drawing.SystemColors.Control;
            this.btnProfileRun.Location = new System.Drawing.Point(31, 223);
            this.btnProfileRun.Name = "btnProfileRun";
            this.localizer.SetPropertyName(this.btnProfileRun, "");
            this.localizer.SetResourceName(this.btnProfileRun, "ProfileRun");
            this.btnProfileRun.Size = new System.Drawing.Size(85, 23);
            this.btnProfileRun.TabIndex = 2;
            this.btnProfileRun.UseVisualStyleBackColor = true;
            this.btnProfileRun.Click += new System.EventHandler(this.btnProfileRun_Click);
            // 
            // lblProfileLastRun
            // 
            this.lblProfileLastRun.AutoEllipsis = true;
            this.lblProfileLastRun.AutoSize = true;
            this.lblProfileLastRun.Cursor = System.Windows.Forms.Cursors.Default;
            this.lblProfileLastRun.Location = new System.Drawing.Point(28, 280);
            this.lblProfileLastRun.MaximumSize = new System.Drawing.Size(200, 0);
            this.lblProfileLastRun.MinimumSize = new System.Drawing.Size(200, 0);
            this.lblProfileLastRun.Name = "lblProfileLastRun";
            this.localizer.SetPropertyName(this.lblProfileLastRun, "");
            this.localizer.SetResourceName(this.lblProfileLastRun, "");
            this.lblProfileLastRun.Size = new System.Drawing.Size(200, 13);
            this.lblProfileLastRun.TabIndex = 52;
            this.lblProfileLastRun.Text = "[lblProfileLastRun]";
            this.lblProfileLastRun.UseMnemonic = false;
            this.lblProfileLastRun.Click += new System.EventHandler(this.btnProfileLastRun_Click);
            // 
            // btnProfileLastResultDetails
            // 
            this.btnProfileLastResultDetails.BackColor = System.Drawing.SystemColors.Control;
            this.btnProfileLastResultDetails.Location = new System.Drawing.Point(31, 300);
            this.btnProfileLastResultDetails.Name = "btnProfileLastResultDetails";
            this.localizer.SetPropertyName(this.btnProfileLastResultDetails, "");
            this.localizer.SetResourceName(this.btnProfileLastResultDetails, "ProfileLastResultDetails");
            this.btnProfileLastResultDetails.Size = new System.Drawing.Size(85, 23);
            this.btnProfileLastResultDetails.TabIndex = 3;
            this.btnProfileLastResultDetails.UseVisualStyleBackColor = true;
            this.btnProfileLastResultDetails.Click += new System.EventHandler(this.btnProfileLastResultDetails_Click);
            // 
            // lblProfileLastRunTitle
            // 
            this.lblProfileLastRunTitle.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(51)))), ((int)(((byte)(153)))));
            this.lblProfileLastRunTitle.Location = new System.Drawing.Point(11, 252);
            this.lblProfileLastRunTitle.Name = "lblProfileLastRunTitle";
            this.localizer.SetPropertyName(this.lblProfileLastRunTitle, "");
            this.localizer.SetResourceName(this.lblProfileLastRunTitle, "ProfileLastRunTitle");
            this.lblProfileLastRunTitle.Size = new System.Drawing.Size(223, 23);
            this.lblProfileLastRunTitle.TabIndex = 51;
            // 
            // lblProfileStatus
            // 
            this.lblProfileStatus.AutoEllipsis = true;
            this.lblProfileStatus.AutoSize = true;
            this.lblProfileStatus.Cursor = System.Windows.Forms.Cursors.Default;
            this.lblProfileStatus.Location = new System.Drawing.Point(28, 199);
            this.lblProfileStatus.MaximumSize = new System.Drawing.Size(200, 0);
            this.lblProfileStatus.MinimumSize = new System.Drawing.Size(200, 0);
            this.lblProfileStatus.Name = "lblProfileStatus";
            this.localizer.SetPropertyName(this.lblProfileStatus, "");
            this.localizer.SetResourceName(this.lblProfileStatus, "");
            this.lblProfileStatus.Size = new System.Drawing.Size(200, 13);
            this.lblProfileStatus.TabIndex = 49;
            this.lblProfileStatus.Text = "[lblProfileStatus]";
            this.lblProfileStatus.UseMnemonic = false;
            // 
            // lblProfileStatusTitle
            // 
            this.lblProfileStatusTitle.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(51)))), ((int)(((byte)(153)))));
            this.lblProfileStatusTitle.Location = new System.Drawing.Point(11, 173);
            this.lblProfileStatusTitle.Name = "lblProfileStatusTitle";
            this.localizer.SetPropertyName(this.lblProfileStatusTitle, "");
            this.localizer.SetResourceName(this.lblProfileStatusTitle, "ProfileStatusTitle");
            this.lblProfileStatusTitle.Size = new System.Drawing.Size(223, 23);
            this.lblProfileStatusTitle.TabIndex = 48;
            // 
            // lblProfileSummaryTitle
            // 
            this.lblProfileSummaryTitle.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(51)))), ((int)(((byte)(153)))));
            this.lblProfileSummaryTitle.Location = new System.Drawing.Point(11, 55);
            this.lblProfileSummaryTitle.Name = "lblProfileSummaryTitle";
            this.localizer.SetPropertyName(this.lblProfileSummaryTitle, "");
            this.localizer.SetResourceName(this.lblProfileSummaryTitle, "ProfileSummaryTitle");
            this.lblProfileSummaryTitle.Size = new System.Drawing.Size(223, 23);
            this.lblProfileSummaryTitle.TabIndex = 36;
            // 
            // lblProfileName
            // 
            this.lblProfileName.AutoEllipsis = true;
            this.lblProfileName.BackColor = System.Drawing.Color.White;
            this.lblProfileName.Font = new System.Drawing.Font("Tahoma", 10F);
            this.lblProfileName.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(51)))), ((int)(((byte)(153)))));
            this.lblProfileName.Location = new System.Drawing.Point(50, 18);
            this.lblProfileName.Name = "lblProfileName";
            this.localizer.SetPropertyName(this.lblProfileName, "");
            this.localizer.SetResourceName(this.lblProfileName, "");
            this.lblProfileName.Size = new System.Drawing.Size(184, 25);
            this.lblProfileName.TabIndex = 34;
            this.lblProfileName.Text = "[Profile Name]";
            this.lblProfileName.UseMnemonic = false;
            // 
            // picProfile32px
            // 
            this.picProfile32px.Image = global::RalviRio.Resources.Icons.DataVerify32;
            this.picProfile32px.Location = new System.Drawing.Point(11, 11);
            this.picProfile32px.Name = "picProfile32px";
            this.localizer.SetPropertyName(this.picProfile32px, "");
            this.localizer.SetResourceName(this.picProfile32px, "");
            this.picProfile32px.Size = new System.Drawing.Size(32, 32);
            this.picProfile32px.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.picProfile32px.TabIndex = 33;
            this.picProfile32px.TabStop = false;
            // 
            // pnlProfileSummary
            // 
            this.pnlProfileSummary.Location = new System.Drawing.Point(31, 81);
            this.pnlProfileSummary.Name = "pnlProfileSummary";
            this.localizer.SetPropertyName(this.pnlProfileSummary, "");
            this.localizer.SetResourceName(this.pnlProfileSummary, "");
            this.pnlProfileSummary.Size = new System.Drawing.Size(200, 53);
            this.pnlProfileSummary.TabIndex = 55;
            // 
            // lblProfiles
            // 
            this.lblProfiles.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblProfiles.Font = new System.Drawing.Font("Tahoma", 10F);
            this.lblProfiles.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(51)))), ((int)(((byte)(153)))));
            this.lblProfiles.Location = new System.Drawing.Point(0, 0);
            this.lblProfiles.Name = "lblProfiles";
            this.localizer.SetPropertyName(this.lblProfiles, "");
            this.localizer.SetResourceName(this.lblProfiles, "Profiles");
            this.lblProfiles.Size = new System.Drawing.Size(735, 21);
            this.lblProfiles.TabIndex = 0;
            // 
            // lblWizards
            // 
            this.lblWizards.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblWizards.Font = new System.Drawing.Font("Tahoma", 10F);
            this.lblWizards.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(51)))), ((int)(((byte)(153)))));
            this.lblWizards.Location = new System.Drawing.Point(77, 82);
            this.lblWizards.Name = "lblWizards";
            this.localizer.SetPropertyName(this.lblWizards, "");
            this.localizer.SetResourceName(this.lblWizards, "CreateProfile");
            this.lblWizards.Size = new System.Drawing.Size(735, 21);
            this.lblWizards.TabIndex = 103;
            // 
            // lblHelpText
            // 
            this.lblHelpText.Location = new System.Drawing.Point(78, 16);
            this.lblHelpText.Name = "lblHelpText";
            this.localizer.SetPropertyName(this.lblHelpText, "");
            this.localizer.SetResourceName(this.lblHelpText, "HelpText");
            this.lblHelpText.Size = new System.Drawing.Size(609, 30);
            this.lblHelpText.TabIndex = 102;
            // 
            // lblHelpTextExportBackup
            // 
            this.lblHelpTextExportBackup.Location = new System.Drawing.Point(78, 61);
            this.lblHelpTextExportBackup.Name = "lblHelpTextExportBackup";
            this.localizer.SetPropertyName(this.lblHelpTextExportBackup, "");
            this.localizer.SetResourceName(this.lblHelpTextExportBackup, "HelpTextExportBackup");
            this.lblHelpTextExportBackup.Size = new System.Drawing.Size(609, 30);
            this.lblHelpTextExportBackup.TabIndex = 106;
            this.lblHelpTextExportBackup.Visible = false;
            // 
            // lnkTrademarks
            // 
            this.lnkTrademarks.AutoSize = true;
            this.lnkTrademarks.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.lnkTrademarks.LinkBehavior = System.Windows.Forms.LinkBehavior.AlwaysUnderline;
            this.lnkTrademarks.LinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.lnkTrademarks.Location = new System.Drawing.Point(78, 45);
            this.lnkTrademarks.Name = "lnkTrademarks";
            this.localizer.SetPropertyName(this.lnkTrademarks, "");
            this.localizer.SetResourceName(this.lnkTrademarks, "Trademarks");
            this.lnkTrademarks.Size = new System.Drawing.Size(79, 13);
            this.lnkTrademarks.TabIndex = 107;
            this.lnkTrademarks.TabStop = true;
            this.lnkTrademarks.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkTrademarks_LinkClicked);
            // 
            // progressIndicator
            // 
            this.progressIndicator.Image = global::RalviRio.Resources.Images.ProgressIndicator;
            this.progressIndicator.Location = new System.Drawing.Point(16, 127);
            this.progressIndicator.Name = "progressIndicator";
            this.localizer.SetPropertyName(this.progressIndicator, "");
            this.localizer.SetResourceName(this.progressIndicator, "");
            this.progressIndicator.Size = new System.Drawing.Size(48, 38);
            this.progressIndicator.TabIndex = 109;
            this.progressIndicator.TabStop = false;
            this.progressIndicator.Visible = false;
            // 
            // progressIndicatorTimer
            // 
            this.progressIndicatorTimer.Enabled = true;
            this.localizer.SetPropertyName(this.progressIndicatorTimer, "");
            this.localizer.SetResourceName(this.progressIndicatorTimer, "");
            this.progressIndicatorTimer.Tick += new System.EventHandler(this.progressIndicatorTimer_Tick);
            // 
            // profileStatusListUpdateTimer
            // 
            this.profileStatusListUpdateTimer.Enabled = true;
            this.profileStatusListUpdateTimer.Interval = 2500;
            this.localizer.SetPropertyName(this.profileStatusListUpdateTimer, "");
            this.localizer.SetResourceName(this.profileStatusListUpdateTimer, "");
            this.profileStatusListUpdateTimer.Tick += new System.EventHandler(this.profileStatusListUpdateTimer_Tick);
            // 
            // pnlCreateProfile
            // 
            this.pnlCreateProfile.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlCreateProfile.Location = new System.Drawing.Point(81, 117);
            this.pnlCreateProfile.Name = "pnlCreateProfile";
            this.localizer.SetPropertyName(this.pnlCreateProfile, "");
            this.localizer.SetResourceName(this.pnlCreateProfile, "");
            this.pnlCreateProfile.Size = new System.Drawing.Size(731, 16);
            this.pnlCreateProfile.TabIndex = 0;
            // 
            // pnlEmailAccountProfileWizard
            // 
            this.pnlEmailAccountProfileWizard.Controls.Add(this.btnEmailAccountAdvanced);
            this.pnlEmailAccountProfileWizard.Controls.Add(this.btnEmailAccountStart);
            this.pnlEmailAccountProfileWizard.Controls.Add(this.edtEmailAccountEmailAddress);
            this.pnlEmailAccountProfileWizard.Controls.Add(this.lblEmailAccountHelpText);
            this.pnlEmailAccountProfileWizard.Location = new System.Drawing.Point(16, 240);
            this.pnlEmailAccountProfileWizard.Name = "pnlEmailAccountProfileWizard";
            this.localizer.SetPropertyName(this.pnlEmailAccountProfileWizard, "");
            this.localizer.SetResourceName(this.pnlEmailAccountProfileWizard, "");
            this.pnlEmailAccountProfileWizard.Size = new System.Drawing.Size(225, 112);
            this.pnlEmailAccountProfileWizard.TabIndex = 110;
            this.pnlEmailAccountProfileWizard.Visible = false;
            // 
            // btnEmailAccountAdvanced
            // 
            this.btnEmailAccountAdvanced.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnEmailAccountAdvanced.BackColor = System.Drawing.SystemColors.Control;
            this.btnEmailAccountAdvanced.DropDown = this.ctxEmailAccountAdvanced;
            this.btnEmailAccountAdvanced.Image = global::RalviRio.Resources.Icons.ArrowDown11x4;
            this.btnEmailAccountAdvanced.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnEmailAccountAdvanced.Location = new System.Drawing.Point(127, 81);
            this.btnEmailAccountAdvanced.Name = "btnEmailAccountAdvanced";
            this.localizer.SetPropertyName(this.btnEmailAccountAdvanced, "");
            this.localizer.SetResourceName(this.btnEmailAccountAdvanced, "EmailAccountAdvanced");
            this.btnEmailAccountAdvanced.Size = new System.Drawing.Size(85, 23);
            this.btnEmailAccountAdvanced.TabIndex = 2;
            this.btnEmailAccountAdvanced.UseVisualStyleBackColor = true;
            // 
            // ctxEmailAccountAdvanced
            // 
            this.ctxEmailAccountAdvanced.Name = "ctxEmailAccountAdvanced";
            this.localizer.SetPropertyName(this.ctxEmailAccountAdvanced, "");
            this.localizer.SetResourceName(this.ctxEmailAccountAdvanced, "");
            this.ctxEmailAccountAdvanced.Size = new System.Drawing.Size(61, 4);
            // 
            // btnEmailAccountStart
            // 
            this.btnEmailAccountStart.Location = new System.Drawing.Point(65, 81);
            this.btnEmailAccountStart.Name = "btnEmailAccountStart";
            this.localizer.SetPropertyName(this.btnEmailAccountStart, "");
            this.localizer.SetResourceName(this.btnEmailAccountStart, "EmailAccountStart");
            this.btnEmailAccountStart.Size = new System.Drawing.Size(56, 23);
            this.btnEmailAccountStart.TabIndex = 1;
            this.btnEmailAccountStart.UseVisualStyleBackColor = true;
            this.btnEmailAccountStart.Click += new System.EventHandler(this.btnEmailAccountStart_Click);
            // 
            // edtEmailAccountEmailAddress
            // 
            this.edtEmailAccountEmailAddress.CueBanner = "example@company.com";
            this.edtEmailAccountEmailAddress.Location = new System.Drawing.Point(0, 54);
            this.edtEmailAccountEmailAddress.Name = "edtEmailAccountEmailAddress";
            this.localizer.SetPropertyName(this.edtEmailAccountEmailAddress, "");
            this.localizer.SetResourceName(this.edtEmailAccountEmailAddress, "");
            this.edtEmailAccountEmailAddress.Size = new System.Drawing.Size(212, 21);
            this.edtEmailAccountEmailAddress.TabIndex = 0;
            this.edtEmailAccountEmailAddress.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.edtEmailAccountEmailAddress_KeyPress);
            // 
            // lblEmailAccountHelpText
            // 
            this.lblEmailAccountHelpText.Location = new System.Drawing.Point(0, 5);
            this.lblEmailAccountHelpText.Name = "lblEmailAccountHelpText";
            this.localizer.SetPropertyName(this.lblEmailAccountHelpText, "");
            this.localizer.SetResourceName(this.lblEmailAccountHelpText, "EmailAccountHelpText");
            this.lblEmailAccountHelpText.Size = new System.Drawing.Size(212, 41);
            this.lblEmailAccountHelpText.TabIndex = 0;
            // 
            // PageProfiles
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.AutoScrollMinSize = new System.Drawing.Size(750, 0);
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.pnlEmailAccountProfileWizard);
            this.Controls.Add(this.pnlCreateProfile);
            this.Controls.Add(this.progressIndicator);
            this.Controls.Add(this.lnkTrademarks);
            this.Controls.Add(this.lblWizards);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.lblHelpText);
            this.Controls.Add(this.pictureBox);
            this.Controls.Add(this.lblHelpTextExportBackup);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.Name = "PageProfiles";
            this.localizer.SetPropertyName(this, "");
            this.localizer.SetResourceName(this, "");
            this.Size = new System.Drawing.Size(825, 600);
            this.profileContextMenu.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.localizer)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grid)).EndInit();
            this.profileInfoContainer.ResumeLayout(false);
            this.profileInfoContainer.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picProfile32px)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.progressIndicator)).EndInit();
            this.pnlEmailAccountProfileWizard.ResumeLayout(false);
            this.pnlEmailAccountProfileWizard.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

		}

		#endregion

		private ContextMenuStrip profileContextMenu;
		private System.Windows.Forms.ToolStripMenuItem miProfileRun;
		private System.Windows.Forms.ToolStripSeparator separator2;
		private System.Windows.Forms.ToolStripMenuItem miProfileDelete;
		private System.Windows.Forms.ToolStripMenuItem miProfileProperties;
		private System.Windows.Forms.ToolStripSeparator separator3;
		private System.Windows.Forms.ToolStripMenuItem miProfileCut;
		private System.Windows.Forms.ToolStripMenuItem miProfileCopy;
		private System.Windows.Forms.ToolStripMenuItem miProfilePaste;
		private System.Windows.Forms.ToolStripSeparator miProfileScheduleSeparator;
		private System.Windows.Forms.ToolStripMenuItem miProfileSchedule;
		private FormLocalizer localizer;
        private RalviRio.Controls.MSButton btnProfileCommands;
        private RalviRio.Controls.MSButton btnProfileProperties;
        private RalviRio.Controls.MSCheckBox chkAllUsers;
        private System.Windows.Forms.ToolStripMenuItem miProfileRename;
        private PictureBox pictureBox;
        private RalviRio.Controls.MSLabel lblHelpText;
        private RalviRio.Controls.GroupLabel lblWizards;
        private System.Windows.Forms.Panel panel1;
        private RalviRio.Controls.GroupLabel lblProfiles;
        private RalviRio.Controls.MSButton btnCopyToClipboard;
        private RalviRio.Controls.MSButton btnRefresh;
        private System.Windows.Forms.ToolStripMenuItem miProfileChangeUserName;
        private RalviRio.Controls.MSLabel lblHelpTextExportBackup;
        private System.Windows.Forms.LinkLabel lnkTrademarks;
        private System.Windows.Forms.ToolStripSeparator miProfileSsxSeparator;
        private System.Windows.Forms.ToolStripMenuItem miProfileSsxAutomatic;
        private System.Windows.Forms.ToolStripMenuItem miProfileSsxManual;
        private System.Windows.Forms.Panel profileInfoContainer;
        private MSLabel lblProfileStatus;
        private GroupLabel lblProfileStatusTitle;
        private GroupLabel lblProfileSummaryTitle;
        private MSLabel lblProfileName;
        private PictureBox picProfile32px;
        private SimpleDataGrid grid;
        private MSLabel lblProfileLastRun;
        private MSButton btnProfileLastResultDetails;
        private GroupLabel lblProfileLastRunTitle;
        private MSButton btnProfileRun;
        private MSButton btnProfileAllResults;
        private ToolStripMenuItem miProfileOpenScheduledTasks;
        private PictureBox progressIndicator;
        private Timer progressIndicatorTimer;
        private Timer profileStatusListUpdateTimer;
        private Panel pnlProfileSummary;
        private Panel pnlCreateProfile;
        private Panel pnlEmailAccountProfileWizard;
        private MSButton btnEmailAccountAdvanced;
        private MSButton btnEmailAccountStart;
        private MSTextBox edtEmailAccountEmailAddress;
        private MSLabel lblEmailAccountHelpText;
        private ContextMenuStrip ctxEmailAccountAdvanced;
        private ToolStripMenuItem miProfileCreateShortcutOnDesktop;
        private ToolStripSeparator miProfileCreateShortcutOnDesktopSeparator;

    }
}
