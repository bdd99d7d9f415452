using System;
using System.Diagnostics;

/// <summary>
/// The server's Windows performance counters: whether they are kept, their categories and how a category and
/// its counters are set up for one instance (a database file).
/// </summary>
internal static class PerformanceCounterConfig
{
	public const string FirebirdCategory = "RalviRio Firebird";

	public const string FirebirdConnectionsCategory = "RalviRio Firebird Connections";

	/// <summary>
	/// The longest instance name Windows accepts for a performance counter.
	/// </summary>
	public const int MaximumInstanceNameLength = 127;

	/// <summary>
	/// Performance counters exist on Windows only.
	/// </summary>
	public static bool DoPerformanceCounting()
	{
		return Environment.OSVersion.Platform == PlatformID.Win32NT;
	}

	public static void InitializeCategory(string category, CounterCreationData[] counters, string instance)
	{
		if (!PerformanceCounterCategory.Exists(category))
		{
			PerformanceCounterCategory.Create(category, category, PerformanceCounterCategoryType.MultiInstance, new CounterCreationDataCollection(counters));
		}
	}

	public static PerformanceCounter InitializeCounter(string category, string counter, string instance)
	{
		return new PerformanceCounter(category, counter, instance, false) { RawValue = 0 };
	}
}
