/*
 * Serves a small JSON API over HTTP: robots.txt denies all crawlers, and paths under api dispatch
 * to invoke, get-status, cancel-async or get-metadata. Invoke logs in with the request's Basic
 * credentials, requires an administrator, runs the named method through the static ApiHost and
 * lets the session be logged out afterwards. Status polling and cancellation pass a token straight
 * to that same ApiHost, which every handler instance shares. Errors from any branch become a
 * Failed ApiCallStatus sent with HTTP 200, so clients must read StatusCode rather than the HTTP
 * status.
 */
using RalviRio.Common.Interfaces;
using RalviRio.Core;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Specialized;
using System.Text;

internal sealed class ApiHttpHandler : IHttpRequestProcessor
{
	private static readonly ApiHost ApiViaHttpInstance = new ApiHost(typeof(ApiMethods), "");
	private readonly ServiceClient2 _serviceClient;

	public ApiHttpHandler(ServiceClient2 serviceClient)
	{
		if (serviceClient == null)
			throw new ArgumentNullException(nameof(serviceClient));

		_serviceClient = serviceClient;
	}

	public void ProcessRequest(HttpRequestContext context)
	{
		if ((context.RequestFPath.Length == 1) && (context.RequestFPath[0] == "robots.txt"))
		{
			context.WriteResponse(200, "text/plain", "\r\nUser-agent: *\r\nDisallow: /\r\n");
			return;
		}

		// Every other request needs at least two segments beginning with api, e.g. api/get-status;
		// a bare api gets a 404.
		if ((context.RequestFPath.Length < 2) || (context.RequestFPath[0] != "api"))
		{
			context.WriteResponse404NotFound();
			return;
		}

		ApiCallStatus response;

		string responseString;
		try
		{
			string path = context.RequestFPath[1];
			switch (path)
			{
				case "invoke":
					{
						if (context.RequestHttpMethod != "POST")
						{
							throw new Exception("Invalid HTTP method. POST required.");
						}

						// A path of exactly api/invoke with no method name gets a 404 rather than
						// a JSON error body.
						if (context.RequestFPath.Length < 3)
						{
							context.WriteResponse404NotFound();
							return;
						}

						string methodName = context.RequestFPath[2];
						NameValueCollection requestPostData = context.GetRequestPostData(Encoding.UTF8);
						// The 500 is the millisecondsTimeout handed on to
						// ProcessAuthenticatedInvokeRequest.
						response = InternalProcessInvokeRequest(context.RemoteEndPoint, context.RequestBasicUserName, context.RequestBasicPassword, methodName, requestPostData, 500);
						break;
					}

				case "get-status":
					{
						if (context.RequestHttpMethod != "POST")
						{
							throw new Exception("Invalid HTTP method. POST required.");
						}
						NameValueCollection kvc = context.GetRequestPostData(Encoding.UTF8);

						string token = StringNormalizer.Normalize(kvc["token"]);
						// If ToInt32 yields no value, .Value throws and the catch below reports a
						// Failed status.
						int lastKnownStatusVersion = StringNormalizer.ToInt32(kvc["lastKnownStatusVersion"]).Value;
						int millisecondsTimeout = StringNormalizer.ToInt32(kvc["millisecondsTimeout"]).Value;
						response = ApiViaHttpInstance.ProcessGetStatusRequest(token, lastKnownStatusVersion, millisecondsTimeout);
						break;
					}

				case "cancel-async":
					{
						if (context.RequestHttpMethod != "POST")
						{
							throw new Exception("Invalid HTTP method. POST required.");
						}
						NameValueCollection kvc = context.GetRequestPostData(Encoding.UTF8);
						string token = StringNormalizer.Normalize(kvc["token"]);
						ApiViaHttpInstance.ProcessCancelAsyncRequest(token);
						// Cancellation answers with an empty status object.
						response = new ApiCallStatus();
						break;
					}

				case "get-metadata":
					{
						// Unlike the other branches, metadata accepts any HTTP method and is
						// rebuilt on every request.
						context.WriteResponse(200, @"application/json", JsonHelper.ToString(CreateMetadata()));
						return;
					}

				default:
					throw new Exception("Invalid path format.");
			}
		}
		catch (Exception ex)
		{
			// Wrong methods, bad paths and rejected logins all land here; the error is serialized
			// into the JSON body, not signalled by the HTTP status.
			response = new ApiCallStatus();
			response.StatusCode = ApiStatus.Failed;
			response.Error = new ApiError()
			{
				Message = ExceptionFormatter.Format(ex),
				Details = ExceptionFormatter.SafeFormatExceptionInfo(ex, 0)
			};
		}

		responseString = JsonHelper.ToString(response);

		context.WriteResponse(200, @"application/json", responseString);
	}

