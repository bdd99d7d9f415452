using System.Drawing;

namespace RalviRio.Resources
{
	/// <summary>
	/// The status report's message icons (16×16). The icon images are missing: blank placeholders.
	/// </summary>
	internal static class Icons
	{
		public static Bitmap Warning16 => new Bitmap(16, 16);

		public static Bitmap Info16 => new Bitmap(16, 16);

		public static Bitmap Error16 => new Bitmap(16, 16);
	}
}
