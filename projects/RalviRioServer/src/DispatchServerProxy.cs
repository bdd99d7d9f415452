/*
 * Implements the management server interface on the client side: each call becomes a binary
 * request, which is passed with an operation name to a dispatch delegate, and the returned stream
 * is decoded. Each method writes its arguments into a new MSMemoryStream in a fixed order.
 * Optional objects are preceded by a boolean presence flag, and a null string array is written as
 * a length of -1. Every response is read starting with a boolean error flag. When that flag is
 * true, the rest of the response is decoded as a ServerException and thrown; otherwise the return
 * value and any ref or out values follow, in the order the other side wrote them.
 */
using System;
using System.IO;

using RalviRio.Common.Interfaces;
using RalviRio.Core;

#pragma warning disable CS1591

internal sealed class DispatchServerProxy : IManagementServer
{
	/// <summary>
	/// Receives the operation name and the filled request stream, and returns the response stream.
	/// Each caller disposes the response stream through a using block. The name strings passed by
	/// the methods below are the only thing that tells the receiving end which operation to decode.
	/// </summary>
	public delegate System.IO.Stream DispatchHandler(string method, System.IO.Stream requestStream);
	/// <summary>
	/// The class's only state. It is set once by the constructor and never reassigned here, so
	/// concurrent calls share nothing else.
	/// </summary>
	private DispatchHandler _dispatch;

	public DispatchServerProxy(DispatchHandler dispatch)
	{
		// Rejecting null once here means none of the interface methods need their own check before
		// calling _dispatch.
		if (dispatch == null) { throw new ArgumentNullException(nameof(dispatch)); }
		_dispatch = dispatch;
	}

	/// <summary>
	/// The request carries no arguments. The response holds only the error flag, so success means
	/// returning without an exception.
	/// </summary>
	void IManagementServer.Ping()
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter bw = new BinaryWriter(requestStream);

