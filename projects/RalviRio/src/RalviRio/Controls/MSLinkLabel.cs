using System.Windows.Forms;

namespace RalviRio.Controls {

	/// <summary>
	/// The client's link label.
	/// </summary>
	public class MSLinkLabel : LinkLabel {
	}
}
