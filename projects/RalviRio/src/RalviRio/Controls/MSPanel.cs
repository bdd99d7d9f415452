using System.Drawing;
using System.Windows.Forms;

namespace RalviRio.Controls {

	/// <summary>
	/// The client's panel, with a separator line along its top edge when SeparatorColor is set.
	/// </summary>
	public class MSPanel : Panel {

		private Color separatorColor = Color.Empty;

		public Color SeparatorColor {
			get { return separatorColor; }
			set { separatorColor = value; Invalidate(); }
		}

		protected override void OnPaint(PaintEventArgs e) {
			base.OnPaint(e);
			if (!separatorColor.IsEmpty) {
				using (var pen = new Pen(separatorColor)) {
					e.Graphics.DrawLine(pen, 0, 0, Width, 0);
				}
			}
		}
	}
}
