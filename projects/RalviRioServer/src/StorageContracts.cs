/*
 * Defines archive storage contracts. IArchiveStorage creates, recovers, checks and opens file
 * groups from FileGroupProperties. IContainerStore reads and writes entries, each addressed by a
 * long container and an int entry number.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// None is 0, so a value with no bits set asks for no option.
/// </summary>
[Flags]
internal enum FolderDeleteOptions
{
	None = 0,
	SkipNonEmptyFolders = 1,
}

internal static class FileGroupSettingKeys
{
	public const string FileGroupSecurityKey = "fileGroup.securityKey";
	public const string FileGroupIdentity = "fileGroup.identity";
}

internal interface IContainerStore : IDisposable
{
	void ReadEntry(long container, int entry, Stream toStream);

	long ReadEntryLength(long container, int entry);

	string ComputeEntryHash(long container, int entry);

	/// <summary>
	/// Returns the new entry's address through the two out parameters; keep both, because
	/// ReadEntry, ReadEntryLength and ComputeEntryHash need that pair.
	/// </summary>
	void WriteEntry(Stream fromStream, bool compress, out long container, out int entry);

	Dictionary<long, string> GetAllContainers();

	long GetFileSize();

	void Compact(long container, BitArray entries);

	/// <summary>
	/// Set-only, so a key can be supplied through this interface but never read back from it.
	/// </summary>
	string EncryptionKey { set; }
}

internal interface IArchiveStorage
{
	void Create(IInstanceInfo host, FileGroupProperties properties);

	/// <summary>
	/// Results come back through out parameters: files and mail ids with errors, the count of
	/// recovered mails, and archives that have no index.
	/// </summary>
	void Recover(IInstanceInfo host, FileGroupProperties properties, string encryptionKey, RecoveryProperties recoveryProperties, bool recoverDeletedMessages, out List<string> filesWithError, out List<long> mailsWithError, out long recoveredMailsCount, out List<string> archivesWithoutIndex);

	void CheckConnectivity(FileGroupProperties properties);

	FileGroup2 Get(IInstanceInfo host, int fileGroupID, string name, bool isCurrent, bool isReadOnly, FileGroupProperties properties);

	string[] ListOfKnownDatabases(FileGroupProperties properties);
}
