/*
 * Runs a caller-supplied method on a worker thread against a new server terminal, then returns its
 * result or rethrows its exception on the caller's thread. When showImmediately is false and the
 * method ends within one second, no dialog is shown. Otherwise a small modal dialog shows the
 * title and a progress bar driven by the terminal's progress messages until the thread ends, then
 * closes itself. The terminal is closed on both normal paths before returning or throwing.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

using RalviRio.Controls;
using RalviRio.Resources;


namespace RalviRio.Common.Progress
{

	internal sealed class TerminalSimpleProgressDialog : MSForm
	{
		private ResourceLocalizer localizer;

		/// <summary>
		/// Set by Run before ShowDialog; the handlers rely on it.
		/// </summary>
		private Guid terminalID;

		/// <summary>
		/// Set by Run before ShowDialog; FormClosing and the Shown loop both check whether it is
		/// alive.
		/// </summary>
		private Thread thread;

		private MSButton btnCancel;
		private MSLabel lblMessage;
		private System.Windows.Forms.Timer cancelTimer;
		private PictureBox pictureBox;
		private MSProgressBarNative progressBar;
		private IContainer components;

		public TerminalSimpleProgressDialog()
		{
			InitializeComponent();
			// Without title-bar buttons, closing is left to the Shown handler, and FormClosing
			// refuses while the thread is alive.
			ControlBox = false;
		}


		public delegate object RunWithTerminalMethod(Guid terminalID);

		public static object Run(IWin32Window owner, string title, bool showImmediately, RunWithTerminalMethod method)
		{
			// Created before the thread starts, so the method receives an open terminal.
			var terminalID = ClientContext.Current.Intf.TerminalCreate();

			// Wrap the supplied method in a thread to prevent it from running on the GUI thread
			object threadResult = null;
			Exception threadException = null;
			var thread = ThreadFactory.CreateSafeThread(() =>
			{
				try
				{
					threadResult = method(terminalID);
				}
				catch (Exception ex)
				{
					threadException = ex;
				}
			});
			thread.Start();

			// Don't show the dialog if the method completes immediately
			if (!showImmediately && thread.Join(1000))
			{
				// Reached when Join(1000) saw the method finish: e.g. a 300 ms method returns here
				// with no dialog, while a 5 s method falls through to the dialog.
				ClientContext.Current.Intf.TerminalClose(terminalID);

				if (threadException != null)
				{
					ExceptionHelper.PreserveStackTraceBeforeRethrow(threadException);
					throw threadException;
				}

				return threadResult;
			}

			// Show the dialog until the thread finishes
			using (var dialog = new TerminalSimpleProgressDialog())
			{
				// Localization is applied here rather than in the constructor, just before the
				// dialog is shown.
				dialog.localizer.Execute(typeof(TerminalSimpleProgressDialog).Assembly);
				dialog.lblMessage.Text = title;
				dialog.thread = thread;
				dialog.terminalID = terminalID;
				dialog.ShowDialog(owner);
			}

			ClientContext.Current.Intf.TerminalClose(terminalID);

			if (threadException != null)
			{
				ExceptionHelper.PreserveStackTraceBeforeRethrow(threadException);
				throw threadException;
			}

			return threadResult;
		}


		#region Event Handler

		private void TerminalProgressDialog_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Cancel closing if the thread still running
			e.Cancel = thread.IsAlive;
		}

		/// <summary>
		/// Disabled after one click so only one cancel request is sent. The button's DialogResult
		/// still tries to close the form, but FormClosing refuses until the thread ends.
		/// </summary>
		private void btnCancel_Click(object sender, EventArgs e)
		{
			ClientContext.Current.Intf.TerminalCancelAsync(terminalID);
			btnCancel.Enabled = false;
		}

		/// <summary>
		/// Only progress messages are used; other messages are ignored. The loop stops as soon as
		/// the thread is no longer alive.
		/// </summary>
		private void TerminalProgressDialog_Shown(object sender, EventArgs e)
		{
			// Ensure that the form is visible at this point
			this.Refresh();

			// Wait until the thread has finished
			while (thread.IsAlive)
			{
				try
				{
					// Read all messages forwarded by the terminal
					var messages = ClientContext.Current.Intf.TerminalReadMessages(terminalID, 100, true);
					if (messages != null)
					{
						foreach (var message in messages)
						{
							var progressMessage = message as TerminalProgressMessage;
							if (progressMessage != null)
							{
								if (progressMessage.ProgressPercentage.HasValue)
								{
									progressBar.Value = progressMessage.ProgressPercentage.Value;
									progressBar.Style = ProgressBarStyle.Continuous;
								}
								else
								{
									progressBar.Value = 0;
									progressBar.Style = ProgressBarStyle.Marquee;
								}
								// Repaints at once instead of waiting for the next DoEvents.
								this.Refresh();
							}
						}
					}
				}
				catch
				{
				}

				// Read errors are swallowed above, and the loop simply polls again after pumping
				// events.
				Application.DoEvents();
			}

			// The thread has finished, close the dialog now
			this.Close();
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
			this.pictureBox = new PictureBox();
			this.progressBar = new RalviRio.Controls.MSProgressBarNative();
			((ISupportInitialize)(this.localizer)).BeginInit();
			((ISupportInitialize)(this.pictureBox)).BeginInit();
			this.SuspendLayout();
			// 
			// btnCancel
			// 
			this.btnCancel.Cursor = Cursors.Default;
			this.btnCancel.DialogResult = DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(105, 73);
			this.btnCancel.Name = "btnCancel";
			this.localizer.SetPropertyName(this.btnCancel, "");
			this.localizer.SetResourceName(this.btnCancel, "Cancel");
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 0;
			this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
			// 
			// localizer
			// 
			this.localizer.ResourcePrefix = "TerminalSimpleProgressDialog_";
			this.localizer.ResourceSource = "RalviRio.Common.UI";
			// 
			// lblMessage
			// 
			this.lblMessage.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
			this.lblMessage.AutoSize = true;
			this.lblMessage.Location = new Point(34, 16);
			this.lblMessage.Name = "lblMessage";
			this.localizer.SetPropertyName(this.lblMessage, "");
			this.localizer.SetResourceName(this.lblMessage, "");
			this.lblMessage.Size = new Size(57, 13);
			this.lblMessage.TabIndex = 2;
			this.lblMessage.Text = "[Message]";
			this.lblMessage.TextAlign = ContentAlignment.MiddleLeft;
			// 
			// cancelTimer
			// 
			this.cancelTimer.Interval = 30000;
			this.localizer.SetPropertyName(this.cancelTimer, "");
			this.localizer.SetResourceName(this.cancelTimer, "");
			// 
			// pictureBox
			// 
			this.pictureBox.Image = Images.ProgressIndicator;
			this.pictureBox.Location = new Point(12, 15);
			this.pictureBox.Name = "pictureBox";
			this.localizer.SetPropertyName(this.pictureBox, "");
			this.localizer.SetResourceName(this.pictureBox, "");
			this.pictureBox.Size = new Size(16, 16);
			this.pictureBox.SizeMode = PictureBoxSizeMode.Zoom;
			this.pictureBox.TabIndex = 14;
			this.pictureBox.TabStop = false;
			// 
			// progressBar
			// 
			this.progressBar.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
			this.progressBar.Location = new Point(12, 41);
			this.progressBar.Name = "progressBar";
			this.localizer.SetPropertyName(this.progressBar, "");
			this.localizer.SetResourceName(this.progressBar, "");
			this.progressBar.Size = new Size(260, 18);
			this.progressBar.Style = ProgressBarStyle.Continuous;
			this.progressBar.TabIndex = 15;
			// 
			// TerminalSimpleProgressDialog
			// 
			this.AcceptButton = this.btnCancel;
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = AutoScaleMode.Dpi;
			this.BackColor = System.Drawing.SystemColors.Control;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(284, 108);
			this.Controls.Add(this.progressBar);
			this.Controls.Add(this.pictureBox);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.lblMessage);
			this.Cursor = Cursors.Default;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "TerminalSimpleProgressDialog";
			this.localizer.SetPropertyName(this, "");
			this.localizer.SetResourceName(this, "");
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = SizeGripStyle.Hide;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = " ";
			this.FormClosing += new FormClosingEventHandler(this.TerminalProgressDialog_FormClosing);
			this.Shown += new EventHandler(this.TerminalProgressDialog_Shown);
			((ISupportInitialize)(this.localizer)).EndInit();
			((ISupportInitialize)(this.pictureBox)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
