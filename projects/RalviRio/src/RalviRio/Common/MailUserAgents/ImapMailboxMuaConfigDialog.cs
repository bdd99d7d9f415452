/*
 * Collects an IMAP server, protocol, user name, password and an SSL-policy flag, and implements
 * IConnectionSettings so the form itself can be handed to MailboxFactory.OpenMailbox. Property
 * getters read the controls live, normalizing host and user name through TextNormalizer. Changing
 * the protocol calls UpdateUI to show or hide the SSL checkbox. The Test and OK buttons both run
 * InternalValidate first. Test then opens and disposes a mailbox under a progress dialog, and OK
 * sets DialogResult.OK only when validation passes.
 */
using RalviRio.Controls;
using RalviRio.Common.Progress;
using RalviRio.Resources;
using System;
using System.Net.Security;
using System.Windows.Forms;

namespace RalviRio.Common.MailUserAgents
{
	/// <summary>
	/// Dialog box which gives the user the possibility to choose IMAP 
	/// mailbox settings.
	/// </summary>
	internal sealed class ImapMailboxMuaConfigDialog : MSForm, IConnectionSettings
	{
		#region // Construction and Destruction

		/// <summary>
		/// Initializes a new instance of the <see cref="ImapMailboxMuaConfigDialog"/> class.
		/// </summary>
		public ImapMailboxMuaConfigDialog()
		{
			// required for designer
			this.InitializeComponent();

			// Must run after InitializeComponent, because the localizer field and the resource
			// names it applies are created there; calling it earlier would dereference a null
			// field.
			this.localizer.Execute(this.GetType().Assembly);
		}

		#endregion

		// -----------------------------------------------------------------------
		#region // IConnectionSettings Members

		bool IConnectionSettings.WriteConnectionDebugLog
		{
			// Debug logging follows the global DebugLog switch, not any control on this form.
			get { return DebugLog.Enabled; }
		}

		#endregion

		// -----------------------------------------------------------------------
		#region // Methods

		/// <summary>
		/// Updates the dialog based on the connection's current configuration.
		/// </summary>
		public void UpdateUI()
		{
			// Compares the exact combo text: "IMAP" hides the checkbox, while "IMAP-TLS",
			// "IMAP-SSL" and an empty selection leave it visible.
			this.chkIgnoreSSLPolicyErrors.Visible = this.cmbProtocol.Text != "IMAP";
		}

		#endregion

		// -----------------------------------------------------------------------
		#region // Event handlers

		/// <summary>
		/// Handles the SelectedIndexChanged event of the cmbProtocol control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		// ReSharper disable InconsistentNaming
		private void cmbProtocol_SelectedIndexChanged(object sender, EventArgs e)
		// ReSharper restore InconsistentNaming
		{
			this.UpdateUI();
		}

		/// <summary>
		/// Handles the CheckedChanged event of the 'Connection requires authentication' checkbox.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		// ReSharper disable InconsistentNaming
		private void chkRequiresAuthentication_CheckedChanged(object sender, EventArgs e)
		// ReSharper restore InconsistentNaming
		{
			this.UpdateUI();
		}

		/// <summary>
		/// Handles the Click event of the btnTest control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		// ReSharper disable InconsistentNaming
		private void btnTest_Click(object sender, EventArgs e)
		// ReSharper restore InconsistentNaming
		{
			// Invalid fields are marked and the test stops before any connection is attempted.
			if (!this.InternalValidate())
			{
				return;
			}

			try
			{
				// Any exception that escapes this call is caught below, so the success message is
				// skipped.
				ProgressDialog.Show(
					this,
					SR.Testing,
					ProgressFlags.Threadsafe | ProgressFlags.FakeCancellable,
					delegate
					{
						// The dialog passes itself as the settings; the mailbox is disposed at
						// once because the test only checks that opening succeeds.
						MailboxFactory.OpenMailbox(this).Dispose();
					});

				MessageDisplay.Information(this, SR.TestSucceeded);
			}
			catch (Exception ex)
			{
				MessageDisplay.Exception(this, ex);
			}
		}

