namespace RalviRio.Client.Profiles
{
    public partial class ExchangeJournalImportProfileEditor
    {
        private System.ComponentModel.IContainer components = null;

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
            this.lblHost = new RalviRio.Controls.MSLabel();
            this.edtHost = new RalviRio.Controls.MSTextBox();
            this.cmbProtocol = new RalviRio.Controls.MSComboBox();
            this.lblProtocol = new RalviRio.Controls.MSLabel();
            this.lblUserName = new RalviRio.Controls.MSLabel();
            this.edtPassword = new RalviRio.Controls.MSTextBox();
            this.lblPassword = new RalviRio.Controls.MSLabel();
            this.btnTest = new RalviRio.Controls.MSButton();
            this.localizer = new ResourceLocalizer(this.components);
            this.edtUserName = new RalviRio.Controls.MSTextBox();
            this.chkIgnoreSSLPolicyErrors = new RalviRio.Controls.MSCheckBox();
            this.lblHttpMailbox = new RalviRio.Controls.MSLabel();
            this.edtHttpMailbox = new RalviRio.Controls.MSTextBox();
            this.chkActiveDirectorySync = new RalviRio.Controls.MSCheckBox();
            this.warning = new RalviRio.Controls.MessageBoxControl();
            this.edtCatchallTargetFolder = new RalviRio.Controls.MSTextBoxEx();
            this.rdbCatchallDisabled = new RalviRio.Controls.MSRadioButton();
            this.rdbCatchallEnabled = new RalviRio.Controls.MSRadioButton();
            this.groupLabel2 = new RalviRio.Controls.GroupLabel();
            this.btnCatchallTargetFolderBrowse = new RalviRio.Controls.MSButton();
            ((System.ComponentModel.ISupportInitialize)(this.localizer)).BeginInit();
            this.SuspendLayout();
            // 
            // lblHost
            // 
            this.lblHost.AutoSize = true;
            this.lblHost.Location = new System.Drawing.Point(0, 29);
            this.lblHost.Name = "lblHost";
            this.localizer.SetPropertyName(this.lblHost, "");
            this.localizer.SetResourceName(this.lblHost, "cm:Host");
            this.lblHost.Size = new System.Drawing.Size(62, 13);
            this.lblHost.TabIndex = 28;
            // 
            // edtHost
            // 
            this.edtHost.Location = new System.Drawing.Point(85, 26);
            this.edtHost.Name = "edtHost";
            this.localizer.SetPropertyName(this.edtHost, "CueBanner");
            this.localizer.SetResourceName(this.edtHost, "cm:Autodiscover");
            this.edtHost.Size = new System.Drawing.Size(206, 21);
            this.edtHost.TabIndex = 2;
            // 
            // cmbProtocol
            // 
            this.cmbProtocol.CueBanner = null;
            this.cmbProtocol.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbProtocol.DropDownWidth = 70;
            this.cmbProtocol.Items.AddRange(new object[] {
            "HTTP",
            "HTTPS",
            "POP3",
            "POP3-TLS",
            "POP3-SSL",
            "IMAP",
            "IMAP-TLS",
            "IMAP-SSL"});
            this.cmbProtocol.Location = new System.Drawing.Point(85, 0);
            this.cmbProtocol.Name = "cmbProtocol";
            this.localizer.SetPropertyName(this.cmbProtocol, "");
            this.localizer.SetResourceName(this.cmbProtocol, "");
            this.cmbProtocol.Size = new System.Drawing.Size(70, 21);
            this.cmbProtocol.TabIndex = 0;
            this.cmbProtocol.SelectedIndexChanged += new System.EventHandler(this.cmbProtocol_SelectedIndexChanged);
            // 
            // lblProtocol
            // 
            this.lblProtocol.AutoSize = true;
            this.lblProtocol.Location = new System.Drawing.Point(0, 3);
            this.lblProtocol.Name = "lblProtocol";
            this.localizer.SetPropertyName(this.lblProtocol, "");
            this.localizer.SetResourceName(this.lblProtocol, "cm:Protocol");
            this.lblProtocol.Size = new System.Drawing.Size(79, 13);
            this.lblProtocol.TabIndex = 31;
            // 
            // lblUserName
            // 
            this.lblUserName.AutoSize = true;
            this.lblUserName.Location = new System.Drawing.Point(0, 55);
            this.lblUserName.Name = "lblUserName";
            this.localizer.SetPropertyName(this.lblUserName, "");
            this.localizer.SetResourceName(this.lblUserName, "cm:UserName");
            this.lblUserName.Size = new System.Drawing.Size(89, 13);
            this.lblUserName.TabIndex = 33;
            // 
            // edtPassword
            // 
            this.edtPassword.CueBanner = null;
            this.edtPassword.Location = new System.Drawing.Point(85, 78);
            this.edtPassword.Name = "edtPassword";
            this.localizer.SetPropertyName(this.edtPassword, "");
            this.localizer.SetResourceName(this.edtPassword, "");
            this.edtPassword.Size = new System.Drawing.Size(206, 21);
            this.edtPassword.TabIndex = 4;
            this.edtPassword.UseSystemPasswordChar = true;
            // 
            // lblPassword
            // 
            this.lblPassword.AutoSize = true;
            this.lblPassword.Location = new System.Drawing.Point(0, 81);
            this.lblPassword.Name = "lblPassword";
            this.localizer.SetPropertyName(this.lblPassword, "");
            this.localizer.SetResourceName(this.lblPassword, "cm:Password");
            this.lblPassword.Size = new System.Drawing.Size(86, 13);
            this.lblPassword.TabIndex = 35;
            // 
            // btnTest
            // 
            this.btnTest.Location = new System.Drawing.Point(297, 102);
            this.btnTest.Name = "btnTest";
            this.localizer.SetPropertyName(this.btnTest, "");
            this.localizer.SetResourceName(this.btnTest, "cm:Test");
            this.btnTest.Size = new System.Drawing.Size(80, 23);
            this.btnTest.TabIndex = 6;
            this.btnTest.UseVisualStyleBackColor = true;
            this.btnTest.Click += new System.EventHandler(this.btnTest_Click);
            // 
            // localizer
            // 
            this.localizer.ResourcePrefix = "ExchangeJournalImportProfileEditor_";
            this.localizer.ResourceSource = "RalviRio.Client.Profiles.UI";
            // 
            // edtUserName
            // 
            this.edtUserName.CueBanner = null;
            this.edtUserName.Location = new System.Drawing.Point(85, 52);
            this.edtUserName.Name = "edtUserName";
            this.localizer.SetPropertyName(this.edtUserName, "");
            this.localizer.SetResourceName(this.edtUserName, "");
            this.edtUserName.Size = new System.Drawing.Size(206, 21);
            this.edtUserName.TabIndex = 3;
            // 
            // chkIgnoreSSLPolicyErrors
            // 
            this.chkIgnoreSSLPolicyErrors.AutoSize = true;
            this.chkIgnoreSSLPolicyErrors.Location = new System.Drawing.Point(161, 2);
            this.chkIgnoreSSLPolicyErrors.Name = "chkIgnoreSSLPolicyErrors";
            this.localizer.SetPropertyName(this.chkIgnoreSSLPolicyErrors, "");
            this.localizer.SetResourceName(this.chkIgnoreSSLPolicyErrors, "cm:IgnoreSSLPolicyErrors");
            this.chkIgnoreSSLPolicyErrors.Size = new System.Drawing.Size(164, 17);
            this.chkIgnoreSSLPolicyErrors.TabIndex = 1;
            // 
            // lblHttpMailbox
            // 
            this.lblHttpMailbox.AutoSize = true;
            this.lblHttpMailbox.Location = new System.Drawing.Point(0, 107);
            this.lblHttpMailbox.Name = "lblHttpMailbox";
            this.localizer.SetPropertyName(this.lblHttpMailbox, "");
            this.localizer.SetResourceName(this.lblHttpMailbox, "Mailbox");
            this.lblHttpMailbox.Size = new System.Drawing.Size(59, 13);
            this.lblHttpMailbox.TabIndex = 51;
            // 
            // edtHttpMailbox
            // 
            this.edtHttpMailbox.CueBanner = null;
            this.edtHttpMailbox.Location = new System.Drawing.Point(85, 104);
            this.edtHttpMailbox.Name = "edtHttpMailbox";
            this.localizer.SetPropertyName(this.edtHttpMailbox, "");
            this.localizer.SetResourceName(this.edtHttpMailbox, "");
            this.edtHttpMailbox.Size = new System.Drawing.Size(206, 21);
            this.edtHttpMailbox.TabIndex = 5;
            // 
            // chkActiveDirectorySync
            // 
            this.chkActiveDirectorySync.AutoSize = true;
            this.chkActiveDirectorySync.Location = new System.Drawing.Point(0, 141);
            this.chkActiveDirectorySync.Name = "chkActiveDirectorySync";
            this.localizer.SetPropertyName(this.chkActiveDirectorySync, "");
            this.localizer.SetResourceName(this.chkActiveDirectorySync, "ActiveDirectorySync");
            this.chkActiveDirectorySync.Size = new System.Drawing.Size(139, 17);
            this.chkActiveDirectorySync.TabIndex = 7;
            // 
            // warning
            // 
            this.warning.Icon = System.Windows.Forms.MessageBoxIcon.Exclamation;
            this.warning.Location = new System.Drawing.Point(0, 248);
            this.warning.Name = "warning";
            this.localizer.SetPropertyName(this.warning, "");
            this.localizer.SetResourceName(this.warning, "");
            this.warning.Size = new System.Drawing.Size(380, 47);
            this.warning.TabIndex = 52;
            this.warning.Text = "[imapWarning]";
            // 
            // edtCatchallTargetFolder
            // 
            this.edtCatchallTargetFolder.Location = new System.Drawing.Point(146, 195);
            this.edtCatchallTargetFolder.Name = "edtCatchallTargetFolder";
            this.localizer.SetPropertyName(this.edtCatchallTargetFolder, "");
            this.edtCatchallTargetFolder.ReadOnly = true;
            this.localizer.SetResourceName(this.edtCatchallTargetFolder, "");
            this.edtCatchallTargetFolder.Size = new System.Drawing.Size(193, 21);
            this.edtCatchallTargetFolder.TabIndex = 11;
            // 
            // rdbCatchallDisabled
            // 
            this.rdbCatchallDisabled.AutoSize = true;
            this.rdbCatchallDisabled.Location = new System.Drawing.Point(3, 219);
            this.rdbCatchallDisabled.Name = "rdbCatchallDisabled";
            this.localizer.SetPropertyName(this.rdbCatchallDisabled, "");
            this.localizer.SetResourceName(this.rdbCatchallDisabled, "cm:CatchallDisabled");
            this.rdbCatchallDisabled.Size = new System.Drawing.Size(136, 17);
            this.rdbCatchallDisabled.TabIndex = 13;
            this.rdbCatchallDisabled.UseVisualStyleBackColor = true;
            this.rdbCatchallDisabled.Click += new System.EventHandler(this.rdbCatchall_Click);
            // 
            // rdbCatchallEnabled
            // 
            this.rdbCatchallEnabled.AutoSize = true;
            this.rdbCatchallEnabled.Checked = true;
            this.rdbCatchallEnabled.Location = new System.Drawing.Point(3, 196);
            this.rdbCatchallEnabled.Name = "rdbCatchallEnabled";
            this.localizer.SetPropertyName(this.rdbCatchallEnabled, "");
            this.localizer.SetResourceName(this.rdbCatchallEnabled, "cm:CatchallEnabled");
            this.rdbCatchallEnabled.Size = new System.Drawing.Size(134, 17);
            this.rdbCatchallEnabled.TabIndex = 10;
            this.rdbCatchallEnabled.TabStop = true;
            this.rdbCatchallEnabled.UseVisualStyleBackColor = true;
            this.rdbCatchallEnabled.Click += new System.EventHandler(this.rdbCatchall_Click);
            // 
            // groupLabel2
            // 
            this.groupLabel2.Location = new System.Drawing.Point(0, 167);
            this.groupLabel2.Name = "groupLabel2";
            this.localizer.SetPropertyName(this.groupLabel2, "");
            this.localizer.SetResourceName(this.groupLabel2, "cm:Catchall");
            this.groupLabel2.Size = new System.Drawing.Size(377, 23);
            this.groupLabel2.TabIndex = 63;
            // 
            // btnCatchallTargetFolderBrowse
            // 
            this.btnCatchallTargetFolderBrowse.Location = new System.Drawing.Point(345, 193);
            this.btnCatchallTargetFolderBrowse.Name = "btnCatchallTargetFolderBrowse";
            this.localizer.SetPropertyName(this.btnCatchallTargetFolderBrowse, "");
            this.localizer.SetResourceName(this.btnCatchallTargetFolderBrowse, "");
            this.btnCatchallTargetFolderBrowse.Size = new System.Drawing.Size(32, 23);
            this.btnCatchallTargetFolderBrowse.TabIndex = 12;
            this.btnCatchallTargetFolderBrowse.Text = "...";
            this.btnCatchallTargetFolderBrowse.UseVisualStyleBackColor = true;
            this.btnCatchallTargetFolderBrowse.Click += new System.EventHandler(this.btnCatchallTargetFolderBrowse_Click);
            // 
            // ExchangeJournalImportProfileEditor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.cmbProtocol);
            this.Controls.Add(this.btnCatchallTargetFolderBrowse);
            this.Controls.Add(this.edtCatchallTargetFolder);
            this.Controls.Add(this.rdbCatchallDisabled);
            this.Controls.Add(this.rdbCatchallEnabled);
            this.Controls.Add(this.groupLabel2);
            this.Controls.Add(this.warning);
            this.Controls.Add(this.chkActiveDirectorySync);
            this.Controls.Add(this.lblHttpMailbox);
            this.Controls.Add(this.edtHttpMailbox);
            this.Controls.Add(this.chkIgnoreSSLPolicyErrors);
            this.Controls.Add(this.edtUserName);
            this.Controls.Add(this.btnTest);
            this.Controls.Add(this.lblPassword);
            this.Controls.Add(this.edtPassword);
            this.Controls.Add(this.lblUserName);
            this.Controls.Add(this.lblProtocol);
            this.Controls.Add(this.edtHost);
            this.Controls.Add(this.lblHost);
            this.Name = "ExchangeJournalImportProfileEditor";
            this.localizer.SetPropertyName(this, "");
            this.localizer.SetResourceName(this, "");
            this.Size = new System.Drawing.Size(380, 298);
            ((System.ComponentModel.ISupportInitialize)(this.localizer)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private RalviRio.Controls.MSLabel lblHost;
        private RalviRio.Controls.MSTextBox edtHost;
        private RalviRio.Controls.MSComboBox cmbProtocol;
        private RalviRio.Controls.MSLabel lblProtocol;
        private RalviRio.Controls.MSLabel lblUserName;
        private RalviRio.Controls.MSTextBox edtPassword;
        private RalviRio.Controls.MSLabel lblPassword;
        private RalviRio.Controls.MSButton btnTest;
        private ResourceLocalizer localizer;
        private RalviRio.Controls.MSTextBox edtUserName;
        private RalviRio.Controls.MSCheckBox chkIgnoreSSLPolicyErrors;
        private RalviRio.Controls.MSLabel lblHttpMailbox;
        private RalviRio.Controls.MSTextBox edtHttpMailbox;
        private RalviRio.Controls.MSCheckBox chkActiveDirectorySync;
        private RalviRio.Controls.MessageBoxControl warning;
        private RalviRio.Controls.MSTextBoxEx edtCatchallTargetFolder;
        private RalviRio.Controls.MSRadioButton rdbCatchallDisabled;
        private RalviRio.Controls.MSRadioButton rdbCatchallEnabled;
        private RalviRio.Controls.GroupLabel groupLabel2;
        private RalviRio.Controls.MSButton btnCatchallTargetFolderBrowse;
    }
}
