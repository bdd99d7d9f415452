/*
 * Dashboard row showing a description, then an optional progress bar, then a text label. All three
 * can share one click handler.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using static RalviRio.Controls.Dashboard.DashboardContainerElement;

namespace RalviRio.Controls.Dashboard
{
    internal sealed class DashboardRow : DashboardLabeledControlList
    {
        private Label _textLabel;
        private MSProgressBar _progressBar;

        public DashboardRow(DashboardContext context, string description, string text, EventHandler onClick, int? progressPercentage, bool hot)
            : base(context, description, onClick)
        {
            this.SuspendLayout();
            _progressBar = null;
            // A null percentage means no bar is created. ProgressPercentage then reads -1 and
            // ignores writes.
            if (progressPercentage != null)
            {
                _progressBar = new MSProgressBar();
                _progressBar.Value = (int)progressPercentage;
                _progressBar.Hot = hot;
                if (onClick != null)
                {
                    _progressBar.Click += onClick;
                    _progressBar.Cursor = Cursors.Hand;
                }
                // The bar is added before the text label, so it sits to the label's left. Its size
                // callback reads _textLabel when layout calls it. That gives a bar
                // DpiScaler.Apply(100) wide and as tall as the text.
                AddControl(_progressBar, (control) => { return new Size(DpiScaler.Apply(100), _textLabel.PreferredHeight); });
            }

            _textLabel = new Label();
            _textLabel.AutoEllipsis = true;
            _textLabel.Text = text;
            _textLabel.UseMnemonic = false;
            ConfigureLinkHandler(_textLabel, onClick, false);
            AddControl(_textLabel);
            this.ResumeLayout();
        }

        /// <summary>
        /// Reads and writes the value label, not the description label.
        /// </summary>
        public string Text
        {
            get { return _textLabel.Text; }
            set { _textLabel.Text = value; }
        }

        public int ProgressPercentage
        {
            get { return _progressBar == null ? -1 : _progressBar.Value; }
            set { if (_progressBar != null) _progressBar.Value = value; }
        }
    }
}
