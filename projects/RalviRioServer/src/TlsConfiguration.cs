using System.Security.Authentication;

/// <summary>
/// The TLS versions the server's own listeners (the IMAP listener's STARTTLS/IMAPS) accept.
/// </summary>
internal static class TlsConfiguration
{
	public const SslProtocols DefaultTlsProtocols = SslProtocols.Tls12;
}
