/*
 * Keeps one POP3 connection and moves raw bytes over it. The constructor connects a plain socket,
 * and Upgrade can later wrap that socket in TLS; from then on every poll, read and write goes
 * through the TLS layer. ReceiveLine and ReceiveData share one 4096-byte buffer, so bytes that
 * arrive after a reply line wait there and are passed to the next ReceiveData call before any new
 * read. Waits are cut into short polls with CheckTimeout calls on the owning Pop3, which also
 * supplies the encoding, logger and timeout.
 */
using System;
using System.Threading;

namespace Rebex.Net
{
    /// <summary>Low-level POP3 control connection (plain or TLS).</summary>
    internal class Pop3Control
    {
        private bool _disposed;
        private ISocket _socket;
        /// <summary>
        /// Number of unread bytes at the start of _buffer. ReceiveLine leaves the bytes after a
        /// line end there, and ReceiveData consumes them and sets this back to zero.
        /// </summary>
        private int _bufferLength;
        private Pop3 _pop3;
        /// <summary>
        /// Stays null until Upgrade negotiates successfully. While it is set, Poll, Receive,
        /// SendLine and Dispose use it instead of _socket.
        /// </summary>
        private TlsSocket _tls;
        private EventHandler<TlsDebugEventArgs> _tlsDebugEvent;
        /// <summary>
        /// Set when DebugCallback is subscribed to the TLS socket's DebugEvent and cleared when it
        /// is removed; SetDebug reads it to decide whether to attach, update or detach.
        /// </summary>
        private EventHandler<TlsDebugEventArgs> _tlsCallback;

        public ISocket Socket
        {
            get { return _socket; }
        }

        public System.Net.EndPoint LocalEndPoint
        {
            get { return _socket.LocalEndPoint; }
        }

        public System.Net.EndPoint RemoteEndPoint
        {
            get { return _socket.RemoteEndPoint; }
        }

        public TlsSocket SecureSocket
        {
            get { return _tls; }
        }

        private byte[] _buffer = new byte[4096];
        private TlsDebugLevel _tlsDebugLevel = TlsDebugLevel.Important;

        public Pop3Control(Pop3 pop3, ISocketFactory factory, string serverName, int serverPort)
        {
            factory = NetworkUtilExt.CreateFactory(factory, pop3.Logger);
            _pop3 = pop3;

            ISocket socket = factory.CreateSocket();
            socket.Timeout = _pop3.Timeout;
            socket.Connect(serverName, serverPort);
            // The socket is stored only after Connect returns, so a failed connection throws out
            // of the constructor without keeping a socket.
            _socket = socket;

            _pop3.Log(LogLevel.Debug, "Info", "Connection succeeded.");
        }

        public void Dispose()
        {
            // Repeated calls return here. Only one socket is closed: the TLS one when an upgrade
            // has succeeded, otherwise the plain one.
            if (_disposed)
                return;

            if (_tls != null)
                _tls.Close();
            else
                _socket.Close();

            _disposed = true;
            GC.SuppressFinalize(this);
        }

        public void SetDebug(TlsDebugLevel debugLevel, EventHandler<TlsDebugEventArgs> debugEvent)
        {
            // The level and handler are saved even before any upgrade, because Upgrade replays
            // them onto the new TLS socket through this method.
            _tlsDebugEvent = debugEvent;
            _tlsDebugLevel = debugLevel;

            if (_tls == null)
                return;

            // With no subscription, a null handler does nothing and a handler subscribes
            // DebugCallback. With a subscription, a handler only changes the level, since
            // DebugCallback reads the current handler on each event; a null handler turns TLS
            // debugging off and unsubscribes.
            if (_tlsCallback == null)
            {
                if (debugEvent == null)
                    return;

                _tlsCallback = DebugCallback;
                _tls.DebugLevel = debugLevel;
                _tls.DebugEvent += _tlsCallback;
            }
            else if (debugEvent != null)
            {
                _tls.DebugLevel = debugLevel;
            }
            else
            {
                _tls.DebugLevel = TlsDebugLevel.None;
                _tls.DebugEvent -= _tlsCallback;
                _tlsCallback = null;
            }
        }

        private void DebugCallback(object sender, TlsDebugEventArgs e)
        {
            // The field is copied to a local so that a concurrent SetDebug clearing it between the
            // check and the call cannot cause a null invocation. The Pop3 object, not the TLS
            // socket, is passed as sender.
            EventHandler<TlsDebugEventArgs> handler = _tlsDebugEvent;
            if (handler != null)
                handler(_pop3, e);
        }

        public void Upgrade(TlsParameters parameters)
        {
            _pop3.Log(LogLevel.Debug, "Info", "Upgrading connection to {0}.", new object[] { parameters.GetProtocolVersionsName() });

            _tls = new TlsSocket(_socket);
            // Debug settings are applied before Negotiate so that handshake messages reach the
            // handler.
            SetDebug(_tlsDebugLevel, _tlsDebugEvent);
            _tls.Parameters = parameters;
            _tls.Timeout = _pop3.Timeout;
            _tls.LogWriter = _pop3.Logger;

            try
            {
                _tls.Negotiate();
            }
            catch
            {
                // A failed handshake closes the TLS socket and clears the field, so later I/O and
                // Dispose fall back to the plain socket; the original exception is then rethrown.
                _tls.Close();
                _tls = null;
                throw;
            }

            _pop3.Log(LogLevel.Debug, "Info", "Connection upgraded to {0}.", new object[] { TlsCipher.ToString(_tls.Cipher.Protocol) });
        }

