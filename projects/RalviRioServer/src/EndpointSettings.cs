/*
 * Maps one JSON endpoint block: an enabled flag, listeners read through ListenerConverter, and a
 * serverCertificate held in a public field, which opt-in serialization still maps because it
 * carries JsonProperty.
 */
using Newtonsoft.Json;

	[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
	sealed class EndpointSettings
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
		public CertificateSettings ServerCertificate;

		bool _enabled;
		ListenerCollection _listeners;
	}
