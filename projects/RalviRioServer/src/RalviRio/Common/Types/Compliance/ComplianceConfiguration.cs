/*
 * ComplianceConfiguration converts compliance options between the settings store and a JSON-ready
 * form, and checks them against the product type. Admin e-mail preview and password policy apply
 * only to the ServiceProviderEdition and otherwise stay null. Audit logging is kept as a list of
 * event-type names. Reading includes every applicable event that is locked on or switched on in
 * the store. Storing first validates, then writes a true or false key for every event type.
 */
using Newtonsoft.Json;

using System;
using System.Collections.Generic;

using BUEncapsulatorClient;
using BUEncapsulatorLib;

using dm = PortableInterfaces;
using dy = PortableUtility;


namespace RalviRio.Common.Types.Compliance
{
	/// <summary>
	/// A client-side compliance configuration
	/// </summary>
	[JsonObject( MemberSerialization.OptIn, ItemRequired = Required.AllowNull )]
	public sealed class ComplianceConfiguration
	{
		#region Properties
		/// <summary>
		/// True if the admin e-mail preview feature is enabled
		/// </summary>
		[JsonProperty( PropertyName = "adminEmailPreviewEnabled", NullValueHandling = NullValueHandling.Ignore, Required = Required.Default )]
		public bool? AdminEmailPreviewEnabled
		{
			get;
			set;
		}
		/// <summary>
		/// True if the legal hold feature is enabled
		/// </summary>
		[JsonProperty( PropertyName = "legalHoldEnabled" )]
		public bool LegalHoldEnabled
		{
			get;
			set;
		}
		/// <summary>
		/// True if the password policy feature is enabled
		/// </summary>
		[JsonProperty( PropertyName = "passwordPolicyEnabled", NullValueHandling = NullValueHandling.Ignore, Required = Required.Default )]
		public bool? PasswordPolicyEnabled
		{
			get;
			set;
		}
		/// <summary>
		/// Holds AuditEventType names; null means none are enabled.
		/// </summary>
		[JsonProperty( PropertyName = "logSuccessfulUserActivities" )]
		public string[] LogSuccessfulUserActivities
		{
			get;
			set;
		}
		#endregion

		#region Methods

		public void PopulateFromEncapsulator( ProductType productType, ClientEncapsulatorReader settings )
		{
			if ( productType == ProductType.ServiceProviderEdition )
			{
				// The stored key has the opposite sense of the property: the property is true
				// unless the key reads true.
				AdminEmailPreviewEnabled = settings.ReadString( Encapsulator.KEY_COMPLIANCE_ENABLE_ADMIN_EMAIL_PREVIEW ) != Encapsulator.BOOL_TRUE;
			}

			LegalHoldEnabled = settings.ReadString( Encapsulator.KEY_COMPLIANCE_ENABLE_LEGAL_HOLD ) == Encapsulator.BOOL_TRUE;

			if ( productType == ProductType.ServiceProviderEdition )
			{
				// A missing key counts as true, so password policy defaults to enabled.
				PasswordPolicyEnabled = ( settings.ReadString( Encapsulator.KEY_COMPLIANCE_ENABLE_PASSWORD_POLICY ) ?? Encapsulator.BOOL_TRUE ) == Encapsulator.BOOL_TRUE;
			}

			List<string> names = new List<string>();

			List<AuditEventType> values = new List<AuditEventType>();
			foreach ( AuditEventType value in Enum.GetValues( typeof( AuditEventType ) ) )
			{
				values.Add( value );
			}

			// Names are sorted case-insensitively in the current culture, so the resulting array
			// is in alphabetical order, not enum order.
			values.Sort( ( a, b ) => string.Compare( a.ToString(), b.ToString(), StringComparison.CurrentCultureIgnoreCase ) );

			foreach ( AuditEventType value in values )
			{
				bool applyForProductType;
				switch ( productType )
				{
					// The Home product logs no events, so it always ends with a null list.
					case ProductType.Home:
						applyForProductType = false;
						break;
					case ProductType.Server:
						applyForProductType = dm.AuditEventTypes.Get( value ).Usage.HasFlag( dm.AuditEventUsages.Server );
						break;
					case ProductType.ServiceProviderEdition:
						applyForProductType = dm.AuditEventTypes.Get( value ).Usage.HasFlag( dm.AuditEventUsages.ServiceProviderEdition );
						break;
					default:
						throw new NotImplementedException( "Unknown product type " + productType );
				}

				// A locked event is included even when its setting key is not true.
				if ( applyForProductType &&
					 ( dm.AuditEventTypes.Get( value ).IsEnabledLocked ||
					   settings.ReadString( dm.AuditEventSettings.GetSettingKey( value ) ) == Encapsulator.BOOL_TRUE ) )
				{
					names.Add( value.ToString() );
				}
			}

			if ( names.Count > 0 )
			{
				LogSuccessfulUserActivities = names.ToArray();
			}
			else
			{
				// No matches gives null rather than an empty array, which matches the null meaning
				// used by the other methods.
				LogSuccessfulUserActivities = null;
			}
		}

