namespace RalviRio.RestApi.Models
{
	/// <summary>
	/// Authentication session
	/// </summary>
	internal sealed class AuthenticationSession
	{
		/// <summary>
		/// Optional: Type of authentication session
		/// </summary>
		public AuthenticationSessionTypeEnum AuthenticationSessionType
		{
			get;
			set;
		}

		/// <summary>
		/// Optional: OpenID Connect sign-in URL for external browser
		/// </summary>
		public string OpenIDSigninUrl
		{
			get;
			set;
		}

		/// <summary>
		/// Optional: OpenID Connect state token
		/// </summary>
		public string OpenIDState
		{
			get;
			set;
		}

		/// <summary>
		/// Create an 'internal' authentication session
		/// </summary>
		/// <returns></returns>
		public static AuthenticationSession Internal()
		{
			return new AuthenticationSession()
			{
				AuthenticationSessionType = AuthenticationSessionTypeEnum.Internal
			};
		}

		/// <summary>
		/// Create an 'OpenIDConnect' authentication session
		/// </summary>
		/// <param name="openIDSigninUrl"></param>
		/// <param name="openIDState"></param>
		/// <returns></returns>
		public static AuthenticationSession OpenIDConnect(string openIDSigninUrl, string openIDState = null)
		{
			return new AuthenticationSession()
			{
				AuthenticationSessionType = AuthenticationSessionTypeEnum.OpenIDConnect,
				OpenIDSigninUrl = openIDSigninUrl,
				OpenIDState = openIDState
			};
		}
	}
}