		#endregion

		// -----------------------------------------------------------------------
		#region // Connection settings

		/// <summary>
		/// Gets or sets ralvirio's host name.
		/// </summary>
		public string Host
		{
			get { return TextNormalizer.Normalize(this.edtServer.Text); }
			set { this.edtServer.Text = value; }
		}

		/// <summary>
		/// Gets or sets the protocol to use ("IMAP", "IMAP-TLS" or "IMAP-SSL").
		/// </summary>
		public string Protocol
		{
			get { return this.cmbProtocol.Text; }
			set { this.cmbProtocol.SelectValue(value, 0); }
		}

		/// <summary>
		/// Gets or sets user name.
		/// </summary>
		public string UserName
		{
			get { return TextNormalizer.Normalize(this.edtUserName.Text); }
			set { this.edtUserName.Text = value; }
		}

		/// <summary>
		/// Gets or sets the password.
		/// </summary>
		public string Password
		{
			// The password is not normalized, so leading or trailing whitespace is kept.
			get { return this.edtPassword.Text; }
			set { this.edtPassword.Text = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether SSL policy errors should be ignored.
		/// </summary>
		public bool IgnoreSSLPolicyErrors
		{
			get { return this.chkIgnoreSSLPolicyErrors.Checked; }
			set { this.chkIgnoreSSLPolicyErrors.Checked = value; }
		}

		/// <summary>
		/// Gets or sets the socket timeout.
		/// </summary>
		/// <value>Socket timeout.</value>
		public int Timeout
		{
			get { return 0; }
			set { }
		}

		/// <summary>
		/// Gets a callback for validation of remote certificates. 
		/// </summary>
		public RemoteCertificateValidationCallback RemoteCertificateValidationCallback
		{
			// Built from IgnoreSSLPolicyErrors on each read, so the current checkbox state applies
			// to the next connection opened.
			get { return CertificateHelper2.GetExternalRemoteCertificateValidationCallback(this.IgnoreSSLPolicyErrors); }
		}

		/// <summary>
		/// Gets a object that implements <see cref="Rebex.Net.ICertificateVerifier"/>.
		/// </summary>
		public Rebex.Net.ICertificateVerifier CertificateVerifier
		{
			// Like the callback above, this reflects the checkbox state at the moment it is read.
			get { return CertificateHelper2.GetCertificateVerifier(this.IgnoreSSLPolicyErrors); }
		}

		/// <summary>
		/// Gets the mailbox cache; this dialog uses none.
		/// </summary>
		public MailboxCache MailboxCache
		{
			// Returns null: no cache is used for connections made from this dialog.
			get { return null; }
		}

		#endregion

		// -----------------------------------------------------------------------
		#region // Validation

		/// <summary>
		/// Validates data the user entered on the form.
		/// </summary>
		/// <returns>true if validation succeeded, false otherwise</returns>
		private bool InternalValidate()
		{
			// Uses &= rather than && so every field is checked and marked even after one fails.
			// For example, a bad server with a valid user name still leaves success false, but the
			// user-name and password fields are also evaluated.
			bool success = true;

			// A null host falls back to "" so the regex never gets null and the field is marked
			// invalid.
			success &= ImageListFactory.Validate(HostValidation.HostAndPort.IsMatch(this.Host ?? ""), this.edtServer);
			success &= ImageListFactory.Validate(this.UserName != null, this.edtUserName);
			success &= ImageListFactory.Validate(this.Password != null, this.edtPassword);

			return success;
		}

		#endregion

		// -----------------------------------------------------------------------
		#region // Dialog buttons

		/// <summary>
		/// Handles the Click event of the btnOK control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		// ReSharper disable InconsistentNaming
		private void btnOK_Click(object sender, EventArgs e)
		// ReSharper restore InconsistentNaming
		{
			// On failure DialogResult stays unset, so the form remains open for correction.
			if (this.InternalValidate())
			{
				this.DialogResult = DialogResult.OK;
			}
		}

		#endregion

		#region Windows Form Designer generated code

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (this.components != null)
					this.components.Dispose();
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
			this.btnOK = new RalviRio.Controls.MSButton();
			this.lblTitle = new RalviRio.Controls.MSLabel();
			this.localizer = new ResourceLocalizer(this.components);
			this.btnCancel = new RalviRio.Controls.MSButton();
			this.lblPrompt = new RalviRio.Controls.MSLabel();
			this.lblConnection = new RalviRio.Controls.GroupLabel();
			this.lblProtocol = new RalviRio.Controls.MSLabel();
			this.cmbProtocol = new RalviRio.Controls.MSComboBox();
			this.chkIgnoreSSLPolicyErrors = new RalviRio.Controls.MSCheckBox();
			this.btnTest = new RalviRio.Controls.MSButton();
			this.lblPassword = new RalviRio.Controls.MSLabel();
			this.edtPassword = new RalviRio.Controls.MSTextBox();
			this.lblUserName = new RalviRio.Controls.MSLabel();
			this.edtUserName = new RalviRio.Controls.MSTextBox();
			this.edtServer = new RalviRio.Controls.MSTextBox();
			this.lblServer = new RalviRio.Controls.MSLabel();
			this.picture = new System.Windows.Forms.PictureBox();
			((System.ComponentModel.ISupportInitialize)(this.localizer)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.picture)).BeginInit();
			this.SuspendLayout();
			// 
			// btnOK
			// 
			this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.localizer.SetPropertyName(this.btnOK, "");
			this.localizer.SetResourceName(this.btnOK, "OK");
			this.btnOK.Location = new System.Drawing.Point(295, 284);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(80, 23);
			this.btnOK.TabIndex = 10;
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// lblTitle
			// 
			this.lblTitle.AutoSize = true;
			this.lblTitle.Font = new System.Drawing.Font("Tahoma", 13F, System.Drawing.FontStyle.Bold);
			this.lblTitle.Location = new System.Drawing.Point(81, 18);
			this.lblTitle.Name = "lblTitle";
			this.localizer.SetPropertyName(this.lblTitle, "");
			this.localizer.SetResourceName(this.lblTitle, "Title");
			this.lblTitle.Size = new System.Drawing.Size(79, 22);
			this.lblTitle.TabIndex = 14;
			// 
			// localizer
			// 
			this.localizer.ResourcePrefix = "ImapMailboxMuaConfigDialog_";
			this.localizer.ResourceSource = "RalviRio.Common.MailUserAgents.UI";
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.localizer.SetPropertyName(this.btnCancel, "");
			this.localizer.SetResourceName(this.btnCancel, "Cancel");
			this.btnCancel.Location = new System.Drawing.Point(381, 284);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(80, 23);
			this.btnCancel.TabIndex = 11;
			// 
			// lblPrompt
			// 
			this.lblPrompt.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.localizer.SetPropertyName(this.lblPrompt, "");
			this.localizer.SetResourceName(this.lblPrompt, "Prompt");
			this.lblPrompt.Location = new System.Drawing.Point(84, 62);
			this.lblPrompt.Name = "lblPrompt";
			this.lblPrompt.Size = new System.Drawing.Size(377, 30);
			this.lblPrompt.TabIndex = 32;
			// 
			// lblConnection
			// 
			this.lblConnection.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.lblConnection.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
			this.lblConnection.Location = new System.Drawing.Point(85, 103);
			this.lblConnection.Name = "lblConnection";
			this.localizer.SetPropertyName(this.lblConnection, "");
			this.localizer.SetResourceName(this.lblConnection, "Connection");
			this.lblConnection.Size = new System.Drawing.Size(376, 20);
			this.lblConnection.TabIndex = 33;
			// 
			// lblProtocol
			// 
			this.lblProtocol.AutoSize = true;
			this.localizer.SetPropertyName(this.lblProtocol, "");
			this.localizer.SetResourceName(this.lblProtocol, "Protocol");
			this.lblProtocol.Location = new System.Drawing.Point(84, 161);
			this.lblProtocol.Name = "lblProtocol";
			this.lblProtocol.Size = new System.Drawing.Size(62, 13);
			this.lblProtocol.TabIndex = 66;
			// 
			// cmbProtocol
			// 
			this.cmbProtocol.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbProtocol.DropDownWidth = 79;
			this.cmbProtocol.Items.AddRange(new object[] { "IMAP", "IMAP-TLS", "IMAP-SSL" });
			this.localizer.SetPropertyName(this.cmbProtocol, "");
			this.localizer.SetResourceName(this.cmbProtocol, "");
			this.cmbProtocol.Location = new System.Drawing.Point(169, 158);
			this.cmbProtocol.Name = "cmbProtocol";
			this.cmbProtocol.Size = new System.Drawing.Size(79, 21);
			this.cmbProtocol.TabIndex = 1;
			this.cmbProtocol.SelectedIndexChanged += new System.EventHandler(this.cmbProtocol_SelectedIndexChanged);
			// 
			// chkIgnoreSSLPolicyErrors
			// 
			this.chkIgnoreSSLPolicyErrors.AutoSize = true;
			this.localizer.SetPropertyName(this.chkIgnoreSSLPolicyErrors, "");
			this.localizer.SetResourceName(this.chkIgnoreSSLPolicyErrors, "IgnoreSSLPolicyErrors");
			this.chkIgnoreSSLPolicyErrors.Location = new System.Drawing.Point(254, 160);
			this.chkIgnoreSSLPolicyErrors.Name = "chkIgnoreSSLPolicyErrors";
			this.chkIgnoreSSLPolicyErrors.Size = new System.Drawing.Size(147, 17);
			this.chkIgnoreSSLPolicyErrors.TabIndex = 2;
			// 
			// btnTest
			// 
			this.btnTest.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.btnTest.Location = new System.Drawing.Point(87, 284);
			this.btnTest.Name = "btnTest";
			this.localizer.SetPropertyName(this.btnTest, "");
			this.localizer.SetResourceName(this.btnTest, "Test");
			this.btnTest.Size = new System.Drawing.Size(80, 23);
			this.btnTest.TabIndex = 9;
			this.btnTest.Click += new System.EventHandler(this.btnTest_Click);
			// 
			// lblPassword
			// 
			this.lblPassword.AutoSize = true;
			this.localizer.SetPropertyName(this.lblPassword, "");
			this.localizer.SetResourceName(this.lblPassword, "Password");
			this.lblPassword.Location = new System.Drawing.Point(84, 214);
			this.lblPassword.Name = "lblPassword";
			this.lblPassword.Size = new System.Drawing.Size(69, 13);
			this.lblPassword.TabIndex = 65;
			// 
			// edtPassword
			// 
			this.localizer.SetPropertyName(this.edtPassword, "");
			this.localizer.SetResourceName(this.edtPassword, "");
			this.edtPassword.Location = new System.Drawing.Point(169, 211);
			this.edtPassword.Name = "edtPassword";
			this.edtPassword.Size = new System.Drawing.Size(206, 21);
			this.edtPassword.TabIndex = 5;
			this.edtPassword.UseSystemPasswordChar = true;
			// 
			// lblUserName
			// 
			this.lblUserName.AutoSize = true;
			this.localizer.SetPropertyName(this.lblUserName, "");
			this.localizer.SetResourceName(this.lblUserName, "UserName");
			this.lblUserName.Location = new System.Drawing.Point(84, 188);
			this.lblUserName.Name = "lblUserName";
			this.lblUserName.Size = new System.Drawing.Size(72, 13);
			this.lblUserName.TabIndex = 64;
			// 
			// edtUserName
			// 
			this.localizer.SetPropertyName(this.edtUserName, "");
			this.localizer.SetResourceName(this.edtUserName, "");
			this.edtUserName.Location = new System.Drawing.Point(169, 185);
			this.edtUserName.Name = "edtUserName";
			this.edtUserName.Size = new System.Drawing.Size(206, 21);
			this.edtUserName.TabIndex = 4;
			// 
			// edtServer
			// 
			this.localizer.SetPropertyName(this.edtServer, "");
			this.localizer.SetResourceName(this.edtServer, "");
			this.edtServer.Location = new System.Drawing.Point(169, 132);
			this.edtServer.Name = "edtServer";
			this.edtServer.Size = new System.Drawing.Size(206, 21);
			this.edtServer.TabIndex = 0;
			// 
			// lblServer
			// 
			this.lblServer.AutoSize = true;
			this.localizer.SetPropertyName(this.lblServer, "");
			this.localizer.SetResourceName(this.lblServer, "Server");
			this.lblServer.Location = new System.Drawing.Point(84, 135);
			this.lblServer.Name = "lblServer";
			this.lblServer.Size = new System.Drawing.Size(55, 13);
			this.lblServer.TabIndex = 63;
			// 
			// picture
			// 
			this.picture.Image = RalviRio.Resources.Icons.GlobeDown48;
			this.localizer.SetPropertyName(this.picture, "");
			this.localizer.SetResourceName(this.picture, "");
			this.picture.Location = new System.Drawing.Point(13, 13);
			this.picture.Name = "picture";
			this.picture.Size = new System.Drawing.Size(48, 48);
			this.picture.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			this.picture.TabIndex = 13;
			this.picture.TabStop = false;
			// 
			// ImapMailboxMuaConfigDialog
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.BackColor = System.Drawing.SystemColors.Control;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(476, 320);
			this.Controls.Add(this.lblProtocol);
			this.Controls.Add(this.cmbProtocol);
			this.Controls.Add(this.chkIgnoreSSLPolicyErrors);
			this.Controls.Add(this.btnTest);
			this.Controls.Add(this.lblPassword);
			this.Controls.Add(this.edtPassword);
			this.Controls.Add(this.lblUserName);
			this.Controls.Add(this.edtUserName);
			this.Controls.Add(this.edtServer);
			this.Controls.Add(this.lblServer);
			this.Controls.Add(this.lblConnection);
			this.Controls.Add(this.lblPrompt);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.lblTitle);
			this.Controls.Add(this.picture);
			this.Controls.Add(this.btnOK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ImapMailboxMuaConfigDialog";
			this.localizer.SetPropertyName(this, "");
			this.localizer.SetResourceName(this, "DialogTitle");
			this.Padding = new System.Windows.Forms.Padding(10);
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			((System.ComponentModel.ISupportInitialize)(this.localizer)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.picture)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		private System.ComponentModel.IContainer components;
		private MSButton btnOK;
		private PictureBox picture;
		private MSLabel lblTitle;
		private ResourceLocalizer localizer;
		private MSButton btnCancel;
		private MSLabel lblPrompt;
		private GroupLabel lblConnection;
		private MSLabel lblProtocol;
		/// <summary>
		/// Holds the fixed items "IMAP", "IMAP-TLS" and "IMAP-SSL" in DropDownList style, so
		/// Protocol can only return one of these or an empty string.
		/// </summary>
		private MSComboBox cmbProtocol;
		private MSCheckBox chkIgnoreSSLPolicyErrors;
		private MSButton btnTest;
		private MSLabel lblPassword;
		private MSTextBox edtPassword;
		private MSLabel lblUserName;
		private MSTextBox edtUserName;
		private MSTextBox edtServer;
		private MSLabel lblServer;
	}
}
