using System;
using System.Net.Sockets;
using System.Threading;
using System.Net;

namespace Rebex.Net
{
	internal abstract class ProxySocks4Base : ProxyBase
	{
		IPEndPoint _remoteEndPoint;
		bool _socks4a;

		byte _command;
		long _address = 0x1000000;
		int _port;
		string _serverName;

		public ProxySocks4Base(bool socks4a)
		{
			_socks4a = socks4a;
		}

		public override IAsyncResult BeginConnect(string serverName, int serverPort, AsyncCallback callback, object state)
		{
			if (serverName == null)
			{
				throw new ArgumentNullException("serverName");
			}

			_command = 1; // 1 - it is CONNECT command
			_address = 0x1000000; // some unreal IP address in order to specify that server host name should be send for SOCKS 4A client
			_port = serverPort;
			_serverName = serverName;

			Begin("Connect", callback, state);

			try
			{
				IPEndPoint endPoint = ProxySocket.ToEndPoint(_proxyHost, _proxyPort);

				if (endPoint != null)
				{
					// if proxy server address has already been resolved then skip getting its host entry

					if (!_socks4a)
					{
						// for socks4 we also need to resolve server address...
						serverName = ProxySocket.GetIdnAscii(serverName);
						Dns.BeginGetHostEntry(serverName, new AsyncCallback(Connect1), endPoint);
					}
					else
					{
						// for socks4a we can simply connect to the socks server address
						SetSocket(CreateSocket(endPoint.AddressFamily), true);
						Socket.BeginConnect(endPoint, new AsyncCallback(Connect2), null);
					}

				}
				else
				{
					string hn = _proxyHost;
					hn = ProxySocket.GetIdnAscii(hn);
					Dns.BeginGetHostEntry(hn, new AsyncCallback(Connect0), null);
				}

				return _asyncResult;
			}
			catch (Exception e)
			{
				throw CancelBegin(e);
			}
		}


		public override IAsyncResult BeginConnect(System.Net.IPEndPoint endPoint, AsyncCallback callback, object state)
		{
			if (endPoint.AddressFamily != AddressFamily.InterNetwork)
			{
				throw new NotSupportedException("Socks4/Socks5 does not support IPv6 protocol.");
			}

			_command = 1; // 1 - it is CONNECT command
			_address = ProxySocket.GetAddressLongInner(endPoint.Address);
			_port = endPoint.Port;
			_serverName = null;

			Begin("Connect", callback, state);

			try
			{
				IPEndPoint proxyEndPoint = ProxySocket.ToEndPoint(_proxyHost, _proxyPort);

				if (proxyEndPoint != null)
				{
					// if proxy server address has already been resolved then skip getting its host entry

					// we can connect to the socks server address
					SetSocket(CreateSocket(proxyEndPoint.AddressFamily), true);
					Socket.BeginConnect(proxyEndPoint, new AsyncCallback(Connect2), null);
				}
				else
				{
					string hn = _proxyHost;
					hn = ProxySocket.GetIdnAscii(hn);
					Dns.BeginGetHostEntry(hn, new AsyncCallback(Connect0), null);
				}

				return _asyncResult;
			}
			catch (Exception e)
			{
				throw CancelBegin(e);
			}
		}

		public override IAsyncResult BeginListen(ProxyBase controlSocket, AsyncCallback callback, object state)
		{
			ProxySocks4Base socks = (ProxySocks4Base)controlSocket;

			if (socks._remoteEndPoint.AddressFamily != AddressFamily.InterNetwork)
			{
				throw new NotSupportedException("Socks4/Socks5 does not support IPv6 protocol.");
			}

			// specify a BIND command (socks4 cannot do Listen since Accept is the first thing invoked within BIND
			long listenAddress = ProxySocket.GetAddressLongInner(socks._remoteEndPoint.Address);
			if ((listenAddress & 0xFFFFFF) != 0)
			{
				// 2 - it is an BIND command
				_command = 2;
				_address = listenAddress;
				_port = socks._remoteEndPoint.Port;
				_serverName = null;
			}
			else
			{
				// use the Dns name if possible
				_command = 2; // 2 - it is BIND command
				_address = 0x1000000;
				_port = socks._remoteEndPoint.Port;
				_serverName = socks._serverName;
			}

			Begin("Listen", callback, state);

			try
			{
				IPEndPoint proxyEndPoint = (IPEndPoint)controlSocket.Socket.RemoteEndPoint;

				SetSocket(CreateSocket(proxyEndPoint.AddressFamily), true);
				Socket.BeginConnect(proxyEndPoint, new AsyncCallback(Connect2), null);

				return _asyncResult;
			}
			catch (Exception e)
			{
				throw CancelBegin(e);
			}
		}

		public override IAsyncResult BeginAccept(AsyncCallback callback, object state)
		{
			Begin("Accept", callback, state);

			try
			{
				BeginReadReply();
				return _asyncResult;
			}
			catch (Exception e)
			{
				throw CancelBegin(e);
			}
		}

		private void Connect0(IAsyncResult result)
		{
			try
			{
				IPHostEntry hostEntry;
				try
				{
					hostEntry = Dns.EndGetHostEntry(result);
				}
				catch (SocketException e)
				{
					throw new ProxySocketException("Unable to resolve hostname.", ProxySocketExceptionStatus.ProxyNameResolutionFailure, e);
				}
				IPEndPoint endPoint = ProxySocket.ToEndPoint(hostEntry, _proxyPort);


				if (!_socks4a && _serverName != null)
				{
					// for socks4 we also need to resolve server address...
					try
					{
						string hn = _serverName;
						hn = ProxySocket.GetIdnAscii(hn);
						Dns.BeginGetHostEntry(hn, new AsyncCallback(Connect1), endPoint);
					}
					catch (SocketException e)
					{
						throw new ProxySocketException("Unable to resolve hostname.", ProxySocketExceptionStatus.NameResolutionFailure, e);
					}
				}
				else
				{
					// for socks4a we can simply connect to the socks server address
					SetSocket(CreateSocket(endPoint.AddressFamily), true);
					Socket.BeginConnect(endPoint, new AsyncCallback(Connect2), null);
				}
			}
			catch (Exception e)
			{
				SetError(e);
				Finish();
			}
		}

