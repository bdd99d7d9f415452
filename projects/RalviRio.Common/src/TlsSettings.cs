using Rebex.Net;

/// <summary>
/// The TLS settings the program's connections share. DefaultRebexTlsProtocols: the protocol versions the mail
/// library's POP3/IMAP connections allow (TLS 1.2 and later; the client's connectors call this class TlsDefaults too).
/// </summary>
public sealed class TlsSettings
{
	public static TlsVersion DefaultRebexTlsProtocols
	{
		get { return TlsVersion.TLS12 | TlsVersion.TLS13; }
	}
}
