/*
 * A titled group of the dashboard: a bold heading label across the top, with rows and messages
 * added below it through the container base. The AddRow and AddMessage overloads build each
 * element with the group's shared context and pass it to AddControl. OnLayout places the heading,
 * and LayoutRectangle reserves its height for it. An advertisement banner can tie its image's
 * lifetime to a component container through the private ImageHolder.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace RalviRio.Controls.Dashboard
{
    /// <summary>
    /// A titled group of the dashboard: its heading, then its rows and messages one below the other.
    /// </summary>
    internal sealed class DashboardGroup : DashboardVerticalContainer
    {
        private Label _headingLabel;

        internal DashboardGroup(DashboardContext context, string description)
            : base(context)
        {
            this.SuspendLayout();
            _headingLabel = new Label();
            _headingLabel.AutoEllipsis = true;
            _headingLabel.Text = description;
            _headingLabel.UseMnemonic = false;
            // The heading is a quarter larger than the group's font and bold; e.g. 8 pt becomes 10
            // pt.
            _headingLabel.Font = new Font(this.Font.FontFamily, this.Font.Size * 1.25f, FontStyle.Bold);
            this.Controls.Add(_headingLabel);
            this.ResumeLayout();
        }

        public string Description
        {
            get { return _headingLabel.Text; }
            set { _headingLabel.Text = value; }
        }

        public DashboardRow AddRow(string description, string text)
        {
            return AddRow(description, text, null);
        }

        public DashboardRow AddRow(string description, string text, EventHandler onClick)
        {
            return AddRow(description, text, onClick, null, false);
        }

        /// <summary>
        /// Every AddRow overload ends here; the shorter ones pass no click handler, no progress and
        /// hot = false.
        /// </summary>
        public DashboardRow AddRow(string description, string text, EventHandler onClick, int? progressPercentage, bool hot)
        {
            var row = new DashboardRow(Context, description, text, onClick, progressPercentage, hot);
            AddControl(row);
            return row;
        }

        public DashboardMessage AddMessage(Image image, string text, EventHandler onClick)
        {
            var message = new DashboardMessage(Context, image, text, onClick);
            AddControl(message);
            return message;
        }

        public DashboardMessage AddMessage(DashboardMessage2 message, EventHandler onClick)
        {
            // Only the message's Text is used, and the line gets no image.
            return AddMessage((Image)null, message.Text, onClick);
        }

        /// <summary>
        /// The advertisement banner of the start page: the image with the link's description; a click opens the link in the
        /// web browser. The image is added to components so that it is disposed with the page.
        /// </summary>
        public DashboardMessage AddAdBannerRow(System.ComponentModel.IContainer components, Image image, string linkDescription, string linkUrl)
        {
            EventHandler onClick = null;
            // Without a URL there is no handler, so the text is neither clickable nor link-styled.
            if (!string.IsNullOrEmpty(linkUrl))
                onClick = delegate { BrowserLauncher.OpenInWebBrowser(linkUrl, false); };
            var message = AddMessage(image, linkDescription, onClick);
            if (components != null && image != null)
                components.Add(new ImageHolder(image));
            return message;
        }

        /// <summary>
        /// A component whose disposal disposes the wrapped image, letting a container own an image.
        /// </summary>
        private sealed class ImageHolder : System.ComponentModel.Component
        {
            private readonly Image _image;

            public ImageHolder(Image image)
            {
                _image = image;
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                    _image.Dispose();
                base.Dispose(disposing);
            }
        }

        protected override void OnLayout(LayoutEventArgs e)
        {
            // The heading sits at half the column-0 padding; when DpiScaler.Apply returns its
            // argument, that is 16 / 2 = 8 pixels. Its width is the rest of the group, kept at
            // zero or more when the group is narrower than that indent.
            _headingLabel.Location = new Point(Context.GetColumnPadding(0) / 2, 0);
            _headingLabel.Size = new Size(Math.Max(0, this.Width - _headingLabel.Left), _headingLabel.PreferredHeight);
            base.OnLayout(e);
        }

        public override Size GetPreferredSize(Size proposedSize)
        {
            var size = base.GetPreferredSize(proposedSize);
            // Adds 8 scaled units of space below the group.
            return new Size(size.Width, size.Height + DpiScaler.Apply(8));
        }

        protected override Rectangle LayoutRectangle
        {
            get
            {
                // The area left for the children starts at the heading's height plus a 4-unit gap.
                // Its height is clamped so that a short group yields zero rather than a negative
                // size.
                int top = _headingLabel.PreferredHeight + DpiScaler.Apply(4);
                return new Rectangle(0, top, this.Width, Math.Max(0, this.Height - top));
            }
        }
    }
}
