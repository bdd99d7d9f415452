/*
 * Admin tools page that lists the server's full-text indexes in a checkable grid and lets the
 * admin rebuild the checked ones. DoRefresh fetches file groups and indexes inside a progress
 * dialog and sorts them with InternalSortIndexList, using the column and direction kept in fields.
 * It builds the grid rows aside and swaps them into the grid only once the fetch has finished.
 * Indexes that need a rebuild start out checked, and the Rebuild button is enabled only while at
 * least one row is checked. A label shows the indexed attachment types, read from two global
 * properties, and the options dialog warns when a change to them would alter the indexes.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

using RalviRio.Common.Progress;
using RalviRio.Controls;
using RalviRio.Resources;

using RalviRio.Client;
using RalviRio.Common.Interfaces;


namespace RalviRio.Client.AdminTools
{
	[HelpTopic("tech_index")]
	public class PageFullTextSearch : MSUserControl, IPage
	{
		private IPageHost _host;
		/// <summary>
		/// Sort key for InternalSortIndexList: 0 to 3 pick specific fields, and any other value
		/// sorts by rebuild-required.
		/// </summary>
		private int _currentSortColumn;
		/// <summary>
		/// When true, the comparison result is negated. Clicking the same column again toggles it.
		/// </summary>
		private bool _currentSortDesc;
		/// <summary>
		/// Holds the list from the last refresh that completed; a cancelled refresh leaves it
		/// unchanged.
		/// </summary>
		private IndexInfoList indexList;

		public PageFullTextSearch()
		{
			InitializeComponent();

			localizer.Execute(GetType().Assembly);

			// In the UI self-test context the image list and button state are skipped, but
			// localization has already run.
			if (UiSelfTest.__UISelfTestContext)
			{
				return;
			}

			grid.SmallImageList = ImageListFactory.CreateSmallImageList(new Bitmap[] {
				Icons.RebuildIndex16
			});

			UpdateUI();
		}

		#region IPage

		public IPageHost Host
		{
			get { return _host; }
			set { _host = value; }
		}

		/// <summary>
		/// The attachments label is filled first. The initial refresh then passes true, so a cancel
		/// there is rethrown rather than ignored.
		/// </summary>
		public void Initialize()
		{
			UpdateAttachmentsCurrentlyIndexedLabel();
			DoRefresh(true);
		}

		private void UpdateAttachmentsCurrentlyIndexedLabel()
		{
			string indexAttachmentOptions = ClientContext.Current.StoreGetGlobalProperty("system.archiving.indexAttachments");
			// A missing PDF property counts as false.
			bool indexPDFs = ClientContext.Current.GlobalProperties.ReadBoolean("system.archiving.indexPDFAttachments") ?? false;
			string extensions = FileExtensionHelper.NormalizeExtensionsForUI (indexAttachmentOptions, indexPDFs);
			lblAttachmentsCurrentlyIndexed.Text = extensions;
		}

		private void btnRefresh_Click(object sender, EventArgs e)
		{
			DoRefresh(false);
		}

		private void DoRefresh(bool initializing)
		{
			// Results are gathered into locals inside the progress delegate, so a cancel leaves
			// the grid and indexList untouched.
			IndexInfoList tempIndexList = null;
			SimpleDataGrid.SimpleDataGridRowCollection tempRows = new SimpleDataGrid.SimpleDataGridRowCollection();
			ArrayList tempCheckedKeys = new ArrayList();

			try
			{
				ProgressDialog.Show(this, ProgressFlags.Threadsafe | ProgressFlags.FakeCancellable, new ProgressDialog.ProgressDialogMethod(delegate(ProgressContext dialog) {

					FileGroupCollection fileGroups = ClientContext.Current.Intf.FileGroupList(false);

					tempIndexList = ClientContext.Current.Intf.IndexList();
					// Sorting before the rows are built makes the grid order follow the current
					// sort column.
					tempIndexList.Sort(new Comparison<IndexInfo>(this.InternalSortIndexList));

					FileGroup thisFileGroup = null;
					String thisFileGroupName = null;
					foreach (IndexInfo info in tempIndexList)
					{
						dialog.SafeToCancel();

						// The file group lookup is redone only when the group ID differs from the
						// previous row's, which saves lookups when sorting by column 0 groups the
						// rows. Indexes whose group is not found are skipped and get no row.
						if (thisFileGroup == null || thisFileGroup.FileGroupID != info.FileGroupID)
						{
							thisFileGroup = fileGroups.FindByID (info.FileGroupID);
							if (thisFileGroup == null)
								continue;
							thisFileGroupName = thisFileGroup.ToString();
						}

						string folderPath = FolderPathHelper.DecodePart(info.FolderFullName);
						string fileName = info.FileName;
						string size;
						if (info.FileExists)
						{
							// Integer division truncates and one KB is then added, so 1500 bytes
							// gives 1 + 1 = 2 KB and 0 bytes gives 1 KB.
							size = (info.FileSize / 1024 + 1).ToString("#,##0", CultureInfo.CurrentCulture) + " KB";
						}
						else
						{
							size = StringResources.FullTextSearchFileMissing;
						}
						string status;
						if (info.RebuildRequired)
						{
							status = StringResources.FullTextSearchPleaseRebuild;
							// Indexes that need a rebuild become the initial checked set applied
							// after Populate.
							tempCheckedKeys.Add(info);
						}
						else
						{
							status = StringResources.FullTextSearchOK;
						}
						// Versions below 2 get an extra note appended to the status text.
						if (info.Version < 2)
						{
							status += " " + StringResources.FullTextSearchVersionNotSupported;
						}
						else if (info.Version < 2)
						{
							status += " " + StringResources.FullTextSearchCompatibilityMode;
						}
						// The row key is the IndexInfo itself, so GetCheckedKeys later hands
						// IndexInfo objects to btnRebuild_Click.
						tempRows.Add(info, 0, -1, new string[] {
														 thisFileGroupName,
														 folderPath,
														 fileName,
														 size,
														 status
													}
						);
					}
				} ));
			}
			catch (ServerCancelledException)
			{
				// On the initial load the cancellation propagates to the caller of Initialize.
				if (initializing)
				{
					throw;
				}
				else
				{
					// do not change anything. Keep current sort orders etc.
					return;
				}
			}

			indexList = tempIndexList;

			// The rows are replaced wholesale and populated before the checked keys are applied to
			// them.
			grid.Rows.Clear();
			grid.Rows.AddRange(tempRows);
			grid.Populate();
			grid.SetCheckedKeys(tempCheckedKeys);

			// The checked set has just changed, so the Rebuild button state is recomputed.
			UpdateUI();
		}

		#endregion

		#region IHelpRedirector

		public string GetHelpTopicId()
		{
			return "tech_index";
		}

		#endregion

		#region Event handlers

		private void btnCheckAll_Click(object sender, EventArgs e)
		{
			grid.CheckAll();
		}

		private void btnUncheckAll_Click(object sender, EventArgs e)
		{
			grid.UncheckAll();
		}

		private void btnRebuild_Click(object sender, EventArgs e)
		{
			ArrayList check = grid.GetCheckedKeys();
			if (check.Count == 0)
			{
				// should never happen...
				return;
			}

			try
			{
				// Rebuilds run one at a time, each in its own terminal progress dialog labelled
				// with its position, for example 2 of 5.
				for (int i = 0; i < check.Count; i++)
				{
					// This variable is declared inside the loop, so each delegate captures its own
					// index.
					IndexInfo indexInfo = (IndexInfo)check[i];
					TerminalSimpleProgressDialog.Run(
						this,
						StringResources.FullTextSearchRebuilding(i + 1, check.Count),
						true,
						delegate(Guid terminalID) {
							ClientContext.Current.Intf.IndexRebuild(terminalID, indexInfo.FolderFullName, indexInfo.FileGroupID);
								return null;
							}
						);
				}
			}
			finally
			{
				// The refresh runs even if a rebuild throws, so the grid reflects whichever
				// rebuilds finished.
				DoRefresh(false);
			}
		}

		/// <summary>
		/// The settings are read before and after the dialog. The normalized attachment strings and
		/// whether the PDF flag flipped go to a helper, which also receives the server interface
		/// and decides whether the existing indexes would change on rebuild.
		/// </summary>
		private void btnOptions_Click(object sender, EventArgs e)
		{
			// display dialog
			string indexAttachmentOption = TextNormalizer.Normalize (
				ClientContext.Current.StoreGetGlobalProperty("system.archiving.indexAttachments"));
			bool pdfIndexing = ClientContext.Current.GlobalProperties.ReadBoolean("system.archiving.indexPDFAttachments") ?? false;
			IndexOptionsToolDialog.ShowToolDialog (this);

			// update UI
			UpdateAttachmentsCurrentlyIndexedLabel();

			// Have indexing options changed between these two calls? Then warn admin!
			string newIndexAttachmentOption = TextNormalizer.Normalize (
				ClientContext.Current.StoreGetGlobalProperty("system.archiving.indexAttachments"));
			bool newPdfIndexing = ClientContext.Current.GlobalProperties.ReadBoolean("system.archiving.indexPDFAttachments") ?? false;
			if (FileExtensionHelper.WouldIndicesChangeOnRebuild(indexAttachmentOption, newIndexAttachmentOption, pdfIndexing != newPdfIndexing, ClientContext.Current.Intf))
			{
				MessageReporter.Warning(this, StringResources.FullTextSearchIndexAttachmentsChanged);
			}
		}

		private void grid_CheckedKeysChanged(object sender, EventArgs e)
		{
			UpdateUI();
		}

		private void UpdateUI()
		{
			btnRebuild.Enabled = grid.CheckedCount > 0;
		}

		private void btnCopyToClipboard_Click(object sender, EventArgs e)
		{
			grid.InteractiveCopyToClipboard(this);
		}

		private void grid_ColumnClick(object sender, ColumnClickEventArgs e)
		{
			// Clicking the active column flips the direction, and a new column starts ascending.
			// Either way the list is fetched again from the server and re-sorted.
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
		/// This is the comparison passed to the list sort. Columns 0 and 2 break ties by file group
		/// ID and then folder name, using culture-aware, case-insensitive string comparison.
		/// </summary>
		private int InternalSortIndexList(IndexInfo info1, IndexInfo info2)
		{
			int retval;

			switch (this._currentSortColumn)
			{
				// file group / folder
				case 0:
					retval = info1.FileGroupID.CompareTo(info2.FileGroupID);
					if (retval == 0)
						retval = String.Compare(info1.FolderFullName, info2.FolderFullName, StringComparison.CurrentCultureIgnoreCase);
					break;

				case 1:
					retval = String.Compare(info1.FolderFullName, info2.FolderFullName, StringComparison.CurrentCultureIgnoreCase);
					break;

				case 2:
					retval = String.Compare(info1.FileName, info2.FileName, StringComparison.CurrentCultureIgnoreCase);
					if (retval == 0)
					{
						retval = info1.FileGroupID.CompareTo(info2.FileGroupID);
						if (retval == 0)
							retval = String.Compare(info1.FolderFullName, info2.FolderFullName, StringComparison.CurrentCultureIgnoreCase);
					}
					break;

				case 3:
					retval = info1.FileSize.CompareTo(info2.FileSize);
					break;

				default:
					// The arguments are reversed so that rebuild-required (true) sorts before
					// false when ascending.
					retval = info2.RebuildRequired.CompareTo(info1.RebuildRequired);
					break;
			}

			// Negating the result reverses every column's order, including the tie-breakers.
			if (this._currentSortDesc)
				retval = -retval;

			return retval;
		}

		#endregion

		#region Component Designer generated code

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		private System.ComponentModel.IContainer components;
		private RalviRio.Controls.SimpleDataGrid grid;
		private RalviRio.Controls.MSButton btnRefresh;
		private FormLocalizer localizer;

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.btnUncheckAll = new RalviRio.Controls.MSButton();
			this.btnCheckAll = new RalviRio.Controls.MSButton();
			this.btnChangeAttachmentsIndexed = new RalviRio.Controls.MSButton();
			this.btnRebuild = new RalviRio.Controls.MSButton();
			this.grid = new RalviRio.Controls.SimpleDataGrid();
			this.localizer = new FormLocalizer(this.components);
			this.lblHelpText = new RalviRio.Controls.MSLabel();
			this.lblAttachments = new RalviRio.Controls.GroupLabel();
			this.lblFullTextIndexes = new RalviRio.Controls.GroupLabel();
			this.lblAttachmentsCurrentlyIndexedDesc = new RalviRio.Controls.MSLabel();
			this.lblAttachmentsCurrentlyIndexed = new RalviRio.Controls.MSLabel();
			this.btnCopyToClipboard = new RalviRio.Controls.MSButton();
			this.btnRefresh = new RalviRio.Controls.MSButton();
			this.pictureBox = new System.Windows.Forms.PictureBox();
			LocalizedComponent stringtable1 = new LocalizedComponent(this.components);
			((System.ComponentModel.ISupportInitialize)(this.grid)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.localizer)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox)).BeginInit();
			this.SuspendLayout();
			// 
			// stringtable1
			// 
			this.localizer.SetPropertyName(stringtable1, "");
			this.localizer.SetResourceName(stringtable1, "");
			// 
			// localizer
			// 
			this.localizer.ResourcePrefix = "PageFullTextSearch_";
			this.localizer.ResourceSource = "RalviRio.Client.AdminTools.UI";
			// 
			// lblHelpText
			// 
			this.lblHelpText.Location = new System.Drawing.Point(78, 16);
			this.lblHelpText.Name = "lblHelpText";
			this.localizer.SetPropertyName(this.lblHelpText, "");
			this.localizer.SetResourceName(this.lblHelpText, "HelpText");
			this.lblHelpText.Size = new System.Drawing.Size(609, 46);
			this.lblHelpText.TabIndex = 101;
			// 
			// btnUncheckAll
			// 
			this.btnUncheckAll.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.btnUncheckAll.BackColor = System.Drawing.SystemColors.Control;
			this.btnUncheckAll.Location = new System.Drawing.Point(187, 565);
			this.btnUncheckAll.Name = "btnUncheckAll";
			this.localizer.SetPropertyName(this.btnUncheckAll, "");
			this.localizer.SetResourceName(this.btnUncheckAll, "UncheckAll");
			this.btnUncheckAll.Size = new System.Drawing.Size(125, 23);
			this.btnUncheckAll.TabIndex = 3;
			this.btnUncheckAll.UseVisualStyleBackColor = true;
			this.btnUncheckAll.Click += new System.EventHandler(this.btnUncheckAll_Click);
			// 
			// btnCheckAll
			// 
			this.btnCheckAll.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.btnCheckAll.BackColor = System.Drawing.SystemColors.Control;
			this.btnCheckAll.Location = new System.Drawing.Point(81, 565);
			this.btnCheckAll.Name = "btnCheckAll";
			this.localizer.SetPropertyName(this.btnCheckAll, "");
			this.localizer.SetResourceName(this.btnCheckAll, "CheckAll");
			this.btnCheckAll.Size = new System.Drawing.Size(100, 23);
			this.btnCheckAll.TabIndex = 2;
			this.btnCheckAll.UseVisualStyleBackColor = true;
			this.btnCheckAll.Click += new System.EventHandler(this.btnCheckAll_Click);
			// 
			// lblAttachments
			// 
			this.lblAttachments.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.lblAttachments.Font = new System.Drawing.Font("Tahoma", 10F);
			this.lblAttachments.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(51)))), ((int)(((byte)(153)))));
			this.lblAttachments.Location = new System.Drawing.Point(77, 82);
			this.lblAttachments.Name = "lblAttachments";
			this.localizer.SetPropertyName(this.lblAttachments, "");
			this.localizer.SetResourceName(this.lblAttachments, "Attachments");
			this.lblAttachments.Size = new System.Drawing.Size(664, 21);
			this.lblAttachments.TabIndex = 0;
			// 
			// lblFullTextIndexes
			// 
			this.lblFullTextIndexes.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.lblFullTextIndexes.Font = new System.Drawing.Font("Tahoma", 10F);
			this.lblFullTextIndexes.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(51)))), ((int)(((byte)(153)))));
			this.lblFullTextIndexes.Location = new System.Drawing.Point(77, 156);
			this.lblFullTextIndexes.Name = "lblFullTextIndexes";
			this.localizer.SetPropertyName(this.lblFullTextIndexes, "");
			this.localizer.SetResourceName(this.lblFullTextIndexes, "FullTextIndexes");
			this.lblFullTextIndexes.Size = new System.Drawing.Size(664, 21);
			this.lblFullTextIndexes.TabIndex = 106;
			// 
			// lblAttachmentsCurrentlyIndexedDesc
			// 
			this.lblAttachmentsCurrentlyIndexedDesc.AutoSize = true;
			this.lblAttachmentsCurrentlyIndexedDesc.Location = new System.Drawing.Point(105, 120);
			this.lblAttachmentsCurrentlyIndexedDesc.Name = "lblAttachmentsCurrentlyIndexedDesc";
			this.localizer.SetPropertyName(this.lblAttachmentsCurrentlyIndexedDesc, "");
			this.localizer.SetResourceName(this.lblAttachmentsCurrentlyIndexedDesc, "AttachmentsCurrentlyIndexed");
			this.lblAttachmentsCurrentlyIndexedDesc.Size = new System.Drawing.Size(169, 13);
			this.lblAttachmentsCurrentlyIndexedDesc.TabIndex = 107;
			// 
			// lblAttachmentsCurrentlyIndexed
			// 
			this.lblAttachmentsCurrentlyIndexed.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.lblAttachmentsCurrentlyIndexed.AutoEllipsis = true;
			this.lblAttachmentsCurrentlyIndexed.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
			this.lblAttachmentsCurrentlyIndexed.Location = new System.Drawing.Point(280, 120);
			this.lblAttachmentsCurrentlyIndexed.Name = "lblAttachmentsCurrentlyIndexed";
			this.localizer.SetPropertyName(this.lblAttachmentsCurrentlyIndexed, "");
			this.localizer.SetResourceName(this.lblAttachmentsCurrentlyIndexed, "");
			this.lblAttachmentsCurrentlyIndexed.Size = new System.Drawing.Size(374, 18);
			this.lblAttachmentsCurrentlyIndexed.TabIndex = 108;
			this.lblAttachmentsCurrentlyIndexed.Text = "[]";
			this.lblAttachmentsCurrentlyIndexed.UseMnemonic = false;
			// 
			// btnCopyToClipboard
			// 
			this.btnCopyToClipboard.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnCopyToClipboard.BackColor = System.Drawing.SystemColors.Control;
			this.btnCopyToClipboard.Image = ((System.Drawing.Image)(RalviRio.Resources.Icons.Copy16));
			this.btnCopyToClipboard.Location = new System.Drawing.Point(675, 564);
			this.btnCopyToClipboard.Name = "btnCopyToClipboard";
			this.localizer.SetPropertyName(this.btnCopyToClipboard, "");
			this.localizer.SetResourceName(this.btnCopyToClipboard, "");
			this.btnCopyToClipboard.Size = new System.Drawing.Size(30, 25);
			this.btnCopyToClipboard.TabIndex = 5;
			this.btnCopyToClipboard.UseVisualStyleBackColor = true;
			this.btnCopyToClipboard.Click += new System.EventHandler(this.btnCopyToClipboard_Click);
			// 
			// btnRefresh
			// 
			this.btnRefresh.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnRefresh.BackColor = System.Drawing.SystemColors.Control;
			this.btnRefresh.Image = ((System.Drawing.Image)(RalviRio.Resources.Icons.Refresh16));
			this.btnRefresh.Location = new System.Drawing.Point(711, 564);
			this.btnRefresh.Name = "btnRefresh";
			this.localizer.SetPropertyName(this.btnRefresh, "");
			this.localizer.SetResourceName(this.btnRefresh, "");
			this.btnRefresh.Size = new System.Drawing.Size(30, 25);
			this.btnRefresh.TabIndex = 6;
			this.btnRefresh.UseVisualStyleBackColor = true;
			this.btnRefresh.Click += new System.EventHandler(this.btnRefresh_Click);
			// 
			// btnRebuild
			// 
			this.btnRebuild.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.btnRebuild.BackColor = System.Drawing.SystemColors.Control;
			this.btnRebuild.Location = new System.Drawing.Point(318, 565);
			this.btnRebuild.Name = "btnRebuild";
			this.localizer.SetPropertyName(this.btnRebuild, "");
			this.localizer.SetResourceName(this.btnRebuild, "Rebuild");
			this.btnRebuild.Size = new System.Drawing.Size(154, 23);
			this.btnRebuild.TabIndex = 4;
			this.btnRebuild.UseVisualStyleBackColor = true;
			this.btnRebuild.Click += new System.EventHandler(this.btnRebuild_Click);
			// 
			// btnChangeAttachmentsIndexed
			// 
			this.btnChangeAttachmentsIndexed.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnChangeAttachmentsIndexed.BackColor = System.Drawing.SystemColors.Control;
			this.btnChangeAttachmentsIndexed.Location = new System.Drawing.Point(660, 115);
			this.btnChangeAttachmentsIndexed.Name = "btnChangeAttachmentsIndexed";
			this.localizer.SetPropertyName(this.btnChangeAttachmentsIndexed, "");
			this.localizer.SetResourceName(this.btnChangeAttachmentsIndexed, "ChangeAttachmentsIndexed");
			this.btnChangeAttachmentsIndexed.Size = new System.Drawing.Size(81, 23);
			this.btnChangeAttachmentsIndexed.TabIndex = 0;
			this.btnChangeAttachmentsIndexed.UseVisualStyleBackColor = true;
			this.btnChangeAttachmentsIndexed.Click += new System.EventHandler(this.btnOptions_Click);
			// 
			// grid
			// 
			this.grid.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.grid.ColumnsClickable = true;
			this.grid.ColumnTextAligns = "L;L;L;R;L";
			this.grid.ColumnWidths = "180;130;100;80;120";
			this.grid.Location = new System.Drawing.Point(81, 191);
			this.grid.Name = "grid";
			this.localizer.SetPropertyName(this.grid, "");
			this.localizer.SetResourceName(this.grid, "Grid");
			this.grid.ShowCheckBoxes = true;
			this.grid.Size = new System.Drawing.Size(660, 362);
			this.grid.SmallImageList = null;
			this.grid.StateImageList = null;
			this.grid.TabIndex = 1;
			this.grid.CheckedKeysChanged += new System.EventHandler(this.grid_CheckedKeysChanged);
			this.grid.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.grid_ColumnClick);
			// 
			// pictureBox
			// 
			this.pictureBox.Image = ((System.Drawing.Image)(RalviRio.Resources.Icons.RebuildIndex48));
			this.pictureBox.Location = new System.Drawing.Point(16, 10);
			this.pictureBox.Name = "pictureBox";
			this.localizer.SetPropertyName(this.pictureBox, "");
			this.localizer.SetResourceName(this.pictureBox, "");
			this.pictureBox.Size = new System.Drawing.Size(48, 48);
			this.pictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			this.pictureBox.TabIndex = 100;
			this.pictureBox.TabStop = false;
			// 
			// PageFullTextSearch
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.lblAttachmentsCurrentlyIndexed);
			this.Controls.Add(this.lblAttachmentsCurrentlyIndexedDesc);
			this.Controls.Add(this.lblFullTextIndexes);
			this.Controls.Add(this.lblAttachments);
			this.Controls.Add(this.btnCopyToClipboard);
			this.Controls.Add(this.lblHelpText);
			this.Controls.Add(this.btnRefresh);
			this.Controls.Add(this.btnChangeAttachmentsIndexed);
			this.Controls.Add(this.btnUncheckAll);
			this.Controls.Add(this.btnRebuild);
			this.Controls.Add(this.grid);
			this.Controls.Add(this.btnCheckAll);
			this.Controls.Add(this.pictureBox);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.Name = "PageFullTextSearch";
			this.localizer.SetPropertyName(this, "");
			this.localizer.SetResourceName(this, "");
			this.Size = new System.Drawing.Size(754, 600);
			((System.ComponentModel.ISupportInitialize)(this.grid)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.localizer)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		private MSButton btnRebuild;
		private MSButton btnChangeAttachmentsIndexed;
		private MSButton btnUncheckAll;
		private MSButton btnCheckAll;
		private MSButton btnCopyToClipboard;
		private MSLabel lblHelpText;
		private PictureBox pictureBox;
		private GroupLabel lblAttachments;
		private GroupLabel lblFullTextIndexes;
		private MSLabel lblAttachmentsCurrentlyIndexedDesc;
		private MSLabel lblAttachmentsCurrentlyIndexed;
	}
}
