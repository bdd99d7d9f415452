/*
 * Wizard page for the new-password flow that generates a recovery key, requires the user to save
 * or print it, and only then stores the new password without an old one. The save and print
 * handlers set their flags, swap the cross icon for a tick and call PropertiesChanged, so the
 * dialog re-reads CanGoNext.
 */
using System;
using System.Windows.Forms;

using RalviRio.Controls;

namespace RalviRio.Client.Home;

public partial class ArchiveProtectionRecoveryKeyControl : MSUserControl, IArchiveProtectionWizardPage
{
    public bool CanGoNext
    {
        get { return recoveryKeyExported; }
    }

    public ArchiveProtectionRecoveryKeyControl()
    {
        InitializeComponent();

        localizer.Execute( GetType().Assembly );
    }

    public ArchiveProtectionRecoveryKeyControl( IArchiveProtectionWizard wizard )
        : this()
    {
        this.wizard = wizard;
    }

    public bool ProcessPage()
    {
        if( !recoveryKeyExported )
        {
            MessageDisplay.Warning( this, StringResources.RecoveryKeyNotExported );
            return false;
        }

        // Null is passed as the old password, and the new one is taken as earlier pages left it on
        // the wizard.
        string newPassword = wizard.NewPassword;
        ClientContext.Current.Intf.StoreChangeMasterKeyPassword( null, newPassword );
        return true;
    }

    private void btnSaveRecoveryKey_Click( object sender, EventArgs e )
    {
        if( PassphraseDialogs.SaveWithDialog( this, passphraseData.Id, passphraseData.Passphrase ) )
        {
            // Focus moves to Print while printing is still outstanding, and otherwise back to the
            // parent.
            if( !recoveryKeyPrinted )
            {
                ImageListFactory.Focus( btnPrintRecoveryKey );
            }
            else if( Parent != null )
            {
                ImageListFactory.Focus( Parent );
            }

            recoveryKeySaved = true;
            pbxSaveRecoveryKey.Image = RalviRio.Resources.Icons.Tick16;

            wizard.PropertiesChanged();
        }
    }

    private void btnPrintRecoveryKey_Click( object sender, EventArgs e )
    {
        if( PassphraseDialogs.PrintWithDialog( this, passphraseData.Id, passphraseData.Passphrase ) )
        {
            if( Parent != null )
            {
                ImageListFactory.Focus( Parent );
            }

            recoveryKeyPrinted = true;
            pbxPrintRecoveryKey.Image = RalviRio.Resources.Icons.Tick16;

            wizard.PropertiesChanged();
        }
    }

    public void OnPageShow()
    {
        wizard.SetTitle( StringResources.TitleRecoveryKey );

        // A new key is generated on every showing until one has been saved or printed; after that,
        // coming back to this page keeps the exported key instead of replacing it.
        if( !recoveryKeyExported )
        {
            passphraseData = ClientContext.Current.Intf.StoreGenerateRecoveryKey( false );
        }
    }

    /// <summary>
    /// Either export counts, and both flags only ever go from false to true.
    /// </summary>
    private bool recoveryKeyExported
    {
        get { return recoveryKeySaved || recoveryKeyPrinted; }
    }

    private readonly IArchiveProtectionWizard wizard;
    private RecoveryKey passphraseData;
    private bool recoveryKeyPrinted;
    private bool recoveryKeySaved;
}
