/*
 * Holds the management server's JSON settings: its name, debug log, its own listeners and
 * certificate, and two HTTP server blocks, each with its own listeners and certificate. Only
 * members marked JsonProperty are mapped, and all listener lists go through ListenerConverter.
 * Keys missing from the file leave the matching property null, so a config without apiHttpServer
 * yields a null ApiHttpServer rather than a disabled one.
 */
using Newtonsoft.Json;

	[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
	sealed class ManagementServerConfig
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
		/// Unlike apiHttpServer, the httpServer block has no enabled flag.
		/// </summary>
		[JsonProperty("httpServer")]
		public HttpServerSettings HttpServer
		{
			get { return _httpServer; }
			set { _httpServer = value; }
		}

		[JsonProperty("apiHttpServer")]
		public ApiHttpServerSettings ApiHttpServer
		{
			get { return _apiHttpServer; }
			set { _apiHttpServer = value; }
		}

		string _serverName;
		DebugLogSettings _debugLog;
		ListenerCollection _listeners;
		CertificateSettings _serverCertificate;
		HttpServerSettings _httpServer;
		ApiHttpServerSettings _apiHttpServer;

		[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
		public class HttpServerSettings
		{

			/// <summary>
			/// These listeners and this certificate are separate from the management server's
			/// top-level Listeners and ServerCertificate.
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

			ListenerCollection _listeners;
			CertificateSettings _serverCertificate;
		}

		/// <summary>
		/// Same shape as HttpServerSettings plus an enabled flag, which stays false when its key is
		/// missing.
		/// </summary>
		[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
		public class ApiHttpServerSettings
		{
			[JsonProperty("enabled")]
			public bool Enabled
			{
				get { return _enabled; }
				set { _enabled = value; }
			}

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

			bool _enabled;
			ListenerCollection _listeners;
			CertificateSettings _serverCertificate;
		}
	}
