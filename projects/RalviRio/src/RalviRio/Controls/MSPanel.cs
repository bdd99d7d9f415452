using System.Windows.Forms;

namespace RalviRio.Controls {

	/// <summary>
	/// The client's panel.
	/// </summary>
	public class MSPanel : Panel {
	}
}
