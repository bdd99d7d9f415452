using RalviRio.Common.Types;

/// <summary>
/// The search criteria as web access hands them to the search result page's script (JSON) and the script posts them
/// back to start the search (UrlTemplates.SearchStart): the criteria, plus the time zone in which their date ranges are
/// meant (SearchResultHandler2 and SearchRequestHandler write them).
/// </summary>
internal sealed class SearchCriteria : MessageSearchCriteria
{
	public SearchCriteria()
	{
	}

	public SearchCriteria(MessageSearchCriteria criteria)
		: base(criteria)
	{
	}

	/// <summary>The time zone the date ranges are meant in ("$UTC" for UTC), as HandlerBase.GetTimeZoneInfo reads it.</summary>
	public string TimeZoneId { get; set; }
}
