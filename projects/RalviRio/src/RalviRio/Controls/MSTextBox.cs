using System.Windows.Forms;

namespace RalviRio.Controls {

	/// <summary>
	/// The client's text box.
	/// </summary>
	public class MSTextBox : TextBox {
	}
}
