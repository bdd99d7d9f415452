/*
 * Handles the add-in's authentication session calls without requiring an authenticated caller,
 * routing on how many virtual-path segments the request has. One segment means a POST that reads
 * JSON credentials and creates a session. Two segments mean a GET that returns the state of the
 * session whose ID is the second segment. Any other count gets a 404. Every outcome, including
 * errors, is written as a JSON body.
 */
using RalviRio.Core;
using System;
using System.Net;

/// <summary>
/// Outlook addin /authentication/session API handler
/// </summary>
internal sealed class AuthenticationSessionHandler : HandlerBase
{
    #region Public interface

    /// <summary>
    /// Constructor
    /// </summary>
    public AuthenticationSessionHandler(ServiceClient2 serviceClient)
        : base(serviceClient)
    { }

    #endregion

    #region IHttpHandler members

    /// <summary>
    /// This handler does not require authentication.
    /// </summary>
    protected override bool AuthenticationRequired
    {
        get { return false; }
    }

    /// <summary>
    /// Actual implementation of the handler. Usually called by the non-virtual ProcessRequest method.
    /// </summary>
    public override void WrappedProcessRequest(HttpRequestContext context)
    {
        try
        {
            // The one-segment branch creates a session. In the two-segment branch, segment 1 is
            // the session ID and is passed on without further checks.
            if (context.RequestVPath.Length == 1)
            {
                ProcessAuthenticationRequest(context);
                return;
            }
            else if (context.RequestVPath.Length == 2)
            {
                ProcessAuthenticationSessionStateRequest(context, context.RequestVPath[1]);
                return;
            }

            this.WriteJsonResponse(context, HttpStatusCode.NotFound, new ErrorMessageValue<string>("Not found."));
        }
        catch (ArgumentException e)
        {
            // This catch comes before the general one, so argument errors become 400 with the
            // exception text rather than 500.
            this.WriteJsonResponse(context, HttpStatusCode.BadRequest, new ErrorMessageValue<string>(e.Message));
        }
        catch (Exception e)
        {
            // Any other failure, including one raised by the service client, is reported as 500
            // with its message.
            this.WriteJsonResponse(context, HttpStatusCode.InternalServerError, new ErrorMessageValue<string>(e.Message));
        }
    }

    #endregion

    #region Private methods

    private void ProcessAuthenticationRequest(HttpRequestContext context)
    {
        // Session creation accepts only POST; any other verb on this path gets 405 and the body is
        // not read.
        if (context.RequestHttpMethod != "POST")
        {
            this.WriteJsonResponse(context, HttpStatusCode.MethodNotAllowed, new ErrorMessageValue<string>("Method not allowed."));
            return;
        }

        // The posted body is disposed only after the session has been created and written.
        using (MSMemoryStream ms = context.GetRequestPostData())
        {
            AuthenticationSessionRequest credentials = JsonHelper.ReadFromStream<AuthenticationSessionRequest>(ms);

            // Ensure the correct session context is used.
            credentials.SessionContext = AuthenticationContext.OutlookAddin;

            // The caller's remote endpoint is passed with the credentials, and the created session
            // object is serialized as the 200 response.
            AuthenticationSession2 session = ServiceClient.AuthenticationSessionCreate(new RemoteClientInfo(context.RemoteEndPoint), credentials);
            this.WriteJsonResponse(context, HttpStatusCode.OK, session);
        }
    }

    private void ProcessAuthenticationSessionStateRequest(HttpRequestContext context, string sessionID)
    {
        // State lookup accepts only GET; other verbs get 405.
        if (context.RequestHttpMethod != "GET")
        {
            this.WriteJsonResponse(context, HttpStatusCode.MethodNotAllowed, new ErrorMessageValue<string>("Method not allowed."));
            return;
        }

        AuthenticationSessionState3 session = ServiceClient.AuthenticationSessionState(new MSBinaryString(sessionID), false);
        this.WriteJsonResponse(context, HttpStatusCode.OK, session);
    }

    #endregion
}
