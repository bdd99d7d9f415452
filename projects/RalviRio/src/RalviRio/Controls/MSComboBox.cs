using System.Windows.Forms;

namespace RalviRio.Controls {

	/// <summary>
	/// The client's combo box.
	/// </summary>
	public class MSComboBox : ComboBox {
	}
}
