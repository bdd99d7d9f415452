/*
 * Provides a WinForms editor page that shows a MultidropMailboxProfile in controls and writes them
 * back to it. ReadFromProfile loads every field, records the profile's subtype and then calls
 * UpdateUI. WriteToProfile normalizes the control text into the profile and then pairs each
 * required value with the control that supplied it in a Validate call. UpdateUI keeps the SSL
 * checkbox's visibility and the catchall folder controls' enabled state in line with the protocol
 * and the radio buttons. The stored subtype later drives the suggested profile name and the help
 * topic.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using RalviRio.Client.AdminTools;

namespace RalviRio.Client.Profiles
{
    public class MultidropImportProfileEditor : ProfileEditorBase, IHelpTopicProvider
    {
        /// <summary>
        /// Set only in ReadFromProfile. Until then, GetSuggestedProfileName and GetHelpTopicId see
        /// the enum's default value.
        /// </summary>
        private MultidropMailboxProfile.MultidropSubType _subType;
        private System.ComponentModel.IContainer components;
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
        private RalviRio.Controls.GroupLabel groupLabel1;
        private RalviRio.Controls.MSLabel label1;
        private RalviRio.Controls.MSTextBox edtInboxRelativeTargetFolder;
        private RalviRio.Controls.MSLabel label2;
        private RalviRio.Controls.MSLabel label3;
        private RalviRio.Controls.MSLabel label4;
        private RalviRio.Controls.MSTextBox edtSentRelativeTargetFolder;
        private RalviRio.Controls.GroupLabel groupLabel2;
        private RalviRio.Controls.MSRadioButton rdbCatchallEnabled;
        private RalviRio.Controls.MSRadioButton rdbCatchallDisabled;
        private RalviRio.Controls.MSTextBoxEx edtCatchallTargetFolder;
        private RalviRio.Controls.MSButton btnCatchallTargetFolderBrowse;
        private RalviRio.Controls.MSButton btnDirectorySyncConfigure;
        private RalviRio.Controls.MSCheckBox chkDirectorySync;
        private RalviRio.Controls.GroupLabel lblDirectoryServices;

        public MultidropImportProfileEditor()
        {
            InitializeComponent();
            // Must follow InitializeComponent, which creates the localizer and registers each
            // control's resource name.
            localizer.Execute(GetType().Assembly);
        }

        public override void ReadFromProfile(Profile2 profile)
        {
            base.ReadFromProfile(profile);
            // Throws InvalidCastException if the page is given any other profile type.
            MultidropMailboxProfile multidropImportProfile = (MultidropMailboxProfile)profile;

            _subType = multidropImportProfile.SubType;
            cmbProtocol.Text = multidropImportProfile.Protocol;
            chkIgnoreSSLPolicyErrors.Checked = multidropImportProfile.IgnoreSSLPolicyErrors;
            edtHost.Text = multidropImportProfile.Host;
            edtUserName.Text = multidropImportProfile.UserName;
            edtPassword.Text = multidropImportProfile.Password;
            edtInboxRelativeTargetFolder.Text = multidropImportProfile.InboxRelativeTargetFolder;
            edtSentRelativeTargetFolder.Text = multidropImportProfile.SentRelativeTargetFolder;
            edtCatchallTargetFolder.Text = multidropImportProfile.CatchallTargetFolder;
            // Both radio states come from whether the folder is null, so a null folder reselects
            // the Disabled option.
            rdbCatchallEnabled.Checked = multidropImportProfile.CatchallTargetFolder != null;
            rdbCatchallDisabled.Checked = multidropImportProfile.CatchallTargetFolder == null;
            chkDirectorySync.Checked = multidropImportProfile.PerformDirectorySync;
            // Setting Checked in code does not raise Click, so without this call the catchall
            // controls' enabled state would not match the loaded profile.
            UpdateUI();
        }

        public override void WriteToProfile(Profile2 profile)
        {
            base.WriteToProfile(profile);
            MultidropMailboxProfile multidropImportProfile = (MultidropMailboxProfile)profile;

            // All fields are assigned before any check runs. The checks below treat a null result
            // from NormStr as missing input.
            multidropImportProfile.Protocol = NormStr(cmbProtocol.Text);
            multidropImportProfile.IgnoreSSLPolicyErrors = chkIgnoreSSLPolicyErrors.Checked;
            multidropImportProfile.Host = NormStr(edtHost.Text);
            multidropImportProfile.UserName = NormStr(edtUserName.Text);
            multidropImportProfile.Password = NormPasswordStr(edtPassword.Text);
            multidropImportProfile.InboxRelativeTargetFolder = NormStr(edtInboxRelativeTargetFolder.Text);
            multidropImportProfile.SentRelativeTargetFolder = NormStr(edtSentRelativeTargetFolder.Text);
            // When catchall is disabled, the folder is stored as null whatever the box contains,
            // which is the marker ReadFromProfile relies on.
            multidropImportProfile.CatchallTargetFolder = rdbCatchallEnabled.Checked ? NormStr(edtCatchallTargetFolder.Text) : null;
            multidropImportProfile.PerformDirectorySync = chkDirectorySync.Checked;

            // Host must be non-null and match the HostAndPort pattern. Each Validate call names
            // the control tied to its condition.
            Validate(multidropImportProfile.Host != null && HostValidation.HostAndPort.IsMatch(multidropImportProfile.Host), edtHost);
            Validate(multidropImportProfile.UserName != null, edtUserName);
            Validate(multidropImportProfile.Password != null, edtPassword);
            Validate(multidropImportProfile.InboxRelativeTargetFolder != null, edtInboxRelativeTargetFolder);
            Validate(multidropImportProfile.SentRelativeTargetFolder != null, edtSentRelativeTargetFolder);
            // The two radios form one group, so this fails only when Enabled is checked and the
            // normalized folder text is null.
            Validate(multidropImportProfile.CatchallTargetFolder != null || rdbCatchallDisabled.Checked, edtCatchallTargetFolder);
        }

        private void UpdateUI()
        {
            string protocol = cmbProtocol.Text;

            // Hidden for plain "POP3" and "IMAP" and shown for the TLS and SSL variants. For
            // example, "IMAP-SSL" shows it.
            chkIgnoreSSLPolicyErrors.Visible = (protocol != "POP3") && (protocol != "IMAP");
            edtCatchallTargetFolder.Enabled = rdbCatchallEnabled.Checked;
            // The folder box is read-only, so the browse button is the only way to change it while
            // catchall is enabled.
            btnCatchallTargetFolderBrowse.Enabled = rdbCatchallEnabled.Checked;
        }

        internal override string GetSuggestedProfileName()
        {
            // Reflects the subtype captured by ReadFromProfile.
            return MultidropMailboxProfile.GetDisplayName(_subType);
        }

        private void cmbProtocol_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateUI();
        }

        private void btnTest_Click(object sender, EventArgs e)
        {
            // The interactive test runs only when InvokePageAccepting returns true.
            if (ProfileEditorHost.InvokePageAccepting())
            {
                ProfileEditorHost.InteractiveTest();
            }
        }

        private void rdbCatchall_Click(object sender, EventArgs e)
        {
            // Shared by both radios. A default path, the catch-all archive name plus "/" plus the
            // default relative folder, is filled in only when enabling with an empty box, so
            // existing text is kept.
            if (rdbCatchallEnabled.Checked && (edtCatchallTargetFolder.TextNormalized == null))
            {
                edtCatchallTargetFolder.Text = ArchiveNames.CatchAllArchiveName + "/" + StringResources.DefaultCatchallRelativeTargetFolder;
            }

            UpdateUI();
        }

        private void btnCatchallTargetFolderBrowse_Click(object sender, EventArgs e)
        {
            ConfigureCatchAllTargetFolder(this, edtCatchallTargetFolder, MultidropMailboxProfile.DefaultCatchallRelativeTargetFolder);
        }

        public override string OverrideHelpText => StringResources.MaildropHelpText;

        private void btnDirectorySyncConfigure_Click(object sender, EventArgs e)
        {
            // The dialog title is the button text with its trailing dots trimmed, so
            // "Configure..." becomes "Configure".
            PageHostDialog.ShowDialog(this, PageHost, typeof(PageDirectoryServices), btnDirectorySyncConfigure.Text.TrimEnd('.'));
        }

        public override void InitializeProfileForEdit(Profile2 profile, Profile2 profileTemplate)
        {
            base.InitializeProfileForEdit(profile, profileTemplate);

            MultidropMailboxProfile thisProfile = (MultidropMailboxProfile)profile;
            MultidropMailboxProfile templateProfile = (MultidropMailboxProfile)profileTemplate;

            // Only SubType is copied from the template here. ReadFromProfile later picks it up
            // into _subType.
            thisProfile.SubType = templateProfile.SubType;
        }

        public string GetHelpTopicId()
        {
            // Any subtype not listed, including the default value, falls back to "arch_multidrop".
            switch (_subType)
            {
                case MultidropMailboxProfile.MultidropSubType.MDaemon: return "arch_mdaemon_multidrop";
                case MultidropMailboxProfile.MultidropSubType.Kerio: return "arch_kerio_multidrop";
                case MultidropMailboxProfile.MultidropSubType.IceWarp: return "arch_icewarp_multidrop";
                case MultidropMailboxProfile.MultidropSubType.GoogleApps: return "arch_googleapps_multidrop";
                default: return "arch_multidrop";
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                // The container owns the localizer and the LocalizedComponent created in
                // InitializeComponent, so both are disposed here.
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out the page. The protocol combo is a DropDownList holding six fixed entries,
        /// catchall starts as Enabled, and both radios share rdbCatchall_Click. Every localizer
        /// setting sits between BeginInit and EndInit.
        /// </summary>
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
            LocalizedComponent localizedComponent = new LocalizedComponent(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.localizer)).BeginInit();
            this.SuspendLayout();
            // 
            // localizedComponent
            // 
            this.localizer.SetPropertyName(localizedComponent, "");
            this.localizer.SetResourceName(localizedComponent, "");
            // 
            // lblHost
            // 
            this.lblHost.AutoSize = true;
            this.lblHost.Location = new System.Drawing.Point(0, 32);
            this.lblHost.Name = "lblHost";
            this.localizer.SetPropertyName(this.lblHost, "");
            this.localizer.SetResourceName(this.lblHost, "cm:Host");
            this.lblHost.Size = new System.Drawing.Size(62, 13);
            this.lblHost.TabIndex = 28;
            // 
            // edtHost
            // 
            this.edtHost.CueBanner = null;
            this.edtHost.Location = new System.Drawing.Point(85, 29);
            this.edtHost.Name = "edtHost";
            this.localizer.SetPropertyName(this.edtHost, "");
            this.localizer.SetResourceName(this.edtHost, "");
            this.edtHost.Size = new System.Drawing.Size(206, 21);
            this.edtHost.TabIndex = 2;
            // 
            // cmbProtocol
            // 
            this.cmbProtocol.CueBanner = null;
            this.cmbProtocol.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbProtocol.DropDownWidth = 70;
            this.cmbProtocol.Items.AddRange(new object[] {
            "POP3",
            "POP3-TLS",
            "POP3-SSL",
            "IMAP",
            "IMAP-TLS",
            "IMAP-SSL"});
            this.cmbProtocol.Location = new System.Drawing.Point(85, 3);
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
            this.lblProtocol.Location = new System.Drawing.Point(0, 6);
            this.lblProtocol.Name = "lblProtocol";
            this.localizer.SetPropertyName(this.lblProtocol, "");
            this.localizer.SetResourceName(this.lblProtocol, "cm:Protocol");
            this.lblProtocol.Size = new System.Drawing.Size(79, 13);
            this.lblProtocol.TabIndex = 31;
            // 
            // lblUserName
            // 
            this.lblUserName.AutoSize = true;
            this.lblUserName.Location = new System.Drawing.Point(0, 58);
            this.lblUserName.Name = "lblUserName";
            this.localizer.SetPropertyName(this.lblUserName, "");
            this.localizer.SetResourceName(this.lblUserName, "cm:UserName");
            this.lblUserName.Size = new System.Drawing.Size(89, 13);
            this.lblUserName.TabIndex = 33;
            // 
            // edtPassword
            // 
            this.edtPassword.CueBanner = null;
            this.edtPassword.Location = new System.Drawing.Point(85, 81);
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
            this.lblPassword.Location = new System.Drawing.Point(0, 84);
            this.lblPassword.Name = "lblPassword";
            this.localizer.SetPropertyName(this.lblPassword, "");
            this.localizer.SetResourceName(this.lblPassword, "cm:Password");
            this.lblPassword.Size = new System.Drawing.Size(86, 13);
            this.lblPassword.TabIndex = 35;
            // 
            // btnTest
            // 
            this.btnTest.BackColor = System.Drawing.SystemColors.Control;
            this.btnTest.Location = new System.Drawing.Point(297, 79);
            this.btnTest.Name = "btnTest";
            this.localizer.SetPropertyName(this.btnTest, "");
            this.localizer.SetResourceName(this.btnTest, "cm:Test");
            this.btnTest.Size = new System.Drawing.Size(80, 23);
            this.btnTest.TabIndex = 5;
            this.btnTest.UseVisualStyleBackColor = true;
            this.btnTest.Click += new System.EventHandler(this.btnTest_Click);
            // 
            // localizer
            // 
            this.localizer.ResourcePrefix = "MultidropImportProfileEditor_";
            this.localizer.ResourceSource = "RalviRio.Client.Profiles.UI";
            // 
            // edtUserName
            // 
            this.edtUserName.CueBanner = null;
            this.edtUserName.Location = new System.Drawing.Point(85, 55);
            this.edtUserName.Name = "edtUserName";
            this.localizer.SetPropertyName(this.edtUserName, "");
            this.localizer.SetResourceName(this.edtUserName, "");
            this.edtUserName.Size = new System.Drawing.Size(206, 21);
            this.edtUserName.TabIndex = 3;
            // 
            // chkIgnoreSSLPolicyErrors
            // 
            this.chkIgnoreSSLPolicyErrors.AutoSize = true;
            this.chkIgnoreSSLPolicyErrors.Location = new System.Drawing.Point(161, 5);
            this.chkIgnoreSSLPolicyErrors.Name = "chkIgnoreSSLPolicyErrors";
            this.localizer.SetPropertyName(this.chkIgnoreSSLPolicyErrors, "");
            this.localizer.SetResourceName(this.chkIgnoreSSLPolicyErrors, "cm:IgnoreSSLPolicyErrors");
            this.chkIgnoreSSLPolicyErrors.Size = new System.Drawing.Size(164, 17);
            this.chkIgnoreSSLPolicyErrors.TabIndex = 1;
            // 
            // groupLabel1
            // 
            this.groupLabel1.Location = new System.Drawing.Point(0, 116);
            this.groupLabel1.Name = "groupLabel1";
            this.localizer.SetPropertyName(this.groupLabel1, "");
            this.localizer.SetResourceName(this.groupLabel1, "TargetFolders");
            this.groupLabel1.Size = new System.Drawing.Size(377, 23);
            this.groupLabel1.TabIndex = 48;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(0, 148);
            this.label1.Name = "label1";
            this.localizer.SetPropertyName(this.label1, "");
            this.localizer.SetResourceName(this.label1, "InboxRelativeTargetFolder1");
            this.label1.Size = new System.Drawing.Size(158, 13);
            this.label1.TabIndex = 50;
            // 
            // edtInboxRelativeTargetFolder
            // 
            this.edtInboxRelativeTargetFolder.CueBanner = null;
            this.edtInboxRelativeTargetFolder.Location = new System.Drawing.Point(146, 145);
            this.edtInboxRelativeTargetFolder.Name = "edtInboxRelativeTargetFolder";
            this.localizer.SetPropertyName(this.edtInboxRelativeTargetFolder, "");
            this.localizer.SetResourceName(this.edtInboxRelativeTargetFolder, "");
            this.edtInboxRelativeTargetFolder.Size = new System.Drawing.Size(231, 21);
            this.edtInboxRelativeTargetFolder.TabIndex = 6;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(82, 148);
            this.label2.Name = "label2";
            this.localizer.SetPropertyName(this.label2, "");
            this.localizer.SetResourceName(this.label2, "InboxRelativeTargetFolder2");
            this.label2.Size = new System.Drawing.Size(158, 13);
            this.label2.TabIndex = 51;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(82, 175);
            this.label3.Name = "label3";
            this.localizer.SetPropertyName(this.label3, "");
            this.localizer.SetResourceName(this.label3, "SentRelativeTargetFolder2");
            this.label3.Size = new System.Drawing.Size(152, 13);
            this.label3.TabIndex = 54;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(0, 175);
            this.label4.Name = "label4";
            this.localizer.SetPropertyName(this.label4, "");
            this.localizer.SetResourceName(this.label4, "SentRelativeTargetFolder1");
            this.label4.Size = new System.Drawing.Size(152, 13);
            this.label4.TabIndex = 53;
            // 
            // edtSentRelativeTargetFolder
            // 
            this.edtSentRelativeTargetFolder.CueBanner = null;
            this.edtSentRelativeTargetFolder.Location = new System.Drawing.Point(146, 172);
            this.edtSentRelativeTargetFolder.Name = "edtSentRelativeTargetFolder";
            this.localizer.SetPropertyName(this.edtSentRelativeTargetFolder, "");
            this.localizer.SetResourceName(this.edtSentRelativeTargetFolder, "");
            this.edtSentRelativeTargetFolder.Size = new System.Drawing.Size(231, 21);
            this.edtSentRelativeTargetFolder.TabIndex = 7;
            // 
            // groupLabel2
            // 
            this.groupLabel2.Location = new System.Drawing.Point(0, 207);
            this.groupLabel2.Name = "groupLabel2";
            this.localizer.SetPropertyName(this.groupLabel2, "");
            this.localizer.SetResourceName(this.groupLabel2, "cm:Catchall");
            this.groupLabel2.Size = new System.Drawing.Size(377, 23);
            this.groupLabel2.TabIndex = 55;
            // 
            // rdbCatchallEnabled
            // 
            this.rdbCatchallEnabled.AutoSize = true;
            this.rdbCatchallEnabled.Checked = true;
            this.rdbCatchallEnabled.Location = new System.Drawing.Point(3, 236);
            this.rdbCatchallEnabled.Name = "rdbCatchallEnabled";
            this.localizer.SetPropertyName(this.rdbCatchallEnabled, "");
            this.localizer.SetResourceName(this.rdbCatchallEnabled, "cm:CatchallEnabled");
            this.rdbCatchallEnabled.Size = new System.Drawing.Size(134, 17);
            this.rdbCatchallEnabled.TabIndex = 8;
            this.rdbCatchallEnabled.TabStop = true;
            this.rdbCatchallEnabled.UseVisualStyleBackColor = true;
            this.rdbCatchallEnabled.Click += new System.EventHandler(this.rdbCatchall_Click);
            // 
            // rdbCatchallDisabled
            // 
            this.rdbCatchallDisabled.AutoSize = true;
            this.rdbCatchallDisabled.Location = new System.Drawing.Point(3, 259);
            this.rdbCatchallDisabled.Name = "rdbCatchallDisabled";
            this.localizer.SetPropertyName(this.rdbCatchallDisabled, "");
            this.localizer.SetResourceName(this.rdbCatchallDisabled, "cm:CatchallDisabled");
            this.rdbCatchallDisabled.Size = new System.Drawing.Size(136, 17);
            this.rdbCatchallDisabled.TabIndex = 11;
            this.rdbCatchallDisabled.UseVisualStyleBackColor = true;
            this.rdbCatchallDisabled.Click += new System.EventHandler(this.rdbCatchall_Click);
            // 
            // edtCatchallTargetFolder
            // 
            this.edtCatchallTargetFolder.BackColor = System.Drawing.SystemColors.Control;
            this.edtCatchallTargetFolder.CueBanner = null;
            this.edtCatchallTargetFolder.Location = new System.Drawing.Point(146, 235);
            this.edtCatchallTargetFolder.Name = "edtCatchallTargetFolder";
            this.localizer.SetPropertyName(this.edtCatchallTargetFolder, "");
            this.edtCatchallTargetFolder.ReadOnly = true;
            this.localizer.SetResourceName(this.edtCatchallTargetFolder, "");
            this.edtCatchallTargetFolder.Size = new System.Drawing.Size(195, 21);
            this.edtCatchallTargetFolder.TabIndex = 9;
            // 
            // btnCatchallTargetFolderBrowse
            // 
            this.btnCatchallTargetFolderBrowse.BackColor = System.Drawing.SystemColors.Control;
            this.btnCatchallTargetFolderBrowse.Location = new System.Drawing.Point(347, 233);
            this.btnCatchallTargetFolderBrowse.Name = "btnCatchallTargetFolderBrowse";
            this.localizer.SetPropertyName(this.btnCatchallTargetFolderBrowse, "");
            this.localizer.SetResourceName(this.btnCatchallTargetFolderBrowse, "");
            this.btnCatchallTargetFolderBrowse.Size = new System.Drawing.Size(30, 23);
            this.btnCatchallTargetFolderBrowse.TabIndex = 10;
            this.btnCatchallTargetFolderBrowse.Text = "...";
            this.btnCatchallTargetFolderBrowse.UseVisualStyleBackColor = true;
            this.btnCatchallTargetFolderBrowse.Click += new System.EventHandler(this.btnCatchallTargetFolderBrowse_Click);
            // 
            // btnDirectorySyncConfigure
            // 
            this.btnDirectorySyncConfigure.BackColor = System.Drawing.SystemColors.Control;
            this.btnDirectorySyncConfigure.Location = new System.Drawing.Point(298, 314);
            this.btnDirectorySyncConfigure.Name = "btnDirectorySyncConfigure";
            this.localizer.SetPropertyName(this.btnDirectorySyncConfigure, "");
            this.localizer.SetResourceName(this.btnDirectorySyncConfigure, "DirectorySyncConfigure");
            this.btnDirectorySyncConfigure.Size = new System.Drawing.Size(79, 23);
            this.btnDirectorySyncConfigure.TabIndex = 14;
            this.btnDirectorySyncConfigure.UseVisualStyleBackColor = true;
            this.btnDirectorySyncConfigure.Click += new System.EventHandler(this.btnDirectorySyncConfigure_Click);
            // 
            // chkDirectorySync
            // 
            this.chkDirectorySync.AutoSize = true;
            this.chkDirectorySync.Location = new System.Drawing.Point(3, 319);
            this.chkDirectorySync.Name = "chkDirectorySync";
            this.localizer.SetPropertyName(this.chkDirectorySync, "");
            this.localizer.SetResourceName(this.chkDirectorySync, "ActiveDirectorySync");
            this.chkDirectorySync.Size = new System.Drawing.Size(139, 17);
            this.chkDirectorySync.TabIndex = 13;
            this.chkDirectorySync.UseVisualStyleBackColor = true;
            // 
            // lblDirectoryServices
            // 
            this.lblDirectoryServices.Location = new System.Drawing.Point(0, 290);
            this.lblDirectoryServices.Name = "lblDirectoryServices";
            this.localizer.SetPropertyName(this.lblDirectoryServices, "");
            this.localizer.SetResourceName(this.lblDirectoryServices, "DirectoryServices");
            this.lblDirectoryServices.Size = new System.Drawing.Size(377, 23);
            this.lblDirectoryServices.TabIndex = 61;
            // 
            // MultidropImportProfileEditor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.edtSentRelativeTargetFolder);
            this.Controls.Add(this.edtInboxRelativeTargetFolder);
            this.Controls.Add(this.cmbProtocol);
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
            this.Controls.Add(this.chkIgnoreSSLPolicyErrors);
            this.Controls.Add(this.edtUserName);
            this.Controls.Add(this.btnTest);
            this.Controls.Add(this.lblPassword);
            this.Controls.Add(this.edtPassword);
            this.Controls.Add(this.lblUserName);
            this.Controls.Add(this.lblProtocol);
            this.Controls.Add(this.edtHost);
            this.Controls.Add(this.lblHost);
            this.Name = "MultidropImportProfileEditor";
            this.localizer.SetPropertyName(this, "");
            this.localizer.SetResourceName(this, "");
            this.Size = new System.Drawing.Size(380, 347);
            ((System.ComponentModel.ISupportInitialize)(this.localizer)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
