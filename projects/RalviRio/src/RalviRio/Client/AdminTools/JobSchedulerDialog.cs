/*
 * Shows a modal dialog for creating or editing a scheduled job, pairing a job-specific editor
 * chosen from the job's command line with a shared schedule editor. Show builds the dialog,
 * supplies a default daily job when none is given, picks the editor through GetEditorFromJob,
 * resizes the form to fit it, and reopens the dialog until the user cancels or reading Job
 * succeeds. Setting Job picks the header icon, which for profile jobs reads the editor's
 * ProfileType, so editor must be assigned first. Reading Job merges the editor's job with the
 * schedule editor's schedule.
 */
using System;
using System.Windows.Forms;
using RalviRio.Controls;

namespace RalviRio.Client.AdminTools
{
	[HelpTopic("job_jobs")]
	public partial class JobSchedulerDialog : MSForm
	{
		#region Private Members

		private IJobSchedulerEditor editor;
		private JobScheduleScheduleEditor scheduleEditor;
		private ScheduledJob _job;

		#endregion Private Members

		#region Construction / Destruction

		/// <summary>
		/// Returns true and replaces job only when the user confirms with OK; a null job is
		/// replaced by the new default through ref even if the user then cancels.
		/// </summary>
		public static bool Show(IWin32Window owner, ref ScheduledJob job, string title, string info, bool showCustomEditor = false, char? profileType = null)
		{
			using (JobSchedulerDialog dlg = new JobSchedulerDialog())
			{
				dlg.Text = title;
				dlg.lblTitle.Text = info;

				if (job == null)
				{
					job = new ScheduledJob();
					job.JobSchedule = new JobSchedule { Kind = RalviRio.Common.Types.ScheduleKind.Daily, Enabled = true, TimeZoneID = TimeZoneInfo.Local.Id };
					job.Owner = ClientContext.Current.UserName;
				}

				//NOTE: the editor will dermine if a custom editor should be used
				dlg.editor = GetEditorFromJob(job, showCustomEditor, profileType);
				dlg.editor.Job = job;

				dlg.Job = job;

				Control editorControl = dlg.editor as Control;
				editorControl.Dock = DockStyle.Fill;

				// Resizes the form by the gap between the editor's own height and the host
				// panel's, read before the editor is docked into it; an editor 200 high in the
				// 136-high panel adds 64 pixels.
				dlg.Height = dlg.Height + editorControl.Height - dlg.pnlEditorHost.Height;
				dlg.pnlEditorHost.Controls.Add(editorControl);

				dlg.scheduleEditor = new JobScheduleScheduleEditor();
				dlg.scheduleEditor.Job = job;
				dlg.scheduleEditor.Dock = DockStyle.Fill;
				dlg.pnlScheduleHost.Controls.Add(dlg.scheduleEditor);

				while (true)
				{
					// A form shown with ShowDialog is hidden, not disposed, on close, so the same
					// dialog can be shown again with its edits intact.
					DialogResult dr = dlg.ShowDialog(owner);
					if (dr != DialogResult.OK) return false;

					try
					{
						// Reading Job queries both editors and may throw; the error is reported
						// and the loop reopens the dialog instead of returning.
						job = dlg.Job;
						break;
					}
					catch (Exception ex)
					{
						MessageReporter.Exception(owner, ex);
					}
				}

				return true;
			}
		}

