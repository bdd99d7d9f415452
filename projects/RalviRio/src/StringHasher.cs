/// <summary>
/// Hashes a string by folding in each UTF-16 code unit whole rather than per byte. An empty string
/// returns the start value 2166136261.
/// </summary>
internal sealed class StringHasher
{
    /// <summary>
    /// Computes 32-bit FNV-1a hash of given string.
    /// </summary>
    /// <returns>32-bit hash, 0 for null</returns>
    internal static uint ComputeStringHash(string s)
    {
        uint hash = 0;
        if( s != null)
        {
            hash = 2166136261; // initial hash value
            for( int i = 0; i < s.Length; i++)
                // xor next byte in byte-sequence into current hash value, then multiply by chosen prime.
                hash = (((uint)s[i]) ^ hash) * 16777619;
        }
        return hash;
    }
}
