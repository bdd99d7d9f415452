using System.Windows.Forms;

namespace RalviRio.Controls {

	/// <summary>
	/// The client's picture box.
	/// </summary>
	public class MSPictureBox : PictureBox {
	}
}
