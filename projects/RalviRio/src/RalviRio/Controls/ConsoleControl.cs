/*
 * Turns a rich text box into a console in which output is appended at the end in the control's own
 * colours and everything after the last write is the user's input. _inputStart marks that
 * boundary. WritePrompt switches the typing format to the shell colours and font. OnKeyDown keeps
 * typing inside the input, and on Enter it cuts out the command, raises CommandEntered, then
 * prints a fresh prompt, so a handler's output lands between the command and the next prompt.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace RalviRio.Controls {

	/// <summary>
	/// A console: output lines and a prompt; the line typed after the prompt is raised as CommandEntered when Enter is
	/// pressed. The shell text colours and font are those of the typed command line.
	/// </summary>
	public class ConsoleControl : RichTextBox {

		/// <summary>
		/// Offset where the editable input begins; every write moves it to the end of the text.
		/// </summary>
		private int _inputStart;

		internal event ButtonEventHandler CommandEntered;

		public ConsoleControl() {
			Multiline = true;
			WordWrap = false;
			ScrollBars = RichTextBoxScrollBars.Both;
			DetectUrls = false;
		}

		public string Prompt { get; set; } = "> ";

		public Color ShellTextBackColor { get; set; } = Color.Black;

		public Color ShellTextForeColor { get; set; } = Color.White;

		public Font ShellTextFont { get; set; }

		public void WriteText(string text) {
			Select(TextLength, 0);
			SelectionBackColor = BackColor;
			SelectionColor = ForeColor;
			SelectionFont = Font;
			AppendText(text);
			_inputStart = TextLength;
			ScrollToCaret();
		}

		public void WriteLine() {
			WriteText(Environment.NewLine);
		}

		public void WriteLine(string line) {
			WriteText(line + Environment.NewLine);
		}

		public void WriteLine(string format, params object[] args) {
			WriteLine(string.Format(format, args));
		}

		public void WritePrompt() {
			WriteText(Prompt);
			SelectionBackColor = ShellTextBackColor;
			SelectionColor = ShellTextForeColor;
			SelectionFont = ShellTextFont ?? Font;
		}

		protected override void OnKeyDown(KeyEventArgs e) {
			// A key pressed with the caret in earlier output first moves the caret to the end;
			// Ctrl combinations leave the selection where it is.
			if (SelectionStart < _inputStart && !e.Control) {
				Select(TextLength, 0);
			}
			// Backspace at or before the input start with nothing selected is swallowed, so the
			// prompt cannot be erased.
			if (e.KeyCode == Keys.Back && SelectionStart <= _inputStart && SelectionLength == 0) {
				e.SuppressKeyPress = true;
			} else if (e.KeyCode == Keys.Enter) {
				e.SuppressKeyPress = true;
				// Math.Min keeps the offset within the text, giving an empty command when the text
				// is shorter than _inputStart.
				string command = Text.Substring(Math.Min(_inputStart, TextLength));
				WriteLine();
				CommandEntered?.Invoke(this, new CommandEventArgs(command));
				WritePrompt();
			}
			base.OnKeyDown(e);
		}
	}
}
