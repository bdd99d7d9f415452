/*
 * The state an OpenID Connect sign-in carries through the identity provider and back: the
 * authentication session, the UI culture and where the sign-in was started. Encode makes it the URL
 * parameter "state"; Decode reads it back.
 */
using System;
using System.IO;
using RalviRio.Core;

internal sealed class OpenIdState
{
	public MSBinaryString SessionId { get; set; }

	public string ClientUICulture { get; set; }

	public AuthenticationContext Context { get; set; }

	public void Serialize(BinaryWriter writer)
	{
		BinaryStringWriter.MSWriteBinaryString(writer, SessionId);
		SerializationHelper.WriteString(writer, ClientUICulture);
		writer.Write((int)Context);
	}

	public static OpenIdState Deserialize(BinaryReader reader)
	{
		return new OpenIdState
		{
			SessionId = BinaryStringReader.MSReadBinaryString(reader, 4096),
			ClientUICulture = SerializationHelper.ReadString(reader),
			Context = (AuthenticationContext)reader.ReadInt32(),
		};
	}

	/// <summary>
	/// The state as URL-safe Base64 text.
	/// </summary>
	public string Encode()
	{
		using (MemoryStream stream = new MemoryStream())
		{
			Serialize(new BinaryWriter(stream));
			return Convert.ToBase64String(stream.ToArray()).TrimEnd('=').Replace('+', '-').Replace('/', '_');
		}
	}

	public static OpenIdState Decode(string encodedState)
	{
		if (encodedState == null)
		{
			throw new ArgumentNullException(nameof(encodedState));
		}

		string base64 = encodedState.Replace('-', '+').Replace('_', '/');
		base64 = base64.PadRight(base64.Length + (4 - base64.Length % 4) % 4, '=');
		using (MemoryStream stream = new MemoryStream(Convert.FromBase64String(base64)))
		{
			return Deserialize(new BinaryReader(stream));
		}
	}
}
