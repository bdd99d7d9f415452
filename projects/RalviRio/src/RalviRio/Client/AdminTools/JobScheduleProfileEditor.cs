/*
 * Edits a scheduled job that runs one server-side profile, chosen from a combo box filled from a
 * profile list loaded once in the constructor. The Job setter parses the profile id out of the
 * action and decides whether to list entry-search profiles (type E) or all others. It then binds
 * and preselects the combo and records whether the id matched a known profile. While the task name
 * still equals the last name taken from a profile, changing the selection renames the task to
 * follow it. CheckValidity should pass before Job is read, because the getter casts the selected
 * value to long.
 */
using RalviRio.Common.Dialogs;
using RalviRio.Controls;
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace RalviRio.Client.AdminTools
{
	/// <summary>Job scheduler profile editor extension panel to edit a <c>JobScheduleProfileEditor</c> job record.</summary>
	public class JobScheduleProfileEditor : MSUserControl, IJobSchedulerEditor
	{
		/// <summary>
		/// Loaded once per panel. It stays null under the UI self-test context, so Job and
		/// CheckValidity need a real application context.
		/// </summary>
		private ProfileList profiles;

		#region private variables

		private ScheduledJob _job;
		private char? walkerType;
		private bool isKnownProfile;

		#endregion private variables

		/// <summary>
		/// Last task name copied from a profile; the name follows the combo only while the text box
		/// still holds exactly this value.
		/// </summary>
		private string currentName = string.Empty;

		/// <summary>Creates an instance.</summary>
		public JobScheduleProfileEditor()
		{
			InitializeComponent();
			localizer.Execute(GetType().Assembly);

			if (UiSelfTest.__UISelfTestContext)
			{
				return; // Do not initialize controls.
			}

			profiles = ClientContext.Current.Intf.ProfileList(null, null);
		}

		/// <summary>
		/// Gets or sets the job record to edit.
		/// </summary>
		public ScheduledJob Job
		{
			get
			{
				_job.Name = edtTaskName.Text;
				_job.Action = CommandLineBuilder.Command(KnownJobsMapping.GetCommandForKnownJob(KnownJobsMapping.KnownJob.RunProfile)).Add("id", (long)cmbProfile.SelectedValue).ToString();
				return _job;
			}
			set
			{
				_job = value;

				// An explicit ProfileType of E always wins. When ProfileType is null, the type of
				// the matched profile decides. Every other case lists the non-E profiles and sets
				// ProfileType to I.
				bool isEntrySearch = false;
				ProfileInfo currentProfile = null;
				var profileId = ExtractProfileID(_job.Action);

				if (ProfileType == 'E')
				{
					isEntrySearch = true;
				}
				if (profileId != null)
				{
					currentProfile = (profiles.FirstOrDefault(x => x.ProfileID == profileId));
				}

				IsKnownProfile = (currentProfile != null);
				if (currentProfile != null)
				{
					if (ProfileType == null)
					{
						isEntrySearch = (currentProfile.Type == 'E');
					}
				}

				if (isEntrySearch)
				{
					// Only profiles with a non-empty ServerSideExecution are offered, and both
					// lists are sorted by name.
					cmbProfile.DataSource = profiles.Where(x => x.Type == 'E' && !string.IsNullOrEmpty(x.ServerSideExecution)).OrderBy(x => x.Name).ToList();
					ProfileType = 'E';
				}
				else
				{
					cmbProfile.DataSource = profiles.Where(x => x.Type != 'E' && !string.IsNullOrEmpty(x.ServerSideExecution)).OrderBy(x => x.Name).ToList();
					ProfileType = 'I';
				}
				cmbProfile.ValueMember = "ProfileID";
				cmbProfile.DisplayMember = "Name";

				if (currentProfile != null)
				{
					cmbProfile.SelectedItem = currentProfile;
					// The name starts following the combo only when the job's name equals its
					// profile's name, so a custom name is kept.
					if (currentProfile.Name == _job.Name)
					{
						this.currentName = currentProfile.Name;
					}
				}
				else
				{
					cmbProfile.SelectedItem = null;
				}

				// An empty job name leaves whatever the text box already holds.
				if (!string.IsNullOrEmpty(_job.Name))
				{
					edtTaskName.Text = _job.Name;
				}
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
		/// Extracts the profile ID from the specified action string extracted from the job scheduling data base.
		/// </summary>
		/// <param name="action">The action containing a command line invoking a profile.</param>
		/// <returns>Returns the profile ID or null if there is no profile ID in the action.</returns>
		private static long? ExtractProfileID(string action)
		{
			var commandName = KnownJobsMapping.ExtractValidatedCommandFromCommandLine(action);
			if (commandName != KnownJobsMapping.KnownJob.RunProfile)
			{
				return null;
			}

			long id;
			// A missing or non-numeric id parameter gives null, just as a different command does.
			if (long.TryParse(CommandLineParser.ExtractParameterValue(action, "id"), out id))
			{
				return id;
			}

			return null;
		}

		private void cmbProfile_SelectedValueChanged(object sender, EventArgs e)
		{
			// Example: currentName and the box both hold Daily, and choosing Weekly sets both to
			// Weekly. If the user had typed Nightly instead, the box no longer matches and
			// selection changes leave it alone.
			if (currentName == edtTaskName.Text)
			{
				edtTaskName.Text = cmbProfile.Text;
				this.currentName = edtTaskName.Text;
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

			if (string.IsNullOrWhiteSpace(cmbProfile.Text))
			{
				MessageReporter.Information(this, StringResources.JobSchedulerDlgMissingProfile);
				return false;
			}

			// Looks the selection up again in the loaded list so that its ServerSideExecution can
			// be read.
			var selectedProfile = profiles.FirstOrDefault(x => x.ProfileID == (long)cmbProfile.SelectedValue);
			if (selectedProfile == null)
			{
				MessageReporter.Information(this, StringResources.JobSchedulerDlgMissingProfile);
				return false;
			}
			var profileAction = ServerSideExecution2.Deserialize(selectedProfile.ServerSideExecution);
			// An automatic profile only triggers a notice; the job is still accepted.
			if (profileAction.Automatic)
			{
				MessageReporter.Information(this, StringResources.JobSchedulerDlgAutomaticProfile);
			}
			return true;
		}

		/// <summary>
		/// Gets or sets whether a matching profile was found for the job record.
		/// </summary>
		public bool IsKnownProfile
		{
			get { return isKnownProfile; }
			set { isKnownProfile = value; }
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
			this.lblAvailableProfiles = new RalviRio.Controls.MSLabel();
			this.cmbProfile = new RalviRio.Controls.MSComboBox();
			((System.ComponentModel.ISupportInitialize)(this.localizer)).BeginInit();
			this.SuspendLayout();
			// 
			// localizer
			// 
			this.localizer.ResourcePrefix = "JobScheduleProfileEditor_";
			this.localizer.ResourceSource = "RalviRio.Client.AdminTools.UI";
			// 
			// grpTask
			// 
			this.grpTask.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.grpTask.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
			this.grpTask.Location = new System.Drawing.Point(80, 35);
			this.grpTask.Name = "grpTask";
			this.localizer.SetPropertyName(this.grpTask, "");
			this.localizer.SetResourceName(this.grpTask, "Profiles");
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
			this.lblPrefix.Size = new System.Drawing.Size(429, 29);
			this.lblPrefix.TabIndex = 56;
			// 
			// lblAvailableProfiles
			// 
			this.lblAvailableProfiles.AutoSize = true;
			this.lblAvailableProfiles.Location = new System.Drawing.Point(80, 102);
			this.lblAvailableProfiles.Name = "lblAvailableProfiles";
			this.localizer.SetPropertyName(this.lblAvailableProfiles, "");
			this.localizer.SetResourceName(this.lblAvailableProfiles, "Profile");
			this.lblAvailableProfiles.Size = new System.Drawing.Size(39, 13);
			this.lblAvailableProfiles.TabIndex = 55;
			// 
			// cmbProfile
			// 
			this.cmbProfile.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.cmbProfile.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbProfile.FormattingEnabled = true;
			this.cmbProfile.Location = new System.Drawing.Point(169, 98);
			this.cmbProfile.Name = "cmbProfile";
			this.localizer.SetPropertyName(this.cmbProfile, "");
			this.localizer.SetResourceName(this.cmbProfile, "Profiles");
			this.cmbProfile.Size = new System.Drawing.Size(340, 21);
			this.cmbProfile.TabIndex = 57;
			this.cmbProfile.SelectedValueChanged += new System.EventHandler(this.cmbProfile_SelectedValueChanged);
			// 
			// JobScheduleProfileEditor
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.Controls.Add(this.cmbProfile);
			this.Controls.Add(this.lblPrefix);
			this.Controls.Add(this.lblAvailableProfiles);
			this.Controls.Add(this.grpTask);
			this.Controls.Add(this.lblTaskName);
			this.Controls.Add(this.edtTaskName);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.Name = "JobScheduleProfileEditor";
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

		private MSLabel lblAvailableProfiles;
		private MSComboBox cmbProfile;

		#endregion Component Designer generated code
	}
}
