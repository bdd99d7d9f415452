using System.Windows.Forms;

namespace RalviRio.Controls {

	/// <summary>
	/// A panel with a transparent background.
	/// </summary>
	public class TransparentPanel : Panel {
	}
}
