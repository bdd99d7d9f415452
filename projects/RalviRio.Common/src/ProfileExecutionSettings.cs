using System;

/// <summary>
/// How a server-side profile runs (a stored profile's ServerSideExecution, serialized): on request only, or
/// automatically again and again with a pause (seconds) between runs, optionally only inside a daily maintenance
/// window. The client calls it ServerSideExecution2.
/// </summary>
public sealed class ProfileExecutionSettings
{
	private const string KeyAutomatic = "automatic";
	private const string KeyAutomaticPauseBetweenExecutions = "automaticPauseBetweenExecutions";
	private const string KeyAutomaticMaintenanceWindows = "automaticMaintenanceWindows";

	public ProfileExecutionSettings(bool automatic, int? automaticPauseBetweenExecutions, MaintenanceWindows automaticMaintenanceWindows)
	{
		Automatic = automatic;
		AutomaticPauseBetweenExecutions = automaticPauseBetweenExecutions;
		AutomaticMaintenanceWindows = automaticMaintenanceWindows;
	}

	public bool Automatic { get; }

	public int? AutomaticPauseBetweenExecutions { get; }

	public MaintenanceWindows AutomaticMaintenanceWindows { get; }

	public static ProfileExecutionSettings CreateManual()
	{
		return new ProfileExecutionSettings(false, null, null);
	}

	/// <summary>
	/// Whether an automatic profile may run now: always without a maintenance window, else only inside it.
	/// </summary>
	public bool GetEffectiveAutomaticExecutionEnabled()
	{
		return Automatic && (AutomaticMaintenanceWindows == null || AutomaticMaintenanceWindows.Contains(DateTime.Now.TimeOfDay));
	}

	public string Serialize()
	{
		var properties = new PropertyBag();
		properties.Write(KeyAutomatic, Automatic);
		properties.Write(KeyAutomaticPauseBetweenExecutions, AutomaticPauseBetweenExecutions);
		properties.Write(KeyAutomaticMaintenanceWindows, AutomaticMaintenanceWindows?.ToString());
		return properties.Serialize();
	}

	public static ProfileExecutionSettings Deserialize(string serialized)
	{
		PropertyBag properties = PropertyBag.Deserialize(serialized);
		string windows = properties.ReadString(KeyAutomaticMaintenanceWindows);
		return new ProfileExecutionSettings(
			properties.ReadBoolean(KeyAutomatic) ?? false,
			properties.ReadInt32(KeyAutomaticPauseBetweenExecutions),
			windows == null ? null : MaintenanceWindows.Parse(windows));
	}
}
