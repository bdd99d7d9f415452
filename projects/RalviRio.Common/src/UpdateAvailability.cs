/// <summary>
/// Whether a newer version is available (the dashboard's update notice).
/// </summary>
public enum UpdateAvailability
{
	No = 0,
	NoUpdate = No,
	Yes = 1,
	ContractExtensionRequired = 2
}
