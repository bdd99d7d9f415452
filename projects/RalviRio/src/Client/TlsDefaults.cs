using Rebex.Net;

/// <summary>
/// The TLS versions the client's mail connections allow by default.
/// </summary>
internal static class TlsDefaults
{
	public const TlsVersion DefaultRebexTlsProtocols = TlsVersion.TLS12 | TlsVersion.TLS13;
}
