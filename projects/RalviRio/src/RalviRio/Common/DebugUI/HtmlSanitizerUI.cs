/*
 * Debug form that, on each click, runs the HTML typed into the left box through
 * HtmlSanitizer.Convert and shows the result, or the exception text, in the read-only right box.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace RalviRio.Common.DebugUI
{
    /// <summary>
    /// Debug window (cmd's xhtmlsanitizerui): HTML pasted on the left is run through the message viewer's HtmlSanitizer,
    /// the result shown on the right.
    /// </summary>
    internal sealed class HtmlSanitizerUI : Form
    {
        private readonly TextBox edtInput = new TextBox { Multiline = true, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill, WordWrap = false };
        private readonly TextBox edtOutput = new TextBox { Multiline = true, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill, WordWrap = false, ReadOnly = true };

        public HtmlSanitizerUI()
        {
            Text = "HTML Sanitizer";
            Size = new Size(900, 600);
            var split = new SplitContainer { Dock = DockStyle.Fill, SplitterDistance = 440 };
            split.Panel1.Controls.Add(edtInput);
            split.Panel2.Controls.Add(edtOutput);
            var btnConvert = new Button { Text = "Sanitize", Dock = DockStyle.Bottom };
            btnConvert.Click += BtnConvert_Click;
            // The button is added after the split container, so WinForms docks it first at the
            // bottom and the Fill-docked split takes the remaining space. If the two Add calls
            // were swapped, the split would cover the button.
            Controls.Add(split);
            Controls.Add(btnConvert);
        }

        private void BtnConvert_Click(object sender, EventArgs e)
        {
            try
            {
                edtOutput.Text = new HtmlSanitizer().Convert(edtInput.Text);
            }
            catch (Exception ex)
            {
                // Any exception from Convert is shown in the output box instead of leaving the
                // click handler.
                edtOutput.Text = ex.ToString();
            }
        }
    }
}
