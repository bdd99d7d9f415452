using System.Windows.Forms;

namespace RalviRio.Controls {

	/// <summary>
	/// The base of the client's forms.
	/// </summary>
	public class MSForm : Form {
	}
}
