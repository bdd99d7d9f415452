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
		/// Whether the box has the flat look of the web pages.
		/// </summary>
		public bool ApplyWebStyle {
			get { return FlatStyle == FlatStyle.Flat; }
			set { FlatStyle = value ? FlatStyle.Flat : FlatStyle.Standard; }
		}

		/// <summary>
		/// The value (ValueMember) of the selected item.
		/// </summary>
		public T GetSelectedListItemValue<T>() {
			return (T)(SelectedValue ?? SelectedItem);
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
