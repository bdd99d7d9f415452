using System;
using RalviRio.Core;

/// <summary>
/// The cache of mailbox data (folder lists, message lists) that connectors read before asking a mail server again:
/// entries are found by key and carry the time they were last written. The client's connectors call it MailboxCache.
/// </summary>
public interface IMailboxCache
{
	bool TryReadEntry(string key, out MSMemoryStream stream, out DateTime lastWriteTimeUtc);

	void WriteEntry(string key, MSMemoryStream stream);

	/// <summary>
	/// Whether an entry last written at the given time should have its time renewed.
	/// </summary>
	bool ShouldTouch(DateTime lastWriteTimeUtc);

	/// <summary>
	/// Renews the entry's time; false when there is no such entry.
	/// </summary>
	bool TouchEntryMayCollide(string key);
}
