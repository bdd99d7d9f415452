namespace RalviRio.Client.AdminTools {
    public partial class PageDirectoryServicesMDaemon : RalviRio.Controls.MSUserControl
    {
        private System.ComponentModel.IContainer components;

        private RalviRio.Controls.MSTextBox edtAppPath;

        private RalviRio.Controls.MSLabel lblAppPath;

        private RalviRio.Controls.GroupLabel lblConnection;

        private RalviRio.Controls.MSTextBox edtGroups;

        private RalviRio.Controls.GroupLabel lblSync;

        private RalviRio.Controls.GroupLabel lblAuthentication;

        private RalviRio.Controls.MSCheckBox chkIgnoreSSLPolicyErrors;

        private RalviRio.Controls.MSComboBox cmbProtocol;

        private RalviRio.Controls.MSTextBox edtHost;

        private RalviRio.Controls.MSLabel lblHost;

        private RalviRio.Controls.MSLabel lblProtocol;

        private RalviRio.Controls.MSLabel lblGroups;

        private RalviRio.Controls.MSButton btnGroupsSelect;

        private FormLocalizer localizer;

        private RalviRio.Controls.MSButton btnAppPathBrowse;

        private RalviRio.Controls.MSComboBox cmbCodePage;

        private RalviRio.Controls.MSLabel msLabel1;

        protected override void Dispose(bool disposing)
        {
            if ((disposing && (components != null)))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.lblConnection = new RalviRio.Controls.GroupLabel();
            this.edtAppPath = new RalviRio.Controls.MSTextBox();
            this.lblAppPath = new RalviRio.Controls.MSLabel();
            this.edtGroups = new RalviRio.Controls.MSTextBox();
            this.lblSync = new RalviRio.Controls.GroupLabel();
            this.lblAuthentication = new RalviRio.Controls.GroupLabel();
            this.chkIgnoreSSLPolicyErrors = new RalviRio.Controls.MSCheckBox();
            this.cmbProtocol = new RalviRio.Controls.MSComboBox();
            this.edtHost = new RalviRio.Controls.MSTextBox();
            this.lblHost = new RalviRio.Controls.MSLabel();
            this.lblProtocol = new RalviRio.Controls.MSLabel();
            this.lblGroups = new RalviRio.Controls.MSLabel();
            this.btnGroupsSelect = new RalviRio.Controls.MSButton();
            this.localizer = new FormLocalizer(this.components);
            this.btnAppPathBrowse = new RalviRio.Controls.MSButton();
            this.cmbCodePage = new RalviRio.Controls.MSComboBox();
            this.msLabel1 = new RalviRio.Controls.MSLabel();
            LocalizedComponent resources = new LocalizedComponent(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.localizer)).BeginInit();
            this.SuspendLayout();
            // 
            // localizer
            // 
            this.localizer.SetPropertyName(resources, "");
            this.localizer.SetResourceName(resources, "");
            // 
            // lblConnection
            // 
            this.lblConnection.Anchor = (System.Windows.Forms.AnchorStyles.Top | (System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right));
            this.lblConnection.Font = new System.Drawing.Font("Tahoma", 10F);
            this.lblConnection.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(51)))), ((int)(((byte)(153)))));
            this.lblConnection.Location = new System.Drawing.Point(0, 0);
            this.lblConnection.Name = "lblConnection";
            this.localizer.SetPropertyName(this.lblConnection, "");
            this.localizer.SetResourceName(this.lblConnection, "Connection");
            this.lblConnection.Size = new System.Drawing.Size(610, 20);
            this.lblConnection.TabIndex = 87;
            // 
            // edtAppPath
            // 
            this.edtAppPath.CueBannerShowWhenFocused = true;
            this.edtAppPath.Location = new System.Drawing.Point(167, 35);
            this.edtAppPath.Name = "edtAppPath";
            this.localizer.SetPropertyName(this.edtAppPath, "CueBanner");
            this.localizer.SetResourceName(this.edtAppPath, "AppPathCueBanner");
            this.edtAppPath.Size = new System.Drawing.Size(274, 21);
            this.edtAppPath.TabIndex = 0;
            // 
            // lblAppPath
            // 
            this.lblAppPath.AutoSize = true;
            this.lblAppPath.Location = new System.Drawing.Point(28, 38);
            this.lblAppPath.Name = "lblAppPath";
            this.localizer.SetPropertyName(this.lblAppPath, "");
            this.localizer.SetResourceName(this.lblAppPath, "AppPath");
            this.lblAppPath.Size = new System.Drawing.Size(64, 13);
            this.lblAppPath.TabIndex = 85;
            // 
            // edtGroups
            // 
            this.edtGroups.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.edtGroups.Location = new System.Drawing.Point(167, 140);
            this.edtGroups.Multiline = true;
            this.edtGroups.Name = "edtGroups";
            this.localizer.SetPropertyName(this.edtGroups, "");
            this.edtGroups.ReadOnly = true;
            this.localizer.SetResourceName(this.edtGroups, "");
            this.edtGroups.Size = new System.Drawing.Size(274, 58);
            this.edtGroups.TabIndex = 3;
            // 
            // lblSync
            // 
            this.lblSync.Anchor = (System.Windows.Forms.AnchorStyles.Top | (System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right));
            this.lblSync.Font = new System.Drawing.Font("Tahoma", 10F);
            this.lblSync.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(51)))), ((int)(((byte)(153)))));
            this.lblSync.Location = new System.Drawing.Point(0, 101);
            this.lblSync.Name = "lblSync";
            this.localizer.SetPropertyName(this.lblSync, "");
            this.localizer.SetResourceName(this.lblSync, "Sync");
            this.lblSync.Size = new System.Drawing.Size(610, 20);
            this.lblSync.TabIndex = 90;
            // 
            // lblAuthentication
            // 
            this.lblAuthentication.Anchor = (System.Windows.Forms.AnchorStyles.Top | (System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right));
            this.lblAuthentication.Font = new System.Drawing.Font("Tahoma", 10F);
            this.lblAuthentication.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(51)))), ((int)(((byte)(153)))));
            this.lblAuthentication.Location = new System.Drawing.Point(0, 212);
            this.lblAuthentication.Name = "lblAuthentication";
            this.localizer.SetPropertyName(this.lblAuthentication, "");
            this.localizer.SetResourceName(this.lblAuthentication, "Authentication");
            this.lblAuthentication.Size = new System.Drawing.Size(610, 20);
            this.lblAuthentication.TabIndex = 94;
            // 
            // chkIgnoreSSLPolicyErrors
            // 
            this.chkIgnoreSSLPolicyErrors.AutoSize = true;
            this.chkIgnoreSSLPolicyErrors.Location = new System.Drawing.Point(243, 275);
            this.chkIgnoreSSLPolicyErrors.Name = "chkIgnoreSSLPolicyErrors";
            this.localizer.SetPropertyName(this.chkIgnoreSSLPolicyErrors, "");
            this.localizer.SetResourceName(this.chkIgnoreSSLPolicyErrors, "IgnoreSSLPolicyErrors");
            this.chkIgnoreSSLPolicyErrors.Size = new System.Drawing.Size(147, 17);
            this.chkIgnoreSSLPolicyErrors.TabIndex = 7;
            // 
            // cmbProtocol
            // 
            this.cmbProtocol.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbProtocol.DropDownWidth = 70;
            this.cmbProtocol.Items.AddRange(new object[] {
                    "IMAP",
                    "IMAP-TLS",
                    "IMAP-SSL"});
            this.cmbProtocol.Location = new System.Drawing.Point(167, 273);
            this.cmbProtocol.Name = "cmbProtocol";
            this.localizer.SetPropertyName(this.cmbProtocol, "");
            this.localizer.SetResourceName(this.cmbProtocol, "");
            this.cmbProtocol.Size = new System.Drawing.Size(70, 21);
            this.cmbProtocol.TabIndex = 6;
            this.cmbProtocol.SelectedIndexChanged += new System.EventHandler(this.cmbProtocol_SelectedIndexChanged);
            // 
            // edtHost
            // 
            this.edtHost.Location = new System.Drawing.Point(167, 247);
            this.edtHost.Name = "edtHost";
            this.localizer.SetPropertyName(this.edtHost, "");
            this.localizer.SetResourceName(this.edtHost, "");
            this.edtHost.Size = new System.Drawing.Size(274, 21);
            this.edtHost.TabIndex = 5;
            // 
            // lblHost
            // 
            this.lblHost.AutoSize = true;
            this.lblHost.Location = new System.Drawing.Point(28, 250);
            this.lblHost.Name = "lblHost";
            this.localizer.SetPropertyName(this.lblHost, "");
            this.localizer.SetResourceName(this.lblHost, "Host");
            this.lblHost.Size = new System.Drawing.Size(45, 13);
            this.lblHost.TabIndex = 98;
            // 
            // lblProtocol
            // 
            this.lblProtocol.AutoSize = true;
            this.lblProtocol.Location = new System.Drawing.Point(28, 276);
            this.lblProtocol.Name = "lblProtocol";
            this.localizer.SetPropertyName(this.lblProtocol, "");
            this.localizer.SetResourceName(this.lblProtocol, "Protocol");
            this.lblProtocol.Size = new System.Drawing.Size(62, 13);
            this.lblProtocol.TabIndex = 99;
            // 
            // lblGroups
            // 
            this.lblGroups.AutoSize = true;
            this.lblGroups.Location = new System.Drawing.Point(28, 143);
            this.lblGroups.Name = "lblGroups";
            this.localizer.SetPropertyName(this.lblGroups, "");
            this.localizer.SetResourceName(this.lblGroups, "Groups");
            this.lblGroups.Size = new System.Drawing.Size(57, 13);
            this.lblGroups.TabIndex = 100;
            // 
            // btnGroupsSelect
            // 
            this.btnGroupsSelect.BackColor = System.Drawing.SystemColors.Control;
            this.btnGroupsSelect.Location = new System.Drawing.Point(447, 139);
            this.btnGroupsSelect.Name = "btnGroupsSelect";
            this.localizer.SetPropertyName(this.btnGroupsSelect, "");
            this.localizer.SetResourceName(this.btnGroupsSelect, "");
            this.btnGroupsSelect.Size = new System.Drawing.Size(32, 23);
            this.btnGroupsSelect.TabIndex = 4;
            this.btnGroupsSelect.Text = "...";
            this.btnGroupsSelect.UseVisualStyleBackColor = true;
            this.btnGroupsSelect.Click += new System.EventHandler(this.btnGroupsSelect_Click);
            // 
            // localizer
            // 
            this.localizer.ResourcePrefix = "PageDS_MDaemon_";
            this.localizer.ResourceSource = "RalviRio.Client.AdminTools.UI";
            // 
            // btnAppPathBrowse
            // 
            this.btnAppPathBrowse.BackColor = System.Drawing.SystemColors.Control;
            this.btnAppPathBrowse.Location = new System.Drawing.Point(447, 33);
            this.btnAppPathBrowse.Name = "btnAppPathBrowse";
            this.localizer.SetPropertyName(this.btnAppPathBrowse, "");
            this.localizer.SetResourceName(this.btnAppPathBrowse, "");
            this.btnAppPathBrowse.Size = new System.Drawing.Size(32, 23);
            this.btnAppPathBrowse.TabIndex = 1;
            this.btnAppPathBrowse.Text = "...";
            this.btnAppPathBrowse.UseVisualStyleBackColor = true;
            this.btnAppPathBrowse.Click += new System.EventHandler(this.btnAppPathBrowse_Click);
            // 
            // cmbCodePage
            // 
            this.cmbCodePage.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbCodePage.DropDownWidth = 70;
            this.cmbCodePage.Items.AddRange(new object[] {
                    "IMAP",
                    "IMAP-TLS",
                    "IMAP-SSL"});
            this.cmbCodePage.Location = new System.Drawing.Point(167, 62);
            this.cmbCodePage.Name = "cmbCodePage";
            this.localizer.SetPropertyName(this.cmbCodePage, "");
            this.localizer.SetResourceName(this.cmbCodePage, "");
            this.cmbCodePage.Size = new System.Drawing.Size(274, 21);
            this.cmbCodePage.TabIndex = 2;
            // 
            // msLabel1
            // 
            this.msLabel1.AutoSize = true;
            this.msLabel1.Location = new System.Drawing.Point(28, 65);
            this.msLabel1.Name = "msLabel1";
            this.localizer.SetPropertyName(this.msLabel1, "");
            this.localizer.SetResourceName(this.msLabel1, "CodePage");
            this.msLabel1.Size = new System.Drawing.Size(72, 13);
            this.msLabel1.TabIndex = 102;
            // 
            // PageDirectoryServicesMDaemon
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.msLabel1);
            this.Controls.Add(this.cmbCodePage);
            this.Controls.Add(this.cmbProtocol);
            this.Controls.Add(this.btnAppPathBrowse);
            this.Controls.Add(this.btnGroupsSelect);
            this.Controls.Add(this.lblGroups);
            this.Controls.Add(this.lblProtocol);
            this.Controls.Add(this.lblHost);
            this.Controls.Add(this.chkIgnoreSSLPolicyErrors);
            this.Controls.Add(this.edtHost);
            this.Controls.Add(this.lblAuthentication);
            this.Controls.Add(this.lblSync);
            this.Controls.Add(this.edtGroups);
            this.Controls.Add(this.edtAppPath);
            this.Controls.Add(this.lblConnection);
            this.Controls.Add(this.lblAppPath);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.Name = "PageDirectoryServicesMDaemon";
            this.localizer.SetPropertyName(this, "");
            this.localizer.SetResourceName(this, "");
            this.Size = new System.Drawing.Size(610, 294);
            ((System.ComponentModel.ISupportInitialize)(this.localizer)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
