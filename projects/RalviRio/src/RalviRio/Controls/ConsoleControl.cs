using System.Windows.Forms;

namespace RalviRio.Controls {

	/// <summary>
	/// A console output box.
	/// </summary>
	public class ConsoleControl : TextBox {
	}
}
