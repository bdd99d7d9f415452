using System.Drawing;
using System.Windows.Forms;
using RalviRio.Common.Search;

namespace RalviRio.Common.Modules
{
	/// <summary>
	/// Draws a line of text in which SearchHighlighter.HighspeedSimpleHighlight marked the found words: the marked parts in
	/// the highlight colors, the rest in the normal ones, left to right within the bounds (the part that does not fit ends
	/// in an ellipsis).
	/// </summary>
	internal static class HighlightTextRenderer
	{
		private const TextFormatFlags Flags = TextFormatFlags.NoPrefix | TextFormatFlags.NoPadding | TextFormatFlags.SingleLine;

		public static void DrawText(Graphics g, string text, Font font, Rectangle bounds, Color foreColor, Color foreColorHighlighted, Color backColor, Color backColorHighlighted)
		{
			int x = bounds.Left;
			bool highlighted = false;
			int start = 0;
			text = text ?? string.Empty;
			for (int i = 0; i <= text.Length && x < bounds.Right; i++)
			{
				if (i < text.Length && text[i] != SearchHighlighter.HighlightStart && text[i] != SearchHighlighter.HighlightEnd)
				{
					continue;
				}
				if (i > start)
				{
					string part = text.Substring(start, i - start);
					int width = TextRenderer.MeasureText(g, part, font, new Size(int.MaxValue, bounds.Height), Flags).Width;
					var partBounds = new Rectangle(x, bounds.Top, System.Math.Min(width, bounds.Right - x), bounds.Height);
					TextRenderer.DrawText(g, part, font, partBounds,
						highlighted ? foreColorHighlighted : foreColor,
						highlighted ? backColorHighlighted : backColor,
						Flags | TextFormatFlags.EndEllipsis);
					x += width;
				}
				if (i < text.Length)
				{
					highlighted = text[i] == SearchHighlighter.HighlightStart;
				}
				start = i + 1;
			}
		}
	}
}
