using System.Windows.Forms;

namespace RalviRio.Controls {

	/// <summary>
	/// The client's check box.
	/// </summary>
	public class MSCheckBox : CheckBox {
	}
}
