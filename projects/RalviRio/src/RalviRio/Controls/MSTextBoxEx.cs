using System.Windows.Forms;

namespace RalviRio.Controls {

	/// <summary>
	/// A text box with a button beside it.
	/// </summary>
	public class MSTextBoxEx : MSTextBox {
	}
}
