/// <summary>
/// Byte-sized tags for the three TCP services, named like the ServicePorts TCP constants.
/// </summary>
internal enum TcpServiceKind : byte
{
	ManagementServerTcp = 0,
	InstanceHostTcp = 1,
	ClientAccessServerTcp = 2,
}
