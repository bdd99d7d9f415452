using System;
using System.Collections.Generic;

/// <summary>
///   Keeps opened objects (IKeyed) for reuse by their owner and key. Acquire returns the open object of that owner
///   and key, or opens one with the given function (none: returns null); Release hands it back. Objects nobody uses
///   are disposed when their Maintenance says so or, the oldest first, when more than maxIdle of them are kept.
/// </summary>
internal sealed class ObjectPool<TKey, T> where T : class, IKeyed<TKey>
{
	private readonly int maxIdle;
	private readonly List<T> objects = new List<T>();

	public ObjectPool(int maxIdle)
	{
		this.maxIdle = maxIdle;
	}

	public T Acquire(object owner, TKey key, Func<TKey, T> open)
	{
		lock (objects)
		{
			T obj = objects.Find(o => o.Owner == owner && EqualityComparer<TKey>.Default.Equals(o.Key, key));
			if (obj != null && obj.IsDisposed)
			{
				objects.Remove(obj);
				obj = null;
			}
			if (obj == null)
			{
				if (open == null)
				{
					return null;
				}
				obj = open(key);
				objects.Add(obj);
			}
			obj.RefCount++;
			obj.LastAccessTimeUtc = DateTime.UtcNow;
			return obj;
		}
	}

	public void Release(T obj)
	{
		List<T> toDispose = new List<T>();
		lock (objects)
		{
			obj.RefCount--;
			obj.LastAccessTimeUtc = DateTime.UtcNow;

			List<T> idle = objects.FindAll(o => o.RefCount <= 0);
			foreach (T o in idle)
			{
				bool removeMe;
				o.Maintenance(out removeMe);
				if (removeMe || o.IsDisposed)
				{
					toDispose.Add(o);
				}
			}
			idle.RemoveAll(toDispose.Contains);
			idle.Sort((a, b) => a.LastAccessTimeUtc.CompareTo(b.LastAccessTimeUtc));
			for (int i = 0; i < idle.Count - maxIdle; i++)
			{
				toDispose.Add(idle[i]);
			}
			objects.RemoveAll(toDispose.Contains);
		}
		foreach (T o in toDispose)
		{
			DisposeIt(o);
		}
	}

	public void RemoveObjectsOfOwner(object owner)
	{
		List<T> removed;
		lock (objects)
		{
			removed = objects.FindAll(o => o.Owner == owner);
			objects.RemoveAll(o => o.Owner == owner);
		}
		foreach (T o in removed)
		{
			DisposeIt(o);
		}
	}

	private static void DisposeIt(T obj)
	{
		try
		{
			if (!obj.IsDisposed)
			{
				obj.Dispose();
			}
		}
		catch (Exception ex)
		{
			Logger.Exception("ObjectPool.Dispose", ex);
		}
	}
}
