/*
 * A modal dialog shows a passphrase in a read-only box with OK and Cancel. Both buttons close it
 * through their DialogResult, and ShowDialog_ returns that result, so the caller tells from OK or
 * Cancel whether the passphrase was accepted.
 */
namespace RalviRio.Server.Config;

using System;
using System.Windows.Forms;

using RalviRio.Controls;

/// <summary>
/// Shows a new recovery passphrase with its ID so that it can be written down before it takes effect.
/// </summary>
public class PrintPassphraseDialog : MSForm
{
	private readonly MSLabel lblExplain = new MSLabel();
	private readonly MSLabel lblPassphrase = new MSLabel();
	private readonly MSTextBox edtPassphrase = new MSTextBox();
	private readonly MSButton btnOK = new MSButton();
	private readonly MSButton btnCancel = new MSButton();

	public PrintPassphraseDialog( string passphrase, string passphraseId )
	{
		this.Text = UI.PrintPassphraseDialog_Title;
		this.FormBorderStyle = FormBorderStyle.FixedDialog;
		this.StartPosition = FormStartPosition.CenterParent;
		this.ClientSize = new System.Drawing.Size( 420, 130 );
		this.lblExplain.SetBounds( 12, 12, 396, 40 );
		this.lblExplain.Text = UI.PrintPassphraseDialog_PrintExplain;
		this.lblPassphrase.SetBounds( 12, 62, 130, 16 );
		this.lblPassphrase.Text = UI.PrintPassphraseDialog_RecoveryPassphrase;
		this.edtPassphrase.Name = "edtPassphrase";
		this.edtPassphrase.SetBounds( 146, 59, 262, 20 );
		// Read-only keeps the passphrase from being edited but still lets it be selected and
		// copied.
		this.edtPassphrase.ReadOnly = true;
		this.edtPassphrase.Text = passphrase;
		this.btnOK.Name = "btnOK";
		this.btnOK.SetBounds( 252, 95, 75, 23 );
		this.btnOK.Text = UI.PrintPassphraseDialog_OK;
		this.btnOK.DialogResult = DialogResult.OK;
		this.btnCancel.SetBounds( 333, 95, 75, 23 );
		this.btnCancel.Text = UI.PrintPassphraseDialog_Cancel;
		this.btnCancel.DialogResult = DialogResult.Cancel;
		this.Controls.AddRange( new Control[] { this.lblExplain, this.lblPassphrase, this.edtPassphrase, this.btnOK, this.btnCancel } );
		// Enter gives OK and Escape gives Cancel. Closing by the title bar also gives Cancel.
		this.AcceptButton = this.btnOK;
		this.CancelButton = this.btnCancel;
	}

	public static DialogResult ShowDialog_( IWin32Window owner, string passphrase, string passphraseId )
	{
		using ( var dialog = new PrintPassphraseDialog( passphrase, passphraseId ) )
		{
			// A form shown modally is only hidden when it closes, so the using block disposes it
			// once ShowDialog returns.
			return dialog.ShowDialog( owner );
		}
	}
}
