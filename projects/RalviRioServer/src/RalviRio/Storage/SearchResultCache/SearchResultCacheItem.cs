/*
 * Holds one result set in a delete-on-close temporary file, serialized in the order named by the
 * current sort criteria. Every access rewinds the stream, deserializes either the whole set or a
 * skip/take slice, and pushes expiry five minutes ahead. Changing the sort order or removing
 * messages loads the whole set, edits it in memory and writes it to a new temp file through
 * StoreNewCache, which then closes and so deletes the old one. The stream position is shared state
 * with no locking here, so callers serialize access themselves.
 */
using az = RalviRio.Localization.TranslationBroker;

namespace RalviRio.Storage.SearchResultCache
{
    using RalviRio.Common.Types;
    using RalviRio.Core;
    using Newtonsoft.Json;
    using System;
    using System.IO;

    public sealed class SearchResultCacheItem : IDisposable
    {
        private string _sortCriteria;

        private Stream _cache;

        private DateTime _validUntil;

        public DateTime ValidUntil
        {
            get
            {
                return _validUntil;
            }
            set
            {
                _validUntil = value;
            }
        }

        public string SortCriteria
        {
            get
            {
                return _sortCriteria;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(SortCriteria));
                }
                // Both checks run before anything changes, so a rejected value leaves the current
                // order, file and lifetime untouched.
                if (!StringComparers.SortOrder.IsValid(value))
                {
                    throw new ArgumentOutOfRangeException(nameof(SortCriteria));
                }
                ResetLifetime();
                // Setting the same criteria only extends the lifetime. A different one costs a
                // full read, sort and rewrite.
                if (value != _sortCriteria)
                {
                    _cache.Seek(0, SeekOrigin.Begin);
                    // Passing no skip or take yields the collection that is then sorted and stored
                    // as a whole.
                    SearchResultItemCollection coll = SearchResultItemCollection.CreateFromSerializationStream(new BinaryReader(_cache), null, null);
                    Comparison<SearchResultItem> comparer = StringComparers.SortOrder.Comparison(value);
                    coll.Sort(comparer);
                    StoreNewCache(coll);
                    _sortCriteria = value;
                }
            }
        }

        public SearchResultCacheItem(string sortOrder, SearchResultItemCollection data)
        {
            if (sortOrder == null)
            {
                throw new ArgumentNullException(az.Get(az.Util.CommonString, 200043));
            }
            if (!StringComparers.SortOrder.IsValid(sortOrder))
            {
                throw new ArgumentOutOfRangeException(az.Get(az.Util.CommonString, 200043));
            }
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }
            _sortCriteria = sortOrder;
            Comparison<SearchResultItem> comparer = StringComparers.SortOrder.Comparison(sortOrder);
            // Sorts the caller's collection in place before storing it, so the file matches
            // _sortCriteria from the start.
            data.Sort(comparer);
            StoreNewCache(data);
            ResetLifetime();
        }

        public SearchResultItemCollection GetCachedResultSortedSlice(int? skip, int? take, string sortCriteria)
        {
            ResetLifetime();
            // Re-sorts and rewrites only if sortCriteria differs, and throws for null or invalid
            // values before any read.
            SortCriteria = sortCriteria;
            _cache.Seek(0, SeekOrigin.Begin);
            // The slice is read after any re-sort, so skip and take count positions in the new
            // order.
            return SearchResultItemCollection.CreateFromSerializationStream(new BinaryReader(_cache), skip, take);
        }

        public SearchResultItemCollection GetCachedResultSortedSlice(int skip, long take, string sortCriteria)
        {
            ResetLifetime();
            SortCriteria = sortCriteria;
            _cache.Seek(0, SeekOrigin.Begin);
            return SearchResultItemCollection.CreateFromSerializationStream(new BinaryReader(_cache), skip, take);
        }

        private void StoreNewCache(SearchResultItemCollection contentToSave)
        {
            Stream oldCache = null;
            if (_cache != null)
            {
                oldCache = _cache;
            }
            // The path is built from a localized format string and MSTemp.GetTempFileName().
            // CreateNew makes the open fail rather than reuse an existing file.
            string tempFile = string.Format(az.Get(az.Util.CommonString, 200047), MSTemp.GetTempFileName());
            // DeleteOnClose ties the file's lifetime to this stream, so closing or disposing it
            // deletes the data.
            Stream newCache = new FileStream(tempFile, System.IO.FileMode.CreateNew, FileAccess.ReadWrite, FileShare.ReadWrite, 4096, FileOptions.DeleteOnClose);
            try
            {
                contentToSave.WriteToSerializationStream(new BinaryWriter(newCache));
                newCache.Flush();
                newCache.Seek(0, SeekOrigin.Begin);
            }
            catch
            {
                newCache.Dispose();
                throw;
            }
            _cache = newCache;
            // The old stream is closed only after the new file holds the data, and closing it
            // deletes the old temp file.
            if (oldCache != null)
            {
                oldCache.Close();
                WW.DisposeIfPossible(ref oldCache);
            }
        }

        public bool TryRemoveItemFromCache(int gid, long mid)
        {
            ResetLifetime();
            _cache.Seek(0, SeekOrigin.Begin);
            SearchResultItemCollection coll = SearchResultItemCollection.CreateFromSerializationStream(new BinaryReader(_cache), null, null);
            _cache.Seek(0, SeekOrigin.Begin);
            // The file is rewritten only when something was removed; otherwise it stays as it was.
            if (coll.RemoveItem(gid, mid))
            {
                StoreNewCache(coll);
                return true;
            }
            return false;
        }

        public bool TryRemoveItemsFromCache(MessageIdentifier[] messageIdentifiers)
        {
            ResetLifetime();
            // Becomes true once any identifier matches. With [a, b] where only b is cached, b is
            // removed and a single rewrite stores the result. An empty array returns false without
            // writing.
            bool success = false;
            _cache.Seek(0, SeekOrigin.Begin);
            SearchResultItemCollection coll = SearchResultItemCollection.CreateFromSerializationStream(new BinaryReader(_cache), null, null);
            _cache.Seek(0, SeekOrigin.Begin);
            foreach (MessageIdentifier messageIdentifier in messageIdentifiers)
            {
                if (coll.RemoveItem(messageIdentifier.Gid, messageIdentifier.Mid))
                {
                    success = true;
                }
            }
            if (success)
            {
                StoreNewCache(coll);
                return true;
            }
            return false;
        }

        public void ResetLifetime()
        {
            // 300000 ms is five minutes, and the manager drops items whose ValidUntil lies before
            // UtcNow.
            ValidUntil = DateTime.UtcNow.AddMilliseconds(300000);
        }

        public void Dispose()
        {
            // Closing deletes the temp file through DeleteOnClose, so the item cannot be read
            // afterwards.
            _cache.Close();
            WW.DisposeIfPossible(ref _cache);
        }
    }
}