	/// <summary>
	/// Logs in with fixed en-US locales and ClientType.ManagementAPI; userName goes by ref, so
	/// SessionLogin may change it, and a missing session ID is turned into
	/// UnauthorizedAccessException.
	/// </summary>
	ApiCallStatus InternalProcessInvokeRequest(System.Net.IPEndPoint remoteEndPoint, string userName, string password, string methodName, NameValueCollection args, int millisecondsTimeout)
	{
		RemoteClientInfo remoteInfo = new RemoteClientInfo(remoteEndPoint);
		bool requiresTwoFactor;
		string requiresTwoFactorPath;

		MSBinaryString? sessionID = _serviceClient.SessionLogin(remoteInfo, ref userName, password, "en-US", "en-US", ClientType.ManagementAPI, null, null, out requiresTwoFactor, out requiresTwoFactorPath);
		if (!sessionID.HasValue)
		{
			throw new UnauthorizedAccessException();
		}
		try
		{
			bool userIsAdmin = false;
			// This first SessionInvoke only reads the administrator flag before any API method
			// runs.
			_serviceClient.SessionInvoke(remoteInfo, sessionID.Value, (SessionContext m) => userIsAdmin = m.SessionGetUserIsAdmin());
			if (!userIsAdmin)
			{
				throw new UnauthorizedAccessException();
			}
			// Each use of invokeService opens a SessionInvoke, runs the action with the
			// SessionContext and logs out in finally, swallowing logout errors so they cannot
			// replace the action's own outcome.
			Action<Action<object>> invokeService = (action) => _serviceClient.SessionInvoke(remoteInfo, sessionID.Value, (SessionContext m) =>
			{
				userIsAdmin = m.SessionGetUserIsAdmin();
				try
				{
					action(m);
				}
				finally
				{
					try
					{
						m.SessionLogout();
					}
					catch
					{
						;
					}
				}
			}
			);
			return ApiViaHttpInstance.ProcessAuthenticatedInvokeRequest(remoteInfo, null, invokeService, methodName, args, millisecondsTimeout);
		}
		catch
		{
			// Any failure, including the admin check, logs out explicitly before rethrowing so the
			// session is not left open.
			try
			{
				_serviceClient.SessionInvoke(remoteInfo, sessionID.Value, (SessionContext m) => m.SessionLogout());
			}
			catch (ServerLoginFailedException)
			{
				; // avoid confusing exception that is raised because we already logged out
			}
			throw;
		}
	}

	/// <summary>
	/// Builds a JSON array holding one CreateMetadata(false) object for each name ApiMethodRegistry
	/// reports for ApiMethods.
	/// </summary>
	private static JToken CreateMetadata()
	{
		JArray root = new JArray();

		ApiMethodRegistry disp = new ApiMethodRegistry(typeof(ApiMethods));
		foreach (string mName in disp.GetMethodNames())
		{
			ApiMethodInfo call = disp.GetMethodInfo(mName);
			JObject jCall = call.CreateMetadata(false);
			root.Add(jCall);
		}

		return root;
	}


}
