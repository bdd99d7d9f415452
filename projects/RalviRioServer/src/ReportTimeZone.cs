/*
 * A time zone a status report can be written in (TimeZoneList, StatusReportSend): kept by its ID and
 * display name, and turned back into the system's time zone.
 */
using System;

internal sealed class ReportTimeZone
{
	public ReportTimeZone()
	{
	}

	public ReportTimeZone(TimeZoneInfo timeZoneInfo)
	{
		if (timeZoneInfo == null)
		{
			throw new ArgumentNullException(nameof(timeZoneInfo));
		}

		ID = timeZoneInfo.Id;
		DisplayName = timeZoneInfo.DisplayName;
	}

	public string ID { get; set; }

	public string DisplayName { get; set; }

	public TimeZoneInfo ToTimeZoneInfo()
	{
		return TimeZoneInfo.FindSystemTimeZoneById(ID);
	}
}

/// <summary>
/// The time zones the server knows (TimeZoneList).
/// </summary>
internal sealed class TimeZoneList : System.Collections.Generic.List<ReportTimeZone>
{
}
