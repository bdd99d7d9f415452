/*
 * Holds the outgoing mail server's settings, and only the properties marked JsonProperty are
 * serialized, under the names given there. Each IsValid method checks one property on its own and
 * leaves the settings unchanged.
 */
using System;
using System.Linq;
using Newtonsoft.Json;

/// <summary>
/// The outgoing mail server a notification or report is sent through (host, port, protocol, sign-in, sender),
/// as the settings pages and the management API edit it. SmtpSettings and NotificationSettings add their recipients.
/// </summary>
[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
internal abstract class MailSettingsBase
{
	/// <summary>
	/// IsValidProtocol compares the normalized protocol with these names ignoring case, so
	/// "smtp-ssl" passes.
	/// </summary>
	public static readonly string[] ValidProtocols = { "SMTP", "SMTP-TLS", "SMTP-SSL" };

	[JsonProperty("hostname")]
	public string Hostname { get; set; }

	[JsonProperty("port")]
	public int? Port { get; set; }

	[JsonProperty("protocol")]
	public string Protocol { get; set; }

	[JsonProperty("ignoreSslPolicyErrors")]
	public bool IgnoreSslPolicyErrors { get; set; }

	[JsonProperty("authenticationRequired")]
	public bool AuthenticationRequired { get; set; }

	[JsonProperty("username")]
	public string Username { get; set; }

	[JsonProperty("password")]
	public string Password { get; set; }

	[JsonProperty("fromDisplayName")]
	public string FromDisplayName { get; set; }

	[JsonProperty("fromEmailAddress")]
	public string FromEmailAddress { get; set; }

	public virtual void RemoveSensitiveInformation()
	{
		Password = null;
	}

	public bool IsValidHostname()
	{
		string hostname = StringNormalizer.Normalize(Hostname);
		// Fails when normalizing gives null, or when Uri.CheckHostName finds neither a DNS name
		// nor an IP address; "mail host", with its space, fails.
		return hostname != null && Uri.CheckHostName(hostname) != UriHostNameType.Unknown;
	}

	public bool IsValidPort()
	{
		// An unset port fails; 1 to 65535 pass, so 0 and 65536 fail.
		return Port.HasValue && Port.Value > 0 && Port.Value <= 65535;
	}

	public bool IsValidProtocol()
	{
		return ValidProtocols.Contains(StringNormalizer.Normalize(Protocol), StringComparer.OrdinalIgnoreCase);
	}

	public bool IsValidUsername()
	{
		// Without authentication any user name passes, even null.
		return !AuthenticationRequired || StringNormalizer.Normalize(Username) != null;
	}

	public bool IsValidPassword()
	{
		// The password is not normalized, so with authentication a password of only spaces still
		// passes.
		return !AuthenticationRequired || !string.IsNullOrEmpty(Password);
	}

	public bool IsValidFromEmailAddress()
	{
		return EmailValidator.IsEmailAddress(StringNormalizer.Normalize(FromEmailAddress));
	}
}
