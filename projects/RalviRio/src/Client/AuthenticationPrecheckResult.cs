using RalviRio.Core;

/// <summary>
/// How a user signs in, as the server answers before the password is asked.
/// </summary>
internal sealed class AuthenticationPrecheckResult
{
    public AuthenticationPrecheckResult(OpenIdAuthenticationType authenticationType, string openIDRedirectUrl, MSBinaryString? authenticationSessionToken)
    {
        AuthenticationType = authenticationType;
        OpenIDRedirectUrl = openIDRedirectUrl;
        AuthenticationSessionToken = authenticationSessionToken;
    }

    /// <summary>
    /// Internal: with the server's password; otherwise at the OpenID provider.
    /// </summary>
    public OpenIdAuthenticationType AuthenticationType { get; }

    /// <summary>
    /// Where the browser signs the user in at the OpenID provider.
    /// </summary>
    public string OpenIDRedirectUrl { get; }

    /// <summary>
    /// The server's authentication session that waits for the OpenID sign-in.
    /// </summary>
    public MSBinaryString? AuthenticationSessionToken { get; }
}
