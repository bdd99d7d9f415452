using System.Windows.Forms;

namespace RalviRio.Controls {

	/// <summary>
	/// A read-only grid of rows.
	/// </summary>
	public class SimpleDataGrid : DataGridView {
	}
}
