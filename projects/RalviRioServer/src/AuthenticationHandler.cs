/*
 * Handles an Outlook add-in's sign-in over POST JSON requests, dispatched on the second path
 * segment. "authenticate" checks the add-in's user agent, logs in with user name and password, and
 * returns a session ID plus whether an MFA code is still required. "mfaunlock" takes that session
 * ID and a code, and can return a trusted-device token that a later "authenticate" request may
 * send back. Wrong methods get 405 and unknown paths get 404. Each answer is written as JSON
 * through WriteJsonResponse.
 */
using RalviRio.Common.Interfaces;
using RalviRio.Core;
using RalviRio.Web;
using Newtonsoft.Json;
using System;
using System.Net;

/// <summary>
/// Outlook addin authentication handler
/// </summary>
internal sealed class AuthenticationHandler : HandlerBase
{
    #region Public interface

    /// <summary>
    /// Constructor
    /// </summary>
    public AuthenticationHandler(ServiceClient2 serviceClient)
        : base(serviceClient)
    { }

    #endregion

    #region IHttpHandler members

    protected override bool AuthenticationRequired
    {
        // No existing session is demanded here, since "authenticate" is the request that creates
        // one.
        get { return false; }
    }

    public override void WrappedProcessRequest(HttpRequestContext context)
    {
        if (context.RequestHttpMethod != "POST")
        {
            this.WriteJsonResponse(context, HttpStatusCode.MethodNotAllowed, new ErrorMessageValue<string>("Method not allowed."));
            return;
        }

        try
        {
            // The path must have exactly two segments; a request with one or three segments falls
            // through to the 404 below even if it names "authenticate".
            if (context.RequestVPath.Length == 2)
            {
                switch (context.RequestVPath[1])
                {
                    case "authenticate":
                        ProcessBasicAuthenticationRequest(context);
                        return;

                    case "mfaunlock":
                        ProcessMfaUnlockSessionRequest(context);
                        return;
                }
            }

            this.WriteJsonResponse(context, HttpStatusCode.NotFound, new ErrorMessageValue<string>("Not found."));
        }
        catch (ArgumentException e)
        {
            this.WriteJsonResponse(context, HttpStatusCode.BadRequest, new ErrorMessageValue<string>(e.Message));
        }
    }

    #endregion

    #region Private Methods

    private void ProcessBasicAuthenticationRequest(HttpRequestContext context)
    {
        try
        {
            // Both headers are normalized before use; the user agent must pass the add-in check
            // before the body is even read.
            string userAgent = StringNormalizer.Normalize(context.RequestHeaders["X-RalviRio-User-Agent"]);
            string machineName = StringNormalizer.Normalize(context.RequestHeaders["X-RalviRio-Machine-Name"]);

            if (!ClientType.IsValidOutlookAddInUserAgent(userAgent))
            {
                throw new InvalidUserAgentException(SR.InvalidUserAgent);
            }

            using (MSMemoryStream ms = context.GetRequestPostData())
            {
                LoginRequest postParameters = JsonHelper.ReadFromStream<LoginRequest>(ms);

                string username = postParameters.Username;
                string password = postParameters.Password;
                string trustedDeviceToken = postParameters.TrustedDeviceToken;
                var endpoint = new RemoteClientInfo(context.RemoteEndPoint);

                // A body missing either the user name or the password fails the same way as wrong
                // credentials: ServerLoginFailedException reaches the generic catch below and
                // becomes a 401 "Login failed.".
                if (username != null && password != null)
                {
                    MSBinaryString? mssession = ServiceClient.SessionLogin(endpoint, ref username, password,
                        postParameters.Culture, postParameters.UiCulture,
                        userAgent, machineName, trustedDeviceToken, out bool mfaCodeRequired, out string mfaSecret);

                    if (!mssession.HasValue)
                    {
                        throw new ServerLoginFailedException();
                    }

                    // The client sends SessionID back as SessionId in a "mfaunlock" request when
                    // MfaCodeRequired is set.
                    var result = new LoginResponse
                    {
                        SessionID = mssession.Value.ToString(),
                        MfaCodeRequired = mfaCodeRequired,
                        MFASecret = mfaSecret
                    };

                    this.WriteJsonResponse(context, HttpStatusCode.OK, result);
                }
                else
                {
                    throw new ServerLoginFailedException();
                }
            }
        }
        catch (LoginDisabledBySafeModeException)
        {
            // These four exception types are rethrown so they leave this method unchanged instead
            // of turning into the generic 401 below; the outer handler only converts
            // ArgumentException, so anything else goes on to the caller.
            throw;
        }
        catch (LoginDelayedException)
        {
            throw;
        }
        catch (InvalidUserAgentException)
        {
            throw;
        }
        catch (OutlookAddinUpgradeRequiredMfaException)
        {
            throw;
        }
        catch (Exception e)
        {
            // Every other failure is logged and answered with the same fixed message, so the
            // response does not reveal why the log-in failed.
            Logger.Exception("HandlerBase.InternalAuthenticate", e);
            this.WriteJsonResponse(context, HttpStatusCode.Unauthorized, new ErrorMessageValue<string>("Login failed."));
        }
    }

    private void ProcessMfaUnlockSessionRequest(HttpRequestContext context)
    {
        try
        {
            using (MSMemoryStream ms = context.GetRequestPostData())
            {
                MfaUnlockRequest postParameters = JsonHelper.ReadFromStream<MfaUnlockRequest>(ms);

                // The session ID string from the body is wrapped unchanged; it is the SessionID an
                // earlier "authenticate" response returned.
                var mssessionId = new MSBinaryString(postParameters.SessionId);
                bool success = ServiceClient.UnlockSessionWithMfaCode(new RemoteClientInfo(context.RemoteEndPoint),
                    mssessionId, postParameters.MfaCode, postParameters.RequestTrustedDeviceToken, out string trustedDeviceToken);

                var result = new MfaUnlockResponse
                {
                    Success = success,
                    TrustedDeviceToken = trustedDeviceToken
                };

                // A wrong code still yields 200 with Success false, so the client must check the
                // flag rather than the status code.
                this.WriteJsonResponse(context, HttpStatusCode.OK, result);
            }
        }
        catch (JsonSerializationException e)
        {
            // Malformed JSON or bad arguments give 400 with the exception message; since
            // ArgumentException is caught here, the outer catch never sees it from this path, and
            // any other error gives 500.
            Logger.ExceptionInContext("OutlookAuthHandler", e);
            this.WriteJsonResponse(context, HttpStatusCode.BadRequest, new ErrorMessageValue<string>(e.Message));
        }
        catch (ArgumentException e)
        {
            Logger.ExceptionInContext("OutlookAuthHandler", e);
            this.WriteJsonResponse(context, HttpStatusCode.BadRequest, new ErrorMessageValue<string>(e.Message));
        }
        catch (Exception e)
        {
            Logger.ExceptionInContext("OutlookAuthHandler", e);
            this.WriteJsonResponse(context, HttpStatusCode.InternalServerError, new ErrorMessageValue<string>(e.Message));
        }
    }
    #endregion
}
