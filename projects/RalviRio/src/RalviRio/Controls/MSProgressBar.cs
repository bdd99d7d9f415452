/*
 * Draws its own bar. Value is clamped to 0 to 100 and sets the filled width, and setting Value or
 * Hot repaints at once. OnPaint fills the inside first and then outlines the bounds over it.
 */
using System.Drawing;
using System.Windows.Forms;

namespace RalviRio.Controls {

	/// <summary>
	/// A flat progress bar (0 to 100) drawn in the highlight colour, or in red when it is hot.
	/// </summary>
	public class MSProgressBar : Control {

		private int _value;
		private bool _hot;

		public MSProgressBar() {
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
		}

		public int Value {
			get { return _value; }
			set { _value = System.Math.Max(0, System.Math.Min(100, value)); Invalidate(); }
		}

		public bool Hot {
			get { return _hot; }
			set { _hot = value; Invalidate(); }
		}

		protected override void OnPaint(PaintEventArgs e) {
			var bounds = new Rectangle(0, 0, Width - 1, Height - 1);
			using (var brush = new SolidBrush(_hot ? Color.Firebrick : ProductInfo.DefaultHighlightColor)) {
				// The fill is (Width - 2) * Value / 100 pixels wide, using integer division: at
				// Width 202 and Value 37 it is 74.
				e.Graphics.FillRectangle(brush, new Rectangle(1, 1, (Width - 2) * _value / 100, Height - 2));
			}
			e.Graphics.DrawRectangle(SystemPens.ControlDark, bounds);
			base.OnPaint(e);
		}
	}
}
