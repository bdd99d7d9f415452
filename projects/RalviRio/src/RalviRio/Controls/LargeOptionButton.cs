using System.Windows.Forms;

namespace RalviRio.Controls {

	/// <summary>
	/// A large button with an image and a description.
	/// </summary>
	public class LargeOptionButton : Button {
	}
}
