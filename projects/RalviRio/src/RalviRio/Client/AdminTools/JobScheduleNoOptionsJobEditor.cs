/*
 * Lets the user edit only the name of a scheduled job that needs no other settings. Setting Job
 * copies the job's name into the text box. Reading Job writes the edited text back onto the held
 * job and returns it, so the setter must run first. CheckValidity refuses a blank name.
 */
using System.Windows.Forms;
using RalviRio.Common;
using RalviRio.Controls;

namespace RalviRio.Client.AdminTools
{
	/// <summary>
	/// Editor for editing job details of jobs that don't have any options.
	/// </summary>
	public class JobScheduleNoOptionsJobEditor : MSUserControl, IJobSchedulerEditor
	{
		#region Members

		private ScheduledJob _job;

		private char? _profileType;

		private System.ComponentModel.IContainer components = null;
		private FormLocalizer localizer;
		private GroupLabel grpTask;
		private MSLabel lblTaskName;
		private MSTextBox edtTaskName;
		private MSLabel lblPrefix;
		#endregion

		#region Construction / Destruction

		/// <summary>
		/// Constructor
		/// </summary>
		public JobScheduleNoOptionsJobEditor()
		{
			InitializeComponent();

			// Runs after InitializeComponent, which sets the resource prefix and resource names
			// the localizer uses to look up texts.
			localizer.Execute(GetType().Assembly);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#endregion

		#region Properties

		/// <summary>
		/// <see cref="IJobSchedulerEditor.Job"/>
		/// </summary>
		public ScheduledJob Job
		{
			get
			{
				// The name is refreshed on every read, so a job read without calling CheckValidity
				// first can carry a blank name.
				_job.Name = edtTaskName.Text;
				return _job;
			}

			set
			{
				_job = value;
				edtTaskName.Text = _job.Name;
			}
		}


		/// <summary>
		/// <see cref="IJobSchedulerEditor.ProfileType"/>
		/// </summary>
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

		#endregion

		#region Methods

		/// <summary>
		/// <see cref="IJobSchedulerEditor.CheckValidity"/>
		/// </summary>
		public bool CheckValidity()
		{
			if (string.IsNullOrWhiteSpace(edtTaskName.Text))
			{
				MessageReporter.Information(this, StringResources.JobSchedulerDlgNameMissing);
				return false;
			}
			return true;
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.localizer = new FormLocalizer(this.components);
			this.grpTask = new RalviRio.Controls.GroupLabel();
			this.lblTaskName = new RalviRio.Controls.MSLabel();
			this.edtTaskName = new RalviRio.Controls.MSTextBox();
			this.lblPrefix = new RalviRio.Controls.MSLabel();
			((System.ComponentModel.ISupportInitialize)(this.localizer)).BeginInit();
			this.SuspendLayout();
			// 
			// localizer
			// 
			this.localizer.ResourcePrefix = "JobScheduleNoOptionsJobEditor_";
			this.localizer.ResourceSource = "RalviRio.Client.AdminTools.UI";
			// 
			// grpTask
			// 
			this.grpTask.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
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
			this.edtTaskName.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.edtTaskName.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
			this.edtTaskName.Location = new System.Drawing.Point(169, 7);
			this.edtTaskName.Name = "edtTaskName";
			this.localizer.SetPropertyName(this.edtTaskName, "");
			this.localizer.SetResourceName(this.edtTaskName, "");
			this.edtTaskName.Size = new System.Drawing.Size(340, 21);
			this.edtTaskName.TabIndex = 46;
			// 
			// lblPrefix
			// 
			this.lblPrefix.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.lblPrefix.Location = new System.Drawing.Point(80, 65);
			this.lblPrefix.Name = "lblPrefix";
			this.localizer.SetPropertyName(this.lblPrefix, "");
			this.localizer.SetResourceName(this.lblPrefix, "Explanation");
			this.lblPrefix.Size = new System.Drawing.Size(429, 30);
			this.lblPrefix.TabIndex = 57;
			// 
			// JobScheduleNoOptionsJobEditor
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.Controls.Add(this.lblPrefix);
			this.Controls.Add(this.grpTask);
			this.Controls.Add(this.lblTaskName);
			this.Controls.Add(this.edtTaskName);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.Name = "JobScheduleNoOptionsJobEditor";
			this.localizer.SetPropertyName(this, "");
			this.localizer.SetResourceName(this, "");
			this.Size = new System.Drawing.Size(538, 136);
			((System.ComponentModel.ISupportInitialize)(this.localizer)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
