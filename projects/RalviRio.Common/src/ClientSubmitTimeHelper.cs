using System;
using System.Globalization;

/// <summary>
/// Header hashes of messages that have no header (MAPI items): the first 20 of the 40 hex digits are the hash of the
/// item's properties, the last 20 the client submit time as UTC ticks (hex). The archive matches such items on the
/// first 20 digits and on the time within 2 seconds (ArchiveFileGroupManager.MessageGetRequiredAction); the client's
/// mailbox view shows the same split. The server's files call it SubmitTime.
/// </summary>
public static class ClientSubmitTimeHelper
{
    private const int HashDigits = 20;

    /// <summary>
    /// The header hash (40 hex digits) with the client submit time in place of its last 20 digits.
    /// </summary>
    public static string Create(string normalizedHeaderHash, DateTime clientSubmitTimeUtc)
    {
        if (normalizedHeaderHash == null || normalizedHeaderHash.Length != 40)
        {
            throw new ArgumentOutOfRangeException(nameof(normalizedHeaderHash));
        }

        long ticks = clientSubmitTimeUtc.ToUniversalTime().Ticks;
        return normalizedHeaderHash.Substring(0, HashDigits) + ticks.ToString("x20", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// The client submit time (UTC) a header hash made by Create carries.
    /// </summary>
    public static DateTime GetClientSubmitTime(string normalizedHeaderHash)
    {
        long ticks = long.Parse(normalizedHeaderHash.Substring(HashDigits), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
        return new DateTime(ticks, DateTimeKind.Utc);
    }

    /// <summary>
    /// The message's second and third identifiers beside its Message-ID (the management API's message list): the
    /// header hash as stored, and for a MAPI item the hash part alone (what items are matched on) with its client
    /// submit time; null where the message has no such part.
    /// </summary>
    public static void GetUids(string headerHash, bool headerHashMapi, out string uid2, out string uid3, out DateTime? mapiClientSubmitTime)
    {
        uid2 = headerHash;
        uid3 = null;
        mapiClientSubmitTime = null;
        if (headerHashMapi && headerHash != null && headerHash.Length == 40)
        {
            uid3 = headerHash.Substring(0, HashDigits);
            mapiClientSubmitTime = GetClientSubmitTime(headerHash);
        }
    }
}
