using System.Windows.Forms;

namespace RalviRio.Controls {

	/// <summary>
	/// The client's date and time picker.
	/// </summary>
	public class MSDateTimePicker : DateTimePicker {
	}
}
