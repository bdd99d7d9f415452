// Stands in for the TLS layer of the Rebex mail library (Rebex.Net: TlsSocket, TlsParameters, TlsException,
// SslSettings, SslMode, ICertificateVerifier/CertificateVerifier, TlsDebug*). The TLS work is handed to
// System.Net.Security.SslStream. Only the members the project uses.
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Rebex.Logging;

namespace Rebex.Net
{
	/// <summary>
	/// Imitates Rebex's TLS types on top of System.Net.Security.SslStream.
	/// SslSettings.CopyParameters turns session settings into TlsParameters. TlsSocket.Negotiate
	/// hands those parameters to SslStream over a Stream that reads and writes the inner ISocket.
	/// Poll and Receive then serve decrypted bytes from a 32768-byte buffer filled by one pending
	/// ReadAsync.
	/// </summary>
	public enum SslMode
	{
		None = 0,
		Implicit = 1,
		Explicit = 2,
	}

	public enum ImapSecurity
	{
		None = SslMode.None,
		Implicit = SslMode.Implicit,
		Explicit = SslMode.Explicit,
	}

	[Flags]
	public enum TlsVersion
	{
		None = 0,
		SSL30 = 1,
		TLS10 = 2,
		TLS11 = 4,
		TLS12 = 8,
		TLS13 = 16,
		Any = TLS10 | TLS11 | TLS12 | TLS13,
	}

	public enum TlsDebugLevel
	{
		None = 0,
		Important = 1,
		Verbose = 2,
	}

	public class TlsDebugEventArgs : EventArgs
	{
		public TlsDebugEventArgs(string message) { Message = message; }

		public string Message { get; private set; }
	}

	/// <summary>Decides whether a server certificate is accepted.</summary>
	public interface ICertificateVerifier
	{
		bool Verify(string serverName, X509Certificate2 certificate, X509Chain chain, SslPolicyErrors errors);
	}

	public sealed class CertificateVerifier : ICertificateVerifier
	{
		private readonly bool _acceptAll;

		private CertificateVerifier(bool acceptAll) { _acceptAll = acceptAll; }

		public static ICertificateVerifier Default { get; } = new CertificateVerifier(false);

		public static ICertificateVerifier AcceptAll { get; } = new CertificateVerifier(true);

		public bool Verify(string serverName, X509Certificate2 certificate, X509Chain chain, SslPolicyErrors errors)
		{
			return _acceptAll || errors == SslPolicyErrors.None;
		}
	}

	public class TlsParameters
	{
		public string CommonName { get; set; }

		public TlsVersion Version { get; set; } = TlsVersion.Any;

		public ICertificateVerifier CertificateVerifier { get; set; }

		public X509CertificateCollection ClientCertificates { get; set; }

		internal string GetProtocolVersionsName()
		{
			return Version.ToString();
		}

		public TlsParameters Clone()
		{
			return (TlsParameters)MemberwiseClone();
		}

		/// <summary>
		/// Only the TLS10, TLS11 and TLS12 flags reach SslStream, and SSL30 and TLS13 are dropped.
		/// A Version of TLS13 alone therefore gives SslProtocols.None, which leaves the choice to
		/// the operating system, whereas Rebex's own TLS layer negotiates TLS 1.3 when that flag is
		/// set.
		/// </summary>
		internal SslProtocols GetSslProtocols()
		{
			SslProtocols p = SslProtocols.None;
			if ((Version & TlsVersion.TLS10) != 0) p |= SslProtocols.Tls;
			if ((Version & TlsVersion.TLS11) != 0) p |= SslProtocols.Tls11;
			if ((Version & TlsVersion.TLS12) != 0) p |= SslProtocols.Tls12;
			return p;
		}
	}

	[Serializable]
	public class TlsException : NetworkSessionException
	{
		public TlsException(string message) : base(message) { Status = NetworkSessionExceptionStatus.ProtocolError; }

		public TlsException(string message, Exception innerException) : base(message, innerException)
		{
			NetworkSessionException inner = innerException as NetworkSessionException;
			Status = inner != null ? inner.Status : NetworkSessionExceptionStatus.ProtocolError;
		}

		internal TlsException(string message, Exception innerException, NetworkSessionExceptionStatus status) : base(message, innerException) { Status = status; }

		protected TlsException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}

	public static class TlsCipher
	{
		public static string ToString(SslProtocols protocol)
		{
			return protocol.ToString();
		}
	}

	public class TlsCipherInfo
	{
		internal TlsCipherInfo(SslProtocols protocol) { Protocol = protocol; }

		public SslProtocols Protocol { get; private set; }
	}

	/// <summary>
	/// Settings shared by the TLS-capable sessions.
	/// </summary>
	[Serializable]
	public class SslSettings
	{
		public TlsVersion SslAllowedVersions { get; set; } = TlsVersion.Any;

		public ICertificateVerifier SslServerCertificateVerifier { get; set; }

		public string SslServerName { get; set; }

		public X509CertificateCollection SslClientCertificates { get; set; }

		/// <summary>
		/// Gives the TLS parameters of a session: a copy of the given ones, or new ones made from these settings.
		/// </summary>
		internal TlsParameters CopyParameters(TlsParameters parameters, object session, string serverName, Func<string, Exception> createException)
		{
			TlsParameters p = parameters != null ? parameters.Clone() : new TlsParameters();
			if (parameters == null)
			{
				p.Version = SslAllowedVersions;
				p.CertificateVerifier = SslServerCertificateVerifier;
				p.ClientCertificates = SslClientCertificates;
			}
			if (p.Version == TlsVersion.None)
				throw createException("No TLS version is allowed.");
			if (p.CommonName == null)
				p.CommonName = SslServerName ?? serverName;
			return p;
		}
	}

