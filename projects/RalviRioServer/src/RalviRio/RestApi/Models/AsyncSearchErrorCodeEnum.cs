/*
 * REST search error codes, written to JSON by name, with implicit values 0 to 2.
 */
namespace RalviRio.RestApi.Models
{
	using Newtonsoft.Json;
	using Newtonsoft.Json.Converters;

	[JsonConverter(typeof(StringEnumConverter))]
	internal enum AsyncSearchErrorCodeEnum
	{
		None,

		Unspecified,

		AccessDenied,
	}
}
