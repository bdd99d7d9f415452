/*
 * Edits a scheduled backup job: a task name, a target folder on the server and a flag to leave out
 * search indexes. The Job setter reads the path and flag from the stored action, and the getter
 * rebuilds the action with the path quoted and the flag always written. The folder can be typed,
 * with invalid path characters blocked per keystroke, or picked from a server-side folder browser.
 * CheckValidity tests the name and the path syntax, and finally tries a write on the server.
 */
using RalviRio.Common.Dialogs;
using RalviRio.Controls;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace RalviRio.Client.AdminTools
{
	/// <summary>Job scheduler profile editor extension panel to edit a <c>JobScheduleBackupEditor</c> job record.</summary>
	public class JobScheduleBackupEditor : MSUserControl, IJobSchedulerEditor
	{
		private ScheduledJob _job;

		/// <summary>
		///  Creates an instance
		/// </summary>
		public JobScheduleBackupEditor()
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
			get
			{
				_job.Name = edtTaskName.Text;
				_job.Action = CommandLineBuilder.Command(KnownJobsMapping.GetCommandForKnownJob(KnownJobsMapping.KnownJob.CreateBackup))
					.AddQuoted("path", NormalizePath(edtTargetDirectory.Text))
					.Add("excludeSearchIndexes", chkExcludeIndexes.Checked)
					.ToString();
				return _job;
			}
			set
			{
				_job = value;

				edtTaskName.Text = _job.Name;

				// The getter stores the path quoted, so quotes and surrounding spaces are stripped
				// again before display.
				edtTargetDirectory.Text = NormalizePath(ExtractTargetDirectory(_job.Action));

				// A missing excludeSearchIndexes parameter reads as false, so indexes are
				// included.
				chkExcludeIndexes.Checked = CommandLineParser.ExtractOptionalParameterValue
					(_job.Action, "excludeSearchIndexes", false);
			}
		}

		/// <summary>
		/// Removes spaces and double quotes from both ends only. For example, quote, space,
		/// D:\Backup, space, quote becomes D:\Backup. Null or empty input gives an empty string.
		/// </summary>
		private string NormalizePath(string path)
		{
			if (!string.IsNullOrEmpty(path))
			{
				return path.Trim(new[] { ' ', '\"' });
			}

			return string.Empty;
		}

		#region IJobSchedulerEditor Members

		/// <summary>
		/// Gets or sets the type of profile to select for the targeted profile combo box.
		/// </summary>
		public char? ProfileType
		{
			get;
			set;
		}

		/// <summary>
		/// Any action that is not a backup command yields an empty path.
		/// </summary>
		private string ExtractTargetDirectory(string action)
		{
			var commandLine = KnownJobsMapping.ExtractValidatedCommandFromCommandLine(action);
			if (commandLine != KnownJobsMapping.KnownJob.CreateBackup)
			{
				return string.Empty;
			};

			return CommandLineParser.ExtractParameterValue(action, "path");
		}

		private void btnBrowseTargetDirectory_Click(object sender, EventArgs e)
		{
			// A null result means the dialog was cancelled, and the current text is kept.
			var selectedDir = ServerFolderBrowserDialog.ShowDialog(this, StringResources.BackupBrowseTargetDirectory, false, NormalizePath(edtTargetDirectory.Text));
			if (selectedDir != null)
			{
				edtTargetDirectory.Text = selectedDir;
			}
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

			var normalizedPath = NormalizePath(edtTargetDirectory.Text);
			if (!ImageListFactory.Validate(PathHelper2.IsValidPathInput(normalizedPath, false), edtTargetDirectory))
			{
				MessageReporter.Error(this, StringResources.NoValidAbsolutePath(normalizedPath));
				return false;
			}

			try
			{
				// The server attempts a write in the folder; any exception means the folder could
				// not be written.
				ClientContext.Current.Intf.FileSystemTestWrite(normalizedPath);
			}
			catch (Exception)
			{
				// Instead of rejecting the folder, the panel asks the user and returns their
				// answer, so an unwritable folder can still be saved.
				return MessageReporter.Confirm(this, StringResources.JobSchedulerDlgInvalidTargetDirectory);
			}

			return true;
		}

		private void edtTargetDirectory_KeyPress(object sender, KeyPressEventArgs e)
		{
			// Control characters such as Tab, Return and Backspace pass through, so navigation and
			// editing still work.
			if (char.IsControl(e.KeyChar))
			{
				return; // Must not touch special keys such as TAB or RETURN.
			}
			if (e.KeyChar.ToString().IndexOfAny(System.IO.Path.GetInvalidPathChars()) != -1)
			{
				e.Handled = true; // This key must not be sent to the control.
			}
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
			this.edtTargetDirectory = new RalviRio.Controls.MSTextBox();
			this.btnBrowseTargetDirectory = new RalviRio.Controls.MSButton();
			this.lblTargetDirectory = new RalviRio.Controls.MSLabel();
			this.lblPrefix = new RalviRio.Controls.MSLabel();
			this.chkExcludeIndexes = new RalviRio.Controls.MSCheckBox();
			((System.ComponentModel.ISupportInitialize)(this.localizer)).BeginInit();
			this.SuspendLayout();
			// 
			// localizer
			// 
			this.localizer.ResourcePrefix = "JobScheduleBackupEditor_";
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
			this.lblTaskName.Size = new System.Drawing.Size(50, 13);
			this.lblTaskName.TabIndex = 51;
			// 
			// edtTaskName
			// 
			this.edtTaskName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.edtTaskName.CueBanner = null;
			this.edtTaskName.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
			this.edtTaskName.Location = new System.Drawing.Point(169, 7);
			this.edtTaskName.Name = "edtTaskName";
			this.localizer.SetPropertyName(this.edtTaskName, "");
			this.localizer.SetResourceName(this.edtTaskName, "");
			this.edtTaskName.Size = new System.Drawing.Size(340, 21);
			this.edtTaskName.TabIndex = 46;
			// 
			// edtTargetDirectory
			// 
			this.edtTargetDirectory.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.edtTargetDirectory.CueBanner = null;
			this.edtTargetDirectory.Location = new System.Drawing.Point(169, 99);
			this.edtTargetDirectory.Name = "edtTargetDirectory";
			this.localizer.SetPropertyName(this.edtTargetDirectory, "");
			this.localizer.SetResourceName(this.edtTargetDirectory, "");
			this.edtTargetDirectory.Size = new System.Drawing.Size(295, 21);
			this.edtTargetDirectory.TabIndex = 53;
			this.edtTargetDirectory.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.edtTargetDirectory_KeyPress);
			// 
			// btnBrowseTargetDirectory
			// 
			this.btnBrowseTargetDirectory.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnBrowseTargetDirectory.BackColor = System.Drawing.SystemColors.Control;
			this.btnBrowseTargetDirectory.Location = new System.Drawing.Point(472, 97);
			this.btnBrowseTargetDirectory.Name = "btnBrowseTargetDirectory";
			this.localizer.SetPropertyName(this.btnBrowseTargetDirectory, "");
			this.localizer.SetResourceName(this.btnBrowseTargetDirectory, "");
			this.btnBrowseTargetDirectory.Size = new System.Drawing.Size(37, 23);
			this.btnBrowseTargetDirectory.TabIndex = 54;
			this.btnBrowseTargetDirectory.Text = "...";
			this.btnBrowseTargetDirectory.UseVisualStyleBackColor = true;
			this.btnBrowseTargetDirectory.Click += new System.EventHandler(this.btnBrowseTargetDirectory_Click);
			// 
			// lblTargetDirectory
			// 
			this.lblTargetDirectory.AutoSize = true;
			this.lblTargetDirectory.Location = new System.Drawing.Point(80, 102);
			this.lblTargetDirectory.Name = "lblTargetDirectory";
			this.localizer.SetPropertyName(this.lblTargetDirectory, "");
			this.localizer.SetResourceName(this.lblTargetDirectory, "TargetDirectory");
			this.lblTargetDirectory.Size = new System.Drawing.Size(99, 13);
			this.lblTargetDirectory.TabIndex = 55;
			// 
			// lblPrefix
			// 
			this.lblPrefix.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.lblPrefix.Location = new System.Drawing.Point(80, 65);
			this.lblPrefix.Name = "lblPrefix";
			this.localizer.SetPropertyName(this.lblPrefix, "");
			this.localizer.SetResourceName(this.lblPrefix, "Explanation");
			this.lblPrefix.Size = new System.Drawing.Size(429, 29);
			this.lblPrefix.TabIndex = 56;
			// 
			// chkExcludeIndexes
			// 
			this.chkExcludeIndexes.AutoSize = true;
			this.chkExcludeIndexes.Location = new System.Drawing.Point(169, 130);
			this.chkExcludeIndexes.Name = "chkExcludeIndexes";
			this.localizer.SetPropertyName(this.chkExcludeIndexes, "");
			this.localizer.SetResourceName(this.chkExcludeIndexes, "JobExcludeIndexes");
			this.chkExcludeIndexes.Size = new System.Drawing.Size(135, 17);
			this.chkExcludeIndexes.TabIndex = 59;
			this.chkExcludeIndexes.UseVisualStyleBackColor = true;
			// 
			// JobScheduleBackupEditor
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.Controls.Add(this.chkExcludeIndexes);
			this.Controls.Add(this.lblPrefix);
			this.Controls.Add(this.btnBrowseTargetDirectory);
			this.Controls.Add(this.grpTask);
			this.Controls.Add(this.lblTaskName);
			this.Controls.Add(this.edtTaskName);
			this.Controls.Add(this.edtTargetDirectory);
			this.Controls.Add(this.lblTargetDirectory);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.Name = "JobScheduleBackupEditor";
			this.localizer.SetPropertyName(this, "");
			this.localizer.SetResourceName(this, "");
			this.Size = new System.Drawing.Size(538, 155);
			((System.ComponentModel.ISupportInitialize)(this.localizer)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		private System.ComponentModel.IContainer components;

		private FormLocalizer localizer;

		private MSLabel lblTaskName;

		private MSTextBox edtTaskName;

		private GroupLabel grpTask;

		private MSTextBox edtTargetDirectory;
		private MSButton btnBrowseTargetDirectory;
		private MSLabel lblTargetDirectory;
		private MSLabel lblPrefix;
		private MSCheckBox chkExcludeIndexes;

		#endregion Component Designer generated code
	}
}
