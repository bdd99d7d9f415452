using System.Drawing;
using System.Globalization;
using System.Resources;
using System.Text.RegularExpressions;

namespace RalviRio.Resources {

	/// <summary>
	/// The resources of Icons and Images: a blank image for every name, as large as the name says
	/// (Copy16: 16 x 16, ArrowDown11x4: 11 x 4), otherwise of the default size.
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
				int size = int.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
				return new Bitmap(size, size);
			}
			return new Bitmap(defaultWidth, defaultHeight);
		}
	}
}