		public void StoreInEncapsulator( ProductType productType, ClientEncapsulator settings )
		{
			// Validation runs before any write, so an invalid configuration, or the Home product,
			// throws without changing the store.
			ValidateParameters( productType, ResourceUtility.GetString( "ComplianceConfigurationTitle" ) );

			if ( productType == ProductType.ServiceProviderEdition )
			{
				if ( AdminEmailPreviewEnabled != null )
				{
					// The key is written inverted, mirroring the read in PopulateFromEncapsulator,
					// so a round trip keeps the property value.
					settings.Write( Encapsulator.KEY_COMPLIANCE_ENABLE_ADMIN_EMAIL_PREVIEW, !(bool)AdminEmailPreviewEnabled ? Encapsulator.BOOL_TRUE : Encapsulator.BOOL_FALSE );
				}
			}

			settings.Write( Encapsulator.KEY_COMPLIANCE_ENABLE_LEGAL_HOLD, LegalHoldEnabled ? Encapsulator.BOOL_TRUE : Encapsulator.BOOL_FALSE );

			if ( productType == ProductType.ServiceProviderEdition )
			{
				if ( PasswordPolicyEnabled != null )
				{
					settings.Write( Encapsulator.KEY_COMPLIANCE_ENABLE_PASSWORD_POLICY, (bool)PasswordPolicyEnabled ? Encapsulator.BOOL_TRUE : Encapsulator.BOOL_FALSE );
				}
			}

			// Every event type gets a key, including ones not applicable to this product; any
			// event not in the list is written as false.
			foreach ( AuditEventType value in Enum.GetValues( typeof( AuditEventType ) ) )
			{
				bool enabled = LogSuccessfulUserActivities != null && Array.IndexOf( LogSuccessfulUserActivities, value.ToString() ) != -1;
				settings.Write( dm.AuditEventSettings.GetSettingKey( value ), enabled ? Encapsulator.BOOL_TRUE : Encapsulator.BOOL_FALSE );
			}
		}

		public void ValidateParameters( ProductType productType, string label )
		{
			// Validate the log successful user activities
			HashSet<string> enabledLoggingTypes = new HashSet<string>( LogSuccessfulUserActivities ?? new string[ 0 ] );

			foreach ( string type in enabledLoggingTypes )
			{
				DataValidators.ValidateNotNull( type, label + ResourceUtility.GetString( "LogSuccessfulUserActivitiesLabel" ) );
				try
				{
					// Each name must parse as an AuditEventType using case-sensitive matching; any
					// parse failure becomes an ArgumentOutOfRangeException.
					Enum.Parse( typeof( AuditEventType ), type );
				}
				catch
				{
					throw new ArgumentOutOfRangeException( label + ResourceUtility.GetString( "LogSuccessfulUserActivitiesLabel" ) );
				}
			}

			foreach ( AuditEventType value in Enum.GetValues( typeof( AuditEventType ) ) )
			{
				string valueString = value.ToString();
				dm.AuditEventUsages applicableUsages;
				switch ( productType )
				{
					case ProductType.ServiceProviderEdition:
						applicableUsages = dm.AuditEventUsages.ServiceProviderEdition;
						break;
					case ProductType.Server:
						applicableUsages = dm.AuditEventUsages.Server;
						break;
					case ProductType.Home:
						throw new InvalidOperationException( "Not supported in this version." );
					default:
						throw new NotImplementedException( "Unknown product type " + productType );
				}

				// Two rules apply. A locked event that applies to the product must be listed, and
				// an event that does not apply to it must not be listed.
				if ( dm.AuditEventTypes.Get( value ).Usage.HasFlag( applicableUsages ) )
				{
					if ( dm.AuditEventTypes.Get( value ).IsEnabledLocked && !enabledLoggingTypes.Contains( valueString ) )
					{
						throw new ArgumentOutOfRangeException( label + ResourceUtility.GetString( "LogSuccessfulUserActivitiesLabel" ) );
					}
				}
				else
				{
					if ( enabledLoggingTypes.Contains( valueString ) )
					{
						throw new ArgumentOutOfRangeException( label + ResourceUtility.GetString( "LogSuccessfulUserActivitiesLabel" ) );
					}
				}
			}
		}
		#endregion
	}
}
