/*
 * Builds a read-only text view of a worker report and shows it modally. The constructor lays out a
 * text box that fills the form and a strip of buttons along the bottom. Format turns the report
 * into plain text once, at construction, so the shown text does not follow later changes to the
 * report. Both public ShowDialog overloads end in the same dialog, which is disposed when it
 * closes. A null report returns at once and shows nothing, and the IWorkerReport overload wraps
 * its argument in a WorkerReport first.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using RalviRio.Client;

namespace RalviRio.Common.WorkerFramework
{
    /// <summary>
    /// Shows a worker's report: its profile, its result and its messages; the text can be copied, and the worker's debug
    /// log (when it has one) opened.
    /// </summary>
    internal sealed class WorkerReportDialog : Form
    {
        private readonly TextBox edtReport;

        private WorkerReportDialog(WorkerReport report, IDebugLogProvider debugLog)
        {
            Text = report.ProfileName ?? string.Empty;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            ShowInTaskbar = false;
            Size = new Size(640, 440);

            // WordWrap off with both scroll bars keeps each message on one line, so long lines
            // scroll sideways instead of wrapping.
            edtReport = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false, Text = Format(report) };
            // With RightToLeft flow the first button added sits at the right edge: Close, then
            // Copy to its left, then the debug log button further left when there is one.
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
            var btnClose = new Button { Text = UI.WorkerReportDialog_Close, DialogResult = DialogResult.OK, AutoSize = true };
            var btnCopy = new Button { Text = UI.WorkerReportDialog_Copy, AutoSize = true };
            // Copies the box's whole text, which is the Format output because the box is
            // read-only.
            btnCopy.Click += delegate { Clipboard.SetText(edtReport.Text); };
            buttons.Controls.Add(btnClose);
            buttons.Controls.Add(btnCopy);
            // The debug log button is added only when a provider is given and it reports a log;
            // otherwise the strip holds just Close and Copy.
            if (debugLog != null && debugLog.DebugLogAvailable)
            {
                var btnDebugLog = new Button { Text = UI.WorkerReportDialog_DebugLogNotepad, AutoSize = true };
                btnDebugLog.Click += delegate { BrowserLauncher.OpenInNotepad(debugLog.GetDebugLogPath()); };
                buttons.Controls.Add(btnDebugLog);
            }
            Controls.Add(edtReport);
            Controls.Add(buttons);
            // Close answers both Enter and Escape, and its DialogResult.OK ends the modal loop.
            AcceptButton = btnClose;
            CancelButton = btnClose;
        }

        private static string Format(WorkerReport report)
        {
            var sb = new StringBuilder();
            sb.AppendLine(report.ProfileName);
            sb.AppendLine(report.ResultType.FormatShort());
            // An empty or null ResultMessage adds no line; the blank line after it always
            // separates the header from the messages.
            if (!string.IsNullOrEmpty(report.ResultMessage))
                sb.AppendLine(report.ResultMessage);
            sb.AppendLine();
            if (report.Messages != null)
            {
                foreach (string message in report.Messages)
                    sb.AppendLine(message);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Shows a report the server keeps (nothing when there is none).
        /// </summary>
        public static void ShowDialog(IWin32Window owner, WorkerReport report, IDebugLogProvider debugLog)
        {
            if (report == null)
                return;
            using (var dialog = new WorkerReportDialog(report, debugLog))
                dialog.ShowDialog(owner);
        }

        /// <summary>
        /// Shows the report of a worker that ran in this program.
        /// </summary>
        public static void ShowDialog(IWin32Window owner, IWorkerReport report, IDebugLogProvider debugLog)
        {
            ShowDialog(owner, report == null ? null : new WorkerReport(report), debugLog);
        }
    }
}
