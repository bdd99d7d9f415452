using System.Windows.Forms;

namespace RalviRio.Controls {

	/// <summary>
	/// The client's push button.
	/// </summary>
	public class MSButton : Button {
	}
}
