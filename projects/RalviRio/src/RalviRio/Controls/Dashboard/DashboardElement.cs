using System;
using System.Drawing;
using System.Windows.Forms;

namespace RalviRio.Controls.Dashboard
{
    /// <summary>
    /// The base of the dashboard's parts: a panel that knows its dashboard and lays itself out again when its content changes.
    /// </summary>
    internal class DashboardElement : Panel
    {
        internal DashboardElement(DashboardContext context)
        {
            Context = context;
        }

        public DashboardContext Context { get; private set; }

        /// <summary>
        /// The preferred size changed: lay out this element and the elements around it again.
        /// </summary>
        protected void InvalidateLayout()
        {
            for (Control control = this; control != null; control = control.Parent)
            {
                control.PerformLayout();
            }
        }

        /// <summary>
        /// Makes the control call onClick when clicked (with the hand cursor); linkStyle shows it as a link.
        /// </summary>
        protected static void ConfigureLinkHandler(Control control, EventHandler onClick, bool linkStyle)
        {
            if (onClick == null)
            {
                return;
            }
            control.Click += onClick;
            control.Cursor = Cursors.Hand;
            if (linkStyle)
            {
                control.ForeColor = SystemColors.HotTrack;
                control.Font = new Font(control.Font, control.Font.Style | FontStyle.Underline);
            }
        }
    }
}
