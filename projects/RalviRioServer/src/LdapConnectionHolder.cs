/*
 * Keeps one LDAP connection for a settings object, creating it on demand and counting the handles
 * that use it so that it can be closed once idle. Handles call AddReference when created and
 * RemoveReference when disposed. The pool calls TryDispose, which closes the connection only when
 * no references remain and either the idle period has passed or the settings mark an
 * authentication request. SendRequest sends all traffic under _connSyncObj and runs Rebind
 * whenever the connection is missing. _referenceSyncObj guards the count and the disposed flag,
 * and TryDispose takes it before _connSyncObj.
 */
using System;
using System.DirectoryServices.Protocols;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using RalviRio.Storage.DirectoryServices;

internal sealed class LdapConnectionHolder
{
    private readonly object _connSyncObj;
    private readonly object _referenceSyncObj;
    private readonly LdapSettings _settings;

    private LdapConnection _ldapConn;
    /// <summary>
    /// Number of live handles. It is written only under _referenceSyncObj.
    /// </summary>
    private volatile int _referenceCount;
    /// <summary>
    /// Set to the creation time so that a holder that is never referenced still waits the full idle
    /// period before TryDispose closes it.
    /// </summary>
    private DateTime _lastReferenceRemovedTime;
    /// <summary>
    /// Once set it is never cleared, so AddReference refuses every later handle.
    /// </summary>
    private volatile bool _disposed;

    private readonly TimeSpan CONNECTION_IDLE_TIME = new TimeSpan(0, 10, 0);

    public bool Disposed
    {
        get { return _disposed; }
    }         

    public LdapConnectionHolder(LdapSettings settings)
    {
        _settings = settings;
        _connSyncObj = new object();
        _referenceSyncObj = new object();
        _lastReferenceRemovedTime = DateTime.UtcNow;
    }

    internal void Rebind()
    {
        lock (_connSyncObj)
        {
            // Drops any previous connection first, so Rebind can also replace a broken connection.
            DisposeHelper.SafeDisposeAndNull(ref _ldapConn);
            bool ssl = _settings.Protocol == "LDAP-SSL";
            bool tls = _settings.Protocol == "LDAP-TLS";
            // This port is used only when ServerName carries none. Only SSL uses 636; TLS upgrades
            // the connection on the plain port 389.
            int defaultLdapPort = (ssl) ? 636 : 389;
            var serverName = ServerAddress.Parse(_settings.ServerName, defaultLdapPort, ServerAddress.AddressFormat.Legacy);
            var ldapConnIdentifier = new LdapDirectoryIdentifier(serverName.Host, serverName.Port, true, false);
            _ldapConn = new LdapConnection(ldapConnIdentifier);
            try
            {
                _ldapConn.AuthType = AuthType.Basic;
                _ldapConn.SessionOptions.ProtocolVersion = 3; // required for SSL, TLS, and OID 1.2.840.113556.1.4.319
                if (ssl || tls)
                {
                    if (_settings.IgnoreSslPolicyErrors)
                    {
                        // With this setting on, the callback accepts every server certificate
                        // without checking it.
                        _ldapConn.SessionOptions.VerifyServerCertificate =
                            new VerifyServerCertificateCallback(
                                delegate { return true; });
                    }
                    if (ssl)
                    {
                        _ldapConn.SessionOptions.SecureSocketLayer = true;
                    }
                    else
                    {
                        try
                        {
                            // StartTLS runs before Bind so that the credentials are sent over the
                            // encrypted channel.
                            _ldapConn.SessionOptions.StartTransportLayerSecurity(null);
                        }
                        catch (LdapException ex) when (ex.ErrorCode == 82)
                        {
                            // Error code 82 from StartTLS is reported to the user as a rejected
                            // server certificate.
                            throw new RalviRio.Common.Interfaces.UserErrorException(SR.LdapServerCertificateRejected, ex);
                        }
                    }
                }
                try
                {
                    _ldapConn.Bind(new NetworkCredential(_settings.BindDN, _settings.Password));
                }
                catch (LdapException ex) when (ex.ErrorCode == 81)
                {
                    // After bind error 81, this opens a separate TLS handshake to the same host
                    // and port only to learn which certificate checks failed. If there are any,
                    // they are added to the message; otherwise the original exception is rethrown.
                    SslPolicyErrors? sslPolicyErrors = InternalGetSslPolicyErrors(serverName.Host, serverName.Port);
                    if (sslPolicyErrors.HasValue && sslPolicyErrors.Value != SslPolicyErrors.None)
                    {
                        throw new RalviRio.Common.Interfaces.UserErrorException(SR.LdapServerCertificateRejected + " [" + sslPolicyErrors.Value + "]", ex);
                    }
                    throw;
                }
            }
            catch
            {
                // Any failure leaves _ldapConn null, so the next SendRequest calls Rebind instead
                // of reusing a half-built connection.
                DisposeHelper.SafeDisposeAndNull(ref _ldapConn);
                throw;
            }
        }
    }

