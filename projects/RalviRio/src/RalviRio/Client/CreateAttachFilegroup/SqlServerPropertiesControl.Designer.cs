namespace RalviRio.Client.CreateAttachFilegroup {
    partial class SqlServerPropertiesControl {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.localizer = new ResourceLocalizer(this.components);
            this.fileGroupNameAndCurrentControl = new FileGroupNameAndCurrentControl();
            this.groupLabel1 = new RalviRio.Controls.GroupLabel();
            this.lblStorageHelp = new RalviRio.Controls.MSLabel();
            this.cmbDatabasename = new RalviRio.Controls.MSComboBox();
            this.cmbServername = new RalviRio.Controls.MSComboBox();
            this.cmbContentStoreType = new RalviRio.Controls.MSComboBox();
            this.lblIndexPath = new RalviRio.Controls.MSLabel();
            this.lblContentPath = new RalviRio.Controls.MSLabel();
            this.edtIndexPath = new RalviRio.Controls.MSTextBox();
            this.edtContentPath = new RalviRio.Controls.MSTextBox();
            this.lblServername = new RalviRio.Controls.MSLabel();
            this.edtUsername = new RalviRio.Controls.MSTextBox();
            this.lblUsername = new RalviRio.Controls.MSLabel();
            this.edtPassword = new RalviRio.Controls.MSTextBox();
            this.lblPassword = new RalviRio.Controls.MSLabel();
            this.btnTest = new RalviRio.Controls.MSButton();
            this.btnBrowseIndex = new RalviRio.Controls.MSButton();
            this.btnBrowseContent = new RalviRio.Controls.MSButton();
            this.grpContent = new RalviRio.Controls.GroupLabel();
            this.grpIndex = new RalviRio.Controls.GroupLabel();
            this.lblDatabasename = new RalviRio.Controls.MSLabel();
            this.lblContentStoreType = new RalviRio.Controls.MSLabel();
            ((System.ComponentModel.ISupportInitialize)(this.localizer)).BeginInit();
            this.SuspendLayout();
            // 
            // localizer
            // 
            this.localizer.ResourcePrefix = "CAFGDialogPage3C_";
            this.localizer.ResourceSource = "RalviRio.Client.CreateAttachFilegroup.UI";
            // 
            // fileGroupNameAndCurrentControl
            // 
            this.fileGroupNameAndCurrentControl.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.fileGroupNameAndCurrentControl.InputLeftPadding = 116;
            this.fileGroupNameAndCurrentControl.InputRightPadding = 64;
            this.fileGroupNameAndCurrentControl.Location = new System.Drawing.Point(0, 0);
            this.fileGroupNameAndCurrentControl.Name = "fileGroupNameAndCurrentControl";
            this.localizer.SetPropertyName(this.fileGroupNameAndCurrentControl, "");
            this.localizer.SetResourceName(this.fileGroupNameAndCurrentControl, "");
            this.fileGroupNameAndCurrentControl.Size = new System.Drawing.Size(450, 90);
            this.fileGroupNameAndCurrentControl.TabIndex = 0;
            this.fileGroupNameAndCurrentControl.FileGroupNameChanged += new System.EventHandler(this.fileGroupNameAndCurrentControl1_FileGroupNameChanged);
            // 
            // groupLabel1
            // 
            this.groupLabel1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.groupLabel1.Location = new System.Drawing.Point(0, 147);
            this.groupLabel1.Name = "groupLabel1";
            this.localizer.SetPropertyName(this.groupLabel1, "");
            this.localizer.SetResourceName(this.groupLabel1, "Database");
            this.groupLabel1.Size = new System.Drawing.Size(450, 23);
            this.groupLabel1.TabIndex = 2;
            // 
            // lblStorageHelp
            // 
            this.lblStorageHelp.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblStorageHelp.Location = new System.Drawing.Point(0, 99);
            this.lblStorageHelp.Name = "lblStorageHelp";
            this.localizer.SetPropertyName(this.lblStorageHelp, "");
            this.localizer.SetResourceName(this.lblStorageHelp, "HelpText");
            this.lblStorageHelp.Size = new System.Drawing.Size(450, 48);
            this.lblStorageHelp.TabIndex = 1;
            // 
            // cmbDatabasename
            // 
            this.cmbDatabasename.FormattingEnabled = true;
            this.cmbDatabasename.Location = new System.Drawing.Point(116, 263);
            this.cmbDatabasename.Name = "cmbDatabasename";
            this.localizer.SetPropertyName(this.cmbDatabasename, "");
            this.localizer.SetResourceName(this.cmbDatabasename, "");
            this.cmbDatabasename.Size = new System.Drawing.Size(270, 21);
            this.cmbDatabasename.TabIndex = 10;
            this.cmbDatabasename.DropDown += new System.EventHandler(this.cmbDatabasename_DropDown);
            this.cmbDatabasename.TextChanged += new System.EventHandler(this.edt_TextChanged);
            // 
            // cmbServername
            // 
            this.cmbServername.FormattingEnabled = true;
            this.cmbServername.Location = new System.Drawing.Point(116, 182);
            this.cmbServername.Name = "cmbServername";
            this.localizer.SetPropertyName(this.cmbServername, "");
            this.localizer.SetResourceName(this.cmbServername, "");
            this.cmbServername.Size = new System.Drawing.Size(270, 21);
            this.cmbServername.TabIndex = 4;
            this.cmbServername.DropDown += new System.EventHandler(this.cmbServername_DropDown);
            this.cmbServername.TextChanged += new System.EventHandler(this.edt_TextChanged);
            // 
            // cmbContentStoreType
            // 
            this.cmbContentStoreType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbContentStoreType.FormattingEnabled = true;
            this.cmbContentStoreType.Location = new System.Drawing.Point(116, 327);
            this.cmbContentStoreType.Name = "cmbContentStoreType";
            this.localizer.SetPropertyName(this.cmbContentStoreType, "");
            this.localizer.SetResourceName(this.cmbContentStoreType, "");
            this.cmbContentStoreType.Size = new System.Drawing.Size(270, 21);
            this.cmbContentStoreType.TabIndex = 14;
            this.cmbContentStoreType.SelectedValueChanged += new System.EventHandler(this.cmbContentStoreType_SelectedValueChanged);
            // 
            // lblIndexPath
            // 
            this.lblIndexPath.AutoSize = true;
            this.lblIndexPath.Location = new System.Drawing.Point(21, 423);
            this.lblIndexPath.Name = "lblIndexPath";
            this.localizer.SetPropertyName(this.lblIndexPath, "");
            this.localizer.SetResourceName(this.lblIndexPath, "IndexPath");
            this.lblIndexPath.Size = new System.Drawing.Size(73, 13);
            this.lblIndexPath.TabIndex = 19;
            // 
            // lblContentPath
            // 
            this.lblContentPath.AutoSize = true;
            this.lblContentPath.Location = new System.Drawing.Point(21, 357);
            this.lblContentPath.Name = "lblContentPath";
            this.localizer.SetPropertyName(this.lblContentPath, "");
            this.localizer.SetResourceName(this.lblContentPath, "ContentPath");
            this.lblContentPath.Size = new System.Drawing.Size(84, 13);
            this.lblContentPath.TabIndex = 15;
            // 
            // edtIndexPath
            // 
            this.edtIndexPath.Location = new System.Drawing.Point(116, 420);
            this.edtIndexPath.Name = "edtIndexPath";
            this.localizer.SetPropertyName(this.edtIndexPath, "");
            this.localizer.SetResourceName(this.edtIndexPath, "");
            this.edtIndexPath.Size = new System.Drawing.Size(270, 21);
            this.edtIndexPath.TabIndex = 20;
            this.edtIndexPath.TextChanged += new System.EventHandler(this.edtIndexPath_TextChanged);
            // 
            // edtContentPath
            // 
            this.edtContentPath.Location = new System.Drawing.Point(116, 354);
            this.edtContentPath.Name = "edtContentPath";
            this.localizer.SetPropertyName(this.edtContentPath, "");
            this.localizer.SetResourceName(this.edtContentPath, "");
            this.edtContentPath.Size = new System.Drawing.Size(270, 21);
            this.edtContentPath.TabIndex = 16;
            this.edtContentPath.TextChanged += new System.EventHandler(this.edtContentPath_TextChanged);
            // 
            // lblServername
            // 
            this.lblServername.AutoSize = true;
            this.lblServername.Location = new System.Drawing.Point(21, 185);
            this.lblServername.Name = "lblServername";
            this.localizer.SetPropertyName(this.lblServername, "");
            this.localizer.SetResourceName(this.lblServername, "Servername");
            this.lblServername.Size = new System.Drawing.Size(81, 13);
            this.lblServername.TabIndex = 3;
            // 
            // edtUsername
            // 
            this.edtUsername.Location = new System.Drawing.Point(116, 209);
            this.edtUsername.Name = "edtUsername";
            this.localizer.SetPropertyName(this.edtUsername, "");
            this.localizer.SetResourceName(this.edtUsername, "");
            this.edtUsername.Size = new System.Drawing.Size(270, 21);
            this.edtUsername.TabIndex = 6;
            this.edtUsername.TextChanged += new System.EventHandler(this.edt_TextChanged);
            // 
            // lblUsername
            // 
            this.lblUsername.AutoSize = true;
            this.lblUsername.Location = new System.Drawing.Point(21, 212);
            this.lblUsername.Name = "lblUsername";
            this.localizer.SetPropertyName(this.lblUsername, "");
            this.localizer.SetResourceName(this.lblUsername, "Username");
            this.lblUsername.Size = new System.Drawing.Size(71, 13);
            this.lblUsername.TabIndex = 5;
            // 
            // edtPassword
            // 
            this.edtPassword.Location = new System.Drawing.Point(116, 236);
            this.edtPassword.Name = "edtPassword";
            this.localizer.SetPropertyName(this.edtPassword, "");
            this.localizer.SetResourceName(this.edtPassword, "");
            this.edtPassword.Size = new System.Drawing.Size(270, 21);
            this.edtPassword.TabIndex = 8;
            this.edtPassword.UseSystemPasswordChar = true;
            this.edtPassword.TextChanged += new System.EventHandler(this.edt_TextChanged);
            // 
            // lblPassword
            // 
            this.lblPassword.AutoSize = true;
            this.lblPassword.Location = new System.Drawing.Point(21, 239);
            this.lblPassword.Name = "lblPassword";
            this.localizer.SetPropertyName(this.lblPassword, "");
            this.localizer.SetResourceName(this.lblPassword, "Password");
            this.lblPassword.Size = new System.Drawing.Size(69, 13);
            this.lblPassword.TabIndex = 7;
            // 
            // btnTest
            // 
            this.btnTest.Location = new System.Drawing.Point(392, 261);
            this.btnTest.Name = "btnTest";
            this.localizer.SetPropertyName(this.btnTest, "");
            this.localizer.SetResourceName(this.btnTest, "TestConnection");
            this.btnTest.Size = new System.Drawing.Size(55, 23);
            this.btnTest.TabIndex = 11;
            this.btnTest.Click += new System.EventHandler(this.btnTest_Click);
            // 
            // btnBrowseIndex
            // 
            this.btnBrowseIndex.Location = new System.Drawing.Point(392, 418);
            this.btnBrowseIndex.Name = "btnBrowseIndex";
            this.localizer.SetPropertyName(this.btnBrowseIndex, "");
            this.localizer.SetResourceName(this.btnBrowseIndex, "");
            this.btnBrowseIndex.Size = new System.Drawing.Size(30, 23);
            this.btnBrowseIndex.TabIndex = 21;
            this.btnBrowseIndex.Text = "...";
            this.btnBrowseIndex.Click += new System.EventHandler(this.btnBrowseIndex_Click);
            // 
            // btnBrowseContent
            // 
            this.btnBrowseContent.Location = new System.Drawing.Point(392, 352);
            this.btnBrowseContent.Name = "btnBrowseContent";
            this.localizer.SetPropertyName(this.btnBrowseContent, "");
            this.localizer.SetResourceName(this.btnBrowseContent, "");
            this.btnBrowseContent.Size = new System.Drawing.Size(30, 23);
            this.btnBrowseContent.TabIndex = 17;
            this.btnBrowseContent.Text = "...";
            this.btnBrowseContent.Click += new System.EventHandler(this.btnBrowseContent_Click);
            // 
            // grpContent
            // 
            this.grpContent.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.grpContent.Location = new System.Drawing.Point(0, 294);
            this.grpContent.Name = "grpContent";
            this.localizer.SetPropertyName(this.grpContent, "");
            this.localizer.SetResourceName(this.grpContent, "Content");
            this.grpContent.Size = new System.Drawing.Size(450, 23);
            this.grpContent.TabIndex = 12;
            // 
            // grpIndex
            // 
            this.grpIndex.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.grpIndex.Location = new System.Drawing.Point(0, 385);
            this.grpIndex.Name = "grpIndex";
            this.localizer.SetPropertyName(this.grpIndex, "");
            this.localizer.SetResourceName(this.grpIndex, "Index");
            this.grpIndex.Size = new System.Drawing.Size(450, 23);
            this.grpIndex.TabIndex = 18;
            // 
            // lblDatabasename
            // 
            this.lblDatabasename.AutoSize = true;
            this.lblDatabasename.Location = new System.Drawing.Point(21, 266);
            this.lblDatabasename.Name = "lblDatabasename";
            this.localizer.SetPropertyName(this.lblDatabasename, "");
            this.localizer.SetResourceName(this.lblDatabasename, "Databasename");
            this.lblDatabasename.Size = new System.Drawing.Size(95, 13);
            this.lblDatabasename.TabIndex = 9;
            // 
            // lblContentStoreType
            // 
            this.lblContentStoreType.AutoSize = true;
            this.lblContentStoreType.Location = new System.Drawing.Point(21, 330);
            this.lblContentStoreType.Name = "lblContentStoreType";
            this.localizer.SetPropertyName(this.lblContentStoreType, "");
            this.localizer.SetResourceName(this.lblContentStoreType, "ContentStoreType");
            this.lblContentStoreType.Size = new System.Drawing.Size(112, 13);
            this.lblContentStoreType.TabIndex = 13;
            // 
            // SqlServerPropertiesControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.fileGroupNameAndCurrentControl);
            this.Controls.Add(this.groupLabel1);
            this.Controls.Add(this.lblStorageHelp);
            this.Controls.Add(this.cmbDatabasename);
            this.Controls.Add(this.cmbServername);
            this.Controls.Add(this.cmbContentStoreType);
            this.Controls.Add(this.lblIndexPath);
            this.Controls.Add(this.lblContentPath);
            this.Controls.Add(this.edtIndexPath);
            this.Controls.Add(this.edtContentPath);
            this.Controls.Add(this.lblServername);
            this.Controls.Add(this.edtUsername);
            this.Controls.Add(this.lblUsername);
            this.Controls.Add(this.edtPassword);
            this.Controls.Add(this.lblPassword);
            this.Controls.Add(this.btnTest);
            this.Controls.Add(this.btnBrowseIndex);
            this.Controls.Add(this.btnBrowseContent);
            this.Controls.Add(this.grpContent);
            this.Controls.Add(this.grpIndex);
            this.Controls.Add(this.lblDatabasename);
            this.Controls.Add(this.lblContentStoreType);
            this.Name = "SqlServerPropertiesControl";
            this.localizer.SetPropertyName(this, "");
            this.localizer.SetResourceName(this, "");
            this.Size = new System.Drawing.Size(450, 460);
            ((System.ComponentModel.ISupportInitialize)(this.localizer)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private ResourceLocalizer localizer;
        private RalviRio.Controls.MSButton btnBrowseIndex;
        private RalviRio.Controls.MSButton btnBrowseContent;
        private RalviRio.Controls.GroupLabel grpContent;
        private RalviRio.Controls.GroupLabel grpIndex;
        private RalviRio.Controls.MSLabel lblDatabasename;
        private RalviRio.Controls.MSLabel lblServername;
        private RalviRio.Controls.MSTextBox edtUsername;
        private RalviRio.Controls.MSLabel lblUsername;
        private RalviRio.Controls.MSTextBox edtPassword;
        private RalviRio.Controls.MSLabel lblPassword;
        private RalviRio.Controls.MSButton btnTest;
        private RalviRio.Controls.MSTextBox edtContentPath;
        private RalviRio.Controls.MSTextBox edtIndexPath;
        private RalviRio.Controls.MSLabel lblContentPath;
        private RalviRio.Controls.MSLabel lblIndexPath;
        private RalviRio.Controls.MSComboBox cmbContentStoreType;
        private RalviRio.Controls.MSLabel lblContentStoreType;
        private RalviRio.Controls.MSComboBox cmbServername;
        private RalviRio.Controls.MSComboBox cmbDatabasename;
        private RalviRio.Controls.MSLabel lblStorageHelp;
        private RalviRio.Controls.GroupLabel groupLabel1;
        private FileGroupNameAndCurrentControl fileGroupNameAndCurrentControl;
    }
}
