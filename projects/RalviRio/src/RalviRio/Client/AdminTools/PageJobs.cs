/*
 * A WinForms admin page for scheduled jobs. It fetches job statuses from
 * ClientContext.Current.Intf, shows them in a sortable grid, and keeps a details pane for a single
 * selected job. From the grid, its context menu and the top drop-down buttons, the user can
 * create, edit, run, cancel, enable or disable, rename, re-own, delete, cut, copy and paste jobs.
 * Initialize is called after construction: it builds the progress-frame image list, loads the
 * profile list and fills the grid through DoRefresh and RefreshGrid. RefreshGrid stores the
 * fetched list in _statusList, which selection lookups, row updates and unique-name generation all
 * read. Two timers keep the view live: one re-fetches statuses off the UI thread, and one advances
 * the running-job animation and repaints the rows and the pane.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using RalviRio.Client.MasterTree;
using RalviRio.Common.Dialogs;
using RalviRio.Common.Progress;
using RalviRio.Common.Types;
using RalviRio.Controls;
using RalviRio.Resources;

namespace RalviRio.Client.AdminTools
{
	[HelpTopic("job_jobs")]
	public class PageJobs : MSUserControl, IPage
	{
		/// <summary>
		/// Clipboard format name for serialized job bytes. miPasteJob_Click and UpdateContextMenu
		/// look the format up by the same literal value, so all three must change together.
		/// </summary>
		private const string clipboardFormatId = "RalviRioJobV1";

		/// <summary>
		/// DPI-scaled x position of the first visible top-menu drop-down button, used by
		/// LayoutTopMenu.
		/// </summary>
		private int topMenuLeft = DpiScaler.Apply(84);
		/// <summary>
		/// DPI-scaled gap that LayoutTopMenu places between consecutive visible drop-down buttons.
		/// </summary>
		private int topMenuButtonHorizontalPadding = DpiScaler.Apply(6);
		/// <summary>
		/// Small row icons for the grid. Their order must match the indices returned by
		/// ImageIndexFromJob: 0 clock, 1 backup, 2 data gear, 3 verify, 4 rebuild index, 5 import,
		/// 6 export, 7 directory sync, 8 status report, 9 paragraph.
		/// </summary>
		private ImageList ilJobs;
		/// <summary>
		/// The three create-job drop-down buttons, in the left-to-right order that LayoutTopMenu
		/// packs them.
		/// </summary>
		private MSButton[] topMenuButtons;
		private IPageHost host;
		/// <summary>
		/// Index of the animation frame shown as the state image of running rows. The progress
		/// timer advances it and wraps it by the frame count.
		/// </summary>
		private int _currentProgressIndicatorImageIndex;
		/// <summary>
		/// Index of the sort column within the current layout. The same number means different
		/// columns in the full and compact views: for example, 2 is Owner in the full view but
		/// Schedule in the compact view.
		/// </summary>
		private int _currentSortColumn;
		private bool _currentSortDesc;
		/// <summary>
		/// One bitmap per frame of the animated progress image, which serves as the grid's state
		/// image list.
		/// </summary>
		private ImageList _progressStateImages;
		/// <summary>
		/// Profile list loaded once in Initialize. Icon choice and IsExportJob use it to tell
		/// export profiles from import profiles by their type character.
		/// </summary>
		private ProfileList _profileList;
		/// <summary>
		/// Last status list shown in the grid. Selection lookups, UpdateListViewItemsCallback,
		/// CreateUniqueJobName and column re-sorting all read it.
		/// </summary>
		private JobStatusCollection _statusList;
		/// <summary>
		/// The job currently rendered in the right pane. UpdateInfoContainer compares against it to
		/// avoid rebuilding the pane on every timer tick.
		/// </summary>
		private JobStatus rightPaneJobStatus;
		/// <summary>
		/// Set while an asynchronous status fetch is in flight, so overlapping timer ticks return
		/// instead of issuing a second fetch.
		/// </summary>
		private bool isRefreshing;
		private IContainer components;
		private MSButton btnRefresh;
		private MSButton btnCopyToClipboard;

		private MSLabel lblHelpText;

		private FormLocalizer localizer;

		private Panel pnlGridContainer;

		private SimpleDataGrid gridJobs;

		private Panel pnlMainContainer;

		private Panel pnlRecentTasks;

		private PictureBox pictureBox;

		private PictureBox progressIndicator;

		private Timer timerProgressIndicator;

		private Timer timerStatusRefresh;

		private GroupLabel lblJobs;
		private GroupLabel lblCreateJobs;

		private Panel profileInfoContainer;

		private MSButton btnJobAllResults;

		private MSButton btnJobRun;

		private MSLabel lblJobLastRun;

		private MSButton btnJobLastResultDetails;

		private GroupLabel lblJobLastRunTitle;

		private MSLabel lblJobStatus;

		private GroupLabel lblJobStatusTitle;

		private MSButton btnJobCommands;

		private MSButton btnJobProperties;

		private GroupLabel lblJobSummaryTitle;

		private MSLabel lblJobName;

		private PictureBox picProfile32px;

		private Panel pnlJobSummary;

		private MSCheckBox chkAllRows;

		private Panel pnlRight;

		private MSButton btnStorageJobs;

		private ContextMenuStrip cmStorageJobs;

		private MSButton btnMiscJobs;

		private ContextMenuStrip cmMiscJobs;

		private ToolStripMenuItem miBackup;

		private ToolStripSeparator miSeparator1;

		private ToolStripMenuItem miMaintenance;

		private ToolStripMenuItem miRebuildIndex;

		private ToolStripMenuItem miVerifyStore;

		private MSButton btnProfileJobs;
		private ContextMenuStrip cmProfileJobs;
		private ToolStripMenuItem miArchiving;
		private ToolStripMenuItem miExporting;
		private ToolStripMenuItem miDirectorySync;

		private MSButton btnJobCancel;

		private ContextMenuStrip cmJobs;
		private ToolStripMenuItem miStartNow, miCancelJob;
		private ToolStripSeparator miSeparator2;
		private ToolStripMenuItem miActivateJob;
		private ToolStripSeparator miSeparator3;
		private ToolStripMenuItem miCutJob, miCopyAction, miPasteJob, miDeleteJob;
		private ToolStripSeparator miSeparator4;
		private ToolStripMenuItem miRename, miChangeOwner, miChangeSchedule;

		private ToolStripMenuItem miSendStatusReport;
		private ToolStripMenuItem miCreate;
		private ToolStripMenuItem miProcessRetentionPolicies;

		/// <summary>
		/// Page host, passed on to the results dialog that ShowRecentResults opens.
		/// </summary>
		public IPageHost Host
		{
			get
			{
				return this.host;
			}
			set
			{
				this.host = value;
			}
		}

		public PageJobs()
		{
			this.InitializeComponent();
			// Icon order here defines the image indices that ImageIndexFromJob returns, so an
			// insertion shifts every later index.
			this.ilJobs = ImageListFactory.CreateSmallImageList(new[] {
				Icons.Clock16,
				Icons.Backup16,
				Icons.DataGear16,
				Icons.DataVerify16,
				Icons.RebuildIndex16,
				Icons.Import16,
				Icons.Export16,
				Icons.DirectorySync16,
				Icons.StatusReport16,
				Icons.SymbolParagraph16
			});
			this.ilJobs.TransparentColor = Color.Transparent;
			this.gridJobs.SmallImageList = this.ilJobs;
			// Applies localized resources from this assembly to the designer-created controls,
			// using the prefix and source set in InitializeComponent.
			this.localizer.Execute(base.GetType().Assembly);
			this.topMenuButtons = new[]
			{
				this.btnStorageJobs,
				this.btnProfileJobs,
				this.btnMiscJobs
			};
			_ = UiSelfTest.__UISelfTestContext;
		}

		/// <summary>
		/// Second-stage setup, called after construction. It prepares the animation frames, loads
		/// profiles, fills the grid and then sets column widths, context-menu state and the
		/// top-menu layout.
		/// </summary>
		public void Initialize()
		{
			Image image = this.progressIndicator.Image;
			// An animated image exposes only its active frame. Each frame is therefore selected in
			// turn and copied into its own Bitmap, so the frames can live in an ImageList.
			int frameCount = image.GetFrameCount(FrameDimension.Time);
			var images = new Bitmap[frameCount];
			for (int i = 0; i != frameCount; i++)
			{
				image.SelectActiveFrame(FrameDimension.Time, i);
				images[i] = new Bitmap(image);
			}
			// Frames become 16-pixel state images, so a frame number equals its state image index.
			this._progressStateImages = ImageListFactory.CreateImageList(16, Padding.Empty, images);
			this.gridJobs.StateImageList = this._progressStateImages;
			// Profiles are loaded before DoRefresh because ImageIndexFromJob needs them to pick
			// import or export icons while rows are built.
			this._profileList = ClientContext.Current.Intf.ProfileList(null, null);
			this.DoRefresh();
			this.SetColumnWidth();
			this.UpdateContextMenu();
			this.LayoutTopMenu();
		}

		/// <summary>
		/// Hides storage menu items in the service-provider edition, and hides exporting and
		/// retention items when the user's IsCloudArchiveAdmin flag is set. It then shows each
		/// drop-down button only if the button has no drop-down or has visible items, and packs the
		/// visible buttons left to right.
		/// </summary>
		private void LayoutTopMenu()
		{
			bool isServiceProvider = ClientContext.Current.ProductType == ProductType.ServiceProviderEdition;
			bool isOnPremisesTenant = ClientContext.Current.UserInfo.IsCloudArchiveAdmin;
			this.miBackup.Visible = !isServiceProvider;
			this.miMaintenance.Visible = !isServiceProvider;
			this.miRebuildIndex.Visible = !isServiceProvider;
			this.miVerifyStore.Visible = !isServiceProvider;
			this.miExporting.Visible = !isOnPremisesTenant;
			this.miProcessRetentionPolicies.Visible = !isOnPremisesTenant;
			MSButton visibleDropDown = null;
			foreach (var dropDown in this.topMenuButtons)
			{
				if (dropDown.DropDown == null || dropDown.HasVisibleDropDownItems)
				{
					dropDown.Visible = true;
					// The first visible button starts at topMenuLeft and each later one starts
					// after the previous one's right edge plus padding. For example, if Storage
					// has no visible items, Profile moves to topMenuLeft and Misc follows Profile.
					dropDown.Left = visibleDropDown == null ? this.topMenuLeft : visibleDropDown.Right + this.topMenuButtonHorizontalPadding;
					visibleDropDown = dropDown;
				}
				else
				{
					dropDown.Visible = false;
				}
			}
		}

		private void DoRefresh()
		{
			this.DoRefresh(null);
		}
		/// <summary>
		/// Fetches a fresh status list synchronously on the UI thread and rebuilds the grid. A
		/// non-null id is selected afterwards; with null, no selection is applied explicitly.
		/// </summary>
		private void DoRefresh(long? selectJobid)
		{
			RefreshGrid(ClientContext.Current.Intf.JobStatusList(), selectJobid);
		}

		/// <summary>
		/// Keeps the current selection only when exactly one row is selected, because
		/// GetSelectedJobStatus returns null otherwise. The selection is resolved against the old
		/// _statusList before RefreshGrid replaces it.
		/// </summary>
		private void RefreshGrid(JobStatusCollection statusList)
		{
			var id = this.GetSelectedJobStatus();
			this.RefreshGrid(statusList, id == null ? (long?)null : id.JobID);
		}


		/// <summary>
		/// Rebuilds every row from the given list in the chosen order. A null list returns early
		/// and leaves both the grid and _statusList untouched.
		/// </summary>
		private void RefreshGrid(JobStatusCollection statusList, long? selectJobid)
		{
			if (statusList == null)
			{
				return;
			}
			this._statusList = statusList;
			this.gridJobs.Rows.Clear();
			IEnumerable<JobStatus> enumerable = null;
			// The full layout has nine columns and the compact layout has five. Each sort switch
			// maps the column index to a key, breaks ties by job name, and treats unknown indices
			// as sorting by name.
			if (this.chkAllRows.Checked)
			{
				this.gridJobs.Text = StringResources.JobsGridHeaderAll;
				switch (this._currentSortColumn)
				{
				case 0:
				default:
					enumerable = this._statusList.OrderBy((JobStatus x) => x.Job.Name);
					break;
				case 1:
					// Sorts by the displayed status text, so percentages compare as strings:
					// "100%" sorts before "5%".
					enumerable = this._statusList.OrderBy((JobStatus x) => this.GetJobStatus(x)).ThenBy((JobStatus x) => x.Job.Name);
					break;
				case 2:
					enumerable = this._statusList.OrderBy((JobStatus x) => x.Job.Owner).ThenBy((JobStatus x) => x.Job.Name);
					break;
				case 3:
					enumerable = this._statusList.OrderBy((JobStatus x) => x.Job.Action).ThenBy((JobStatus x) => x.Job.Name);
					break;
				case 4:
					// Null start times sort before any value in ascending order, because nullable
					// keys use the default comparer.
					enumerable = this._statusList.OrderBy((JobStatus x) => x.StartDateTimeUtc).ThenBy((JobStatus x) => x.Job.Name);
					break;
				case 5:
					enumerable = this._statusList.OrderBy((JobStatus x) => x.CompletedDateTimeUtc).ThenBy((JobStatus x) => x.Job.Name);
					break;
				case 6:
					enumerable = this._statusList.OrderBy((JobStatus x) => x.Job.JobSchedule.ToDisplayString()).ThenBy((JobStatus x) => x.Job.Name);
					break;
				case 7:
					enumerable = this._statusList.OrderBy((JobStatus x) => x.NextStartDateTimeUtc).ThenBy((JobStatus x) => x.Job.Name);
					break;
				}
			}
			else
			{
				this.gridJobs.Text = StringResources.JobsGridHeader;
				switch (this._currentSortColumn)
				{
				case 0:
				default:
					enumerable = this._statusList.OrderBy((JobStatus x) => x.Job.Name);
					break;
				case 1:
					enumerable = this._statusList.OrderBy((JobStatus x) => this.GetJobStatus(x)).ThenBy((JobStatus x) => x.Job.Name);
					break;
				case 2:
					enumerable = this._statusList.OrderBy((JobStatus x) => x.Job.JobSchedule.ToDisplayString()).ThenBy((JobStatus x) => x.Job.Name);
					break;
				case 3:
					enumerable = this._statusList.OrderBy((JobStatus x) => x.NextStartDateTimeUtc).ThenBy((JobStatus x) => x.Job.Name);
					break;
				}
			}
			// Descending order reverses the whole ascending sequence, so the name tie-break is
			// reversed too.
			if (this._currentSortDesc)
			{
				enumerable = enumerable.Reverse<JobStatus>();
			}
			if (this.chkAllRows.Checked)
			{
				foreach (JobStatus jobStatus in enumerable)
				{
					// The row key is the job ID, which GetSelectedJobStatuss and the callback map
					// back to statuses. The nine values here must stay in the same order as the
					// writes in UpdateListViewItemsCallback.
					this.gridJobs.Rows.Add(jobStatus.Job.ID, this.ImageIndexFromJob(jobStatus.Job), -1, new string[]
					{
						jobStatus.Job.Name,
						this.GetJobStatus(jobStatus),
						jobStatus.Job.Owner,
						jobStatus.Job.Action,
						this.GetTimeAsDisplayString(jobStatus.StartDateTimeUtc),
						this.GetTimeAsDisplayString(jobStatus.CompletedDateTimeUtc),
						jobStatus.Job.JobSchedule.ToDisplayString(),
						this.GetTimeAsDisplayString(jobStatus.NextStartDateTimeUtc),
						FormatLastRunResultText(jobStatus)
					});
				}
			}
			else
			{
				foreach (JobStatus jobStatus in enumerable)
				{
					// Compact rows carry five values. The callback's count check relies on this
					// count to tell the two layouts apart.
					this.gridJobs.Rows.Add(jobStatus.Job.ID, this.ImageIndexFromJob(jobStatus.Job), -1, new string[]
					{
						jobStatus.Job.Name,
						this.GetJobStatus(jobStatus),
						jobStatus.Job.JobSchedule.ToDisplayString(),
						this.GetTimeAsDisplayString(jobStatus.NextStartDateTimeUtc),
						FormatLastRunResultText(jobStatus)
					});
				}
			}
			// After populating, every list item goes through UpdateListViewItemsCallback, which
			// sets state images for running jobs.
			this.gridJobs.Populate(delegate()
			{
				this.gridJobs.UpdateListViewItems(new Action<SimpleDataGrid.SimpleDataGridRow, ListViewItem>(this.UpdateListViewItemsCallback));
			});
			// Selection is applied after Populate, once a row with that key exists.
			if (selectJobid != null)
			{
				this.gridJobs.SelectedKey = selectJobid.Value;
			}
		}

		/// <summary>
		/// Short grid status text. A running job shows the cancelling text or its percentage (for
		/// example, 42 gives "42%"). A stopped job shows the inactive text when IsEnabled is false,
		/// and an empty string otherwise.
		/// </summary>
		private string GetJobStatus(JobStatus status)
		{
			if (status.IsRunning)
			{
				if (status.IsCancellationPending)
				{
					return StringResources.JobCancelling;
				}
				return status.ProgressPercentage.ToString() + "%";
			}
			else
			{
				if (!status.IsEnabled)
				{
					return StringResources.JobInactive;
				}
				return string.Empty;
			}
		}

		/// <summary>
		/// Each width list must have one entry per column of the active layout: nine entries for
		/// the full view and five for the compact view.
		/// </summary>
		private void SetColumnWidth()
		{
			if (this.chkAllRows.Checked)
			{
				this.gridJobs.ColumnWidths = "220;70;70;170;120;120;220;120;220";
				return;
			}
			this.gridJobs.ColumnWidths = "220;70;220;120;220";
		}

		/// <summary>
		/// Formats a UTC time in local time as short date plus long time. A missing value gives an
		/// empty string.
		/// </summary>
		private string GetTimeAsDisplayString(DateTime? dateTime)
		{
			if (!dateTime.HasValue)
			{
				return string.Empty;
			}
			// ConvertTimeFromUtc rejects values whose Kind is Local, so callers must pass UTC or
			// Unspecified times.
			dateTime = new DateTime?(TimeZoneInfo.ConvertTimeFromUtc(dateTime.Value, TimeZoneInfo.Local));
			return dateTime.Value.ToShortDateString() + " " + dateTime.Value.ToLongTimeString();
		}

		/// <summary>
		/// Returns a status only when exactly one row is selected. With none or several selected,
		/// single-job actions receive null and do nothing.
		/// </summary>
		private JobStatus GetSelectedJobStatus()
		{
			var statuss = this.GetSelectedJobStatuss();
			if (statuss.Length == 1)
			{
				return statuss[0];
			}
			return null;
		}

		/// <summary>
		/// Maps each selected grid key, which is a job ID, to its status in _statusList, so the
		/// array length equals the number of selected keys. It throws if a key has no matching
		/// status.
		/// </summary>
		private JobStatus[] GetSelectedJobStatuss()
		{
			var keys = this.gridJobs.SelectedKeys;
			var statuss = new JobStatus[keys.Length];
			var all = this._statusList.ToArray();
			for (int i = 0; i < keys.Length; i++)
			{
				long jobId = (long)keys[i];
				statuss[i] = Array.Find(all, x => x.JobID == jobId);
				if (statuss[i] == null)
				{
					throw new Exception("Job not found in the grid's underlying list.");
				}
			}
			return statuss;
		}

		/// <summary>
		/// Reloads the job from the server by ID instead of editing the cached copy, and passes
		/// whether Shift is held to the dialog. On OK it saves, reselects the returned ID and
		/// forces the pane to rebuild.
		/// </summary>
		private void EditJob(JobStatus status)
		{
			if (status == null)
			{
				return;
			}
			ScheduledJob job;
			job = ClientContext.Current.Intf.JobGetInfo(status.JobID);
			if (JobSchedulerDialog.Show(this, ref job, StringResources.JobInfoEdit, StringResources.JobInfoEdit, ModifierKeys.HasFlag(Keys.Shift), null))
			{
				job = ClientContext.Current.Intf.JobAddOrUpdate(job);
				this.DoRefresh(job.ID);
				UpdateInfoContainer(GetSelectedJobStatus(), true);
			}
		}

		/// <summary>
		/// Same decision tree as ImageIndexFromJob, returning 32-pixel icons for the pane, so the
		/// two must change together. For a RunProfile job, the "id" parameter is parsed from the
		/// action and looked up: type 'E' gives Export and any other type gives Import. The clock
		/// icon is used when profiles are unloaded, the id is missing or unparseable, or no profile
		/// matches.
		/// </summary>
		private Image ImagefromJob32(ScheduledJob job)
		{
			switch (KnownJobsMapping.ExtractValidatedCommandFromCommandLine(job.Action))
			{
			case KnownJobsMapping.KnownJob.CreateBackup:
				return Icons.Backup32;
			case KnownJobsMapping.KnownJob.MaintainFileSystemDatabases:
				return Icons.DataGear32;
			case KnownJobsMapping.KnownJob.RebuildSelectedStoreIndexes:
				return Icons.RebuildIndex32;
			case KnownJobsMapping.KnownJob.VerifyStores:
				return Icons.DataVerify32;
			case KnownJobsMapping.KnownJob.RunProfile:
				if (this._profileList == null)
				{
					return Icons.Clock32;
				}
				var profileId = CommandLineParser.ExtractParameterValue(job.Action, "id");
				if (string.IsNullOrWhiteSpace(profileId))
				{
					return Icons.Clock32;
				}
				long id;
				if (!long.TryParse(profileId, out id))
				{
					return Icons.Clock32;
				}
				var profile = _profileList.FirstOrDefault(x => x.ProfileID == id);
				if (profile == null)
				{
					return Icons.Clock32;
				}
				else if (profile.Type == 'E')
				{
					return Icons.Export32;
				}
				else
				{ //'I'
					return Icons.Import32;
				}
			case KnownJobsMapping.KnownJob.DirectorySync:
				return Icons.DirectorySync32;
			case KnownJobsMapping.KnownJob.SendStatusReport:
				return Icons.StatusReport32;
			case KnownJobsMapping.KnownJob.ProcessRetentionPolicies:
				return Icons.SymbolParagraph32;
			default:
				return Icons.Clock32;
			}
		}

		/// <summary>
		/// Returns an index into ilJobs. Verify maps to 3 and rebuild to 4 because DataVerify
		/// precedes RebuildIndex in the icon list. A RunProfile job falls back to 0 for the same
		/// reasons ImagefromJob32 falls back to the clock icon.
		/// </summary>
		private int ImageIndexFromJob(ScheduledJob job)
		{
			switch (KnownJobsMapping.ExtractValidatedCommandFromCommandLine(job.Action))
			{
			case KnownJobsMapping.KnownJob.CreateBackup:
				return 1;
			case KnownJobsMapping.KnownJob.MaintainFileSystemDatabases:
				return 2;
			case KnownJobsMapping.KnownJob.RebuildSelectedStoreIndexes:
				return 4;
			case KnownJobsMapping.KnownJob.VerifyStores:
				return 3;
			case KnownJobsMapping.KnownJob.RunProfile:
				if (this._profileList == null)
				{
					return 0;
				}
				string profileId = CommandLineParser.ExtractParameterValue(job.Action, "id");
				if (string.IsNullOrWhiteSpace(profileId))
				{
					return 0;
				}
				long id;
				if (!long.TryParse(profileId, out id))
				{
					return 0;
				}
				var profile = _profileList.FirstOrDefault(x => x.ProfileID == id);
				if (profile == null)
				{
					return 0;
				}
				else if (profile.Type == 'E')
				{
					return 6;
				}
				else
				{ //'I'
					return 5;
				}
			case KnownJobsMapping.KnownJob.DirectorySync:
				return 7;
			case KnownJobsMapping.KnownJob.SendStatusReport:
				return 8;
			case KnownJobsMapping.KnownJob.ProcessRetentionPolicies:
				return 9;
			default:
				return 0;
			}
		}

		/// <summary>
		/// Opens the results page in a host dialog, passing the Job result type and the job ID as
		/// page arguments.
		/// </summary>
		private void ShowRecentResults(JobStatus status)
		{
			if (status == null)
			{
				return;
			}
			PageHostDialog.ShowDialog(this, this.Host, typeof(PageWorkerResults), MasterTree.SR.NodeTasks, null, new object[]
			{
				PageWorkerResults.ResultType.Job,
				status.JobID
			});
		}

		/// <summary>
		/// Asks for confirmation, using different texts for one job and for several, unless silent
		/// is set (cut uses silent). It then deletes each job on the server in turn. If a delete
		/// throws, earlier deletions stay done and no refresh happens.
		/// </summary>
		private void DeleteJobs(JobStatus[] jobs, bool silent = false)
		{
			if (jobs == null || jobs.Length == 0)
			{
				return;
			}
			string confirm;
			if (jobs.Length == 1)
			{
				confirm = StringResources.JobsConfirmDelete(jobs[0].Job.Name);
			}
			else
			{
				confirm = StringResources.JobsConfirmMultipleDelete(jobs.Length);
			}
			if (!silent && !MessageReporter.ConfirmYesNo(this, confirm))
			{
				return;
			}
			foreach (var status in jobs)
			{
				ClientContext.Current.Intf.JobDelete(status.JobID);
			}
			this.DoRefresh();
		}


		/// <summary>
		/// Offers only admin users, sorted case-insensitively by name. If any selected job is an
		/// export job, cloud archive admins are also excluded. Nothing happens when the current
		/// user name is "$archiveadmin" or the dialog is cancelled.
		/// </summary>
		private void ChangeOwner(JobStatus[] statuss)
		{
			if (statuss == null || statuss.Length == 0)
			{
				return;
			}
			if (ClientContext.Current.UserName == "$archiveadmin")
			{
				return;
			}

			var userList = ClientContext.Current.Intf.UserList(false, false);
			// Exclude the archive admin for export jobs.
			Func<UserInfo, bool> userFilter;
			if (statuss.Any(status => IsExportJob(status.Job)))
			{
				userFilter = u => u.IsAdmin && !u.IsCloudArchiveAdmin;
			}
			else
			{
				userFilter = u => u.IsAdmin;
			}

			IEnumerable<UserInfo> sortedAdmins = userList.Where(userFilter);
			// Replaces the full user list with a new list of only the filtered admins, so the
			// browser dialog and the sort see just those users.
			userList = new UserInfoList();
			userList.AddRange(sortedAdmins);
			userList.Sort((UserInfo a, UserInfo b) => string.Compare(a.UserName, b.UserName, StringComparison.CurrentCultureIgnoreCase));
			UserInfo selectedUser = UserBrowserDialog.ShowDialog(this, userList);
			if (selectedUser == null)
			{
				return;
			}
			foreach (var status in statuss)
			{
				// Only jobs whose owner actually changes, compared ignoring case, are sent back to
				// the server.
				if (!string.Equals(selectedUser.UserName, status.Job.Owner, StringComparison.InvariantCultureIgnoreCase))
				{
					status.Job.Owner = selectedUser.UserName;
					ClientContext.Current.Intf.JobAddOrUpdate(status.Job);
				}
			}
			this.DoRefresh();
		}

		/// <summary>
		/// True only for a RunProfile job whose "id" parameter parses as a number and matches a
		/// loaded profile of type 'E'. It returns false when profiles were not loaded, and throws
		/// on a null job.
		/// </summary>
		private bool IsExportJob(ScheduledJob job)
		{
			if (job == null)
			{
				throw new ArgumentNullException("job");
			}
			if (KnownJobsMapping.ExtractValidatedCommandFromCommandLine(job.Action) != KnownJobsMapping.KnownJob.RunProfile)
			{
				return false;
			}
			long profileId;
			if (!long.TryParse(CommandLineParser.ExtractParameterValue(job.Action, "id"), out profileId))
			{
				return false;
			}
			var profiles = _profileList;
			if (profiles == null)
			{
				return false;
			}
			return profiles.Any(p => p.Type == 'E' && p.ProfileID == profileId);
		}

		/// <summary>
		/// Sets the flag on each cached Job object, saves that object, and refreshes once all saves
		/// are done.
		/// </summary>
		private void EnableJobs(JobStatus[] statuss, bool setEnabled)
		{
			if (statuss == null || statuss.Length == 0)
			{
				return;
			}
			foreach (var status in statuss)
			{
				status.Job.JobSchedule.Enabled = setEnabled;
				ClientContext.Current.Intf.JobAddOrUpdate(status.Job);
			}
			this.DoRefresh();
		}

		/// <summary>
		/// Runs for each list item during Populate and on every progress tick. It finds the status
		/// by row key, shows the current animation frame for running jobs or clears the state image
		/// otherwise, rewrites the row values and copies them into the subitems.
		/// </summary>
		private void UpdateListViewItemsCallback(SimpleDataGrid.SimpleDataGridRow row, ListViewItem item)
		{
			if (this._statusList == null)
			{
				return;
			}
			long key = (long)row.Key;
			JobStatus jobStatus = this._statusList.FirstOrDefault((JobStatus x) => x.JobID == key);
			if (jobStatus == null)
			{
				return;
			}
			if (jobStatus.IsRunning)
			{
				item.StateImageIndex = this._currentProgressIndicatorImageIndex;
			}
			else
			{
				item.StateImageIndex = -1;
			}
			// Nine values identify the full layout. In the compact branch only the first four
			// values are rewritten, and the fifth (last-run text) keeps the value RefreshGrid gave
			// it.
			if (row.Values.Count() == 9)
			{
				row.Values[0] = jobStatus.Job.Name;
				row.Values[1] = this.GetJobStatus(jobStatus);
				row.Values[2] = jobStatus.Job.Owner;
				row.Values[3] = jobStatus.Job.Action;
				row.Values[4] = this.GetTimeAsDisplayString(jobStatus.StartDateTimeUtc);
				row.Values[5] = this.GetTimeAsDisplayString(jobStatus.CompletedDateTimeUtc);
				row.Values[6] = jobStatus.Job.JobSchedule.ToDisplayString();
				row.Values[7] = this.GetTimeAsDisplayString(jobStatus.NextStartDateTimeUtc);
				row.Values[8] = FormatLastRunResultText(jobStatus);
			}
			else
			{
				row.Values[0] = jobStatus.Job.Name;
				row.Values[1] = this.GetJobStatus(jobStatus);
				row.Values[2] = jobStatus.Job.JobSchedule.ToDisplayString();
				row.Values[3] = this.GetTimeAsDisplayString(jobStatus.NextStartDateTimeUtc);
			}
			// Copies every value into the subitem of the same index, so the item must have at
			// least as many subitems as the row has values.
			for (int i = 0; i < row.Values.Length; i++)
			{
				item.SubItems[i].Text = row.Values[i];
			}
		}

		/// <summary>
		/// Hides the pane when nothing is singly selected. It rebuilds only when the job differs
		/// from rightPaneJobStatus (by JobStatus.Equals) or when forceUpdating is set, which keeps
		/// frequent timer calls cheap.
		/// </summary>
		private void UpdateInfoContainer(JobStatus jobStatus, bool forceUpdating = false)
		{
			this.profileInfoContainer.Visible = jobStatus != null;
			if (jobStatus != null && (!jobStatus.Equals(rightPaneJobStatus) || forceUpdating))
			{
				picProfile32px.Image = ImagefromJob32(jobStatus.Job);
				this.rightPaneJobStatus = jobStatus;
				// Clears the summary panel, stacks the action and schedule items with a 4-pixel
				// scaled gap, and sizes the panel to the final top.
				int top = 0;
				int padding = DpiScaler.Apply(4);
				pnlJobSummary.Controls.Clear();
				this.InternalCreateJobSummaryItem(ref top, Icons.Console16, jobStatus.Job.Action);
				top += padding;
				this.InternalCreateJobSummaryItem(ref top, Icons.Schedule16, jobStatus.Job.JobSchedule.ToDisplayString());
				pnlJobSummary.Height = top;
				lblJobName.Text = jobStatus.Job.Name;
				string statusText;
				// Button rules: while running with cancellation pending, both buttons are
				// disabled; while running, only Cancel is enabled; when stopped, only Run is
				// enabled.
				if (jobStatus.IsRunning)
				{
					if (jobStatus.IsCancellationPending)
					{
						statusText = StringResources.JobIsRunningCancellationPending;
						btnJobRun.Enabled = false;
						btnJobCancel.Enabled = false;
					}
					else
					{
						statusText = StringResources.JobIsRunning(jobStatus.ProgressPercentage.ToString());
						btnJobRun.Enabled = false;
						btnJobCancel.Enabled = true;
					}
				}
				else
				{
					// Status text precedence: a disabled schedule first, then a missing next start
					// on the job, then the next run in local time, worded as today, tomorrow or a
					// full date.
					if (!jobStatus.Job.JobSchedule.Enabled)
					{
						statusText = StringResources.JobDisabledNoRuns;
					}
					else if (!jobStatus.Job.NextStartDateTimeUtc.HasValue)
					{
						statusText = StringResources.JobInvalidNoRuns;
					}
					else
					{
						DateTime nextRunLocal = jobStatus.NextStartDateTimeUtc.Value.ToLocalTime();
						if (nextRunLocal.Date == DateTime.Now.Date)
						{
							statusText = StringResources.JobNextRunToday(nextRunLocal.ToShortTimeString());
						}
						else if (nextRunLocal.Date == DateTime.Now.Date.AddDays(1.0))
						{
							statusText = StringResources.JobNextRunTomorrow(nextRunLocal.ToShortTimeString());
						}
						else
						{
							statusText = StringResources.JobNextRun(nextRunLocal.ToShortDateString(), nextRunLocal.ToShortTimeString());
						}
					}
					btnJobRun.Enabled = true;
					btnJobCancel.Enabled = false;
				}
				lblJobStatus.Text = statusText;
				lblJobLastRun.Text = FormatLastRunResultText(jobStatus);
				// Enabled only when a last result ID exists, matching the guard in
				// btnJobLastResultDetails_Click.
				btnJobLastResultDetails.Enabled = jobStatus.Job.LastJobResultID != null;
				// Re-stacks the pane because the summary panel height may have changed.
				this.LayoutInfoContainer();
			}
		}

		/// <summary>
		/// Builds the last-run text shown both in the grid's last column and in the pane. A
		/// completion dated today in local time shows only the time; an older one shows date and
		/// time; no completion gives the not-available text.
		/// </summary>
		private static string FormatLastRunResultText(JobStatus jobStatus)
		{
			string lastRunText;
			if (jobStatus.Job.LastCompleteDateTimeUtc != null)
			{
				string lastRunResult = ResultFormatter.FormatShort(jobStatus.Job.LastResultType);
				DateTime lastRunLocal = jobStatus.Job.LastCompleteDateTimeUtc.Value.ToLocalTime();
				if (lastRunLocal.Date == DateTime.Now.Date)
				{
					lastRunText = StringResources.ProfMgrLastResultToday(lastRunResult, lastRunLocal.ToShortTimeString());
				}
				else
				{
					lastRunText = StringResources.ProfMgrLastResult(lastRunResult, lastRunLocal.ToShortDateString(), lastRunLocal.ToShortTimeString());
				}
			}
			else
			{
				lastRunText = StringResources.JobLastResultNotAvailable;
			}
			return lastRunText;
		}

		/// <summary>
		/// Stacks the pane rows top to bottom from the summary title's current position. The call
		/// order fixes the visual order, and every row below the summary shifts with the summary
		/// panel's height.
		/// </summary>
		private void LayoutInfoContainer()
		{
			int top = this.lblJobSummaryTitle.Top;
			this.LayoutInfoContainer(ref top, new Control[]
			{
				this.lblJobSummaryTitle
			});
			this.LayoutInfoContainer(ref top, new Control[]
			{
				this.pnlJobSummary
			});
			this.LayoutInfoContainer(ref top, new Control[]
			{
				this.btnJobProperties,
				this.btnJobCommands
			});
			this.LayoutInfoContainer(ref top, new Control[]
			{
				this.lblJobStatusTitle
			});
			this.LayoutInfoContainer(ref top, new Control[]
			{
				this.lblJobStatus
			});
			this.LayoutInfoContainer(ref top, new Control[]
			{
				this.btnJobRun,
				this.btnJobCancel
			});
			this.LayoutInfoContainer(ref top, new Control[]
			{
				this.lblJobLastRunTitle
			});
			this.LayoutInfoContainer(ref top, new Control[]
			{
				this.lblJobLastRun
			});
			this.LayoutInfoContainer(ref top, new Control[]
			{
				this.btnJobLastResultDetails,
				this.btnJobAllResults
			});
		}

		/// <summary>
		/// Sends an asynchronous cancel request for each selected job, then refreshes. Later
		/// refreshes show the pending cancellation.
		/// </summary>
		private void CancelSelectedJobs()
		{
			var selectedStatuss = GetSelectedJobStatuss();
			if (selectedStatuss != null)
			{
				foreach (var selectedStatus in selectedStatuss)
				{
					ClientContext.Current.Intf.JobCancelAsync(selectedStatus.JobID);
				}
			}
			this.DoRefresh();
		}

		/// <summary>
		/// Starts each selected job by ID and then refreshes the grid. An empty selection does
		/// nothing.
		/// </summary>
		private void RunSelectedJobs()
		{
			var selectedStatuss = GetSelectedJobStatuss();
			if (selectedStatuss == null || selectedStatuss.Length == 0)
			{
				return;
			}

			foreach (var selectedStatus in selectedStatuss)
			{
				ClientContext.Current.Intf.JobRun(selectedStatus.Job.ID);
			}
			this.DoRefresh();
		}

		/// <summary>
		/// Places all given controls on one row at top, then advances top by the tallest control
		/// plus 8 scaled pixels. For example, 23-pixel buttons at 100% scaling move the next row
		/// down 31 pixels.
		/// </summary>
		private void LayoutInfoContainer(ref int top, params Control[] controls)
		{
			int height = 0;
			foreach (Control current in controls)
			{
				current.Top = top;
				height = Math.Max(height, current.Height);
			}
			top += height + DpiScaler.Apply(8);
		}

		/// <summary>
		/// Adds a 16-pixel icon at x 0 and an auto-sized label at x 22 scaled. Fixing the label's
		/// minimum and maximum width to the panel width minus 22 makes long text wrap onto more
		/// lines. Afterwards top is set to the lower of the two bottoms: a label ending at 14
		/// beside an icon ending at 16 gives 16.
		/// </summary>
		private void InternalCreateJobSummaryItem(ref int top, Image image, string text)
		{
			var pictureBox = new PictureBox();
			// Name suffixes come from the panel's current control count, so the icon and label of
			// one item get consecutive numbers.
			pictureBox.Name = "pnlJobSummaryPictureBox" + ((this.pnlJobSummary == null) ? 0 : this.pnlJobSummary.Controls.Count).ToString();
			pictureBox.SizeMode = PictureBoxSizeMode.StretchImage;
			pictureBox.Size = new Size(DpiScaler.Apply(16), DpiScaler.Apply(16));
			pictureBox.Image = image;
			pictureBox.Location = new Point(0, top);
			this.pnlJobSummary.Controls.Add(pictureBox);

			var label = new MSLabel();
			label.Name = "pnlJobSummaryLabel" + ((this.pnlJobSummary == null) ? 0 : this.pnlJobSummary.Controls.Count).ToString();
			label.Font = this.pnlJobSummary.Font;
			label.UseMnemonic = false;
			label.MinimumSize = new Size(this.pnlJobSummary.Width - DpiScaler.Apply(22), 0);
			label.MaximumSize = new Size(this.pnlJobSummary.Width - DpiScaler.Apply(22), 0);
			label.Location = new Point(DpiScaler.Apply(22), top + DpiScaler.Apply(1));
			label.Text = text;
			label.AutoSize = true;
			this.pnlJobSummary.Controls.Add(label);
			top = label.Bottom;
			if (pictureBox.Bottom > top)
			{
				top = pictureBox.Bottom;
			}
		}

		/// <summary>
		/// Puts the action text on the clipboard as plain and Unicode text for other applications,
		/// and the binary-serialized job under the private format for pasting. Passing true keeps
		/// the data after the application exits.
		/// </summary>
		private void CopyJobToClipboard(ScheduledJob job)
		{
			var stream = new MemoryStream();
			job.Serialize(new BinaryWriter(stream));
			var dataObject = new DataObject();
			dataObject.SetData(DataFormats.Text, job.Action);
			dataObject.SetData(DataFormats.UnicodeText, job.Action);
			dataObject.SetData(clipboardFormatId, stream.ToArray());
			Clipboard.SetDataObject(dataObject, true);
		}

		/// <summary>
		/// Copies the grid's displayed contents, not the job clipboard format.
		/// </summary>
		private void btnCopyToClipboard_Click(object sender, EventArgs e)
		{
			gridJobs.InteractiveCopyToClipboard(this);
		}

		private void btnRefresh_Click(object sender, EventArgs e)
		{
			this.DoRefresh();
		}

		private void btnCreate_Click(object sender, EventArgs e)
		{
			ScheduledJob job = null;
			if (JobSchedulerDialog.Show(this, ref job, StringResources.JobTitleNew, StringResources.JobTitleNew, false, null))
			{
				job = ClientContext.Current.Intf.JobAddOrUpdate(job);
				this.DoRefresh(job.ID);
			}
		}

		/// <summary>
		/// Advances the animation frame with wrap-around: with 8 frames, index 7 goes to 0. It then
		/// rewrites all rows and updates the pane. It does nothing until Initialize has assigned
		/// the state image list.
		/// </summary>
		private void timerProgressIndicator_Tick(object sender, EventArgs e)
		{
			if (this.gridJobs.StateImageList != null)
			{
				this._currentProgressIndicatorImageIndex = (this._currentProgressIndicatorImageIndex + 1) % this.gridJobs.StateImageList.Images.Count;
				this.gridJobs.UpdateListViewItems(new Action<SimpleDataGrid.SimpleDataGridRow, ListViewItem>(this.UpdateListViewItemsCallback));
				UpdateInfoContainer(GetSelectedJobStatus());
			}
		}

		/// <summary>
		/// Polls statuses on a worker thread every 2500 ms. The await resumes on the UI thread,
		/// where RefreshGrid updates controls. The finally clears isRefreshing even when the fetch
		/// throws, and that exception then leaves this async void handler.
		/// </summary>
		private async void timerStatusRefresh_Tick(object sender, EventArgs e)
		{
			JobStatusCollection statusList = null;
			if (isRefreshing)
			{
				return;
			}
			isRefreshing = true;
			try
			{
				statusList = await Task.Run(() => ClientContext.Current.Intf.JobStatusList());
				RefreshGrid(statusList);
			}
			finally
			{
				isRefreshing = false;
			}
		}

		/// <summary>
		/// Activating a row (double-click or Enter) opens the editor, but only for a single
		/// selection.
		/// </summary>
		private void grid_ItemActivate(object sender, EventArgs e)
		{
			this.EditJob(this.GetSelectedJobStatus());
		}

		private void miChangeSchedule_Click(object sender, EventArgs e)
		{
			this.EditJob(this.GetSelectedJobStatus());
		}

		private void miDeleteJob_Click(object sender, EventArgs e)
		{
			var selectedStatuss = GetSelectedJobStatuss();
			this.DeleteJobs(selectedStatuss);
		}

		private void miChangeOwner_Click(object sender, EventArgs e)
		{
			this.ChangeOwner(GetSelectedJobStatuss());
		}

		private void miCancelJob_Click(object sender, EventArgs e)
		{
			this.CancelSelectedJobs();
		}

		/// <summary>
		/// Clicking the current sort column flips the direction; clicking a new column sorts it
		/// ascending. The cached list is re-sorted without a server call.
		/// </summary>
		private void gridJobs_ColumnClick(object sender, ColumnClickEventArgs e)
		{
			if (this._currentSortColumn == e.Column)
			{
				this._currentSortDesc = !this._currentSortDesc;
			}
			else
			{
				this._currentSortColumn = e.Column;
				this._currentSortDesc = false;
			}
			this.RefreshGrid(this._statusList);
		}

		/// <summary>
		/// Recomputes menu state on Initialize and on each selection change. Paste depends on the
		/// clipboard holding the job format at that moment. Change Owner is hidden when the user's
		/// IsCloudArchiveAdmin flag is set.
		/// </summary>
		private void UpdateContextMenu()
		{
			this.miPasteJob.Enabled = Clipboard.ContainsData("RalviRioJobV1");
			
			bool isOnPremisesTenant = ClientContext.Current.UserInfo.IsCloudArchiveAdmin;
			this.miChangeOwner.Visible = !isOnPremisesTenant;

			var status = GetSelectedJobStatuss();
			if (status == null || status.Length == 0)
			{
				this.miStartNow.Enabled = false;
				this.miCancelJob.Enabled = false;
				this.miActivateJob.Enabled = false;
				this.miCutJob.Enabled = false;
				this.miCopyAction.Enabled = false;
				this.miDeleteJob.Enabled = false;
				this.miRename.Enabled = false;
				this.miChangeSchedule.Enabled = false;
				return;
			}

			// Single selection
			if (status.Length == 1)
			{
				// isRunJob is true when the user is a cloud archive admin and the job owner is not
				// "$archiveadmin". It then disables every item here except Change Schedule.
				bool isRunJob = isOnPremisesTenant && status[0].Job.Owner != "$archiveadmin";

				this.miStartNow.Enabled = !status[0].IsRunning && (!isOnPremisesTenant || !IsExportJob(status[0].Job)) && !isRunJob;
				this.miCancelJob.Enabled = status[0].IsRunning && !status[0].IsCancellationPending && !isRunJob;
				this.miActivateJob.Enabled = !isRunJob;
				this.miActivateJob.CheckState = status[0].Job.JobSchedule.Enabled ? CheckState.Checked : CheckState.Unchecked;
				this.miCutJob.Enabled = !isRunJob;
				this.miCopyAction.Enabled = !isRunJob;
				this.miDeleteJob.Enabled = !isRunJob;
				this.miRename.Enabled = !isRunJob;
				this.miChangeSchedule.Enabled = true;
			}

			// Multiple selection
			if (status.Length > 1)
			{
				// For several jobs, isRunJob is true if any selected job is not owned by
				// "$archiveadmin" while the user is a cloud archive admin.
				bool isRunJob = isOnPremisesTenant && status.Any(x => x.Job.Owner != "$archiveadmin");

				this.miStartNow.Enabled = status.All(x => !x.IsRunning) && (!isOnPremisesTenant || !status.Any(x => IsExportJob(x.Job))) && !isRunJob;
				this.miCancelJob.Enabled = status.All(x => x.IsRunning && !x.IsCancellationPending) && !isRunJob;
				// The activate item's check state follows the selection's IsEnabled values: all
				// enabled gives checked, none gives unchecked, and a mix gives indeterminate with
				// the item disabled. For example, 2 of 3 enabled gives indeterminate.
				int enabledCount = status.Count(x => x.IsEnabled);
				this.miActivateJob.Enabled = !isRunJob;
				if (enabledCount == 0)
				{
					this.miActivateJob.CheckState = CheckState.Unchecked;
				}
				else if (enabledCount == status.Length)
				{
					this.miActivateJob.CheckState = CheckState.Checked;
				}
				else
				{
					this.miActivateJob.CheckState = CheckState.Indeterminate;
					this.miActivateJob.Enabled = false;
				}
				this.miCutJob.Enabled = false;
				this.miCopyAction.Enabled = false;
				this.miDeleteJob.Enabled = !isRunJob;
				this.miRename.Enabled = false;
				this.miChangeSchedule.Enabled = false;
				return;
			}
		}

		/// <summary>
		/// Applies the inverse of the first selected job's schedule flag to every selected job.
		/// Mixed selections cannot reach this handler through the menu because UpdateContextMenu
		/// disables the item for them.
		/// </summary>
		private void miActivateJob_Click(object sender, EventArgs e)
		{
			var selectedStatuss = GetSelectedJobStatuss();
			if (selectedStatuss == null || selectedStatuss.Length == 0)
			{
				return;
			}
			this.EnableJobs(selectedStatuss, !selectedStatuss[0].Job.JobSchedule.Enabled);
		}

		private void miStartNow_Click(object sender, EventArgs e)
		{
			this.RunSelectedJobs();
		}

		/// <summary>
		/// Selection changes update both the context-menu state and the details pane.
		/// </summary>
		private void gridJobs_SelectedKeyChanged(object sender, EventArgs e)
		{
			UpdateContextMenu();
			UpdateInfoContainer(GetSelectedJobStatus());

		}

		private void btnJobProperties_Click(object sender, EventArgs e)
		{
			this.EditJob(this.GetSelectedJobStatus());
		}

		private void btnJobAllResults_Click(object sender, EventArgs e)
		{
			this.ShowRecentResults(this.GetSelectedJobStatus());
		}

		/// <summary>
		/// Downloads the last result inside a progress dialog, then prefixes it with the job name
		/// and action lines before showing it in the text viewer.
		/// </summary>
		private void btnJobLastResultDetails_Click(object sender, EventArgs e)
		{
			var status = this.GetSelectedJobStatus();
			if (status == null)
			{
				return;
			}
			if (status.Job.LastJobResultID == null)
			{
				return;
			}
			string report = null;
			ProgressDialog.Show(this, ProgressFlags.Threadsafe, dialog => report = ClientContext.Current.Intf.JobResultDownload(status.Job.LastJobResultID.Value));
			report = "Job    : " + status.Job.Name + Environment.NewLine + "Action : " + status.Job.Action + Environment.NewLine + Environment.NewLine + report;
			TextViewerDialog.ShowDialog(this, report, 2.5f);
		}

		private void btnJobRun_Click(object sender, EventArgs e)
		{
			this.RunSelectedJobs();
		}

		private void btnJobCancel_Click(object sender, EventArgs e)
		{
			this.CancelSelectedJobs();
		}

		private void miCopyAction_Click(object sender, EventArgs e)
		{
			var status = GetSelectedJobStatus();
			if (status == null)
			{
				return;
			}
			this.CopyJobToClipboard(status.Job);
		}

		/// <summary>
		/// Deletes the job silently first, then serializes the cached Job object, so the copy does
		/// not depend on the server still having the job.
		/// </summary>
		private void miCutJob_Click(object sender, EventArgs e)
		{
			var status = GetSelectedJobStatus();
			if (status == null)
			{
				return;
			}
			this.DeleteJobs(new[] { status }, true);
			this.CopyJobToClipboard(status.Job);
		}

		/// <summary>
		/// Deserializes the clipboard bytes, clears the ID to 0 and makes the name unique against
		/// the current list before saving. The returned ID is used to select the new row.
		/// </summary>
		private void miPasteJob_Click(object sender, EventArgs e)
		{
			if (!Clipboard.ContainsData("RalviRioJobV1"))
			{
				return;
			}
			var memoryStream = new MemoryStream((byte[])Clipboard.GetData("RalviRioJobV1"));
			memoryStream.Seek(0L, SeekOrigin.Begin);
			var job = ScheduledJob.Deserialize(new BinaryReader(memoryStream));
			job.ID = 0L;
			job.Name = CreateUniqueJobName(job.Name);
			job = ClientContext.Current.Intf.JobAddOrUpdate(job);
			this.DoRefresh(job.ID);
			this.UpdateInfoContainer(GetSelectedJobStatus(), true);
		}

		/// <summary>
		/// Every template handler follows the same pattern: it prefills a job owned by the current
		/// user with a known-job action and a local-time-zone schedule, lets the dialog edit it,
		/// and saves only on OK. Maintenance defaults to weekly, on Sunday at 22:00.
		/// </summary>
		private void miMaintenance_Click(object sender, EventArgs e)
		{
			var job = new ScheduledJob
			{
				Name = CreateUniqueJobName(StringResources.JobTitleMaintenance),
				Action = KnownJobsMapping.GetCommandAndInitialParametersForKnownJob(KnownJobsMapping.KnownJob.MaintainFileSystemDatabases),
				Owner = ClientContext.Current.UserName,
				JobSchedule = new JobSchedule
				{
					Enabled = true,
					Kind = ScheduleKind.Weekly,
					TimeZoneID = TimeZoneInfo.Local.Id,
					DayOfWeek = DayOfWeek.Sunday,
					Time = new TimeSpan(22, 0, 0)
				}
			};
			if (JobSchedulerDialog.Show(this, ref job, StringResources.JobTitleNew, StringResources.JobTitleNew, false, null))
			{
				job = ClientContext.Current.Intf.JobAddOrUpdate(job);
				this.DoRefresh(job.ID);
				this.UpdateInfoContainer(GetSelectedJobStatus(), true);
			}
		}

		/// <summary>
		/// Verification template: monthly on day 1 at 22:00, with no weekday set.
		/// </summary>
		private void miVerifyStore_Click(object sender, EventArgs e)
		{
			var job = new ScheduledJob
			{
				Name = CreateUniqueJobName(StringResources.JobTitleVerify),
				Action = KnownJobsMapping.GetCommandAndInitialParametersForKnownJob(KnownJobsMapping.KnownJob.VerifyStores),
				Owner = ClientContext.Current.UserName,
				JobSchedule = new JobSchedule
				{
					Enabled = true,
					Kind = ScheduleKind.Monthly,
					TimeZoneID = TimeZoneInfo.Local.Id,
					DayOfMonth = 1,
					DayOfWeek = null,
					Time = new TimeSpan(22, 0, 0)
				}
			};
			if (JobSchedulerDialog.Show(this, ref job, StringResources.JobTitleNew, StringResources.JobTitleNew, false, null))
			{
				job = ClientContext.Current.Intf.JobAddOrUpdate(job);
				this.DoRefresh(job.ID);
				this.UpdateInfoContainer(GetSelectedJobStatus(), true);
			}
		}

		/// <summary>
		/// Index rebuild template: daily at 21:00.
		/// </summary>
		private void miRebuildIndex_Click(object sender, EventArgs e)
		{
			var job = new ScheduledJob
			{
				Name = CreateUniqueJobName(StringResources.JobTitleRebuildIndex),
				Action = KnownJobsMapping.GetCommandAndInitialParametersForKnownJob(KnownJobsMapping.KnownJob.RebuildSelectedStoreIndexes),
				Owner = ClientContext.Current.UserName,
				JobSchedule = new JobSchedule
				{
					Enabled = true,
					Kind = ScheduleKind.Daily,
					TimeZoneID = TimeZoneInfo.Local.Id,
					Time = new TimeSpan(21, 0, 0)
				}
			};
			if (JobSchedulerDialog.Show(this, ref job, StringResources.JobTitleNew, StringResources.JobTitleNew, false, null))
			{
				job = ClientContext.Current.Intf.JobAddOrUpdate(job);
				this.DoRefresh(job.ID);
				this.UpdateInfoContainer(GetSelectedJobStatus(), true);
			}
		}

		/// <summary>
		/// Backup template: daily at 02:00.
		/// </summary>
		private void miBackup_Click(object sender, EventArgs e)
		{
			var job = new ScheduledJob
			{
				Name = CreateUniqueJobName(StringResources.JobTitleBackup),
				Action = KnownJobsMapping.GetCommandAndInitialParametersForKnownJob(KnownJobsMapping.KnownJob.CreateBackup),
				Owner = ClientContext.Current.UserName,
				JobSchedule = new JobSchedule
				{
					Enabled = true,
					Kind = ScheduleKind.Daily,
					TimeZoneID = TimeZoneInfo.Local.Id,
					Time = new TimeSpan(2, 0, 0)
				}
			};
			if (JobSchedulerDialog.Show(this, ref job, StringResources.JobTitleNew, StringResources.JobTitleNew, false, null))
			{
				job = ClientContext.Current.Intf.JobAddOrUpdate(job);
				this.DoRefresh(job.ID);
				this.UpdateInfoContainer(GetSelectedJobStatus(), true);
			}
		}

		/// <summary>
		/// The name starts empty and the action is a RunProfile command. The 'I' passed to the
		/// dialog is the same type character that the icon and export checks treat as non-export.
		/// </summary>
		private void miArchiving_Click(object sender, EventArgs e)
		{
			var job = new ScheduledJob
			{
				Name = string.Empty,
				Action = KnownJobsMapping.GetCommandAndInitialParametersForKnownJob(KnownJobsMapping.KnownJob.RunProfile),
				Owner = ClientContext.Current.UserName,
				JobSchedule = new JobSchedule
				{
					Enabled = true,
					Kind = ScheduleKind.Daily,
					TimeZoneID = TimeZoneInfo.Local.Id,
					Time = new TimeSpan(2, 0, 0)
				}
			}
			;
			if (JobSchedulerDialog.Show(this, ref job, StringResources.JobTitleNew, StringResources.JobTitleNew, false, 'I'))
			{
				job = ClientContext.Current.Intf.JobAddOrUpdate(job);
				this.DoRefresh(job.ID);
				this.UpdateInfoContainer(GetSelectedJobStatus(), true);
			}
		}

		/// <summary>
		/// Same template as archiving, but passes 'E', the type character IsExportJob matches.
		/// </summary>
		private void miExporting_Click(object sender, EventArgs e)
		{
			var job = new ScheduledJob
			{
				Name = string.Empty,
				Action = KnownJobsMapping.GetCommandAndInitialParametersForKnownJob(KnownJobsMapping.KnownJob.RunProfile),
				Owner = ClientContext.Current.UserName,
				JobSchedule = new JobSchedule
				{
					Enabled = true,
					Kind = ScheduleKind.Daily,
					TimeZoneID = TimeZoneInfo.Local.Id,
					Time = new TimeSpan(2, 0, 0)
				}
			}
			;
			if (JobSchedulerDialog.Show(this, ref job, StringResources.JobTitleNew, StringResources.JobTitleNew, false, 'E'))
			{
				job = ClientContext.Current.Intf.JobAddOrUpdate(job);
				this.DoRefresh(job.ID);
				this.UpdateInfoContainer(GetSelectedJobStatus(), true);
			}
		}

		/// <summary>
		/// Directory sync template: an interval schedule with Interval set to 120.
		/// </summary>
		private void miDirectorySync_Click(object sender, EventArgs e)
		{
			var job = new ScheduledJob
			{
				Name = CreateUniqueJobName(StringResources.JobTitleDirectorySync),
				Action = KnownJobsMapping.GetCommandAndInitialParametersForKnownJob(KnownJobsMapping.KnownJob.DirectorySync),
				Owner = ClientContext.Current.UserName,
				JobSchedule = new JobSchedule
				{
					Enabled = true,
					Kind = ScheduleKind.Interval,
					TimeZoneID = TimeZoneInfo.Local.Id,
					Interval = 120
				}
			};
			if (JobSchedulerDialog.Show(this, ref job, StringResources.JobTitleNew, StringResources.JobTitleNew, false, null))
			{
				job = ClientContext.Current.Intf.JobAddOrUpdate(job);
				this.DoRefresh(job.ID);
				this.UpdateInfoContainer(GetSelectedJobStatus(), true);
			}
		}
		/// <summary>
		/// Status report template: daily at 00:00.
		/// </summary>
		private void miSendStatusReport_Click(object sender, EventArgs e)
		{
			var job = new ScheduledJob
			{
				Name = CreateUniqueJobName(StringResources.JobTitleSendStatusReport),
				Action = KnownJobsMapping.GetCommandAndInitialParametersForKnownJob(KnownJobsMapping.KnownJob.SendStatusReport),
				Owner = ClientContext.Current.UserName,
				JobSchedule = new JobSchedule
				{
					Enabled = true,
					Kind = ScheduleKind.Daily,
					TimeZoneID = TimeZoneInfo.Local.Id,
					Time = new TimeSpan(0, 0, 0)
				}
			}
			;
			if (JobSchedulerDialog.Show(this, ref job, StringResources.JobTitleNew, StringResources.JobTitleNew, false, null))
			{
				job = ClientContext.Current.Intf.JobAddOrUpdate(job);
				this.DoRefresh(job.ID);
				this.UpdateInfoContainer(GetSelectedJobStatus(), true);
			}
		}

		/// <summary>
		/// Renames the cached Job in place and saves it. A null result from the input box means
		/// cancel; any other string, including an empty one, is saved. The pane is force-updated
		/// with the same status object, whose job now carries the new name.
		/// </summary>
		private void miRename_Click(object sender, EventArgs e)
		{
			var selectedStatus = GetSelectedJobStatus();
			if (selectedStatus == null)
			{
				return;
			}
			string name = InputBox.Show(this, StringResources.JobRenamePrompt, selectedStatus.Job.Name, null, null, false);
			if (name == null)
			{
				return;
			}
			var job = selectedStatus.Job;
			job.Name = name;
			job = ClientContext.Current.Intf.JobAddOrUpdate(job);
			this.DoRefresh(job.ID);
			this.UpdateInfoContainer(selectedStatus, true);
		}

		/// <summary>
		/// Appends " (n)" starting at 2 until no job in _statusList has that exact, case-sensitive
		/// name. For example, with "Backup" and "Backup (2)" present, the result is "Backup (3)". A
		/// null or empty list returns the name unchanged.
		/// </summary>
		private string CreateUniqueJobName(string jobName)
		{
			if (this._statusList == null || this._statusList.Count == 0)
			{
				return jobName;
			}
			int number = 2;
			string name = jobName;
			while (this._statusList.Any(x => string.Equals(x.Job.Name, name)))
			{
				name = string.Format("{0} ({1})", jobName, number);
				number++;
			}
			return name;
		}

		/// <summary>
		/// Switches between the full and compact layouts. The sort column index is kept, so after a
		/// switch it may sort a different column.
		/// </summary>
		private void chkAllRows_CheckedChanged(object sender, EventArgs e)
		{
			this.RefreshGrid(this._statusList);
			this.SetColumnWidth();
		}



		/// <summary>
		/// Ctrl+Shift+P, with exactly those modifiers, shows the selected job serialized as JSON.
		/// </summary>
		private void gridJobs_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Modifiers == (Keys.Control | Keys.Shift) && e.KeyCode == Keys.P)
			{
				var job = GetSelectedJobStatus();
				if (job != null)
				{
					string text = JsonSerializer2.ToString(job.Job);
					TextViewerDialog.ShowDialog(this, text, 2f);
				}
			}
		}

		/// <summary>
		/// Opens the scheduler with no job and saves whatever the dialog returns. Unlike the
		/// template handlers, it does not force the pane to update.
		/// </summary>
		private void miCreate_Click(object sender, EventArgs e)
		{
			ScheduledJob job = null;
			if (JobSchedulerDialog.Show(this, ref job, StringResources.JobTitleNew, StringResources.JobTitleNew, false, null))
			{
				job = ClientContext.Current.Intf.JobAddOrUpdate(job);
				this.DoRefresh(job.ID);
			}
		}

		/// <summary>
		/// Retention template: daily at 03:30.
		/// </summary>
		private void miProcessRetentionPolicies_Click(object sender, EventArgs e)
		{
			var job = new ScheduledJob
			{
				Name = this.CreateUniqueJobName(StringResources.JobTitleProcessRetentionPolicies),
				Action = KnownJobsMapping.GetCommandAndInitialParametersForKnownJob(KnownJobsMapping.KnownJob.ProcessRetentionPolicies),
				Owner = ClientContext.Current.UserName,
				JobSchedule = new JobSchedule
				{
					Enabled = true,
					Kind = ScheduleKind.Daily,
					TimeZoneID = System.TimeZoneInfo.Local.Id,
					Time = new TimeSpan(3, 30, 0)
				}
			};
			if (JobSchedulerDialog.Show(this, ref job, StringResources.JobTitleNew, StringResources.JobTitleNew, false, null))
			{
				job = ClientContext.Current.Intf.JobAddOrUpdate(job);
				this.DoRefresh(job.ID);
				this.UpdateInfoContainer(GetSelectedJobStatus(), true);
			}
		}

		/// <summary>
		/// The components container owns the localizer, the context menus and both timers, so
		/// disposing it stops the timers.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer layout and event wiring. Both timers start enabled here: the progress timer at
		/// its default interval and the status timer at 2500 ms. They can therefore tick before
		/// Initialize has run.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.lblHelpText = new MSLabel();
			this.localizer = new FormLocalizer(this.components);
			this.pnlGridContainer = new System.Windows.Forms.Panel();
			this.pnlRight = new System.Windows.Forms.Panel();
			this.profileInfoContainer = new System.Windows.Forms.Panel();
			this.btnJobCancel = new MSButton();
			this.btnJobAllResults = new MSButton();
			this.btnJobRun = new MSButton();
			this.lblJobLastRun = new MSLabel();
			this.btnJobLastResultDetails = new MSButton();
			this.lblJobLastRunTitle = new GroupLabel();
			this.lblJobStatus = new MSLabel();
			this.lblJobStatusTitle = new GroupLabel();
			this.btnJobCommands = new MSButton();
			this.cmJobs = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.miStartNow = new System.Windows.Forms.ToolStripMenuItem();
			this.miCancelJob = new System.Windows.Forms.ToolStripMenuItem();
			this.miSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.miActivateJob = new System.Windows.Forms.ToolStripMenuItem();
			this.miSeparator3 = new System.Windows.Forms.ToolStripSeparator();
			this.miCutJob = new System.Windows.Forms.ToolStripMenuItem();
			this.miCopyAction = new System.Windows.Forms.ToolStripMenuItem();
			this.miPasteJob = new System.Windows.Forms.ToolStripMenuItem();
			this.miDeleteJob = new System.Windows.Forms.ToolStripMenuItem();
			this.miSeparator4 = new System.Windows.Forms.ToolStripSeparator();
			this.miRename = new System.Windows.Forms.ToolStripMenuItem();
			this.miChangeOwner = new System.Windows.Forms.ToolStripMenuItem();
			this.miChangeSchedule = new System.Windows.Forms.ToolStripMenuItem();
			this.btnJobProperties = new MSButton();
			this.lblJobSummaryTitle = new GroupLabel();
			this.lblJobName = new MSLabel();
			this.picProfile32px = new System.Windows.Forms.PictureBox();
			this.pnlJobSummary = new System.Windows.Forms.Panel();
			this.chkAllRows = new MSCheckBox();
			this.lblJobs = new GroupLabel();
			this.gridJobs = new SimpleDataGrid();
			this.btnRefresh = new MSButton();
			this.btnCopyToClipboard = new MSButton();
			this.pnlMainContainer = new System.Windows.Forms.Panel();
			this.pnlRecentTasks = new System.Windows.Forms.Panel();
			this.timerProgressIndicator = new System.Windows.Forms.Timer(this.components);
			this.timerStatusRefresh = new System.Windows.Forms.Timer(this.components);
			this.lblCreateJobs = new RalviRio.Controls.GroupLabel();
			this.cmStorageJobs = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.miBackup = new System.Windows.Forms.ToolStripMenuItem();
			this.miMaintenance = new System.Windows.Forms.ToolStripMenuItem();
			this.miRebuildIndex = new System.Windows.Forms.ToolStripMenuItem();
			this.miVerifyStore = new System.Windows.Forms.ToolStripMenuItem();
			this.cmMiscJobs = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.miDirectorySync = new System.Windows.Forms.ToolStripMenuItem();
			this.miSendStatusReport = new System.Windows.Forms.ToolStripMenuItem();
			this.miProcessRetentionPolicies = new System.Windows.Forms.ToolStripMenuItem();
			this.miSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.miCreate = new System.Windows.Forms.ToolStripMenuItem();
			this.cmProfileJobs = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.miArchiving = new System.Windows.Forms.ToolStripMenuItem();
			this.miExporting = new System.Windows.Forms.ToolStripMenuItem();
			this.btnProfileJobs = new RalviRio.Controls.MSButton();
			this.btnStorageJobs = new RalviRio.Controls.MSButton();
			this.btnMiscJobs = new RalviRio.Controls.MSButton();
			this.progressIndicator = new System.Windows.Forms.PictureBox();
			this.pictureBox = new System.Windows.Forms.PictureBox();
			var localizedComponent = new LocalizedComponent(this.components);
			((System.ComponentModel.ISupportInitialize)(this.localizer)).BeginInit();
			this.pnlGridContainer.SuspendLayout();
			this.pnlRight.SuspendLayout();
			this.profileInfoContainer.SuspendLayout();
			this.cmJobs.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.picProfile32px)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.gridJobs)).BeginInit();
			this.pnlMainContainer.SuspendLayout();
			this.pnlRecentTasks.SuspendLayout();
			this.cmStorageJobs.SuspendLayout();
			this.cmMiscJobs.SuspendLayout();
			this.cmProfileJobs.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.progressIndicator)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox)).BeginInit();
			this.SuspendLayout();
			this.localizer.SetPropertyName(localizedComponent, "");
			this.localizer.SetResourceName(localizedComponent, "");
			this.lblHelpText.Location = new System.Drawing.Point(78, 16);
			this.lblHelpText.Name = "lblHelpText";
			this.localizer.SetPropertyName(this.lblHelpText, "");
			this.localizer.SetResourceName(this.lblHelpText, "HelpText");
			this.lblHelpText.Size = new System.Drawing.Size(606, 53);
			this.lblHelpText.TabIndex = 101;
			this.localizer.ResourcePrefix = "PageJobs_";
			this.localizer.ResourceSource = "RalviRio.Client.AdminTools.UI";
			this.pnlGridContainer.Controls.Add(this.pnlRight);
			this.pnlGridContainer.Controls.Add(this.chkAllRows);

			this.pnlGridContainer.Controls.Add(this.lblJobs);
			this.pnlGridContainer.Controls.Add(this.gridJobs);
			this.pnlGridContainer.Controls.Add(this.btnRefresh);
			this.pnlGridContainer.Controls.Add(this.btnCopyToClipboard);
			this.pnlGridContainer.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlGridContainer.Location = new System.Drawing.Point(0, 0);
			this.pnlGridContainer.Name = "pnlGridContainer";
			this.localizer.SetPropertyName(this.pnlGridContainer, "");
			this.localizer.SetResourceName(this.pnlGridContainer, "");
			this.pnlGridContainer.Size = new System.Drawing.Size(731, 446);
			this.pnlGridContainer.TabIndex = 2;
			this.pnlRight.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.pnlRight.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pnlRight.Controls.Add(this.profileInfoContainer);
			this.pnlRight.Location = new System.Drawing.Point(485, 36);
			this.pnlRight.Name = "pnlRight";
			this.localizer.SetPropertyName(this.pnlRight, "");
			this.localizer.SetResourceName(this.pnlRight, "");
			this.pnlRight.Size = new System.Drawing.Size(246, 402);
			this.pnlRight.TabIndex = 110;
			this.profileInfoContainer.Controls.Add(this.btnJobCancel);
			this.profileInfoContainer.Controls.Add(this.btnJobAllResults);
			this.profileInfoContainer.Controls.Add(this.btnJobRun);
			this.profileInfoContainer.Controls.Add(this.lblJobLastRun);
			this.profileInfoContainer.Controls.Add(this.btnJobLastResultDetails);
			this.profileInfoContainer.Controls.Add(this.lblJobLastRunTitle);
			this.profileInfoContainer.Controls.Add(this.lblJobStatus);
			this.profileInfoContainer.Controls.Add(this.lblJobStatusTitle);
			this.profileInfoContainer.Controls.Add(this.btnJobCommands);
			this.profileInfoContainer.Controls.Add(this.btnJobProperties);
			this.profileInfoContainer.Controls.Add(this.lblJobSummaryTitle);
			this.profileInfoContainer.Controls.Add(this.lblJobName);
			this.profileInfoContainer.Controls.Add(this.picProfile32px);
			this.profileInfoContainer.Controls.Add(this.pnlJobSummary);
			this.profileInfoContainer.Dock = System.Windows.Forms.DockStyle.Fill;
			this.profileInfoContainer.Location = new System.Drawing.Point(0, 0);
			this.profileInfoContainer.Name = "profileInfoContainer";
			this.localizer.SetPropertyName(this.profileInfoContainer, "");
			this.localizer.SetResourceName(this.profileInfoContainer, "");
			this.profileInfoContainer.Size = new System.Drawing.Size(244, 400);
			this.profileInfoContainer.TabIndex = 108;
			this.btnJobCancel.BackColor = System.Drawing.SystemColors.Control;
			this.btnJobCancel.Location = new System.Drawing.Point(122, 284);
			this.btnJobCancel.Name = "btnJobCancel";
			this.localizer.SetPropertyName(this.btnJobCancel, "");
			this.localizer.SetResourceName(this.btnJobCancel, "JobCancel");
			this.btnJobCancel.Size = new System.Drawing.Size(85, 23);
			this.btnJobCancel.TabIndex = 56;
			this.btnJobCancel.UseVisualStyleBackColor = true;
			this.btnJobCancel.Click += new System.EventHandler(this.btnJobCancel_Click);
			this.btnJobAllResults.BackColor = System.Drawing.SystemColors.Control;
			this.btnJobAllResults.Location = new System.Drawing.Point(122, 363);
			this.btnJobAllResults.Name = "btnJobAllResults";
			this.localizer.SetPropertyName(this.btnJobAllResults, "");
			this.localizer.SetResourceName(this.btnJobAllResults, "AllResults");
			this.btnJobAllResults.Size = new System.Drawing.Size(109, 23);
			this.btnJobAllResults.TabIndex = 4;
			this.btnJobAllResults.UseVisualStyleBackColor = true;
			this.btnJobAllResults.Click += new System.EventHandler(this.btnJobAllResults_Click);
			this.btnJobRun.BackColor = System.Drawing.SystemColors.Control;
			this.btnJobRun.Location = new System.Drawing.Point(31, 284);
			this.btnJobRun.Name = "btnJobRun";
			this.localizer.SetPropertyName(this.btnJobRun, "");
			this.localizer.SetResourceName(this.btnJobRun, "JobRun");
			this.btnJobRun.Size = new System.Drawing.Size(85, 23);
			this.btnJobRun.TabIndex = 2;
			this.btnJobRun.UseVisualStyleBackColor = true;
			this.btnJobRun.Click += new System.EventHandler(this.btnJobRun_Click);
			this.lblJobLastRun.AutoEllipsis = true;
			this.lblJobLastRun.AutoSize = true;
			this.lblJobLastRun.Cursor = System.Windows.Forms.Cursors.Default;
			this.lblJobLastRun.Location = new System.Drawing.Point(28, 343);
			this.lblJobLastRun.MaximumSize = new System.Drawing.Size(200, 0);
			this.lblJobLastRun.MinimumSize = new System.Drawing.Size(200, 0);
			this.lblJobLastRun.Name = "lblJobLastRun";
			this.localizer.SetPropertyName(this.lblJobLastRun, "");
			this.localizer.SetResourceName(this.lblJobLastRun, "");
			this.lblJobLastRun.Size = new System.Drawing.Size(200, 13);
			this.lblJobLastRun.TabIndex = 52;
			this.lblJobLastRun.Text = "[lblProfileLastRun]";
			this.lblJobLastRun.UseMnemonic = false;
			this.btnJobLastResultDetails.BackColor = System.Drawing.SystemColors.Control;
			this.btnJobLastResultDetails.Location = new System.Drawing.Point(31, 363);
			this.btnJobLastResultDetails.Name = "btnJobLastResultDetails";
			this.localizer.SetPropertyName(this.btnJobLastResultDetails, "");
			this.localizer.SetResourceName(this.btnJobLastResultDetails, "LastResult");
			this.btnJobLastResultDetails.Size = new System.Drawing.Size(85, 23);
			this.btnJobLastResultDetails.TabIndex = 3;
			this.btnJobLastResultDetails.UseVisualStyleBackColor = true;
			this.btnJobLastResultDetails.Click += new System.EventHandler(this.btnJobLastResultDetails_Click);
			this.lblJobLastRunTitle.ForeColor = System.Drawing.Color.FromArgb(0, 51, 153);
			this.lblJobLastRunTitle.Location = new System.Drawing.Point(11, 315);
			this.lblJobLastRunTitle.Name = "lblJobLastRunTitle";
			this.localizer.SetPropertyName(this.lblJobLastRunTitle, "");
			this.localizer.SetResourceName(this.lblJobLastRunTitle, "LastRunTitle");
			this.lblJobLastRunTitle.Size = new System.Drawing.Size(223, 23);
			this.lblJobLastRunTitle.TabIndex = 51;
			this.lblJobStatus.AutoEllipsis = true;
			this.lblJobStatus.AutoSize = true;
			this.lblJobStatus.Cursor = System.Windows.Forms.Cursors.Default;
			this.lblJobStatus.Location = new System.Drawing.Point(28, 263);
			this.lblJobStatus.MaximumSize = new System.Drawing.Size(200, 0);
			this.lblJobStatus.MinimumSize = new System.Drawing.Size(200, 0);
			this.lblJobStatus.Name = "lblJobStatus";
			this.localizer.SetPropertyName(this.lblJobStatus, "");
			this.localizer.SetResourceName(this.lblJobStatus, "");
			this.lblJobStatus.Size = new System.Drawing.Size(200, 13);
			this.lblJobStatus.TabIndex = 49;
			this.lblJobStatus.Text = "[lblJobStatus]";
			this.lblJobStatus.UseMnemonic = false;
			this.lblJobStatusTitle.ForeColor = System.Drawing.Color.FromArgb(0, 51, 153);
			this.lblJobStatusTitle.Location = new System.Drawing.Point(11, 236);
			this.lblJobStatusTitle.Name = "lblJobStatusTitle";
			this.localizer.SetPropertyName(this.lblJobStatusTitle, "");
			this.localizer.SetResourceName(this.lblJobStatusTitle, "JobStatusTitle");
			this.lblJobStatusTitle.Size = new System.Drawing.Size(223, 23);
			this.lblJobStatusTitle.TabIndex = 48;
			this.btnJobCommands.BackColor = System.Drawing.SystemColors.Control;
			this.btnJobCommands.DropDown = this.cmJobs;
			this.btnJobCommands.Image = RalviRio.Resources.Icons.ArrowDown11x4;
			this.btnJobCommands.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.btnJobCommands.Location = new System.Drawing.Point(146, 203);
			this.btnJobCommands.Name = "btnJobCommands";
			this.localizer.SetPropertyName(this.btnJobCommands, "");
			this.localizer.SetResourceName(this.btnJobCommands, "Commands");
			this.btnJobCommands.Size = new System.Drawing.Size(85, 23);
			this.btnJobCommands.TabIndex = 1;
			this.btnJobCommands.UseVisualStyleBackColor = true;
			this.cmJobs.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.cmJobs.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miStartNow,
            this.miCancelJob,
            this.miSeparator2,
            this.miActivateJob,
            this.miSeparator3,
            this.miCutJob,
            this.miCopyAction,
            this.miPasteJob,
            this.miDeleteJob,
            this.miSeparator4,
            this.miRename,
            this.miChangeOwner,
            this.miChangeSchedule});
			this.cmJobs.Name = "profileContextMenu";
			this.localizer.SetPropertyName(this.cmJobs, "");
			this.localizer.SetResourceName(this.cmJobs, "");
			this.cmJobs.Size = new System.Drawing.Size(227, 242);
			this.miStartNow.Name = "miStartNow";
			this.localizer.SetPropertyName(this.miStartNow, "");
			this.localizer.SetResourceName(this.miStartNow, "StartJob");
			this.miStartNow.Size = new System.Drawing.Size(226, 22);
			this.miStartNow.Click += new System.EventHandler(this.miStartNow_Click);
			this.miCancelJob.Name = "miCancelJob";
			this.localizer.SetPropertyName(this.miCancelJob, "");
			this.localizer.SetResourceName(this.miCancelJob, "CancelJob");
			this.miCancelJob.Size = new System.Drawing.Size(226, 22);
			this.miCancelJob.Click += new System.EventHandler(this.miCancelJob_Click);
			this.miSeparator2.Name = "miSeparator2";
			this.localizer.SetPropertyName(this.miSeparator2, "");
			this.localizer.SetResourceName(this.miSeparator2, "");
			this.miSeparator2.Size = new System.Drawing.Size(223, 6);
			this.miActivateJob.Checked = true;
			this.miActivateJob.CheckOnClick = true;
			this.miActivateJob.CheckState = System.Windows.Forms.CheckState.Checked;
			this.miActivateJob.Name = "miActivateJob";
			this.localizer.SetPropertyName(this.miActivateJob, "");
			this.localizer.SetResourceName(this.miActivateJob, "JobActivate");
			this.miActivateJob.Size = new System.Drawing.Size(226, 22);
			this.miActivateJob.Click += new System.EventHandler(this.miActivateJob_Click);
			this.miSeparator3.Name = "miSeparator3";
			this.localizer.SetPropertyName(this.miSeparator3, "");
			this.localizer.SetResourceName(this.miSeparator3, "");
			this.miSeparator3.Size = new System.Drawing.Size(223, 6);
			this.miCutJob.Image = RalviRio.Resources.Icons.Cut16;
			this.miCutJob.Name = "miCutJob";
			this.localizer.SetPropertyName(this.miCutJob, "");
			this.localizer.SetResourceName(this.miCutJob, "JobCut");
			this.miCutJob.ShortcutKeys = System.Windows.Forms.Keys.X | System.Windows.Forms.Keys.Control;
			this.miCutJob.Size = new System.Drawing.Size(226, 22);
			this.miCutJob.Click += new System.EventHandler(this.miCutJob_Click);
			this.miCopyAction.Image = RalviRio.Resources.Icons.Copy16;
			this.miCopyAction.Name = "miCopyAction";
			this.localizer.SetPropertyName(this.miCopyAction, "");
			this.localizer.SetResourceName(this.miCopyAction, "JobsActionClipboard");
			this.miCopyAction.ShortcutKeys = System.Windows.Forms.Keys.C | System.Windows.Forms.Keys.Control;
			this.miCopyAction.Size = new System.Drawing.Size(226, 22);
			this.miCopyAction.Click += new System.EventHandler(this.miCopyAction_Click);
			this.miPasteJob.Image = RalviRio.Resources.Icons.Paste16;
			this.miPasteJob.Name = "miPasteJob";
			this.localizer.SetPropertyName(this.miPasteJob, "");
			this.localizer.SetResourceName(this.miPasteJob, "JobPaste");
			this.miPasteJob.ShortcutKeys = System.Windows.Forms.Keys.V | System.Windows.Forms.Keys.Control;
			this.miPasteJob.Size = new System.Drawing.Size(226, 22);
			this.miPasteJob.Click += new System.EventHandler(this.miPasteJob_Click);
			this.miDeleteJob.Image = RalviRio.Resources.Icons.Delete16;
			this.miDeleteJob.Name = "miDeleteJob";
			this.localizer.SetPropertyName(this.miDeleteJob, "");
			this.localizer.SetResourceName(this.miDeleteJob, "DeleteJob");
			this.miDeleteJob.ShortcutKeys = System.Windows.Forms.Keys.Delete;
			this.miDeleteJob.Size = new System.Drawing.Size(226, 22);
			this.miDeleteJob.Click += new System.EventHandler(this.miDeleteJob_Click);
			this.miSeparator4.Name = "miSeparator4";
			this.localizer.SetPropertyName(this.miSeparator4, "");
			this.localizer.SetResourceName(this.miSeparator4, "");
			this.miSeparator4.Size = new System.Drawing.Size(223, 6);
			this.miRename.Name = "miRename";
			this.localizer.SetPropertyName(this.miRename, "");
			this.localizer.SetResourceName(this.miRename, "JobRename");
			this.miRename.ShortcutKeys = System.Windows.Forms.Keys.F2;
			this.miRename.Size = new System.Drawing.Size(226, 22);
			this.miRename.Click += new System.EventHandler(this.miRename_Click);
			this.miChangeOwner.Name = "miChangeOwner";
			this.localizer.SetPropertyName(this.miChangeOwner, "");
			this.localizer.SetResourceName(this.miChangeOwner, "ChangeOwner");
			this.miChangeOwner.Size = new System.Drawing.Size(226, 22);
			this.miChangeOwner.Click += new System.EventHandler(this.miChangeOwner_Click);
			this.miChangeSchedule.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
			this.miChangeSchedule.Name = "miChangeSchedule";
			this.localizer.SetPropertyName(this.miChangeSchedule, "");
			this.localizer.SetResourceName(this.miChangeSchedule, "ChangeSchedule");
			this.miChangeSchedule.Size = new System.Drawing.Size(226, 22);
			this.miChangeSchedule.Click += new System.EventHandler(this.miChangeSchedule_Click);
			this.btnJobProperties.BackColor = System.Drawing.SystemColors.Control;
			this.btnJobProperties.Location = new System.Drawing.Point(31, 203);
			this.btnJobProperties.Name = "btnJobProperties";
			this.localizer.SetPropertyName(this.btnJobProperties, "");
			this.localizer.SetResourceName(this.btnJobProperties, "Properties");
			this.btnJobProperties.Size = new System.Drawing.Size(109, 23);
			this.btnJobProperties.TabIndex = 0;
			this.btnJobProperties.UseVisualStyleBackColor = true;
			this.btnJobProperties.Click += new System.EventHandler(this.btnJobProperties_Click);
			this.lblJobSummaryTitle.ForeColor = System.Drawing.Color.FromArgb(0, 51, 153);
			this.lblJobSummaryTitle.Location = new System.Drawing.Point(11, 55);
			this.lblJobSummaryTitle.Name = "lblJobSummaryTitle";
			this.localizer.SetPropertyName(this.lblJobSummaryTitle, "");
			this.localizer.SetResourceName(this.lblJobSummaryTitle, "JobSummaryTitle");
			this.lblJobSummaryTitle.Size = new System.Drawing.Size(223, 23);
			this.lblJobSummaryTitle.TabIndex = 36;
			this.lblJobName.AutoEllipsis = true;
			this.lblJobName.BackColor = System.Drawing.Color.White;
			this.lblJobName.Font = new System.Drawing.Font("Tahoma", 10F);
			this.lblJobName.ForeColor = System.Drawing.Color.FromArgb(0, 51, 153);
			this.lblJobName.Location = new System.Drawing.Point(50, 18);
			this.lblJobName.Name = "lblJobName";
			this.localizer.SetPropertyName(this.lblJobName, "");
			this.localizer.SetResourceName(this.lblJobName, "");
			this.lblJobName.Size = new System.Drawing.Size(184, 25);
			this.lblJobName.TabIndex = 34;
			this.lblJobName.Text = "[Job Name]";
			this.lblJobName.UseMnemonic = false;
			this.picProfile32px.Image = RalviRio.Resources.Icons.Clock32;
			this.picProfile32px.Location = new System.Drawing.Point(11, 11);
			this.picProfile32px.Name = "picProfile32px";
			this.localizer.SetPropertyName(this.picProfile32px, "");
			this.localizer.SetResourceName(this.picProfile32px, "");
			this.picProfile32px.Size = new System.Drawing.Size(32, 32);
			this.picProfile32px.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			this.picProfile32px.TabIndex = 33;
			this.picProfile32px.TabStop = false;
			this.pnlJobSummary.Location = new System.Drawing.Point(31, 81);
			this.pnlJobSummary.Name = "pnlJobSummary";
			this.localizer.SetPropertyName(this.pnlJobSummary, "");
			this.localizer.SetResourceName(this.pnlJobSummary, "");
			this.pnlJobSummary.Size = new System.Drawing.Size(200, 116);
			this.pnlJobSummary.TabIndex = 55;
			this.chkAllRows.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
			this.chkAllRows.AutoSize = true;
			this.chkAllRows.Location = new System.Drawing.Point(4, 418);
			this.chkAllRows.Name = "chkAllRows";
			this.localizer.SetPropertyName(this.chkAllRows, "");
			this.localizer.SetResourceName(this.chkAllRows, "AllRows");
			this.chkAllRows.Size = new System.Drawing.Size(79, 17);
			this.chkAllRows.TabIndex = 109;
			this.chkAllRows.UseVisualStyleBackColor = true;
			this.chkAllRows.CheckedChanged += new System.EventHandler(this.chkAllRows_CheckedChanged);
			this.lblJobs.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.lblJobs.Font = new System.Drawing.Font("Tahoma", 10F);
			this.lblJobs.ForeColor = System.Drawing.Color.FromArgb(0, 51, 153);
			this.lblJobs.Location = new System.Drawing.Point(0, 0);
			this.lblJobs.Name = "lblJobs";
			this.localizer.SetPropertyName(this.lblJobs, "");
			this.localizer.SetResourceName(this.lblJobs, "Jobs");
			this.lblJobs.Size = new System.Drawing.Size(731, 21);
			this.lblJobs.TabIndex = 107;
			this.gridJobs.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.gridJobs.ColumnAutoSize = false;
			this.gridJobs.ColumnsClickable = true;
			this.gridJobs.ColumnTextAligns = "L;L;L;L;L;L;L;L";
			this.gridJobs.ColumnWidths = "";
			this.gridJobs.ContextMenuStrip = this.cmJobs;
			this.gridJobs.Location = new System.Drawing.Point(4, 36);
			this.gridJobs.MultiSelect = true;
			this.gridJobs.Name = "gridJobs";
			this.localizer.SetPropertyName(this.gridJobs, "");
			this.localizer.SetResourceName(this.gridJobs, "");
			this.gridJobs.Size = new System.Drawing.Size(473, 371);
			this.gridJobs.SmallImageList = null;
			this.gridJobs.StateImageList = null;
			this.gridJobs.TabIndex = 0;
			this.gridJobs.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.gridJobs_ColumnClick);
			this.gridJobs.ItemActivate += new System.EventHandler(this.grid_ItemActivate);
			this.gridJobs.SelectedKeyChanged += new System.EventHandler(this.gridJobs_SelectedKeyChanged);
			this.gridJobs.KeyDown += new System.Windows.Forms.KeyEventHandler(this.gridJobs_KeyDown);
			this.btnRefresh.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.btnRefresh.BackColor = System.Drawing.SystemColors.Control;
			this.btnRefresh.Image = RalviRio.Resources.Icons.Refresh16;
			this.btnRefresh.Location = new System.Drawing.Point(447, 413);
			this.btnRefresh.Name = "btnRefresh";
			this.localizer.SetPropertyName(this.btnRefresh, "");
			this.localizer.SetResourceName(this.btnRefresh, "");
			this.btnRefresh.Size = new System.Drawing.Size(30, 25);
			this.btnRefresh.TabIndex = 2;
			this.btnRefresh.UseVisualStyleBackColor = true;
			this.btnRefresh.Click += new System.EventHandler(this.btnRefresh_Click);
			this.btnCopyToClipboard.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.btnCopyToClipboard.BackColor = System.Drawing.SystemColors.Control;
			this.btnCopyToClipboard.Image = RalviRio.Resources.Icons.Copy16;
			this.btnCopyToClipboard.Location = new System.Drawing.Point(411, 413);
			this.btnCopyToClipboard.Name = "btnCopyToClipboard";
			this.localizer.SetPropertyName(this.btnCopyToClipboard, "");
			this.localizer.SetResourceName(this.btnCopyToClipboard, "");
			this.btnCopyToClipboard.Size = new System.Drawing.Size(30, 25);
			this.btnCopyToClipboard.TabIndex = 1;
			this.btnCopyToClipboard.UseVisualStyleBackColor = true;
			this.btnCopyToClipboard.Click += new System.EventHandler(this.btnCopyToClipboard_Click);
			this.pnlMainContainer.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.pnlMainContainer.Controls.Add(this.pnlRecentTasks);
			this.pnlMainContainer.Location = new System.Drawing.Point(77, 151);
			this.pnlMainContainer.Name = "pnlMainContainer";
			this.localizer.SetPropertyName(this.pnlMainContainer, "");
			this.localizer.SetResourceName(this.pnlMainContainer, "");
			this.pnlMainContainer.Size = new System.Drawing.Size(731, 446);
			this.pnlMainContainer.TabIndex = 0;
			this.pnlRecentTasks.Controls.Add(this.pnlGridContainer);
			this.pnlRecentTasks.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlRecentTasks.Location = new System.Drawing.Point(0, 0);
			this.pnlRecentTasks.Name = "pnlRecentTasks";
			this.localizer.SetPropertyName(this.pnlRecentTasks, "");
			this.localizer.SetResourceName(this.pnlRecentTasks, "");
			this.pnlRecentTasks.Size = new System.Drawing.Size(731, 446);
			this.pnlRecentTasks.TabIndex = 1;
			this.timerProgressIndicator.Enabled = true;
			this.localizer.SetPropertyName(this.timerProgressIndicator, "");
			this.localizer.SetResourceName(this.timerProgressIndicator, "");
			this.timerProgressIndicator.Tick += new System.EventHandler(this.timerProgressIndicator_Tick);
			this.timerStatusRefresh.Enabled = true;
			this.timerStatusRefresh.Interval = 2500;
			this.localizer.SetPropertyName(this.timerStatusRefresh, "");
			this.localizer.SetResourceName(this.timerStatusRefresh, "");
			this.timerStatusRefresh.Tick += new System.EventHandler(this.timerStatusRefresh_Tick);

			this.lblCreateJobs.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.lblCreateJobs.Font = new System.Drawing.Font("Tahoma", 10F);
			this.lblCreateJobs.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(51)))), ((int)(((byte)(153)))));
			this.lblCreateJobs.Location = new System.Drawing.Point(77, 82);
			this.lblCreateJobs.Name = "lblCreateJobs";
			this.localizer.SetPropertyName(this.lblCreateJobs, "");
			this.localizer.SetResourceName(this.lblCreateJobs, "CreateJobs");
			this.lblCreateJobs.Size = new System.Drawing.Size(731, 21);
			this.lblCreateJobs.TabIndex = 115;
			this.cmStorageJobs.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.cmStorageJobs.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miBackup,
            this.miMaintenance,
            this.miRebuildIndex,
            this.miVerifyStore});
			this.cmStorageJobs.Name = "cmStorageJobs";
			this.localizer.SetPropertyName(this.cmStorageJobs, "");
			this.localizer.SetResourceName(this.cmStorageJobs, "");
			this.cmStorageJobs.Size = new System.Drawing.Size(210, 92);
			this.miBackup.Image = RalviRio.Resources.Icons.Backup16;
			this.miBackup.Name = "miBackup";
			this.localizer.SetPropertyName(this.miBackup, "");
			this.localizer.SetResourceName(this.miBackup, "JobBackup");
			this.miBackup.Size = new System.Drawing.Size(209, 22);
			this.miBackup.Click += new System.EventHandler(this.miBackup_Click);
			this.miMaintenance.Image = RalviRio.Resources.Icons.DataGear16;
			this.miMaintenance.Name = "miMaintenance";
			this.localizer.SetPropertyName(this.miMaintenance, "");
			this.localizer.SetResourceName(this.miMaintenance, "JobMaintainAllDatabases");
			this.miMaintenance.Size = new System.Drawing.Size(209, 22);
			this.miMaintenance.Click += new System.EventHandler(this.miMaintenance_Click);
			this.miRebuildIndex.Image = RalviRio.Resources.Icons.RebuildIndex16;
			this.miRebuildIndex.Name = "miRebuildIndex";
			this.localizer.SetPropertyName(this.miRebuildIndex, "");
			this.localizer.SetResourceName(this.miRebuildIndex, "JobRebuildAllIndexes");
			this.miRebuildIndex.Size = new System.Drawing.Size(209, 22);
			this.miRebuildIndex.Click += new System.EventHandler(this.miRebuildIndex_Click);
			this.miVerifyStore.Image = RalviRio.Resources.Icons.DataVerify16;
			this.miVerifyStore.Name = "miVerifyStore";
			this.localizer.SetPropertyName(this.miVerifyStore, "");
			this.localizer.SetResourceName(this.miVerifyStore, "JobVerifyAllStores");
			this.miVerifyStore.Size = new System.Drawing.Size(209, 22);
			this.miVerifyStore.Click += new System.EventHandler(this.miVerifyStore_Click);
			this.cmMiscJobs.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.cmMiscJobs.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miDirectorySync,
            this.miSendStatusReport,
            this.miProcessRetentionPolicies,
            this.miSeparator1,
            this.miCreate});
			this.cmMiscJobs.Name = "cmMiscJobs";
			this.localizer.SetPropertyName(this.cmMiscJobs, "");
			this.localizer.SetResourceName(this.cmMiscJobs, "");
			this.cmMiscJobs.Size = new System.Drawing.Size(209, 120);
			this.miDirectorySync.Image = RalviRio.Resources.Icons.DirectorySync16;
			this.miDirectorySync.Name = "miDirectorySync";
			this.localizer.SetPropertyName(this.miDirectorySync, "");
			this.localizer.SetResourceName(this.miDirectorySync, "JobDirectorySync");
			this.miDirectorySync.Size = new System.Drawing.Size(208, 22);
			this.miDirectorySync.Click += new System.EventHandler(this.miDirectorySync_Click);
			this.miSendStatusReport.Image = RalviRio.Resources.Icons.StatusReport16;
			this.miSendStatusReport.Name = "miSendStatusReport";
			this.localizer.SetPropertyName(this.miSendStatusReport, "");
			this.localizer.SetResourceName(this.miSendStatusReport, "JobSendStatusReport");
			this.miSendStatusReport.Size = new System.Drawing.Size(208, 22);
			this.miSendStatusReport.Click += new System.EventHandler(this.miSendStatusReport_Click);
			this.miProcessRetentionPolicies.Image = RalviRio.Resources.Icons.SymbolParagraph16;
			this.miProcessRetentionPolicies.Name = "miProcessRetentionPolicies";
			this.localizer.SetPropertyName(this.miProcessRetentionPolicies, "");
			this.localizer.SetResourceName(this.miProcessRetentionPolicies, "ProcessRetentionPolicies");
			this.miProcessRetentionPolicies.Size = new System.Drawing.Size(208, 22);
			this.miProcessRetentionPolicies.Click += new System.EventHandler(this.miProcessRetentionPolicies_Click);
			this.miSeparator1.Name = "miSeparator1";
			this.localizer.SetPropertyName(this.miSeparator1, "");
			this.localizer.SetResourceName(this.miSeparator1, "");
			this.miSeparator1.Size = new System.Drawing.Size(205, 6);
			this.miCreate.Name = "miCreate";
			this.localizer.SetPropertyName(this.miCreate, "");
			this.localizer.SetResourceName(this.miCreate, "Create");
			this.miCreate.Size = new System.Drawing.Size(208, 22);
			this.miCreate.Click += new System.EventHandler(this.miCreate_Click);
			this.cmProfileJobs.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miArchiving,
            this.miExporting});
			this.cmProfileJobs.Name = "cmProfileJobs";
			this.localizer.SetPropertyName(this.cmProfileJobs, "");
			this.localizer.SetResourceName(this.cmProfileJobs, "");
			this.cmProfileJobs.Size = new System.Drawing.Size(194, 48);
			this.miArchiving.Image = RalviRio.Resources.Icons.Import16;
			this.miArchiving.Name = "miArchiving";
			this.localizer.SetPropertyName(this.miArchiving, "");
			this.localizer.SetResourceName(this.miArchiving, "JobProfileArchiving");
			this.miArchiving.Size = new System.Drawing.Size(193, 22);
			this.miArchiving.Click += new System.EventHandler(this.miArchiving_Click);
			this.miExporting.Image = RalviRio.Resources.Icons.Export16;
			this.miExporting.Name = "miExporting";
			this.localizer.SetPropertyName(this.miExporting, "");
			this.localizer.SetResourceName(this.miExporting, "JobProfileExporting");
			this.miExporting.Size = new System.Drawing.Size(193, 22);
			this.miExporting.Click += new System.EventHandler(this.miExporting_Click);
			this.btnProfileJobs.DropDown = this.cmProfileJobs;
			this.btnProfileJobs.Image = RalviRio.Resources.Icons.ArrowDown11x4;
			this.btnProfileJobs.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.btnProfileJobs.Location = new System.Drawing.Point(194, 115);
			this.btnProfileJobs.Name = "btnProfileJobs";
			this.localizer.SetPropertyName(this.btnProfileJobs, "");
			this.localizer.SetResourceName(this.btnProfileJobs, "ProfileJobs");
			this.btnProfileJobs.Size = new System.Drawing.Size(104, 23);
			this.btnProfileJobs.TabIndex = 117;
			this.btnProfileJobs.UseVisualStyleBackColor = true;
			this.btnStorageJobs.DropDown = this.cmStorageJobs;
			this.btnStorageJobs.Image = RalviRio.Resources.Icons.ArrowDown11x4;
			this.btnStorageJobs.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.btnStorageJobs.Location = new System.Drawing.Point(84, 115);
			this.btnStorageJobs.Name = "btnStorageJobs";
			this.localizer.SetPropertyName(this.btnStorageJobs, "");
			this.localizer.SetResourceName(this.btnStorageJobs, "StorageJobs");
			this.btnStorageJobs.Size = new System.Drawing.Size(104, 23);
			this.btnStorageJobs.TabIndex = 116;
			this.btnStorageJobs.UseVisualStyleBackColor = true;
			this.btnMiscJobs.DropDown = this.cmMiscJobs;
			this.btnMiscJobs.Image = RalviRio.Resources.Icons.ArrowDown11x4;
			this.btnMiscJobs.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.btnMiscJobs.Location = new System.Drawing.Point(304, 115);
			this.btnMiscJobs.Name = "btnMiscJobs";
			this.localizer.SetPropertyName(this.btnMiscJobs, "");
			this.localizer.SetResourceName(this.btnMiscJobs, "MiscJobs");
			this.btnMiscJobs.Size = new System.Drawing.Size(104, 23);
			this.btnMiscJobs.TabIndex = 216;
			this.btnMiscJobs.UseVisualStyleBackColor = true;
			this.progressIndicator.Image = RalviRio.Resources.Images.ProgressIndicator;
			this.progressIndicator.Location = new System.Drawing.Point(16, 74);
			this.progressIndicator.Name = "progressIndicator";
			this.localizer.SetPropertyName(this.progressIndicator, "");
			this.localizer.SetResourceName(this.progressIndicator, "");
			this.progressIndicator.Size = new System.Drawing.Size(48, 38);
			this.progressIndicator.TabIndex = 110;
			this.progressIndicator.TabStop = false;
			this.progressIndicator.Visible = false;
			this.pictureBox.Image = RalviRio.Resources.Icons.Clock48;
			this.pictureBox.Location = new System.Drawing.Point(16, 10);
			this.pictureBox.Name = "pictureBox";
			this.localizer.SetPropertyName(this.pictureBox, "");
			this.localizer.SetResourceName(this.pictureBox, "");
			this.pictureBox.Size = new System.Drawing.Size(48, 48);
			this.pictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			this.pictureBox.TabIndex = 102;
			this.pictureBox.TabStop = false;
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.AutoScrollMinSize = new System.Drawing.Size(750, 0);
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.btnProfileJobs);
			this.Controls.Add(this.btnStorageJobs);
			this.Controls.Add(this.btnMiscJobs);
			this.Controls.Add(this.lblCreateJobs);
			this.Controls.Add(this.progressIndicator);
			this.Controls.Add(this.pictureBox);
			this.Controls.Add(this.lblHelpText);
			this.Controls.Add(this.pnlMainContainer);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.Name = "PageJobs";
			this.localizer.SetPropertyName(this, "");
			this.localizer.SetResourceName(this, "");
			this.Size = new System.Drawing.Size(825, 600);
			((System.ComponentModel.ISupportInitialize)(this.localizer)).EndInit();
			this.pnlGridContainer.ResumeLayout(false);
			this.pnlGridContainer.PerformLayout();
			this.pnlRight.ResumeLayout(false);
			this.profileInfoContainer.ResumeLayout(false);
			this.profileInfoContainer.PerformLayout();
			this.cmJobs.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.picProfile32px)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.gridJobs)).EndInit();
			this.pnlMainContainer.ResumeLayout(false);
			this.pnlRecentTasks.ResumeLayout(false);
			this.cmStorageJobs.ResumeLayout(false);
			this.cmMiscJobs.ResumeLayout(false);
			this.cmProfileJobs.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.progressIndicator)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox)).EndInit();
			this.ResumeLayout(false);
		}
	}
}
