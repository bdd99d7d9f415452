/*
 * A request to start a sign-in (ServiceHost.AuthenticationSessionCreate): the user, the client that
 * asks and, for OpenID Connect, where the web app wants the browser sent back to.
 */
using System.IO;

internal sealed class AuthenticationSessionRequest
{
	public string Username { get; set; }

	public string ClientCulture { get; set; }

	public string ClientUICulture { get; set; }

	public string ClientVersion { get; set; }

	public string UserAgent { get; set; }

	public string MachineName { get; set; }

	public string WebAppRedirectUrl { get; set; }

	public AuthenticationContext SessionContext { get; set; }

	/// <summary>
	/// Writes the seven strings, then SessionContext. Deserialize reads them back in the same
	/// order, so any new field must be added at the same spot in both methods.
	/// </summary>
	public void Serialize(BinaryWriter writer)
	{
		SerializationHelper.WriteString(writer, Username);
		SerializationHelper.WriteString(writer, ClientCulture);
		SerializationHelper.WriteString(writer, ClientUICulture);
		SerializationHelper.WriteString(writer, ClientVersion);
		SerializationHelper.WriteString(writer, UserAgent);
		SerializationHelper.WriteString(writer, MachineName);
		SerializationHelper.WriteString(writer, WebAppRedirectUrl);
		// The enum goes out as its Int32 value, and Deserialize casts it back without checking
		// that it is defined.
		writer.Write((int)SessionContext);
	}

	public static AuthenticationSessionRequest Deserialize(BinaryReader reader)
	{
		// An object initializer assigns in the order written, so each ReadString here consumes its
		// field in the sequence Serialize wrote them. Swapping two lines would swap their values.
		return new AuthenticationSessionRequest
		{
			Username = SerializationHelper.ReadString(reader),
			ClientCulture = SerializationHelper.ReadString(reader),
			ClientUICulture = SerializationHelper.ReadString(reader),
			ClientVersion = SerializationHelper.ReadString(reader),
			UserAgent = SerializationHelper.ReadString(reader),
			MachineName = SerializationHelper.ReadString(reader),
			WebAppRedirectUrl = SerializationHelper.ReadString(reader),
			SessionContext = (AuthenticationContext)reader.ReadInt32(),
		};
	}
}
