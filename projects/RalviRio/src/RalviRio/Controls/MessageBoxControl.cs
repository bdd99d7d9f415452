using System.Windows.Forms;

namespace RalviRio.Controls {

	/// <summary>
	/// A message with an icon inside a form.
	/// </summary>
	public class MessageBoxControl : Label {
	}
}
