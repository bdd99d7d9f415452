/*
 * Dashboard row with a description followed by one label per text element. Each label can be
 * clickable and drawn in link style.
 */
using System;
using System.Collections.Generic;

namespace RalviRio.Controls.Dashboard
{
    internal sealed class DashboardTextRow : DashboardLabeledControlList
    {
        public DashboardTextRow(DashboardContext context, string description, EventHandler onDescriptionClick, IEnumerable<TextElement> textElements)
            : base(context, description, onDescriptionClick)
        {
            this.SuspendLayout();
            // Labels are added in enumeration order. A null sequence throws here.
            foreach (var textElement in textElements)
            {
                var label = new MSLabel();
                label.AutoEllipsis = true;
                label.Text = textElement.Text;
                label.UseMnemonic = false;
                ConfigureLinkHandler(label, textElement.OnClick, textElement.LinkStyle);
                AddControl(label);
            }
            this.ResumeLayout();
        }

        /// <summary>
        /// Immutable settings for one label: its text, an optional click handler, and whether link
        /// styling applies. The defaults give plain, non-clickable text.
        /// </summary>
        public class TextElement
        {
            public string Text { get; private set; }

            public EventHandler OnClick { get; private set; }

            public bool LinkStyle { get; private set; }

            public TextElement(string text, EventHandler onClick = null, bool linkStyle = false)
            {
                this.Text = text;
                this.OnClick = onClick;
                this.LinkStyle = linkStyle;
            }
        }
    }
}
