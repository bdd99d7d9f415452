/*
 * Shows the progress of a worker that runs on the server, as one row in a list. The constructor
 * starts a background thread that repeatedly calls ServerWorkerGetStatus, passing the last status
 * version it has seen. That thread stores each answer in the volatile _status and posts
 * StatusChanged to the UI thread, which redraws the row and tells the host once when the worker
 * completes. The action label either cancels the worker or opens the report, depending on
 * IsRunning. The debug log is downloaded to a temp file on first request; disposal frees the
 * server worker and deletes that file.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using RalviRio.Common.Progress;
using RalviRio.Common.WorkerFramework;
using RalviRio.Controls;
using RalviRio.Core;

namespace RalviRio.Common.WorkerUI
{
	internal sealed class ServerWorkerControllerUI:MSUserControl,IWorker,IDebugLogProvider
	{
		private IWorkerListener _host;
		private MSBinaryString _serverWorkerID;
		/// <summary>
		/// Written by the polling thread and read on the UI thread. Readers copy it into a local
		/// first, so all their checks use one snapshot.
		/// </summary>
		private volatile WorkerStatus _status;
		private Thread _updateStatusThread;
		/// <summary>
		/// Once set, UpdateUI shows the cancellation text and hides the action label until a report
		/// or completion replaces them.
		/// </summary>
		private bool _cancellationRequested;
		/// <summary>
		/// Null until GetDebugLogPath first produces a file. Later calls reuse the path, and
		/// TaskControl_Disposed deletes the file.
		/// </summary>
		private string _debugLogTempPath;
		private long? _profileID;
		/// <summary>
		/// StatusChanged reads the current _status rather than the value it was posted for. This
		/// flag keeps NotifyWorkerCompleted to a single call.
		/// </summary>
		private bool _workerCompletedNotificationSent;

		private System.ComponentModel.IContainer components;
		private RalviRio.Controls.MSLabel lblTitle;
		private PictureBox pictureBox;
		private MSProgressBarNative progressBar;
		private MSLabel lblStatus;
		private MSLabel lblAction;
		private Line bottomLine;
		private ResourceLocalizer localizer;
		private MSLabel lblStatistics;

		public ServerWorkerControllerUI()
		{
			InitializeComponent();

			localizer.Execute(this.GetType().Assembly);
			lblStatistics.Text = null;

			Disposed+=new EventHandler(TaskControl_Disposed);
		}

		/// <summary>
		/// The poller starts here, before the control is shown, so status can arrive at any time
		/// after construction. IsBackground keeps the thread from holding the process open.
		/// </summary>
		public ServerWorkerControllerUI(IWorkerListener host,MSBinaryString serverWorkerID,long? profileID):this()
		{
			if(host==null)
			{
				throw new ArgumentNullException("host");
			}

			_host=host;
			_serverWorkerID=serverWorkerID;
			_profileID=profileID;

			_updateStatusThread=new Thread(new ThreadStart(UpdateStatusThreadStart));
			_updateStatusThread.IsBackground=true;
			_updateStatusThread.Start();
		}

		/// <summary>
		/// The server worker is released only when a ClientContext exists. A failed delete is shown
		/// to the user instead of being thrown from the Disposed event.
		/// </summary>
		private void TaskControl_Disposed(object sender,EventArgs e)
		{
			if(ClientContext.Current!=null)
			{
				ClientContext.Current.Intf.ServerWorkerFree(_serverWorkerID);
			}

			if(_debugLogTempPath!=null)
			{
				try
				{
					File.Delete(_debugLogTempPath);
				}
				catch(Exception ex)
				{
					MessageDisplay.Exception((IWin32Window)null,ex);
				}
			}
		}

		/// <summary>
		/// Empty because the worker already runs on the server; this control only observes it.
		/// </summary>
		public void StartWorker()
		{
		}

		public void CancelWorker()
		{
			_cancellationRequested=true;
			ClientContext.Current.Intf.ServerWorkerCancelAsync(_serverWorkerID);
		}

		private void ShowTaskDetails()
		{
			WorkerStatus status=_status;
			if(status!=null && status.Report!=null)
			{
				WorkerReportDialog.ShowDialog(this,status.Report,this);
			}
		}

		/// <summary>
		/// A null status means no poll has answered yet, and that counts as still running.
		/// </summary>
		public bool IsRunning
		{
			get
			{
				WorkerStatus status=_status;
				return status==null || status.StatusType!=WorkerStatusType.Completed;
			}
		}

		public int ProgressPercentage
		{
			get
			{
				WorkerStatus status=_status;
				if(status==null)
				{
					return 0;
				}
				return status.ProgressPercentage;
			}
		}

		public long? ProfileID
		{
			get
			{
				return _profileID;
			}
		}

		/// <summary>
		/// The first call passes -1 as the version. After that it passes the last StatusVersion, so
		/// a reply of version 7 makes the next call send 7. A failed call is logged, waits 5000 ms,
		/// and the previous status is stored and posted again. The loop ends only once a Completed
		/// status arrives. Any exception outside the inner try ends the thread after logging.
		/// </summary>
		private void UpdateStatusThreadStart()
		{
			try
			{
				WorkerStatus status=null;
				while(status==null || status.StatusType!=WorkerStatusType.Completed)
				{
					try
					{
						status=ClientContext.Current.Intf.ServerWorkerGetStatus(_serverWorkerID,status!=null ? status.StatusVersion : -1L,2500);
					}
					catch(Exception ex)
					{
						Logger.Exception("ServerWorkerControllerUI.UpdateStatusThreadStart:ServerWorkerGetStatus",ex);
						Thread.Sleep(5000);
					}

					_status=status;
					ThreadFactory.SynchronizeInvoke(this,new ThreadFactory.UiInvokeHandler(StatusChanged));
				}
			}
			catch(Exception ex)
			{
				Logger.Exception("ServerWorkerControllerUI.UpdateStatusThreadStart",ex);
			}
		}

		private void StatusChanged()
		{
			UpdateUI();

			if(_status!=null && _status.StatusType==WorkerStatusType.Completed && !_workerCompletedNotificationSent)
			{
				_host.NotifyWorkerCompleted();
				_workerCompletedNotificationSent=true;
			}
		}

		private void UpdateUI()
		{
			// The poller can still post after the control is disposed, so such late updates are
			// dropped.
			if(this.IsDisposed)
			{
				return;
			}

			WorkerStatus status=_status;
			if(status==null)
			{
				return;
			}

			// The icon changes only once a report exists: a tick for Succeeded, a warning for
			// Cancelled or CompletedWithWarnings, and an error for anything else. Until then the
			// designer's progress image stays.
			if(status.Report!=null)
			{
				if(status.Report.ResultType==ManagedWorkerResultType.Succeeded)
				{
					pictureBox.Image=Resources.Icons.Tick16;
				}
				else if(status.Report.ResultType==ManagedWorkerResultType.Cancelled || status.Report.ResultType==ManagedWorkerResultType.CompletedWithWarnings)
				{
					pictureBox.Image=IconHelper.GetSmallBitmap(MessageBoxIcon.Warning);
				}
				else
				{
					pictureBox.Image=IconHelper.GetSmallBitmap(MessageBoxIcon.Error);
				}
			}

			lblTitle.Text=status.Title;
			progressBar.Value=status.ProgressPercentage;
			progressBar.Visible=status.StatusType!=WorkerStatusType.Completed;

			// The label text is chosen in priority order: the report's result, then the pending
			// cancellation, then the server's own text.
			if(status.Report!=null)
			{
				lblStatus.Text=ResultFormatter.Format(status.Report.ResultType);
			}
			else if(_cancellationRequested)
			{
				lblStatus.Text=SRUI.WorkerCancellationRequested;
			}
			else
			{
				lblStatus.Text=status.StatusText;
			}

			string statsLine=SRUI.WorkerStatItemsProcessed(status.ItemsProcessed); // always show
			if(status.ItemsArchived>0)
			{
				statsLine=statsLine+" "+SRUI.WorkerStatItemsArchived(status.ItemsArchived);
			}
			lblStatistics.Text=statsLine+".";

			// After completion the action label offers details. While a cancel is pending it is
			// hidden; otherwise it offers cancel.
			if(status.StatusType==WorkerStatusType.Completed)
			{
				lblAction.Text=SRUI.WorkerControllerUIDetails;
				lblAction.Show();
			}
			else if(_cancellationRequested)
			{
				lblAction.Text=null;
				lblAction.Hide();
			}
			else
			{
				lblAction.Text=SRUI.WorkerControllerUICancel;
				lblAction.Show();
			}
		}

		#region Event handling

		/// <summary>
		/// The same label acts as cancel while running and as details afterwards.
		/// </summary>
		private void lblAction_Click(object sender,EventArgs e)
		{
			if(this.IsRunning)
			{
				this.CancelWorker();
			}
			else
			{
				this.ShowTaskDetails();
			}
		}

		private void TaskControl_DoubleClick(object sender,EventArgs e)
		{
			ShowTaskDetails();
		}

		private void TaskControl_MouseDown(object sender,MouseEventArgs e)
		{
			_host.Highlight(this);
		}

		#endregion

		#region IWorker members

		void IWorker.Highlight(bool highlight)
		{
			if(highlight)
			{
				this.BackColor=Color.FromArgb(206,227,252);
			}
			else
			{
				this.BackColor=Color.White;
			}
		}

		public void HideBottomLine()
		{
			bottomLine.Hide();
		}

		#endregion

		#region IDebugLogProvider members

		bool IDebugLogProvider.DebugLogAvailable
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// A second call returns the cached file. The download runs inside a progress dialog, and
		/// the stream is rewound before copying. If the delegate never assigns path, null is stored
		/// and returned, and the next call tries again.
		/// </summary>
		string IDebugLogProvider.GetDebugLogPath()
		{
			if(_debugLogTempPath!=null)
			{
				return _debugLogTempPath;
			}

			string path=null;
			ProgressDialog.Show(this,ProgressFlags.Threadsafe,new ProgressDialog.ProgressDialogMethod(delegate(ProgressContext context)
			{
				using(MSMemoryStream log=ClientContext.Current.Intf.ServerWorkerDownloadDebugLog(_serverWorkerID))
				{
					// A GUID file name keeps logs from several controls apart in the shared temp
					// directory.
					path=Path.Combine(MSTemp.GetTempFileDirectory(),Guid.NewGuid().ToString()+".log");
					using(FileStream file=new FileStream(path,FileMode.Create,FileAccess.Write,FileShare.None))
					{
						log.Seek(0L,SeekOrigin.Begin);
						StreamCopier.CopyToEnd(log,file);
					}
				}
			}));

			_debugLogTempPath=path;
			return _debugLogTempPath;
		}

		#endregion

		#region Profile status

		/// <summary>
		/// Finds the first entry with this control's profile ID and sets its ProgressPercentage to
		/// null. Nothing changes when there is no profile ID or no matching entry.
		/// </summary>
		public void PostProcessProfileStatusList(ProfileStatus[] profileStatusList)
		{
			if(_profileID.HasValue)
			{
				ProfileStatus profileStatus=Array.Find(profileStatusList,delegate(ProfileStatus m){return (m.ProfileID==_profileID.Value);});
				if(profileStatus!=null)
				{
					profileStatus.ProgressPercentage=null;
				}
			}
		}

		#endregion

		#region Dispose

		/// <summary>
		/// Only the designer components are disposed here. Freeing the server worker and deleting
		/// the log happen in TaskControl_Disposed.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				if(components != null)
				{
					components.Dispose();
				}

			}
			base.Dispose(disposing);
		}

		#endregion

		#region InitializeComponent
		/// <summary>
		/// Designer layout for a 430 by 81 white row. The localizer, applied by Execute in the
		/// constructor, fills in texts under the ServerWorkerControllerUI_ prefix.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.lblTitle = new RalviRio.Controls.MSLabel();
			this.progressBar = new RalviRio.Controls.MSProgressBarNative();
			this.lblStatus = new RalviRio.Controls.MSLabel();
			this.lblAction = new RalviRio.Controls.MSLabel();
			this.pictureBox = new System.Windows.Forms.PictureBox();
			this.bottomLine = new RalviRio.Controls.Line();
			this.localizer = new ResourceLocalizer(this.components);
			this.lblStatistics = new RalviRio.Controls.MSLabel();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.localizer)).BeginInit();
			this.SuspendLayout();
			// 
			// lblTitle
			// 
			this.lblTitle.AutoSize = true;
			this.lblTitle.ClickThrough = true;
			this.lblTitle.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblTitle.Location = new System.Drawing.Point(46, 10);
			this.lblTitle.Name = "lblTitle";
			this.localizer.SetPropertyName(this.lblTitle, "");
			this.localizer.SetResourceName(this.lblTitle, "");
			this.lblTitle.Size = new System.Drawing.Size(62, 13);
			this.lblTitle.TabIndex = 0;
			this.lblTitle.Text = "Task Title";
			this.lblTitle.UseMnemonic = false;
			// 
			// progressBar
			// 
			this.progressBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.progressBar.ClickThrough = true;
			this.progressBar.Location = new System.Drawing.Point(49, 27);
			this.progressBar.Name = "progressBar";
			this.localizer.SetPropertyName(this.progressBar, "");
			this.localizer.SetResourceName(this.progressBar, "");
			this.progressBar.Size = new System.Drawing.Size(367, 15);
			this.progressBar.TabIndex = 2;
			// 
			// lblStatus
			// 
			this.lblStatus.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.lblStatus.AutoEllipsis = true;
			this.lblStatus.ClickThrough = true;
			this.lblStatus.Location = new System.Drawing.Point(46, 46);
			this.lblStatus.Name = "lblStatus";
			this.localizer.SetPropertyName(this.lblStatus, "");
			this.localizer.SetResourceName(this.lblStatus, "PleaseWait");
			this.lblStatus.Size = new System.Drawing.Size(305, 15);
			this.lblStatus.TabIndex = 3;
			this.lblStatus.UseMnemonic = false;
			// 
			// lblAction
			// 
			this.lblAction.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.lblAction.AutoSize = true;
			this.lblAction.Cursor = System.Windows.Forms.Cursors.Hand;
			this.lblAction.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblAction.Location = new System.Drawing.Point(357, 46);
			this.lblAction.Name = "lblAction";
			this.localizer.SetPropertyName(this.lblAction, "");
			this.localizer.SetResourceName(this.lblAction, "Cancel");
			this.lblAction.Size = new System.Drawing.Size(55, 13);
			this.lblAction.TabIndex = 4;
			this.lblAction.Click += new System.EventHandler(this.lblAction_Click);
			// 
			// pictureBox
			// 
			this.pictureBox.Image = global::RalviRio.Resources.Images.ProgressIndicator;
			this.pictureBox.Location = new System.Drawing.Point(15, 10);
			this.pictureBox.Name = "pictureBox";
			this.localizer.SetPropertyName(this.pictureBox, "");
			this.localizer.SetResourceName(this.pictureBox, "");
			this.pictureBox.Size = new System.Drawing.Size(16, 16);
			this.pictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			this.pictureBox.TabIndex = 1;
			this.pictureBox.TabStop = false;
			// 
			// bottomLine
			// 
			this.bottomLine.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.bottomLine.Far = true;
			this.bottomLine.Location = new System.Drawing.Point(0, 79);
			this.bottomLine.Name = "bottomLine";
			this.bottomLine.PenColor = System.Drawing.Color.Gainsboro;
			this.bottomLine.PenTexture = null;
			this.localizer.SetPropertyName(this.bottomLine, "");
			this.localizer.SetResourceName(this.bottomLine, "");
			this.bottomLine.Size = new System.Drawing.Size(430, 2);
			this.bottomLine.TabIndex = 5;
			this.bottomLine.TabStop = false;
			this.bottomLine.Text = "line1";
			// 
			// localizer
			// 
			this.localizer.ResourcePrefix = "ServerWorkerControllerUI_";
			this.localizer.ResourceSource = "RalviRio.Common.UI";
			// 
			// lblStatistics
			// 
			this.lblStatistics.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.lblStatistics.AutoEllipsis = true;
			this.lblStatistics.ClickThrough = true;
			this.lblStatistics.Location = new System.Drawing.Point(46, 62);
			this.lblStatistics.Name = "lblStatistics";
			this.localizer.SetPropertyName(this.lblStatistics, "");
			this.localizer.SetResourceName(this.lblStatistics, "");
			this.lblStatistics.Size = new System.Drawing.Size(370, 15);
			this.lblStatistics.TabIndex = 6;
			this.lblStatistics.Text = "[Statistics]";
			this.lblStatistics.UseMnemonic = false;
			// 
			// ServerWorkerControllerUI
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.lblStatistics);
			this.Controls.Add(this.bottomLine);
			this.Controls.Add(this.lblAction);
			this.Controls.Add(this.lblStatus);
			this.Controls.Add(this.progressBar);
			this.Controls.Add(this.pictureBox);
			this.Controls.Add(this.lblTitle);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.Name = "ServerWorkerControllerUI";
			this.localizer.SetPropertyName(this, "");
			this.localizer.SetResourceName(this, "");
			this.Size = new System.Drawing.Size(430, 81);
			this.DoubleClick += new System.EventHandler(this.TaskControl_DoubleClick);
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.TaskControl_MouseDown);
			((System.ComponentModel.ISupportInitialize)(this.pictureBox)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.localizer)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

	}
}
