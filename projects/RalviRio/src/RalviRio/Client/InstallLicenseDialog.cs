/*
 * Builds a fixed-size modal form in code with a multiline box for the licence text, a button that
 * loads a file into that box, and OK and Cancel. PerformAdminClientStartupTasks calls it in a loop
 * until a licence is accepted or this returns null.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using RalviRio.Controls;

namespace RalviRio.Client
{
	/// <summary>
	/// Asks for a licence: pasted, or read from a licence file. Returns its text for the server to check and install
	/// (LicenseSetInfo), or null when cancelled.
	/// </summary>
	internal static class InstallLicenseDialog
	{
		public static string ShowDialog_(IWin32Window owner)
		{
			using (var form = new MSForm())
			{
				form.Text = StringResources.InstallLicenseTitle;
				form.FormBorderStyle = FormBorderStyle.FixedDialog;
				form.StartPosition = FormStartPosition.CenterParent;
				form.MinimizeBox = false;
				form.MaximizeBox = false;
				form.ShowInTaskbar = false;
				// The client size, margin, gaps and control heights go through DpiScaler, so the
				// layout grows with the display scaling.
				form.ClientSize = new Size(DpiScaler.Apply(460), DpiScaler.Apply(300));

				int margin = DpiScaler.Apply(12);
				int width = form.ClientSize.Width - 2 * margin;
				var label = new MSLabel { Text = StringResources.InstallLicensePrompt, Location = new Point(margin, margin), Size = new Size(width, DpiScaler.Apply(32)) };
				var text = new MSTextBox { Multiline = true, ScrollBars = ScrollBars.Vertical, Location = new Point(margin, label.Bottom + DpiScaler.Apply(4)), Size = new Size(width, DpiScaler.Apply(190)) };
				var load = new MSButton { Text = StringResources.InstallLicenseLoadFromFile, AutoSize = true };
				var ok = new MSButton { Text = "OK", DialogResult = DialogResult.OK };
				var cancel = new MSButton { Text = "Cancel", DialogResult = DialogResult.Cancel };
				// Cancel is placed in the bottom-right corner first, then OK just left of it. The
				// load button sits at the left margin on the same row.
				cancel.Location = new Point(form.ClientSize.Width - margin - cancel.Width, form.ClientSize.Height - margin - cancel.Height);
				ok.Location = new Point(cancel.Left - DpiScaler.Apply(6) - ok.Width, cancel.Top);
				load.Location = new Point(margin, cancel.Top);
				load.Click += (s, e) =>
				{
					using (var dialog = new OpenFileDialog())
					{
						if (dialog.ShowDialog(form) == DialogResult.OK)
						{
							// Replaces whatever was in the box with the whole file read as text.
							// Cancelling the file dialog leaves the box unchanged.
							text.Text = File.ReadAllText(dialog.FileName);
						}
					}
				};
				form.Controls.AddRange(new Control[] { label, text, load, ok, cancel });
				form.AcceptButton = ok;
				form.CancelButton = cancel;

				if (form.ShowDialog(owner) != DialogResult.OK)
				{
					return null;
				}
				// OK returns the normalized box text. Cancel, Escape or closing the form returns
				// null.
				return TextNormalizer.Normalize(text.Text);
			}
		}
	}
}
