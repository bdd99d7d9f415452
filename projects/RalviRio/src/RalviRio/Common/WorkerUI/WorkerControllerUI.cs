/*
 * Shows the progress of a local ProfileWorker as one row in a list. The constructor subscribes to
 * the worker's status text, progress, notification and completed events, and gives the worker a
 * DebugLogFile if it has none. Those handlers update the labels, counters, icon and progress bar,
 * and forward progress changes and completion to the host. StartWorker begins the run, and the
 * action label cancels it or shows the report. Disposal unsubscribes the handlers, disposes a log
 * this control created and detaches the worker.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using RalviRio.Common.Progress;
using RalviRio.Common.WorkerFramework;
using RalviRio.Controls;

namespace RalviRio.Common.WorkerUI
{
	internal sealed class WorkerControllerUI:MSUserControl,IWorker
	{
		private IWorkerListener _host;
		private ProfileWorker _worker;
		/// <summary>
		/// True only when this control created the DebugLogFile, and only then does disposal
		/// dispose it.
		/// </summary>
		private bool _ownsOutput;
		private long? _profileID;
		/// <summary>
		/// Holds -1 before start and after completion. The setter ignores equal values, so the host
		/// hears only real changes.
		/// </summary>
		private int _progressPercentage=-1;

		/// <summary>
		/// Once set, UpdateStatus stops writing lblStatus so the cancellation text stays visible.
		/// </summary>
		private bool _cancelling;
		private string _statusFolder;
		private string _statusText;

		#region Statistics support
		/// <summary>
		/// Raised by one per notification and never reset while the control lives.
		/// </summary>
		int _statItemsProcessed;
		int _statItemsArchived;
		#endregion

		private System.ComponentModel.IContainer components;
		private RalviRio.Controls.MSLabel lblTitle;
		private PictureBox pictureBox;
		private MSProgressBarNative progressBar;
		private MSLabel lblStatus;
		private MSLabel lblAction;
		private Line bottomLine;
		private ResourceLocalizer localizer;
		private MSLabel lblStatistics;

		public WorkerControllerUI()
		{
			InitializeComponent();

			localizer.Execute(this.GetType().Assembly);
			lblStatistics.Text = null;

			Disposed+=new EventHandler(TaskControl_Disposed);
		}

		
		/// <summary>
		/// Both host and worker are required. A DebugLogOutput the caller supplied is left to the
		/// caller to dispose.
		/// </summary>
		public WorkerControllerUI(IWorkerListener host,ProfileWorker worker,long? profileID):this()
		{
			if(host==null)
			{
				throw new ArgumentNullException("host");
			}

			if(worker==null)
			{
				throw new ArgumentNullException("worker");
			}

			_host=host;
			_profileID=profileID;

			_worker=worker;
			_worker.EventTarget=this;
			if(_worker.DebugLogOutput==null)
			{
				_worker.DebugLogOutput=new DebugLogFile();
				_ownsOutput=true;
			}
			else
			{
				_ownsOutput=false;
			}
			
			_worker.StatusTextChanged+=new EventHandler<StatusTextEventArgs>(managedWorker_StatusTextChanged);
			_worker.ProgressChanged+=new ProgressChangedEventHandler(managedWorker_ProgressChanged);
			_worker.Notification+=new EventHandler<NotificationEventArgs>(managedWorker_Notification);
			_worker.Completed+=new EventHandler<CompletedEventArgs>(managedWorker_Completed);
		}

		/// <summary>
		/// Each handler is removed with a new delegate instance; this works because delegates
		/// compare equal by target and method. Clearing _worker ends this control's link to it.
		/// </summary>
		private void TaskControl_Disposed(object sender,EventArgs e)
		{
			if(_worker!=null)
			{
				if(_ownsOutput && _worker.DebugLogOutput!=null)
				{
					((IDisposable)_worker.DebugLogOutput).Dispose();
					_worker.DebugLogOutput=null;
					_ownsOutput=false;
				}

				_worker.StatusTextChanged-=new EventHandler<StatusTextEventArgs>(managedWorker_StatusTextChanged);
				_worker.ProgressChanged-=new ProgressChangedEventHandler(managedWorker_ProgressChanged);
				_worker.Notification-=new EventHandler<NotificationEventArgs>(managedWorker_Notification);
				_worker.Completed-=new EventHandler<CompletedEventArgs>(managedWorker_Completed);
				_worker.EventTarget=null;
				_worker=null;
			}
		}

		/// <summary>
		/// Going from -1 to 0 resets the bar and notifies the host before the worker starts.
		/// </summary>
		public void StartWorker()
		{
			ProgressPercentage=0;
			_worker.Start();
		}

		/// <summary>
		/// The row is updated at once, before the asynchronous cancel request is made.
		/// </summary>
		public void CancelWorker()
		{
			_cancelling=true;
			lblStatus.Text=SRUI.WorkerCancellationRequested;
			lblAction.Hide();

			_worker.CancelAsync();
		}

		/// <summary>
		/// A report is shown only once Result is set and the worker implements IWorkerReport. The
		/// debug log provider is the worker cast with as, so it is null when the worker does not
		/// implement it.
		/// </summary>
		private void ShowTaskDetails()
		{
			if(_worker!=null && _worker.Result!=null)
			{
				IWorkerReport result=_worker as IWorkerReport;
				if(result!=null)
				{
					WorkerReportDialog.ShowDialog(this,result,_worker as IDebugLogProvider);
				}
			}
		}

		public bool IsRunning
		{
			get
			{
				return _worker.IsBusy;
			}
		}

		public int ProgressPercentage
		{
			get
			{
				return _progressPercentage;
			}
			set
			{
				if(_progressPercentage!=value)
				{
					_progressPercentage=value;
					progressBar.Value=_progressPercentage;
					_host.NotifyProgressChanged();
				}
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
		/// Folder only or text only is shown as is, and both together become, for example, "Inbox -
		/// Copying". When both are null the label is left unchanged.
		/// </summary>
		private void UpdateStatus()
		{
			if(_cancelling)
			{
				return;
			}

			if(_statusFolder!=null && _statusText==null)
			{
				lblStatus.Text=_statusFolder;
			}
			else if(_statusFolder==null && _statusText!=null)
			{
				lblStatus.Text=_statusText;
			}
			else if(_statusFolder!=null && _statusText!=null)
			{
				lblStatus.Text=_statusFolder+" - "+_statusText;
			}
		}

		private void managedWorker_StatusTextChanged(object sender,StatusTextEventArgs e)
		{
			if(_statusText!=e.StatusText)
			{
				_statusText=e.StatusText;
				UpdateStatus();
			}
		}

		private void managedWorker_ProgressChanged(object sender,ProgressChangedEventArgs e)
		{
			ProgressPercentage=e.ProgressPercentage;
		}

		/// <summary>
		/// Notification types not listed here are ignored.
		/// </summary>
		private void managedWorker_Notification(object sender,NotificationEventArgs e)
		{
			switch(e.Type)
			{
				case NotificationType.SetTitle:
					lblTitle.Text=e.DetailStr;
					break;

				case NotificationType.SetCurrentFolder:
					if(_statusFolder!=e.DetailStr)
					{
						_statusFolder=e.DetailStr;
						UpdateStatus();
					}
					break;

				case NotificationType.IncrementItemsProcessed:
					_statItemsProcessed++;
					UpdateStatistics();
					break;

				case NotificationType.IncrementItemsArchived:
					_statItemsArchived++;
					UpdateStatistics();
					break;
			}
		}

		/// <summary>
		/// The processed count is always shown, and the archived count is added only when above
		/// zero. For example, 3 processed and 0 archived gives the processed text followed by a
		/// period.
		/// </summary>
		private void UpdateStatistics()
		{
			string statsLine=SRUI.WorkerStatItemsProcessed(_statItemsProcessed); // always show
			if(_statItemsArchived>0)
			{
				statsLine=statsLine+" "+SRUI.WorkerStatItemsArchived(_statItemsArchived);
			}

			lblStatistics.Text=statsLine+".";
		}

		/// <summary>
		/// The field is set to -1 directly, bypassing the setter, so the bar's Value is never
		/// assigned -1; the bar is hidden and the host is notified by hand. The icon choice matches
		/// the server row's mapping.
		/// </summary>
		private void managedWorker_Completed(object sender,CompletedEventArgs e)
		{
			if(_worker.DebugLogOutput is DebugLogFile)
			{
				((DebugLogFile)_worker.DebugLogOutput).Close();
			}

			WorkerResult result=e.Result;
			if(result.Type==ManagedWorkerResultType.Succeeded)
			{
				pictureBox.Image=Resources.Icons.Tick16;
			}
			else if(result.Type==ManagedWorkerResultType.Cancelled || result.Type==ManagedWorkerResultType.CompletedWithWarnings)
			{
				pictureBox.Image=IconHelper.GetSmallBitmap(MessageBoxIcon.Warning);
			}
			else
			{
				pictureBox.Image=IconHelper.GetSmallBitmap(MessageBoxIcon.Error);
			}

			_progressPercentage=-1;
			_host.NotifyProgressChanged();
			progressBar.Hide();

			lblStatus.Text=ResultFormatter.Format(e.Result.Type);
			lblAction.Text=SRUI.WorkerControllerUIDetails;
			lblAction.Show();

			_host.NotifyWorkerCompleted();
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

		
		/// <summary>
		/// The highlight is a light blue background, and white otherwise.
		/// </summary>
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

		#region Profile status

		/// <summary>
		/// Clears the progress of the first entry matching this control's profile ID; nothing
		/// changes when there is no ID or no match.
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
		/// Only the designer components are disposed here. Worker cleanup runs in
		/// TaskControl_Disposed.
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
		/// Designer layout matching the server row; its texts come from the WorkerControllerUI_
		/// resource prefix.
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
			this.localizer.ResourcePrefix = "WorkerControllerUI_";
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
			// WorkerControllerUI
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
			this.Name = "WorkerControllerUI";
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
