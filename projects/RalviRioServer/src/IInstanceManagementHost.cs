/*
 * Services that the instance management host offers: configuration and environment lookups by
 * instance ID or server name, one-time password and client certificate checks, reports of instance
 * starts and stops, client package download, branding and alias resolution.
 */
using RalviRio.Common.Interfaces;

internal interface IInstanceManagementHost
{
	void Ping();
	void RequestControlCodesForAutomaticStarts(string storageServer);
	InstanceConfig GetInstanceConfiguration(string instanceID);
	InstanceEnvironmentInfo GetInstanceEnvironmentInfo(string instanceID);
	ClientAccessServerConfiguration GetClientAccessServerConfiguration(string serverName);
	InstanceHostConfiguration GetInstanceHostConfiguration(string serverName);
	InstanceHostConfiguration GetInstanceHostConfigurationForInstance(string instanceID);
	bool ValidateOneTimePassword(string instanceID, string userName, string password);
	bool IsClientAccessServerClientCertificate(string thumbprint);
	void ReportInstanceStop(string instanceID, ServerException exception);
	/// <summary>
	/// Receives the start result and retry count, and returns an optional retry delay in
	/// milliseconds.
	/// </summary>
	void ReportInstanceStart(string instanceID, ServerException exception, int retryCount, out int? retryMilliseconds);
	void GetClient(out string clientUniqueID, out byte[] clientZipFile);
	WebBranding2 GetWebBranding();
	string GetInstanceIDByAlias(string alias);
}
