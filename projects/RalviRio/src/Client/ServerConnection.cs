using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Newtonsoft.Json;
using RalviRio.Common;
using RalviRio.Common.Interfaces;
using RalviRio.Common.Types;
using RalviRio.Core;

/// <summary>
/// The client's session at a server: its operations (Intf) sent over the connection, what the client
/// keeps of the session (user, rights, environment, licence) and the reconnection when the connection breaks.
/// </summary>
internal sealed class ServerConnection : Authentication
{
    private MSBinaryString _sessionID;
    private SessionContext _intf;
    private GlobalPropertyStore _globalProperties;
    private MSLicenseV3 _validLicense;
    private bool _validLicenseRead;
    private Dictionary<string, string> _smtpByUserName;

    public ServerConnection(string hostAndPort, MSBinaryString sessionID, string userName, bool isLocal, AuthenticationMethod usedAuthentication, string instanceName = null)
        : base(hostAndPort, usedAuthentication)
    {
        _sessionID = sessionID;
        UserName = userName;
        IsLocal = isLocal;
        InstanceName = instanceName;
        _intf = new ApiServiceAdapter(Dispatch);
    }

    /// <summary>
    /// Raised when the connection broke and the client tries to reconnect.
    /// </summary>
    public event EventHandler Disconnected;

    /// <summary>
    /// Raised when a broken connection works again.
    /// </summary>
    public event EventHandler Reconnected;

    /// <summary>
    /// The session's operations at the server.
    /// </summary>
    public SessionContext Intf
    {
        get { return _intf; }
    }

    public string UserName { get; private set; }

    /// <summary>
    /// The server the session is connected to (name[:port]), as the credential store names it.
    /// </summary>
    public string ConnectedTo
    {
        get { return HostAndPort; }
    }

    /// <summary>
    /// The server as the user gave it at sign-in (name[:port]), for command lines that connect again.
    /// </summary>
    public string OriginalHostAndPort
    {
        get { return HostAndPort; }
    }

    public string InstanceName { get; }

    public bool IsLocal { get; }

    /// <summary>
    /// How long (seconds) a broken connection is retried before an operation fails.
    /// </summary>
    public int RetryTimeout { get; set; }

    /// <summary>
    /// Set to stop retrying a broken connection.
    /// </summary>
    public bool TerminateReconnect { get; set; }

    public EnvironmentInfo ServerEnvironmentInfo { get; private set; }

    public ProductType ProductType
    {
        get { return ServerEnvironmentInfo?.ProductType ?? ProductType.Unknown; }
    }

    public UserInfo UserInfo { get; private set; }

    public UserRights UserEffectiveRights
    {
        get { return UserInfo.Rights; }
    }

    public GlobalPropertyStore GlobalProperties
    {
        get { return _globalProperties ?? (_globalProperties = new GlobalPropertyStore(Intf)); }
    }

    /// <summary>
    /// The server's licence when it is valid, otherwise null.
    /// </summary>
    public MSLicenseV3 ValidLicense
    {
        get
        {
            if (!_validLicenseRead)
            {
                string info = Intf.LicenseGetBasicInfo(out bool valid);
                MSLicenseV3 license = null;
                if (valid && info != null)
                {
                    license = new MSLicenseV3();
                    license.FromString(info);
                }

                _validLicense = license;
                _validLicenseRead = true;
            }

            return _validLicense;
        }
    }

    public void InvalidateLicenseCache()
    {
        _validLicenseRead = false;
        _validLicense = null;
    }

    /// <summary>
    /// Reads what the client keeps of the session: the server's environment and the user with the rights.
    /// </summary>
    public void AuthenticateAndInitialize()
    {
        ServerEnvironmentInfo = Intf.ServerGetEnvironmentInfo();
        UserName = Intf.SessionGetUserName();
        UserInfo = Intf.UserGetInfo(UserName, false, true);
    }

    /// <summary>
    /// Unlocks the session with the user's MFA code; with requestTrustedDeviceToken the server names this device
    /// trusted and gives its token.
    /// </summary>
    public bool UnlockSessionWithMfaCode(string mfaCode, bool requestTrustedDeviceToken, out string trustedDeviceToken)
    {
        var result = Request(MsrpcOpCodes.UnlockSessionWithMfaCode, writer =>
        {
            ApiSerializer.Write<MSBinaryString>(writer, _sessionID);
            ApiSerializer.Write<string>(writer, mfaCode);
            writer.Write(requestTrustedDeviceToken);
        }, reader =>
        {
            ApiSerializer.ThrowIfError(reader);
            return (succeeded: reader.ReadBoolean(), token: ApiSerializer.Read<string>(reader));
        });
        trustedDeviceToken = result.token;
        return result.succeeded;
    }