    public DirectoryResponse SendRequest(DirectoryRequest request)
    {
        lock (_connSyncObj)
        {
            LdapException lEx = null;
            // Either one send on a fresh connection, or one send on the existing connection
            // followed by one on a rebuilt connection. If the connection starts out null, Rebind
            // runs, attempt jumps to 1, and a second failure ends the loop. A Rebind that throws
            // escapes directly.
            for (int attempt = 0; attempt < 2; attempt++)
            {
                if (_ldapConn == null)
                {
                    Rebind();
                    attempt++;  // a new connection was setup
                }

                try
                {
                    if (_settings.RequestTimeout.HasValue)
                    {
                        return _ldapConn.SendRequest(request, _settings.RequestTimeout.Value);
                    }
                    return _ldapConn.SendRequest(request);
                }
                catch (LdapException e)
                {
                    // Discarding the connection makes the next iteration rebind.
                    DisposeHelper.SafeDisposeAndNull(ref _ldapConn);
                    lEx = e;
                }
            }

            // Reached only after the last attempt failed, so lEx is set here.
            throw lEx;  // So far, all attempts lead to LdapExceptions -> rethrow it
        }
    }

    internal bool AddReference()
    {
        lock (_referenceSyncObj)
        {
            if (!_disposed)
            {
                _referenceCount++;
                return true;
            }
            return false;
        }
    }

    public void RemoveReference()
    {
        lock (_referenceSyncObj)
        {
            _lastReferenceRemovedTime = DateTime.UtcNow;
            _referenceCount--;
            // The count has already been decremented when this throws.
            if (_referenceCount < 0)
            {
                throw new InvalidOperationException("Disposed too many times");
            }
        }
    }

    public bool TryDispose()
    {
        lock (_referenceSyncObj)
        {
            if (_referenceCount == 0)
            {
                // Connection pool expects connections to be alive for at least CONNECTION_IDLE_TIME
                DateTime closeTime = _lastReferenceRemovedTime.Add(CONNECTION_IDLE_TIME);
                // Example: the last reference was removed at 12:00 UTC, so closeTime is 12:10 and
                // the connection is closed only by a call after 12:10. An authentication holder is
                // closed as soon as its count is zero.
                if ((closeTime.CompareTo(DateTime.UtcNow) < 0) || (_settings.IsAuthRequest))
                {
                    // Waits for any SendRequest still running.
                    lock (_connSyncObj)
                    {
                        DisposeHelper.SafeDisposeAndNull(ref _ldapConn);
                    }
                    // Set while _referenceSyncObj is held, so an AddReference racing with this
                    // call returns false.
                    _disposed = true;
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Returns null when the connection or handshake fails.
    /// </summary>
    private static SslPolicyErrors? InternalGetSslPolicyErrors(string serverName, int port)
    {
        try
        {
            SslPolicyErrors? result = null;
            using (var client = new TcpClient())
            {
                client.Connect(serverName, port);
                using (NetworkStream stream = client.GetStream())
                {
                    using (var sslStream = new SslStream(
                        stream,
                        false,
                        delegate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
                        {
                            // Records the policy errors and returns true so that the handshake
                            // completes instead of throwing.
                            result = sslPolicyErrors;
                            return true; // keep going
                        }))
                    {
                        sslStream.AuthenticateAsClient(serverName);
                    }
                }
            }
            return result;
        }
        catch
        {
            return null;
        }
    }
}
