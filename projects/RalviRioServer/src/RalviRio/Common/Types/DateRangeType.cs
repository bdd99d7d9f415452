/*
 * Date range choices, each with a camelCase XmlValue name. Only NotSpecified has an explicit value
 * (0), so the rest count up from Custom = 1 to NotOlderThanDate = 13. DateRangeEnum in the REST
 * models lists the members in the same order.
 */
namespace RalviRio.Common.Types
{
	internal enum DateRangeType
	{
		[XmlValue("notSpecified")]
		NotSpecified = 0,
		[XmlValue("custom")]
		Custom,
		[XmlValue("today")]
		Today,
		[XmlValue("yesterday")]
		Yesterday,
		[XmlValue("thisWeek")]
		ThisWeek,
		[XmlValue("lastWeek")]
		LastWeek,
		[XmlValue("thisMonth")]
		ThisMonth,
		[XmlValue("lastMonth")]
		LastMonth,
		[XmlValue("thisYear")]
		ThisYear,
		[XmlValue("lastYear")]
		LastYear,
		[XmlValue("olderThanRange")]
		OlderThanRange,
		[XmlValue("notOlderThanRange")]
		NotOlderThanRange,
		[XmlValue("olderThanDate")]
		OlderThanDate,
		[XmlValue("notOlderThanDate")]
		NotOlderThanDate,
	}
}
