/*
 * Keeps one sorted result set per user and cache ID in a dictionary and routes every lookup, slice
 * read, re-sort, removal and disposal through it. All dictionary access and all calls into the
 * items run under sortLock, so two callers never seek or read one item's stream at the same time
 * through the manager. Entries expire five minutes after their last use, but expired entries are
 * only swept when a new result set is added. Disposing the manager disposes every item, which
 * closes and deletes their temporary files.
 */
using az = RalviRio.Localization.TranslationBroker;

namespace RalviRio.Storage.SearchResultCache
{
    using RalviRio.Common.Types;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public sealed class SearchResultCacheManager : IDisposable
    {
        /// <summary>
        /// One lock guards both the dictionary and the items it holds, since neither the Dictionary
        /// nor the items synchronize themselves.
        /// </summary>
        private object sortLock = new object();

        private Dictionary<SearchResultCacheKey, SearchResultCacheItem> cache;

        public SearchResultCacheManager()
        {
            cache = new Dictionary<SearchResultCacheKey, SearchResultCacheItem>();
        }

        public void DeleteAllResults()
        {
            lock (sortLock)
            {
                // Copied before Clear so every item can still be reached for disposal after the
                // dictionary is emptied.
                List<SearchResultCacheItem> objectsToDispose = new List<SearchResultCacheItem>(cache.Values);
                cache.Clear();
                foreach (SearchResultCacheItem objectToDispose in objectsToDispose)
                {
                    objectToDispose.Dispose();
                }
            }
        }

        private void CleanupCacheItems()
        {
            lock (sortLock)
            {
                // ToArray collects the expired entries first, because removing from the dictionary
                // while the Where query is still enumerating it would throw
                // InvalidOperationException. An entry last used at time t has ValidUntil t plus
                // five minutes and is removed by any sweep after that.
                KeyValuePair<SearchResultCacheKey, SearchResultCacheItem>[] keysToRemove = cache.Where(l => l.Value.ValidUntil < DateTime.UtcNow).ToArray();
                foreach (KeyValuePair<SearchResultCacheKey, SearchResultCacheItem> keyToRemove in keysToRemove)
                {
                    cache.Remove(keyToRemove.Key);
                    keyToRemove.Value.Dispose();
                }
            }
        }

        /// <summary>
        /// Keeps a result set alive without reading it: a hit pushes its expiry to five minutes
        /// from now.
        /// </summary>
        public bool VerifyCacheItemExistsAndUpdateLifetime(string userName, string cacheID)
        {
            lock (sortLock)
            {
                SearchResultCacheKey cacheKey = new SearchResultCacheKey(userName, cacheID);
                if (cache.ContainsKey(cacheKey))
                {
                    cache[cacheKey].ResetLifetime();
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Returns false only when no usable entry exists for the pair. Otherwise the item re-sorts
        /// if sortCriteria differs from its current order and then reads the slice. An invalid
        /// sortCriteria throws from the item instead of returning false.
        /// </summary>
        public bool TryGetCachedResultSortedSlice(string userName, string cacheID, int? skip, int? take, string sortCriteria, out SearchResultItemCollection results)
        {
            lock (sortLock)
            {
                results = null;
                SearchResultCacheKey cacheKey = new SearchResultCacheKey(userName, cacheID);
                if (cache.ContainsKey(cacheKey))
                {
                    SearchResultCacheItem cacheItem = cache[cacheKey];
                    if (cacheItem != null)
                    {
                        results = cacheItem.GetCachedResultSortedSlice(skip, take, sortCriteria);
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Same as the nullable overload but takes a long take, passed on to the item overload with
        /// the matching parameter types.
        /// </summary>
        public bool TryGetCachedResultSortedSlice(string userName, string cacheID, int skip, long take, string sortCriteria, out SearchResultItemCollection results)
        {
            lock (sortLock)
            {
                results = null;
                SearchResultCacheKey cacheKey = new SearchResultCacheKey(userName, cacheID);
                if (cache.ContainsKey(cacheKey))
                {
                    SearchResultCacheItem cacheItem = cache[cacheKey];
                    if (cacheItem != null)
                    {
                        results = cacheItem.GetCachedResultSortedSlice(skip, take, sortCriteria);
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Copies the results into a fresh collection with the same MessageCount, because the cache
        /// item sorts the collection it receives in place.
        /// </summary>
        public void AddToCache(string userName, string cacheID, SearchResultsOutput searchResults, string sortOrder)
        {
            SearchResultItemCollection setToAdd = new SearchResultItemCollection();
            foreach (SearchResultItem searchResult in searchResults)
            {
                setToAdd.Add(searchResult);
            }
            setToAdd.MessageCount = searchResults.MessageCount;
            AddToCache(userName, cacheID, sortOrder, setToAdd);
        }

        private void AddToCache(string userName, string cacheID, string sortOrder, SearchResultItemCollection searchResults)
        {
            lock (sortLock)
            {
                // Dictionary.Add throws ArgumentException if this user already has an entry with
                // the same cache ID, so that entry has to be cleared with TryClearCachedResults
                // before the ID is reused.
                cache.Add(new SearchResultCacheKey(userName, cacheID), new SearchResultCacheItem(sortOrder, searchResults));
            }
            // Runs after the lock is released, and this is the only place expired entries are
            // swept.
            CleanupCacheItems();
        }

        public bool TryClearCachedResults(string userName, string cacheID)
        {
            lock (sortLock)
            {
                SearchResultCacheKey cacheKey = new SearchResultCacheKey(userName, cacheID);
                if (cache.ContainsKey(cacheKey))
                {
                    SearchResultCacheItem keyHandle = cache[cacheKey];
                    cache.Remove(cacheKey);
                    if (keyHandle != null)
                    {
                        keyHandle.Dispose();
                    }
                    // Returns true for any existing key, including one whose value was null.
                    return true;
                }
                return false;
            }
        }

        public bool TryRemoveCachedResults(string userName, string cacheID, MessageIdentifier[] messageIdentifiers)
        {
            lock (sortLock)
            {
                SearchResultCacheKey cacheKey = new SearchResultCacheKey(userName, cacheID);
                if (cache.ContainsKey(cacheKey))
                {
                    // False here means the entry exists but none of the identifiers matched a
                    // cached message.
                    return cache[cacheKey].TryRemoveItemsFromCache(messageIdentifiers);
                }
            }
            return false;
        }

        public void Dispose()
        {
            DeleteAllResults();
        }
    }
}
