using System.Windows.Forms;

namespace RalviRio.Controls {

	/// <summary>
	/// The client's radio button.
	/// </summary>
	public class MSRadioButton : RadioButton {
	}
}
