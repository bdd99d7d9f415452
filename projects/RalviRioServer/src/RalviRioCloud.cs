/*
 * Defines a server-side export to a cloud archive. The export profile stores a credential id, a
 * hosting region and a target name, and signs data with a certificate loaded lazily from that
 * credential. When an export worker opens its mailbox, it downloads the signed list of hosting
 * regions, looks up the profile's region and connects a BelvarexMailbox with it.
 * SignedArchiveEntry lays out an archived message's fields as the byte sequence that gets signed.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Rebex.Security.Certificates;
using Rebex.Security.Cryptography;

internal sealed class RalviRioCloudConnector: ConnectorBase
{
	public override string GetInternalName()
	{
		return "RalviRio Cloud";
	}

	public override string GetDisplayName()
	{
		return RalviRio.Connectors.Belvarex.SR.DisplayName;
	}

	public override ExportProfileBase CreateExportProfile(ProfileHost2 host)
	{
		return new RalviRioCloudExportProfile(host);
	}

	public override string GetImageKey()
	{
		return "RalviRioCloud";
	}
}

internal sealed class RalviRioCloudExportProfile: ExportProfileBase, IExportProfile
{
	private Certificate certificate;
	/// <summary>
	/// Signatures use SHA-256 hashing with PSS padding.
	/// </summary>
	private readonly SignatureParameters parameters = new SignatureParameters { HashAlgorithm = HashingAlgorithmId.SHA256, PaddingScheme = SignaturePaddingScheme.Pss };

	public RalviRioCloudExportProfile(ProfileHost2 host): base(host)
	{
	}

	public override bool RunOnServerSide
	{
		get
		{
			return true;
		}
	}

	public override bool ExportSupportsAnyFiles
	{
		get
		{
			return false;
		}
	}

	protected override ConnectorBase CreateConnector()
	{
		return new RalviRioCloudConnector();
	}

	public override ExportWorker CreateExportWorker()
	{
		// The user list is fetched once per worker and passed on to its mailbox.
		UserDirectory users = ProfileHost.Service.UserList(false, true);
		return new CloudMailboxWorker(this, users);
	}

	public byte[] SignData(byte[] data)
	{
		// The certificate is loaded from the credential store on the first call and cached for the
		// profile's lifetime. CredentialId must be set by then, because Value on a null id throws
		// InvalidOperationException.
		if(certificate == null)
		{
			ServiceCredential credential = ProfileHost.Service.CredentialGet(CredentialId.Value);
			certificate = credential.SettingAs<CertificateSetting>().Certificate;
		}
		return certificate.SignMessage(data, parameters);
	}

	public long? CredentialId
	{
		get
		{
			return GetInt64("credentialId");
		}
		set
		{
			// A null id stores null in the property.
			this["credentialId"] = value.HasValue ? value.Value.ToString() : null;
		}
	}

	public string HostingRegion
	{
		get
		{
			return this["hostingregion"];
		}
		set
		{
			this["hostingregion"] = value;
		}
	}

	public string TargetName
	{
		get
		{
			return this["targetName"];
		}
		set
		{
			this["targetName"] = value;
		}
	}

	protected override void ReadProperties()
	{
		base.ReadProperties();
	}
}

internal sealed class BelvarexHostingRegionLoader
{
	/// <summary>
	/// Downloads the region list and checks, in order, that a version key is present, that it
	/// parses to ExpectedVersion, that a signature key is present, and that the signature verifies
	/// against the embedded RSA public key. Only after that are the entries turned into regions.
	/// Any failure is logged and rethrown, so callers never receive a partial dictionary.
	/// </summary>
	public static Dictionary<string, HostingRegion> LoadBelvarexHostingRegions()
	{
		string url = UrlBuilder.CreateHomePageMy("ServiceProvider/RalviRioCloud/Datacenter/").ToUrlString();
		try
		{
			byte[] data;
			using(var client = new WebClient())
			{
				data = client.DownloadData(url);
			}
			var document = new KeyValueDocument();
			document.FromString(Encoding.UTF8.GetString(data));
			if(!document.ContainsKey(VersionKey))
			{
				throw new Exception("The RalviRio Cloud hosting region data does not contain a version.");
			}
			// int.Parse throws on a non-numeric version, which ends in the same log-and-rethrow
			// path.
			if(int.Parse(document[VersionKey]) != ExpectedVersion)
			{
				throw new Exception("The RalviRio Cloud hosting region data contains an unexpected version.");
			}
			if(!document.ContainsKey(SignatureKey))
			{
				throw new Exception("The RalviRio Cloud hosting region data was not signed.");
			}
			if(!document.Verify("<RSAKeyValue><Modulus>wEE/vbMRmg8VokBNiFlcgoBS12eetgaXxpPYoKC+0f+yaO69/cx2QHhDwfQi9EejhL42BelQlU7LuRXNfVn/BvoWxDguCnlCr9QW91UblMH1VgswnCaF56l+eE0w0B8UkEu8gn6EzJxdTNK3s8ansR7QNv9/vPOE5jPCJTOu6WmowkU8b1NKAym7LKKSXV2MzN1tnFR+lmOE8/VQrw/O/84rVAjkcseoAess1E/fUYxWDuSf67WM9DfS4LxnbO25BlMvHLIQqWmNpqGuVHd9FRZTPwY+jU7ey4IZb4sqvi12Ljf+m37odXTMBg8LAKA3prlXkk6EwXFcZGnWZXC4vlHy3IQCn11PhsrCy/ykLyzotbe3DOyEVEUOu/l87AgoGbCTUlbJ+akM5/0g9Zh9tPv22hdtlDIJWE0vi52yTRSuA5ab8tOdYRfNJG59P/XvSGNsLuK8K6Qd5qC7dByaO7EymwFHg1RFYg968jjpripKsWzlT2hKsrqyQDotdnb7GluzrXwPees5ay4mnsVCwg+gKP2ZYKxtAlsop+DE672GJQyFTXcCcEpFOrOWNmFALeJ5ZwYHCfmHHQA6nGMI2PgS9oVXzTfTd4dlx/laqI0hlfahKJTL9L+iNAQEJyXa1CIxu6aJsspuhKnTl/3ZE1dDaORU+CNHjIlF6bOWhCc=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>"))
			{
				throw new Exception("The RalviRio Cloud hosting region data has an invalid signature.");
			}
			var regions = new Dictionary<string, HostingRegion>();
			foreach(KeyValuePair<string, string> entry in document)
			{
				// Every entry except the signature, version and date keys is read as JSON into a
				// HostingRegion, keyed by the entry's name.
				if(!(entry.Key == SignatureKey) && !(entry.Key == VersionKey) && !(entry.Key == DateKey))
				{
					regions[entry.Key] = JsonSerializer2.FromString<HostingRegion>(entry.Value);
				}
			}
			return regions;
		}
		catch(Exception ex)
		{
			Logger.Exception("BelvarexHostingRegions:LoadBelvarexHostingRegions", ex);
			throw;
		}
	}

	private static readonly int ExpectedVersion = 1;
	private static readonly string SignatureKey = "Signature";
	private static readonly string VersionKey = "version";
	private static readonly string DateKey = "date";
}

/// <summary>
/// OptIn serialization means only members marked JsonProperty are read or written, under the JSON
/// names given.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
internal sealed class HostingRegion
{
	[JsonProperty("api")]
	public string ApiHostname { get; set; }

	[JsonProperty("smtp")]
	public string SmtpHostname { get; set; }

	[JsonProperty("configEndpoint")]
	public string ConfigEndpoint { get; set; }

	[JsonProperty("smtpDomain")]
	public string SmtpDomain { get; set; }

	[JsonProperty("ignoreTlsErrors")]
	public bool IgnoreTlsErrors { get; set; }
}

internal sealed class CloudMailboxWorker: ExportWorkerBase
{
	private readonly RalviRioCloudExportProfile profile;
	private readonly UserDirectory users;

	public CloudMailboxWorker(RalviRioCloudExportProfile profile, UserDirectory users): base(profile)
	{
		this.users = users;
		this.profile = profile;
	}

	protected override IMailbox OpenMailbox()
	{
		HostingRegion region;
		// The region list is downloaded again each time a mailbox is opened. A region name missing
		// from the list stops the export with InvalidOperationException.
		if(!BelvarexHostingRegionLoader.LoadBelvarexHostingRegions().TryGetValue(profile.HostingRegion, out region))
		{
			throw new InvalidOperationException("Unknown hosting region. Please check your profile.");
		}
		var mailbox = new BelvarexMailbox(profile, region, users, DebugLog.Enabled);
		try
		{
			// If Connect fails, the mailbox is disposed before the exception is rethrown; on
			// success the caller owns it.
			mailbox.Connect();
		}
		catch
		{
			DisposeHelper.DisposeAndNull(ref mailbox);
			throw;
		}
		return mailbox;
	}

	protected override void PrepareScope(ExportScope scope)
	{
		// Folder names are passed through unescaped when the scope supports escaping, and messages
		// are exported as EML.
		var escapingScope = scope as FolderNameEscapingScope;
		if(escapingScope != null)
		{
			escapingScope.EscapeFolderNames = false;
		}
		scope.SetFormat("Eml");
	}
}

internal sealed class SignedArchiveEntry
{
	public string ContentHash { get; set; }

	public string PrimaryMailAddress { get; set; }

	public string ArchiveName { get; set; }

	public string[] Folder { get; set; }

	public DateTime ArchiveDate { get; set; }

	public DateTime MessageDate { get; set; }

	public bool Sent { get; set; }

	public byte[] Signature { get; set; }

	/// <summary>
	/// Strings are UTF-8 encoded, and every field is followed by a 0 byte. The order is content
	/// hash, address, archive name, archive date, message date, sent flag, then each folder. A null
	/// address or archive name becomes an empty string, while ContentHash and Folder must not be
	/// null. Each date contributes its Ticks as eight bytes in the machine's byte order. The
	/// Signature property is not part of the data, and reordering fields changes the signed bytes.
	/// </summary>
	public byte[] GetSignedData()
	{
		var bytes = new List<byte>();
		bytes.AddRange(Encoding.UTF8.GetBytes(ContentHash));
		bytes.Add(0);
		bytes.AddRange(Encoding.UTF8.GetBytes(PrimaryMailAddress ?? string.Empty));
		bytes.Add(0);
		bytes.AddRange(Encoding.UTF8.GetBytes(ArchiveName ?? string.Empty));
		bytes.Add(0);
		bytes.AddRange(BitConverter.GetBytes(ArchiveDate.Ticks));
		bytes.Add(0);
		bytes.AddRange(BitConverter.GetBytes(MessageDate.Ticks));
		bytes.Add(0);
		// The flag is 1 for sent and 2 otherwise, so it never equals the 0 separator.
		bytes.Add(Sent ? (byte)1 : (byte)2);
		bytes.Add(0);
		foreach(string folder in Folder)
		{
			bytes.AddRange(Encoding.UTF8.GetBytes(folder));
			bytes.Add(0);
		}
		return bytes.ToArray();
	}
}
