/*
 * Identifies one cached result set by user name and cache ID, with value equality so that two
 * separately built keys find the same dictionary entry.
 */
namespace RalviRio.Storage.SearchResultCache
{
    public struct SearchResultCacheKey
    {
        private string _userName;
        private string _cacheID;

        public string UserName
        {
            get
            {
                return _userName;
            }
            private set
            {
                _userName = value;
            }
        }

        public string CacheID
        {
            get
            {
                return _cacheID;
            }
            private set
            {
                _cacheID = value;
            }
        }

        public SearchResultCacheKey(string userName, string cacheID)
        {
            // Assigns every field before the property setters run, as a struct constructor must
            // before it uses this.
            this = default(SearchResultCacheKey);
            UserName = userName;
            CacheID = cacheID;
        }

        public override int GetHashCode()
        {
            // Combines both hashes: for example, hashes 2 and 5 give 2*41+5 = 87, while swapping
            // the strings gives 5*41+2 = 207.
            return UserName.GetHashCode() * 41 + CacheID.GetHashCode();
        }

        public override bool Equals(object item)
        {
            // Both parts use ordinal, case-sensitive string equality.
            return UserName == ((SearchResultCacheKey)item).UserName && CacheID == ((SearchResultCacheKey)item).CacheID;
        }
    }
}
