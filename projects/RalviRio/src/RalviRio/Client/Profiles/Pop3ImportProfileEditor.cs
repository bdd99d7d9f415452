using System;
using RalviRio.Common;
using RalviRio.Controls;

namespace RalviRio.Client.Profiles
{
	public class Pop3ImportProfileEditor : ProfileEditorBase, IHelpTopicProvider
	{
		private System.ComponentModel.IContainer components = null;

#pragma warning disable 169, 169, 649, 649, 649
		private MSButton btnTest;
		private MSLabel lblPassword;
		private MSTextBox edtPassword;
		private MSLabel lblUserName;
		private MSTextBox edtUserName;
		private MSLabel lblProtocol;
		private MSComboBox cmbProtocol;
		private MSTextBox edtHost;
		private MSLabel lblHost;
		private MSLabel lblFoldersNote;
		private ResourceLocalizer localizer;
		private MSLabel lblEmailAddress;
		private MSTextBox edtEmailAddress;
		private MSCheckBox chkIgnoreSSLPolicyErrors;
#pragma warning restore 169, 169, 649, 649, 649

		public Pop3ImportProfileEditor()
		{
#if DEBUG
			if (this.DesignMode) return;
#endif

			InitializeComponent();

			localizer.Execute(this.GetType().Assembly);
		}

		public override void ReadFromProfile(Profile2 profile)
		{
			base.ReadFromProfile(profile);

			Pop3ImportProfile pop3Profile = (Pop3ImportProfile)profile;

			edtEmailAddress.Text = pop3Profile.EmailAddress;
			edtHost.Text = pop3Profile.Host;
			cmbProtocol.Text = pop3Profile.Protocol;
			chkIgnoreSSLPolicyErrors.Checked = pop3Profile.IgnoreSSLPolicyErrors;
			chkIgnoreSSLPolicyErrors.Visible = (pop3Profile.Protocol != "POP3");
			edtUserName.Text = pop3Profile.UserName;
			edtPassword.Text = pop3Profile.Password;

			DoSuggestProfileName();
		}

		public override void WriteToProfile(Profile2 profile)
		{
			base.WriteToProfile(profile);

			Pop3ImportProfile pop3Profile = (Pop3ImportProfile)profile;

			pop3Profile.EmailAddress = NormStr(edtEmailAddress.Text);
			pop3Profile.Host = NormStr(edtHost.Text);
			pop3Profile.Protocol = NormStr(cmbProtocol.Text);
			pop3Profile.IgnoreSSLPolicyErrors = chkIgnoreSSLPolicyErrors.Checked;
			pop3Profile.UserName = NormStr(edtUserName.Text);
			pop3Profile.Password = NormPasswordStr(edtPassword.Text);

			Validate(pop3Profile.EmailAddress != null && EmailValidator.IsEmailAddress(pop3Profile.EmailAddress), edtEmailAddress);
			Validate(pop3Profile.Host != null && HostValidation.HostAndPort.IsMatch(pop3Profile.Host), edtHost);
			Validate(pop3Profile.UserName != null, edtUserName);
			Validate(pop3Profile.Password != null, edtPassword);
		}

		private void DoSuggestProfileName()
		{
			string userName = NormStr(edtUserName.Text);
			if (userName == null)
			{
				SuggestProfileName(new Pop3Connector().GetDisplayName());
			}
			else
			{
				SuggestProfileName(userName + " via " + cmbProtocol.Text);
			}
		}

		private void edtUserName_TextChanged(object sender, EventArgs e)
		{
			DoSuggestProfileName();
		}

		private void cmbProtocol_SelectedIndexChanged(object sender, EventArgs e)
		{
			DoSuggestProfileName();

			chkIgnoreSSLPolicyErrors.Visible = (cmbProtocol.SelectedIndex != 0);
		}

		private void btnTest_Click(object sender, EventArgs e)
		{
			if (ProfileEditorHost.InvokePageAccepting())
			{
				ProfileEditorHost.InteractiveTest();
			}
		}

		private void edtEmailAddress_Leave(object sender, EventArgs e)
		{
			if (NormStr(edtUserName.Text) == null)
			{
				edtUserName.Text = NormStr(edtEmailAddress.Text);
			}
		}

		public string GetHelpTopicId()
		{
			return "arch_mailboxes";
		}

