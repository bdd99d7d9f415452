/*
 * The constructor lays out the form and sets both dates to today. OnLoad then asks the server for
 * the oldest log file date and moves the From date back to it. OK checks the input, passes an
 * end-exclusive day range to AuditLogExportLogic.Run and closes the dialog. Cancel closes it
 * without exporting.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace RalviRio.Client.AdminTools
{
    /// <summary>
    /// Asks for the days of the audit log to export (from the oldest log file to today), the local directory the CSV files
    /// go to, and whether the exported days are then deleted at the server (with the reason the audit log keeps), and
    /// runs the export (AuditLogExportLogic).
    /// </summary>
    internal sealed class AuditLogExportDialog : Form
    {
        private readonly DateTimePicker dtpFrom = new DateTimePicker { Format = DateTimePickerFormat.Short };
        private readonly DateTimePicker dtpTo = new DateTimePicker { Format = DateTimePickerFormat.Short };
        private readonly TextBox edtDirectory = new TextBox { Width = 260 };
        private readonly CheckBox chkDelete = new CheckBox { Text = "Delete the exported days at the server", AutoSize = true };
        private readonly TextBox edtReason = new TextBox { Width = 260, Enabled = false };

        public AuditLogExportDialog()
        {
            Text = "Export Audit Log";
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;

            var table = new TableLayoutPanel { ColumnCount = 3, AutoSize = true, Padding = new Padding(8), Dock = DockStyle.Fill };
            var btnBrowse = new Button { Text = "...", Width = 30 };
            btnBrowse.Click += BtnBrowse_Click;
            table.Controls.Add(new Label { Text = "From:", AutoSize = true }, 0, 0);
            table.Controls.Add(dtpFrom, 1, 0);
            table.Controls.Add(new Label { Text = "To:", AutoSize = true }, 0, 1);
            table.Controls.Add(dtpTo, 1, 1);
            table.Controls.Add(new Label { Text = "Directory:", AutoSize = true }, 0, 2);
            table.Controls.Add(edtDirectory, 1, 2);
            table.Controls.Add(btnBrowse, 2, 2);
            table.Controls.Add(chkDelete, 1, 3);
            table.Controls.Add(new Label { Text = "Reason:", AutoSize = true }, 0, 4);
            table.Controls.Add(edtReason, 1, 4);
            var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Dock = DockStyle.Bottom };
            var btnCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            // OK has no DialogResult of its own, so a click that fails the checks in BtnOK_Click
            // leaves the dialog open; Cancel closes it through its DialogResult.
            var btnOK = new Button { Text = "OK" };
            btnOK.Click += BtnOK_Click;
            buttons.Controls.Add(btnCancel);
            buttons.Controls.Add(btnOK);
            table.Controls.Add(buttons, 1, 5);
            Controls.Add(table);
            // Enter runs BtnOK_Click with the same checks; Escape acts as Cancel.
            AcceptButton = btnOK;
            CancelButton = btnCancel;

            // The reason box is editable only while deletion is chosen, and only then does
            // BtnOK_Click require text in it.
            chkDelete.CheckedChanged += delegate { edtReason.Enabled = chkDelete.Checked; };
            // Both dates start at today, a one-day range, until OnLoad finds an older log file.
            dtpTo.Value = DateTime.Today;
            dtpFrom.Value = DateTime.Today;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // In the UI self-test context the server is not queried and the range stays at today.
            if (UiSelfTest.__UISelfTestContext)
                return;
            try
            {
                DateTime oldest = ClientContext.Current.Intf.AuditLogGetOldestLogFileDate();
                // The oldest date is taken only if it lies after the picker's MinDate and not
                // after today, because a DateTimePicker throws when its Value falls outside
                // MinDate..MaxDate.
                if (oldest > dtpFrom.MinDate && oldest <= DateTime.Today)
                    dtpFrom.Value = oldest.Date;
            }
            catch (Exception ex)
            {
                // On failure the error is shown and From keeps today; the dialog stays usable.
                MessageDisplay.Exception(this, ex);
            }
        }

        private void BtnBrowse_Click(object sender, EventArgs e)
        {
            using (var dialog = new FolderBrowserDialog { SelectedPath = edtDirectory.Text })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    edtDirectory.Text = dialog.SelectedPath;
            }
        }

        private void BtnOK_Click(object sender, EventArgs e)
        {
            string directory = edtDirectory.Text.Trim();
            // Invalid input returns without a message and the dialog stays open: an empty
            // directory, From after To (time parts ignored), or deletion without a reason.
            if (directory.Length == 0 || dtpFrom.Value.Date > dtpTo.Value.Date || (chkDelete.Checked && edtReason.Text.Trim().Length == 0))
                return;
            // the last day is included: the export runs up to the day after it
            AuditLogExportLogic.Run(this, dtpFrom.Value.Date, dtpTo.Value.Date.AddDays(1), directory, chkDelete.Checked, edtReason.Text.Trim());
            // Setting DialogResult closes the modal dialog; this line is reached after Run has
            // returned.
            DialogResult = DialogResult.OK;
        }
    }
}
