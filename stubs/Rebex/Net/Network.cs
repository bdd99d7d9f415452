// Stands in for the socket layer of the Rebex mail library (Rebex.Net: ISocket, ISocketFactory, ProxySocket, Proxy,
// ProxySocketException, NetworkUtil, NetworkUtilExt, SSPI/GSSAPI providers) under the in-tree IMAP client.
// Sockets are System.Net.Sockets; only direct connections (no proxy) are made. SSPI is Windows-only and refuses here.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Text;
using Rebex.Logging;

namespace Rebex.Net
{
	public enum SocketSelectMode
	{
		SelectRead = 0,
		SelectWrite = 1,
		SelectError = 2,
	}

	public enum SocketState
	{
		NotConnected = 0,
		Connected = 1,
		Closed = 2,
	}

	public interface ISocket : IDisposable
	{
		int Timeout { get; set; }
		EndPoint LocalEndPoint { get; }
		EndPoint RemoteEndPoint { get; }
		bool Connected { get; }
		void Connect(string serverName, int serverPort);
		bool Poll(int microSeconds, SocketSelectMode mode);
		int Receive(byte[] buffer, int offset, int count, SocketFlags socketFlags);
		int Send(byte[] buffer, int offset, int count, SocketFlags socketFlags);
		void Close();
	}

	public interface ISocketFactory
	{
		ISocket CreateSocket();
	}

	public enum ProxyType
	{
		NoProxy = 0,
		Socks4 = 1,
		Socks4a = 2,
		Socks5 = 3,
		HttpConnect = 4,
		Http = 5,
	}

	public enum ProxySocketExceptionStatus
	{
		UnclassifiableError = 0,
		NameResolutionFailure = 1,
		ProxyNameResolutionFailure = 2,
		ConnectFailure = 3,
		ConnectionClosed = 4,
		ProtocolError = 5,
		Timeout = 6,
	}

	[Serializable]
	public class ProxySocketException : NetworkSessionException
	{
		public ProxySocketException(string message, ProxySocketExceptionStatus status, Exception innerException) : base(message, innerException)
		{
			ProxyStatus = status;
		}

		protected ProxySocketException(SerializationInfo info, StreamingContext context) : base(info, context) { }

		public new ProxySocketExceptionStatus Status { get { return ProxyStatus; } }

		private ProxySocketExceptionStatus ProxyStatus { get; set; }
	}

	/// <summary>
	/// A plain TCP connection (the proxy types other than NoProxy are not made here).
	/// </summary>
	public class ProxySocket : ISocket
	{
		private Socket _socket;

		public Socket Socket { get { return _socket; } }

		public int Timeout { get; set; }

		public int SendBufferSize { get; set; }

		public int ReceiveBufferSize { get; set; }

		public EndPoint LocalEndPoint { get { return _socket == null ? null : _socket.LocalEndPoint; } }

		public EndPoint RemoteEndPoint { get { return _socket == null ? null : _socket.RemoteEndPoint; } }

		public bool Connected { get { return _socket != null && _socket.Connected; } }

		/// <summary>
		/// In this stub the connection always goes straight to the server, because the socket has
		/// no proxy settings. Rebex's ProxySocket can instead reach the server through a configured
		/// SOCKS or HTTP proxy.
		/// </summary>
		public void Connect(string serverName, int serverPort)
		{
			IPAddress[] addresses;
			IPAddress address;
			if (IPAddress.TryParse(serverName, out address))
			{
				addresses = new IPAddress[] { address };
			}
			else
			{
				try
				{
					addresses = Dns.GetHostAddresses(serverName);
				}
				catch (SocketException ex)
				{
					throw new ProxySocketException(ex.Message, ProxySocketExceptionStatus.NameResolutionFailure, ex);
				}
			}
			SocketException last = null;
			foreach (IPAddress a in addresses)
			{
				Socket s = new Socket(a.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
				if (SendBufferSize > 0) s.SendBufferSize = SendBufferSize;
				if (ReceiveBufferSize > 0) s.ReceiveBufferSize = ReceiveBufferSize;
				if (Timeout > 0)
				{
					s.SendTimeout = Timeout;
					s.ReceiveTimeout = Timeout;
				}
				try
				{
					IAsyncResult ar = s.BeginConnect(a, serverPort, null, null);
					if (!ar.AsyncWaitHandle.WaitOne(Timeout > 0 ? Timeout : -1))
					{
						s.Close();
						throw new ProxySocketException("Connection attempt timed out.", ProxySocketExceptionStatus.Timeout, null);
					}
					s.EndConnect(ar);
					_socket = s;
					return;
				}
				catch (SocketException ex)
				{
					s.Close();
					last = ex;
				}
			}
			throw new ProxySocketException(last != null ? last.Message : "No address to connect to.", ProxySocketExceptionStatus.ConnectFailure, last);
		}

		public bool Poll(int microSeconds, SocketSelectMode mode)
		{
			SelectMode m = mode == SocketSelectMode.SelectRead ? SelectMode.SelectRead : mode == SocketSelectMode.SelectWrite ? SelectMode.SelectWrite : SelectMode.SelectError;
			return _socket.Poll(microSeconds, m);
		}

		public int Receive(byte[] buffer, int offset, int count, SocketFlags socketFlags)
		{
			return _socket.Receive(buffer, offset, count, socketFlags);
		}

		public int Send(byte[] buffer, int offset, int count, SocketFlags socketFlags)
		{
			return _socket.Send(buffer, offset, count, socketFlags);
		}

		public void Close()
		{
			if (_socket != null)
				_socket.Close();
		}

		public void Dispose()
		{
			Close();
		}
	}

