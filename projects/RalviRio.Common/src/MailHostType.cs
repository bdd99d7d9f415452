/// <summary>
/// The kinds of mail server a profile connects to, each with the protocol name the profiles store
/// ("IMAP", "IMAP-TLS", "IMAP-SSL", "POP3", …, "HTTPS", "HTTP") and its default port.
/// </summary>
internal sealed class MailHostType
{
	public static readonly MailHostType Imap = new MailHostType("IMAP", "IMAP", false);
	public static readonly MailHostType ImapTls = new MailHostType("IMAP (STARTTLS)", "IMAP-TLS", true);
	public static readonly MailHostType ImapSsl = new MailHostType("IMAP (SSL/TLS)", "IMAP-SSL", true);
	public static readonly MailHostType Pop3 = new MailHostType("POP3", "POP3", false);
	public static readonly MailHostType Pop3Tls = new MailHostType("POP3 (STARTTLS)", "POP3-TLS", true);
	public static readonly MailHostType Pop3Ssl = new MailHostType("POP3 (SSL/TLS)", "POP3-SSL", true);
	public static readonly MailHostType ExchangeHttps = new MailHostType("Exchange (HTTPS)", "HTTPS", true);
	public static readonly MailHostType ExchangeHttp = new MailHostType("Exchange (HTTP)", "HTTP", false);

	private MailHostType(string displayName, string protocol, bool isSslEncrypted)
	{
		DisplayName = displayName;
		Protocol = protocol;
		IsSslEncrypted = isSslEncrypted;
	}

	public string DisplayName { get; }

	public string Protocol { get; }

	public bool IsSslEncrypted { get; }

	public int DefaultPort
	{
		get { return PasswordHasher.GetDefaultPortFromProtocol(Protocol); }
	}

	/// <summary>
	/// The kind whose protocol name a profile stores (case ignored); null for none of them.
	/// </summary>
	public static explicit operator MailHostType(string protocol)
	{
		foreach (MailHostType type in new[] { Imap, ImapTls, ImapSsl, Pop3, Pop3Tls, Pop3Ssl, ExchangeHttps, ExchangeHttp })
		{
			if (string.Equals(type.Protocol, protocol, System.StringComparison.OrdinalIgnoreCase))
				return type;
		}
		return null;
	}

	public override string ToString()
	{
		return DisplayName;
	}
}
