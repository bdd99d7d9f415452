/*
 * Builds the search form in code as a two-column table of labelled rows, and converts between its
 * controls and a MessageSearchCriteria. SetCriteria fills the controls from criteria, and
 * GetCriteria reads them back. The two undo each other for sizes (bytes shown as whole KB) and
 * custom date ranges (last day stored, exclusive end shown). Search evaluates relative date ranges
 * in the local time zone, stores the result on the host and opens the result page with it. Saving
 * as a search folder keeps the unevaluated criteria. Which criteria the page shows first depends
 * on the arguments the host passes to Initialize.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using RalviRio.Common.Types;
using RalviRio.Controls;

namespace RalviRio.Client
{
    /// <summary>
    /// The search page (WellKnownPage.Search): a message search composed of the search text and where it is looked for
    /// (subject, sender/recipients, body, attachment names, attachment contents), sender, recipients, folder (with
    /// subfolders), message date, archive date, size, priority and attachments. Search opens the result page with the
    /// criteria (as the main window's quick search does); the criteria can be kept as a search folder. Its texts are
    /// RalviRio.Client.UI's ExtendedSearch_* strings.
    /// </summary>
    public class ExtendedSearch : MSUserControl, IPage2
    {
        /// <summary>
        /// Owns the localizer, which is created with it. Dispose releases both together.
        /// </summary>
        private readonly IContainer components = new Container();
        private readonly FormLocalizer localizer;
        private readonly MSTextBox edtQuery = new MSTextBox { Width = 380 };
        private readonly MSCheckBox chkSubject = new MSCheckBox { AutoSize = true, Checked = true };
        private readonly MSCheckBox chkSenderRecipient = new MSCheckBox { AutoSize = true, Checked = true };
        private readonly MSCheckBox chkMessageBody = new MSCheckBox { AutoSize = true, Checked = true };
        private readonly MSCheckBox chkAttachments = new MSCheckBox { AutoSize = true, Checked = true };
        private readonly MSCheckBox chkAttachmentContents = new MSCheckBox { AutoSize = true, Checked = true };
        private readonly MSTextBox edtFrom = new MSTextBox { Width = 380 };
        private readonly MSTextBox edtTo = new MSTextBox { Width = 380 };
        private readonly MSTextBox edtFolder = new MSTextBox { Width = 380 };
        private readonly MSCheckBox chkIncludeSubfolders = new MSCheckBox { AutoSize = true, Checked = true };
        private readonly DateRangeControl dateRange = new DateRangeControl();
        private readonly DateRangeControl archiveDateRange = new DateRangeControl();
        private readonly MSTextBox edtSizeMin = new MSTextBox { Width = 80 };
        private readonly MSTextBox edtSizeMax = new MSTextBox { Width = 80 };
        private readonly MSComboBox cmbPriority = new MSComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 160 };
        private readonly MSComboBox cmbAttachments = new MSComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 160 };
        private readonly MSButton btnSearch = new MSButton { AutoSize = true };
        private readonly MSButton btnNewQuery = new MSButton { AutoSize = true };
        private readonly MSButton btnCreateSearchFolder = new MSButton { AutoSize = true };

        public ExtendedSearch()
        {
            // Created before any row is added, because AddRow and the SetResourceName calls below
            // register controls with it. Execute, called later, only sees controls registered by
            // then.
            localizer = new FormLocalizer(components) { ResourceSource = "RalviRio.Client.UI", ResourcePrefix = "ExtendedSearch_" };
            // An AutoSize label with MaximumSize width 600 and height 0 wraps its text at 600
            // pixels and grows in height as needed.
            var lblHelpText = new MSLabel { AutoSize = true, MaximumSize = new Size(600, 0) };
            var table = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Dock = DockStyle.Top, Padding = new Padding(12) };
            // The help text has no control, so AddRow spans its label over both columns.
            AddRow(table, lblHelpText, null, "HelpText");
            AddRow(table, new MSLabel { AutoSize = true }, edtQuery, "Query");
            var where = new FlowLayoutPanel { AutoSize = true };
            where.Controls.AddRange(new Control[] { chkSubject, chkSenderRecipient, chkMessageBody, chkAttachments, chkAttachmentContents });
            localizer.SetResourceName(chkSubject, "QuerySubject");
            localizer.SetResourceName(chkSenderRecipient, "QuerySenderRecipient");
            localizer.SetResourceName(chkMessageBody, "QueryMessageBody");
            localizer.SetResourceName(chkAttachments, "QueryAttachments");
            localizer.SetResourceName(chkAttachmentContents, "QueryAttachmentContents");
            // The "search in" check boxes have no label of their own, so they sit in the second
            // column under the query box.
            AddRow(table, null, where, null);
            AddRow(table, new MSLabel { AutoSize = true }, edtFrom, "From");
            AddRow(table, new MSLabel { AutoSize = true }, edtTo, "ToCcBcc");
            AddRow(table, new MSLabel { AutoSize = true }, edtFolder, "Folder");
            localizer.SetResourceName(chkIncludeSubfolders, "IncludeSubfolders");
            AddRow(table, null, chkIncludeSubfolders, null);
            AddRow(table, new MSLabel { AutoSize = true }, dateRange, "Date");
            AddRow(table, new MSLabel { AutoSize = true }, archiveDateRange, "ArchiveDate");
            var size = new FlowLayoutPanel { AutoSize = true };
            var lblSizeAnd = new MSLabel { AutoSize = true };
            localizer.SetResourceName(lblSizeAnd, "SizeAnd");
            size.Controls.AddRange(new Control[] { edtSizeMin, lblSizeAnd, edtSizeMax });
            AddRow(table, new MSLabel { AutoSize = true }, size, "Size");
            AddRow(table, new MSLabel { AutoSize = true }, cmbPriority, "Priority");
            AddRow(table, new MSLabel { AutoSize = true }, cmbAttachments, "MessagesAttachments");
            var buttons = new FlowLayoutPanel { AutoSize = true };
            buttons.Controls.AddRange(new Control[] { btnSearch, btnNewQuery, btnCreateSearchFolder });
            localizer.SetResourceName(btnSearch, "SearchButton");
            localizer.SetResourceName(btnNewQuery, "NewQuery");
            localizer.SetResourceName(btnCreateSearchFolder, "CreateSearchFolder");
            AddRow(table, null, buttons, null);
            this.Controls.Add(table);
            // Lets the page scroll when the window is smaller than the auto-sized table.
            this.AutoScroll = true;

            // Runs after every control has been registered. The cue banner and combo items below
            // are set afterwards, straight from the UI strings.
            localizer.Execute(GetType().Assembly);
            edtFolder.CueBanner = UI.ExtendedSearch_FolderCueBanner;
            // The item order is a contract. SetCriteria selects index (int)criteria.Priority and
            // GetCriteria casts the index back, so items 0 to 3 must match the PriorityEnum
            // values.
            cmbPriority.Items.AddRange(new object[] { UI.ExtendedSearch_PriorityAll, UI.ExtendedSearch_PriorityLow, UI.ExtendedSearch_PriorityNormal, UI.ExtendedSearch_PriorityHigh });
            // The indices stand for HasAttachments: 0 is null (any message), 1 is true and 2 is
            // false. SetCriteria and GetCriteria both rely on this order.
            cmbAttachments.Items.AddRange(new object[] { UI.ExtendedSearch_PriorityAll, UI.ExtendedSearch_WithAttachments, UI.ExtendedSearch_WithoutAttachments });
            // Preselects the first item, so a fresh page reads index 0 rather than -1.
            cmbPriority.SelectedIndex = 0;
            cmbAttachments.SelectedIndex = 0;

            btnSearch.Click += delegate { RunSearch(); };
            // Resets every control to a fresh MessageSearchCriteria with all five "search in"
            // boxes and "include subfolders" checked. Texts, sizes and the other choices take that
            // object's defaults.
            btnNewQuery.Click += delegate { SetCriteria(new MessageSearchCriteria { QuerySubject = true, QueryFromToCcBcc = true, QueryMessageBody = true, QueryAttachments = true, QueryAttachmentContents = true, FolderRecurse = true }); };
            btnCreateSearchFolder.Click += delegate
            {
                // Saves GetCriteria, not GetEvaluatedCriteria, so a relative date range is kept as
                // its range type rather than fixed dates. The master tree is reloaded only when
                // the save went through, so the new search folder appears.
                if (SearchFolderManager.InteractiveSaveAs(this, GetCriteria()))
                    Host?.RefreshFolders();
            };
        }

        private void AddRow(TableLayoutPanel table, Control label, Control control, string resourceName)
        {
            // RowCount++ yields the old count, so each call fills the next free row: the first
            // call uses row 0 and leaves RowCount at 1.
            int row = table.RowCount++;
            if (label != null)
            {
                // In a TableLayoutPanel, anchoring only to the left keeps the label at the cell's
                // left edge and centred vertically against the control beside it.
                label.Anchor = AnchorStyles.Left;
                table.Controls.Add(label, 0, row);
                // A row with a label but no control (the help text) lets the label take both
                // columns.
                if (control == null)
                    table.SetColumnSpan(label, 2);
                // The label's text comes from the resource name. Rows without a label pass null
                // and register nothing here.
                localizer.SetResourceName(label, resourceName);
            }
            // Controls always go into the second column, whether or not the row has a label.
            if (control != null)
                table.Controls.Add(control, 1, row);
        }

        public IPageHost Host { get; set; }

        public void Initialize()
        {
            // Without a saved search, the page shows the last search run from this host (quick
            // search or this page's Search). If there was none, the controls keep their current
            // values.
            if (Host?.SearchResultFolderCriteria != null)
                SetCriteria(Host.SearchResultFolderCriteria);
        }

        /// <summary>A saved search (its search folder's "new search query") opens with its criteria as saved.</summary>
        public void Initialize(object[] args)
        {
            // Exactly one argument, a SearchFolderKey with a non-null Name, loads that saved
            // search. Any other argument list, including null or empty, falls back to the host's
            // last criteria.
            if (args?.Length == 1 && args[0] is SearchFolderKey key && key.Name != null)
                SetCriteria(SearchFolderManager.Load(key, false));
            else
                Initialize();
        }

        public void InitializedAndShown()
        {
        }

        /// <summary>
        /// The page never vetoes a page change. Because Options is None, MainForm disposes this
        /// page instead of recycling it, so entered values are gone once another page opens.
        /// </summary>
        public bool CloseQuery() => true;

        public PageOptions Options => PageOptions.None;

        /// <summary>
        /// Overwrites every control, so nothing typed for an earlier search is left behind.
        /// </summary>
        private void SetCriteria(MessageSearchCriteria criteria)
        {
            edtQuery.Text = criteria.Query;
            chkSubject.Checked = criteria.QuerySubject;
            chkSenderRecipient.Checked = criteria.QueryFromToCcBcc;
            chkMessageBody.Checked = criteria.QueryMessageBody;
            chkAttachments.Checked = criteria.QueryAttachments;
            chkAttachmentContents.Checked = criteria.QueryAttachmentContents;
            edtFrom.Text = criteria.From;
            edtTo.Text = criteria.To;
            edtFolder.Text = criteria.Folder;
            chkIncludeSubfolders.Checked = criteria.FolderRecurse;
            // Integer division to KB: 1536 bytes shows as "1", which GetCriteria later reads back
            // as 1024. An unset bound shows as empty.
            edtSizeMin.Text = criteria.SizeMin.HasValue ? (criteria.SizeMin.Value / 1024).ToString(CultureInfo.CurrentCulture) : string.Empty;
            edtSizeMax.Text = criteria.SizeMax.HasValue ? (criteria.SizeMax.Value / 1024).ToString(CultureInfo.CurrentCulture) : string.Empty;
            // Relies on the enum value matching the item index set up in the constructor (All,
            // Low, Normal, High).
            cmbPriority.SelectedIndex = (int)criteria.Priority;
            // Null maps to index 0, true to 1 and false to 2, the reverse of the mapping in
            // GetCriteria.
            cmbAttachments.SelectedIndex = criteria.HasAttachments == null ? 0 : criteria.HasAttachments.Value ? 1 : 2;
            // The date and archive-date ranges go through the same conversion, so both show stored
            // and evaluated criteria alike.
            dateRange.SetDateRange(ToDateRange(criteria.DateRange, criteria.DateRangeFrom, criteria.DateRangeTo));
            archiveDateRange.SetDateRange(ToDateRange(criteria.ArchiveDateRange, criteria.ArchiveDateRangeFrom, criteria.ArchiveDateRangeTo));
        }

        /// <summary>
        /// A range of the criteria as the page shows it: custom dates from the first to the day after the last; an
        /// evaluated one (the last search's) as the custom dates of its local days.
        /// </summary>
        private static DateRange ToDateRange(MessageSearchCriteria.DateRangeEnum type, DateTime from, DateTime to)
        {
            // Evaluated ends are instants, turned into local calendar days. The end is moved one
            // day on, so the shown range includes the whole last local day.
            if (type == MessageSearchCriteria.DateRangeEnum.EvaluatedUtc)
                return new DateRange(from.ToLocalTime().Date, to.ToLocalTime().Date.AddDays(1));
            // A custom range is stored with its last included day. AddDays(1) gives the exclusive
            // end that DateRange uses, so first day D1 and last day D5 become D1 to D6. Other
            // types are cast by number, which relies on DateRangeEnum and DateRangeType sharing
            // values.
            return type == MessageSearchCriteria.DateRangeEnum.Custom ? new DateRange(from, to.AddDays(1)) : new DateRange((DateRangeType)(int)type);
        }

        /// <summary>
        /// The criteria as entered (a custom range as its first and last day); sizes are in KB.
        /// </summary>
        private MessageSearchCriteria GetCriteria()
        {
            // Text fields are read through TextNormalized. A negative combo index is clamped to 0,
            // which is "all priorities".
            var criteria = new MessageSearchCriteria
            {
                Query = edtQuery.TextNormalized,
                QuerySubject = chkSubject.Checked,
                QueryFromToCcBcc = chkSenderRecipient.Checked,
                QueryMessageBody = chkMessageBody.Checked,
                QueryAttachments = chkAttachments.Checked,
                QueryAttachmentContents = chkAttachmentContents.Checked,
                From = edtFrom.TextNormalized,
                To = edtTo.TextNormalized,
                Folder = edtFolder.TextNormalized,
                FolderRecurse = chkIncludeSubfolders.Checked,
                Priority = (MessageSearchCriteria.PriorityEnum)Math.Max(0, cmbPriority.SelectedIndex),
                HasAttachments = cmbAttachments.SelectedIndex == 1 ? true : cmbAttachments.SelectedIndex == 2 ? (bool?)false : null,
            };
            // NumberStyles.Integer allows no decimals or thousands separators, so "1.5" or "1,000"
            // leave the bound unset, as does an empty box. "2" becomes 2048 bytes.
            if (long.TryParse(edtSizeMin.Text, NumberStyles.Integer, CultureInfo.CurrentCulture, out long sizeMin))
                criteria.SizeMin = sizeMin * 1024;
            if (long.TryParse(edtSizeMax.Text, NumberStyles.Integer, CultureInfo.CurrentCulture, out long sizeMax))
                criteria.SizeMax = sizeMax * 1024;
            // The range type is kept as it is. Only the end of a custom range is changed.
            DateRange range = dateRange.GetDateRange();
            criteria.DateRange = (MessageSearchCriteria.DateRangeEnum)(int)range.Type;
            criteria.DateRangeFrom = range.FromIncluding;
            // For a custom range, the exclusive end minus one day is the last included day, which
            // undoes ToDateRange: D1 to D6 is stored as D1 and D5. Other types keep the control's
            // end unchanged.
            criteria.DateRangeTo = range.Type == DateRangeType.Custom ? range.ToExcluding.AddDays(-1) : range.ToExcluding;
            DateRange archiveRange = archiveDateRange.GetDateRange();
            criteria.ArchiveDateRange = (MessageSearchCriteria.DateRangeEnum)(int)archiveRange.Type;
            criteria.ArchiveDateRangeFrom = archiveRange.FromIncluding;
            criteria.ArchiveDateRangeTo = archiveRange.Type == DateRangeType.Custom ? archiveRange.ToExcluding.AddDays(-1) : archiveRange.ToExcluding;
            return criteria;
        }

        /// <summary>
        /// The criteria as the server takes them: relative ranges evaluated in the local time zone, as a saved search's are
        /// (SearchFolderManager.Load).
        /// </summary>
        internal MessageSearchCriteria GetEvaluatedCriteria()
        {
            // Each call builds a new criteria object, so evaluating its ranges changes nothing the
            // page holds.
            MessageSearchCriteria criteria = GetCriteria();
            criteria.EvaluateDateRange(TimeZoneInfo.Local);
            criteria.EvaluateArchiveDateRange(TimeZoneInfo.Local);
            return criteria;
        }

        private void RunSearch()
        {
            // The criteria are evaluated even when no host is set. Without a host, nothing is
            // stored or opened.
            MessageSearchCriteria criteria = GetEvaluatedCriteria();
            if (Host == null)
                return;
            // Stored first so that reopening the search page (Initialize with no arguments) shows
            // these evaluated criteria.
            Host.SearchResultFolderCriteria = criteria;
            Host.OpenPage(WellKnownPage.SearchResult, new object[] { criteria });
        }

        protected override void Dispose(bool disposing)
        {
            // Releasing the container disposes the localizer registered with it.
            if (disposing)
                components.Dispose();
            base.Dispose(disposing);
        }
    }
}
