using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace RalviRio.Common.Progress {

	/// <summary>
	/// How a progress dialog runs its work.
	/// </summary>
	[Flags]
	internal enum ProgressFlags {
		None = 0,
		/// <summary>The work may run on a thread of its own while the dialog stays responsive.</summary>
		Threadsafe = 1,
		/// <summary>A cancel button that closes the dialog; the work is left to end by itself.</summary>
		FakeCancellable = 2,
		/// <summary>No stop button.</summary>
		NoStop = 4,
		/// <summary>No status text under the progress bar.</summary>
		NoDetail = 8,
	}

	/// <summary>
	/// What the work of a progress dialog sees of the dialog.
	/// </summary>
	internal sealed class ProgressContext {

		private readonly ProgressDialog dialog;

		internal ProgressContext(ProgressDialog dialog) {
			this.dialog = dialog;
		}

		/// <summary>
		/// Set when the user asked to cancel.
		/// </summary>
		public bool CancellationRequested { get; internal set; }

		/// <summary>
		/// Shows the cancel button.
		/// </summary>
		public void ShowCancelButton() {
			dialog.CancelButtonVisible = true;
		}

		/// <summary>
		/// A point where stopping leaves nothing half done: if the user asked to cancel, the work stops here
		/// (OperationCanceledException, which the dialog passes on).
		/// </summary>
		public void SafeToCancel() {
			if (CancellationRequested) {
				throw new OperationCanceledException();
			}
		}

		public void SetStatusText(string text) {
			dialog.StatusText = text;
		}
	}

	/// <summary>
	/// A modal dialog with a progress bar that runs a piece of work and passes on its exception.
	/// </summary>
	internal sealed class ProgressDialog : Form {

		public delegate void ProgressDialogMethod(ProgressContext context);

		private readonly Label lblStatus;
		private readonly ProgressBar progressBar;
		private readonly Button btnCancel;
		private readonly ProgressFlags flags;
		private readonly ProgressDialogMethod method;
		private readonly ProgressContext context;
		private Exception error;

		private ProgressDialog(string title, ProgressFlags flags, ProgressDialogMethod method) {
			this.flags = flags;
			this.method = method;
			this.context = new ProgressContext(this);
			Text = title ?? string.Empty;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = false;
			MaximizeBox = false;
			ShowInTaskbar = false;
			ClientSize = new Size(360, 96);
			lblStatus = new Label { Location = new Point(12, 10), Size = new Size(336, 18), Visible = (flags & ProgressFlags.NoDetail) == 0 };
			progressBar = new ProgressBar { Location = new Point(12, 32), Size = new Size(336, 18), Style = ProgressBarStyle.Marquee };
			btnCancel = new Button { Text = "Cancel", Location = new Point(273, 60), Size = new Size(75, 25),
				Visible = (flags & ProgressFlags.FakeCancellable) != 0 && (flags & ProgressFlags.NoStop) == 0 };
			btnCancel.Click += (sender, e) => {
				context.CancellationRequested = true;
				if ((flags & ProgressFlags.FakeCancellable) != 0) {
					error = new OperationCanceledException();
					Close();
				}
			};
			Controls.AddRange(new Control[] { lblStatus, progressBar, btnCancel });
		}

		internal bool CancelButtonVisible {
			get { return InvokeRequired ? (bool)Invoke(new Func<bool>(() => btnCancel.Visible)) : btnCancel.Visible; }
			set { if (InvokeRequired) BeginInvoke(new Action(() => btnCancel.Visible = value)); else btnCancel.Visible = value; }
		}

		internal string StatusText {
			set { if (InvokeRequired) BeginInvoke(new Action(() => lblStatus.Text = value)); else lblStatus.Text = value; }
		}

		protected override void OnShown(EventArgs e) {
			base.OnShown(e);
			if ((flags & ProgressFlags.Threadsafe) != 0) {
				var thread = new Thread(() => {
					Run();
					try {
						BeginInvoke(new Action(Close));
					} catch (InvalidOperationException) {
						// the dialog was cancelled and is gone
					}
				});
				thread.IsBackground = true;
				thread.SetApartmentState(ApartmentState.STA);
				thread.CurrentCulture = Thread.CurrentThread.CurrentCulture;
				thread.CurrentUICulture = Thread.CurrentThread.CurrentUICulture;
				thread.Start();
			} else {
				Run();
				Close();
			}
		}

		private void Run() {
			try {
				method(context);
			} catch (Exception ex) {
				if (error == null) {
					error = ex;
				}
			}
		}

		public static void Show(IWin32Window owner, ProgressDialogMethod method) {
			Show(owner, null, ProgressFlags.None, method);
		}

		public static void Show(IWin32Window owner, ProgressFlags flags, ProgressDialogMethod method) {
			Show(owner, null, flags, method);
		}

		public static void Show(IWin32Window owner, string title, ProgressDialogMethod method) {
			Show(owner, title, ProgressFlags.None, method);
		}

		/// <summary>
		/// Runs the work while the dialog shows; throws what the work threw (OperationCanceledException when cancelled).
		/// </summary>
		public static void Show(IWin32Window owner, string title, ProgressFlags flags, ProgressDialogMethod method) {
			using (var dialog = new ProgressDialog(title, flags, method)) {
				dialog.ShowDialog(owner);
				if (dialog.error != null) {
					throw dialog.error;
				}
			}
		}
	}
}
