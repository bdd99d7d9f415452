/*
 * Shows a message search result in a virtual list box that keeps no items of its own: it reads
 * each row through a callback that indexes into _list, so _list order is display order. Sorting
 * happens here, with this control as the comparer, driven by the criteria and direction strings
 * that the sort buttons and context menu change. SortApply saves the selection as item references,
 * sorts _list, then finds those items again by reference. Focus, selection, key, context menu and
 * drag events from the inner list box are passed on to subscribers with this control as sender.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;
using RalviRio.Common.Types;
using RalviRio.Controls;

namespace RalviRio.Common.Modules
{
	internal sealed partial class MessageExplorerListBox : MSUserControl, IComparer<SearchResultItem>
	{
		/// <summary>
		/// Backing delegates for the custom events below; each add or remove goes through
		/// Delegate.Combine or Delegate.Remove, and a field is null while its event has no
		/// subscriber.
		/// </summary>
		private EventHandler focusedIndexChangedHandler;
		private EventHandler showItemContextMenuHandler;
		private EventHandler<CreateDataObjectEventArgs> createDataObjectHandler;
		private KeyEventHandler listBoxKeyDownHandler;
		private EventHandler selectedIndicesChangedHandler;
		/// <summary>
		/// Positions in the list box are indices into this list, so any reorder or removal must be
		/// followed by updating listBox.Count or refreshing it. It starts empty so that lookups
		/// before the first search have a list to index.
		/// </summary>
		private MessageSearchResult _list = new MessageSearchResult();
		/// <summary>
		/// The defaults "date" and "desc" match what universal_Click sets when the date criterion
		/// is picked.
		/// </summary>
		private string _sortCriteria = "date";
		private string _sortDirection = "desc";


		public MessageExplorerListBox()
		{
			// Must run first because listBox and the sort buttons are created inside it.
			InitializeComponent();

			listBox.FocusedIndexChanged += new EventHandler(ListBoxFocusedIndexChanged);
			listBox.ShowContextMenu += new EventHandler(ListBoxShowContextMenu);
			listBox.StartDragDrop += new EventHandler<HandledEventArgs>(ListBoxStartDragDrop);
			listBox.SelectedIndicesChanged += new EventHandler(ListBoxSelectedIndicesChanged);
			// The list box looks up each row through this callback, so it always sees _list in its
			// current sorted order.
			listBox.GetSearchResultItem = ListBoxGetSearchResultItem;
			listBox.PrefixOutgoing = ResourceStrings.ListBoxPrefixOutgoing + " ";
			listBox.CreateDataObject = ListBoxCreateDataObject;

			// Sets the button captions from the starting sort state; nothing needs sorting yet
			// because _list is empty.
			SortUpdateUI();
		}


		public int SelectedItemCount
		{
			get { return listBox.SelectedIndicesCount; }
		}

		public int Count
		{
			get { return listBox.Count; }
		}

		public SearchResultItem[] SelectedItems
		{
			get
			{
				// Each selected index maps to the same position in _list, and the result keeps the
				// order that GetSelectedIndices returns.
				int[] selectedIndices = listBox.GetSelectedIndices();
				SearchResultItem[] items = new SearchResultItem[selectedIndices.Length];
				for (int i = 0; i < selectedIndices.Length; i++)
				{
					items[i] = _list[selectedIndices[i]];
				}
				return items;
			}
		}

		public event EventHandler FocusedIndexChanged
		{
			add { focusedIndexChangedHandler = (EventHandler)System.Delegate.Combine(focusedIndexChangedHandler, value); }
			remove { focusedIndexChangedHandler = (EventHandler)System.Delegate.Remove(focusedIndexChangedHandler, value); }
		}

		private SearchResultItem ListBoxGetSearchResultItem(int index)
		{
			return _list[index];
		}

		private void ListBoxFocusedIndexChanged(object sender, EventArgs e)
		{
			// Copying to a local before the null check keeps a subscriber removed between the
			// check and the call from leaving a null delegate to invoke.
			EventHandler eventHandler = focusedIndexChangedHandler;
			if (eventHandler != null)
			{
				eventHandler(this, EventArgs.Empty);
			}
		}

		private void ListBoxShowContextMenu(object sender, EventArgs e)
		{
			EventHandler eventHandler = showItemContextMenuHandler;
			if (eventHandler != null)
			{
				eventHandler(this, EventArgs.Empty);
			}
		}

		private void ListBoxStartDragDrop(object sender, HandledEventArgs e)
		{
			// Subscribers to CreateDataObject fill in DataObject; if none sets it, no drag starts.
			CreateDataObjectEventArgs createDataObjectEventArgs = new CreateDataObjectEventArgs();

			OnCreateDataObject(createDataObjectEventArgs);

			if (createDataObjectEventArgs.DataObject != null)
			{
				DoDragDrop(createDataObjectEventArgs.DataObject, DragDropEffects.Move);
			}
		}

		public void FocusEx()
		{
			// With items present but nothing selected, the first item is selected so keyboard
			// focus lands on a row.
			if ((listBox.SelectedIndex == -1) && (listBox.Count > 0))
			{
				listBox.SelectedIndex = 0;
			}

			listBox.Select();
		}

		public event EventHandler ShowItemContextMenu
		{
			add { showItemContextMenuHandler = (EventHandler)System.Delegate.Combine(showItemContextMenuHandler, value); }
			remove { showItemContextMenuHandler = (EventHandler)System.Delegate.Remove(showItemContextMenuHandler, value); }
		}

		public void ShowSearchResult(QueryValidator simpleQuery, MessageSearchResult searchResult, bool selectFirstResultItem)
		{
			// A null result becomes an empty one so the Count and indexing below still work.
			_list = searchResult ?? new MessageSearchResult();

			listBox.Count = _list.Count;
			listBox.SimpleQuery = simpleQuery;

			// New results are sorted by whatever criterion and direction the user last chose.
			SortApply();

			if (listBox.Count > 0)
			{
				// Index 0 is taken after sorting, so the first item in sorted order is selected.
				listBox.SelectedIndex = 0;

				if (selectFirstResultItem)
				{
					ImageListFactory.Focus(listBox);
				}
			}
		}

		/// <summary>
		/// Puts a backslash before each '*' and '\\', for example "a*b" becomes "a\\*b"; strings
		/// with neither character are returned unchanged, and null stays null.
		/// </summary>
		private static string NoHighlight(string str)
		{
			if (str == null) return(null);

			//escape special characters
			if ((str.IndexOf('*') == -1) && (str.IndexOf('\\') == -1)) return (str);

			StringBuilder escaped = new StringBuilder();
			for (int i = 0; i < str.Length; i++)
			{
				if ((str[i] == '*') || (str[i] == '\\'))
				{
					escaped.Append('\\');
				}
				escaped.Append(str[i]);
			}

			return (escaped.ToString());
		}

		public void RemoveSearchResultItems(ItemProviderData[] itemsToBeRemoved)
		{
			// Items are matched on both Gid and Mid; requested items that are not in _list are
			// skipped.
			List<int> indices = new List<int>();

			foreach (ItemProviderData item in itemsToBeRemoved)
			{
				int gid = item.Gid;
				long mid = item.Mid;
				int index = _list.FindIndex(delegate (SearchResultItem m)
				{
					return ((m.Mid == mid) && (m.Gid == gid));
				});
				if (index != -1)
				{
					indices.Add(index);
				}
			}

			listBox.SelectedIndex = -1;

			// Ascending order lets the loop below remove from the highest index down, so earlier
			// removals never shift later targets. With indices 2 and 5, removing 2 first would
			// move the item at 5 to 4.
			indices.Sort();

			for (int i = indices.Count - 1; i >= 0; i--)
			{
				_list.RemoveAt(indices[i]);
			}

			listBox.Count = _list.Count;
			listBox.Refresh();

			if (indices.Count > 0)
			{
				// Selects whatever now sits where the first removed item was, clamped to the last
				// row. With 5 items and index 4 removed, Count is 4 and Math.Min(4, 3) selects 3;
				// an emptied list gives -1.
				listBox.SelectedIndex = Math.Min(indices[0], listBox.Count - 1);
			}
		}

		/// <summary>
		/// The three menu items are shared, so each opening rewrites their text, Tag and check
		/// mark; the Tag carries the command that universal_Click reads.
		/// </summary>
		private void btnSortCriteria_MouseDown(object sender, MouseEventArgs e)
		{
			universal1.Text = ResourceStrings.ListSortDate;
			universal1.Tag = "sort-date";
			universal1.Checked = (_sortCriteria == "date");

			universal2.Text = ResourceStrings.ListSortFromTo;
			universal2.Tag = "sort-fromorto";
			universal2.Checked = (_sortCriteria == "fromorto");

			universal3.Text = ResourceStrings.ListSortSubject;
			universal3.Tag = "sort-subject";
			universal3.Checked = (_sortCriteria == "subject");
			universal3.Visible = true;

			contextMenu.Show(Cursor.Position);
		}

		private void btnSortDirection_MouseDown(object sender, MouseEventArgs e)
		{
			// Any value other than "asc" switches to "asc".
			if (_sortDirection == "asc")
			{
				_sortDirection = "desc";
			}
			else
			{
				_sortDirection = "asc";
			}

			SortUpdateUI();
			SortApply();
		}

		private void universal_Click(object sender, EventArgs e)
		{
			// The Tag was set in btnSortCriteria_MouseDown; a tag matching no case changes
			// nothing.
			string sortCriteria = (string)((ToolStripDropDownItem)sender).Tag;
			switch (sortCriteria)
			{
				case "sort-date":
					{
						// Choosing the current criterion again keeps its direction. A new date
						// criterion starts descending, while the text criteria below start
						// ascending.
						if (_sortCriteria != "date")
						{
							_sortCriteria = "date";
							_sortDirection = "desc";

							SortUpdateUI();
							SortApply();
						}
					}
					break;
				case "sort-fromorto":
					{
						if (_sortCriteria != "fromorto")
						{
							_sortCriteria = "fromorto";
							_sortDirection = "asc";

							SortUpdateUI();
							SortApply();
						}
					}
					break;
				case "sort-subject":
					{
						if (_sortCriteria != "subject")
						{
							_sortCriteria = "subject";
							_sortDirection = "asc";

							SortUpdateUI();
							SortApply();
						}
					}
					break;
			}
		}

		/// <summary>
		/// Keeps item references rather than indices, so a selection saved before a sort can be
		/// found again after _list is reordered.
		/// </summary>
		private struct Selection
		{
			private SearchResultItem _focusedItem;
			private List<SearchResultItem> _selectedItems;


			public SearchResultItem FocusedItem
			{
				get { return this._focusedItem; }
			}

			public List<SearchResultItem> SelectedItems
			{
				get { return this._selectedItems; }
			}


			public Selection(SearchResultItem focusedItem, List<SearchResultItem> selectedItems)
			{
				_focusedItem = focusedItem;
				_selectedItems = selectedItems;
			}
		}

		private Selection SaveSelection()
		{
			SearchResultItem focusedItem = null;
			List<SearchResultItem> selectedItems = new List<SearchResultItem>();

			int index = listBox.FocusedIndex;
			if (index > -1)
			{
				focusedItem = _list[index];
			}

			if (listBox.SelectedIndicesCount > 0)
			{
				int[] selectedIndices = listBox.GetSelectedIndices();
				foreach (int selectedIndex in selectedIndices)
				{
					selectedItems.Add(_list[selectedIndex]);
				}
			}

			return (new Selection(focusedItem, selectedItems));
		}

		/// <summary>
		/// Items are found again with IndexOf; a focused item that is no longer in _list clears the
		/// focus.
		/// </summary>
		private void ApplySelection(Selection selection)
		{
			bool didSingleSelection = false;
			if (selection.FocusedItem != null)
			{
				int index = _list.IndexOf(selection.FocusedItem);
				if (index > -1)
				{
					VirtualListBox.FocusItemOptions options = VirtualListBox.FocusItemOptions.BringIntoView;
					// When the only selected item is the focused one, the SingleSelection option
					// selects it, so the separate SetSelectedIndices step below is skipped.
					if ((selection.SelectedItems.Count == 1) && (selection.SelectedItems[0] == selection.FocusedItem))
					{
						options |= VirtualListBox.FocusItemOptions.SingleSelection;
						didSingleSelection = true;
					}

					listBox.FocusItem(index, options);
				}
				else
				{
					listBox.FocusedIndex = -1;
				}
			}
			else
			{
				listBox.FocusedIndex = -1;
			}

			if (!didSingleSelection)
			{
				List<int> selectedIndices = new List<int>();
				if (selection.SelectedItems != null)
				{
					foreach (SearchResultItem selectedItem in selection.SelectedItems)
					{
						int index = _list.IndexOf(selectedItem);
						if (index > -1)
						{
							selectedIndices.Add(index);
						}
					}
				}

				listBox.SetSelectedIndices(selectedIndices);
			}
		}

		private void SortApply()
		{
			// The selection must be captured before sorting, because sorting changes which item
			// each index points to.
			Selection selection = SaveSelection();

			_list.Sort(this);

			ApplySelection(selection);

			listBox.Refresh();
		}

		/// <summary>
		/// Date compares Date alone; "fromorto" and "subject" compare text case-insensitively in
		/// the current culture and break ties by Date. An unknown criterion gives 0. Any direction
		/// other than "asc" negates the result: for an earlier x in "desc", CompareTo is negative,
		/// the negation is positive, and later dates come first.
		/// </summary>
		int IComparer<SearchResultItem>.Compare(SearchResultItem x, SearchResultItem y)
		{
			int diff = 0;
			switch (_sortCriteria)
			{
				case "date":
					{
						diff = x.Date.CompareTo(y.Date);
					}
					break;
				case "fromorto":
					{
						diff = string.Compare(x.FromOrTo, y.FromOrTo, StringComparison.CurrentCultureIgnoreCase);
						if (diff != 0)
						{
							break;
						}

						diff = x.Date.CompareTo(y.Date);
					}
					break;
				case "subject":
					{
						diff = string.Compare(x.Subject, y.Subject, StringComparison.CurrentCultureIgnoreCase);
						if (diff == 0)
						{
							diff = x.Date.CompareTo(y.Date);
						}
					}
					break;
			}

			if (_sortDirection == "asc")
			{
				return diff;
			}
			else
			{
				return -diff;
			}
		}

		/// <summary>
		/// Date sorts use date direction captions; the text criteria share the alphabetical ones.
		/// </summary>
		private void SortUpdateUI()
		{
			switch (_sortCriteria)
			{
				case "date":
					btnSortCriteria.Text = ResourceStrings.ListSortBy(ResourceStrings.ListSortDate);
					break;
				case "fromorto":
					btnSortCriteria.Text = ResourceStrings.ListSortBy(ResourceStrings.ListSortFromTo);
					break;
				case "subject":
					btnSortCriteria.Text = ResourceStrings.ListSortBy(ResourceStrings.ListSortSubject);
					break;
			}
			// Refresh repaints the button immediately instead of waiting for the next paint.
			btnSortCriteria.Refresh();

			if (_sortCriteria == "date")
			{
				if (_sortDirection == "asc")
				{
					btnSortDirection.Text = ResourceStrings.ListSortDateAsc;
				}
				else
				{
					btnSortDirection.Text = ResourceStrings.ListSortDateDesc;
				}
			}
			else
			{
				if (_sortDirection == "asc")
				{
					btnSortDirection.Text = ResourceStrings.ListSortAlphaAsc;
				}
				else
				{
					btnSortDirection.Text = ResourceStrings.ListSortAlphaDesc;
				}
			}
			btnSortDirection.Refresh();
		}

		/// <summary>
		/// Uses the same event as the drag start; returns null when no subscriber sets DataObject.
		/// </summary>
		private DataObject ListBoxCreateDataObject()
		{
			CreateDataObjectEventArgs args = new CreateDataObjectEventArgs();

			OnCreateDataObject(args);

			return (args.DataObject);
		}

		public event EventHandler<CreateDataObjectEventArgs> CreateDataObject
		{
			add { createDataObjectHandler = (EventHandler<CreateDataObjectEventArgs>)System.Delegate.Combine(createDataObjectHandler, value); }
			remove { createDataObjectHandler = (EventHandler<CreateDataObjectEventArgs>)System.Delegate.Remove(createDataObjectHandler, value); }
		}

		protected void OnCreateDataObject(CreateDataObjectEventArgs e)
		{
			EventHandler<CreateDataObjectEventArgs> eventHandler = createDataObjectHandler;
			if (eventHandler != null)
			{
				eventHandler(this, e);
			}
		}

		public class CreateDataObjectEventArgs : EventArgs
		{
			private DataObject _dataObject;


			public DataObject DataObject
			{
				get { return this._dataObject; }
				set { this._dataObject = value; }
			}
		}

		public SearchResultItem FocusedItem
		{
			get
			{
				// -1 means nothing is focused, so null is returned instead of indexing _list.
				int index = listBox.FocusedIndex;
				if (index != -1)
				{
					return _list[index];
				}
				else
				{
					return null;
				}
			}
		}

		public event KeyEventHandler ListBoxKeyDown
		{
			add { listBoxKeyDownHandler = (KeyEventHandler)System.Delegate.Combine(listBoxKeyDownHandler, value); }
			remove { listBoxKeyDownHandler = (KeyEventHandler)System.Delegate.Remove(listBoxKeyDownHandler, value); }
		}

		private void listBox_KeyDown(object sender, KeyEventArgs e)
		{
			// Passed on with this control as sender, so subscribers never see the inner list box.
			listBoxKeyDownHandler?.Invoke(this, e);
		}

		/// <summary>
		/// Searches _list in its current order and selects the first item whose Gid and Mid both
		/// match; with no match the selection and scroll position stay as they were.
		/// </summary>
		public void SetFocusedIndex(int gid, long mid)
		{
			int index = -1;
			foreach (SearchResultItem item in _list)
			{
				index++;

				if ((item.Gid == gid) && (item.Mid == mid))
				{
					listBox.SelectedIndex = index;
					// Scroll only if not visible
					if (index < listBox.TopIndex || index > listBox.GetLastVisibleIndex())
					{
						listBox.TopIndex = index;
					}
					return;
				}
			}
		}

		private void ListBoxSelectedIndicesChanged(object sender, EventArgs e)
		{
			EventHandler eventHandler = selectedIndicesChangedHandler;
			if (eventHandler != null)
			{
				eventHandler(this, EventArgs.Empty);
			}
		}

		public event EventHandler SelectedIndicesChanged
		{
			add { selectedIndicesChangedHandler = (EventHandler)System.Delegate.Combine(selectedIndicesChangedHandler, value); }
			remove { selectedIndicesChangedHandler = (EventHandler)System.Delegate.Remove(selectedIndicesChangedHandler, value); }
		}
	}
}
