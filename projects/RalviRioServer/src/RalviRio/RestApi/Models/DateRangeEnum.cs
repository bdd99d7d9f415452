/*
 * REST date ranges in DateRangeType's order, so the implicit values run 0 to 13 there too. They
 * are written to JSON by name.
 */
namespace RalviRio.RestApi.Models
{
	using Newtonsoft.Json;
	using Newtonsoft.Json.Converters;

	[JsonConverter(typeof(StringEnumConverter))]
	internal enum DateRangeEnum
	{
		NotSpecified = 0,
		Custom,
		Today,
		Yesterday,
		ThisWeek,
		LastWeek,
		ThisMonth,
		LastMonth,
		ThisYear,
		LastYear,

		OlderThanRange,

		NotOlderThanRange,

		OlderThanDate,

		NotOlderThanDate,
	}
}