		/// <summary>
		/// Falls back to the custom editor when one is requested, when the command line fails
		/// validation, or when the job is not recognised.
		/// </summary>
		private static IJobSchedulerEditor GetEditorFromJob(ScheduledJob job, bool showCustomEditor, char? profileType)
		{
			IJobSchedulerEditor ret;
			if (showCustomEditor)
			{
				ret = new JobScheduleCustomJobEditor();
			}
			else if (!KnownJobsMapping.ValidateCommandLine(job.Action))
			{
				ret = new JobScheduleCustomJobEditor();
			}
			else
			{
				var dsiteJobType = KnownJobsMapping.ExtractValidatedCommandFromCommandLine(job.Action);
				switch (dsiteJobType)
				{
					case KnownJobsMapping.KnownJob.CreateBackup:
						ret = new JobScheduleBackupEditor();
						break;

					case KnownJobsMapping.KnownJob.RunProfile:
						// This instance only probes whether the profile exists when no profileType
						// was passed; a missing profile gives a warning and the custom editor.
						var runEditor = new JobScheduleProfileEditor();
						ret = new JobScheduleProfileEditor();
						if (!profileType.HasValue)
						{
							runEditor.Job = job;
							if (runEditor.IsKnownProfile == false)
							{
								string profileIdString = CommandLineParser.ExtractParameterValue(job.Action, "id");
								MessageReporter.Warning(null, StringResources.JobSchedulerDlgWarningNonExistingProfile(profileIdString));
								ret = new JobScheduleCustomJobEditor();
								break;
							}
						}
						break;

					case KnownJobsMapping.KnownJob.VerifyStores:
						ret = new JobScheduleVerifyStoresEditor();
						break;

					case KnownJobsMapping.KnownJob.MaintainFileSystemDatabases:
					case KnownJobsMapping.KnownJob.RebuildSelectedStoreIndexes:
					case KnownJobsMapping.KnownJob.DirectorySync:
					case KnownJobsMapping.KnownJob.ProcessRetentionPolicies:
						ret = new JobScheduleNoOptionsJobEditor();
						break;

					case KnownJobsMapping.KnownJob.SendStatusReport:
						ret = new JobScheduleStatusReportEditor();
						break;

					default:
						ret = new JobScheduleCustomJobEditor();
						break;
				}
			}
			// A passed profile type overrides the editor's own; otherwise the editor keeps
			// whatever it set itself.
			if (profileType.HasValue) { ret.ProfileType = profileType; }
			return ret;
		}

		#endregion Construction / Destruction

		#region Public Members

		private void SetImagefromJob(ScheduledJob job)
		{
			var dsiteJobType = KnownJobsMapping.ExtractValidatedCommandFromCommandLine(job.Action);
			switch (dsiteJobType)
			{
				case KnownJobsMapping.KnownJob.CreateBackup:
					picture.Image = Resources.Icons.Backup48;
					break;

				case KnownJobsMapping.KnownJob.MaintainFileSystemDatabases:
					picture.Image = Resources.Icons.DataGear48;
					break;

				case KnownJobsMapping.KnownJob.RebuildSelectedStoreIndexes:
					picture.Image = Resources.Icons.RebuildIndex48;
					break;

				case KnownJobsMapping.KnownJob.VerifyStores:
					picture.Image = Resources.Icons.DataVerify48;
					break;

				case KnownJobsMapping.KnownJob.RunProfile:
					if (editor != null)
					{
						if (editor.ProfileType.HasValue == true)
						{
							// 'E' selects the export icon; any other profile type gets the import
							// icon.
							if (editor.ProfileType.Value == 'E')
							{
								picture.Image = Resources.Icons.Export48;
							}
							else	//import
							{
								picture.Image = Resources.Icons.Import48;
							}
						}
						else
						{
							picture.Image = Resources.Icons.Clock48;
						}
					}
					else
					{
						picture.Image = Resources.Icons.Clock48;
					}
					break;

				case KnownJobsMapping.KnownJob.DirectorySync:
					picture.Image = Resources.Icons.DirectorySync48;
					break;

				case KnownJobsMapping.KnownJob.SendStatusReport:
					picture.Image = Resources.Icons.StatusReport48;
					break;

				case KnownJobsMapping.KnownJob.ProcessRetentionPolicies:
					picture.Image = Resources.Icons.SymbolParagraph48;
					break;

				default:
					picture.Image = Resources.Icons.Clock48;
					break;
			}
		}

		public JobSchedulerDialog()
		{
			InitializeComponent();
			localizer.Execute(GetType().Assembly);
			_ = UiSelfTest.__UISelfTestContext;
		}

		public ScheduledJob Job
		{
			get
			{
				// Each read copies the editor's current job into _job and attaches the schedule
				// editor's current schedule.
				_job = editor.Job;
				_job.JobSchedule = scheduleEditor.Schedule;
				return _job;
			}
			set
			{
				_job = value;
				// For profile jobs the icon depends on editor, so editor must already be set.
				SetImagefromJob(_job);
			}
		}

		#endregion Public Members

		#region Eventhandler

		private void btnOk_Click(object sender, System.EventArgs e)
		{
			// The schedule editor is checked only after the job editor passes; on any failure the
			// dialog stays open.
			if (editor.CheckValidity() == false) return;
			if (scheduleEditor.CheckValidity() == false) return;
			DialogResult = DialogResult.OK;
		}

		private void btnHelp_Click(object sender, EventArgs e)
		{
			HelpRequester.ProcessHelpRequest(this);
		}

		#endregion Eventhandler
	}
}
