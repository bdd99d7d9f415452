using System.Windows.Forms;

namespace RalviRio.Controls {

	/// <summary>
	/// A button that follows the branding.
	/// </summary>
	public class BrandableButton : Button {
	}
}
