using System.Drawing;
using System.Resources;

namespace RalviRio.Resources {

	/// <summary>
	/// The client's larger images.
	/// Blank placeholders: the repository holds no image files.
	/// </summary>
	internal static class Images {

		private static readonly ResourceManager resourceManager = new BlankImageResourceManager(32, 32);

		/// <summary>
		/// Gives the images by name (GetObject).
		/// </summary>
		internal static ResourceManager ResourceManager {
			get { return resourceManager; }
		}

		internal static Bitmap LoginDialogHeader {
			get { return new Bitmap(32, 32); }
		}

		internal static Bitmap LogoGray {
			get { return new Bitmap(32, 32); }
		}

		internal static Bitmap Minus {
			get { return new Bitmap(32, 32); }
		}

		internal static Bitmap OverlayAttachment {
			get { return new Bitmap(32, 32); }
		}

		internal static Bitmap OverlayMail {
			get { return new Bitmap(32, 32); }
		}

		internal static Bitmap OverlayMailSent {
			get { return new Bitmap(32, 32); }
		}

		internal static Bitmap Plus {
			get { return new Bitmap(32, 32); }
		}

		// an animated GIF: a blank animated GIF, so that its time frames can be counted
		internal static Bitmap ProgressIndicator {
			get { return (Bitmap)BlankImageResourceManager.BlankAnimatedGif(32, 32); }
		}

		internal static Bitmap StartPageProductLogoHome {
			get { return new Bitmap(32, 32); }
		}

		internal static Bitmap StartPageProductLogoHomePortable {
			get { return new Bitmap(32, 32); }
		}

		internal static Bitmap StartPageProductLogoServer {
			get { return new Bitmap(32, 32); }
		}

		internal static Bitmap StartPageRight {
			get { return new Bitmap(32, 32); }
		}
	}
}
