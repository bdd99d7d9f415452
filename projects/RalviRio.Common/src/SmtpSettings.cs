/*
 * Moves the default SMTP settings between a PropertyBag and this object, and checks them before
 * use. ReadProperties fills in defaults: protocol SMTP, port from the protocol, and SSL warnings
 * not ignored. It also derives AuthenticationRequired from the stored credentials. WriteProperties
 * trims the values, upper-cases the protocol and clears both credentials when authentication is
 * off, so writing then reading gives the same flag back. ValidateObject lets empty settings pass,
 * then checks the fields of the chosen connection type, and finally the sender and recipients.
 * Hostname, Port, Protocol, the credentials and their IsValid checks come from MailSettingsBase.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

/// <summary>
/// The server's default SMTP settings ("smtp.default.*" global properties): how notifications, status reports and
/// test mails are sent ("standard": an SMTP server; "microsoft365global"/"microsoft365china": a Microsoft 365
/// credential) and to whom.
/// </summary>
[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
internal sealed class SmtpSettings : MailSettingsBase
{
	/// <summary>
	/// These keys are the PropertyBag names, which differ from the JSON names below. For example,
	/// connectiontype holds what JSON calls authenticationType.
	/// </summary>
	public const string PropertyConnectionType = "smtp.default.connectiontype";
	public const string PropertyServer = "smtp.default.server";
	public const string PropertyPort = "smtp.default.port";
	public const string PropertyProtocol = "smtp.default.protocol";
	public const string PropertyIgnoreSslWarnings = "smtp.default.ignoreSSLWarnings";
	public const string PropertyUserName = "smtp.default.username";
	public const string PropertyPassword = "smtp.default.password";
	public const string PropertyFromDisplayName = "smtp.default.fromDisplayName";
	public const string PropertyFromEmailAddress = "smtp.default.fromEmailAddress";
	public const string PropertyRecipientEmailAddresses = "smtp.default.rcptEmailAddresses";
	public const string PropertyMicrosoft365CredentialId = "smtp.default.microsoft365CredentialId";

	/// <summary>
	/// Null, blank, "standard", "microsoft365global" and "microsoft365china" are the values
	/// ValidateObject accepts.
	/// </summary>
	[JsonProperty("authenticationType")]
	public string AuthenticationType { get; set; }

	[JsonProperty("microsoft365CredentialId")]
	public long? Microsoft365CredentialId { get; set; }

	/// <summary>
	/// After ReadProperties this is the array from SafeSplit, with items trimmed and blank items
	/// dropped. It is null when the key is unset.
	/// </summary>
	[JsonProperty("recipientEmailAddresses")]
	public IEnumerable<string> RecipientEmailAddresses { get; set; }

	public void ReadProperties(PropertyBag properties)
	{
		AuthenticationType = properties.ReadString(PropertyConnectionType);
		Microsoft365CredentialId = properties.ReadInt64(PropertyMicrosoft365CredentialId);
		Hostname = properties.ReadString(PropertyServer);
		Protocol = properties.ReadString(PropertyProtocol) ?? "SMTP";
		// Only a missing port falls back to the protocol's default port. That is why Protocol is
		// read, and defaulted, before this line.
		Port = properties.ReadInt32(PropertyPort) ?? PasswordHasher.GetDefaultPortFromProtocol(Protocol);
		IgnoreSslPolicyErrors = properties.ReadBoolean(PropertyIgnoreSslWarnings) ?? false;
		Username = properties.ReadString(PropertyUserName);
		Password = properties.ReadPassword(PropertyPassword);
		// Not stored under a key of its own. Both the user name and the password must be
		// non-empty, so a user name alone turns authentication off.
		AuthenticationRequired = !string.IsNullOrEmpty(Username) && !string.IsNullOrEmpty(Password);
		FromDisplayName = properties.ReadString(PropertyFromDisplayName);
		FromEmailAddress = properties.ReadString(PropertyFromEmailAddress);
		// For example, "a,, b " gives ["a", "b"].
		RecipientEmailAddresses = StringNormalizer.SafeSplit(properties.ReadString(PropertyRecipientEmailAddresses), ',');
	}

	public void WriteProperties(PropertyBag properties)
	{
		properties.Write(PropertyConnectionType, StringNormalizer.Normalize(AuthenticationType));
		properties.Write(PropertyMicrosoft365CredentialId, Microsoft365CredentialId);
		properties.Write(PropertyServer, StringNormalizer.Normalize(Hostname));
		// The protocol is stored upper-cased, so "smtps" is written as "SMTPS". On reading, "SMTP"
		// is used only when the key is absent.
		properties.Write(PropertyProtocol, StringNormalizer.Normalize(Protocol)?.ToUpperInvariant());
		properties.Write(PropertyPort, Port);
		properties.Write(PropertyIgnoreSslWarnings, IgnoreSslPolicyErrors);
		// With authentication off, both keys are written as null, which clears any credentials
		// stored earlier.
		if (AuthenticationRequired)
		{
			properties.Write(PropertyUserName, StringNormalizer.Normalize(Username));
			properties.WritePassword(PropertyPassword, Password);
		}
		else
		{
			properties.Write(PropertyUserName, (string)null);
			properties.Write(PropertyPassword, (string)null);
		}
		properties.Write(PropertyFromDisplayName, StringNormalizer.Normalize(FromDisplayName));
		properties.Write(PropertyFromEmailAddress, StringNormalizer.Normalize(FromEmailAddress));
		// An empty list joins to "", which Normalize turns into null. It therefore reads back as
		// null, not as an empty array.
		properties.Write(PropertyRecipientEmailAddresses, RecipientEmailAddresses == null ? null : StringNormalizer.Normalize(string.Join(",", RecipientEmailAddresses)));
	}

	/// <summary>
	/// Whether anything is filled in: empty settings (no mail is sent) need no validation.
	/// </summary>
	public bool NeedsValidation()
	{
		// Any one of these filled in makes the whole set subject to ValidateObject. A protocol,
		// port or display name on its own does not.
		return StringNormalizer.Normalize(Hostname) != null
			|| StringNormalizer.Normalize(FromEmailAddress) != null
			|| (RecipientEmailAddresses != null && RecipientEmailAddresses.Any())
			|| AuthenticationRequired
			|| Microsoft365CredentialId.HasValue;
	}

	public bool AreRecipientEmailAddressesValid()
	{
		// Needs at least one address, and every address must pass EmailValidator.IsEmailAddress. A
		// null or empty list fails.
		return RecipientEmailAddresses != null && RecipientEmailAddresses.Any() && RecipientEmailAddresses.All(EmailValidator.IsEmailAddress);
	}

	public void ValidateObject(string paramName)
	{
		if (!NeedsValidation())
		{
			return;
		}
		// A blank type counts as "standard". The comparison is exact and case-sensitive, so
		// "Standard" falls to the final else and throws.
		if (StringNormalizer.Normalize(AuthenticationType) == null || AuthenticationType == "standard")
		{
			// Exceptions name the field as paramName plus a suffix. For example, paramName
			// "settings" gives "settings.hostname" here and "settings.port" below.
			ArgumentValidator.String(StringNormalizer.Normalize(Hostname), paramName + ".hostname");
			if (!IsValidHostname())
			{
				throw new ArgumentOutOfRangeException(paramName + ".hostname");
			}
			if (!IsValidPort())
			{
				throw new ArgumentOutOfRangeException(paramName + ".port");
			}
			ArgumentValidator.String(StringNormalizer.Normalize(Protocol), paramName + ".protocol");
			if (!IsValidProtocol())
			{
				throw new ArgumentOutOfRangeException(paramName + ".protocol", "Valid values for 'protocol' are '" + string.Join("', '", ValidProtocols) + "'.");
			}
			// Credentials are checked only when authentication is on.
			if (AuthenticationRequired)
			{
				ArgumentValidator.String(StringNormalizer.Normalize(Username), paramName + ".username");
				ArgumentValidator.Password(Password, paramName + ".password");
			}
		}
		else if (AuthenticationType == "microsoft365global" || AuthenticationType == "microsoft365china")
		{
			// Microsoft 365 types need only the credential ID; hostname, port and protocol are not
			// checked.
			if (!Microsoft365CredentialId.HasValue)
			{
				throw new ArgumentNullException(paramName + ".microsoft365CredentialId");
			}
		}
		else
		{
			throw new ArgumentOutOfRangeException(paramName + ".authenticationType");
		}
		// The sender and recipients are checked for every connection type that reaches this point.
		ArgumentValidator.String(StringNormalizer.Normalize(FromEmailAddress), paramName + ".fromEmailAddress");
		if (!IsValidFromEmailAddress())
		{
			throw new ArgumentOutOfRangeException(paramName + ".fromEmailAddress");
		}
		if (!AreRecipientEmailAddressesValid())
		{
			throw new ArgumentOutOfRangeException(paramName + ".recipientEmailAddresses");
		}
	}
}
