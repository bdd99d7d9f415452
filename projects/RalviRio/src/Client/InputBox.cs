/*
 * Shows a modal, fixed-size dialog that asks for one line of text, which can be masked, with an
 * optional red note under the box. The short overload forwards to the full one with no default
 * text, no note and no predicate. The form is sized through DpiScaler and disposed when Show
 * returns, so the text box is read before that. OK returns the typed text and any other dialog
 * result returns null.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using RalviRio.Controls;

/// <summary>
/// Asks the user for one line of text (a name, a password). With a note, the note is shown below the text box
/// while showNoteWhen holds for the text typed. Returns the text, or null when cancelled.
/// </summary>
internal static class InputBox
{
	public static string Show(IWin32Window owner, string prompt, bool password)
	{
		return Show(owner, prompt, null, null, null, password);
	}

	public static string Show(IWin32Window owner, string prompt, string defaultValue, string note, Func<string, bool> showNoteWhen, bool password)
	{
		using (var form = new MSForm())
		{
			form.Text = Application.ProductName;
			form.FormBorderStyle = FormBorderStyle.FixedDialog;
			form.StartPosition = FormStartPosition.CenterParent;
			form.MinimizeBox = false;
			form.MaximizeBox = false;
			form.ShowInTaskbar = false;
			// With a note the client area is 140 scaled units tall instead of 110, which leaves
			// room for the 30-unit note label under the text box.
			form.ClientSize = new Size(DpiScaler.Apply(380), DpiScaler.Apply(note == null ? 110 : 140));

			int margin = DpiScaler.Apply(12);
			int width = form.ClientSize.Width - 2 * margin;
			var label = new MSLabel { Text = prompt, Location = new Point(margin, margin), Size = new Size(width, DpiScaler.Apply(32)) };
			var textBox = new MSTextBox { Text = defaultValue ?? string.Empty, Location = new Point(margin, label.Bottom + DpiScaler.Apply(4)), Width = width };
			if (password)
			{
				textBox.UseSystemPasswordChar = true;
			}
			form.Controls.Add(label);
			form.Controls.Add(textBox);

			if (note != null)
			{
				var noteLabel = new MSLabel { Text = note, Location = new Point(margin, textBox.Bottom + DpiScaler.Apply(4)), Size = new Size(width, DpiScaler.Apply(30)), ForeColor = Color.DarkRed };
				// A null predicate keeps the note always visible. Otherwise the note is shown now
				// for the default text and checked again on every edit.
				noteLabel.Visible = showNoteWhen == null || showNoteWhen(textBox.Text);
				textBox.TextChanged += (s, e) => noteLabel.Visible = showNoteWhen == null || showNoteWhen(textBox.Text);
				form.Controls.Add(noteLabel);
			}

			var ok = new MSButton { Text = "OK", DialogResult = DialogResult.OK };
			var cancel = new MSButton { Text = "Cancel", DialogResult = DialogResult.Cancel };
			// Cancel is anchored to the bottom-right corner inside the margin, and OK sits 6
			// scaled units to its left on the same row.
			cancel.Location = new Point(form.ClientSize.Width - margin - cancel.Width, form.ClientSize.Height - margin - cancel.Height);
			ok.Location = new Point(cancel.Left - DpiScaler.Apply(6) - ok.Width, cancel.Top);
			form.Controls.Add(ok);
			form.Controls.Add(cancel);
			form.AcceptButton = ok;
			form.CancelButton = cancel;

			return form.ShowDialog(owner) == DialogResult.OK ? textBox.Text : null;
		}
	}
}
