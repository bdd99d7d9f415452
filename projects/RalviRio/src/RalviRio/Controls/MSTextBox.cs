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
		/// Whether a multi-line box drops its inner margins.
		/// </summary>
		public bool RemoveMultilineMargins { get; set; }

		/// <summary>
		/// The trimmed text, or null when it is empty.
		/// </summary>
		public string TextNormalized {
			get { return TextNormalizer.Normalize(Text); }
		}
	}
}
