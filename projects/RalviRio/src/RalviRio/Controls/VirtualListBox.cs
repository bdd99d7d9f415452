using System.Windows.Forms;

namespace RalviRio.Controls {

	/// <summary>
	/// A list box that draws its items on demand.
	/// </summary>
	public class VirtualListBox : ListBox {
	}
}
