namespace RalviRio.Client.AdminTools
{
    partial class PageStorageLocations
    {
        private System.ComponentModel.IContainer components;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ctxFileGroup = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.miFGUpgrade = new System.Windows.Forms.ToolStripMenuItem();
            this.miFGUnlock = new System.Windows.Forms.ToolStripMenuItem();
            this.miFGSepUpgrade = new System.Windows.Forms.ToolStripSeparator();
            this.miFGSetStatus = new System.Windows.Forms.ToolStripMenuItem();
            this.miFGSetCurrent = new System.Windows.Forms.ToolStripMenuItem();
            this.miFGSetNormal = new System.Windows.Forms.ToolStripMenuItem();
            this.miFGSetWriteProtected = new System.Windows.Forms.ToolStripMenuItem();
            this.miFGSetDisabled = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.miFGCompact = new System.Windows.Forms.ToolStripMenuItem();
            this.miFGVerify = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.miFGAllMaintainFSDatabases = new System.Windows.Forms.ToolStripMenuItem();
            this.miFGAllRecalculateStatistics = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.miFGRename = new System.Windows.Forms.ToolStripMenuItem();
            this.miFGDetach = new System.Windows.Forms.ToolStripMenuItem();
            this.miFGEditProperties = new System.Windows.Forms.ToolStripMenuItem();
            this.btnFGAttach = new RalviRio.Controls.MSButton();
            this.btnFGCreate = new RalviRio.Controls.MSButton();
            this.lblFileGroups = new RalviRio.Controls.GroupLabel();
            this.lblHelpText = new RalviRio.Controls.MSLabel();
            this.lblMasterDatabase = new RalviRio.Controls.GroupLabel();
            this.lblName = new RalviRio.Controls.MSLabel();
            this.localizer = new FormLocalizer(this.components);
            this.btnFGAutoCreate = new RalviRio.Controls.MSButton();
            this.ctxFileGroupM = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.miFGMCompact = new System.Windows.Forms.ToolStripMenuItem();
            this.miFGMVerify = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.miFGMAllMaintainFSDatabases = new System.Windows.Forms.ToolStripMenuItem();
            this.miFGMAllRecalculateStatistics = new System.Windows.Forms.ToolStripMenuItem();
            this.lblStorePath = new RalviRio.Controls.MSLabel();
            this.fgToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.chkGridAllColumns = new RalviRio.Controls.MSCheckBox();
            this.btnMasterChange = new RalviRio.Controls.MSButton();
            this.workingArea = new System.Windows.Forms.Panel();
            this.gridContainer = new System.Windows.Forms.Panel();
            this.grid = new RalviRio.Controls.SimpleDataGrid();
            this.separator = new System.Windows.Forms.Panel();
            this.fileGroupInfoContainer = new System.Windows.Forms.Panel();
            this.lblFGSummary4 = new RalviRio.Controls.MSLabel();
            this.lblFGError = new RalviRio.Controls.MSLabel();
            this.lblFGErrorTitle = new RalviRio.Controls.GroupLabel();
            this.btnFGMaintenance = new RalviRio.Controls.MSButton();
            this.lblFGState = new RalviRio.Controls.MSLabel();
            this.lblFGSummary3 = new RalviRio.Controls.MSLabel();
            this.lblFGSummary2 = new RalviRio.Controls.MSLabel();
            this.lblFGSummary1 = new RalviRio.Controls.MSLabel();
            this.cmbFGRequestedState = new RalviRio.Controls.MSComboBox();
            this.btnFGEditProperties = new RalviRio.Controls.MSButton();
            this.lblFGSummaryTitle = new RalviRio.Controls.GroupLabel();
            this.lblFGName = new RalviRio.Controls.MSLabel();
            this.picFGState = new System.Windows.Forms.PictureBox();
            this.msgMultiUpgradeSeparator = new System.Windows.Forms.Panel();
            this.msgMultiUpgrade = new RalviRio.Controls.MessageBoxControl();
            this.chkGridIncludeSize = new RalviRio.Controls.MSCheckBox();
            this.btnCopyToClipboard = new RalviRio.Controls.MSButton();
            this.btnRefresh = new RalviRio.Controls.MSButton();
            this.pictureBox = new System.Windows.Forms.PictureBox();
            LocalizedComponent localizedComponent = new LocalizedComponent(this.components);
            this.ctxFileGroup.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.localizer)).BeginInit();
            this.ctxFileGroupM.SuspendLayout();
            this.workingArea.SuspendLayout();
            this.gridContainer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grid)).BeginInit();
            this.fileGroupInfoContainer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picFGState)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // localizedComponent
            // 
            this.localizer.SetPropertyName(localizedComponent, "");
            this.localizer.SetResourceName(localizedComponent, "");
            // 
            // ctxFileGroup
            // 
            this.ctxFileGroup.ImageScalingSize = new System.Drawing.Size(24, 24);
            this.ctxFileGroup.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miFGUpgrade,
            this.miFGUnlock,
            this.miFGSepUpgrade,
            this.miFGSetStatus,
            this.toolStripSeparator2,
            this.miFGCompact,
            this.miFGVerify,
            this.toolStripSeparator3,
            this.miFGAllMaintainFSDatabases,
            this.miFGAllRecalculateStatistics,
            this.toolStripSeparator1,
            this.miFGRename,
            this.miFGDetach,
            this.miFGEditProperties});
            this.ctxFileGroup.Name = "ctxMaintenance";
            this.localizer.SetPropertyName(this.ctxFileGroup, "");
            this.localizer.SetResourceName(this.ctxFileGroup, "");
            this.ctxFileGroup.Size = new System.Drawing.Size(231, 248);
            // 
            // miFGUpgrade
            // 
            this.miFGUpgrade.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.miFGUpgrade.Name = "miFGUpgrade";
            this.localizer.SetPropertyName(this.miFGUpgrade, "");
            this.localizer.SetResourceName(this.miFGUpgrade, "FGUpgrade");
            this.miFGUpgrade.Size = new System.Drawing.Size(230, 22);
            this.miFGUpgrade.Click += new System.EventHandler(this.miFGUpgrade_Click);
            // 
            // miFGUnlock
            // 
            this.miFGUnlock.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.miFGUnlock.Name = "miFGUnlock";
            this.localizer.SetPropertyName(this.miFGUnlock, "");
            this.localizer.SetResourceName(this.miFGUnlock, "FGUnlock");
            this.miFGUnlock.Size = new System.Drawing.Size(230, 22);
            this.miFGUnlock.Visible = false;
            this.miFGUnlock.Click += new System.EventHandler(this.miFGUnlock_Click);
            // 
            // miFGSepUpgrade
            // 
            this.miFGSepUpgrade.Name = "miFGSepUpgrade";
            this.localizer.SetPropertyName(this.miFGSepUpgrade, "");
            this.localizer.SetResourceName(this.miFGSepUpgrade, "");
            this.miFGSepUpgrade.Size = new System.Drawing.Size(227, 6);
            // 
            // miFGSetStatus
            // 
            this.miFGSetStatus.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miFGSetCurrent,
            this.miFGSetNormal,
            this.miFGSetWriteProtected,
            this.miFGSetDisabled});
            this.miFGSetStatus.Name = "miFGSetStatus";
            this.localizer.SetPropertyName(this.miFGSetStatus, "");
            this.localizer.SetResourceName(this.miFGSetStatus, "FGSetStatus");
            this.miFGSetStatus.Size = new System.Drawing.Size(230, 22);
            // 
            // miFGSetCurrent
            // 
            this.miFGSetCurrent.Name = "miFGSetCurrent";
            this.localizer.SetPropertyName(this.miFGSetCurrent, "");
            this.localizer.SetResourceName(this.miFGSetCurrent, "FGSetCurrent");
            this.miFGSetCurrent.Size = new System.Drawing.Size(199, 22);
            this.miFGSetCurrent.Click += new System.EventHandler(this.miFGSetCurrent_Click);
            // 
            // miFGSetNormal
            // 
            this.miFGSetNormal.Name = "miFGSetNormal";
            this.localizer.SetPropertyName(this.miFGSetNormal, "");
            this.localizer.SetResourceName(this.miFGSetNormal, "FGSetNormal");
            this.miFGSetNormal.Size = new System.Drawing.Size(199, 22);
            this.miFGSetNormal.Click += new System.EventHandler(this.miFGSetNormal_Click);
            // 
            // miFGSetWriteProtected
            // 
            this.miFGSetWriteProtected.Name = "miFGSetWriteProtected";
            this.localizer.SetPropertyName(this.miFGSetWriteProtected, "");
            this.localizer.SetResourceName(this.miFGSetWriteProtected, "FGSetWriteProtected");
            this.miFGSetWriteProtected.Size = new System.Drawing.Size(199, 22);
            this.miFGSetWriteProtected.Click += new System.EventHandler(this.miFGSetWriteProtected_Click);
            // 
            // miFGSetDisabled
            // 
            this.miFGSetDisabled.Name = "miFGSetDisabled";
            this.localizer.SetPropertyName(this.miFGSetDisabled, "");
            this.localizer.SetResourceName(this.miFGSetDisabled, "FGSetDisabled");
            this.miFGSetDisabled.Size = new System.Drawing.Size(199, 22);
            this.miFGSetDisabled.Click += new System.EventHandler(this.miFGSetDisabled_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.localizer.SetPropertyName(this.toolStripSeparator2, "");
            this.localizer.SetResourceName(this.toolStripSeparator2, "");
            this.toolStripSeparator2.Size = new System.Drawing.Size(227, 6);
            // 
            // miFGCompact
            // 
            this.miFGCompact.Name = "miFGCompact";
            this.localizer.SetPropertyName(this.miFGCompact, "");
            this.localizer.SetResourceName(this.miFGCompact, "FGCompact");
            this.miFGCompact.Size = new System.Drawing.Size(230, 22);
            this.miFGCompact.Click += new System.EventHandler(this.miFGCompact_Click);
            // 
            // miFGVerify
            // 
            this.miFGVerify.Name = "miFGVerify";
            this.localizer.SetPropertyName(this.miFGVerify, "");
            this.localizer.SetResourceName(this.miFGVerify, "FGVerify");
            this.miFGVerify.Size = new System.Drawing.Size(230, 22);
            this.miFGVerify.Click += new System.EventHandler(this.miFGVerify_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.localizer.SetPropertyName(this.toolStripSeparator3, "");
            this.localizer.SetResourceName(this.toolStripSeparator3, "");
            this.toolStripSeparator3.Size = new System.Drawing.Size(227, 6);
            // 
            // miFGAllMaintainFSDatabases
            // 
            this.miFGAllMaintainFSDatabases.Name = "miFGAllMaintainFSDatabases";
            this.localizer.SetPropertyName(this.miFGAllMaintainFSDatabases, "");
            this.localizer.SetResourceName(this.miFGAllMaintainFSDatabases, "FGAllMaintainFSDatabases");
            this.miFGAllMaintainFSDatabases.Size = new System.Drawing.Size(230, 22);
            this.miFGAllMaintainFSDatabases.Click += new System.EventHandler(this.miFGAllMaintainFSDatabases_Click);
            // 
            // miFGAllRecalculateStatistics
            // 
            this.miFGAllRecalculateStatistics.Name = "miFGAllRecalculateStatistics";
            this.localizer.SetPropertyName(this.miFGAllRecalculateStatistics, "");
            this.localizer.SetResourceName(this.miFGAllRecalculateStatistics, "FGAllRecalculateStatistics");
            this.miFGAllRecalculateStatistics.Size = new System.Drawing.Size(230, 22);
            this.miFGAllRecalculateStatistics.Click += new System.EventHandler(this.miFGAllRecalculateStatistics_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.localizer.SetPropertyName(this.toolStripSeparator1, "");
            this.localizer.SetResourceName(this.toolStripSeparator1, "");
            this.toolStripSeparator1.Size = new System.Drawing.Size(227, 6);
            // 
            // miFGRename
            // 
            this.miFGRename.Name = "miFGRename";
            this.localizer.SetPropertyName(this.miFGRename, "");
            this.localizer.SetResourceName(this.miFGRename, "FGRename");
            this.miFGRename.ShortcutKeys = System.Windows.Forms.Keys.F2;
            this.miFGRename.Size = new System.Drawing.Size(230, 22);
            this.miFGRename.Click += new System.EventHandler(this.miFGRename_Click);
            // 
            // miFGDetach
            // 
            this.miFGDetach.Name = "miFGDetach";
            this.localizer.SetPropertyName(this.miFGDetach, "");
            this.localizer.SetResourceName(this.miFGDetach, "FGDetach");
            this.miFGDetach.Size = new System.Drawing.Size(230, 22);
            this.miFGDetach.Click += new System.EventHandler(this.miFGDetach_Click);
            // 
            // miFGEditProperties
            // 
            this.miFGEditProperties.Name = "miFGEditProperties";
            this.localizer.SetPropertyName(this.miFGEditProperties, "");
            this.localizer.SetResourceName(this.miFGEditProperties, "FGEditProperties");
            this.miFGEditProperties.Size = new System.Drawing.Size(230, 22);
            this.miFGEditProperties.Click += new System.EventHandler(this.miFGProperties_Click);
            // 
            // btnFGAttach
            // 
            this.btnFGAttach.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnFGAttach.BackColor = System.Drawing.SystemColors.Control;
            this.btnFGAttach.Location = new System.Drawing.Point(331, 538);
            this.btnFGAttach.Name = "btnFGAttach";
            this.localizer.SetPropertyName(this.btnFGAttach, "");
            this.localizer.SetResourceName(this.btnFGAttach, "FGAttach");
            this.btnFGAttach.Size = new System.Drawing.Size(88, 23);
            this.btnFGAttach.TabIndex = 4;
            this.btnFGAttach.UseVisualStyleBackColor = true;
            this.btnFGAttach.Click += new System.EventHandler(this.btnFGAttach_Click);
            // 
            // btnFGCreate
            // 
            this.btnFGCreate.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnFGCreate.BackColor = System.Drawing.SystemColors.Control;
            this.btnFGCreate.Location = new System.Drawing.Point(81, 538);
            this.btnFGCreate.Name = "btnFGCreate";
            this.localizer.SetPropertyName(this.btnFGCreate, "");
            this.localizer.SetResourceName(this.btnFGCreate, "FGCreate");
            this.btnFGCreate.Size = new System.Drawing.Size(88, 23);
            this.btnFGCreate.TabIndex = 2;
            this.btnFGCreate.UseVisualStyleBackColor = true;
            this.btnFGCreate.Click += new System.EventHandler(this.btnFGCreate_Click);
            // 
            // lblFileGroups
            // 
            this.lblFileGroups.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.lblFileGroups.Font = new System.Drawing.Font("Tahoma", 10F);
            this.lblFileGroups.ForeColor = System.Drawing.Color.FromArgb(0, 51, 153);
            this.lblFileGroups.Location = new System.Drawing.Point(77, 162);
            this.lblFileGroups.Name = "lblFileGroups";
            this.localizer.SetPropertyName(this.lblFileGroups, "");
            this.localizer.SetResourceName(this.lblFileGroups, "FileGroups");
            this.lblFileGroups.Size = new System.Drawing.Size(824, 21);
            this.lblFileGroups.TabIndex = 27;
            // 
            // lblHelpText
            // 
            this.lblHelpText.Location = new System.Drawing.Point(78, 16);
            this.lblHelpText.Name = "lblHelpText";
            this.localizer.SetPropertyName(this.lblHelpText, "");
            this.localizer.SetResourceName(this.lblHelpText, "HelpText");
            this.lblHelpText.Size = new System.Drawing.Size(609, 46);
            this.lblHelpText.TabIndex = 26;
            // 
            // lblMasterDatabase
            // 
            this.lblMasterDatabase.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.lblMasterDatabase.Font = new System.Drawing.Font("Tahoma", 10F);
            this.lblMasterDatabase.ForeColor = System.Drawing.Color.FromArgb(0, 51, 153);
            this.lblMasterDatabase.Location = new System.Drawing.Point(77, 82);
            this.lblMasterDatabase.Name = "lblMasterDatabase";
            this.localizer.SetPropertyName(this.lblMasterDatabase, "");
            this.localizer.SetResourceName(this.lblMasterDatabase, "MasterDatabase");
            this.lblMasterDatabase.Size = new System.Drawing.Size(824, 21);
            this.lblMasterDatabase.TabIndex = 25;
            // 
            // lblName
            // 
            this.lblName.AutoSize = true;
            this.lblName.Location = new System.Drawing.Point(105, 120);
            this.lblName.Name = "lblName";
            this.localizer.SetPropertyName(this.lblName, "");
            this.localizer.SetResourceName(this.lblName, "MasterDatabaseLabel");
            this.lblName.Size = new System.Drawing.Size(127, 13);
            this.lblName.TabIndex = 24;
            // 
            // localizer
            // 
            this.localizer.ResourcePrefix = "PageStorageLocations_";
            this.localizer.ResourceSource = "RalviRio.Client.AdminTools.UI";
            // 
            // btnFGAutoCreate
            // 
            this.btnFGAutoCreate.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnFGAutoCreate.BackColor = System.Drawing.SystemColors.Control;
            this.btnFGAutoCreate.Location = new System.Drawing.Point(175, 538);
            this.btnFGAutoCreate.Name = "btnFGAutoCreate";
            this.localizer.SetPropertyName(this.btnFGAutoCreate, "");
            this.localizer.SetResourceName(this.btnFGAutoCreate, "FGAutoCreate");
            this.btnFGAutoCreate.Size = new System.Drawing.Size(150, 23);
            this.btnFGAutoCreate.TabIndex = 3;
            this.btnFGAutoCreate.UseVisualStyleBackColor = true;
            this.btnFGAutoCreate.Click += new System.EventHandler(this.btnFGAutoCreate_Click);
            // 
            // ctxFileGroupM
            // 
            this.ctxFileGroupM.ImageScalingSize = new System.Drawing.Size(24, 24);
            this.ctxFileGroupM.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miFGMCompact,
            this.miFGMVerify,
            this.toolStripSeparator4,
            this.miFGMAllMaintainFSDatabases,
            this.miFGMAllRecalculateStatistics});
            this.ctxFileGroupM.Name = "ctxMaintenance";
            this.localizer.SetPropertyName(this.ctxFileGroupM, "");
            this.localizer.SetResourceName(this.ctxFileGroupM, "");
            this.ctxFileGroupM.Size = new System.Drawing.Size(256, 98);
            // 
            // miFGMCompact
            // 
            this.miFGMCompact.Name = "miFGMCompact";
            this.localizer.SetPropertyName(this.miFGMCompact, "");
            this.localizer.SetResourceName(this.miFGMCompact, "FGCompact");
            this.miFGMCompact.Size = new System.Drawing.Size(255, 22);
            this.miFGMCompact.Click += new System.EventHandler(this.miFGMCompact_Click);
            // 
            // miFGMVerify
            // 
            this.miFGMVerify.Name = "miFGMVerify";
            this.localizer.SetPropertyName(this.miFGMVerify, "");
            this.localizer.SetResourceName(this.miFGMVerify, "FGVerify");
            this.miFGMVerify.Size = new System.Drawing.Size(255, 22);
            this.miFGMVerify.Click += new System.EventHandler(this.miFGMVerify_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.localizer.SetPropertyName(this.toolStripSeparator4, "");
            this.localizer.SetResourceName(this.toolStripSeparator4, "");
            this.toolStripSeparator4.Size = new System.Drawing.Size(252, 6);
            // 
            // miFGMAllMaintainFSDatabases
            // 
            this.miFGMAllMaintainFSDatabases.Name = "miFGMAllMaintainFSDatabases";
            this.localizer.SetPropertyName(this.miFGMAllMaintainFSDatabases, "");
            this.localizer.SetResourceName(this.miFGMAllMaintainFSDatabases, "miFGMAllMaintainFSDatabases");
            this.miFGMAllMaintainFSDatabases.Size = new System.Drawing.Size(255, 22);
            this.miFGMAllMaintainFSDatabases.Click += new System.EventHandler(this.miFGMAllMaintainFSDatabases_Click);
            // 
            // miFGMAllRecalculateStatistics
            // 
            this.miFGMAllRecalculateStatistics.Name = "miFGMAllRecalculateStatistics";
            this.localizer.SetPropertyName(this.miFGMAllRecalculateStatistics, "");
            this.localizer.SetResourceName(this.miFGMAllRecalculateStatistics, "FGAllRecalculateStatistics");
            this.miFGMAllRecalculateStatistics.Size = new System.Drawing.Size(255, 22);
            this.miFGMAllRecalculateStatistics.Click += new System.EventHandler(this.miFGMAllRecalculateStatistics_Click);
            // 
            // lblStorePath
            // 
            this.lblStorePath.AutoSize = true;
            this.lblStorePath.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.lblStorePath.Location = new System.Drawing.Point(178, 120);
            this.lblStorePath.Name = "lblStorePath";
            this.localizer.SetPropertyName(this.lblStorePath, "");
            this.localizer.SetResourceName(this.lblStorePath, "");
            this.lblStorePath.Size = new System.Drawing.Size(77, 13);
            this.lblStorePath.TabIndex = 33;
            this.lblStorePath.Text = "[Store Path]";
            this.lblStorePath.UseMnemonic = false;
            // 
            // fgToolTip
            // 
            this.fgToolTip.AutomaticDelay = 50;
            this.fgToolTip.AutoPopDelay = 2000;
            this.fgToolTip.InitialDelay = 50;
            this.localizer.SetPropertyName(this.fgToolTip, "");
            this.fgToolTip.ReshowDelay = 10;
            this.localizer.SetResourceName(this.fgToolTip, "");
            this.fgToolTip.ToolTipIcon = System.Windows.Forms.ToolTipIcon.Info;
            this.fgToolTip.ToolTipTitle = "Details";
            // 
            // chkGridAllColumns
            // 
            this.chkGridAllColumns.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.chkGridAllColumns.AutoSize = true;
            this.chkGridAllColumns.Location = new System.Drawing.Point(556, 543);
            this.chkGridAllColumns.Name = "chkGridAllColumns";
            this.localizer.SetPropertyName(this.chkGridAllColumns, "");
            this.localizer.SetResourceName(this.chkGridAllColumns, "GridAllColumns");
            this.chkGridAllColumns.Size = new System.Drawing.Size(112, 17);
            this.chkGridAllColumns.TabIndex = 6;
            this.chkGridAllColumns.UseVisualStyleBackColor = true;
            this.chkGridAllColumns.CheckedChanged += new System.EventHandler(this.chkGridAllColumns_CheckedChanged);
            // 
            // btnMasterChange
            // 
            this.btnMasterChange.BackColor = System.Drawing.SystemColors.Control;
            this.btnMasterChange.Location = new System.Drawing.Point(261, 115);
            this.btnMasterChange.Name = "btnMasterChange";
            this.localizer.SetPropertyName(this.btnMasterChange, "");
            this.localizer.SetResourceName(this.btnMasterChange, "MasterChange");
            this.btnMasterChange.Size = new System.Drawing.Size(88, 23);
            this.btnMasterChange.TabIndex = 0;
            this.btnMasterChange.UseVisualStyleBackColor = true;
            this.btnMasterChange.Click += new System.EventHandler(this.btnMasterChange_Click);
            // 
            // workingArea
            // 
            this.workingArea.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.workingArea.Controls.Add(this.gridContainer);
            this.workingArea.Controls.Add(this.separator);
            this.workingArea.Controls.Add(this.fileGroupInfoContainer);
            this.workingArea.Controls.Add(this.msgMultiUpgradeSeparator);
            this.workingArea.Controls.Add(this.msgMultiUpgrade);
            this.workingArea.Location = new System.Drawing.Point(81, 197);
            this.workingArea.Name = "workingArea";
            this.localizer.SetPropertyName(this.workingArea, "");
            this.localizer.SetResourceName(this.workingArea, "");
            this.workingArea.Size = new System.Drawing.Size(820, 330);
            this.workingArea.TabIndex = 1;
            // 
            // gridContainer
            // 
            this.gridContainer.Controls.Add(this.grid);
            this.gridContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridContainer.Location = new System.Drawing.Point(0, 33);
            this.gridContainer.Name = "gridContainer";
            this.localizer.SetPropertyName(this.gridContainer, "");
            this.localizer.SetResourceName(this.gridContainer, "");
            this.gridContainer.Size = new System.Drawing.Size(566, 297);
            this.gridContainer.TabIndex = 0;
            // 
            // grid
            // 
            this.grid.ColumnAutoSize = false;
            this.grid.ColumnsClickable = true;
            this.grid.ColumnTextAligns = "L; L; L; R; R";
            this.grid.ColumnWidths = "80; 175; 100; 75; 95";
            this.grid.ContextMenuStrip = this.ctxFileGroup;
            this.grid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grid.Location = new System.Drawing.Point(0, 0);
            this.grid.Name = "grid";
            this.localizer.SetPropertyName(this.grid, "");
            this.localizer.SetResourceName(this.grid, "Grid");
            this.grid.Size = new System.Drawing.Size(566, 297);
            this.grid.SmallImageList = null;
            this.grid.StateImageList = null;
            this.grid.TabIndex = 2;
            this.grid.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.grid_ColumnClick);
            this.grid.SelectedKeyChanged += new System.EventHandler(this.grid_SelectedKeyChanged);
            this.grid.KeyDown += new System.Windows.Forms.KeyEventHandler(this.grid_KeyDown);
            // 
            // separator
            // 
            this.separator.Dock = System.Windows.Forms.DockStyle.Right;
            this.separator.Location = new System.Drawing.Point(566, 33);
            this.separator.Name = "separator";
            this.localizer.SetPropertyName(this.separator, "");
            this.localizer.SetResourceName(this.separator, "");
            this.separator.Size = new System.Drawing.Size(4, 297);
            this.separator.TabIndex = 1;
            // 
            // fileGroupInfoContainer
            // 
            this.fileGroupInfoContainer.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.fileGroupInfoContainer.Controls.Add(this.lblFGSummary4);
            this.fileGroupInfoContainer.Controls.Add(this.lblFGError);
            this.fileGroupInfoContainer.Controls.Add(this.lblFGErrorTitle);
            this.fileGroupInfoContainer.Controls.Add(this.btnFGMaintenance);
            this.fileGroupInfoContainer.Controls.Add(this.lblFGState);
            this.fileGroupInfoContainer.Controls.Add(this.lblFGSummary3);
            this.fileGroupInfoContainer.Controls.Add(this.lblFGSummary2);
            this.fileGroupInfoContainer.Controls.Add(this.lblFGSummary1);
            this.fileGroupInfoContainer.Controls.Add(this.cmbFGRequestedState);
            this.fileGroupInfoContainer.Controls.Add(this.btnFGEditProperties);
            this.fileGroupInfoContainer.Controls.Add(this.lblFGSummaryTitle);
            this.fileGroupInfoContainer.Controls.Add(this.lblFGName);
            this.fileGroupInfoContainer.Controls.Add(this.picFGState);
            this.fileGroupInfoContainer.Dock = System.Windows.Forms.DockStyle.Right;
            this.fileGroupInfoContainer.Location = new System.Drawing.Point(570, 33);
            this.fileGroupInfoContainer.Name = "fileGroupInfoContainer";
            this.localizer.SetPropertyName(this.fileGroupInfoContainer, "");
            this.localizer.SetResourceName(this.fileGroupInfoContainer, "");
            this.fileGroupInfoContainer.Size = new System.Drawing.Size(250, 297);
            this.fileGroupInfoContainer.TabIndex = 2;
            // 
            // lblFGSummary4
            // 
            this.lblFGSummary4.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.lblFGSummary4.AutoEllipsis = true;
            this.lblFGSummary4.Location = new System.Drawing.Point(28, 140);
            this.lblFGSummary4.Name = "lblFGSummary4";
            this.localizer.SetPropertyName(this.lblFGSummary4, "");
            this.localizer.SetResourceName(this.lblFGSummary4, "");
            this.lblFGSummary4.Size = new System.Drawing.Size(206, 16);
            this.lblFGSummary4.TabIndex = 50;
            this.lblFGSummary4.Text = "[Summary 4]";
            this.lblFGSummary4.UseMnemonic = false;
            // 
            // lblFGError
            // 
            this.lblFGError.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.lblFGError.AutoEllipsis = true;
            this.lblFGError.AutoSize = true;
            this.lblFGError.Cursor = System.Windows.Forms.Cursors.Hand;
            this.lblFGError.Location = new System.Drawing.Point(28, 277);
            this.lblFGError.MaximumSize = new System.Drawing.Size(200, 0);
            this.lblFGError.MinimumSize = new System.Drawing.Size(200, 0);
            this.lblFGError.Name = "lblFGError";
            this.localizer.SetPropertyName(this.lblFGError, "");
            this.localizer.SetResourceName(this.lblFGError, "");
            this.lblFGError.Size = new System.Drawing.Size(200, 26);
            this.lblFGError.TabIndex = 49;
            this.lblFGError.Text = "Multi-line error message. Multi-line error message. Multi-line error message.";
            this.lblFGError.UseMnemonic = false;
            this.lblFGError.Click += new System.EventHandler(this.lblFGError_Click);
            // 
            // lblFGErrorTitle
            // 
            this.lblFGErrorTitle.ForeColor = System.Drawing.Color.FromArgb(0, 51, 153);
            this.lblFGErrorTitle.Location = new System.Drawing.Point(11, 244);
            this.lblFGErrorTitle.Name = "lblFGErrorTitle";
            this.localizer.SetPropertyName(this.lblFGErrorTitle, "");
            this.localizer.SetResourceName(this.lblFGErrorTitle, "FGErrorTitle");
            this.lblFGErrorTitle.Size = new System.Drawing.Size(223, 23);
            this.lblFGErrorTitle.TabIndex = 48;
            // 
            // btnFGMaintenance
            // 
            this.btnFGMaintenance.BackColor = System.Drawing.SystemColors.Control;
            this.btnFGMaintenance.DropDown = this.ctxFileGroupM;
            this.btnFGMaintenance.Image = RalviRio.Resources.Icons.ArrowDown11x4;
            this.btnFGMaintenance.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnFGMaintenance.Location = new System.Drawing.Point(125, 207);
            this.btnFGMaintenance.Name = "btnFGMaintenance";
            this.localizer.SetPropertyName(this.btnFGMaintenance, "");
            this.localizer.SetResourceName(this.btnFGMaintenance, "FGMaintenance");
            this.btnFGMaintenance.Size = new System.Drawing.Size(99, 23);
            this.btnFGMaintenance.TabIndex = 2;
            this.btnFGMaintenance.UseVisualStyleBackColor = true;
            // 
            // lblFGState
            // 
            this.lblFGState.AutoSize = true;
            this.lblFGState.Location = new System.Drawing.Point(28, 171);
            this.lblFGState.Name = "lblFGState";
            this.localizer.SetPropertyName(this.lblFGState, "");
            this.localizer.SetResourceName(this.lblFGState, "FGState");
            this.lblFGState.Size = new System.Drawing.Size(62, 13);
            this.lblFGState.TabIndex = 46;
            // 
            // lblFGSummary3
            // 
            this.lblFGSummary3.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.lblFGSummary3.AutoEllipsis = true;
            this.lblFGSummary3.Location = new System.Drawing.Point(28, 122);
            this.lblFGSummary3.Name = "lblFGSummary3";
            this.localizer.SetPropertyName(this.lblFGSummary3, "");
            this.localizer.SetResourceName(this.lblFGSummary3, "");
            this.lblFGSummary3.Size = new System.Drawing.Size(206, 16);
            this.lblFGSummary3.TabIndex = 45;
            this.lblFGSummary3.Text = "[Summary 3]";
            this.lblFGSummary3.UseMnemonic = false;
            // 
            // lblFGSummary2
            // 
            this.lblFGSummary2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.lblFGSummary2.AutoEllipsis = true;
            this.lblFGSummary2.Location = new System.Drawing.Point(28, 105);
            this.lblFGSummary2.Name = "lblFGSummary2";
            this.localizer.SetPropertyName(this.lblFGSummary2, "");
            this.localizer.SetResourceName(this.lblFGSummary2, "");
            this.lblFGSummary2.Size = new System.Drawing.Size(206, 16);
            this.lblFGSummary2.TabIndex = 44;
            this.lblFGSummary2.Text = "[Summary 2]";
            this.lblFGSummary2.UseMnemonic = false;
            // 
            // lblFGSummary1
            // 
            this.lblFGSummary1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.lblFGSummary1.AutoEllipsis = true;
            this.lblFGSummary1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.lblFGSummary1.Location = new System.Drawing.Point(28, 88);
            this.lblFGSummary1.Name = "lblFGSummary1";
            this.localizer.SetPropertyName(this.lblFGSummary1, "");
            this.localizer.SetResourceName(this.lblFGSummary1, "");
            this.lblFGSummary1.Size = new System.Drawing.Size(206, 16);
            this.lblFGSummary1.TabIndex = 43;
            this.lblFGSummary1.Text = "[Summary 1]";
            this.lblFGSummary1.UseMnemonic = false;
            // 
            // cmbFGRequestedState
            // 
            this.cmbFGRequestedState.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbFGRequestedState.FormattingEnabled = true;
            this.cmbFGRequestedState.Location = new System.Drawing.Point(79, 168);
            this.cmbFGRequestedState.Name = "cmbFGRequestedState";
            this.localizer.SetPropertyName(this.cmbFGRequestedState, "");
            this.localizer.SetResourceName(this.cmbFGRequestedState, "");
            this.cmbFGRequestedState.Size = new System.Drawing.Size(145, 21);
            this.cmbFGRequestedState.TabIndex = 0;
            this.cmbFGRequestedState.SelectionChangeCommitted += new System.EventHandler(this.cmbFGRequestedState_SelectionChangeCommitted);
            // 
            // btnFGEditProperties
            // 
            this.btnFGEditProperties.BackColor = System.Drawing.SystemColors.Control;
            this.btnFGEditProperties.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnFGEditProperties.Location = new System.Drawing.Point(31, 207);
            this.btnFGEditProperties.Name = "btnFGEditProperties";
            this.localizer.SetPropertyName(this.btnFGEditProperties, "");
            this.localizer.SetResourceName(this.btnFGEditProperties, "FGEditProperties");
            this.btnFGEditProperties.Size = new System.Drawing.Size(88, 23);
            this.btnFGEditProperties.TabIndex = 1;
            this.btnFGEditProperties.UseVisualStyleBackColor = true;
            this.btnFGEditProperties.Click += new System.EventHandler(this.btnFGEditProperties_Click);
            // 
            // lblFGSummaryTitle
            // 
            this.lblFGSummaryTitle.ForeColor = System.Drawing.Color.FromArgb(0, 51, 153);
            this.lblFGSummaryTitle.Location = new System.Drawing.Point(11, 55);
            this.lblFGSummaryTitle.Name = "lblFGSummaryTitle";
            this.localizer.SetPropertyName(this.lblFGSummaryTitle, "");
            this.localizer.SetResourceName(this.lblFGSummaryTitle, "FGSummaryTitle");
            this.lblFGSummaryTitle.Size = new System.Drawing.Size(223, 23);
            this.lblFGSummaryTitle.TabIndex = 36;
            // 
            // lblFGName
            // 
            this.lblFGName.BackColor = System.Drawing.Color.White;
            this.lblFGName.Cursor = System.Windows.Forms.Cursors.IBeam;
            this.lblFGName.Font = new System.Drawing.Font("Tahoma", 10F);
            this.lblFGName.ForeColor = System.Drawing.Color.FromArgb(0, 51, 153);
            this.lblFGName.Location = new System.Drawing.Point(50, 11);
            this.lblFGName.Name = "lblFGName";
            this.localizer.SetPropertyName(this.lblFGName, "");
            this.localizer.SetResourceName(this.lblFGName, "");
            this.lblFGName.Size = new System.Drawing.Size(184, 32);
            this.lblFGName.TabIndex = 34;
            this.lblFGName.Text = "[File Group Name]";
            this.lblFGName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblFGName.UseMnemonic = false;
            this.lblFGName.Click += new System.EventHandler(this.lblFGName_Click);
            this.lblFGName.MouseEnter += new System.EventHandler(this.lblFGName_MouseEnter);
            this.lblFGName.MouseLeave += new System.EventHandler(this.lblFGName_MouseLeave);
            // 
            // picFGState
            // 
            this.picFGState.Image = RalviRio.Resources.Icons.DataVerify32;
            this.picFGState.Location = new System.Drawing.Point(11, 11);
            this.picFGState.Name = "picFGState";
            this.localizer.SetPropertyName(this.picFGState, "");
            this.localizer.SetResourceName(this.picFGState, "");
            this.picFGState.Size = new System.Drawing.Size(32, 32);
            this.picFGState.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.picFGState.TabIndex = 33;
            this.picFGState.TabStop = false;
            // 
            // msgMultiUpgradeSeparator
            // 
            this.msgMultiUpgradeSeparator.Dock = System.Windows.Forms.DockStyle.Top;
            this.msgMultiUpgradeSeparator.Location = new System.Drawing.Point(0, 29);
            this.msgMultiUpgradeSeparator.Name = "msgMultiUpgradeSeparator";
            this.localizer.SetPropertyName(this.msgMultiUpgradeSeparator, "");
            this.localizer.SetResourceName(this.msgMultiUpgradeSeparator, "");
            this.msgMultiUpgradeSeparator.Size = new System.Drawing.Size(820, 4);
            this.msgMultiUpgradeSeparator.TabIndex = 1;
            this.msgMultiUpgradeSeparator.Visible = false;
            // 
            // msgMultiUpgrade
            // 
            this.msgMultiUpgrade.Cursor = System.Windows.Forms.Cursors.Hand;
            this.msgMultiUpgrade.Dock = System.Windows.Forms.DockStyle.Top;
            this.msgMultiUpgrade.Location = new System.Drawing.Point(0, 0);
            this.msgMultiUpgrade.Name = "msgMultiUpgrade";
            this.localizer.SetPropertyName(this.msgMultiUpgrade, "");
            this.localizer.SetResourceName(this.msgMultiUpgrade, "msgMultiUpgrade");
            this.msgMultiUpgrade.Size = new System.Drawing.Size(820, 29);
            this.msgMultiUpgrade.TabIndex = 0;
            this.msgMultiUpgrade.Visible = false;
            this.msgMultiUpgrade.Click += new System.EventHandler(this.msgMultiUpgrade_Click);
            // 
            // chkGridIncludeSize
            // 
            this.chkGridIncludeSize.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.chkGridIncludeSize.AutoSize = true;
            this.chkGridIncludeSize.Location = new System.Drawing.Point(435, 543);
            this.chkGridIncludeSize.Name = "chkGridIncludeSize";
            this.localizer.SetPropertyName(this.chkGridIncludeSize, "");
            this.localizer.SetResourceName(this.chkGridIncludeSize, "GridIncludeSize");
            this.chkGridIncludeSize.Size = new System.Drawing.Size(115, 17);
            this.chkGridIncludeSize.TabIndex = 5;
            this.chkGridIncludeSize.UseVisualStyleBackColor = true;
            this.chkGridIncludeSize.CheckedChanged += new System.EventHandler(this.chkGridIncludeSize_CheckedChanged);
            // 
            // btnCopyToClipboard
            // 
            this.btnCopyToClipboard.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCopyToClipboard.BackColor = System.Drawing.SystemColors.Control;
            this.btnCopyToClipboard.Image = RalviRio.Resources.Icons.Copy16;
            this.btnCopyToClipboard.Location = new System.Drawing.Point(835, 537);
            this.btnCopyToClipboard.Name = "btnCopyToClipboard";
            this.localizer.SetPropertyName(this.btnCopyToClipboard, "");
            this.localizer.SetResourceName(this.btnCopyToClipboard, "");
            this.btnCopyToClipboard.Size = new System.Drawing.Size(30, 25);
            this.btnCopyToClipboard.TabIndex = 7;
            this.btnCopyToClipboard.UseVisualStyleBackColor = true;
            this.btnCopyToClipboard.Click += new System.EventHandler(this.btnCopyToClipboard_Click);
            // 
            // btnRefresh
            // 
            this.btnRefresh.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnRefresh.BackColor = System.Drawing.SystemColors.Control;
            this.btnRefresh.Image = RalviRio.Resources.Icons.Refresh16;
            this.btnRefresh.Location = new System.Drawing.Point(871, 537);
            this.btnRefresh.Name = "btnRefresh";
            this.localizer.SetPropertyName(this.btnRefresh, "");
            this.localizer.SetResourceName(this.btnRefresh, "");
            this.btnRefresh.Size = new System.Drawing.Size(30, 25);
            this.btnRefresh.TabIndex = 8;
            this.btnRefresh.UseVisualStyleBackColor = true;
            this.btnRefresh.Click += new System.EventHandler(this.btnRefresh_Click);
            // 
            // pictureBox
            // 
            this.pictureBox.Image = RalviRio.Resources.Icons.DataCopy48;
            this.pictureBox.Location = new System.Drawing.Point(16, 10);
            this.pictureBox.Name = "pictureBox";
            this.localizer.SetPropertyName(this.pictureBox, "");
            this.localizer.SetResourceName(this.pictureBox, "");
            this.pictureBox.Size = new System.Drawing.Size(48, 48);
            this.pictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBox.TabIndex = 32;
            this.pictureBox.TabStop = false;
            // 
            // PageStorageLocations
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.btnCopyToClipboard);
            this.Controls.Add(this.btnRefresh);
            this.Controls.Add(this.chkGridIncludeSize);
            this.Controls.Add(this.workingArea);
            this.Controls.Add(this.btnMasterChange);
            this.Controls.Add(this.chkGridAllColumns);
            this.Controls.Add(this.lblStorePath);
            this.Controls.Add(this.pictureBox);
            this.Controls.Add(this.lblMasterDatabase);
            this.Controls.Add(this.lblHelpText);
            this.Controls.Add(this.lblName);
            this.Controls.Add(this.lblFileGroups);
            this.Controls.Add(this.btnFGCreate);
            this.Controls.Add(this.btnFGAutoCreate);
            this.Controls.Add(this.btnFGAttach);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.Name = "PageStorageLocations";
            this.localizer.SetPropertyName(this, "");
            this.localizer.SetResourceName(this, "");
            this.Size = new System.Drawing.Size(914, 573);
            this.ctxFileGroup.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.localizer)).EndInit();
            this.ctxFileGroupM.ResumeLayout(false);
            this.workingArea.ResumeLayout(false);
            this.gridContainer.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.grid)).EndInit();
            this.fileGroupInfoContainer.ResumeLayout(false);
            this.fileGroupInfoContainer.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picFGState)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private RalviRio.Controls.MSButton btnFGCreate;
        private RalviRio.Controls.GroupLabel lblFileGroups;
        private RalviRio.Controls.MSLabel lblHelpText;
        private RalviRio.Controls.GroupLabel lblMasterDatabase;
        private RalviRio.Controls.MSLabel lblName;
        private RalviRio.Controls.MSButton btnRefresh;
        private FormLocalizer localizer;
        private RalviRio.Controls.MSButton btnFGAttach;
        private System.Windows.Forms.ContextMenuStrip ctxFileGroup;
        private System.Windows.Forms.ToolStripMenuItem miFGCompact;
        private System.Windows.Forms.ToolStripMenuItem miFGVerify;
        private System.Windows.Forms.ToolStripMenuItem miFGAllRecalculateStatistics;
        private RalviRio.Controls.MSButton btnCopyToClipboard;
        private System.Windows.Forms.ToolStripMenuItem miFGUpgrade;
        private System.Windows.Forms.ToolStripSeparator miFGSepUpgrade;
        private RalviRio.Controls.MSButton btnFGAutoCreate;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem miFGDetach;
        private System.Windows.Forms.PictureBox pictureBox;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem miFGRename;
        private System.Windows.Forms.ToolStripMenuItem miFGEditProperties;
        private System.Windows.Forms.ToolTip fgToolTip;
        private System.Windows.Forms.ContextMenuStrip ctxFileGroupM;
        private System.Windows.Forms.ToolStripMenuItem miFGMCompact;
        private System.Windows.Forms.ToolStripMenuItem miFGMVerify;
        private System.Windows.Forms.ToolStripMenuItem miFGMAllRecalculateStatistics;
        private RalviRio.Controls.MSCheckBox chkGridAllColumns;
        private RalviRio.Controls.MSButton btnMasterChange;
        private RalviRio.Controls.MSLabel lblStorePath;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripMenuItem miFGAllMaintainFSDatabases;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripMenuItem miFGMAllMaintainFSDatabases;
        private System.Windows.Forms.Panel workingArea;
        private System.Windows.Forms.Panel gridContainer;
        private RalviRio.Controls.SimpleDataGrid grid;
        private System.Windows.Forms.Panel msgMultiUpgradeSeparator;
        private RalviRio.Controls.MessageBoxControl msgMultiUpgrade;
        private System.Windows.Forms.Panel fileGroupInfoContainer;
        private RalviRio.Controls.MSLabel lblFGError;
        private RalviRio.Controls.GroupLabel lblFGErrorTitle;
        private RalviRio.Controls.MSButton btnFGMaintenance;
        private RalviRio.Controls.MSLabel lblFGState;
        private RalviRio.Controls.MSLabel lblFGSummary3;
        private RalviRio.Controls.MSLabel lblFGSummary2;
        private RalviRio.Controls.MSLabel lblFGSummary1;
        private RalviRio.Controls.MSComboBox cmbFGRequestedState;
        private RalviRio.Controls.MSButton btnFGEditProperties;
        private RalviRio.Controls.GroupLabel lblFGSummaryTitle;
        private RalviRio.Controls.MSLabel lblFGName;
        private System.Windows.Forms.PictureBox picFGState;
        private System.Windows.Forms.Panel separator;
        private RalviRio.Controls.MSCheckBox chkGridIncludeSize;
        private RalviRio.Controls.MSLabel lblFGSummary4;
        private System.Windows.Forms.ToolStripMenuItem miFGSetStatus;
        private System.Windows.Forms.ToolStripMenuItem miFGSetCurrent;
        private System.Windows.Forms.ToolStripMenuItem miFGSetNormal;
        private System.Windows.Forms.ToolStripMenuItem miFGSetWriteProtected;
        private System.Windows.Forms.ToolStripMenuItem miFGSetDisabled;
        private System.Windows.Forms.ToolStripMenuItem miFGUnlock;
    }
}
