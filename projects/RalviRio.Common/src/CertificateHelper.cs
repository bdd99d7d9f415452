using System.Net.Security;

/// <summary>
/// The validation of an outside web service's certificate (AppIntegrationClient, MaintenanceApiClient): valid
/// certificates, or all when the profile says to ignore policy errors. The client's CertificateHelper2 hands its
/// outside servers' decisions to it.
/// </summary>
internal static class CertificateHelper
{
	public static RemoteCertificateValidationCallback GetExternalRemoteCertificateValidationCallback(bool ignoreSslPolicyErrors)
	{
		return (sender, certificate, chain, sslPolicyErrors) => ignoreSslPolicyErrors || sslPolicyErrors == SslPolicyErrors.None;
	}

	/// <summary>
	/// The same decision for the mail library's connections (the connectors' IMAP, POP3, SMTP).
	/// </summary>
	public static Rebex.Net.ICertificateVerifier GetCertificateVerifier(bool ignoreSslPolicyErrors)
	{
		return ignoreSslPolicyErrors ? Rebex.Net.CertificateVerifier.AcceptAll : Rebex.Net.CertificateVerifier.Default;
	}
}
