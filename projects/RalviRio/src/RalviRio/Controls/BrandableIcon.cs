using System.Windows.Forms;

namespace RalviRio.Controls {

	/// <summary>
	/// An icon that follows the branding.
	/// </summary>
	public class BrandableIcon : PictureBox {
	}
}
