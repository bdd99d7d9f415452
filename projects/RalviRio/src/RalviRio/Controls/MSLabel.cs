using System.Windows.Forms;

namespace RalviRio.Controls {

	/// <summary>
	/// The client's label.
	/// </summary>
	public class MSLabel : Label {
	}
}
