using System.Net.Security;

/// <summary>
/// The validation of an outside web service's certificate (AppIntegrationClient, MaintenanceApiClient): valid
/// certificates, or all when the profile says to ignore policy errors. The client's CertificateHelper2 decides the same.
/// </summary>
internal static class CertificateHelper
{
	public static RemoteCertificateValidationCallback GetExternalRemoteCertificateValidationCallback(bool ignoreSslPolicyErrors)
	{
		return (sender, certificate, chain, sslPolicyErrors) => ignoreSslPolicyErrors || sslPolicyErrors == SslPolicyErrors.None;
	}
}
