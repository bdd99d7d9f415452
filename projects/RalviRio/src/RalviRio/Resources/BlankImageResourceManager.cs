using System.Drawing;
using System.Globalization;
using System.Resources;
using System.Text.RegularExpressions;

namespace RalviRio.Resources {

	/// <summary>
	/// The resources of Icons and Images: a blank image for every name, as large as the name says
	/// (Copy16: 16 x 16, ArrowDown11x4: 11 x 4; Office36516: a provider's name ending in digits followed by the icon
	/// size, 16), otherwise of the default size. The progress indicators are animated GIFs: their blanks are blank
	/// animated GIFs, so that their time frames can be counted.
	/// </summary>
	internal sealed class BlankImageResourceManager : ResourceManager {

		private readonly int defaultWidth;
		private readonly int defaultHeight;

		public BlankImageResourceManager(int defaultWidth, int defaultHeight) {
			this.defaultWidth = defaultWidth;
			this.defaultHeight = defaultHeight;
		}

		public override object GetObject(string name) {
			return GetObject(name, null);
		}

		public override object GetObject(string name, CultureInfo culture) {
			var match = Regex.Match(name ?? string.Empty, @"(\d+)x(\d+)$");
			if (match.Success) {
				return new Bitmap(int.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture), int.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture));
			}
			match = Regex.Match(name ?? string.Empty, @"(\d+)(Shape)?$");
			if (match.Success) {
				string digits = match.Groups[1].Value;
				int size = int.Parse(digits.Length > 3 ? digits.Substring(digits.Length - 2) : digits, CultureInfo.InvariantCulture);
				return new Bitmap(size, size);
			}
			if ((name ?? string.Empty).Contains("Indicator")) {
				return BlankAnimatedGif(defaultWidth, defaultHeight);
			}
			return new Bitmap(defaultWidth, defaultHeight);
		}

		/// <summary>
		/// A blank animated GIF (two transparent frames): the graphics library counts time frames only of animations.
		/// </summary>
		internal static Image BlankAnimatedGif(int width, int height) {
			var gif = new System.Collections.Generic.List<byte>();
			gif.AddRange(System.Text.Encoding.ASCII.GetBytes("GIF89a"));
			gif.AddRange(new[] { (byte)width, (byte)(width >> 8), (byte)height, (byte)(height >> 8), (byte)0x80, (byte)0, (byte)0 });
			gif.AddRange(new byte[] { 0xFF, 0xFF, 0xFF, 0x00, 0x00, 0x00 }); // two colours
			gif.AddRange(new byte[] { 0x21, 0xFF, 0x0B }); // loop forever
			gif.AddRange(System.Text.Encoding.ASCII.GetBytes("NETSCAPE2.0"));
			gif.AddRange(new byte[] { 0x03, 0x01, 0x00, 0x00, 0x00 });
			for (int frame = 0; frame < 2; frame++) {
				gif.AddRange(new byte[] { 0x21, 0xF9, 0x04, 0x05, 0x0A, 0x00, 0x00, 0x00 }); // 1/10 s, colour 0 transparent
				gif.AddRange(new byte[] { 0x2C, 0x00, 0x00, 0x00, 0x00, 0x01, 0x00, 0x01, 0x00, 0x00 }); // one pixel at 0,0
				gif.AddRange(new byte[] { 0x02, 0x02, 0x44, 0x01, 0x00 }); // LZW: clear, 0, end
			}
			gif.Add(0x3B);
			return Image.FromStream(new System.IO.MemoryStream(gif.ToArray()));
		}
	}
}
