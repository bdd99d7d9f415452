/*
 * Accepts IMAP client connections on one IPv4 TCP endpoint and hands each one to an ImapSession.
 * Start launches a background thread. That thread creates a StoreService that every session
 * shares, binds and listens, then loops on Accept and calls session.Run on the same thread before
 * it accepts again. Stop sets _stopped and closes the listening socket, which makes the blocked
 * Accept throw and ends the thread through the outer catch.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Net.Security;
using System.Threading;
using System.Security.Cryptography.X509Certificates;

internal sealed class ImapListener  // Listener
{

    private readonly ServiceClient2 serviceClient;
    private readonly IPAddress ipaddress;
    private readonly int port;
    /// <summary>
    /// Read again for each accepted connection, so replacing Certificate affects only sessions
    /// started afterwards.
    /// </summary>
    private X509Certificate _certificate;
    private readonly bool implicitSsl;
    private readonly bool connectionDebugLogEnabled;
    /// <summary>
    /// Assigned on the listener thread once it starts, so it is null until then, which is why Stop
    /// uses the null-conditional close.
    /// </summary>
    private Socket _socket;
    /// <summary>
    /// Volatile so the listener thread sees the flag that Stop writes from another thread.
    /// </summary>
    private volatile bool _stopped;

    public X509Certificate Certificate {
        get { return _certificate; }
        set { _certificate = value; }
    }

    public ImapListener(ServiceClient2 serviceClient, IPAddress ipaddress, int port, X509Certificate certificate, bool implicitSsl, bool connectionDebugLogEnabled)
    {
        this.serviceClient = serviceClient;
        this.ipaddress = ipaddress;
        this.port = port;
        Certificate = certificate;
        this.implicitSsl = implicitSsl;
        this.connectionDebugLogEnabled = connectionDebugLogEnabled;
    }

    public void Start()
    {
        Thread threadInfo = new Thread(ThreadStart);
        threadInfo.IsBackground = true;
        threadInfo.Start();
    }

    public void Stop()
    {
        // The flag is set before the close so that the exception raised in Accept is treated as a
        // shutdown and not logged.
        _stopped = true;
        _socket?.Close();
    }

    private void ThreadStart()
    {
        try
        {
            using (IImapLoginClient searcherPool = new StoreService(serviceClient, connectionDebugLogEnabled))
            {
                using (Socket socket = _socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
                {
                    socket.Bind(new IPEndPoint(ipaddress, port));
                    // Up to 8 pending connections are queued while a session is running.
                    socket.Listen(8);

                    for (; ; )
                    {
                        // Blocks until a client connects, and throws once Stop closes the socket.
                        Socket newSocket = socket.Accept();

                        try
                        {
                            // enabling tracing (see https://support.microsoft.com/en-us/kb/201213)
                            newSocket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.Debug, 1);

                            // The true argument makes the stream own the accepted socket.
                            NetworkStream stream = new NetworkStream(newSocket, System.IO.FileAccess.ReadWrite, true);

                            ImapSession session = new ImapSession((IPEndPoint)newSocket.RemoteEndPoint, stream, Certificate, searcherPool, implicitSsl, connectionDebugLogEnabled);
                            session.Run();
                        }
                        catch (Exception ex)
                        {
                            // A failing session is only logged, and the loop goes on to accept the
                            // next client.
                            Logger.Exception("ImapServer.ThreadStart:SessionRun", ex);
                        }
                    }
                }
            }

        }
        catch (Exception ex)
        {
            // Exceptions that follow a Stop call are expected and are not logged.
            if (!_stopped)
            {
                Logger.Exception("ImapServer.ThreadStart", ex);
            }
        }
    }
}
