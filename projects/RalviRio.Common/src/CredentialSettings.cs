/*
 * The settings of the two kinds of stored credential (CredentialType.Office365_Modern and
 * SignedEnvelope), stored as JSON: the certificate as PFX data (Base64). Each read of Certificate
 * gives a new certificate the caller disposes.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using Rebex.Security.Certificates;

[JsonObject(MemberSerialization.OptIn)]
internal sealed class Office365Credentials : CredentialSetting
{
	[JsonProperty("tenantId")]
	public string TenantId { get; set; }

	[JsonProperty("applicationId")]
	public string ApplicationId { get; set; }

	[JsonProperty("certificate")]
	private string CertificateData { get; set; }

	public Certificate Certificate
	{
		get { return CertificateSettings.Load(CertificateData); }
		set { CertificateData = CertificateSettings.Save(value); }
	}

	public override string Serialize()
	{
		return JsonConvert.SerializeObject(this);
	}

	public static Office365Credentials Deserialize(string serialized)
	{
		return JsonConvert.DeserializeObject<Office365Credentials>(serialized);
	}
}

[JsonObject(MemberSerialization.OptIn)]
internal sealed class SignedEnvelopeSettings : CredentialSetting
{
	[JsonProperty("certificate")]
	private string CertificateData { get; set; }

	public Certificate Certificate
	{
		get { return CertificateSettings.Load(CertificateData); }
		set { CertificateData = CertificateSettings.Save(value); }
	}

	public override string Serialize()
	{
		return JsonConvert.SerializeObject(this);
	}

	public static SignedEnvelopeSettings Deserialize(string serialized)
	{
		return JsonConvert.DeserializeObject<SignedEnvelopeSettings>(serialized);
	}
}

internal static class CertificateSettings
{
	public static Certificate Load(string data)
	{
		return data == null ? null : Certificate.LoadPfx(Convert.FromBase64String(data), null);
	}

	public static string Save(Certificate certificate)
	{
		if (certificate == null)
		{
			return null;
		}
		using (var stream = new MemoryStream())
		{
			certificate.Save(stream, CertificateFormat.Pfx);
			return Convert.ToBase64String(stream.ToArray());
		}
	}
}
