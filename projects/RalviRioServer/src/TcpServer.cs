/*
 * The RPC listener the client connects to: TCP with TLS from the first byte, using the server
 * certificate. Each connection runs on its own thread and carries a sequence of operations, each an
 * op code (MsrpcOpCodes) followed by its request, answered before the next is read:
 *   Authenticate: the client's version; answered with MsrpcStatus OK, or ErrorVersionIncompatible
 *     when it is not the server's version.
 *   FastRpcLogin: user name, password, client culture and UI culture, user agent, machine name and
 *     trusted device token; answered with the error flag, then the session ID, the user name, whether
 *     a second factor is required and the second factor secret.
 *   FastRpc: session ID, operation name and the request as a length and bytes; answered with
 *     MsrpcStatus (ErrorSessionNotFound when the session is unknown or expired) and, when OK, the
 *     response (as ApiDispatcher writes it) as a length and bytes.
 *   ClientLauncherConnect, ClientLauncherDownload: the launcher's version, or the client package ID;
 *     answered with the error flag and the package ID, or the package as a length and bytes.
 *   AuthenticationSessionCreate, AuthenticationSessionRequestState, UnlockSessionWithMfaCode: as the
 *     RPC over HTTPS (RpcOverHttpHandler) carries them.
 *   Close: ends the connection.
 * Values are written as ApiSerializer writes them.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using RalviRio.Common.Interfaces;
using RalviRio.Core;
using RalviRio.Server;
using AuthenticationSessionState2 = RalviRio.Common.Communication.AuthenticationSessionState;

/// <summary>
/// Start binds the listener and starts a background thread that accepts clients. Each client gets
/// its own thread running RunConnection, which does the TLS handshake and then reads one op code at
/// a time and passes it to ProcessOperation. ProcessOperation decodes the request, calls
/// ServiceHost, the client launcher service or the FastRpcInvokeHandler delegate given to the
/// constructor, and writes the reply into an in-memory buffer. RunConnection copies that buffer to
/// the TLS stream before it reads the next op code. Connection threads share only the certificate
/// and the stop flag, and both are volatile so changes made by other threads are seen. LocalPort is
/// valid only after Start.
/// </summary>
internal delegate MSMemoryStream FastRpcInvokeHandler(RemoteClientInfo remoteInfo, MSBinaryString sessionID, string method, MSMemoryStream requestStream);

internal sealed class TcpServer : IDisposable
{
    private readonly IPAddress _address;
    private readonly int _port;
    private readonly ServiceHost _service;
    private readonly FastRpcInvokeHandler _invoke;
    private readonly IClientLauncherService _clientLauncher;
    /// <summary>
    /// Each connection reads this once, at its handshake, so a new value affects only connections
    /// accepted afterwards.
    /// </summary>
    private volatile X509Certificate _certificate;
    private TcpListener _listener;
    /// <summary>
    /// Set by Stop so that the threads treat the exceptions caused by closing the listener as
    /// shutdown and do not log them as errors.
    /// </summary>
    private volatile bool _stopped;

    public TcpServer(IPAddress address, int port, X509Certificate certificate, ServiceHost service, FastRpcInvokeHandler invoke, IClientLauncherService clientLauncher)
    {
        if (address == null) throw new ArgumentNullException(nameof(address));
        if (certificate == null) throw new ArgumentNullException(nameof(certificate));
        if (service == null) throw new ArgumentNullException(nameof(service));
        if (invoke == null) throw new ArgumentNullException(nameof(invoke));

        _address = address;
        _port = port;
        _certificate = certificate;
        _service = service;
        _invoke = invoke;
        _clientLauncher = clientLauncher;
    }

    /// <summary>
    /// The certificate new connections are given; connections already open keep theirs.
    /// </summary>
    public X509Certificate Certificate
    {
        get { return _certificate; }
        set { _certificate = value; }
    }

    /// <summary>
    /// The port the listener is bound to, once started (the configured port, or the one the system
    /// chose for port 0).
    /// </summary>
    public int LocalPort
    {
        // _listener is assigned only in Start, so calling this before Start throws a
        // NullReferenceException.
        get { return ((IPEndPoint)_listener.LocalEndpoint).Port; }
    }

    /// <summary>
    /// Binds the listener, so a port in use fails here, and accepts connections in the background.
    /// </summary>
    public void Start()
    {
        _listener = new TcpListener(_address, _port);
        // With IPv6Only set, an IPv6 address serves only IPv6 clients and is not dual-mode, so
        // IPv4 clients need a listener bound to an IPv4 address.
        if (_address.AddressFamily == AddressFamily.InterNetworkV6)
        {
            _listener.Server.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.IPv6Only, true);
        }
        _listener.Start();

        // A background thread does not keep the process alive once the foreground threads have
        // ended.
        Thread acceptThread = new Thread(AcceptConnections);
        acceptThread.IsBackground = true;
        acceptThread.Start();
    }

    public void Stop()
    {
        // The flag is set before the listener stops, so the exception that the blocked
        // AcceptTcpClient then throws is not logged and the accept loop ends.
        _stopped = true;
        if (_listener != null)
        {
            _listener.Stop();
        }
    }

    public void Dispose()
    {
        Stop();
    }

    private void AcceptConnections()
    {
        while (!_stopped)
        {
            TcpClient client;
            try
            {
                client = _listener.AcceptTcpClient();
            }
            catch (Exception ex)
            {
                // Any accept failure ends the loop for good; only failures that happen while the
                // server is not stopping are logged.
                if (!_stopped)
                {
                    Logger.Exception("TcpServer.AcceptConnections", ex);
                }
                return;
            }

            // client is declared inside the loop, so each lambda captures its own connection and
            // not a variable the loop overwrites.
            Thread connectionThread = new Thread(() => RunConnection(client));
            connectionThread.IsBackground = true;
            connectionThread.Start();
        }
    }

    private void RunConnection(TcpClient client)
    {
        try
        {
            // Both usings dispose the TLS stream and the socket however the loop ends: on Close,
            // at end of stream, or through an exception.
            using (client)
            using (SslStream stream = new SslStream(client.GetStream(), false))
            {
                // No client certificate is requested, only TLS 1.2 is allowed and revocation is
                // not checked. _certificate is read at this point, so a later change to
                // Certificate does not affect this connection.
                stream.AuthenticateAsServer(_certificate, false, SslProtocols.Tls12, false);

                // The remote endpoint is captured once and passed to every operation on this
                // connection.
                RemoteClientInfo remoteInfo = new RemoteClientInfo((IPEndPoint)client.Client.RemoteEndPoint);
                BinaryReader reader = new BinaryReader(stream);
                BinaryWriter writer = new BinaryWriter(stream);

                for (;;)
                {
                    // ReadByte returns -1 when the client has closed the stream, which ends the
                    // connection just as the Close op code does.
                    int opCode = stream.ReadByte();
                    if (opCode < 0 || opCode == MsrpcOpCodes.Close)
                    {
                        return;
                    }

                    // The whole reply is built in memory before anything is sent. If
                    // ProcessOperation throws, no partial reply reaches the client, and the catch
                    // below closes the connection.
                    using (MSMemoryStream response = new MSMemoryStream())
                    {
                        ProcessOperation((byte)opCode, remoteInfo, reader, new BinaryWriter(response));
                        response.Seek(0, SeekOrigin.Begin);
                        response.CopyTo(stream);
                    }
                    // This flushes the BinaryWriter on the TLS stream, pushing the copied reply
                    // out before the next op code is read.
                    writer.Flush();
                }
            }
        }
        catch (Exception ex)
        {
            if (!_stopped)
            {
                Logger.Exception("TcpServer.RunConnection", ex);
            }
        }
    }

    private void ProcessOperation(byte opCode, RemoteClientInfo remoteInfo, BinaryReader reader, BinaryWriter writer)
    {
        switch (opCode)
        {
            case MsrpcOpCodes.Authenticate:
                {
                    string clientVersion = ApiSerializer.Read<string>(reader);
                    // The check is an exact string comparison, so any difference from
                    // MSEnv.AppVersion, even in format, gives ErrorVersionIncompatible as a single
                    // status byte.
                    writer.Write((byte)(clientVersion == MSEnv.AppVersion ? MsrpcStatus.OK : MsrpcStatus.ErrorVersionIncompatible));
                    return;
                }

            case MsrpcOpCodes.FastRpcLogin:
                {
                    string userName = ApiSerializer.Read<string>(reader);
                    string password = ApiSerializer.Read<string>(reader);
                    string clientCulture = ApiSerializer.Read<string>(reader);
                    string clientUICulture = ApiSerializer.Read<string>(reader);
                    string userAgent = ApiSerializer.Read<string>(reader);
                    string machineName = ApiSerializer.Read<string>(reader);
                    string trustedDeviceToken = ApiSerializer.Read<string>(reader);
                    MSBinaryString? sessionID;
                    bool mfaCodeRequired;
                    string mfaSecret;
                    try
                    {
                        // userName is passed by ref, so the service may replace it, and the reply
                        // carries the value it leaves.
                        sessionID = _service.SessionLogin(remoteInfo, ref userName, password, clientCulture, clientUICulture, userAgent, machineName, LoginFlags.None, trustedDeviceToken, out mfaCodeRequired, out mfaSecret);
                    }
                    catch (Exception ex)
                    {
                        // On failure the reply is whatever ApiSerializer.WriteError writes, in
                        // place of the false flag and the login results.
                        ApiSerializer.WriteError(writer, ex);
                        return;
                    }
                    // The false written first is the error flag and means success; the session
                    // fields follow in the order the client reads them.
                    writer.Write(false);
                    ApiSerializer.Write(writer, sessionID);
                    ApiSerializer.Write(writer, userName);
                    ApiSerializer.Write(writer, mfaCodeRequired);
                    ApiSerializer.Write(writer, mfaSecret);
                    return;
                }

            case MsrpcOpCodes.FastRpc:
                {
                    MSBinaryString sessionID = ApiSerializer.Read<MSBinaryString>(reader);
                    string method = ApiSerializer.Read<string>(reader);
                    using (MSMemoryStream request = new MSMemoryStream())
                    {
                        // The request arrives as a length-prefixed byte array and is copied into a
                        // stream for the handler.
                        byte[] requestData = ApiSerializer.Read<byte[]>(reader);
                        request.Write(requestData, 0, requestData.Length);
                        MSMemoryStream response;
                        try
                        {
                            response = _invoke(remoteInfo, sessionID, method, request);
                        }
                        catch (ServerLoginFailedException)
                        {
                            writer.Write((byte)MsrpcStatus.ErrorSessionNotFound);
                            return;
                        }
                        catch (Exception ex)
                        {
                            // Any other failure is logged and written as an error into the
                            // response body, so the status is still OK and the client reads the
                            // error where it expects the response.
                            Logger.Exception("TcpServer.FastRpc:" + method, ex);
                            response = new MSMemoryStream();
                            ApiSerializer.WriteError(new BinaryWriter(response), ex);
                        }
                        // The handler's response stream is disposed once its bytes have been
                        // written out as a length-prefixed array.
                        using (response)
                        {
                            writer.Write((byte)MsrpcStatus.OK);
                            ApiSerializer.Write(writer, response.ToArray());
                        }
                    }
                    return;
                }

            case MsrpcOpCodes.ClientLauncherConnect:
                {
                    string clientLauncherVersion = ApiSerializer.Read<string>(reader);
                    string clientUniqueID;
                    try
                    {
                        clientUniqueID = _clientLauncher.Connect(clientLauncherVersion);
                    }
                    catch (Exception ex)
                    {
                        ApiSerializer.WriteError(writer, ex);
                        return;
                    }
                    writer.Write(false);
                    ApiSerializer.Write(writer, clientUniqueID);
                    return;
                }

            case MsrpcOpCodes.ClientLauncherDownload:
                {
                    string clientUniqueID = ApiSerializer.Read<string>(reader);
                    // package stays null when Download returns no stream, and that null is what
                    // gets serialized after the success flag.
                    byte[] package = null;
                    try
                    {
                        using (Stream packageStream = _clientLauncher.Download(clientUniqueID))
                        {
                            if (packageStream != null)
                            {
                                MemoryStream buffer = new MemoryStream();
                                packageStream.CopyTo(buffer);
                                package = buffer.ToArray();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ApiSerializer.WriteError(writer, ex);
                        return;
                    }
                    writer.Write(false);
                    ApiSerializer.Write(writer, package);
                    return;
                }

            case MsrpcOpCodes.AuthenticationSessionCreate:
                {
                    AuthenticationSessionRequest request = AuthenticationSessionRequest.Deserialize(reader);
                    AuthenticationSession2 authenticationSession;
                    try
                    {
                        authenticationSession = _service.AuthenticationSessionCreate(remoteInfo, request);
                    }
                    catch (Exception ex)
                    {
                        // A failure is turned into a failed session object instead of an error
                        // flag, so the reply has the same shape either way.
                        authenticationSession = AuthenticationSession2.Failed(ex);
                    }
                    authenticationSession.Serialize(writer);
                    return;
                }

            case MsrpcOpCodes.AuthenticationSessionRequestState:
                {
                    MSBinaryString sessionToken = ApiSerializer.Read<MSBinaryString>(reader);
                    AuthenticationSessionState3 state;
                    try
                    {
                        state = _service.AuthenticationSessionState(sessionToken, false);
                    }
                    catch
                    {
                        // Any exception, whatever its cause, is reported to the client as the
                        // NotFound state.
                        state = new AuthenticationSessionState3 { State = AuthenticationSessionState2.NotFound };
                    }
                    state.Serialize(writer);
                    return;
                }

            case MsrpcOpCodes.UnlockSessionWithMfaCode:
                {
                    MSBinaryString sessionID = ApiSerializer.Read<MSBinaryString>(reader);
                    string mfaCode = ApiSerializer.Read<string>(reader);
                    // This flag is read as a raw BinaryReader boolean and not through
                    // ApiSerializer, so the client must write it the same way.
                    bool requestTrustedDeviceToken = reader.ReadBoolean();
                    bool succeeded;
                    string trustedDeviceToken;
                    try
                    {
                        succeeded = _service.UnlockSessionWithMfaCode(remoteInfo, sessionID, mfaCode, requestTrustedDeviceToken, out trustedDeviceToken);
                    }
                    catch (Exception ex)
                    {
                        ApiSerializer.WriteError(writer, ex);
                        return;
                    }
                    // After the false error flag come the result and the trusted device token,
                    // which may be null when none was issued.
                    writer.Write(false);
                    writer.Write(succeeded);
                    ApiSerializer.Write(writer, trustedDeviceToken);
                    return;
                }

            default:
                // An unknown op code throws. RunConnection catches it, logs it unless the server
                // is stopping, and closes the connection, because the stream position can no
                // longer be trusted.
                throw new InvalidDataException("Unknown RPC operation " + opCode);
        }
    }
}
