/*
 * Runs a caller-supplied method on a worker thread against a newly created server terminal, and
 * shows the terminal's output and progress in a modal dialog until the method finishes. Run sets
 * up the dialog and blocks in ShowDialog. The Shown handler creates the terminal, starts the
 * thread, then polls the terminal's messages on the GUI thread, pumping events with
 * Application.DoEvents so the form stays responsive. Progress messages drive the progress bar and
 * other messages are appended to the output box. The worker stores any exception in a field that
 * the GUI thread reads after the thread has exited, and Run returns that exception.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Threading;
using System.Windows.Forms;

using RalviRio.Common.Interfaces;
using RalviRio.Controls;
using RalviRio.Resources;


namespace RalviRio.Common.Progress
{
	internal sealed class TerminalProgressDialog : MSForm
	{
		/// <summary>
		/// Supplied by Run and invoked on the worker thread with the terminal ID created in the
		/// Shown handler.
		/// </summary>
		private TerminalProgressDialog.RunWithTerminalMethod method;
		/// <summary>
		/// Holds the open terminal's ID and is reset to Guid.Empty after TerminalClose.
		/// </summary>
		private Guid activeTerminalID;
		/// <summary>
		/// True from terminal creation until the Shown handler ends; it blocks FormClosing and
		/// stops SetTerminalExpanded from scrolling while output is still arriving.
		/// </summary>
		private bool running;
		private object result;
		/// <summary>
		/// Written on the worker thread and read on the GUI thread only after the thread is no
		/// longer alive; null means the method completed.
		/// </summary>
		private Exception error;
		/// <summary>
		/// Prefix for the stored expand state; null or whitespace turns off both loading and saving
		/// it.
		/// </summary>
		private string dialogId;

		#region Controls

		private MSButton btnCancel;
		private ResourceLocalizer localizer;
		private MSLabel lblMessage;
		private System.Windows.Forms.Timer cancelTimer;
		private Panel pnlButtons;
		private MSButton btnClose;
		private TextBox outputTextBox;
		private PictureBox pictureBox;
		private IContainer components;
		/// <summary>
		/// Height to restore on expand; captured in the constructor and recaptured on each
		/// collapse, so a resize made while expanded is kept.
		/// </summary>
		private int terminalExpandedFormHeight;
		private MSProgressBarNative progressBar;
		private MSLabel lblExpandCollapseTerminal;
		private PictureBox pbExpandCollapseTerminal;
		private bool cancelable = true;
		/// <summary>
		/// Starts true to match the designer layout (output box visible, Minus image), so a first
		/// SetTerminalExpanded(true) returns early.
		/// </summary>
		private bool terminalExpanded = true;
		private MSButton btnCopy;

		#endregion


		public TerminalProgressDialog()
		{
			InitializeComponent();

			localizer.Execute(this.GetType().Assembly);

			// The designer layout is the expanded one, so this is the expanded height.
			terminalExpandedFormHeight = this.Height;
			// The minimum width fits the three buttons plus 52 pixels, e.g. 113 + 75 + 75 + 52 =
			// 315 before DPI scaling; the minimum height is the form without the output box, which
			// is also the collapsed height.
			this.MinimumSize = new System.Drawing.Size(
				DpiScaler.Apply(btnCopy.Width + btnCancel.Width + btnClose.Width + 52),
				this.Height - outputTextBox.Height);

			this.Text = ProductInfo.GetFullAppName(false);
		}

		#region Public Methods

		public delegate object RunWithTerminalMethod(Guid terminalID);

		/// <summary>
		/// Shows the dialog modally and returns the method's exception, or null on success; the
		/// method's return value is not passed out.
		/// </summary>
		public static Exception Run(IWin32Window owner, RunWithTerminalMethod method, string dialogID = null, bool cancelable = true)
		{
			using (var dialog = new TerminalProgressDialog())
			{
				dialog.cancelable = cancelable;
				dialog.method = method;
				// Removes the designer's sample text.
				dialog.outputTextBox.Clear();
				dialog.btnCancel.Enabled = false;
				dialog.btnClose.Enabled = false;
				dialog.running = false;

				dialog.dialogId = dialogID;
				// Must come after dialogId is set, because the stored value is looked up by that
				// ID.
				dialog.SetTerminalExpanded(dialog.GetStoredTerminalExpanded(true));

				dialog.ShowDialog(owner);
				return dialog.error;
			}
		}
		#endregion

		#region Private Methods

		/// <summary>
		/// Collapsing saves the current height, shrinks the form by the output box height and caps
		/// the maximum height at the minimum, so only horizontal resizing is left. Expanding clears
		/// the cap (an empty Size means no limit) and restores the saved height.
		/// </summary>
		private void SetTerminalExpanded(bool value)
		{
			if (this.terminalExpanded == value)
				return;

			this.terminalExpanded = value;

			if (value)
			{
				this.MaximumSize = new Size();
				this.Height = this.terminalExpandedFormHeight;
			}
			else
			{
				this.terminalExpandedFormHeight = this.Height;
				this.Height -= outputTextBox.Height;
				this.MaximumSize = new Size(int.MaxValue, MinimumSize.Height);
			}

			this.outputTextBox.Visible = this.terminalExpanded;
			this.SizeGripStyle = this.terminalExpanded ? SizeGripStyle.Show : SizeGripStyle.Hide;
			this.pbExpandCollapseTerminal.Image = this.terminalExpanded ? Images.Minus : Images.Plus;

			this.lblExpandCollapseTerminal.Text = this.terminalExpanded ? SRUI.CollapseTerminal : SRUI.ExpandTerminal;
			this.btnCopy.Visible = this.terminalExpanded;

			// Once the run is over, re-expanding scrolls to the end so the latest output is in
			// view.
			if (this.terminalExpanded && !this.running)
			{
				this.outputTextBox.SelectionStart = this.outputTextBox.TextLength;
				this.outputTextBox.ScrollToCaret();
			}
		}

		private bool GetStoredTerminalExpanded(bool defaultValue)
		{
			if (string.IsNullOrWhiteSpace(this.dialogId))
				return defaultValue;

			return SettingsStore.Instance.Get(
					SettingsStore.TerminalExpandedKey,
					this.dialogId + "_Expanded",
					defaultValue);
		}

		private void SetStoredTerminalExpanded(bool value)
		{
			if (string.IsNullOrWhiteSpace(this.dialogId))
				return;

			SettingsStore.Instance.Set(
				SettingsStore.TerminalExpandedKey,
				this.dialogId + "_Expanded",
				value);
		}

		/// <summary>
		/// Applies the new state first, then persists it under the dialog ID.
		/// </summary>
		private void ToggleTerminalExpanded()
		{
			this.SetTerminalExpanded(!this.terminalExpanded);
			this.SetStoredTerminalExpanded(this.terminalExpanded);
		}

		#endregion


		#region Event Handlers
		private void lblExpandCollapseTerminal_Click(object sender, EventArgs e)
		{
			ToggleTerminalExpanded();
		}

		private void pbExpandCollapseTerminal_Click(object sender, EventArgs e)
		{
			ToggleTerminalExpanded();
		}

		private void TerminalProgressDialog_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Cancel closing if the method is still running
			e.Cancel = this.running;
		}

		private void btnClose_Click(object sender, EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Only requests cancellation; the run still ends when the method returns, and a
		/// ServerCancelledException from it is then shown as cancelled rather than failed.
		/// </summary>
		private void btnCancel_Click(object sender, EventArgs e)
		{
			ClientContext.Current.Intf.TerminalCancelAsync(this.activeTerminalID);
		}

		/// <summary>
		/// The outer finally re-enables Close even if TerminalCreate throws; the inner finally
		/// closes the terminal on every path once it exists.
		/// </summary>
		private void TerminalProgressDialog_Shown(object sender, EventArgs e)
		{
			try
			{
				this.activeTerminalID = ClientContext.Current.Intf.TerminalCreate();
				this.running = true;
				this.btnCancel.Enabled = this.cancelable;
				this.btnClose.Enabled = false;

				try
				{
					// Wrap the supplied method in a thread to prevent it from running on the GUI thread
					var thread = ThreadFactory.CreateSafeThread(() =>
					{
						try
						{
							this.result = this.method(this.activeTerminalID);
						}
						catch (Exception ex)
						{
							ExceptionHelper.PreserveStackTraceBeforeRethrow(ex);
							this.error = ex;
						}
					});
					thread.Start();

					// The exit flag is set before the read, so the loop polls once more after the
					// thread ends and output written just before it finished is still shown.
					var exited = false;
					// Last applied percentage, where null means marquee; the bar is only touched
					// on change. Because it starts as null, a first message without a percentage
					// leaves the designer's marquee as it is.
					int? progressPercentage = null;

					// Wait until the thread has finished
					while (!exited)
					{
						if (!thread.IsAlive) exited = true;

						try
						{
							// Read all messages forwarded by the terminal
							var messages = ClientContext.Current.Intf.TerminalReadMessages(this.activeTerminalID, 100, true);
							if (messages != null)
							{
								var sb = new StringBuilder();
								foreach (var message in messages)
								{
									var progressMessage = message as TerminalProgressMessage;
									if (progressMessage != null)
									{
										if (progressMessage.ProgressPercentage != progressPercentage)
										{
											progressPercentage = progressMessage.ProgressPercentage;
											if (progressPercentage != null)
											{
												this.progressBar.Value = progressPercentage.Value;
												this.progressBar.Style = ProgressBarStyle.Continuous;
											}
											else
											{
												this.progressBar.Value = 0;
												this.progressBar.Style = ProgressBarStyle.Marquee;
											}
										}
									}
									else
									{
										// Text messages from one poll are joined one per line, so
										// the text box is appended once per batch.
										string text = message.ToString();
										if (text != null)
											sb.AppendLine(text);
									}
								}
								if (sb.Length > 0)
									Write(sb.ToString());
							}
						}
						catch (Exception ex)
						{
							// A read failure is written to the output, and the loop pauses one
							// second and polls again instead of ending the run.
							Write(ExceptionHelper.Format(ex));
							Thread.Sleep(1000);
						}

						// Lets the form repaint and process clicks such as Cancel and the expand
						// toggle while this handler holds the GUI thread.
						Application.DoEvents();
					}

					// At this point the operation has finished
					this.progressBar.Style = ProgressBarStyle.Continuous;
					this.progressBar.Value = 0;
					this.progressBar.Enabled = false;

					if (this.error == null)
					{
						this.pictureBox.Image = IconHelper.GetSmallBitmap(MessageBoxIcon.Asterisk);
						this.lblMessage.Text = SRUI.TerminalProgressDialog_Succeeded;
					}
					else if (this.error is ServerCancelledException)
					{
						this.pictureBox.Image = IconHelper.GetSmallBitmap(MessageBoxIcon.Warning);
						this.lblMessage.Text = SRUI.TerminalProgressDialog_Cancelled;
					}
					else
					{
						this.pictureBox.Image = IconHelper.GetSmallBitmap(MessageBoxIcon.Error);
						this.lblMessage.Text = SRUI.TerminalProgressDialog_Failed;
						// Failures also show the exception in a message box, on top of the status
						// text.
						MessageDisplay.Exception(this, this.error);
					}
				}
				finally
				{
					ClientContext.Current.Intf.TerminalClose(this.activeTerminalID);
					this.activeTerminalID = Guid.Empty;
				}
			}
			finally
			{
				this.running = false;
				this.btnCancel.Enabled = false;
				this.btnClose.Enabled = true;
			}
		}

		/// <summary>
		/// Placing the caret at the end and replacing the empty selection inserts the text after
		/// the earlier output.
		/// </summary>
		private void Write(string text)
		{
			// Append the text to the output
			outputTextBox.SelectionStart = outputTextBox.TextLength;
			outputTextBox.SelectedText = text;
		}

		private void btnCopy_Click(object sender, EventArgs e)
		{
			if (string.IsNullOrEmpty(outputTextBox.Text))
				return;
			// The empty check above matters because Clipboard.SetText rejects an empty string.
			Clipboard.SetText(outputTextBox.Text);
			MessageBox.Show(SRUI.DetailsCopiedToClipboard);
		}

		#endregion

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.btnCancel = new RalviRio.Controls.MSButton();
			this.localizer = new ResourceLocalizer(this.components);
			this.lblMessage = new RalviRio.Controls.MSLabel();
			this.cancelTimer = new System.Windows.Forms.Timer(this.components);
			this.pnlButtons = new System.Windows.Forms.Panel();
			this.btnCopy = new RalviRio.Controls.MSButton();
			this.btnClose = new RalviRio.Controls.MSButton();
			this.outputTextBox = new System.Windows.Forms.TextBox();
			this.progressBar = new RalviRio.Controls.MSProgressBarNative();
			this.lblExpandCollapseTerminal = new RalviRio.Controls.MSLabel();
			this.pbExpandCollapseTerminal = new System.Windows.Forms.PictureBox();
			this.pictureBox = new System.Windows.Forms.PictureBox();
			((System.ComponentModel.ISupportInitialize)(this.localizer)).BeginInit();
			this.pnlButtons.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pbExpandCollapseTerminal)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox)).BeginInit();
			this.SuspendLayout();
			//
			// btnCancel
			//
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnCancel.Cursor = System.Windows.Forms.Cursors.Default;
			this.btnCancel.Location = new System.Drawing.Point(338, 2);
			this.btnCancel.Name = "btnCancel";
			this.localizer.SetPropertyName(this.btnCancel, "");
			this.localizer.SetResourceName(this.btnCancel, "Cancel");
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 0;
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			//
			// localizer
			//
			this.localizer.ResourcePrefix = "TerminalProgressDialog_";
			this.localizer.ResourceSource = "RalviRio.Common.UI";
			//
			// lblMessage
			//
			this.lblMessage.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.lblMessage.AutoSize = true;
			this.lblMessage.BackColor = System.Drawing.Color.Transparent;
			this.lblMessage.Location = new System.Drawing.Point(34, 13);
			this.lblMessage.Name = "lblMessage";
			this.localizer.SetPropertyName(this.lblMessage, "");
			this.localizer.SetResourceName(this.lblMessage, "Message");
			this.lblMessage.Size = new System.Drawing.Size(65, 13);
			this.lblMessage.TabIndex = 2;
			this.lblMessage.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			//
			// cancelTimer
			//
			this.cancelTimer.Interval = 30000;
			this.localizer.SetPropertyName(this.cancelTimer, "");
			this.localizer.SetResourceName(this.cancelTimer, "");
			//
			// pnlButtons
			//
			this.pnlButtons.Controls.Add(this.btnCopy);
			this.pnlButtons.Controls.Add(this.btnClose);
			this.pnlButtons.Controls.Add(this.btnCancel);
			this.pnlButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.pnlButtons.Location = new System.Drawing.Point(0, 394);
			this.pnlButtons.Name = "pnlButtons";
			this.localizer.SetPropertyName(this.pnlButtons, "");
			this.localizer.SetResourceName(this.pnlButtons, "");
			this.pnlButtons.Size = new System.Drawing.Size(506, 34);
			this.pnlButtons.TabIndex = 1;
			//
			// btnCopy
			//
			this.btnCopy.Cursor = System.Windows.Forms.Cursors.Default;
			this.btnCopy.Location = new System.Drawing.Point(12, 2);
			this.btnCopy.Name = "btnCopy";
			this.localizer.SetPropertyName(this.btnCopy, "");
			this.localizer.SetResourceName(this.btnCopy, "Copy");
			this.btnCopy.Size = new System.Drawing.Size(113, 23);
			this.btnCopy.TabIndex = 3;
			this.btnCopy.Click += new System.EventHandler(this.btnCopy_Click);
			//
			// btnClose
			//
			this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnClose.Cursor = System.Windows.Forms.Cursors.Default;
			this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnClose.Location = new System.Drawing.Point(419, 2);
			this.btnClose.Name = "btnClose";
			this.localizer.SetPropertyName(this.btnClose, "");
			this.localizer.SetResourceName(this.btnClose, "Close");
			this.btnClose.Size = new System.Drawing.Size(75, 23);
			this.btnClose.TabIndex = 1;
			this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
			//
			// outputTextBox
			//
			this.outputTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.outputTextBox.BackColor = System.Drawing.Color.White;
			this.outputTextBox.Cursor = System.Windows.Forms.Cursors.Default;
			this.outputTextBox.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.outputTextBox.ForeColor = System.Drawing.Color.Black;
			this.outputTextBox.Location = new System.Drawing.Point(12, 99);
			this.outputTextBox.Multiline = true;
			this.outputTextBox.Name = "outputTextBox";
			this.localizer.SetPropertyName(this.outputTextBox, "");
			this.outputTextBox.ReadOnly = true;
			this.localizer.SetResourceName(this.outputTextBox, "");
			this.outputTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.outputTextBox.Size = new System.Drawing.Size(482, 288);
			this.outputTextBox.TabIndex = 0;
			this.outputTextBox.Text = "Sample Text\r\nSample Text\r\nSample Text";
			//
			// progressBar
			//
			this.progressBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.progressBar.Location = new System.Drawing.Point(12, 40);
			this.progressBar.Name = "progressBar";
			this.localizer.SetPropertyName(this.progressBar, "");
			this.localizer.SetResourceName(this.progressBar, "");
			this.progressBar.Size = new System.Drawing.Size(482, 18);
			this.progressBar.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
			this.progressBar.TabIndex = 16;
			//
			// lblExpandCollapseTerminal
			//
			this.lblExpandCollapseTerminal.AutoSize = true;
			this.lblExpandCollapseTerminal.Location = new System.Drawing.Point(28, 80);
			this.lblExpandCollapseTerminal.Name = "lblExpandCollapseTerminal";
			this.localizer.SetPropertyName(this.lblExpandCollapseTerminal, "");
			this.localizer.SetResourceName(this.lblExpandCollapseTerminal, "ExpandCollapseTerminal");
			this.lblExpandCollapseTerminal.Size = new System.Drawing.Size(139, 13);
			this.lblExpandCollapseTerminal.TabIndex = 17;
			this.lblExpandCollapseTerminal.Click += new System.EventHandler(this.lblExpandCollapseTerminal_Click);
			//
			// pbExpandCollapseTerminal
			//
			this.pbExpandCollapseTerminal.Image = RalviRio.Resources.Images.Minus;
			this.pbExpandCollapseTerminal.InitialImage = null;
			this.pbExpandCollapseTerminal.Location = new System.Drawing.Point(12, 81);
			this.pbExpandCollapseTerminal.Name = "pbExpandCollapseTerminal";
			this.localizer.SetPropertyName(this.pbExpandCollapseTerminal, "");
			this.localizer.SetResourceName(this.pbExpandCollapseTerminal, "");
			this.pbExpandCollapseTerminal.Size = new System.Drawing.Size(12, 12);
			this.pbExpandCollapseTerminal.TabIndex = 18;
			this.pbExpandCollapseTerminal.TabStop = false;
			this.pbExpandCollapseTerminal.Click += new System.EventHandler(this.pbExpandCollapseTerminal_Click);
			//
			// pictureBox
			//
			this.pictureBox.Image = Images.ProgressIndicator;
			this.pictureBox.Location = new System.Drawing.Point(12, 12);
			this.pictureBox.Name = "pictureBox";
			this.localizer.SetPropertyName(this.pictureBox, "");
			this.localizer.SetResourceName(this.pictureBox, "");
			this.pictureBox.Size = new System.Drawing.Size(16, 16);
			this.pictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			this.pictureBox.TabIndex = 4;
			this.pictureBox.TabStop = false;
			//
			// TerminalProgressDialog
			//
			this.AcceptButton = this.btnClose;
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.BackColor = System.Drawing.SystemColors.Control;
			this.CancelButton = this.btnClose;
			this.ClientSize = new System.Drawing.Size(506, 428);
			this.Controls.Add(this.pbExpandCollapseTerminal);
			this.Controls.Add(this.lblExpandCollapseTerminal);
			this.Controls.Add(this.progressBar);
			this.Controls.Add(this.pictureBox);
			this.Controls.Add(this.outputTextBox);
			this.Controls.Add(this.pnlButtons);
			this.Controls.Add(this.lblMessage);
			this.Cursor = System.Windows.Forms.Cursors.Default;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "TerminalProgressDialog";
			this.localizer.SetPropertyName(this, "");
			this.localizer.SetResourceName(this, "");
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = " ";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.TerminalProgressDialog_FormClosing);
			this.Shown += new System.EventHandler(this.TerminalProgressDialog_Shown);
			((System.ComponentModel.ISupportInitialize)(this.localizer)).EndInit();
			this.pnlButtons.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.pbExpandCollapseTerminal)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
