/*
 * A WinForms editor page that shows a gateway import profile's host, credentials, target folders,
 * catch-all folder and directory sync in controls and writes them back with validation.
 * InitializeProfileForEdit copies the source kind from the template and then runs the one-time
 * layout, ReadFromProfile fills the controls, and WriteToProfile normalizes the text, stores it
 * and validates it. The sourceType field is shared state that picks the layout, suggested name,
 * page title, help text and help topic. The catch-all text box and browse button are enabled only
 * while the catch-all radio button is checked.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Rebex.Mail;

using RalviRio.Controls;

namespace RalviRio.Client.Profiles
{
    public class GatewayImportProfileEditor : ProfileEditorBase, IHelpTopicProvider
    {
        /// <summary>
        /// Vertical span of the target-folders section, from its header to the catch-all header; at
        /// designer positions this is 206 - 115 = 91.
        /// </summary>
        private readonly int targetFoldersSectionHeight;

        /// <summary>
        /// Set by InitializeProfileForEdit and ReadFromProfile; until then it holds the enum's
        /// default value.
        /// </summary>
        private GatewayImportProfile.SourceKind sourceType;

        public GatewayImportProfileEditor()
        {
            InitializeComponent();
            localizer.Execute(GetType().Assembly);

            // Measured after InitializeComponent has placed the controls and before
            // DoInitialLayout moves any of them.
            targetFoldersSectionHeight = lblCatchAll.Top - lblTargetFolders.Top;
        }

        public override void ReadFromProfile(Profile2 profile)
        {
            base.ReadFromProfile(profile);
            GatewayImportProfile gwProfile = (GatewayImportProfile)profile;

            sourceType = gwProfile.SourceType;

            chkIgnoreSSLPolicyErrors.Checked = gwProfile.IgnoreSSLPolicyErrors;
            edtHost.Text = gwProfile.Host;
            edtMailboxID.Text = gwProfile.UserName;
            edtPassword.Text = gwProfile.Password;
            edtInboxRelativeTargetFolder.Text = gwProfile.InboxRelativeTargetFolder;
            edtSentRelativeTargetFolder.Text = gwProfile.SentRelativeTargetFolder;
            edtCatchallTargetFolder.Text = gwProfile.CatchallTargetFolder;
            // A null catch-all folder selects the disabled option, and any non-null value selects
            // the enabled one.
            rdbCatchallEnabled.Checked = gwProfile.CatchallTargetFolder != null;
            rdbCatchallDisabled.Checked = gwProfile.CatchallTargetFolder == null;
            chkDirectorySync.Checked = gwProfile.PerformDirectorySync;

            // Setting Checked in code does not raise the radio buttons' Click handler, so the
            // enabled state is synced here.
            UpdateUI();
        }

        public override void WriteToProfile(Profile2 profile)
        {
            base.WriteToProfile(profile);
            GatewayImportProfile gwProfile = (GatewayImportProfile)profile;

            gwProfile.IgnoreSSLPolicyErrors = chkIgnoreSSLPolicyErrors.Checked;
            gwProfile.Host = NormStr(edtHost.Text);
            gwProfile.UserName = NormStr(edtMailboxID.Text);
            gwProfile.Password = NormPasswordStr(edtPassword.Text);
            gwProfile.InboxRelativeTargetFolder = NormStr(edtInboxRelativeTargetFolder.Text);
            gwProfile.SentRelativeTargetFolder = NormStr(edtSentRelativeTargetFolder.Text);
            // While catch-all is disabled, null is stored whatever the text box holds, which
            // matches how ReadFromProfile picks the radio button.
            gwProfile.CatchallTargetFolder = rdbCatchallEnabled.Checked ? NormStr(edtCatchallTargetFolder.Text) : null;
            gwProfile.PerformDirectorySync = chkDirectorySync.Checked;

            // Validation runs only after every value is written; the host must be non-null and
            // match the host-and-port pattern.
            Validate(gwProfile.Host != null && HostValidation.HostAndPort.IsMatch(gwProfile.Host), edtHost);
            Validate(gwProfile.UserName != null, edtMailboxID);
            Validate(gwProfile.Password != null, edtPassword);
            Validate(gwProfile.InboxRelativeTargetFolder != null, edtInboxRelativeTargetFolder);
            Validate(gwProfile.SentRelativeTargetFolder != null, edtSentRelativeTargetFolder);
            // The catch-all folder is required only while catch-all is enabled.
            Validate(gwProfile.CatchallTargetFolder != null || rdbCatchallDisabled.Checked, edtCatchallTargetFolder);
        }

        /// <summary>
        /// For ExchangeOnline it hides the target-folder controls, shifts every control below them
        /// up by the section height and shrinks the editor by the same amount. Each call shifts
        /// again, so it must run only once per editor.
        /// </summary>
        void DoInitialLayout()
        {
            var controlsToHide = new Control[] { lblTargetFolders, lblInboxRelativeTargetFolder1, lblInboxRelativeTargetFolder2, edtInboxRelativeTargetFolder, lblSentRelativeTargetFolder1, lblSentRelativeTargetFolder2, edtSentRelativeTargetFolder };

            if (sourceType == GatewayImportProfile.SourceKind.ExchangeOnline)
            {
                foreach (Control c in controlsToHide)
                {
                    c.Visible = false;
                }
            }

            var controlsToMove = new Control[] { lblCatchAll, rdbCatchallEnabled, rdbCatchallDisabled, edtCatchallTargetFolder, btnCatchallTargetFolderBrowse, lblDirectoryServices, chkDirectorySync, btnDirectorySyncConfigure };

            if (sourceType == GatewayImportProfile.SourceKind.ExchangeOnline)
            {
                foreach (Control c in controlsToMove)
                {
                    c.Top -= targetFoldersSectionHeight;
                }

                Height -= targetFoldersSectionHeight;
            }
        }

        /// <summary>
        /// Enables the catch-all folder box and its browse button only while catch-all is enabled.
        /// </summary>
        void UpdateUI()
        {
            edtCatchallTargetFolder.Enabled = rdbCatchallEnabled.Checked;
            btnCatchallTargetFolderBrowse.Enabled = rdbCatchallEnabled.Checked;
        }

        /// <summary>
        /// NoSpamProxy gets its connector's display name, and every other source kind gets the
        /// generic gateway connector's name.
        /// </summary>
        internal override string GetSuggestedProfileName()
        {
            switch (sourceType)
            {
                case GatewayImportProfile.SourceKind.NoSpamProxy:
                    return new NoSpamProxyConnector().GetDisplayName();

                default:
                    return new GatewayConnector().GetDisplayName();
            }
        }

        private void btnTest_Click(object sender, EventArgs e)
        {
            // The interactive test runs only if the host accepts the page first.
            if (ProfileEditorHost.InvokePageAccepting())
            {
                ProfileEditorHost.InteractiveTest();
            }
        }

        private void rdbCatchall_Click(object sender, EventArgs e)
        {
            // On switching catch-all on with an empty folder, it fills in the catch-all archive
            // name, a slash and the default relative folder.
            if (rdbCatchallEnabled.Checked && edtCatchallTargetFolder.TextNormalized == null)
            {
                edtCatchallTargetFolder.Text = ArchiveNames.CatchAllArchiveName + '/' + StringResources.DefaultCatchallRelativeTargetFolder;
            }

            UpdateUI();
        }

        private void btnCatchallTargetFolderBrowse_Click(object sender, EventArgs e)
        {
            ConfigureCatchAllTargetFolder(this, edtCatchallTargetFolder, GatewayImportProfile.DefaultCatchallRelativeTargetFolder);
        }

        /// <summary>
        /// Returns a NoSpamProxy-specific title built from the gateway name, and null for every
        /// other source kind.
        /// </summary>
        public override string OverrideSettingsPageTitle => sourceType switch
        {
            GatewayImportProfile.SourceKind.NoSpamProxy => StringResources.GatewayHelpLabelNoSpamProxy(ProductInfo.GetGatewayName()),
            _ => null,
        };

        public override string OverrideHelpText => sourceType switch
        {
            GatewayImportProfile.SourceKind.NoSpamProxy => StringResources.GatewayHelpTextNoSpamProxy(ProductInfo.GetGatewayName()),
            _ => StringResources.GatewayHelpText(ProductInfo.GetGatewayName()),
        };

        private void btnDirectorySyncConfigure_Click(object sender, EventArgs e)
        {
            // Drops trailing dots from the button text, so a caption such as "Configure..."
            // becomes "Configure".
            string caption = btnDirectorySyncConfigure.Text.TrimEnd('.');

            PageHostDialog.ShowDialog(this, PageHost, typeof(AdminTools.PageDirectoryServices), caption, null);
        }

        public override void InitializeProfileForEdit(Profile2 profile, Profile2 profileTemplate)
        {
            base.InitializeProfileForEdit(profile, profileTemplate);
            GatewayImportProfile gwProfile = (GatewayImportProfile)profile;

            // The source kind comes from the template and must be set before DoInitialLayout,
            // which reads sourceType.
            gwProfile.SourceType = ((GatewayImportProfile)profileTemplate).SourceType;
            sourceType = gwProfile.SourceType;

            DoInitialLayout();
        }

        /// <summary>
        /// Picks the help topic by source kind, with the gateway topic as the fallback.
        /// </summary>
        public string GetHelpTopicId()
        {
            switch (sourceType)
            {
                case GatewayImportProfile.SourceKind.NoSpamProxy:
                    return "arch_nospamproxy";
                default:
                    return "arch_gateway";
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Disposes the container that owns the localizer and the localized component.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets fixed control positions; DoInitialLayout and the section-height measurement in the
        /// constructor depend on the target-folder header sitting above the catch-all header.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            lblHost = new MSLabel();
            edtHost = new MSTextBox();
            lblUserName = new MSLabel();
            edtPassword = new MSTextBox();
            lblPassword = new MSLabel();
            btnTest = new MSButton();
            localizer = new ResourceLocalizer(components);
            edtMailboxID = new MSTextBox();
            chkIgnoreSSLPolicyErrors = new MSCheckBox();
            lblTargetFolders = new GroupLabel();
            lblInboxRelativeTargetFolder1 = new MSLabel();
            edtInboxRelativeTargetFolder = new MSTextBox();
            lblInboxRelativeTargetFolder2 = new MSLabel();
            lblSentRelativeTargetFolder2 = new MSLabel();
            lblSentRelativeTargetFolder1 = new MSLabel();
            edtSentRelativeTargetFolder = new MSTextBox();
            lblCatchAll = new GroupLabel();
            rdbCatchallEnabled = new MSRadioButton();
            rdbCatchallDisabled = new MSRadioButton();
            edtCatchallTargetFolder = new MSTextBoxEx();
            btnCatchallTargetFolderBrowse = new MSButton();
            btnDirectorySyncConfigure = new MSButton();
            chkDirectorySync = new MSCheckBox();
            lblDirectoryServices = new GroupLabel();
            LocalizedComponent localizedComponent = new LocalizedComponent(components);
            ((ISupportInitialize)(localizer)).BeginInit();
            SuspendLayout();
            // 
            // localizedComponent
            // 
            localizer.SetPropertyName(localizedComponent, "");
            localizer.SetResourceName(localizedComponent, "");
            // 
            // localizer
            // 
            localizer.ResourcePrefix = "GatewayImportProfileEditor_";
            localizer.ResourceSource = "RalviRio.Client.Profiles.UI";
            // 
            // lblHost
            // 
            lblHost.AutoSize = true;
            lblHost.Location = new System.Drawing.Point(0, 4);
            lblHost.Name = "lblHost";
            localizer.SetPropertyName(lblHost, "");
            localizer.SetResourceName(lblHost, "cm:Host");
            lblHost.Size = new System.Drawing.Size(62, 13);
            lblHost.TabIndex = 0;
            // 
            // edtHost
            // 
            edtHost.Location = new System.Drawing.Point(85, 1);
            edtHost.Name = "edtHost";
            localizer.SetPropertyName(edtHost, "");
            localizer.SetResourceName(edtHost, "");
            edtHost.Size = new System.Drawing.Size(206, 21);
            edtHost.TabIndex = 1;
            // 
            // lblUserName
            // 
            lblUserName.AutoSize = true;
            lblUserName.Location = new System.Drawing.Point(0, 57);
            lblUserName.Name = "lblUserName";
            localizer.SetPropertyName(lblUserName, "");
            localizer.SetResourceName(lblUserName, "MailboxID");
            lblUserName.Size = new System.Drawing.Size(70, 13);
            lblUserName.TabIndex = 3;
            // 
            // edtPassword
            // 
            edtPassword.Location = new System.Drawing.Point(85, 80);
            edtPassword.Name = "edtPassword";
            localizer.SetPropertyName(edtPassword, "");
            localizer.SetResourceName(edtPassword, "");
            edtPassword.Size = new System.Drawing.Size(206, 21);
            edtPassword.TabIndex = 6;
            edtPassword.UseSystemPasswordChar = true;
            // 
            // lblPassword
            // 
            lblPassword.AutoSize = true;
            lblPassword.Location = new System.Drawing.Point(0, 83);
            lblPassword.Name = "lblPassword";
            localizer.SetPropertyName(lblPassword, "");
            localizer.SetResourceName(lblPassword, "cm:Password");
            lblPassword.Size = new System.Drawing.Size(86, 13);
            lblPassword.TabIndex = 5;
            // 
            // btnTest
            // 
            btnTest.BackColor = System.Drawing.SystemColors.Control;
            btnTest.Location = new System.Drawing.Point(297, 78);
            btnTest.Name = "btnTest";
            localizer.SetPropertyName(btnTest, "");
            localizer.SetResourceName(btnTest, "cm:Test");
            btnTest.Size = new System.Drawing.Size(80, 23);
            btnTest.TabIndex = 7;
            btnTest.UseVisualStyleBackColor = true;
            btnTest.Click += new System.EventHandler(btnTest_Click);
            // 
            // edtMailboxID
            // 
            edtMailboxID.Location = new System.Drawing.Point(85, 54);
            edtMailboxID.Name = "edtMailboxID";
            localizer.SetPropertyName(edtMailboxID, "");
            localizer.SetResourceName(edtMailboxID, "");
            edtMailboxID.Size = new System.Drawing.Size(206, 21);
            edtMailboxID.TabIndex = 4;
            // 
            // chkIgnoreSSLPolicyErrors
            // 
            chkIgnoreSSLPolicyErrors.AutoSize = true;
            chkIgnoreSSLPolicyErrors.Location = new System.Drawing.Point(85, 31);
            chkIgnoreSSLPolicyErrors.Name = "chkIgnoreSSLPolicyErrors";
            localizer.SetPropertyName(chkIgnoreSSLPolicyErrors, "");
            localizer.SetResourceName(chkIgnoreSSLPolicyErrors, "cm:IgnoreSSLPolicyErrors");
            chkIgnoreSSLPolicyErrors.Size = new System.Drawing.Size(164, 17);
            chkIgnoreSSLPolicyErrors.TabIndex = 2;
            // 
            // lblTargetFolders
            // 
            lblTargetFolders.Location = new System.Drawing.Point(0, 115);
            lblTargetFolders.Name = "lblTargetFolders";
            localizer.SetPropertyName(lblTargetFolders, "");
            localizer.SetResourceName(lblTargetFolders, "TargetFolders");
            lblTargetFolders.Size = new System.Drawing.Size(377, 23);
            lblTargetFolders.TabIndex = 8;
            // 
            // lblInboxRelativeTargetFolder1
            // 
            lblInboxRelativeTargetFolder1.AutoSize = true;
            lblInboxRelativeTargetFolder1.Location = new System.Drawing.Point(0, 147);
            lblInboxRelativeTargetFolder1.Name = "lblInboxRelativeTargetFolder1";
            localizer.SetPropertyName(lblInboxRelativeTargetFolder1, "");
            localizer.SetResourceName(lblInboxRelativeTargetFolder1, "InboxRelativeTargetFolder1");
            lblInboxRelativeTargetFolder1.Size = new System.Drawing.Size(158, 13);
            lblInboxRelativeTargetFolder1.TabIndex = 9;
            // 
            // edtInboxRelativeTargetFolder
            // 
            edtInboxRelativeTargetFolder.Location = new System.Drawing.Point(146, 144);
            edtInboxRelativeTargetFolder.Name = "edtInboxRelativeTargetFolder";
            localizer.SetPropertyName(edtInboxRelativeTargetFolder, "");
            localizer.SetResourceName(edtInboxRelativeTargetFolder, "");
            edtInboxRelativeTargetFolder.Size = new System.Drawing.Size(231, 21);
            edtInboxRelativeTargetFolder.TabIndex = 11;
            // 
            // lblInboxRelativeTargetFolder2
            // 
            lblInboxRelativeTargetFolder2.AutoSize = true;
            lblInboxRelativeTargetFolder2.Location = new System.Drawing.Point(82, 147);
            lblInboxRelativeTargetFolder2.Name = "lblInboxRelativeTargetFolder2";
            localizer.SetPropertyName(lblInboxRelativeTargetFolder2, "");
            localizer.SetResourceName(lblInboxRelativeTargetFolder2, "InboxRelativeTargetFolder2");
            lblInboxRelativeTargetFolder2.Size = new System.Drawing.Size(158, 13);
            lblInboxRelativeTargetFolder2.TabIndex = 10;
            // 
            // lblSentRelativeTargetFolder2
            // 
            lblSentRelativeTargetFolder2.AutoSize = true;
            lblSentRelativeTargetFolder2.Location = new System.Drawing.Point(82, 174);
            lblSentRelativeTargetFolder2.Name = "lblSentRelativeTargetFolder2";
            localizer.SetPropertyName(lblSentRelativeTargetFolder2, "");
            localizer.SetResourceName(lblSentRelativeTargetFolder2, "SentRelativeTargetFolder2");
            lblSentRelativeTargetFolder2.Size = new System.Drawing.Size(152, 13);
            lblSentRelativeTargetFolder2.TabIndex = 13;
            // 
            // lblSentRelativeTargetFolder1
            // 
            lblSentRelativeTargetFolder1.AutoSize = true;
            lblSentRelativeTargetFolder1.Location = new System.Drawing.Point(0, 174);
            lblSentRelativeTargetFolder1.Name = "lblSentRelativeTargetFolder1";
            localizer.SetPropertyName(lblSentRelativeTargetFolder1, "");
            localizer.SetResourceName(lblSentRelativeTargetFolder1, "SentRelativeTargetFolder1");
            lblSentRelativeTargetFolder1.Size = new System.Drawing.Size(152, 13);
            lblSentRelativeTargetFolder1.TabIndex = 12;
            // 
            // edtSentRelativeTargetFolder
            // 
            edtSentRelativeTargetFolder.Location = new System.Drawing.Point(146, 171);
            edtSentRelativeTargetFolder.Name = "edtSentRelativeTargetFolder";
            localizer.SetPropertyName(edtSentRelativeTargetFolder, "");
            localizer.SetResourceName(edtSentRelativeTargetFolder, "");
            edtSentRelativeTargetFolder.Size = new System.Drawing.Size(231, 21);
            edtSentRelativeTargetFolder.TabIndex = 14;
            // 
            // lblCatchAll
            // 
            lblCatchAll.Location = new System.Drawing.Point(0, 206);
            lblCatchAll.Name = "lblCatchAll";
            localizer.SetPropertyName(lblCatchAll, "");
            localizer.SetResourceName(lblCatchAll, "cm:Catchall");
            lblCatchAll.Size = new System.Drawing.Size(377, 23);
            lblCatchAll.TabIndex = 15;
            // 
            // rdbCatchallEnabled
            // 
            rdbCatchallEnabled.AutoSize = true;
            rdbCatchallEnabled.Checked = true;
            rdbCatchallEnabled.Location = new System.Drawing.Point(3, 235);
            rdbCatchallEnabled.Name = "rdbCatchallEnabled";
            localizer.SetPropertyName(rdbCatchallEnabled, "");
            localizer.SetResourceName(rdbCatchallEnabled, "cm:CatchallEnabled");
            rdbCatchallEnabled.Size = new System.Drawing.Size(134, 17);
            rdbCatchallEnabled.TabIndex = 16;
            rdbCatchallEnabled.TabStop = true;
            rdbCatchallEnabled.UseVisualStyleBackColor = true;
            rdbCatchallEnabled.Click += new System.EventHandler(rdbCatchall_Click);
            // 
            // rdbCatchallDisabled
            // 
            rdbCatchallDisabled.AutoSize = true;
            rdbCatchallDisabled.Location = new System.Drawing.Point(3, 258);
            rdbCatchallDisabled.Name = "rdbCatchallDisabled";
            localizer.SetPropertyName(rdbCatchallDisabled, "");
            localizer.SetResourceName(rdbCatchallDisabled, "cm:CatchallDisabled");
            rdbCatchallDisabled.Size = new System.Drawing.Size(136, 17);
            rdbCatchallDisabled.TabIndex = 19;
            rdbCatchallDisabled.UseVisualStyleBackColor = true;
            rdbCatchallDisabled.Click += new System.EventHandler(rdbCatchall_Click);
            // 
            // edtCatchallTargetFolder
            // 
            edtCatchallTargetFolder.BackColor = System.Drawing.SystemColors.Control;
            edtCatchallTargetFolder.Location = new System.Drawing.Point(146, 234);
            edtCatchallTargetFolder.Name = "edtCatchallTargetFolder";
            localizer.SetPropertyName(edtCatchallTargetFolder, "");
            edtCatchallTargetFolder.ReadOnly = true;
            localizer.SetResourceName(edtCatchallTargetFolder, "");
            edtCatchallTargetFolder.Size = new System.Drawing.Size(193, 21);
            edtCatchallTargetFolder.TabIndex = 17;
            // 
            // btnCatchallTargetFolderBrowse
            // 
            btnCatchallTargetFolderBrowse.BackColor = System.Drawing.SystemColors.Control;
            btnCatchallTargetFolderBrowse.Location = new System.Drawing.Point(345, 232);
            btnCatchallTargetFolderBrowse.Name = "btnCatchallTargetFolderBrowse";
            localizer.SetPropertyName(btnCatchallTargetFolderBrowse, "");
            localizer.SetResourceName(btnCatchallTargetFolderBrowse, "");
            btnCatchallTargetFolderBrowse.Size = new System.Drawing.Size(32, 23);
            btnCatchallTargetFolderBrowse.TabIndex = 18;
            btnCatchallTargetFolderBrowse.Text = "...";
            btnCatchallTargetFolderBrowse.UseVisualStyleBackColor = true;
            btnCatchallTargetFolderBrowse.Click += new System.EventHandler(btnCatchallTargetFolderBrowse_Click);
            // 
            // btnDirectorySyncConfigure
            // 
            btnDirectorySyncConfigure.BackColor = System.Drawing.SystemColors.Control;
            btnDirectorySyncConfigure.Location = new System.Drawing.Point(298, 301);
            btnDirectorySyncConfigure.Name = "btnDirectorySyncConfigure";
            localizer.SetPropertyName(btnDirectorySyncConfigure, "");
            localizer.SetResourceName(btnDirectorySyncConfigure, "DirectorySyncConfigure");
            btnDirectorySyncConfigure.Size = new System.Drawing.Size(79, 23);
            btnDirectorySyncConfigure.TabIndex = 24;
            btnDirectorySyncConfigure.UseVisualStyleBackColor = true;
            btnDirectorySyncConfigure.Click += new System.EventHandler(btnDirectorySyncConfigure_Click);
            // 
            // chkDirectorySync
            // 
            chkDirectorySync.AutoSize = true;
            chkDirectorySync.Location = new System.Drawing.Point(3, 305);
            chkDirectorySync.Name = "chkDirectorySync";
            localizer.SetPropertyName(chkDirectorySync, "");
            localizer.SetResourceName(chkDirectorySync, "ActiveDirectorySync");
            chkDirectorySync.Size = new System.Drawing.Size(139, 17);
            chkDirectorySync.TabIndex = 23;
            chkDirectorySync.UseVisualStyleBackColor = true;
            // 
            // lblDirectoryServices
            // 
            lblDirectoryServices.Location = new System.Drawing.Point(0, 276);
            lblDirectoryServices.Name = "lblDirectoryServices";
            localizer.SetPropertyName(lblDirectoryServices, "");
            localizer.SetResourceName(lblDirectoryServices, "DirectoryServices");
            lblDirectoryServices.Size = new System.Drawing.Size(377, 23);
            lblDirectoryServices.TabIndex = 22;
            // 
            // GatewayImportProfileEditor
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            Controls.Add(edtSentRelativeTargetFolder);
            Controls.Add(edtInboxRelativeTargetFolder);
            Controls.Add(lblDirectoryServices);
            Controls.Add(btnDirectorySyncConfigure);
            Controls.Add(chkDirectorySync);
            Controls.Add(btnCatchallTargetFolderBrowse);
            Controls.Add(edtCatchallTargetFolder);
            Controls.Add(rdbCatchallDisabled);
            Controls.Add(rdbCatchallEnabled);
            Controls.Add(lblCatchAll);
            Controls.Add(lblSentRelativeTargetFolder2);
            Controls.Add(lblSentRelativeTargetFolder1);
            Controls.Add(lblInboxRelativeTargetFolder2);
            Controls.Add(lblInboxRelativeTargetFolder1);
            Controls.Add(lblTargetFolders);
            Controls.Add(chkIgnoreSSLPolicyErrors);
            Controls.Add(edtMailboxID);
            Controls.Add(btnTest);
            Controls.Add(lblPassword);
            Controls.Add(edtPassword);
            Controls.Add(lblUserName);
            Controls.Add(edtHost);
            Controls.Add(lblHost);
            Name = "GatewayImportProfileEditor";
            localizer.SetPropertyName(this, "");
            localizer.SetResourceName(this, "");
            Size = new System.Drawing.Size(380, 330);
            ((ISupportInitialize)(localizer)).EndInit();
            ResumeLayout(false);
            PerformLayout();

        }

        private MSLabel lblHost;
        private MSTextBox edtHost;
        private MSLabel lblUserName;
        private MSTextBox edtPassword;
        private MSLabel lblPassword;
        private MSButton btnTest;
        private IContainer components;
        private ResourceLocalizer localizer;
        private MSTextBox edtMailboxID;
        private MSCheckBox chkIgnoreSSLPolicyErrors;
        private GroupLabel lblTargetFolders;
        private MSLabel lblInboxRelativeTargetFolder1;
        private MSTextBox edtInboxRelativeTargetFolder;
        private MSLabel lblInboxRelativeTargetFolder2;
        private MSLabel lblSentRelativeTargetFolder2;
        private MSLabel lblSentRelativeTargetFolder1;
        private MSTextBox edtSentRelativeTargetFolder;
        private GroupLabel lblCatchAll;
        private MSRadioButton rdbCatchallEnabled;
        private MSRadioButton rdbCatchallDisabled;
        /// <summary>
        /// Read-only, so its text is set only by code: the default path from the radio handler or
        /// the browse dialog.
        /// </summary>
        private MSTextBoxEx edtCatchallTargetFolder;
        private MSButton btnCatchallTargetFolderBrowse;
        private MSButton btnDirectorySyncConfigure;
        private MSCheckBox chkDirectorySync;
        private GroupLabel lblDirectoryServices;
    }
}
