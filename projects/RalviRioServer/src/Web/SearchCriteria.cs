using System;
using RalviRio.Common.Types;

/// <summary>
/// The search criteria as web access hands them to the search result page's script (JSON) and the script posts them
/// back to start the search (UrlTemplates.SearchStart): the fields of MessageSearchCriteria, plus the time zone in
/// which its date ranges are meant (written from SearchResultHandler2 and SearchRequestHandler).
/// </summary>
internal sealed class SearchCriteria
{
	public SearchCriteria()
	{
	}

	public SearchCriteria(MessageSearchCriteria criteria)
	{
		if (criteria == null)
		{
			throw new ArgumentNullException(nameof(criteria));
		}

		Query = criteria.Query;
		QuerySubject = criteria.QuerySubject;
		QueryFromToCcBcc = criteria.QueryFromToCcBcc;
		QueryMessageBody = criteria.QueryMessageBody;
		QueryAttachments = criteria.QueryAttachments;
		QueryAttachmentContents = criteria.QueryAttachmentContents;
		From = criteria.From;
		To = criteria.To;
		Folder = criteria.Folder;
		FolderRecurse = criteria.FolderRecurse;
		FileGroupID = criteria.FileGroupID;
		DateRange = criteria.DateRange;
		DateRangeFrom = criteria.DateRangeFrom;
		DateRangeTo = criteria.DateRangeTo;
		DateInterval = criteria.DateInterval;
		IntervalCount = criteria.IntervalCount;
		ArchiveDateRange = criteria.ArchiveDateRange;
		ArchiveDateRangeFrom = criteria.ArchiveDateRangeFrom;
		ArchiveDateRangeTo = criteria.ArchiveDateRangeTo;
		ArchiveDateInterval = criteria.ArchiveDateInterval;
		ArchiveDateIntervalCount = criteria.ArchiveDateIntervalCount;
		HasAttachments = criteria.HasAttachments;
		SizeMin = criteria.SizeMin;
		SizeMax = criteria.SizeMax;
		Priority = criteria.Priority;
	}

	public string Query { get; set; }
	public bool QuerySubject { get; set; }
	public bool QueryFromToCcBcc { get; set; }
	public bool QueryMessageBody { get; set; }
	public bool QueryAttachments { get; set; }
	public bool QueryAttachmentContents { get; set; }
	public string From { get; set; }
	public string To { get; set; }
	public string Folder { get; set; }
	public bool FolderRecurse { get; set; }
	public int? FileGroupID { get; set; }
	public MessageSearchCriteria.DateRangeEnum DateRange { get; set; }
	public DateTime DateRangeFrom { get; set; }
	public DateTime DateRangeTo { get; set; }
	public DateInterval DateInterval { get; set; }
	public int? IntervalCount { get; set; }
	public MessageSearchCriteria.DateRangeEnum ArchiveDateRange { get; set; }
	public DateTime ArchiveDateRangeFrom { get; set; }
	public DateTime ArchiveDateRangeTo { get; set; }
	public DateInterval ArchiveDateInterval { get; set; }
	public int? ArchiveDateIntervalCount { get; set; }
	public bool? HasAttachments { get; set; }
	public long? SizeMin { get; set; }
	public long? SizeMax { get; set; }
	public MessageSearchCriteria.PriorityEnum Priority { get; set; }

	/// <summary>The time zone the date ranges are meant in ("$UTC" for UTC), as HandlerBase.GetTimeZoneInfo reads it.</summary>
	public string TimeZoneId { get; set; }
}
