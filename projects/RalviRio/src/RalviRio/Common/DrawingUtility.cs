using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// Measuring and drawing in owner-drawn lists: a text's size as TextRenderer draws it (no padding, no prefix), an image at a
/// point (unscaled: at its own pixel size).
/// </summary>
internal static class DrawingUtility
{
	public static Size MeasureText(Graphics g, string text, Font font)
	{
		return TextRenderer.MeasureText(g, text ?? string.Empty, font, new Size(int.MaxValue, int.MaxValue), TextFormatFlags.NoPadding | TextFormatFlags.NoPrefix);
	}

	public static void DrawImage(Graphics g, Image image, int x, int y, bool unscaled)
	{
		if (image == null)
		{
			return;
		}
		if (unscaled)
		{
			g.DrawImage(image, new Rectangle(x, y, image.Width, image.Height));
		}
		else
		{
			g.DrawImage(image, x, y);
		}
	}
}
