using System.Windows.Forms;

namespace RalviRio.Controls {

	/// <summary>
	/// The native progress bar.
	/// </summary>
	public class MSProgressBarNative : ProgressBar {

		/// <summary>
		/// Whether mouse clicks go through the bar to the control under it.
		/// </summary>
		public bool ClickThrough { get; set; }
	}
}
