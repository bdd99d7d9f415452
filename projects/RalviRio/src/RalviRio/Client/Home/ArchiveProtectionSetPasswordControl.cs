using System;
using System.Windows.Forms;

using RalviRio.Controls;

namespace RalviRio.Client.Home;

/// <summary>
/// The first page of protecting the archive with a password: the new password and its confirmation. The password is
/// handed to the wizard; the recovery-key page that follows sets it (StoreChangeMasterKeyPassword).
/// </summary>
public class ArchiveProtectionSetPasswordControl : MSUserControl, IArchiveProtectionWizardPage
{
    private readonly IArchiveProtectionWizard wizard;
    private readonly NewPasswordControl newPasswordControl = new NewPasswordControl();

    public ArchiveProtectionSetPasswordControl(IArchiveProtectionWizard wizard)
    {
        this.wizard = wizard;
        newPasswordControl.SetBounds(16, 16, 386, 51);
        newPasswordControl.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        Controls.Add(newPasswordControl);
    }

    public bool CanGoNext
    {
        get { return true; }
    }

    public bool ProcessPage()
    {
        var result = newPasswordControl.ValidatePassword();
        if (result != PasswordValidation.PasswordValidationResult.Success)
        {
            MessageDisplay.Error(this, NewPasswordControl.GetTextForValidationResult(result));
            return false;
        }
        wizard.NewPassword = newPasswordControl.Password;
        wizard.PasswordRemoved = false;
        return true;
    }

    public void OnPageShow()
    {
        wizard.SetTitle(StringResources.WizardTitleNewPassword);
    }
}
