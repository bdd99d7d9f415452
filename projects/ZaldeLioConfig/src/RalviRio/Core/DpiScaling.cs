using System.Drawing;

namespace RalviRio.Core
{
	/// <summary>
	/// Scales pixel sizes laid out for 96 dpi to the screen's resolution.
	/// </summary>
	public static class DpiScaling
	{
		private static float? factor;

		public static int Apply( int pixels )
		{
			if ( factor == null )
			{
				using ( var graphics = Graphics.FromHwnd( System.IntPtr.Zero ) )
				{
					factor = graphics.DpiX / 96f;
				}
			}
			return (int)System.Math.Round( pixels * factor.Value );
		}
	}
}
