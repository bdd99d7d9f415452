using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using RalviRio.Controls;

namespace RalviRio.Client.Profiles
{
	partial class ExchangeImportProfileEditor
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
			components = new System.ComponentModel.Container();
			this.lblHost = new MSLabel();
			this.edtHost = new MSTextBox();
			this.cmbProtocol = new MSComboBox();
			this.lblProtocol = new MSLabel();
			this.lblUserName = new MSLabel();
			this.edtPassword = new MSTextBox();
			this.lblPassword = new MSLabel();
			this.btnTest = new MSButton();
			localizer = new ResourceLocalizer(components);
			edtUserName = new MSTextBox();
			chkIgnoreSSLPolicyErrors = new MSCheckBox();
			edtHttpMailbox = new MSTextBox();
			this.lblHttpMailbox = new MSLabel();
			this.imapWarning = new MessageBoxControl();
			this.lblMailboxNote = new MSLabel();
			((ISupportInitialize) (localizer)).BeginInit();
			SuspendLayout();
			//
			// lblHost
			//
			lblHost.AutoSize = true;
			lblHost.Location = new Point(0, 29);
			lblHost.Name = "lblHost";
			localizer.SetPropertyName(lblHost, "");
			localizer.SetResourceName(lblHost, "cm:Host");
			lblHost.Size = new Size(62, 13);
			lblHost.TabIndex = 28;
			//
			// edtHost
			//
			edtHost.Location = new Point(85, 26);
			edtHost.Name = "edtHost";
			localizer.SetPropertyName(edtHost, "CueBanner");
			localizer.SetResourceName(edtHost, "cm:Autodiscover");
			edtHost.Size = new Size(206, 21);
			edtHost.TabIndex = 2;
			//
			// cmbProtocol
			//
			cmbProtocol.DrawMode = DrawMode.OwnerDrawFixed;
			cmbProtocol.DropDownStyle = ComboBoxStyle.DropDownList;
			cmbProtocol.DropDownWidth = 70;
			cmbProtocol.Items.AddRange(new object[]
				{
					"IMAP",
					"IMAP-TLS",
					"IMAP-SSL",
					"HTTP",
					"HTTPS"
				});
			cmbProtocol.Location = new Point(85, 0);
			cmbProtocol.Name = "cmbProtocol";
			localizer.SetPropertyName(cmbProtocol, "");
			localizer.SetResourceName(cmbProtocol, "");
			cmbProtocol.Size = new Size(70, 22);
			cmbProtocol.TabIndex = 0;
			cmbProtocol.DrawItem += new DrawItemEventHandler(this.cmbProtocol_DrawItem);
			cmbProtocol.SelectedIndexChanged += new EventHandler(this.cmbProtocol_SelectedIndexChanged);
			//
			// lblProtocol
			//
			lblProtocol.AutoSize = true;
			lblProtocol.Location = new Point(0, 3);
			lblProtocol.Name = "lblProtocol";
			localizer.SetPropertyName(lblProtocol, "");
			localizer.SetResourceName(lblProtocol, "cm:Protocol");
			lblProtocol.Size = new Size(79, 13);
			lblProtocol.TabIndex = 31;
			//
			// lblUserName
			//
			lblUserName.AutoSize = true;
			lblUserName.Location = new Point(0, 55);
			lblUserName.Name = "lblUserName";
			localizer.SetPropertyName(lblUserName, "");
			localizer.SetResourceName(lblUserName, "cm:UserName");
			lblUserName.Size = new Size(89, 13);
			lblUserName.TabIndex = 33;
			//
			// edtPassword
			//
			edtPassword.Location = new Point(85, 78);
			edtPassword.Name = "edtPassword";
			localizer.SetPropertyName(edtPassword, "");
			localizer.SetResourceName(edtPassword, "");
			edtPassword.Size = new Size(206, 21);
			edtPassword.TabIndex = 4;
			edtPassword.UseSystemPasswordChar = true;
			//
			// lblPassword
			//
			lblPassword.AutoSize = true;
			lblPassword.Location = new Point(0, 81);
			lblPassword.Name = "lblPassword";
			localizer.SetPropertyName(lblPassword, "");
			localizer.SetResourceName(lblPassword, "cm:Password");
			lblPassword.Size = new Size(86, 13);
			lblPassword.TabIndex = 35;
			//
			// btnTest
			//
			btnTest.Location = new Point(300, 102);
			btnTest.Name = "btnTest";
			localizer.SetPropertyName(btnTest, "");
			localizer.SetResourceName(btnTest, "cm:Test");
			btnTest.Size = new Size(80, 23);
			btnTest.TabIndex = 7;
			btnTest.Click += new EventHandler(this.btnTest_Click);
			//
			// localizer
			//
			localizer.ResourcePrefix = "ExchangeImportProfileEditor_";
			localizer.ResourceSource = "RalviRio.Client.Profiles.UI";
			//
			// edtUserName
			//
			edtUserName.Location = new Point(85, 52);
			edtUserName.Name = "edtUserName";
			localizer.SetPropertyName(edtUserName, "");
			localizer.SetResourceName(edtUserName, "");
			edtUserName.Size = new Size(206, 21);
			edtUserName.TabIndex = 3;
			edtUserName.TextChanged += new EventHandler(this.edtUserName_TextChanged);
			edtUserName.Leave += new EventHandler(this.edtUserName_Leave);
			//
			// chkIgnoreSSLPolicyErrors
			//
			chkIgnoreSSLPolicyErrors.AutoSize = true;
			chkIgnoreSSLPolicyErrors.Location = new Point(161, 2);
			chkIgnoreSSLPolicyErrors.Name = "chkIgnoreSSLPolicyErrors";
			localizer.SetPropertyName(chkIgnoreSSLPolicyErrors, "");
			localizer.SetResourceName(chkIgnoreSSLPolicyErrors, "cm:IgnoreSSLPolicyErrors");
			chkIgnoreSSLPolicyErrors.Size = new Size(164, 17);
			chkIgnoreSSLPolicyErrors.TabIndex = 1;
			//
			// edtHttpMailbox
			//
			edtHttpMailbox.Location = new Point(85, 104);
			edtHttpMailbox.Name = "edtHttpMailbox";
			localizer.SetPropertyName(edtHttpMailbox, "");
			localizer.SetResourceName(edtHttpMailbox, "");
			edtHttpMailbox.Size = new Size(206, 21);
			edtHttpMailbox.TabIndex = 5;
			edtHttpMailbox.TextChanged += new EventHandler(this.edtHttpMailbox_TextChanged);
			//
			// lblHttpMailbox
			//
			this.lblHttpMailbox.AutoSize = true;
			this.lblHttpMailbox.Location = new Point(0, 107);
			this.lblHttpMailbox.Name = "lblHttpMailbox";
			localizer.SetPropertyName(this.lblHttpMailbox, "");
			localizer.SetResourceName(this.lblHttpMailbox, "Mailbox");
			this.lblHttpMailbox.Size = new Size(59, 13);
			this.lblHttpMailbox.TabIndex = 49;
			//
			// imapWarning
			//
			this.imapWarning.Icon = MessageBoxIcon.Exclamation;
			this.imapWarning.Location = new Point(0, 135);
			this.imapWarning.Name = "imapWarning";
			localizer.SetPropertyName(this.imapWarning, "");
			localizer.SetResourceName(this.imapWarning, "");
			this.imapWarning.Size = new Size(380, 65);
			this.imapWarning.TabIndex = 50;
			this.imapWarning.Text = "[imapWarning]";
			//
			// lblMailboxNote
			//
			this.lblMailboxNote.AutoSize = true;
			this.lblMailboxNote.Font = new Font("Tahoma", 7F);
			this.lblMailboxNote.Location = new Point(83, 128);
			this.lblMailboxNote.Name = "lblMailboxNote";
			localizer.SetPropertyName(this.lblMailboxNote, "");
			localizer.SetResourceName(this.lblMailboxNote, "MailboxNote");
			this.lblMailboxNote.Size = new Size(74, 12);
			this.lblMailboxNote.TabIndex = 73;
			//
			// ExchangeImportProfileEditor
			//
			AutoScaleDimensions = new SizeF(96F, 96F);
			AutoScaleMode = AutoScaleMode.Dpi;
			Controls.Add(this.edtHttpMailbox);
			Controls.Add(this.cmbProtocol);
			Controls.Add(this.lblMailboxNote);
			Controls.Add(this.imapWarning);
			Controls.Add(this.lblHttpMailbox);
			Controls.Add(this.chkIgnoreSSLPolicyErrors);
			Controls.Add(edtUserName);
			Controls.Add(this.btnTest);
			Controls.Add(this.lblPassword);
			Controls.Add(this.edtPassword);
			Controls.Add(this.lblUserName);
			Controls.Add(this.lblProtocol);
			Controls.Add(this.edtHost);
			Controls.Add(this.lblHost);
			Name = "ExchangeImportProfileEditor";
			localizer.SetPropertyName(this, "");
			localizer.SetResourceName(this, "");
			Size = new Size(380, 200);
			((ISupportInitialize) (localizer)).EndInit();
			ResumeLayout(false);
			PerformLayout();
		}

		#endregion

		#region Fields from Designer

		private MSLabel lblHost;
		private MSTextBox edtHost;
		private MSComboBox cmbProtocol;
		private MSLabel lblProtocol;
		private MSLabel lblUserName;
		private MSTextBox edtPassword;
		private MSLabel lblPassword;
		private MSButton btnTest;
		private ResourceLocalizer localizer;
		private MSTextBox edtUserName;
		private MSCheckBox chkIgnoreSSLPolicyErrors;
		private MSTextBox edtHttpMailbox;
		private MSLabel lblHttpMailbox;

		#endregion

		private MessageBoxControl imapWarning;
		private MSLabel lblMailboxNote;

		// Text in HOST box when http protocol is selected.  Saved from the designer, so it works even if the
		// text is changed in the future.
		private string _edtHostHttpCueBanner;
		private bool publicFolders;
		private bool archiveMailbox;
	}
}
