/*
 * A user control that edits a ScheduledJob's JobSchedule. The cmbOccurs index picks the kind: 0
 * Once, 1 Interval, 2 Daily, 3 Weekly, 4 Monthly. Each kind has its own panel, and only the panel
 * of the chosen kind is shown, at pnlOnce's position. The Set* methods copy a schedule into the
 * controls and the Get* methods build a new schedule from them. The time zone is kept in
 * _timeZoneID. Job must be set before Schedule or Job is read, because every Get* method copies
 * Enabled from _job.JobSchedule.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

using Controls = RalviRio.Controls;

namespace RalviRio.Client.AdminTools
{
	public class JobScheduleScheduleEditor : Controls.MSUserControl, IJobSchedulerEditor
	{
		/// <summary>
		/// The time zones loaded from the server in the constructor; SetTimeZone uses them to show
		/// the display name.
		/// </summary>
		private TimeZoneCatalog _timeZones;
		/// <summary>
		/// Written into every schedule that is built; SetTimeZone replaces a null ID with the local
		/// zone's ID.
		/// </summary>
		private string _timeZoneID;
		/// <summary>
		/// Set through the Job setter. The Get* methods and btnTimeZoneSelect_Click read its
		/// JobSchedule.
		/// </summary>
		private ScheduledJob _job;

		private IContainer components;
		private FormLocalizer localizer;
		private Controls.MSLabel lblTimezone;
		private Controls.GroupLabel lblTask;
		private Panel pnlOnce;
		private Controls.MSDateTimePicker dtpOnceDate;
		private Controls.MSDateTimePicker dtpOnceTime;
		private Controls.MSLabel msLabel2;
		private Panel pnlDaily;
		private Controls.MSLabel msLabel5;
		private Controls.MSDateTimePicker dtpTriggerDailyTime;
		private Panel pnlWeekly;
		private Controls.MSDateTimePicker dtpTriggerWeeklyTime;
		private Controls.MSLabel msLabel8;
		private Panel pnlMonthly;
		private Controls.MSDateTimePicker dtpTriggerMonthlyTime;
		private Controls.MSLabel lblDaysOfMonth;
		private Controls.MSLabel lblPrefix;
		private ComboBox cmbOccurs;
		private Controls.MSLabel msLabel1;
		private Controls.MSLabel lblAtWeekly;
		private Controls.MSComboBox cmbWeekDays;
		private Controls.MSLabel msLabel3;
		private Panel pnlInterval;
		private Controls.MSLabel msLabel4;
		private Controls.MSComboBox cmbDayKind;
		private Controls.MSComboBox cmbDayValue;
		private Controls.MSButton btnTimeZoneSelect;
		private Controls.GroupLabel lblTimeZoneHeading;
		private Controls.MSComboBox cmbInterval;

		public JobScheduleScheduleEditor()
		{
			InitializeComponent();

			// The resource texts are applied before the designer check below, so the labels get
			// their texts in the designer too.
			localizer.Execute(GetType().Assembly);

			// In the self test or the designer the method stops here, so the combo boxes stay
			// empty and _timeZones stays null.
			if ((UiSelfTest.__UISelfTestContext)
				|| System.Diagnostics.Process.GetCurrentProcess().ProcessName == "devenv")
			{
				// Don't initialize when in designer mode.
				return;
			}

			// cmbDayKind: index 0 means any day, and indexes 1..7 are the DayNames from Sunday to
			// Saturday, so the weekday is the index minus 1. cmbWeekDays has no extra entry, so
			// its index equals the DayOfWeek value.
			cmbDayKind.Items.Add(StringResources.JobMonthlyDay);
			var dayNames = CultureInfo.CurrentUICulture.DateTimeFormat.DayNames.ToList();
			for (int i = 0; i < dayNames.Count; i++)
			{
				cmbWeekDays.Items.Add(dayNames[i]);
				cmbDayKind.Items.Add(dayNames[i]);
			}
			// cmbDayValue: indexes 0..3 are first to fourth, 4..30 are the day numbers 5..31, and
			// 31 is "last". The day of the month is the index plus 1, for example index 4 ("5")
			// gives 5.
			cmbDayValue.Items.Add(StringResources.JobMonthlyFirst);
			cmbDayValue.Items.Add(StringResources.JobMonthlySecond);
			cmbDayValue.Items.Add(StringResources.JobMonthlyThird);
			cmbDayValue.Items.Add(StringResources.JobMonthlyForth);

			for (int i = 5; i <= 31; i++)
			{
				cmbDayValue.Items.Add(i.ToString());
			}

			cmbDayValue.Items.Add(StringResources.JobMonthlyLast);

			dtpTriggerDailyTime.MakeTimePicker();
			dtpTriggerMonthlyTime.MakeTimePicker();
			dtpOnceTime.MakeTimePicker();
			dtpTriggerWeeklyTime.MakeTimePicker();

			_timeZones = ClientContext.Current.Intf.TimeZoneList();

			cmbOccurs.Items.Add(StringResources.JobOccursOnce);
			cmbOccurs.Items.Add(StringResources.JobOccursInterval);
			cmbOccurs.Items.Add(StringResources.JobOccursDaily);
			cmbOccurs.Items.Add(StringResources.JobOccursWeekly);
			cmbOccurs.Items.Add(StringResources.JobOccursMonthly);

			// Each entry is a Tuple: Item1 is the value that SelectedValue uses and Item2 is the
			// shown text.
			cmbInterval.DataSource = JobSchedule.GetIntervals().ToList();
			cmbInterval.ValueMember = nameof(Tuple<int, string>.Item1);
			cmbInterval.DisplayMember = nameof(Tuple<int, string>.Item2);

			var today = DateTime.Now.Date;
			// The start of the next full hour, for example 14:37 gives 15:00; after 23:00 it falls
			// on the next day.
			var nowPlusOne = today.AddHours(DateTime.Now.Hour + 1);

			dtpOnceDate.Value = nowPlusOne.Date;
			dtpOnceTime.Value = nowPlusOne;

			// The interval list starts at the listed entry nearest to 60.
			cmbInterval.SelectedItem = JobSchedule.GetIntervals().First(x => x.Item1 == JobSchedule.FindNearestInterval(60));

			dtpTriggerDailyTime.Enabled = true;
			dtpTriggerDailyTime.Value = nowPlusOne;

			dtpTriggerWeeklyTime.Value = nowPlusOne;
			dtpTriggerWeeklyTime.Enabled = true;
			// DayOfWeek counts from Sunday = 0, the same order as DayNames.
			cmbWeekDays.SelectedIndex = (int) DateTime.Today.DayOfWeek;

			dtpTriggerMonthlyTime.Value = nowPlusOne;
			dtpTriggerMonthlyTime.Enabled = true;
			cmbDayKind.SelectedIndex = 0;
			cmbDayValue.SelectedIndex = 0;
		}

		/// <summary>
		/// Rounds a stored interval to a listed entry so that it can be selected.
		/// </summary>
		private Tuple<int, string> FindNearestInterval(int interval)
		{
			int nearestValue = JobSchedule.FindNearestInterval(interval);

			return JobSchedule.GetIntervals().First(x => x.Item1 == nearestValue);
		}

		/// <summary>
		/// Rebuilds the schedule from the controls, keeps its Enabled flag and stores it in the
		/// same _job, which is then returned.
		/// </summary>
		public ScheduledJob Job
		{
			get
			{
				JobSchedule scheduleData = Schedule;
				scheduleData.Enabled = _job.JobSchedule.Enabled;
				_job.JobSchedule = scheduleData;

				return _job;
			}
			set
			{
				_job = value;
				Schedule = _job.JobSchedule;
			}
		}

		public char? ProfileType { get; set; }

		public JobSchedule Schedule
		{
			get
			{
				// If no kind is selected (-1), the default branch builds a daily schedule.
				switch (cmbOccurs.SelectedIndex)
				{
					case 0:
						return GetOnceSchedule();
					case 1:
						return GetIntervalSchedule();
					case 2:
						return GetDailySchedule();
					case 3:
						return GetWeeklySchedule();
					case 4:
						return GetMonthlySchedule();
					default:
						return GetDailySchedule();
				}
			}
			set
			{
				if (value == null)
				{
					return;
				}

				// The time zone is set first so the label shows it for every kind.
				SetTimeZone(value.TimeZoneID);

				switch (value.Kind)
				{
					case RalviRio.Common.Types.ScheduleKind.Once:
						SetOnceSchedule(value);
						break;
					case RalviRio.Common.Types.ScheduleKind.Interval:
						SetIntervalSchedule(value);
						break;
					case RalviRio.Common.Types.ScheduleKind.Weekly:
						SetWeeklySchedule(value);
						break;
					case RalviRio.Common.Types.ScheduleKind.Monthly:
						SetMonthlySchedule(value);
						break;
					// Daily, and any kind not named above, goes to the daily panel.
					default:
						SetDailySchedule(value);
						break;
				}
			}
		}

		private void SetTimeZone(string timeZoneID)
		{
			if (timeZoneID == null)
			{
				_timeZoneID = TimeZoneInfo.Local.Id;
			}
			else
			{
				_timeZoneID = timeZoneID;
			}

			lblTimezone.Text = _timeZones.FindTimeZoneById(_timeZoneID, true).DisplayName;
		}

		private void SetOnceSchedule(JobSchedule value)
		{
			cmbOccurs.SelectedIndex = 0;
			if (value.Date != null)
			{
				dtpOnceDate.Value = value.Date.Value.Date;
				// Only the hour and minute are kept, on a fixed date, because the picker shows
				// HH:mm; seconds are dropped.
				dtpOnceTime.Value = new DateTime(2000, 1, 1, value.Date.Value.Hour, value.Date.Value.Minute, 0, value.Date.Value.Kind);
			}
			else
			{
				dtpOnceDate.Value = DateTime.Now.Date;
				var dateTime = DateTime.Now.Date.AddHours(DateTime.Now.Hour + 1);
				TimeSpan timeSpan = dateTime.TimeOfDay;
				// With no stored date the picker shows today and the next full hour.
				dtpOnceTime.Value = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Unspecified).Add(timeSpan);
			}
		}

		private JobSchedule GetOnceSchedule()
		{
			var value = new JobSchedule
			{
				Kind = RalviRio.Common.Types.ScheduleKind.Once,
				TimeZoneID = _timeZoneID,
				Enabled = _job.JobSchedule.Enabled
			};

			DateTime dateOnly = dtpOnceDate.Value.Date;
			// Joins the date of one picker with the time of day of the other, for example day D
			// and 09:30 give D 09:30.
			DateTime dateTime = dateOnly.Add(dtpOnceTime.Value.TimeOfDay);

			// The kind is Unspecified, so the value is a clock time in _timeZoneID and is neither
			// local time nor UTC.
			value.Date = DateTime.SpecifyKind(dateTime, DateTimeKind.Unspecified);

			return value;
		}

		private void SetIntervalSchedule(JobSchedule value)
		{
			cmbOccurs.SelectedIndex = 1;

			if (value.Interval != null)
			{
				// The stored interval is rounded to a listed entry, which is then selected by its
				// Item1.
				Tuple<int, string> interval = FindNearestInterval(value.Interval.Value);
				cmbInterval.SelectedValue = interval.Item1;
			}
			else
			{
				cmbInterval.SelectedValue = 60;
			}
		}

		private JobSchedule GetIntervalSchedule()
		{
			var value = new JobSchedule
			{
				Kind = RalviRio.Common.Types.ScheduleKind.Interval,
				TimeZoneID = _timeZoneID,
				Enabled = _job.JobSchedule.Enabled
			};

			// SelectedItem is the interval Tuple; its Item1 becomes the schedule's interval.
			var interval = cmbInterval.SelectedItem as Tuple<int, string>;

			value.Interval = interval.Item1;

			return value;
		}

		private void SetDailySchedule(JobSchedule value)
		{
			cmbOccurs.SelectedIndex = 2;
			// A missing time falls back to the next full hour.
			TimeSpan timeSpan = value.Time ?? DateTime.Now.Date.AddHours(DateTime.Now.Hour + 1).TimeOfDay;
			dtpTriggerDailyTime.Value = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Unspecified).Add(timeSpan);
		}

		private JobSchedule GetDailySchedule()
		{
			return new JobSchedule
			{
				Kind = RalviRio.Common.Types.ScheduleKind.Daily,
				TimeZoneID = _timeZoneID,
				Enabled = _job.JobSchedule.Enabled,
				Time = dtpTriggerDailyTime.Value.TimeOfDay
			};
		}

		private void SetWeeklySchedule(JobSchedule value)
		{
			cmbOccurs.SelectedIndex = 3;

			if (value.DayOfWeek != null)
			{
				// Without a stored weekday the previous selection stays, which is today as set by
				// the constructor.
				cmbWeekDays.SelectedIndex = (int) value.DayOfWeek.Value;
			}

			TimeSpan timeSpan = value.Time ?? DateTime.Now.Date.AddHours(DateTime.Now.Hour + 1).TimeOfDay;

			dtpTriggerWeeklyTime.Value = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Unspecified).Add(timeSpan);
		}

		private JobSchedule GetWeeklySchedule()
		{
			var value = new JobSchedule
			{
				Kind = RalviRio.Common.Types.ScheduleKind.Weekly,
				TimeZoneID = _timeZoneID,
				Enabled = _job.JobSchedule.Enabled
			};

			// Empty text leaves DayOfWeek null; CheckValidity then reports the missing weekday.
			if (string.IsNullOrEmpty(cmbWeekDays.Text) == false)
			{
				value.DayOfWeek = (DayOfWeek) cmbWeekDays.SelectedIndex;
			}

			value.Time = dtpTriggerWeeklyTime.Value.TimeOfDay;

			return value;
		}

		private void SetMonthlySchedule(JobSchedule value)
		{
			cmbOccurs.SelectedIndex = 4;
			if (value.DayOfMonth == null)
			{
				// A null day of the month selects the last entry, "last".
				cmbDayValue.SelectedIndex = cmbDayValue.Items.Count - 1;
			}
			else
			{
				// The reverse of GetMonthlySchedule: DayOfMonth 1 gives index 0 ("first").
				cmbDayValue.SelectedIndex = value.DayOfMonth.Value - 1;
			}

			if (value.DayOfWeek == null)
			{
				cmbDayKind.SelectedIndex = 0;
			}
			else
			{
				// The +1 skips the "any day" entry, so Monday (1) gives index 2.
				cmbDayKind.SelectedIndex = ((int) value.DayOfWeek.Value) + 1;
			}

			TimeSpan timeSpan = value.Time ?? DateTime.Now.Date.AddHours(DateTime.Now.Hour + 1).TimeOfDay;
			dtpTriggerMonthlyTime.Value = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Unspecified).Add(timeSpan);
		}

		private JobSchedule GetMonthlySchedule()
		{
			var value = new JobSchedule
			{
				Kind = RalviRio.Common.Types.ScheduleKind.Monthly,
				TimeZoneID = _timeZoneID,
				Enabled = _job.JobSchedule.Enabled
			};

			// Index 31 ("last") leaves DayOfMonth null; for example index 9 gives 10.
			if (string.IsNullOrEmpty(cmbDayValue.Text) == false && cmbDayValue.SelectedIndex != 31)
			{
				value.DayOfMonth = cmbDayValue.SelectedIndex + 1;
			}

			// Index 0 ("any day") leaves DayOfWeek null.
			if (string.IsNullOrEmpty(cmbDayKind.Text) == false && cmbDayKind.SelectedIndex != 0)
			{
				value.DayOfWeek = (DayOfWeek) (cmbDayKind.SelectedIndex - 1);
			}

			value.Time = dtpTriggerMonthlyTime.Value.TimeOfDay;

			return value;
		}

		/// <summary>
		/// The chosen panel is moved to pnlOnce's position so that every kind shows in the same
		/// place, and the other panels are hidden.
		/// </summary>
		private void cmbOccurs_SelectedIndexChanged(object sender, EventArgs e)
		{
			switch (cmbOccurs.SelectedIndex)
			{
				case 1:
					pnlInterval.Location = pnlOnce.Location;
					break;
				case 2:
					pnlDaily.Location = pnlOnce.Location;
					break;
				case 3:
					pnlWeekly.Location = pnlOnce.Location;
					break;
				case 4:
					pnlMonthly.Location = pnlOnce.Location;
					break;

				case 0:
					break;
			}

			pnlOnce.Visible = (cmbOccurs.SelectedIndex == 0);
			pnlInterval.Visible = (cmbOccurs.SelectedIndex == 1);
			pnlDaily.Visible = (cmbOccurs.SelectedIndex == 2);
			pnlWeekly.Visible = (cmbOccurs.SelectedIndex == 3);
			pnlMonthly.Visible = (cmbOccurs.SelectedIndex == 4);
		}

		private void btnTimeZoneSelect_Click(object sender, EventArgs e)
		{
			// The dialog starts from the zone stored in _job. The chosen zone is written back to
			// _job and shown in the label.
			string timeZoneID = _job.JobSchedule.TimeZoneID;

			if (TimeZoneSelectionDialog.Show(this, ref timeZoneID))
			{
				_job.JobSchedule.TimeZoneID = timeZoneID;
				SetTimeZone(timeZoneID);
			}
		}

		/// <summary>
		/// The per-kind checks run only when the schedule reports itself invalid, and each shows
		/// the first problem found. If none of them applies, the result is true.
		/// </summary>
		public bool CheckValidity()
		{
			JobSchedule schedule = Schedule;

			if (!schedule.IsValid)
			{
				switch (cmbOccurs.SelectedIndex)
				{
					case 0: // once
						if (schedule.Date == null)
						{
							MessageReporter.Information(this, StringResources.JobSchedulerDlgDateMissing);
							return false;
						}
						break;
					case 1: // interval
						if (schedule.Interval == null)
						{
							MessageReporter.Information(this, StringResources.JobSchedulerDlgIntervalMissing);
							return false;
						}
						break;
					case 3: // weekly
						if (string.IsNullOrWhiteSpace(cmbWeekDays.Text))
						{
							MessageReporter.Information(this, StringResources.JobSchedulerDlgDayOfWeekMissing);
							return false;
						}
						if (schedule.Time == null)
						{
							MessageReporter.Information(this, StringResources.JobSchedulerDlgTimeMissing);
							return false;
						}
						break;
					case 4: // monthly
						if (string.IsNullOrWhiteSpace(cmbDayValue.Text))
						{
							MessageReporter.Information(this, StringResources.JobSchedulerDlgDailyMonthlyDayMissing);
							return false;
						}
						if (string.IsNullOrWhiteSpace(cmbDayKind.Text))
						{
							MessageReporter.Information(this, StringResources.JobSchedulerDlgDailyMonthlyMonthMissing);
							return false;
						}

						// A day number above 4 together with a weekday is refused, for example "5"
						// with Monday. "last" leaves DayOfMonth null and passes.
						if (schedule.DayOfMonth != null && schedule.DayOfMonth > 4 && schedule.DayOfWeek != null)
						{
							MessageReporter.Information(this, StringResources.JobSchedulerDlgInvalidMonthlyWeekDaySchedule);
							return false;
						}

						break;
					default: // daily
						if (schedule.Time == null)
						{
							MessageReporter.Information(this, StringResources.JobSchedulerDlgTimeMissing);
							return false;
						}
						break;
				}
			}

			return true;
		}

		/// <summary>
		/// components holds the localizer, so disposing it releases the localizer too.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer layout: the five kind panels are placed at different positions until
		/// cmbOccurs_SelectedIndexChanged moves the shown one. The localizer takes its texts from
		/// "RalviRio.Client.AdminTools.UI" under the "JobScheduleScheduleEditor_" prefix.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new Container();
			this.pnlOnce = new Panel();
			this.dtpOnceDate = new Controls.MSDateTimePicker();
			this.dtpOnceTime = new Controls.MSDateTimePicker();
			this.msLabel2 = new Controls.MSLabel();
			this.pnlWeekly = new Panel();
			this.cmbWeekDays = new Controls.MSComboBox();
			this.dtpTriggerWeeklyTime = new Controls.MSDateTimePicker();
			this.msLabel8 = new Controls.MSLabel();
			this.lblAtWeekly = new Controls.MSLabel();
			this.pnlDaily = new Panel();
			this.dtpTriggerDailyTime = new Controls.MSDateTimePicker();
			this.msLabel5 = new Controls.MSLabel();
			this.pnlMonthly = new Panel();
			this.cmbDayKind = new Controls.MSComboBox();
			this.cmbDayValue = new Controls.MSComboBox();
			this.dtpTriggerMonthlyTime = new Controls.MSDateTimePicker();
			this.lblDaysOfMonth = new Controls.MSLabel();
			this.msLabel3 = new Controls.MSLabel();
			this.cmbOccurs = new ComboBox();
			this.pnlInterval = new Panel();
			this.cmbInterval = new Controls.MSComboBox();
			this.msLabel4 = new Controls.MSLabel();
			this.lblTimeZoneHeading = new Controls.GroupLabel();
			this.btnTimeZoneSelect = new Controls.MSButton();
			this.lblPrefix = new Controls.MSLabel();
			this.lblTask = new Controls.GroupLabel();
			this.msLabel1 = new Controls.MSLabel();
			this.lblTimezone = new Controls.MSLabel();
			this.localizer = new FormLocalizer(this.components);
			this.pnlOnce.SuspendLayout();
			this.pnlWeekly.SuspendLayout();
			this.pnlDaily.SuspendLayout();
			this.pnlMonthly.SuspendLayout();
			this.pnlInterval.SuspendLayout();
			((ISupportInitialize)(this.localizer)).BeginInit();
			this.SuspendLayout();
			// 
			// pnlOnce
			// 
			this.pnlOnce.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.pnlOnce.Controls.Add(this.dtpOnceDate);
			this.pnlOnce.Controls.Add(this.dtpOnceTime);
			this.pnlOnce.Controls.Add(this.msLabel2);
			this.pnlOnce.Location = new Point(80, 99);
			this.pnlOnce.Name = "pnlOnce";
			this.localizer.SetPropertyName(this.pnlOnce, "");
			this.localizer.SetResourceName(this.pnlOnce, "");
			this.pnlOnce.Size = new Size(429, 36);
			this.pnlOnce.TabIndex = 1;
			this.pnlOnce.Visible = false;
			// 
			// dtpOnceDate
			// 
			this.dtpOnceDate.CustomFormat = "";
			this.dtpOnceDate.Format = DateTimePickerFormat.Custom;
			this.dtpOnceDate.Location = new Point(89, 8);
			this.dtpOnceDate.Name = "dtpOnceDate";
			this.localizer.SetPropertyName(this.dtpOnceDate, "");
			this.localizer.SetResourceName(this.dtpOnceDate, "");
			this.dtpOnceDate.ShowUpDown = true;
			this.dtpOnceDate.Size = new Size(81, 20);
			this.dtpOnceDate.TabIndex = 0;
			this.dtpOnceDate.Value = new DateTime(2014, 9, 16, 0, 0, 0, 0);
			// 
			// dtpOnceTime
			// 
			this.dtpOnceTime.CustomFormat = "HH:mm";
			this.dtpOnceTime.Format = DateTimePickerFormat.Custom;
			this.dtpOnceTime.Location = new Point(181, 8);
			this.dtpOnceTime.Name = "dtpOnceTime";
			this.localizer.SetPropertyName(this.dtpOnceTime, "");
			this.localizer.SetResourceName(this.dtpOnceTime, "");
			this.dtpOnceTime.ShowUpDown = true;
			this.dtpOnceTime.Size = new Size(81, 20);
			this.dtpOnceTime.TabIndex = 1;
			this.dtpOnceTime.Value = new DateTime(2014, 9, 16, 0, 0, 0, 0);
			// 
			// msLabel2
			// 
			this.msLabel2.AutoSize = true;
			this.msLabel2.Location = new Point(0, 11);
			this.msLabel2.Name = "msLabel2";
			this.localizer.SetPropertyName(this.msLabel2, "");
			this.localizer.SetResourceName(this.msLabel2, "JobOnceOn");
			this.msLabel2.Size = new Size(76, 13);
			this.msLabel2.TabIndex = 47;
			// 
			// pnlWeekly
			// 
			this.pnlWeekly.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.pnlWeekly.Controls.Add(this.cmbWeekDays);
			this.pnlWeekly.Controls.Add(this.dtpTriggerWeeklyTime);
			this.pnlWeekly.Controls.Add(this.msLabel8);
			this.pnlWeekly.Controls.Add(this.lblAtWeekly);
			this.pnlWeekly.Location = new Point(80, 322);
			this.pnlWeekly.Name = "pnlWeekly";
			this.localizer.SetPropertyName(this.pnlWeekly, "");
			this.localizer.SetResourceName(this.pnlWeekly, "");
			this.pnlWeekly.Size = new Size(429, 36);
			this.pnlWeekly.TabIndex = 4;
			this.pnlWeekly.Visible = false;
			// 
			// cmbWeekDays
			// 
			this.cmbWeekDays.DropDownStyle = ComboBoxStyle.DropDownList;
			this.cmbWeekDays.FormattingEnabled = true;
			this.cmbWeekDays.Location = new Point(89, 8);
			this.cmbWeekDays.Name = "cmbWeekDays";
			this.localizer.SetPropertyName(this.cmbWeekDays, "");
			this.localizer.SetResourceName(this.cmbWeekDays, "");
			this.cmbWeekDays.Size = new Size(81, 21);
			this.cmbWeekDays.TabIndex = 0;
			// 
			// dtpTriggerWeeklyTime
			// 
			this.dtpTriggerWeeklyTime.CustomFormat = "HH:mm";
			this.dtpTriggerWeeklyTime.Enabled = false;
			this.dtpTriggerWeeklyTime.Format = DateTimePickerFormat.Custom;
			this.dtpTriggerWeeklyTime.Location = new Point(199, 9);
			this.dtpTriggerWeeklyTime.Name = "dtpTriggerWeeklyTime";
			this.localizer.SetPropertyName(this.dtpTriggerWeeklyTime, "");
			this.localizer.SetResourceName(this.dtpTriggerWeeklyTime, "");
			this.dtpTriggerWeeklyTime.ShowUpDown = true;
			this.dtpTriggerWeeklyTime.Size = new Size(81, 20);
			this.dtpTriggerWeeklyTime.TabIndex = 1;
			this.dtpTriggerWeeklyTime.Value = new DateTime(2014, 9, 16, 0, 0, 0, 0);
			// 
			// msLabel8
			// 
			this.msLabel8.AutoSize = true;
			this.msLabel8.Location = new Point(0, 11);
			this.msLabel8.Name = "msLabel8";
			this.localizer.SetPropertyName(this.msLabel8, "");
			this.localizer.SetResourceName(this.msLabel8, "JobWeeklyWeekdays");
			this.msLabel8.Size = new Size(123, 13);
			this.msLabel8.TabIndex = 50;
			// 
			// lblAtWeekly
			// 
			this.lblAtWeekly.AutoSize = true;
			this.lblAtWeekly.Location = new Point(178, 12);
			this.lblAtWeekly.Name = "lblAtWeekly";
			this.localizer.SetPropertyName(this.lblAtWeekly, "");
			this.localizer.SetResourceName(this.lblAtWeekly, "JobWeeklyAt");
			this.lblAtWeekly.Size = new Size(82, 13);
			this.lblAtWeekly.TabIndex = 63;
			// 
			// pnlDaily
			// 
			this.pnlDaily.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.pnlDaily.Controls.Add(this.dtpTriggerDailyTime);
			this.pnlDaily.Controls.Add(this.msLabel5);
			this.pnlDaily.Location = new Point(80, 280);
			this.pnlDaily.Name = "pnlDaily";
			this.localizer.SetPropertyName(this.pnlDaily, "");
			this.localizer.SetResourceName(this.pnlDaily, "");
			this.pnlDaily.Size = new Size(429, 36);
			this.pnlDaily.TabIndex = 3;
			this.pnlDaily.Visible = false;
			// 
			// dtpTriggerDailyTime
			// 
			this.dtpTriggerDailyTime.CustomFormat = "HH:mm";
			this.dtpTriggerDailyTime.Format = DateTimePickerFormat.Custom;
			this.dtpTriggerDailyTime.Location = new Point(89, 8);
			this.dtpTriggerDailyTime.Name = "dtpTriggerDailyTime";
			this.localizer.SetPropertyName(this.dtpTriggerDailyTime, "");
			this.localizer.SetResourceName(this.dtpTriggerDailyTime, "");
			this.dtpTriggerDailyTime.ShowUpDown = true;
			this.dtpTriggerDailyTime.Size = new Size(81, 20);
			this.dtpTriggerDailyTime.TabIndex = 0;
			this.dtpTriggerDailyTime.Value = new DateTime(2014, 9, 16, 0, 0, 0, 0);
			// 
			// msLabel5
			// 
			this.msLabel5.AutoSize = true;
			this.msLabel5.Location = new Point(0, 11);
			this.msLabel5.Name = "msLabel5";
			this.localizer.SetPropertyName(this.msLabel5, "");
			this.localizer.SetResourceName(this.msLabel5, "JobTrigger");
			this.msLabel5.Size = new Size(69, 13);
			this.msLabel5.TabIndex = 57;
			// 
			// pnlMonthly
			// 
			this.pnlMonthly.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.pnlMonthly.Controls.Add(this.cmbDayKind);
			this.pnlMonthly.Controls.Add(this.cmbDayValue);
			this.pnlMonthly.Controls.Add(this.dtpTriggerMonthlyTime);
			this.pnlMonthly.Controls.Add(this.lblDaysOfMonth);
			this.pnlMonthly.Controls.Add(this.msLabel3);
			this.pnlMonthly.Location = new Point(80, 364);
			this.pnlMonthly.Name = "pnlMonthly";
			this.localizer.SetPropertyName(this.pnlMonthly, "");
			this.localizer.SetResourceName(this.pnlMonthly, "");
			this.pnlMonthly.Size = new Size(429, 38);
			this.pnlMonthly.TabIndex = 6;
			this.pnlMonthly.Visible = false;
			// 
			// cmbDayKind
			// 
			this.cmbDayKind.DropDownStyle = ComboBoxStyle.DropDownList;
			this.cmbDayKind.FormattingEnabled = true;
			this.cmbDayKind.Location = new Point(159, 8);
			this.cmbDayKind.Name = "cmbDayKind";
			this.localizer.SetPropertyName(this.cmbDayKind, "");
			this.localizer.SetResourceName(this.cmbDayKind, "");
			this.cmbDayKind.Size = new Size(81, 21);
			this.cmbDayKind.TabIndex = 1;
			// 
			// cmbDayValue
			// 
			this.cmbDayValue.DropDownStyle = ComboBoxStyle.DropDownList;
			this.cmbDayValue.FormattingEnabled = true;
			this.cmbDayValue.Location = new Point(89, 8);
			this.cmbDayValue.Name = "cmbDayValue";
			this.localizer.SetPropertyName(this.cmbDayValue, "");
			this.localizer.SetResourceName(this.cmbDayValue, "");
			this.cmbDayValue.Size = new Size(63, 21);
			this.cmbDayValue.TabIndex = 0;
			// 
			// dtpTriggerMonthlyTime
			// 
			this.dtpTriggerMonthlyTime.CustomFormat = "HH:mm";
			this.dtpTriggerMonthlyTime.Enabled = false;
			this.dtpTriggerMonthlyTime.Format = DateTimePickerFormat.Custom;
			this.dtpTriggerMonthlyTime.Location = new Point(269, 8);
			this.dtpTriggerMonthlyTime.Name = "dtpTriggerMonthlyTime";
			this.localizer.SetPropertyName(this.dtpTriggerMonthlyTime, "");
			this.localizer.SetResourceName(this.dtpTriggerMonthlyTime, "");
			this.dtpTriggerMonthlyTime.ShowUpDown = true;
			this.dtpTriggerMonthlyTime.Size = new Size(81, 20);
			this.dtpTriggerMonthlyTime.TabIndex = 2;
			this.dtpTriggerMonthlyTime.Value = new DateTime(2014, 9, 16, 0, 0, 0, 0);
			// 
			// lblDaysOfMonth
			// 
			this.lblDaysOfMonth.AutoSize = true;
			this.lblDaysOfMonth.Location = new Point(0, 11);
			this.lblDaysOfMonth.Name = "lblDaysOfMonth";
			this.localizer.SetPropertyName(this.lblDaysOfMonth, "");
			this.localizer.SetResourceName(this.lblDaysOfMonth, "JobMonthDays");
			this.lblDaysOfMonth.Size = new Size(90, 13);
			this.lblDaysOfMonth.TabIndex = 46;
			// 
			// msLabel3
			// 
			this.msLabel3.AutoSize = true;
			this.msLabel3.Location = new Point(248, 12);
			this.msLabel3.Name = "msLabel3";
			this.localizer.SetPropertyName(this.msLabel3, "");
			this.localizer.SetResourceName(this.msLabel3, "JobWeeklyAt");
			this.msLabel3.Size = new Size(82, 13);
			this.msLabel3.TabIndex = 64;
			// 
			// cmbOccurs
			// 
			this.cmbOccurs.DropDownStyle = ComboBoxStyle.DropDownList;
			this.cmbOccurs.FormattingEnabled = true;
			this.cmbOccurs.Location = new Point(169, 77);
			this.cmbOccurs.Name = "cmbOccurs";
			this.localizer.SetPropertyName(this.cmbOccurs, "");
			this.localizer.SetResourceName(this.cmbOccurs, "");
			this.cmbOccurs.Size = new Size(81, 21);
			this.cmbOccurs.TabIndex = 0;
			this.cmbOccurs.SelectedIndexChanged += new EventHandler(this.cmbOccurs_SelectedIndexChanged);
			// 
			// pnlInterval
			// 
			this.pnlInterval.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.pnlInterval.Controls.Add(this.cmbInterval);
			this.pnlInterval.Controls.Add(this.msLabel4);
			this.pnlInterval.Location = new Point(80, 236);
			this.pnlInterval.Name = "pnlInterval";
			this.localizer.SetPropertyName(this.pnlInterval, "");
			this.localizer.SetResourceName(this.pnlInterval, "");
			this.pnlInterval.Size = new Size(429, 36);
			this.pnlInterval.TabIndex = 2;
			this.pnlInterval.Visible = false;
			// 
			// cmbInterval
			// 
			this.cmbInterval.DropDownStyle = ComboBoxStyle.DropDownList;
			this.cmbInterval.FormattingEnabled = true;
			this.cmbInterval.Location = new Point(89, 8);
			this.cmbInterval.Name = "cmbInterval";
			this.localizer.SetPropertyName(this.cmbInterval, "");
			this.localizer.SetResourceName(this.cmbInterval, "");
			this.cmbInterval.Size = new Size(81, 21);
			this.cmbInterval.TabIndex = 0;
			// 
			// msLabel4
			// 
			this.msLabel4.AutoSize = true;
			this.msLabel4.Location = new Point(0, 11);
			this.msLabel4.Name = "msLabel4";
			this.localizer.SetPropertyName(this.msLabel4, "");
			this.localizer.SetResourceName(this.msLabel4, "JobTriggerInterval");
			this.msLabel4.Size = new Size(104, 13);
			this.msLabel4.TabIndex = 57;
			// 
			// lblTimeZoneHeading
			// 
			this.lblTimeZoneHeading.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.lblTimeZoneHeading.Font = new Font("Tahoma", 8.25F, FontStyle.Bold);
			this.lblTimeZoneHeading.Location = new Point(80, 141);
			this.lblTimeZoneHeading.Name = "lblTimeZoneHeading";
			this.localizer.SetPropertyName(this.lblTimeZoneHeading, "");
			this.localizer.SetResourceName(this.lblTimeZoneHeading, "JobTimeZoneTitle");
			this.lblTimeZoneHeading.Size = new Size(444, 20);
			this.lblTimeZoneHeading.TabIndex = 62;
			// 
			// btnTimeZoneSelect
			// 
			this.btnTimeZoneSelect.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.btnTimeZoneSelect.Location = new Point(472, 168);
			this.btnTimeZoneSelect.Name = "btnTimeZoneSelect";
			this.localizer.SetPropertyName(this.btnTimeZoneSelect, "");
			this.localizer.SetResourceName(this.btnTimeZoneSelect, "");
			this.btnTimeZoneSelect.Size = new Size(37, 23);
			this.btnTimeZoneSelect.TabIndex = 7;
			this.btnTimeZoneSelect.Text = "...";
			this.btnTimeZoneSelect.UseVisualStyleBackColor = true;
			this.btnTimeZoneSelect.Click += new EventHandler(this.btnTimeZoneSelect_Click);
			// 
			// lblPrefix
			// 
			this.lblPrefix.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.lblPrefix.Location = new Point(80, 40);
			this.lblPrefix.Name = "lblPrefix";
			this.localizer.SetPropertyName(this.lblPrefix, "");
			this.localizer.SetResourceName(this.lblPrefix, "Explanation");
			this.lblPrefix.Size = new Size(444, 28);
			this.lblPrefix.TabIndex = 57;
			// 
			// lblTask
			// 
			this.lblTask.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.lblTask.Font = new Font("Tahoma", 8.25F, FontStyle.Bold);
			this.lblTask.Location = new Point(80, 10);
			this.lblTask.Name = "lblTask";
			this.localizer.SetPropertyName(this.lblTask, "");
			this.localizer.SetResourceName(this.lblTask, "JobIntervalTitle");
			this.lblTask.Size = new Size(444, 20);
			this.lblTask.TabIndex = 48;
			// 
			// msLabel1
			// 
			this.msLabel1.AutoSize = true;
			this.msLabel1.Location = new Point(80, 80);
			this.msLabel1.Name = "msLabel1";
			this.localizer.SetPropertyName(this.msLabel1, "");
			this.localizer.SetResourceName(this.msLabel1, "Occurs");
			this.msLabel1.Size = new Size(53, 13);
			this.msLabel1.TabIndex = 59;
			// 
			// lblTimezone
			// 
			this.lblTimezone.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.lblTimezone.Location = new Point(80, 163);
			this.lblTimezone.Name = "lblTimezone";
			this.localizer.SetPropertyName(this.lblTimezone, "");
			this.localizer.SetResourceName(this.lblTimezone, "");
			this.lblTimezone.Size = new Size(367, 35);
			this.lblTimezone.TabIndex = 51;
			this.lblTimezone.Text = "[TimeZone]";
			this.lblTimezone.TextAlign = ContentAlignment.MiddleLeft;
			this.lblTimezone.UseMnemonic = false;
			// 
			// localizer
			// 
			this.localizer.ResourcePrefix = "JobScheduleScheduleEditor_";
			this.localizer.ResourceSource = "RalviRio.Client.AdminTools.UI";
			// 
			// JobScheduleScheduleEditor
			// 
			this.AutoScaleDimensions = new SizeF(96F, 96F);
			this.AutoScaleMode = AutoScaleMode.Dpi;
			this.Controls.Add(this.lblTimeZoneHeading);
			this.Controls.Add(this.btnTimeZoneSelect);
			this.Controls.Add(this.cmbOccurs);
			this.Controls.Add(this.lblPrefix);
			this.Controls.Add(this.pnlMonthly);
			this.Controls.Add(this.lblTask);
			this.Controls.Add(this.pnlInterval);
			this.Controls.Add(this.pnlDaily);
			this.Controls.Add(this.pnlWeekly);
			this.Controls.Add(this.pnlOnce);
			this.Controls.Add(this.msLabel1);
			this.Controls.Add(this.lblTimezone);
			this.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
			this.Name = "JobScheduleScheduleEditor";
			this.localizer.SetPropertyName(this, "");
			this.localizer.SetResourceName(this, "");
			this.Size = new Size(538, 509);
			this.pnlOnce.ResumeLayout(false);
			this.pnlOnce.PerformLayout();
			this.pnlWeekly.ResumeLayout(false);
			this.pnlWeekly.PerformLayout();
			this.pnlDaily.ResumeLayout(false);
			this.pnlDaily.PerformLayout();
			this.pnlMonthly.ResumeLayout(false);
			this.pnlMonthly.PerformLayout();
			this.pnlInterval.ResumeLayout(false);
			this.pnlInterval.PerformLayout();
			((ISupportInitialize)(this.localizer)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
