using System.Windows.Forms;

namespace RalviRio.Controls {

	/// <summary>
	/// The base of the client's user controls.
	/// </summary>
	public class MSUserControl : UserControl {
	}
}
