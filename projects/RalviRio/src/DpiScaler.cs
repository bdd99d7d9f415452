using System.Drawing;

/// <summary>
/// Scales a length in pixels laid out for 96 DPI to the screen's DPI.
/// </summary>
internal static class DpiScaler
{
	private static float? _factor;

	public static int Apply(int pixels)
	{
		if (_factor == null)
		{
			using (var graphics = Graphics.FromHwnd(System.IntPtr.Zero))
			{
				_factor = graphics.DpiX / 96f;
			}
		}
		return (int)System.Math.Round(pixels * (float)_factor);
	}
}
