using System;
using System.Globalization;
using RalviRio.Common;
using RalviRio.Common.Types;

/// <summary>
/// Periods given as a number of days, weeks, months or years (retention policies, cut-off dates, how long results are
/// kept): added to a date, and written as text ("30:day", the form DeleteCondition writes its period in). The client
/// calls it DateIntervalFormatter.
/// </summary>
public static class DateCalculator
{
	public static DateTime DateAdd(DateInterval interval, int number, DateTime date)
	{
		switch (interval)
		{
			case DateInterval.Day:
				return date.AddDays(number);
			case DateInterval.Week:
				return date.AddDays(7.0 * number);
			case DateInterval.Month:
				return date.AddMonths(number);
			case DateInterval.Year:
				return date.AddYears(number);
			default:
				return date;
		}
	}

	public static string Serialize(DateInterval interval, int number)
	{
		return number.ToString(CultureInfo.InvariantCulture) + ":" + interval.ToString().ToLowerInvariant();
	}

	/// <summary>
	/// Reads what Serialize wrote; a text that is no such period gives DateInterval.None and 0.
	/// </summary>
	public static void Deserialize(string text, out DateInterval interval, out int number)
	{
		interval = DateInterval.None;
		number = 0;
		string[] parts = (text ?? string.Empty).Split(':');
		if (parts.Length == 2
			&& int.TryParse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out int n)
			&& Enum.TryParse(parts[1], true, out DateInterval i)
			&& Enum.IsDefined(typeof(DateInterval), i))
		{
			interval = i;
			number = n;
		}
	}

	/// <summary>
	/// The period for display; with a negative number only the interval's name (e.g. for a list to choose from).
	/// </summary>
	public static string Format(this DateInterval interval, int number)
	{
		return number < 0 ? SR.DateIntervalName(interval) : SR.DateIntervalPeriod(number, interval);
	}
}
