/*
 * Has the same methods as IInstanceManagementHost, each with a leading TContext. These cover
 * configuration lookups by instance ID or server name, password and certificate checks, start and
 * stop reports, client download, web branding and alias resolution.
 */
using RalviRio.Common.Interfaces;

internal interface IContextualInstanceManagementHost<TContext>
{
	void Ping(TContext context);
	void RequestControlCodesForAutomaticStarts(TContext context, string storageServer);
	InstanceConfig GetInstanceConfiguration(TContext context, string instanceID);
	InstanceEnvironmentInfo GetInstanceEnvironmentInfo(TContext context, string instanceID);
	ClientAccessServerConfiguration GetClientAccessServerConfiguration(TContext context, string serverName);
	InstanceHostConfiguration GetInstanceHostConfiguration(TContext context, string serverName);
	InstanceHostConfiguration GetInstanceHostConfigurationForInstance(TContext context, string instanceID);
	bool ValidateOneTimePassword(TContext context, string instanceID, string userName, string password);
	bool IsClientAccessServerClientCertificate(TContext context, string thumbprint);
	void ReportInstanceStop(TContext context, string instanceID, ServerException exception);
	/// <summary>
	/// The caller passes in its retry count, and the host returns a nullable retryMilliseconds
	/// value.
	/// </summary>
	void ReportInstanceStart(TContext context, string instanceID, ServerException exception, int retryCount, out int? retryMilliseconds);
	void GetClient(TContext context, out string clientUniqueID, out byte[] clientZipFile);
	WebBranding2 GetWebBranding(TContext context);
	string GetInstanceIDByAlias(TContext context, string alias);
}
