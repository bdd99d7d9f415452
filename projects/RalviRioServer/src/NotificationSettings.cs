/*
 * Adds to the inherited mail settings a list of system administrator user names to notify and an
 * optional password encryption mode, and validates the whole set before use. ValidateObject checks
 * the fields in a fixed order and throws on the first failure. It names the bad field as paramName
 * plus a suffix, so with paramName "notification" a bad port is reported as "notification.port".
 * The recipient check needs the current administrator accounts passed in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

	[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
	sealed class NotificationSettings: MailSettingsBase
	{
		[JsonProperty("recipientSystemAdministrators")]
		public List< string > RecipientSystemAdministrators
		{
			get { return _recipientSystemAdministrators; }
			set { _recipientSystemAdministrators = value; }
		}

		/// <summary>
		/// Nullable so that it can be absent from the JSON; RemoveSensitiveInformation sets it back
		/// to null.
		/// </summary>
		[JsonProperty("passwordEncryption", Required = Required.Default)]
		public PasswordEncryptionMode? PasswordEncryption
		{
			get { return _passwordEncryption; }
			set { _passwordEncryption = value; }
		}

		/// <summary>
		/// Written to JSON by name, "None" or "DPAPI", not as a number.
		/// </summary>
		[JsonConverter(typeof(StringEnumConverter))]
		public enum PasswordEncryptionMode
		{
			None,
			DPAPI
		}

		public override void RemoveSensitiveInformation()
		{
			base.RemoveSensitiveInformation();
			PasswordEncryption = null;
		}

		public void ValidateObject(string paramName, IEnumerable< UserAccount > administrators)
		{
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
			// Username and password are checked only when authentication is required; otherwise
			// they may be empty.
			if (AuthenticationRequired)
			{
				ArgumentValidator.String(StringNormalizer.Normalize(Username), paramName + ".username");
				ArgumentValidator.Password(Password, paramName + ".password");
			}
			ArgumentValidator.String(StringNormalizer.Normalize(FromEmailAddress), paramName + ".fromEmailAddress");
			if (!IsValidFromEmailAddress())
            {
				throw new ArgumentOutOfRangeException(paramName + ".fromEmailAddress");
            }
			CheckRecipientSystemAdministrators(paramName, administrators);
		}

		/// <summary>
		/// Each entry must equal the UserName of one of the given administrators by exact,
		/// case-sensitive string comparison. An empty recipient list passes, but the administrator
		/// list itself must not be null or empty.
		/// </summary>
		void CheckRecipientSystemAdministrators(string paramName, IEnumerable< UserAccount > administrators)
		{
			if (administrators == null || !administrators.Any())
			{
				throw new ArgumentOutOfRangeException(paramName + ".administrators");
			}
			if (RecipientSystemAdministrators == null)
			{
				throw new ArgumentNullException(paramName + ".recipientEmailAddress");
			}
			foreach (string recipient in RecipientSystemAdministrators)
			{
				var found = administrators.FirstOrDefault(x => x.UserName == recipient);
				if (found == null)
				{
					throw new ArgumentOutOfRangeException(paramName + ".recipientEmailAddress", "\"" + recipient + "\" is not a known system administrator.");
				}
			}
		}

		List< string > _recipientSystemAdministrators;
		PasswordEncryptionMode? _passwordEncryption;
	}
