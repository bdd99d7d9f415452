/*
 * Runs an async job inside a modal dialog and shows each progress string as a line in a read-only
 * log. The dialog itself is the IProgress<String> handed to the job, so Report appends to the log.
 * The close button stays disabled until the job's task finishes. An icon then shows success or
 * failure, and a click closes the dialog with OK or Cancel; on success, the dialog can instead
 * close at once.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using RalviRio.Controls;
using RalviRio.Resources;

namespace RalviRio.Common.Progress
{
    internal sealed class ProgressDialogWithLogOutput : MSForm, IProgress<String>
    {
        /// <summary>
        /// The job's Boolean result picks the outcome: true gives the info icon and OK, false the
        /// error icon and Cancel, and a thrown exception counts as false after its message is
        /// logged.
        /// </summary>
        public delegate Task<Boolean> ProgressWithLogOutputDelegate(IProgress<String> progress);

        private IContainer components;
        private PictureBox activityIndicator;
        private MSTextBox edtLog;
        private MSLabel lblMessage;
        private MSButton btnClose;
        private ResourceLocalizer localizer;
        private MSButton btnCopyDetails;

        public ProgressDialogWithLogOutput()
        {
            this.InitializeComponent();
            // This runs after InitializeComponent, because the localizer it calls is only created
            // there.
            this.localizer.Execute(this.GetType().Assembly);
        }

        public static DialogResult ShowDialog(IWin32Window owner, String caption, ProgressWithLogOutputDelegate method, Boolean autoCloseOnSuccess = true)
        {
            var dialog = new ProgressDialogWithLogOutput();
            // Without an owner there is no parent to center on, so the dialog centers on the
            // screen instead.
            dialog.StartPosition = owner != null ? FormStartPosition.CenterParent : FormStartPosition.CenterScreen;
            dialog.lblMessage.Text = caption;
            // The designer leaves the button enabled, so it is disabled here until the Shown
            // handler has the job's result.
            dialog.btnClose.Enabled = false;
            // The job starts only once the dialog is shown. The close handlers are attached after
            // the await, so the button has no handler while the job runs.
            dialog.Shown += async delegate
            {
                Boolean succeeded;
                try
                {
                    // The code after this await resumes in the dialog's UI context, so it can set
                    // the icon and the button directly.
                    succeeded = await method(dialog);
                }
                catch (Exception ex)
                {
                    // Only the exception's message goes into the log, and the run then takes the
                    // failure branch.
                    dialog.Report(ex.Message);
                    succeeded = false;
                }
                if (succeeded)
                {
                    dialog.activityIndicator.Image = Icons.Info16;
                    if (autoCloseOnSuccess)
                    {
                        // Setting DialogResult on a modal form closes it, and ShowDialog then
                        // returns OK.
                        dialog.DialogResult = DialogResult.OK;
                    }
                    else
                    {
                        // Without auto-close, the dialog stays open with the info icon until the
                        // user clicks Close, which then returns OK.
                        dialog.btnClose.Click += (s, e) => dialog.DialogResult = DialogResult.OK;
                    }
                }
                else
                {
                    dialog.activityIndicator.Image = Icons.Error16;
                    dialog.btnClose.Click += (s, e) => dialog.DialogResult = DialogResult.Cancel;
                }
                // On each path that leaves the dialog open, a Click handler is attached before the
                // button is enabled, so a click always closes the dialog.
                dialog.btnClose.Enabled = true;
            };
            try
            {
                return dialog.ShowDialog(owner);
            }
            finally
            {
                // Disposing in finally releases the form and its components whether ShowDialog
                // returns or throws.
                dialog.Dispose();
            }
        }

        public void Report(String value)
        {
            // Continuation lines of a multi-line message are indented with a tab; for example,
            // "a\nb" is logged as "a" followed by a line "\tb". An empty string still adds an
            // empty line.
            if (value.IndexOfAny(new[] { '\r', '\n' }) != -1)
            {
                var sb = new StringBuilder();
                var sr = new StringReader(value);
                String line;
                var first = true;
                // ReadLine splits on \r, \n and \r\n alike, so mixed breaks all become \r\n plus a
                // tab, and a trailing break adds no line: "a\n" logs as "a".
                while ((line = sr.ReadLine()) != null)
                {
                    if (!first)
                    {
                        sb.Append("\r\n\t");
                    }
                    sb.Append(line);
                    first = false;
                }
                value = sb.ToString();
            }
            this.edtLog.AppendText(value + "\r\n");
        }

        private const int CP_NOCLOSE_BUTTON = 512;

        protected override CreateParams CreateParams
        {
            get
            {
                var cp = base.CreateParams;
                // Adding this class style disables the caption's close button, so the user cannot
                // dismiss the dialog that way while the job runs.
                cp.ClassStyle = cp.ClassStyle | CP_NOCLOSE_BUTTON;
                return cp;
            }
        }

        private void btnCopyDetails_Click(object sender, EventArgs e)
        {
            // An empty log is skipped, since Clipboard.SetText throws on an empty string.
            if (string.IsNullOrEmpty(this.edtLog.Text))
            {
                return;
            }
            Clipboard.SetText(this.edtLog.Text);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sizes and positions are given at 96 DPI, and AutoScaleMode.Dpi scales them on other
        /// settings; MaxLength 0 places no limit on the log's length.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            this.activityIndicator = new PictureBox();
            this.edtLog = new MSTextBox();
            this.lblMessage = new MSLabel();
            this.btnClose = new MSButton();
            this.localizer = new ResourceLocalizer(this.components);
            this.btnCopyDetails = new MSButton();
            ((ISupportInitialize)this.activityIndicator).BeginInit();
            ((ISupportInitialize)this.localizer).BeginInit();
            this.SuspendLayout();
            // 
            // activityIndicator
            // 
            this.activityIndicator.Image = Images.ProgressIndicator;
            this.activityIndicator.Location = new Point(13, 13);
            this.activityIndicator.Name = "activityIndicator";
            this.localizer.SetPropertyName(this.activityIndicator, "");
            this.localizer.SetResourceName(this.activityIndicator, "");
            this.activityIndicator.Size = new Size(16, 16);
            this.activityIndicator.SizeMode = PictureBoxSizeMode.Zoom;
            this.activityIndicator.TabIndex = 17;
            this.activityIndicator.TabStop = false;
            // 
            // edtLog
            // 
            this.edtLog.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.edtLog.CueBanner = null;
            this.edtLog.Location = new Point(39, 48);
            this.edtLog.Margin = new Padding(3, 20, 3, 10);
            this.edtLog.MaxLength = 0;
            this.edtLog.Multiline = true;
            this.edtLog.Name = "edtLog";
            this.localizer.SetPropertyName(this.edtLog, "");
            this.edtLog.ReadOnly = true;
            this.localizer.SetResourceName(this.edtLog, "");
            this.edtLog.ScrollBars = ScrollBars.Both;
            this.edtLog.Size = new Size(532, 264);
            this.edtLog.TabIndex = 1;
            // 
            // lblMessage
            // 
            this.lblMessage.AutoSize = true;
            this.lblMessage.Font = new Font("Tahoma", 8.25F, FontStyle.Bold);
            this.lblMessage.Location = new Point(36, 15);
            this.lblMessage.Name = "lblMessage";
            this.localizer.SetPropertyName(this.lblMessage, "");
            this.localizer.SetResourceName(this.lblMessage, "");
            this.lblMessage.Size = new Size(67, 13);
            this.lblMessage.TabIndex = 0;
            this.lblMessage.Text = "[Message]";
            // 
            // btnClose
            // 
            this.btnClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnClose.Location = new Point(471, 325);
            this.btnClose.Name = "btnClose";
            this.localizer.SetPropertyName(this.btnClose, "");
            this.localizer.SetResourceName(this.btnClose, "Close");
            this.btnClose.Size = new Size(100, 23);
            this.btnClose.TabIndex = 2;
            this.btnClose.UseVisualStyleBackColor = true;
            // 
            // localizer
            // 
            this.localizer.ResourcePrefix = "ProgressDialogWithLogOutput_";
            this.localizer.ResourceSource = "RalviRio.Common.UI";
            // 
            // btnCopyDetails
            // 
            this.btnCopyDetails.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.btnCopyDetails.Location = new Point(39, 325);
            this.btnCopyDetails.Name = "btnCopyDetails";
            this.localizer.SetPropertyName(this.btnCopyDetails, "");
            this.localizer.SetResourceName(this.btnCopyDetails, "CopyDetails");
            this.btnCopyDetails.Size = new Size(100, 23);
            this.btnCopyDetails.TabIndex = 3;
            this.btnCopyDetails.UseVisualStyleBackColor = true;
            this.btnCopyDetails.Click += new EventHandler(this.btnCopyDetails_Click);
            // 
            // ProgressDialogWithLogOutput
            // 
            this.AutoScaleDimensions = new SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.ClientSize = new Size(584, 361);
            this.Controls.Add(this.btnCopyDetails);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.lblMessage);
            this.Controls.Add(this.edtLog);
            this.Controls.Add(this.activityIndicator);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ProgressDialogWithLogOutput";
            this.Padding = new Padding(10);
            this.localizer.SetPropertyName(this, "");
            this.localizer.SetResourceName(this, "DialogTitle");
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            ((ISupportInitialize)this.activityIndicator).EndInit();
            ((ISupportInitialize)this.localizer).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
