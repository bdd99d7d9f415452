using System.Windows.Forms;

namespace RalviRio.Controls {

	/// <summary>
	/// The client's text box: a cue banner shown while it is empty, and its text normalized.
	/// </summary>
	public class MSTextBox : TextBox {

		private string cueBanner;
		private bool cueBannerShowWhenFocused;
		private Label cueLabel;

		/// <summary>
		/// The grey hint shown while the box is empty (a label over the box's text area; a click on it goes to the box).
		/// </summary>
		public string CueBanner {
			get { return cueBanner; }
			set { cueBanner = value; UpdateCueBanner(); }
		}

		/// <summary>
		/// Whether the hint stays while the box has the focus.
		/// </summary>
		public bool CueBannerShowWhenFocused {
			get { return cueBannerShowWhenFocused; }
			set { cueBannerShowWhenFocused = value; UpdateCueBanner(); }
		}

		private void UpdateCueBanner() {
			bool show = !string.IsNullOrEmpty(cueBanner) && TextLength == 0 && (cueBannerShowWhenFocused || !Focused);
			if (cueLabel == null) {
				if (!show) {
					return;
				}
				cueLabel = new Label { AutoSize = false, ForeColor = System.Drawing.SystemColors.GrayText, Cursor = Cursors.IBeam, Padding = Padding.Empty, Margin = Padding.Empty, UseMnemonic = false };
				cueLabel.Click += (sender, e) => Focus();
				Controls.Add(cueLabel);
			}
			cueLabel.Text = cueBanner;
			cueLabel.Font = Font;
			cueLabel.BackColor = BackColor;
			// at least a line high: a label too low for its line draws none of it
			cueLabel.Bounds = new System.Drawing.Rectangle(0, 0, System.Math.Max(0, ClientSize.Width), System.Math.Max(ClientSize.Height, Font.Height + 2));
			cueLabel.Visible = show;
		}

		protected override void OnTextChanged(System.EventArgs e) {
			base.OnTextChanged(e);
			UpdateCueBanner();
		}

		protected override void OnGotFocus(System.EventArgs e) {
			base.OnGotFocus(e);
			UpdateCueBanner();
		}

		protected override void OnLostFocus(System.EventArgs e) {
			base.OnLostFocus(e);
			UpdateCueBanner();
		}

		protected override void OnResize(System.EventArgs e) {
			base.OnResize(e);
			UpdateCueBanner();
		}

		protected override void OnBackColorChanged(System.EventArgs e) {
			base.OnBackColorChanged(e);
			UpdateCueBanner();
		}

		/// <summary>
		/// Drops the inner left and right margins of a multi-line box (EM_SETMARGINS; Windows only, elsewhere the box
		/// keeps its margins).
		/// </summary>
		public void RemoveMultilineMargins() {
			if (System.Environment.OSVersion.Platform == System.PlatformID.Win32NT) {
				SendMessage(Handle, EM_SETMARGINS, (System.IntPtr)(EC_LEFTMARGIN | EC_RIGHTMARGIN), System.IntPtr.Zero);
			}
		}

		private const int EM_SETMARGINS = 0xD3;
		private const int EC_LEFTMARGIN = 1;
		private const int EC_RIGHTMARGIN = 2;

		[System.Runtime.InteropServices.DllImport("user32.dll")]
		private static extern System.IntPtr SendMessage(System.IntPtr hWnd, int msg, System.IntPtr wParam, System.IntPtr lParam);

		/// <summary>
		/// The trimmed text, or null when it is empty.
		/// </summary>
		public string TextNormalized {
			get { return TextNormalizer.Normalize(Text); }
		}
	}
}
