using System.Windows.Forms;

namespace RalviRio.Controls {

	/// <summary>
	/// A tool bar button.
	/// </summary>
	public class MSToolBarButton : Button {
	}
}
