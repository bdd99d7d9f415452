using System;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;

namespace RalviRio.Common.Database {

	/// <summary>
	/// The client's connection to the server's RPC port: host "name[:port]" (8462 when none), TLS when the server
	/// offers it, then one request after the other, each an MsrpcOpCodes byte with the values ApiSerializer writes,
	/// answered by the server before the next (see Request).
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
		/// Whether the connection signs the Windows user in (Negotiate) before the first request.
		/// </summary>
		public bool Negotiate { get; set; }

		/// <summary>
		/// Opens the connection: TCP, then TLS when the server answers the TLS request with 1.
		/// </summary>
		private Stream OpenStream() {
			if (stream != null) {
				return stream;
			}

			HostPortAddress address = HostPortAddress.Parse(HostAndPort, DefaultPort, HostPortAddress.AddressParseMode.Legacy);
			tcpClient = new TcpClient();
			tcpClient.Connect(address.Host, address.Port);
			Stream result = tcpClient.GetStream();
			result.WriteByte(1); // TLS wanted
			result.Flush();
			if (result.ReadByte() == 1) {
				var ssl = new SslStream(result, false, RemoteCertificateValidationCallback ?? CertificateHelper2.GetRemoteCertificateValidationCallback());
				ssl.AuthenticateAsClient(address.Host);
				result = ssl;
			}

			if (Negotiate) {
				var negotiate = new NegotiateStream(result, false);
				negotiate.AuthenticateAsClient();
				result = negotiate;
			}

			stream = result;
			return stream;
		}

		/// <summary>
		/// Sends one request (Int32 length, opcode, values) and returns the reader of the answer (Int32 length, values);
		/// throws the error the server answered with.
		/// </summary>
		public BinaryReader Request(byte opCode, Action<BinaryWriter> writeRequest) {
			lock (connectionLock) {
				Stream connection = OpenStream();
				using (var request = new MemoryStream()) {
					var requestWriter = new BinaryWriter(request);
					requestWriter.Write(opCode);
					writeRequest(requestWriter);
					requestWriter.Flush();
					var writer = new BinaryWriter(connection);
					writer.Write((int)request.Length);
					writer.Flush();
					request.WriteTo(connection);
					connection.Flush();
				}

				var reader = new BinaryReader(connection);
				int length = reader.ReadInt32();
				byte[] response = reader.ReadBytes(length);
				if (response.Length != length) {
					throw new EndOfStreamException();
				}

				var responseReader = new BinaryReader(new MemoryStream(response, false));
				ApiSerializer.ThrowIfError(responseReader);
				return responseReader;
			}
		}

		/// <summary>
		/// Closes the connection; the next request opens it again.
		/// </summary>
		public void Close() {
			lock (connectionLock) {
				DisposeHelper.DisposeAndNull(ref stream);
				DisposeHelper.DisposeAndNull(ref tcpClient);
			}
		}

		public void Dispose() {
			Close();
		}
	}
}
