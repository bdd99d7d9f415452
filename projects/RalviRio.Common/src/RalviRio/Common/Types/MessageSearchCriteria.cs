using System;
using Newtonsoft.Json;

namespace RalviRio.Common.Types {

	/// <summary>
	/// A search of archived messages as the client, the web access and the retention policies give it to the server:
	/// the query text and where to look for it, folder, sender/recipient, message and archive date ranges, attachments,
	/// size and priority. Relative date ranges become UTC limits through EvaluateDateRange/EvaluateArchiveDateRange
	/// (the range is then EvaluatedUtc); saved searches are stored as SerializeAsString text.
	/// </summary>
	public class MessageSearchCriteria {

		public enum DateRangeEnum {
			NotSpecified = 0,
			All = NotSpecified,
			Unspecified = NotSpecified,
			Custom = 1,
			Today = 2,
			Yesterday = 3,
			ThisWeek = 4,
			LastWeek = 5,
			ThisMonth = 6,
			LastMonth = 7,
			ThisYear = 8,
			LastYear = 9,
			OlderThanRange = 10,
			NotOlderThanRange = 11,
			OlderThanDate = 12,
			NotOlderThanDate = 13,
			/// <summary>The From/To limits are UTC times (evaluated or given so).</summary>
			EvaluatedUtc = 14,
		}

		/// <summary>The highest DateRangeEnum value a user may choose (EvaluatedUtc is set by evaluation only).</summary>
		public const int DateRangeEnumLast = (int)DateRangeEnum.NotOlderThanDate;

		public enum PriorityEnum {
			NotSpecified = 0,
			All = NotSpecified,
			Low = 1,
			Normal = 2,
			High = 3,
		}

		public const int PriorityEnumLast = (int)PriorityEnum.High;

		/// <summary>A criterion a search page can be opened with.</summary>
		public enum Field {
			Folder,
		}

		public MessageSearchCriteria() {
		}

