/*
 * The outcome of the identity provider's answer to an OpenID Connect sign-in
 * (ServiceHost.AuthenticationSessionAuthenticateOpenID, AuthenticationSessionOpenIDFailed): whether
 * it succeeded, and the web app address to send the browser back to, if any.
 */
using System.IO;

internal sealed class OpenIdAuthenticationResult
{
	public bool Succeeded { get; private set; }

	public string RedirectUrl { get; private set; }

	public static OpenIdAuthenticationResult Successful(string redirectUrl = null)
	{
		return new OpenIdAuthenticationResult { Succeeded = true, RedirectUrl = redirectUrl };
	}

	public static OpenIdAuthenticationResult Failed(string redirectUrl)
	{
		return new OpenIdAuthenticationResult { Succeeded = false, RedirectUrl = redirectUrl };
	}

	public void Serialize(BinaryWriter writer)
	{
		writer.Write(Succeeded);
		SerializationHelper.WriteString(writer, RedirectUrl);
	}

	public static OpenIdAuthenticationResult Deserialize(BinaryReader reader)
	{
		OpenIdAuthenticationResult result = new OpenIdAuthenticationResult();
		result.Succeeded = reader.ReadBoolean();
		result.RedirectUrl = SerializationHelper.ReadString(reader);
		return result;
	}
}
