using System.Drawing;
using System.Drawing.Drawing2D;

/// <summary>
/// Background gradients of the client's headings.
/// </summary>
internal static class GradientRenderer
{
	/// <summary>
	/// A dark grey to black gradient from top to bottom.
	/// </summary>
	public static void DrawDarkGradient(Graphics graphics, Rectangle rectangle)
	{
		if (rectangle.Width <= 0 || rectangle.Height <= 0)
		{
			return;
		}
		using (var brush = new LinearGradientBrush(rectangle, Color.FromArgb(80, 80, 80), Color.FromArgb(20, 20, 20), LinearGradientMode.Vertical))
		{
			graphics.FillRectangle(brush, rectangle);
		}
	}
}
