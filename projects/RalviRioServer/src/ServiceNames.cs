/// <summary>
/// Service names for the management server, instance host and client access server. The display
/// names are split into a shared DisplayNamePrefix and a suffix for each role.
/// </summary>
internal static class ServiceNames
{
	public const string ManagementServerServiceName = "RalviRioCloudManagementServer";
	public const string InstanceHostServiceName = "RalviRioCloudInstanceHost";
	public const string ClientAccessServerServiceName = "RalviRioCloudClientAccessServer";
	public const string DisplayNamePrefix = "RalviRio Cloud ";
	public const string ManagementServerDisplayName = "Management Server";
	public const string InstanceHostDisplayName = "Instance Host";
	public const string ClientAccessServerDisplayName = "Client Access Server";
}
