namespace RalviRio.RestApi.Models
{
	/// <summary>
	/// AuthenticationSession state information
	/// </summary>
	internal sealed class AuthenticationSessionStateResponse
	{
		/// <summary>
		/// State of the AuthenticationSession
		/// </summary>
		public AuthenticationSessionStateEnum State
		{
			get;
			set;
		}

		/// <summary>
		/// Optional: Error that occurred while authenticating using OpenID Connect
		/// </summary>
		public string OpenIDError
		{
			get;
			set;
		}
	}
}