			// All reads from the response, including ref and out values, happen inside this using
			// block, before the stream is disposed.
			using (Stream responseStream = _dispatch("Ping", requestStream))
			{
				BinaryReader br = new BinaryReader(responseStream);
				// An error flag of true means the rest of the stream is a serialized
				// ServerException, so nothing else is read.
				if (br.ReadBoolean())
				{
					throw ServerException.Deserialize(br);
				}
			}
		}
	}

	ServiceStatus2 IManagementServer.GetServiceStatus()
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter bw = new BinaryWriter(requestStream);

			using (Stream responseStream = _dispatch("GetServiceStatus", requestStream))
			{
				BinaryReader br = new BinaryReader(responseStream);
				if (br.ReadBoolean())
				{
					throw ServerException.Deserialize(br);
				}
				// A false presence flag yields a null result rather than an exception.
				ServiceStatus2 rv_ = null;
				if (br.ReadBoolean())
				{
					rv_ = ServiceStatus2.Deserialize(br);
				}
				return rv_;
			}
		}
	}

	InstanceInfo[] IManagementServer.GetActiveInstances()
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter bw = new BinaryWriter(requestStream);

			using (Stream responseStream = _dispatch("GetActiveInstances", requestStream))
			{
				BinaryReader br = new BinaryReader(responseStream);
				if (br.ReadBoolean())
				{
					throw ServerException.Deserialize(br);
				}
				InstanceInfo[] rv_ = null;
				{
					// A length of -1 yields a null array and 0 an empty one. Each element then
					// carries its own presence flag. For example, a length of 2 followed by true,
					// an entry, then false gives a two-element array whose second slot is null.
					int length = br.ReadInt32();
					if (length != -1)
					{
						rv_ = new InstanceInfo[length];
						for (int i = 0; i < length; ++i)
						{
							if (br.ReadBoolean())
							{
								rv_[i] = InstanceInfo.Deserialize(br);
							}
							else
							{
								rv_[i] = null;
							}
						}
					}
				}
				return rv_;
			}
		}
	}

	void IManagementServer.CreateInstance(string instanceID, InstanceConfig config, string adminPassword)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter bw = new BinaryWriter(requestStream);
			// Arguments are written in declaration order: the ID, the flagged config, then the
			// password. The receiving end must read them in the same order.
			SerializationHelper.WriteString(bw, instanceID);
			// A null config is sent as a single false flag instead of an object, so the other side
			// can tell absence from an empty config.
			if (config != null)
			{
				bw.Write(true);
				config.Serialize(bw);
			}
			else
			{
				bw.Write(false);
			}
			SerializationHelper.WriteString(bw, adminPassword);

			using (Stream responseStream = _dispatch("CreateInstance", requestStream))
			{
				BinaryReader br = new BinaryReader(responseStream);
				if (br.ReadBoolean())
				{
					throw ServerException.Deserialize(br);
				}
			}
		}
	}

	void IManagementServer.ControlInstance(string instanceID, ServiceControlCode controlCode)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter bw = new BinaryWriter(requestStream);
			SerializationHelper.WriteString(bw, instanceID);
			// The control code travels as its int value, so both ends must agree on the enum's
			// numeric values.
			bw.Write((int)controlCode);

			using (Stream responseStream = _dispatch("ControlInstance", requestStream))
			{
				BinaryReader br = new BinaryReader(responseStream);
				if (br.ReadBoolean())
				{
					throw ServerException.Deserialize(br);
				}
			}
		}
	}

	void IManagementServer.LockInstance(string instanceID)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter bw = new BinaryWriter(requestStream);
			SerializationHelper.WriteString(bw, instanceID);

			using (Stream responseStream = _dispatch("LockInstance", requestStream))
			{
				BinaryReader br = new BinaryReader(responseStream);
				if (br.ReadBoolean())
				{
					throw ServerException.Deserialize(br);
				}
			}
		}
	}

	void IManagementServer.UnlockInstance(string instanceID)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter bw = new BinaryWriter(requestStream);
			SerializationHelper.WriteString(bw, instanceID);

			using (Stream responseStream = _dispatch("UnlockInstance", requestStream))
			{
				BinaryReader br = new BinaryReader(responseStream);
				if (br.ReadBoolean())
				{
					throw ServerException.Deserialize(br);
				}
			}
		}
	}

	void IManagementServer.FreezeInstances(string[] instanceIDs, bool isLongRunning)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter bw = new BinaryWriter(requestStream);
			// A null array is encoded as -1 and an empty one as 0 with no strings, which keeps the
			// two cases distinct. For example, {"a","b"} writes 2 followed by two strings.
			if (instanceIDs != null)
			{
				bw.Write(instanceIDs.Length);
				for (int i = 0; i < instanceIDs.Length; ++i)
				{
					SerializationHelper.WriteString(bw, instanceIDs[i]);
				}
			}
			else
			{
				bw.Write(-1);
			}
			// The flag comes after the whole array, so a reader must consume every string before
			// reading it.
			bw.Write(isLongRunning);

			using (Stream responseStream = _dispatch("FreezeInstances", requestStream))
			{
				BinaryReader br = new BinaryReader(responseStream);
				if (br.ReadBoolean())
				{
					throw ServerException.Deserialize(br);
				}
			}
		}
	}

	void IManagementServer.ThawInstances(string[] instanceIDs)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter bw = new BinaryWriter(requestStream);
			if (instanceIDs != null)
			{
				bw.Write(instanceIDs.Length);
				for (int i = 0; i < instanceIDs.Length; ++i)
				{
					SerializationHelper.WriteString(bw, instanceIDs[i]);
				}
			}
			else
			{
				bw.Write(-1);
			}

			using (Stream responseStream = _dispatch("ThawInstances", requestStream))
			{
				BinaryReader br = new BinaryReader(responseStream);
				if (br.ReadBoolean())
				{
					throw ServerException.Deserialize(br);
				}
			}
		}
	}

	/// <summary>
	/// userName is sent as it is and then replaced by the value the response carries, so the caller
	/// gets whatever name the other side returns. If a ServerException is thrown, the caller's
	/// variable keeps its old value.
	/// </summary>
	MSBinaryString? IManagementServer.Login(string instanceID, RemoteClientInfo remoteInfo, ref string userName, string password, string clientCulture, string clientUICulture, string userAgent, string machineName, string trustedDeviceToken, out bool mfaCodeRequired, out string mfaSecret)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter bw = new BinaryWriter(requestStream);
			SerializationHelper.WriteString(bw, instanceID);
			if (remoteInfo != null)
			{
				bw.Write(true);
				remoteInfo.Serialize(bw);
			}
			else
			{
				bw.Write(false);
			}
			SerializationHelper.WriteString(bw, userName);
			SerializationHelper.WriteString(bw, password);
			SerializationHelper.WriteString(bw, clientCulture);
			SerializationHelper.WriteString(bw, clientUICulture);
			SerializationHelper.WriteString(bw, userAgent);
			SerializationHelper.WriteString(bw, machineName);
			SerializationHelper.WriteString(bw, trustedDeviceToken);

			using (Stream responseStream = _dispatch("Login", requestStream))
			{
				BinaryReader br = new BinaryReader(responseStream);
				if (br.ReadBoolean())
				{
					throw ServerException.Deserialize(br);
				}
				MSBinaryString? rv_ = null;
				// The returned binary string is optional. A false flag makes the method return
				// null, and the trailing fields are still read.
				if (br.ReadBoolean())
				{
					rv_ = BinaryStringReader.MSReadBinaryString(br, 4096);
				}
				// After the return value come, in order: the user name, the MFA-required flag and
				// the MFA secret. All three are read even when the return value is null.
				userName = SerializationHelper.ReadString(br);
				mfaCodeRequired = br.ReadBoolean();
				mfaSecret = SerializationHelper.ReadString(br);
				return rv_;
			}
		}
	}

	bool IManagementServer.UnlockSessionWithMfaCode(string instanceID, RemoteClientInfo remoteInfo, MSBinaryString sessionID, string mfaCode, bool requestTrustedDeviceToken, out string trustedDeviceToken)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter bw = new BinaryWriter(requestStream);
			SerializationHelper.WriteString(bw, instanceID);
			if (remoteInfo != null)
			{
				bw.Write(true);
				remoteInfo.Serialize(bw);
			}
			else
			{
				bw.Write(false);
			}
			// The session ID is written without a presence flag, unlike the object arguments
			// above. Its encoding is left entirely to MSWriteBinaryString.
			BinaryStringWriter.MSWriteBinaryString(bw, sessionID);
			SerializationHelper.WriteString(bw, mfaCode);
			bw.Write(requestTrustedDeviceToken);

			using (Stream responseStream = _dispatch("UnlockSessionWithMfaCode", requestStream))
			{
				BinaryReader br = new BinaryReader(responseStream);
				if (br.ReadBoolean())
				{
					throw ServerException.Deserialize(br);
				}
				// The boolean result precedes the trusted-device token, and both are read on every
				// successful response.
				bool rv_ = br.ReadBoolean();
				trustedDeviceToken = SerializationHelper.ReadString(br);
				return rv_;
			}
		}
	}

	/// <summary>
	/// The caller's payload, requestStream_, is nested as one flagged field inside a new outer
	/// request alongside the routing data. It is not passed to _dispatch directly. The outer stream
	/// is the local requestStream, which is distinct from requestStream_.
	/// </summary>
	RalviRio.Core.MSMemoryStream IManagementServer.Invoke(string instanceID, RemoteClientInfo remoteInfo, MSBinaryString sessionID, string method_, RalviRio.Core.MSMemoryStream requestStream_)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter bw = new BinaryWriter(requestStream);
			SerializationHelper.WriteString(bw, instanceID);
			if (remoteInfo != null)
			{
				bw.Write(true);
				remoteInfo.Serialize(bw);
			}
			else
			{
				bw.Write(false);
			}
			BinaryStringWriter.MSWriteBinaryString(bw, sessionID);
			SerializationHelper.WriteString(bw, method_);
			// A null payload is sent as a false flag, so the other side can distinguish no payload
			// from an empty one.
			if (requestStream_ != null)
			{
				bw.Write(true);
				requestStream_.Serialize(bw);
			}
			else
			{
				bw.Write(false);
			}

			using (Stream responseStream = _dispatch("Invoke", requestStream))
			{
				BinaryReader br = new BinaryReader(responseStream);
				if (br.ReadBoolean())
				{
					throw ServerException.Deserialize(br);
				}
				// The response payload is nested the same way: a presence flag, then a serialized
				// MSMemoryStream. It is returned to the caller undisposed.
				RalviRio.Core.MSMemoryStream rv_ = null;
				if (br.ReadBoolean())
				{
					rv_ = RalviRio.Core.MSMemoryStream.Deserialize(br);
				}
				return rv_;
			}
		}
	}

	void IManagementServer.CreateDirectory(string path)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter bw = new BinaryWriter(requestStream);
			// Only the path is sent; the response carries nothing beyond the error flag.
			SerializationHelper.WriteString(bw, path);

			using (Stream responseStream = _dispatch("CreateDirectory", requestStream))
			{
				BinaryReader br = new BinaryReader(responseStream);
				if (br.ReadBoolean())
				{
					throw ServerException.Deserialize(br);
				}
			}
		}
	}

	DirectoryEntry[] IManagementServer.GetDirectories(string path)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter bw = new BinaryWriter(requestStream);
			SerializationHelper.WriteString(bw, path);

			using (Stream responseStream = _dispatch("GetDirectories", requestStream))
			{
				BinaryReader br = new BinaryReader(responseStream);
				if (br.ReadBoolean())
				{
					throw ServerException.Deserialize(br);
				}
				// Decoded exactly like GetActiveInstances: the length prefix with -1 meaning null,
				// then a per-element presence flag.
				DirectoryEntry[] rv_ = null;
				{
					int length = br.ReadInt32();
					if (length != -1)
					{
						rv_ = new DirectoryEntry[length];
						for (int i = 0; i < length; ++i)
						{
							if (br.ReadBoolean())
							{
								rv_[i] = DirectoryEntry.Deserialize(br);
							}
							else
							{
								rv_[i] = null;
							}
						}
					}
				}
				return rv_;
			}
		}
	}

	AuthenticationSession2 IManagementServer.AuthenticationSessionCreate(string instanceID, RemoteClientInfo remoteInfo, AuthenticationSessionRequest request)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter bw = new BinaryWriter(requestStream);
			// The ID is followed by two flagged objects, remoteInfo and then request. Either may
			// be null without affecting the other's position in the stream.
			SerializationHelper.WriteString(bw, instanceID);
			if (remoteInfo != null)
			{
				bw.Write(true);
				remoteInfo.Serialize(bw);
			}
			else
			{
				bw.Write(false);
			}
			if (request != null)
			{
				bw.Write(true);
				request.Serialize(bw);
			}
			else
			{
				bw.Write(false);
			}

			using (Stream responseStream = _dispatch("AuthenticationSessionCreate", requestStream))
			{
				BinaryReader br = new BinaryReader(responseStream);
				if (br.ReadBoolean())
				{
					throw ServerException.Deserialize(br);
				}
				// A false presence flag returns null, so callers must handle a missing session
				// even when no exception is thrown.
				AuthenticationSession2 rv_ = null;
				if (br.ReadBoolean())
				{
					rv_ = AuthenticationSession2.Deserialize(br);
				}
				return rv_;
			}
		}
	}

	OpenIdAuthenticationResult IManagementServer.AuthenticationSessionAuthenticateOpenID(string instanceID, MSBinaryString sessionId, string idToken, string authorizationCode)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter bw = new BinaryWriter(requestStream);
			SerializationHelper.WriteString(bw, instanceID);
			// The session ID goes before the two token strings. This is the same order as the
			// other OpenID calls, which differ only in the trailing strings.
			BinaryStringWriter.MSWriteBinaryString(bw, sessionId);
			SerializationHelper.WriteString(bw, idToken);
			SerializationHelper.WriteString(bw, authorizationCode);

			using (Stream responseStream = _dispatch("AuthenticationSessionAuthenticateOpenID", requestStream))
			{
				BinaryReader br = new BinaryReader(responseStream);
				if (br.ReadBoolean())
				{
					throw ServerException.Deserialize(br);
				}
				OpenIdAuthenticationResult rv_ = null;
				if (br.ReadBoolean())
				{
					rv_ = OpenIdAuthenticationResult.Deserialize(br);
				}
				return rv_;
			}
		}
	}

	OpenIdAuthenticationResult IManagementServer.AuthenticationSessionAuthenticateOpenIDFromCode(string instanceID, MSBinaryString sessionId, string code)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter bw = new BinaryWriter(requestStream);
			SerializationHelper.WriteString(bw, instanceID);
			BinaryStringWriter.MSWriteBinaryString(bw, sessionId);
			// Unlike the call above, a single code string follows the session ID.
			SerializationHelper.WriteString(bw, code);

			using (Stream responseStream = _dispatch("AuthenticationSessionAuthenticateOpenIDFromCode", requestStream))
			{
				BinaryReader br = new BinaryReader(responseStream);
				if (br.ReadBoolean())
				{
					throw ServerException.Deserialize(br);
				}
				OpenIdAuthenticationResult rv_ = null;
				if (br.ReadBoolean())
				{
					rv_ = OpenIdAuthenticationResult.Deserialize(br);
				}
				return rv_;
			}
		}
	}

	OpenIdAuthenticationResult IManagementServer.AuthenticationSessionOpenIDFailed(string instanceID, MSBinaryString sessionId, string error, string errorDescription)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter bw = new BinaryWriter(requestStream);
			SerializationHelper.WriteString(bw, instanceID);
			BinaryStringWriter.MSWriteBinaryString(bw, sessionId);
			// The error and its description are sent as plain strings, and the result is decoded
			// with the same presence-flag rule.
			SerializationHelper.WriteString(bw, error);
			SerializationHelper.WriteString(bw, errorDescription);

			using (Stream responseStream = _dispatch("AuthenticationSessionOpenIDFailed", requestStream))
			{
				BinaryReader br = new BinaryReader(responseStream);
				if (br.ReadBoolean())
				{
					throw ServerException.Deserialize(br);
				}
				OpenIdAuthenticationResult rv_ = null;
				if (br.ReadBoolean())
				{
					rv_ = OpenIdAuthenticationResult.Deserialize(br);
				}
				return rv_;
			}
		}
	}

	AuthenticationSessionState3 IManagementServer.AuthenticationSessionState(string instanceID, MSBinaryString sessionId, bool keepSession)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter bw = new BinaryWriter(requestStream);
			SerializationHelper.WriteString(bw, instanceID);
			BinaryStringWriter.MSWriteBinaryString(bw, sessionId);
			// keepSession is the last field, so it is written after the session ID.
			bw.Write(keepSession);

			using (Stream responseStream = _dispatch("AuthenticationSessionState", requestStream))
			{
				BinaryReader br = new BinaryReader(responseStream);
				if (br.ReadBoolean())
				{
					throw ServerException.Deserialize(br);
				}
				AuthenticationSessionState3 rv_ = null;
				if (br.ReadBoolean())
				{
					rv_ = AuthenticationSessionState3.Deserialize(br);
				}
				return rv_;
			}
		}
	}

	string IManagementServer.AuthenticationSessionGetProviderRedirect(string instanceID, OpenIdState openIDState)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter bw = new BinaryWriter(requestStream);
			SerializationHelper.WriteString(bw, instanceID);
			// The OpenID state is optional and flagged like the other objects.
			if (openIDState != null)
			{
				bw.Write(true);
				openIDState.Serialize(bw);
			}
			else
			{
				bw.Write(false);
			}

			using (Stream responseStream = _dispatch("AuthenticationSessionGetProviderRedirect", requestStream))
			{
				BinaryReader br = new BinaryReader(responseStream);
				if (br.ReadBoolean())
				{
					throw ServerException.Deserialize(br);
				}
				// The string is read directly with no extra presence flag; any null handling is
				// left to SerializationHelper.ReadString.
				return SerializationHelper.ReadString(br);
			}
		}
	}

	AuthenticationType2 IManagementServer.UserGetAuthenticationType(string instanceID, string username)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter bw = new BinaryWriter(requestStream);
			SerializationHelper.WriteString(bw, instanceID);
			SerializationHelper.WriteString(bw, username);

			using (Stream responseStream = _dispatch("UserGetAuthenticationType", requestStream))
			{
				BinaryReader br = new BinaryReader(responseStream);
				if (br.ReadBoolean())
				{
					throw ServerException.Deserialize(br);
				}
				// The int is cast without a range check, so an unknown number becomes an unnamed
				// enum value rather than an error.
				return (AuthenticationType2)br.ReadInt32();
			}
		}
	}

}