	/// <summary>
	/// The connection settings of a session; makes direct connections.
	/// </summary>
	public class Proxy : ISocketFactory
	{
		public Proxy() { ProxyType = ProxyType.NoProxy; }

		public ProxyType ProxyType { get; set; }

		public string Host { get; set; }

		public int Port { get; set; }

		public ISocket CreateSocket()
		{
			// In this stub any proxy type other than NoProxy throws NotSupportedException. Rebex's
			// Proxy instead creates sockets that tunnel through SOCKS4, SOCKS4a, SOCKS5 or HTTP
			// CONNECT proxies.
			if (ProxyType != ProxyType.NoProxy)
				throw new NotSupportedException("Proxy connections are not supported.");
			return new ProxySocket();
		}

		public override string ToString()
		{
			return ProxyType == ProxyType.NoProxy ? "none" : ProxyType + " " + Host + ":" + Port;
		}
	}

	internal static class NetworkUtil
	{
		public static bool IsValidHost(string host)
		{
			return Uri.CheckHostName(host) != UriHostNameType.Unknown;
		}

		public static string GetSocketExceptionMessage(SocketException ex)
		{
			return ex.Message;
		}

		public static int GetErrorCode(SocketException ex)
		{
			return ex.ErrorCode;
		}

		/// <summary>
		/// Reads the base64 JSON error an OAuth server sends; returns its status (null when there is none)
		/// and gives a readable message in <paramref name="message"/>.
		/// </summary>
		public static string ParseOAuthError(string description, out string message)
		{
			message = description;
			if (string.IsNullOrEmpty(description))
				return null;
			string json;
			try
			{
				json = Encoding.UTF8.GetString(Convert.FromBase64String(description.Trim()));
			}
			catch (FormatException)
			{
				return null;
			}
			int i = json.IndexOf("\"status\"", StringComparison.Ordinal);
			if (i < 0)
				return null;
			int colon = json.IndexOf(':', i);
			int start = json.IndexOf('"', colon + 1);
			int end = start < 0 ? -1 : json.IndexOf('"', start + 1);
			if (start < 0 || end < 0)
				return null;
			string status = json.Substring(start + 1, end - start - 1);
			message = "OAuth authentication failed (" + status + ").";
			return status;
		}
	}

	internal static class NetworkUtilExt
	{
		public static ISocketFactory CreateFactory(ISocketFactory factory, object logger)
		{
			return factory ?? new Proxy();
		}

		public static IList<IPAddress> GetAddressList(string serverName, int serverPort)
		{
			return Dns.GetHostAddresses(serverName);
		}

		public static SocketState GetConnectionState(ISocket socket)
		{
			return socket.Connected ? SocketState.Connected : SocketState.Closed;
		}
	}

	/// <summary>
	/// GSSAPI/Kerberos credentials for a login; the SSPI side is Windows-only.
	/// </summary>
	public class GssApiProvider
	{
		private readonly object[] _parameters;

		private GssApiProvider(object[] parameters) { _parameters = parameters; }

		public static GssApiProvider GetSspiProvider(string packageName, string targetName, string userName, string password, string domain)
		{
			return new GssApiProvider(new object[] { packageName, targetName, userName, password, domain });
		}

		internal object GetParameter(int index)
		{
			return _parameters[index];
		}
	}

	internal enum SspiDataRepresentation
	{
		Native = 0,
		Network = 1,
	}

	[Flags]
	internal enum SspiRequirements
	{
		None = 0,
		Connection = 1,
		Integrity = 2,
	}

	/// <summary>
	/// The Windows SSPI handshake; not available on this platform, so it refuses.
	/// </summary>
	internal class SspiAuthentication : IDisposable
	{
		public SspiAuthentication(string package, SspiDataRepresentation representation, string target, SspiRequirements requirements, string userName, string password, string domain)
		{
		}

		public byte[] GetNextMessage(byte[] incomingMessage, out bool done)
		{
			throw new NotSupportedException("SSPI authentication is not supported on this platform.");
		}

		public byte[] Unwrap(byte[] message, out int qop)
		{
			throw new NotSupportedException("SSPI authentication is not supported on this platform.");
		}

		public byte[] Wrap(byte[] message, int qop, out bool done)
		{
			throw new NotSupportedException("SSPI authentication is not supported on this platform.");
		}

		public void Dispose()
		{
		}
	}
}