		#region Component Designer generated code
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

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.btnTest = new RalviRio.Controls.MSButton();
			this.lblPassword = new RalviRio.Controls.MSLabel();
			this.edtPassword = new RalviRio.Controls.MSTextBox();
			this.lblUserName = new RalviRio.Controls.MSLabel();
			this.edtUserName = new RalviRio.Controls.MSTextBox();
			this.lblProtocol = new RalviRio.Controls.MSLabel();
			this.cmbProtocol = new RalviRio.Controls.MSComboBox();
			this.edtHost = new RalviRio.Controls.MSTextBox();
			this.lblHost = new RalviRio.Controls.MSLabel();
			this.lblFoldersNote = new RalviRio.Controls.MSLabel();
			this.localizer = new ResourceLocalizer(this.components);
			this.lblEmailAddress = new RalviRio.Controls.MSLabel();
			this.edtEmailAddress = new RalviRio.Controls.MSTextBox();
			this.chkIgnoreSSLPolicyErrors = new RalviRio.Controls.MSCheckBox();
			((System.ComponentModel.ISupportInitialize)(this.localizer)).BeginInit();
			this.SuspendLayout();
			// 
			// btnTest
			// 
			this.btnTest.Location = new System.Drawing.Point(297, 101);
			this.btnTest.Name = "btnTest";
			this.localizer.SetPropertyName(this.btnTest, "");
			this.localizer.SetResourceName(this.btnTest, "cm:Test");
			this.btnTest.Size = new System.Drawing.Size(80, 23);
			this.btnTest.TabIndex = 6;
			this.btnTest.Click += new System.EventHandler(this.btnTest_Click);
			// 
			// lblPassword
			// 
			this.lblPassword.AutoSize = true;
			this.lblPassword.Location = new System.Drawing.Point(0, 107);
			this.lblPassword.Name = "lblPassword";
			this.localizer.SetPropertyName(this.lblPassword, "");
			this.localizer.SetResourceName(this.lblPassword, "cm:Password");
			this.lblPassword.Size = new System.Drawing.Size(86, 13);
			this.lblPassword.TabIndex = 48;
			// 
			// edtPassword
			// 
			this.edtPassword.Location = new System.Drawing.Point(85, 104);
			this.edtPassword.Name = "edtPassword";
			this.localizer.SetPropertyName(this.edtPassword, "");
			this.localizer.SetResourceName(this.edtPassword, "");
			this.edtPassword.Size = new System.Drawing.Size(206, 21);
			this.edtPassword.TabIndex = 5;
			this.edtPassword.UseSystemPasswordChar = true;
			// 
			// lblUserName
			// 
			this.lblUserName.AutoSize = true;
			this.lblUserName.Location = new System.Drawing.Point(0, 81);
			this.lblUserName.Name = "lblUserName";
			this.localizer.SetPropertyName(this.lblUserName, "");
			this.localizer.SetResourceName(this.lblUserName, "cm:UserName");
			this.lblUserName.Size = new System.Drawing.Size(89, 13);
			this.lblUserName.TabIndex = 46;
			// 
			// edtUserName
			// 
			this.edtUserName.Location = new System.Drawing.Point(85, 78);
			this.edtUserName.Name = "edtUserName";
			this.localizer.SetPropertyName(this.edtUserName, "");
			this.localizer.SetResourceName(this.edtUserName, "");
			this.edtUserName.Size = new System.Drawing.Size(206, 21);
			this.edtUserName.TabIndex = 4;
			this.edtUserName.TextChanged += new System.EventHandler(this.edtUserName_TextChanged);
			// 
			// lblProtocol
			// 
			this.lblProtocol.AutoSize = true;
			this.lblProtocol.Location = new System.Drawing.Point(0, 55);
			this.lblProtocol.Name = "lblProtocol";
			this.localizer.SetPropertyName(this.lblProtocol, "");
			this.localizer.SetResourceName(this.lblProtocol, "cm:Protocol");
			this.lblProtocol.Size = new System.Drawing.Size(79, 13);
			this.lblProtocol.TabIndex = 44;
			// 
			// cmbProtocol
			// 
			this.cmbProtocol.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbProtocol.DropDownWidth = 70;
			this.cmbProtocol.Items.AddRange(new object[] {
            "POP3",
            "POP3-TLS",
            "POP3-SSL"});
			this.cmbProtocol.Location = new System.Drawing.Point(85, 52);
			this.cmbProtocol.Name = "cmbProtocol";
			this.localizer.SetPropertyName(this.cmbProtocol, "");
			this.localizer.SetResourceName(this.cmbProtocol, "");
			this.cmbProtocol.Size = new System.Drawing.Size(70, 21);
			this.cmbProtocol.TabIndex = 2;
			this.cmbProtocol.SelectedIndexChanged += new System.EventHandler(this.cmbProtocol_SelectedIndexChanged);
			// 
			// edtHost
			// 
			this.edtHost.Location = new System.Drawing.Point(85, 26);
			this.edtHost.Name = "edtHost";
			this.localizer.SetPropertyName(this.edtHost, "");
			this.localizer.SetResourceName(this.edtHost, "");
			this.edtHost.Size = new System.Drawing.Size(206, 21);
			this.edtHost.TabIndex = 1;
			// 
			// lblHost
			// 
			this.lblHost.AutoSize = true;
			this.lblHost.Location = new System.Drawing.Point(0, 29);
			this.lblHost.Name = "lblHost";
			this.localizer.SetPropertyName(this.lblHost, "");
			this.localizer.SetResourceName(this.lblHost, "cm:Host");
			this.lblHost.Size = new System.Drawing.Size(62, 13);
			this.lblHost.TabIndex = 41;
			// 
			// lblFoldersNote
			// 
			this.lblFoldersNote.Location = new System.Drawing.Point(85, 136);
			this.lblFoldersNote.Name = "lblFoldersNote";
			this.localizer.SetPropertyName(this.lblFoldersNote, "");
			this.localizer.SetResourceName(this.lblFoldersNote, "FoldersNote");
			this.lblFoldersNote.Size = new System.Drawing.Size(292, 60);
			this.lblFoldersNote.TabIndex = 50;
			// 
			// localizer
			// 
			this.localizer.ResourcePrefix = "Pop3ImportProfileEditor_";
			this.localizer.ResourceSource = "RalviRio.Client.Profiles.UI";
			// 
			// lblEmailAddress
			// 
			this.lblEmailAddress.AutoSize = true;
			this.lblEmailAddress.Location = new System.Drawing.Point(0, 3);
			this.lblEmailAddress.Name = "lblEmailAddress";
			this.localizer.SetPropertyName(this.lblEmailAddress, "");
			this.localizer.SetResourceName(this.lblEmailAddress, "cm:EmailAddress");
			this.lblEmailAddress.Size = new System.Drawing.Size(103, 13);
			this.lblEmailAddress.TabIndex = 52;
			// 
			// edtEmailAddress
			// 
			this.edtEmailAddress.Location = new System.Drawing.Point(85, 0);
			this.edtEmailAddress.Name = "edtEmailAddress";
			this.localizer.SetPropertyName(this.edtEmailAddress, "");
			this.localizer.SetResourceName(this.edtEmailAddress, "");
			this.edtEmailAddress.Size = new System.Drawing.Size(206, 21);
			this.edtEmailAddress.TabIndex = 0;
			this.edtEmailAddress.Leave += new System.EventHandler(this.edtEmailAddress_Leave);
			// 
			// chkIgnoreSSLPolicyErrors
			// 
			this.chkIgnoreSSLPolicyErrors.AutoSize = true;
			this.chkIgnoreSSLPolicyErrors.Location = new System.Drawing.Point(161, 54);
			this.chkIgnoreSSLPolicyErrors.Name = "chkIgnoreSSLPolicyErrors";
			this.localizer.SetPropertyName(this.chkIgnoreSSLPolicyErrors, "");
			this.localizer.SetResourceName(this.chkIgnoreSSLPolicyErrors, "cm:IgnoreSSLPolicyErrors");
			this.chkIgnoreSSLPolicyErrors.Size = new System.Drawing.Size(164, 17);
			this.chkIgnoreSSLPolicyErrors.TabIndex = 3;
			// 
			// Pop3ImportProfileEditor
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.Controls.Add(this.edtEmailAddress);
			this.Controls.Add(this.cmbProtocol);
			this.Controls.Add(this.chkIgnoreSSLPolicyErrors);
			this.Controls.Add(this.lblEmailAddress);
			this.Controls.Add(this.lblFoldersNote);
			this.Controls.Add(this.btnTest);
			this.Controls.Add(this.lblPassword);
			this.Controls.Add(this.edtPassword);
			this.Controls.Add(this.lblUserName);
			this.Controls.Add(this.edtUserName);
			this.Controls.Add(this.lblProtocol);
			this.Controls.Add(this.edtHost);
			this.Controls.Add(this.lblHost);
			this.Name = "Pop3ImportProfileEditor";
			this.localizer.SetPropertyName(this, "");
			this.localizer.SetResourceName(this, "");
			this.Size = new System.Drawing.Size(380, 196);
			((System.ComponentModel.ISupportInitialize)(this.localizer)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

	}
}
