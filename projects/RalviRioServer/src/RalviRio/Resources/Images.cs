using System.Drawing;

namespace RalviRio.Resources
{
	/// <summary>
	/// The status report's header image. The image files are missing (001's Images.Designer.cs names a resource
	/// file that is not there): a blank placeholder.
	/// </summary>
	internal static class Images
	{
		public static Bitmap RalviRioHeaderSmall => new Bitmap(200, 40);
	}
}
