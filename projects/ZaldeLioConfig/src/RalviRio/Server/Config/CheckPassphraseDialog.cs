/*
 * A modal dialog takes a typed passphrase and closes with OK only after the key manager passed in
 * confirms it. A wrong or empty entry shows an error and leaves the dialog open, while Abort or
 * Escape closes it with Cancel. ShowDialog_ builds, shows and disposes the dialog, and hands out
 * the passphrase only on OK.
 */
namespace RalviRio.Server.Config;

using System;
using System.Windows.Forms;

using RalviRio.Controls;
using RalviRio.Core;

/// <summary>
/// Asks for the current recovery passphrase (the one with the shown passphrase ID) and accepts only one that opens the key file.
/// </summary>
public class CheckPassphraseDialog : MSForm
{
	public enum DialogKind
	{
		Recovery,
		Locksmith,
		LocksmithWithRecovery
	}

	private readonly KeyManager keyManagement;
	private readonly MSLabel lblHelpText = new MSLabel();
	private readonly MSLabel lblPassphraseId = new MSLabel();
	private readonly MSLabel lblPassphrase = new MSLabel();
	private readonly MSTextBox edtPassphrase = new MSTextBox();
	private readonly MSButton btnOK = new MSButton();
	private readonly MSButton btnAbort = new MSButton();

	public CheckPassphraseDialog( KeyManager keyManagement, DialogKind dialogKind )
	{
		this.keyManagement = keyManagement;

		this.Text = UI.CheckPassphrase_Title;
		this.FormBorderStyle = FormBorderStyle.FixedDialog;
		this.StartPosition = FormStartPosition.CenterParent;
		this.ClientSize = new System.Drawing.Size( 420, 150 );
		this.lblHelpText.SetBounds( 12, 12, 396, 40 );
		this.lblHelpText.Text = UI.CheckPassphrase_HelpText;
		this.lblPassphraseId.SetBounds( 12, 56, 396, 16 );
		this.lblPassphraseId.Text = UI.CheckPassphrase_PassphraseID + " " + keyManagement.GetPassphraseId();
		this.lblPassphrase.SetBounds( 12, 82, 100, 16 );
		this.lblPassphrase.Text = UI.CheckPassphrase_Passphrase;
		this.edtPassphrase.Name = "edtPassphrase";
		this.edtPassphrase.SetBounds( 116, 79, 292, 20 );
		this.btnOK.Name = "btnOK";
		this.btnOK.SetBounds( 252, 115, 75, 23 );
		this.btnOK.Text = UI.CheckPassphrase_OK;
		this.btnOK.Click += this.btnOK_Click;
		this.btnAbort.SetBounds( 333, 115, 75, 23 );
		this.btnAbort.Text = UI.CheckPassphrase_Abort;
		// Abort closes through its DialogResult alone. OK has none, so its Click handler decides
		// whether the dialog may close.
		this.btnAbort.DialogResult = DialogResult.Cancel;
		this.Controls.AddRange( new Control[] { this.lblHelpText, this.lblPassphraseId, this.lblPassphrase, this.edtPassphrase, this.btnOK, this.btnAbort } );
		this.AcceptButton = this.btnOK;
		this.CancelButton = this.btnAbort;
	}

	public string Passphrase
	{
		// Leading and trailing spaces are dropped, so "  abc " is both checked and returned as
		// "abc".
		get { return this.edtPassphrase.Text.Trim(); }
	}

	void btnOK_Click( object? sender, EventArgs e )
	{
		// Because of the short-circuit ||, an empty entry fails before the key manager is asked.
		if ( this.Passphrase.Length == 0 || !this.keyManagement.IsCorrectPassphrase( this.Passphrase ) )
		{
			MessageDisplay.Error( this, SR.CheckPassphraseWrong );
			return;
		}
		// Setting DialogResult on a modal form closes it, and ShowDialog then returns OK.
		this.DialogResult = DialogResult.OK;
	}

	public static DialogResult ShowDialog_( IWin32Window owner, KeyManager keyManagement, string productKey, DialogKind dialogKind, out string? passphrase )
	{
		using ( var dialog = new CheckPassphraseDialog( keyManagement, dialogKind ) )
		{
			var result = dialog.ShowDialog( owner );
			// The passphrase is read before the using block disposes the dialog. On Cancel the
			// caller gets null.
			passphrase = result == DialogResult.OK ? dialog.Passphrase : null;
			return result;
		}
	}
}
