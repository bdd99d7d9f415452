/*
 * SmtpSettings moves outgoing-mail server settings between the settings store (ClientEncapsulator)
 * and the typed properties, then checks them. On reading, a combined host-and-port string is
 * parsed, and missing values are replaced by defaults or null. On writing, the same keys are set
 * again, and the username and password are cleared when authentication is off. Validate applies
 * its checks only when IsUsed finds at least one part filled in, so a blank block of settings is
 * allowed.
 */
using Newtonsoft.Json;

using PortableUtility;

using System.Linq;

using BUEncapsulatorClient;
using BUEncapsulatorLib;

using RalviRio.Common.Utility;

using dm = PortableInterfaces;
using eh = RalviRio.Common.WorkerUtility;


namespace RalviRio.Common.Types
{
	[JsonObject( MemberSerialization.OptIn )]
	public sealed class SmtpSettings : dm.SmtpSettings
	{
		[JsonProperty( PropertyName = "recipientEmailAddresses" )]
		public System.Collections.Generic.IEnumerable<string> RecipientEmailAddresses
		{
			get;
			set;
		}

		public void ReadFromEncapsulator( ClientEncapsulatorReader settings )
		{
			dm.SmtpHost host = null;
			string hostString = settings.ReadString( Encapsulator.KEY_SMTP_SETTINGS_HOST_AND_PORT ).NullIfEmpty();
			if ( hostString != null )
			{
				try
				{
					// The parse accepts a host without a port, in which case the default port for
					// plain SMTP is used, whatever protocol is stored.
					host = dm.SmtpHost.Parse( hostString, Common.Utility.SMTPUtility.GetDefaultPort( dm.SmtpProtocolType.Smtp.ToString() ), dm.SmtpHost.ParseMode.AllowDefaultPort );
				}
				catch ( System.FormatException )
				{
					//Not a valid SMTP host string... just leave everything at null...
				}
			}

			// If the string was missing or failed to parse, host stays null, so Hostname becomes
			// null and Port falls back to the default for the stored protocol.
			Hostname = ( host?.Host ).NullIfEmpty();
			Protocol = ( settings.ReadString( Encapsulator.KEY_SMTP_SETTINGS_PROTOCOL ).NullIfEmpty() ?? dm.SmtpProtocolType.Smtp.ToString() ).NullIfEmpty();
			Port = ( host?.Port ) ?? Common.Utility.SMTPUtility.GetDefaultPort( Protocol );
			IgnoreSslPolicyErrors = settings.ReadString( Encapsulator.KEY_SMTP_SETTINGS_IGNORE_SSL_POLICY_ERRORS ) == Encapsulator.BOOL_TRUE;
			Username = settings.ReadString( Encapsulator.KEY_SMTP_SETTINGS_USERNAME ).NullIfEmpty();
			Password = settings.ReadProtectedString( Encapsulator.KEY_SMTP_SETTINGS_PASSWORD );
			// Authentication is not stored as its own key; it is true only when both a username
			// and a password were read and are non-empty.
			AuthenticationRequired = !string.IsNullOrEmpty( Username ) && !string.IsNullOrEmpty( Password );
			FromDisplayName = settings.ReadString( Encapsulator.KEY_SMTP_SETTINGS_FROM_DISPLAY_NAME ).NullIfEmpty();
			FromEmailAddress = settings.ReadString( Encapsulator.KEY_SMTP_SETTINGS_FROM_EMAIL ).NullIfEmpty();
			string recips = settings.ReadString( Encapsulator.KEY_SMTP_SETTINGS_RECIPIENT_EMAIL_ADDRESSES ).NullIfEmpty();
			// A comma-separated list becomes an array of addresses; a missing key gives an empty
			// array rather than null.
			RecipientEmailAddresses = recips?.SplitOn( ',' ) ?? new string[ 0 ];
		}

