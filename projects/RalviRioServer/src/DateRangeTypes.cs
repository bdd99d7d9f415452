using RalviRio.Common.Types;

/// <summary>
/// The date ranges a status report may cover.
/// </summary>
internal static class DateRangeTypes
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
}
