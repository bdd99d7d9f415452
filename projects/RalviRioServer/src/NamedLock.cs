using System;
using System.Collections.Generic;
using System.Threading;

/// <summary>
/// A reader/writer lock known by its name: every instance made with the same name shares one lock, so the
/// several objects that open one store or one search index exclude each other. Acquire takes it shared or
/// exclusive and throws a <see cref="TimeoutException"/> naming the lock and the caller when it can't in time.
/// </summary>
internal sealed class NamedLock : IDisposable
{
	sealed class SharedLock
	{
		public ReaderWriterLockSlim Lock;
		public int References;
	}

	static readonly Dictionary<string, SharedLock> locks = new Dictionary<string, SharedLock>(StringComparer.Ordinal);

	readonly string name;
	SharedLock shared;

	/// <param name="name">The name the lock is shared under.</param>
	/// <param name="recursive">Whether a thread that holds the lock may take it again.</param>
	public NamedLock(string name, bool recursive)
	{
		if (name == null)
		{
			throw new ArgumentNullException("name");
		}
		this.name = name;
		lock (locks)
		{
			if (!locks.TryGetValue(name, out shared))
			{
				shared = new SharedLock { Lock = new ReaderWriterLockSlim(recursive ? LockRecursionPolicy.SupportsRecursion : LockRecursionPolicy.NoRecursion) };
				locks.Add(name, shared);
			}
			shared.References++;
		}
	}

	public string Name => name;

	public IDisposable Acquire(bool exclusive, int timeout)
	{
		return Acquire(exclusive, timeout, false, false, null);
	}

	public IDisposable Acquire(bool exclusive, int timeout, bool upgradeable, bool longRunning)
	{
		return Acquire(exclusive, timeout, upgradeable, longRunning, null);
	}

	/// <summary>
	/// Takes the lock, exclusive for writers and shared for readers; the result releases it when disposed.
	/// upgradeable takes a shared lock that may later be taken exclusive by the same thread; longRunning
	/// marks maintenance work (compacting, rebuilding) that holds the lock for long.
	/// </summary>
	public IDisposable Acquire(bool exclusive, int timeout, bool upgradeable, bool longRunning, string context)
	{
		ReaderWriterLockSlim rw = shared.Lock;
		bool taken;
		if (exclusive)
		{
			taken = rw.TryEnterWriteLock(timeout);
		}
		else if (upgradeable)
		{
			taken = rw.TryEnterUpgradeableReadLock(timeout);
		}
		else
		{
			taken = rw.TryEnterReadLock(timeout);
		}
		if (!taken)
		{
			throw new TimeoutException(string.Format("Timeout acquiring the {0} lock '{1}'{2}.", exclusive ? "exclusive" : "shared", name, context == null ? "" : " for " + context));
		}
		return new Holder(rw, exclusive, upgradeable);
	}

	sealed class Holder : IDisposable
	{
		ReaderWriterLockSlim rw;
		readonly bool exclusive;
		readonly bool upgradeable;

		public Holder(ReaderWriterLockSlim rw, bool exclusive, bool upgradeable)
		{
			this.rw = rw;
			this.exclusive = exclusive;
			this.upgradeable = upgradeable;
		}

		public void Dispose()
		{
			ReaderWriterLockSlim held = Interlocked.Exchange(ref rw, null);
			if (held == null)
			{
				return;
			}
			if (exclusive)
			{
				held.ExitWriteLock();
			}
			else if (upgradeable)
			{
				held.ExitUpgradeableReadLock();
			}
			else
			{
				held.ExitReadLock();
			}
		}
	}

	public void Dispose()
	{
		lock (locks)
		{
			if (shared != null && --shared.References == 0)
			{
				locks.Remove(name);
				shared.Lock.Dispose();
			}
			shared = null;
		}
	}
}
