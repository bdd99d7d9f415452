/*
 * An admin page that shows the store's file groups in a grid, with details of the selected group
 * in a side panel, and runs create, attach, edit, rename, detach, state change and maintenance
 * operations on them through ClientContext.Current.Intf. Initialize sets the visible columns and
 * calls DoRefresh. DoRefresh fetches the list in a progress dialog and sorts it with
 * InternalSortFileGroupList by currentSortColumn and currentSortDesc. It then rebuilds the grid
 * rows, toggles the upgrade banner, rebuilds the dashboard message boxes and finally calls
 * UpdateUI. The fileGroupList snapshot is what selection lookups, UpdateUI and
 * MaybeShowFileGroupError read, so it must be loaded before they run. Each operation handler ends
 * with DoRefresh so the snapshot and grid follow the server's state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.Threading;
using System.Reflection;

using RalviRio.Common;
using RalviRio.Common.Progress;
using RalviRio.Common.Types;
using RalviRio.Client.CreateAttachFilegroup;
using RalviRio.Common.Dialogs;
using RalviRio.Common.Interfaces;
using RalviRio.Controls;

using Bitmap = System.Drawing.Bitmap;
using Color = System.Drawing.Color;
using Monitor = System.Threading.Monitor;

namespace RalviRio.Client.AdminTools
{
    [
        HelpTopic("tech_storageloc"),
    ]
    public partial class PageStorageLocations : MSUserControl, IPage
    {
        #region constants

        /// <summary>
        /// Positions in the bitmap array passed to CreateSmallImageList in the constructor, so the
        /// two must stay in the same order. Index 0 is the normal row icon and 5 replaces it for
        /// disabled groups; 1, 2, 3, 4 and 6 are used as state overlays.
        /// </summary>
        private const int ImageIndexFileGroup = 0;
        private const int ImageIndexReadOnly = 1;
        private const int ImageIndexError = 2;
        private const int ImageIndexWarning = 3;
        private const int ImageIndexCurrent = 4;
        private const int ImageIndexFileGroupDisabled = 5;
        private const int ImageIndexFileGroupLocked = 6;

        /// <summary>
        /// Indexes into each row's values array, and also the column numbers that grid_ColumnClick
        /// stores in currentSortColumn. The designer gives widths for the first five only;
        /// UpdateGridAllColumns shows 4, 5 or all of them.
        /// </summary>
        private const int ColumnID = 0;
        private const int ColumnName = 1;
        private const int ColumnType = 2;
        private const int ColumnStatCount = 3;
        private const int ColumnStatSize = 4;
        private const int ColumnDatabase = 5;
        private const int ColumnContent = 6;
        private const int ColumnIndex = 7;
        private const int ColumnDBServer = 8;
        private const int ColumnDBUser = 9;
        /// <summary>
        /// Sizes the per-row string array, so it must stay one more than the highest column index
        /// (ColumnDBUser = 9).
        /// </summary>
        private const int NumberOfColumns = 10;
        #endregion

        #region fields
        /// <summary>
        /// Message boxes built from dashboard messages, kept so the next rebuild can remove them
        /// from workingArea and dispose them.
        /// </summary>
        private readonly List<MessageBoxControl> messageBoxControlList = new List<MessageBoxControl>();
        /// <summary>
        /// Spacer panels added with those message boxes, tracked for the same cleanup.
        /// </summary>
        private readonly List<Panel> separatorControlList = new List<Panel>();
        private int _designerGridTop;
        private IPageHost host;
        /// <summary>
        /// Snapshot from the last DoRefresh, null until the first one completes; grid keys are
        /// resolved against it.
        /// </summary>
        private FileGroupCollection fileGroupList;
        /// <summary>
        /// Starts at 0 (ColumnID) and ascending, so the first load is ordered by ID.
        /// </summary>
        private int currentSortColumn;
        private bool currentSortDesc;
        /// <summary>
        /// Set only at the end of Initialize; the include-size checkbox handler checks it so that
        /// changes before the first load don't trigger a server fetch.
        /// </summary>
        private bool _initialized;
        #endregion

        #region constructors
        public PageStorageLocations()
        {
            InitializeComponent();
            _designerGridTop = grid.Top;
            // Applies the resource names assigned in InitializeComponent, so it must come after
            // it.
            localizer.Execute(this.GetType().Assembly);

            // chkGridIncludeSize is AutoSize, so its width follows its localized text; its
            // neighbour is moved after localization, 6 scaled pixels to its right.
            this.chkGridAllColumns.Left = this.chkGridIncludeSize.Right + DpiScaler.Apply(6);

            // In the UI self-test context the page stops here, leaving the combo empty and the
            // grid without images, and makes no server call.
            if (UiSelfTest.__UISelfTestContext)
                return;

            // Each item pairs display text with its enum value, so UpdateUI and the
            // SelectionChangeCommitted handler work by value rather than by position.
            cmbFGRequestedState.Items.Clear();
            cmbFGRequestedState.Items.Add(new ComboItem<FileGroupState>(DisplayTextFormatter.Format(FileGroupState.Current), FileGroupState.Current));
            cmbFGRequestedState.Items.Add(new ComboItem<FileGroupState>(DisplayTextFormatter.Format(FileGroupState.Normal), FileGroupState.Normal));
            cmbFGRequestedState.Items.Add(new ComboItem<FileGroupState>(DisplayTextFormatter.Format(FileGroupState.WriteProtected), FileGroupState.WriteProtected));
            cmbFGRequestedState.Items.Add(new ComboItem<FileGroupState>(DisplayTextFormatter.Format(FileGroupState.Disabled), FileGroupState.Disabled));

            // Order must match the ImageIndex constants: 0 data, 1 lock, 2 error, 3 warning, 4
            // current arrow, 5 disabled, 6 forbidden key.
            grid.SmallImageList = ImageListFactory.CreateSmallImageList(new Bitmap[] {
                Resources.Icons.Data16,
                Resources.Icons.Lock16,
                IconHelper.GetSmallBitmap(MessageBoxIcon.Hand),
                IconHelper.GetSmallBitmap(MessageBoxIcon.Exclamation),
                Resources.Icons.ArrowRight16,
                Resources.Icons.DataDisabled16,
                Resources.Icons.KeyForbidden16
            });
            // State overlays use the same list, so nStateImageIndex values in DoRefresh index into
            // these same bitmaps.
            grid.StateImageList = grid.SmallImageList;

            lblStorePath.Text = ClientContext.Current.Intf.StoreGetPath();
            // lblStorePath is AutoSize with the server-provided path, so the change button is
            // placed 16 scaled pixels past the label's actual right edge.
            btnMasterChange.Left = lblStorePath.Right + DpiScaler.Apply(16);

        }
        #endregion

        #region IPage Members
        public IPageHost Host
        {
            get { return host; }
            set { host = value; }
        }

        /// <summary>
        /// Column visibility is set before the first load so the grid populates with the right
        /// column count; _initialized is set last so checkbox changes only refetch after this
        /// point.
        /// </summary>
        public void Initialize()
        {
            UpdateGridAllColumns();
            DoRefresh();

            _initialized = true;
        }

        #endregion

        #region methods
        private void DoRefresh()
        {
            // Read on the UI thread before the background delegate runs; it decides whether the
            // server includes sizes in the list.
            bool includeSize = chkGridIncludeSize.Checked;
            FileGroupCollection temp = null;
            // The delegate writes into the captured temp, which is read only after Show returns.
            ProgressDialog.Show(this, ProgressFlags.Threadsafe | ProgressFlags.FakeCancellable, delegate (ProgressContext dialog)
            {
                temp = ClientContext.Current.Intf.FileGroupList(includeSize);
            });
            this.fileGroupList = temp;
            // Sorting happens on the data before the rows are built, so grid order is the list's
            // order.
            this.fileGroupList.Sort(InternalSortFileGroupList);

            ClientContext.Current.Intf.StoreGetPath();
            // OR-accumulated over all groups; one group needing an upgrade is enough to show the
            // banner.
            bool needsUpgrade = false;

            grid.Rows.Clear();
            foreach (FileGroup info in this.fileGroupList)
            {
                // NeedsUpgrade is nullable; null counts as not needing an upgrade.
                bool needsUpgrade1 = (info.NeedsUpgrade != null) && info.NeedsUpgrade.Value;
                needsUpgrade |= needsUpgrade1;

                // The boxed FileGroupID becomes the row key that GetSelectedFileGroupID unboxes
                // back to int.
                object key = info.FileGroupID;

                string[] values = new string[NumberOfColumns];

                // -1 means no image for that slot.
                int nImageIndex = -1;
                int nStateImageIndex = -1;

                // An error wins over the requested state: the row keeps the plain icon and gets a
                // forbidden-key overlay for NoEncryptionKey or Foreign, or the error overlay
                // otherwise.
                if (info.Error != null)
                {
                    nImageIndex = ImageIndexFileGroup;
                    nStateImageIndex = (info.ErrorKind == FileGroupErrorKind.NoEncryptionKey || info.ErrorKind == FileGroupErrorKind.Foreign)
                        ? ImageIndexFileGroupLocked
                        : ImageIndexError;
                }
                else
                {
                    // Without an error, the requested state picks the icons; for example a Current
                    // group gets image 0 with state 4, while a Disabled group swaps its base icon
                    // to 5 and has no overlay.
                    switch (info.RequestedState)
                    {
                        case FileGroupState.Disabled:
                            nImageIndex = ImageIndexFileGroupDisabled;
                            nStateImageIndex = -1;
                            break;
                        case FileGroupState.WriteProtected:
                            nImageIndex = ImageIndexFileGroup;
                            nStateImageIndex = ImageIndexReadOnly;
                            break;
                        case FileGroupState.Normal:
                            nImageIndex = ImageIndexFileGroup;
                            nStateImageIndex = -1;
                            break;
                        case FileGroupState.Current:
                            nImageIndex = ImageIndexFileGroup;
                            nStateImageIndex = ImageIndexCurrent;
                            break;
                    }
                }

                // The upgrade warning replaces whatever overlay was chosen above, including the
                // error one.
                if (needsUpgrade1)
                    nStateImageIndex = ImageIndexWarning;

                // The name cell collects suffixes: a Current group needing upgrade shows as "Name
                // (<formatted Current>) (<needs-upgrade text>)", while Normal adds no state
                // suffix.
                values[ColumnID] = info.FileGroupID.ToString();
                values[ColumnName] = info.Name;
                if (info.Error != null)
                {
                    switch (info.ErrorKind)
                    {
                        case FileGroupErrorKind.NoEncryptionKey:
                        case FileGroupErrorKind.Foreign:
                            values[ColumnName] += " (" + StringResources.StoreLocked + ")";
                            break;
                        default:
                            values[ColumnName] += " (" + StringResources.SLocStatusError + ")";
                            break;
                    }
                }
                else if (info.RequestedState != FileGroupState.Normal)
                {
                    values[ColumnName] += " (" + DisplayTextFormatter.Format(info.RequestedState) + ")";
                }
                if (needsUpgrade1)
                    values[ColumnName] += " (" + StringResources.SLocStatusNeedsUpgrade + ")";
                values[ColumnType] = StoragePathBuilder.Format(info.Properties.Type);
                // Count and size are nullable; when absent the cell stays null and renders empty.
                if (info.StatCount != null)
                    values[ColumnStatCount] = info.StatCount.Value.ToString("N0");
                if (info.StatSize != null)
                {
                    // Round up to whole mebibytes (2^20)
                    long size = (info.StatSize.Value + 1024 * 1024 - 1) / (1024 * 1024);
                    // Worked values: 1 byte shows 1, 1,048,576 bytes shows 1, 1,048,577 shows 2,
                    // and 0 shows 0.
                    values[ColumnStatSize] = size.ToString("N0");
                }
                // DatabasePath is preferred and DatabaseName is the fallback, the same expression
                // the Database sort uses.
                values[ColumnDatabase] = info.Properties.DatabasePath ?? info.Properties.DatabaseName;
                // A null content path is displayed as "(Database)", but sorting compares the raw
                // nulls.
                values[ColumnContent] = info.Properties.ContentPath ?? "(Database)";
                values[ColumnIndex] = info.Properties.IndexPath;
                values[ColumnDBServer] = info.Properties.ServerName ?? "n/a";
                values[ColumnDBUser] = info.Properties.UserName ?? "n/a";

                // Row key, base image, overlay and all ten cell texts; how many cells show depends
                // on ColumnMaxVisible.
                grid.Rows.Add(key, nImageIndex, nStateImageIndex, values);
            }
            // Rows added above only reach the visible grid through Populate.
            grid.Populate();

            msgMultiUpgradeSeparator.Visible = needsUpgrade;
            // The designer banner and its spacer are shown or hidden together; clicking the banner
            // runs DoUpgrade(null).
            msgMultiUpgrade.Visible = needsUpgrade;

            GetDashboardMessages();
            // UpdateUI comes last so the side panel reflects the selection in the rebuilt grid and
            // the new snapshot.
            UpdateUI();
        }

        /// <summary>
        /// Comparison for List.Sort, driven by currentSortColumn and currentSortDesc. Nullable
        /// counts and sizes go through Convert.ToInt64, which turns null into 0, so missing values
        /// sort as zero. String comparisons ignore case in the current culture and put null before
        /// any text. Columns outside the switch compare equal, and List.Sort is not stable, so
        /// their order is not defined. Descending simply negates the result.
        /// </summary>
        private int InternalSortFileGroupList(FileGroup info1, FileGroup info2)
        {
            int result;
            switch (currentSortColumn)
            {
                case ColumnID:
                    result = info1.FileGroupID.CompareTo(info2.FileGroupID);
                    break;
                case ColumnName:
                    result = String.Compare(info1.Name, info2.Name, StringComparison.CurrentCultureIgnoreCase);
                    break;
                case ColumnType:
                    result = String.Compare(StoragePathBuilder.Format(info1.Properties.Type), StoragePathBuilder.Format(info2.Properties.Type),
                        StringComparison.CurrentCultureIgnoreCase);
                    break;
                case ColumnStatCount:
                    result = Convert.ToInt64(info1.StatCount).CompareTo(Convert.ToInt64(info2.StatCount));
                    break;
                case ColumnStatSize:
                    result = Convert.ToInt64(info1.StatSize).CompareTo(Convert.ToInt64(info2.StatSize));
                    break;
                case ColumnDatabase:
                    result = String.Compare(info1.Properties.DatabasePath ?? info1.Properties.DatabaseName, info2.Properties.DatabasePath ?? info2.Properties.DatabaseName, StringComparison.CurrentCultureIgnoreCase);
                    break;
                case ColumnContent:
                    result = String.Compare(info1.Properties.ContentPath, info2.Properties.ContentPath, StringComparison.CurrentCultureIgnoreCase);
                    break;
                case ColumnIndex:
                    result = String.Compare(info1.Properties.IndexPath, info2.Properties.IndexPath, StringComparison.CurrentCultureIgnoreCase);
                    break;
                case ColumnDBServer:
                    result = String.Compare(info1.Properties.ServerName, info2.Properties.ServerName, StringComparison.CurrentCultureIgnoreCase);
                    break;
                case ColumnDBUser:
                    result = String.Compare(info1.Properties.UserName, info2.Properties.UserName, StringComparison.CurrentCultureIgnoreCase);
                    break;
                default:
                    result = 0;
                    break;
            }
            if (currentSortDesc)
                result = -result;
            return result;
        }

        private int GetSelectedFileGroupID()
        {
            // Keys are the int FileGroupIDs that DoRefresh put into the rows.
            object key = grid.SelectedKey;

            // -1 is the "nothing selected" sentinel that callers check before acting.
            if (key == null)
                return -1;
            else
                return (int)key;
        }

        private FileGroup GetSelectedFileGroup()
        {
            int gid = GetSelectedFileGroupID();

            if (gid == -1)
                return null;

            // Looks the ID up in the cached snapshot, not on the server.
            return fileGroupList.FindByID(gid);
        }

        private void grid_SelectedKeyChanged(object sender, EventArgs e)
        {
            UpdateUI();
        }

        /// <summary>
        /// Derives every menu, button, label and icon state of the page from the selected group, or
        /// from no selection. It reads fileGroupList directly, so it needs a completed DoRefresh
        /// first.
        /// </summary>
        private void UpdateUI()
        {
            FileGroup curInfo = GetSelectedFileGroup();

            miFGDetach.Enabled = curInfo != null;
            miFGRename.Enabled = curInfo != null;
            miFGEditProperties.Enabled = curInfo != null;


            // Upgrade, compact and verify need an open group; rename, detach and edit only need a
            // selection.
            miFGUpgrade.Enabled = curInfo != null && curInfo.IsOpen;
            miFGCompact.Enabled = curInfo != null && curInfo.IsOpen;
            miFGVerify.Enabled = curInfo != null && curInfo.IsOpen;

            // Recalculation is store-wide, so both context menus enable it when any group in the
            // snapshot is open, regardless of selection.
            miFGAllRecalculateStatistics.Enabled = miFGMAllRecalculateStatistics.Enabled = fileGroupList.Any(f => f.IsOpen);

            miFGMCompact.Enabled = curInfo != null && curInfo.IsOpen;
            miFGMVerify.Enabled = curInfo != null && curInfo.IsOpen;

            miFGSetStatus.Enabled = curInfo != null;
            miFGSetDisabled.Enabled = curInfo != null;
            miFGSetWriteProtected.Enabled = curInfo != null;
            miFGSetNormal.Enabled = curInfo != null;
            miFGSetCurrent.Enabled = curInfo != null;

            // Unlock only appears for the two locked error kinds, the same kinds that
            // MaybeShowFileGroupError routes to passphrase recovery.
            miFGUnlock.Visible = curInfo != null && (curInfo.ErrorKind == FileGroupErrorKind.NoEncryptionKey || curInfo.ErrorKind == FileGroupErrorKind.Foreign);
            // A group with an error shows no check mark in the status submenu, even though its
            // RequestedState is set.
            miFGSetDisabled.Checked = curInfo != null && (curInfo.Error == null) && (curInfo.RequestedState == FileGroupState.Disabled);
            miFGSetWriteProtected.Checked = curInfo != null && (curInfo.Error == null) && (curInfo.RequestedState == FileGroupState.WriteProtected);
            miFGSetNormal.Checked = curInfo != null && (curInfo.Error == null) && (curInfo.RequestedState == FileGroupState.Normal);
            miFGSetCurrent.Checked = curInfo != null && (curInfo.Error == null) && (curInfo.RequestedState == FileGroupState.Current);

            miFGUpgrade.Visible = curInfo != null && curInfo.IsOpen && curInfo.NeedsUpgrade != null && curInfo.NeedsUpgrade.Value;
            // The separator follows the same condition as the upgrade item so that no stray
            // divider is left at the top of the menu.
            miFGSepUpgrade.Visible = curInfo != null && curInfo.IsOpen && curInfo.NeedsUpgrade != null && curInfo.NeedsUpgrade.Value;

            // The 32-pixel icon mirrors the row icon rules: locked or other error first, then
            // requested state; with no selection the plain data icon is shown.
            Image image = null;
            if (curInfo != null)
            {
                if (curInfo.Error != null)
                {
                    if (curInfo.ErrorKind == FileGroupErrorKind.NoEncryptionKey || curInfo.ErrorKind == FileGroupErrorKind.Foreign)
                        image = Resources.Icons.DataForbidden32;
                    else
                        image = Resources.Icons.DataError32;
                }
                else
                {
                    switch (curInfo.RequestedState)
                    {
                        case FileGroupState.Disabled:
                            image = Resources.Icons.DataDisabled32;
                            break;
                        case FileGroupState.WriteProtected:
                            image = Resources.Icons.DataLock32;
                            break;
                        case FileGroupState.Normal:
                            image = Resources.Icons.Data32;
                            break;
                        case FileGroupState.Current:
                            image = Resources.Icons.DataCurrent32;
                            break;
                    }
                }
            }
            else
            {
                image = Resources.Icons.Data32;
            }
            picFGState.Image = image;
            lblFGName.Text = (curInfo != null) ? curInfo.Name : StringResources.SLocFGNotSelected;

            // Summary text
            string summary1 = null;
            string summary2 = null;
            string summary3 = null;
            string summary4 = null;
            // The summary lines depend on the storage type. SQLServer and PostgreSQL show server
            // and database. FileSystemInternal shows the database path, plus content and index
            // paths only when separate paths are used. Any other type shows the database path.
            // Lines left null render blank.
            if (curInfo != null)
            {
                summary1 = StoragePathBuilder.Format(curInfo.Properties.Type);
                switch (curInfo.Properties.Type)
                {
                    case "SQLServer":
                    case "PostgreSQL":
                        summary2 = StringResources.SLocFGSummaryServer + ' ' + curInfo.Properties.ServerName;
                        summary3 = StringResources.SLocFGSummaryDatabase + ' ' + curInfo.Properties.DatabaseName;
                        break;
                    case "FileSystemInternal":
                        summary2 = curInfo.Properties.DatabasePath;
                        if (curInfo.Properties.UseSeparatePaths)
                        {
                            summary3 = curInfo.Properties.ContentPath;
                            summary4 = curInfo.Properties.IndexPath;
                        }
                        break;
                    case "FileSystemFlat":
                    default:
                        summary2 = curInfo.Properties.DatabasePath;
                        break;
                }
            }
            else
            {
                summary1 = StringResources.SLocFGPleaseSelect;
            }
            lblFGSummary1.Text = summary1;
            lblFGSummary2.Text = summary2;
            lblFGSummary3.Text = summary3;
            lblFGSummary4.Text = summary4;

            // With no selection null is passed, which clears the tooltips on all four summary
            // labels.
            string tooltip = curInfo != null ? Environment.NewLine + curInfo.GetDisplayText() : null;
            fgToolTip.SetToolTip(lblFGSummary1, tooltip);
            fgToolTip.SetToolTip(lblFGSummary2, tooltip);
            fgToolTip.SetToolTip(lblFGSummary3, tooltip);
            fgToolTip.SetToolTip(lblFGSummary4, tooltip);

            // Setting the selection in code does not raise SelectionChangeCommitted, so syncing
            // the combo here does not call DoSetRequestedState.
            if (curInfo != null)
                cmbFGRequestedState.SelectValue(curInfo.RequestedState, -1);
            else
                cmbFGRequestedState.SelectedIndex = -1;
            cmbFGRequestedState.Enabled = curInfo != null;

            btnFGEditProperties.Enabled = curInfo != null;
            btnFGMaintenance.Enabled = curInfo != null;

            lblFGErrorTitle.Visible = curInfo != null && curInfo.Error != null;
            lblFGError.Visible = curInfo != null && curInfo.Error != null;
            if (curInfo != null)
            {
                // Locked groups show a generic locked message instead of the raw error text;
                // lblFGError_Click applies the same rule.
                lblFGError.Text = curInfo.ErrorKind == FileGroupErrorKind.NoEncryptionKey || curInfo.ErrorKind == FileGroupErrorKind.Foreign ? StringResources.StoreLockedErrorMessage : curInfo.Error;
            }
            else
            {
                lblFGError.Text = "";
            }
        }

        /// <summary>
        /// Asks the server to synchronize file groups before reloading. A failed synchronize is
        /// reported, but the reload still runs so the grid shows whatever state resulted.
        /// </summary>
        private void RefreshFileGroupList()
        {
            try
            {
                ProgressDialog.Show(this, ProgressFlags.Threadsafe, delegate (ProgressContext dialog)
                {
                    ClientContext.Current.Intf.FileGroupSynchronize();
                });
            }
            catch (Exception ex)
            {
                MessageReporter.Exception(this, ex);
            }

            DoRefresh();
        }

        private void GetDashboardMessages()
        {
            DashboardInfo dashboardInfo = null;

            try
            {
                // The cutoff is local midnight seven days back, converted to UTC; for example, a
                // Thursday afternoon gives midnight at the start of the previous Thursday.
                DateTime cutoff = DateTime.Now;
                cutoff = cutoff.AddDays(-7);
                cutoff = cutoff.Date;
                dashboardInfo = ClientContext.Current.Intf.DashboardGetInfo(cutoff.ToUniversalTime());
                this.ProcessStoreDashboardMessages(dashboardInfo.Messages);
            }
            catch (Exception ex)
            {
                // Failures are only logged so the page still loads; the message boxes from the
                // previous run stay in place because the rebuild below was not reached.
                Logger.Exception("RefreshStoreDashboardMessages", ex);
            }
        }

        private MessageBoxControl CreateMessageBoxControl()
        {
            // Docked to the top, so the width set here is overridden by the panel; the scaled
            // 29-pixel height matches the designer's upgrade banner.
            MessageBoxControl newMsgBox = new MessageBoxControl()
            {
                Dock = DockStyle.Top,
                Location = new Point(0, 0),
                Size = new Size(1230, DpiScaler.Apply(29)),
                Visible = true,
            };
            return newMsgBox;
        }

        private Panel CreateSeparatorControl()
        {
            // A 4-pixel gap placed under each dashboard message box, like the designer's banner
            // spacer.
            Panel panel = new Panel()
            {
                Dock = DockStyle.Top,
                Location = new Point(0, 0),
                Size = new Size(566, DpiScaler.Apply(4)),
                Visible = true
            };
            return panel;
        }

        private void ResetMessageBoxControlList()
        {
            // Each control is removed from workingArea before it is disposed, then the list is
            // emptied so the next rebuild starts clean.
            if (this.messageBoxControlList.Count != 0)
            {
                foreach (var item in this.messageBoxControlList)
                {
                    workingArea.Controls.Remove(item);
                    item.Dispose();
                }
                this.messageBoxControlList.Clear();
            }
        }

        private void ResetSeparatorControlList()
        {
            if (this.separatorControlList.Count != 0)
            {
                foreach (var item in this.separatorControlList)
                {
                    workingArea.Controls.Remove(item);
                    item.Dispose();
                }
                this.separatorControlList.Clear();
            }
        }

        /// <summary>
        /// Rebuilds the dashboard banners above the grid. Only the five file-group tags listed
        /// produce a box; other messages are ignored. Error, Warning and Information map to
        /// matching icons, and any other type falls back to Information.
        /// </summary>
        private void ProcessStoreDashboardMessages(IList<DashboardMessage2> messages)
        {
            this.ResetMessageBoxControlList();
            this.ResetSeparatorControlList();

            if (messages.Count > 0)
            {
                foreach (var msg in messages)
                {
                    if (msg.Tag == "DashboardFileGroupIssue" || msg.Tag == "DashboardMsgFileGroupOpenFailed" || msg.Tag == "DashboardMsgAutoCreateStoreSettingsInvalid" ||
                        msg.Tag == "DashboardMsgAutoCreateStoreDeprecatedSettings" ||                            msg.Tag == "DashboardMsgFileGroupExternalDeprecation")
                    {
                        MessageBoxControl msgCtrl = CreateMessageBoxControl();
                        switch (msg.Type)
                        {
                            case UserMessageType.Error:
                                msgCtrl.Icon = MessageBoxIcon.Error;
                                break;
                            case UserMessageType.Warning:
                                msgCtrl.Icon = MessageBoxIcon.Warning;
                                break;
                            case UserMessageType.Information:
                                msgCtrl.Icon = MessageBoxIcon.Information;
                                break;
                            default:
                                msgCtrl.Icon = MessageBoxIcon.Information;
                                break;
                        }
                        // Two tags get local text instead of the server's text; the
                        // external-deprecation box also opens the "tech_extstoremigration" help
                        // topic when clicked.
                        switch (msg.Tag)
                        {
                            case "DashboardMsgAutoCreateStoreDeprecatedSettings":
                                msgCtrl.Text = StringResources.AutoCreateStoreWarningDeprecatedSettingsFound;
                                break;
                            case "DashboardMsgFileGroupExternalDeprecation":
                                msgCtrl.Text = StringResources.DashboardMsgFileGroupExternalDeprecated;
                                msgCtrl.Click += (sender, args) => { HelpRequester.ProcessHelpRequest("tech_extstoremigration"); };
                                msgCtrl.Cursor = Cursors.Hand;
                                break;
                            default:
                                msgCtrl.Text = msg.Text;
                                break;
                        }
                        this.messageBoxControlList.Add(msgCtrl);
                    }
                }

                // Top-docked controls added later dock nearer the top, above those added earlier.
                // For messages A and B, the reversed list adds spacer B, B, spacer A, A, which
                // displays as A, spacer A, B, spacer B, above the designer's upgrade banner. The
                // list stays reversed afterwards, which the reset code does not depend on.
                if (this.messageBoxControlList.Count != 0)
                {
                    // First, let's place each message box(es) after one another.
                    // In order to correctly place them on the page, they need to
                    // be added to the working area bottom-up.
                    this.messageBoxControlList.Reverse();

                    foreach (var messageBoxControl in this.messageBoxControlList)
                    {
                        // Add separator panel first
                        Panel separatorControl = this.CreateSeparatorControl();
                        this.workingArea.Controls.Add(separatorControl);
                        // Store added separator panel for future cleanup use
                        this.separatorControlList.Add(separatorControl);

                        this.workingArea.Controls.Add(messageBoxControl);
                    }
                }
            }
        }

        // refresh list
        private void btnRefresh_Click(object sender, EventArgs e)
        {
            // Runs a server synchronize and then a reload, not just a reload.
            RefreshFileGroupList();
        }

        // create file group
        private void btnFGCreate_Click(object sender, EventArgs e)
        {
            // Create flow: the dialog fills name, properties and setCurrent by ref; null
            // properties means the user cancelled. Creating the group makes it Current unless the
            // user unticks that.
            FileGroupProperties properties = null;
            string name = String.Empty;
            bool setCurrent = true;

            CreateAttachFileGroupDialogShowKind dialogKind = CreateAttachFileGroupDialogShowKind.Create;
            while (true)
            {
                CreateAttachFileGroupDialog.ShowDialog(this, dialogKind, ref name, ref properties, ref setCurrent);
                if (properties == null)
                    return;

                try
                {
                    // Creation and attach run in one background step; the new group is attached as
                    // Current or Normal according to the dialog.
                    ProgressDialog.Show(this, ProgressFlags.Threadsafe, delegate (ProgressContext dialog)
                    {
                        ClientContext.Current.Intf.FileGroupCreate(properties);
                        ClientContext.Current.Intf.FileGroupAttach(name, properties, setCurrent ? FileGroupState.Current : FileGroupState.Normal);
                    });

                    DisableAutoCreateIfNeeded(properties, setCurrent);
                }
                catch (Exception ex)
                {
                    MessageReporter.Exception(this, ex);
                    // After a failure the dialog reopens in Edit mode with the values just
                    // entered, so the user can correct them instead of starting over.
                    dialogKind = CreateAttachFileGroupDialogShowKind.Edit;
                    continue;
                }

                break;
            }

            // Reached only after success; cancelling returns earlier without a reload.
            DoRefresh();
        }

        private void btnFGAutoCreate_Click(object sender, EventArgs e)
        {
            // A confirmed auto-create dialog only reloads the dashboard banners, not the grid.
            if (FileGroupAutoCreateDialog.ShowDialog_(this))
                this.GetDashboardMessages();
        }

        // attach filegroup
        private void btnFGAttach_Click(object sender, EventArgs e)
        {
            // Attach flow: like create, but defaults to not Current and reopens the Attach dialog
            // after a failure.
            FileGroupProperties properties = null;
            int fileGroupID = -1;
            string name = String.Empty;
            bool setCurrent = false;

            while (true)
            {
                CreateAttachFileGroupDialog.ShowDialog(this, CreateAttachFileGroupDialogShowKind.Attach, ref name, ref properties, ref setCurrent);
                if (properties == null)
                    return;

                // Reset on each attempt so a failed try cannot leave an ID that the error check at
                // the end would use.
                fileGroupID = -1;
                try
                {
                    ProgressDialog.Show(this, ProgressFlags.Threadsafe, delegate (ProgressContext dialog)
                    {
                        // For internal groups without separate paths the server may return
                        // adjusted properties; they replace the local ones, so the auto-create
                        // check and any retried dialog see the adjusted values.
                        if (properties.IsInternalFileGroup && !properties.UseSeparatePaths)
                            properties = ClientContext.Current.Intf.FileGroupMaybeFixStandardStore(properties);
                        fileGroupID = ClientContext.Current.Intf.FileGroupAttach(name, properties, setCurrent ? FileGroupState.Current : FileGroupState.Normal);
                    });

                    DisableAutoCreateIfNeeded(properties, setCurrent);
                }
                catch (Exception ex)
                {
                    MessageReporter.Exception(this, ex);
                    continue;
                }

                break;
            }

            DoRefresh();

            // The host's folder view is refreshed as well, since attaching adds a new group.
            Host.RefreshFolders();

            // Checks the freshly loaded snapshot so that a group that attached but failed to open
            // reports its error, or offers recovery, at once.
            if (fileGroupID != -1)
                this.MaybeShowFileGroupError(fileGroupID);
        }

        private void miFGDetach_Click(object sender, EventArgs e)
        {
            FileGroup fileGroup = GetSelectedFileGroup();
            if (fileGroup == null)
            {
                return;
            }
            string notesAboutCancelJobs = "";
            MessageBoxIcon icon = MessageBoxIcon.Question;
            // Detaching the Current group adds a warning about running jobs and switches the
            // prompt icon to Warning.
            if (fileGroup.RequestedState == FileGroupState.Current)
            {
                notesAboutCancelJobs = StringResources.SLocConfirmDetachCurrentFileGroup + " " + StringResources.SLocFGMsgCancelRunningJobs + Environment.NewLine + Environment.NewLine;
                icon = MessageBoxIcon.Warning;
            }
            if (MessageReporter.Show(this, notesAboutCancelJobs + StringResources.SLocConfirmDetachFileGroup, MessageBoxButtons.YesNo, icon) == DialogResult.No)
            {
                return;
            }
            try
            {
                ProgressDialog.Show(this, ProgressFlags.Threadsafe, delegate (ProgressContext dialog)
                {
                    ClientContext.Current.Intf.FileGroupDetach(fileGroup.FileGroupID);
                });
            }
            catch (Exception ex)
            {
                MessageReporter.Exception(this, ex);
            }

            // The grid and folders reload even after a failed detach, so the page matches the
            // server's state.
            DoRefresh();

            Host.RefreshFolders();
        }

        private void miFGVerify_Click(object sender, EventArgs e)
        {
            DoFGVerify();
        }

        /// <summary>
        /// Verify and compact are shared by the grid menu and the maintenance drop-down. Each works
        /// on the selected ID only, runs in a terminal progress dialog, reports any error and then
        /// reloads.
        /// </summary>
        private void DoFGVerify()
        {
            int gid = GetSelectedFileGroupID();
            if (gid == -1)
                return;

            try
            {
                TerminalProgressDialog.Run(this, delegate (Guid terminalID)
                {
                    ClientContext.Current.Intf.FileGroupVerify(terminalID, gid, true);
                    return null;
                }, "StorageLocations_FGVerify", true);
            }
            catch (Exception ex)
            {
                MessageReporter.Exception(this, ex);
            }
            DoRefresh();
        }

        private void miFGUpgrade_Click(object sender, EventArgs e)
        {
            int gid = GetSelectedFileGroupID();
            if (gid == -1)
                return;

            DoUpgrade(gid);
        }

        /// <summary>
        /// The banner passes null, which is sent to the server as -1; the menu passes the selected
        /// ID. Nothing runs unless the user confirms first.
        /// </summary>
        private void DoUpgrade(int? gid)
        {
            if (!MessageReporter.Confirm(this, StringResources.SLocFileGroupUpgradeConfirmation))
                return;
            try
            {
                TerminalProgressDialog.Run(this, delegate (Guid terminalID)
                {
                    ClientContext.Current.Intf.FileGroupUpgrade(terminalID, gid ?? -1);
                    return null;
                }, "StorageLocations_Upgrade", true);
            }
            catch (Exception ex)
            {
                MessageReporter.Exception(this, ex);
            }
            DoRefresh();
        }

        private void miFGCompact_Click(object sender, EventArgs e)
        {
            DoFGCompact();
        }

        private void DoFGCompact()
        {
            int gid = GetSelectedFileGroupID();
            if (gid == -1)
                return;

            try
            {
                TerminalProgressDialog.Run(this, delegate(Guid terminalID)
                {
                    ClientContext.Current.Intf.FileGroupCompact(terminalID, gid);
                    return null;
                }, "StorageLocations_FGCompact", true);
            }
            catch (Exception ex)
            {
                MessageReporter.Exception(this, ex);
            }
            DoRefresh();
        }

        private void miFGAllRecalculateStatistics_Click(object sender, EventArgs e)
        {
            DoFGAllRecalculateStatistics();
        }

        /// <summary>
        /// Store-wide statistics refresh, so no selection is needed; the reload afterwards picks up
        /// the new counts and sizes.
        /// </summary>
        private void DoFGAllRecalculateStatistics()
        {
            try
            {
                ProgressDialog.Show(this, ProgressFlags.Threadsafe, delegate (ProgressContext dialog)
                {
                    ClientContext.Current.Intf.StoreRefreshStatistics();
                });
            }
            catch (Exception ex)
            {
                MessageReporter.Exception(this, ex);
            }

            DoRefresh();
        }

        #endregion

        #region events
        /// <summary>
        /// Clicking the current sort column flips its direction, and any other column starts
        /// ascending; for example, clicking Name twice sorts names descending. DoRefresh fetches
        /// from the server again rather than only re-sorting.
        /// </summary>
        private void grid_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            if (currentSortColumn == e.Column)
            {
                currentSortDesc = !currentSortDesc;
            }
            else
            {
                currentSortColumn = e.Column;
                currentSortDesc = false;
            }

            DoRefresh();
        }

        private void btnCopyToClipboard_Click(object sender, EventArgs e)
        {
            grid.InteractiveCopyToClipboard(this);
        }

        private void msgMultiUpgrade_Click(object sender, EventArgs e)
        {
            DoUpgrade(null);
        }

        // set status
        private void miFGSetDisabled_Click(object sender, EventArgs e)
        {
            DoSetRequestedState(FileGroupState.Disabled);
        }

        private void miFGSetWriteProtected_Click(object sender, EventArgs e)
        {
            DoSetRequestedState(FileGroupState.WriteProtected);
        }

        private void miFGSetNormal_Click(object sender, EventArgs e)
        {
            DoSetRequestedState(FileGroupState.Normal);
        }

        private void miFGSetCurrent_Click(object sender, EventArgs e)
        {
            DoSetRequestedState(FileGroupState.Current);
        }

        /// <summary>
        /// Shared by the status submenu and the state combo. An unchanged state returns at once.
        /// </summary>
        private void DoSetRequestedState(FileGroupState newState)
        {
            FileGroup fileGroup = GetSelectedFileGroup();
            if (fileGroup == null)
                return;

            // check if status didn't change
            FileGroupState oldState = fileGroup.RequestedState;
            if (oldState == newState)
                return;

            // if we are leaving the current state or disabling, warn about cancelling jobs
            StringBuilder sbWarnMessage = new StringBuilder();
            // Leaving Current, or disabling, warns about jobs only when the store can run archive
            // profiles; both lines are added together.
            if ((oldState == FileGroupState.Current || newState == FileGroupState.Disabled) && ClientContext.Current.Intf.StoreCanRunArchiveProfiles())
            {
                sbWarnMessage.AppendLine("• " + StringResources.SLocFGWarningCancelRunningJobs);
                sbWarnMessage.AppendLine("• " + StringResources.SLocFGWarningDisableArchiving);
            }

            // if we are disabling filegroup let's see if we have retention policies enabled
            if (FlagsHelper.In(newState, new[] { FileGroupState.Disabled, FileGroupState.WriteProtected }))
            {
                RetentionPolicyCollection rps = ClientContext.Current.Intf.RetentionPoliciesGet();
                if (rps != null && rps.Any(p => p.Enabled) && ClientContext.Current.Intf.RetentionPoliciesGetErrors() == RetentionPolicyErrors.None)
                {
                    sbWarnMessage.AppendLine("• " + StringResources.SLocFGWarningRetentionPolicies);
                }
            }

            // if we have warning messages and user decides to go back, reset state and return
            if (sbWarnMessage.Length > 0 && MessageBox.Show(this, StringResources.SLocFGWarning(sbWarnMessage.ToString(), StringResources.Proceed), ProductInfo.GetFullAppName(false), MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.No)
            {
                // The combo already shows the user's pick, so declining puts it back to the
                // group's cached state.
                cmbFGRequestedState.SelectValue(fileGroup.RequestedState, -1);
                return;
            }

            // all good, proceed with update
            try
            {
                ProgressDialog.Show(this, ProgressFlags.Threadsafe, delegate (ProgressContext dialog)
                {
                    ClientContext.Current.Intf.FileGroupSetRequestedState(fileGroup.FileGroupID, newState);
                });

                // Only a move to Current can turn auto-create off.
                DisableAutoCreateIfNeeded(fileGroup.Properties, newState == FileGroupState.Current);
            }
            catch (Exception ex)
            {
                MessageReporter.Exception(this, ex);
            }

            DoRefresh();

            Host.RefreshFolders();

            // Runs on the refreshed snapshot, so a group that fails to open after the change shows
            // its error or the recovery dialog.
            MaybeShowFileGroupError(fileGroup.FileGroupID);
        }

        // edit file group
        private void btnFGEditProperties_Click(object sender, EventArgs e)
        {
            DoEditProperties();
        }

        private void DoEditProperties()
        {
            FileGroup fg = GetSelectedFileGroup();
            if (fg == null)
                return;

            // Properties can only be edited while the group is not open; the user is asked to
            // disable it first.
            if (fg.IsOpen)
            {
                MessageReporter.Warning(this, StringResources.SLocFGEditPropertiesPleaseDisable);
                return;
            }

            bool setCurrent = fg.RequestedState == FileGroupState.Current;
            // A clone is edited so the cached group stays as loaded and can be compared below to
            // find what changed.
            FileGroupProperties properties = fg.Properties.Clone();
            string name = fg.Name;
            while (true)
            {
                CreateAttachFileGroupDialog.ShowDialog(this, CreateAttachFileGroupDialogShowKind.Edit, ref name, ref properties, ref setCurrent);
                if (properties == null)
                    return;

                try
                {
                    ProgressDialog.Show(this, ProgressFlags.Threadsafe, delegate (ProgressContext dialog)
                    {
                        // Only the parts that changed are sent: a rename, a properties update,
                        // both or neither. A failure reopens the dialog with the values the user
                        // entered.
                        if (name != fg.Name)
                            ClientContext.Current.Intf.FileGroupRename(fg.FileGroupID, name);
                        if (!properties.Equals(fg.Properties))
                            ClientContext.Current.Intf.FileGroupSetProperties(fg.FileGroupID, properties);
                    });
                }
                catch (Exception ex)
                {
                    MessageReporter.Exception(this, ex);
                    continue;
                }

                break;
            }

            DoRefresh();

            Host.RefreshFolders();

            MaybeShowFileGroupError(fg.FileGroupID);
        }

        private void miFGRename_Click(object sender, EventArgs e)
        {
            DoRename();
        }

        private void DoRename()
        {
            FileGroup fileGroup = GetSelectedFileGroup();
            if (fileGroup == null)
                return;

            string oldName = fileGroup.Name;

            // A null result is a cancel; an unchanged name skips the server call.
            string newName = InputBox.Show(this, StringResources.SLocFGRenameTo, oldName, null, null, false);
            if (newName == null || newName == oldName)
                return;

            try
            {
                ProgressDialog.Show(this, ProgressFlags.Threadsafe, delegate (ProgressContext dialog)
                {
                    ClientContext.Current.Intf.FileGroupRename(fileGroup.FileGroupID, newName);
                });
            }
            catch (Exception ex)
            {
                MessageReporter.Exception(this, ex);
            }

            // Reloads even after a failed rename so the grid shows the server's name.
            DoRefresh();
        }

        private void grid_KeyDown(object sender, KeyEventArgs e)
        {
            // F2 on the grid renames the selected group; Handled stops the grid from processing
            // the key further.
            if (e.KeyCode == Keys.F2)
            {
                DoRename();
                e.Handled = true;
            }
        }

        private void miFGProperties_Click(object sender, EventArgs e)
        {
            DoEditProperties();
        }

        private void lblFGName_Click(object sender, EventArgs e)
        {
            DoRename();
        }

        private void lblFGName_MouseEnter(object sender, EventArgs e)
        {
            // The hover highlight only appears when a group is selected, hinting that clicking the
            // name renames it; without a selection the default cursor is shown.
            FileGroup info = GetSelectedFileGroup();
            if (info != null)
            {
                lblFGName.BackColor = Color.Gainsboro;
                lblFGName.Cursor = Cursors.IBeam;
            }
            else
            {
                lblFGName.BackColor = Color.White;
                lblFGName.Cursor = Cursors.Default;
            }
        }

        private void lblFGName_MouseLeave(object sender, EventArgs e)
        {
            lblFGName.BackColor = Color.White;
        }

        private void cmbFGRequestedState_SelectionChangeCommitted(object sender, EventArgs e)
        {
            // Only real state items are acted on; an empty selection falls through.
            if (cmbFGRequestedState.SelectedItem is ComboItem<FileGroupState> state)
            {
                this.DoSetRequestedState(state.Value);
            }
        }

        private void miFGMCompact_Click(object sender, EventArgs e)
        {
            DoFGCompact();
        }

        private void miFGMVerify_Click(object sender, EventArgs e)
        {
            DoFGVerify();
        }

        private void miFGUnlock_Click(object sender, EventArgs e)
        {
            int fileGroupID = GetSelectedFileGroupID();
            if (fileGroupID == -1)
                return;

            // Unlock reuses the error path, which opens passphrase recovery for locked groups.
            MaybeShowFileGroupError(fileGroupID);
        }

        private void miFGMAllRecalculateStatistics_Click(object sender, EventArgs e)
        {
            DoFGAllRecalculateStatistics();
        }

        #endregion
        private void chkGridIncludeSize_CheckedChanged(object sender, EventArgs e)
        {
            // Ignored before Initialize; afterwards, column visibility changes and the list is
            // refetched, because sizes are requested from the server only while this box is
            // checked.
            if (this._initialized)
            {
                this.UpdateGridAllColumns();
                this.DoRefresh();
            }
        }

        private void chkGridAllColumns_CheckedChanged(object sender, EventArgs e)
        {
            this.UpdateGridAllColumns();
        }

        /// <summary>
        /// -1 shows all ten columns; otherwise 5 keeps the size column (ColumnStatSize) visible and
        /// 4 stops after the count column.
        /// </summary>
        private void UpdateGridAllColumns()
        {
            if (this.chkGridAllColumns.Checked)
            {
                this.grid.ColumnMaxVisible = -1;
            }
            else if (this.chkGridIncludeSize.Checked)
            {
                this.grid.ColumnMaxVisible = 5;
            }
            else
            {
                this.grid.ColumnMaxVisible = 4;
            }
        }

        private void DisableAutoCreateIfNeeded(FileGroupProperties properties, bool current)
        {
            // Applies only when an external group becomes Current and the normalized auto-create
            // mode is "legacy"; auto-create is then switched off by writing "0" to its enabled
            // property, and the user is told.
            if (properties.IsExternalFileGroup && current && TextNormalizer.Normalize(ClientContext.Current.StoreGetGlobalProperty("system.storeAutoCreate.mode")) == "legacy")
            {
                ClientContext.Current.StoreSetGlobalProperty("system.storeAutoCreate.enabled", "0", null);
                MessageReporter.Warning(this, StringResources.SLocAutoCreateHasBeenDisabled);
            }
        }

        private void btnMasterChange_Click(object sender, EventArgs e)
        {
            // Throws instead of returning when the client is not local or no server configuration
            // executable is known.
            if (!ClientContext.Current.IsLocal || ProductInfo.ServerConfigExecutablePath == null)
                throw new UserErrorException(StringResources.SLocChangeMasterLocalReqd);

            if (MessageReporter.Confirm(this, StringResources.SLocChangeMasterDirectory))
            {
                // After confirmation the host restarts into the server configuration executable.
                Host.Restart(ProductInfo.ServerConfigExecutablePath, null);
            }
        }

        private void lblFGError_Click(object sender, EventArgs e)
        {
            FileGroup curInfo = GetSelectedFileGroup();
            if (curInfo == null)
                return;
            // Shows the full message, which the label may cut off with an ellipsis at its fixed
            // width.
            MessageReporter.Error(this, curInfo.ErrorKind == FileGroupErrorKind.NoEncryptionKey || curInfo.ErrorKind == FileGroupErrorKind.Foreign ?
                StringResources.StoreLockedErrorMessage : curInfo.Error);
        }

        private void ShowFileGroupPassphraseRecovery(FileGroup fileGroup)
        {
            // A successful recovery synchronizes and reloads, since the group may now open.
            if (FileGroupRecoveryDialog.ShowAndDoRecovery(this, fileGroup))
                RefreshFileGroupList();
        }

        /// <summary>
        /// Reads the cached snapshot, so callers reload first; it does nothing when the list is
        /// null, the ID is absent or the group has no error. Locked groups go to passphrase
        /// recovery, and any other error is shown as is.
        /// </summary>
        private void MaybeShowFileGroupError(int gid)
        {
            if (fileGroupList != null)
            {
                FileGroup curInfo = fileGroupList.Find(m => m.FileGroupID == gid);
                if (curInfo != null)
                {
                    if (curInfo.Error != null)
                    {
                        if (curInfo.ErrorKind == FileGroupErrorKind.NoEncryptionKey || curInfo.ErrorKind == FileGroupErrorKind.Foreign)
                        {
                            ShowFileGroupPassphraseRecovery(curInfo);
                        }
                        else
                        {
                            MessageReporter.Error(this, curInfo.Error);
                        }
                    }
                }
            }
        }

        private void miFGAllMaintainFSDatabases_Click(object sender, EventArgs e)
        {
            this.DoAllMaintainFSDatabases();
        }
        
        private void miFGMAllMaintainFSDatabases_Click(object sender, EventArgs e)
        {
            this.DoAllMaintainFSDatabases();
        }

        /// <summary>
        /// Store-wide maintenance for file-system databases, shared by both menus; it needs no
        /// selection and reloads afterwards.
        /// </summary>
        private void DoAllMaintainFSDatabases()
        {
            try
            {
                TerminalProgressDialog.Run(this, delegate (Guid terminalID)
                {
                    ClientContext.Current.Intf.StoreMaintainFileSystemDatabases(terminalID);
                    return null;
                }, "StorageLocations_AllMaintainFSDatabases", true);
            }
            catch (Exception ex)
            {
                MessageReporter.Exception(this, ex);
            }
            DoRefresh();
        }
    }
}
