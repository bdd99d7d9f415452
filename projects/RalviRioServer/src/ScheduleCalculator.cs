/*
 * Computes when a JobSchedule next fires after a given UTC instant, or the latest firing inside a
 * UTC window. Each static entry point builds a fresh calculator for one schedule, and the
 * constructor resolves the schedule's time zone. The private methods then convert the instant to
 * local time in that zone and find the next local occurrence by schedule kind (once, interval,
 * daily, weekly, monthly). A local time that falls in a daylight-saving gap is moved forward
 * before the result is converted back to UTC. The bounded variants step from one occurrence to the
 * next, and a null, disabled or invalid schedule yields null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

internal sealed class ScheduleCalculator
{

	#region Constructors

	/// <summary>
	/// The zone is looked up only for a present, valid schedule.
	/// TimeZoneInfo.FindSystemTimeZoneById throws when the ID is unknown on this machine, so in
	/// that case construction itself throws.
	/// </summary>
	private ScheduleCalculator(JobSchedule schedule)
	{
		_schedule = schedule;
		if (_schedule != null && _schedule.IsValid)
		{
			_timeZone = TimeZoneInfo.FindSystemTimeZoneById(_schedule.TimeZoneID);
		}
	}

	#endregion Constructors

	#region Properties
	/// <summary>
	/// This also needs the resolved zone, so it can only be true when the constructor's lookup ran.
	/// </summary>
	private bool IsValid { get { return _schedule != null && _schedule.IsValid && _timeZone != null; } }
	#endregion Properties

	#region Public Methods

	/// <summary>
	/// The list receives every occurrence in (afterUtc, beforeUtc] in time order, and the return
	/// value is the last of them. The list is never null, even when the schedule yields nothing.
	/// </summary>
	public static DateTime? NextScheduledTimeUtc(JobSchedule schedule, DateTime afterUtc, DateTime beforeUtc, out List<DateTime> missedScheduledDates)
	{
		return new ScheduleCalculator(schedule).GetNextScheduledTimeUtc(afterUtc, beforeUtc, out missedScheduledDates);
	}

	/// <summary>
	/// Returns the latest occurrence in (afterUtc, beforeUtc], or null when the first occurrence
	/// after afterUtc already lies past beforeUtc.
	/// </summary>
	public static DateTime? NextScheduledTimeUtc(JobSchedule schedule, DateTime afterUtc, DateTime beforeUtc)
	{
		return new ScheduleCalculator(schedule).GetNextScheduledTimeUtc(afterUtc, beforeUtc);
	}

	/// <summary>
	/// Returns only the first occurrence strictly after afterUtc.
	/// </summary>
	public static DateTime? NextScheduledTimeUtc(JobSchedule schedule, DateTime afterUtc)
	{
		return new ScheduleCalculator(schedule).GetNextScheduledTimeUtc(afterUtc);
	}

	#endregion Public Methods

	#region Private Methods

	private DateTime? GetNextScheduledTimeUtc(DateTime afterUtc)
	{
		// The UTC check runs before the null and enabled checks, so a non-UTC argument throws even
		// for a null schedule.
		CheckUtc(afterUtc, "afterUtc");

		if (_schedule == null)
		{
			return null;
		}
		if (!_schedule.Enabled)
		{
			return null;
		}
		if (!IsValid)
		{
			return null;
		}
		return GetNextScheduledTimeUtcUnchecked(afterUtc);
	}

	private DateTime? GetNextScheduledTimeUtc(DateTime afterUtc, DateTime beforeUtc)
	{
		CheckUtc(afterUtc, "afterUtc");
		CheckUtc(beforeUtc, "beforeUtc");
		if (_schedule == null)
		{
			return null;
		}
		if (!_schedule.Enabled)
		{
			return null;
		}
		if (!IsValid)
		{
			return null;
		}
		// Each pass asks for the next occurrence after the previous one. For example, with a daily
		// schedule at 09:00 in a UTC zone, afterUtc Mon 10:00 and beforeUtc Wed 12:00, the passes
		// yield Tue 09:00, Wed 09:00 and Thu 09:00. The loop stops at Thu, and Wed 09:00 is
		// returned.
		DateTime? date = new DateTime?(afterUtc);
		DateTime? lastValidDate = null;
		do
		{
			date = GetNextScheduledTimeUtcUnchecked(date.Value);
			if (date.HasValue && date.Value <= beforeUtc)
			{
				lastValidDate = date;
			}
		} while (date.HasValue && date.Value <= beforeUtc);
		return lastValidDate;
	}

	private DateTime? GetNextScheduledTimeUtc(DateTime afterUtc, DateTime beforeUtc, out List<DateTime> allScheduledDates)
	{
		CheckUtc(afterUtc, "afterUtc");
		CheckUtc(beforeUtc, "beforeUtc");
		// The list is assigned before the early returns, so callers get an empty list rather than
		// null on those paths.
		allScheduledDates = new List<DateTime>();
		if (_schedule == null)
		{
			return null;
		}
		if (!_schedule.Enabled)
		{
			return null;
		}
		if (!IsValid)
		{
			return null;
		}
		DateTime? date = new DateTime?(afterUtc);
		do
		{
			// When an occurrence is missing or lies past beforeUtc, the method returns from inside
			// the loop: it gives the last collected occurrence, or null when none was collected.
			date = GetNextScheduledTimeUtcUnchecked(date.Value);
			if (date.HasValue && date.Value <= beforeUtc)
			{
				allScheduledDates.Add(date.Value);
			}
			else
			{
				if (allScheduledDates.Count > 0)
				{
					return new DateTime?(allScheduledDates.Last());
				}
				return null;
			}
		} while (date.HasValue && date.Value <= beforeUtc);
		throw new Exception("Invalid Job Schedule");
	}

	private DateTime? GetNextScheduledTimeUtcUnchecked(DateTime afterUtc)
	{
		// An instant before the schedule's start is moved up to the start, so no occurrence before
		// StartDateUtc is produced.
		if (afterUtc < _schedule.StartDateUtc)
		{
			afterUtc = _schedule.StartDateUtc;
		}
		// This drops the sub-second part and adds 1 ms. For example, 10:00:00.730 becomes
		// 10:00:00.001, so an occurrence at exactly 10:00:00 counts as already past and the result
		// is strictly later.
		afterUtc = TruncateSeconds(afterUtc).AddSeconds(afterUtc.Second).AddMilliseconds(1.0);
		switch (_schedule.Kind)
		{
			case ScheduleKind.Once:
				return InternalGetOnce(afterUtc);
			case ScheduleKind.Interval:
				return InternalGetInterval(afterUtc);
			case ScheduleKind.Daily:
				return InternalGetDaily(afterUtc);
			case ScheduleKind.Weekly:
				return InternalGetWeekly(afterUtc);
			case ScheduleKind.Monthly:
				return InternalGetMonthly(afterUtc);
		}
		throw new Exception("Unknown Kind. Invalid Schedule!");
	}

	private DateTime? InternalGetOnce(DateTime afterUtc)
	{
		// The stored date is read as local time in the schedule's zone. Once that instant has
		// passed, every call returns null.
		DateTime result = TimeZoneInfo.ConvertTimeToUtc(_schedule.Date.Value, _timeZone);
		if (result > afterUtc)
		{
			return new DateTime?(result);
		}
		return null;
	}

	private DateTime? InternalGetInterval(DateTime afterUtc)
	{
		DateTime afterLocal = TimeZoneInfo.ConvertTimeFromUtc(afterUtc, _timeZone);
		// NextInterval moves to the next grid point of the interval within the local day. Whether
		// that lands on the next day is recorded before the gap correction, because the correction
		// keeps the calendar date.
		DateTime next = NextInterval(afterLocal, _schedule.Interval.Value, true);
		bool dayChanged = next.Date != afterLocal.Date;
		next = CorrectInvalidDate(next, _timeZone);
		DateTime nextUtc = TimeZoneInfo.ConvertTimeToUtc(next, _timeZone);
		if (!dayChanged)
		{
			// On the same day, a UTC gap of more than one interval can only come from a change of
			// UTC offset between the two local times. Whole intervals are taken off while the gap
			// exceeds one interval, so the result stays later than afterUtc.
			while ((nextUtc - afterUtc).TotalMinutes > _schedule.Interval.Value)
			{
				nextUtc = nextUtc.AddMinutes(-_schedule.Interval.Value);
			}
		}
		return new DateTime?(nextUtc);
	}

	private DateTime? InternalGetDaily(DateTime afterUtc)
	{
		DateTime afterLocal = TimeZoneInfo.ConvertTimeFromUtc(afterUtc, _timeZone);
		// NextDateDay picks today's or tomorrow's local occurrence; the gap correction and UTC
		// conversion then follow, as for the other kinds.
		return new DateTime?(TimeZoneInfo.ConvertTimeToUtc(CorrectInvalidDate(NextDateDay(afterLocal, _schedule.Time.Value), _timeZone), _timeZone));
	}

	private DateTime? InternalGetWeekly(DateTime afterUtc)
	{
		DateTime afterLocal = TimeZoneInfo.ConvertTimeFromUtc(afterUtc, _timeZone);
		return new DateTime?(TimeZoneInfo.ConvertTimeToUtc(CorrectInvalidDate(NextDateWeek(afterLocal, _schedule.DayOfWeek.Value, _schedule.Time.Value), _timeZone), _timeZone));
	}

	private DateTime? InternalGetMonthly(DateTime afterUtc)
	{
		DateTime afterLocal = TimeZoneInfo.ConvertTimeFromUtc(afterUtc, _timeZone);
		// The search starts at the first of afterLocal's month. The month's own occurrence may
		// still lie ahead, or the month may have none.
		DateTime exactDate = new DateTime(afterLocal.Year, afterLocal.Month, 1, 0, 0, 0, 0, DateTimeKind.Unspecified);
		DateTime? next = NextDateMonth(exactDate.Year, exactDate.Month, _schedule.DayOfMonth, _schedule.DayOfWeek, _schedule.Time.Value);
		// The loop moves month by month until a month has an occurrence at or after afterLocal. A
		// rule that matches no month, such as day 32, is cut off with an exception once the search
		// passes ten years beyond afterLocal.
		while (next == null || next.Value < afterLocal)
		{
			if (exactDate > afterLocal.AddYears(10))
			{
				throw new Exception("Invalid Schedule!");
			}
			exactDate = exactDate.AddMonths(1);
			next = NextDateMonth(exactDate.Year, exactDate.Month, _schedule.DayOfMonth, _schedule.DayOfWeek, _schedule.Time.Value);
		}
		if (next == null)
		{
			return next;
		}
		next = new DateTime?(CorrectInvalidDate(next.Value, _timeZone));
		return new DateTime?(TimeZoneInfo.ConvertTimeToUtc(next.Value, _timeZone));
	}

	/// <summary>
	/// There are four cases. With neither a day nor a weekday, it gives the month's last day. With
	/// a day only, it gives that day, or null if the month is too short (day 31 in April rolls into
	/// May). With a weekday only, it gives the last such weekday. With both, it gives the nth such
	/// weekday, or null when that spills into the next month, as a fifth Monday in a month with
	/// four does.
	/// </summary>
	private DateTime? NextDateMonth(int year, int month, int? day, DayOfWeek? dayOfWeek, TimeSpan newTime)
	{
		DateTime resultDate = new DateTime(year, month, 1, 0, 0, 0, 0, DateTimeKind.Unspecified);
		if (dayOfWeek == null)
		{
			if (day == null)
			{
				resultDate = resultDate.AddMonths(1).AddDays(-1.0);
			}
			else
			{
				resultDate = resultDate.AddDays(day.Value - 1);
				if (resultDate.Month != month)
				{
					return null;
				}
			}
		}
		else if (day == null)
		{
			// The code first finds the first target weekday on or after the 1st of the next month,
			// then steps back a week. For example, if the next month starts on a Wednesday and the
			// target is Friday, +2 days then -7 gives this month's last Friday.
			resultDate = resultDate.AddMonths(1);
			resultDate = resultDate.AddDays((dayOfWeek.Value < resultDate.DayOfWeek ? 7 : 0) + dayOfWeek.Value - resultDate.DayOfWeek);
			resultDate = resultDate.AddDays(-7.0);
		}
		else
		{
			resultDate = resultDate.AddDays((dayOfWeek.Value < resultDate.DayOfWeek ? 7 : 0) + dayOfWeek.Value - resultDate.DayOfWeek);
			resultDate = resultDate.AddDays((day.Value - 1) * 7);
			if (resultDate.Month != month)
			{
				return null;
			}
		}
		// Only hours, minutes and seconds of the schedule time are applied, so the milliseconds of
		// newTime are dropped.
		resultDate = new DateTime(resultDate.Year, resultDate.Month, resultDate.Day, newTime.Hours, newTime.Minutes, newTime.Seconds, resultDate.Kind);
		return new DateTime?(resultDate);
	}

	/// <summary>
	/// If today is the target day, the result is today at the given time, or a week later when that
	/// time has passed. Otherwise it jumps (7 + target − today) % 7 days ahead; for example,
	/// Wednesday (3) to Monday (1) is 5 days.
	/// </summary>
	private DateTime NextDateWeek(DateTime datetime, DayOfWeek dayOfWeek, TimeSpan newTime)
	{
		DateTime newDatetime = new DateTime(datetime.Year, datetime.Month, datetime.Day, newTime.Hours, newTime.Minutes, newTime.Seconds, datetime.Kind);
		if (newDatetime.DayOfWeek == dayOfWeek)
		{
			if (newDatetime >= datetime)
			{
				return newDatetime;
			}
			return newDatetime.AddDays(7.0);
		}
		else
		{
			int offset = (7 + (int)dayOfWeek - (int)newDatetime.DayOfWeek) % 7;
			return newDatetime.AddDays(offset);
		}
	}

	/// <summary>
	/// For example, for local 10:30 and a time of 09:00, today's 09:00 is earlier, so tomorrow
	/// 09:00 is returned. A time equal to datetime is kept.
	/// </summary>
	private DateTime NextDateDay(DateTime datetime, TimeSpan newTime)
	{
		DateTime newDatetime = new DateTime(datetime.Year, datetime.Month, datetime.Day, newTime.Hours, newTime.Minutes, newTime.Seconds, datetime.Kind);
		if (datetime > newDatetime)
		{
			return newDatetime.AddDays(1.0);
		}
		return newDatetime;
	}

	/// <summary>
	/// The time of day is truncated to whole minutes, rounded down to the grid and moved up one
	/// step. With interval 15, 10:07 becomes 600 + 15 = 615 minutes, which is 10:15. At 23:50 the
	/// result is 1440, so it returns the next midnight.
	/// </summary>
	private DateTime NextInterval(DateTime datetime, int interval, bool truncateEndOfDay)
	{
		int current = (int)datetime.TimeOfDay.TotalMinutes;
		current = current / interval * interval + interval;
		if (current >= 1440)
		{
			return datetime.Date.AddDays(1.0);
		}
		return datetime.Date.AddMinutes(current);
	}

	private static DateTime TruncateSeconds(DateTime date)
	{
		return new DateTime(date.Year, date.Month, date.Day, date.Hour, date.Minute, 0, date.Kind);
	}

	/// <summary>
	/// An Unspecified or Local kind is rejected as well, not only a Local one.
	/// </summary>
	private static void CheckUtc(DateTime date, string parameter)
	{
		if (date.Kind != DateTimeKind.Utc)
		{
			throw new ArgumentException("Date must be UTC.", parameter);
		}
	}

	/// <summary>
	/// TimeZoneInfo.ConvertTimeToUtc throws for a local time that does not exist, so gap times must
	/// be corrected before conversion. The rule covering the date supplies its transition time plus
	/// its daylight delta. For example, with a 02:00 transition and a 1 h delta, 02:30 becomes
	/// 03:00. With no covering rule, the date comes back unchanged.
	/// </summary>
	private static DateTime CorrectInvalidDate(DateTime date, TimeZoneInfo timeZone)
	{
		if (timeZone.IsInvalidTime(date))
		{
			TimeZoneInfo.AdjustmentRule entry = timeZone.GetAdjustmentRules().FirstOrDefault((TimeZoneInfo.AdjustmentRule x) => x.DateStart <= date && x.DateEnd >= date);
			if (entry != null)
			{
				TimeSpan time = entry.DaylightTransitionStart.TimeOfDay.TimeOfDay.Add(entry.DaylightDelta);
				return date.Date.Add(time);
			}
		}
		return date;
	}
	#endregion Private Methods

	#region Member Variables
	/// <summary>
	/// This stays null when the schedule is null or invalid; IsValid checks it before any
	/// calculation uses it.
	/// </summary>
	private TimeZoneInfo _timeZone;
	private JobSchedule _schedule;
	#endregion Member Variables
}
