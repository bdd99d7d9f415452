/// <summary>
/// Resolves configuration, service client or host from an instance ID or alias.
/// </summary>
internal interface IInstanceResolver
{
	InstanceConfig GetInstanceConfiguration(string instanceIDOrAlias);
	ServiceClient2 GetServiceClient(string instanceIDOrAlias);
	IManagementServer GetInstanceHost(string instanceIDOrAlias);
}
