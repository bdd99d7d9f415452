/*
 * Stacks its children top to bottom, each at its preferred height and the container's full width.
 * A gap of DpiScaler.Apply(8) separates neighbours. OnLayout and GetPreferredSize share one loop,
 * so the size reported to the parent matches the positions actually applied.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using static RalviRio.Controls.Dashboard.DashboardContainerElement;

namespace RalviRio.Controls.Dashboard
{
    internal class DashboardVerticalContainer : DashboardContainerElement
    {
        internal DashboardVerticalContainer(DashboardContext context)
            : base(context)
        {
        }

        protected override void OnLayout(LayoutEventArgs e)
        {
            LayoutLoop(this.Size, (control, y, size) =>
            {
                control.Size = new Size(this.Width, size.Height);
                control.Location = new Point(0, y);
            });
            base.OnLayout(e);
        }

        public override Size GetPreferredSize(Size proposedSize)
        {
            // Width is that of the widest child, and height is the bottom edge of the last child.
            // Example: heights 20 and 30, a gap of 8 and a top of 0 give positions 0 and 28 and a
            // height of 58. No children gives 0 by 0.
            int width = 0, height = 0;

            LayoutLoop(proposedSize, (control, y, size) =>
            {
                width = Math.Max(width, size.Width);
                height = Math.Max(height, y + size.Height);
            });

            return new Size(width, height);
        }

        private void LayoutLoop(Size proposedSize, ControlLayoutDelegate layout)
        {
            var clientRectangle = LayoutRectangle;
            // Only the top of the layout area is used here; children are always placed at x = 0.
            int y = clientRectangle.Top;
            for (int i = 0; i < _controls.Count; i++)
            {
                var control = _controls[i].Key;
                var controlPreferredSizeProvider = _controls[i].Key;
                var preferredSizeDelegate = _controls[i].Value;
                // The registered callback, if any, takes the place of the control's own
                // PreferredSize.
                Size controlPreferredSize = preferredSizeDelegate != null ? preferredSizeDelegate(controlPreferredSizeProvider) : controlPreferredSizeProvider.PreferredSize;
                layout(control, y, controlPreferredSize);
                y += controlPreferredSize.Height;
                // There is no gap after the last child, so the preferred height ends at its bottom
                // edge.
                if (i < _controls.Count - 1)
                {
                    y += DpiScaler.Apply(8);
                }
            }
        }

        private delegate void ControlLayoutDelegate(Control control, int y, Size size);

    }
}