		public void WriteToEncapsulator( ClientEncapsulator settings )
		{
			// The protocol is stored in upper case; null stays null.
			string protocol = ( Protocol.NullIfEmpty() )?.ToUpperInvariant();
			// A host is always written, even with an empty hostname, and the port defaults by
			// protocol when it is null.
			dm.SmtpHost host = new dm.SmtpHost( Hostname.NullIfEmpty() ?? string.Empty, Port ?? Common.Utility.SMTPUtility.GetDefaultPort( protocol ?? dm.SmtpProtocolType.Smtp.ToString() ) );

			settings.Write( Encapsulator.KEY_SMTP_SETTINGS_HOST_AND_PORT, host.ToString() );

			settings.Write( Encapsulator.KEY_SMTP_SETTINGS_PROTOCOL, protocol );
			settings.Write( Encapsulator.KEY_SMTP_SETTINGS_IGNORE_SSL_POLICY_ERRORS, IgnoreSslPolicyErrors ? Encapsulator.BOOL_TRUE : Encapsulator.BOOL_FALSE );
			if ( AuthenticationRequired )
			{
				settings.Write( Encapsulator.KEY_SMTP_SETTINGS_USERNAME, Username.NullIfEmpty() );
				settings.WriteProtectedString( Encapsulator.KEY_SMTP_SETTINGS_PASSWORD, Password );
			}
			else
			{
				// With authentication off, both keys are overwritten with null, so stale
				// credentials are removed from the store.
				settings.Write( Encapsulator.KEY_SMTP_SETTINGS_USERNAME, null );
				settings.Write( Encapsulator.KEY_SMTP_SETTINGS_PASSWORD, null );
			}
			settings.Write( Encapsulator.KEY_SMTP_SETTINGS_FROM_DISPLAY_NAME, FromDisplayName.NullIfEmpty() );
			settings.Write( Encapsulator.KEY_SMTP_SETTINGS_FROM_EMAIL, FromEmailAddress.NullIfEmpty() );
			settings.Write( Encapsulator.KEY_SMTP_SETTINGS_RECIPIENT_EMAIL_ADDRESSES, RecipientEmailAddresses?.ToArray().JoinWith( ',', true ) );
		}

		public void Validate( string label )
		{
			// The checks run in a fixed sequence (host, port, protocol, credentials, sender,
			// recipients), and the first failure throws with the label prefixed to the field name.
			if ( IsUsed() )
			{
				// Validate the host
				DataValidators.ValidateNotNull( Hostname.NullIfEmpty(), label + ResourceUtility.GetString( "SmtpHostnameLabel" ) );
				if ( !IsHostnameValid() )
				{
					throw new System.ArgumentOutOfRangeException( label + ResourceUtility.GetString( "SmtpHostnameLabel" ) );
				}
				if ( !IsPortValid() )
				{
					throw new System.ArgumentOutOfRangeException( label + ResourceUtility.GetString( "SmtpPortLabel" ) );
				}
				// Valid the protocol
				DataValidators.ValidateNotNull( Protocol.NullIfEmpty(), label + ResourceUtility.GetString( "SmtpServerEncryption" ) );
				if ( !IsProtocolValid() )
				{
					throw new System.ArgumentOutOfRangeException( label + ResourceUtility.GetString( "SmtpServerEncryption" ), ResourceUtility.GetString( "SmtpValidProtocols" ) + string.Join( ",", dm.SmtpSettings.AcceptedProtocols ) + "." );
				}
				// Validate user details
				if ( AuthenticationRequired )
				{
					DataValidators.ValidateNotNull( Username.NullIfEmpty(), label + ResourceUtility.GetString( "SmtpUserLabel" ) );
					DataValidators.ValidateNotNull( Password, label + ResourceUtility.GetString( "SmtpPasswordLabel" ) );
				}
				// Validate the from address
				DataValidators.ValidateNotNull( FromEmailAddress.NullIfEmpty(), label + ResourceUtility.GetString( "SmtpFromAddress" ) );
				if ( !IsFromAddressValid() )
				{
					throw new System.ArgumentOutOfRangeException( label + ResourceUtility.GetString( "SmtpFromAddress" ) );
				}
				// Valid recipients
				if ( !AreRecipiesValid() )
				{
					throw new System.ArgumentOutOfRangeException( label + ResourceUtility.GetString( "SmtpRecipients" ) );
				}
			}
		}


		public bool IsUsed()
		{
			bool hostempty = Hostname.NullIfEmpty() == null;
			bool fromempty = FromEmailAddress.NullIfEmpty() == null;
			// Count() enumerates the sequence. Settings count as unused only when host, sender,
			// recipients and authentication are all empty.
			bool recipempty = RecipientEmailAddresses == null || RecipientEmailAddresses.Count() <= 0;
			bool authempty = !AuthenticationRequired;

			if ( hostempty && fromempty && recipempty && authempty )
			{
				return false;
			}
			return true;
		}
		public bool AreRecipiesValid()
		{
			// At least one recipient is required.
			if ( RecipientEmailAddresses == null || RecipientEmailAddresses.Count() == 0 )
			{
				return false;
			}
			try
			{
				// Every address must pass. An ArgumentOutOfRangeException from the address check
				// is treated as invalid rather than passed on.
				return RecipientEmailAddresses.All( ( s ) => eh.MailAddressUtility.IsValidEmailAddress( s ) );
			}
			catch ( System.ArgumentOutOfRangeException )
			{
				return false;
			}
		}
	}
}
