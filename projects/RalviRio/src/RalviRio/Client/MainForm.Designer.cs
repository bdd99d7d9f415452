using System.Drawing;
using System.Windows.Forms;
using RalviRio.Client.MasterTree;
using RalviRio.Controls;
using RalviRio.Resources;


namespace RalviRio.Client
{
    partial class MainForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.SplitContainer splitContainer;
        private System.Windows.Forms.Panel moduleContainer;
        private ResourceLocalizer localizer;
        private System.Windows.Forms.Timer keepAliveTimer;
        private BlackHeading headingMain;
        private BlackHeading headingArchive;
        private Panel mailExplorerContainer;
        private MSToolBarButton btnGoHelp;
        private Panel collapsedMailExplorer;
        private MSLabel label1;
        private Panel separatorArchive;
        private Panel separatorMain;
        private Panel pnlStatus;
        private MSTreeView masterTreeView;
        private Panel quickSearchPanel;
        private MSButton quickSearchButton;
        private MSTextBox quickSearchTextBox;
        private ContextMenuStrip ctxArchiveFolder;
        private ToolStripMenuItem miArchiveFolderRefresh;
        private ToolStripSeparator miArchiveFolderSep1;
        private ToolStripMenuItem miArchiveFolderExport;
        private ToolStripSeparator miArchiveFolderSep2;
        private ToolStripMenuItem miArchiveFolderDelete;
        private ContextMenuStrip ctxSearchFolder;
        private ToolStripMenuItem miSearchFolderRename;
        private ToolStripMenuItem miSearchFolderDelete;
        private ToolStripMenuItem miSearchFolderExport;
        private ToolStripMenuItem miSearchFolderNewSearchQuery;
        private ToolStripMenuItem miArchiveFolderCreate;
        private ToolStripMenuItem miArchiveFolderRename;
        private ToolStripMenuItem miArchiveFolderMoveTo;
        private RalviRio.Controls.MSToolBarButton btnDebugMenu;
        private ContextMenuStrip ctxDebugMenu;
        private ToolStripMenuItem miDebugLaunchDebugger;
        private ToolStripMenuItem miArchiveFolderSearch;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.splitContainer = new System.Windows.Forms.SplitContainer();
            this.mailExplorerContainer = new System.Windows.Forms.Panel();
            this.masterTreeView = new RalviRio.Controls.MSTreeView();
            this.quickSearchPanel = new System.Windows.Forms.Panel();
            this.quickSearchButton = new RalviRio.Controls.MSButton();
            this.quickSearchTextBox = new RalviRio.Controls.MSTextBox();
            this.separatorArchive = new System.Windows.Forms.Panel();
            this.headingArchive = new RalviRio.Controls.BlackHeading();
            this.moduleContainer = new System.Windows.Forms.Panel();
            this.separatorMain = new System.Windows.Forms.Panel();
            this.headingMain = new RalviRio.Controls.BlackHeading();
            this.btnDebugMenu = new RalviRio.Controls.MSToolBarButton();
            this.btnGoHelp = new RalviRio.Controls.MSToolBarButton();
            this.localizer = new ResourceLocalizer(this.components);
            this.keepAliveTimer = new System.Windows.Forms.Timer(this.components);
            this.collapsedMailExplorer = new System.Windows.Forms.Panel();
            this.label1 = new RalviRio.Controls.MSLabel();
            this.pnlStatus = new System.Windows.Forms.Panel();
            this.ctxArchiveFolder = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.miArchiveFolderRefresh = new System.Windows.Forms.ToolStripMenuItem();
            this.miArchiveFolderSearch = new System.Windows.Forms.ToolStripMenuItem();
            this.miArchiveFolderSep1 = new System.Windows.Forms.ToolStripSeparator();
            this.miArchiveFolderExport = new System.Windows.Forms.ToolStripMenuItem();
            this.miArchiveFolderSep2 = new System.Windows.Forms.ToolStripSeparator();
            this.miArchiveFolderCreate = new System.Windows.Forms.ToolStripMenuItem();
            this.miArchiveFolderRename = new System.Windows.Forms.ToolStripMenuItem();
            this.miArchiveFolderMoveTo = new System.Windows.Forms.ToolStripMenuItem();
            this.miArchiveFolderDelete = new System.Windows.Forms.ToolStripMenuItem();
            this.ctxSearchFolder = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.miSearchFolderNewSearchQuery = new System.Windows.Forms.ToolStripMenuItem();
            this.miSearchFolderRename = new System.Windows.Forms.ToolStripMenuItem();
            this.miSearchFolderDelete = new System.Windows.Forms.ToolStripMenuItem();
            this.miSearchFolderExport = new System.Windows.Forms.ToolStripMenuItem();
            this.ctxDebugMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.miDebugLaunchDebugger = new System.Windows.Forms.ToolStripMenuItem();
            LocalizedComponent localizedComponent = new LocalizedComponent(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer)).BeginInit();
            this.splitContainer.Panel1.SuspendLayout();
            this.splitContainer.Panel2.SuspendLayout();
            this.splitContainer.SuspendLayout();
            this.mailExplorerContainer.SuspendLayout();
            this.quickSearchPanel.SuspendLayout();
            this.headingMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.localizer)).BeginInit();
            this.collapsedMailExplorer.SuspendLayout();
            this.ctxArchiveFolder.SuspendLayout();
            this.ctxSearchFolder.SuspendLayout();
            this.ctxDebugMenu.SuspendLayout();
            this.SuspendLayout();
            this.localizer.SetPropertyName(localizedComponent, "");
            this.localizer.SetResourceName(localizedComponent, "");
            // 
            // splitContainer
            // 
            this.splitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitContainer.Location = new System.Drawing.Point(33, 6);
            this.splitContainer.Name = "splitContainer";
            // 
            // splitContainer.Panel1
            // 
            this.splitContainer.Panel1.Controls.Add(this.mailExplorerContainer);
            this.splitContainer.Panel1.Controls.Add(this.separatorArchive);
            this.splitContainer.Panel1.Controls.Add(this.headingArchive);
            this.localizer.SetPropertyName(this.splitContainer.Panel1, "");
            this.localizer.SetResourceName(this.splitContainer.Panel1, "");
            // 
            // splitContainer.Panel2
            // 
            this.splitContainer.Panel2.Controls.Add(this.moduleContainer);
            this.splitContainer.Panel2.Controls.Add(this.separatorMain);
            this.splitContainer.Panel2.Controls.Add(this.headingMain);
            this.localizer.SetPropertyName(this.splitContainer.Panel2, "");
            this.localizer.SetResourceName(this.splitContainer.Panel2, "");
            this.localizer.SetPropertyName(this.splitContainer, "");
            this.localizer.SetResourceName(this.splitContainer, "");
            this.splitContainer.Size = new System.Drawing.Size(1145, 831);
            this.splitContainer.SplitterDistance = 250;
            this.splitContainer.SplitterWidth = 6;
            this.splitContainer.TabIndex = 0;
            this.splitContainer.TabStop = false;
            // 
            // mailExplorerContainer
            // 
            this.mailExplorerContainer.BackColor = System.Drawing.Color.White;
            this.mailExplorerContainer.Controls.Add(this.masterTreeView);
            this.mailExplorerContainer.Controls.Add(this.quickSearchPanel);
            this.mailExplorerContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mailExplorerContainer.Location = new System.Drawing.Point(0, 33);
            this.mailExplorerContainer.Name = "mailExplorerContainer";
            this.localizer.SetPropertyName(this.mailExplorerContainer, "");
            this.localizer.SetResourceName(this.mailExplorerContainer, "");
            this.mailExplorerContainer.Size = new System.Drawing.Size(250, 798);
            this.mailExplorerContainer.TabIndex = 1;
            // 
            // masterTreeView
            // 
            this.masterTreeView.AllowDrop = true;
            this.masterTreeView.BackColor = System.Drawing.SystemColors.Control;
            this.masterTreeView.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.masterTreeView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.masterTreeView.FullRowSelect = true;
            this.masterTreeView.HideSelection = false;
            this.masterTreeView.HotTracking = true;
            this.masterTreeView.ItemHeight = 26;
            this.masterTreeView.Location = new System.Drawing.Point(0, 27);
            this.masterTreeView.Name = "masterTreeView";
            this.localizer.SetPropertyName(this.masterTreeView, "");
            this.localizer.SetResourceName(this.masterTreeView, "");
            this.masterTreeView.ShowLines = false;
            this.masterTreeView.Size = new System.Drawing.Size(250, 771);
            this.masterTreeView.TabIndex = 1;
            this.masterTreeView.NodeActivate += new System.EventHandler<RalviRio.Controls.MSTreeView.TreeNodeActivateEventArgs>(this.masterTreeView_NodeActivate);
            this.masterTreeView.DragDrop += new System.Windows.Forms.DragEventHandler(this.masterTreeView_DragDrop);
            this.masterTreeView.DragOver += new System.Windows.Forms.DragEventHandler(this.masterTreeView_DragOver);
            this.masterTreeView.DragLeave += new System.EventHandler(this.masterTreeView_DragLeave);
            this.masterTreeView.KeyDown += new System.Windows.Forms.KeyEventHandler(this.masterTreeView_KeyDown);
            this.masterTreeView.MouseDown += new System.Windows.Forms.MouseEventHandler(this.masterTreeView_MouseDown);
            // 
            // quickSearchPanel
            // 
            this.quickSearchPanel.BackColor = System.Drawing.SystemColors.Control;
            this.quickSearchPanel.Controls.Add(this.quickSearchButton);
            this.quickSearchPanel.Controls.Add(this.quickSearchTextBox);
            this.quickSearchPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.quickSearchPanel.Location = new System.Drawing.Point(0, 0);
            this.quickSearchPanel.Name = "quickSearchPanel";
            this.localizer.SetPropertyName(this.quickSearchPanel, "");
            this.localizer.SetResourceName(this.quickSearchPanel, "");
            this.quickSearchPanel.Size = new System.Drawing.Size(250, 27);
            this.quickSearchPanel.TabIndex = 0;
            // 
            // quickSearchButton
            // 
            this.quickSearchButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.quickSearchButton.BackColor = System.Drawing.SystemColors.Control;
            this.quickSearchButton.Location = new System.Drawing.Point(195, 0);
            this.quickSearchButton.Name = "quickSearchButton";
            this.localizer.SetPropertyName(this.quickSearchButton, "");
            this.localizer.SetResourceName(this.quickSearchButton, "Search");
            this.quickSearchButton.Size = new System.Drawing.Size(55, 21);
            this.quickSearchButton.TabIndex = 1;
            this.quickSearchButton.UseVisualStyleBackColor = true;
            this.quickSearchButton.Click += new System.EventHandler(this.quickSearchButton_Click);
            // 
            // quickSearchTextBox
            // 
            this.quickSearchTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.quickSearchTextBox.CueBannerShowWhenFocused = true;
            this.quickSearchTextBox.Location = new System.Drawing.Point(0, 0);
            this.quickSearchTextBox.Name = "quickSearchTextBox";
            this.localizer.SetPropertyName(this.quickSearchTextBox, "");
            this.localizer.SetResourceName(this.quickSearchTextBox, "");
            this.quickSearchTextBox.Size = new System.Drawing.Size(189, 21);
            this.quickSearchTextBox.TabIndex = 0;
            this.quickSearchTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.quickSearchTextBox_KeyPress);
            // 
            // separatorArchive
            // 
            this.separatorArchive.Dock = System.Windows.Forms.DockStyle.Top;
            this.separatorArchive.Location = new System.Drawing.Point(0, 27);
            this.separatorArchive.Name = "separatorArchive";
            this.localizer.SetPropertyName(this.separatorArchive, "");
            this.localizer.SetResourceName(this.separatorArchive, "");
            this.separatorArchive.Size = new System.Drawing.Size(250, 6);
            this.separatorArchive.TabIndex = 4;
            // 
            // headingArchive
            // 
            this.headingArchive.Dock = System.Windows.Forms.DockStyle.Top;
            this.headingArchive.Location = new System.Drawing.Point(0, 0);
            this.headingArchive.Name = "headingArchive";
            this.localizer.SetPropertyName(this.headingArchive, "");
            this.localizer.SetResourceName(this.headingArchive, "HeadingArchive");
            this.headingArchive.Size = new System.Drawing.Size(250, 27);
            this.headingArchive.TabIndex = 0;
            this.headingArchive.DoubleClick += new System.EventHandler(this.headingArchive_DoubleClick);
            // 
            // moduleContainer
            // 
            this.moduleContainer.BackColor = System.Drawing.SystemColors.Control;
            this.moduleContainer.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.moduleContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.moduleContainer.Location = new System.Drawing.Point(0, 33);
            this.moduleContainer.Name = "moduleContainer";
            this.localizer.SetPropertyName(this.moduleContainer, "");
            this.localizer.SetResourceName(this.moduleContainer, "");
            this.moduleContainer.Size = new System.Drawing.Size(889, 798);
            this.moduleContainer.TabIndex = 0;
            // 
            // separatorMain
            // 
            this.separatorMain.Dock = System.Windows.Forms.DockStyle.Top;
            this.separatorMain.Location = new System.Drawing.Point(0, 27);
            this.separatorMain.Name = "separatorMain";
            this.localizer.SetPropertyName(this.separatorMain, "");
            this.localizer.SetResourceName(this.separatorMain, "");
            this.separatorMain.Size = new System.Drawing.Size(889, 6);
            this.separatorMain.TabIndex = 4;
            // 
            // headingMain
            // 
            this.headingMain.Controls.Add(this.btnDebugMenu);
            this.headingMain.Controls.Add(this.btnGoHelp);
            this.headingMain.Dock = System.Windows.Forms.DockStyle.Top;
            this.headingMain.Location = new System.Drawing.Point(0, 0);
            this.headingMain.Name = "headingMain";
            this.localizer.SetPropertyName(this.headingMain, "");
            this.localizer.SetResourceName(this.headingMain, "");
            this.headingMain.Size = new System.Drawing.Size(889, 27);
            this.headingMain.TabIndex = 0;
            this.headingMain.Text = "[AppName]";
            this.headingMain.Click += new System.EventHandler(this.headingMain_Click);
            // 
            // btnDebugMenu
            // 
            this.btnDebugMenu.BackColor = System.Drawing.Color.Transparent;
            this.btnDebugMenu.Dock = System.Windows.Forms.DockStyle.Right;
            this.btnDebugMenu.Image = global::RalviRio.Resources.Icons.DebugMenu16;
            this.btnDebugMenu.Location = new System.Drawing.Point(833, 0);
            this.btnDebugMenu.Name = "btnDebugMenu";
            this.localizer.SetPropertyName(this.btnDebugMenu, "");
            this.localizer.SetResourceName(this.btnDebugMenu, "");
            this.btnDebugMenu.Size = new System.Drawing.Size(28, 27);
            this.btnDebugMenu.TabIndex = 9;
            this.btnDebugMenu.TabStop = false;
            this.btnDebugMenu.Text = "msToolBarButton1";
            this.btnDebugMenu.UseVisualStyleBackColor = false;
            this.btnDebugMenu.MouseDown += new System.Windows.Forms.MouseEventHandler(this.btnDebugMenu_MouseDown);
            // 
            // btnGoHelp
            // 
            this.btnGoHelp.BackColor = System.Drawing.Color.Transparent;
            this.btnGoHelp.Dock = System.Windows.Forms.DockStyle.Right;
            this.btnGoHelp.Image = global::RalviRio.Resources.Icons.Help16;
            this.btnGoHelp.Location = new System.Drawing.Point(861, 0);
            this.btnGoHelp.Name = "btnGoHelp";
            this.localizer.SetPropertyName(this.btnGoHelp, "");
            this.localizer.SetResourceName(this.btnGoHelp, "");
            this.btnGoHelp.Size = new System.Drawing.Size(28, 27);
            this.btnGoHelp.TabIndex = 8;
            this.btnGoHelp.TabStop = false;
            this.btnGoHelp.Text = "msToolBarButton1";
            this.btnGoHelp.UseVisualStyleBackColor = false;
            this.btnGoHelp.Click += new System.EventHandler(this.btnGoHelp_Click);
            // 
            // localizer
            // 
            this.localizer.ResourcePrefix = "MainForm_";
            this.localizer.ResourceSource = "RalviRio.Client.UI";
            // 
            // keepAliveTimer
            // 
            this.keepAliveTimer.Enabled = true;
            this.keepAliveTimer.Interval = 120000;
            this.localizer.SetPropertyName(this.keepAliveTimer, "");
            this.localizer.SetResourceName(this.keepAliveTimer, "");
            this.keepAliveTimer.Tick += new System.EventHandler(this.keepAliveTimer_Tick);
            // 
            // collapsedMailExplorer
            // 
            this.collapsedMailExplorer.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(54)))), ((int)(((byte)(57)))), ((int)(((byte)(61)))));
            this.collapsedMailExplorer.Controls.Add(this.label1);
            this.collapsedMailExplorer.Dock = System.Windows.Forms.DockStyle.Left;
            this.collapsedMailExplorer.Location = new System.Drawing.Point(6, 6);
            this.collapsedMailExplorer.Name = "collapsedMailExplorer";
            this.localizer.SetPropertyName(this.collapsedMailExplorer, "");
            this.localizer.SetResourceName(this.collapsedMailExplorer, "");
            this.collapsedMailExplorer.Size = new System.Drawing.Size(27, 831);
            this.collapsedMailExplorer.TabIndex = 13;
            this.collapsedMailExplorer.Visible = false;
            this.collapsedMailExplorer.Click += new System.EventHandler(this.collapsedMailExplorer_Click);
            // 
            // label1
            // 
            this.label1.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Arial", 10F, System.Drawing.FontStyle.Bold);
            this.label1.ForeColor = System.Drawing.Color.White;
            this.label1.Location = new System.Drawing.Point(1, 407);
            this.label1.Name = "label1";
            this.localizer.SetPropertyName(this.label1, "");
            this.localizer.SetResourceName(this.label1, "");
            this.label1.Size = new System.Drawing.Size(23, 16);
            this.label1.TabIndex = 0;
            this.label1.Text = ">>";
            this.label1.Click += new System.EventHandler(this.collapsedMailExplorer_Click);
            // 
            // pnlStatus
            // 
            this.pnlStatus.BackColor = System.Drawing.Color.Transparent;
            this.pnlStatus.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlStatus.Location = new System.Drawing.Point(6, 837);
            this.pnlStatus.Name = "pnlStatus";
            this.localizer.SetPropertyName(this.pnlStatus, "");
            this.localizer.SetResourceName(this.pnlStatus, "");
            this.pnlStatus.Size = new System.Drawing.Size(1172, 18);
            this.pnlStatus.TabIndex = 14;
            this.pnlStatus.Paint += new System.Windows.Forms.PaintEventHandler(this.pnlStatus_Paint);
            // 
            // ctxArchiveFolder
            // 
            this.ctxArchiveFolder.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miArchiveFolderRefresh,
            this.miArchiveFolderSearch,
            this.miArchiveFolderSep1,
            this.miArchiveFolderExport,
            this.miArchiveFolderSep2,
            this.miArchiveFolderCreate,
            this.miArchiveFolderRename,
            this.miArchiveFolderMoveTo,
            this.miArchiveFolderDelete});
            this.ctxArchiveFolder.Name = "treeViewContextMenu";
            this.localizer.SetPropertyName(this.ctxArchiveFolder, "");
            this.localizer.SetResourceName(this.ctxArchiveFolder, "");
            this.ctxArchiveFolder.Size = new System.Drawing.Size(226, 170);
            this.ctxArchiveFolder.Closed += new System.Windows.Forms.ToolStripDropDownClosedEventHandler(this.ctxArchiveFolder_Closed);
            this.ctxArchiveFolder.Opening += new System.ComponentModel.CancelEventHandler(this.ctxArchiveFolder_Opening);
            // 
            // miArchiveFolderRefresh
            // 
            this.miArchiveFolderRefresh.Name = "miArchiveFolderRefresh";
            this.localizer.SetPropertyName(this.miArchiveFolderRefresh, "");
            this.localizer.SetResourceName(this.miArchiveFolderRefresh, "ArchiveFolderRefresh");
            this.miArchiveFolderRefresh.ShortcutKeys = System.Windows.Forms.Keys.F5;
            this.miArchiveFolderRefresh.Size = new System.Drawing.Size(225, 22);
            this.miArchiveFolderRefresh.Click += new System.EventHandler(this.miArchiveFolderRefresh_Click);
            // 
            // miArchiveFolderSearch
            // 
            this.miArchiveFolderSearch.Name = "miArchiveFolderSearch";
            this.localizer.SetPropertyName(this.miArchiveFolderSearch, "");
            this.localizer.SetResourceName(this.miArchiveFolderSearch, "ArchiveFolderSearch");
            this.miArchiveFolderSearch.Size = new System.Drawing.Size(225, 22);
            this.miArchiveFolderSearch.Click += new System.EventHandler(this.miArchiveFolderSearch_Click);
            // 
            // miArchiveFolderSep1
            // 
            this.miArchiveFolderSep1.Name = "miArchiveFolderSep1";
            this.localizer.SetPropertyName(this.miArchiveFolderSep1, "");
            this.localizer.SetResourceName(this.miArchiveFolderSep1, "");
            this.miArchiveFolderSep1.Size = new System.Drawing.Size(222, 6);
            // 
            // miArchiveFolderExport
            // 
            this.miArchiveFolderExport.Name = "miArchiveFolderExport";
            this.localizer.SetPropertyName(this.miArchiveFolderExport, "");
            this.localizer.SetResourceName(this.miArchiveFolderExport, "ArchiveFolderExport");
            this.miArchiveFolderExport.Size = new System.Drawing.Size(225, 22);
            // 
            // miArchiveFolderSep2
            // 
            this.miArchiveFolderSep2.Name = "miArchiveFolderSep2";
            this.localizer.SetPropertyName(this.miArchiveFolderSep2, "");
            this.localizer.SetResourceName(this.miArchiveFolderSep2, "");
            this.miArchiveFolderSep2.Size = new System.Drawing.Size(222, 6);
            // 
            // miArchiveFolderCreate
            // 
            this.miArchiveFolderCreate.Name = "miArchiveFolderCreate";
            this.localizer.SetPropertyName(this.miArchiveFolderCreate, "");
            this.localizer.SetResourceName(this.miArchiveFolderCreate, "ArchiveFolderCreate");
            this.miArchiveFolderCreate.Size = new System.Drawing.Size(225, 22);
            this.miArchiveFolderCreate.Click += new System.EventHandler(this.miArchiveFolderCreate_Click);
            // 
            // miArchiveFolderRename
            // 
            this.miArchiveFolderRename.Name = "miArchiveFolderRename";
            this.localizer.SetPropertyName(this.miArchiveFolderRename, "");
            this.localizer.SetResourceName(this.miArchiveFolderRename, "ArchiveFolderRename");
            this.miArchiveFolderRename.ShortcutKeys = System.Windows.Forms.Keys.F2;
            this.miArchiveFolderRename.Size = new System.Drawing.Size(225, 22);
            this.miArchiveFolderRename.Click += new System.EventHandler(this.miArchiveFolderRename_Click);
            // 
            // miArchiveFolderMoveTo
            // 
            this.miArchiveFolderMoveTo.Name = "miArchiveFolderMoveTo";
            this.localizer.SetPropertyName(this.miArchiveFolderMoveTo, "");
            this.localizer.SetResourceName(this.miArchiveFolderMoveTo, "ArchiveFolderMoveTo");
            this.miArchiveFolderMoveTo.Size = new System.Drawing.Size(225, 22);
            this.miArchiveFolderMoveTo.Click += new System.EventHandler(this.miArchiveFolderMoveTo_Click);
            // 
            // miArchiveFolderDelete
            // 
            this.miArchiveFolderDelete.Image = global::RalviRio.Resources.Icons.Delete16;
            this.miArchiveFolderDelete.ImageTransparentColor = System.Drawing.Color.Fuchsia;
            this.miArchiveFolderDelete.Name = "miArchiveFolderDelete";
            this.localizer.SetPropertyName(this.miArchiveFolderDelete, "");
            this.localizer.SetResourceName(this.miArchiveFolderDelete, "ArchiveFolderDelete");
            this.miArchiveFolderDelete.ShortcutKeys = System.Windows.Forms.Keys.Delete;
            this.miArchiveFolderDelete.Size = new System.Drawing.Size(225, 22);
            this.miArchiveFolderDelete.Click += new System.EventHandler(this.miArchiveFolderDelete_Click);
            // 
            // ctxSearchFolder
            // 
            this.ctxSearchFolder.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miSearchFolderNewSearchQuery,
            this.miSearchFolderRename,
            this.miSearchFolderDelete,
            this.miSearchFolderExport});
            this.ctxSearchFolder.Name = "ctxSearchFolder";
            this.localizer.SetPropertyName(this.ctxSearchFolder, "");
            this.localizer.SetResourceName(this.ctxSearchFolder, "");
            this.ctxSearchFolder.Size = new System.Drawing.Size(250, 92);
            this.ctxSearchFolder.Opening += new System.ComponentModel.CancelEventHandler(this.ctxSearchFolder_Opening);
            // 
            // miSearchFolderNewSearchQuery
            // 
            this.miSearchFolderNewSearchQuery.Name = "miSearchFolderNewSearchQuery";
            this.localizer.SetPropertyName(this.miSearchFolderNewSearchQuery, "");
            this.localizer.SetResourceName(this.miSearchFolderNewSearchQuery, "SearchFolderNewSearchQuery");
            this.miSearchFolderNewSearchQuery.Size = new System.Drawing.Size(249, 22);
            this.miSearchFolderNewSearchQuery.Click += new System.EventHandler(this.miSearchFolderNewSearchQuery_Click);
            // 
            // miSearchFolderRename
            // 
            this.miSearchFolderRename.Name = "miSearchFolderRename";
            this.localizer.SetPropertyName(this.miSearchFolderRename, "");
            this.localizer.SetResourceName(this.miSearchFolderRename, "SearchFolderRename");
            this.miSearchFolderRename.ShortcutKeys = System.Windows.Forms.Keys.F2;
            this.miSearchFolderRename.Size = new System.Drawing.Size(249, 22);
            this.miSearchFolderRename.Click += new System.EventHandler(this.miSearchFolderRename_Click);
            // 
            // miSearchFolderDelete
            // 
            this.miSearchFolderDelete.Name = "miSearchFolderDelete";
            this.localizer.SetPropertyName(this.miSearchFolderDelete, "");
            this.localizer.SetResourceName(this.miSearchFolderDelete, "SearchFolderDelete");
            this.miSearchFolderDelete.ShortcutKeys = System.Windows.Forms.Keys.Delete;
            this.miSearchFolderDelete.Size = new System.Drawing.Size(249, 22);
            this.miSearchFolderDelete.Click += new System.EventHandler(this.miSearchFolderDelete_Click);
            // 
            // miSearchFolderExport
            // 
            this.miSearchFolderExport.Name = "miSearchFolderExport";
            this.localizer.SetPropertyName(this.miSearchFolderExport, "");
            this.localizer.SetResourceName(this.miSearchFolderExport, "SearchFolderExport");
            this.miSearchFolderExport.Size = new System.Drawing.Size(249, 22);
            this.miSearchFolderExport.Click += new System.EventHandler(this.miSearchFolderExport_DropDownItem_Click);
            // 
            // ctxDebugMenu
            // 
            this.ctxDebugMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miDebugLaunchDebugger});
            this.ctxDebugMenu.Name = "ctxDebug";
            this.localizer.SetPropertyName(this.ctxDebugMenu, "");
            this.localizer.SetResourceName(this.ctxDebugMenu, "");
            this.ctxDebugMenu.Size = new System.Drawing.Size(169, 26);
            // 
            // miDebugLaunchDebugger
            // 
            this.miDebugLaunchDebugger.Name = "miDebugLaunchDebugger";
            this.localizer.SetPropertyName(this.miDebugLaunchDebugger, "");
            this.localizer.SetResourceName(this.miDebugLaunchDebugger, "");
            this.miDebugLaunchDebugger.Size = new System.Drawing.Size(168, 22);
            this.miDebugLaunchDebugger.Text = "Launch Debugger";
            this.miDebugLaunchDebugger.Click += new System.EventHandler(this.miDebugAttachDebugger_Click);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(1184, 861);
            this.Controls.Add(this.splitContainer);
            this.Controls.Add(this.collapsedMailExplorer);
            this.Controls.Add(this.pnlStatus);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.KeyPreview = true;
            this.MinimumSize = new System.Drawing.Size(600, 600);
            this.Name = "MainForm";
            this.Padding = new System.Windows.Forms.Padding(6);
            this.localizer.SetPropertyName(this, "");
            this.localizer.SetResourceName(this, "");
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "[Assembly Product]";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MainForm_FormClosed);
            this.Shown += new System.EventHandler(this.MainForm_Shown);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.MainForm_KeyDown);
            this.splitContainer.Panel1.ResumeLayout(false);
            this.splitContainer.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer)).EndInit();
            this.splitContainer.ResumeLayout(false);
            this.mailExplorerContainer.ResumeLayout(false);
            this.quickSearchPanel.ResumeLayout(false);
            this.quickSearchPanel.PerformLayout();
            this.headingMain.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.localizer)).EndInit();
            this.collapsedMailExplorer.ResumeLayout(false);
            this.collapsedMailExplorer.PerformLayout();
            this.ctxArchiveFolder.ResumeLayout(false);
            this.ctxSearchFolder.ResumeLayout(false);
            this.ctxDebugMenu.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
