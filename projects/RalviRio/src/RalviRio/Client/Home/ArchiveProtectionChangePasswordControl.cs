/*
 * Wizard page that checks the current archive password, reads the new one from the embedded
 * new-password control and applies the change through the client store interface. It writes the
 * old password, the new password and the removal flag onto the owning wizard, and each edit of the
 * old-password box calls PropertiesChanged so the dialog re-reads CanGoNext.
 */
using System;
using System.Windows.Forms;

using RalviRio.Controls;

namespace RalviRio.Client.Home;

public partial class ArchiveProtectionChangePasswordControl : MSUserControl, IArchiveProtectionWizardPage
{
    /// <summary>
    /// Next stays disabled while the old-password box is empty; edtOldPassword_TextChanged keeps
    /// the dialog's buttons in step with this.
    /// </summary>
    public bool CanGoNext
    {
        get { return !string.IsNullOrEmpty( edtOldPassword.Text ); }
    }

    public ArchiveProtectionChangePasswordControl()
    {
        InitializeComponent();

        localizer.Execute( GetType().Assembly );
    }

    public ArchiveProtectionChangePasswordControl( IArchiveProtectionWizard wizard )
        : this()
    {
        this.wizard = wizard;
    }

    public bool ProcessPage()
    {
        try
        {
            if( string.IsNullOrEmpty( edtOldPassword.Text ) )
            {
                MessageDisplay.Error( this, StringResources.OldPasswordEmpty );
                return false;
            }

            // Assigned before the new password is validated, so the wizard already holds it when
            // validation fails and the page returns false.
            wizard.OldPassword = edtOldPassword.Text;

            var newPasswordValidationResult = newPasswordControl.ValidatePassword();
            switch( newPasswordValidationResult )
            {
                case PasswordValidation.PasswordValidationResult.Success:
                    wizard.NewPassword = newPasswordControl.Password;
                    break;
                // An empty new password means removing protection, and the user is asked only if
                // an earlier pass has not already set PasswordRemoved; declining keeps the page
                // open.
                case PasswordValidation.PasswordValidationResult.Empty:
                    if( wizard.PasswordRemoved || MessageDisplay.ConfirmYesNo( this, StringResources.RemoveProtectionQuery ) )
                    {
                        wizard.PasswordRemoved = true;
                        wizard.NewPassword = null;
                    }
                    else
                    {
                        return false;
                    }
                    break;
                case PasswordValidation.PasswordValidationResult.EmptyNoMatch:
                case PasswordValidation.PasswordValidationResult.ConfirmationEmpty:
                case PasswordValidation.PasswordValidationResult.NoMatch:
                case PasswordValidation.PasswordValidationResult.PasswordForbidden:
                    MessageDisplay.Error( this, NewPasswordControl.GetTextForValidationResult( newPasswordValidationResult ) );
                    return false;
                default:
                    throw new InvalidOperationException( "Unknown PasswordValidationResult" );
            }

            if( wizard.PasswordRemoved )
            {
                // A null new password tells the store to drop the password instead of replacing
                // it.
                ClientContext.Current.Intf.StoreChangeMasterKeyPassword( wizard.OldPassword, null );
            }
            else
            {
                ClientContext.Current.Intf.StoreChangeMasterKeyPassword( wizard.OldPassword, wizard.NewPassword );
            }
            return true;
        }
        catch( Exception )
        {
            // When the store call fails, the removal flag is reset, so the next attempt asks for
            // confirmation again.
            wizard.PasswordRemoved = false;
            throw;
        }
    }

    public void OnPageShow()
    {
        wizard.SetTitle( StringResources.TitleChangePassword );
    }

    private void edtOldPassword_TextChanged( object sender, EventArgs e )
    {
        wizard.PropertiesChanged();
    }

    private readonly IArchiveProtectionWizard wizard;
}
