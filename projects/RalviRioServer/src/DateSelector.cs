using System;
using RalviRio.Common.Types;

/// <summary>
///   The date of an archived message a retention policy counts from: its archiving date or its own date (UTC).
/// </summary>
internal static class DateSelector
{
	public static DateTime SelectDate(ReferenceDateType referenceDateType, MessageArchiveInfo archiveInfo)
	{
		if (referenceDateType == ReferenceDateType.ArchiveDate)
		{
			return archiveInfo.ArcDateUtc;
		}
		return archiveInfo.DateUtc;
	}
}
