/*
 * Lets a user edit the name and action text of a scheduled job in two text boxes. Assigning Job
 * fills the boxes from the job object, and reading Job writes the edited text back into that same
 * object. CheckValidity rejects blank input with a message before the job is used, and ProfileType
 * is only stored.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using RalviRio.Controls;

namespace RalviRio.Client.AdminTools
{
    public class JobScheduleCustomJobEditor : MSUserControl, IJobSchedulerEditor
    {
        private ScheduledJob _job;
        private char? _profileType;
        private IContainer components;
        private FormLocalizer localizer;
        private GroupLabel grpTask;
        private MSLabel lblTaskName;
        private MSTextBox edtTaskName;
        private MSLabel lblTaskAction;
        private MSTextBox edtTaskAction;
        private MSLabel lblPrefix;

        public JobScheduleCustomJobEditor()
        {
            // The localizer is created inside InitializeComponent, so this call must come before
            // Execute.
            InitializeComponent();
            localizer.Execute(GetType().Assembly);
            _ = UiSelfTest.__UISelfTestContext;
        }

        public ScheduledJob Job
        {
            // This updates and returns the object passed to the setter, so the setter must run
            // first or _job is null here.
            get
            {
                _job.Name = edtTaskName.Text;
                _job.Action = edtTaskAction.Text;
                return _job;
            }
            set
            {
                _job = value;
                edtTaskName.Text = _job.Name;
                edtTaskAction.Text = _job.Action;
            }
        }

        public char? ProfileType
        {
            get
            {
                return _profileType;
            }
            set
            {
                _profileType = value;
            }
        }

        /// <summary>
        /// The name is checked first, so when both boxes are blank only the name message appears;
        /// whitespace-only text counts as blank.
        /// </summary>
        public bool CheckValidity()
        {
            if (string.IsNullOrWhiteSpace(edtTaskName.Text))
            {
                MessageReporter.Information(this, StringResources.JobSchedulerDlgNameMissing);
                return false;
            }
            if (string.IsNullOrWhiteSpace(edtTaskAction.Text))
            {
                MessageReporter.Information(this, StringResources.JobSchedulerDlgActionMissing);
                return false;
            }
            return true;
        }

        protected override void Dispose(bool disposing)
        {
            // components owns the localizer, so disposing it also disposes the localizer.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.localizer = new FormLocalizer(this.components);
            this.grpTask = new RalviRio.Controls.GroupLabel();
            this.lblTaskName = new RalviRio.Controls.MSLabel();
            this.edtTaskName = new RalviRio.Controls.MSTextBox();
            this.lblTaskAction = new RalviRio.Controls.MSLabel();
            this.edtTaskAction = new RalviRio.Controls.MSTextBox();
            this.lblPrefix = new RalviRio.Controls.MSLabel();
            ((System.ComponentModel.ISupportInitialize)(this.localizer)).BeginInit();
            this.SuspendLayout();
            // 
            // localizer
            // 
            this.localizer.ResourcePrefix = "JobScheduleCustomJobEditor_";
            this.localizer.ResourceSource = "RalviRio.Client.AdminTools.UI";
            // 
            // grpTask
            // 
            this.grpTask.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)); 

            this.grpTask.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.grpTask.Location = new System.Drawing.Point(80, 35);
            this.grpTask.Name = "grpTask";
            this.localizer.SetPropertyName(this.grpTask, "");
            this.localizer.SetResourceName(this.grpTask, "Job");
            this.grpTask.Size = new System.Drawing.Size(444, 20);
            this.grpTask.TabIndex = 45;
            // 
            // lblTaskName
            // 
            this.lblTaskName.AutoSize = true;
            this.lblTaskName.Location = new System.Drawing.Point(80, 10);
            this.lblTaskName.Name = "lblTaskName";
            this.localizer.SetPropertyName(this.lblTaskName, "");
            this.localizer.SetResourceName(this.lblTaskName, "Name");
            this.lblTaskName.Size = new System.Drawing.Size(38, 13);
            this.lblTaskName.TabIndex = 51;
            // 
            // edtTaskName
            // 
            this.edtTaskName.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)); 

            this.edtTaskName.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.edtTaskName.Location = new System.Drawing.Point(169, 7);
            this.edtTaskName.Name = "edtTaskName";
            this.localizer.SetPropertyName(this.edtTaskName, "");
            this.localizer.SetResourceName(this.edtTaskName, "");
            this.edtTaskName.Size = new System.Drawing.Size(340, 21);
            this.edtTaskName.TabIndex = 46;
            // 
            // lblTaskAction
            // 
            this.lblTaskAction.AutoSize = true;
            this.lblTaskAction.Location = new System.Drawing.Point(80, 102);
            this.lblTaskAction.Name = "lblTaskAction";
            this.localizer.SetPropertyName(this.lblTaskAction, "");
            this.localizer.SetResourceName(this.lblTaskAction, "Action");
            this.lblTaskAction.Size = new System.Drawing.Size(40, 13);
            this.lblTaskAction.TabIndex = 50;
            // 
            // edtTaskAction
            // 
            this.edtTaskAction.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)); 

            this.edtTaskAction.BackColor = System.Drawing.SystemColors.Window;
            this.edtTaskAction.Location = new System.Drawing.Point(169, 98);
            this.edtTaskAction.Name = "edtTaskAction";
            this.localizer.SetPropertyName(this.edtTaskAction, "");
            this.localizer.SetResourceName(this.edtTaskAction, "");
            this.edtTaskAction.Size = new System.Drawing.Size(340, 20);
            this.edtTaskAction.TabIndex = 47;
            // 
            // lblPrefix
            // 
            this.lblPrefix.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)); 

            this.lblPrefix.Location = new System.Drawing.Point(80, 65);
            this.lblPrefix.Name = "lblPrefix";
            this.localizer.SetPropertyName(this.lblPrefix, "");
            this.localizer.SetResourceName(this.lblPrefix, "Explanation");
            this.lblPrefix.Size = new System.Drawing.Size(429, 30);
            this.lblPrefix.TabIndex = 57;
            // 
            // JobScheduleCustomJobEditor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.lblPrefix);
            this.Controls.Add(this.grpTask);
            this.Controls.Add(this.lblTaskName);
            this.Controls.Add(this.edtTaskName);
            this.Controls.Add(this.lblTaskAction);
            this.Controls.Add(this.edtTaskAction);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "JobScheduleCustomJobEditor";
            this.localizer.SetPropertyName(this, "");
            this.localizer.SetResourceName(this, "");
            this.Size = new System.Drawing.Size(538, 136);
            ((System.ComponentModel.ISupportInitialize)(this.localizer)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
