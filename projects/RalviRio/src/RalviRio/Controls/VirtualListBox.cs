/*
 * Holds placeholder items whose number alone matters, so the owner draws each row from its own
 * data, and keeps a focused index of its own beside the list box's selection. The _updating flag
 * mutes the selection handling while Count or SetSelectedIndices change things in bulk.
 * SetSelectedIndices then raises SelectedIndicesChanged once itself.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace RalviRio.Controls {

	/// <summary>
	/// A list box of Count owner-drawn items (the owner draws item i from its own list in OnDrawItem), with the focused
	/// item and the selected items by index. A right click asks for the context menu (ShowContextMenu), dragging the
	/// selection starts a drag (StartDragDrop).
	/// </summary>
	public class VirtualListBox : ListBox {

		[Flags]
		public enum FocusItemOptions {
			None = 0,
			BringIntoView = 1,
			SingleSelection = 2,
		}

		/// <summary>
		/// -1 means no item is focused. It follows SelectedIndex on a user selection, but can
		/// differ after FocusItem or a change of Count.
		/// </summary>
		private int _focusedIndex = -1;
		private bool _updating;
		private Point _mouseDown = Point.Empty;

		public event EventHandler FocusedIndexChanged;
		public event EventHandler SelectedIndicesChanged;
		public event EventHandler ShowContextMenu;
		public event EventHandler<HandledEventArgs> StartDragDrop;

		public VirtualListBox() {
			DrawMode = DrawMode.OwnerDrawFixed;
			IntegralHeight = false;
		}

		/// <summary>
		/// The number of items; setting it keeps the selection and the focus where they still exist.
		/// </summary>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public int Count {
			get { return Items.Count; }
			set {
				_updating = true;
				BeginUpdate();
				try {
					// Shrinking removes items from the end, and growing appends each new item's
					// own index: Count going from 3 to 5 adds 3 and 4. Earlier items and their
					// selection stay untouched.
					while (Items.Count > value) {
						Items.RemoveAt(Items.Count - 1);
					}
					while (Items.Count < value) {
						Items.Add(Items.Count);
					}
				} finally {
					EndUpdate();
					_updating = false;
				}
				// The focus is dropped only when it now lies past the end, for example focus 7
				// after Count is set to 5.
				if (_focusedIndex >= value) {
					FocusedIndex = -1;
				}
			}
		}

		public bool MultiSelect {
			get { return SelectionMode == SelectionMode.MultiExtended; }
			set { SelectionMode = value ? SelectionMode.MultiExtended : SelectionMode.One; }
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public int FocusedIndex {
			get { return _focusedIndex; }
			set {
				if (_focusedIndex != value) {
					_focusedIndex = value;
					FocusedIndexChanged?.Invoke(this, EventArgs.Empty);
				}
			}
		}

		public int SelectedIndicesCount => SelectedIndices.Count;

		public int[] GetSelectedIndices() {
			return SelectedIndices.Cast<int>().ToArray();
		}

		public void SetSelectedIndices(System.Collections.Generic.IEnumerable<int> indices) {
			SetSelectedIndices(System.Linq.Enumerable.ToArray(indices));
		}

		public void SetSelectedIndices(int[] indices) {
			_updating = true;
			try {
				ClearSelected();
				// Indices outside 0 to Count - 1 are skipped rather than throwing.
				// SelectedIndicesChanged fires once after the loop, even when nothing ended up
				// selected.
				foreach (int index in indices.Where(i => i >= 0 && i < Count)) {
					SetSelected(index, true);
				}
			} finally {
				_updating = false;
			}
			SelectedIndicesChanged?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Focuses the item; with SingleSelection it becomes the only selected item, with BringIntoView it is scrolled to.
		/// </summary>
		public void FocusItem(int index, FocusItemOptions options) {
			if ((options & FocusItemOptions.SingleSelection) != 0) {
				SetSelectedIndices(new[] { index });
			}
			if ((options & FocusItemOptions.BringIntoView) != 0 && (index < TopIndex || index > GetLastVisibleIndex())) {
				TopIndex = index;
			}
			FocusedIndex = index;
		}

		public int GetLastVisibleIndex() {
			// Counts the rows that fit fully in the client height, at least one. A height of 100
			// at ItemHeight 16 gives 6, so TopIndex 10 shows rows up to 15, capped at the last
			// item.
			int visible = Math.Max(1, ClientSize.Height / Math.Max(1, ItemHeight));
			return Math.Min(Count - 1, TopIndex + visible - 1);
		}

		protected override void OnSelectedIndexChanged(EventArgs e) {
			base.OnSelectedIndexChanged(e);
			if (_updating) {
				return;
			}
			FocusedIndex = SelectedIndex;
			SelectedIndicesChanged?.Invoke(this, EventArgs.Empty);
		}

		protected override void OnMouseDown(MouseEventArgs e) {
			_mouseDown = e.Button == MouseButtons.Left ? e.Location : Point.Empty;
			if (e.Button == MouseButtons.Right) {
				int index = IndexFromPoint(e.Location);
				// A right click on an item that is already selected leaves the selection as it is.
				// On an unselected item it first makes that item the only selected and focused
				// one.
				if (index >= 0 && !GetSelected(index)) {
					SetSelectedIndices(new[] { index });
					FocusedIndex = index;
				}
			}
			base.OnMouseDown(e);
		}

		protected override void OnMouseUp(MouseEventArgs e) {
			base.OnMouseUp(e);
			_mouseDown = Point.Empty;
			if (e.Button == MouseButtons.Right) {
				ShowContextMenu?.Invoke(this, EventArgs.Empty);
			}
		}

		protected override void OnMouseMove(MouseEventArgs e) {
			base.OnMouseMove(e);
			if (_mouseDown != Point.Empty && e.Button == MouseButtons.Left && SelectedIndicesCount > 0) {
				var drag = SystemInformation.DragSize;
				// A drag starts only once the pointer moves beyond the system drag size on either
				// axis. _mouseDown is then cleared, so one press raises StartDragDrop at most
				// once.
				if (Math.Abs(e.X - _mouseDown.X) > drag.Width || Math.Abs(e.Y - _mouseDown.Y) > drag.Height) {
					_mouseDown = Point.Empty;
					StartDragDrop?.Invoke(this, new HandledEventArgs());
				}
			}
		}

		protected override void OnKeyDown(KeyEventArgs e) {
			if (e.KeyCode == Keys.Apps || (e.KeyCode == Keys.F10 && e.Shift)) {
				ShowContextMenu?.Invoke(this, EventArgs.Empty);
				e.Handled = true;
			}
			base.OnKeyDown(e);
		}
	}
}
