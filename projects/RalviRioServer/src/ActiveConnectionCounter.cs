/*
 * Keeps a performance counter equal to the collection's item count. Every insert, removal or clear
 * goes through these Collection<T> overrides, which set the counter's raw value after the base
 * change.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;

/// <summary>
/// The open connections to one database, whose number a performance counter shows.
/// </summary>
internal sealed class ActiveConnectionCounter<T> : Collection<T>
{
	private readonly PerformanceCounter counter;

	public ActiveConnectionCounter(string category, string counterName, string counterHelp, string instance)
	{
		// The category and its NumberOfItems64 counter are created before the counter is opened
		// for this instance.
		PerformanceCounterConfig.InitializeCategory(category, new[] { new CounterCreationData(counterName, counterHelp, PerformanceCounterType.NumberOfItems64) }, instance);
		counter = PerformanceCounterConfig.InitializeCounter(category, counterName, instance);
	}

	protected override void InsertItem(int index, T item)
	{
		base.InsertItem(index, item);
		counter.RawValue = Count;
	}

	protected override void RemoveItem(int index)
	{
		base.RemoveItem(index);
		counter.RawValue = Count;
	}

	protected override void ClearItems()
	{
		base.ClearItems();
		counter.RawValue = 0;
	}
}
