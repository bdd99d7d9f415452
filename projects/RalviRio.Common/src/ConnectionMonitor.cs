using System.Net;
using System.Net.Sockets;
using System.Threading;
using Rebex.Net;

/// <summary>
/// What a mailbox connection reports while it works: the commands it sends (the mailboxes report each one) and the
/// bytes its socket sends and receives (through MonitoredSocketFactory). The server's mailboxes name the interface.
/// </summary>
internal interface IConnectionMonitor
{
	void CommandsSent(int count);

	void BytesTransferred(int sent, int received);
}

/// <summary>
/// Counts the commands a mailbox connection sends to its server and the bytes it sends and receives.
/// </summary>
internal sealed class ConnectionMonitor : IConnectionMonitor
{
	private long _commandsSent;
	private long _bytesSent;
	private long _bytesReceived;

	public void CommandsSent(int count)
	{
		Interlocked.Add(ref _commandsSent, count);
	}

	public void BytesTransferred(int sent, int received)
	{
		Interlocked.Add(ref _bytesSent, sent);
		Interlocked.Add(ref _bytesReceived, received);
	}
}

/// <summary>
/// The socket factory a monitored mail connection (POP3, IMAP, SMTP) is given: direct sockets whose traffic is reported
/// to the connection monitor.
/// </summary>
internal sealed class MonitoredSocketFactory : ISocketFactory
{
	private readonly IConnectionMonitor _monitor;

	public MonitoredSocketFactory(IConnectionMonitor monitor)
	{
		_monitor = monitor;
	}

	public ISocket CreateSocket()
	{
		return new MonitoredSocket(new ProxySocket(), _monitor);
	}

	private sealed class MonitoredSocket : ISocket
	{
		private readonly ISocket _inner;
		private readonly IConnectionMonitor _monitor;

		public MonitoredSocket(ISocket inner, IConnectionMonitor monitor)
		{
			_inner = inner;
			_monitor = monitor;
		}

		public int Timeout
		{
			get { return _inner.Timeout; }
			set { _inner.Timeout = value; }
		}

		public EndPoint LocalEndPoint
		{
			get { return _inner.LocalEndPoint; }
		}

		public EndPoint RemoteEndPoint
		{
			get { return _inner.RemoteEndPoint; }
		}

		public bool Connected
		{
			get { return _inner.Connected; }
		}

		public void Connect(string serverName, int serverPort)
		{
			_inner.Connect(serverName, serverPort);
		}

		public bool Poll(int microSeconds, SocketSelectMode mode)
		{
			return _inner.Poll(microSeconds, mode);
		}

		public int Receive(byte[] buffer, int offset, int count, SocketFlags socketFlags)
		{
			int received = _inner.Receive(buffer, offset, count, socketFlags);
			_monitor.BytesTransferred(0, received);
			return received;
		}

		public int Send(byte[] buffer, int offset, int count, SocketFlags socketFlags)
		{
			int sent = _inner.Send(buffer, offset, count, socketFlags);
			_monitor.BytesTransferred(sent, 0);
			return sent;
		}

		public void Close()
		{
			_inner.Close();
		}

		public void Dispose()
		{
			_inner.Dispose();
		}
	}
}
