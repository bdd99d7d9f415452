/*
 * Authentication modes, Integrated or DirectoryService, written to JSON by name.
 */
namespace RalviRio.RestApi.Models
{
	using Newtonsoft.Json;
	using Newtonsoft.Json.Converters;

	[JsonConverter(typeof(StringEnumConverter))]
	internal enum AuthenticationMode
	{
		Integrated = 0,
		DirectoryService = 1,
	}
}
