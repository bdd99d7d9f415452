/*
 * Implements ServiceClient2 over a ServiceHost by forwarding each call to the host with unchanged
 * arguments. The exceptions are the login, which adds LoginFlags.None, the raw invoke, which runs
 * ApiDispatcher against serialized request and response streams inside a session, and the web
 * version and branding values, which are captured once when the adapter is built. Unlike the host,
 * this type holds no state besides those two values.
 */
using RalviRio;
using RalviRio.Common.Interfaces;
using RalviRio.Core;

using System;
using AuthenticationType2 = RalviRio.Common.Communication.AuthenticationSessionType;

internal sealed class ServiceAdapter : ServiceClient2
{
    private readonly ServiceHost _service;
    private readonly string _webVersion;
    private readonly WebBranding2 _webBranding;

    public ServiceAdapter(ServiceHost service)
    {
        if (service == null)
        {
            throw new ArgumentNullException(nameof(service));
        }

        _service = service;
        _webBranding = new WebBranding2();
        // The version is read once here, so WebVersion returns the same string for the adapter's
        // whole lifetime.
        _webVersion = MSEnv.AppVersion;
    }

    MSBinaryString? ServiceClient2.SessionLogin(RemoteClientInfo remoteInfo, ref string userName, string password, string clientCulture, string clientUICulture, string userAgent, string machineName, string trustedDeviceToken, out bool mfaCodeRequired, out string mfaSecret)
    {
        return _service.SessionLogin(remoteInfo, ref userName, password, clientCulture, clientUICulture, userAgent, machineName, LoginFlags.None, trustedDeviceToken, out mfaCodeRequired, out mfaSecret);
    }

    void ServiceClient2.SessionInvoke(RemoteClientInfo remoteInfo, MSBinaryString sessionID, Action<SessionContext> action)
    {
        _service.SessionInvoke(remoteInfo, sessionID, action);
    }

    MSMemoryStream ServiceClient2.SessionInvokeRaw(RemoteClientInfo remoteInfo, MSBinaryString sessionID, string method, MSMemoryStream requestStream)
    {
        MSMemoryStream responseStream = null;

        _service.SessionInvoke(remoteInfo, sessionID, delegate (SessionContext s)
        {
            // The request is rewound first so dispatch always reads it from the start, even if the
            // caller left the position at the end after writing it.
            requestStream.Seek(0, System.IO.SeekOrigin.Begin);
            responseStream = new MSMemoryStream();
            try
            {
                ApiDispatcher.Invoke(s, method, new System.IO.BinaryReader(requestStream), new System.IO.BinaryWriter(responseStream));
                // The response is rewound so the caller can read it from the start.
                responseStream.Seek(0, System.IO.SeekOrigin.Begin);
            }
            catch
            {
                // On failure the partly written response is disposed and nulled before rethrowing,
                // so no half-filled stream is returned.
                DisposeHelper.DisposeAndNull(ref responseStream);
                throw;
            }
        });

        return responseStream;
    }

    AuthenticationSession2 ServiceClient2.AuthenticationSessionCreate(RemoteClientInfo remoteInfo, AuthenticationSessionRequest request)
    {
        return _service.AuthenticationSessionCreate(remoteInfo, request);
    }

    OpenIdAuthenticationResult ServiceClient2.AuthenticationSessionAuthenticateOpenID(MSBinaryString sessionId, string code)
    {
        return _service.AuthenticationSessionAuthenticateOpenID(sessionId, code);
    }

    OpenIdAuthenticationResult ServiceClient2.AuthenticationSessionAuthenticateOpenID(MSBinaryString sessionId, string idToken, string authorizationCode)
    {
        return _service.AuthenticationSessionAuthenticateOpenID(sessionId, idToken, authorizationCode);
    }

    OpenIdAuthenticationResult ServiceClient2.AuthenticationSessionOpenIDFailed(MSBinaryString sessionId, string error, string errorDescription)
    {
        return _service.AuthenticationSessionOpenIDFailed(sessionId, error, errorDescription);
    }

    AuthenticationSessionState3 ServiceClient2.AuthenticationSessionState(MSBinaryString sessionId, bool keepSession)
    {
        return _service.AuthenticationSessionState(sessionId, keepSession);
    }

    string ServiceClient2.AuthenticationSessionGetProviderRedirect(OpenIdState openIDState)
    {
        return _service.AuthenticationSessionGetProviderRedirect(openIDState);
    }

    AuthenticationType2 ServiceClient2.UserGetAuthenticationType(string username)
    {
        return _service.UserGetAuthenticationType(username);
    }

    bool ServiceClient2.UnlockSessionWithMfaCode(RemoteClientInfo remoteInfo, MSBinaryString sessionID, string mfaCode, bool requestTrustedDeviceToken, out string trustedDeviceToken)
    {
        return _service.UnlockSessionWithMfaCode(remoteInfo, sessionID, mfaCode, requestTrustedDeviceToken, out trustedDeviceToken);
    }

    bool ServiceClient2.LicenseIsValid => _service.LicenseIsValid;

    RalviRio.Common.Types.ProductType ServiceClient2.ProductType => _service.ProductType;

    string ServiceClient2.WebVersion => _webVersion;

    WebBranding2 ServiceClient2.WebBranding => _webBranding;
}
