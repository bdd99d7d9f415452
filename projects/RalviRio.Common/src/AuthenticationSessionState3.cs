/*
 * Where a sign-in stands (ServiceHost.AuthenticationSessionState): unknown, in progress, failed with
 * the provider's error, or authenticated with the archive session it opened and its user.
 */
using System.IO;
using RalviRio.Common.Communication;
using RalviRio.Core;

public sealed class AuthenticationSessionState3
{
	public AuthenticationSessionState State { get; set; }

	public MSBinaryString? SessionID { get; set; }

	public string UserName { get; set; }

	public string OpenIDError { get; set; }

	public void Serialize(BinaryWriter writer)
	{
		writer.Write((int)State);
		writer.Write(SessionID.HasValue);
		if (SessionID.HasValue)
		{
			BinaryStringWriter.MSWriteBinaryString(writer, SessionID.Value);
		}
		SerializationHelper.WriteString(writer, UserName);
		SerializationHelper.WriteString(writer, OpenIDError);
	}

	public static AuthenticationSessionState3 Deserialize(BinaryReader reader)
	{
		AuthenticationSessionState3 state = new AuthenticationSessionState3();
		state.State = (AuthenticationSessionState)reader.ReadInt32();
		if (reader.ReadBoolean())
		{
			state.SessionID = BinaryStringReader.MSReadBinaryString(reader, 4096);
		}
		state.UserName = SerializationHelper.ReadString(reader);
		state.OpenIDError = SerializationHelper.ReadString(reader);
		return state;
	}
}
