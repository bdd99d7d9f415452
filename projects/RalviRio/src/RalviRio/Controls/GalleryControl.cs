using System.Windows.Forms;

namespace RalviRio.Controls {

	/// <summary>
	/// A gallery of items.
	/// </summary>
	public class GalleryControl : Control {
	}
}
