using System.Text.RegularExpressions;
using RalviRio.Common.Types;

/// <summary>
/// The date ranges a status report may cover, their display text and the value of the SendStatusReport job's
/// --timespan argument (the range's name, which the server's SendStatusReport matches case-insensitively).
/// </summary>
internal static class DateRangeConverter
{
	public static readonly DateRangeType[] ValuesForStatusReports =
	{
		DateRangeType.Today,
		DateRangeType.Yesterday,
		DateRangeType.ThisWeek,
		DateRangeType.LastWeek,
		DateRangeType.ThisMonth,
		DateRangeType.LastMonth,
		DateRangeType.ThisYear,
		DateRangeType.LastYear
	};

	/// <summary>
	/// The range a new status report job covers: yesterday (a daily report of the day before; no value given).
	/// </summary>
	public const int StatusReportDefaultIndex = 1;

	/// <summary>
	/// The range's name as words ("LastWeek" → "Last week").
	/// </summary>
	public static string Format(DateRangeType range)
	{
		return Regex.Replace(range.ToString(), "([a-z])([A-Z])", m => m.Groups[1].Value + " " + m.Groups[2].Value.ToLowerInvariant());
	}

	public static string GetStatusReportParamValue(int index)
	{
		return ValuesForStatusReports[index].ToString().ToLowerInvariant();
	}
}
