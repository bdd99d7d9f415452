/*
 * Lets an administrator query the audit log through ClientContext.Current.Intf, filtered by date
 * range, user name, event type and a maximum result count, and shows the results in a sortable
 * grid with a details box for the selected row. DoRefresh fetches into _auditEvents.
 * SortAndPopulate then sorts that array in place and rebuilds the grid, using each row's array
 * index as its key. Selection, sorting and clipboard copy all read _auditEvents through those
 * indices, so the grid must be repopulated whenever the array order changes. Moving the splitter
 * stops the details box from growing automatically.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using RalviRio.Common;
using RalviRio.Common.Progress;
using RalviRio.Common.Types;
using RalviRio.Controls;
using RalviRio.Resources;

namespace RalviRio.Client.AdminTools
{
	[HelpTopic("comp_auditlog")]
	public class PageAuditLog
		: MSUserControl, IPage2, IPage, IPageNotify
	{
		/// <summary>
		/// Grid column that sorting uses. It starts at 0 (timestamp), which the comparer treats
		/// like any column without its own rule: it falls through to the timestamp tiebreak, so the
		/// default order is newest first.
		/// </summary>
		int _sortColumn;
		bool _sortDescending;
		/// <summary>
		/// Set once the user drags the splitter and never reset. After that, selecting a row no
		/// longer resizes edtProperties.
		/// </summary>
		bool propertiesHeightChangedManually;

		// keep these consistent with the 'grid.Text' and 'grid.ColumnWidths' properties design-time settings, and with the 'StringResources.AuditLogGridColumns'

		const int IndexAuditLogTimestamp = 0;
		const int IndexAuditLogUserActivityType = 1;
		const int IndexAuditLogUserName = 2;
		/// <summary>
		/// Not a grid column: it is the fourth clipboard column, which btnCopyToClipboard_Click
		/// appends after the grid titles.
		/// </summary>
		const int IndexAuditLogDescription = 3;

		public IPageHost Host
		{
			get { return host; }
			set { host = value; }
		}

		IPageHost host;

		public PageAuditLog()
			: base()
		{
			InitializeComponent();
			this.localizer.Execute(this.GetType().Assembly);

			// Under the UI self-test the constructor stops after localization, so no grid, combo
			// or ClientContext setup runs.
			if (UiSelfTest.__UISelfTestContext)
				return;

			grid.Text = StringResources.AuditLogGridColumns;
			grid.SmallImageList = ImageListFactory.CreateSmallImageList(new Bitmap[] { IconHelper.GetSmallBitmap(MessageBoxIcon.Error), Icons.Tick16 });

			dateRangeControl.SetDateRange(new DateRangeSpec(DateRangeType.Today));

			cmbFilterEventType.Items.Clear();
			// The "all event types" entry carries a null value, which DoRefresh passes on as the
			// event-type filter.
			cmbFilterEventType.Items.Add(new ComboItem<string>(SRCompliance.AuditLogAllEventTypes, null));
			var list = new List<AuditEventType>();
			foreach (AuditEventType item in Enum.GetValues(typeof(AuditEventType)))
				list.Add(item);
			list.Sort((AuditEventType a, AuditEventType b) =>
			{
				return string.Compare(a.ToString(), b.ToString(), StringComparison.CurrentCultureIgnoreCase);
			});
			foreach (AuditEventType item in list)
			{
				// Only event types whose catalog usage flags match the running edition are
				// offered: RalviRioCloudEdition for the service provider edition, ZaldeLio
				// otherwise.
				if (ClientContext.Current.ProductType == ProductType.ServiceProviderEdition)
				{
					if ((FlagsHelper.IsSet<AuditUsage>(AuditEventCatalog.Get(item).Usage, AuditUsage.RalviRioCloudEdition) == false))
						continue;
				}
				else if ((FlagsHelper.IsSet<AuditUsage>(AuditEventCatalog.Get(item).Usage, AuditUsage.ZaldeLio) == false))
					continue;

				cmbFilterEventType.Items.Add(new ComboItem<string>(item.ToString(), item.ToString()));
			}
			cmbFilterEventType.SelectedIndex = 0;
		}

		public void Initialize()
		{
			throw new InvalidOperationException();
		}

		public void Initialize(object[] args)
		{
		}

		public void InitializedAndShown()
		{
		}

		public bool CloseQuery()
		{
			return true;
		}

		public PageOptions Options
		{
			get { return PageOptions.None; }
		}

		/// <summary>
		/// Reads the filters, fetches inside a progress dialog, repopulates the grid, and warns if
		/// the server reports a truncated result. The date range is half-open (FromIncluding,
		/// ToExcluding).
		/// </summary>
		void DoRefresh()
		{
			var dateRange = dateRangeControl.GetDateRange().Eval(true);
			string filterUserName = edtFilterUserName.TextNormalized;
			string filterEventType = cmbFilterEventType.GetSelectedListItemValue<string>();
			int? maxResults = TextNormalizer.ToInt32(edtMaxResults.TextNormalized);

			// Text that does not parse, or a negative number, shows an error and returns before
			// fetching, so the previous results stay on screen; 0 is accepted.
			if (!maxResults.HasValue || maxResults.Value < 0)
			{
				MessageReporter.Error(this, SRCompliance.AuditLogInvalidMaxResults);
				return;
			}

			bool resultContainsAllResults = false;
			_auditEvents = null;

			// The lambda receives the terminal ID from the dialog and fills the captured
			// _auditEvents and resultContainsAllResults, which are read once Run returns.
			TerminalSimpleProgressDialog.Run(this, SRCompliance.AuditLogRetrieving, false, terminalID =>
			{
				_auditEvents = ClientContext.Current.Intf.AuditLogReadEvents(
						terminalID, dateRange.FromIncluding, dateRange.ToExcluding,
						filterEventType, filterUserName,
						null, maxResults.Value, out resultContainsAllResults);

				return null;
			});

			SortAndPopulate();

			if (!resultContainsAllResults)
				MessageReporter.Warning(this, SRCompliance.AuditLogResultIncomplete);
		}

		private void SortAndPopulate()
		{
			// Event type and user name compare case-insensitively; ties, and every other column,
			// fall back to newest timestamp first. The descending flag negates the whole result,
			// tiebreak included. For example, two "anna" rows at 10:00 and 09:00 list 10:00 first
			// in ascending order and 09:00 first in descending order.
			Array.Sort(_auditEvents, (a, b) =>
			{
				int result = 0;
				if (_sortColumn == IndexAuditLogUserActivityType)
					result = string.Compare(a.EventType, b.EventType, StringComparison.CurrentCultureIgnoreCase);
				else if (_sortColumn == IndexAuditLogUserName)
					result = string.Compare(a.UserName, b.UserName, StringComparison.CurrentCultureIgnoreCase);
				if (result == 0)
					result = b.Timestamp.CompareTo(a.Timestamp);
				if (_sortDescending)
					result *= -1;
				return result;
			});

			// The selection is cleared before rows are rebuilt, because row keys are array indices
			// that the sort has just remapped.
			grid.SelectedKey = null;
			grid.Rows.Clear();
			for (int i = 0; i < _auditEvents.Length; i++)
			{
				AuditEvent ev = _auditEvents[i];
				DateTime ts = ev.Timestamp.ToLocalTime();
				// Row key i is the position in the sorted array; the image index is 1 (tick) for
				// success and 0 (error icon) for failure. The timestamp shows in local time in the
				// current culture's "G" format.
				grid.Rows.Add(i, ev.Success ? 1 : 0, -1, ts.ToString("G"), ev.EventType, ev.UserName);
			}
			grid.Populate();
		}

		AuditEvent[] _auditEvents;

		private void btnCopyToClipboard_Click(object sender, EventArgs e)
		{
			// Builds tab-separated text. The header holds the grid titles, then the description,
			// then every distinct property key across all events in first-seen order. Each row
			// fills the first four columns from fixed fields and the rest from its own property
			// bag.
			StringWriter writer = new StringWriter();

			var columns = new List<string>();
			using (LocaleScope.UseLocale("en-us"))   // Use en-us as the culture for consistent results independent of the locale of the client.
			{
				foreach (string column in StringResources.AuditLogGridColumns.Split('|'))
					columns.Add(TextNormalizer.FormatForClipboard(column));
				columns.Add(TextNormalizer.FormatForClipboard(StringResources.AuditLogDescription));
			}

			// Property keys are merged across all events so every row shares the same column
			// layout.
			if (_auditEvents != null)
				foreach (AuditEvent ev in _auditEvents)
					foreach (string column in PropertyBag.Deserialize(ev.Properties).Keys)
						if (!columns.Contains(column)) columns.Add(column);

			writer.WriteLine(string.Join("\t", columns));

			if (_auditEvents != null)
			{
				foreach (AuditEvent ev in _auditEvents)
				{
					var line = new List<string>();
					var eventProps = PropertyBag.Deserialize(ev.Properties);
					for (int i = 0; i < columns.Count; i++)
					{
						// Column positions 0 to 3 rely on the header order built above: three grid
						// titles followed by the description.
						if (i == IndexAuditLogTimestamp)
							line.Add(TextNormalizer.FormatForClipboard(ev.Timestamp.ToLocalTime().ToString("G")));
						else if (i == IndexAuditLogUserActivityType)
							line.Add(TextNormalizer.FormatForClipboard(ev.EventType + " " + (ev.Success ? "(Success)" : "(Failure)")));
						else if (i == IndexAuditLogUserName)
							line.Add(TextNormalizer.FormatForClipboard(ev.UserName));
						else if (i == IndexAuditLogDescription)
						{
							try
							{
								// Enum.Parse throws for names not in AuditEventType; the catch
								// writes a fallback line instead of failing the copy.
								AuditEventInfo info = AuditEventCatalog.Get((AuditEventType)Enum.Parse(typeof(AuditEventType), ev.EventType));
								line.Add(TextNormalizer.FormatForClipboard(info.DescriptionEN));
							}
							catch
							{
								line.Add(TextNormalizer.FormatForClipboard(string.Format("Unknown audit event {0}.", ev.EventType)));
							}
						}
						else
							line.Add(TextNormalizer.FormatForClipboard(eventProps[columns[i]]));
					}
					writer.WriteLine(string.Join("\t", line));
				}
			}

			// The header line is always written, so the text is never empty even when nothing has
			// been fetched.
			Clipboard.SetText(writer.ToString());

			MessageReporter.Information(this, StringResources.GridCopiedToClipboard);
		}

		private void btnRefresh_Click(object sender, EventArgs e)
		{
			DoRefresh();
		}

		private void btnRetrieve_Click(object sender, EventArgs e)
		{
			DoRefresh();
		}

		public void Notify(PageNotificationType notificationType, object argument)
		{
			// nop
		}

		/// <summary>
		/// Measures the text wrapped at the box's client width, then adds the non-client height and
		/// 3 px of padding, capped at 66% of the panel. Example: with the panel at 324, the cap is
		/// 213; text 120 px tall with a 4 px border needs 127.
		/// </summary>
		private int GetHeightForAuditText(string text)
		{
			const int NECESSARY_PADDING = 3;
			int maxHeight = (int)(this.panel.Height * 0.66);    // let's not take more than two-third of the panel height for the audit txt box
			Size upperBounds = new Size(edtProperties.ClientSize.Width, int.MaxValue);
			Size txtSize = TextRenderer.MeasureText(text, edtProperties.Font, upperBounds, TextFormatFlags.WordBreak);
			int borderWidth = (edtProperties.Height - edtProperties.ClientSize.Height); // the size (height) of the non text area of the text box (incl. borders)
			int spaceNeeded = txtSize.Height + borderWidth + NECESSARY_PADDING;
			if (spaceNeeded > maxHeight)
				spaceNeeded = maxHeight;
			return spaceNeeded;
		}

		private void grid_SelectedKeyChanged(object sender, EventArgs e)
		{
			// The key is a row index into _auditEvents. Any other key, or an index past the
			// array's end, clears the details.
			if (grid.SelectedKey is int)
			{
				int rowIndex = (int)grid.SelectedKey;
				if (_auditEvents != null && rowIndex < _auditEvents.Length)
				{
					AuditEvent ev = _auditEvents[rowIndex];
					StringBuilder eventCustomProperties = new StringBuilder();
					try
					{
						AuditEventInfo info = AuditEventCatalog.Get((AuditEventType)Enum.Parse(typeof(AuditEventType), ev.EventType));
						eventCustomProperties.AppendLine(info.DescriptionEN);
					}
					catch
					{
						eventCustomProperties.AppendLine(string.Format("Unknown audit event {0}.", ev.EventType));
					}
					eventCustomProperties.AppendLine();
					eventCustomProperties.AppendLine("OriginalTimestamp: " + ev.Timestamp.ToLocalTime().ToString("G"));
					eventCustomProperties.AppendLine("IdentityUserName: " + ev.UserName);
					eventCustomProperties.AppendLine("ActivityType: " + ev.EventType + " " + (ev.Success ? "(Success)" : "(Failure)"));
					// The raw serialized properties follow the fixed lines unchanged.
					eventCustomProperties.Append(ev.Properties);

					string text = eventCustomProperties.ToString();
					if (!propertiesHeightChangedManually)
					{
						int desiredHeight = GetHeightForAuditText(text);
						// The box only ever grows here, never shrinks, so a long event keeps the
						// larger height for later selections.
						if (desiredHeight > edtProperties.Height)
							edtProperties.Height = desiredHeight;
					}

					edtProperties.Text = text;
				}
				else
					edtProperties.Text = null;
			}
			else
				edtProperties.Text = null;
		}

		private void btnFilterUserNameBrowse_Click(object sender, EventArgs e)
		{
			UserInfo userInfo = UserBrowserDialog.ShowDialog(this, ClientContext.Current.Intf.UserList(false, false));
			// A cancelled browse (null) leaves the filter text unchanged.
			if (userInfo != null)
				edtFilterUserName.Text = userInfo.UserName;
		}

		private void grid_ColumnClick(object sender, ColumnClickEventArgs e)
		{
			// Clicking a new column sorts it ascending; clicking the same column again toggles
			// direction.
			if (_sortColumn != e.Column)
			{
				_sortColumn = e.Column;
				_sortDescending = false;
			}
			else
				_sortDescending = !_sortDescending;

			// Without loaded data the sort settings are only stored, and they apply at the next
			// fetch.
			if (_auditEvents != null)
				SortAndPopulate();
		}

		private void splitter_SplitterMoved(object sender, SplitterEventArgs e)
		{
			propertiesHeightChangedManually = true;
		}

		private void btnExport_Click(object sender, EventArgs e)
		{
			// The export dialog gets no arguments, so it does not use the current results or
			// filters.
			using (var dialog = new AuditLogExportDialog())
				dialog.ShowDialog(this);
		}

		private IContainer components;
		private SimpleDataGrid grid;
		private MSButton btnRefresh;
		private MSButton btnCopyToClipboard;
		private DateRangeControl dateRangeControl;
		private MSButton btnRetrieve;
		private MSLabel lblHelpText;
		private PictureBox pictureBox;
		private GroupLabel lblAuditLog;
		private Panel panel;
		private Splitter splitter;
		private MSTextBox edtProperties;
		private MSLabel msLabel1;
		private MSTextBox edtFilterUserName;
		private MSLabel msLabel2;
		private MSComboBox cmbFilterEventType;
		private MSLabel msLabel3;
		private MSButton btnFilterUserNameBrowse;
		private MSLabel msLabel4;
		private MSTextBox edtMaxResults;
		private FormLocalizer localizer;
		private MSButton btnExport;

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer layout. grid.Text is a placeholder that the constructor replaces, and
		/// edtMaxResults starts at 1000.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new Container();
			this.btnRetrieve = new MSButton();
			this.dateRangeControl = new DateRangeControl();
			this.grid = new SimpleDataGrid();
			this.lblHelpText = new MSLabel();
			this.lblAuditLog = new GroupLabel();
			this.panel = new Panel();
			this.splitter = new Splitter();
			this.edtProperties = new MSTextBox();
			this.msLabel1 = new MSLabel();
			this.edtFilterUserName = new MSTextBox();
			this.msLabel2 = new MSLabel();
			this.cmbFilterEventType = new MSComboBox();
			this.msLabel3 = new MSLabel();
			this.btnFilterUserNameBrowse = new MSButton();
			this.msLabel4 = new MSLabel();
			this.edtMaxResults = new MSTextBox();
			this.localizer = new FormLocalizer(this.components);
			this.pictureBox = new PictureBox();
			this.btnCopyToClipboard = new MSButton();
			this.btnRefresh = new MSButton();
			this.btnExport = new MSButton();
			LocalizedComponent localizedComponent = new LocalizedComponent(this.components);
			((ISupportInitialize)(this.grid)).BeginInit();
			this.panel.SuspendLayout();
			((ISupportInitialize)(this.localizer)).BeginInit();
			((ISupportInitialize)(this.pictureBox)).BeginInit();
			this.SuspendLayout();
			// 
			// localizedComponent
			// 
			this.localizer.SetPropertyName(localizedComponent, "");
			this.localizer.SetResourceName(localizedComponent, "");
			// 
			// btnRetrieve
			// 
			this.btnRetrieve.BackColor = SystemColors.Control;
			this.btnRetrieve.Location = new Point(265, 197);
			this.btnRetrieve.Name = "btnRetrieve";
			this.localizer.SetPropertyName(this.btnRetrieve, "");
			this.localizer.SetResourceName(this.btnRetrieve, "Retrieve");
			this.btnRetrieve.Size = new Size(75, 23);
			this.btnRetrieve.TabIndex = 5;
			this.btnRetrieve.UseVisualStyleBackColor = true;
			this.btnRetrieve.Click += new EventHandler(this.btnRetrieve_Click);
			// 
			// dateRangeControl
			// 
			this.dateRangeControl.Font = new Font("Tahoma", 8.25F);
			this.dateRangeControl.Location = new Point(209, 117);
			this.dateRangeControl.MustSpecify = true;
			this.dateRangeControl.Name = "dateRangeControl";
			this.localizer.SetPropertyName(this.dateRangeControl, "");
			this.localizer.SetResourceName(this.dateRangeControl, "");
			this.dateRangeControl.Size = new Size(350, 21);
			this.dateRangeControl.TabIndex = 0;
			// 
			// grid
			// 
			this.grid.ColumnsClickable = true;
			this.grid.ColumnTextAligns = "";
			this.grid.ColumnWidths = "150;200;200";
			this.grid.Dock = DockStyle.Fill;
			this.grid.Location = new Point(0, 0);
			this.grid.Name = "grid";
			this.localizer.SetPropertyName(this.grid, "");
			this.localizer.SetResourceName(this.grid, "");
			this.grid.Size = new Size(606, 177);
			this.grid.SmallImageList = null;
			this.grid.StateImageList = null;
			this.grid.TabIndex = 4;
			this.grid.Text = "[column titles set by code]";
			this.grid.ColumnClick += new ColumnClickEventHandler(this.grid_ColumnClick);
			this.grid.SelectedKeyChanged += new EventHandler(this.grid_SelectedKeyChanged);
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
			// lblAuditLog
			// 
			this.lblAuditLog.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.lblAuditLog.Font = new Font("Tahoma", 10F);
			this.lblAuditLog.ForeColor = Color.FromArgb(0, 51, 153);
			this.lblAuditLog.Location = new Point(77, 82);
			this.lblAuditLog.Name = "lblAuditLog";
			this.localizer.SetPropertyName(this.lblAuditLog, "");
			this.localizer.SetResourceName(this.lblAuditLog, "AuditLog");
			this.lblAuditLog.Size = new Size(610, 21);
			this.lblAuditLog.TabIndex = 105;
			// 
			// panel
			// 
			this.panel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.panel.Controls.Add(this.grid);
			this.panel.Controls.Add(this.splitter);
			this.panel.Controls.Add(this.edtProperties);
			this.panel.Location = new Point(81, 230);
			this.panel.Name = "panel";
			this.localizer.SetPropertyName(this.panel, "");
			this.localizer.SetResourceName(this.panel, "");
			this.panel.Size = new Size(606, 324);
			this.panel.TabIndex = 6;
			// 
			// splitter
			// 
			this.splitter.Dock = DockStyle.Bottom;
			this.splitter.Location = new Point(0, 177);
			this.splitter.Name = "splitter";
			this.localizer.SetPropertyName(this.splitter, "");
			this.localizer.SetResourceName(this.splitter, "");
			this.splitter.Size = new Size(606, 6);
			this.splitter.TabIndex = 5;
			this.splitter.TabStop = false;
			this.splitter.SplitterMoved += new SplitterEventHandler(this.splitter_SplitterMoved);
			// 
			// edtProperties
			// 
			this.edtProperties.Dock = DockStyle.Bottom;
			this.edtProperties.Location = new Point(0, 183);
			this.edtProperties.Multiline = true;
			this.edtProperties.Name = "edtProperties";
			this.localizer.SetPropertyName(this.edtProperties, "");
			this.edtProperties.ReadOnly = true;
			this.localizer.SetResourceName(this.edtProperties, "HelpTextBottom");
			this.edtProperties.ScrollBars = ScrollBars.Both;
			this.edtProperties.Size = new Size(606, 141);
			this.edtProperties.TabIndex = 6;
			// 
			// msLabel1
			// 
			this.msLabel1.AutoSize = true;
			this.msLabel1.Location = new Point(78, 121);
			this.msLabel1.Name = "msLabel1";
			this.localizer.SetPropertyName(this.msLabel1, "");
			this.localizer.SetResourceName(this.msLabel1, "DateRange");
			this.msLabel1.Size = new Size(77, 13);
			this.msLabel1.TabIndex = 107;
			// 
			// edtFilterUserName
			// 
			this.edtFilterUserName.Location = new Point(209, 144);
			this.edtFilterUserName.Name = "edtFilterUserName";
			this.localizer.SetPropertyName(this.edtFilterUserName, "CueBanner");
			this.localizer.SetResourceName(this.edtFilterUserName, "UserNameAllUsers");
			this.edtFilterUserName.Size = new Size(198, 21);
			this.edtFilterUserName.TabIndex = 1;
			// 
			// msLabel2
			// 
			this.msLabel2.AutoSize = true;
			this.msLabel2.Location = new Point(78, 147);
			this.msLabel2.Name = "msLabel2";
			this.localizer.SetPropertyName(this.msLabel2, "");
			this.localizer.SetResourceName(this.msLabel2, "UserName");
			this.msLabel2.Size = new Size(72, 13);
			this.msLabel2.TabIndex = 109;
			// 
			// cmbFilterEventType
			// 
			this.cmbFilterEventType.DropDownStyle = ComboBoxStyle.DropDownList;
			this.cmbFilterEventType.FormattingEnabled = true;
			this.cmbFilterEventType.Location = new Point(209, 171);
			this.cmbFilterEventType.Name = "cmbFilterEventType";
			this.localizer.SetPropertyName(this.cmbFilterEventType, "");
			this.localizer.SetResourceName(this.cmbFilterEventType, "");
			this.cmbFilterEventType.Size = new Size(198, 21);
			this.cmbFilterEventType.TabIndex = 3;
			// 
			// msLabel3
			// 
			this.msLabel3.AutoSize = true;
			this.msLabel3.Location = new Point(78, 174);
			this.msLabel3.Name = "msLabel3";
			this.localizer.SetPropertyName(this.msLabel3, "");
			this.localizer.SetResourceName(this.msLabel3, "AuditEventType");
			this.msLabel3.Size = new Size(100, 13);
			this.msLabel3.TabIndex = 111;
			// 
			// btnFilterUserNameBrowse
			// 
			this.btnFilterUserNameBrowse.BackColor = SystemColors.Control;
			this.btnFilterUserNameBrowse.Location = new Point(413, 142);
			this.btnFilterUserNameBrowse.Name = "btnFilterUserNameBrowse";
			this.localizer.SetPropertyName(this.btnFilterUserNameBrowse, "");
			this.localizer.SetResourceName(this.btnFilterUserNameBrowse, "");
			this.btnFilterUserNameBrowse.Size = new Size(32, 23);
			this.btnFilterUserNameBrowse.TabIndex = 2;
			this.btnFilterUserNameBrowse.Text = "...";
			this.btnFilterUserNameBrowse.UseVisualStyleBackColor = true;
			this.btnFilterUserNameBrowse.Click += new EventHandler(this.btnFilterUserNameBrowse_Click);
			// 
			// msLabel4
			// 
			this.msLabel4.AutoSize = true;
			this.msLabel4.Location = new Point(78, 202);
			this.msLabel4.Name = "msLabel4";
			this.localizer.SetPropertyName(this.msLabel4, "");
			this.localizer.SetResourceName(this.msLabel4, "MaxResults");
			this.msLabel4.Size = new Size(78, 13);
			this.msLabel4.TabIndex = 113;
			// 
			// edtMaxResults
			// 
			this.edtMaxResults.Location = new Point(209, 199);
			this.edtMaxResults.Name = "edtMaxResults";
			this.localizer.SetPropertyName(this.edtMaxResults, "");
			this.localizer.SetResourceName(this.edtMaxResults, "");
			this.edtMaxResults.Size = new Size(50, 21);
			this.edtMaxResults.TabIndex = 4;
			this.edtMaxResults.Text = "1000";
			// 
			// localizer
			// 
			this.localizer.ResourcePrefix = "PageAuditLog_";
			this.localizer.ResourceSource = "RalviRio.Client.AdminTools.UI";
			// 
			// pictureBox
			// 
			this.pictureBox.Image = Icons.DataSearch48;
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
			this.btnCopyToClipboard.Location = new Point(621, 564);
			this.btnCopyToClipboard.Name = "btnCopyToClipboard";
			this.localizer.SetPropertyName(this.btnCopyToClipboard, "");
			this.localizer.SetResourceName(this.btnCopyToClipboard, "");
			this.btnCopyToClipboard.Size = new Size(30, 25);
			this.btnCopyToClipboard.TabIndex = 8;
			this.btnCopyToClipboard.UseVisualStyleBackColor = true;
			this.btnCopyToClipboard.Click += new EventHandler(this.btnCopyToClipboard_Click);
			// 
			// btnRefresh
			// 
			this.btnRefresh.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.btnRefresh.BackColor = SystemColors.Control;
			this.btnRefresh.Image = Icons.Refresh16;
			this.btnRefresh.Location = new Point(657, 564);
			this.btnRefresh.Name = "btnRefresh";
			this.localizer.SetPropertyName(this.btnRefresh, "");
			this.localizer.SetResourceName(this.btnRefresh, "");
			this.btnRefresh.Size = new Size(30, 25);
			this.btnRefresh.TabIndex = 9;
			this.btnRefresh.UseVisualStyleBackColor = true;
			this.btnRefresh.Click += new EventHandler(this.btnRefresh_Click);
			// 
			// btnExport
			// 
			this.btnExport.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.btnExport.BackColor = SystemColors.Control;
			this.btnExport.Image = Icons.Export16;
			this.btnExport.Location = new Point(585, 564);
			this.btnExport.Name = "btnExport";
			this.localizer.SetPropertyName(this.btnExport, "");
			this.localizer.SetResourceName(this.btnExport, "");
			this.btnExport.Size = new Size(30, 25);
			this.btnExport.TabIndex = 7;
			this.btnExport.UseVisualStyleBackColor = true;
			this.btnExport.Click += new EventHandler(this.btnExport_Click);
			// 
			// PageAuditLog
			// 
			this.AutoScaleDimensions = new SizeF(96F, 96F);
			this.AutoScaleMode = AutoScaleMode.Dpi;
			this.BackColor = Color.White;
			this.Controls.Add(this.btnExport);
			this.Controls.Add(this.edtMaxResults);
			this.Controls.Add(this.msLabel4);
			this.Controls.Add(this.btnFilterUserNameBrowse);
			this.Controls.Add(this.msLabel3);
			this.Controls.Add(this.cmbFilterEventType);
			this.Controls.Add(this.msLabel2);
			this.Controls.Add(this.edtFilterUserName);
			this.Controls.Add(this.msLabel1);
			this.Controls.Add(this.panel);
			this.Controls.Add(this.lblAuditLog);
			this.Controls.Add(this.pictureBox);
			this.Controls.Add(this.lblHelpText);
			this.Controls.Add(this.btnCopyToClipboard);
			this.Controls.Add(this.btnRetrieve);
			this.Controls.Add(this.btnRefresh);
			this.Controls.Add(this.dateRangeControl);
			this.Font = new Font("Tahoma", 8.25F);
			this.Name = "PageAuditLog";
			this.localizer.SetPropertyName(this, "");
			this.localizer.SetResourceName(this, "");
			this.Size = new Size(700, 600);
			((ISupportInitialize)(this.grid)).EndInit();
			this.panel.ResumeLayout(false);
			this.panel.PerformLayout();
			((ISupportInitialize)(this.localizer)).EndInit();
			((ISupportInitialize)(this.pictureBox)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
