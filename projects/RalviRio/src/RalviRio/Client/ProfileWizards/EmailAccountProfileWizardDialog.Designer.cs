namespace RalviRio.Client.ProfileWizards
{
	partial class EmailAccountProfileWizardDialog
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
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
			this.btnOK = new RalviRio.Controls.MSButton();
			this.lblTitle = new RalviRio.Controls.MSLabel();
			this.btnCancel = new RalviRio.Controls.MSButton();
			this.lblPrompt = new RalviRio.Controls.MSLabel();
			this.btnHelp = new RalviRio.Controls.MSButton();
			this.chkManualConfig = new RalviRio.Controls.MSCheckBox();
			this.lblPassword = new RalviRio.Controls.MSLabel();
			this.edtPassword = new RalviRio.Controls.MSTextBox();
			this.lblEmailAddress = new RalviRio.Controls.MSLabel();
			this.edtEmailAddress = new RalviRio.Controls.MSTextBox();
			this.edtServerName = new RalviRio.Controls.MSTextBox();
			this.cmbServerType = new RalviRio.Controls.MSComboBox();
			this.lblServerName = new RalviRio.Controls.MSLabel();
			this.lblServerType = new RalviRio.Controls.MSLabel();
			this.edtUserName = new RalviRio.Controls.MSTextBox();
			this.lblUserName = new RalviRio.Controls.MSLabel();
			this.picture = new System.Windows.Forms.PictureBox();
			this.localizer = new ResourceLocalizer(this.components);
			this.chkIgnoreSSLPolicyErrors = new RalviRio.Controls.MSCheckBox();
			((System.ComponentModel.ISupportInitialize)(this.picture)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.localizer)).BeginInit();
			this.SuspendLayout();
			// 
			// btnOK
			// 
			this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnOK.Location = new System.Drawing.Point(179, 299);
			this.btnOK.Name = "btnOK";
			this.localizer.SetPropertyName(this.btnOK, "");
			this.localizer.SetResourceName(this.btnOK, "OK");
			this.btnOK.Size = new System.Drawing.Size(80, 23);
			this.btnOK.TabIndex = 7;
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// lblTitle
			// 
			this.lblTitle.AutoSize = true;
			this.lblTitle.Font = new System.Drawing.Font("Tahoma", 13.00F, System.Drawing.FontStyle.Bold);
			this.lblTitle.Location = new System.Drawing.Point(81, 18);
			this.lblTitle.Name = "lblTitle";
			this.localizer.SetPropertyName(this.lblTitle, "");
			this.localizer.SetResourceName(this.lblTitle, "Title");
			this.lblTitle.Size = new System.Drawing.Size(79, 22);
			this.lblTitle.TabIndex = 14;
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(265, 299);
			this.btnCancel.Name = "btnCancel";
			this.localizer.SetPropertyName(this.btnCancel, "");
			this.localizer.SetResourceName(this.btnCancel, "Cancel");
			this.btnCancel.Size = new System.Drawing.Size(80, 23);
			this.btnCancel.TabIndex = 8;
			// 
			// lblPrompt
			// 
			this.lblPrompt.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.lblPrompt.Location = new System.Drawing.Point(82, 62);
			this.lblPrompt.Name = "lblPrompt";
			this.localizer.SetPropertyName(this.lblPrompt, "");
			this.localizer.SetResourceName(this.lblPrompt, "HelpText");
			this.lblPrompt.Size = new System.Drawing.Size(345, 30);
			this.lblPrompt.TabIndex = 32;
			// 
			// btnHelp
			// 
			this.btnHelp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnHelp.Location = new System.Drawing.Point(351, 299);
			this.btnHelp.Name = "btnHelp";
			this.localizer.SetPropertyName(this.btnHelp, "");
			this.localizer.SetResourceName(this.btnHelp, "Help");
			this.btnHelp.Size = new System.Drawing.Size(80, 23);
			this.btnHelp.TabIndex = 9;
			this.btnHelp.Click += new System.EventHandler(this.btnHelp_Click);
			// 
			// chkManualConfig
			// 
			this.chkManualConfig.AutoSize = true;
			this.chkManualConfig.Location = new System.Drawing.Point(177, 150);
			this.chkManualConfig.Name = "chkManualConfig";
			this.localizer.SetPropertyName(this.chkManualConfig, "");
			this.localizer.SetResourceName(this.chkManualConfig, "ManualConfig");
			this.chkManualConfig.Size = new System.Drawing.Size(107, 17);
			this.chkManualConfig.TabIndex = 2;
			this.chkManualConfig.Click += new System.EventHandler(this.chkManualConfig_Click);
			// 
			// lblPassword
			// 
			this.lblPassword.AutoSize = true;
			this.lblPassword.Location = new System.Drawing.Point(82, 126);
			this.lblPassword.Name = "lblPassword";
			this.localizer.SetPropertyName(this.lblPassword, "");
			this.localizer.SetResourceName(this.lblPassword, "Password");
			this.lblPassword.Size = new System.Drawing.Size(69, 13);
			this.lblPassword.TabIndex = 65;
			// 
			// edtPassword
			// 
			this.edtPassword.Location = new System.Drawing.Point(177, 123);
			this.edtPassword.Name = "edtPassword";
			this.localizer.SetPropertyName(this.edtPassword, "");
			this.localizer.SetResourceName(this.edtPassword, "");
			this.edtPassword.Size = new System.Drawing.Size(206, 21);
			this.edtPassword.TabIndex = 1;
			this.edtPassword.UseSystemPasswordChar = true;
			this.edtPassword.TextChanged += new System.EventHandler(this.TextBox_TextChanged);
			// 
			// lblEmailAddress
			// 
			this.lblEmailAddress.AutoSize = true;
			this.lblEmailAddress.Location = new System.Drawing.Point(82, 99);
			this.lblEmailAddress.Name = "lblEmailAddress";
			this.localizer.SetPropertyName(this.lblEmailAddress, "");
			this.localizer.SetResourceName(this.lblEmailAddress, "EmailAddress");
			this.lblEmailAddress.Size = new System.Drawing.Size(86, 13);
			this.lblEmailAddress.TabIndex = 64;
			// 
			// edtEmailAddress
			// 
			this.edtEmailAddress.Enabled = false;
			this.edtEmailAddress.Location = new System.Drawing.Point(177, 96);
			this.edtEmailAddress.Name = "edtEmailAddress";
			this.localizer.SetPropertyName(this.edtEmailAddress, "");
			this.localizer.SetResourceName(this.edtEmailAddress, "");
			this.edtEmailAddress.Size = new System.Drawing.Size(206, 21);
			this.edtEmailAddress.TabIndex = 0;
			this.edtEmailAddress.TextChanged += new System.EventHandler(this.TextBox_TextChanged);
			// 
			// edtServerName
			// 
			this.edtServerName.Location = new System.Drawing.Point(177, 231);
			this.edtServerName.Name = "edtServerName";
			this.localizer.SetPropertyName(this.edtServerName, "");
			this.localizer.SetResourceName(this.edtServerName, "");
			this.edtServerName.Size = new System.Drawing.Size(206, 21);
			this.edtServerName.TabIndex = 5;
			this.edtServerName.TextChanged += new System.EventHandler(this.TextBox_TextChanged);
			// 
			// cmbServerType
			// 
			this.cmbServerType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbServerType.FormattingEnabled = true;
			this.cmbServerType.Location = new System.Drawing.Point(177, 181);
			this.cmbServerType.Name = "cmbServerType";
			this.localizer.SetPropertyName(this.cmbServerType, "");
			this.localizer.SetResourceName(this.cmbServerType, "");
			this.cmbServerType.Size = new System.Drawing.Size(206, 21);
			this.cmbServerType.TabIndex = 3;
			this.cmbServerType.SelectedIndexChanged += new System.EventHandler(this.cmbServerType_SelectedIndexChanged);
			// 
			// lblServerName
			// 
			this.lblServerName.AutoSize = true;
			this.lblServerName.Location = new System.Drawing.Point(82, 234);
			this.lblServerName.Name = "lblServerName";
			this.localizer.SetPropertyName(this.lblServerName, "");
			this.localizer.SetResourceName(this.lblServerName, "ServerName");
			this.lblServerName.Size = new System.Drawing.Size(82, 13);
			this.lblServerName.TabIndex = 70;
			// 
			// lblServerType
			// 
			this.lblServerType.AutoSize = true;
			this.lblServerType.Location = new System.Drawing.Point(82, 184);
			this.lblServerType.Name = "lblServerType";
			this.localizer.SetPropertyName(this.lblServerType, "");
			this.localizer.SetResourceName(this.lblServerType, "ServerType");
			this.lblServerType.Size = new System.Drawing.Size(79, 13);
			this.lblServerType.TabIndex = 71;
			// 
			// edtUserName
			// 
			this.edtUserName.Location = new System.Drawing.Point(177, 258);
			this.edtUserName.Name = "edtUserName";
			this.localizer.SetPropertyName(this.edtUserName, "");
			this.localizer.SetResourceName(this.edtUserName, "");
			this.edtUserName.Size = new System.Drawing.Size(206, 21);
			this.edtUserName.TabIndex = 6;
			this.edtUserName.TextChanged += new System.EventHandler(this.TextBox_TextChanged);
			// 
			// lblUserName
			// 
			this.lblUserName.AutoSize = true;
			this.lblUserName.Location = new System.Drawing.Point(82, 261);
			this.lblUserName.Name = "lblUserName";
			this.localizer.SetPropertyName(this.lblUserName, "");
			this.localizer.SetResourceName(this.lblUserName, "UserName");
			this.lblUserName.Size = new System.Drawing.Size(72, 13);
			this.lblUserName.TabIndex = 74;
			// 
			// picture
			// 
			this.picture.Location = new System.Drawing.Point(13, 13);
			this.picture.Name = "picture";
			this.localizer.SetPropertyName(this.picture, "");
			this.localizer.SetResourceName(this.picture, "");
			this.picture.Size = new System.Drawing.Size(48, 48);
			this.picture.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			this.picture.TabIndex = 13;
			this.picture.TabStop = false;
			// 
			// localizer
			// 
			this.localizer.ResourcePrefix = "EmailAccountProfileWizardDialog_";
			this.localizer.ResourceSource = "RalviRio.Client.ProfileWizards.UI";
			// 
			// chkIgnoreSSLPolicyErrors
			// 
			this.chkIgnoreSSLPolicyErrors.AutoSize = true;
			this.chkIgnoreSSLPolicyErrors.Location = new System.Drawing.Point(177, 208);
			this.chkIgnoreSSLPolicyErrors.Name = "chkIgnoreSSLPolicyErrors";
			this.localizer.SetPropertyName(this.chkIgnoreSSLPolicyErrors, "");
			this.localizer.SetResourceName(this.chkIgnoreSSLPolicyErrors, "cm:IgnoreSSLPolicyErrors");
			this.chkIgnoreSSLPolicyErrors.Size = new System.Drawing.Size(164, 17);
			this.chkIgnoreSSLPolicyErrors.TabIndex = 75;
			// 
			// EmailAccountProfileWizardDialog
			// 
			this.localizer.SetResourceName(this, "");
			this.AcceptButton = this.btnOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.BackColor = System.Drawing.SystemColors.Control;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(444, 335);
			this.Controls.Add(this.chkIgnoreSSLPolicyErrors);
			this.Controls.Add(this.lblUserName);
			this.Controls.Add(this.edtUserName);
			this.Controls.Add(this.lblServerName);
			this.Controls.Add(this.edtServerName);
			this.Controls.Add(this.chkManualConfig);
			this.Controls.Add(this.lblPassword);
			this.Controls.Add(this.edtPassword);
			this.Controls.Add(this.lblEmailAddress);
			this.Controls.Add(this.edtEmailAddress);
			this.Controls.Add(this.btnHelp);
			this.Controls.Add(this.lblPrompt);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.lblTitle);
			this.Controls.Add(this.picture);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.lblServerType);
			this.Controls.Add(this.cmbServerType);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "EmailAccountProfileWizardDialog";
			this.Padding = new System.Windows.Forms.Padding(10);
			this.localizer.SetPropertyName(this, "");
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "RalviRio";
			this.Shown += new System.EventHandler(this.EmailAccountProfileWizardDialog_Shown);
			((System.ComponentModel.ISupportInitialize)(this.picture)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.localizer)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private Controls.MSButton btnOK;
		private System.Windows.Forms.PictureBox picture;
		private Controls.MSLabel lblTitle;
		private Controls.MSButton btnCancel;
		private Controls.MSLabel lblPrompt;
		private Controls.MSButton btnHelp;
		private Controls.MSCheckBox chkManualConfig;
		private Controls.MSLabel lblPassword;
		private Controls.MSTextBox edtPassword;
		private Controls.MSLabel lblEmailAddress;
		private Controls.MSTextBox edtEmailAddress;
		private Controls.MSTextBox edtServerName;
		private Controls.MSComboBox cmbServerType;
		private Controls.MSLabel lblServerName;
		private Controls.MSLabel lblServerType;
		private Controls.MSTextBox edtUserName;
		private Controls.MSLabel lblUserName;
		private ResourceLocalizer localizer;
		private Controls.MSCheckBox chkIgnoreSSLPolicyErrors;
	}
}
