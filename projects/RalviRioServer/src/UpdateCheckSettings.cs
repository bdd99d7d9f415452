/// <summary>
/// Whether the server looks for new versions (the heartbeat's online update check), kept in the master database's
/// global properties, and the latest version the administrators were told about.
/// </summary>
internal sealed class UpdateCheckSettings
{
	const string EnabledProperty = "system.updateCheck.enabled";
	const string LatestVersionProperty = "system.updateCheck.latestVersion";

	readonly StoreProperties properties;

	public UpdateCheckSettings(StoreProperties properties)
	{
		this.properties = properties;
	}

	public bool? Enabled
	{
		get { return properties.ReadBoolean(EnabledProperty); }
		set { properties.Write(EnabledProperty, value); }
	}

	public string LatestVersion
	{
		get { return properties.ReadString(LatestVersionProperty); }
		set { properties.Write(LatestVersionProperty, value); }
	}
}

/// <summary>
/// Whether the server fetches renewed licences (the heartbeat's licence update check); on unless switched off.
/// </summary>
internal sealed class LicenseUpdateCheckSettings
{
	const string EnabledProperty = "system.licenseUpdateCheck.enabled";

	readonly StoreProperties properties;

	public LicenseUpdateCheckSettings(StoreProperties properties)
	{
		this.properties = properties;
	}

	public bool Enabled
	{
		get { return properties.ReadBoolean(EnabledProperty) != false; }
		set { properties.Write(EnabledProperty, value); }
	}
}
