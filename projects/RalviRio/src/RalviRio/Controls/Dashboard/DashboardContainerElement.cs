/*
 * Base for dashboard containers. It records child controls in insertion order, each with an
 * optional size callback. Subclasses lay children out from that list rather than from the raw
 * Controls collection.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace RalviRio.Controls.Dashboard
{
    internal class DashboardContainerElement : DashboardElement
    {
        /// <summary>
        /// Each entry pairs a child with an optional preferred-size callback. A null callback means
        /// the layout code uses the control's own PreferredSize.
        /// </summary>
        protected List<KeyValuePair<Control, ControlPreferredSizeDelegate>> _controls;

        internal DashboardContainerElement(DashboardContext context)
            : base(context)
        {
            _controls = new List<KeyValuePair<Control, ControlPreferredSizeDelegate>>();
        }

        public void AddControl(Control control)
        {
            AddControl(control, null);
        }

        public void AddControl(Control control, ControlPreferredSizeDelegate preferredSize)
        {
            _controls.Add(new KeyValuePair<Control, ControlPreferredSizeDelegate>(control, preferredSize));
            this.Controls.Add(control);
            InvalidateLayout();
        }

        /// <summary>
        /// Children are removed and disposed, so none of them can be reused after Clear.
        /// </summary>
        internal void Clear()
        {
            foreach (KeyValuePair<Control, ControlPreferredSizeDelegate> kvp in _controls)
            {
                this.Controls.Remove(kvp.Key);
                kvp.Key.Dispose();
            }
            _controls.Clear();
            InvalidateLayout();
        }

        public delegate Size ControlPreferredSizeDelegate(Control control);

        /// <summary>
        /// The area subclasses place children in. It defaults to the whole client area, and
        /// subclasses can narrow it to reserve space.
        /// </summary>
        protected virtual Rectangle LayoutRectangle
        {
            get
            {
                return this.ClientRectangle;
            }
        }
    }
}
