using System.Windows.Forms;

namespace RalviRio.Controls {

	/// <summary>
	/// The client's tree view.
	/// </summary>
	public class MSTreeView : TreeView {
	}
}
