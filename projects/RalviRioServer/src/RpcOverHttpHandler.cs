/*
 * Carries the server's binary RPC calls over HTTPS. ProcessRequest checks the transport, the
 * client version and a SHA-1 over the request body, then runs ProcessCommandRequest on a delegate
 * thread, which dispatches on the first byte to the login, MFA unlock, invoke and
 * authentication-session handlers. Each handler writes its reply into a shared memory stream,
 * wrapped in a header holding the reply's length and hash. If the call ends within a minute, the
 * reply goes out with a known length; otherwise a chunked reply sends a wait marker every minute
 * until it ends.
 */
using System;
using System.Globalization;
using System.IO;
using System.Security;
using System.Security.Cryptography;
using System.Web;
using RalviRio.Common;
using RalviRio.Common.Interfaces;
using RalviRio.Common.Types;
using RalviRio.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using RpcCommand = MsrpcCommand;
using AuthenticationSessionState2 = RalviRio.Common.Communication.AuthenticationSessionState;


	
	/// <summary>HTTP request handler for RPC over HTTP server.</summary>
	internal sealed class RpcOverHttpHandler : IHttpRequestProcessor{

		private ServiceClient2 _serviceClient;


		/// <summary>Creates new instance of the class.</summary>
		public RpcOverHttpHandler(ServiceClient2 serviceClient)
		{
			if(serviceClient==null)
				throw new ArgumentNullException("serviceClient");
			
			_serviceClient=serviceClient;
		}//RpcOverHttpHandler()



		public void ProcessRequest(HttpRequestContext context)
		{
			var remoteInfo=new RemoteClientInfo(context.RemoteEndPoint);
			remoteInfo.IdentitySid=(context.RemoteIdentitySid);

			// Set before any check, so even the 404 and 412 replies carry the server version.
			context.ResponseAddHeader("X-MS-Server-Version", MSEnv.AppVersion);
			
			if(!context.RequestIsSecureConnection || context.RequestHttpMethod!="POST")
			{
				context.WriteResponse404NotFound();
				return;
			}

			// The header must equal the server's own version exactly; a missing header or any
			// other version gets 412.
			var clientVersion=StringNormalizer.Normalize(context.RequestHeaders["X-MS-Client-Version"]);
			if(clientVersion!=MSEnv.AppVersion)
			{
				context.WriteResponse(412, "text/plain", "Incompatible client version.");
				return;
			}

			using(var requestStream=context.GetRequestPostData())
			{
				requestStream.Seek(0, SeekOrigin.Begin);
				var requestReader=new BinaryReader(requestStream);
				try
				{
					// Body layout: signature, 20-byte SHA-1, payload. ComputeHash reads from after
					// the stored hash to the end, so the hash covers only the payload. A mismatch,
					// a bad signature or a short body all end in a 500 reply.
					SerializationHelper.RequireSignature(requestReader, "RalviRioRpcOverHttpRequest1");
					var requestHashSHA1=requestReader.ReadBytes(20);
					var calculatedHashSHA1=new SHA1CryptoServiceProvider().ComputeHash(requestStream);
					if(!ByteArrayUtility.Compare(requestHashSHA1, calculatedHashSHA1))
					{
						throw new SecurityException("SHA1 hash mismatch in request.");
					}
				}
				catch(Exception err)
				{
					Logger.Exception(string.Format(CultureInfo.InvariantCulture,
						"{0}.{1}:Internal", nameof(RpcOverHttpHandler), nameof(ProcessRequest)), err);
					context.WriteResponse(500, "text/plain", "Internal Server Error");
					return;
				}

				using(var responseStream=new MSMemoryStream())
				{
					Action processCommandRequest=()=>{
						// ComputeHash left the stream at its end, so it is moved back to the first
						// payload byte. The offset assumes the signature takes one byte plus its
						// 27 characters, 48 bytes together with the hash, and must change if the
						// signature text does.
						requestStream.Seek(1+"RalviRioRpcOverHttpRequest1".Length+20, SeekOrigin.Begin);
						var responseWriter=new BinaryWriter(responseStream);
						SerializationHelper.WriteSignature(responseWriter, "RalviRioRpcOverHttpResponse1");
						responseWriter.Flush();
						// Reply layout: signature, 8-byte payload length, 20-byte SHA-1, payload.
						// Both header fields start as zeros and are filled in once the payload is
						// written; the Flush calls keep Position up to date before it is read.
						long lengthPosition=responseStream.Position;
						responseWriter.Write(0L);
						responseWriter.Flush();
						long hashPosition=responseStream.Position;
						responseWriter.Write(new byte[20]);
						responseWriter.Flush();
						long dataPosition=responseStream.Position;
						ProcessCommandRequest(remoteInfo, requestStream, responseStream);
						responseWriter.Flush();
						responseStream.Seek(lengthPosition, SeekOrigin.Begin);
						// Worked case: a 100-byte payload after a 58-byte header gives Length 158
						// minus dataPosition 58, so 100 is written.
						responseWriter.Write(responseStream.Length-dataPosition);
						responseWriter.Flush();
						// The hash covers only the payload, so writing the length first does not
						// change it.
						responseStream.Seek(dataPosition, SeekOrigin.Begin);
						var responseHashSHA1=new SHA1CryptoServiceProvider().ComputeHash(responseStream);
						responseStream.Seek(hashPosition, SeekOrigin.Begin);
						responseWriter.Write(responseHashSHA1);
						responseWriter.Flush();
					};
					// Runs the call on another thread so that this one can wait with a time limit;
					// exceptions thrown by the call come back through EndInvoke.
					var processCommandRequestAR=processCommandRequest.BeginInvoke(null, null);

					// Finished within 60 seconds: the whole reply is known, so it is sent with a
					// fixed length.
					if(processCommandRequestAR.AsyncWaitHandle.WaitOne(60000))
					{
						try
						{
							processCommandRequest.EndInvoke(processCommandRequestAR);
						}
						catch(Exception err)
						{
							Logger.Exception(nameof(RpcOverHttpHandler)+":ProcessCommandRequest.EndInvoke(1)", err);
							var errorResponse=new MemoryStream();
							// Both markers come before the status byte in either path; status 1
							// tells the client the call failed, with no payload after it.
							errorResponse.Write(RpcResponseConstants.ResponseIntroSignature1, 0, RpcResponseConstants.ResponseIntroSignature1.Length);
							errorResponse.Write(RpcResponseConstants.ResponseIntroSignature2, 0, RpcResponseConstants.ResponseIntroSignature2.Length);
							errorResponse.WriteByte(1);
							errorResponse.Flush();
							errorResponse.Seek(0, SeekOrigin.Begin);
							context.WriteResponsePlain(200, "application/octet-stream", errorResponse.Length, errorResponse);
							return;
						}

						var responseIntro=new MemoryStream();
						responseIntro.Write(RpcResponseConstants.ResponseIntroSignature1, 0, RpcResponseConstants.ResponseIntroSignature1.Length);
						responseIntro.Write(RpcResponseConstants.ResponseIntroSignature2, 0, RpcResponseConstants.ResponseIntroSignature2.Length);
						responseIntro.WriteByte(0);
						responseIntro.Flush();
						responseIntro.Seek(0, SeekOrigin.Begin);
						responseStream.Seek(0, SeekOrigin.Begin);
						// The content length is the 2 markers plus status byte plus the framed
						// reply, served in order by ConcatenatedStream.
						long totalResponseLength=responseIntro.Length+responseStream.Length;
						context.WriteResponsePlain(200, "application/octet-stream", totalResponseLength,
							new ConcatenatedStream(totalResponseLength, new Stream[]{responseIntro, responseStream}));
						return;
					}

					// Still running after the first minute: the reply is sent in chunks so the
					// connection stays open while waiting.
					context.WriteResponseChunked(200, "application/octet-stream", targetStream=>{

						// The do-while sends the wait marker once at once and again after each
						// further minute without completion, so the client sees one or more wait
						// markers and then the data marker.
						do
						{
							targetStream.Write(RpcResponseConstants.ResponseIntroSignature1, 0, RpcResponseConstants.ResponseIntroSignature1.Length);
							targetStream.Flush();
						}
						while(!processCommandRequestAR.AsyncWaitHandle.WaitOne(60000));

						try
						{
							processCommandRequest.EndInvoke(processCommandRequestAR);
						}
						catch(Exception err)
						{
							Logger.Exception(nameof(RpcOverHttpHandler)+":ProcessCommandRequest.EndInvoke(2)", err);
							var errorResponse=new MemoryStream();
							// The wait markers are already sent, so only the data marker and
							// status follow here.
							errorResponse.Write(RpcResponseConstants.ResponseIntroSignature2, 0, RpcResponseConstants.ResponseIntroSignature2.Length);
							errorResponse.WriteByte(1);
							errorResponse.Flush();
							errorResponse.Seek(0, SeekOrigin.Begin);
							StreamHelper.CopyToEnd(errorResponse, targetStream);
							return;
						}

						var responseIntro=new MemoryStream();
						responseIntro.Write(RpcResponseConstants.ResponseIntroSignature2, 0, RpcResponseConstants.ResponseIntroSignature2.Length);
						responseIntro.WriteByte(0);
						responseIntro.Flush();
						responseIntro.Seek(0, SeekOrigin.Begin);
						responseStream.Seek(0, SeekOrigin.Begin);
						StreamHelper.CopyToEndWithAsLargeAsPossibleBuffer(
							new ConcatenatedStream(responseIntro.Length+responseStream.Length, new Stream[]{responseIntro, responseStream}),
							targetStream, 1024*1024);
					});
				}//using responseStream
			}//using requestStream
		}//ProcessRequest()


		/// <summary>
		/// The first payload byte selects the command; the handler then reads the rest of the
		/// request stream and writes its reply into the response stream.
		/// </summary>
		private void ProcessCommandRequest(RemoteClientInfo remoteInfo, Stream requestStream, Stream responseStream)
		{
			var requestReader=new BinaryReader(requestStream);
			var commandCode=(RpcCommand)requestReader.ReadByte();
			switch(commandCode)
			{
				case RpcCommand.Login:
					ProcessLoginRequest(remoteInfo, requestStream, responseStream);
					return;

				case RpcCommand.UnlockSessionWithMfaCode:
					ProcessUnlockSessionWithMfaCodeRequest(remoteInfo, requestStream, responseStream);
					return;
		
				case RpcCommand.Invoke:
					ProcessInvokeRequest(remoteInfo, requestStream, responseStream);
					return;

				case RpcCommand.AuthenticationSessionCreate:
					ProcessAuthenticationSessionCreateRequest(remoteInfo, requestStream, responseStream);
					return;

				case RpcCommand.AuthenticationSessionRequestState:
					ProcessAuthenticationSessionRequestStateRequest(remoteInfo, requestStream, responseStream);
					return;
		
				default:
					// An unknown code throws, which comes back through EndInvoke as a status-1
					// reply.
					throw new ArgumentOutOfRangeException("RpcOverHttpCommand");
			}
		}//ProcessCommandRequest()

		private void ProcessAuthenticationSessionCreateRequest(RemoteClientInfo remoteInfo, Stream requestStream, Stream responseStream)
		{
			var authSessionCreateArgs=AuthenticationSessionRequest.Deserialize(new BinaryReader(requestStream));
			CultureHelper.SafeSetCulturesIfNotNull(authSessionCreateArgs.ClientCulture, authSessionCreateArgs.ClientUICulture);
			AuthenticationSession2 authSessionCreateRv;
			// A failing create is turned into a failed session object, so the client still gets a
			// normal reply holding the error.
			try{ authSessionCreateRv=_serviceClient.AuthenticationSessionCreate(remoteInfo, authSessionCreateArgs); }
			catch(Exception err){ authSessionCreateRv=AuthenticationSession2.Failed(err); }

			var responseWriter=new BinaryWriter(responseStream);
			authSessionCreateRv.Serialize(responseWriter);
		}//ProcessAuthenticationSessionCreateRequest()

		private void ProcessAuthenticationSessionRequestStateRequest(RemoteClientInfo remoteInfo, Stream requestStream, Stream responseStream)
		{
			var requestReader=new BinaryReader(requestStream);
			// Tokens longer than 4096 are refused by the reader.
			MSBinaryString sessionToken=BinaryStringReader.MSReadBinaryString(requestReader, 4096);

			AuthenticationSessionState3 state;
			// Any failure is reported as NotFound rather than as an error.
			try{ state=_serviceClient.AuthenticationSessionState(sessionToken, false); }
			catch{ state=new AuthenticationSessionState3{State=AuthenticationSessionState2.NotFound}; }

			var responseWriter=new BinaryWriter(responseStream);
			state.Serialize(responseWriter);
		}//ProcessAuthenticationSessionRequestStateRequest()

		private void ProcessLoginRequest(RemoteClientInfo remoteInfo, Stream requestStream, Stream responseStream)
		{
			var requestReader=new BinaryReader(requestStream);
			SerializationHelper.RequireSignature(requestReader, "HLRQ1");
			string instanceName=BinaryStringReader.MSReadSafeShortString(requestReader);
			string username=BinaryStringReader.MSReadSafeShortString(requestReader);
			string password=BinaryStringReader.MSReadString(requestReader);
			string clientCulture=BinaryStringReader.MSReadSafeShortString(requestReader);
			string clientUICulture=BinaryStringReader.MSReadSafeShortString(requestReader);
			string mfaCode=BinaryStringReader.MSReadSafeShortString(requestReader);
			string mfaCodeId=BinaryStringReader.MSReadSafeShortString(requestReader);
			// Applied on the thread running the call, before the login, so that the service sees
			// the client's cultures.
			CultureHelper.SafeSetCulturesIfNotNull(clientCulture, clientUICulture);
			MSBinaryString? sessionID=null;
			var mfaCodeRequired=true;
			string mfaCodeAddress=null;
			Exception ex=null;
			// The service may replace username through ref; the value it returns is the one sent
			// back on success.
			try{ sessionID=_serviceClient.SessionLogin(remoteInfo, ref username, password, clientCulture, clientUICulture, mfaCode, mfaCodeId, null, out mfaCodeRequired, out mfaCodeAddress); }
			catch(Exception err){ ex=err; }

			var responseWriter=new BinaryWriter(responseStream);
			SessionLoginResponse login;
			// Success needs both a session and no exception; if the call returns no session
			// without throwing, Failed receives null.
			if(sessionID!=null && ex==null)
				login=SessionLoginResponse.Succeeded(sessionID.Value, username, mfaCodeRequired, mfaCodeAddress);
			else
				login=SessionLoginResponse.Failed(ex);
			login.Serialize(responseWriter);
		}//ProcessLoginRequest()

		private void ProcessUnlockSessionWithMfaCodeRequest(RemoteClientInfo remoteInfo, Stream requestStream, Stream responseStream)
		{
			var requestReader=new BinaryReader(requestStream);
			SerializationHelper.RequireSignature(requestReader, "HUSR1");
			MSBinaryString sessionID=new MSBinaryString(BinaryStringReader.MSReadSafeShortString(requestReader));
			string mfaCode=BinaryStringReader.MSReadSafeShortString(requestReader);
			var mfaCodeIsSetupCode=requestReader.ReadBoolean();

			bool succeeded=false;
			string mfaCodeAddress=null;
			// Errors are logged and swallowed, so the client gets false and a null address.
			try{ succeeded=_serviceClient.UnlockSessionWithMfaCode(remoteInfo, sessionID, mfaCode, mfaCodeIsSetupCode, out mfaCodeAddress); }
			catch(Exception err)
			{
				Logger.Exception(nameof(RpcOverHttpHandler)+":"+nameof(ProcessUnlockSessionWithMfaCodeRequest), err);
			}

			var responseWriter=new BinaryWriter(responseStream);
			responseWriter.Write(succeeded);
			BinaryStringWriter.MSWriteString(responseWriter, mfaCodeAddress);
		}//ProcessUnlockSessionWithMfaCodeRequest()

		private void ProcessInvokeRequest(RemoteClientInfo remoteInfo, Stream requestStream, Stream responseStream)
		{
			var requestReader=new BinaryReader(requestStream);
			SerializationHelper.RequireSignature(requestReader, "HREQ1");
			// A session ID may be up to 8192 long and must not be empty.
			MSBinaryString sessionID=BinaryStringReader.MSReadBinaryString(requestReader, 8192);
			if(sessionID.Length==0)
				throw new ArgumentOutOfRangeException("sessionID");
			string tag=BinaryStringReader.MSReadSafeShortString(requestReader);
			// Compression flag: 0 raw, 1 compressed; any other value throws.
			var requestCompression=requestReader.ReadByte();
			if(requestCompression!=0 && requestCompression!=1)
				throw new ArgumentOutOfRangeException("compression");

			using(var requestData=new MSMemoryStream())
			{
				if(requestCompression==1)
					StreamHelper.CopyToEndDecompress(requestStream, requestData);
				else
					StreamHelper.CopyToEnd(requestStream, requestData);

				var responseWriter=new BinaryWriter(responseStream);
				// The reply signature is written before the call, so even a failed login reply
				// starts with it.
				SerializationHelper.WriteSignature(responseWriter, "HRES1");

				requestData.Seek(0, SeekOrigin.Begin);
				MSMemoryStream responseData;
				try{ responseData=_serviceClient.SessionInvokeRaw(remoteInfo, sessionID, tag, requestData); }
				catch(ServerLoginFailedException)
				{
					responseWriter.Write((byte)1); //login failed
					return;
				}
				catch(Exception err)
				{
					Logger.Exception(nameof(RpcOverHttpHandler)+":"+nameof(_serviceClient.SessionInvokeRaw), err);
					throw;
				}
				using(responseData)
				{
					responseWriter.Write((byte)0); //login succeeded
					// Only payloads from 1024 bytes to 100 MiB are compressed: 500 bytes go raw, 2
					// KB compressed, 200 MB raw.
					bool responseCompression=(responseData.Length>=1024 && responseData.Length<=100*1024*1024);
					responseWriter.Write((byte)(responseCompression ? 1 : 0)); //0 = none, 1 = compressed
					responseWriter.Flush();
					responseData.Seek(0, SeekOrigin.Begin);
					if(responseCompression)
						StreamHelper.CopyToEndCompress(responseData, responseStream);
					else
						StreamHelper.CopyToEnd(responseData, responseStream);
				}
			}
		}//ProcessInvokeRequest()

	}//RpcOverHttpHandler
