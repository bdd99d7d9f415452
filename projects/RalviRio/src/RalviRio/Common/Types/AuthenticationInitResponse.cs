namespace RalviRio.Common.Types {
	/// <summary>
	/// A value of the server's session contract (IRalviRioApi) as the client receives it: how a directory user signs in
	/// (internal password or OpenID Connect), for OpenID Connect the sign-in address and the authentication session to poll,
	/// or the error that stopped it.
	/// </summary>
	public class AuthenticationInitResponse {
		public OpenIdAuthenticationType AuthenticationType { get; set; }

		public string SigninUrl { get; set; }

		public RalviRio.Core.MSBinaryString? AuthenticationSessionID { get; set; }

		public string ErrorMessage { get; set; }
	}
}
