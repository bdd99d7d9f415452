using System.Windows.Forms;

namespace RalviRio.Controls {

	/// <summary>
	/// A heading over a group of controls.
	/// </summary>
	public class GroupLabel : Label {
	}
}
