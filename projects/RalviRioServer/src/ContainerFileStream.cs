/*
 * Wraps one open container file for the shared pool in ContentFileSystem. It records which store
 * opened it, its container number as the pool key, a reference count and when it was last used.
 * Maintenance tells the pool whether the file has been idle long enough to be closed.
 */
using System;
using RalviRio.Storage;

internal sealed class ContainerFileStream : RalviRio.Common.IO.ContainerFile, IKeyed<long>, IDisposable
{
	private object owner;

	private long key;

	private DateTime lastAccessTimeUtc;

	private volatile int refCount;

	public object Owner => owner;

	public long Key => key;

	public DateTime LastAccessTimeUtc
	{
		get
		{
			return lastAccessTimeUtc;
		}
		set
		{
			lastAccessTimeUtc = value;
		}
	}

	public int RefCount
	{
		get
		{
			return refCount;
		}
		set
		{
			refCount = value;
		}
	}

	internal ContainerFileStream(ContentFileSystem owner, long key, string path, bool write)
		: base(path, write)
	{
		this.owner = owner;
		this.key = key;
	}

	public void Maintenance(out bool removeMe)
	{
		// Idle means more than 3600 seconds (one hour) since LastAccessTimeUtc; the difference is
		// truncated to whole seconds first.
		if ((int)(DateTime.UtcNow - LastAccessTimeUtc).TotalSeconds > 3600)
		{
			removeMe = true;
		}
		else
		{
			removeMe = false;
		}
	}

	bool IKeyed<long>.IsDisposed => IsDisposed;
}
