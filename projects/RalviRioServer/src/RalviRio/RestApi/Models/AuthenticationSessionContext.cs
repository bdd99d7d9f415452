namespace RalviRio.RestApi.Models
{
	using Newtonsoft.Json;
	using Newtonsoft.Json.Converters;

	[JsonConverter(typeof(StringEnumConverter))]
	internal enum AuthenticationSessionContext
	{
		WebAccess = 0,
		OutlookAppWeb = 1,
		OutlookAppDesktop = 2,
		RestApi = 3, // the REST API's own clients (AuthenticationController)
	}
}
