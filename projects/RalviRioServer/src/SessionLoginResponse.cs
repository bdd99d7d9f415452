/*
 * The answer to a log-in over RPC over HTTPS (RpcOverHttpHandler): the session opened, the user name
 * as the server knows it, whether a second factor is required and where its code was sent; or the
 * error that refused the log-in.
 */
using System;
using System.IO;
using RalviRio.Common.Interfaces;
using RalviRio.Core;

internal sealed class SessionLoginResponse
{
	public MSBinaryString? SessionID { get; private set; }

	public string UserName { get; private set; }

	public bool MfaCodeRequired { get; private set; }

	public string MfaCodeAddress { get; private set; }

	public Exception LoginException { get; private set; }

	public static SessionLoginResponse Succeeded(MSBinaryString sessionID, string userName, bool mfaCodeRequired, string mfaCodeAddress)
	{
		return new SessionLoginResponse { SessionID = sessionID, UserName = userName, MfaCodeRequired = mfaCodeRequired, MfaCodeAddress = mfaCodeAddress };
	}

	public static SessionLoginResponse Failed(Exception loginException)
	{
		return new SessionLoginResponse { LoginException = loginException ?? new ServerLoginFailedException() };
	}

	public void Serialize(BinaryWriter writer)
	{
		writer.Write(LoginException != null);
		if (LoginException != null)
		{
			ServerException.Serialize(writer, LoginException);
			return;
		}
		BinaryStringWriter.MSWriteBinaryString(writer, SessionID.Value);
		SerializationHelper.WriteString(writer, UserName);
		writer.Write(MfaCodeRequired);
		SerializationHelper.WriteString(writer, MfaCodeAddress);
	}

	public static SessionLoginResponse Deserialize(BinaryReader reader)
	{
		if (reader.ReadBoolean())
		{
			return Failed(ServerException.Deserialize(reader));
		}
		MSBinaryString sessionID = BinaryStringReader.MSReadBinaryString(reader, 4096);
		string userName = SerializationHelper.ReadString(reader);
		bool mfaCodeRequired = reader.ReadBoolean();
		string mfaCodeAddress = SerializationHelper.ReadString(reader);
		return Succeeded(sessionID, userName, mfaCodeRequired, mfaCodeAddress);
	}
}
