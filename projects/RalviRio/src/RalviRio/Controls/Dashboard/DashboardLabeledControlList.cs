/*
 * Horizontal dashboard row with a description label in the first column. Subclasses add their own
 * controls, which the horizontal base lays out in the area to the right, starting at the second
 * column's padding. Column widths and paddings come from the shared DashboardContext, so
 * description labels in different rows line up.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace RalviRio.Controls.Dashboard
{
    internal class DashboardLabeledControlList : DashboardHorizontalContainer
    {
        private Label _descriptionLabel;

        /// <summary>
        /// The parameterless form uses a context with no owner and a placeholder description.
        /// </summary>
        internal DashboardLabeledControlList()
            : this(new DashboardContext(null), "Some Description", null)
        {
        }

        internal DashboardLabeledControlList(DashboardContext context, string description, EventHandler onClick)
            : base(context)
        {
            this.SuspendLayout();
            _descriptionLabel = new Label();
            _descriptionLabel.AutoEllipsis = true;
            _descriptionLabel.Text = description;
            _descriptionLabel.UseMnemonic = false;
            ConfigureLinkHandler(_descriptionLabel, onClick, false);
            // The label is added straight to Controls rather than through AddControl. It stays out
            // of the base layout list and is placed only by OnLayout below.
            this.Controls.Add(_descriptionLabel);
            this.ResumeLayout();
        }

        public string Description
        {
            get { return _descriptionLabel.Text; }
            set { _descriptionLabel.Text = value; }
        }

        protected override void OnLayout(LayoutEventArgs e)
        {
            int preferredHeight = _descriptionLabel.PreferredHeight;
            _descriptionLabel.Size = new Size(Context.GetColumnWidth(0), preferredHeight);
            // The label is centred vertically. For example, a row 30 high and a label 16 high give
            // y = 7.
            _descriptionLabel.Location = new Point(Context.GetColumnPadding(0), (this.Height - _descriptionLabel.Height) / 2);
            base.OnLayout(e);
        }

        protected override Rectangle LayoutRectangle
        {
            get
            {
                return new Rectangle(Context.GetColumnPadding(1), 0, this.Width - Context.GetColumnPadding(1), this.Height);
            }
        }
    }
}
