/*
 * Turns a named remote call with binary-encoded arguments into a call on an IManagementServer,
 * then writes a binary-encoded reply. The dispatcher reads each method's arguments from the reader
 * in a fixed order and calls the implementation. The reply starts with one status bool: true
 * followed by a serialized exception when the call throws or the name is unknown, or false
 * followed by the return value and any ref or out values. Nullable objects are framed by a
 * presence bool, and arrays by an Int32 count where -1 stands for null. ContextBoundServer lets a
 * context-aware implementation sit behind this dispatcher by supplying one stored context to every
 * call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RalviRio.Common.Interfaces;

/// <summary>
/// Stateless: all per-call data lives in the reader, the writer and the implementation passed to
/// Invoke.
/// </summary>
internal static class ServerMethodDispatcher {
	
	/// <summary>
	/// The reader must be positioned at the first argument of the named method, and the client must
	/// read the reply fields in exactly the order written here. Exceptions thrown while reading
	/// arguments are not caught by the per-call handlers, so they leave this method before any
	/// reply byte is written.
	/// </summary>
	public static void Invoke(IManagementServer impl, string method, BinaryReader reader, BinaryWriter writer)  {
		switch (method) {
			case "Ping": {
				try {
					impl.Ping();
				}
				catch (Exception ex) {
					// A true flag marks failure; the serialized exception follows, and the return
					// skips the success flag so the reply carries exactly one status bool.
					writer.Write(true);
					ServerException.Serialize(writer, ex);
					return;
				}
				
				// Ping returns nothing, so a successful reply is just this single false.
				writer.Write(false);
			} break;
			
			case "GetServiceStatus": {
				ServiceStatus2 __result;
				try {
					__result = impl.GetServiceStatus();
				}
				catch (Exception ex) {
					writer.Write(true);
					ServerException.Serialize(writer, ex);
					return;
				}
				
				writer.Write(false);
				// A nullable object is sent as a presence bool before its payload: a status result
				// gives false, true, payload, while a null result gives false, false.
				if (__result != null) {
					writer.Write(true);
					__result.Serialize(writer);
				}
				else
					writer.Write(false);
			} break;
			
			case "GetActiveInstances": {
				InstanceInfo[] __result;
				try {
					__result = impl.GetActiveInstances();
				}
				catch (Exception ex) {
					writer.Write(true);
					ServerException.Serialize(writer, ex);
					return;
				}
				
				writer.Write(false);
				if (__result != null) {
					// The array is written as its Length and then one presence bool per element,
					// plus a payload for non-null elements. For example, two items with the second
					// null give false, 2, true, item, false, while a null array gives false, -1.
					writer.Write(__result.Length);
					for (int __i = 0; __i < __result.Length; __i++) {
						if (__result[__i] != null) {
							writer.Write(true);
							__result[__i].Serialize(writer);
						}
						else
							writer.Write(false);
					}
				}
				else
					writer.Write(-1);
			} break;
			
			case "CreateInstance": {
				string instanceID;
				InstanceConfig config;
				string adminPassword;
				
				// Read arguments.
				instanceID = SerializationHelper.ReadString(reader);
				// Config travels behind a presence bool, so it is read only when the flag is true;
				// otherwise the next bytes already belong to adminPassword.
				bool __hasValue = reader.ReadBoolean();
				if (__hasValue)
					config = InstanceConfig.Deserialize(reader);
				else
					config = null;
				// The password is read after config, so the client must write the fields in the
				// order instanceID, config flag and body, password.
				adminPassword = SerializationHelper.ReadString(reader);
				try {
					impl.CreateInstance(instanceID, config, adminPassword);
				}
				catch (Exception ex) {
					writer.Write(true);
					ServerException.Serialize(writer, ex);
					return;
				}
				
				writer.Write(false);
			} break;
			
			case "ControlInstance": {
				string instanceID;
				ServiceControlCode controlCode;
				
				// Read arguments.
				instanceID = SerializationHelper.ReadString(reader);
				// The control code arrives as a raw Int32 and is cast directly, so any integer
				// value reaches ControlInstance unchanged.
				controlCode = ((ServiceControlCode)reader.ReadInt32());
				try {
					impl.ControlInstance(instanceID, controlCode);
				}
				catch (Exception ex) {
					writer.Write(true);
					ServerException.Serialize(writer, ex);
					return;
				}
				
				writer.Write(false);
			} break;
			
			case "LockInstance": {
				string instanceID;
				
				// Read arguments.
				instanceID = SerializationHelper.ReadString(reader);
				try {
					impl.LockInstance(instanceID);
				}
				catch (Exception ex) {
					writer.Write(true);
					ServerException.Serialize(writer, ex);
					return;
				}
				
				writer.Write(false);
			} break;
			
			case "UnlockInstance": {
				string instanceID;
				
				// Read arguments.
				instanceID = SerializationHelper.ReadString(reader);
				try {
					impl.UnlockInstance(instanceID);
				}
				catch (Exception ex) {
					writer.Write(true);
					ServerException.Serialize(writer, ex);
					return;
				}
				
				writer.Write(false);
			} break;
			
			case "FreezeInstances": {
				string[] instanceIDs;
				bool isLongRunning;
				
				// Read arguments.
				int __length = reader.ReadInt32();
				// -1 means a null array. Any other count is read as that many strings: 3 is
				// followed by three strings, and 0 yields an empty array. A count below -1 also
				// yields an empty array because the loop never runs.
				if (__length != -1) {
					var __list = new List<string>();
					for (int __i = 0; __i < __length; __i++) {
						string __item;
						__item = SerializationHelper.ReadString(reader);
						__list.Add(__item);
					}
					instanceIDs = __list.ToArray();
				}
				else
					instanceIDs = null;
				// isLongRunning comes after the whole ID list, so the list must be fully consumed
				// before this read.
				isLongRunning = reader.ReadBoolean();
				try {
					impl.FreezeInstances(instanceIDs, isLongRunning);
				}
				catch (Exception ex) {
					writer.Write(true);
					ServerException.Serialize(writer, ex);
					return;
				}
				
				writer.Write(false);
			} break;
			
			case "ThawInstances": {
				string[] instanceIDs;
				
				// Read arguments.
				int __length = reader.ReadInt32();
				if (__length != -1) {
					var __list = new List<string>();
					for (int __i = 0; __i < __length; __i++) {
						string __item;
						__item = SerializationHelper.ReadString(reader);
						__list.Add(__item);
					}
					instanceIDs = __list.ToArray();
				}
				else
					instanceIDs = null;
				try {
					impl.ThawInstances(instanceIDs);
				}
				catch (Exception ex) {
					writer.Write(true);
					ServerException.Serialize(writer, ex);
					return;
				}
				
				writer.Write(false);
			} break;
			
			case "Login": {
				string instanceID;
				RemoteClientInfo remoteInfo;
				string userName;
				string password;
				string clientCulture;
				string clientUICulture;
				string userAgent;
				string machineName;
				string trustedDeviceToken;
				
				// Read arguments.
				instanceID = SerializationHelper.ReadString(reader);
				// RemoteClientInfo is optional and framed by a presence bool; the seven strings
				// that follow are read in the fixed order below.
				bool __hasValue = reader.ReadBoolean();
				if (__hasValue)
					remoteInfo = RemoteClientInfo.Deserialize(reader);
				else
					remoteInfo = null;
				userName = SerializationHelper.ReadString(reader);
				password = SerializationHelper.ReadString(reader);
				clientCulture = SerializationHelper.ReadString(reader);
				clientUICulture = SerializationHelper.ReadString(reader);
				userAgent = SerializationHelper.ReadString(reader);
				machineName = SerializationHelper.ReadString(reader);
				trustedDeviceToken = SerializationHelper.ReadString(reader);
				// The session result is a nullable value, so its HasValue state is what drives the
				// presence flag written after a successful call.
				RalviRio.Core.MSBinaryString? __result;
				bool mfaCodeRequired;
				string mfaSecret;
				try {
					__result = impl.Login(instanceID, remoteInfo, ref userName, password, clientCulture, clientUICulture, userAgent, machineName, trustedDeviceToken, out mfaCodeRequired, out mfaSecret);
				}
				catch (Exception ex) {
					writer.Write(true);
					ServerException.Serialize(writer, ex);
					return;
				}
				
				writer.Write(false);
				// A successful reply is false, then a presence bool and session string, then
				// userName, mfaCodeRequired and mfaSecret, in that order.
				if (__result.HasValue) {
					writer.Write(true);
					BinaryStringWriter.MSWriteBinaryString(writer, __result.Value);
				}
				else
					writer.Write(false);
				// userName is passed by ref, so the value sent back is whatever the implementation
				// left in it, which may differ from what the client sent.
				SerializationHelper.WriteString(writer, userName);
				writer.Write(mfaCodeRequired);
				SerializationHelper.WriteString(writer, mfaSecret);
			} break;
			
			case "UnlockSessionWithMfaCode": {
				string instanceID;
				RemoteClientInfo remoteInfo;
				RalviRio.Core.MSBinaryString sessionID;
				string mfaCode;
				bool requestTrustedDeviceToken;
				
				// Read arguments.
				instanceID = SerializationHelper.ReadString(reader);
				bool __hasValue = reader.ReadBoolean();
				if (__hasValue)
					remoteInfo = RemoteClientInfo.Deserialize(reader);
				else
					remoteInfo = null;
				// Each case that reads a session ID passes the same 4096 to MSReadBinaryString.
				sessionID = BinaryStringReader.MSReadBinaryString(reader, 4096);
				mfaCode = SerializationHelper.ReadString(reader);
				requestTrustedDeviceToken = reader.ReadBoolean();
				bool __result;
				string trustedDeviceToken;
				try {
					__result = impl.UnlockSessionWithMfaCode(instanceID, remoteInfo, sessionID, mfaCode, requestTrustedDeviceToken, out trustedDeviceToken);
				}
				catch (Exception ex) {
					writer.Write(true);
					ServerException.Serialize(writer, ex);
					return;
				}
				
				writer.Write(false);
				// The token is written after the bool result even when that result is false, so
				// the reply always has both fields.
				writer.Write(__result);
				SerializationHelper.WriteString(writer, trustedDeviceToken);
			} break;
			
			case "Invoke": {
				string instanceID;
				RemoteClientInfo remoteInfo;
				RalviRio.Core.MSBinaryString sessionID;
				string method_;
				RalviRio.Core.MSMemoryStream requestStream_;
				// __result starts as null so the finally block can dispose it even when reading or
				// the call fails before it is assigned.
				RalviRio.Core.MSMemoryStream __result = null;
				requestStream_ = null;
				// The outer try places the argument reads, the call and the reply inside the
				// finally's reach, so both streams are released on every path. This includes the
				// early return after a serialized exception.
				try {
					// Read arguments.
					instanceID = SerializationHelper.ReadString(reader);
					bool __hasValue = reader.ReadBoolean();
					if (__hasValue)
						remoteInfo = RemoteClientInfo.Deserialize(reader);
					else
						remoteInfo = null;
					sessionID = BinaryStringReader.MSReadBinaryString(reader, 4096);
					method_ = SerializationHelper.ReadString(reader);
					__hasValue = reader.ReadBoolean();
					if (__hasValue)
						requestStream_ = RalviRio.Core.MSMemoryStream.Deserialize(reader);
					else
						requestStream_ = null;
					try {
						__result = impl.Invoke(instanceID, remoteInfo, sessionID, method_, requestStream_);
					}
					catch (Exception ex) {
						writer.Write(true);
						ServerException.Serialize(writer, ex);
						return;
					}
					
					writer.Write(false);
					if (__result != null) {
						writer.Write(true);
						__result.Serialize(writer);
					}
					else
						writer.Write(false);
				}
				finally {
					// Disposal runs only after __result.Serialize has written the reply, so the
					// result stream must not be touched after this block. Both references are
					// passed by ref to DisposeHelper.SafeDisposeAndNull.
					DisposeHelper.SafeDisposeAndNull(ref __result);
					DisposeHelper.SafeDisposeAndNull(ref requestStream_);
				}
			} break;
			
			case "CreateDirectory": {
				string path;
				
				// Read arguments.
				path = SerializationHelper.ReadString(reader);
				try {
					impl.CreateDirectory(path);
				}
				catch (Exception ex) {
					writer.Write(true);
					ServerException.Serialize(writer, ex);
					return;
				}
				
				writer.Write(false);
			} break;
			
			case "GetDirectories": {
				string path;
				
				// Read arguments.
				path = SerializationHelper.ReadString(reader);
				DirectoryEntry[] __result;
				try {
					__result = impl.GetDirectories(path);
				}
				catch (Exception ex) {
					writer.Write(true);
					ServerException.Serialize(writer, ex);
					return;
				}
				
				writer.Write(false);
				// Directory entries use the same count-plus-presence-flag encoding as
				// GetActiveInstances, with -1 for a null array.
				if (__result != null) {
					writer.Write(__result.Length);
					for (int __i = 0; __i < __result.Length; __i++) {
						if (__result[__i] != null) {
							writer.Write(true);
							__result[__i].Serialize(writer);
						}
						else
							writer.Write(false);
					}
				}
				else
					writer.Write(-1);
			} break;
			
			case "AuthenticationSessionCreate": {
				string instanceID;
				RemoteClientInfo remoteInfo;
				AuthenticationSessionRequest request;
				// Read arguments.
				instanceID = SerializationHelper.ReadString(reader);
				bool __hasValue = reader.ReadBoolean();
				if (__hasValue)
					remoteInfo = RemoteClientInfo.Deserialize(reader);
				else
					remoteInfo = null;
				// __hasValue is reused for the second optional object; request is read only after
				// remoteInfo has been fully consumed.
				__hasValue = reader.ReadBoolean();
				if (__hasValue)
					request = AuthenticationSessionRequest.Deserialize(reader);
				else
					request = null;
				AuthenticationSession2 __result;
				try {
					__result = impl.AuthenticationSessionCreate(instanceID, remoteInfo, request);
				}
				catch (Exception ex) {
					writer.Write(true);
					ServerException.Serialize(writer, ex);
					return;
				}
				
				writer.Write(false);
				if (__result != null) {
					writer.Write(true);
					__result.Serialize(writer);
				}
				else
					writer.Write(false);
			} break;
			
			case "AuthenticationSessionAuthenticateOpenID": {
				string instanceID;
				RalviRio.Core.MSBinaryString sessionId;
				string idToken;
				string authorizationCode;
				// Read arguments.
				instanceID = SerializationHelper.ReadString(reader);
				// This session ID is read with the same MSReadBinaryString call and 4096 argument
				// as Login's follow-up calls.
				sessionId = BinaryStringReader.MSReadBinaryString(reader, 4096);
				idToken = SerializationHelper.ReadString(reader);
				authorizationCode = SerializationHelper.ReadString(reader);
				OpenIdAuthenticationResult __result;
				try {
					__result = impl.AuthenticationSessionAuthenticateOpenID(instanceID, sessionId, idToken, authorizationCode);
				}
				catch (Exception ex) {
					writer.Write(true);
					ServerException.Serialize(writer, ex);
					return;
				}
				
				writer.Write(false);
				// A null OpenID result is sent as a false presence flag rather than as an error.
				if (__result != null) {
					writer.Write(true);
					__result.Serialize(writer);
				}
				else
					writer.Write(false);
			} break;
			
			case "AuthenticationSessionAuthenticateOpenIDFromCode": {
				string instanceID;
				RalviRio.Core.MSBinaryString sessionId;
				string code;
				// Read arguments.
				instanceID = SerializationHelper.ReadString(reader);
				sessionId = BinaryStringReader.MSReadBinaryString(reader, 4096);
				// Only the code string follows the session ID; the reply uses the same
				// presence-flag encoding as the other OpenID calls.
				code = SerializationHelper.ReadString(reader);
				OpenIdAuthenticationResult __result;
				try {
					__result = impl.AuthenticationSessionAuthenticateOpenIDFromCode(instanceID, sessionId, code);
				}
				catch (Exception ex) {
					writer.Write(true);
					ServerException.Serialize(writer, ex);
					return;
				}
				
				writer.Write(false);
				if (__result != null) {
					writer.Write(true);
					__result.Serialize(writer);
				}
				else
					writer.Write(false);
			} break;
			
			case "AuthenticationSessionOpenIDFailed": {
				string instanceID;
				RalviRio.Core.MSBinaryString sessionId;
				string error;
				string errorDescription;
				// Read arguments.
				instanceID = SerializationHelper.ReadString(reader);
				sessionId = BinaryStringReader.MSReadBinaryString(reader, 4096);
				error = SerializationHelper.ReadString(reader);
				// Both error strings are passed through as read, and the call still returns an
				// OpenIdAuthenticationResult to be framed like the other OpenID replies.
				errorDescription = SerializationHelper.ReadString(reader);
				OpenIdAuthenticationResult __result;
				try {
					__result = impl.AuthenticationSessionOpenIDFailed(instanceID, sessionId, error, errorDescription);
				}
				catch (Exception ex) {
					writer.Write(true);
					ServerException.Serialize(writer, ex);
					return;
				}
				
				writer.Write(false);
				if (__result != null) {
					writer.Write(true);
					__result.Serialize(writer);
				}
				else
					writer.Write(false);
			} break;
			
			case "AuthenticationSessionState": {
				string instanceID;
				RalviRio.Core.MSBinaryString sessionId;
				bool keepSession;
				// Read arguments.
				instanceID = SerializationHelper.ReadString(reader);
				sessionId = BinaryStringReader.MSReadBinaryString(reader, 4096);
				// keepSession is the last argument and is read as a single bool.
				keepSession = reader.ReadBoolean();
				AuthenticationSessionState3 __result;
				try {
					__result = impl.AuthenticationSessionState(instanceID, sessionId, keepSession);
				}
				catch (Exception ex) {
					writer.Write(true);
					ServerException.Serialize(writer, ex);
					return;
				}
				
				writer.Write(false);
				if (__result != null) {
					writer.Write(true);
					__result.Serialize(writer);
				}
				else
					writer.Write(false);
			} break;
			
			case "AuthenticationSessionGetProviderRedirect": {
				string instanceID;
				OpenIdState openIDState;
				// Read arguments.
				instanceID = SerializationHelper.ReadString(reader);
				bool __hasValue = reader.ReadBoolean();
				if (__hasValue)
					openIDState = OpenIdState.Deserialize(reader);
				else
					openIDState = null;
				string __result;
				try {
					__result = impl.AuthenticationSessionGetProviderRedirect(instanceID, openIDState);
				}
				catch (Exception ex) {
					writer.Write(true);
					ServerException.Serialize(writer, ex);
					return;
				}
				
				writer.Write(false);
				// The redirect string is written by SerializationHelper.WriteString with no extra
				// presence bool, so null handling is left to that helper.
				SerializationHelper.WriteString(writer, __result);
			} break;
			
			case "UserGetAuthenticationType": {
				string instanceID;
				string username;
				// Read arguments.
				instanceID = SerializationHelper.ReadString(reader);
				username = SerializationHelper.ReadString(reader);
				AuthenticationType2 __result;
				try {
					__result = impl.UserGetAuthenticationType(instanceID, username);
				}
				catch (Exception ex) {
					writer.Write(true);
					ServerException.Serialize(writer, ex);
					return;
				}
				
				writer.Write(false);
				// The enum is sent as its Int32 value, so the client has to cast it back to
				// AuthenticationType2.
				writer.Write((int)__result);
			} break;
			
			default: {
				// An unknown name is reported as a failed call with a generic exception. Its
				// arguments are never read and remain in the reader.
				writer.Write(true);
				ServerException.Serialize(writer, new Exception("Server method not found."));
			} break;
		}
		
	}
	
}

/// <summary>
/// Adapts an IContextualManagementServer&lt;TContext&gt; to IManagementServer by passing the stored
/// context as the first argument of every call. This lets ServerMethodDispatcher drive a
/// context-aware implementation unchanged.
/// </summary>
internal sealed class ContextBoundServer<TContext> : IManagementServer {
	
		/// <summary>
		/// The wrapped implementation; every interface member forwards to it and returns its result
		/// or exception unchanged.
		/// </summary>
		private IContextualManagementServer<TContext> _impl;
		/// <summary>
		/// Set once in the constructor and passed to each forwarded call, so all calls through one
		/// instance share the same context.
		/// </summary>
		private TContext _context;
		
		/// <summary>
		/// Neither argument is checked; a null impl would surface only when the first member is
		/// called.
		/// </summary>
		public ContextBoundServer(IContextualManagementServer<TContext> impl, TContext context) {
			_impl = impl;
			_context = context;
		}
		
		void IManagementServer.Ping() {
			_impl.Ping(_context);
		}
		
		ServiceStatus2 IManagementServer.GetServiceStatus() {
			return _impl.GetServiceStatus(_context);
		}
		
		InstanceInfo[] IManagementServer.GetActiveInstances() {
			return _impl.GetActiveInstances(_context);
		}
		
		void IManagementServer.CreateInstance(string instanceID, InstanceConfig config, string adminPassword) {
			_impl.CreateInstance(_context, instanceID, config, adminPassword);
		}
		
		void IManagementServer.ControlInstance(string instanceID, ServiceControlCode controlCode) {
			_impl.ControlInstance(_context, instanceID, controlCode);
		}
		
		void IManagementServer.LockInstance(string instanceID) {
			_impl.LockInstance(_context, instanceID);
		}
		
		void IManagementServer.UnlockInstance(string instanceID) {
			_impl.UnlockInstance(_context, instanceID);
		}
		
		void IManagementServer.FreezeInstances(string[] instanceIDs, bool isLongRunning) {
			_impl.FreezeInstances(_context, instanceIDs, isLongRunning);
		}
		
		void IManagementServer.ThawInstances(string[] instanceIDs) {
			_impl.ThawInstances(_context, instanceIDs);
		}
		
		RalviRio.Core.MSBinaryString? IManagementServer.Login(string instanceID, RemoteClientInfo remoteInfo, ref string userName, string password, string clientCulture, string clientUICulture, string userAgent, string machineName, string trustedDeviceToken, out bool mfaCodeRequired, out string mfaSecret) {
			// The ref and out parameters are forwarded directly, so values set by the contextual
			// implementation reach the dispatcher, which then writes them to the reply.
			return _impl.Login(_context, instanceID, remoteInfo, ref userName, password, clientCulture, clientUICulture, userAgent, machineName, trustedDeviceToken, out mfaCodeRequired, out mfaSecret);
		}
		
		bool IManagementServer.UnlockSessionWithMfaCode(string instanceID, RemoteClientInfo remoteInfo, RalviRio.Core.MSBinaryString sessionID, string mfaCode, bool requestTrustedDeviceToken, out string trustedDeviceToken) {
			return _impl.UnlockSessionWithMfaCode(_context, instanceID, remoteInfo, sessionID, mfaCode, requestTrustedDeviceToken, out trustedDeviceToken);
		}
		
		RalviRio.Core.MSMemoryStream IManagementServer.Invoke(string instanceID, RemoteClientInfo remoteInfo, RalviRio.Core.MSBinaryString sessionID, string method_, RalviRio.Core.MSMemoryStream requestStream_) {
			// Both streams pass straight through. After writing the reply, the dispatcher disposes
			// the request stream and the returned stream.
			return _impl.Invoke(_context, instanceID, remoteInfo, sessionID, method_, requestStream_);
		}
		
		void IManagementServer.CreateDirectory(string path) {
			_impl.CreateDirectory(_context, path);
		}
		
		DirectoryEntry[] IManagementServer.GetDirectories(string path) {
			return _impl.GetDirectories(_context, path);
		}
		
		AuthenticationSession2 IManagementServer.AuthenticationSessionCreate(string instanceID, RemoteClientInfo remoteInfo, AuthenticationSessionRequest request) {
			return _impl.AuthenticationSessionCreate(_context, instanceID, remoteInfo, request);
		}
		
		OpenIdAuthenticationResult IManagementServer.AuthenticationSessionAuthenticateOpenID(string instanceID, RalviRio.Core.MSBinaryString sessionId, string idToken, string authorizationCode) {
			return _impl.AuthenticationSessionAuthenticateOpenID(_context, instanceID, sessionId, idToken, authorizationCode);
		}
		
		OpenIdAuthenticationResult IManagementServer.AuthenticationSessionAuthenticateOpenIDFromCode(string instanceID, RalviRio.Core.MSBinaryString sessionId, string code) {
			return _impl.AuthenticationSessionAuthenticateOpenIDFromCode(_context, instanceID, sessionId, code);
		}
		
		OpenIdAuthenticationResult IManagementServer.AuthenticationSessionOpenIDFailed(string instanceID, RalviRio.Core.MSBinaryString sessionId, string error, string errorDescription) {
			return _impl.AuthenticationSessionOpenIDFailed(_context, instanceID, sessionId, error, errorDescription);
		}
		
		AuthenticationSessionState3 IManagementServer.AuthenticationSessionState(string instanceID, RalviRio.Core.MSBinaryString sessionId, bool keepSession) {
			return _impl.AuthenticationSessionState(_context, instanceID, sessionId, keepSession);
		}
		
		string IManagementServer.AuthenticationSessionGetProviderRedirect(string instanceID, OpenIdState openIDState) {
			return _impl.AuthenticationSessionGetProviderRedirect(_context, instanceID, openIDState);
		}
		
		AuthenticationType2 IManagementServer.UserGetAuthenticationType(string instanceID, string username) {
			return _impl.UserGetAuthenticationType(_context, instanceID, username);
		}
		
}
