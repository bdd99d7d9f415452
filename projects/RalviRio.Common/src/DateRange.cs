/*
 * A range of dates for reports and result lists (StatusReportSend, JobResultList, WorkerResultList):
 * a kind such as today or last month, or custom dates. Eval turns a kind into its dates in a time
 * zone, as UTC times from the first day (included) to the day after the last (excluded).
 * The client calls it DateRangeSpec and evaluates it in the local time zone.
 */
using System;
using System.Globalization;
using RalviRio.Common.Types;

public sealed class DateRange
{
	public DateRange()
	{
	}

	public DateRange(DateRangeType type)
	{
		Type = type;
	}

	public DateRange(DateTime fromIncluding, DateTime toExcluding)
	{
		Type = DateRangeType.Custom;
		FromIncluding = fromIncluding;
		ToExcluding = toExcluding;
	}

	public DateRangeType Type { get; set; }

	public DateTime FromIncluding { get; set; }

	public DateTime ToExcluding { get; set; }

	/// <summary>
	/// The word between the first and the last date of a range in a text.
	/// </summary>
	public static string GetToText()
	{
		return "to";
	}

	/// <summary>
	/// The dates of the range in the local time zone, as UTC times (utc) or as local times; custom dates are local.
	/// A range not specified takes in all dates.
	/// </summary>
	public DateRange Eval(bool utc)
	{
		if (Type == DateRangeType.NotSpecified)
		{
			return new DateRange(DateTime.MinValue, DateTime.MaxValue) { Type = DateRangeType.NotSpecified };
		}

		if (Type == DateRangeType.Custom)
		{
			return utc ? new DateRange(FromIncluding.ToUniversalTime(), ToExcluding.ToUniversalTime()) : new DateRange(FromIncluding, ToExcluding);
		}

		DateRange result = Eval(TimeZoneInfo.Local);
		if (!utc)
		{
			result.FromIncluding = result.FromIncluding.ToLocalTime();
			result.ToExcluding = result.ToExcluding.ToLocalTime();
		}
		return result;
	}

	public DateRange Eval(TimeZoneInfo timeZone)
	{
		if (Type == DateRangeType.Custom)
		{
			return new DateRange(FromIncluding, ToExcluding);
		}

		DateTime today = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, timeZone).Date;
		DayOfWeek firstDayOfWeek = CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
		DateTime thisWeek = today.AddDays(-(((int)today.DayOfWeek - (int)firstDayOfWeek + 7) % 7));
		DateTime thisMonth = new DateTime(today.Year, today.Month, 1);
		DateTime thisYear = new DateTime(today.Year, 1, 1);

		DateTime from;
		DateTime to;
		switch (Type)
		{
			case DateRangeType.Today:
				from = today;
				to = today.AddDays(1);
				break;
			case DateRangeType.Yesterday:
				from = today.AddDays(-1);
				to = today;
				break;
			case DateRangeType.ThisWeek:
				from = thisWeek;
				to = thisWeek.AddDays(7);
				break;
			case DateRangeType.LastWeek:
				from = thisWeek.AddDays(-7);
				to = thisWeek;
				break;
			case DateRangeType.ThisMonth:
				from = thisMonth;
				to = thisMonth.AddMonths(1);
				break;
			case DateRangeType.LastMonth:
				from = thisMonth.AddMonths(-1);
				to = thisMonth;
				break;
			case DateRangeType.ThisYear:
				from = thisYear;
				to = thisYear.AddYears(1);
				break;
			case DateRangeType.LastYear:
				from = thisYear.AddYears(-1);
				to = thisYear;
				break;
			default:
				throw new ArgumentOutOfRangeException(nameof(Type), Type, "The date range has no dates of its own.");
		}

		return new DateRange(TimeZoneInfo.ConvertTimeToUtc(from, timeZone), TimeZoneInfo.ConvertTimeToUtc(to, timeZone)) { Type = Type };
	}
}
