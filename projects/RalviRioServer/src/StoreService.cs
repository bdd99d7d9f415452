/*
 * Logs IMAP users in through the service client and opens a StoreSession for each successful
 * login. Only users with internal authentication go on to a password check. OpenID Connect users
 * get ServerLoginOpenIDConnectRequiredException, and every other type gets null. All sessions
 * created by one StoreService receive the same FolderContentsProvider.
 */
using System;
using System.Net;
using RalviRio.Common.Interfaces;
using AuthenticationType2 = RalviRio.Common.Communication.AuthenticationSessionType;

internal sealed class StoreService : IImapLoginClient, IDisposable
{
    #region Constructor and Disposer

    private ServiceClient2 serviceClient;
    private FolderContentsProvider folderContentsProvider;
    private bool imapConnectionDebugLogEnabled;
    private bool isDisposed;

    public StoreService(ServiceClient2 serviceClient, bool imapConnectionDebugLogEnabled)
    {
        if (serviceClient == null) { throw new ArgumentNullException("serviceClient"); }
        this.serviceClient = serviceClient;
        this.folderContentsProvider = new FolderContentsProvider();
        this.imapConnectionDebugLogEnabled = imapConnectionDebugLogEnabled;
    }

    public void Dispose()
    {
        // Dispose only drops references and marks the object, after which Login throws
        // ObjectDisposedException.
        this.folderContentsProvider = null;
        this.serviceClient = null;
        this.isDisposed = true;
    }

    #endregion

    #region IImapLoginClient Implementation

    public IImapConnection Login(string userName, string password, IPEndPoint remoteEndPoint)
    {
        if (this.isDisposed) { throw new ObjectDisposedException("StoreService"); }

        var userAuthType = this.serviceClient.UserGetAuthenticationType(userName);
        if (userAuthType == AuthenticationType2.OpenIDConnect)
        {
            throw new ServerLoginOpenIDConnectRequiredException();
        }
        else if (userAuthType == AuthenticationType2.None)
        {
            return null;
        }
        else if (userAuthType != AuthenticationType2.Internal)
        {
            return null;
        }
        else
        {
            // userName is passed by ref, so the service may replace it before it is used for the
            // new session. The two language arguments are fixed to en-US.
            var sessionID = this.serviceClient.SessionLogin(new RemoteClientInfo(remoteEndPoint), ref userName, password, "en-US", "en-US", ClientType.ImapClient, null, null, out _, out _);
            // A null session id ends the login with null, as for unsupported authentication types.
            if (sessionID == null) { return null; }

            return new StoreSession(this.serviceClient, sessionID.Value, remoteEndPoint, this.folderContentsProvider, this.imapConnectionDebugLogEnabled);
        }
    }

    #endregion
}
