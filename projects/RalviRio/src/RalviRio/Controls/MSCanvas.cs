using System.Windows.Forms;

namespace RalviRio.Controls {

	/// <summary>
	/// A control that paints its background.
	/// </summary>
	public class MSCanvas : Control {
	}
}
