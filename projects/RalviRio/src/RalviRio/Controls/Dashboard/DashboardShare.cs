/*
 * Dashboard row with a description followed by share buttons, here a single picture box that opens
 * a share page built by HomePageLinkBuilder. The icon is rasterized from an embedded EMF metafile
 * the first time any instance needs it. It is then kept in a static field and shared by all
 * instances.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using static RalviRio.Controls.Dashboard.DashboardContainerElement;

namespace RalviRio.Controls.Dashboard
{
    internal sealed class DashboardShare : DashboardLabeledControlList
    {
        /// <summary>
        /// This size is an instance field but the icon cache is static. The cached bitmap therefore
        /// keeps the size computed when it was first loaded.
        /// </summary>
        private readonly Size IconSize = new Size(DpiScaler.Apply(22), DpiScaler.Apply(22));
        private static Image __facebookIcon;

        public DashboardShare(DashboardContext context, string description)
            : base(context, description, null)
        {
            this.SuspendLayout();
            __facebookIcon = __facebookIcon ?? LoadIcon("facebook-icon.emf");
            AddShareButton(__facebookIcon, "facebook");
            this.ResumeLayout();
        }

        private Image LoadIcon(string resourceName)
        {
            using (Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream(
                "RalviRio.Controls.Resources." + resourceName))
            using (Metafile mf = new Metafile(s))
            using (Bitmap bitmap = new Bitmap(mf, IconSize.Width * 32, IconSize.Height * 32))
            {
                // Only this bitmap outlives the using blocks; it is returned to the caller, which
                // keeps it.
                var smallBitmap = new Bitmap(IconSize.Width, IconSize.Height);
                using (Graphics graphics = Graphics.FromImage(smallBitmap))
                {
                    graphics.InterpolationMode = InterpolationMode.Bilinear;
                    graphics.CompositingQuality = CompositingQuality.HighQuality;
                    graphics.SmoothingMode = SmoothingMode.AntiAlias;
                    graphics.DrawImage(bitmap, new Rectangle(0, 0, IconSize.Width, IconSize.Height));
                }
                return smallBitmap;
            }
        }

        private PictureBox AddShareButton(Image icon, string shareContext)
        {
            var pictureBox = new PictureBox();
            pictureBox.Image = icon;
            pictureBox.Click += (sender, e) => { BrowserLauncher.OpenInWebBrowser(GetShareURL(shareContext), false); };
            pictureBox.Cursor = Cursors.Hand;
            pictureBox.SizeMode = PictureBoxSizeMode.StretchImage;
            // The size callback always returns the fixed icon size, and the image is stretched to
            // fill it.
            AddControl(pictureBox, (control) => { return IconSize; });
            return pictureBox;
        }

        /// <summary>
        /// The URL is built at click time from the share action, the context string and the product
        /// name.
        /// </summary>
        private string GetShareURL(string context)
        {
            return HomePageLinkBuilder.CreateHomePageGo("share", context)
                .Product("RalviRio Home")
                .ToUrlString();
        }
    }
}
