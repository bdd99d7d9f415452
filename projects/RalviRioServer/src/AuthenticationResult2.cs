/*
 * The answer to an administrator's sign-in test for a user (DirectoryInitOpenIDAuthenticationTest):
 * how the user signs in, and for OpenID Connect the authentication session and the provider URL to
 * open, or the error that stopped the test.
 */
using RalviRio.Core;
using AuthenticationType2 = RalviRio.Common.Communication.AuthenticationSessionType;

internal sealed class AuthenticationResult2
{
	public AuthenticationType2 AuthenticationType { get; set; }

	public MSBinaryString? AuthenticationSessionID { get; set; }

	public string SigninUrl { get; set; }

	public string ErrorMessage { get; set; }
}
