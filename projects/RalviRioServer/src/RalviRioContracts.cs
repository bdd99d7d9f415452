/*
 * Defines a message store abstraction. Callers read its StoreFeatures mask, select folders by
 * opaque object keys, enumerate messages with a progress callback, and then pull them one at a
 * time with NextMessage.
 */
using System;
using System.IO;

/// <summary>
/// Each member is a distinct power of two, so features combine with OR: RandomAccess | Purge = 9.
/// </summary>
[Flags]
internal enum StoreFeatures
{
	None = 0,
	RandomAccess = 1,
	InboxFolderDetection = 2,
	MapiBased = 4,
	Purge = 8,
	StoreHints = 16,
	ReadOnlyFolders = 32,
}

internal enum MailClientKind
{
	Thunderbird = 0,
	SeaMonkey = 1,
	SingleMboxFile = 2,
}

/// <summary>
/// Receives a running progress total, and its bool return goes back to the enumerating store.
/// </summary>
internal delegate bool ProgressCallback(int progressTotal);

internal interface IRalviRio : IDisposable
{
	StoreFeatures SupportMask { get; }

	bool IsReady { get; }

	BrowseTreeNode GetFolders();

	object CreateFolder(object parentKey, string name);

	void SelectFolder(object key);

	bool IsReadOnlyFolder { get; }

	void CreateMessage(Stream stream, DateTime? internalDate);

	int EnumMessages(ProgressCallback callback);

	MailInfo NextMessage();

	void GetMessage(object key, Stream stream);

	void DeleteMessage(object key);

	void SetMessageStoreHint(object key, string storeHint);

	void Purge();

	void CancelAsync();
}
