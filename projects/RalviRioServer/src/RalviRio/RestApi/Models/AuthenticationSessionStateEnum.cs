/*
 * OpenID authentication session states, with NotFound at 0, written to JSON by name.
 */
namespace RalviRio.RestApi.Models
{
	using Newtonsoft.Json;
	using Newtonsoft.Json.Converters;

	[JsonConverter(typeof(StringEnumConverter))]
	internal enum AuthenticationSessionStateEnum
	{
		NotFound = 0,
		OpenIDConnectInProgress = 1,
		OpenIDConnectFailed = 2,
		OpenIDAuthenticated = 3
	}
}
