using System;
using RalviRio.Core;

/// <summary>
/// Where the connectors keep what they read from a mailbox (folder lists, item lists) between runs, by key.
/// </summary>
public interface MailboxCache
{
    bool TryReadEntry(string key, out MSMemoryStream stream, out DateTime lastWriteTimeUtc);

    void WriteEntry(string key, MSMemoryStream stream);

    /// <summary>
    /// Whether an entry written at that time should be written again to keep it from expiring.
    /// </summary>
    bool ShouldTouch(DateTime lastWriteTimeUtc);

    /// <summary>
    /// Whether touching the entry may collide with another writer.
    /// </summary>
    bool TouchEntryMayCollide(string key);
}
