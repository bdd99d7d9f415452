/*
 * Edits a scheduled job that verifies the archive stores, mapping one checkbox onto an optional
 * includeIndexes argument of the job's command line. The Job setter stores the record and fills
 * the name box and checkbox from the record's action. The Job getter writes both back into that
 * same record and returns it, so the setter must run before the getter is read. CheckValidity only
 * requires a non-blank task name.
 */
using RalviRio.Common.Dialogs;
using RalviRio.Controls;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace RalviRio.Client.AdminTools
{
	/// <summary>Job scheduler profile editor extension panel to edit a <c>JobScheduleVerifyStoresEditor</c> job record.</summary>
	public class JobScheduleVerifyStoresEditor : MSUserControl, IJobSchedulerEditor
	{

		private char? walkerType;

		private ScheduledJob _job;

		/// <summary>
		///  Creates an instance
		/// </summary>
		public JobScheduleVerifyStoresEditor()
		{
			InitializeComponent();
			localizer.Execute(GetType().Assembly);
			_ = UiSelfTest.__UISelfTestContext;
		}

		/// <summary>
		/// Gets or sets the job record to edit.
		/// </summary>
		public ScheduledJob Job
		{
			// Rebuilds the action from scratch on every read, so arguments in the loaded action
			// other than includeIndexes are not carried over. The argument is written only when
			// the box is unchecked; a checked box leaves it out and relies on the server default
			// of including indexes.
			get
			{
				_job.Name = edtTaskName.Text;
				var commandLine = CommandLineBuilder.Command(KnownJobsMapping.GetCommandForKnownJob(KnownJobsMapping.KnownJob.VerifyStores));

				if (!chkIncludeIndexes.Checked)
				{
					commandLine.Add("includeIndexes", false);
				}

				_job.Action = commandLine.ToString();
				return _job;
			}
			set
			{
				_job = value;
				edtTaskName.Text = _job.Name;
				chkIncludeIndexes.Checked = ExtractIncludeIndexes(_job.Action);
			}
		}

		/// <summary>
		/// Reads includeIndexes from an action. Anything that is not a verify-stores command gives
		/// false, and a verify-stores command without the argument gives true. Otherwise the
		/// argument's value decides.
		/// </summary>
		private bool ExtractIncludeIndexes(string action)
		{
			var knownJob = KnownJobsMapping.ExtractValidatedCommandFromCommandLine(action);
			if (knownJob != KnownJobsMapping.KnownJob.VerifyStores)
			{
				return false;
			}

			// Everything after the first space is treated as the argument list. An action with no
			// space yields an empty list and so the default true.
			var delimiterIndex = action.IndexOf(' ');
			var arguments = string.Empty;
			if (delimiterIndex >= 0)
			{
				arguments = action.Substring(delimiterIndex + 1);
			}

			var argParser = new CommandArguments(arguments);

			foreach (var argumentName in argParser.ArgumentNames)
			{
				if (argumentName == "includeIndexes")
				{
					return ArgumentToBool(argParser[argumentName]);
				}
			}

			return true; // server side default
		}

		/// <summary>
		/// An empty value counts as true. Only the exact lowercase words true and false are
		/// accepted, and any other text throws out of the Job setter.
		/// </summary>
		private bool ArgumentToBool(string argument)
		{
			if (string.IsNullOrEmpty(argument))
			{
				return true; // default for argument "includeIndexes" is true.
			}

			switch (argument)
			{
				case "true":
					return true;

				case "false":
					return false;

				default:
					throw new Exception("Invalid boolean value.");
			}
		}

		#region IJobSchedulerEditor Members

		/// <summary>
		/// Gets or sets the type of profile to select for the targeted profile combo box.
		/// </summary>
		public char? ProfileType
		{
			get { return walkerType; }
			set { walkerType = value; }
		}

		/// <summary>
		/// Checks whether the entered values are valid.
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

		#endregion IJobSchedulerEditor Members

		#region Component Designer generated code

		/// <summary>
		/// Releases unmanaged and - optionally - managed resources.
		/// </summary>
		/// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			this.localizer = new FormLocalizer(this.components);
			this.grpTask = new RalviRio.Controls.GroupLabel();
			this.lblTaskName = new RalviRio.Controls.MSLabel();
			this.edtTaskName = new RalviRio.Controls.MSTextBox();
			this.lblPrefix = new RalviRio.Controls.MSLabel();
			this.chkIncludeIndexes = new RalviRio.Controls.MSCheckBox();
			((System.ComponentModel.ISupportInitialize)(this.localizer)).BeginInit();
			this.SuspendLayout();
			// 
			// localizer
			// 
			this.localizer.ResourcePrefix = "JobScheduleVerifyStoresEditor_";
			this.localizer.ResourceSource = "RalviRio.Client.AdminTools.UI";
			// 
			// grpTask
			// 
			this.grpTask.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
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
			this.lblTaskName.Size = new System.Drawing.Size(47, 13);
			this.lblTaskName.TabIndex = 51;
			// 
			// edtTaskName
			// 
			this.edtTaskName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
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
			this.lblPrefix.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.lblPrefix.Location = new System.Drawing.Point(80, 65);
			this.lblPrefix.Name = "lblPrefix";
			this.localizer.SetPropertyName(this.lblPrefix, "");
			this.localizer.SetResourceName(this.lblPrefix, "Explanation");
			this.lblPrefix.Size = new System.Drawing.Size(429, 30);
			this.lblPrefix.TabIndex = 57;
			// 
			// chkIncludeIndexes
			// 
			this.chkIncludeIndexes.AutoSize = true;
			this.chkIncludeIndexes.Location = new System.Drawing.Point(83, 100);
			this.chkIncludeIndexes.Name = "chkIncludeIndexes";
			this.localizer.SetPropertyName(this.chkIncludeIndexes, "");
			this.localizer.SetResourceName(this.chkIncludeIndexes, "JobIncludeIndexes");
			this.chkIncludeIndexes.Size = new System.Drawing.Size(127, 17);
			this.chkIncludeIndexes.TabIndex = 58;
			this.chkIncludeIndexes.UseVisualStyleBackColor = true;
			// 
			// JobScheduleVerifyStoresEditor
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.Controls.Add(this.chkIncludeIndexes);
			this.Controls.Add(this.lblPrefix);
			this.Controls.Add(this.grpTask);
			this.Controls.Add(this.lblTaskName);
			this.Controls.Add(this.edtTaskName);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.Name = "JobScheduleVerifyStoresEditor";
			this.localizer.SetPropertyName(this, "");
			this.localizer.SetResourceName(this, "");
			this.Size = new System.Drawing.Size(538, 136);
			((System.ComponentModel.ISupportInitialize)(this.localizer)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		private System.ComponentModel.IContainer components;

		private FormLocalizer localizer;

		private MSLabel lblTaskName;

		private MSTextBox edtTaskName;

		private GroupLabel grpTask;

		private MSLabel lblPrefix;

		private MSCheckBox chkIncludeIndexes;

		#endregion Component Designer generated code
	}
}
