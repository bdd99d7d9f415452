/*
 * REST search states; their implicit values 0 to 3 match Common.Search.AsyncSearchStatusEnum.
 */
namespace RalviRio.RestApi.Models
{
	using Newtonsoft.Json;
	using Newtonsoft.Json.Converters;

	[JsonConverter(typeof(StringEnumConverter))]
	internal enum AsyncSearchStatusEnum
	{
		Active,

		Finished,

		Cancelled,

		Failed,
	}
}
