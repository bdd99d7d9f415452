using System.Windows.Forms;

namespace RalviRio.Controls {

	/// <summary>
	/// The client's label.
	/// </summary>
	public class MSLabel : Label {

		/// <summary>
		/// Whether mouse clicks go through the label to the control under it.
		/// </summary>
		public bool ClickThrough { get; set; }

		protected override void WndProc(ref Message m) {
			const int WM_NCHITTEST = 0x84;
			const int HTTRANSPARENT = -1;
			if (ClickThrough && m.Msg == WM_NCHITTEST) {
				m.Result = (System.IntPtr)HTTRANSPARENT;
				return;
			}
			base.WndProc(ref m);
		}
	}
}
