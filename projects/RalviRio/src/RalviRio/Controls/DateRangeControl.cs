using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using RalviRio.Common.Types;

namespace RalviRio.Controls {

	/// <summary>
	/// Picks a range of dates for the result and log pages: a kind (today, last week, …) from a list, or custom
	/// dates from two pickers. MustSpecify leaves "not specified" (all dates) out of the list.
	/// </summary>
	public class DateRangeControl : MSUserControl {

		private readonly ComboBox cmbType = new ComboBox();
		private readonly DateTimePicker dtpFrom = new DateTimePicker();
		private readonly DateTimePicker dtpTo = new DateTimePicker();
		private bool mustSpecify;

		public DateRangeControl() {
			cmbType.DropDownStyle = ComboBoxStyle.DropDownList;
			cmbType.Width = 130;
			dtpFrom.Format = DateTimePickerFormat.Short;
			dtpTo.Format = DateTimePickerFormat.Short;
			dtpFrom.Width = dtpTo.Width = 100;
			dtpFrom.Left = cmbType.Right + 6;
			dtpTo.Left = dtpFrom.Right + 6;
			Controls.Add(cmbType);
			Controls.Add(dtpFrom);
			Controls.Add(dtpTo);
			Size = new System.Drawing.Size(dtpTo.Right, Math.Max(cmbType.Height, dtpTo.Height)); // the list and both pickers, one line high
			FillTypes();
			cmbType.SelectedIndexChanged += (s, e) => UpdateCustomVisible();
			SetDateRange(null); // not specified, as a new search's criteria; the log pages set their own
		}

		public bool MustSpecify {
			get { return mustSpecify; }
			set {
				DateRange current = GetDateRange();
				mustSpecify = value;
				FillTypes();
				SetDateRange(current);
			}
		}

		public void SetDateRange(DateRange range) {
			DateRangeType type = range == null ? DateRangeType.NotSpecified : range.Type;
			if (type == DateRangeType.Custom) {
				dtpFrom.Value = range.FromIncluding.Date;
				dtpTo.Value = range.ToExcluding.Date.AddDays(-1);
			}
			var item = cmbType.Items.Cast<ComboItem<DateRangeType>>().FirstOrDefault(i => i.Value == type);
			cmbType.SelectedItem = item ?? cmbType.Items[0];
			UpdateCustomVisible();
		}

		/// <summary>
		/// The chosen range; custom dates run from the first day (included) to the day after the last (excluded).
		/// </summary>
		public DateRange GetDateRange() {
			var item = (ComboItem<DateRangeType>)cmbType.SelectedItem;
			DateRangeType type = item == null ? DateRangeType.NotSpecified : item.Value;
			if (type == DateRangeType.Custom) {
				return new DateRange(dtpFrom.Value.Date, dtpTo.Value.Date.AddDays(1));
			}
			return new DateRange(type);
		}

		private void FillTypes() {
			cmbType.Items.Clear();
			foreach (DateRangeType type in Enum.GetValues(typeof(DateRangeType))) {
				if ((type == DateRangeType.NotSpecified && mustSpecify) || type > DateRangeType.LastYear) {
					continue;
				}
				cmbType.Items.Add(new ComboItem<DateRangeType>(Regex.Replace(type.ToString(), "(?<=[a-z])(?=[A-Z])", " "), type));
			}
		}

		private void UpdateCustomVisible() {
			var item = (ComboItem<DateRangeType>)cmbType.SelectedItem;
			bool custom = item != null && item.Value == DateRangeType.Custom;
			dtpFrom.Visible = custom;
			dtpTo.Visible = custom;
		}
	}
}
