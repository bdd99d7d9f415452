using System;

/// <summary>
/// The telemetry settings kept in the master database's global properties: the telemetry version agreed to
/// (5 = enabled, 0 = disabled), when the telemetry was last gathered and where a copy of each report is saved.
/// </summary>
internal sealed class TelemetrySettings
{
	const string VersionProperty = "system.telemetry.version";
	const string LastRunProperty = "system.telemetry.lastRun";
	const string LogDirectoryProperty = "system.telemetry.logDirectory";

	readonly StoreProperties properties;

	public TelemetrySettings(StoreProperties properties)
	{
		this.properties = properties;
	}

	public int Version
	{
		get { return properties.ReadInt32(VersionProperty) ?? 0; }
		set { properties.Write(VersionProperty, value); }
	}

	public DateTime LastRun
	{
		get
		{
			string value = properties.ReadString(LastRunProperty);
			return value == null ? DateTime.MinValue : DateTimeSerializer.Deserialize(value);
		}
		set { properties.Write(LastRunProperty, DateTimeSerializer.Serialize(value)); }
	}

	public string LogDirectory => properties.ReadString(LogDirectoryProperty);
}
