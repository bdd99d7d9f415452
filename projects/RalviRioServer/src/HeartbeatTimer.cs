using System;
using System.Threading;

/// <summary>
/// Calls the store's heartbeat periodically, one call at a time: the next period starts when a call has returned.
/// </summary>
internal sealed class HeartbeatTimer : IDisposable
{
	readonly TimerCallback callback;
	readonly object state;
	readonly int period;
	readonly object sync = new object();
	Timer timer;

	public HeartbeatTimer(TimerCallback callback, object state, int period)
	{
		this.callback = callback;
		this.state = state;
		this.period = period;
		timer = new Timer(Tick, null, period, Timeout.Infinite);
	}

	void Tick(object unused)
	{
		try
		{
			callback(state);
		}
		finally
		{
			lock (sync)
			{
				timer?.Change(period, Timeout.Infinite);
			}
		}
	}

	public void Dispose()
	{
		lock (sync)
		{
			DisposeHelper.DisposeAndNull(ref timer);
		}
	}
}
