/*
 * Builds a dashboard row holding a single clickable banner image, capped at 468 by 90 pixels.
 * Clicking it opens the given link in the web browser, and hovering shows the link description as
 * a tooltip.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace RalviRio.Controls.Dashboard
{
    internal sealed class DashboardAdBannerRow : DashboardHorizontalContainer
    {
        private static readonly Size MaximumBannerSize = new Size(468, 90);

        public DashboardAdBannerRow(IContainer container, DashboardContext context, Image image, string linkDescription, string linkUrl)
            : base(context)
        {
            // This check comes first because the tooltip is registered with this container, which
            // then disposes it along with its other components.
            if (container == null) { throw new ArgumentNullException("container"); }

            // Layout is suspended while the banner is added, so the row lays out once at
            // ResumeLayout.
            this.SuspendLayout();
            var banner = new MSPictureBox();
            banner.MaximumSize = MaximumBannerSize;
            banner.Image = image;
            banner.Cursor = Cursors.Hand;
            banner.Click +=
                (sender, e) =>
                {
                    BrowserLauncher.OpenInWebBrowser(linkUrl, false);
                };
            this.AddControl(banner);

            var tooltip = new ToolTip(container);
            tooltip.SetToolTip(banner, linkDescription);
            this.ResumeLayout();
        }
    }
}
