/*
 * Panel that hosts the whole dashboard. It creates the shared DashboardContext and one vertical
 * container, and every group is appended to that container. On each layout the container is
 * resized to its preferred height and to at least the panel's width.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Rebex.Net;
using System;

namespace RalviRio.Controls.Dashboard
{
    internal sealed class DashboardControl : Panel
    {
        private DashboardVerticalContainer _container;

        public DashboardContext Context { get; private set; }

        public DashboardControl()
        {
            Context = new DashboardContext(this);
            _container = new DashboardVerticalContainer(Context);
            _container.Size = this.Size;
            _container.Location = new Point(0, 0);
            this.Controls.Add(_container);

            // Sample groups are added only when DesignMode reports true.
            if (this.DesignMode)
            {
                var group1 = AddGroup("Group 1");
                group1.AddRow("Description 1", "Text 1");
                group1.AddRow("Description 2", "Text 2");
                group1.AddRow("Description 3", "67 of 100", null, 67, false);

                var group2 = AddGroup("Group 2");
                group2.AddRow("Description 1", "Text 1");
            }
        }

        protected override void OnLayout(LayoutEventArgs e)
        {
            _container.Size = GetContainerSize();
            base.OnLayout(e);
        }

        /// <summary>
        /// When the content is taller than the panel, the width of a vertical scroll bar is
        /// reserved. Example: a panel 400 wide and 300 high, content 600 high and a 17-wide scroll
        /// bar give width 383. A preferred width of 350 is then raised to 383, while 500 stays 500.
        /// </summary>
        private Size GetContainerSize()
        {
            int width = this.Width;
            if (_container.PreferredSize.Height > this.Height)
            {
                width -= SystemInformation.VerticalScrollBarWidth;
            }

            var size = _container.PreferredSize;
            return new Size(Math.Max(size.Width, width), size.Height);
        }

        /// <summary>
        /// Removes and disposes every group; the context is kept.
        /// </summary>
        public void Reset()
        {
            _container.Clear();
        }

        public DashboardGroup AddGroup(string description)
        {
            var group = new DashboardGroup(Context, description);
            _container.AddControl(group);
            return group;
        }
    }
}
