using System.Net;
using System.Net.Security;

/// <summary>
/// Sets the certificate validation of one web request only (the request's own callback, not the process-wide one),
/// and takes it away again after the call.
/// </summary>
internal static class ServerCertificateHooks
{
	public static void RegisterServerCertificateValidationCallback(HttpWebRequest request, RemoteCertificateValidationCallback callback)
	{
		request.ServerCertificateValidationCallback = callback;
	}

	public static void UnregisterServerCertificateValidationCallback(HttpWebRequest request)
	{
		request.ServerCertificateValidationCallback = null;
	}
}
