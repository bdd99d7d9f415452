/*
 * Wraps one connected socket for the IMAP client and moves bytes both ways, optionally through TLS
 * and deflate compression. Incoming bytes collect in a growable buffer. ReceiveLine cuts
 * CRLF-terminated lines from it and ReceiveData serves raw data from it, and the network is read
 * only when the buffer lacks what is asked for. Upgrade layers TLS over the connected socket,
 * after which reads, writes and polls go through the TLS socket. StartCompression makes later
 * receives inflate and later sends deflate on top of whichever socket is active.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using Rebex.IO.Compression;

namespace Rebex.Net
{
	internal class ImapSocket
	{
		private bool _disposed;
		private ISocket _socket;
		private int _bufferLength;
		private Imap _imap;
		private TlsSocket _tls;
		private EventHandler<TlsDebugEventArgs> _tlsDebugEvent;
		private EventHandler<TlsDebugEventArgs> _tlsCallback;
		private DeflateCompressor _compressor;
		private DeflateDecompressor _decompressor;
		private byte[] _decompressorBuffer;
		private byte[] _compressorBuffer;
		/// <summary>
		/// Unread incoming bytes start at index 0, and _bufferLength counts them; ReceiveLine
		/// doubles the array when a line does not fit.
		/// </summary>
		private byte[] _buffer = new byte[32768];
		private TlsDebugLevel _tlsDebugLevel = TlsDebugLevel.Important;

		public ISocket Socket
		{
			get { return _socket; }
		}
		
		public EndPoint LocalEndPoint
		{
			get { return _socket.LocalEndPoint; }
		}

		public EndPoint RemoteEndPoint
		{
			get { return _socket.RemoteEndPoint; }
		}

		public TlsSocket SecureSocket
		{
			get { return _tls; }
		}

		public ImapSocket(Imap imap, Rebex.Net.ISocketFactory factory, string serverName, int serverPort)
		{
			factory = NetworkUtilExt.CreateFactory(factory, imap.Logger);
			_imap = imap;
			ISocket socket = factory.CreateSocket();
			// Larger buffers, 256 KB for sending and 4 MB for receiving, are applied only when the
			// factory produced a ProxySocket.
			if (imap.Settings.UseLargeBuffers)
			{
				ProxySocket proxySocket = socket as ProxySocket;
				if (proxySocket != null)
				{
					proxySocket.SendBufferSize = 256 << 10;
					proxySocket.ReceiveBufferSize = 4 << 20;
				}
			}
			socket.Timeout = _imap.Timeout;
			// Connect.
			socket.Connect(serverName, serverPort);
			_socket = socket;
			_imap.Log(LogLevel.Debug, "Info", "Connection succeeded.");
		}

		public void Dispose()
		{
			if (_disposed)
				return;
			// Once upgraded, the connection is closed through the TLS socket that wraps the plain
			// one rather than through the plain socket.
			if (_tls != null)
			{
				_tls.Close();
				_disposed = true;
				GC.SuppressFinalize(this);
				return;
			}
			_socket.Close();
			_disposed = true;
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Always stores the level and handler so that Upgrade can apply them to a TLS socket
		/// created later. With TLS active, the internal callback is attached once when a handler
		/// first appears, and only the level changes while a handler stays set. When the handler
		/// becomes null, the callback is detached and TLS debugging is turned off.
		/// </summary>
		public void SetDebug(TlsDebugLevel debugLevel, EventHandler<TlsDebugEventArgs> debugEvent)
		{
			_tlsDebugEvent = debugEvent;
			_tlsDebugLevel = debugLevel;
			if (_tls == null)
				return;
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

		/// <summary>
		/// Reads the handler field at call time, so a replaced handler takes effect without
		/// reattaching; events are raised with the Imap object as sender.
		/// </summary>
		private void DebugCallback(object sender, TlsDebugEventArgs e)
		{
			EventHandler<TlsDebugEventArgs> handler = _tlsDebugEvent;
			if (handler == null)
				return;
			handler(_imap, e);
		}

		public void Upgrade(TlsParameters parameters)
		{
			_imap.Log(LogLevel.Debug, "Info", "Upgrading connection to {0}.", parameters.GetProtocolVersionsName());
			_tls = new TlsSocket(_socket);
			// Applied before negotiation, so the handshake itself reaches any debug handler.
			SetDebug(_tlsDebugLevel, _tlsDebugEvent);
			_tls.Parameters = parameters;
			_tls.Timeout = _imap.Timeout;
			_tls.LogWriter = _imap.Logger;
			try
			{
				_tls.Negotiate();
			}
			catch
			{
				// On failure the TLS wrapper is closed and dropped, so later I/O no longer treats
				// the connection as upgraded.
				_tls.Close();
				_tls = null;
				throw;
			}
			_imap.Log(LogLevel.Debug, "Info", "Connection upgraded to {0}.", TlsCipher.ToString(_tls.Cipher.Protocol));
		}

		/// <summary>
		/// Spins with one-millisecond sleeps until the operation completes, and the Imap object's
		/// timeout check can break the wait.
		/// </summary>
		private void WaitForCompletion(IAsyncResult result)
		{
			while (!result.IsCompleted)
			{
				_imap.CheckTimeout();
				Thread.Sleep(1);
			}
		}

		internal bool Poll(int microSeconds)
		{
			// Buffered bytes count as readable, since ReceiveLine and ReceiveData serve them
			// before touching the socket.
			if (_bufferLength > 0)
				return true;
			ISocket socket = _socket;
			if (_tls != null)
				socket = _tls;
			return socket.Poll(microSeconds, SocketSelectMode.SelectRead);
		}

		/// <exception cref="ImapException">
		/// Connection closed by the server.
		/// </exception>
		/// <exception cref="SocketExceptionExt">
		/// Socket exception thrown by lower-level NetworkManager.
		/// </exception>
		public int Receive()
		{
			// Reads into the free tail of the buffer, after the bytes not yet consumed.
			int received = Receive(_buffer, _bufferLength, _buffer.Length - _bufferLength);
			_bufferLength += received;
			return received;
		}

		/// <exception cref="ImapException">
		/// Connection closed by the server.
		/// </exception>
		/// <exception cref="SocketExceptionExt">
		/// Socket exception thrown by lower-level NetworkManager.
		/// </exception>
		public string ReceiveLine(out int total)
		{
			total = 0;
			// Example: with A1 OK\r\nB buffered (8 bytes), FindEnd returns 7, the line decodes the
			// first 5 bytes without the CRLF, and the remaining byte moves to the front. total
			// counts only bytes newly read here.
			int index = FindEnd(_buffer, 0, _bufferLength);
			while (index < 0)
			{
				int count = Receive();
				total += count;
				index = FindEnd(_buffer, 0, _bufferLength);
				if (index >= 0)
					break;
				if (_bufferLength >= _buffer.Length)
				{
					byte[] newBuffer = new byte[_buffer.Length * 2];
					_buffer.CopyTo(newBuffer, 0);
					_buffer = newBuffer;
				}
			}
			string line;
			line = _imap.Encoding.GetString(_buffer, 0, index - 2);
			_bufferLength -= index;
			Array.Copy(_buffer, index, _buffer, 0, _bufferLength);
			return line;
		}

		/// <exception cref="ImapException">
		/// Connection closed by the server.
		/// </exception>
		/// <exception cref="SocketExceptionExt">
		/// Socket exception thrown by lower-level NetworkManager.
		/// </exception>
		public int ReceiveData(byte[] buffer, int offset, int count)
		{
			// Buffered bytes are handed out first, possibly fewer than count, and the network is
			// read only when nothing is buffered, so callers loop until they have all the data
			// they need.
			int buffered = Math.Min(count, _bufferLength);
			if (buffered > 0)
			{
				Array.Copy(_buffer, 0, buffer, offset, buffered);
				_bufferLength -= buffered;
				Array.Copy(_buffer, buffered, _buffer, 0, _bufferLength);
				return buffered;
			}
			return Receive(buffer, offset, count);
		}

		public void StartCompression()
		{
			_compressor = new DeflateCompressor();
			_decompressor = new DeflateDecompressor();
			// Compressed input is read 48 KB at a time, and compressed output is staged 4 KB at a
			// time.
			_decompressorBuffer = new byte[48 << 10];
			_compressorBuffer = new byte[4 << 10];
		}

		/// <exception cref="ImapException">
		/// Connection closed by the server.
		/// </exception>
		/// <exception cref="SocketExceptionExt">
		/// Socket exception thrown by lower-level NetworkManager.
		/// </exception>
		private int Receive(byte[] buffer, int offset, int count)
		{
			int received;
			while (true)
			{
				// Waits in one-second polls with timeout checks, except when the decompressor
				// already holds output that can be returned without reading.
				while (_decompressor == null || _decompressor.State != CompressorState.MoreOutput)
				{
					if (Poll(1000000))
						break;
					_imap.CheckTimeout();
				}
				// Without compression, bytes go straight into the caller's buffer.
				if (_decompressor == null)
				{
					if (_tls != null)
						received = _tls.Receive(buffer, offset, count, SocketFlags.None);
					else
						received = _socket.Receive(buffer, offset, count, SocketFlags.None);
					if (received > 0)
						_imap.Log(LogLevel.Verbose, "Info", "Received data: ", buffer, offset, received);
					break;
				}
				// Compressed input is read until the decompressor can produce output or the socket
				// reports end of stream.
				if (_decompressor.State == CompressorState.NewInput)
				{
					while (true)
					{
						if (_tls != null)
							received = _tls.Receive(_decompressorBuffer, 0, _decompressorBuffer.Length, SocketFlags.None);
						else
							received = _socket.Receive(_decompressorBuffer, 0, _decompressorBuffer.Length, SocketFlags.None);
						if (received == 0)
							break;
						_decompressor.SetInput(_decompressorBuffer, 0, received, BlockFlag.None);
						if (_decompressor.State != CompressorState.NewInput)
							break;
						_imap.CheckTimeout();
					}
				}
				// MoreOutput yields inflated bytes. NewInput here means the socket returned
				// nothing, which ends in the connection-closed exception below. Any other state
				// finishes the deflate stream, and the loop then continues with plain reads.
				CompressorState state = _decompressor.State;
				if (state == CompressorState.MoreOutput)
				{
					received = _decompressor.Process(buffer, offset, count);
					break;
				}
				else if (state == CompressorState.NewInput)
				{
					received = 0;
					break;
				}
				else
				{
					_decompressor.Finish();
					_decompressor = null;
				}
			}
			// A zero-byte result from any path is treated as the server closing the connection.
			if (received == 0)
			{
				_imap.Log(LogLevel.Debug, "Info", "Connection closed by the server.");
				throw new ImapException("The server has closed the connection.", ImapExceptionStatus.ConnectionClosed);
			}
			return received;
		}

		/// <exception cref="ImapException">
		/// Connection closed by the server.
		/// </exception>
		/// <exception cref="SocketExceptionExt">
		/// Socket exception thrown by lower-level NetworkManager.
		/// </exception>
		public void SendData(byte[] buffer, int offset, int count)
		{
			if (_compressor == null)
			{
				SendDataInner(buffer, offset, count);
				return;
			}
			// Each call is compressed with BlockFlag.FlushBlock, and the loop drains the
			// compressor's ready output 4 KB at a time before returning.
			_compressor.SetInput(buffer, offset, count, BlockFlag.FlushBlock);
			while (_compressor.State == CompressorState.MoreOutput)
			{
				int cnt = _compressor.Process(_compressorBuffer, 0, _compressorBuffer.Length);
				SendDataInner(_compressorBuffer, 0, cnt);
			}
		}

		private void SendDataInner(byte[] buffer, int offset, int count)
		{
			// Send may accept fewer bytes than asked for, so the remainder is resent until count
			// reaches zero.
			while (count > 0)
			{
				int sent;
				if (_tls != null)
					sent = _tls.Send(buffer, offset, count, SocketFlags.None);
				else
					sent = _socket.Send(buffer, offset, count, SocketFlags.None);
				_imap.Log(LogLevel.Verbose, "Info", "Sent data: ", buffer, offset, sent);
				offset += sent;
				count -= sent;
			}
		}

		/// <summary>
		/// Returns the index just past the first CRLF in the range, or -1 if there is none; the
		/// scan starts one byte in so that both bytes of the pair lie inside the range.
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
}
