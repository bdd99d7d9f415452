using System;
using System.Linq;
using System.Windows.Forms;

namespace RalviRio.Controls {

	/// <summary>
	/// The client's push button. With a DropDown menu, clicking it opens the menu below the button.
	/// </summary>
	public class MSButton : Button {

		public ContextMenuStrip DropDown { get; set; }

		/// <summary>
		/// Whether the DropDown menu has an item that is not hidden.
		/// </summary>
		public bool HasVisibleDropDownItems {
			get { return DropDown != null && DropDown.Items.Cast<ToolStripItem>().Any(item => item.Available); }
		}

		protected override void OnClick(EventArgs e) {
			if (DropDown != null) {
				DropDown.Show(this, 0, Height);
			}
			base.OnClick(e);
		}
	}
}