	/// <summary>
	/// Lets a session hand its TLS settings to certificate checks.
	/// </summary>
	internal interface IValidatingCertificateEvent
	{
		SslSettings Settings { get; }
	}

	/// <summary>
	/// A TLS connection over an <see cref="ISocket"/>, done by SslStream.
	/// </summary>
	public class TlsSocket : ISocket
	{
		private readonly ISocket _inner;
		private SslStream _ssl;
		private readonly byte[] _buffer = new byte[32768];
		private int _offset;
		private int _length;
		private Task<int> _pending;

		public TlsSocket(ISocket inner)
		{
			_inner = inner;
		}

		public TlsParameters Parameters { get; set; }

		/// <summary>
		/// In this stub the timeout is only stored: neither Negotiate nor the reads look at it,
		/// unlike Rebex's TlsSocket, which applies it to its operations.
		/// </summary>
		public int Timeout { get; set; }

		/// <summary>
		/// In this stub the log writer is only stored and nothing is written to it, unlike Rebex,
		/// which logs the TLS negotiation there.
		/// </summary>
		public ILogWriter LogWriter { get; set; }

		public TlsDebugLevel DebugLevel { get; set; }

		public event EventHandler<TlsDebugEventArgs> DebugEvent;

		public TlsCipherInfo Cipher { get; private set; }

		public EndPoint LocalEndPoint { get { return _inner.LocalEndPoint; } }

		public EndPoint RemoteEndPoint { get { return _inner.RemoteEndPoint; } }

		public bool Connected { get { return _inner.Connected; } }

		public void Connect(string serverName, int serverPort)
		{
			_inner.Connect(serverName, serverPort);
			Negotiate();
		}

		public void Negotiate()
		{
			TlsParameters p = Parameters ?? new TlsParameters();
			ICertificateVerifier verifier = p.CertificateVerifier ?? CertificateVerifier.Default;
			string host = p.CommonName ?? "";
			_ssl = new SslStream(new SocketStream(_inner), false, (sender, certificate, chain, errors) =>
				verifier.Verify(host, certificate == null ? null : new X509Certificate2(certificate), chain, errors));
			try
			{
				_ssl.AuthenticateAsClient(host, p.ClientCertificates ?? new X509CertificateCollection(), p.GetSslProtocols(), false);
			}
			catch (AuthenticationException ex)
			{
				throw new TlsException(ex.Message, ex, NetworkSessionExceptionStatus.ProtocolError);
			}
			catch (IOException ex)
			{
				throw new TlsException(ex.Message, ex, NetworkSessionExceptionStatus.ConnectionClosed);
			}
			Cipher = new TlsCipherInfo(_ssl.SslProtocol);
			EventHandler<TlsDebugEventArgs> handler = DebugEvent;
			if (handler != null && DebugLevel != TlsDebugLevel.None)
				handler(this, new TlsDebugEventArgs("TLS negotiated: " + _ssl.SslProtocol + "."));
		}

		public bool Poll(int microSeconds, SocketSelectMode mode)
		{
			if (mode != SocketSelectMode.SelectRead)
				return _inner.Poll(microSeconds, mode);
			if (_length > 0)
				return true;
			if (_pending == null)
				_pending = _ssl.ReadAsync(_buffer, 0, _buffer.Length);
			if (!_pending.Wait(microSeconds < 0 ? -1 : microSeconds / 1000))
				return false;
			TakePending();
			return true;
		}

		private void TakePending()
		{
			Task<int> t = _pending;
			_pending = null;
			_offset = 0;
			_length = t.GetAwaiter().GetResult();
			if (_length == 0)
				_length = -1; // end of stream, reported by the next Receive
		}

		public int Receive(byte[] buffer, int offset, int count, SocketFlags socketFlags)
		{
			if (_length == 0)
			{
				if (_pending == null)
					_pending = _ssl.ReadAsync(_buffer, 0, _buffer.Length);
				TakePending();
			}
			if (_length < 0)
			{
				_length = 0;
				return 0;
			}
			int n = Math.Min(count, _length);
			Array.Copy(_buffer, _offset, buffer, offset, n);
			_offset += n;
			_length -= n;
			return n;
		}

		public int Send(byte[] buffer, int offset, int count, SocketFlags socketFlags)
		{
			_ssl.Write(buffer, offset, count);
			return count;
		}

		public void Close()
		{
			try
			{
				if (_ssl != null)
					_ssl.Close();
			}
			catch (IOException)
			{
			}
			_inner.Close();
		}

		public void Dispose()
		{
			Close();
		}

		/// <summary>The byte stream SslStream works on.</summary>
		private sealed class SocketStream : Stream
		{
			private readonly ISocket _socket;

			public SocketStream(ISocket socket) { _socket = socket; }

			public override bool CanRead { get { return true; } }
			public override bool CanSeek { get { return false; } }
			public override bool CanWrite { get { return true; } }
			public override long Length { get { throw new NotSupportedException(); } }
			public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
			public override void Flush() { }
			public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
			public override void SetLength(long value) { throw new NotSupportedException(); }

			public override int Read(byte[] buffer, int offset, int count)
			{
				return _socket.Receive(buffer, offset, count, SocketFlags.None);
			}

			public override void Write(byte[] buffer, int offset, int count)
			{
				while (count > 0)
				{
					int sent = _socket.Send(buffer, offset, count, SocketFlags.None);
					offset += sent;
					count -= sent;
				}
			}
		}
	}
}
