/*
 * The settings of the two kinds of stored credential (CredentialType.Office365_Modern and
 * SignedEnvelope), stored as JSON: the certificate as PFX data (Base64). Each read of Certificate
 * gives a new certificate the caller disposes.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using RalviRio.Common.Types;
using Rebex.Security.Certificates;

[JsonObject(MemberSerialization.OptIn)]
internal sealed class Office365Credentials : CredentialSettings
{
	[JsonProperty("tenantId")]
	public string TenantId { get; set; }

	[JsonProperty("applicationId")]
	public string ApplicationId { get; set; }

	public static Office365Credentials Deserialize(string serialized)
	{
		return JsonConvert.DeserializeObject<Office365Credentials>(serialized);
	}
}

[JsonObject(MemberSerialization.OptIn)]
internal sealed class SignedEnvelopeSettings : CredentialSettings
{
	public static SignedEnvelopeSettings Deserialize(string serialized)
	{
		return JsonConvert.DeserializeObject<SignedEnvelopeSettings>(serialized);
	}
}

namespace RalviRio.Common.Types
{
	/// <summary>
	/// The settings of a credential kind that holds a certificate (the contract's CredentialSettings; the dashboard
	/// reads the certificate's expiry through it): the certificate as PFX data (Base64) in the "certificate" property.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public abstract class CredentialSettings : CredentialSetting
	{
		[JsonProperty("certificate")]
		protected string CertificateData { get; set; }

		public Certificate Certificate
		{
			get { return CertificateSettings.Load(CertificateData); }
			set { CertificateData = CertificateSettings.Save(value); }
		}

		public override string Serialize()
		{
			return JsonConvert.SerializeObject(this);
		}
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
