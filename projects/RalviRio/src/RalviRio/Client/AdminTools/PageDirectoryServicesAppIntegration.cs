/*
 * Edits the directory integration endpoint held in the server-wide global properties: a URL, a
 * flag to ignore certificate policy errors, and optional credentials. A checkbox that is not
 * itself stored enables the user name and password boxes. ReadSettings infers that checkbox from
 * whether a user name is stored, and WriteSettings clears the stored credentials when it is off.
 * URL, user name and password are required only as the checkbox demands.
 */
using RalviRio.Controls;
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace RalviRio.Client.AdminTools
	{
	public class PageDirectoryServicesAppIntegration : MSUserControl, IPageDirectoryServicesSubpage
		{
		#region Public Methods and Constructors

		public PageDirectoryServicesAppIntegration()
			{
			InitializeComponent();

			localizer.Execute(GetType().Assembly);
			}

		#endregion

		#region Private Methods

		protected override void Dispose(bool disposing)
			{
			if(disposing && (components != null))
				components.Dispose();
			base.Dispose(disposing);
			}

		private void InitializeComponent()
			{
			this.components = new System.ComponentModel.Container();
			this.edtPassword = new MSTextBox();
			this.lblPassword = new MSLabel();
			this.lblUserName = new MSLabel();
			this.edtUserName = new MSTextBox();
			this.lblConnection = new RalviRio.Controls.GroupLabel();
			this.edtUrl = new MSTextBox();
			this.lblUrl = new MSLabel();
			this.chkIgnoreSSLPolicyErrors = new MSCheckBox();
			this.localizer = new FormLocalizer(this.components);
			this.chkAuthenticationRequired = new MSCheckBox();
			LocalizedComponent localizedComponent = new LocalizedComponent(this.components);
			((System.ComponentModel.ISupportInitialize)(this.localizer)).BeginInit();
			this.SuspendLayout();
			// 
			// localizedComponent
			// 
			this.localizer.SetPropertyName(localizedComponent, "");
			this.localizer.SetResourceName(localizedComponent, "");
			// 
			// edtPassword
			// 
			this.edtPassword.Location = new System.Drawing.Point(167, 143);
			this.edtPassword.Name = "edtPassword";
			this.localizer.SetPropertyName(this.edtPassword, "");
			this.localizer.SetResourceName(this.edtPassword, "");
			this.edtPassword.Size = new System.Drawing.Size(274, 21);
			this.edtPassword.TabIndex = 4;
			this.edtPassword.UseSystemPasswordChar = true;
			// 
			// lblPassword
			// 
			this.lblPassword.AutoSize = true;
			this.lblPassword.Location = new System.Drawing.Point(28, 146);
			this.lblPassword.Name = "lblPassword";
			this.localizer.SetPropertyName(this.lblPassword, "");
			this.localizer.SetResourceName(this.lblPassword, "Password");
			this.lblPassword.Size = new System.Drawing.Size(69, 13);
			this.lblPassword.TabIndex = 91;
			// 
			// lblUserName
			// 
			this.lblUserName.AutoSize = true;
			this.lblUserName.Location = new System.Drawing.Point(28, 119);
			this.lblUserName.Name = "lblUserName";
			this.localizer.SetPropertyName(this.lblUserName, "");
			this.localizer.SetResourceName(this.lblUserName, "UserName");
			this.lblUserName.Size = new System.Drawing.Size(72, 13);
			this.lblUserName.TabIndex = 90;
			// 
			// edtUserName
			// 
			this.edtUserName.Location = new System.Drawing.Point(167, 116);
			this.edtUserName.Name = "edtUserName";
			this.localizer.SetPropertyName(this.edtUserName, "");
			this.localizer.SetResourceName(this.edtUserName, "");
			this.edtUserName.Size = new System.Drawing.Size(274, 21);
			this.edtUserName.TabIndex = 3;
			// 
			// lblConnection
			// 
			this.lblConnection.Font = new System.Drawing.Font("Tahoma", 10F);
			this.lblConnection.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(51)))), ((int)(((byte)(153)))));
			this.lblConnection.Location = new System.Drawing.Point(0, 0);
			this.lblConnection.Name = "lblConnection";
			this.localizer.SetPropertyName(this.lblConnection, "");
			this.localizer.SetResourceName(this.lblConnection, "Connection");
			this.lblConnection.Size = new System.Drawing.Size(610, 21);
			this.lblConnection.TabIndex = 87;
			// 
			// edtUrl
			// 
			this.edtUrl.Location = new System.Drawing.Point(167, 35);
			this.edtUrl.Name = "edtUrl";
			this.localizer.SetPropertyName(this.edtUrl, "");
			this.localizer.SetResourceName(this.edtUrl, "");
			this.edtUrl.Size = new System.Drawing.Size(274, 21);
			this.edtUrl.TabIndex = 0;
			// 
			// lblUrl
			// 
			this.lblUrl.AutoSize = true;
			this.lblUrl.Location = new System.Drawing.Point(28, 38);
			this.lblUrl.Name = "lblUrl";
			this.localizer.SetPropertyName(this.lblUrl, "");
			this.localizer.SetResourceName(this.lblUrl, "Url");
			this.lblUrl.Size = new System.Drawing.Size(36, 13);
			this.lblUrl.TabIndex = 85;
			// 
			// chkIgnoreSSLPolicyErrors
			// 
			this.chkIgnoreSSLPolicyErrors.AutoSize = true;
			this.chkIgnoreSSLPolicyErrors.Location = new System.Drawing.Point(167, 66);
			this.chkIgnoreSSLPolicyErrors.Name = "chkIgnoreSSLPolicyErrors";
			this.localizer.SetPropertyName(this.chkIgnoreSSLPolicyErrors, "");
			this.localizer.SetResourceName(this.chkIgnoreSSLPolicyErrors, "IgnoreSSLPolicyErrors");
			this.chkIgnoreSSLPolicyErrors.Size = new System.Drawing.Size(147, 17);
			this.chkIgnoreSSLPolicyErrors.TabIndex = 1;
			// 
			// localizer
			// 
			this.localizer.ResourcePrefix = "PageDS_AppIntegration_";
			this.localizer.ResourceSource = "RalviRio.Client.AdminTools.UI";
			// 
			// chkAuthenticationRequired
			// 
			this.chkAuthenticationRequired.AutoSize = true;
			this.chkAuthenticationRequired.Location = new System.Drawing.Point(167, 89);
			this.chkAuthenticationRequired.Name = "chkAuthenticationRequired";
			this.localizer.SetPropertyName(this.chkAuthenticationRequired, "");
			this.localizer.SetResourceName(this.chkAuthenticationRequired, "AuthenticationRequired");
			this.chkAuthenticationRequired.Size = new System.Drawing.Size(155, 17);
			this.chkAuthenticationRequired.TabIndex = 2;
			this.chkAuthenticationRequired.Click += new System.EventHandler(this.chkAuthenticationRequired_Click);
			// 
			// PageDirectoryServicesAppIntegration
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.chkAuthenticationRequired);
			this.Controls.Add(this.chkIgnoreSSLPolicyErrors);
			this.Controls.Add(this.lblUrl);
			this.Controls.Add(this.edtUrl);
			this.Controls.Add(this.edtPassword);
			this.Controls.Add(this.lblConnection);
			this.Controls.Add(this.lblPassword);
			this.Controls.Add(this.lblUserName);
			this.Controls.Add(this.edtUserName);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.localizer.SetPropertyName(this, "");
			this.localizer.SetResourceName(this, "");
			this.Name = "PageDirectoryServicesAppIntegration";
			this.Size = new System.Drawing.Size(610, 164);
			((System.ComponentModel.ISupportInitialize)(this.localizer)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

			}

		/// <summary>
		/// Unchecking clears both boxes, so credentials typed earlier are lost and WriteSettings
		/// then stores nulls for them.
		/// </summary>
		private void UpdateUI()
			{
			if(chkAuthenticationRequired.Checked)
				{
				edtUserName.Enabled = true;
				edtPassword.Enabled = true;
				}
			else
				{
				edtUserName.Enabled = false;
				edtUserName.Text = null;
				edtPassword.Enabled = false;
				edtPassword.Text = null;
				}
			}

		#endregion
		#region Event Handling (UI)

		/// <summary>
		/// Click fires on user interaction but not when ReadSettings sets Checked, which is why
		/// ReadSettings calls UpdateUI itself.
		/// </summary>
		private void chkAuthenticationRequired_Click(object sender, EventArgs e)
			{
			UpdateUI();
			}

		#endregion

		#region IPageDirectoryServicesSubpage Members

		public void ReadSettings()
			{
			GlobalPropertyStore gp = ClientContext.Current.GlobalProperties;

			this.edtUrl.Text = gp.ReadString("public.ldap.appIntegration.url");
			// A missing stored flag reads as unchecked.
			this.chkIgnoreSSLPolicyErrors.Checked = gp.ReadBoolean("public.ldap.appIntegration.ignoreSslPolicyErrors") ?? false;
			this.edtUserName.Text = gp.ReadString("public.ldap.appIntegration.userName");
			this.edtPassword.Text = gp.ReadPassword("public.ldap.appIntegration.password");
			// The checkbox is inferred from the stored user name, so the name must be loaded
			// before this line, and UpdateUI must run after it to set the enabled state.
			this.chkAuthenticationRequired.Checked = this.edtUserName.TextNormalized != null;
			UpdateUI();
			}

		public bool WriteSettings()
			{
			GlobalPropertyStore gp = ClientContext.Current.GlobalProperties;

			gp.Write("public.ldap.appIntegration.url", this.edtUrl.TextNormalized);
			gp.Write("public.ldap.appIntegration.ignoreSslPolicyErrors", (bool?)this.chkIgnoreSSLPolicyErrors.Checked);
			if(this.chkAuthenticationRequired.Checked)
				{
				gp.Write("public.ldap.appIntegration.userName", this.edtUserName.TextNormalized);
				gp.WritePassword("public.ldap.appIntegration.password", this.edtPassword.Text);
				}
			else
				{
				// With authentication off, any previously stored credentials are overwritten with
				// null.
				gp.Write("public.ldap.appIntegration.userName", (string)null);
				gp.WritePassword("public.ldap.appIntegration.password", null);
				}
			// The URL is always required; user name and password are required only while the
			// checkbox is on.
			if (this.chkAuthenticationRequired.Checked)
				{
				return ImageListFactory.ValidateNotEmpty(this.edtUrl, this.edtUserName, this.edtPassword);
				}
			else
				{
				return ImageListFactory.ValidateNotEmpty(this.edtUrl);
				}
			}

		#endregion

		#region Fields (Designer Created)

		private IContainer components;
		private MSTextBox edtPassword;
		private MSLabel lblPassword;
		private MSLabel lblUserName;
		private MSTextBox edtUserName;
		private MSTextBox edtUrl;
		private MSLabel lblUrl;
		private GroupLabel lblConnection;
		private MSCheckBox chkIgnoreSSLPolicyErrors;
		private FormLocalizer localizer;
		private MSCheckBox chkAuthenticationRequired;
		#endregion
		}
	}
