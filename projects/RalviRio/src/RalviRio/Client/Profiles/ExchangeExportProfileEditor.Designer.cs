using System;
using System.Windows.Forms;

using RalviRio.Controls;
using System.ComponentModel;
using System.Drawing;

namespace RalviRio.Client.Profiles
{
	partial class ExchangeExportProfileEditor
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
			this.lblUserName = new RalviRio.Controls.MSLabel();
			this.edtPassword = new RalviRio.Controls.MSTextBox();
			this.lblPassword = new RalviRio.Controls.MSLabel();
			this.btnTest = new RalviRio.Controls.MSButton();
			this.localizer = new ResourceLocalizer(this.components);
			this.edtUserName = new RalviRio.Controls.MSTextBox();
			this.chkIgnoreSSLPolicyErrors = new RalviRio.Controls.MSCheckBox();
			this.lblHttpMailbox = new RalviRio.Controls.MSLabel();
			this.edtHttpMailbox = new RalviRio.Controls.MSTextBox();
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
			this.cmbProtocol.DropDownStyle = ComboBoxStyle.DropDownList;
			this.cmbProtocol.DropDownWidth = 70;
			this.cmbProtocol.Items.AddRange(new object[] { "IMAP", "IMAP-TLS", "IMAP-SSL", "HTTP", "HTTPS" });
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
			this.btnTest.Location = new System.Drawing.Point(300, 102);
			this.btnTest.Name = "btnTest";
			this.localizer.SetPropertyName(this.btnTest, "");
			this.localizer.SetResourceName(this.btnTest, "cm:Test");
			this.btnTest.Size = new System.Drawing.Size(80, 23);
			this.btnTest.TabIndex = 6;
			this.btnTest.Click += new System.EventHandler(this.btnTest_Click);
			// 
			// localizer
			// 
			this.localizer.ResourcePrefix = "ExchangeExportProfileEditor_";
			this.localizer.ResourceSource = "RalviRio.Client.Profiles.UI";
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
			this.edtUserName.Leave += new System.EventHandler(this.edtUserName_Leave);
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
			this.edtHttpMailbox.Location = new System.Drawing.Point(85, 104);
			this.edtHttpMailbox.Name = "edtHttpMailbox";
			this.localizer.SetPropertyName(this.edtHttpMailbox, "");
			this.localizer.SetResourceName(this.edtHttpMailbox, "");
			this.edtHttpMailbox.Size = new System.Drawing.Size(206, 21);
			this.edtHttpMailbox.TabIndex = 5;
			this.edtHttpMailbox.TextChanged += new System.EventHandler(this.edtMailbox_TextChanged);
			// 
			// ExchangeExportProfileEditor
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.Controls.Add(this.edtHttpMailbox);
			this.Controls.Add(this.edtUserName);
			this.Controls.Add(this.edtPassword);
			this.Controls.Add(this.edtHost);
			this.Controls.Add(this.cmbProtocol);
			this.Controls.Add(this.lblHttpMailbox);
			this.Controls.Add(this.chkIgnoreSSLPolicyErrors);
			this.Controls.Add(this.btnTest);
			this.Controls.Add(this.lblPassword);
			this.Controls.Add(this.lblUserName);
			this.Controls.Add(this.lblProtocol);
			this.Controls.Add(this.lblHost);
			this.Name = "ExchangeExportProfileEditor";
			this.localizer.SetPropertyName(this, "");
			this.localizer.SetResourceName(this, "");
			this.Size = new System.Drawing.Size(380, 180);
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
		private MSLabel lblHttpMailbox;
		private MSTextBox edtHttpMailbox;
	}
}
