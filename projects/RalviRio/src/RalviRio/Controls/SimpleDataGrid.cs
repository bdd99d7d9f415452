using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace RalviRio.Controls {

	/// <summary>
	/// A read-only grid of rows, each with a key, an image, a state image and its column values, shown in a list view
	/// in details view. Text holds the column headers separated by '|'; ColumnWidths and ColumnTextAligns ("L", "R",
	/// "C") are separated by ';'. Rows are filled first and shown by Populate; QuickSearch shows only the rows with a
	/// value containing it.
	/// </summary>
	public class SimpleDataGrid : UserControl, ISupportInitialize {

		// The designer brackets the grid's set-up with BeginInit/EndInit; the grid needs nothing deferred.
		void ISupportInitialize.BeginInit() {
		}

		void ISupportInitialize.EndInit() {
		}

		/// <summary>
		/// One row: Key identifies it (SelectedKey, checked keys), Values are its column texts.
		/// </summary>
		public class SimpleDataGridRow {
			public object Key;
			public int ImageIndex;
			public int StateImageIndex;
			public string[] Values;

			public SimpleDataGridRow(object key, int imageIndex, int stateImageIndex, string[] values) {
				Key = key;
				ImageIndex = imageIndex;
				StateImageIndex = stateImageIndex;
				Values = values ?? new string[0];
			}
		}

		public class SimpleDataGridRowCollection : List<SimpleDataGridRow> {
			public SimpleDataGridRow Add(object key, int imageIndex, int stateImageIndex, params string[] values) {
				var row = new SimpleDataGridRow(key, imageIndex, stateImageIndex, values);
				Add(row);
				return row;
			}
		}

		private readonly ListView _list;
		private readonly SimpleDataGridRowCollection _rows = new SimpleDataGridRowCollection();
		private string _columnWidths;
		private string _columnTextAligns;
		private string _quickSearch;
		private bool _populating;

		public event EventHandler SelectedKeyChanged;
		public event EventHandler CheckedKeysChanged;
		public event EventHandler ItemActivate;
		public event ColumnClickEventHandler ColumnClick;

		public SimpleDataGrid() {
			_list = new ListView {
				Dock = DockStyle.Fill,
				View = View.Details,
				FullRowSelect = true,
				HideSelection = false,
				MultiSelect = false,
				HeaderStyle = ColumnHeaderStyle.Nonclickable,
			};
			_list.SelectedIndexChanged += (s, e) => { if (!_populating) SelectedKeyChanged?.Invoke(this, EventArgs.Empty); };
			_list.ItemChecked += (s, e) => { if (!_populating) CheckedKeysChanged?.Invoke(this, EventArgs.Empty); };
			_list.ItemActivate += (s, e) => ItemActivate?.Invoke(this, EventArgs.Empty);
			_list.ColumnClick += (s, e) => ColumnClick?.Invoke(this, e);
			_list.KeyDown += (s, e) => OnKeyDown(e);
			_list.DragEnter += (s, e) => OnDragEnter(e);
			_list.DragDrop += (s, e) => OnDragDrop(e);
			Controls.Add(_list);
		}

		[Browsable(false)]
		public ListView InnerControl => _list;

		[Browsable(false)]
		public Control ControlToFocus => _list;

		[Browsable(false)]
		public SimpleDataGridRowCollection Rows => _rows;

		[Browsable(true), EditorBrowsable(EditorBrowsableState.Always), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public override string Text {
			get { return base.Text; }
			set { base.Text = value; CreateColumns(); }
		}

		public string ColumnWidths {
			get { return _columnWidths; }
			set { _columnWidths = value; CreateColumns(); }
		}

		public string ColumnTextAligns {
			get { return _columnTextAligns; }
			set { _columnTextAligns = value; CreateColumns(); }
		}

		/// <summary>
		/// How many columns are shown (0: all).
		/// </summary>
		public int ColumnMaxVisible { get; set; }

		/// <summary>
		/// Whether the last column fills the width left.
		/// </summary>
		public bool ColumnAutoSize { get; set; } = true;

		public bool ColumnsClickable {
			get { return _list.HeaderStyle == ColumnHeaderStyle.Clickable; }
			set { _list.HeaderStyle = value ? ColumnHeaderStyle.Clickable : ColumnHeaderStyle.Nonclickable; }
		}

		public bool ShowCheckBoxes {
			get { return _list.CheckBoxes; }
			set { _list.CheckBoxes = value; }
		}

		public bool MultiSelect {
			get { return _list.MultiSelect; }
			set { _list.MultiSelect = value; }
		}

		public ImageList SmallImageList {
			get { return _list.SmallImageList; }
			set { _list.SmallImageList = value; }
		}

		public ImageList StateImageList {
			get { return _list.StateImageList; }
			set { _list.StateImageList = value; }
		}

		public override ContextMenuStrip ContextMenuStrip {
			get { return _list.ContextMenuStrip; }
			set { _list.ContextMenuStrip = value; }
		}

		public override bool AllowDrop {
			get { return _list.AllowDrop; }
			set { _list.AllowDrop = value; }
		}

		/// <summary>
		/// Shows only the rows with a value that contains this text (ignoring case); null shows all.
		/// </summary>
		public string QuickSearch {
			get { return _quickSearch; }
			set { _quickSearch = string.IsNullOrEmpty(value) ? null : value; Populate(); }
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public object SelectedKey {
			get { return _list.SelectedItems.Count == 0 ? null : ((SimpleDataGridRow)_list.SelectedItems[0].Tag).Key; }
			set { SelectedKeys = value == null ? new object[0] : new[] { value }; }
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public object[] SelectedKeys {
			get { return _list.SelectedItems.Cast<ListViewItem>().Select(x => ((SimpleDataGridRow)x.Tag).Key).ToArray(); }
			set {
				var keys = value ?? new object[0];
				ListViewItem first = null;
				foreach (ListViewItem item in _list.Items) {
					item.Selected = keys.Any(k => Equals(k, ((SimpleDataGridRow)item.Tag).Key));
					if (item.Selected && first == null) {
						first = item;
					}
				}
				first?.EnsureVisible();
			}
		}

		public int CheckedCount => _list.CheckedItems.Count;

		public ArrayList GetCheckedKeys() {
			return new ArrayList(_list.CheckedItems.Cast<ListViewItem>().Select(x => ((SimpleDataGridRow)x.Tag).Key).ToArray());
		}

		public List<T> GetCheckedKeys<T>() {
			return GetCheckedKeys().Cast<T>().ToList();
		}

		public void SetCheckedKeys(ICollection keys) {
			var list = keys == null ? new List<object>() : keys.Cast<object>().ToList();
			SetChecked(item => list.Any(k => Equals(k, ((SimpleDataGridRow)item.Tag).Key)));
		}

		public void CheckAll() {
			SetChecked(item => true);
		}

		public void UncheckAll() {
			SetChecked(item => false);
		}

		private void SetChecked(Func<ListViewItem, bool> check) {
			_populating = true;
			try {
				foreach (ListViewItem item in _list.Items) {
					item.Checked = check(item);
				}
			} finally {
				_populating = false;
			}
			CheckedKeysChanged?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Shows the rows (those QuickSearch lets through), keeping the selected and checked keys.
		/// </summary>
		public void Populate() {
			Populate(null);
		}

		/// <summary>
		/// Shows the rows, then runs afterPopulate (e.g. UpdateListViewItems) before the list is drawn again.
		/// </summary>
		public void Populate(Action afterPopulate) {
			var selected = SelectedKeys;
			var checkedKeys = GetCheckedKeys();
			_populating = true;
			_list.BeginUpdate();
			try {
				CreateColumns();
				_list.Items.Clear();
				foreach (var row in _rows) {
					if (_quickSearch != null && !row.Values.Any(v => v != null && v.IndexOf(_quickSearch, StringComparison.CurrentCultureIgnoreCase) >= 0)) {
						continue;
					}
					var item = new ListViewItem(row.Values.Length > 0 ? row.Values[0] : string.Empty, row.ImageIndex) { Tag = row, StateImageIndex = row.StateImageIndex };
					for (int i = 1; i < Math.Max(row.Values.Length, _list.Columns.Count); i++) {
						item.SubItems.Add(i < row.Values.Length ? row.Values[i] ?? string.Empty : string.Empty);
					}
					item.Checked = checkedKeys.Contains(row.Key);
					_list.Items.Add(item);
				}
				SelectedKeys = selected;
				afterPopulate?.Invoke();
				AutoSizeLastColumn();
			} finally {
				_list.EndUpdate();
				_populating = false;
			}
		}

		/// <summary>
		/// Calls update for every shown row with its list item (e.g. to show a new state image or changed texts).
		/// </summary>
		public void UpdateListViewItems(Action<SimpleDataGridRow, ListViewItem> update) {
			_list.BeginUpdate();
			try {
				foreach (ListViewItem item in _list.Items) {
					update((SimpleDataGridRow)item.Tag, item);
				}
			} finally {
				_list.EndUpdate();
			}
		}

		/// <summary>
		/// Copies the headers and the shown rows, tab-separated, to the clipboard.
		/// </summary>
		public void InteractiveCopyToClipboard(IWin32Window owner) {
			try {
				var text = new StringBuilder();
				text.AppendLine(string.Join("\t", _list.Columns.Cast<ColumnHeader>().Select(c => c.Text)));
				foreach (ListViewItem item in _list.Items) {
					text.AppendLine(string.Join("\t", item.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text)));
				}
				Clipboard.SetText(text.ToString());
			} catch (Exception ex) {
				MessageDisplay.Exception(owner, ex);
			}
		}

		protected override void OnResize(EventArgs e) {
			base.OnResize(e);
			AutoSizeLastColumn();
		}

		private void CreateColumns() {
			if (_list == null) {
				return;
			}
			var headers = (Text ?? string.Empty).Split('|');
			var widths = (_columnWidths ?? string.Empty).Split(';');
			var aligns = (_columnTextAligns ?? string.Empty).Split(';');
			int count = ColumnMaxVisible > 0 ? Math.Min(ColumnMaxVisible, headers.Length) : headers.Length;
			_list.Columns.Clear();
			for (int i = 0; i < count; i++) {
				var column = new ColumnHeader { Text = headers[i] };
				if (i < widths.Length && int.TryParse(widths[i], out int width)) {
					column.Width = DpiScaler.Apply(width);
				}
				if (i > 0 && i < aligns.Length) {
					column.TextAlign = aligns[i] == "R" ? HorizontalAlignment.Right : aligns[i] == "C" ? HorizontalAlignment.Center : HorizontalAlignment.Left;
				}
				_list.Columns.Add(column);
			}
			AutoSizeLastColumn();
		}

		private void AutoSizeLastColumn() {
			if (!ColumnAutoSize || _list.Columns.Count == 0) {
				return;
			}
			int used = _list.Columns.Cast<ColumnHeader>().Take(_list.Columns.Count - 1).Sum(c => c.Width);
			int rest = _list.ClientSize.Width - used;
			if (rest > 50) {
				_list.Columns[_list.Columns.Count - 1].Width = rest;
			}
		}
	}
}
