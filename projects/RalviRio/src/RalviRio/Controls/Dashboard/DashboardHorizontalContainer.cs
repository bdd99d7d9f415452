/*
 * Lines up controls in a row inside LayoutRectangle, each at its preferred size with an 8-unit gap
 * and centred vertically; the last one stretches over the remaining width. _controls pairs each
 * control with an optional delegate that gives its size. GetControlPreferredSize reads these pairs
 * for both the layout and GetPreferredSize.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace RalviRio.Controls.Dashboard
{
    /// <summary>
    /// Lays out its controls side by side in its layout rectangle, each in its preferred size; the last one takes the rest of the width.
    /// </summary>
    internal class DashboardHorizontalContainer : DashboardContainerElement
    {
        internal DashboardHorizontalContainer(DashboardContext context)
            : base(context)
        {
        }

        protected override void OnLayout(LayoutEventArgs e)
        {
            var clientRectangle = LayoutRectangle;
            int x = clientRectangle.Left;
            for (int i = 0; i < _controls.Count; i++)
            {
                var control = _controls[i].Key;
                Size size = GetControlPreferredSize(i);
                // With the rectangle running from 16 to 500 and widths 100 and 50, the first
                // control gets x = 16 and width 100. With an unscaled gap of 8, x becomes 124, and
                // the last control gets max(50, 376) = 376.
                int width = i == _controls.Count - 1 ? Math.Max(size.Width, clientRectangle.Right - x) : size.Width;
                // The width is cut to what remains of the rectangle, and to zero once x has passed
                // its right edge.
                control.Size = new Size(Math.Min(width, Math.Max(0, clientRectangle.Right - x)), size.Height);
                control.Location = new Point(x, clientRectangle.Top + (clientRectangle.Height - size.Height) / 2);
                x += width + DpiScaler.Apply(8);
            }
            base.OnLayout(e);
        }

        public override Size GetPreferredSize(Size proposedSize)
        {
            int width = LayoutRectangle.Left, height = 0;
            foreach (Control control in this.Controls)
            {
                // Any child Label, tracked or not, sets a minimum height.
                height = Math.Max(height, control is Label ? ((Label)control).PreferredHeight : 0);
            }
            for (int i = 0; i < _controls.Count; i++)
            {
                Size size = GetControlPreferredSize(i);
                width += size.Width + DpiScaler.Apply(8);
                height = Math.Max(height, size.Height);
            }
            // The total width counts from the rectangle's left edge, with a gap after every
            // control; 4 units are added to the height.
            return new Size(width, height + DpiScaler.Apply(4));
        }

        private Size GetControlPreferredSize(int index)
        {
            var control = _controls[index].Key;
            var preferredSizeDelegate = _controls[index].Value;
            // A control's delegate, when it has one, overrides the measuring below.
            if (preferredSizeDelegate != null)
            {
                return preferredSizeDelegate(control);
            }
            var label = control as Label;
            return label != null ? new Size(label.PreferredWidth, label.PreferredHeight) : control.PreferredSize;
        }
    }
}
