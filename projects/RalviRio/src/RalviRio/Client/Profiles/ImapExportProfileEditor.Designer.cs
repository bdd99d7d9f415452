using System;

using RalviRio.Controls;
using System.ComponentModel;

namespace RalviRio.Client.Profiles
{
	partial class ImapExportProfileEditor
	{
		private System.ComponentModel.IContainer components = null;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.lblHost = new RalviRio.Controls.MSLabel();
			this.edtHost = new RalviRio.Controls.MSTextBox();
			this.cmbProtocol = new RalviRio.Controls.MSComboBox();
			this.lblProtocol = new RalviRio.Controls.MSLabel();
			this.edtUserName = new RalviRio.Controls.MSTextBox();
			this.lblUserName = new RalviRio.Controls.MSLabel();
			this.edtPassword = new RalviRio.Controls.MSTextBox();
			this.lblPassword = new RalviRio.Controls.MSLabel();
			this.btnTest = new RalviRio.Controls.MSButton();
			this.localizer = new ResourceLocalizer(this.components);
			this.chkIgnoreSSLPolicyErrors = new RalviRio.Controls.MSCheckBox();
			((System.ComponentModel.ISupportInitialize)(this.localizer)).BeginInit();
			this.SuspendLayout();
			// 
			// lblHost
			// 
			this.lblHost.AutoSize = true;
			this.lblHost.Location = new System.Drawing.Point(0, 3);
			this.lblHost.Name = "lblHost";
			this.localizer.SetPropertyName(this.lblHost, "");
			this.localizer.SetResourceName(this.lblHost, "cm:Host");
			this.lblHost.Size = new System.Drawing.Size(62, 13);
			this.lblHost.TabIndex = 28;
			// 
			// edtHost
			// 
			this.edtHost.Location = new System.Drawing.Point(85, 0);
			this.edtHost.Name = "edtHost";
			this.localizer.SetPropertyName(this.edtHost, "");
			this.localizer.SetResourceName(this.edtHost, "");
			this.edtHost.Size = new System.Drawing.Size(206, 21);
			this.edtHost.TabIndex = 0;
			// 
			// cmbProtocol
			// 
			this.cmbProtocol.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbProtocol.DropDownWidth = 70;
			this.cmbProtocol.Items.AddRange(new object[] { "IMAP", "IMAP-TLS", "IMAP-SSL" });
			this.cmbProtocol.Location = new System.Drawing.Point(85, 26);
			this.cmbProtocol.Name = "cmbProtocol";
			this.localizer.SetPropertyName(this.cmbProtocol, "");
			this.localizer.SetResourceName(this.cmbProtocol, "");
			this.cmbProtocol.Size = new System.Drawing.Size(70, 21);
			this.cmbProtocol.TabIndex = 1;
			this.cmbProtocol.SelectedIndexChanged += new System.EventHandler(this.cmbProtocol_SelectedIndexChanged);
			// 
			// lblProtocol
			// 
			this.lblProtocol.AutoSize = true;
			this.lblProtocol.Location = new System.Drawing.Point(0, 29);
			this.lblProtocol.Name = "lblProtocol";
			this.localizer.SetPropertyName(this.lblProtocol, "");
			this.localizer.SetResourceName(this.lblProtocol, "cm:Protocol");
			this.lblProtocol.Size = new System.Drawing.Size(79, 13);
			this.lblProtocol.TabIndex = 31;
			// 
			// edtUserName
			// 
			this.edtUserName.Location = new System.Drawing.Point(85, 52);
			this.edtUserName.Name = "edtUserName";
			this.localizer.SetPropertyName(this.edtUserName, "");
			this.localizer.SetResourceName(this.edtUserName, "");
			this.edtUserName.Size = new System.Drawing.Size(206, 21);
			this.edtUserName.TabIndex = 3;
			this.edtUserName.TextChanged += new System.EventHandler(this.edtUserName_TextChanged);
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
			this.btnTest.Location = new System.Drawing.Point(300, 76);
			this.btnTest.Name = "btnTest";
			this.localizer.SetPropertyName(this.btnTest, "");
			this.localizer.SetResourceName(this.btnTest, "cm:Test");
			this.btnTest.Size = new System.Drawing.Size(80, 23);
			this.btnTest.TabIndex = 5;
			this.btnTest.Click += new System.EventHandler(this.btnTest_Click);
			// 
			// localizer
			// 
			this.localizer.ResourcePrefix = "ImapExportProfileEditor_";
			this.localizer.ResourceSource = "RalviRio.Client.Profiles.UI";
			// 
			// chkIgnoreSSLPolicyErrors
			// 
			this.chkIgnoreSSLPolicyErrors.AutoSize = true;
			this.chkIgnoreSSLPolicyErrors.Location = new System.Drawing.Point(161, 28);
			this.chkIgnoreSSLPolicyErrors.Name = "chkIgnoreSSLPolicyErrors";
			this.localizer.SetPropertyName(this.chkIgnoreSSLPolicyErrors, "");
			this.localizer.SetResourceName(this.chkIgnoreSSLPolicyErrors, "cm:IgnoreSSLPolicyErrors");
			this.chkIgnoreSSLPolicyErrors.Size = new System.Drawing.Size(164, 17);
			this.chkIgnoreSSLPolicyErrors.TabIndex = 2;
			this.chkIgnoreSSLPolicyErrors.TabStop = false;
			// 
			// ImapExportProfileEditor
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.Controls.Add(this.cmbProtocol);
			this.Controls.Add(this.edtUserName);
			this.Controls.Add(this.chkIgnoreSSLPolicyErrors);
			this.Controls.Add(this.btnTest);
			this.Controls.Add(this.lblPassword);
			this.Controls.Add(this.edtPassword);
			this.Controls.Add(this.lblUserName);
			this.Controls.Add(this.lblProtocol);
			this.Controls.Add(this.edtHost);
			this.Controls.Add(this.lblHost);
			this.Name = "ImapExportProfileEditor";
			this.localizer.SetPropertyName(this, "");
			this.localizer.SetResourceName(this, "");
			this.Size = new System.Drawing.Size(380, 116);
			((System.ComponentModel.ISupportInitialize)(this.localizer)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private MSLabel lblHost;
		private MSLabel lblPassword;
		private MSLabel lblProtocol;
		private MSLabel lblUserName;
		private MSButton btnTest;
		private MSComboBox cmbProtocol;
		private MSTextBox edtHost;
		private MSTextBox edtPassword;
		private ResourceLocalizer localizer;
		private MSTextBox edtUserName;
		private MSCheckBox chkIgnoreSSLPolicyErrors;
	}
}