        private void WaitForCompletion(IAsyncResult result)
        {
            while (!result.IsCompleted)
            {
                _pop3.CheckTimeout();
                Thread.Sleep(1);
            }
        }

        internal bool Poll(int microSeconds)
        {
            // Polls whichever layer is active; the argument is in microseconds, so 10000 is 10 ms
            // and 1000000 is one second.
            ISocket socket = _tls != null ? _tls : _socket;
            return socket.Poll(microSeconds, SocketSelectMode.SelectRead);
        }

        public int ReceiveData(DestuffingStream stream, bool ignoreInvalidEndings)
        {
            int count;
            if (_bufferLength > 0)
            {
                count = _bufferLength;
                _bufferLength = 0;
            }
            else
            {
                count = Receive(_buffer, 0, _buffer.Length);
            }

            long writtenBefore = stream.Written;
            stream.Write(_buffer, 0, count);
            // The returned count is how far stream.Written advanced, not how many raw bytes were
            // received.
            count = (int)(stream.Written - writtenBefore);

            // Once the stream has seen the end of data, any bytes readable within 10 ms are a
            // protocol violation. If ignoreInvalidEndings is set, the end marker is dropped
            // instead and reading continues.
            if (stream.EndSeen)
            {
                if (Poll(10000))
                {
                    if (!ignoreInvalidEndings)
                        throw new Pop3Exception("Unexpected data following end of data.", Pop3ExceptionStatus.ServerProtocolViolation);

                    stream.ResetEndSeen();
                }
            }
            else if (ignoreInvalidEndings)
            {
                bool hasMoreData = Poll(10000);
                if (stream.IsBroken && !hasMoreData)
                    stream.ResetEndSeen();
            }

            return count;
        }

        public string ReceiveLine(out int total)
        {
            total = 0;
            int lineEnd = FindEnd(_buffer, 0, _bufferLength);

            while (lineEnd < 0)
            {
                // New bytes are appended after the unread ones, and the whole buffer is searched
                // again because a CR may end one read and its LF start the next.
                int received = Receive(_buffer, _bufferLength, _buffer.Length - _bufferLength);
                _bufferLength += received;
                total += received;

                lineEnd = FindEnd(_buffer, 0, _bufferLength);
                if (lineEnd >= 0)
                    break;

                if (_bufferLength >= _buffer.Length)
                    throw new Pop3Exception("POP3 response is too long.", Pop3ExceptionStatus.ServerProtocolViolation);
            }

            // The CRLF is dropped from the text and the rest of the buffer is shifted to the
            // front. Example: with "+OK\r\nab" buffered (7 bytes), FindEnd returns 5, the line is
            // the first 3 bytes, and the 2 remaining bytes move to index 0 with _bufferLength set
            // to 2.
            string line = _pop3.Encoding.GetString(_buffer, 0, lineEnd - 2);
            _bufferLength -= lineEnd;
            Array.Copy(_buffer, lineEnd, _buffer, 0, _bufferLength);
            return line;
        }

        private int Receive(byte[] buffer, int offset, int count)
        {
            while (true)
            {
                // While aborting, CheckTimeout also runs before each poll, so it is called even
                // when data is already waiting.
                if (_pop3.IsAborting)
                    _pop3.CheckTimeout();

                if (Poll(1000000))
                    break;

                _pop3.CheckTimeout();
            }

            int received;
            if (_tls != null)
                received = _tls.Receive(buffer, offset, count, System.Net.Sockets.SocketFlags.None);
            else
                received = _socket.Receive(buffer, offset, count, System.Net.Sockets.SocketFlags.None);

            if (received == 0)
            {
                _pop3.Log(LogLevel.Debug, "Info", "Connection closed.");
                throw new Pop3Exception("The server has closed the connection.", Pop3ExceptionStatus.ConnectionClosed);
            }

            _pop3.Log(LogLevel.Verbose, "Info", "Received data: ", buffer, offset, received);
            return received;
        }

        public void SendLine(byte[] line)
        {
            int offset = 0;
            int remaining = line.Length;

            // Send may accept fewer bytes than offered, so the loop resends from the advanced
            // offset until every byte is written.
            while (remaining > 0)
            {
                int sent;
                if (_tls != null)
                    sent = _tls.Send(line, offset, remaining, System.Net.Sockets.SocketFlags.None);
                else
                    sent = _socket.Send(line, offset, remaining, System.Net.Sockets.SocketFlags.None);

                _pop3.Log(LogLevel.Verbose, "Info", "Sent data: ", line, offset, sent);
                offset += sent;
                remaining -= sent;
            }
        }

        /// <summary>
        /// Returns the index just past the LF of the first CRLF in the range, or -1 if there is
        /// none. The scan starts one byte in so buffer[i - 1] stays inside the range, and a bare LF
        /// does not count. Example: for "AB\r\n", the match is at i = 3 and 4 is returned.
        /// </summary>
        private static int FindEnd(byte[] buffer, int offset, int count)
        {
            int end = offset + count;
            for (int i = offset + 1; i < end; i++)
            {
                if (buffer[i] == '\n' && buffer[i - 1] == '\r')
                    return i + 1;
            }

            return -1;
        }
    }

    internal sealed class Pop3Strings
    {
        private Pop3Strings()
        {
        }
    }
}
