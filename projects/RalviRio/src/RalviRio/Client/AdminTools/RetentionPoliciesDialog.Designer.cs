namespace RalviRio.Client.AdminTools
{
  partial class RetentionPoliciesDialog
  {
    private System.ComponentModel.IContainer components = null;
    private RalviRio.Controls.MSLabel lblTitle;
    private RalviRio.Controls.MSLabel lblCurrent;
    private RalviRio.Controls.MSPictureBox msPictureBox1;
    private System.Windows.Forms.NumericUpDown updown;
    private RalviRio.Controls.MSButton btnCancel;
    private RalviRio.Controls.MSButton btnOK;
    private RalviRio.Controls.MSButton btnHelp;
    private FormLocalizer localizer;
    private RalviRio.Controls.MSButton btnCopyToClipboard;
    private RalviRio.Controls.MSButton btnNewPolicy;
    private System.Windows.Forms.ContextMenuStrip cmRetentionPolicies;
    private System.Windows.Forms.ToolStripMenuItem miMoveUpPolicy;
    private System.Windows.Forms.ToolStripMenuItem miMoveDownPolicy;
    private System.Windows.Forms.ToolStripMenuItem miPolicyEnabled;
    private System.Windows.Forms.ToolStripSeparator miFirstSeparator;
    private System.Windows.Forms.ToolStripSeparator miSecondSeparator;
    private System.Windows.Forms.ToolStripSeparator miThirdSeparator;
    private System.Windows.Forms.ToolStripMenuItem miCutPolicy;
    private System.Windows.Forms.ToolStripMenuItem miCopyPolicy;
    private System.Windows.Forms.ToolStripMenuItem miPastePolicy;
    private System.Windows.Forms.ToolStripMenuItem miDeletePolicy;
    private System.Windows.Forms.ToolStripMenuItem miRenamePolicy;
    private RalviRio.Controls.GroupLabel groupLabel1;
    private RalviRio.Controls.GroupLabel groupLabel2;
    private RalviRio.Controls.SimpleDataGrid grid;
    private System.Windows.Forms.Panel retentionPoliciesInfoContainer;
    private System.Windows.Forms.Label lblRetentionPoliciesDescription;
    private RalviRio.Controls.GroupLabel lblPolicies;
    private RalviRio.Controls.GroupLabel lblPolicySummary;
    private RalviRio.Controls.GroupLabel lblPolicyStatusTitle;
    private System.Windows.Forms.Label lblPolicyStatus;
    private RalviRio.Controls.MSButton btnRetentionPoliciesCommands;
    private RalviRio.Controls.MSButton btnRetentionPoliciesProperties;
    private System.Windows.Forms.ToolStripMenuItem miPolicyProperties;
    private RalviRio.Controls.MSLabel lblPolicyNameAsTitle;
    private RalviRio.Controls.GroupLabel bottomSeparator1;
    private System.Windows.Forms.Panel containerPanel;
    private RalviRio.Controls.GroupLabel lblPolicyPriorityTitle;
    private RalviRio.Controls.MSButton btnMoveDown;
    private RalviRio.Controls.MSButton btnMoveUp;
    private RalviRio.Controls.MSPictureBox msPictureBox2;
    private System.Windows.Forms.Panel infoInnerPanel;
    private System.Windows.Forms.Panel pnlPolicySummary;

    protected override void Dispose (bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose ();
      }
      base.Dispose (disposing);
    }

    #region Vom Windows Form-Designer generierter Code

    private void InitializeComponent ()
    {
      this.components = new System.ComponentModel.Container();
            this.lblTitle = new RalviRio.Controls.MSLabel();
            this.localizer = new FormLocalizer(this.components);
            this.lblCurrent = new RalviRio.Controls.MSLabel();
            this.cmRetentionPolicies = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.miMoveUpPolicy = new System.Windows.Forms.ToolStripMenuItem();
            this.miMoveDownPolicy = new System.Windows.Forms.ToolStripMenuItem();
            this.miFirstSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.miPolicyEnabled = new System.Windows.Forms.ToolStripMenuItem();
            this.miSecondSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.miCutPolicy = new System.Windows.Forms.ToolStripMenuItem();
            this.miCopyPolicy = new System.Windows.Forms.ToolStripMenuItem();
            this.miPastePolicy = new System.Windows.Forms.ToolStripMenuItem();
            this.miDeletePolicy = new System.Windows.Forms.ToolStripMenuItem();
            this.miThirdSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.miRenamePolicy = new System.Windows.Forms.ToolStripMenuItem();
            this.miPolicyProperties = new System.Windows.Forms.ToolStripMenuItem();
            this.lblRetentionPoliciesDescription = new System.Windows.Forms.Label();
            this.groupLabel1 = new RalviRio.Controls.GroupLabel();
            this.groupLabel2 = new RalviRio.Controls.GroupLabel();
            this.lblPolicies = new RalviRio.Controls.GroupLabel();
            this.msPictureBox1 = new RalviRio.Controls.MSPictureBox();
            this.updown = new System.Windows.Forms.NumericUpDown();
            this.btnCancel = new RalviRio.Controls.MSButton();
            this.btnOK = new RalviRio.Controls.MSButton();
            this.btnHelp = new RalviRio.Controls.MSButton();
            this.btnCopyToClipboard = new RalviRio.Controls.MSButton();
            this.btnNewPolicy = new RalviRio.Controls.MSButton();
            this.retentionPoliciesInfoContainer = new System.Windows.Forms.Panel();
            this.infoInnerPanel = new System.Windows.Forms.Panel();
            this.pnlPolicySummary = new System.Windows.Forms.Panel();
            this.lblPolicyPriorityTitle = new RalviRio.Controls.GroupLabel();
            this.btnMoveDown = new RalviRio.Controls.MSButton();
            this.btnMoveUp = new RalviRio.Controls.MSButton();
            this.msPictureBox2 = new RalviRio.Controls.MSPictureBox();
            this.lblPolicySummary = new RalviRio.Controls.GroupLabel();
            this.lblPolicyNameAsTitle = new RalviRio.Controls.MSLabel();
            this.lblPolicyStatusTitle = new RalviRio.Controls.GroupLabel();
            this.lblPolicyStatus = new System.Windows.Forms.Label();
            this.btnRetentionPoliciesProperties = new RalviRio.Controls.MSButton();
            this.btnRetentionPoliciesCommands = new RalviRio.Controls.MSButton();
            this.grid = new RalviRio.Controls.SimpleDataGrid();
            this.bottomSeparator1 = new RalviRio.Controls.GroupLabel();
            this.containerPanel = new System.Windows.Forms.Panel();
            ((System.ComponentModel.ISupportInitialize)(this.localizer)).BeginInit();
            this.cmRetentionPolicies.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.msPictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.updown)).BeginInit();
            this.retentionPoliciesInfoContainer.SuspendLayout();
            this.infoInnerPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.msPictureBox2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.grid)).BeginInit();
            this.containerPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblTitle
            // 
            this.lblTitle.AutoSize = true;
            this.lblTitle.Font = new System.Drawing.Font("Tahoma", 13F, System.Drawing.FontStyle.Bold);
            this.lblTitle.Location = new System.Drawing.Point(76, 13);
            this.lblTitle.Name = "lblTitle";
            this.localizer.SetPropertyName(this.lblTitle, "");
            this.localizer.SetResourceName(this.lblTitle, "Title");
            this.lblTitle.Size = new System.Drawing.Size(79, 22);
            this.lblTitle.TabIndex = 14;
            // 
            // localizer
            // 
            this.localizer.ResourcePrefix = "GlobalRetentionPolicyDialog_";
            this.localizer.ResourceSource = "RalviRio.Client.RetentionPolicies.UI";
            // 
            // lblCurrent
            // 
            this.lblCurrent.Location = new System.Drawing.Point(60, 84);
            this.lblCurrent.Name = "lblCurrent";
            this.localizer.SetPropertyName(this.lblCurrent, "");
            this.localizer.SetResourceName(this.lblCurrent, "");
            this.lblCurrent.Size = new System.Drawing.Size(1052, 583);
            this.lblCurrent.TabIndex = 18;
            // 
            // cmRetentionPolicies
            // 
            this.cmRetentionPolicies.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.cmRetentionPolicies.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miMoveUpPolicy,
            this.miMoveDownPolicy,
            this.miFirstSeparator,
            this.miPolicyEnabled,
            this.miSecondSeparator,
            this.miCutPolicy,
            this.miCopyPolicy,
            this.miPastePolicy,
            this.miDeletePolicy,
            this.miThirdSeparator,
            this.miRenamePolicy,
            this.miPolicyProperties});
            this.cmRetentionPolicies.Name = "cmRetentionPolicies";
            this.localizer.SetPropertyName(this.cmRetentionPolicies, "");
            this.localizer.SetResourceName(this.cmRetentionPolicies, "");
            this.cmRetentionPolicies.Size = new System.Drawing.Size(192, 220);
            // 
            // miMoveUpPolicy
            // 
            this.miMoveUpPolicy.Name = "miMoveUpPolicy";
            this.localizer.SetPropertyName(this.miMoveUpPolicy, "");
            this.localizer.SetResourceName(this.miMoveUpPolicy, "MoveUpPolicy");
            this.miMoveUpPolicy.Size = new System.Drawing.Size(191, 22);
            this.miMoveUpPolicy.Click += new System.EventHandler(this.btnMoveUpPolicy_Click);
            // 
            // miMoveDownPolicy
            // 
            this.miMoveDownPolicy.Name = "miMoveDownPolicy";
            this.localizer.SetPropertyName(this.miMoveDownPolicy, "");
            this.localizer.SetResourceName(this.miMoveDownPolicy, "MoveDownPolicy ");
            this.miMoveDownPolicy.Size = new System.Drawing.Size(191, 22);
            this.miMoveDownPolicy.Click += new System.EventHandler(this.btnMoveDownPolicy_Click);
            // 
            // miFirstSeparator
            // 
            this.miFirstSeparator.Name = "miFirstSeparator";
            this.localizer.SetPropertyName(this.miFirstSeparator, "");
            this.localizer.SetResourceName(this.miFirstSeparator, "");
            this.miFirstSeparator.Size = new System.Drawing.Size(188, 6);
            // 
            // miPolicyEnabled
            // 
            this.miPolicyEnabled.Name = "miPolicyEnabled";
            this.localizer.SetPropertyName(this.miPolicyEnabled, "");
            this.localizer.SetResourceName(this.miPolicyEnabled, "Enabled");
            this.miPolicyEnabled.Size = new System.Drawing.Size(191, 22);
            this.miPolicyEnabled.Click += new System.EventHandler(this.miPolicyEnabled_Click);
            // 
            // miSecondSeparator
            // 
            this.miSecondSeparator.Name = "miSecondSeparator";
            this.localizer.SetPropertyName(this.miSecondSeparator, "");
            this.localizer.SetResourceName(this.miSecondSeparator, "");
            this.miSecondSeparator.Size = new System.Drawing.Size(188, 6);
            // 
            // miCutPolicy
            // 
            this.miCutPolicy.Image = global::RalviRio.Resources.Icons.Cut16;
            this.miCutPolicy.Name = "miCutPolicy";
            this.localizer.SetPropertyName(this.miCutPolicy, "");
            this.localizer.SetResourceName(this.miCutPolicy, "CutPolicy");
            this.miCutPolicy.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.X)));
            this.miCutPolicy.Size = new System.Drawing.Size(191, 22);
            this.miCutPolicy.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.miCutPolicy.Click += new System.EventHandler(this.miCutPolicy_Click);
            // 
            // miCopyPolicy
            // 
            this.miCopyPolicy.Image = global::RalviRio.Resources.Icons.Copy16;
            this.miCopyPolicy.Name = "miCopyPolicy";
            this.localizer.SetPropertyName(this.miCopyPolicy, "");
            this.localizer.SetResourceName(this.miCopyPolicy, "miCopyPolicy");
            this.miCopyPolicy.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.C)));
            this.miCopyPolicy.Size = new System.Drawing.Size(191, 22);
            this.miCopyPolicy.Click += new System.EventHandler(this.miCopyPolicy_Click);
            // 
            // miPastePolicy
            // 
            this.miPastePolicy.Image = global::RalviRio.Resources.Icons.Paste16;
            this.miPastePolicy.Name = "miPastePolicy";
            this.localizer.SetPropertyName(this.miPastePolicy, "");
            this.localizer.SetResourceName(this.miPastePolicy, "PastePolicy");
            this.miPastePolicy.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.V)));
            this.miPastePolicy.Size = new System.Drawing.Size(191, 22);
            this.miPastePolicy.Click += new System.EventHandler(this.miPastePolicy_Click);
            // 
            // miDeletePolicy
            // 
            this.miDeletePolicy.Image = global::RalviRio.Resources.Icons.Delete16;
            this.miDeletePolicy.Name = "miDeletePolicy";
            this.localizer.SetPropertyName(this.miDeletePolicy, "");
            this.localizer.SetResourceName(this.miDeletePolicy, "DeletePolicy ");
            this.miDeletePolicy.ShortcutKeys = System.Windows.Forms.Keys.Delete;
            this.miDeletePolicy.Size = new System.Drawing.Size(191, 22);
            this.miDeletePolicy.Click += new System.EventHandler(this.miDeletePolicy_Click);
            // 
            // miThirdSeparator
            // 
            this.miThirdSeparator.Name = "miThirdSeparator";
            this.localizer.SetPropertyName(this.miThirdSeparator, "");
            this.localizer.SetResourceName(this.miThirdSeparator, "");
            this.miThirdSeparator.Size = new System.Drawing.Size(188, 6);
            // 
            // miRenamePolicy
            // 
            this.miRenamePolicy.Name = "miRenamePolicy";
            this.localizer.SetPropertyName(this.miRenamePolicy, "");
            this.localizer.SetResourceName(this.miRenamePolicy, "RenamePolicy ");
            this.miRenamePolicy.ShortcutKeys = System.Windows.Forms.Keys.F2;
            this.miRenamePolicy.Size = new System.Drawing.Size(191, 22);
            this.miRenamePolicy.Click += new System.EventHandler(this.miRenamePolicy_Click);
            // 
            // miPolicyProperties
            // 
            this.miPolicyProperties.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.miPolicyProperties.Name = "miPolicyProperties";
            this.localizer.SetPropertyName(this.miPolicyProperties, "");
            this.localizer.SetResourceName(this.miPolicyProperties, "PropertiesPolicy");
            this.miPolicyProperties.Size = new System.Drawing.Size(191, 22);
            this.miPolicyProperties.Click += new System.EventHandler(this.btnRetentionPoliciesProperties_Click);
            // 
            // lblRetentionPoliciesDescription
            // 
            this.lblRetentionPoliciesDescription.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblRetentionPoliciesDescription.Location = new System.Drawing.Point(78, 46);
            this.lblRetentionPoliciesDescription.Name = "lblRetentionPoliciesDescription";
            this.localizer.SetPropertyName(this.lblRetentionPoliciesDescription, "");
            this.localizer.SetResourceName(this.lblRetentionPoliciesDescription, "RetentionPoliciesDescription");
            this.lblRetentionPoliciesDescription.Size = new System.Drawing.Size(1025, 38);
            this.lblRetentionPoliciesDescription.TabIndex = 40;
            // 
            // groupLabel1
            // 
            this.groupLabel1.Location = new System.Drawing.Point(0, 0);
            this.groupLabel1.Name = "groupLabel1";
            this.localizer.SetPropertyName(this.groupLabel1, "");
            this.localizer.SetResourceName(this.groupLabel1, "");
            this.groupLabel1.Size = new System.Drawing.Size(0, 0);
            this.groupLabel1.TabIndex = 42;
            // 
            // groupLabel2
            // 
            this.groupLabel2.Location = new System.Drawing.Point(0, 0);
            this.groupLabel2.Name = "groupLabel2";
            this.localizer.SetPropertyName(this.groupLabel2, "");
            this.localizer.SetResourceName(this.groupLabel2, "");
            this.groupLabel2.Size = new System.Drawing.Size(0, 0);
            this.groupLabel2.TabIndex = 41;
            // 
            // lblPolicies
            // 
            this.lblPolicies.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblPolicies.Font = new System.Drawing.Font("Tahoma", 10F);
            this.lblPolicies.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(51)))), ((int)(((byte)(153)))));
            this.lblPolicies.Location = new System.Drawing.Point(78, 79);
            this.lblPolicies.Name = "lblPolicies";
            this.localizer.SetPropertyName(this.lblPolicies, "");
            this.localizer.SetResourceName(this.lblPolicies, "Policies");
            this.lblPolicies.Size = new System.Drawing.Size(1025, 29);
            this.lblPolicies.TabIndex = 108;
            // 
            // msPictureBox1
            // 
            this.msPictureBox1.Image = global::RalviRio.Resources.Icons.SymbolParagraph48;
            this.msPictureBox1.Location = new System.Drawing.Point(16, 13);
            this.msPictureBox1.Name = "msPictureBox1";
            this.localizer.SetPropertyName(this.msPictureBox1, "");
            this.localizer.SetResourceName(this.msPictureBox1, "");
            this.msPictureBox1.Size = new System.Drawing.Size(48, 48);
            this.msPictureBox1.TabIndex = 109;
            this.msPictureBox1.TabStop = false;
            // 
            // updown
            // 
            this.updown.Location = new System.Drawing.Point(0, 0);
            this.updown.Name = "updown";
            this.localizer.SetPropertyName(this.updown, "");
            this.localizer.SetResourceName(this.updown, "");
            this.updown.Size = new System.Drawing.Size(120, 20);
            this.updown.TabIndex = 0;
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.BackColor = System.Drawing.SystemColors.Control;
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(938, 677);
            this.btnCancel.Name = "btnCancel";
            this.localizer.SetPropertyName(this.btnCancel, "");
            this.localizer.SetResourceName(this.btnCancel, "Cancel");
            this.btnCancel.Size = new System.Drawing.Size(80, 23);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // btnOK
            // 
            this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOK.BackColor = System.Drawing.SystemColors.Control;
            this.btnOK.Location = new System.Drawing.Point(852, 677);
            this.btnOK.Name = "btnOK";
            this.localizer.SetPropertyName(this.btnOK, "");
            this.localizer.SetResourceName(this.btnOK, "OK");
            this.btnOK.Size = new System.Drawing.Size(80, 23);
            this.btnOK.TabIndex = 1;
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnHelp
            // 
            this.btnHelp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnHelp.BackColor = System.Drawing.SystemColors.Control;
            this.btnHelp.Location = new System.Drawing.Point(1024, 677);
            this.btnHelp.Name = "btnHelp";
            this.localizer.SetPropertyName(this.btnHelp, "");
            this.localizer.SetResourceName(this.btnHelp, "Help");
            this.btnHelp.Size = new System.Drawing.Size(80, 23);
            this.btnHelp.TabIndex = 3;
            this.btnHelp.UseVisualStyleBackColor = true;
            this.btnHelp.Click += new System.EventHandler(this.btnHelp_Click);
            // 
            // btnCopyToClipboard
            // 
            this.btnCopyToClipboard.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCopyToClipboard.BackColor = System.Drawing.SystemColors.Control;
            this.btnCopyToClipboard.Image = global::RalviRio.Resources.Icons.Copy16;
            this.btnCopyToClipboard.Location = new System.Drawing.Point(739, 519);
            this.btnCopyToClipboard.Name = "btnCopyToClipboard";
            this.localizer.SetPropertyName(this.btnCopyToClipboard, "");
            this.localizer.SetResourceName(this.btnCopyToClipboard, "");
            this.btnCopyToClipboard.Size = new System.Drawing.Size(30, 25);
            this.btnCopyToClipboard.TabIndex = 21;
            this.btnCopyToClipboard.UseVisualStyleBackColor = true;
            this.btnCopyToClipboard.Click += new System.EventHandler(this.btnCopyToClipboard_Click);
            // 
            // btnNewPolicy
            // 
            this.btnNewPolicy.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnNewPolicy.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.btnNewPolicy.Location = new System.Drawing.Point(-1, 520);
            this.btnNewPolicy.Name = "btnNewPolicy";
            this.localizer.SetPropertyName(this.btnNewPolicy, "");
            this.localizer.SetResourceName(this.btnNewPolicy, "NewPolicy");
            this.btnNewPolicy.Size = new System.Drawing.Size(93, 23);
            this.btnNewPolicy.TabIndex = 39;
            this.btnNewPolicy.UseVisualStyleBackColor = true;
            this.btnNewPolicy.Click += new System.EventHandler(this.btnNewPolicy_Click);
            // 
            // retentionPoliciesInfoContainer
            // 
            this.retentionPoliciesInfoContainer.BackColor = System.Drawing.Color.White;
            this.retentionPoliciesInfoContainer.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.retentionPoliciesInfoContainer.Controls.Add(this.infoInnerPanel);
            this.retentionPoliciesInfoContainer.Location = new System.Drawing.Point(776, 8);
            this.retentionPoliciesInfoContainer.Name = "retentionPoliciesInfoContainer";
            this.localizer.SetPropertyName(this.retentionPoliciesInfoContainer, "");
            this.localizer.SetResourceName(this.retentionPoliciesInfoContainer, "");
            this.retentionPoliciesInfoContainer.Size = new System.Drawing.Size(246, 535);
            this.retentionPoliciesInfoContainer.TabIndex = 20;
            // 
            // infoInnerPanel
            // 
            this.infoInnerPanel.Controls.Add(this.pnlPolicySummary);
            this.infoInnerPanel.Controls.Add(this.lblPolicyPriorityTitle);
            this.infoInnerPanel.Controls.Add(this.btnMoveDown);
            this.infoInnerPanel.Controls.Add(this.btnMoveUp);
            this.infoInnerPanel.Controls.Add(this.msPictureBox2);
            this.infoInnerPanel.Controls.Add(this.lblPolicySummary);
            this.infoInnerPanel.Controls.Add(this.lblPolicyNameAsTitle);
            this.infoInnerPanel.Controls.Add(this.lblPolicyStatusTitle);
            this.infoInnerPanel.Controls.Add(this.lblPolicyStatus);
            this.infoInnerPanel.Controls.Add(this.btnRetentionPoliciesProperties);
            this.infoInnerPanel.Controls.Add(this.btnRetentionPoliciesCommands);
            this.infoInnerPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.infoInnerPanel.Location = new System.Drawing.Point(0, 0);
            this.infoInnerPanel.Name = "infoInnerPanel";
            this.localizer.SetPropertyName(this.infoInnerPanel, "");
            this.localizer.SetResourceName(this.infoInnerPanel, "");
            this.infoInnerPanel.Size = new System.Drawing.Size(244, 533);
            this.infoInnerPanel.TabIndex = 63;
            // 
            // pnlPolicySummary
            // 
            this.pnlPolicySummary.Location = new System.Drawing.Point(31, 81);
            this.pnlPolicySummary.Name = "pnlPolicySummary";
            this.localizer.SetPropertyName(this.pnlPolicySummary, "");
            this.localizer.SetResourceName(this.pnlPolicySummary, "");
            this.pnlPolicySummary.Size = new System.Drawing.Size(200, 116);
            this.pnlPolicySummary.TabIndex = 115;
            // 
            // lblPolicyPriorityTitle
            // 
            this.lblPolicyPriorityTitle.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(51)))), ((int)(((byte)(153)))));
            this.lblPolicyPriorityTitle.Location = new System.Drawing.Point(11, 231);
            this.lblPolicyPriorityTitle.Name = "lblPolicyPriorityTitle";
            this.localizer.SetPropertyName(this.lblPolicyPriorityTitle, "");
            this.localizer.SetResourceName(this.lblPolicyPriorityTitle, "PolicyPriority");
            this.lblPolicyPriorityTitle.Size = new System.Drawing.Size(223, 23);
            this.lblPolicyPriorityTitle.TabIndex = 114;
            // 
            // btnMoveDown
            // 
            this.btnMoveDown.BackColor = System.Drawing.SystemColors.Control;
            this.btnMoveDown.Location = new System.Drawing.Point(134, 260);
            this.btnMoveDown.Name = "btnMoveDown";
            this.localizer.SetPropertyName(this.btnMoveDown, "");
            this.localizer.SetResourceName(this.btnMoveDown, "MoveDownPolicy ");
            this.btnMoveDown.Size = new System.Drawing.Size(97, 23);
            this.btnMoveDown.TabIndex = 59;
            this.btnMoveDown.TabStop = false;
            this.btnMoveDown.UseVisualStyleBackColor = true;
            this.btnMoveDown.Click += new System.EventHandler(this.btnMoveDownPolicy_Click);
            // 
            // btnMoveUp
            // 
            this.btnMoveUp.BackColor = System.Drawing.SystemColors.Control;
            this.btnMoveUp.Location = new System.Drawing.Point(31, 260);
            this.btnMoveUp.Name = "btnMoveUp";
            this.localizer.SetPropertyName(this.btnMoveUp, "");
            this.localizer.SetResourceName(this.btnMoveUp, "MoveUpPolicy");
            this.btnMoveUp.Size = new System.Drawing.Size(97, 23);
            this.btnMoveUp.TabIndex = 58;
            this.btnMoveUp.TabStop = false;
            this.btnMoveUp.UseVisualStyleBackColor = true;
            this.btnMoveUp.Click += new System.EventHandler(this.btnMoveUpPolicy_Click);
            // 
            // msPictureBox2
            // 
            this.msPictureBox2.Image = global::RalviRio.Resources.Icons.SymbolParagraph32;
            this.msPictureBox2.Location = new System.Drawing.Point(11, 11);
            this.msPictureBox2.Name = "msPictureBox2";
            this.localizer.SetPropertyName(this.msPictureBox2, "");
            this.localizer.SetResourceName(this.msPictureBox2, "");
            this.msPictureBox2.Size = new System.Drawing.Size(32, 32);
            this.msPictureBox2.TabIndex = 63;
            this.msPictureBox2.TabStop = false;
            // 
            // lblPolicySummary
            // 
            this.lblPolicySummary.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(51)))), ((int)(((byte)(153)))));
            this.lblPolicySummary.Location = new System.Drawing.Point(11, 55);
            this.lblPolicySummary.Name = "lblPolicySummary";
            this.localizer.SetPropertyName(this.lblPolicySummary, "");
            this.localizer.SetResourceName(this.lblPolicySummary, "PolicySummaryTitle");
            this.lblPolicySummary.Size = new System.Drawing.Size(223, 23);
            this.lblPolicySummary.TabIndex = 62;
            // 
            // lblPolicyNameAsTitle
            // 
            this.lblPolicyNameAsTitle.AutoEllipsis = true;
            this.lblPolicyNameAsTitle.BackColor = System.Drawing.Color.White;
            this.lblPolicyNameAsTitle.Font = new System.Drawing.Font("Tahoma", 10F);
            this.lblPolicyNameAsTitle.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(51)))), ((int)(((byte)(153)))));
            this.lblPolicyNameAsTitle.Location = new System.Drawing.Point(50, 18);
            this.lblPolicyNameAsTitle.Name = "lblPolicyNameAsTitle";
            this.localizer.SetPropertyName(this.lblPolicyNameAsTitle, "");
            this.localizer.SetResourceName(this.lblPolicyNameAsTitle, "");
            this.lblPolicyNameAsTitle.Size = new System.Drawing.Size(187, 23);
            this.lblPolicyNameAsTitle.TabIndex = 34;
            this.lblPolicyNameAsTitle.Text = "[Policy Name]";
            this.lblPolicyNameAsTitle.UseMnemonic = false;
            // 
            // lblPolicyStatusTitle
            // 
            this.lblPolicyStatusTitle.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(51)))), ((int)(((byte)(153)))));
            this.lblPolicyStatusTitle.Location = new System.Drawing.Point(11, 289);
            this.lblPolicyStatusTitle.Name = "lblPolicyStatusTitle";
            this.localizer.SetPropertyName(this.lblPolicyStatusTitle, "");
            this.localizer.SetResourceName(this.lblPolicyStatusTitle, "PolicyStatus");
            this.lblPolicyStatusTitle.Size = new System.Drawing.Size(223, 23);
            this.lblPolicyStatusTitle.TabIndex = 61;
            // 
            // lblPolicyStatus
            // 
            this.lblPolicyStatus.AutoSize = true;
            this.lblPolicyStatus.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblPolicyStatus.ForeColor = System.Drawing.Color.Black;
            this.lblPolicyStatus.Location = new System.Drawing.Point(28, 315);
            this.lblPolicyStatus.Name = "lblPolicyStatus";
            this.localizer.SetPropertyName(this.lblPolicyStatus, "");
            this.localizer.SetResourceName(this.lblPolicyStatus, "");
            this.lblPolicyStatus.Size = new System.Drawing.Size(75, 13);
            this.lblPolicyStatus.TabIndex = 60;
            this.lblPolicyStatus.Text = "[Policy status]";
            // 
            // btnRetentionPoliciesProperties
            // 
            this.btnRetentionPoliciesProperties.BackColor = System.Drawing.SystemColors.Control;
            this.btnRetentionPoliciesProperties.Location = new System.Drawing.Point(31, 203);
            this.btnRetentionPoliciesProperties.Name = "btnRetentionPoliciesProperties";
            this.localizer.SetPropertyName(this.btnRetentionPoliciesProperties, "");
            this.localizer.SetResourceName(this.btnRetentionPoliciesProperties, "Properties");
            this.btnRetentionPoliciesProperties.Size = new System.Drawing.Size(109, 23);
            this.btnRetentionPoliciesProperties.TabIndex = 56;
            this.btnRetentionPoliciesProperties.TabStop = false;
            this.btnRetentionPoliciesProperties.UseVisualStyleBackColor = true;
            this.btnRetentionPoliciesProperties.Click += new System.EventHandler(this.btnRetentionPoliciesProperties_Click);
            // 
            // btnRetentionPoliciesCommands
            // 
            this.btnRetentionPoliciesCommands.BackColor = System.Drawing.SystemColors.Control;
            this.btnRetentionPoliciesCommands.DropDown = this.cmRetentionPolicies;
            this.btnRetentionPoliciesCommands.Image = global::RalviRio.Resources.Icons.ArrowDown11x4;
            this.btnRetentionPoliciesCommands.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnRetentionPoliciesCommands.Location = new System.Drawing.Point(146, 203);
            this.btnRetentionPoliciesCommands.Name = "btnRetentionPoliciesCommands";
            this.localizer.SetPropertyName(this.btnRetentionPoliciesCommands, "");
            this.localizer.SetResourceName(this.btnRetentionPoliciesCommands, "Commands");
            this.btnRetentionPoliciesCommands.Size = new System.Drawing.Size(85, 23);
            this.btnRetentionPoliciesCommands.TabIndex = 57;
            this.btnRetentionPoliciesCommands.TabStop = false;
            this.btnRetentionPoliciesCommands.UseVisualStyleBackColor = true;
            // 
            // grid
            // 
            this.grid.AllowDrop = true;
            this.grid.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.grid.ColumnTextAligns = null;
            this.grid.ColumnWidths = "65;200;150;200;145;150";
            this.grid.ContextMenuStrip = this.cmRetentionPolicies;
            this.grid.Location = new System.Drawing.Point(0, 8);
            this.grid.MultiSelect = true;
            this.grid.Name = "grid";
            this.localizer.SetPropertyName(this.grid, "");
            this.localizer.SetResourceName(this.grid, "Grid");
            this.grid.Size = new System.Drawing.Size(768, 505);
            this.grid.SmallImageList = null;
            this.grid.StateImageList = null;
            this.grid.TabIndex = 21;
            this.grid.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.btnRetentionPoliciesProperties_Click);
            this.grid.ItemActivate += new System.EventHandler(this.grid_ItemActivate);
            this.grid.SelectedKeyChanged += new System.EventHandler(this.grid_rowSelected);
            // 
            // bottomSeparator1
            // 
            this.bottomSeparator1.Location = new System.Drawing.Point(-3, 549);
            this.bottomSeparator1.Name = "bottomSeparator1";
            this.localizer.SetPropertyName(this.bottomSeparator1, "");
            this.localizer.SetResourceName(this.bottomSeparator1, "");
            this.bottomSeparator1.Size = new System.Drawing.Size(1025, 10);
            this.bottomSeparator1.TabIndex = 115;
            // 
            // containerPanel
            // 
            this.containerPanel.Controls.Add(this.bottomSeparator1);
            this.containerPanel.Controls.Add(this.grid);
            this.containerPanel.Controls.Add(this.retentionPoliciesInfoContainer);
            this.containerPanel.Controls.Add(this.btnNewPolicy);
            this.containerPanel.Controls.Add(this.btnCopyToClipboard);
            this.containerPanel.Location = new System.Drawing.Point(81, 111);
            this.containerPanel.Name = "containerPanel";
            this.localizer.SetPropertyName(this.containerPanel, "");
            this.localizer.SetResourceName(this.containerPanel, "");
            this.containerPanel.Size = new System.Drawing.Size(1028, 556);
            this.containerPanel.TabIndex = 113;
            // 
            // RetentionPoliciesDialog
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.White;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(1121, 709);
            this.Controls.Add(this.containerPanel);
            this.Controls.Add(this.msPictureBox1);
            this.Controls.Add(this.lblPolicies);
            this.Controls.Add(this.lblRetentionPoliciesDescription);
            this.Controls.Add(this.groupLabel2);
            this.Controls.Add(this.groupLabel1);
            this.Controls.Add(this.lblCurrent);
            this.Controls.Add(this.btnHelp);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.lblTitle);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RetentionPoliciesDialog";
            this.Padding = new System.Windows.Forms.Padding(10);
            this.localizer.SetPropertyName(this, "");
            this.localizer.SetResourceName(this, "DialogTitle");
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            ((System.ComponentModel.ISupportInitialize)(this.localizer)).EndInit();
            this.cmRetentionPolicies.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.msPictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.updown)).EndInit();
            this.retentionPoliciesInfoContainer.ResumeLayout(false);
            this.infoInnerPanel.ResumeLayout(false);
            this.infoInnerPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.msPictureBox2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.grid)).EndInit();
            this.containerPanel.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

    }

    #endregion
  }
}
