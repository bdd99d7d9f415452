/*
 * REST date interval units with the same numbers, written to JSON by name.
 */
namespace RalviRio.RestApi.Models
{
	using Newtonsoft.Json;
	using Newtonsoft.Json.Converters;

	[JsonConverter(typeof(StringEnumConverter))]
	internal enum DateInterval
	{
		None = -1,
		Day = 0,
		Week = 1,
		Month = 2,
		Year = 3
	}
}
