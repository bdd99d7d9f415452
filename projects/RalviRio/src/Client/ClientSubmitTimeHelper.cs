using System;
using System.Globalization;

/// <summary>
/// Header hashes of messages that have no header (MAPI items): the client submit time, as UTC ticks in the first
/// 16 of the 40 hex digits, followed by the rest of the hash of the item's properties.
/// </summary>
internal static class ClientSubmitTimeHelper
{
    /// <summary>
    /// The header hash (40 hex digits) with the client submit time put in front.
    /// </summary>
    public static string Create(string normalizedHeaderHash, DateTime clientSubmitTimeUtc)
    {
        if (normalizedHeaderHash == null || normalizedHeaderHash.Length != 40)
        {
            throw new ArgumentOutOfRangeException(nameof(normalizedHeaderHash));
        }

        long ticks = clientSubmitTimeUtc.ToUniversalTime().Ticks;
        return ticks.ToString("x16", CultureInfo.InvariantCulture) + normalizedHeaderHash.Substring(16);
    }

    /// <summary>
    /// The client submit time (UTC) a header hash made by Create carries.
    /// </summary>
    public static DateTime GetClientSubmitTime(string normalizedHeaderHash)
    {
        long ticks = long.Parse(normalizedHeaderHash.Substring(0, 16), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
        return new DateTime(ticks, DateTimeKind.Utc);
    }
}
