/*
 * Offers a recovery passphrase as a new text file or a printout, each through a modal dialog owned
 * by the given window. Both paths render the same text from the identifier and passphrase, and
 * each returns true only when the user confirms the dialog.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using RalviRio.Common;

/// <summary>
/// Helper class to save and print a recovery passphrase.
/// </summary>
internal sealed class PassphraseDialogs
{
	private static Font printFont = new Font("Courier New", 10f);
	public static bool SaveWithDialog(IWin32Window owner, string identifier, string passphrase)
	{
		using (var sfd = new SaveFileDialog())
		{
			sfd.DefaultExt = "txt";
			sfd.Filter = "Text (*.txt)|*.txt";
			// The built-in overwrite prompt is off because the FileOk handler below refuses any
			// existing file outright and keeps the dialog open.
			sfd.OverwritePrompt = false;
			// The timestamp is minute-precise, so a second save within the same minute proposes a
			// name that already exists.
			sfd.FileName = PathHelper.CreateSafeFileName(ProductInfo.GetFullAppName(false) + " " + SR.RecoveryPassphrase + " " + DateTime.Now.ToString("yyyy-MM-dd HH-mm", CultureInfo.InvariantCulture) + ".txt");
			sfd.FileOk += delegate(object sender, System.ComponentModel.CancelEventArgs e)
			{
				if (File.Exists(sfd.FileName))
				{
					MessageDisplay.Warning(owner, SR.RecoveryPassphraseNoOverwrite(ProductInfo.GetFullAppName(false)));
					e.Cancel = true;
				}
			};
			if (sfd.ShowDialog(owner) == DialogResult.OK)
			{
				File.WriteAllText(sfd.FileName, SR.RecoveryPassphrasePrintout(identifier, passphrase));
				return true;
			}
		}
		return false;
	}

	public static bool PrintWithDialog(IWin32Window owner, string identifier, string passphrase)
	{
		using (var pd = new System.Drawing.Printing.PrintDocument())
		using (var printDialog = new PrintDialog())
		{
			printDialog.Document = pd;

			pd.DefaultPageSettings.Margins = new System.Drawing.Printing.Margins(50, 50, 50, 50);
			pd.PrintPage += delegate(object sender, System.Drawing.Printing.PrintPageEventArgs e)
			{
				// The text is drawn once, clipped to the margins, and no further pages are
				// requested.
				e.Graphics.DrawString(SR.RecoveryPassphrasePrintout(identifier, passphrase), printFont, Brushes.Black, e.MarginBounds);
			};
			if (printDialog.ShowDialog(owner) == DialogResult.OK)
			{
				pd.Print();
				return true;
			}
		}
		return false;
	}
}
