/*
 * Static management API methods, each marked with ApiMethod and sometimes ApiMethodTag, that take
 * a SessionContext and an ApiCallContext and turn named API arguments into SessionContext calls.
 * Most methods validate their arguments with ArgumentValidator or a local parser, call one or more
 * SessionContext operations, and shape the answer as Newtonsoft JObject or JArray values or pass a
 * service object straight through. Long-running store and folder operations go through
 * TerminalRunner.RunWithTerminal, which hands a terminal ID to the wrapped call, while profile
 * runs poll a server worker through InternalRunAndFreeWorker and copy progress, status text and
 * log lines onto the ApiCallContext. Privilege strings are turned into flag enums through three
 * static mapping tables at the end, and GetUserInfo uses the same tables to turn flags back into
 * names.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using RalviRio.Api;
using RalviRio.Common.Types;
using RalviRio.Common.WorkerFramework;
using RalviRio.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Rebex.Security.Certificates;

/// <summary>
/// The class has no mutable fields; its only static data are the tag constant and the three
/// read-only mapping tables, which are set once at type initialisation and afterwards only read by
/// the parsers and by GetUserInfo.
/// </summary>
internal static class ApiMethods
{
	/// <summary>
	/// Tag string passed to ApiMethodTag on a subset of the methods below; using the constant keeps
	/// every attribute on exactly the same value, so a typo cannot silently leave a method out of
	/// the tagged group.
	/// </summary>
	public const string TagVisibleForCloudArchiveAdmin = "TagVisibleForCloudArchiveAdmin";

	#region Private

	/// <summary>
	/// Accepts a day name in any letter case with surrounding white space, so " Monday " and
	/// "monday" both give DayOfWeek.Monday. The name list is checked before Enum.Parse because
	/// Enum.Parse alone would also accept numeric strings such as "3"; here those are rejected with
	/// ArgumentOutOfRangeException whose message lists the lower-case names.
	/// </summary>
	private static DayOfWeek ParseDayOfWeek(string dayOfWeek, string paramName)
	{
		var enumValueToCheck = dayOfWeek.Trim();
		var allNames = Enum.GetNames(typeof(DayOfWeek)).Select(x => x.ToLowerInvariant()).ToArray();
		if (allNames.Contains(enumValueToCheck, StringComparer.InvariantCultureIgnoreCase))
		{
			// ignoreCase is true so the parse agrees with the case-insensitive membership test
			// above; any input reaching this line is a known name.
			return (DayOfWeek)Enum.Parse(typeof(DayOfWeek), enumValueToCheck, true);
		}
		throw new ArgumentOutOfRangeException(paramName, string.Format("{0} must be one value out of {1}", paramName, string.Join(", ", allNames)));
	}

	/// <summary>
	/// Convenience overload with a lower bound of 1 and no upper bound, so "0" or "-2" are refused
	/// while any positive value passes.
	/// </summary>
	private static int[] ParseIntRange(string value, string paramName)
	{
		return ParseIntRange(value, paramName, 1, null);
	}

	/// <summary>
	/// Splits on commas, trims each piece and parses it as an int; a null, empty or white-space
	/// value yields an empty array rather than an error. Order and duplicates are kept. With from 1
	/// and to null, "2, 5,7" gives [2, 5, 7]; "0" throws for being below the lower bound; "3,,4"
	/// throws because the empty middle piece is not a number.
	/// </summary>
	private static int[] ParseIntRange(string value, string paramName, int? from, int? to)
	{
		var list = new List<int>();
		if (!string.IsNullOrWhiteSpace(value))
		{
			foreach (var d in value.Split(','))
			{
				var s = d.Trim();
				// TryParse uses the current culture's integer rules, so a piece such as "1.5" or
				// "ten" reaches the "is not a number" error with the trimmed text in the message.
				if (!int.TryParse(s, out var k))
				{
					throw new ArgumentOutOfRangeException(paramName, $"{s} is not a number.");
				}
				if (from.HasValue && k < from && from.HasValue)
					throw new ArgumentOutOfRangeException(paramName, $"{s} is smaller than the allowed lower bound of {from}.");
				if (to.HasValue && k > to && to.HasValue)
					throw new ArgumentOutOfRangeException(paramName, $"{s} is greater than the allowed upper bound of {to}.");
				list.Add(k);
			}
		}
		return list.ToArray();
	}

	/// <summary>
	/// Chooses the certificate subject for new Office365_Modern credentials: the server service
	/// display name on every edition except ServiceProviderEdition, where the CloudInstanceID from
	/// the environment info is used instead. It is called both when a credential is created and
	/// when SetCredentialSettings renews its certificate.
	/// </summary>
	private static string GetSubject(SessionContext service)
	{
		if (ProductInfo.ProductType != ProductType.ServiceProviderEdition)
		{
			return ProductInfo.GetServerServiceDisplayName();
		}
		return service.ServerGetEnvironmentInfo().CloudInstanceID;
	}

	#endregion

	#region Credentials and Services
	/// <summary>
	/// Extension that turns a credential into a JObject with ID, Type and Description plus a
	/// Settings object for the two handled types. When withCertificate is true the certificate is
	/// exported as Pfx and added as base64 under Settings.Certificate; otherwise only thumbprint
	/// and expiry appear. Any other type, None included, throws InvalidOperationException, so one
	/// such credential ends a whole GetCredentials listing with that exception.
	/// </summary>
	private static object ToObject(this Credential credential, bool withCertificate)
	{
		var o = new JObject
		{
			["ID"] = credential.CredentialId,
			["Type"] = credential.Type.ToString(),
			["Description"] = credential.Description
		};

		switch (credential.Type)
		{
			case CredentialType.Office365_Modern:
			{
				// When SettingAs yields null, the returned object simply has no Settings property;
				// the ID, Type and Description fields are still present.
				var settings = credential.SettingAs<Office365Credentials>();
				if (settings != null)
				{
					// The certificate is disposed when this block ends, so every value read from
					// it, including the Pfx export, has to be taken inside the block.
					using (var cert = settings.Certificate)
					{
						// The expiration date is converted to UTC so the JSON value does not
						// depend on the time zone the server runs in.
						var settingsObject = new JObject
						{
							["ApplicationId"] = settings.ApplicationId,
							["TenantId"] = settings.TenantId,
							["CertificateThumbprint"] = cert.Thumbprint,
							["CertificateExpirationDate"] = cert.GetExpirationDate().ToUniversalTime()
						};
						if (withCertificate)
						{
							// The Pfx bytes are collected in a memory stream and written as base64
							// text, since a JSON value cannot hold raw bytes.
							var stream = new MSMemoryStream();
							cert.Save(stream, CertificateFormat.Pfx);
							settingsObject["Certificate"] = Convert.ToBase64String(stream.ToArray());
						}
						o["Settings"] = settingsObject;
					}
				}

				break;
			}
			case CredentialType.SignedEnvelope:
			{
				// Same handling as the Office365_Modern branch, reading SignedEnvelopeSettings
				// instead.
				var settings = credential.SettingAs<SignedEnvelopeSettings>();
				if (settings != null)
				{
					using (var cert = settings.Certificate)
					{
						// The SignedEnvelope settings carry only the certificate fields; there is
						// no ApplicationId or TenantId for this type.
						var settingsObject = new JObject
						{
							["CertificateThumbprint"] = cert.Thumbprint,
							["CertificateExpirationDate"] = cert.GetExpirationDate().ToUniversalTime()
						};
						if (withCertificate)
						{
							var stream = new MSMemoryStream();
							cert.Save(stream, CertificateFormat.Pfx);
							settingsObject["Certificate"] = Convert.ToBase64String(stream.ToArray());
						}
						o["Settings"] = settingsObject;
					}
				}

				break;
			}
			// None and any value outside the two handled cases share this exception, so a newly
			// added credential type must get its own case before it can be listed.
			case CredentialType.None:
			default:
				throw new InvalidOperationException("Unknown value for CredentialType.");
		}

		return o;
	}

	/// <summary>
	/// Lists every credential without certificate data; when there are no credentials the response
	/// is an empty JSON array.
	/// </summary>
	[ApiMethod("GetCredentials")]
	[ApiMethodTag(TagVisibleForCloudArchiveAdmin)]
	public static object GetCredentials(SessionContext service, ApiCallContext context)
	{
		var jArray = new JArray();
		foreach (var credentials in service.CredentialsGet())
		{
			jArray.Add(credentials.ToObject(false));
		}
		return jArray;
	}

	/// <summary>
	/// Create cloud credentials.
	/// TYPE: method, WHEN: 25.1.0
	/// </summary>
	[ApiMethod("CreateCredential")]
	[ApiMethodTag(TagVisibleForCloudArchiveAdmin)]
	public static object CreateCredential(
		SessionContext service,
		ApiCallContext context,
		[ApiArgument("type")]
		string type,
		[ApiArgument("description")]
		string description,
		[ApiArgument("tenantId", true)]
		string tenantId,
		[ApiArgument("applicationId", true)]
		string applicationId)
	{
		// Enum.TryParse with ignoreCase accepts names in any case and also numeric strings, so a
		// number that matches no handled type, like "None", parses here and is then refused by the
		// default branch of the switch below.
		if (!Enum.TryParse(type, true, out CredentialType credentialType))
		{
			throw new ArgumentOutOfRangeException(nameof(type));
		}
		// The description is checked before the switch, so an invalid one fails before any
		// certificate is generated.
		ArgumentValidator.String(description, "description");

		var credential = new Credential();
		switch (credentialType)
		{
			case CredentialType.Office365_Modern:
				// The same two optional arguments mean different things per type: Office365_Modern
				// needs both to pass String validation, while the SignedEnvelope branch requires
				// both to be absent through ArgumentValidator.Null.
				ArgumentValidator.String(tenantId, "tenantId");
				ArgumentValidator.String(applicationId, "applicationId");

				credential.Description = description;
				credential.Type = CredentialType.Office365_Modern;
				var settings = new Office365Credentials();
				settings.ApplicationId = applicationId;
				settings.TenantId = tenantId;
				// The caller never supplies a certificate; a fresh self-signed one is created here
				// with the subject from GetSubject and the lifetime constant from MSConstants.
				settings.Certificate = CertificateFactory.CreateNewSelfSignedCertificate(GetSubject(service), MSConstants.Microsoft365AppCertificateLifetimeInDays);
				credential.Setting = settings;
				break;
			case CredentialType.SignedEnvelope:
				ArgumentValidator.Null(tenantId, "tenantId");
				ArgumentValidator.Null(applicationId, "applicationId");

				credential.Description = description;
				credential.Type = CredentialType.SignedEnvelope;
				var settingsSignedEnvelope = new SignedEnvelopeSettings();
				// SignedEnvelope certificates use a fixed subject constant rather than GetSubject,
				// so the edition does not affect them.
				settingsSignedEnvelope.Certificate = CertificateFactory.CreateNewSelfSignedCertificate(MSConstants.SignedEnvelopeCertificateSubject, MSConstants.SignedEnvelopeCertificateLifetimeInDays);
				credential.Setting = settingsSignedEnvelope;
				break;
			case CredentialType.None:
			default:
				throw new ArgumentOutOfRangeException(nameof(type));
		}
		// The stored credential returned by CredentialAdd is serialised with withCertificate true,
		// so the creation response already contains the new certificate as base64 Pfx.
		var result = service.CredentialAdd(credential);
		return result.ToObject(true);
	}

	/// <summary>
	/// Gets information about a cloud credential.
	/// TYPE: method, WHEN: 25.1.1
	/// </summary>
	[ApiMethod("GetCredential")]
	[ApiMethodTag(TagVisibleForCloudArchiveAdmin)]
	public static object GetCredential(
		SessionContext service,
		ApiCallContext context,
		[ApiArgument("id")]
		long id)
	{
		// Unlike GetCredentials, the single lookup includes the certificate export in the
		// response.
		var credential = service.CredentialGet(id);
		return credential.ToObject(true);
	}

	/// <summary>
	/// Modifies the description of a cloud credential.
	/// TYPE: method, WHEN: 25.1.1
	/// </summary>
	[ApiMethod("SetCredentialDescription")]
	[ApiMethodTag(TagVisibleForCloudArchiveAdmin)]
	public static object SetCredentialDescription(
		SessionContext service,
		ApiCallContext context,
		[ApiArgument("id")]
		long id,
		[ApiArgument("description")]
		string description)
	{
		// After the change the credential is read back, so the response shows the stored
		// description; certificate data is left out.
		service.CredentialChangeDescription(id, description);

		var credential = service.CredentialGet(id);
		return credential.ToObject(false);
	}

	/// <summary>
	/// Modifies the settings of a cloud credential.
	/// TYPE: method, WHEN: 25.1.1
	/// </summary>
	[ApiMethod("SetCredentialSettings")]
	[ApiMethodTag(TagVisibleForCloudArchiveAdmin)]
	public static object SetCredentialSettings(
		SessionContext service,
		ApiCallContext context,
		[ApiArgument("id")]
		long id,
		[ApiArgument("createNewCertificate", true)]
		bool createNewCertificate,
		[ApiArgument("tenantId", true)]
		string tenantId,
		[ApiArgument("applicationId", true)]
		string applicationId)
	{
		// Loaded first so its type selects the branch below and so CredentialGet handles an
		// unknown id before any other check runs.
		var credential = service.CredentialGet(id);

		// A call must ask for at least one change: a new certificate or a non-blank tenantId or
		// applicationId; otherwise ArgumentException is thrown before anything is modified.
		if (!createNewCertificate &&
			string.IsNullOrWhiteSpace(tenantId) &&
			string.IsNullOrWhiteSpace(applicationId))
		{
			throw new ArgumentException("At least one property must be changed.");
		}

		switch (credential.Type)
		{
			case CredentialType.Office365_Modern:
				var settings = credential.SettingAs<Office365Credentials>();
				if (createNewCertificate)
				{
					settings.Certificate = CertificateFactory.CreateNewSelfSignedCertificate(GetSubject(service), MSConstants.Microsoft365AppCertificateLifetimeInDays);
				}
				// Only non-null values replace stored ones, so an omitted tenantId or
				// applicationId keeps the current value.
				if (tenantId != null)
				{
					settings.TenantId = tenantId;
				}
				if (applicationId != null)
				{
					settings.ApplicationId = applicationId;
				}
				service.CredentialChangeSettings(id, settings);
				break;
			case CredentialType.SignedEnvelope:
				// SignedEnvelope credentials have no tenant or application, so passing either
				// argument is refused; for this type the only possible change is a certificate
				// renewal.
				ArgumentValidator.Null(tenantId, "tenantId");
				ArgumentValidator.Null(applicationId, "applicationId");
				var settingsSignedEnvelope = credential.SettingAs<SignedEnvelopeSettings>();
				if (createNewCertificate)
				{
					settingsSignedEnvelope.Certificate = CertificateFactory.CreateNewSelfSignedCertificate(MSConstants.SignedEnvelopeCertificateSubject, MSConstants.SignedEnvelopeCertificateLifetimeInDays);
				}
				service.CredentialChangeSettings(id, settingsSignedEnvelope);
				break;
			case CredentialType.None:
			default:
				throw new InvalidOperationException("Unknown value for CredentialType.");
		}

		// Read back after saving; the certificate is included only when a new one was created, so
		// the caller receives the Pfx exactly when it changed.
		credential = service.CredentialGet(id);
		return credential.ToObject(createNewCertificate);
	}

	/// <summary>
	/// Deletes a cloud credential.
	/// TYPE: method, WHEN: 25.1.1
	/// </summary>
	[ApiMethod("DeleteCredential")]
	[ApiMethodTag(TagVisibleForCloudArchiveAdmin)]
	public static bool DeleteCredential(
		SessionContext service,
		ApiCallContext context,
		[ApiArgument("id")]
		long id)
	{
		// The lookup result is discarded; the call only makes CredentialGet run on the id before
		// CredentialDelete does.
		var _ = service.CredentialGet(id);
		service.CredentialDelete(id);

		// Returns true once CredentialDelete has returned without throwing; a failure surfaces as
		// an exception, never as false.
		return true;

	}

	#endregion

	#region Server Administration

	/// <summary>
	/// Returns information about this installation of RalviRio Server.
	/// </summary>
	/// <remarks>
	/// TYPE: method, WHEN: 11.0.0
	/// </remarks>
	[ApiMethod("GetServerInfo")]
	public static object GetServerInfo(SessionContext service, ApiCallContext context)
	{
		// Both values come from the licence activation helpers on SessionContext, not from the
		// server configuration object.
		return new JObject()
		{
			["version"] = service.LicenseGetVersionForActivation(),
			["machineName"] = service.LicenseGetMachineNameForActivation()
		};
	}

	/// <summary>
	/// Gets the currently active RalviRio Service configuration.
	/// </summary>
	[ApiMethod("GetServiceConfiguration")]
	public static object GetServiceConfiguration(SessionContext service, ApiCallContext context)
	{
		// The configuration is flattened into camelCase JSON; note that debugLog comes from
		// DebugLog.GetEnabled rather than from this configuration object, so it shows the live
		// switch.
		var config = service.ServerGetConfiguration();
		return new JObject
		{
			["baseDirectory"] = config.DataDirectory,
			["auditLogLocation"] = config.AuditLogType.ToString(),
			["debugLog"] = DebugLog.GetEnabled(),
			["imapServerConnectionDebugLog"] = config.ImapServerConnectionDebugLogEnabled,
			["serverCertificate"] = new JObject()
			{
				["thumbprint"] = config.TlsCertificateThumbprint
			},
			["endpoints"] = new JObject
			{
				["client"] = GetEndpointNode(config.EndpointFastRpc),
				["https"] = GetEndpointNode(config.EndpointHttps),
				["imap"] = GetEndpointNode(config.EndpointImap),
				["imaps"] = GetEndpointNode(config.EndpointImaps),
				["managementAPI"] = GetEndpointNode(config.EndpointApiViaHttps)
			}
		};
	}

	/// <summary>
	/// Modifies the SSL/TLS certificate used for the client, HTTPS, IMAPS, and API endpoints.
	/// </summary>
	/// <remarks>
	/// TYPE: method, WHEN: 11.0.0
	/// </remarks>
	[ApiMethod("SetServiceCertificate")]
	public static void SetServiceCertificate(
		SessionContext service,
		ApiCallContext context,
		[ApiArgument("thumbprint", false)]
		string thumbprint)
	{
		// Normalises a thumbprint pasted with separators, for example "ab:cd ef" becomes "ABCDEF",
		// before it is validated. A null thumbprint stays null and is left to
		// CertificateThumbprint validation.
		thumbprint = thumbprint?.Replace(":", "").Replace(" ", "").ToUpperInvariant();

		ArgumentValidator.CertificateThumbprint(thumbprint, "thumbprint");
		service.ServerSetCertificateByThumbprint(thumbprint);
	}

	private static JObject GetEndpointNode(EndpointConfiguration endpoint)
	{
		return new JObject()
		{
			["enabled"] = endpoint.Enabled,
			["listeners"] = (endpoint.Host ?? "*") + ":" + endpoint.Port
		};
	}

	/// <summary>
	/// Obtains a list of active sessions
	/// </summary>
	/// <remarks>
	/// TYPE: method, WHEN: 21.2.0
	/// </remarks>
	[ApiMethod("GetActiveSessions")]
	public static object GetActiveSessions(SessionContext service, ApiCallContext context)
	{
		var sessions = new JArray();

		// One JSON object per active session in the order ActiveSessionList returns them.
		foreach (var session in service.ActiveSessionList())
		{
			var obj = new JObject();
			obj["userName"] = session.UserName;
			obj["machineName"] = session.MachineName;
			obj["userAgent"] = session.UserAgent;
			obj["ipAddress"] = session.IPAddress;
			// XmlConvert with XmlDateTimeSerializationMode.Utc writes the times as ISO 8601 UTC
			// strings, so clients get the same text regardless of the server's zone.
			obj["createdUtc"] = XmlConvert.ToString(session.CreatedUtc, XmlDateTimeSerializationMode.Utc);
			obj["lastAccessTimeUtc"] = XmlConvert.ToString(session.LastAccessTimeUtc, XmlDateTimeSerializationMode.Utc);

			sessions.Add(obj);
		}

		return sessions;
	}

	/// <summary>
	/// Obtains the list of available time zones
	/// </summary>
	/// <remarks>
	/// TYPE: method, WHEN: 23.12.0
	/// </remarks>
	[ApiMethod("GetTimeZones")]
	[ApiMethodTag(TagVisibleForCloudArchiveAdmin)]
	public static object GetTimeZones(SessionContext service, ApiCallContext context)
	{
		// Each key/value pair from TimeZoneHelper becomes an { id, displayName } object in the
		// order the helper enumerates them.
		var timezones = new JArray();
		
		foreach (var kvp in TimeZoneHelper.GetTimeZones())
		{
			var obj = new JObject();
			obj["id"] = kvp.Key;
			obj["displayName"] = kvp.Value;
			timezones.Add(obj);
		}

		return timezones;
	}

	#endregion

	#region Initializing

	/// <summary>
	/// Renew the master key.
	/// </summary>
	/// <remarks>
	/// TYPE: method, WHEN: 11.0.0
	/// </remarks>
	[ApiMethod("RenewMasterKey")]
	public static void RenewMasterKey(SessionContext service, ApiCallContext context)
	{
		// The lambda receives the terminal ID from TerminalRunner.RunWithTerminal and passes it to
		// StoreRenewMasterKey; the other terminal-based methods below follow the same pattern.
		TerminalRunner.RunWithTerminal(service, context,
			(terminalID) => service.StoreRenewMasterKey(terminalID));
	}

	#endregion


	#region Status Report

	/// <summary>
	/// Sends a status report to the administrator.
	/// </summary>
	/// <remarks>
	/// TYPE: method, WHEN: 11.0.0
	/// </remarks>
	[ApiMethod("SendStatusReport")]
	[ApiMethodTag(TagVisibleForCloudArchiveAdmin)]
	public static void SendStatusReport(SessionContext service, ApiCallContext context,
		[ApiArgument("timespan")]
		string timespan,
		[ApiArgument("timeZoneId")]
		TimeZoneInfo timeZone,
		[ApiArgument("recipients")]
		string recipients)
	{
		// timespan is compared with every DateRangeType name ignoring case; only names are
		// compared, so a numeric string does not match. When nothing matches, range stays null and
		// is passed on as null instead of raising an error.
		var ranges = Enum.GetNames(typeof(DateRangeType));
		DateRangeType? range = null;
		foreach (var r in ranges)
		{
			if (r.ToLower() == timespan.ToLower())
			{
				range = (DateRangeType)Enum.Parse(typeof(DateRangeType), r);
				break;
			}
		}

		// recipients is split on commas with StringNormalizer.SafeSplit; the addresses themselves
		// are not checked in this method.
		var addresses = StringNormalizer.SafeSplit(recipients, ',');

		service.StatusReportSend(range, addresses, new ReportTimeZone(timeZone));
	}

	#endregion

	#region License

	/// <summary>
	/// Returns information about the current license
	/// </summary>
	/// <remarks>
	/// TYPE: method, WHEN: 11.0.0
	/// </remarks>
	[ApiMethod("GetLicenseInformation")]
	public static object GetLicenseInformation(SessionContext service, ApiCallContext context)
	{
		// When the normalised licence text is null the response is an empty object, so clients
		// must expect none of the fields below.
		var licenseData = StringNormalizer.Normalize(service.LicenseGetInfo(out _));

		var result = new JObject();
		if (licenseData == null)
		{
			return result;
		}

		var info = new LicenseInfo();
		info.FromString(licenseData);

		var usedNamedUsers = service.UserList(false, false).Count - 1; // Deduct 1 for the initial administrator

		result["productKey"] = info.ProductKey;
		result["productVersion"] = info.ProductVersion;
		result["maxNamedUsers"] = info.MaxNamedUsers;
		result["namedUsers"] = usedNamedUsers;
		// Example: with 11 users listed, namedUsers is 10 after the deduction, and with
		// MaxNamedUsers 25 unusedNamedUsers becomes 15.
		result["unusedNamedUsers"] = info.MaxNamedUsers - usedNamedUsers;
		// Optional dates are written as yyyy-MM-dd, or as JSON null when the licence has no value;
		// the format call on a non-null DateTime uses the current culture's calendar.
		result["supportExpiryDate"] = info.SupportExpiryDate?.ToString("yyyy-MM-dd");
		result["supportLevel"] = StringNormalizer.Normalize(info.SupportLevel);
		result["validFrom"] = info.ValidFrom?.ToString("yyyy-MM-dd");
		result["validTo"] = info.ValidTo?.ToString("yyyy-MM-dd");
		result["licensedTo"] = info.CustomerName;
		result["machineName"] = info.MachineName;

		return result;
	}

	#endregion

	#region Server Backup


	/// <summary>
	/// Creates a server backup.
	/// </summary>
	/// <remarks>
	/// TYPE: method, WHEN: 13.2.0
	/// </remarks>
	[ApiMethod("CreateBackup")]
	public static void CreateBackup(SessionContext service, ApiCallContext context,
		[ApiArgument("path")]
		string path,
		[ApiArgument("excludeSearchIndexes", ApiArgumentType.Bool, true)]
		bool? excludeSearchIndexes)
	{
		// excludeSearchIndexes defaults to false, so search indexes are part of the backup unless
		// the caller opts out.
		TerminalRunner.RunWithTerminal(service, context,
			(terminalID) => service.StoreBackup(terminalID, path, excludeSearchIndexes ?? false));
	}

	#endregion

	#region RalviRio Stores

	/// <summary>
	/// Returns a set of RalviRio stores.
	/// </summary>
	/// <remarks>
	/// TYPE: method, WHEN: 11.0.0
	/// </remarks>
	[ApiMethod("GetStores")]
	public static object GetStores(SessionContext service, ApiCallContext context,
		[ApiArgument("includeSize", ApiArgumentType.Bool, true)]
		bool? includeSize)
	{
		// includeSize defaults to true. Each store object carries error, statistics, needsUpgrade
		// and the property fields only when they have values, so clients must treat every one of
		// those keys as optional.
		var result = new JArray();

		foreach (var fileGroup in service.FileGroupList(includeSize ?? true))
		{
			var obj = new JObject();
			obj["id"] = fileGroup.FileGroupID;
			obj["name"] = fileGroup.Name;
			obj["requestedState"] = EnumConverter.ToName(fileGroup.RequestedState);

			if (fileGroup.Error != null)
			{
				obj["error"] = fileGroup.Error;
			}

			var statsNode = new JObject();
			if (fileGroup.StatCount != null)
			{
				statsNode["count"] = fileGroup.StatCount.Value;
			}
			if (fileGroup.StatSize != null)
			{
				statsNode["size"] = fileGroup.StatSize.Value;
			}

			// An empty statistics object is not emitted; the key is left out entirely when neither
			// count nor size is known.
			if (statsNode.Count > 0)
			{
				obj["statistics"] = statsNode;
			}

			if (fileGroup.NeedsUpgrade != null)
			{
				obj["needsUpgrade"] = fileGroup.NeedsUpgrade.Value;
			}

			SetIfNotNull(obj, "type", fileGroup.Properties.Type);
			SetIfNotNull(obj, "databaseName", fileGroup.Properties.DatabaseName);
			SetIfNotNull(obj, "databasePath", fileGroup.Properties.DatabasePath);
			SetIfNotNull(obj, "contentPath", fileGroup.Properties.ContentPath);
			SetIfNotNull(obj, "indexPath", fileGroup.Properties.IndexPath);
			SetIfNotNull(obj, "serverName", fileGroup.Properties.ServerName);
			SetIfNotNull(obj, "userName", fileGroup.Properties.UserName);

			result.Add(obj);
		}

		return result;
	}

	/// <summary>
	/// Skips null values so absent properties are omitted instead of being written as JSON null.
	/// </summary>
	private static void SetIfNotNull(JObject obj, string key, string value)
	{
		if (value != null)
		{
			obj[key] = value;
		}
	}

	/// <summary>
	/// Modifies the requested state of an archive store.
	/// </summary>
	/// <remarks>
	/// TYPE: method, WHEN: 11.0.0
	/// </remarks>
	[ApiMethod("SetStoreRequestedState")]
	public static void SetStoreRequestedState(SessionContext service, ApiCallContext context,
		[ApiArgument("id")]
		int id,
		[ApiArgument("requestedState")]
		string requestedStateStr)
	{
		// The state string is converted with EnumConverter and then checked with EnumValue before
		// FileGroupSetRequestedState is called, so the service only sees a value that passed that
		// check.
		ArgumentValidator.PositiveNonZeroInteger(id, "id");
		var requestedState = EnumConverter.ToValue<FileGroupState>(requestedStateStr);
		ArgumentValidator.EnumValue(requestedState, "requestedState");
		service.FileGroupSetRequestedState(id, requestedState);
	}

	/// <summary>
	/// Detaches an archive store from the current master database.
	/// </summary>
	/// <remarks>
	/// TYPE: method, WHEN: 11.0.0
	/// </remarks>
	[ApiMethod("DetachStore")]
	public static void DetachStore(SessionContext service, ApiCallContext context,
		[ApiArgument("id")]
		int id)
	{
		ArgumentValidator.PositiveNonZeroInteger(id, "id");
		service.FileGroupDetach(id);
	}

	/// <summary>
	/// Attempts to open all configured archive stores.
	/// </summary>
	/// <remarks>
	/// TYPE: method, WHEN: 11.0.0
	/// </remarks>
	[ApiMethod("RetryOpenStores")]
	public static void RetryOpenStores(SessionContext service, ApiCallContext context)
	{
		service.FileGroupSynchronize();
	}

	/// <summary>
	/// Causes statistics of all stores to be recomputed.
	/// </summary>
	/// <remarks>
	/// TYPE: method, WHEN: 11.0.0
	/// </remarks>
	[ApiMethod("RefreshAllStoreStatistics")]
	public static void RefreshAllStoreStatistics(SessionContext service, ApiCallContext context)
	{
		service.StoreRefreshStatistics();
	}

	/// <summary>
	/// Creates a (new) archive store.
	/// </summary>
	/// <remarks>
	/// TYPE: method, WHEN: 11.0.0
	/// </remarks>
	[ApiMethod("CreateStore")]
	public static object CreateStore(SessionContext service, ApiCallContext context,
		[ApiArgument("name")]
		string name,
		[ApiArgument("type")]
		string type,
		[ApiArgument("databaseName", true)]
		string databaseName,
		[ApiArgument("databasePath", true)]
		string databasePath,
		[ApiArgument("contentPath", true)]
		string contentPath,
		[ApiArgument("indexPath", true)]
		string indexPath,
		[ApiArgument("serverName", true)]
		string serverName,
		[ApiArgument("userName", true)]
		string userName,
		[ApiArgument("password", true)]
		string password,
		[ApiArgument("requestedState", true)]
		string requestedStateStr)
	{
		// Optional values are only checked for being null or well formed here; which of them a
		// store type requires or forbids is decided in InternalCreateFileGroupProperties.
		ArgumentValidator.String(name, "name");
		ArgumentValidator.String(type, "type");
		ArgumentValidator.StringOrNull(databaseName, "databaseName");
		ArgumentValidator.AbsoluteOrRelativePathOrNull(databasePath, "databasePath");
		ArgumentValidator.AbsoluteOrRelativePathOrNull(contentPath, "contentPath");
		ArgumentValidator.AbsoluteOrRelativePathOrNull(indexPath, "indexPath");
		ArgumentValidator.StringOrNull(serverName, "serverName");
		ArgumentValidator.StringOrNull(userName, "userName");
		ArgumentValidator.StringOrNull(password, "password");

		var properties = InternalCreateFileGroupProperties(type, databaseName, databasePath, contentPath, indexPath, serverName, userName, password);

		FileGroupState requestedState;
		if (requestedStateStr != null)
		{
			requestedState = EnumConverter.ToValue<FileGroupState>(requestedStateStr);
			ArgumentValidator.EnumValue(requestedState, "requestedState");
		}
		else
		{
			// Without requestedState a newly created store is requested as Current, whereas
			// AttachStore defaults to Normal.
			requestedState = FileGroupState.Current;
		}

		// The store is created first and then attached under the given name with the same
		// properties; the id returned by FileGroupAttach is the response.
		service.FileGroupCreate(properties);

		var id = service.FileGroupAttach(name, properties, requestedState);
		return new JObject()
		{
			["id"] = id
		};
	}

	/// <summary>
	/// Attaches an existing archive store to the current master database.
	/// </summary>
	/// <remarks>
	/// TYPE: method, WHEN: 11.0.0
	/// </remarks>
	[ApiMethod("AttachStore")]
	public static object AttachStore(SessionContext service, ApiCallContext context,
		[ApiArgument("name")]
		string name,
		[ApiArgument("type")]
		string type,
		[ApiArgument("databaseName", true)]
		string databaseName,
		[ApiArgument("databasePath", true)]
		string databasePath,
		[ApiArgument("contentPath", true)]
		string contentPath,
		[ApiArgument("indexPath", true)]
		string indexPath,
		[ApiArgument("serverName", true)]
		string serverName,
		[ApiArgument("userName", true)]
		string userName,
		[ApiArgument("password", true)]
		string password,
		[ApiArgument("requestedState", true)]
		string requestedStateStr)
	{
		// Same validation and property building as CreateStore, but FileGroupCreate is not called:
		// the given properties are attached as they are.
		ArgumentValidator.String(name, "name");
		ArgumentValidator.String(type, "type");
		ArgumentValidator.StringOrNull(databaseName, "databaseName");
		ArgumentValidator.AbsoluteOrRelativePathOrNull(databasePath, "databasePath");
		ArgumentValidator.AbsoluteOrRelativePathOrNull(contentPath, "contentPath");
		ArgumentValidator.AbsoluteOrRelativePathOrNull(indexPath, "indexPath");
		ArgumentValidator.StringOrNull(serverName, "serverName");
		ArgumentValidator.StringOrNull(userName, "userName");
		ArgumentValidator.StringOrNull(password, "password");

		var properties = InternalCreateFileGroupProperties(type, databaseName, databasePath, contentPath, indexPath, serverName, userName, password);

		FileGroupState requestedState;
		if (requestedStateStr != null)
		{
			requestedState = EnumConverter.ToValue<FileGroupState>(requestedStateStr);
			ArgumentValidator.EnumValue(requestedState, "requestedState");
		}
		else
		{
			// Attached stores default to Normal rather than Current.
			requestedState = FileGroupState.Normal;
		}

		var id = service.FileGroupAttach(name, properties, requestedState);
		return new JObject()
		{
			["id"] = id
		};
	}

	/// <summary>
	/// Changes the (display) name of the archive store.
	/// </summary>
	/// <remarks>
	/// TYPE: method, WHEN: 11.0.0
	/// </remarks>
	[ApiMethod("RenameStore")]
	public static void RenameStore(SessionContext service, ApiCallContext context,
		[ApiArgument("id")]
		int id,
		[ApiArgument("name")]
		string name)
	{
		ArgumentValidator.PositiveNonZeroInteger(id, "id");
		ArgumentValidator.String(name, "name");
		service.FileGroupRename(id, name);
	}

	/// <summary>
	/// Writes a new key file if the provided passphrase is the correct one to unlock the archive store.
	/// </summary>
	/// <remarks>
	/// TYPE: method, WHEN: 11.0.0
	/// </remarks>
	[ApiMethod("UnlockStore")]
	public static bool UnlockStore(SessionContext service, ApiCallContext context,
		[ApiArgument("id")]
		int id,
		[ApiArgument("")]
		string passphrase)
	{
		// The boolean from FileGroupEnsureKeyFileIsCurrent is returned unchanged to the client.
		ArgumentValidator.PositiveNonZeroInteger(id, "id");
		ArgumentValidator.String(passphrase, "passphrase");
		return service.FileGroupEnsureKeyFileIsCurrent(id, passphrase);
	}

	/// <summary>
	/// Changes the properties (type, location, credentials, etc.) of an archive store.
	/// </summary>
	/// <remarks>
	/// TYPE: method, WHEN: 11.0.0
	/// </remarks>
	[ApiMethod("SetStoreProperties")]
	public static void SetStoreProperties(SessionContext service, ApiCallContext context,
		[ApiArgument("id")]
		int id,
		[ApiArgument("type")]
		string type,
		[ApiArgument("databaseName", true)]
		string databaseName,
		[ApiArgument("databasePath", true)]
		string databasePath,
		[ApiArgument("contentPath", true)]
		string contentPath,
		[ApiArgument("indexPath", true)]
		string indexPath,
		[ApiArgument("serverName", true)]
		string serverName,
		[ApiArgument("userName", true)]
		string userName,
		[ApiArgument("password", true)]
		string password)
	{
		// Properties are rebuilt in full from the arguments, so an omitted optional value is sent
		// as null or as a derived default rather than kept from the current store.
		ArgumentValidator.PositiveNonZeroInteger(id, "id");
		ArgumentValidator.String(type, "type");
		ArgumentValidator.StringOrNull(databaseName, "databaseName");
		ArgumentValidator.AbsoluteOrRelativePathOrNull(databasePath, "databasePath");
		ArgumentValidator.AbsoluteOrRelativePathOrNull(contentPath, "contentPath");
		ArgumentValidator.AbsoluteOrRelativePathOrNull(indexPath, "indexPath");
		ArgumentValidator.StringOrNull(serverName, "serverName");
		ArgumentValidator.StringOrNull(userName, "userName");
		ArgumentValidator.StringOrNull(password, "password");

		var properties = InternalCreateFileGroupProperties(type, databaseName, databasePath, contentPath, indexPath, serverName, userName, password);
		service.FileGroupSetProperties(id, properties);
	}

	/// <summary>
	/// Checks which arguments each store type needs or forbids, fills derived defaults and builds
	/// FileGroupProperties. An unknown type or a wrong combination throws a plain Exception rather
	/// than an argument exception.
	/// </summary>
	private static FileGroupProperties InternalCreateFileGroupProperties(string type, string databaseName, string databasePath, string contentPath, string indexPath, string serverName, string userName, string password)
	{
		bool validInArguments;
		// type is matched with exact, case-sensitive strings, so "sqlserver" is reported as an
		// unknown archive store type.
		switch (type)
		{
			case "FileSystemInternal":
				// FileSystemInternal needs databasePath and forbids databaseName and server
				// credentials; missing index and content paths are derived from databasePath
				// through FileGroupPaths, so the caller may give databasePath alone.
				validInArguments = (databaseName == null) && (databasePath != null) && (serverName == null) && (userName == null) && (password == null);

				if (string.IsNullOrWhiteSpace(indexPath))
				{
					indexPath = FileGroupPaths.IndexPathFromBasePath("FileSystemInternal", databasePath);
				}

				if (string.IsNullOrWhiteSpace(contentPath))
				{
					contentPath = FileGroupPaths.ContentPathFromBasePath("FileSystemInternal", databasePath);
				}
				break;
			case "FileSystemFlat":
				// FileSystemFlat keeps everything under one path: contentPath and indexPath must
				// be absent and are then set equal to databasePath, so databasePath "stores/a"
				// gives all three paths "stores/a".
				validInArguments = (databaseName == null) && (databasePath != null) && (contentPath == null) && (indexPath == null) && (serverName == null) && (userName == null) && (password == null);
				indexPath = contentPath = databasePath;
				break;
			case "SQLServer":
			case "PostgreSQL":
				// Both database server types share one rule: databaseName, indexPath, serverName,
				// userName and password are required and databasePath must be absent; contentPath
				// is not checked either way.
				validInArguments = (databaseName != null) && (databasePath == null) && (indexPath != null) && (serverName != null) && (userName != null) && (password != null);
				break;
			default:
				throw new Exception($"Unknown archive store type '{type}'.");
		}

		if (!validInArguments)
		{
			throw new Exception("The arguments are not valid for the specified archive store type.");
		}

		// DatabaseName falls back to a fixed name; that only matters for the file system types,
		// since the server types already required one.
		return new FileGroupProperties()
		{
			Type = type,
			DatabaseName = databaseName ?? "RalviRioFileGroup",
			DatabasePath = databasePath,
			ContentPath = contentPath,
			IndexPath = indexPath,
			ServerName = serverName,
			UserName = userName,
			Password = password
		};
	}

	#endregion

	#region Archive Store Indexes

	/// <summary>
	/// Returns a set of archive store indexes.
	/// </summary>
	/// <remarks>
	/// TYPE: method, WHEN: 11.0.0
	/// </remarks>
	[ApiMethod("GetStoreIndexes")]
	public static object GetStoreIndexes(SessionContext service, ApiCallContext context,
		[ApiArgument("id")]
		int? id)
	{
		// With id null every store's indexes are listed; otherwise the full IndexList is filtered
		// to that store in memory.
		if (id != null)
		{
			ArgumentValidator.PositiveNonZeroInteger(id.Value, "id");
		}

		var result = new JArray();
		foreach (var index in service.IndexList())
		{
			if ((id == null) || (index.FileGroupID == id.Value))
			{
				var obj = new JObject();
				obj["storeId"] = index.FileGroupID;
				obj["folder"] = index.FolderFullName;
				obj["fileName"] = index.FileName;
				obj["fileExists"] = index.FileExists;
				obj["rebuildRequired"] = index.RebuildRequired;
				obj["rebuildRecommended"] = index.RebuildRecommended;

				var statsNode = new JObject();
				// size is written only when the index file exists, but statistics is always
				// present, possibly as an empty object.
				if (index.FileExists)
				{
					statsNode["size"] = index.FileSize;
				}
				obj["statistics"] = statsNode;

				result.Add(obj);
			}
		}
		return result;
	}

	/// <summary>
	/// Performs a manual index rebuild.
	/// </summary>
	/// <remarks>
	/// TYPE: method, WHEN: 11.0.0
	/// </remarks>
	[ApiMethod("RebuildStoreIndex")]
	public static void RebuildStoreIndex(SessionContext service, ApiCallContext context,
		[ApiArgument("id")]
		int id,
		[ApiArgument("folder")]
		string folder)
	{
		ArgumentValidator.PositiveNonZeroInteger(id, "id");
		ArgumentValidator.Folder(folder, "folder");
		// folder has been checked with ArgumentValidator.Folder; the rebuild itself runs through
		// TerminalRunner with the store id.
		TerminalRunner.RunWithTerminal(service, context,
			(terminalID) => service.IndexRebuild(terminalID, folder, id));
	}

	/// <summary>
	/// Performs an index rebuild of all selected indexes.
	/// </summary>
	/// <remarks>
	/// TYPE: method, WHEN: 11.0.0
	/// </remarks>
	[ApiMethod("RebuildSelectedStoreIndexes")]
	public static void RebuildSelectedStoreIndexes(SessionContext service, ApiCallContext context)
	{
		// Rebuilds only indexes already marked for rebuild, for example by
		// SelectAllStoreIndexesForRebuild.
		TerminalRunner.RunWithTerminal(service, context,
			(terminalID) => service.IndexRebuildSelected(terminalID));
	}

	/// <summary>
	/// Performs selects all indexes which need to be rebuilt for rebuild.
	/// </summary>
	/// <remarks>
	/// TYPE: method, WHEN: 11.0.0
	/// </remarks>
	[ApiMethod("SelectAllStoreIndexesForRebuild")]
	public static void SelectAllStoreIndexesForRebuild(SessionContext service, ApiCallContext context)
	{
		service.IndexSelectAllForRebuild();
	}

	#endregion

	#region Compacting and Maintenance

	/// <summary>
	/// Performs the compacting of an archive store.
	/// </summary>
	/// <remarks>
	/// TYPE: method, WHEN: 11.0.0
	/// </remarks>
	[ApiMethod("CompactStore")]
	public static void CompactStore(SessionContext service, ApiCallContext context,
		[ApiArgument("id")]
		int id)
	{
		ArgumentValidator.PositiveNonZeroInteger(id, "id");
		TerminalRunner.RunWithTerminal(service, context,
			(terminalID) => service.FileGroupCompact(terminalID, id));
	}

	/// <summary>
	/// Performs the compacting of the master database.
	/// </summary>
	/// <remarks>
	/// TYPE: method, WHEN: 11.0.0
	/// </remarks>
	[ApiMethod("CompactMasterDatabase")]
	public static void CompactMasterDatabase(SessionContext service, ApiCallContext context)
	{
		TerminalRunner.RunWithTerminal(service, context,
			(terminalID) => service.MasterCompact(terminalID));
	}

	/// <summary>
	/// Transfers messages from archive stores.
	/// </summary>
	/// <remarks>
	/// TYPE: method, WHEN: 11.0.0
	/// </remarks>
	[ApiMethod("TransferStores")]
	public static void TransferStores(SessionContext service, ApiCallContext context,
		[ApiArgument("sourceStores")]
		string sourceStores,
		[ApiArgument("targetStore", ApiArgumentType.Int32, true)]
		int? targetStore,
		[ApiArgument("startIndex", ApiArgumentType.String, true)]
		string startIndex)
	{
		// sourceStores is a comma list of store IDs; sourceGidInts is sized to match and filled in
		// the loop below.
		var sourceGids = StringNormalizer.SafeSplit(sourceStores, ',');
		var sourceGidInts = new int[sourceGids.Length];

		// Duplicates are detected on the raw strings before parsing, e.g. "2,5,2" is refused with
		// ArgumentException naming sourceStores.
		if (sourceGids.Distinct().Count() != sourceGids.Length)
		{
			throw new ArgumentException("Duplicate values are not allowed in sourceStores.", nameof(sourceStores));
		}

		for (var j = 0; j < sourceGids.Length; j++)
		{
			// Each entry must parse as int and be greater than zero; "3,7" gives [3, 7], while
			// "3,x" or "0" throws with the offending entry in the message.
			if (!int.TryParse(sourceGids[j], out sourceGidInts[j]) || (sourceGidInts[j] <= 0))
			{
				throw new ArgumentException("Invalid source store ID: '" + sourceGids[j] + "'");
			}
		}
		// targetStore is optional and passed on as null when absent.
		if (targetStore != null)
		{
			ArgumentValidator.PositiveNonZeroInteger(targetStore.Value, "targetStore");
		}

		int? startGid = null;
		long? startMid = null;
		// startIndex uses the same "gid:mid" form that InternalBuildMessageId produces and is
		// split by PasswordHasher.InternalParseMessageId; an empty or missing value leaves both
		// start values null.
		if (!string.IsNullOrEmpty(startIndex))
		{
			PasswordHasher.InternalParseMessageId(startIndex, out var argStartGid, out var argStartMid);
			startGid = argStartGid;
			startMid = argStartMid;
		}

		TerminalRunner.RunWithTerminal(service, context,
			(terminalID) => service.FileGroupTransfer(terminalID, sourceGidInts, targetStore, startGid, startMid));
	}

	/// <summary>
	/// Upgrades a store
	/// </summary>
	/// <remarks>
	/// TYPE: method, WHEN: 11.0.0
	/// </remarks>
	[ApiMethod("UpgradeStore")]
	public static void UpgradeStore(SessionContext service, ApiCallContext context,
		[ApiArgument("id")]
		int id)
	{
		ArgumentValidator.PositiveNonZeroInteger(id, "id");
		TerminalRunner.RunWithTerminal(service, context,
			(terminalID) => service.FileGroupUpgrade(terminalID, id));
	}

	/// <summary>
	/// Upgrades all stores which are pending an upgrade.
	/// </summary>
	/// <remarks>
	/// TYPE: method, WHEN: 11.0.0
	/// </remarks>
	[ApiMethod("UpgradeStores")]
	public static void UpgradeStore(SessionContext service, ApiCallContext context)
	{
		// Overloads the C# name UpgradeStore while registering the separate API name
		// UpgradeStores; instead of a store id it passes -1 to FileGroupUpgrade.
		TerminalRunner.RunWithTerminal(service, context,
			(terminalID) => service.FileGroupUpgrade(terminalID, -1));
	}

	/// <summary>
	/// Verifies one store.
	/// </summary>
	/// <remarks>
	/// TYPE: method, WHEN: 11.0.0
	/// </remarks>
	[ApiMethod("VerifyStore")]
	public static void VerifyStore(SessionContext service, ApiCallContext context,
		[ApiArgument("id")]
		int id,
		[ApiArgument("includeIndexes", ApiArgumentType.Bool, true)]
		bool? includeIndexes)
	{
		ArgumentValidator.PositiveNonZeroInteger(id, "id");
		// includeIndexes defaults to true, so the indexes are verified too unless the caller
		// passes false.
		TerminalRunner.RunWithTerminal(service, context,
			(terminalID) => service.FileGroupVerify(terminalID, id, includeIndexes ?? true));
	}

	/// <summary>
	/// Verifies all stores.
	/// </summary>
	/// <remarks>
	/// TYPE: method, WHEN: 11.0.0
	/// </remarks>
	[ApiMethod("VerifyStores")]
	public static void VerifyStores(SessionContext service, ApiCallContext context,
		[ApiArgument("includeIndexes", ApiArgumentType.Bool, true)]
		bool? includeIndexes)
	{
		// A null store id is passed for this all-stores variant, and includeIndexes again defaults
		// to true.
		TerminalRunner.RunWithTerminal(service, context,
			(terminalID) => service.FileGroupVerify(terminalID, null, includeIndexes ?? true));
	}

	/// <summary>
	/// Performs maintenance of all internal file system stores.
	/// Expands file system database size and compacts database if necessary.
	/// </summary>
	/// <remarks>
	/// TYPE: method, WHEN: 11.0.0
	/// </remarks>
	[ApiMethod("MaintainFileSystemDatabases")]
	public static void MaintainFileSystemDatabases(SessionContext service, ApiCallContext context)
	{
		TerminalRunner.RunWithTerminal(service, context,
			(terminalID) => service.StoreMaintainFileSystemDatabases(terminalID));
	}

	#endregion

	#region Merging

	/// <summary>
	/// Merges two archive stores.
	/// </summary>
	/// <remarks>
	/// TYPE: method, WHEN: 12.7.0
	/// </remarks>
	[ApiMethod("MergeStore")]
	public static void MergeStore(SessionContext service, ApiCallContext context,
		[ApiArgument("id")]
		int id,
		[ApiArgument("sourceId")]
		int sourceId)
	{
		ArgumentValidator.PositiveNonZeroInteger(id, "id");
		ArgumentValidator.PositiveNonZeroInteger(id, "sourceId");
		TerminalRunner.RunWithTerminal(service, context,
			(terminalID) => service.FileGroupMerge(terminalID, id, sourceId));
	}

	#endregion

	#region Recovery

	/// <summary>
	/// Recovers the message information stored in the archive store database.
	/// </summary>
	/// <remarks>
	/// TYPE: method, WHEN: 11.0.0
	/// </remarks>
	[ApiMethod("RecreateRecoveryRecords")]
	public static void RecreateRecoveryRecords(SessionContext service, ApiCallContext context,
		[ApiArgument("id")]
		int id)
	{
		ArgumentValidator.PositiveNonZeroInteger(id, "id");
		TerminalRunner.RunWithTerminal(service, context,
			(terminalID) => service.StoreRecreateRecoveryRecord(terminalID, id));
	}

	/// <summary>
	/// Recovers the archive store database.
	/// </summary>
	/// <remarks>
	/// TYPE: method, WHEN: 11.0.0
	/// </remarks>
	[ApiMethod("RecoverStore")]
	public static void RecoverStore(SessionContext service, ApiCallContext context,
		[ApiArgument("id")]
		int id,
		[ApiArgument("encryptionKey", true)]
		string encryptionKey,
		[ApiArgument("recoverDeletedMessages", true)]
		bool? recoverDeletedMessages)
	{
		ArgumentValidator.PositiveNonZeroInteger(id, "id");
		ArgumentValidator.StringOrNull(encryptionKey, "encryptionKey");
		// encryptionKey may be null, and recoverDeletedMessages defaults to false.
		TerminalRunner.RunWithTerminal(service, context,
			(terminalID) => service.StoreRecover(terminalID, id, encryptionKey, recoverDeletedMessages ?? false));
	}

	/// <summary>
	/// Rebuilds the indexes of the archive store database.
	/// </summary>
	/// <remarks>
	/// TYPE: method, WHEN: 11.0.0
	/// </remarks>
	[ApiMethod("RepairStoreDatabase")]
	public static void RepairStoreDatabase(SessionContext service, ApiCallContext context,
		[ApiArgument("id")]
		int id)
	{
		ArgumentValidator.PositiveNonZeroInteger(id, "id");
		TerminalRunner.RunWithTerminal(service, context,
			(terminalID) => service.StoreRepairDatabase(terminalID, id));
	}

	#endregion

	#region Auto Create Configuration

	/// <summary>
	/// Returns the configuration used for automatic archive store creation.
	/// </summary>
	/// <remarks>
	/// TYPE: method, WHEN: 11.0.0
	/// </remarks>
	[ApiMethod("GetStoreAutoCreateConfiguration")]
	public static object GetStoreAutoCreateConfiguration(SessionContext service, ApiCallContext context)
	{
		return service.StoreGetAutoCreateConfiguration();
	}

	/// <summary>
	/// Modifies the configuration used for automatic archive store creation.
	/// </summary>
	/// <remarks>
	/// TYPE: method, WHEN: 11.0.0
	/// </remarks>
	[ApiMethod("SetStoreAutoCreateConfiguration")]
	public static void SetStoreAutoCreateConfiguration(SessionContext service, ApiCallContext context,
		[ApiArgument("config", ApiArgumentType.Json)]
		string configStr)
	{
		// ValidateObject runs before StoreSetAutoCreateConfiguration, so the store call only sees
		// a configuration that passed validation.
		var config = JsonHelper.FromString<AutoCreateConfiguration>(configStr);
		config.ValidateObject("config");
		service.StoreSetAutoCreateConfiguration(config);
	}

	#endregion

	#region Users and Privileges


	/// <summary>
	/// Returns a set of users.
	/// </summary>
	/// <remarks>
	/// TYPE: method, WHEN: 11.0.0
	/// </remarks>
	[ApiMethod("GetUsers")]
	[ApiMethodTag(TagVisibleForCloudArchiveAdmin)]
	public static object GetUsers(SessionContext service, ApiCallContext context)
	{
		// The same UserList flags are used here and in GetLicenseInformation's count; mfaStatus is
		// the enum name as text.
		var users = service.UserList(false, false);

		var result = new JArray();
		foreach (var user in users)
		{
			var obj = new JObject();
			obj["userName"] = user.UserName;
			obj["fullName"] = user.FullName;
			obj["distinguishedName"] = user.DistinguishedName;
			obj["mfaStatus"] = user.MFAStatus.ToString();

			result.Add(obj);
		}
		return result;
	}

	/// <summary>
	/// Returns information about a specific user.
	/// </summary>
	/// <remarks>
	/// TYPE: method, WHEN: 11.0.0
	/// </remarks>
	[ApiMethod("GetUserInfo")]
	[ApiMethodTag(TagVisibleForCloudArchiveAdmin)]
	public static object GetUserInfo(SessionContext service, ApiCallContext context,
		[ApiArgument("userName")]
		string userName)
	{
		ArgumentValidator.UserName(userName, "userName");

		// Unlike the other UserGetInfo calls in this class, both flags are true; this is the only
		// caller that reads Mappings and FolderAccessList.
		var userInfo = service.UserGetInfo(userName, true, true);

		var result = new JObject();
		result["userName"] = userInfo.UserName;
		result["fullName"] = userInfo.FullName;
		result["distinguishedName"] = userInfo.DistinguishedName;
		// Every authentication type other than DirectoryServices is reported as "integrated".
		result["authentication"] = userInfo.Auth == AuthenticationType.DirectoryServices ? "directoryServices" : "integrated";
		result["mfaStatus"] = userInfo.MFAStatus.ToString();

		var emailNode = new JArray();
		// Missing SMTP or POP3 mappings give empty arrays rather than absent properties, so both
		// keys are always in the response.
		if (userInfo.Mappings.TryGetValue("SMTP", out var smtp))
		{
			foreach (string value in smtp)
			{
				emailNode.Add(new JValue(value));
			}
		}
		result["emailAddresses"] = emailNode;

		var pop3Node = new JArray();
		if (userInfo.Mappings.TryGetValue("POP3", out var pop3))
		{
			foreach (string value in pop3)
			{
				pop3Node.Add(new JValue(value));
			}
		}
		result["pop3UserNames"] = pop3Node;

		var globalPrivilegesNode = new JArray();
		// Administrators are reported only as "admin" without their individual rights, matching
		// InternalEvalGlobalPrivileges, which gives admins all rights anyway.
		if (userInfo.IsAdmin)
		{
			globalPrivilegesNode.Add(new JValue("admin"));
		}
		else
		{
			foreach (var kvp in UserRightsMappingTable)
			{
				if (EnumFlags.IsSet(userInfo.Rights, kvp.Key))
				{
					globalPrivilegesNode.Add(kvp.Value);
				}
			}
		}
		result["privileges"] = globalPrivilegesNode;

		var loginPrivilegesNode = new JArray();
		// Login privileges are listed for every user, administrators included, in the order of
		// LoginPrivilegesMappingTable.
		foreach (var kvp in LoginPrivilegesMappingTable)
		{
			if (EnumFlags.IsSet(userInfo.LoginPrivileges, kvp.Key))
			{
				loginPrivilegesNode.Add(kvp.Value);
			}
		}
		result["loginPrivileges"] = loginPrivilegesNode;

		// privilegesOnFolders is left out for administrators; their folder access is set by
		// CreateUser and SetUserPrivileges.
		if (!userInfo.IsAdmin)
		{
			var folderPrivilegesNode = new JArray();
			foreach (var folderName in userInfo.FolderAccessList.Keys)
			{
				var permissions = userInfo.FolderAccessList[folderName];

				var privilegesNode = new JArray();
				// Each folder's flags are translated back with FolderAccessMappingTable, so
				// Read|Write on a folder is reported as ["read", "write"].
				foreach (var kvp in FolderAccessMappingTable)
				{
					if (EnumFlags.IsSet(permissions, kvp.Key))
					{
						privilegesNode.Add(kvp.Value);
					}
				}

				var folderNode = new JObject();
				folderNode["folder"] = folderName;
				folderNode["privileges"] = privilegesNode;

				folderPrivilegesNode.Add(folderNode);
			}
			result["privilegesOnFolders"] = folderPrivilegesNode;
		}

		return result;
	}

	/// <summary>
	/// Creates a new user.
	/// </summary>
	/// <remarks>
	/// TYPE: method, WHEN: 11.0.0
	/// </remarks>
	[ApiMethod("CreateUser")]
	[ApiMethodTag(TagVisibleForCloudArchiveAdmin)]
	public static void CreateUser(SessionContext service, ApiCallContext context,
		[ApiArgument("userName")]
		string userName,
		[ApiArgument("privileges")]
		string privilegesStr,
		[ApiArgument("fullName", true)]
		string fullName,
		[ApiArgument("distinguishedName", true)]
		string distinguishedName,
		[ApiArgument("authentication", true)]
		string authenticationStr,
		[ApiArgument("password", true)]
		string password,
		[ApiArgument("loginPrivileges", true)]
		string loginPrivilegesStr)
	{
		ArgumentValidator.UserName(userName, "userName");
		ArgumentValidator.StringOrNull(privilegesStr, "privileges");
		ArgumentValidator.StringOrNull(fullName, "fullName");
		ArgumentValidator.StringOrNull(distinguishedName, "distinguishedName");
		ArgumentValidator.StringOrNull(password, "password");
		ArgumentValidator.StringOrNull(loginPrivilegesStr, "loginPrivileges");

		// "admin" in the privilege list makes the user an administrator with all rights; an
		// unknown name stops the call before the user is created.
		InternalEvalGlobalPrivileges(privilegesStr, out var rights, out var isAdmin);

		// When authentication is omitted the user gets Integrated; a given value must be
		// "integrated" or "directoryServices".
		var authMode = authenticationStr == null ? AuthenticationType.Integrated : InternalEvalAuthentication(authenticationStr);

		// With no password argument one is produced by PasswordGenerator from the user name; it is
		// not part of the response.
		password = password ?? PasswordGenerator.Generate(userName);

		LoginPrivileges loginPrivileges;
		// Omitting loginPrivileges grants LoginPrivileges.All as it is; the ManagementAPI removal
		// below applies only when a list is supplied.
		if (loginPrivilegesStr == null)
		{
			loginPrivileges = LoginPrivileges.All;
		}
		else
		{
			// ManagementAPI is cleared for non-admins and on ServiceProviderEdition, so only
			// admins on other editions keep "api". Example: a non-admin given "web,api" ends up
			// with WebAccess alone.
			InternalEvalLoginPrivileges(loginPrivilegesStr,
				!isAdmin || (ProductInfo.ProductType == ProductType.ServiceProviderEdition),
				out loginPrivileges);
		}

		service.UserAdd(userName, password, distinguishedName, fullName, isAdmin, rights,
			loginPrivileges, authMode);

		// A new administrator gets Full access on the folder whose name equals the user name.
		if (isAdmin)
		{
			service.UserSetFolderAccess(userName, userName, FolderAccess.Full);
		}
	}

	/// <summary>
	/// Renames an existing user.
	/// </summary>
	/// <remarks>
	/// TYPE: method, WHEN: 11.0.0
	/// </remarks>
	[ApiMethod("RenameUser")]
	[ApiMethodTag(TagVisibleForCloudArchiveAdmin)]
	public static void RenameUser(SessionContext service, ApiCallContext context,
		[ApiArgument("oldUserName")]
		string oldUserName,
		[ApiArgument("newUserName")]
		string newUserName)
	{
		ArgumentValidator.UserName(oldUserName, "oldUserName");
		ArgumentValidator.UserName(newUserName, "newUserName");
		service.UserRename(oldUserName, newUserName);
	}

	/// <summary>
	/// Deletes an existing user.
	/// </summary>
	/// <remarks>
	/// TYPE: method, WHEN: 11.0.0
	/// </remarks>
	[ApiMethod("DeleteUser")]
	[ApiMethodTag(TagVisibleForCloudArchiveAdmin)]
	public static void DeleteUser(SessionContext service, ApiCallContext context,
		[ApiArgument("userName")]
		string userName)
	{
		ArgumentValidator.UserName(userName, "userName");
		service.UserDelete(userName);
	}

	/// <summary>
	/// Changes the password of an existing user.
	/// </summary>
	/// <remarks>
	/// TYPE: method, WHEN: 11.0.0
	/// </remarks>
	[ApiMethod("SetUserPassword")]
	[ApiMethodTag(TagVisibleForCloudArchiveAdmin)]
	public static void SetUserPassword(SessionContext service, ApiCallContext context,
		[ApiArgument("userName")]
		string userName,
		[ApiArgument("password")]
		string password)
	{
		ArgumentValidator.UserName(userName, "userName");
		ArgumentValidator.String(password, "password");
		service.UserSetPassword(userName, password);
	}

	/// <summary>
	/// Changes the email addresses of an existing user.
	/// </summary>
	/// <remarks>
	/// TYPE: method, WHEN: 11.0.0
	/// </remarks>
	[ApiMethod("SetUserEmailAddresses")]
	[ApiMethodTag(TagVisibleForCloudArchiveAdmin)]
	public static void SetUserEmailAddresses(SessionContext service, ApiCallContext context,
		[ApiArgument("userName")]
		string userName,
		[ApiArgument("emailAddresses", true)]
		string emailAddresses)
	{
		ArgumentValidator.UserName(userName, "userName");

		// Note that this will null if the method was called with no emailAddresses argument.
		// This removes all email addresses at once.
		string[] emailAddressesArray;
		try
		{
			emailAddressesArray = StringNormalizer.SafeSplit(emailAddresses?.ToLowerInvariant() ?? string.Empty, ',', item => EmailValidator.IsEmailAddress(item))
				.Distinct()
				.ToArray();
		}
#pragma warning disable S1166
		catch (ArgumentOutOfRangeException)
#pragma warning restore S1166
		{
			// An ArgumentOutOfRangeException from the split is replaced by one naming the API
			// argument emailAddresses, without the inner exception.
			throw new ArgumentOutOfRangeException("emailAddresses");
		}

		service.UserSetMappings(userName, "SMTP", emailAddressesArray);
	}

	/// <summary>
	/// Changes the POP3 user names of an existing user.
	/// </summary>
	/// <remarks>
	/// TYPE: method, WHEN: 11.0.0
	/// </remarks>
	[ApiMethod("SetUserPop3UserNames")]
	[ApiMethodTag(TagVisibleForCloudArchiveAdmin)]
	public static void SetUserPop3UserNames(SessionContext service, ApiCallContext context,
		[ApiArgument("userName")]
		string userName,
		[ApiArgument("pop3UserNames", true)]
		string pop3UserNames)
	{
		ArgumentValidator.UserName(userName, "userName");

		// Note that this will null if the method was called with no pop3UserNames argument.
		// This removes all POP3 user names at once.
		string[] userNamesArray;
		try
		{
			// Same pipeline as for email addresses, but the only check on each name is that it
			// contains no space character.
			userNamesArray = StringNormalizer.SafeSplit(pop3UserNames?.ToLowerInvariant() ?? string.Empty, ',', item => !item.Contains(" "))
				.Distinct()
				.ToArray();
		}
#pragma warning disable S1166
		catch (ArgumentOutOfRangeException)
#pragma warning restore S1166
		{
			throw new ArgumentOutOfRangeException(nameof(pop3UserNames));
		}

		service.UserSetMappings(userName, "POP3", userNamesArray);
	}

	/// <summary>
	/// Changes the login privileges of an existing user.
	/// </summary>
	/// <remarks>
	/// TYPE: method, WHEN: 11.0.0
	/// </remarks>
	[ApiMethod("SetUserLoginPrivileges")]
	[ApiMethodTag(TagVisibleForCloudArchiveAdmin)]
	public static void SetUserLoginPrivileges(SessionContext service, ApiCallContext context,
		[ApiArgument("userName")]
		string userName,
		[ApiArgument("loginPrivileges")]
		string loginPrivilegesStr)
	{
		ArgumentValidator.UserName(userName, "userName");

		// The current record is loaded so UserUpdate can write every other field back unchanged;
		// only the login privileges differ. The same read-modify-write pattern is used by the
		// setters that follow.
		var userInfo = service.UserGetInfo(userName, false, false);
		// A value of "none" yields LoginPrivileges.None; the ManagementAPI bit is removed under
		// the same rule as in CreateUser.
		InternalEvalLoginPrivileges(loginPrivilegesStr,
			!userInfo.IsAdmin || (ProductInfo.ProductType == ProductType.ServiceProviderEdition),
			out var loginPrivileges);
		service.UserUpdate(userName, userInfo.DistinguishedName, userInfo.FullName, userInfo.IsAdmin,
			userInfo.Rights, loginPrivileges, userInfo.Auth);
	}

	/// <summary>
	/// Changes the privileges of an existing user since version 11.0.0.
	/// </summary>
	/// <remarks>
	/// TYPE: method, WHEN: 11.0.0
	/// </remarks>
	[ApiMethod("SetUserPrivileges")]
	[ApiMethodTag(TagVisibleForCloudArchiveAdmin)]
	public static void SetUserPrivileges(SessionContext service, ApiCallContext context,
		[ApiArgument("userName")]
		string userName,
		[ApiArgument("privileges")]
		string privilegesStr)
	{
		ArgumentValidator.UserName(userName, "userName");

		// Privileges are parsed before the user is loaded, so an unknown name fails without the
		// record being read or written.
		InternalEvalGlobalPrivileges(privilegesStr, out var rights, out var isAdmin);

		var userInfo = service.UserGetInfo(userName, false, false);
		service.UserUpdate(userName, userInfo.DistinguishedName, userInfo.FullName, isAdmin, rights,
			userInfo.LoginPrivileges, userInfo.Auth);

		// On promotion to admin, existing folder grants are cleared and replaced by Full access on
		// the folder named after the user; a non-admin result leaves folder grants untouched.
		if (isAdmin)
		{
			service.UserClearFolderAccess(userName);
			service.UserSetFolderAccess(userName, userName, FolderAccess.Full);
		}
	}

	/// <summary>
	/// Changes the name of an existing user.
	/// </summary>
	/// <remarks>
	/// TYPE: method, WHEN: 11.0.0
	/// </remarks>
	[ApiMethod("SetUserFullName")]
	[ApiMethodTag(TagVisibleForCloudArchiveAdmin)]
	public static void SetUserFullName(SessionContext service, ApiCallContext context,
		[ApiArgument("userName")]
		string userName,
		[ApiArgument("fullName", true)]
		string fullName)
	{
		ArgumentValidator.UserName(userName, "userName");
		ArgumentValidator.StringOrNull(fullName, "fullName");

		// fullName may be null and is passed to UserUpdate as given, while the other fields come
		// from the current record.
		var userInfo = service.UserGetInfo(userName, false, false);
		service.UserUpdate(userName, userInfo.DistinguishedName, fullName, userInfo.IsAdmin, userInfo.Rights,
			userInfo.LoginPrivileges, userInfo.Auth);
	}

	/// <summary>
	/// Changes the Distinguished Name of an existing user.
	/// </summary>
	/// <remarks>
	/// TYPE: method, WHEN: 11.0.0
	/// </remarks>
	[ApiMethod("SetUserDistinguishedName")]
	[ApiMethodTag(TagVisibleForCloudArchiveAdmin)]
	public static void SetUserDistinguishedName(SessionContext service, ApiCallContext context,
		[ApiArgument("userName")]
		string userName,
		[ApiArgument("distinguishedName", true)]
		string distinguishedName)
	{
		ArgumentValidator.UserName(userName, "userName");
		ArgumentValidator.StringOrNull(distinguishedName, "distinguishedName");

		// distinguishedName may be null and is written as given; all other fields are copied from
		// the stored user.
		var userInfo = service.UserGetInfo(userName, false, false);
		service.UserUpdate(userName, distinguishedName, userInfo.FullName, userInfo.IsAdmin,
			userInfo.Rights, userInfo.LoginPrivileges, userInfo.Auth);
	}

	/// <summary>
	/// Changes the authentication mode of an existing user.
	/// </summary>
	/// <remarks>
	/// TYPE: method, WHEN: 11.0.0
	/// </remarks>
	[ApiMethod("SetUserAuthentication")]
	[ApiMethodTag(TagVisibleForCloudArchiveAdmin)]
	public static void SetUserAuthentication(SessionContext service, ApiCallContext context,
		[ApiArgument("userName")]
		string userName,
		[ApiArgument("authentication")]
		string authenticationStr)
	{
		ArgumentValidator.UserName(userName, "userName");
		// The mode is parsed before the user is loaded, so an invalid value fails without a read.
		var authMode = InternalEvalAuthentication(authenticationStr);

		var userInfo = service.UserGetInfo(userName, false, false);
		service.UserUpdate(userName, userInfo.DistinguishedName, userInfo.FullName, userInfo.IsAdmin,
			userInfo.Rights, userInfo.LoginPrivileges, authMode);
	}

	/// <summary>
	/// Starts the onboarding-process for an existing user by generating a new shared key, a set of recovery-codes
	/// and the QR-Code. This method also deletes all remembered devices.
	/// </summary>
	/// <remarks>
	/// TYPE: method, WHEN: 21.2.0
	/// </remarks>
	[ApiMethod("InitializeMFA")]
	[ApiMethodTag(TagVisibleForCloudArchiveAdmin)]
	public static void UserInitializeMFA(SessionContext service, ApiCallContext context,
		[ApiArgument("userName")]
		string userName)
	{
		ArgumentValidator.UserName(userName, "userName");

		service.UserInitializeMFA(userName);
	}

	/// <summary>
	/// Disables MFA for an existing user. Key and recovery-codes are deleted.
	/// </summary>
	/// <remarks>
	/// TYPE: method, WHEN: 21.2.0
	/// </remarks>
	[ApiMethod("DisableMFA")]
	[ApiMethodTag(TagVisibleForCloudArchiveAdmin)]
	public static void UserDisableMFA(SessionContext service, ApiCallContext context,
		[ApiArgument("userName")]
		string userName)
	{
		ArgumentValidator.UserName(userName, "userName");

		service.UserDisableMFA(userName);
	}

	/// <summary>
	/// Deletes all existing app passwords of an existing user.
	/// </summary>
	/// <remarks>
	/// TYPE: method, WHEN: 21.2.0
	/// </remarks>
	[ApiMethod("DeleteAppPasswords")]
	[ApiMethodTag(TagVisibleForCloudArchiveAdmin)]
	public static object DeleteAppPasswords(SessionContext service, ApiCallContext context,
		[ApiArgument("userName")]
		string userName)
	{
		ArgumentValidator.UserName(userName, "userName");

		// deleted is set to the number of keys listed under "AppPassword" before the loop; each
		// key is then deleted one at a time, so a user with three app passwords gives { "deleted":
		// 3 }.
		var keys = service.UserDataList(userName, "AppPassword");
		var status = new JObject();
		status["deleted"] = keys.Length;

		foreach (var key in keys)
		{
			service.UserDataDeleteAppPassword(userName, key);
		}

		return status;
	}

	/// <summary>
	/// Maps the two accepted API names, matched case-sensitively, to AuthenticationType; anything
	/// else, null included, throws ArgumentOutOfRangeException for "authentication".
	/// </summary>
	private static AuthenticationType InternalEvalAuthentication(string str)
	{
		switch (str)
		{
			case "integrated":
				return AuthenticationType.Integrated;
			case "directoryServices":
				return AuthenticationType.DirectoryServices;
			default:
				throw new ArgumentOutOfRangeException("authentication");
		}
	}

	/// <summary>
	/// Changes the privileges of an existing user prior to version 11.0.0.
	/// </summary>
	/// <remarks>
	/// TYPE: method, WHEN: 11.0.0
	/// </remarks>
	[ApiMethod("SetUserPrivilegesOnFolder")]
	[ApiMethodTag(TagVisibleForCloudArchiveAdmin)]
	public static void SetUserPrivilegesOnFolder(SessionContext service, ApiCallContext context,
		[ApiArgument("userName")]
		string userName,
		[ApiArgument("folder")]
		string folder,
		[ApiArgument("privileges")]
		string privilegesStr)
	{
		ArgumentValidator.UserName(userName, "userName");
		ArgumentValidator.Folder(folder, "folder");
		// Privileges are parsed before the admin check, so an invalid privilege name is reported
		// even for an administrator.
		var privileges = InternalEvalFolderPrivileges(privilegesStr);

		// Administrators are refused here; their folder access is managed by CreateUser and
		// SetUserPrivileges instead.
		if (service.UserGetInfo(userName, false, false).IsAdmin)
		{
			throw new InvalidOperationException("You cannot assign archive permissions to administrators");
		}

		service.UserSetFolderAccess(userName, folder, privileges);
	}

	/// <summary>
	/// Sets the permission on all folders of the archive (except of the excluded ones).
	/// </summary>
	/// <remarks>
	/// TYPE: method, WHEN: 11.0.0
	/// </remarks>
	[ApiMethod("SetUserPrivilegesOnAllFolders")]
	[ApiMethodTag(TagVisibleForCloudArchiveAdmin)]
	public static void SetUserPrivilegesOnAllFolders(SessionContext service, ApiCallContext context,
		[ApiArgument("userName")]
		string userName,
		[ApiArgument("privileges")]
		string privilegesStr,
		[ApiArgument("excludeFolders", true)]
		string excludeFoldersStr)
	{
		ArgumentValidator.UserName(userName, "userName");
		// A missing excludeFolders gives an empty array, and every listed folder must pass folder
		// validation before anything changes.
		var excludeFolders = StringNormalizer.SafeSplit(excludeFoldersStr, ',', null) ?? Array.Empty<string>();
		foreach (var excludeFolder in excludeFolders)
		{
			ArgumentValidator.Folder(excludeFolder, "excludeFolders");
		}

		// The admin check comes after the exclusion list is validated but before any grant is
		// cleared, so a refused call leaves the user's grants as they were.
		if (service.UserGetInfo(userName, false, false).IsAdmin)
		{
			throw new InvalidOperationException("You cannot assign archive permissions to administrators");
		}

		var privileges = InternalEvalFolderPrivileges(privilegesStr);

		// Set the new permissions.
		// Get root folders (not only top level folders!)
		service.UserClearFolderAccess(userName);
		// Existing grants are cleared first, so the outcome replaces earlier folder permissions
		// instead of merging with them; the folders granted are the ChildFolders of the node
		// returned for a null start and depth 2.
		var rootFolders =
			service.FolderGetChildFoldersGeneral(null, 2, true, true).ChildFolders;

		// Excluded names are compared with each folder Name by default string equality, so
		// matching is exact and case-sensitive.
		foreach (var folder in rootFolders.Where(folder => !excludeFolders.Contains(folder.Name)).ToList())
		{
			service.UserSetFolderAccess(userName, folder.Name, privileges);
		}
	}

	/// <summary>
	/// Removes all explicit permissions in the user for folders.
	/// </summary>
	/// <remarks>
	/// TYPE: method, WHEN: 11.0.0
	/// </remarks>
	[ApiMethod("ClearUserPrivilegesOnFolders")]
	[ApiMethodTag(TagVisibleForCloudArchiveAdmin)]
	public static void ClearUserPrivilegesOnFolders(SessionContext service, ApiCallContext context,
		[ApiArgument("userName")]
		string userName)
	{
		ArgumentValidator.UserName(userName, "userName");
		service.UserClearFolderAccess(userName);
	}

	/// <summary>
	/// Parses a comma list of right names into UserRights2 flags: "none" adds nothing, "admin" sets
	/// isAdmin, and any other name must be found in UserRightsMappingTable. "login,export" gives
	/// Login|Export with isAdmin false; when SafeSplit returns null, rights stay None and isAdmin
	/// false.
	/// </summary>
	private static void InternalEvalGlobalPrivileges(string privilegesString, out UserRights2 rights, out bool isAdmin)
	{
		rights = UserRights2.None;
		isAdmin = false;
		var privileges = StringNormalizer.SafeSplit(privilegesString, ',');
		if (privileges != null)
		{
			foreach (var privilege in privileges)
			{
				switch (privilege)
				{
					case "none":
						break;

					case "admin":
						isAdmin = true;
						break;

					default:
						var index = Array.FindIndex(UserRightsMappingTable, m => m.Value == privilege);
						if (index == -1)
						{
							// An unknown name throws at once, so rights parsed from earlier names
							// in the list are discarded with the exception.
							throw new ArgumentOutOfRangeException("privileges");
						}
						// Flags are OR-ed together, so a repeated name has no further effect.
						rights |= UserRightsMappingTable[index].Key;
						break;
				}
			}
		}
		if (isAdmin)
		{
			// Admin overrides the listed rights: "login,admin" ends with UserRights2.All.
			rights = UserRights2.All;
		}
	}

	/// <summary>
	/// Same parsing scheme against LoginPrivilegesMappingTable; afterwards removeMgmtLogin clears
	/// the ManagementAPI bit. "windows,api" with removeMgmtLogin true gives WinClient only, and
	/// with false WinClient|ManagementAPI.
	/// </summary>
	private static void InternalEvalLoginPrivileges(string loginPrivilegesString, bool removeMgmtLogin, out LoginPrivileges loginPrivileges)
	{
		loginPrivileges = LoginPrivileges.None;
		var privileges = StringNormalizer.SafeSplit(loginPrivilegesString, ',');
		if (privileges != null)
		{
			foreach (var privilege in privileges)
			{
				switch (privilege)
				{
					case "none":
						break;

					default:
						int index = Array.FindIndex(LoginPrivilegesMappingTable, m => m.Value == privilege);
						if (index == -1)
						{
							// nameof(loginPrivileges) yields "loginPrivileges", which is also the
							// API argument name used by the callers.
							throw new ArgumentOutOfRangeException(nameof(loginPrivileges));
						}
						loginPrivileges |= LoginPrivilegesMappingTable[index].Key;
						break;
				}
			}
		}

		if (removeMgmtLogin)
		{
			loginPrivileges &= ~LoginPrivileges.ManagementAPI;
		}
	}

	/// <summary>
	/// Same scheme for FolderAccess: "read,write" gives Read|Write and "none" gives None. An
	/// unknown name throws ArgumentException rather than ArgumentOutOfRangeException.
	/// </summary>
	private static FolderAccess InternalEvalFolderPrivileges(string privilegesString)
	{
		var privileges = FolderAccess.None;
		var privilegeNames = StringNormalizer.SafeSplit(privilegesString, ',');
		if (privilegeNames != null)
		{
			foreach (var privilege in privilegeNames)
			{
				switch (privilege)
				{
					case "none":
						break;

					default:
						int index = Array.FindIndex(FolderAccessMappingTable, m => m.Value == privilege);
						if (index == -1)
						{
							throw new ArgumentException("privileges");
						}
						privileges |= FolderAccessMappingTable[index].Key;
						break;
				}
			}
		}
		return privileges;
	}

	/// <summary>
	/// Returns information about the child archive folders beneath the specified archive folder.
	/// </summary>
	/// <remarks>
	/// TYPE: method, WHEN: 11.0.0
	/// </remarks>
	[ApiMethod("GetChildFolders")]
	[ApiMethodTag(TagVisibleForCloudArchiveAdmin)]
	public static object GetChildFolders(SessionContext service, ApiCallContext context,
		[ApiArgument("folder", true)]
		string folder,
		[ApiArgument("maxLevels")]
		int? maxLevels)
	{
		ArgumentValidator.FolderOrNull(folder, "folder");
		// maxLevels null becomes int.MaxValue below, so the whole subtree is returned; a given
		// value must be positive and non-zero.
		if (maxLevels != null)
		{
			ArgumentValidator.PositiveNonZeroInteger(maxLevels.Value, "maxLevels");
		}

		// The start folder's normalised path plus "/" is prepended to each node's FullName; if
		// folder normalises to "A", a node FullName "B/C" is reported as "A/B/C". For the root no
		// prefix is used.
		var fullNamePrefix = folder == null ? string.Empty : FolderPath.FromPath(FolderPath.ToPath(folder)) + "/";

		return InternalFolderTreeNodeToJsonObject(service.FolderGetChildFoldersGeneral(folder, maxLevels ?? int.MaxValue, true, true), fullNamePrefix);
	}

	/// <summary>
	/// Recursively converts a folder tree node; a node with a null Name, such as the root of a
	/// query, is written without name and fullName.
	/// </summary>
	private static JObject InternalFolderTreeNodeToJsonObject(FolderTreeNode node, string fullNamePrefix)
	{
		var result = new JObject();
		if (node.Name != null)
		{
			result["name"] = node.Name;
			result["fullName"] = fullNamePrefix + node.FullName;
		}
		result["hasChildFolders"] = node.HasChildFolders;

		// hasChildFolders can be true while childFolders is absent, when ChildFoldersAvailable is
		// false for that node.
		if (node.HasChildFolders && node.ChildFoldersAvailable)
		{
			var arr = new JArray();
			foreach (var childNode in node.ChildFolders)
			{
				arr.Add(InternalFolderTreeNodeToJsonObject(childNode, fullNamePrefix));
			}
			result["childFolders"] = arr;
		}

		return result;
	}

	#endregion

	#region Folders

	/// <summary>
	/// Moves a folder to a new position.
	/// </summary>
	/// <remarks>
	/// TYPE: method, WHEN: 11.9.0
	/// </remarks>
	[ApiMethod("MoveFolder")]
	[ApiMethodTag(TagVisibleForCloudArchiveAdmin)]
	public static void MoveFolder(SessionContext service, ApiCallContext context,
		[ApiArgument("fromFolder")]
		string fromFolder,
		[ApiArgument("toFolder")]
		string toFolder)
	{
		ArgumentValidator.Folder(fromFolder, "fromFolder");
		ArgumentValidator.Folder(toFolder, "toFolder");
		TerminalRunner.RunWithTerminal(service, context,
			(terminalID) => service.FolderMove(terminalID, fromFolder, toFolder));
	}

	/// <summary>
	/// Deletes all empty archive folders, optionally starting in the folder <paramref name="folder"/>.
	/// </summary>
	/// <remarks>
	/// TYPE: method, WHEN: 12.2.0
	/// </remarks>
	[ApiMethod("DeleteEmptyFolders")]
	[ApiMethodTag(TagVisibleForCloudArchiveAdmin)]
	public static void DeleteEmptyFolders(SessionContext service, ApiCallContext context,
		[ApiArgument("folder", true)]
		string folder)
	{
		ArgumentValidator.FolderOrNull(folder, "folder");
		// A null folder passes FolderOrNull and is handed to FolderDeleteEmpty as null.
		service.FolderDeleteEmpty(folder);
	}
	#endregion

	#region Statistics

	/// <summary>
	/// Returns a set of archive store statistics.
	/// </summary>
	/// <remarks>
	/// TYPE: method, WHEN: 11.0.0
	/// </remarks>
	[ApiMethod("GetFolderStatistics")]
	[ApiMethodTag(TagVisibleForCloudArchiveAdmin)]
	public static object GetFolderStatistics(SessionContext service, ApiCallContext context)
	{
		// result is captured by the lambda that TerminalRunner runs; if the lambda never assigns
		// it, null is returned.
		FolderStatistics result = null;
		TerminalRunner.RunWithTerminal(service, context,
			(terminalID) => result = service.StoreGetFolderStatistics(terminalID, true, null));
		return result;
	}

	#endregion

	#region Messages

	/// <summary>
	/// Formats "gid:mid" with invariant digits, so gid 4 and mid 1205 give "4:1205"; DeleteMessage
	/// and TransferStores parse this form back through PasswordHasher.InternalParseMessageId.
	/// </summary>
	private static string InternalBuildMessageId(int gid, long mid)
	{
		return gid.ToString(CultureInfo.InvariantCulture) + ":" + mid.ToString(CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// Returns a set of archived messages.
	/// </summary>
	/// <remarks>
	/// TYPE: method, WHEN: 11.0.0
	/// </remarks>
	[ApiMethod("GetMessages")]
	public static object GetMessages(SessionContext service, ApiCallContext context,
		[ApiArgument("folder")]
		string folder)
	{
		ArgumentValidator.Folder(folder, "folder");

		var result = new JArray();
		foreach (var message in service.MessageList(folder, true, true))
		{
			var obj = new JObject();
			obj["id"] = InternalBuildMessageId(message.Gid, message.Mid);
			// Dates use the sortable "s" pattern, yyyy-MM-ddTHH:mm:ss, with no zone designator.
			obj["date"] = message.Date.ToString("s", CultureInfo.InvariantCulture);
			obj["dateArchived"] = message.ArcDate.ToString("s", CultureInfo.InvariantCulture);

			var messageId = message.MessageID;
			// uid2, uid3 and mapiCst are derived from the header hash, with the HeaderHashMapi
			// flag telling SubmitTime.GetUids how the hash was formed; mapiCst is null-tolerant in
			// the output.
			SubmitTime.GetUids(message.HeaderHash, EnumFlags.IsSet(message.Flags, MessageFlags.HeaderHashMapi), out var uid2, out var uid3, out var mapiCst);
			obj["uid1"] = messageId;
			obj["uid2"] = uid2;
			obj["uid3"] = uid3;
			obj["mapiCst"] = mapiCst?.ToString("s", CultureInfo.InvariantCulture);
			obj["outgoing"] = EnumFlags.IsSet(message.Flags, MessageFlags.Outgoing);

			result.Add(obj);
		}
		return result;
	}

	/// <summary>
	/// Deletes a message from the archive.
	/// </summary>
	/// <remarks>
	/// TYPE: method, WHEN: 11.0.0
	/// </remarks>
	[ApiMethod("DeleteMessage")]
	public static void DeleteMessage(SessionContext service, ApiCallContext context,
		[ApiArgument("id")]
		string id,
		[ApiArgument("reason")]
		string reason)
	{
		ArgumentValidator.String(id, "id");
		ArgumentValidator.String(reason, "reason");
		// Splits the "gid:mid" id into its two numbers before the delete; reason is required and
		// passed with it.
		PasswordHasher.InternalParseMessageId(id, out var gid, out var mid);
		service.MessageDelete(gid, mid, reason);
	}

	#endregion

	#region Jobs

	/// <summary>
	/// Creates a new server-sided job to be executed in the future.
	/// </summary>
	/// <remarks>
	/// TYPE: method, WHEN: 11.0.0
	/// </remarks>
	[ApiMethod("CreateJob")]
	[ApiMethodTag(TagVisibleForCloudArchiveAdmin)]
	public static object CreateJob(SessionContext service, ApiCallContext context,
		[ApiArgument("name")]
		string name,
		[ApiArgument("action")]
		string action,
		[ApiArgument("owner")]
		string owner,
		[ApiArgument("timeZoneId")]
		TimeZoneInfo timeZone,
		[ApiArgument("date", true)]
		DateTime? date,
		[ApiArgument("interval", true)]
		int? interval,
		[ApiArgument("time", true)]
		string time,
		[ApiArgument("dayOfWeek", true)]
		string dayOfWeek,
		[ApiArgument("dayOfMonth", true)]
		string dayOfMonth)
	{
		ArgumentValidator.String(name, "name");
		ArgumentValidator.String(action, "action");
		ArgumentValidator.UserName(owner, "owner");
		// The owner must be an administrator, checked through UserGetInfo before the schedule is
		// built.
		if (!service.UserGetInfo(owner, false, false).IsAdmin)
		{
			throw new ArgumentException("owner needs to be an admin.");
		}

		var jobschedule = new Job()
		{
			Name = name,
			Action = action,
			Owner = owner,
			JobSchedule = CreateSchedule(date, interval, time, dayOfWeek, dayOfMonth, timeZone.Id)
		};

		// The value returned by JobAddOrUpdate is the response; an invalid schedule throws from
		// CreateSchedule before the job is saved.
		return service.JobAddOrUpdate(jobschedule);
	}

	/// <summary>
	/// Picks the schedule kind from the arguments present: exactly one of date, interval or time
	/// must be given. date gives Once and interval gives Interval, both refusing dayOfWeek and
	/// dayOfMonth; time gives Daily, Weekly with dayOfWeek, or Monthly whenever dayOfMonth is set.
	/// Example: time "08:00:00" with dayOfWeek "friday" gives Weekly; adding dayOfMonth "2" gives
	/// Monthly.
	/// </summary>
	private static ScheduleKind DetectRecurrenceKind(DateTime? date, int? interval, string time, string dayOfWeek, string dayOfMonth)
	{
		bool hasDate = date != null;
		bool hasInterval = interval != null;
		bool hasTime = !string.IsNullOrEmpty(time);
		bool hasDayOfWeek = !string.IsNullOrEmpty(dayOfWeek);
		bool hasDayOfMonth = !string.IsNullOrEmpty(dayOfMonth);

		// The three terms are the only combinations with exactly one of date, interval and time
		// set; none, or two or more, fall through to the else branch.
		if (hasDate && !hasInterval && !hasTime ||
			!hasDate && hasInterval && !hasTime ||
			!hasDate && !hasInterval && hasTime)
		{
			if (hasDate)
			{
				if (hasDayOfWeek || hasDayOfMonth)
				{
					throw new ArgumentException(
						"Invalid Arguments. " +
						"When specifying date the dayOfWeek and dayOfMonth argument are not allowed.");
				}
				return ScheduleKind.Once;
			}
			if (hasInterval)
			{
				if (hasDayOfWeek || hasDayOfMonth)
				{
					throw new ArgumentException(
						"Invalid Arguments. " +
						"When specifying date the dayOfWeek and dayOfMonth argument are not allowed.");
				}
				return ScheduleKind.Interval;
			}
			if (hasTime)
			{
				if (!hasDayOfWeek && !hasDayOfMonth) return ScheduleKind.Daily;
				if (hasDayOfWeek && !hasDayOfMonth) return ScheduleKind.Weekly;
				if (hasDayOfMonth) return ScheduleKind.Monthly;
			}
		}
		else
		{
			throw new ArgumentException(
				"Invalid Arguments. " +
				"Exactly one of the date, time or interval argument must be specified.");
		}
		return ScheduleKind.Unknown;
	}

	/// <summary>
	/// Builds an enabled JobSchedule for the detected kind, validating and parsing only the fields
	/// that kind uses; the rest stay unset.
	/// </summary>
	private static JobSchedule CreateSchedule(DateTime? date, int? interval, string time, string dayOfWeek,
		string dayOfMonth, string timeZoneID)
	{
		var recurrenceKind = DetectRecurrenceKind(date, interval, time, dayOfWeek, dayOfMonth);
		var schedule = new JobSchedule
		{
			Enabled = true,
			Kind = recurrenceKind,
			TimeZoneID = timeZoneID
		};
		switch (recurrenceKind)
		{
			case ScheduleKind.Interval:

				ArgumentValidator.PositiveNonZeroInteger(interval.Value, "interval");
				// interval must be one of JobSchedule.ValidIntervals; the error message lists the
				// allowed values joined with commas.
				var validIntervals = JobSchedule.ValidIntervals();
				if (!validIntervals.Contains(interval.Value))
				{
					throw new ArgumentException(string.Format("Invalid interval. Allowed intervals are {0}.", string.Join(", ", validIntervals)));
				}

				schedule.Interval = interval;
				break;

			case ScheduleKind.Once:
				schedule.Date = date;
				break;

			case ScheduleKind.Daily:
				ArgumentValidator.String(time, "time");
				// time must match hh:mm:ss exactly, e.g. "07:30:00"; "07:30" without seconds
				// throws FormatException from ParseExact.
				schedule.Time = TimeSpan.ParseExact(time, @"hh\:mm\:ss", CultureInfo.InvariantCulture);
				break;

			case ScheduleKind.Weekly:
				ArgumentValidator.String(time, "time");
				schedule.DayOfWeek = ParseDayOfWeek(dayOfWeek, "dayOfWeek");
				schedule.Time = TimeSpan.ParseExact(time, @"hh\:mm\:ss", CultureInfo.InvariantCulture);
				break;

			case ScheduleKind.Monthly:
				ArgumentValidator.String(time, "time");
				ArgumentValidator.StringOrNull(dayOfWeek, "dayOfWeek");
				ArgumentValidator.String(dayOfMonth, "dayOfMonth");
				// With dayOfWeek, dayOfMonth is read as a week of the month, 1 to 4, or "last";
				// without it, as a day, 1 to 31, or "last". For "last" DayOfMonth stays unset.
				// Example: dayOfWeek "monday" with dayOfMonth "2" stores Monday and DayOfMonth 2.
				if (!string.IsNullOrWhiteSpace(dayOfWeek))
				{
					schedule.DayOfWeek = ParseDayOfWeek(dayOfWeek, "dayOfWeek");
					// "last" is compared case-sensitively, so "Last" is sent to integer parsing
					// and rejected.
					if (!dayOfMonth.Equals("last", StringComparison.InvariantCulture))
					{
						if (!int.TryParse(dayOfMonth, out var weekOfMonth) || weekOfMonth < 1 || weekOfMonth > 4)
						{
							throw new ArgumentException("dayOfMonth must be in the range of 1 to 4 or \"last\" when dayOfWeek is specified.");
						}

						schedule.DayOfMonth = weekOfMonth;
					}
				}
				else
				{
					if (!dayOfMonth.Equals("last", StringComparison.InvariantCulture))
					{
						// Day 31 passes this check regardless of month length.
						if (!int.TryParse(dayOfMonth, out var day) || day < 1 || day > 31)
						{
							throw new ArgumentException("dayOfMonth must be in the range of 1 to 31 or \"last\".");
						}
						schedule.DayOfMonth = day;
					}
				}
				schedule.Time = TimeSpan.ParseExact(time, @"hh\:mm\:ss", CultureInfo.InvariantCulture);
				break;
			case ScheduleKind.Unknown:
			default:
				throw new ArgumentException("Unknown recurrence");

		}
		return schedule;
	}

	/// <summary>
	/// Starts a scheduled job asynchronously.
	/// </summary>
	/// <remarks>
	/// TYPE: method, WHEN: 11.0.0
	/// </remarks>
	[ApiMethod("RunJobAsync")]
	[ApiMethodTag(TagVisibleForCloudArchiveAdmin)]
	public static void RunJobAsync(SessionContext service, ApiCallContext context,
		[ApiArgument("id")]
		long id)
	{
		ArgumentValidator.PositiveNonZeroInteger(id, "id");
		service.JobRun(id);
	}

	/// <summary>
	/// Deletes a job.
	/// </summary>
	/// <remarks>
	/// TYPE: method, WHEN: 11.0.0
	/// </remarks>
	[ApiMethod("DeleteJob")]
	[ApiMethodTag(TagVisibleForCloudArchiveAdmin)]
	public static void DeleteJob(SessionContext service, ApiCallContext context,
		[ApiArgument("id")]
		long id)
	{
		ArgumentValidator.PositiveNonZeroInteger(id, "id");
		service.JobDelete(id);
	}

	/// <summary>
	/// Returns a set of server-sided jobs.
	/// </summary>
	/// <remarks>
	/// TYPE: method, WHEN: 11.0.0
	/// </remarks>
	[ApiMethod("GetJobs")]
	[ApiMethodTag(TagVisibleForCloudArchiveAdmin)]
	public static object GetJobs(SessionContext service, ApiCallContext context)
	{
		// Only the Job part of each status entry is returned; the status fields are dropped from
		// the response.
		return service.JobStatusList().Select(j => j.Job).ToList();
	}

	/// <summary>
	/// Cancels a running job.
	/// </summary>
	/// <remarks>
	/// TYPE: method, WHEN: 11.0.0
	/// </remarks>
	[ApiMethod("CancelJobAsync")]
	[ApiMethodTag(TagVisibleForCloudArchiveAdmin)]
	public static void CancelJobAsync(SessionContext service, ApiCallContext context,
		[ApiArgument("id")]
		long id)
	{
		ArgumentValidator.PositiveNonZeroInteger(id, "id");
		service.JobCancelAsync(id);
	}

	/// <summary>
	/// Returns a set of results of server-sided jobs.
	/// </summary>
	/// <remarks>
	/// TYPE: method, WHEN: 11.0.0
	/// </remarks>
	[ApiMethod("GetJobResults")]
	[ApiMethodTag(TagVisibleForCloudArchiveAdmin)]
	public static object GetJobResults(SessionContext service, ApiCallContext context,
		[ApiArgument("fromIncluding")]
		DateTime fromIncluding,
		[ApiArgument("toExcluding")]
		DateTime toExcluding,
		[ApiArgument("timeZoneId")]
		TimeZoneInfo timeZone,
		[ApiArgument("jobId", true)]
		long? jobID)
	{
		if (jobID != null)
		{
			ArgumentValidator.PositiveNonZeroInteger(jobID.Value, "jobId");
		}

		// fromIncluding and toExcluding are read as times in the given zone and converted to UTC
		// for the query. For a zone at UTC+2, 02:00 becomes 00:00 UTC; result times are converted
		// back below.
		fromIncluding = TimeZoneInfo.ConvertTimeToUtc(fromIncluding, timeZone);
		toExcluding = TimeZoneInfo.ConvertTimeToUtc(toExcluding, timeZone);
		var range = new DateRange(fromIncluding, toExcluding);

		var result = new JArray();
		foreach (var jr in service.JobResultList(range, jobID))
		{
			var obj = new JObject();
			obj["jobResultId"] = jr.JobResultID;
			obj["jobId"] = jr.JobID;
			obj["action"] = jr.JobAction;
			// Times are written in the requested zone as yyyy-MM-ddTHH:mm:ss with no offset.
			obj["startTime"] = TimeZoneInfo.ConvertTimeFromUtc(jr.StartDateTime, timeZone).ToString("yyyy-MM-ddTHH\\:mm\\:ss", CultureInfo.InvariantCulture);
			// completeTime is absent while a job result has no completion time.
			if (jr.CompleteDateTime != null)
			{
				obj["completeTime"] = TimeZoneInfo.ConvertTimeFromUtc(jr.CompleteDateTime.Value, timeZone).ToString("yyyy-MM-ddTHH\\:mm\\:ss", CultureInfo.InvariantCulture);
			}
			// A Result value outside the listed cases leaves the result key unset.
			switch (jr.Result)
			{
				case ManagedWorkerResultType.Succeeded:
					obj["result"] = "succeeded";
					break;
				case ManagedWorkerResultType.Failed:
					obj["result"] = "failed";
					break;
				case ManagedWorkerResultType.Cancelled:
					obj["result"] = "cancelled";
					break;
				case ManagedWorkerResultType.Disconnected:
					obj["result"] = "disconnected";
					break;
				case ManagedWorkerResultType.ThreadAbort:
					obj["result"] = "threadAbort";
					break;
				case ManagedWorkerResultType.CompletedWithErrors:
					obj["result"] = "completedWithErrors";
					break;
				case ManagedWorkerResultType.CompletedWithWarnings:
					obj["result"] = "completedWithWarnings";
					break;
			}
			result.Add(obj);
		}
		return result;
	}


	/// <summary>
	/// Enables or disables a scheduled job.
	/// </summary>
	/// <remarks>
	/// TYPE: method, WHEN: 11.0.0
	/// </remarks>
	[ApiMethod("SetJobEnabled")]
	[ApiMethodTag(TagVisibleForCloudArchiveAdmin)]
	public static object SetJobEnabled(SessionContext service, ApiCallContext context,
		[ApiArgument("id")]
		long id,
		[ApiArgument("enabled")]
		bool enabled)
	{
		ArgumentValidator.PositiveNonZeroInteger(id, "id");
		// Loads the whole job, changes only Enabled, and saves the whole job back through
		// JobAddOrUpdate.
		var schedule = service.JobGetInfo(id);
		schedule.JobSchedule.Enabled = enabled;
		return service.JobAddOrUpdate(schedule);
	}

	/// <summary>
	/// Modifies the schedule of a job.
	/// </summary>
	/// <remarks>
	/// TYPE: method, WHEN: 11.0.0
	/// </remarks>
	[ApiMethod("SetJobSchedule")]
	[ApiMethodTag(TagVisibleForCloudArchiveAdmin)]
	public static object SetJobSchedule(SessionContext service, ApiCallContext context,
		[ApiArgument("id")]
		long id,
		[ApiArgument("timeZoneId")]
		TimeZoneInfo timeZone,
		[ApiArgument("date", true)]
		DateTime? date,
		[ApiArgument("interval", true)]
		int? interval,
		[ApiArgument("time", true)]
		string time,
		[ApiArgument("dayOfWeek", true)]
		string dayOfWeek,
		[ApiArgument("dayOfMonth", true)]
		string dayOfMonth)
	{
		ArgumentValidator.PositiveNonZeroInteger(id, "id");
		var schedule = service.JobGetInfo(id);
		// The schedule is rebuilt from the arguments and replaces the old one entirely, including
		// its Enabled state, which CreateSchedule always sets to true.
		schedule.JobSchedule = CreateSchedule(date, interval, time, dayOfWeek, dayOfMonth, timeZone.Id);
		return service.JobAddOrUpdate(schedule);
	}

	/// <summary>
	/// Renames a job.
	/// </summary>
	/// <remarks>
	/// TYPE: method, WHEN: 11.0.0
	/// </remarks>
	[ApiMethod("RenameJob")]
	[ApiMethodTag(TagVisibleForCloudArchiveAdmin)]
	public static object RenameJob(SessionContext service, ApiCallContext context,
		[ApiArgument("id")]
		int id,
		[ApiArgument("name")]
		string name)
	{
		ArgumentValidator.PositiveNonZeroInteger(id, "id");
		ArgumentValidator.String(name, "name");
		// Only the name changes; the rest of the loaded job is saved back unchanged.
		var schedule = service.JobGetInfo(id);
		schedule.Name = name;
		return service.JobAddOrUpdate(schedule);
	}
	#endregion

	#region Profiles

	/// <summary>
	/// Returns a set of worker results.
	/// </summary>
	/// <remarks>
	/// TYPE: method, WHEN: 11.0.0
	/// </remarks>
	[ApiMethod("GetWorkerResults")]
	[ApiMethodTag(TagVisibleForCloudArchiveAdmin)]
	public static object GetWorkerResults(SessionContext service, ApiCallContext context,
		[ApiArgument("fromIncluding")]
		DateTime fromIncluding,
		[ApiArgument("toExcluding")]
		DateTime toExcluding,
		[ApiArgument("timeZoneID")]
		TimeZoneInfo timeZone,
		[ApiArgument("profileID", true)]
		long? profileID,
		[ApiArgument("userName", true)]
		string userName)
	{
		if (profileID != null)
		{
			ArgumentValidator.PositiveNonZeroInteger(profileID.Value, "profileID");
		}
		ArgumentValidator.UserNameOrNull(userName, "userName");

		// Same time-zone round trip as GetJobResults, using the timeZoneID argument.
		fromIncluding = TimeZoneInfo.ConvertTimeToUtc(fromIncluding, timeZone);
		toExcluding = TimeZoneInfo.ConvertTimeToUtc(toExcluding, timeZone);
		var range = new DateRange(fromIncluding, toExcluding);

		var result = new JArray();
		foreach (var wr in service.WorkerResultList(range, profileID, userName))
		{
			var obj = new JObject();
			obj["id"] = wr.WorkerResultID;
			obj["userName"] = wr.UserName;
			// profileId and profileName are written only for results tied to a profile.
			if (wr.ProfileID != null)
			{
				obj["profileId"] = wr.ProfileID.Value;
				obj["profileName"] = wr.ProfileName;
			}
			switch (wr.Result)
			{
				case ManagedWorkerResultType.Succeeded:
					obj["result"] = "succeeded";
					break;
				case ManagedWorkerResultType.Failed:
					obj["result"] = "failed";
					break;
				case ManagedWorkerResultType.Cancelled:
					obj["result"] = "cancelled";
					break;
				case ManagedWorkerResultType.Disconnected:
					obj["result"] = "disconnected";
					break;
				case ManagedWorkerResultType.ThreadAbort:
					obj["result"] = "threadAbort";
					break;
				case ManagedWorkerResultType.CompletedWithErrors:
					obj["result"] = "completedWithErrors";
					break;
				case ManagedWorkerResultType.CompletedWithWarnings:
					obj["result"] = "completedWithWarnings";
					break;
			}
			obj["itemsArchived"] = wr.ItemsArchived;
			// Unlike job results, both startTime and completeTime are always written here,
			// converted to the requested zone.
			obj["startTime"] = TimeZoneInfo.ConvertTimeFromUtc(wr.StartTime, timeZone).ToString("yyyy-MM-ddTHH\\:mm\\:ss", CultureInfo.InvariantCulture);
			obj["completeTime"] = TimeZoneInfo.ConvertTimeFromUtc(wr.CompleteTime, timeZone).ToString("yyyy-MM-ddTHH\\:mm\\:ss", CultureInfo.InvariantCulture);
			obj["machineName"] = wr.MachineName;
			result.Add(obj);
		}
		return result;
	}


	/// <summary>
	/// Downloads the error report of a worker result.
	/// </summary>
	/// <remarks>
	/// TYPE: method, WHEN: 11.0.0
	/// </remarks>
	[ApiMethod("GetWorkerResultReport")]
	[ApiMethodTag(TagVisibleForCloudArchiveAdmin)]
	public static object GetWorkerResultReport(SessionContext service, ApiCallContext context,
		[ApiArgument("id")]
		long id)
	{
		ArgumentValidator.PositiveNonZeroInteger(id, "id");
		// The report is returned as WorkerResultDownloadReport provides it; id must be positive.
		return service.WorkerResultDownloadReport(id);
	}

	/// <summary>
	/// Gets the basic properties of all profiles.
	/// </summary>
	/// <remarks>
	/// TYPE: method, WHEN: 11.0.0
	/// </remarks>
	[ApiMethod("GetProfiles")]
	[ApiMethodTag(TagVisibleForCloudArchiveAdmin)]
	public static object GetProfiles(SessionContext service, ApiCallContext context,
		[ApiArgument("raw", ApiArgumentType.Bool)]
		bool raw)
	{
		if (!raw)
		{
			// Due to the complex nature of non-raw profile data, it is recommended to only
			// output the raw data to make best use of the efforts.
			// We will waste enough time on supporting complex tasks soon enough.
			throw new ArgumentException("Only API calls with raw = true are supported in this version.");
		}
		// Both filters are null, so every profile is listed.
		return service.ProfileList(null, null).ToArray();

	}

	/// <summary>
	/// Deletes a profile.
	/// </summary>
	/// <remarks>
	/// TYPE: method, WHEN: 11.0.0
	/// </remarks>
	[ApiMethod("DeleteProfile")]
	[ApiMethodTag(TagVisibleForCloudArchiveAdmin)]
	public static void DeleteProfile(SessionContext service, ApiCallContext context,
		[ApiArgument("id")]
		long id)
	{
		ArgumentValidator.PositiveNonZeroInteger(id, "id");
		service.ProfileDelete(id);
	}

	/// <summary>
	/// Executes a profile.
	/// </summary>
	/// <remarks>
	/// TYPE: method, WHEN: 11.0.0
	/// </remarks>
	[ApiMethod("RunProfile")]
	[ApiMethodTag(TagVisibleForCloudArchiveAdmin)]
	public static object RunProfile(SessionContext service, ApiCallContext context,
		[ApiArgument("id")]
		long id)
	{
		ArgumentValidator.PositiveNonZeroInteger(id, "id");
		// Starts the profile on a server worker and blocks in InternalRunAndFreeWorker until it
		// reports Completed, forwarding progress and cancellation; the final report is the
		// response.
		var serverWorkerID = service.ServerWorkerRunProfile(id, false, false);
		return InternalRunAndFreeWorker(service, context, serverWorkerID);
	}

	/// <summary>
	/// Creates a temporary profile with given properties and executes it.
	/// </summary>
	/// <remarks>
	/// TYPE: method, WHEN: 12.6.0
	/// </remarks>
	[ApiMethod("RunTemporaryProfile")]
	[ApiMethodTag(TagVisibleForCloudArchiveAdmin)]
	public static object RunTemporaryProfile(SessionContext service, ApiCallContext context,
		[ApiArgument("properties", ApiArgumentType.Json)]
		string propertiesJson,
		[ApiArgument("raw", ApiArgumentType.Bool)]
		bool raw)
	{
		if (!raw)
		{
			// Due to the complex nature of non-raw profile data, it is recommended to only
			// output the raw data to make best use of the efforts.
			// We will waste enough time on supporting complex tasks soon enough.
			throw new ArgumentException("Only API calls with raw = true are supported in this version.");
		}

		var properties = JsonHelper.FromString<Profile2>(propertiesJson);

		// A temporary profile must not carry id or version; only name, connector, type and
		// properties are passed to ServerWorkerRunTemporaryProfile.
		if (properties.ProfileID != null)
		{
			throw new Exception($"The 'id' property cannot be set when running a temporary profile.");
		}

		if (properties.Version != null)
		{
			throw new Exception($"The 'version' property cannot be set when running a temporary profile.");
		}

		var serverWorkerID = service.ServerWorkerRunTemporaryProfile(properties.Name, properties.Connector, properties.Type, properties.Properties, false, false);
		return InternalRunAndFreeWorker(service, context, serverWorkerID);
	}

	/// <summary>
	/// Creates a new profile.
	/// </summary>
	/// <remarks>
	/// TYPE: method, WHEN: 12.6.0
	/// </remarks>
	[ApiMethod("CreateProfile")]
	[ApiMethodTag(TagVisibleForCloudArchiveAdmin)]
	public static object CreateProfile(SessionContext service, ApiCallContext context,
		[ApiArgument("properties", ApiArgumentType.Json)]
		string propertiesJson,
		[ApiArgument("raw", ApiArgumentType.Bool)]
		bool raw)
	{
		if (!raw)
		{
			// Due to the complex nature of non-raw profile data, it is recommended to only
			// output the raw data to make best use of the efforts.
			// We will waste enough time on supporting complex tasks soon enough.
			throw new ArgumentException("Only API calls with raw = true are supported in this version.");
		}

		var properties = JsonHelper.FromString<Profile2>(propertiesJson);

		if (properties.ProfileID != null)
		{
			throw new Exception($"The 'id' property cannot be set when creating a new profile.");
		}

		if (properties.Version != null)
		{
			throw new Exception($"The 'version' property cannot be set when creating a new profile.");
		}

		// For the listed connector names, matched ignoring case, the raw properties must hold a
		// numeric credentialId whose credential has the right type: SignedEnvelope for "Cloud Zip
		// File", Office365_Modern for the others.
		if (new[] { "Microsoft365", "M365China", "MS365GraphGlobal", "MS365GraphChina", "Cloud Zip File" }.Contains(properties.Connector, StringComparer.InvariantCultureIgnoreCase))
		{
			var credentialIdString = properties.Properties["credentialId"];
			// An empty or non-numeric credentialId is refused with a plain Exception before
			// CredentialGet is called.
			if (string.IsNullOrEmpty(credentialIdString) || !long.TryParse(credentialIdString, out var credentialId))
			{
				throw new Exception("credentialId missing or invalid in the raw json");
			}

			var cred = service.CredentialGet(credentialId);
			var requiredType = properties.Connector == "Cloud Zip File" ? CredentialType.SignedEnvelope : CredentialType.Office365_Modern;
			if (cred.Type != requiredType)
			{
				throw new ArgumentOutOfRangeException(nameof(credentialId), $"The provided Credential ID is not of type '{requiredType}'.");
			}
		}

		var profileName = properties.Name;
		// profileName is passed by ref, so ProfileAdd may change it; only the new id is returned,
		// not the possibly changed name.
		var id = service.ProfileAdd(properties.Owner, properties.Type, properties.Connector, ref profileName, properties.Properties, properties.ServerSideExecution);

		return new JObject()
		{
			["id"] = id
		};
	}

	/// <summary>
	/// Modifies the server-sided execution settings for a profile.
	/// </summary>
	/// <remarks>
	/// TYPE: method, WHEN: 12.7.0
	/// </remarks>
	[ApiMethod("SetProfileServerSideExecution")]
	[ApiMethodTag(TagVisibleForCloudArchiveAdmin)]
	public static object SetProfileServerSideExecution(SessionContext service, ApiCallContext context,
		[ApiArgument("id")]
		long id,
		[ApiArgument("automatic", ApiArgumentType.Bool)]
		bool automatic,
		[ApiArgument("automaticPauseBetweenExecutions", ApiArgumentType.Int32, true)]
		int? automaticPauseBetweenExecutions,
		[ApiArgument("automaticMaintenanceWindows", ApiArgumentType.String, true)]
		string automaticMaintenanceWindows)
	{
		ArgumentValidator.PositiveNonZeroInteger(id, "id");
		var profile = service.ProfileGetInfo(id);

		// A null ServerSideExecution marks a profile without server-side settings, which cannot be
		// switched to automatic.
		if (profile.ServerSideExecution == null)
		{
			throw new Exception("The selected profile is not a server-sided profile and cannot be executed automatically.");
		}

		var oldSettings = ProfileExecutionSettings.Deserialize(profile.ServerSideExecution);
		int? l;
		MaintenanceWindows w;
		// With automatic true, a pause of 0 or more is required and maintenance windows are
		// optional, parsed from "hh:mm-hh:mm" text; an empty string clears them.
		if (automatic)
		{
			if (automaticPauseBetweenExecutions == null)
			{
				throw new ArgumentNullException(nameof(automaticPauseBetweenExecutions), "Missing API argument'automaticPauseBetweenExecutions'. It is mandatory when 'automatic' is set to 'true'.");
			}

			if (automaticPauseBetweenExecutions < 0)
			{
				throw new ArgumentOutOfRangeException(nameof(automaticPauseBetweenExecutions), $"Value of '{nameof(automaticPauseBetweenExecutions)}' must be >= 0 and <= {int.MaxValue}, but is '{automaticPauseBetweenExecutions}'.");
			}

			l = automaticPauseBetweenExecutions;
			if (string.IsNullOrEmpty(automaticMaintenanceWindows))
			{
				w = null;
			}
			else
			{
				try
				{
					w = MaintenanceWindows.Parse(automaticMaintenanceWindows);
				}
				catch (FormatException)
				{
					// A FormatException from the parser is replaced by an ArgumentException that
					// shows the given value and the expected format.
					throw new ArgumentException($"Cannot parse 'automaticMaintenanceWindows' with value '{automaticMaintenanceWindows}'. Expected format is 'hh:mm-hh:mm'.");
				}
			}
		}
		else
		{
			// With automatic false neither extra argument may be given and the stored pause and
			// windows are kept; switching automatic back on requires the pause again.
			if (automaticPauseBetweenExecutions != null || automaticMaintenanceWindows != null)
			{
				throw new ArgumentException("Additional parameters are not allowed in this context. Only when setting 'automatic' to 'true', new values can be given.");
			}

			l = oldSettings.AutomaticPauseBetweenExecutions;
			w = oldSettings.AutomaticMaintenanceWindows;
		}

		var newSettings = new ProfileExecutionSettings(automatic, l, w);
		// The serialised settings are saved with the unchanged profile properties, then parsed
		// back with RecoveryProperties into a plain dictionary that becomes the response.
		var serialized = newSettings.Serialize();
		service.ProfileUpdate(id, profile.Properties, serialized);

		var resultPropertyBag = new Dictionary<string, string>();
		var bag = RecoveryProperties.Deserialize(serialized);
		foreach (var key in bag.Keys)
		{
			resultPropertyBag[key] = bag[key];
		}

		return resultPropertyBag;
	}

	/// <summary>
	/// Waits until the execution of the RalviRio Server Worker has completed.
	/// </summary>
	private static object InternalRunAndFreeWorker(SessionContext service, ApiCallContext context, MSBinaryString serverWorkerID)
	{
		// Polls the worker until it reports Completed, passing the last StatusVersion, or -1 at
		// first, so each call waits up to 500 ms for a newer status. Progress, status text and
		// each LogOutput line are copied to the context on every round.
		WorkerStatus status = null;
		bool cancelSent = false;

		while ((status == null) || (status.StatusType != WorkerStatusType.Completed))
		{
			// A cancellation request on the context becomes one ServerWorkerCancelAsync call;
			// cancelSent stops later rounds from repeating it, and polling continues until the
			// worker completes, so a cancelled run still returns its final report.
			if (!cancelSent && context.CancellationPending)
			{
				service.ServerWorkerCancelAsync(serverWorkerID);
				cancelSent = true;
			}

			// The status request will block for up to 500 msecs - or until a new status is available
			status = service.ServerWorkerGetStatus(serverWorkerID, status != null ? status.StatusVersion : -1, 500);
			// Negative progress values are raised to 0, so -1 is shown as 0 percent.
			context.PercentProgress = Math.Max(0, status.ProgressPercentage);
			context.StatusText = status.StatusText;

			// Log output may hold several lines; each is written to the context separately, and a
			// null LogOutput writes nothing.
			if (status.LogOutput != null)
			{
				var reader = new System.IO.StringReader(status.LogOutput);
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					context.WriteLine(line);
				}
			}
		}

		// The worker is freed after it reports Completed, and the last status's Report becomes the
		// result.
		service.ServerWorkerFree(serverWorkerID);

		return status.Report;
	}

	#endregion

	#region Directory-Services

	/// <summary>
	/// Returns the current directory service configuration.
	/// </summary>
	/// <remarks>
	/// TYPE: method, WHEN: 21.2.0
	/// </remarks>
	[ApiMethod("GetDirectoryServicesConfiguration")]
	[ApiMethodTag(TagVisibleForCloudArchiveAdmin)]
	public static object GetDirectoryServicesConfiguration(SessionContext service, ApiCallContext context)
	{
		// Reads the configured type from the "public.ldap.type" property, creates the matching
		// configuration class by reflection, fills it from the global property store and strips
		// sensitive values before returning it.
		StoreProperties backend = new GlobalPropertyStore(service);
		var directoryServicesType = DirectoryServicesProvider.FromInternalType(backend.ReadString("public.ldap.type"));
		var config = (DirectoryServicesConfiguration)Activator.CreateInstance(DirectoryServicesProvider.GetConfigurationType(directoryServicesType));
		config.ReadProperties(service.ServerGetEnvironmentInfo().ProductType, backend);
		config.RemoveSensitiveInformation();
		return config;
	}

	/// <summary>
	/// Sets the directory service configuration
	/// </summary>
	/// <remarks>
	/// TYPE: method, WHEN: 21.2.0
	/// </remarks>
	[ApiMethod("SetDirectoryServicesConfiguration")]
	[ApiMethodTag(TagVisibleForCloudArchiveAdmin)]
	public static void SetDirectoryServicesConfiguration(SessionContext service, ApiCallContext context,
		[ApiArgument("config", ApiArgumentType.Json)]
		string configStr)
	{
		StoreProperties backend = new GlobalPropertyStore(service);
		var productType = service.ServerGetEnvironmentInfo().ProductType;

		// Parsed as a JObject first so the "type" string can pick the concrete configuration class
		// before typed deserialisation; a missing or non-string type is refused.
		var config = JsonHelper.FromString<JObject>(configStr);

		var type = config["type"];
		if ((type == null) || (type.Type != JTokenType.String))
		{
			throw new ArgumentOutOfRangeException(nameof(config));
		}

		var directoryServicesType = EnumConverter.ToValue<DirectoryServicesType>((string)type);

		var confType = DirectoryServicesProvider.GetConfigurationType(directoryServicesType);
		// MissingMemberHandling.Error makes any JSON property the chosen class does not define
		// fail deserialisation, so settings meant for a different type are rejected.
		var serializer = new JsonSerializer
		{
			MissingMemberHandling = MissingMemberHandling.Error
		};
		var obj = (DirectoryServicesConfiguration)serializer.Deserialize(new JTokenReader(config), confType);
		obj.ValidateObject(productType, nameof(config));

		// For the two Microsoft 365 types the referenced credential must exist as an
		// Office365_Modern credential.
		if (directoryServicesType is DirectoryServicesType.Microsoft365 or DirectoryServicesType.Microsoft365China)
		{
			var m365 = obj as Office365CredentialSettings;
			var cred = service.CredentialGet(m365.CredentialId);
			if (cred.Type != CredentialType.Office365_Modern)
			{
				throw new ArgumentOutOfRangeException("credentialId", "The provided Credential ID is not of type 'Office365_Modern'.");
			}
		}
		else if (directoryServicesType > DirectoryServicesType.Microsoft365China)
		{
			// Any type greater than Microsoft365China in enum order is refused.
			throw new ArgumentOutOfRangeException("type");
		}
		// Properties are written only after every check above has passed.
		obj.WriteProperties(productType, backend);
	}

	/// <summary>
	/// Synchronizes users archive on the basis of users and groups from AD Domain Services.
	/// </summary>
	/// <remarks>
	/// TYPE: method, WHEN: 21.2.0
	/// </remarks>
	[ApiMethod("SyncUsersWithDirectoryServices")]
	[ApiMethodTag(TagVisibleForCloudArchiveAdmin)]
	public static object SyncUsersWithDirectoryServices(SessionContext service, ApiCallContext context,
		[ApiArgument("dryRun")]
		bool? dryRunNullable)
	{
		var dryRun = dryRunNullable ?? false;

		// dryRun defaults to false and is passed to DirectorySync; the response has one object per
		// user with the performed action as a lower-case name.
		var archiveUsers = service.DirectorySync(dryRun);

		var result = new JArray();
		foreach (var item in archiveUsers)
		{
			var obj = new JObject();

			var action = item.State;
			switch (action)
			{
				case DirectorySyncAction.None:
					obj["performedAction"] = "none";
					break;
				case DirectorySyncAction.Added:
					obj["performedAction"] = "added";
					break;
				case DirectorySyncAction.Modified:
					obj["performedAction"] = "modified";
					break;
				case DirectorySyncAction.Deleted:
					obj["performedAction"] = "deleted";
					break;
			}

			obj["userName"] = item.UserName;
			obj["fullName"] = item.FullName;
			obj["distinguishedName"] = item.DistinguishedName;

			// smtpAddresses is left out when a user has none.
			if (item.SmtpAddresses != null && item.SmtpAddresses.Length > 0)
			{
				var emailNode = new JArray();
				foreach (string emailAddress in item.SmtpAddresses)
				{
					emailNode.Add(emailAddress);
				}
				obj["smtpAddresses"] = emailNode;
			}

			result.Add(obj);
		}

		return result;
	}

	#endregion

	#region Compliance Configuration

	/// <summary>
	/// Returns the configuration used for compliance features.
	/// </summary>
	/// <remarks>
	/// TYPE: method, WHEN: 21.2.0
	/// </remarks>
	[ApiMethod("GetComplianceConfiguration")]
	[ApiMethodTag(TagVisibleForCloudArchiveAdmin)]
	public static object GetComplianceConfiguration(SessionContext service, ApiCallContext context)
	{
		var productType = service.ServerGetEnvironmentInfo().ProductType;
		StoreProperties backend = new GlobalPropertyStore(service);

		var config = new ComplianceConfiguration();
		config.ReadProperties(productType, backend);
		// On editions other than ServiceProviderEdition both edition-specific settings are nulled
		// before returning, so they do not appear as real values.
		if (productType != ProductType.ServiceProviderEdition)
		{
			config.AdminEmailPreviewEnabled = null;
		}
		if (productType != ProductType.ServiceProviderEdition)
		{
			config.PasswordPolicyEnabled = null;
		}
		return config;
	}

	/// <summary>
	/// Sets the compliance Configuration.
	/// </summary>
	/// <remarks>
	/// TYPE: method, WHEN: 21.2.0
	/// </remarks>
	[ApiMethod("SetComplianceConfiguration")]
	[ApiMethodTag(TagVisibleForCloudArchiveAdmin)]
	public static void SetComplianceConfiguration(SessionContext service, ApiCallContext context,
		[ApiArgument("config", ApiArgumentType.Json)]
		string configStr)
	{
		var productType = service.ServerGetEnvironmentInfo().ProductType;
		StoreProperties backend = new GlobalPropertyStore(service);
		var config = JsonHelper.FromString<ComplianceConfiguration>(configStr);

		// The mirror rule of GetComplianceConfiguration: ServiceProviderEdition requires
		// adminEmailPreviewEnabled and passwordPolicyEnabled, other editions refuse them.
		if (productType == ProductType.ServiceProviderEdition)
		{
			if (!config.AdminEmailPreviewEnabled.HasValue)
			{
				throw new ArgumentException("Setting config.adminEmailPreviewEnabled is missing.");
			}
		}

		if (productType != ProductType.ServiceProviderEdition)
		{
			if (config.AdminEmailPreviewEnabled.HasValue)
			{
				throw new ArgumentException("Setting config.adminEmailPreviewEnabled is not allowed");
			}
		}

		if (productType == ProductType.ServiceProviderEdition)
		{
			if (!config.PasswordPolicyEnabled.HasValue)
			{
				throw new ArgumentException("Setting config.passwordPolicyEnabled is missing.");
			}
		}

		if (productType != ProductType.ServiceProviderEdition)
		{
			if (config.PasswordPolicyEnabled.HasValue)
			{
				throw new ArgumentException("Setting config.passwordPolicyEnabled is not allowed.");
			}
		}

		// General validation and the write run only after the edition checks.
		config.ValidateObject(productType, nameof(config));
		config.WriteProperties(productType, backend);
	}

	#endregion

	#region SMTP Configuration

	/// <summary>
	/// Returns the current SMTP configuration.
	/// </summary>
	/// <remarks>
	/// TYPE: method, WHEN: 22.6.0
	/// </remarks>
	[ApiMethod("GetSmtpSettings")]
	[ApiMethodTag(TagVisibleForCloudArchiveAdmin)]
	public static object GetSmtpSettings(SessionContext service, ApiCallContext context,
	[ApiArgument("allSettings", true)]
		bool? allSettings)
	{
		StoreProperties backend = new GlobalPropertyStore(service);
		var smtpConfig = new SmtpSettings();
		smtpConfig.ReadProperties(backend);
		// Sensitive values are removed before any of the return paths below, so even allSettings
		// true returns the stripped object.
		smtpConfig.RemoveSensitiveInformation();
		if (allSettings != null && allSettings.Value)
		{
			// if "allSettings" is set, return (obfuscated) the complete set of settings
			return smtpConfig;
		}

		// depending on <AuthenticationType> return only relevant property fields
		switch (smtpConfig.AuthenticationType)
		{
			// Without allSettings the response is narrowed to the fields for the authentication
			// type; any other type returns the full stripped settings object.
			case "standard":
				return new SmtpConnectionSettings(smtpConfig);
			case "microsoft365global":
			case "microsoft365china":
				return new Microsoft365MailSettings(smtpConfig);
			default:
				return smtpConfig;
		}
	}

	/// <summary>
	/// Sets the SMTP configuration.
	/// </summary>
	/// <remarks>
	/// TYPE: method, WHEN: 22.6.0
	/// </remarks>
	[ApiMethod("SetSmtpSettings")]
	[ApiMethodTag(TagVisibleForCloudArchiveAdmin)]
	public static void SetSmtpSettings(SessionContext service, ApiCallContext context,
		[ApiArgument("settings", ApiArgumentType.Json)]
		string configStr)
	{
		var config = JsonHelper.FromString<SmtpSettings>(configStr);
		config.ValidateObject("settings");
		// When a Microsoft 365 credential id is set, it must refer to an Office365_Modern
		// credential before anything is written.
		if (config.Microsoft365CredentialId.HasValue)
		{
			var cred = service.CredentialGet(config.Microsoft365CredentialId.Value);
			if (cred.Type != CredentialType.Office365_Modern)
			{
				throw new ArgumentOutOfRangeException("microsoft365CredentialId", "The provided Credential ID is not of type 'Office365_Modern'.");
			}
		}
		StoreProperties backend = new GlobalPropertyStore(service);
		config.WriteProperties(backend);
	}

	/// <summary>
	/// Tests the SMTP configuration.
	/// </summary>
	/// <remarks>
	/// TYPE: method, WHEN: 22.6.0
	/// </remarks>
	[ApiMethod("TestSmtpSettings")]
	[ApiMethodTag(TagVisibleForCloudArchiveAdmin)]
	public static void TestSmtpSettings(SessionContext service, ApiCallContext context)
	{
		// Sends a test message with the localised subject and body; the null arguments, recipient
		// included, are passed to MessageSend as they are.
		service.MessageSend(null, SR.SmtpSettingsToolTestSubject, SR.SmtpSettingsToolTestBodyText, null, null, null);
	}
	#endregion

	#region Retention Policy
	/// <summary>
	/// Gets the retention policies.
	/// </summary>
	/// <remarks>
	/// TYPE: method, WHEN: 23.7.0
	/// </remarks>
	[ApiMethod("GetRetentionPolicies")]
	[ApiMethodTag(TagVisibleForCloudArchiveAdmin)]
	public static RetentionPolicies GetRetentionPolicies(SessionContext service, ApiCallContext context)
	{
		return service.RetentionPoliciesGet();
	}

	/// <summary>
	/// Sets the retention policies.
	/// </summary>
	/// <remarks>
	/// TYPE: method, WHEN: 23.7.0
	/// </remarks>
	[ApiMethod("SetRetentionPolicies")]
	[ApiMethodTag(TagVisibleForCloudArchiveAdmin)]
	public static void SetRetentionPolicies(SessionContext service, ApiCallContext context,
		[ApiArgument("config", ApiArgumentType.Json)]
		string policyString)
	{
		// The policies are deserialised and passed to RetentionPoliciesSet without further checks
		// in this method.
		var policies = JsonHelper.FromString<RetentionPolicies>(policyString);

		service.RetentionPoliciesSet(policies);
	}

	/// <summary>
	/// Runs the retention process to delete expired archived messages.
	/// </summary>
	/// <remarks>
	/// TYPE: method, WHEN: 23.7.0
	/// </remarks>
	[ApiMethod("ProcessRetentionPolicies")]
	[ApiMethodTag(TagVisibleForCloudArchiveAdmin)]
	public static void ProcessRetentionPolicies(SessionContext service, ApiCallContext context)
	{
		// The method group is handed to TerminalRunner directly, so RetentionPoliciesProcess
		// receives the terminal ID like the lambdas elsewhere.
		TerminalRunner.RunWithTerminal(service, context, service.RetentionPoliciesProcess);
	}
	#endregion

	#region Mapping Tables

	/// <summary>
	/// Maps UserRights2 flags to API names both ways: parsers search by name, and GetUserInfo lists
	/// names of set flags in array order. "admin" and "none" are not in the table; the parsers
	/// handle them.
	/// </summary>
	private static readonly KeyValuePair<UserRights2, string>[] UserRightsMappingTable =
	{
		new KeyValuePair<UserRights2, string>(UserRights2.Login, "login"),
		new KeyValuePair<UserRights2, string>(UserRights2.ChangePassword, "changePassword"),
		new KeyValuePair<UserRights2, string>(UserRights2.Import, "archive"),
		new KeyValuePair<UserRights2, string>(UserRights2.ModifyImportProfiles, "modifyArchiveProfiles"),
		new KeyValuePair<UserRights2, string>(UserRights2.Export, "export"),
		new KeyValuePair<UserRights2, string>(UserRights2.ModifyExportProfiles, "modifyExportProfiles"),
		new KeyValuePair<UserRights2, string>(UserRights2.Delete, "delete"),
	};

	/// <summary>
	/// "api" maps to ManagementAPI, the one bit InternalEvalLoginPrivileges can remove.
	/// </summary>
	private static readonly KeyValuePair<LoginPrivileges, string>[] LoginPrivilegesMappingTable =
	{
		new KeyValuePair<LoginPrivileges, string>(LoginPrivileges.WinClient, "windows"),
		new KeyValuePair<LoginPrivileges, string>(LoginPrivileges.WebAccess, "web"),
		new KeyValuePair<LoginPrivileges, string>(LoginPrivileges.Outlook, "outlook"),
		new KeyValuePair<LoginPrivileges, string>(LoginPrivileges.WinClientCmd, "windowsCmd"),
		new KeyValuePair<LoginPrivileges, string>(LoginPrivileges.IMAP, "imap"),
		new KeyValuePair<LoginPrivileges, string>(LoginPrivileges.ManagementAPI, "api"),
	};

	/// <summary>
	/// Folder access names; GetUserInfo lists them in this order: read, write, delete.
	/// </summary>
	private static readonly KeyValuePair<FolderAccess, string>[] FolderAccessMappingTable =
	{
		new KeyValuePair<FolderAccess, string>(FolderAccess.Read, "read"),
		new KeyValuePair<FolderAccess, string>(FolderAccess.Write, "write"),
		new KeyValuePair<FolderAccess, string>(FolderAccess.Delete, "delete"),
	};

	#endregion
}
