using System.Drawing;

namespace RalviRio.Resources
{
	/// <summary>
	/// The status report's header image. The image files are missing (Images.Designer.cs, beside this file, names a
	/// resource file that is not there): a blank placeholder.
	/// </summary>
	internal static class Images
	{
		public static Bitmap RalviRioHeaderSmall => new Bitmap(200, 40);
	}
}
