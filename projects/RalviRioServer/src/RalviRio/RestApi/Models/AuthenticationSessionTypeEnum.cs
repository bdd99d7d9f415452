/*
 * Session types None, Internal and OpenIDConnect, with no JsonConverter attribute here.
 */
namespace RalviRio.RestApi.Models
{
	internal enum AuthenticationSessionTypeEnum
	{
		None = 0,
		Internal = 1,
		OpenIDConnect = 2,
	}
}
