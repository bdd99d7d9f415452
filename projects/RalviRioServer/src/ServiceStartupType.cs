/// <summary>
/// Service startup types Disabled, Manual and Automatic, with lowercase XmlValue names.
/// </summary>
internal enum ServiceStartupType
{
	[XmlValue("disabled")]
	Disabled = 0,
	[XmlValue("manual")]
	Manual = 1,
	[XmlValue("automatic")]
	Automatic = 2,
}
