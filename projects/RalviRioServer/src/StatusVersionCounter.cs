/*
 * The version of a status that changes (ServerWorker): each change increments it, and a reader can
 * wait, up to a time limit, until the version differs from the one it last saw.
 */
using System.Threading;

internal sealed class StatusVersionCounter
{
	private readonly object _syncObj = new object();
	private long _version;

	public long Version
	{
		get
		{
			lock (_syncObj)
			{
				return _version;
			}
		}
	}

	public void Increment()
	{
		lock (_syncObj)
		{
			_version++;
			Monitor.PulseAll(_syncObj);
		}
	}

	/// <summary>
	/// Returns at once when the version differs from fromVersion, else when it changes or the time is up.
	/// </summary>
	public void WaitForVersionChange(long fromVersion, int millisecondsTimeout)
	{
		lock (_syncObj)
		{
			if (_version == fromVersion && millisecondsTimeout > 0)
			{
				Monitor.Wait(_syncObj, millisecondsTimeout);
			}
		}
	}
}
