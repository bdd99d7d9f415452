using System.Windows.Forms;

namespace RalviRio.Controls {

	/// <summary>
	/// The client's text box: a cue banner shown while it is empty, and its text normalized.
	/// </summary>
	public class MSTextBox : TextBox {

		private string cueBanner;

		/// <summary>
		/// The grey hint shown while the box is empty.
		/// </summary>
		public string CueBanner {
			get { return cueBanner; }
			set { cueBanner = value; Invalidate(); }
		}

		/// <summary>
		/// Whether the hint stays while the box has the focus.
		/// </summary>
		public bool CueBannerShowWhenFocused { get; set; }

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
