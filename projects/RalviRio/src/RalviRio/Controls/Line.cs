using System.Windows.Forms;

namespace RalviRio.Controls {

	/// <summary>
	/// A horizontal line.
	/// </summary>
	public class Line : Control {
	}
}
