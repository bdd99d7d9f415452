/// <summary>
/// Value-type key pairing a user name with a cache ID; equality compares both strings, and the hash
/// is the UserName hash times 41 plus the CacheID hash.
/// </summary>
struct CacheKey
{
    public string UserName { get; private set; }

    public string CacheID { get; private set; }

    public CacheKey(string userName, string cacheID) : this()
    {
        this.UserName = userName;
        this.CacheID = cacheID;
    }

    public override int GetHashCode()
    {
        return this.UserName.GetHashCode() * 41 + this.CacheID.GetHashCode();
    }

    public override bool Equals(object obj)
    {
        return this.UserName == ((CacheKey)obj).UserName &&
               this.CacheID == ((CacheKey)obj).CacheID;
    }
}
