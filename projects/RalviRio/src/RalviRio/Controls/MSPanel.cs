using System.Drawing;
using System.Windows.Forms;

namespace RalviRio.Controls {

	/// <summary>
	/// The client's panel, with a separator line along its top edge in SeparatorColor (none when null).
	/// </summary>
	public class MSPanel : Panel {

		private Color? separatorColor;

		public Color? SeparatorColor {
			get { return separatorColor; }
			set { separatorColor = value; Invalidate(); }
		}

		protected override void OnPaint(PaintEventArgs e) {
			base.OnPaint(e);
			if (separatorColor.HasValue) {
				using (var pen = new Pen(separatorColor.Value)) {
					e.Graphics.DrawLine(pen, 0, 0, Width, 0);
				}
			}
		}
	}
}
