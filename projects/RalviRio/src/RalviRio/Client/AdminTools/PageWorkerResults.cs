/*
 * Shows the results of archiving and export profile runs and of scheduled jobs in one sortable
 * grid, filtered by date range, result type and outcome. The host calls Initialize(object[]),
 * which sets the restriction type and ID, loads the retention setting, builds the combo items and
 * grid columns, and then calls DoRefresh. DoRefresh fetches worker and job results from
 * ClientContext.Current.Intf, wraps each in a ResultInfo, sorts them with InternalSortGrid and
 * fills the grid, skipping rows hidden by the outcome filter. Grid keys are positive for worker
 * results and negative for job results, and grid_ItemActivate uses that sign to choose which
 * report to download. Admins see the retention setting, which is loaded in Initialize and saved in
 * CloseQuery.
 */
using RalviRio.Client;
using RalviRio.Client.AdminTools;
using RalviRio.Common;
using RalviRio.Common.Dialogs;
using RalviRio.Common.Progress;
using RalviRio.Common.Types;
using RalviRio.Common.WorkerFramework;
using RalviRio.Controls;
using RalviRio.Resources;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace RalviRio.Client.AdminTools
{
	[HelpTopic("arch_results")]
	public class PageWorkerResults : MSUserControl, IPage2, IPage, IPageNotify, IHelpTopicProvider
	{

		/// <summary>
		/// Bit flags tested with &amp; in DoRefresh and Notify: Profiles (3) is Archiving|Export
		/// and All (7) adds Job.
		/// </summary>
		[Flags]
		public enum ResultType
		{
			None = 0,
			Archiving = 1,
			Export = 2,
			Job = 4,

			Profiles = 3,
			All = 7
		}

		/// <summary>
		/// Null means no restriction. Otherwise it is passed to both server list calls, so only
		/// results for that one ID are fetched.
		/// </summary>
		private long? _restrictToID = null;
		/// <summary>
		/// Selects the job layout or the profile layout and the settings key. It stays None when
		/// Initialize gets no ResultType, and then ReadSettings, WriteSettings and Notify do
		/// nothing.
		/// </summary>
		private ResultType _restrictToType = ResultType.None;
		/// <summary>
		/// Rows from the last DoRefresh in sorted order, including rows the outcome filter hid.
		/// grid_ItemActivate finds the activated item here by key.
		/// </summary>
		private List<ResultInfo> _list = new List<ResultInfo>();
		/// <summary>
		/// Cached server results, reused by DoRefresh(false) so a column sort does not query the
		/// server again.
		/// </summary>
		private WorkerResultCollection wlist = new WorkerResultCollection();
		private JobResultCollection jlist = new JobResultCollection();
		/// <summary>
		/// Loaded only in job mode. ImageIndexFromJob uses it to give a RunProfile job an archive
		/// or export icon.
		/// </summary>
		private ProfileList _profileList = null;

		private ImageList ilJobs;
		/// <summary>
		/// -1 until a column is clicked. InternalSortGrid then falls to its default case, so with
		/// _currentSortDesc true the first view lists the newest start time first.
		/// </summary>
		private int _currentSortColumn = -1;
		private bool _currentSortDesc = true;
		private IPageHost _host;

		private IContainer components;
		private MSButton btnRefresh;
		private MSButton btnCopyToClipboard;
		private DateRangeControl dateRangeControl;
		private MSButton btnApplyDateRange;
		private MSLabel lblHelpText;
		private PictureBox pictureBox;
		private GroupLabel lblRecentTasks;
		private GroupLabel lblDeleteRecentTasksAfter;
		private MSLabel lblDeleteRecentTasksAfterDesc;
		private MSComboBox cmbDeleteRecentTasksAfterInterval;
		private MSTextBox edtDeleteRecentTasksAfterNumber;
		private FormLocalizer localizer;
		private Panel pnlGridContainer;
		private SimpleDataGrid grid;
		private Panel msgResultsFilteredMargin;
		private MessageBoxControl msgResultsFiltered;
		private Panel pnlMainContainer;
		private Panel pnlRecentTasks;
		private Panel pnlDeleteRecentTasksAfter;
		private MSComboBox cmbResultType;
		private MSComboBox cmbFilter;

		/// <summary>
		/// Wraps either a worker result or a job result, and each constructor sets only one of the
		/// two. Properties that read JobInfo whenever WorkerInfo is null expect the job constructor
		/// to have been used.
		/// </summary>
		private class ResultInfo
		{

			public ResultInfo(WorkerResultInfo workerInfo)
			{
				this.WorkerInfo = workerInfo;
			}

			public ResultInfo(JobResultInfo jobResult, ProfileList profileList)
			{
				this.JobInfo = jobResult;
				this.ProfileList = profileList;
			}

			public WorkerResultInfo WorkerInfo { get; private set; }
			public JobResultInfo JobInfo { get; private set; }
			public ProfileList ProfileList { get; private set; }

			/// <summary>
			/// Indexes into grid.StateImageList from the constructor: 0 is the tick for success, 2
			/// the exclamation for cancelled or warnings, and 1 the hand for every other result.
			/// </summary>
			public int StateImageIndex
			{
				get
				{
					switch (Result)
					{
						case ManagedWorkerResultType.Succeeded:
							return 0;

						case ManagedWorkerResultType.Cancelled:
						case ManagedWorkerResultType.CompletedWithWarnings:
							return 2;

						default:
							return 1;
					}
				}
			}
			/// <summary>
			/// Indexes into ilJobs. A worker result gets 1 (export) when its type is 'E' and 0
			/// otherwise, and a job result is mapped from its command line.
			/// </summary>
			public int TypeImageIndex
			{
				get
				{
					if (this.WorkerInfo != null)
					{
						return WorkerInfo.Type == 'E' ? 1 : 0;
					}
					if (this.JobInfo != null)
					{
						return this.ImageIndexFromJob(JobInfo.JobAction);
					}

					return -1;
				}
			}

			/// <summary>
			/// Maps the validated command to an ilJobs index. A RunProfile job gets the archive or
			/// export icon of the profile named by its "id" parameter, and falls back to 2 (clock)
			/// when the profile list is null, the id is blank or not a number, or no profile
			/// matches.
			/// </summary>
			private int ImageIndexFromJob(string action)
			{
				switch (KnownJobsMapping.ExtractValidatedCommandFromCommandLine(action))
				{
					case KnownJobsMapping.KnownJob.CreateBackup:
						return 3;

					case KnownJobsMapping.KnownJob.MaintainFileSystemDatabases:
						return 4;

					case KnownJobsMapping.KnownJob.RebuildSelectedStoreIndexes:
						return 6;

					case KnownJobsMapping.KnownJob.VerifyStores:
						return 5;

					case KnownJobsMapping.KnownJob.RunProfile:
						if ((this.ProfileList                                              != null) &&
							(CommandLineParser.ExtractParameterValue(action, "id") is string profileIdStr) &&
							(string.IsNullOrWhiteSpace(profileIdStr) == false)               &&
							(long.TryParse(profileIdStr, out var profileId)))
						{
							ProfileInfo profileInfo = this.ProfileList.FirstOrDefault(x => x.ProfileID == profileId);
							if (profileInfo != null)
							{
								return profileInfo.Type == 'E' ? 1 /* export */ : 0 /* archive */;
							}
						}
						return 2;

					case KnownJobsMapping.KnownJob.DirectorySync:
						return 7;

					case KnownJobsMapping.KnownJob.SendStatusReport:
						return 8;

					case KnownJobsMapping.KnownJob.ProcessRetentionPolicies:
						return 9;

					case KnownJobsMapping.KnownJob.None:
					default:
						return 2;
				}
			}

			/// <summary>
			/// Negating job IDs keeps the two ID spaces apart in one grid: worker result 15 has key
			/// 15, while job result 15 has key -15. grid_ItemActivate relies on this sign, and a
			/// key of 0 matches neither of its branches.
			/// </summary>
			public long Key
			{
				get
				{
					return this.WorkerInfo != null ? this.WorkerInfo.WorkerResultID : -this.JobInfo.JobResultID;
				}
			}

			/// <summary>
			/// The unsigned ID that the server download calls expect.
			/// </summary>
			public long ID
			{
				get
				{
					return this.WorkerInfo != null ? this.WorkerInfo.WorkerResultID : this.JobInfo.JobResultID;
				}
			}

			public string Name
			{
				get
				{
					return this.WorkerInfo != null ? this.WorkerInfo.ProfileNameForDisplay : this.JobInfo.JobName;
				}
			}

			public ManagedWorkerResultType Result
			{
				get
				{
					return this.WorkerInfo != null ? this.WorkerInfo.Result : this.JobInfo.Result;
				}
			}

			public DateTime StartTime
			{
				get
				{
					return this.WorkerInfo != null ? this.WorkerInfo.StartTime : this.JobInfo.StartDateTime;
				}
			}

			public DateTime? CompleteTime
			{
				get
				{
					return this.WorkerInfo != null ? (DateTime?)this.WorkerInfo.CompleteTime : (DateTime?)this.JobInfo.CompleteDateTime;
				}
			}

			public string MachineName
			{
				get
				{
					return this.WorkerInfo != null ? this.WorkerInfo.MachineName : this.JobInfo.MachineName;
				}
			}

			/// <summary>
			/// Empty for jobs and exports. Otherwise the count is formatted with group separators,
			/// for example 12345 becomes "12,345" plus the label in an English culture.
			/// </summary>
			public string ItemsArchived
			{
				get
				{
					if (this.WorkerInfo == null || this.WorkerInfo.Type == 'E')
						return string.Empty;
					else
						return this.WorkerInfo.ItemsArchived.ToString("N0") + " " + StringResources.WorkerResultsMessages;
				}
			}

			/// <summary>
			/// Returns -1 in the same cases, so those rows sort below any real count when
			/// ascending.
			/// </summary>
			public int    ItemsArchivedInt
			{
				get
				{
					return this.WorkerInfo == null || this.WorkerInfo.Type == 'E' ? -1 : this.WorkerInfo.ItemsArchived;
				}
			}

			/// <summary>
			/// A blank user name is shown as the deleted-user text.
			/// </summary>
			public string UserName
			{
				get
				{
					if (this.WorkerInfo != null)
					{
						return !string.IsNullOrWhiteSpace(this.WorkerInfo.UserName) ? this.WorkerInfo.UserName : StringResources.WorkerResultsDeletedUser;
					}

					if (this.JobInfo != null)
					{
						return !string.IsNullOrWhiteSpace(this.JobInfo.JobUsername) ? this.JobInfo.JobUsername : StringResources.WorkerResultsDeletedUser;
					}

					return string.Empty;
				}
			}

		}

		public PageWorkerResults()
		{
			InitializeComponent();

			// The order of these icons fixes the indexes returned by TypeImageIndex and
			// ImageIndexFromJob, so a reorder must update both.
			this.ilJobs = ImageListFactory.CreateSmallImageList(new Bitmap[]{
				Icons.Import16,               /* 0 */
				Icons.Export16,               /* 1 */
				Icons.Clock16,                /* 2 */
				Icons.Backup16,               /* 3 */
				Icons.DataGear16,             /* 4 */
				Icons.DataVerify16,           /* 5 */
				Icons.RebuildIndex16,         /* 6 */
				Icons.DirectorySync16,        /* 7 */
				Icons.StatusReport16,         /* 8 */
				Icons.SymbolParagraph16       /* 9 */
			});
			this.ilJobs.TransparentColor = Color.Transparent;

			// Order 0 tick, 1 hand, 2 exclamation must match StateImageIndex.
			this.grid.StateImageList = ImageListFactory.CreateSmallImageList(new Bitmap[]{
				Icons.Tick16,
				MessageBoxIcon.Hand.GetSmallBitmap(),
				MessageBoxIcon.Exclamation.GetSmallBitmap()
			});

			this.grid.SmallImageList = this.ilJobs;

			this.localizer.Execute(this.GetType().Assembly);
			// Under the UI self test the constructor stops here, before it reads the product type
			// or ClientContext.
			if (UiSelfTest.__UISelfTestContext)
			{
				return;
			}

			// The grid's text holds column headers separated by '|', so appending one adds a
			// user-name column.
			if (ProductInfo.ProductType != ProductType.Home)
			{
				this.grid.Text = this.grid.Text + "|" + StringResources.WorkerResultsColUserName;
			}

			this.cmbDeleteRecentTasksAfterInterval.Items.Clear();
			// Adds the first four DateInterval values, so each combo index equals the enum value.
			// ReadSettings and WriteSettings depend on this when they cast between the two.
			for (int i = 0; i < 4; i++)
			{
				this.cmbDeleteRecentTasksAfterInterval.Items.Add(((DateInterval)i).Format(-1));
			}
			this.cmbDeleteRecentTasksAfterInterval.SelectedIndex = 0;


			// Matches the admin check in ReadSettings and WriteSettings.
			this.pnlDeleteRecentTasksAfter.Visible = ClientContext.Current.UserInfo.IsAdmin;
			this.dateRangeControl.SetDateRange(new DateRangeSpec(DateRangeType.Today));
			// Stays disabled until Initialize fills it.
			this.cmbResultType.Enabled = false;
		}

		public IPageHost Host
		{
			get
			{
				return this._host;
			}
			set
			{
				this._host = value;
			}
		}

		/// <summary>
		/// The page is usable only through Initialize(object[]).
		/// </summary>
		public void Initialize()
		{
			throw new System.InvalidOperationException();
		}

		/// <summary>
		/// Accepted args are either a single DateRangeSpec, or a ResultType followed by an optional
		/// boxed long ID. Any other shape keeps the current date range and restriction type.
		/// _restrictToID is cleared on each call.
		/// </summary>
		public void Initialize(object[] args)
		{
			this._restrictToID = null;

			if (args != null)
			{
				if (args.Length == 1 && args[0] is DateRangeSpec)
				{
					this.dateRangeControl.SetDateRange((DateRangeSpec)args[0]);
				}
				else if (args.Length >= 1 && args[0] is ResultType)
				{
					this._restrictToType = (ResultType)args[0];
					// Must run after _restrictToType is set, because ReadSettings picks its store
					// key from it.
					this.ReadSettings();

					if (2 <= args.Length)
					{
						this._restrictToID = (long)args[1];
					}

					// The mode branches below set Enabled again.
					this.cmbResultType.Enabled = false;
				}
			}

			// The positions matter: DoRefresh reads 0 as all, 1 as errors only and 2 as errors and
			// warnings.
			this.cmbFilter.Items.Clear();
			this.cmbFilter.Items.Add(StringResources.WorkerResult_FilterAll);
			this.cmbFilter.Items.Add(StringResources.WorkerResult_FilterErrors);
			this.cmbFilter.Items.Add(StringResources.WorkerResult_FilterErrorsAndWarnings);
			this.cmbFilter.SelectedIndex = 0;

			this.msgResultsFiltered.Visible = (this._restrictToID.HasValue);
			this.msgResultsFilteredMargin.Visible = (this._restrictToID.HasValue);

			// Job mode uses a single hidden combo item holding Job, so DoRefresh queries only
			// jobs. The filter combo then takes the empty slot of the result type combo.
			if (this._restrictToType == ResultType.Job)
			{
				this.lblHelpText.Text = StringResources.WorkerResult_HelpText_Jobs;
				if (ProductInfo.ProductType != ProductType.Home)
				{
					this.grid.Text = StringResources.WorkerResult_GridColumns_Jobs + "|" + StringResources.WorkerResultsColUserName;
				}

				this.cmbResultType.Visible = false;
				this.cmbResultType.Enabled = true;
				this.cmbResultType.Items.Clear();
				this.cmbResultType.Items.Add(new ComboItem<ResultType>(StringResources.WorkerResult_ResultTypeAll, ResultType.Job));
				this.cmbResultType.SelectedIndex = 0;

				// Reads the filter's old position before the next line moves it, putting the
				// button 20 DPI-scaled pixels to the right of where the filter was.
				this.btnApplyDateRange.Location = new Point(this.cmbFilter.Location.X + DpiScaler.Apply(20), this.cmbFilter.Location.Y - 1);
				this.cmbFilter.Location = this.cmbResultType.Location;

				this._profileList = ClientContext.Current.Intf.ProfileList(null);

				// Six alignments for the six text columns of the job layout.
				this.grid.ColumnTextAligns = "L;L;L;L;L;L";
			}
			else
			{
				this.lblHelpText.Text = StringResources.WorkerResult_HelpText_Profiles;
				if (ProductInfo.ProductType != ProductType.Home)
				{
					this.grid.Text = StringResources.WorkerResult_GridColumns_Profiles + "|" + StringResources.WorkerResultsColUserName;
				}

				// Type selection is locked while results are restricted to one ID.
				this.cmbResultType.Enabled = !this._restrictToID.HasValue;
				this.cmbResultType.Items.Clear();
				// The "All" item carries Profiles (3), so DoRefresh shows both archiving and
				// export results.
				this.cmbResultType.Items.Add(new ComboItem<ResultType>(StringResources.WorkerResult_ResultTypeAll, ResultType.Profiles));
				this.cmbResultType.Items.Add(new ComboItem<ResultType>(StringResources.WorkerResult_ResultTypeArchiving, ResultType.Archiving));
				this.cmbResultType.Items.Add(new ComboItem<ResultType>(StringResources.WorkerResult_ResultTypeExports, ResultType.Export));
				this.cmbResultType.SelectedIndex = 0;

				// Seven columns, with the item count in the third column right-aligned.
				this.grid.ColumnTextAligns = "L;L;R;L;L;L;L";
			}

			this.btnApplyDateRange.Height = this.cmbFilter.Height + 2;
			if (this.msgResultsFiltered.Visible && this._restrictToType == ResultType.Job)
			{
				this.msgResultsFiltered.Text = StringResources.WorkerResultsJobFiltered;
			}
			else
			{
				this.msgResultsFiltered.Text = StringResources.WorkerResultsProfilesFiltered;
			}

			// Loads the first data for the page.
			this.DoRefresh();
		}

		public void InitializedAndShown()
		{
		}

		/// <summary>
		/// Saves the retention setting and never blocks closing.
		/// </summary>
		public bool CloseQuery()
		{
			this.WriteSettings();
			return true;
		}

		public PageOptions Options
		{
			get { return PageOptions.None; }
		}

		/// <summary>
		/// With retrieveData false the cached wlist and jlist are reused. Non-admins pass their own
		/// user name to restrict worker results, while the job query takes no user.
		/// </summary>
		private void DoRefresh(bool retrieveData = true)
		{
			string userName = ClientContext.Current.UserInfo.IsAdmin ? null : ClientContext.Current.UserName;
			ResultType typeCheckBoxes = this.cmbResultType.GetSelectedListItemValue<ResultType>();
			this._list = new List<ResultInfo>();

			// For example, selecting Archiving (1) gives 1&3 = 1, so results are fetched, 1&1 adds
			// the 'I' and 'B' rows, and 1&2 = 0 skips exports. Worker results of any other type
			// never appear.
			if ((typeCheckBoxes & ResultType.Profiles) != ResultType.None)
			{
				if (retrieveData)
				{
					this.wlist = ClientContext.Current.Intf.WorkerResultList(
						this.dateRangeControl.GetDateRange().Eval(true),
						this._restrictToID,
						userName
					);
				}

				if ((typeCheckBoxes & ResultType.Archiving) != ResultType.None)
				{
					this._list.AddRange(this.wlist.Where(x => x.Type == 'I' || x.Type == 'B').Select(x => new ResultInfo(x)));
				}
				if ((typeCheckBoxes & ResultType.Export) != ResultType.None)
				{
					this._list.AddRange(this.wlist.Where(x => x.Type == 'E').Select(x => new ResultInfo(x)));
				}
			}

			if ((typeCheckBoxes & ResultType.Job) != ResultType.None)
			{
				if (retrieveData)
				{
					this.jlist = ClientContext.Current.Intf.JobResultList(
						this.dateRangeControl.GetDateRange().Eval(true),
						this._restrictToID
					);
				}

				this._list.AddRange(this.jlist.Select(x => new ResultInfo(x, this._profileList)));
			}

			// Sorting happens before filtering, and rows hidden by cmbFilter stay in _list.
			this._list.Sort(this.InternalSortGrid);

			this.grid.Rows.Clear();

			foreach (ResultInfo item in this._list)
			{
				// Filter index 0 shows everything. Successes are hidden for 1 and 2, cancelled and
				// warnings only for 1, and every other result is always shown.
				switch (item.Result)
				{
					case ManagedWorkerResultType.Succeeded:
						if (this.cmbFilter.SelectedIndex != 0)
						{
							continue;
						}
						break;

					case ManagedWorkerResultType.Cancelled:
					case ManagedWorkerResultType.CompletedWithWarnings:
						if (this.cmbFilter.SelectedIndex == 1)
						{
							continue;
						}
						break;
				}

				// The job layout has no item count column, so its cells must match the job headers
				// set in Initialize.
				if (this._restrictToType == ResultType.Job)
				{
					this.grid.Rows.Add(
						item.Key,
						item.TypeImageIndex,
						item.StateImageIndex,
						new string[]
						{
							item.Name,
							item.Result.FormatShort(),
							item.StartTime.ToLocalTime().ToShortDateString() + " " + item.StartTime.ToLocalTime().ToLongTimeString(),
							(item.CompleteTime.HasValue) ? (item.CompleteTime.Value.ToLocalTime().ToShortDateString() + " " + item.CompleteTime.Value.ToLocalTime().ToLongTimeString()) : null,
							item.MachineName,
							item.UserName
						}
					);
				}
				else
				{
					this.grid.Rows.Add(
						item.Key,
						item.TypeImageIndex,
						item.StateImageIndex,
						new string[]
						{
							item.Name,
							item.Result.FormatShort(),
							item.ItemsArchived,
							item.StartTime.ToLocalTime().ToShortDateString() + " " + item.StartTime.ToLocalTime().ToLongTimeString(),
							(item.CompleteTime.HasValue) ? (item.CompleteTime.Value.ToLocalTime().ToShortDateString() + " " + item.CompleteTime.Value.ToLocalTime().ToLongTimeString()) : null,
							item.MachineName,
							item.UserName
						}
					);
				}
			}

			// Draws the grid after all rows are added.
			this.grid.Populate();
		}

		private void btnCopyToClipboard_Click(object sender, EventArgs e)
		{
			this.grid.InteractiveCopyToClipboard(this);
		}

		private void btnRefresh_Click(object sender, EventArgs e)
		{
			this.DoRefresh();
		}

		private void btnApplyDateRange_Click(object sender, EventArgs e)
		{
			this.DoRefresh();
		}

		/// <summary>
		/// Refreshes after a worker completes only when the page covers archiving or export. Job
		/// and unrestricted pages are not refreshed.
		/// </summary>
		public void Notify(PageNotificationType notificationType, object argument)
		{
			switch (notificationType)
			{
				case PageNotificationType.WorkerCompleted:
					if ((this._restrictToType & ResultType.Profiles) != ResultType.None)
					{
						this.DoRefresh();
					}
					break;
			}
		}

		/// <summary>
		/// Admin only. A missing stored value falls back to the default for the page's key, and the
		/// stored interval becomes the combo index.
		/// </summary>
		private void ReadSettings()
		{
			if (ClientContext.Current.UserInfo.IsAdmin && this._restrictToType != ResultType.None)
			{
				string storeKey;
				string defaultValue;
				switch (this._restrictToType)
				{
					case ResultType.Archiving:
					case ResultType.Export:
					case ResultType.Profiles:
						storeKey = "recentWorkerResults.deleteAfter";
						defaultValue = ArchiveNames.DefaultRecentWorkerResultsDeleteAfter;
						break;

					case ResultType.Job:
						storeKey = "jobResults.deleteAfter";
						defaultValue = ArchiveNames.DefaultJobResultsDeleteAfter;
						break;

					default:
						return;
				}

				DateInterval interval;
				int number;
				DateIntervalFormatter.Deserialize(TextNormalizer.Normalize(ClientContext.Current.StoreGetGlobalProperty(storeKey)) ?? defaultValue, out interval, out number);
				this.cmbDeleteRecentTasksAfterInterval.SelectedIndex = (int)interval;
				this.edtDeleteRecentTasksAfterNumber.Text = number.ToString();
			}
		}

		private void WriteSettings()
		{
			if (ClientContext.Current.UserInfo.IsAdmin && this._restrictToType != ResultType.None)
			{
				string storeKey;
				switch (this._restrictToType)
				{
					case ResultType.Archiving:
					case ResultType.Export:
					case ResultType.Profiles:
						storeKey = "recentWorkerResults.deleteAfter";
						break;

					case ResultType.Job:
						storeKey = "jobResults.deleteAfter";
						break;

					default:
						return;
				}

				// A number that does not parse is saved as 1.
				string value = DateIntervalFormatter.Serialize((DateInterval)this.cmbDeleteRecentTasksAfterInterval.SelectedIndex, edtDeleteRecentTasksAfterNumber.TextNormalized.ToInt32() ?? 1);
				ClientContext.Current.StoreSetGlobalProperty(storeKey, value, null);
			}
		}

		/// <summary>
		/// Leaving the box rewrites its text as a number, so "abc" becomes "1".
		/// </summary>
		private void edtDeleteRecentTasksAfterNumber_Leave(object sender, EventArgs e)
		{
			int n = this.edtDeleteRecentTasksAfterNumber.TextNormalized.ToInt32() ?? 1;
			this.edtDeleteRecentTasksAfterNumber.Text = n.ToString();
		}

		/// <summary>
		/// The sign of the key picks a worker report or a job log. Each is downloaded inside the
		/// progress dialog's delegate and shown after ProgressDialog.Show returns.
		/// </summary>
		private void grid_ItemActivate(object sender, EventArgs e)
		{
			long key = (long)this.grid.SelectedKey;
			ResultInfo item = this._list.FirstOrDefault(x => x.Key == key);
			if (item == null)
				return;

			if (key > 0)
			{
				WorkerReport report = null;

				ProgressDialog.Show(this, ProgressFlags.Threadsafe, delegate (ProgressContext a)
				{
					report = ClientContext.Current.Intf.WorkerResultDownloadReport(item.ID);
				});

				WorkerReportDialog.ShowDialog(this, report, null);
			}
			else if (key < 0)
			{
				string report = null;

				ProgressDialog.Show(this, ProgressFlags.Threadsafe, delegate (ProgressContext a)
				{
					report = ClientContext.Current.Intf.JobResultDownload(item.ID);
				});

				// Puts the job name and action above the downloaded log text.
				report = "Job    : " + item.JobInfo.JobName + Environment.NewLine +
						 "Action : " + item.JobInfo.JobAction + Environment.NewLine +
						 Environment.NewLine + 
						 report;

				TextViewerDialog.ShowDialog(this, report, 2.5f);
			}
		}

		/// <summary>
		/// Clicking the filter notice drops the ID restriction and fetches all results again.
		/// </summary>
		private void msgResultsFiltered_Click(object sender, EventArgs e)
		{
			this._restrictToID = null;
			this.cmbResultType.Enabled = true;
			this.msgResultsFiltered.Visible = false;
			this.msgResultsFilteredMargin.Visible = false;

			this.DoRefresh();
		}

		/// <summary>
		/// Clicking the same column reverses the order, and a new column starts ascending. Rows are
		/// re-sorted without a server call.
		/// </summary>
		private void grid_ColumnClick(object sender, System.Windows.Forms.ColumnClickEventArgs e)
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

			this.DoRefresh(false);
		}

		/// <summary>
		/// The job layout has no item column, so job columns above 1 are shifted to use the profile
		/// numbering. For example, job column 3 (complete time) becomes 4. Start time (3) has no
		/// case and is ordered by the tie-breaker.
		/// </summary>
		private int InternalSortGrid(ResultInfo x, ResultInfo y)
		{
			int r;
			int column = this._currentSortColumn;
			if (this._restrictToType == ResultType.Job && 1 < column)
			{
				column++;
			}

			switch (column)
			{
				case 0:
					r = 0;
					break;

				case 1:
					r = string.Compare(x.Result.FormatShort(), y.Result.FormatShort());
					break;

				case 2:
					r = x.ItemsArchivedInt.CompareTo(y.ItemsArchivedInt);
					break;

				// A missing complete time sorts before any set one when ascending.
				case 4:
					r = (!x.CompleteTime.HasValue && !y.CompleteTime.HasValue) ? 0 : 
						(!x.CompleteTime.HasValue) ? -1 :
						(!y.CompleteTime.HasValue) ? 1 :
						x.CompleteTime.Value.CompareTo(y.CompleteTime.Value);
					break;

				case 5:
					r = string.Compare(x.MachineName, y.MachineName);
					break;

				case 6:
					r = string.Compare(x.UserName, y.UserName);
					break;

				default:
					r = 0;
					break;
			}

			// The name column (0) skips this step, so rows are compared by name first.
			if (r == 0 && column != 0)
			{
				r = x.StartTime.CompareTo(y.StartTime);
			}

			if (r == 0)
			{
				r = string.Compare(x.Name, y.Name);
				if (r == 0)
					r = x.StartTime.CompareTo(y.StartTime);
			}

			// Negating the result also reverses the tie-breakers.
			if (this._currentSortDesc)
				r = -r;

			return r;
		}

		#region IHelpTopicProvider Members

		/// <summary>
		/// Gives the help topic that matches the page mode.
		/// </summary>
		string IHelpTopicProvider.GetHelpTopicId()
		{
			return (this._restrictToType == ResultType.Job) ? "job_results" : "arch_results";
		}

		#endregion

		/// <summary>
		/// Disposing the container also disposes the components registered in it, such as the
		/// localizer.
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
		/// Builds the designer layout. The grid alignments set here are replaced in Initialize, and
		/// the localizer looks up each control's resource name with the prefix PageWorkerResults_.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PageWorkerResults));
			this.btnApplyDateRange = new MSButton();
			this.dateRangeControl = new DateRangeControl();
			this.lblHelpText = new MSLabel();
			this.lblRecentTasks = new GroupLabel();
			this.lblDeleteRecentTasksAfter = new GroupLabel();
			this.lblDeleteRecentTasksAfterDesc = new MSLabel();
			this.cmbDeleteRecentTasksAfterInterval = new MSComboBox();
			this.edtDeleteRecentTasksAfterNumber = new MSTextBox();
			this.localizer = new FormLocalizer(this.components);
			this.pnlGridContainer = new Panel();
			this.grid = new SimpleDataGrid();
			this.msgResultsFilteredMargin = new Panel();
			this.msgResultsFiltered = new MessageBoxControl();
			this.pnlMainContainer = new Panel();
			this.pnlRecentTasks = new Panel();
			this.cmbFilter = new MSComboBox();
			this.cmbResultType = new MSComboBox();
			this.pnlDeleteRecentTasksAfter = new Panel();
			this.pictureBox = new PictureBox();
			this.btnCopyToClipboard = new MSButton();
			this.btnRefresh = new MSButton();
			LocalizedComponent localizedComponent = new LocalizedComponent(this.components);
			((ISupportInitialize)(this.localizer)).BeginInit();
			this.pnlGridContainer.SuspendLayout();
			((ISupportInitialize)(this.grid)).BeginInit();
			this.pnlMainContainer.SuspendLayout();
			this.pnlRecentTasks.SuspendLayout();
			this.pnlDeleteRecentTasksAfter.SuspendLayout();
			((ISupportInitialize)(this.pictureBox)).BeginInit();
			this.SuspendLayout();
			// 
			// localizedComponent
			// 
			this.localizer.SetPropertyName(localizedComponent, "");
			this.localizer.SetResourceName(localizedComponent, "");
			// 
			// btnApplyDateRange
			// 
			this.btnApplyDateRange.BackColor = SystemColors.Control;
			this.btnApplyDateRange.Location = new Point(631, 26);
			this.btnApplyDateRange.Name = "btnApplyDateRange";
			this.localizer.SetPropertyName(this.btnApplyDateRange, "");
			this.localizer.SetResourceName(this.btnApplyDateRange, "ApplyDateRange");
			this.btnApplyDateRange.Size = new Size(120, 23);
			this.btnApplyDateRange.TabIndex = 1;
			this.btnApplyDateRange.UseVisualStyleBackColor = true;
			this.btnApplyDateRange.Click += new EventHandler(this.btnApplyDateRange_Click);
			// 
			// dateRangeControl
			// 
			this.dateRangeControl.Font = new Font("Tahoma", 8.25f);
			this.dateRangeControl.Location = new Point(4, 27);
			this.dateRangeControl.Name = "dateRangeControl";
			this.localizer.SetPropertyName(this.dateRangeControl, "");
			this.localizer.SetResourceName(this.dateRangeControl, "");
			this.dateRangeControl.Size = new Size(350, 21);
			this.dateRangeControl.TabIndex = 0;
			// 
			// lblHelpText
			// 
			this.lblHelpText.Location = new Point(78, 16);
			this.lblHelpText.Name = "lblHelpText";
			this.localizer.SetPropertyName(this.lblHelpText, "");
			this.localizer.SetResourceName(this.lblHelpText, "HelpText");
			this.lblHelpText.Size = new Size(609, 46);
			this.lblHelpText.TabIndex = 101;
			// 
			// lblRecentTasks
			// 
			this.lblRecentTasks.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.lblRecentTasks.Font = new Font("Tahoma", 10f);
			this.lblRecentTasks.ForeColor = Color.FromArgb(0, 51, 153);
			this.lblRecentTasks.Location = new Point(0, 0);
			this.lblRecentTasks.Name = "lblRecentTasks";
			this.localizer.SetPropertyName(this.lblRecentTasks, "");
			this.localizer.SetResourceName(this.lblRecentTasks, "RecentTasks");
			this.lblRecentTasks.Size = new Size(760, 21);
			this.lblRecentTasks.TabIndex = 105;
			// 
			// lblDeleteRecentTasksAfter
			// 
			this.lblDeleteRecentTasksAfter.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.lblDeleteRecentTasksAfter.Font = new Font("Tahoma", 10f);
			this.lblDeleteRecentTasksAfter.ForeColor = Color.FromArgb(0, 51, 153);
			this.lblDeleteRecentTasksAfter.Location = new Point(0, 0);
			this.lblDeleteRecentTasksAfter.Name = "lblDeleteRecentTasksAfter";
			this.localizer.SetPropertyName(this.lblDeleteRecentTasksAfter, "");
			this.localizer.SetResourceName(this.lblDeleteRecentTasksAfter, "DeleteRecentTasksAfter");
			this.lblDeleteRecentTasksAfter.Size = new Size(760, 21);
			this.lblDeleteRecentTasksAfter.TabIndex = 108;
			// 
			// lblDeleteRecentTasksAfterDesc
			// 
			this.lblDeleteRecentTasksAfterDesc.AutoSize = true;
			this.lblDeleteRecentTasksAfterDesc.Location = new Point(28, 38);
			this.lblDeleteRecentTasksAfterDesc.Name = "lblDeleteRecentTasksAfterDesc";
			this.localizer.SetPropertyName(this.lblDeleteRecentTasksAfterDesc, "");
			this.localizer.SetResourceName(this.lblDeleteRecentTasksAfterDesc, "DeleteRecentTasksAfterDesc");
			this.lblDeleteRecentTasksAfterDesc.Size = new Size(163, 13);
			this.lblDeleteRecentTasksAfterDesc.TabIndex = 109;
			// 
			// cmbDeleteRecentTasksAfterInterval
			// 
			this.cmbDeleteRecentTasksAfterInterval.DropDownStyle = ComboBoxStyle.DropDownList;
			this.cmbDeleteRecentTasksAfterInterval.DropDownWidth = 65;
			this.cmbDeleteRecentTasksAfterInterval.Location = new Point(279, 35);
			this.cmbDeleteRecentTasksAfterInterval.Name = "cmbDeleteRecentTasksAfterInterval";
			this.localizer.SetPropertyName(this.cmbDeleteRecentTasksAfterInterval, "");
			this.localizer.SetResourceName(this.cmbDeleteRecentTasksAfterInterval, "");
			this.cmbDeleteRecentTasksAfterInterval.Size = new Size(65, 21);
			this.cmbDeleteRecentTasksAfterInterval.TabIndex = 1;
			// 
			// edtDeleteRecentTasksAfterNumber
			// 
			this.edtDeleteRecentTasksAfterNumber.Location = new Point(237, 35);
			this.edtDeleteRecentTasksAfterNumber.Name = "edtDeleteRecentTasksAfterNumber";
			this.localizer.SetPropertyName(this.edtDeleteRecentTasksAfterNumber, "");
			this.localizer.SetResourceName(this.edtDeleteRecentTasksAfterNumber, "");
			this.edtDeleteRecentTasksAfterNumber.Size = new Size(36, 21);
			this.edtDeleteRecentTasksAfterNumber.TabIndex = 0;
			this.edtDeleteRecentTasksAfterNumber.Text = "1";
			this.edtDeleteRecentTasksAfterNumber.Leave += new EventHandler(this.edtDeleteRecentTasksAfterNumber_Leave);
			// 
			// localizer
			// 
			this.localizer.ResourcePrefix = "PageWorkerResults_";
			this.localizer.ResourceSource = "RalviRio.Client.AdminTools.UI";
			// 
			// pnlGridContainer
			// 
			this.pnlGridContainer.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.pnlGridContainer.Controls.Add(this.grid);
			this.pnlGridContainer.Controls.Add(this.msgResultsFilteredMargin);
			this.pnlGridContainer.Controls.Add(this.msgResultsFiltered);
			this.pnlGridContainer.Location = new Point(4, 55);
			this.pnlGridContainer.Name = "pnlGridContainer";
			this.localizer.SetPropertyName(this.pnlGridContainer, "");
			this.localizer.SetResourceName(this.pnlGridContainer, "");
			this.pnlGridContainer.Size = new Size(752, 347);
			this.pnlGridContainer.TabIndex = 2;
			// 
			// grid
			// 
			this.grid.ColumnsClickable = true;
			this.grid.ColumnTextAligns = "L;L;L;R;R;L";
			this.grid.ColumnWidths = "";
			this.grid.Dock = DockStyle.Fill;
			this.grid.Location = new Point(0, 0);
			this.grid.Name = "grid";
			this.localizer.SetPropertyName(this.grid, "");
			this.localizer.SetResourceName(this.grid, "Grid");
			this.grid.Size = new Size(752, 298);
			this.grid.SmallImageList = null;
			this.grid.StateImageList = null;
			this.grid.TabIndex = 0;
			this.grid.ColumnClick += new ColumnClickEventHandler(this.grid_ColumnClick);
			this.grid.ItemActivate += new EventHandler(this.grid_ItemActivate);
			// 
			// msgResultsFilteredMargin
			// 
			this.msgResultsFilteredMargin.Dock = DockStyle.Bottom;
			this.msgResultsFilteredMargin.Location = new Point(0, 298);
			this.msgResultsFilteredMargin.Name = "msgResultsFilteredMargin";
			this.localizer.SetPropertyName(this.msgResultsFilteredMargin, "");
			this.localizer.SetResourceName(this.msgResultsFilteredMargin, "");
			this.msgResultsFilteredMargin.Size = new Size(752, 4);
			this.msgResultsFilteredMargin.TabIndex = 1;
			// 
			// msgResultsFiltered
			// 
			this.msgResultsFiltered.Cursor = Cursors.Hand;
			this.msgResultsFiltered.Dock = DockStyle.Bottom;
			this.msgResultsFiltered.Location = new Point(0, 302);
			this.msgResultsFiltered.Name = "msgResultsFiltered";
			this.localizer.SetPropertyName(this.msgResultsFiltered, "");
			this.localizer.SetResourceName(this.msgResultsFiltered, "ResultsFiltered");
			this.msgResultsFiltered.Size = new Size(752, 45);
			this.msgResultsFiltered.TabIndex = 2;
			this.msgResultsFiltered.Click += new EventHandler(this.msgResultsFiltered_Click);
			// 
			// pnlMainContainer
			// 
			this.pnlMainContainer.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.pnlMainContainer.Controls.Add(this.pnlRecentTasks);
			this.pnlMainContainer.Controls.Add(this.pnlDeleteRecentTasksAfter);
			this.pnlMainContainer.Location = new Point(81, 85);
			this.pnlMainContainer.Name = "pnlMainContainer";
			this.localizer.SetPropertyName(this.pnlMainContainer, "");
			this.localizer.SetResourceName(this.pnlMainContainer, "");
			this.pnlMainContainer.Size = new Size(756, 476);
			this.pnlMainContainer.TabIndex = 0;
			// 
			// pnlRecentTasks
			// 
			this.pnlRecentTasks.Controls.Add(this.cmbFilter);
			this.pnlRecentTasks.Controls.Add(this.cmbResultType);
			this.pnlRecentTasks.Controls.Add(this.pnlGridContainer);
			this.pnlRecentTasks.Controls.Add(this.lblRecentTasks);
			this.pnlRecentTasks.Controls.Add(this.dateRangeControl);
			this.pnlRecentTasks.Controls.Add(this.btnApplyDateRange);
			this.pnlRecentTasks.Dock = DockStyle.Fill;
			this.pnlRecentTasks.Location = new Point(0, 74);
			this.pnlRecentTasks.Name = "pnlRecentTasks";
			this.localizer.SetPropertyName(this.pnlRecentTasks, "");
			this.localizer.SetResourceName(this.pnlRecentTasks, "");
			this.pnlRecentTasks.Size = new Size(756, 402);
			this.pnlRecentTasks.TabIndex = 1;
			// 
			// cmbFilter
			// 
			this.cmbFilter.DropDownHeight = 200;
			this.cmbFilter.DropDownStyle = ComboBoxStyle.DropDownList;
			this.cmbFilter.DropDownWidth = 50;
			this.cmbFilter.IntegralHeight = false;
			this.cmbFilter.Location = new Point(486, 27);
			this.cmbFilter.Name = "cmbFilter";
			this.localizer.SetPropertyName(this.cmbFilter, "");
			this.localizer.SetResourceName(this.cmbFilter, "");
			this.cmbFilter.Size = new Size(140, 21);
			this.cmbFilter.TabIndex = 111;
			// 
			// cmbResultType
			// 
			this.cmbResultType.DropDownHeight = 200;
			this.cmbResultType.DropDownStyle = ComboBoxStyle.DropDownList;
			this.cmbResultType.DropDownWidth = 50;
			this.cmbResultType.IntegralHeight = false;
			this.cmbResultType.Location = new Point(360, 27);
			this.cmbResultType.Name = "cmbResultType";
			this.localizer.SetPropertyName(this.cmbResultType, "");
			this.localizer.SetResourceName(this.cmbResultType, "");
			this.cmbResultType.Size = new Size(120, 21);
			this.cmbResultType.TabIndex = 107;
			// 
			// pnlDeleteRecentTasksAfter
			// 
			this.pnlDeleteRecentTasksAfter.Controls.Add(this.lblDeleteRecentTasksAfter);
			this.pnlDeleteRecentTasksAfter.Controls.Add(this.cmbDeleteRecentTasksAfterInterval);
			this.pnlDeleteRecentTasksAfter.Controls.Add(this.lblDeleteRecentTasksAfterDesc);
			this.pnlDeleteRecentTasksAfter.Controls.Add(this.edtDeleteRecentTasksAfterNumber);
			this.pnlDeleteRecentTasksAfter.Dock = DockStyle.Top;
			this.pnlDeleteRecentTasksAfter.Location = new Point(0, 0);
			this.pnlDeleteRecentTasksAfter.Name = "pnlDeleteRecentTasksAfter";
			this.localizer.SetPropertyName(this.pnlDeleteRecentTasksAfter, "");
			this.localizer.SetResourceName(this.pnlDeleteRecentTasksAfter, "");
			this.pnlDeleteRecentTasksAfter.Size = new Size(756, 74);
			this.pnlDeleteRecentTasksAfter.TabIndex = 0;
			// 
			// pictureBox
			// 
			this.pictureBox.Image = Icons.TableInfo48;
			this.pictureBox.Location = new Point(16, 10);
			this.pictureBox.Name = "pictureBox";
			this.localizer.SetPropertyName(this.pictureBox, "");
			this.localizer.SetResourceName(this.pictureBox, "");
			this.pictureBox.Size = new Size(48, 48);
			this.pictureBox.SizeMode = PictureBoxSizeMode.Zoom;
			this.pictureBox.TabIndex = 100;
			this.pictureBox.TabStop = false;
			// 
			// btnCopyToClipboard
			// 
			this.btnCopyToClipboard.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.btnCopyToClipboard.BackColor = SystemColors.Control;
			this.btnCopyToClipboard.Image = Icons.Copy16;
			this.btnCopyToClipboard.Location = new Point(771, 571);
			this.btnCopyToClipboard.Name = "btnCopyToClipboard";
			this.localizer.SetPropertyName(this.btnCopyToClipboard, "");
			this.localizer.SetResourceName(this.btnCopyToClipboard, "");
			this.btnCopyToClipboard.Size = new Size(30, 25);
			this.btnCopyToClipboard.TabIndex = 1;
			this.btnCopyToClipboard.UseVisualStyleBackColor = true;
			this.btnCopyToClipboard.Click += new EventHandler(this.btnCopyToClipboard_Click);
			// 
			// btnRefresh
			// 
			this.btnRefresh.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.btnRefresh.BackColor = SystemColors.Control;
			this.btnRefresh.Image = Icons.Refresh16;
			this.btnRefresh.Location = new Point(807, 571);
			this.btnRefresh.Name = "btnRefresh";
			this.localizer.SetPropertyName(this.btnRefresh, "");
			this.localizer.SetResourceName(this.btnRefresh, "");
			this.btnRefresh.Size = new Size(30, 25);
			this.btnRefresh.TabIndex = 2;
			this.btnRefresh.UseVisualStyleBackColor = true;
			this.btnRefresh.Click += new EventHandler(this.btnRefresh_Click);
			// 
			// PageWorkerResults
			// 
			this.AutoScaleDimensions = new SizeF(96f, 96f);
			this.AutoScaleMode = AutoScaleMode.Dpi;
			this.BackColor = Color.White;
			this.Controls.Add(this.pictureBox);
			this.Controls.Add(this.lblHelpText);
			this.Controls.Add(this.btnCopyToClipboard);
			this.Controls.Add(this.btnRefresh);
			this.Controls.Add(this.pnlMainContainer);
			this.Font = new Font("Tahoma", 8.25f);
			this.Name = "PageWorkerResults";
			this.localizer.SetPropertyName(this, "");
			this.localizer.SetResourceName(this, "DeleteRecentTasksAfter");
			this.Size = new Size(850, 607);
			((ISupportInitialize)(this.localizer)).EndInit();
			this.pnlGridContainer.ResumeLayout(false);
			((ISupportInitialize)(this.grid)).EndInit();
			this.pnlMainContainer.ResumeLayout(false);
			this.pnlRecentTasks.ResumeLayout(false);
			this.pnlDeleteRecentTasksAfter.ResumeLayout(false);
			this.pnlDeleteRecentTasksAfter.PerformLayout();
			((ISupportInitialize)(this.pictureBox)).EndInit();
			this.ResumeLayout(false);
		}

	}
}
