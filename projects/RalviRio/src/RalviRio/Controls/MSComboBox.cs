using System.Windows.Forms;

namespace RalviRio.Controls {

	/// <summary>
	/// The client's combo box.
	/// </summary>
	public class MSComboBox : ComboBox {

		/// <summary>
		/// The grey hint shown while nothing is chosen.
		/// </summary>
		public string CueBanner { get; set; }

		/// <summary>
		/// The trimmed text, or null when it is empty.
		/// </summary>
		public string TextNormalized {
			get { return TextNormalizer.Normalize(Text); }
		}

		/// <summary>
		/// An owner-drawn box draws its items itself: the item's text (GetItemText) in the box's colours, the selected one
		/// highlighted; handlers of DrawItem draw after it.
		/// </summary>
		protected override void OnDrawItem(DrawItemEventArgs e) {
			e.DrawBackground();
			if (e.Index >= 0 && e.Index < Items.Count) {
				bool selected = (e.State & DrawItemState.Selected) == DrawItemState.Selected;
				TextRenderer.DrawText(e.Graphics, GetItemText(Items[e.Index]), e.Font ?? Font, e.Bounds,
					selected ? System.Drawing.SystemColors.HighlightText : ForeColor,
					TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
			}
			e.DrawFocusRectangle();
			base.OnDrawItem(e);
		}

		/// <summary>
		/// Whether the box has the flat look of the web pages.
		/// </summary>
		public bool ApplyWebStyle {
			get { return FlatStyle == FlatStyle.Flat; }
			set { FlatStyle = value ? FlatStyle.Flat : FlatStyle.Standard; }
		}

		/// <summary>
		/// The value of the selected item: a ComboItem's value, else the ValueMember's or the item itself.
		/// </summary>
		public T GetSelectedListItemValue<T>() {
			if (SelectedItem is ComboItem<T> item) {
				return item.Value;
			}
			return (T)(SelectedValue ?? SelectedItem);
		}

		/// <summary>
		/// Selects the item with the value (a ComboItem's value, the ValueMember's, or the item itself), else the item
		/// at defaultIndex (-1: none).
		/// </summary>
		public void SelectValue(object value, int defaultIndex) {
			for (int i = 0; i < Items.Count; i++) {
				object item = Items[i];
				var itemValue = item?.GetType().IsGenericType == true && item.GetType().GetGenericTypeDefinition() == typeof(ComboItem<>)
					? item.GetType().GetProperty("Value").GetValue(item)
					: !string.IsNullOrEmpty(ValueMember) ? FilterItemOnProperty(item, ValueMember) : item;
				if (Equals(itemValue, value)) {
					SelectedIndex = i;
					return;
				}
			}
			SelectedIndex = defaultIndex < Items.Count ? defaultIndex : -1;
		}

		/// <summary>
		/// Selects the item with the value (ValueMember), or the item itself.
		/// </summary>
		public void SelectValue(object value) {
			if (!string.IsNullOrEmpty(ValueMember)) {
				SelectedValue = value;
			} else {
				SelectedItem = value;
			}
		}
	}
}
