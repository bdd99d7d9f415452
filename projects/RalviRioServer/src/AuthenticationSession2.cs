/*
 * The answer to a sign-in request (ServiceHost.AuthenticationSessionCreate): the user signs in
 * internally (password or directory), or through OpenID Connect with the state and the provider URL
 * to send the browser to, or the request failed with the exception kept for the caller.
 */
using System;
using System.IO;
using RalviRio.Common.Communication;

/// <summary>
/// Every property has a private setter, so instances get their values only from the three factory
/// methods or from Deserialize, and each factory fills just the fields that fit its
/// AuthenticationType.
/// </summary>
internal sealed class AuthenticationSession2
{
	public AuthenticationSessionType AuthenticationType { get; private set; }

	public string UserName { get; private set; }

	public OpenIdState OpenIDState { get; private set; }

	public DateTime ValidUntil { get; private set; }

	public string OpenIDRedirectUrl { get; private set; }

	public Exception LoginException { get; private set; }

	/// <summary>
	/// OpenIDState, OpenIDRedirectUrl and LoginException stay null and ValidUntil stays
	/// default(DateTime), which Serialize still writes out.
	/// </summary>
	public static AuthenticationSession2 CreatedForInternalUser(string userName)
	{
		return new AuthenticationSession2 { AuthenticationType = AuthenticationSessionType.Internal, UserName = userName };
	}

	public static AuthenticationSession2 CreatedForOpenIDConnect(OpenIdState openIDState, DateTime validUntil, string userName, string openIDRedirectUrl)
	{
		return new AuthenticationSession2
		{
			AuthenticationType = AuthenticationSessionType.OpenIDConnect,
			OpenIDState = openIDState,
			ValidUntil = validUntil,
			UserName = userName,
			OpenIDRedirectUrl = openIDRedirectUrl,
		};
	}

	/// <summary>
	/// UserName stays null here. AuthenticationSessionType.None is what marks the failure, with the
	/// cause in LoginException.
	/// </summary>
	public static AuthenticationSession2 Failed(Exception loginException)
	{
		return new AuthenticationSession2 { AuthenticationType = AuthenticationSessionType.None, LoginException = loginException };
	}

	/// <summary>
	/// The write order must match Deserialize exactly: the type as Int32, the user name, a flag and
	/// then the state, ValidUntil as Int64, the redirect URL, and a flag and then the exception.
	/// Reordering either side would misread every later field.
	/// </summary>
	public void Serialize(BinaryWriter writer)
	{
		writer.Write((int)AuthenticationType);
		SerializationHelper.WriteString(writer, UserName);
		// The presence flag lets the reader know whether an OpenIdState follows, since the two
		// non-OpenID factories leave it null.
		writer.Write(OpenIDState != null);
		if (OpenIDState != null)
		{
			OpenIDState.Serialize(writer);
		}
		// ToBinary keeps the DateTime Kind, so FromBinary on the reading side restores it as UTC
		// or local.
		writer.Write(ValidUntil.ToBinary());
		SerializationHelper.WriteString(writer, OpenIDRedirectUrl);
		writer.Write(LoginException != null);
		if (LoginException != null)
		{
			ServerException.Serialize(writer, LoginException);
		}
	}

	public static AuthenticationSession2 Deserialize(BinaryReader reader)
	{
		AuthenticationSession2 session = new AuthenticationSession2();
		// The cast does not check the Int32, so an unknown number becomes an undefined enum value
		// instead of failing.
		session.AuthenticationType = (AuthenticationSessionType)reader.ReadInt32();
		session.UserName = SerializationHelper.ReadString(reader);
		if (reader.ReadBoolean())
		{
			session.OpenIDState = OpenIdState.Deserialize(reader);
		}
		session.ValidUntil = DateTime.FromBinary(reader.ReadInt64());
		session.OpenIDRedirectUrl = SerializationHelper.ReadString(reader);
		if (reader.ReadBoolean())
		{
			session.LoginException = ServerException.Deserialize(reader);
		}
		return session;
	}
}
