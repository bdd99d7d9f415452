/*
 * Asks for the archive password and checks it against the key manager before handing back its
 * UTF-8 bytes. OK loads the typed text into the KeyManager and closes with OK only if the
 * encryption key can then be decrypted; otherwise it shows an error and reselects the text. The
 * forgotten-password link closes the dialog with Retry instead. The OK button stays disabled while
 * the box is empty.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using RalviRio.Controls;

namespace RalviRio.Client.Home
{
	[HelpTopic( "tech_passwordprotection" )]
	public class HomeLoginDialog : MSForm
	{
		#region Fields

		private KeyManager keyManagement;
		private IContainer components;
		private PictureBox picLoginDialogHeader;
		private MSButton btnHelp;
		private MSButton btnOK;
		private MSButton btnCancel;
		private ResourceLocalizer localizer;
		private MSLinkLabel lblForgottenPassword;
		private MSTextBox edtPassword;
		private MSLabel lblPassword;
		private MSLabel lblLoginMessage;

		#endregion

		#region Properties

		/// <summary>
		/// Null until btnOk_Click accepts a password.
		/// </summary>
		public byte[] MasterKeyPassword { get; set; }

		#endregion

		/// <summary>
		/// Returns OK with the password bytes, or Retry or Cancel with a null out value.
		/// </summary>
		public static DialogResult ShowLogin( IWin32Window owner, KeyManager keyManagement, out byte[] masterKeyPassword )
		{
			using( HomeLoginDialog dialog = new HomeLoginDialog( keyManagement ) )
			{
				dialog.ShowDialog( owner );
				masterKeyPassword = dialog.MasterKeyPassword;
				return dialog.DialogResult;
			}
		}

		public HomeLoginDialog()
		{
			InitializeComponent();
			localizer.Execute( GetType().Assembly );
		}

		private HomeLoginDialog( KeyManager keyManagement ): this()
		{
			this.keyManagement = keyManagement;
			MasterKeyPassword = null;
			// Starts with OK disabled, because the password box is empty.
			UpdateUI();
		}

		#region Event Handlers

		private void btnHelp_Click( object sender, EventArgs e )
		{
			HelpService.ProcessHelpRequest( this );
		}

		private void btnOk_Click( object sender, EventArgs e )
		{
			string password = edtPassword.Text;
			if( !string.IsNullOrEmpty( password ) )
			{
				// The key manager keeps whatever password was tried last, even when the check
				// below fails.
				keyManagement.SetPassword( password );

				if( keyManagement.CanDecryptEncryptionKey( null ) )
				{
					// Encoded as UTF-8, the same way the reset page encodes a new password, so
					// both paths hand back bytes in the same form.
					MasterKeyPassword = Encoding.UTF8.GetBytes( password );
					DialogResult = DialogResult.OK;
					return;
				}
			}

			// Reached both for an empty box and for a wrong password.
			MessageDisplay.Error( this, StringResources.InvalidPassword );
			ImageListFactory.Focus( edtPassword );
			edtPassword.SelectAll();
		}

		public void UpdateUI()
		{
			btnOK.Enabled = !string.IsNullOrEmpty( edtPassword.Text );
		}

		#endregion

		private void lblForgottenPassword_LinkClicked( object sender, LinkLabelLinkClickedEventArgs e )
		{
			// Retry is the result ShowLogin returns for the forgotten-password path.
			DialogResult = DialogResult.Retry;
		}

		private void btnCancel_Click( object sender, EventArgs e )
		{
			DialogResult = DialogResult.Cancel;
		}

		private void edtPassword_TextChanged( object sender, EventArgs e )
		{
			UpdateUI();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			components = new Container();
			btnHelp = new MSButton();
			btnOK = new MSButton();
			btnCancel = new MSButton();
			localizer = new ResourceLocalizer( components );
			lblForgottenPassword = new MSLinkLabel();
			edtPassword = new MSTextBox();
			lblPassword = new MSLabel();
			lblLoginMessage = new MSLabel();
			picLoginDialogHeader = new PictureBox();
			( (ISupportInitialize)( localizer ) ).BeginInit();
			( (ISupportInitialize)( picLoginDialogHeader ) ).BeginInit();
			SuspendLayout();
			// 
			// btnHelp
			// 
			btnHelp.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			btnHelp.Location = new Point( 319, 198 );
			btnHelp.Name = "btnHelp";
			localizer.SetPropertyName( btnHelp, "" );
			localizer.SetResourceName( btnHelp, "Help" );
			btnHelp.Size = new Size( 80, 23 );
			btnHelp.TabIndex = 6;
			btnHelp.Click += new EventHandler( btnHelp_Click );
			// 
			// btnOK
			// 
			btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			btnOK.Location = new Point( 147, 198 );
			btnOK.Name = "btnOK";
			localizer.SetPropertyName( btnOK, "" );
			localizer.SetResourceName( btnOK, "OK" );
			btnOK.Size = new Size( 80, 23 );
			btnOK.TabIndex = 4;
			btnOK.Click += new EventHandler( btnOk_Click );
			// 
			// btnCancel
			// 
			btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			btnCancel.DialogResult = DialogResult.Cancel;
			btnCancel.Location = new Point( 233, 198 );
			btnCancel.Name = "btnCancel";
			localizer.SetPropertyName( btnCancel, "" );
			localizer.SetResourceName( btnCancel, "Cancel" );
			btnCancel.Size = new Size( 80, 23 );
			btnCancel.TabIndex = 5;
			btnCancel.Click += new EventHandler( btnCancel_Click );
			// 
			// localizer
			// 
			localizer.ResourcePrefix = "HomeLoginDialog_";
			localizer.ResourceSource = "RalviRio.Client.Home.UI";
			// 
			// lblForgottenPassword
			// 
			lblForgottenPassword.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			lblForgottenPassword.Font = new Font( "Tahoma", 8.25F, FontStyle.Underline );
			lblForgottenPassword.ForeColor = Color.FromArgb( 0, 0, 192 );
			lblForgottenPassword.LinkColor = Color.FromArgb( 0, 0, 192 );
			lblForgottenPassword.Location = new Point( 16, 160 );
			lblForgottenPassword.Name = "lblForgottenPassword";
			localizer.SetPropertyName( lblForgottenPassword, "" );
			localizer.SetResourceName( lblForgottenPassword, "ForgottenPassword" );
			lblForgottenPassword.Size = new Size( 386, 13 );
			lblForgottenPassword.TabIndex = 3;
			lblForgottenPassword.TabStop = true;
			lblForgottenPassword.TextAlign = ContentAlignment.TopRight;
			lblForgottenPassword.LinkClicked += new LinkLabelLinkClickedEventHandler( lblForgottenPassword_LinkClicked );
			// 
			// edtPassword
			// 
			edtPassword.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			edtPassword.Location = new Point( 147, 131 );
			edtPassword.Margin = new Padding( 3, 3, 3, 8 );
			edtPassword.Name = "edtPassword";
			localizer.SetPropertyName( edtPassword, "" );
			localizer.SetResourceName( edtPassword, "" );
			edtPassword.Size = new Size( 251, 21 );
			edtPassword.TabIndex = 2;
			edtPassword.UseSystemPasswordChar = true;
			edtPassword.TextChanged += new EventHandler( edtPassword_TextChanged );
			// 
			// lblPassword
			// 
			lblPassword.AutoSize = true;
			lblPassword.Location = new Point( 12, 134 );
			lblPassword.Name = "lblPassword";
			localizer.SetPropertyName( lblPassword, "" );
			localizer.SetResourceName( lblPassword, "Password" );
			lblPassword.Size = new Size( 69, 13 );
			lblPassword.TabIndex = 1;
			// 
			// lblLoginMessage
			// 
			lblLoginMessage.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			lblLoginMessage.Location = new Point( 12, 96 );
			lblLoginMessage.Name = "lblLoginMessage";
			localizer.SetPropertyName( lblLoginMessage, "" );
			localizer.SetResourceName( lblLoginMessage, "LoginMessage" );
			lblLoginMessage.Size = new Size( 386, 32 );
			lblLoginMessage.TabIndex = 0;
			// 
			// picLoginDialogHeader
			// 
			picLoginDialogHeader.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			picLoginDialogHeader.Image = RalviRio.Resources.Images.LoginDialogHeader;
			picLoginDialogHeader.Location = new Point( 0, 0 );
			picLoginDialogHeader.Margin = new Padding( 3, 3, 3, 15 );
			picLoginDialogHeader.Name = "picLoginDialogHeader";
			localizer.SetPropertyName( picLoginDialogHeader, "" );
			localizer.SetResourceName( picLoginDialogHeader, "" );
			picLoginDialogHeader.Size = new Size( 410, 81 );
			picLoginDialogHeader.SizeMode = PictureBoxSizeMode.Zoom;
			picLoginDialogHeader.TabIndex = 11;
			picLoginDialogHeader.TabStop = false;
			// 
			// HomeLoginDialog
			// 
			AcceptButton = btnOK;
			AutoScaleDimensions = new SizeF( 96F, 96F );
			AutoScaleMode = AutoScaleMode.Dpi;
			CancelButton = btnCancel;
			ClientSize = new Size( 410, 233 );
			Controls.Add( lblForgottenPassword );
			Controls.Add( edtPassword );
			Controls.Add( lblPassword );
			Controls.Add( lblLoginMessage );
			Controls.Add( btnHelp );
			Controls.Add( btnOK );
			Controls.Add( btnCancel );
			Controls.Add( picLoginDialogHeader );
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "HomeLoginDialog";
			localizer.SetPropertyName( this, "" );
			localizer.SetResourceName( this, "Title" );
			StartPosition = FormStartPosition.CenterScreen;
			( (ISupportInitialize)( localizer ) ).EndInit();
			( (ISupportInitialize)( picLoginDialogHeader ) ).EndInit();
			ResumeLayout( false );
			PerformLayout();
		}
	}
}
