using System;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using RalviRio.Core;

namespace RalviRio.Common.Database {

	/// <summary>
	/// The client's connection to the server's RPC listener (TcpServer): host "name[:port]" (8462 when none), TLS from
	/// the first byte, the client's version (Authenticate), then one operation after the other, each an MsrpcOpCodes
	/// byte with its request (values as ApiSerializer writes them), answered before the next.
	/// </summary>
	internal sealed class FastRpcClient : IDisposable {

		public const int DefaultPort = 8462;

		private readonly object connectionLock = new object();
		private TcpClient tcpClient;
		private Stream stream;

		public FastRpcClient(string hostAndPort) {
			HostAndPort = hostAndPort ?? throw new ArgumentNullException(nameof(hostAndPort));
		}

		/// <summary>
		/// The server, as name[:port].
		/// </summary>
		public string HostAndPort { get; }

		/// <summary>
		/// Validates the server's TLS certificate.
		/// </summary>
		public RemoteCertificateValidationCallback RemoteCertificateValidationCallback { get; set; }

		/// <summary>
		/// Opens the connection: TCP, TLS, and the version check (a client of another version is refused).
		/// </summary>
		private Stream OpenStream() {
			if (stream != null) {
				return stream;
			}

			HostPortAddress address = HostPortAddress.Parse(HostAndPort, DefaultPort, HostPortAddress.AddressParseMode.Legacy);
			tcpClient = new TcpClient();
			tcpClient.Connect(address.Host, address.Port);
			var ssl = new SslStream(tcpClient.GetStream(), false, RemoteCertificateValidationCallback ?? CertificateHelper2.GetRemoteCertificateValidationCallback());
			ssl.AuthenticateAsClient(address.Host, null, SslProtocols.Tls12, false);
			stream = ssl;

			var writer = new BinaryWriter(stream);
			writer.Write(MsrpcOpCodes.Authenticate);
			ApiSerializer.Write<string>(writer, MSEnv.AppVersion);
			writer.Flush();
			if (stream.ReadByte() != (int)MsrpcStatus.OK) {
				Close();
				throw new ServerException("The server runs another version than this client (" + MSEnv.AppVersion + ").");
			}

			return stream;
		}

		/// <summary>
		/// Runs one operation: writes the op code and the request, then lets the caller read the answer from the
		/// connection (no other operation runs meanwhile).
		/// </summary>
		public T Request<T>(byte opCode, Action<BinaryWriter> writeRequest, Func<BinaryReader, T> readResponse) {
			lock (connectionLock) {
				Stream connection = OpenStream();
				var buffer = new MemoryStream();
				var requestWriter = new BinaryWriter(buffer);
				requestWriter.Write(opCode);
				writeRequest(requestWriter);
				requestWriter.Flush();
				buffer.WriteTo(connection);
				connection.Flush();
				return readResponse(new BinaryReader(connection));
			}
		}

		/// <summary>
		/// Ends the connection (Close); the next operation opens it again.
		/// </summary>
		public void Close() {
			lock (connectionLock) {
				if (stream != null) {
					try {
						stream.WriteByte(MsrpcOpCodes.Close);
						stream.Flush();
					} catch (IOException) {
						// already broken
					}
				}
				DisposeHelper.DisposeAndNull(ref stream);
				DisposeHelper.DisposeAndNull(ref tcpClient);
			}
		}

		public void Dispose() {
			Close();
		}
	}
}
