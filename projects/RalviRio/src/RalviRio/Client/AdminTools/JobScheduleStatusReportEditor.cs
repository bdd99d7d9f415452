/*
 * Edits a scheduled status-report job whose settings are stored as parameters in the job's Action
 * command line. Setting Job fills the name box, selects the date-range entry that matches the
 * timespan parameter, moves timeZoneId onto the schedule and shows the recipients. Reading Job
 * rebuilds Action from those controls and returns the held job, so the setter must run first.
 * CheckValidity requires a name and non-blank addresses that all pass the e-mail check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using RalviRio.Common;
using RalviRio.Controls;

namespace RalviRio.Client.AdminTools
{
	/// <summary>
	/// Editor for editing job details of status report jobs
	/// </summary>
	public class JobScheduleStatusReportEditor : MSUserControl, IJobSchedulerEditor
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
		private MSLabel lblType;
		private MSLabel lblAddresses;
		private MSTextBox edtAddresses;
		private MSComboBox cmbDateRange;

		#endregion
		
		#region Construction / Destruction

		/// <summary>
		/// Constructor
		/// </summary>
		public JobScheduleStatusReportEditor()
		{
			InitializeComponent();

			localizer.Execute(GetType().Assembly);

			// Under the UI self-test context the date-range list stays empty.
			if (UiSelfTest.__UISelfTestContext) return;

			// Items follow the order of ValuesForStatusReports, so a combo index is also the index
			// GetStatusReportParamValue takes.
			cmbDateRange.Items.AddRange(DateRangeConverter.ValuesForStatusReports.Select(d => DateRangeConverter.Format(d)).ToArray());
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
				_job.Name = edtTaskName.Text;
				// Addresses are split on commas and rejoined with commas, so the stored list is
				// rebuilt from its separated parts.
				var recipients = TextNormalizer.SafeJoin(TextNormalizer.SafeSplit(edtAddresses.Text, ','), ',', true);
				var timespan = DateRangeConverter.GetStatusReportParamValue(cmbDateRange.SelectedIndex);
				var timezoneid = _job.JobSchedule.TimeZoneID;

				_job.Action = CommandLineBuilder.Command(KnownJobsMapping.GetCommandForKnownJob(KnownJobsMapping.KnownJob.SendStatusReport))
					.Add("timespan", timespan)
					.AddQuoted("timeZoneId", timezoneid)
					.AddQuoted("recipients", recipients)
					.ToString();

				return _job;
			}

			set
			{
				_job = value;
				
				edtTaskName.Text = _job.Name;

				// A missing timespan falls back to the value for StatusReportDefaultIndex, and the
				// result is lower-cased before the exact comparison below.
				var paramValue = CommandLineParser.ExtractOptionalParameterValue(_job.Action, "timespan", DateRangeConverter.GetStatusReportParamValue(DateRangeConverter.StatusReportDefaultIndex)).ToLowerInvariant();
				// If no entry matches, index 0 is selected, not StatusReportDefaultIndex.
				int index = 0;
				for (int i = 0; i < DateRangeConverter.ValuesForStatusReports.Length; i++)
				{
					if (paramValue == DateRangeConverter.GetStatusReportParamValue(i))
					{
						index = i;
						break;
					}
				}
				cmbDateRange.SelectedIndex = index;

				// Defaults to the local time zone, and the getter reads this schedule value back
				// when it rebuilds Action.
				_job.JobSchedule.TimeZoneID = CommandLineParser.ExtractOptionalParameterValue(_job.Action, "timeZoneId", TimeZoneInfo.Local.Id);
				edtAddresses.Text = CommandLineParser.ExtractOptionalParameterValue(_job.Action, "recipients", "");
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

			if (string.IsNullOrWhiteSpace(edtAddresses.Text))
			{
				MessageReporter.Information(this, StringResources.JobSchedulerDlgNoEmailAddresses);
				return false;
			}

			bool allAddressesAreValid = true;
			try
			{
				// The code treats an ArgumentOutOfRangeException from this split, which runs the
				// e-mail check on each item, as an invalid address.
				TextNormalizer.SafeSplit(edtAddresses.Text, ',', item => EmailValidator.IsEmailAddress(item));
			}
			catch (ArgumentOutOfRangeException)
			{
				allAddressesAreValid = false;
			}
			if (!allAddressesAreValid)
			{
				MessageReporter.Information(this, StringResources.JobSchedulerDlgInvalidEmailAddresses);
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
			this.lblType = new RalviRio.Controls.MSLabel();
			this.lblAddresses = new RalviRio.Controls.MSLabel();
			this.edtAddresses = new RalviRio.Controls.MSTextBox();
			this.cmbDateRange = new RalviRio.Controls.MSComboBox();
			((System.ComponentModel.ISupportInitialize)(this.localizer)).BeginInit();
			this.SuspendLayout();
			// 
			// localizer
			// 
			this.localizer.ResourcePrefix = "JobScheduleStatusReportsEditor_";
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
			this.lblTaskName.Size = new System.Drawing.Size(50, 13);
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
			this.edtTaskName.TabIndex = 0;
			// 
			// lblPrefix
			// 
			this.lblPrefix.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.lblPrefix.Location = new System.Drawing.Point(80, 65);
			this.lblPrefix.Name = "lblPrefix";
			this.localizer.SetPropertyName(this.lblPrefix, "");
			this.localizer.SetResourceName(this.lblPrefix, "Explanation");
			this.lblPrefix.Size = new System.Drawing.Size(429, 29);
			this.lblPrefix.TabIndex = 56;
			// 
			// lblType
			// 
			this.lblType.AutoSize = true;
			this.lblType.Location = new System.Drawing.Point(80, 103);
			this.lblType.Name = "lblType";
			this.localizer.SetPropertyName(this.lblType, "");
			this.localizer.SetResourceName(this.lblType, "Type");
			this.lblType.Size = new System.Drawing.Size(47, 13);
			this.lblType.TabIndex = 57;
			// 
			// lblAddresses
			// 
			this.lblAddresses.AutoSize = true;
			this.lblAddresses.Location = new System.Drawing.Point(80, 134);
			this.lblAddresses.Name = "lblAddresses";
			this.localizer.SetPropertyName(this.lblAddresses, "");
			this.localizer.SetResourceName(this.lblAddresses, "Addresses");
			this.lblAddresses.Size = new System.Drawing.Size(73, 13);
			this.lblAddresses.TabIndex = 58;
			// 
			// edtAddresses
			// 
			this.edtAddresses.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.edtAddresses.Location = new System.Drawing.Point(169, 131);
			this.edtAddresses.Name = "edtAddresses";
			this.localizer.SetPropertyName(this.edtAddresses, "");
			this.localizer.SetResourceName(this.edtAddresses, "");
			this.edtAddresses.Size = new System.Drawing.Size(340, 21);
			this.edtAddresses.TabIndex = 2;
			// 
			// cmbDateRange
			// 
			this.cmbDateRange.DropDownHeight = 200;
			this.cmbDateRange.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbDateRange.DropDownWidth = 50;
			this.cmbDateRange.IntegralHeight = false;
			this.cmbDateRange.Location = new System.Drawing.Point(169, 100);
			this.cmbDateRange.Name = "cmbDateRange";
			this.localizer.SetPropertyName(this.cmbDateRange, "");
			this.localizer.SetResourceName(this.cmbDateRange, "");
			this.cmbDateRange.Size = new System.Drawing.Size(114, 21);
			this.cmbDateRange.TabIndex = 1;
			// 
			// JobScheduleStatusReportEditor
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.Controls.Add(this.cmbDateRange);
			this.Controls.Add(this.edtAddresses);
			this.Controls.Add(this.lblType);
			this.Controls.Add(this.lblPrefix);
			this.Controls.Add(this.grpTask);
			this.Controls.Add(this.edtTaskName);
			this.Controls.Add(this.lblAddresses);
			this.Controls.Add(this.lblTaskName);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.Name = "JobScheduleStatusReportEditor";
			this.localizer.SetPropertyName(this, "");
			this.localizer.SetResourceName(this, "");
			this.Size = new System.Drawing.Size(538, 155);
			((System.ComponentModel.ISupportInitialize)(this.localizer)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
