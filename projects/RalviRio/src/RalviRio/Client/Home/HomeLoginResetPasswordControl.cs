/*
 * The second wizard page takes a new password from NewPasswordControl. Once validation passes, it
 * changes the key manager's password and stores the UTF-8 bytes in the wizard's MasterKeyPassword.
 * Each listed validation failure shows its own text and keeps the page open; any other result
 * throws. A Finished result makes the dialog show the change-password message and close with OK.
 * Edits raise NewPasswordChanged, which has the wizard refresh OK from HasNewPassword.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using RalviRio.Controls;

namespace RalviRio.Client.Home
{
	public class HomeLoginResetPasswordControl : MSUserControl, IHomeLoginWizardPage
	{
		#region Fields

		IHomeLoginWizard wizard;
		private IContainer components;
		private ResourceLocalizer localizer;
		private NewPasswordControl newPasswordControl;
		private MSLabel lblDescription;
		
		#endregion

		public HomeLoginResetPasswordControl()
		{
			InitializeComponent();
			localizer.Execute( GetType().Assembly );
		}

		public HomeLoginResetPasswordControl( IHomeLoginWizard wizard ) : this()
		{
			this.wizard = wizard;
		}

		#region IHomeLoginWizardPage Members

		public HomeLoginWizardPageResult ProcessPage()
		{
			PasswordValidation.PasswordValidationResult validationResult = newPasswordControl.ValidatePassword();
			switch( validationResult )
			{
				case PasswordValidation.PasswordValidationResult.Success:
					// In the normal flow this page follows a passphrase that decrypted the key, so
					// ChangePassword works on that key manager state; if it throws,
					// MasterKeyPassword stays null.
					wizard.KeyManagement.ChangePassword( newPasswordControl.Password, null );
					wizard.MasterKeyPassword = Encoding.UTF8.GetBytes( newPasswordControl.Password );
					return HomeLoginWizardPageResult.Finished;

				case PasswordValidation.PasswordValidationResult.PasswordMissing:
				case PasswordValidation.PasswordValidationResult.WeakPassword:
				case PasswordValidation.PasswordValidationResult.PasswordMismatch:
				case PasswordValidation.PasswordValidationResult.PasswordParameterExceedsMaximum:
				case PasswordValidation.PasswordValidationResult.PasswordTooShort:
					// The static helper maps each failure to its message, and the page stays
					// current.
					MessageDisplay.Error( this, NewPasswordControl.GetTextForValidationResult( validationResult ) );
					return HomeLoginWizardPageResult.Incomplete;
			}

			// Reached only for an enum value not listed above.
			throw new InvalidOperationException( "Unknown PasswordValidationResult" );
		}

		public string NextButtonText()
		{
			// Labels OK as Finish because this is the last page.
			return StringResources.NextButtonTextFinish;
		}

		public bool CanGoNext
		{
			get { return newPasswordControl.HasNewPassword; }
		}

		#endregion

		private void newPasswordControl_NewPasswordTextChanged( object sender, EventArgs e )
		{
			wizard.PropertiesChanged();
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
			localizer = new ResourceLocalizer( components );
			newPasswordControl = new NewPasswordControl();
			lblDescription = new MSLabel();
			( (ISupportInitialize)( localizer ) ).BeginInit();
			SuspendLayout();
			// 
			// localizer
			// 
			localizer.ResourcePrefix = "HomeLoginResetPasswordControl";
			localizer.ResourceSource = "RalviRio.Client.Home.UI";
			// 
			// newPasswordControl
			// 
			newPasswordControl.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			newPasswordControl.Font = new Font( "Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ( (byte)( 0 ) ) );
			newPasswordControl.Location = new Point( 0, 33 );
			newPasswordControl.Name = "newPasswordControl";
			localizer.SetPropertyName( newPasswordControl, "" );
			localizer.SetResourceName( newPasswordControl, "" );
			newPasswordControl.Size = new Size( 386, 51 );
			newPasswordControl.TabIndex = 3;
			newPasswordControl.NewPasswordChanged += new EventHandler( newPasswordControl_NewPasswordTextChanged );
			// 
			// lblDescription
			// 
			lblDescription.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			lblDescription.Location = new Point( 0, 0 );
			lblDescription.Margin = new Padding( 0 );
			lblDescription.Name = "lblDescription";
			localizer.SetPropertyName( lblDescription, "" );
			localizer.SetResourceName( lblDescription, "Description" );
			lblDescription.Size = new Size( 386, 30 );
			lblDescription.TabIndex = 2;
			// 
			// HomeLoginResetPasswordControl
			// 
			AutoScaleDimensions = new SizeF( 96F, 96F );
			AutoScaleMode = AutoScaleMode.Dpi;
			Controls.Add( newPasswordControl );
			Controls.Add( lblDescription );
			Font = new Font( "Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ( (byte)( 0 ) ) );
			Name = "HomeLoginResetPasswordControl";
			localizer.SetPropertyName( this, "" );
			localizer.SetResourceName( this, "" );
			Size = new Size( 386, 85 );
			( (ISupportInitialize)( localizer ) ).EndInit();
			ResumeLayout( false );
		}
	}
}
