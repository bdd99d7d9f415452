/*
 * Wraps one LDAP session that several callers share, pooled by its settings. Connect builds a
 * fresh session on port 636 for LDAPS or 389 otherwise, optionally upgrades it with StartTLS, then
 * binds with basic credentials. SendRequest serializes requests under iLock and reconnects when
 * the session is missing or a send fails. Acquire and Release count holders under iPoolLock, and
 * DisposeIfUnreferenced closes an unheld session after ten idle minutes, after which Acquire
 * refuses it. The settings class is the pool key, so its equality and hash cover every field.
 */
using System;
using System.DirectoryServices.Protocols;
using System.Net;
using System.Net.Security;
using RalviRio.Common;
using RalviRio.Common.Interfaces;
using RalviRio.Core;
using RalviRio.Storage.DirectoryServices.DAL;
using RalviRio.Storage.StorageSoap;
using RalviRio.Storage.StorageSoap.SystemSettings;
using RalviRioLanguage;

namespace RalviRio.Storage.DirectoryServices.LDAPGeneric
{
  public sealed class LdapGenericConnection
  {
    /// <summary>
    /// iLock guards iConn while connecting and sending; iPoolLock separately guards the holder
    /// count and idle time. Where both are needed, iPoolLock is taken first.
    /// </summary>
    private readonly object iLock;
    private readonly object iPoolLock;
    private readonly LdapGenericConnectionSettings iSettings;
    private LdapConnection iConn;
    private volatile int iRefCount;
    /// <summary>
    /// Set at construction and on each Release; the idle period is measured from this time.
    /// </summary>
    private DateTime iLastUsageTime;
    private volatile bool iDisposed;
    private readonly TimeSpan iMaximumIdleTime = new TimeSpan(0, 10, 0);

    public bool Disposed
    {
      get { return iDisposed; }
    }

    public LdapGenericConnection(LdapGenericConnectionSettings settings)
    {
      iSettings = settings;
      iLock = new object();
      iPoolLock = new object();
      iLastUsageTime = DateTime.UtcNow;
    }

    internal void Connect()
    {
      lock (iLock)
      {
        // Drops any previous session first, so a reconnect never leaves two sessions open.
        MSHelpers.SetToNullAndDisposeIDisposable(ref iConn);
        var protocol = iSettings.Protocol;
        bool doLdaps = protocol == Constants.DefaultLdapSchemeLdaps;
        bool doStartTls = protocol == Constants.DefaultLdapSchemeLdapsStartTls;
        // StartTLS stays on the plain port and upgrades the session after connecting.
        var port = doLdaps ? 636 : 389;
        var ldapHost = MSUriHelper.CreateEndPoint(iSettings.ServerName, port);
        // true marks the host name as fully qualified, and false selects a connection-oriented
        // session rather than a connectionless one.
        var ldapIdentifier = new LdapDirectoryIdentifier(ldapHost.Host, ldapHost.Port, true, false);
        iConn = new LdapConnection(ldapIdentifier);
        try
        {
          iConn.AuthType = AuthType.Basic;
          iConn.SessionOptions.ProtocolVersion = 3;

          if (doLdaps || doStartTls)
          {
            // When enabled, the callback accepts every server certificate.
            if (iSettings.IgnoreSslPolicyErrors)
              iConn.SessionOptions.VerifyServerCertificate = (conn, cert) => true;
            if (doLdaps)
              iConn.SessionOptions.SecureSocketLayer = true;
            else
            {
              try
              {
                iConn.SessionOptions.StartTransportLayerSecurity(null);
              }
              catch (LdapException ex)
              {
                // Code 0x52 is reported as a certificate-rejected user error; any other LDAP error
                // propagates unchanged.
                if (ex.ErrorCode == 0x52)
                  throw new UserErrorException(StringResources.LdapServerCertificateRejected, ex);
                else
                  throw;
              }
            }
          }

          try
          {
            iConn.Bind(new NetworkCredential(iSettings.BindDN, iSettings.Password));
          }
          catch (LdapException ex)
          {
            // On code 0x51, a separate raw TLS handshake to the same host and port checks whether
            // the certificate is to blame. Only a real policy error changes the message; otherwise
            // the original exception is rethrown.
            if (ex.ErrorCode == 0x51)
            {
              var policyErrors = IsLdapServerCertificateError(ldapHost.Host, ldapHost.Port);
              if (policyErrors != null && policyErrors != SslPolicyErrors.None)
                throw new UserErrorException(StringResources.LdapServerCertificateRejected + " (" + policyErrors.Value + ")", ex);
            }
            throw;
          }
        }
        catch
        {
          // Any failure leaves iConn null, so the next SendRequest reconnects.
          MSHelpers.SetToNullAndDisposeIDisposable(ref iConn);
          throw;
        }
      }
    }

    public DirectoryResponse SendRequest(DirectoryRequest request)
    {
      lock (iLock)
      {
        LdapException exception = null;
        // Opening a missing session also counts as an attempt. Trace with a session present: the
        // first send fails and iConn is nulled. On attempt 1, Connect runs, attempt becomes 2, and
        // one more send is made. When iConn starts out null, only a single send is tried.
        for (int attempt = 0; attempt < 2; attempt ++)
        {
          if (iConn == null)
          {
            // Exceptions from Connect are not caught in this loop and reach the caller directly.
            Connect();
            attempt++;
          }
          try
          {
            if (iSettings.RequestTimeout != null)
              return iConn.SendRequest(request, iSettings.RequestTimeout.Value);
            else
              return iConn.SendRequest(request);
          }
          catch (LdapException ex)
          {
            MSHelpers.SetToNullAndDisposeIDisposable(ref iConn);
            exception = ex;
          }
        }
        // Holds the last send failure; it is only reached after both tries failed.
        throw exception;
      }
    }

