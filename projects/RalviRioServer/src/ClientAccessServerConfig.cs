/*
 * Holds the client access server's settings as read from or written to JSON with Newtonsoft.Json:
 * its name, debug log, its own listeners and certificate, the connection it opens to the
 * management server, and three endpoint blocks. With opt-in serialization, only members marked
 * JsonProperty map to JSON keys, and the private fields are reached only through the properties. A
 * key missing from the file leaves its property at the default, which is null for the objects and
 * strings, so readers must check before use.
 */
using Newtonsoft.Json;

	[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
	sealed class ClientAccessServerConfig
	{

		[JsonProperty("serverName")]
		public string ServerName
		{
			get { return _serverName; }
			set { _serverName = value; }
		}

		[JsonProperty("debugLog")]
		public DebugLogSettings DebugLog
		{
			get { return _debugLog; }
			set { _debugLog = value; }
		}

		/// <summary>
		/// Listener lists are read and written by ListenerConverter rather than by the default
		/// collection handling.
		/// </summary>
		[JsonProperty("listeners")]
		[JsonConverter(typeof(ListenerConverter))]
		public ListenerCollection Listeners
		{
			get { return _listeners; }
			set { _listeners = value; }
		}

		[JsonProperty("serverCertificate")]
		public CertificateSettings ServerCertificate
		{
			get { return _serverCertificate; }
			set { _serverCertificate = value; }
		}

		/// <summary>
		/// Settings for the connection this server opens to the management server, described by the
		/// nested class below.
		/// </summary>
		[JsonProperty("managementServerConnection")]
		public ClientAccessConnectionSettings ManagementServerConnection
		{
			get { return _managementServerConnection; }
			set { _managementServerConnection = value; }
		}

		/// <summary>
		/// Each endpoint block has its own enabled flag, listeners and certificate, kept apart from
		/// the top-level Listeners and ServerCertificate.
		/// </summary>
		[JsonProperty("endpointHttps")]
		public EndpointSettings EndpointHttps
		{
			get { return _endpointHttps; }
			set { _endpointHttps = value; }
		}

		[JsonProperty("endpointImapExplicitTls")]
		public EndpointSettings EndpointImapExplicitTls
		{
			get { return _endpointImapExplicitTls; }
			set { _endpointImapExplicitTls = value; }
		}

		[JsonProperty("endpointImapImplicitTls")]
		public EndpointSettings EndpointImapImplicitTls
		{
			get { return _endpointImapImplicitTls; }
			set { _endpointImapImplicitTls = value; }
		}

		string _serverName;
		DebugLogSettings _debugLog;
		ListenerCollection _listeners;
		CertificateSettings _serverCertificate;
		ClientAccessConnectionSettings _managementServerConnection;
		EndpointSettings _endpointHttps;
		EndpointSettings _endpointImapExplicitTls;
		EndpointSettings _endpointImapImplicitTls;

		[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
		public class ClientAccessConnectionSettings
		{
			[JsonProperty("serverName")]
			public string ServerName
			{
				get { return _serverName; }
				set { _serverName = value; }
			}

			/// <summary>
			/// A missing port key leaves this at 0.
			/// </summary>
			[JsonProperty("port")]
			public int Port
			{
				get { return _port; }
				set { _port = value; }
			}

			/// <summary>
			/// Certificate setting for this connection, separate from the server's own
			/// ServerCertificate above.
			/// </summary>
			[JsonProperty("serverCertificate")]
			public CertificateSettings ServerCertificate
			{
				get { return _serverCertificate; }
				set { _serverCertificate = value; }
			}

			string _serverName;
			int _port;
			CertificateSettings _serverCertificate;
		}
	}