		/// <summary>
		/// The same criteria as the given ones (e.g. web access's SearchCriteria, the JSON form its search page posts).
		/// </summary>
		public MessageSearchCriteria(MessageSearchCriteria criteria) {
			if (criteria == null)
				throw new ArgumentNullException(nameof(criteria));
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

		public DateRangeEnum DateRange { get; set; }
		public DateTime DateRangeFrom { get; set; }
		public DateTime DateRangeTo { get; set; }
		public DateInterval DateInterval { get; set; } = DateInterval.None;
		public int? IntervalCount { get; set; }

		public DateRangeEnum ArchiveDateRange { get; set; }
		public DateTime ArchiveDateRangeFrom { get; set; }
		public DateTime ArchiveDateRangeTo { get; set; }
		public DateInterval ArchiveDateInterval { get; set; } = DateInterval.None;
		public int? ArchiveDateIntervalCount { get; set; }

		public bool? HasAttachments { get; set; }
		public long? SizeMin { get; set; }
		public long? SizeMax { get; set; }
		public PriorityEnum Priority { get; set; }

		// Working values of the search (not stored, not mapped).
		[JsonIgnore] public object __QueryParsed { get; set; }
		[JsonIgnore] public object __FromParsed { get; set; }
		[JsonIgnore] public object __ToParsed { get; set; }
		[JsonIgnore] public long? __UserFolderID { get; set; }
		[JsonIgnore] public long? __FolderID { get; set; }

		/// <summary>
		/// True when the search only lists a folder (no text, address, date, attachment, size or priority condition).
		/// </summary>
		[JsonIgnore]
		public bool IsFolderContentsQuery {
			get {
				return string.IsNullOrWhiteSpace(Query) && string.IsNullOrWhiteSpace(From) && string.IsNullOrWhiteSpace(To)
					&& DateRange == DateRangeEnum.NotSpecified && ArchiveDateRange == DateRangeEnum.NotSpecified
					&& HasAttachments == null && SizeMin == null && SizeMax == null && Priority == PriorityEnum.NotSpecified;
			}
		}

		public MessageSearchCriteria Clone() {
			return (MessageSearchCriteria)MemberwiseClone();
		}

		/// <summary>
		/// False where the criteria can't give a search: sizes negative or min above max, a range "older/not older than"
		/// without interval and count, a custom range ending before it starts.
		/// </summary>
		public bool IsValid() {
			if ((SizeMin < 0) || (SizeMax < 0) || (SizeMin > SizeMax))
				return false;
			return IsValidRange(DateRange, DateRangeFrom, DateRangeTo, DateInterval, IntervalCount)
				&& IsValidRange(ArchiveDateRange, ArchiveDateRangeFrom, ArchiveDateRangeTo, ArchiveDateInterval, ArchiveDateIntervalCount);
		}

		public void EvaluateDateRange(TimeZoneInfo timeZone) {
			DateTime from = DateRangeFrom, to = DateRangeTo;
			DateRange = Evaluate(DateRange, ref from, ref to, DateInterval, IntervalCount, timeZone);
			DateRangeFrom = from;
			DateRangeTo = to;
		}

		public void EvaluateArchiveDateRange(TimeZoneInfo timeZone) {
			DateTime from = ArchiveDateRangeFrom, to = ArchiveDateRangeTo;
			ArchiveDateRange = Evaluate(ArchiveDateRange, ref from, ref to, ArchiveDateInterval, ArchiveDateIntervalCount, timeZone);
			ArchiveDateRangeFrom = from;
			ArchiveDateRangeTo = to;
		}

		public string SerializeAsString() {
			return JsonConvert.SerializeObject(this);
		}

		public static MessageSearchCriteria Deserialize(string text) {
			return JsonConvert.DeserializeObject<MessageSearchCriteria>(text);
		}

		private static bool IsValidRange(DateRangeEnum range, DateTime from, DateTime to, DateInterval interval, int? count) {
			switch (range) {
				case DateRangeEnum.OlderThanRange:
				case DateRangeEnum.NotOlderThanRange:
					return interval != DateInterval.None && count >= 0;
				case DateRangeEnum.Custom:
				case DateRangeEnum.EvaluatedUtc:
					return from <= to;
				default:
					return (int)range >= 0 && range <= DateRangeEnum.EvaluatedUtc;
			}
		}

		/// <summary>
		/// The UTC limits of a range in the time zone: whole local days for the calendar ranges and the custom dates
		/// (From's day from its start, To's day to its end); "older than" ends, "not older than" starts at today's
		/// start minus the interval, or at the date given (the custom From). NotSpecified and EvaluatedUtc stay.
		/// </summary>
		private static DateRangeEnum Evaluate(DateRangeEnum range, ref DateTime from, ref DateTime to, DateInterval interval, int? count, TimeZoneInfo timeZone) {
			DateTime today = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, timeZone).Date;
			DateTime start, end;
			switch (range) {
				case DateRangeEnum.Custom: start = from.Date; end = to.Date.AddDays(1); break;
				case DateRangeEnum.Today: start = today; end = today.AddDays(1); break;
				case DateRangeEnum.Yesterday: start = today.AddDays(-1); end = today; break;
				case DateRangeEnum.ThisWeek: start = StartOfWeek(today); end = start.AddDays(7); break;
				case DateRangeEnum.LastWeek: end = StartOfWeek(today); start = end.AddDays(-7); break;
				case DateRangeEnum.ThisMonth: start = new DateTime(today.Year, today.Month, 1); end = start.AddMonths(1); break;
				case DateRangeEnum.LastMonth: end = new DateTime(today.Year, today.Month, 1); start = end.AddMonths(-1); break;
				case DateRangeEnum.ThisYear: start = new DateTime(today.Year, 1, 1); end = start.AddYears(1); break;
				case DateRangeEnum.LastYear: end = new DateTime(today.Year, 1, 1); start = end.AddYears(-1); break;
				case DateRangeEnum.OlderThanRange: start = DateTime.MinValue; end = Subtract(today, interval, count ?? 0); break;
				case DateRangeEnum.NotOlderThanRange: start = Subtract(today, interval, count ?? 0); end = DateTime.MaxValue; break;
				case DateRangeEnum.OlderThanDate: start = DateTime.MinValue; end = from.Date; break;
				case DateRangeEnum.NotOlderThanDate: start = from.Date; end = DateTime.MaxValue; break;
				default: return range;
			}
			from = start == DateTime.MinValue ? DateTime.SpecifyKind(DateTime.MinValue, DateTimeKind.Utc) : ToUtc(start, timeZone);
			to = end == DateTime.MaxValue ? DateTime.SpecifyKind(DateTime.MaxValue, DateTimeKind.Utc) : ToUtc(end, timeZone).AddTicks(-1);
			return DateRangeEnum.EvaluatedUtc;
		}

		private static DateTime StartOfWeek(DateTime day) {
			return day.AddDays(-(((int)day.DayOfWeek + 6) % 7));
		}

		private static DateTime Subtract(DateTime day, DateInterval interval, int count) {
			switch (interval) {
				case DateInterval.Week: return day.AddDays(-7 * count);
				case DateInterval.Month: return day.AddMonths(-count);
				case DateInterval.Year: return day.AddYears(-count);
				default: return day.AddDays(-count);
			}
		}

		private static DateTime ToUtc(DateTime local, TimeZoneInfo timeZone) {
			return TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(local, DateTimeKind.Unspecified), timeZone);
		}
	}
}
