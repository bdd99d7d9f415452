/*
 * Holds an OpenID state token; unlike OpenIDCredentials it has no Required check.
 */
namespace RalviRio.RestApi.Models
{
	internal sealed class OpenIDStatePolling
	{
		public string OpenIDState
		{
			get;
			set;
		}
	}
}
