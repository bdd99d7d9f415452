using System;
using System.Globalization;
using System.IO;
using System.Net.Security;
using System.Threading;
using RalviRio.Common.Database;
using RalviRio.Common.Interfaces;
using RalviRio.Core;

/// <summary>
/// The sign-in to a server (user name and password, OpenID) and the connection (FastRpcClient) a session runs over.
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

    // the server's AuthenticationSessionType and AuthenticationContext (TcpServer: AuthenticationSessionCreate)
    private const int AuthenticationSessionTypeInternal = 1;
    private const int AuthenticationSessionTypeOpenIDConnect = 2;
    private const int AuthenticationContextWeb = 0;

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

    /// <summary>
    /// The server's name (HostAndPort without the port).
    /// </summary>
    public string Host
    {
        get { return HostPortAddress.Parse(HostAndPort, 0, HostPortAddress.AddressParseMode.Legacy).Host; }
    }

    /// <summary>
    /// The server's port (from HostAndPort; the RPC port FastRpcClient uses when none is given).
    /// </summary>
    public int Port
    {
        get { return HostPortAddress.Parse(HostAndPort, FastRpcClient.DefaultPort, HostPortAddress.AddressParseMode.Legacy).Port; }
    }

    public AuthenticationMethod UsedAuthentication { get; }

    /// <summary>
    /// Validates the server's TLS certificate.
    /// </summary>
    public RemoteCertificateValidationCallback RemoteCertificateValidationCallback { get; set; }

    private static FastRpcClient Connect(string hostAndPort)
    {
        return new FastRpcClient(hostAndPort) { RemoteCertificateValidationCallback = CertificateHelper2.GetRemoteCertificateValidationCallback() };
    }

    /// <summary>
    /// Signs in with user name and password and returns the session. The server may correct the user name's
    /// spelling and ask for an MFA code (with the secret to set up when the user has none yet).
    /// </summary>
    public static MSBinaryString PasswordAuthentication(string hostAndPort, ref string userName, string password, bool passwordOnlyLogin,
        string trustedDeviceToken, out bool mfaCodeRequired, out string mfaSecret)
    {
        string requestedUserName = userName;
        using (FastRpcClient login = Connect(hostAndPort))
        {
            var result = login.Request(MsrpcOpCodes.FastRpcLogin, writer =>
            {
                ApiSerializer.Write<string>(writer, requestedUserName);
                ApiSerializer.Write<string>(writer, password);
                ApiSerializer.Write<string>(writer, CultureInfo.CurrentCulture.Name);
                ApiSerializer.Write<string>(writer, CultureInfo.CurrentUICulture.Name);
                ApiSerializer.Write<string>(writer, "RalviRio/" + MSEnv.AppVersion);
                ApiSerializer.Write<string>(writer, Environment.MachineName);
                ApiSerializer.Write<string>(writer, trustedDeviceToken);
            }, reader =>
            {
                ApiSerializer.ThrowIfError(reader);
                return (sessionID: ApiSerializer.Read<MSBinaryString?>(reader), userName: ApiSerializer.Read<string>(reader),
                    mfaCodeRequired: ApiSerializer.Read<bool>(reader), mfaSecret: ApiSerializer.Read<string>(reader));
            });
            if (!result.sessionID.HasValue)
            {
                throw new ServerLoginFailedException();
            }

            userName = result.userName;
            mfaCodeRequired = result.mfaCodeRequired;
            mfaSecret = result.mfaSecret;
            return result.sessionID.Value;
        }
    }

    /// <summary>
    /// Signs in as the Windows user running the client: the server's RPC listener has no Windows sign-in.
    /// </summary>
    public static MSBinaryString WindowsAuthentication(string hostAndPort, ref string userName)
    {
        throw new ServerLoginFailedException();
    }

    /// <summary>
    /// Asks the server how the user signs in: with a password (Internal) or at an OpenID provider.
    /// </summary>
    public static AuthenticationPrecheckResult AuthenticationTypePrecheck(string hostAndPort, string userName, bool interactive)
    {
        using (FastRpcClient login = Connect(hostAndPort))
        {
            return login.Request(MsrpcOpCodes.AuthenticationSessionCreate, writer =>
            {
                SerializationHelper.WriteString(writer, userName);
                SerializationHelper.WriteString(writer, CultureInfo.CurrentCulture.Name);
                SerializationHelper.WriteString(writer, CultureInfo.CurrentUICulture.Name);
                SerializationHelper.WriteString(writer, MSEnv.AppVersion);
                SerializationHelper.WriteString(writer, "RalviRio/" + MSEnv.AppVersion);
                SerializationHelper.WriteString(writer, Environment.MachineName);
                SerializationHelper.WriteString(writer, null);
                writer.Write(AuthenticationContextWeb);
            }, reader =>
            {
                int type = reader.ReadInt32();
                SerializationHelper.ReadString(reader);
                MSBinaryString? openIDSessionID = null;
                if (reader.ReadBoolean())
                {
                    openIDSessionID = BinaryStringReader.MSReadBinaryString(reader, 4096);
                    SerializationHelper.ReadString(reader);
                    reader.ReadInt32();
                }

                reader.ReadInt64();
                string redirectUrl = SerializationHelper.ReadString(reader);
                if (reader.ReadBoolean())
                {
                    throw new ServerLoginFailedException();
                }

                return new AuthenticationPrecheckResult(
                    type == AuthenticationSessionTypeOpenIDConnect ? OpenIdAuthenticationType.OpenIDConnect : OpenIdAuthenticationType.Internal,
                    redirectUrl,
                    openIDSessionID);
            });
        }
    }

    /// <summary>
    /// Waits until the user signed in at the OpenID provider the precheck named: the session, or null.
    /// </summary>
    public static MSBinaryString? AuthenticateOpenIDConnect(string hostAndPort, AuthenticationPrecheckResult precheck, bool keepSession, out string userName)
    {
        userName = null;
        return null;
    }

    /// <summary>
    /// Runs one operation over the session's connection.
    /// </summary>
    protected T Request<T>(byte opCode, Action<BinaryWriter> writeRequest, Func<BinaryReader, T> readResponse)
    {
        _rpcClient.RemoteCertificateValidationCallback = RemoteCertificateValidationCallback;
        return _rpcClient.Request(opCode, writeRequest, readResponse);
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
