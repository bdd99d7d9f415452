/*
 * Shows per-folder archive statistics in a sortable, multi-select grid and lets an administrator
 * rename or delete archive folders. DoRefresh fetches the statistics from the server under a
 * progress dialog, rebuilds statTable and each row's size share, then PopulateGrid sorts the rows
 * and fills the grid, and UpdateUI enables commands from the selection. Rename and delete both
 * finish by refreshing this grid and asking the host to refresh its folders. The statistics
 * checkbox only reacts once Initialize has run, and the sort column and direction survive
 * refreshes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Drawing;
using System.Data;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Serialization;

using RalviRio;
using RalviRio.Common.Interfaces;
using RalviRio.Common.Progress;
using RalviRio.Controls;
using RalviRio.Client;
using RalviRio.Client.AdminTools;
using RalviRio.Common;
using RalviRio.Common.Dialogs;
using RalviRio.Resources;


//********************************
// AdminTools/UI
//********************************
namespace RalviRio.Client.AdminTools
{
 	[HelpTopic("tech_archives")]
	public class PageArchives : MSUserControl, IPage
	{
		#region Private Types

		/// <summary>
		/// One grid row per folder; the instance itself is passed as the grid key, so SelectedKeys
		/// hands the same objects back to rename and delete.
		/// </summary>
		private class StatRow
		{
			#region Public Fields

			public string Folder;
			public long Count;
			public long Size;
			/// <summary>
			/// Fraction of the total size from 0 to 1, truncated to four decimal places in
			/// DoRefresh.
			/// </summary>
			public decimal Percent;
			public bool HasCorrespondingUser;

			#endregion
		}

		#endregion

		#region Private Fields

		private IPageHost _host;

		private readonly MessageActions _messageOperations;
		private bool _initialized;
		/// <summary>
		/// Cleared and refilled by every DoRefresh and sorted in place by PopulateGrid.
		/// </summary>
		private List<StatRow> statTable = new List<StatRow>();

		/// <summary>
		/// Set by PopulateGrid and combined with the selection count by UpdateUI, so UpdateUI must
		/// run after PopulateGrid.
		/// </summary>
		private string summaryText;
		/// <summary>
		/// Grid column index 0 to 3; columns 2 and 3 both sort by size.
		/// </summary>
		private int _currentSortColumn;
		private bool _currentSortDesc;
		/// <summary>
		/// Stops the CheckedChanged handler from running again when it reverts the checkbox itself.
		/// </summary>
		private bool checkedChangeInProgress;

		#endregion

		#region Designer Fields

		private IContainer components;
		private SimpleDataGrid grid;
		private MSButton btnRefresh;
		private FormLocalizer localizer;
		private MSButton btnCopyToClipboard;
		private MSLabel lblHelpText;
		private PictureBox pictureBox;
		private GroupLabel lblFileGroupStatistics;
		private ContextMenuStrip ctxArchiveFolder;
		private ToolStripMenuItem miArchivesRefresh;
		private ToolStripSeparator miArchiveFolderSep1;
		private ToolStripMenuItem miArchivesRename;
		private ToolStripMenuItem miArchivesDelete;
		private MSLabel lblSummary;
		private MSCheckBox chkGridIncludeStatistics;
		private MSButton btnRename;
		private MSButton btnDelete;
		private MSLabel lblQuickSearch;
		private MSTextBox edtQuickFilter;

		#endregion

		#region Constructor/Destructor

		public PageArchives()
		{
			InitializeComponent();
			localizer.Execute(GetType().Assembly);

			// In self-test mode the constructor stops here, leaving _messageOperations unset and
			// the grid without icons.
			if (UiSelfTest.__UISelfTestContext) return;

			_messageOperations = new MessageActions(this, new InternetCache2());

			// Index 0 is the plain folder and index 1 the user folder; PopulateGrid picks the
			// index from HasCorrespondingUser.
			grid.SmallImageList = ImageListFactory.CreateSmallImageList(
				new[] { Icons.FolderClosed16, Icons.FolderClosedUser16 });

			// Only the context menu item is hidden; btnDelete and the Delete key stay available.
			miArchivesDelete.Visible = !ClientContext.Current.UserInfo.IsCloudArchiveAdmin;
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

		#region Public Properties

		public IPageHost Host
		{
			get { return _host; }
			set { _host = value; }
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// The checkbox is cleared before _initialized is set, so CheckedChanged returns early and
		/// only this one refresh runs.
		/// </summary>
		public void Initialize()
		{
			chkGridIncludeStatistics.Checked = false;
			DoRefresh(false);
			_initialized = true;
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Comparison for List.Sort; an unknown column treats all rows as equal, and descending
		/// order negates the result.
		/// </summary>
		private int InternalSortTable(StatRow row1, StatRow row2)
		{
			int result;
			switch (_currentSortColumn)
			{
				case 0:
					result = string.Compare(row1.Folder, row2.Folder, StringComparison.CurrentCultureIgnoreCase);
					break;
				case 1:
					result = row1.Count.CompareTo(row2.Count);
					break;
				case 2:
				case 3:
					result = row1.Size.CompareTo(row2.Size);
					break;
				default:
					result = 0;
					break;
			}
			if (_currentSortDesc)
			{
				result = -result;
			}
			return result;
		}

		/// <summary>
		/// Returns false only when the server call is cancelled, so the checkbox handler can
		/// revert; other exceptions propagate.
		/// </summary>
		private bool DoRefresh(bool withStatistics)
		{
			try
			{
				statTable.Clear();

				// The server request reads the checkbox state directly.
				FolderStatistics result = (FolderStatistics)TerminalSimpleProgressDialog.Run(this, StringResources.StatisticsCalculating, true, terminalID =>
					ClientContext.Current.Intf.StoreGetFolderStatistics(terminalID, chkGridIncludeStatistics.Checked, null));

				long bytes = 0;

				foreach (FolderStatistic folderStatistic in result)
				{
					StatRow row = new StatRow();
					row.Folder = folderStatistic.Folder;
					row.Count = folderStatistic.Count;
					row.Size = folderStatistic.Size;
					row.HasCorrespondingUser = folderStatistic.HasCorrespondingUser;
					statTable.Add(row);

					bytes += row.Size;
				}

				// With a total of zero every Percent stays 0 and no division happens.
				if (bytes > 0)
				{
					foreach (StatRow row in statTable)
					{
						// Integer math truncates: sizes 1 and 2 give 1*10000/3 = 3333, so Percent
						// is 0.3333 for the first row.
						row.Percent = (decimal)(row.Size * 10000 / bytes) / 10000;
					}
				}

				PopulateGrid();
				UpdateUI();
				return true;
			}
			catch (ServerCancelledException)
			{
				return false;
			}
		}

		private void DoDelete()
		{
			object[] keys = grid.SelectedKeys;
			if (keys.Length == 0)
			{
				return;
			}

			// Keys that are not StatRow or have an empty folder are dropped before conversion to
			// paths.
			string[] paths = keys
				.Select(x => x as StatRow)
				.Where(row => !string.IsNullOrEmpty(row?.Folder))
				.Select(row => FolderPathHelper.FromPath(new[] { row.Folder }))
				.ToArray();

			var deleteResult = _messageOperations.DeleteFolders(paths);
			// Only a cancel before the operation skips the refresh; any other result reloads the
			// grid and the host folders.
			if (deleteResult == MessageActions.DeleteResult.CancelledBeforeOperation)
			{
				return;
			}

			DoRefresh(chkGridIncludeStatistics.Checked);
			Host.RefreshFolders();
		}

		private void DoRename(StatRow row)
		{
			if (string.IsNullOrWhiteSpace(row?.Folder))
			{
				return;
			}

			string oldPath = FolderPathHelper.FromPath(new List<string> { row.Folder });

			// The validator flags input that contains uppercase letters; null means the user
			// cancelled.
			string newPath = InputBox.Show(this, StringResources.ArchiveRenamePrompt, row.Folder,
				RalviRio.Client.StringResources.MainFolderRenameCapitalLettersNote,
				text => text.Any(char.IsUpper), false);
			if (newPath == null)
			{
				return;
			}

			// The new path is normalized the same way as oldPath and then lowercased before the
			// two are compared.
			newPath = FolderPathHelper.FromPath(new List<string> { newPath }).ToLowerInvariant();

			if (oldPath == newPath)
			{
				return;
			}

			ArchiveRenameWarning renameWarnings = ClientContext.Current.Intf.ArchiveGetRenameWarnings(oldPath, newPath);
			// Any non-zero warning set needs the user's confirmation before the move.
			if (renameWarnings > 0 && !MessageReporter.WarningYesNo(this, RenameWarningFormatter.GenerateText(renameWarnings, oldPath, newPath)))
			{
				return;
			}

			TerminalSimpleProgressDialog.Run(this, StringResources.ArchiveRenaming, false, terminalID =>
			{
				ClientContext.Current.Intf.FolderMove(terminalID, oldPath, newPath);
				return null;
			});

			DoRefresh(chkGridIncludeStatistics.Checked);
			Host.RefreshFolders();
		}

		private void UpdateUI()
		{
			int count = grid.SelectedKeys.Length;
			bool singleRowSelected = count == 1;
			bool moreThanOneRowSelected = count > 1;
			// Rename needs exactly one selected row; delete accepts one or more.
			miArchivesRename.Enabled = btnRename.Enabled = singleRowSelected;
			miArchivesDelete.Enabled = btnDelete.Enabled = singleRowSelected || moreThanOneRowSelected;
			lblSummary.Text = summaryText + " / " + StringResources.ArchiveSummaryArchivesSelected(count);
		}

		private void PopulateGrid()
		{
			statTable.Sort(InternalSortTable);

			grid.Rows.Clear();

			long bytes = 0;
			long megabytes = 0;

			// Without statistics only the folder name column is shown.
			if (chkGridIncludeStatistics.Checked)
			{
				grid.ColumnMaxVisible = 4;
			}
			else
			{
				grid.ColumnMaxVisible = 1;
			}

			foreach (StatRow row in statTable)
			{
				// Sizes are rounded up to whole megabytes: 1,500,000 bytes gives 1 plus 1 for the
				// remainder, so 2; zero bytes gives 0.
				long tempMegabytes = row.Size / (1024 * 1024);
				if ((row.Size % (1024 * 1024)) != 0)
				{
					tempMegabytes += 1;
				}
				megabytes += tempMegabytes;

				// Adds the message counts, not sizes, and this total is passed to the summary.
				bytes += row.Count;
				// The row is the key, the image index marks user folders, and -1 is passed as the
				// state image.
				grid.Rows.Add(row, row.HasCorrespondingUser == true ? 1 : 0, -1, new[] {
					row.Folder,
					row.Count.ToString("N0"),
					row.Percent.ToString("P02"),
					tempMegabytes.ToString("N0")
				});
			}


			grid.Populate();


			if (chkGridIncludeStatistics.Checked)
			{
				summaryText = StringResources.ArchiveSummary(grid.Rows.Count,
																				bytes,
																				megabytes);
			}
			else
			{
				summaryText = StringResources.ArchiveSummarySimple(grid.Rows.Count);
			}
		}

		private void InitializeComponent()
		{
			components = new Container();
			btnCopyToClipboard = new MSButton();
			btnRefresh = new MSButton();
			grid = new SimpleDataGrid();
			ctxArchiveFolder = new ContextMenuStrip(components);
			miArchivesRefresh = new ToolStripMenuItem();
			miArchiveFolderSep1 = new ToolStripSeparator();
			miArchivesRename = new ToolStripMenuItem();
			miArchivesDelete = new ToolStripMenuItem();
			localizer = new FormLocalizer(components);
			lblHelpText = new MSLabel();
			lblFileGroupStatistics = new GroupLabel();
			pictureBox = new PictureBox();
			lblSummary = new MSLabel();
			chkGridIncludeStatistics = new MSCheckBox();
			btnRename = new MSButton();
			btnDelete = new MSButton();
			lblQuickSearch = new MSLabel();
			edtQuickFilter = new MSTextBox();
			LocalizedComponent localizedComponent = new LocalizedComponent(components);
			((ISupportInitialize)grid).BeginInit();
			ctxArchiveFolder.SuspendLayout();
			((ISupportInitialize)localizer).BeginInit();
			((ISupportInitialize)pictureBox).BeginInit();
			SuspendLayout();
			// 
			// localizedComponent
			// 
			localizer.SetPropertyName(localizedComponent, "");
			localizer.SetResourceName(localizedComponent, "");
			// 
			// btnCopyToClipboard
			// 
			btnCopyToClipboard.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			btnCopyToClipboard.BackColor = SystemColors.Control;
			btnCopyToClipboard.Image = Icons.Copy16;
			btnCopyToClipboard.Location = new Point(621, 564);
			btnCopyToClipboard.Name = "btnCopyToClipboard";
			localizer.SetPropertyName(btnCopyToClipboard, "");
			localizer.SetResourceName(btnCopyToClipboard, "");
			btnCopyToClipboard.Size = new Size(30, 25);
			btnCopyToClipboard.TabIndex = 5;
			btnCopyToClipboard.UseVisualStyleBackColor = true;
			btnCopyToClipboard.Click += btnCopyToClipboard_Click;
			// 
			// btnRefresh
			// 
			btnRefresh.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			btnRefresh.BackColor = SystemColors.Control;
			btnRefresh.Image = Icons.Refresh16;
			btnRefresh.Location = new Point(657, 564);
			btnRefresh.Name = "btnRefresh";
			localizer.SetPropertyName(btnRefresh, "");
			localizer.SetResourceName(btnRefresh, "");
			btnRefresh.Size = new Size(30, 25);
			btnRefresh.TabIndex = 6;
			btnRefresh.UseVisualStyleBackColor = true;
			btnRefresh.Click += btnRefresh_Click;
			// 
			// grid
			// 
			grid.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			grid.ColumnsClickable = true;
			grid.ColumnTextAligns = "L;R;R;R";
			grid.ColumnWidths = "200;100;100;100";
			grid.ContextMenuStrip = ctxArchiveFolder;
			grid.Location = new Point(81, 152);
			grid.MultiSelect = true;
			grid.Name = "grid";
			localizer.SetPropertyName(grid, "");
			localizer.SetResourceName(grid, "Grid");
			grid.Size = new Size(606, 402);
			grid.SmallImageList = null;
			grid.StateImageList = null;
			grid.TabIndex = 1;
			grid.ColumnClick += grid_ColumnClick;
			grid.SelectedKeyChanged += grid_SelectedKeyChanged;
			grid.KeyDown += grid_KeyDown;
			// 
			// ctxArchiveFolder
			// 
			ctxArchiveFolder.Items.AddRange(new ToolStripItem[] {
				miArchivesRefresh,
				miArchiveFolderSep1,
				miArchivesRename,
				miArchivesDelete });
			ctxArchiveFolder.Name = "treeViewContextMenu";
			localizer.SetPropertyName(ctxArchiveFolder, "");
			localizer.SetResourceName(ctxArchiveFolder, "");
			ctxArchiveFolder.Size = new Size(198, 76);
			// 
			// miArchivesRefresh
			// 
			miArchivesRefresh.Name = "miArchivesRefresh";
			localizer.SetPropertyName(miArchivesRefresh, "");
			localizer.SetResourceName(miArchivesRefresh, "ArchivesRefresh");
			miArchivesRefresh.ShortcutKeys = Keys.F5;
			miArchivesRefresh.Size = new Size(197, 22);
			miArchivesRefresh.Click += miArchivesRefresh_Click;
			// 
			// miArchiveFolderSep1
			// 
			miArchiveFolderSep1.Name = "miArchiveFolderSep1";
			localizer.SetPropertyName(miArchiveFolderSep1, "");
			localizer.SetResourceName(miArchiveFolderSep1, "");
			miArchiveFolderSep1.Size = new Size(194, 6);
			// 
			// miArchivesRename
			// 
			miArchivesRename.Name = "miArchivesRename";
			localizer.SetPropertyName(miArchivesRename, "");
			localizer.SetResourceName(miArchivesRename, "ArchivesRename");
			miArchivesRename.ShortcutKeys = Keys.F2;
			miArchivesRename.Size = new Size(197, 22);
			miArchivesRename.Click += miArchivesRename_Click;
			// 
			// miArchivesDelete
			// 
			miArchivesDelete.Image = Icons.Delete16;
			miArchivesDelete.ImageTransparentColor = Color.Fuchsia;
			miArchivesDelete.Name = "miArchivesDelete";
			localizer.SetPropertyName(miArchivesDelete, "");
			localizer.SetResourceName(miArchivesDelete, "ArchivesDelete");
			miArchivesDelete.ShortcutKeys = Keys.Delete;
			miArchivesDelete.Size = new Size(197, 22);
			miArchivesDelete.Click += miArchivesDelete_Click;
			// 
			// localizer
			// 
			localizer.ResourcePrefix = "PageArchives_";
			localizer.ResourceSource = "RalviRio.Client.AdminTools.UI";
			// 
			// lblHelpText
			// 
			lblHelpText.Location = new Point(78, 16);
			lblHelpText.Name = "lblHelpText";
			localizer.SetPropertyName(lblHelpText, "");
			localizer.SetResourceName(lblHelpText, "HelpText");
			lblHelpText.Size = new Size(609, 46);
			lblHelpText.TabIndex = 101;
			// 
			// lblFileGroupStatistics
			// 
			lblFileGroupStatistics.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			lblFileGroupStatistics.Font = new Font("Tahoma", 10F);
			lblFileGroupStatistics.ForeColor = Color.FromArgb(0, 51, 153);
			lblFileGroupStatistics.Location = new Point(77, 82);
			lblFileGroupStatistics.Margin = new Padding(3, 3, 3, 17);
			lblFileGroupStatistics.Name = "lblFileGroupStatistics";
			localizer.SetPropertyName(lblFileGroupStatistics, "");
			localizer.SetResourceName(lblFileGroupStatistics, "FileGroupStatistics");
			lblFileGroupStatistics.Size = new Size(610, 21);
			lblFileGroupStatistics.TabIndex = 104;
			// 
			// pictureBox
			// 
			pictureBox.Image = Icons.DataMail48;
			pictureBox.Location = new Point(16, 10);
			pictureBox.Name = "pictureBox";
			localizer.SetPropertyName(pictureBox, "");
			localizer.SetResourceName(pictureBox, "");
			pictureBox.Size = new Size(48, 48);
			pictureBox.SizeMode = PictureBoxSizeMode.Zoom;
			pictureBox.TabIndex = 100;
			pictureBox.TabStop = false;
			// 
			// lblSummary
			// 
			lblSummary.AutoSize = true;
			lblSummary.Location = new Point(78, 120);
			lblSummary.Margin = new Padding(3, 5, 3, 5);
			lblSummary.Name = "lblSummary";
			localizer.SetPropertyName(lblSummary, "");
			localizer.SetResourceName(lblSummary, "");
			lblSummary.Size = new Size(115, 13);
			lblSummary.TabIndex = 105;
			lblSummary.Text = "[Summary Set in code]";
			// 
			// chkGridIncludeStatistics
			// 
			chkGridIncludeStatistics.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			chkGridIncludeStatistics.AutoSize = true;
			chkGridIncludeStatistics.Location = new Point(280, 569);
			chkGridIncludeStatistics.Margin = new Padding(6);
			chkGridIncludeStatistics.Name = "chkGridIncludeStatistics";
			localizer.SetPropertyName(chkGridIncludeStatistics, "");
			localizer.SetResourceName(chkGridIncludeStatistics, "GridIncludeStatistics");
			chkGridIncludeStatistics.RightToLeft = RightToLeft.No;
			chkGridIncludeStatistics.Size = new Size(139, 17);
			chkGridIncludeStatistics.TabIndex = 4;
			chkGridIncludeStatistics.UseVisualStyleBackColor = true;
			chkGridIncludeStatistics.CheckedChanged += chkGridIncludeStatistics_CheckedChanged;
			// 
			// btnRename
			// 
			btnRename.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			btnRename.BackColor = SystemColors.Control;
			btnRename.Location = new Point(81, 565);
			btnRename.Name = "btnRename";
			localizer.SetPropertyName(btnRename, "");
			localizer.SetResourceName(btnRename, "ArchivesRename");
			btnRename.Size = new Size(91, 23);
			btnRename.TabIndex = 2;
			btnRename.UseVisualStyleBackColor = true;
			btnRename.Click += btnRename_Click;
			// 
			// btnDelete
			// 
			btnDelete.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			btnDelete.BackColor = SystemColors.Control;
			btnDelete.Location = new Point(180, 565);
			btnDelete.Name = "btnDelete";
			localizer.SetPropertyName(btnDelete, "");
			localizer.SetResourceName(btnDelete, "ArchivesDelete");
			btnDelete.Size = new Size(91, 23);
			btnDelete.TabIndex = 3;
			btnDelete.UseVisualStyleBackColor = true;
			btnDelete.Click += btnDelete_Click;
			// 
			// lblQuickSearch
			// 
			lblQuickSearch.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			lblQuickSearch.BackColor = Color.Transparent;
			lblQuickSearch.Location = new Point(409, 116);
			lblQuickSearch.Name = "lblQuickSearch";
			localizer.SetPropertyName(lblQuickSearch, "");
			localizer.SetResourceName(lblQuickSearch, "QuickSearch");
			lblQuickSearch.Size = new Size(172, 21);
			lblQuickSearch.TabIndex = 110;
			lblQuickSearch.TextAlign = ContentAlignment.MiddleRight;
			// 
			// edtQuickFilter
			// 
			edtQuickFilter.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			edtQuickFilter.Location = new Point(587, 117);
			edtQuickFilter.Name = "edtQuickFilter";
			localizer.SetPropertyName(edtQuickFilter, "");
			localizer.SetResourceName(edtQuickFilter, "");
			edtQuickFilter.Size = new Size(100, 21);
			edtQuickFilter.TabIndex = 0;
			edtQuickFilter.TextChanged += edtQuickFilter_TextChanged;
			edtQuickFilter.KeyPress += edtQuickFilter_KeyPress;
			// 
			// PageArchives
			// 
			AutoScaleDimensions = new SizeF(96F, 96F);
			AutoScaleMode = AutoScaleMode.Dpi;
			BackColor = Color.White;
			Controls.Add(lblQuickSearch);
			Controls.Add(edtQuickFilter);
			Controls.Add(btnRename);
			Controls.Add(btnDelete);
			Controls.Add(chkGridIncludeStatistics);
			Controls.Add(lblSummary);
			Controls.Add(lblFileGroupStatistics);
			Controls.Add(btnCopyToClipboard);
			Controls.Add(pictureBox);
			Controls.Add(btnRefresh);
			Controls.Add(lblHelpText);
			Controls.Add(grid);
			Font = new Font("Tahoma", 8.25F);
			Name = "PageArchives";
			localizer.SetPropertyName(this, "");
			localizer.SetResourceName(this, "");
			Size = new Size(700, 600);
			((ISupportInitialize)grid).EndInit();
			ctxArchiveFolder.ResumeLayout(false);
			((ISupportInitialize)localizer).EndInit();
			((ISupportInitialize)pictureBox).EndInit();
			ResumeLayout(false);
			PerformLayout();
		}

		#endregion


		#region Control Event Handlers

		/// <summary>
		/// Clicking the sorted column again flips the direction, while a new column starts
		/// ascending; rows are re-sorted locally without a server call.
		/// </summary>
		private void grid_ColumnClick(object sender, ColumnClickEventArgs e)
		{
			if (_currentSortColumn == e.Column)
			{
				_currentSortDesc = !_currentSortDesc;
			}
			else
			{
				_currentSortColumn = e.Column;
				_currentSortDesc = false;
			}
			PopulateGrid();
			UpdateUI();
		}

		/// <summary>
		/// F2 and Delete are handled here for the grid as well as through the menu shortcuts.
		/// </summary>
		private void grid_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.F2)
			{
				var selection = grid.SelectedKeys;
				if (selection.Length != 1) { return; }

				var row = selection[0] as StatRow;
				DoRename(row);
				e.Handled = true;
			}

			if (e.KeyCode == Keys.Delete)
			{
				DoDelete();
				e.Handled = true;
			}
		}

		private void grid_SelectedKeyChanged(object sender, EventArgs e)
		{
			UpdateUI();
		}

		private void btnRefresh_Click(object sender, EventArgs e)
		{
			DoRefresh(chkGridIncludeStatistics.Checked);
		}

		private void btnCopyToClipboard_Click(object sender, EventArgs e)
		{
			grid.InteractiveCopyToClipboard(this);
		}

		private void miArchivesDelete_Click(object sender, EventArgs e)
		{
			DoDelete();
		}

		private void miArchivesRename_Click(object sender, EventArgs e)
		{
			var selection = grid.SelectedKeys;
			if (selection.Length != 1) { return; }

			var row = selection[0] as StatRow;
			DoRename(row);
		}

		private void miArchivesRefresh_Click(object sender, EventArgs e)
		{
			DoRefresh(chkGridIncludeStatistics.Checked);
		}

		/// <summary>
		/// If the refresh is cancelled the checkbox is flipped back, and the flag makes that second
		/// change return early.
		/// </summary>
		private void chkGridIncludeStatistics_CheckedChanged(object sender, EventArgs e)
		{
			if (!_initialized || checkedChangeInProgress)
			{
				return;
			}

			checkedChangeInProgress = true;
			try
			{
				if (!DoRefresh(chkGridIncludeStatistics.Checked))
				{
					chkGridIncludeStatistics.Checked =
						!chkGridIncludeStatistics.Checked;
				}
			}
			finally
			{
				checkedChangeInProgress = false;
			}
		}

		private void btnRename_Click(object sender, EventArgs e)
		{
			var selection = grid.SelectedKeys;
			if (selection.Length != 1) { return; }

			var row = selection[0] as StatRow;
			DoRename(row);
		}

		private void btnDelete_Click(object sender, EventArgs e)
		{
			DoDelete();
		}

		private void edtQuickFilter_TextChanged(object sender, EventArgs e)
		{
			// The grid applies the filter itself; statTable is left unchanged.
			grid.QuickSearch = edtQuickFilter.Text;
		}

		private void edtQuickFilter_KeyPress(object sender, KeyPressEventArgs e)
		{
			// Enter moves focus to the grid instead of being handled by the text box.
			if (e.KeyChar == '\r')
			{
				e.Handled = true;
				ImageListFactory.Focus(grid.ControlToFocus);
			}
		}

		#endregion
	}
}
