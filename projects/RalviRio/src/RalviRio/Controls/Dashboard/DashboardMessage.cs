/*
 * A message line of a dashboard group: an optional picture and a text label laid out by the
 * horizontal container, starting where column 0 begins. The label is added last, so it takes the
 * rest of the width and shows an ellipsis when the text does not fit.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace RalviRio.Controls.Dashboard
{
    /// <summary>
    /// A message line of a dashboard group: an optional image and the text, clickable when it has a handler.
    /// </summary>
    internal sealed class DashboardMessage : DashboardHorizontalContainer
    {
        public DashboardMessage(DashboardContext context, Image image, string text, EventHandler onClick)
            : base(context)
        {
            this.SuspendLayout();
            if (image != null)
            {
                var pictureBox = new PictureBox();
                pictureBox.Image = image;
                pictureBox.SizeMode = PictureBoxSizeMode.CenterImage;
                ConfigureLinkHandler(pictureBox, onClick, false);
                // The picture is measured by the image's own size; it gets the click handler but
                // no link styling.
                AddControl(pictureBox, (control) => { return image.Size; });
            }
            TextLabel = new Label();
            TextLabel.AutoEllipsis = true;
            TextLabel.Text = text;
            TextLabel.UseMnemonic = false;
            // The text is link-styled only when there is a handler.
            ConfigureLinkHandler(TextLabel, onClick, onClick != null);
            AddControl(TextLabel);
            this.ResumeLayout();
        }

        public Label TextLabel { get; private set; }

        protected override Rectangle LayoutRectangle
        {
            get
            {
                return new Rectangle(Context.GetColumnPadding(0), 0, Math.Max(0, this.Width - Context.GetColumnPadding(0)), this.Height);
            }
        }
    }
}
