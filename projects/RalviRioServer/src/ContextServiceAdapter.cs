/*
 * Adapts an IContextualInstanceHost<T>, whose methods each take a context argument, to the
 * context-free IInstanceHost interface. It stores one context value and passes it as the first
 * argument to every forwarded call. Each explicit interface member passes its own parameters
 * through unchanged, including ref and out parameters, and returns the wrapped host's result.
 * Exceptions and null results therefore reach the caller exactly as the wrapped host produced
 * them.
 */
using System.IO;
using RalviRio.Core;
using RalviRio.Common.Interfaces;


internal sealed class ContextServiceAdapter<T> : IInstanceHost
{
    /// <summary>
    /// Wrapped host that receives every call. The constructor sets it once and nothing replaces it
    /// later. It is not checked for null, so a null host first shows up as a NullReferenceException
    /// on the first forwarded call.
    /// </summary>
    private IContextualInstanceHost<T> _impl;
    /// <summary>
    /// Context value given to every call on _impl for the adapter's whole lifetime. When T is a
    /// reference type, all calls made through this adapter share the same object.
    /// </summary>
    private T _context;

    public ContextServiceAdapter(IContextualInstanceHost<T> impl, T context)
    {
        _impl = impl;
        _context = context;
    }

    #region IInstanceHost

    void IInstanceHost.Ping()
    {
        _impl.Ping(_context);
    }

    void IInstanceHost.Create(string baseDirectory, string adminPassword)
    {
        _impl.Create(_context, baseDirectory, adminPassword);
    }

    void IInstanceHost.SetInstanceEnvironmentInfo(InstanceEnvironmentInfo instanceEnvironmentInfo)
    {
        _impl.SetInstanceEnvironmentInfo(_context, instanceEnvironmentInfo);
    }

    void IInstanceHost.Start(string baseDirectory, bool vssWriterEnabled, bool vssWriterExcludeIndexes, bool safeMode)
    {
        _impl.Start(_context, baseDirectory, vssWriterEnabled, vssWriterExcludeIndexes, safeMode);
    }

    void IInstanceHost.Stop()
    {
        _impl.Stop(_context);
    }

    void IInstanceHost.Freeze(bool isLongRunning)
    {
        _impl.Freeze(_context, isLongRunning);
    }

    void IInstanceHost.Thaw()
    {
        _impl.Thaw(_context);
    }

    MSBinaryString? IInstanceHost.Login(RemoteClientInfo remoteInfo, ref string userName, string password, string clientCulture, string clientUICulture, string userAgent, string machineName, bool authenticatedCloud, string trustedDeviceToken, out bool mfaCodeRequired, out string mfaSecret)
    {
        // The ref parameter lets the wrapped host's change to the user name reach the caller. The
        // wrapped call assigns both out values before this returns.
        return _impl.Login(_context, remoteInfo, ref userName, password, clientCulture, clientUICulture, userAgent, machineName, authenticatedCloud, trustedDeviceToken, out mfaCodeRequired, out mfaSecret);
    }

    bool IInstanceHost.UnlockSessionWithMfaCode(RemoteClientInfo remoteInfo, MSBinaryString sessionID, string mfaCode, bool requestTrustedDeviceToken, out string trustedDeviceToken)
    {
        return _impl.UnlockSessionWithMfaCode(_context, remoteInfo, sessionID, mfaCode, requestTrustedDeviceToken, out trustedDeviceToken);
    }

    MSMemoryStream IInstanceHost.Invoke(RemoteClientInfo remoteInfo, MSBinaryString sessionID, string method_, MSMemoryStream requestStream_)
    {
        return _impl.Invoke(_context, remoteInfo, sessionID, method_, requestStream_);
    }

    #endregion

    #region Private interface

    /// <summary>
    /// Despite the region name, these members are explicit IInstanceHost implementations too, so
    /// they can only be reached through an IInstanceHost reference.
    /// </summary>
    ServiceStatus IInstanceHost.GetServiceStatus()
    {
        return _impl.GetServiceStatus(_context);
    }

    AuthenticationSession2 IInstanceHost.AuthenticationSessionCreate(RemoteClientInfo remoteInfo, AuthenticationSessionRequest request)
    {
        return _impl.AuthenticationSessionCreate(_context, remoteInfo, request);
    }

    OpenIdAuthenticationResult IInstanceHost.AuthenticationSessionAuthenticateOpenID(MSBinaryString sessionId, string idToken, string authorizationCode)
    {
        return _impl.AuthenticationSessionAuthenticateOpenID(_context, sessionId, idToken, authorizationCode);
    }

    OpenIdAuthenticationResult IInstanceHost.AuthenticationSessionAuthenticateOpenIDFromCode(MSBinaryString sessionId, string code)
    {
        return _impl.AuthenticationSessionAuthenticateOpenIDFromCode(_context, sessionId, code);
    }

    OpenIdAuthenticationResult IInstanceHost.AuthenticationSessionOpenIDFailed(MSBinaryString sessionId, string error, string errorDescription)
    {
        return _impl.AuthenticationSessionOpenIDFailed(_context, sessionId, error, errorDescription);
    }

    AuthenticationSessionState3 IInstanceHost.AuthenticationSessionState(MSBinaryString sessionId, bool keepSession)
    {
        return _impl.AuthenticationSessionState(_context, sessionId, keepSession);
    }

    string IInstanceHost.AuthenticationSessionGetProviderRedirect(OpenIdState openIDState)
    {
        return _impl.AuthenticationSessionGetProviderRedirect(_context, openIDState);
    }

    AuthenticationType2 IInstanceHost.UserGetAuthenticationType(string username)
    {
        return _impl.UserGetAuthenticationType(_context, username);
    }

    #endregion
}
