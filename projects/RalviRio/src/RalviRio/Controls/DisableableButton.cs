using System.Windows.Forms;

namespace RalviRio.Controls {

	/// <summary>
	/// A branded button that shows its disabled state.
	/// </summary>
	public class DisableableButton : BrandableButton {
	}
}
