/// <summary>
/// Server roles with camelCase XmlValue names, numbered 0 to 2.
/// </summary>
internal enum ServerRole
{
	[XmlValue("managementServer")]
	ManagementServer = 0,
	[XmlValue("instanceHost")]
	InstanceHost = 1,
	[XmlValue("clientAccessServer")]
	ClientAccessServer = 2,
}
