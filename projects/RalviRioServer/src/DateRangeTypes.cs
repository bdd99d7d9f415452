using RalviRio.Common.Types;

/// <summary>
/// The date ranges a status report may cover.
/// </summary>
internal static class DateRangeTypes
{
	public static readonly DateRangeType[] ValuesForStatusReports = DateRangeConverter.ValuesForStatusReports;
}
