/*
 * Keeps a newest-first list of job controls, for local workers and for server workers that are
 * already running, in a scrolling panel, and lays the panel out again after every change. Each job
 * reports back through IWorkerListener. A progress change recomputes one average over the running
 * jobs for the window's taskbar button, and a completion is passed on to the host listener.
 * Starting a job for a profile that is already running only highlights the existing entry.
 * Finished entries stay until the list is cleared, and the window refuses to close while any job
 * still runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using RalviRio.Controls;
using RalviRio.Core;

namespace RalviRio.Common.WorkerUI
{
    internal sealed class WorkerManagerUI : MSForm, IWorkerListener
    {
        /// <summary>
        /// Receives the completion notices forwarded by NotifyWorkerCompleted; only the second
        /// constructor sets it.
        /// </summary>
        private readonly IWorkerCompletionListener _host;
        private IContainer components;
        private ModuleCommandPane moduleCommandPane1;
        private MSButton btnClearList;
        private Panel container;
        private ResourceLocalizer localizer;
        private MSButton btnClose;

        /// <summary>
        /// Job controls, newest at index 0; every entry must implement IWorker, since every loop
        /// here casts to it.
        /// </summary>
        public List<Control> _tasks = new List<Control>();
        /// <summary>
        /// Last average sent to the taskbar, or -1 when none is shown; because it starts at -1, a
        /// first result of -1 makes no taskbar call.
        /// </summary>
        private int _progressPercentage = -1;

        public WorkerManagerUI()
        {
            this.InitializeComponent();
            this.localizer.Execute(this.GetType().Assembly);
        }

        public WorkerManagerUI(IWorkerCompletionListener host)
            : this()
        {
            this._host = host;
        }

        public void StartTask(ProfileWorker worker, long? profileID)
        {
            // Falls der zu startende Auftrag bereits ausgeführt wird, diesen nur hervorheben und die Arbeit hier abbrechen
            if (profileID != null)
            {
                // A null profileID skips this check and always starts a new job; only running jobs
                // count, so a finished job for the same profile does not block a restart.
                for (int i = _tasks.Count - 1; i >= 0; i--)
                {
                    var task = (IWorker)_tasks[i];
                    if (task.IsRunning)
                    {
                        if (task.ProfileID != null)
                        {
                            if (task.ProfileID.Value == profileID.Value)
                            {
                                this.Highlight(task);
                                return;
                            }
                        }
                    }
                }
            }

            var taskController = new WorkerControllerUI(this, worker, profileID);
            // Inserting at 0 keeps the newest job at the top, and the layout runs before
            // StartWorker so the new control is placed before its worker is started.
            _tasks.Insert(0, taskController);
            ImageListFactory.AlignControlsVertically(this.container, _tasks);
            taskController.StartWorker();
        }

        public void RegisterRunningServerWorker(MSBinaryString serverWorkerID, long? profileID)
        {
            // Unlike StartTask, there is no duplicate check and nothing is started here; the entry
            // only tracks the job identified by serverWorkerID.
            var taskController = new ServerWorkerControllerUI(this, serverWorkerID, profileID);
            _tasks.Insert(0, taskController);
            ImageListFactory.AlignControlsVertically(this.container, _tasks);
        }

        public void ClearList()
        {
            // Walking backwards lets RemoveAt drop entries without shifting the ones still to
            // visit; running jobs are kept.
            for (int i = _tasks.Count - 1; i >= 0; i--)
            {
                var controller = _tasks[i];
                if (!((IWorker)controller).IsRunning)
                {
                    controller.Dispose();
                    _tasks.RemoveAt(i);
                }
            }
            ImageListFactory.AlignControlsVertically(this.container, _tasks);
        }

        public int GetRunningTasksCount()
        {
            var count = 0;
            for (int i = _tasks.Count - 1; i >= 0; i--)
            {
                if (((IWorker)_tasks[i]).IsRunning)
                {
                    count++;
                }
            }

            return count;
        }

        private void btnClearList_Click(object sender, EventArgs e)
        {
            this.ClearList();
        }

        private void TaskManagerForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closing is blocked while any job runs, whatever the reason for the close.
            e.Cancel = GetRunningTasksCount() > 0;
            if (e.Cancel)
            {
                MessageDisplay.Error(this, SRUI.WorkerManagerCantCloseWindow);
            }
        }

        public void NotifyWorkerCompleted()
        {
            if (_host != null)
            {
                _host.NotifyWorkerCompleted();
            }
        }

        public void NotifyProgressChanged()
        {
            UpdateProgressPercentage();
        }

        private void UpdateProgressPercentage()
        {
            // Averages only the running jobs that report a percentage; -1 marks a job without one,
            // and that job is left out. Example: 40 and 71 give 111 / 2 = 55 by integer division.
            var processedItemsSum = 0;
            var numWorkersRunning = 0;
            for (int i = _tasks.Count - 1; i >= 0; i--)
            {
                IWorker taskController = (IWorker)_tasks[i];
                if (taskController.IsRunning)
                {
                    if (taskController.ProgressPercentage != -1)
                    {
                        numWorkersRunning++;
                        processedItemsSum += taskController.ProgressPercentage;
                    }
                }
            }

            int progressPercentage;
            // With no job reporting, -1 makes the taskbar show no progress.
            if (numWorkersRunning == 0)
            {
                progressPercentage = -1;
            }
            else
            {
                progressPercentage = processedItemsSum / numWorkersRunning;
            }

            // The taskbar is touched only when the average changes, so repeated reports at the
            // same value make no taskbar calls.
            if (_progressPercentage != progressPercentage)
            {
                _progressPercentage = progressPercentage;

                if (_progressPercentage >= 0 && _progressPercentage <= 100)
                {
                    // Prozent ans Windows Panel melden
                    BrowserLauncher.SetWindowTaskbarProgress(this, (ulong)_progressPercentage, 100);
                    // sicherstellen, daß die Prozentmarke auch als Prozente angezeigt wird
                    BrowserLauncher.SetWindowsTaskbarProgressBarState(this.Handle, TaskbarProgressState.Normal);

                }
                else
                {
                    // sicherstellen, daß die Prozentmarke nicht angezeigt wird
                    BrowserLauncher.SetWindowsTaskbarProgressBarState(this.Handle, TaskbarProgressState.NoProgress);

                }
            }
        }

        public void Highlight(IWorker task)
        {
            for (var i = _tasks.Count - 1; i >= 0; i--)
            {
                var t = (IWorker)_tasks[i];
                // Matches by reference, so passing null, as the panel's MouseDown does, clears
                // every highlight.
                if (ReferenceEquals(task, t))
                {
                    t.Highlight(true);
                }
                else
                {
                    t.Highlight(false);
                }
            }
        }

        private void container_MouseDown(object sender, MouseEventArgs e)
        {
            this.Highlight(null);
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        public void PostProcessProfileStatusList(ProfileStatus[] profileStatusList)
        {
            // Passes the status list to every entry, finished ones included.
            foreach (var task in this._tasks)
            {
                ((IWorker)task).PostProcessProfileStatusList(profileStatusList);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.components != null)
                {
                    this.components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new Container();
            this.moduleCommandPane1 = new ModuleCommandPane();
            this.btnClearList = new MSButton();
            this.container = new Panel();
            this.localizer = new ResourceLocalizer(this.components);
            this.btnClose = new MSButton();
            this.moduleCommandPane1.SuspendLayout();
            ((ISupportInitialize)this.localizer).BeginInit();
            this.SuspendLayout();
            // 
            // moduleCommandPane1
            // 
            this.moduleCommandPane1.Controls.Add(this.btnClose);
            this.moduleCommandPane1.Controls.Add(this.btnClearList);
            this.moduleCommandPane1.Dock = DockStyle.Bottom;
            this.moduleCommandPane1.Location = new Point(0, 222);
            this.moduleCommandPane1.Name = "moduleCommandPane1";
            this.localizer.SetPropertyName(this.moduleCommandPane1, "");
            this.localizer.SetResourceName(this.moduleCommandPane1, "");
            this.moduleCommandPane1.Size = new Size(484, 40);
            this.moduleCommandPane1.TabIndex = 2;
            // 
            // btnClearList
            // 
            this.btnClearList.Location = new Point(13, 9);
            this.btnClearList.Name = "btnClearList";
            this.localizer.SetPropertyName(this.btnClearList, "");
            this.localizer.SetResourceName(this.btnClearList, "ClearList");
            this.btnClearList.Size = new Size(80, 23);
            this.btnClearList.TabIndex = 0;
            this.btnClearList.UseVisualStyleBackColor = true;
            this.btnClearList.Click += new EventHandler(this.btnClearList_Click);
            // 
            // container
            // 
            this.container.AutoScroll = true;
            this.container.BackColor = Color.White;
            this.container.Dock = DockStyle.Fill;
            this.container.Location = new Point(0, 0);
            this.container.Name = "container";
            this.localizer.SetPropertyName(this.container, "");
            this.localizer.SetResourceName(this.container, "");
            this.container.Size = new Size(484, 222);
            this.container.TabIndex = 3;
            this.container.MouseDown += new MouseEventHandler(this.container_MouseDown);
            // 
            // localizer
            // 
            this.localizer.ResourcePrefix = "WorkerManagerUI_";
            this.localizer.ResourceSource = "RalviRio.Common.UI";
            // 
            // btnClose
            // 
            this.btnClose.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnClose.Location = new Point(391, 9);
            this.btnClose.Name = "btnClose";
            this.localizer.SetPropertyName(this.btnClose, "");
            this.localizer.SetResourceName(this.btnClose, "Close");
            this.btnClose.Size = new Size(80, 23);
            this.btnClose.TabIndex = 1;
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new EventHandler(this.btnClose_Click);
            // 
            // WorkerManagerUI
            // 
            this.AutoScaleDimensions = new SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.ClientSize = new Size(484, 262);
            this.Controls.Add(this.container);
            this.Controls.Add(this.moduleCommandPane1);
            this.Name = "WorkerManagerUI";
            this.localizer.SetPropertyName(this, "");
            this.localizer.SetResourceName(this, "DialogTitle");
            this.FormClosing += new FormClosingEventHandler(this.TaskManagerForm_FormClosing);
            this.moduleCommandPane1.ResumeLayout(false);
            ((ISupportInitialize)this.localizer).EndInit();
            this.ResumeLayout(false);
        }
    }
}
