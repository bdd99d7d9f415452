using System;
using System.Windows.Forms;

namespace RalviRio.Controls {

	/// <summary>
	/// The client's date and time picker; MakeTimePicker turns it into a picker of the time of day.
	/// </summary>
	public class MSDateTimePicker : DateTimePicker {

		public void MakeTimePicker() {
			Format = DateTimePickerFormat.Time;
			ShowUpDown = true;
		}

		public TimeSpan GetTimeOfDay() {
			return new TimeSpan(Value.Hour, Value.Minute, 0);
		}

		public void SetTimeOfDay(TimeSpan time) {
			Value = DateTime.Today.Add(new TimeSpan(time.Hours, time.Minutes, 0));
		}
	}
}