    internal bool Acquire()
    {
      lock (iPoolLock)
      {
        // A disposed connection is never handed out again; false tells the caller to look for
        // another.
        if (!iDisposed)
        {
          ++iRefCount;
          return true;
        }
        else
          return false;
      }
    }

    public void Release()
    {
      lock(iPoolLock)
      {
        // Stamping the time here makes the idle period count from the last holder leaving.
        iLastUsageTime = DateTime.UtcNow;
        --iRefCount;
        if (iRefCount < 0)
          throw new InvalidOperationException("The value for property RefCount should never be < 0.");
      }
    }

    public bool DisposeIfUnreferenced()
    {
      lock(iPoolLock)
      {
        // Closes only when nobody holds the connection and the last release is more than ten
        // minutes old. iDisposed is set under iPoolLock, so a concurrent Acquire cannot slip in
        // between.
        if (iRefCount == 0)
        {
          var lastUsageTimePlusMaxIdle = iLastUsageTime.Add(iMaximumIdleTime);
          if (lastUsageTimePlusMaxIdle.CompareTo(DateTime.UtcNow) < 0)
          {
            // Taking iLock waits for any running SendRequest before the session is closed.
            lock(iLock)
              MSHelpers.SetToNullAndDisposeIDisposable(ref iConn);
            iDisposed = true;
            return true;
          }
        }
        return false;
      }
    }

    /// <summary>
    /// Connects a plain TcpClient and runs a TLS handshake only to observe the policy errors seen
    /// during validation. The callback records them and returns true, so the handshake does not
    /// fail on them. Any other connect or handshake failure returns null.
    /// </summary>
    private static SslPolicyErrors? IsLdapServerCertificateError(string host, int port)
    {
      try
      {
        var result = new
          {
            SslPolicyErrors = (SslPolicyErrors?)null
          };
        using (var tcp = new System.Net.Sockets.TcpClient())
        {
          tcp.Connect(host, port);
          using (var stream = tcp.GetStream())
          using (var ssl = new SslStream(stream, false, delegate (object s, System.Security.Cryptography.X509Certificates.X509Certificate c, System.Security.Cryptography.X509Certificates.X509Chain ch, SslPolicyErrors e)
          {
            result = new
            {
              SslPolicyErrors = (SslPolicyErrors?)e
            };
            return true;
          }))
          {
            ssl.AuthenticateAsClient(host);
          }
        }
        return result.SslPolicyErrors;
      }
      catch
      {
        return null;
      }
    }
  }

  public sealed class LdapGenericConnectionSettings
  {
    public string Protocol { get; private set; }
    public string ServerName { get; private set; }
    public string BindDN { get; private set; }
    public string Password { get; private set; }
    public bool IgnoreSslPolicyErrors { get; private set; }
    public TimeSpan? RequestTimeout { get; private set; }

    private int iHashCode;

    /// <summary>
    /// Properties have private setters and the hash is computed once, so instances stay fixed while
    /// used as dictionary keys.
    /// </summary>
    internal LdapGenericConnectionSettings(
      string protocol,
      string serverName,
      string bindDN,
      string password,
      bool ignoreSslPolicyErrors,
      TimeSpan? requestTimeout)
    {
      Protocol = protocol;
      ServerName = serverName;
      BindDN = bindDN;
      Password = password;
      IgnoreSslPolicyErrors = ignoreSslPolicyErrors;
      RequestTimeout = requestTimeout;

      iHashCode = CalculateHashCode();
    }

    private int CalculateHashCode()
    {
      // Combines fields with a multiplier of 31; null strings are skipped rather than hashed, and
      // an absent timeout contributes Nullable's hash of 0.
      var hashCode = 1;
      if (Protocol != null)
        hashCode = (31*hashCode) + Protocol.GetHashCode();
      if (ServerName != null)
        hashCode = (31*hashCode) + ServerName.GetHashCode();
      if (BindDN != null)
        hashCode = (31*hashCode) + BindDN.GetHashCode();
      if (Password != null)
        hashCode = (31*hashCode) + Password.GetHashCode();
      hashCode = (31*hashCode) + IgnoreSslPolicyErrors.GetHashCode();
      hashCode = (31*hashCode) + RequestTimeout.GetHashCode();
      return hashCode;
    }

    public override int GetHashCode()
    {
      return iHashCode;
    }

    public override bool Equals(object obj)
    {
      if (ReferenceEquals(this, obj))
        return true;
      var other = obj as LdapGenericConnectionSettings;
      if (other == null)
        return false;
      // Compares every field, the password included, so changed credentials map to a different
      // pooled connection.
      return Protocol == other.Protocol
        && ServerName == other.ServerName
        && BindDN == other.BindDN
        && Password == other.Password
        && IgnoreSslPolicyErrors == other.IgnoreSslPolicyErrors
        && RequestTimeout.Equals(other.RequestTimeout);
    }
  }
}
