using System;
using System.Globalization;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Threading;
using RalviRio.Core;

/// <summary>
/// The sign-in to a server and the connection it runs over: host "name[:port]" (port 8462 when none), a TCP
/// connection with TLS when the server offers it, one request after the other as MsrpcOpCodes frames
/// (an opcode byte and the values written by ApiSerializer), each answered by the server.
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

    public const int DefaultPort = 8462;

    private readonly object _connectionLock = new object();
    private TcpClient _tcpClient;
    private Stream _stream;

    protected Authentication(string hostAndPort, AuthenticationMethod usedAuthentication)
    {
        HostAndPort = hostAndPort ?? throw new ArgumentNullException(nameof(hostAndPort));
        UsedAuthentication = usedAuthentication;
    }

    /// <summary>
    /// The server, as name[:port].
    /// </summary>
    public string HostAndPort { get; }

    public AuthenticationMethod UsedAuthentication { get; }

    /// <summary>
    /// Whether the connection signs the Windows user in (Negotiate) before the first request.
    /// </summary>
    protected bool Negotiate { get; set; }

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
        using (var login = new LoginConnection(hostAndPort))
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
        using (var login = new LoginConnection(hostAndPort) { Negotiate = true })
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
        using (var login = new LoginConnection(hostAndPort))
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
            using (var login = new LoginConnection(hostAndPort))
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
    /// Opens the connection (TCP, then TLS when the server answers the TLS request with 1).
    /// </summary>
    protected Stream OpenStream()
    {
        lock (_connectionLock)
        {
            if (_stream != null)
            {
                return _stream;
            }

            HostPortAddress address = HostPortAddress.Parse(HostAndPort, DefaultPort, HostPortAddress.AddressParseMode.Legacy);
            _tcpClient = new TcpClient();
            _tcpClient.Connect(address.Host, address.Port);
            Stream stream = _tcpClient.GetStream();
            stream.WriteByte(1); // TLS wanted
            stream.Flush();
            if (stream.ReadByte() == 1)
            {
                var ssl = new SslStream(stream, false, RemoteCertificateValidationCallback ?? CertificateHelper2.GetRemoteCertificateValidationCallback());
                ssl.AuthenticateAsClient(address.Host);
                stream = ssl;
            }

            if (Negotiate)
            {
                var negotiate = new NegotiateStream(stream, false);
                negotiate.AuthenticateAsClient();
                stream = negotiate;
            }

            _stream = stream;
            return _stream;
        }
    }

    /// <summary>
    /// Sends one request and returns the reader of its answer; throws the error the server answered with.
    /// </summary>
    protected BinaryReader Request(byte opCode, Action<BinaryWriter> writeRequest)
    {
        lock (_connectionLock)
        {
            Stream stream = OpenStream();
            using (var request = new MemoryStream())
            {
                var requestWriter = new BinaryWriter(request);
                requestWriter.Write(opCode);
                writeRequest(requestWriter);
                requestWriter.Flush();
                var writer = new BinaryWriter(stream);
                writer.Write((int)request.Length);
                request.WriteTo(stream);
                writer.Flush();
            }

            var reader = new BinaryReader(stream);
            int length = reader.ReadInt32();
            byte[] response = reader.ReadBytes(length);
            if (response.Length != length)
            {
                throw new EndOfStreamException();
            }

            var responseReader = new BinaryReader(new MemoryStream(response, false));
            ApiSerializer.ThrowIfError(responseReader);
            return responseReader;
        }
    }

    protected void CloseConnection()
    {
        lock (_connectionLock)
        {
            DisposeHelper.DisposeAndNull(ref _stream);
            DisposeHelper.DisposeAndNull(ref _tcpClient);
        }
    }

    public virtual void Dispose()
    {
        CloseConnection();
    }

    private sealed class LoginConnection : Authentication
    {
        public LoginConnection(string hostAndPort)
            : base(hostAndPort, AuthenticationMethod.Standard)
        {
        }

        public new bool Negotiate
        {
            get { return base.Negotiate; }
            set { base.Negotiate = value; }
        }

        public new BinaryReader Request(byte opCode, Action<BinaryWriter> writeRequest)
        {
            return base.Request(opCode, writeRequest);
        }
    }
}
