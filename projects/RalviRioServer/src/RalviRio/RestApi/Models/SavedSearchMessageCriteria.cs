/*
 * Extends MessageSearchCriteria with a DateRangeEnum, an optional interval count and a
 * DateInterval, for both the message date and the archive date.
 */
namespace RalviRio.RestApi.Models
{
	internal sealed class SavedSearchMessageCriteria : MessageSearchCriteria
	{
		public DateRangeEnum DateRange
		{
			get;
			set;
		}

		public int? IntervalCount
		{
			get;
			set;
		}

		public DateInterval DateInterval
		{
			get;
			set;
		}

		public DateRangeEnum ArchiveDateRange
		{
			get;
			set;
		}

		public int? ArchiveDateIntervalCount
		{
			get;
			set;
		}

		public DateInterval ArchiveDateInterval
		{
			get;
			set;
		}
	}
}
