using Rebex.Net;

/// <summary>
/// The sockets of a mailbox connection whose commands a ConnectionMonitor counts (the mailbox reports each command
/// it sends): direct connections.
/// </summary>
internal sealed class MonitoredSocketFactory : ISocketFactory
{
	private readonly ConnectionMonitor _connectionMonitor;

	public MonitoredSocketFactory(ConnectionMonitor connectionMonitor)
	{
		_connectionMonitor = connectionMonitor;
	}

	public ISocket CreateSocket()
	{
		return new ProxySocket();
	}
}
