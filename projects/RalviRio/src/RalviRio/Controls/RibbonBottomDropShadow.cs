using System.Windows.Forms;

namespace RalviRio.Controls {

	/// <summary>
	/// The shadow under the ribbon.
	/// </summary>
	public class RibbonBottomDropShadow : Control {
	}
}
