/*
 * Stores ResultCacheEntry objects keyed by user name and cache ID, guarding the dictionary with
 * one lock object. Callers write a search result once, then page through it, look up single
 * messages, remove messages or keep it alive by key, and each of these calls refreshes the entry's
 * expiry. Expired entries are evicted only when a new entry is added. An entry is always removed
 * from the dictionary before it is disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalviRio.Common.Types;
using RalviRio.Core;
using CacheKey = RalviRio.Storage.SearchResultCache.SearchResultCacheKey;

sealed class SearchResultCache : IDisposable
{
    private Dictionary<CacheKey, ResultCacheEntry> cache;
    private object _syncObj = new object();

    public SearchResultCache()
    {
        cache = new Dictionary<CacheKey, ResultCacheEntry>();
    }

    public void ClearAll()
    {
        lock (_syncObj)
        {
            // The values are copied out first because Clear empties the collection being
            // enumerated; disposal then closes each entry's file.
            ResultCacheEntry[] entries = new List<ResultCacheEntry>(cache.Values).ToArray();
            cache.Clear();
            foreach (var entry in entries)
                entry.Dispose();
        }
    }

    /// <summary>
    /// An entry is evicted only if its ValidUntil is strictly earlier than now, that is, if it went
    /// untouched for more than five minutes.
    /// </summary>
    private void InternalCleanup()
    {
        lock (_syncObj)
        {
            // create a copy so changes to the source remain unchanged when
            // enumerating the destination list
            var invalidEntries
                = cache.Where(f => f.Value.ValidUntil < DateTime.UtcNow)
                    .ToArray();
            foreach (var kvp in invalidEntries)
            {
                cache.Remove(kvp.Key);
                kvp.Value.Dispose();
            }
        }
    }

    public bool KeepAliveResultCacheEntry(string userName, string cacheID)
    {
        lock (_syncObj)
        {
            CacheKey id = new CacheKey(userName, cacheID);
            if (cache.ContainsKey(id))
            {
                cache[id].Touch();
                return true;
            }

            return false;
        }
    }

    public bool GetSearchResultCacheEntry
    (
        string userName, string cacheID, int? messageIndexStart, int? messageCount, string sortCriteria, out SearchResultList data
    )
    {
        lock (_syncObj)
        {
            data = null;
            CacheKey id = new CacheKey(userName, cacheID);
            if (cache.ContainsKey(id))
            {
                ResultCacheEntry entry = cache[id];
                if (entry != null)
                {
                    // Reading through the entry may re-sort and rewrite its file when sortCriteria
                    // changes, and this happens while the lock is held, so other cache calls wait
                    // for it.
                    data = entry.GetSearchResultCacheEntry
                    (
                        messageIndexStart, messageCount, sortCriteria
                    );
                    return true;
                }
            }

            return false;
        }
    }

    public bool FindSearchResultCacheEntry
    (
        string userName, string cacheID, int gid, long mid, string sortCriteria, out SearchResultList data
    )
    {
        lock (_syncObj)
        {
            data = null;
            CacheKey id = new CacheKey(userName, cacheID);
            if (cache.ContainsKey(id))
            {
                ResultCacheEntry entry = cache[id];
                if (entry != null)
                {
                    data = entry.FindSearchResultCacheEntry(gid, mid, sortCriteria);
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Copies the result's items and total MessageCount into a new list; sorting by sortCriteria
    /// happens when the entry is built.
    /// </summary>
    public void WriteSearchResultToResultCache(string userName, string cacheID, SearchResult2 result, string sortCriteria)
    {
        SearchResultList data = new SearchResultList();
        foreach (SearchResultItem item in result)
            data.Add(item);

        data.MessageCount = result.MessageCount;

        SetSearchResultCacheEntry(userName, cacheID, sortCriteria, data);
    }

    private void SetSearchResultCacheEntry
    (
        string userName,
        string cacheID,
        string sortCriteria,
        SearchResultList data
    )
    {
        lock (_syncObj)
        {
            // Dictionary.Add throws ArgumentException if this user already has an entry with the
            // same cache ID, and the existing entry stays in place.
            cache.Add(new CacheKey(userName, cacheID), new ResultCacheEntry(sortCriteria, data));
        }

        // Cleanup runs after the lock is released and then takes it again; the new entry has just
        // been touched, so it is not among the expired ones.
        InternalCleanup();
    }

    public bool DeleteSearchResultCacheEntry(string userName, string cacheID)
    {
        lock (_syncObj)
        {
            CacheKey id = new CacheKey(userName, cacheID);
            if (cache.ContainsKey(id))
            {
                ResultCacheEntry entry = cache[id];
                cache.Remove(id);

                if (entry != null)
                    entry.Dispose();

                return true;
            }

            return false;
        }
    }

    public bool RemoveMessagesFromSearchResultCacheEntry(string userName, string cacheID, MessageIdentifier[] messageList)
    {
        lock (_syncObj)
        {
            CacheKey id = new CacheKey(userName, cacheID);
            if (cache.ContainsKey(id))
            {
                // Returns false both for an unknown key and for a known entry that holds none of
                // the listed messages.
                return cache[id].RemoveMessages(messageList);
            }

            return false;
        }
    }

    public void Dispose()
    {
        ClearAll();
    }
}
