using System;
using System.Globalization;
using System.IO;
using System.Net.Security;
using System.Threading;
using RalviRio.Common.Database;
using RalviRio.Core;

/// <summary>
/// The sign-in to a server (user name and password, Windows, OpenID) and the connection (FastRpcClient) a session
/// runs over.
/// </summary>
internal abstract class Authentication : IDisposable
{
    /// <summary>
    /// How the user signed in.
    /// </summary>
    public enum AuthenticationMethod
    {
        Standard,
        Windows,
        ExternalAuth,
    }

    private readonly FastRpcClient _rpcClient;

    protected Authentication(string hostAndPort, AuthenticationMethod usedAuthentication)
    {
        _rpcClient = new FastRpcClient(hostAndPort);
        HostAndPort = hostAndPort;
        UsedAuthentication = usedAuthentication;
    }

    /// <summary>
    /// The server, as name[:port].
    /// </summary>
    public string HostAndPort { get; }

    public AuthenticationMethod UsedAuthentication { get; }

    /// <summary>
    /// Validates the server's TLS certificate.
    /// </summary>
    public RemoteCertificateValidationCallback RemoteCertificateValidationCallback { get; set; }

    /// <summary>
    /// Signs in with user name and password: the session, or null when the server refuses without an error.
    /// The server may correct the user name's spelling and ask for an MFA code (with the secret to set up when
    /// the user has none yet).
    /// </summary>
    public static MSBinaryString PasswordAuthentication(string hostAndPort, ref string userName, string password, bool passwordOnlyLogin,
        string trustedDeviceToken, out bool mfaCodeRequired, out string mfaSecret)
    {
        using (var login = new FastRpcClient(hostAndPort))
        {
            login.RemoteCertificateValidationCallback = CertificateHelper2.GetRemoteCertificateValidationCallback();
            BinaryReader reader = login.Request(MsrpcOpCodes.FastRpcLogin, writer =>
            {
                ApiSerializer.Write<string>(writer, userName);
                ApiSerializer.Write<string>(writer, password);
                ApiSerializer.Write<string>(writer, CultureInfo.CurrentCulture.Name);
                ApiSerializer.Write<string>(writer, CultureInfo.CurrentUICulture.Name);
                ApiSerializer.Write<string>(writer, "RalviRio/" + MSEnv.AppVersion);
                ApiSerializer.Write<string>(writer, Environment.MachineName);
                ApiSerializer.Write<string>(writer, trustedDeviceToken);
            });
            MSBinaryString? sessionID = ApiSerializer.Read<MSBinaryString?>(reader);
            userName = ApiSerializer.Read<string>(reader);
            mfaCodeRequired = ApiSerializer.Read<bool>(reader);
            mfaSecret = ApiSerializer.Read<string>(reader);
            if (!sessionID.HasValue)
            {
                throw new ServerLoginFailedException();
            }

            return sessionID.Value;
        }
    }

    /// <summary>
    /// Signs in as the Windows user running the client.
    /// </summary>
    public static MSBinaryString WindowsAuthentication(string hostAndPort, ref string userName)
    {
        using (var login = new FastRpcClient(hostAndPort) { Negotiate = true })
        {
            login.RemoteCertificateValidationCallback = CertificateHelper2.GetRemoteCertificateValidationCallback();
            BinaryReader reader = login.Request(MsrpcOpCodes.Authenticate, writer => { });
            MSBinaryString? sessionID = ApiSerializer.Read<MSBinaryString?>(reader);
            userName = ApiSerializer.Read<string>(reader);
            if (!sessionID.HasValue)
            {
                throw new ServerLoginFailedException();
            }

            return sessionID.Value;
        }
    }

    /// <summary>
    /// Asks the server how the user signs in: with a password (Internal) or at an OpenID provider.
    /// </summary>
    public static AuthenticationPrecheckResult AuthenticationTypePrecheck(string hostAndPort, string userName, bool interactive)
    {
        using (var login = new FastRpcClient(hostAndPort))
        {
            login.RemoteCertificateValidationCallback = CertificateHelper2.GetRemoteCertificateValidationCallback();
            BinaryReader reader = login.Request(MsrpcOpCodes.AuthenticationSessionCreate, writer =>
            {
                ApiSerializer.Write<string>(writer, userName);
                ApiSerializer.Write<bool>(writer, interactive);
            });
            return new AuthenticationPrecheckResult(
                ApiSerializer.Read<OpenIdAuthenticationType>(reader),
                ApiSerializer.Read<string>(reader),
                ApiSerializer.Read<MSBinaryString?>(reader));
        }
    }

    /// <summary>
    /// Waits until the user signed in at the OpenID provider the precheck named: the session, or null.
    /// </summary>
    public static MSBinaryString? AuthenticateOpenIDConnect(string hostAndPort, AuthenticationPrecheckResult precheck, bool keepSession, out string userName)
    {
        userName = null;
        if (!precheck.AuthenticationSessionToken.HasValue)
        {
            return null;
        }

        DateTime until = DateTime.UtcNow.AddMinutes(5);
        while (DateTime.UtcNow < until)
        {
            using (var login = new FastRpcClient(hostAndPort))
            {
                login.RemoteCertificateValidationCallback = CertificateHelper2.GetRemoteCertificateValidationCallback();
                BinaryReader reader = login.Request(MsrpcOpCodes.AuthenticationSessionRequestState, writer =>
                {
                    ApiSerializer.Write<MSBinaryString>(writer, precheck.AuthenticationSessionToken.Value);
                    ApiSerializer.Write<bool>(writer, keepSession);
                });
                bool finished = ApiSerializer.Read<bool>(reader);
                MSBinaryString? sessionID = ApiSerializer.Read<MSBinaryString?>(reader);
                string name = ApiSerializer.Read<string>(reader);
                if (finished)
                {
                    userName = name;
                    return sessionID;
                }
            }

            Thread.Sleep(1000);
        }

        return null;
    }

    /// <summary>
    /// Sends one request over the connection and returns the reader of its answer.
    /// </summary>
    protected BinaryReader Request(byte opCode, Action<BinaryWriter> writeRequest)
    {
        _rpcClient.RemoteCertificateValidationCallback = RemoteCertificateValidationCallback;
        return _rpcClient.Request(opCode, writeRequest);
    }

    protected void CloseConnection()
    {
        _rpcClient.Close();
    }

    public virtual void Dispose()
    {
        CloseConnection();
    }
}
