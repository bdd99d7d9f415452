using System.Drawing;
using System.Windows.Forms;

namespace RalviRio.Controls {

	/// <summary>
	/// A horizontal line: at the top of the control, or at its bottom (Far).
	/// </summary>
	public class Line : Control {

		private Color penColor = Color.DarkGray;
		private Image penTexture;
		private bool far;

		public Line() {
			SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.ResizeRedraw, true);
		}

		public Color PenColor {
			get { return penColor; }
			set { penColor = value; Invalidate(); }
		}

		/// <summary>
		/// An image the line is drawn with instead of the color.
		/// </summary>
		public Image PenTexture {
			get { return penTexture; }
			set { penTexture = value; Invalidate(); }
		}

		/// <summary>
		/// Whether the line lies at the bottom edge.
		/// </summary>
		public bool Far {
			get { return far; }
			set { far = value; Invalidate(); }
		}

		protected override void OnPaint(PaintEventArgs e) {
			base.OnPaint(e);
			int y = far ? Height - 1 : 0;
			if (penTexture != null) {
				using (var brush = new TextureBrush(penTexture)) {
					e.Graphics.FillRectangle(brush, 0, y, Width, 1);
				}
			} else {
				using (var pen = new Pen(penColor)) {
					e.Graphics.DrawLine(pen, 0, y, Width, y);
				}
			}
		}
	}
}