		private void Connect1(IAsyncResult result)
		{
			try
			{
				IPEndPoint endpoint = (IPEndPoint)result.AsyncState;

				IPHostEntry hostEntry;
				try
				{
					hostEntry = Dns.EndGetHostEntry(result);
				}
				catch (SocketException e)
				{
					throw new ProxySocketException("Unable to resolve hostname.", ProxySocketExceptionStatus.NameResolutionFailure, e);
				}

				IPEndPoint resolvedEndPoint = ProxySocket.ToEndPoint(hostEntry, 1); // port is needed for ToEndPoint to irnore it

				if (resolvedEndPoint.AddressFamily != AddressFamily.InterNetwork)
				{
					throw new NotSupportedException("Socks4/Socks5 does not support IPv6 protocol.");
				}

				_address = ProxySocket.GetAddressLongInner(resolvedEndPoint.Address);

				_serverName = null;
				SetSocket(CreateSocket(endpoint.AddressFamily), true);
				Socket.BeginConnect(endpoint, new AsyncCallback(Connect2), null);
			}
			catch (Exception e)
			{
				SetError(e);
				Finish();
			}
		}

		private void Connect2(IAsyncResult result)
		{
			try
			{
				try
				{
					Socket.EndConnect(result);
				}
				catch (Exception e)
				{
					throw new ProxySocketException(e.Message, ProxySocketExceptionStatus.ConnectFailure, e);
				}

				Command();
				BeginReadReply();
			}
			catch (Exception e)
			{
				SetError(e);
				Finish();
			}
		}

		private void Command()
		{
			//VER		CMD   DSTPORT DSTIP      USERID        NULL  SERVERNAME  NULL
			//------------------------------------------------------------------------
			//[octet]	[octet][tcp/udp port][n.n.n.n]	[string]       0x0	[string]       0x0
			//4a request using IP, anonymous: 4,1,22,184,36,39,202,9,0
			//4a request using servername, anonymous: 4,1,0,80,0,0,0,99,0,102

			// length = 8 fixed bytes, #of user_id bytes, 1 terminating byte for user_id
			// + for 4a: # of server_name bytes + terminating byte.
			int length = 9 + _proxyUserName.Length;
			if (_serverName != null)
			{
				length += _serverName.Length + 1;
			}

			byte[] buffer = new byte[length];
			buffer[0] = (byte)4; // socks 4/4a protocol version
			buffer[1] = _command; // 1 connect, 2 bind

			// bytes 2+3 = Destination Port
			buffer[2] = (byte)(_port >> 8);
			buffer[3] = (byte)(_port & 0xff);
			// bytes 4-7 = Destination IP
			buffer[4] = (byte)(_address & 0xff);
			buffer[5] = (byte)((_address >> 8) & 0xff);
			buffer[6] = (byte)((_address >> 16) & 0xff);
			buffer[7] = (byte)((_address >> 24) & 0xff);

			// 8 - NULL terminated UserID
			_encoding.GetBytes(_proxyUserName, 0, _proxyUserName.Length, buffer, 8);

			if (_serverName != null)
			{
				_encoding.GetBytes(_serverName, 0, _serverName.Length, buffer, _proxyUserName.Length + 9);
			}
			Socket.Send(buffer);
		}

		private void BeginReadReply()
		{
			byte[] buffer = new byte[8];
			Socket.BeginReceive(buffer, 0, 8, SocketFlags.None, new AsyncCallback(ReadReplyCallback), buffer);
		}

		private void ReadReplyCallback(IAsyncResult result)
		{
			try
			{
				byte[] buffer = (byte[])result.AsyncState;

				int count = Socket.EndReceive(result); // number of bytes received

				// wait until the rest of the response packet is avaiable (if needed)
				while (count < 8)
				{
					while (Available == 0 && !Socket.Poll(0, SelectMode.SelectRead))
					{
						System.Threading.Thread.Sleep(1);
					}
					int received = Socket.Receive(buffer, count, 8 - count, SocketFlags.None);
					if (received == 0)
					{
						throw new ProxySocketException("Connection was closed by the proxy server.", ProxySocketExceptionStatus.ProtocolError, null);
					}
					count += received;
				}

				if (buffer[1] != 0x5a) // 0x5a -> request granted
				{
					throw new ProxySocketException(string.Format("Socks4 request failed with code {0}.", buffer[1]), ProxySocketExceptionStatus.ProtocolError, (int)buffer[1]);
				}
				else
				{
					_remoteEndPoint = GetEndPoint(buffer, 2);

					// set the request as finished
					SetResult(_remoteEndPoint);
				}
			}
			catch (Exception e)
			{
				SetError(e);
			}
			finally
			{
				Finish();
			}
		}

		private IPEndPoint GetEndPoint(byte[] buffer, int offset)
		{
			int port = (buffer[offset] << 8) + buffer[offset + 1];
			long address = ((uint)buffer[offset + 5] << 24) + (buffer[offset + 4] << 16) + (buffer[offset + 3] << 8) + buffer[offset + 2];

			if (address == 0)
			{ // if server didn't set the address, use the requested address
				address = _address;
			}
			if (port == 0)
			{
				// if server didn't set the port, use the requested port
				port = _port;
			}

			return new IPEndPoint(address, port);
		}
	}
}
