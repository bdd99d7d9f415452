using System.Windows.Forms;

namespace RalviRio.Controls {

	/// <summary>
	/// The native progress bar.
	/// </summary>
	public class MSProgressBarNative : ProgressBar {
	}
}
