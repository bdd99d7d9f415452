using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// The small (16 pixel) bitmap of a message box icon, for image lists.
/// </summary>
internal static class IconHelper
{
	public static Bitmap GetSmallBitmap(this MessageBoxIcon icon)
	{
		Icon systemIcon;
		switch (icon)
		{
			case MessageBoxIcon.Error: // = Hand, Stop
				systemIcon = SystemIcons.Error;
				break;
			case MessageBoxIcon.Warning: // = Exclamation
				systemIcon = SystemIcons.Warning;
				break;
			case MessageBoxIcon.Question:
				systemIcon = SystemIcons.Question;
				break;
			default: // Information = Asterisk
				systemIcon = SystemIcons.Information;
				break;
		}
		var bitmap = new Bitmap(16, 16);
		using (var graphics = Graphics.FromImage(bitmap))
		{
			graphics.DrawIcon(systemIcon, new Rectangle(0, 0, 16, 16));
		}
		return bitmap;
	}
}
