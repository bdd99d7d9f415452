using System.Drawing;
using System.Windows.Forms;

namespace RalviRio.Controls {

	/// <summary>
	/// The strip at the bottom of a module window that holds its command buttons, set off from the content by a line.
	/// </summary>
	public class ModuleCommandPane : MSPanel {

		public ModuleCommandPane() {
			SeparatorColor = SystemColors.ControlDark;
		}
	}
}
