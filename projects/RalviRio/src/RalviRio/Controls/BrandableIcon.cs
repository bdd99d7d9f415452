/*
 * Shows the Shape as a silhouette filled with HighlightColor. Setting either property redraws the
 * shape into a new bitmap through a colour matrix, so only the shape's alpha survives.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace RalviRio.Controls {

	/// <summary>
	/// An icon painted from a shape (the image's alpha) in the branding's highlight color.
	/// </summary>
	public class BrandableIcon : PictureBox {

		private Image shape;
		private Color highlightColor = Color.Black;

		public Image Shape {
			get { return shape; }
			set { shape = value; UpdateImage(); }
		}

		public Color HighlightColor {
			get { return highlightColor; }
			set { highlightColor = value; UpdateImage(); }
		}

		private void UpdateImage() {
			// With no shape there is nothing to tint, so the displayed image is cleared.
			if (shape == null) {
				Image = null;
				return;
			}
			var bitmap = new Bitmap(shape.Width, shape.Height);
			using (var graphics = Graphics.FromImage(bitmap))
			using (var attributes = new ImageAttributes()) {
				// The first three rows drop the source colour and row 4 copies alpha, while the
				// last row adds the highlight as a constant; e.g. highlight (255, 128, 0) turns
				// each pixel into (1, 0.5, 0) at its original opacity.
				var matrix = new ColorMatrix(new[] {
					new float[] { 0, 0, 0, 0, 0 },
					new float[] { 0, 0, 0, 0, 0 },
					new float[] { 0, 0, 0, 0, 0 },
					new float[] { 0, 0, 0, 1, 0 },
					new float[] { highlightColor.R / 255f, highlightColor.G / 255f, highlightColor.B / 255f, 0, 1 },
				});
				attributes.SetColorMatrix(matrix);
				graphics.DrawImage(shape, new Rectangle(0, 0, shape.Width, shape.Height), 0, 0, shape.Width, shape.Height, GraphicsUnit.Pixel, attributes);
			}
			Image = bitmap;
		}
	}
}
