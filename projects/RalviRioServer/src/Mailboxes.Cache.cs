/*
 * Caches mailbox entries as in-memory streams keyed by string, with every access under a lock on
 * the instance. Reads and writes both copy the stream, so the cache and its callers never share a
 * stream object; touching is switched off.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RalviRio.Core;

internal sealed class MailboxEntryCache : CacheBase
{
    private Dictionary<string, MSMemoryStream> _dict = new Dictionary<string, MSMemoryStream>();

    /// <summary>
    /// Rewinds the source, so its position changes as a side effect. The copy is returned
    /// positioned at its start.
    /// </summary>
    private static MSMemoryStream CloneMemoryStream(MSMemoryStream stream)
    {
        MSMemoryStream clone = new MSMemoryStream(stream.Length);
        stream.Seek(0, SeekOrigin.Begin);
        StreamUtil.CopyToEnd(stream, clone);
        clone.Seek(0, SeekOrigin.Begin);
        return clone;
    }

    public bool TryReadEntry(string key, out MSMemoryStream stream, out DateTime lastWriteTimeUtc)
    {
        lock (this)
        {
            if (_dict.TryGetValue(key, out MSMemoryStream orig))
            {
                Logger.Info("Mailbox cache entry $ found.", key);
                stream = CloneMemoryStream(orig);
                // The reported time is the moment of the read, not when the entry was written.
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
            // The replaced stream is disposed because the cache owns its copies.
            if (_dict.TryGetValue(key, out MSMemoryStream orig))
            {
                _dict.Remove(key);
                orig.Dispose();
            }
            _dict[key] = CloneMemoryStream(stream);
            Logger.Info("Mailbox cache entry $ written.", key);
        }
    }

    /// <summary>
    /// Always false, so callers never refresh entries by touching them.
    /// </summary>
    public bool ShouldTouch(DateTime lastWriteTimeUtc)
    {
        return false;
    }

    public bool TouchEntryMayCollide(string key)
    {
        return false;
    }

    public MailboxEntryCache()
    {
    }
}
