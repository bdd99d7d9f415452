/*
 * Keeps mailbox cache entries in memory as private stream copies keyed by string, with every read
 * and write done under a lock on the instance. WriteEntry stores a copy of the caller's stream,
 * and TryReadEntry hands back a fresh copy, so callers never share a stream with the dictionary.
 */
using System;
using System.Collections.Generic;

using RalviRio.Core;

internal sealed class MailboxCache2 : MailboxCache
{
	/// <summary>
	/// Owns every stream it holds; a replaced entry's stream is disposed in WriteEntry.
	/// </summary>
	private Dictionary<string, MSMemoryStream> _dict = new Dictionary<string, MSMemoryStream>();

	public MailboxCache2() { }

	private static MSMemoryStream CloneMemoryStream(MSMemoryStream stream)
	{
		MSMemoryStream clone = new MSMemoryStream(stream.Length);
		// Rewinding the source copies all of it whatever its current position, but leaves the
		// source's position moved.
		stream.Seek(0, System.IO.SeekOrigin.Begin);
		StreamCopier.CopyToEnd(stream, clone);
		// The copy starts at position zero so the caller can read it straight away.
		clone.Seek(0, System.IO.SeekOrigin.Begin);
		return clone;
	}

	public bool TryReadEntry(string key, out MSMemoryStream stream, out DateTime lastWriteTimeUtc)
	{
		lock (this)
		{
			MSMemoryStream memoryStream;
			if (this._dict.TryGetValue(key, out memoryStream))
			{
				Logger.Info("Mailbox cache entry $ found.", key);
				stream = CloneMemoryStream(memoryStream);
				// A hit reports the current time as the write time, so a found entry always looks
				// just written.
				lastWriteTimeUtc = DateTime.UtcNow;
				return true;
			}
			else
			{
				Logger.Info("Mailbox cache entry $ NOT found.", key);
				stream = null;
				lastWriteTimeUtc = default(DateTime);
				return false;
			}
		}
	}

	public void WriteEntry(string key, MSMemoryStream stream)
	{
		lock (this)
		{
			MSMemoryStream oldValue;
			if (this._dict.TryGetValue(key, out oldValue))
			{
				this._dict.Remove(key);
				// The old stream is disposed only after it is out of the dictionary, so no lookup
				// can return a disposed stream.
				oldValue.Dispose();
			}
			this._dict[key] = CloneMemoryStream(stream);
			Logger.Info("Mailbox cache entry $ written.", key);
		}
	}

	public bool ShouldTouch(DateTime lastWriteTimeUtc)
	{
		// Our cache entries do not expire, so there is no need to "touch" them.
		return false;
	}

	public bool TouchEntryMayCollide(string key)
	{
		return false;
	}
}