    public string StoreGetGlobalProperty(string name)
    {
        return Intf.StoreGetGlobalProperty(name);
    }

    public void StoreSetGlobalProperty(string name, string value)
    {
        Intf.StoreSetGlobalProperty(name, value);
    }

    /// <summary>
    /// Sets a global property, with the reason for the audit log when one is given.
    /// </summary>
    public void StoreSetGlobalProperty(string name, string value, string reason)
    {
        if (reason == null)
        {
            Intf.StoreSetGlobalProperty(name, value);
        }
        else
        {
            Intf.StoreSetGlobalPropertyWithReason(name, value, reason);
        }
    }

    /// <summary>
    /// Sets a boolean global property ("1" or "0", as StoreGetGlobalPropertyBool reads it).
    /// </summary>
    public void StoreSetGlobalProperty(string name, bool value, string reason)
    {
        StoreSetGlobalProperty(name, value ? "1" : "0", reason);
    }

    public bool? StoreGetGlobalPropertyBool(string name)
    {
        return PropertyBag.ParseBoolean(TextNormalizer.Normalize(StoreGetGlobalProperty(name)));
    }

    /// <summary>
    /// The primary SMTP address of each user, by user name.
    /// </summary>
    public Dictionary<string, string> UserPrimarySmtpMappingDictByUserName()
    {
        if (_smtpByUserName == null)
        {
            _smtpByUserName = JsonConvert.DeserializeObject<Dictionary<string, string>>(Intf.UserPrimarySmtpMappingDict() ?? "{}")
                ?? new Dictionary<string, string>();
        }

        return new Dictionary<string, string>(_smtpByUserName, StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// The user name of each primary SMTP address.
    /// </summary>
    public Dictionary<string, string> UserPrimarySmtpMappingDictBySmtpAddress()
    {
        var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (KeyValuePair<string, string> pair in UserPrimarySmtpMappingDictByUserName())
        {
            if (pair.Value != null)
            {
                result[pair.Value] = pair.Key;
            }
        }

        return result;
    }

    /// <summary>
    /// Writes a message's MIME source (as archived; with xralvirio the archive's headers added) to a file.
    /// </summary>
    public void MessageRetrieveMimeStream(int gid, long mid, bool xralvirio, string path)
    {
        using (MSMemoryStream mime = Intf.MessageRetrieveMimeStream(gid, mid, xralvirio))
        using (FileStream file = new FileStream(path, FileMode.Create, FileAccess.Write))
        {
            mime.Seek(0, SeekOrigin.Begin);
            mime.CopyTo(file);
        }
    }

    /// <summary>
    /// Sends one operation of the session; a broken connection is opened again for RetryTimeout seconds.
    /// </summary>
    private Stream Dispatch(string method, Stream requestStream)
    {
        DateTime retryUntil = DateTime.UtcNow.AddSeconds(RetryTimeout);
        bool disconnected = false;
        while (true)
        {
            try
            {
                byte[] response = Request(MsrpcOpCodes.FastRpc, writer =>
                {
                    ApiSerializer.Write<MSBinaryString>(writer, _sessionID);
                    ApiSerializer.Write<string>(writer, method);
                    var request = new MemoryStream();
                    requestStream.Seek(0, SeekOrigin.Begin);
                    requestStream.CopyTo(request);
                    ApiSerializer.Write<byte[]>(writer, request.ToArray());
                }, reader =>
                {
                    if (reader.ReadByte() == (byte)MsrpcStatus.ErrorSessionNotFound)
                    {
                        throw new ServerLoginFailedException();
                    }

                    return ApiSerializer.Read<byte[]>(reader);
                });
                if (disconnected)
                {
                    Reconnected?.Invoke(this, EventArgs.Empty);
                }

                return new MemoryStream(response, false);
            }
            catch (Exception ex) when (ex is IOException || ex is System.Net.Sockets.SocketException)
            {
                CloseConnection();
                if (TerminateReconnect || DateTime.UtcNow >= retryUntil)
                {
                    throw;
                }

                if (!disconnected)
                {
                    disconnected = true;
                    Disconnected?.Invoke(this, EventArgs.Empty);
                }

                Thread.Sleep(1000);
            }
        }
    }

    /// <summary>
    /// Ends the session at the server and closes the connection.
    /// </summary>
    public override void Dispose()
    {
        TerminateReconnect = true;
        try
        {
            Intf.SessionLogout();
        }
        catch (Exception ex)
        {
            Logger.Exception(ex);
        }

        base.Dispose();
    }
}
