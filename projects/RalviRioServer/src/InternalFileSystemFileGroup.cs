/*
 * Serves the "FileSystemInternal" storage kind by handing work to FirebirdFileGroup and
 * MailRecovery. Create and Get first fill any blank IndexPath or ContentPath from DatabasePath,
 * and they write those values back into the caller's properties object before passing it on.
 * Recover forwards every argument to MailRecovery.Run. CheckConnectivity does nothing, and
 * ListOfKnownDatabases always returns an empty array.
 */
using System.Collections.Generic;

internal sealed class InternalFileSystemFileGroup : IArchiveStorage
{
  public void CheckConnectivity(FileGroupProperties properties)
  {
  }

  /// <summary>
  /// Both path helpers pass the fixed kind name "FileSystemInternal" and the database path to
  /// FileGroupPaths.
  /// </summary>
  private static string IndexPathFromDatabasePath(string databasePath)
  {
    return FileGroupPaths.IndexPathFromBasePath("FileSystemInternal", databasePath);
  }

  private static string ContentPathFromDatabasePath(string databasePath)
  {
    return FileGroupPaths.ContentPathFromBasePath("FileSystemInternal", databasePath);
  }

  public void Create(IInstanceInfo host, FileGroupProperties properties)
  {
    // Only null, empty or whitespace paths are replaced, so a path the caller set is kept.
    if (string.IsNullOrWhiteSpace(properties.IndexPath))
      properties.IndexPath = InternalFileSystemFileGroup.IndexPathFromDatabasePath(properties.DatabasePath);
    if (string.IsNullOrWhiteSpace(properties.ContentPath))
      properties.ContentPath = InternalFileSystemFileGroup.ContentPathFromDatabasePath(properties.DatabasePath);
    FirebirdFileGroup.InnerCreate(host, properties, false);
  }

  public void Recover(
    IInstanceInfo host,
    FileGroupProperties properties,
    string encryptionKey,
    RecoveryProperties recoveryProperties,
    bool recoverDeletedMessages,
    out List<string> filesWithError,
    out List<long> mailsWithError,
    out long recoveredMailsCount,
    out List<string> archivesWithoutIndex)
  {
    // The fifth argument, false, is MailRecovery's flatStorage flag, which is forwarded to the
    // RecoveryRecordStore that reads the content directory.
    MailRecovery.Run(host, properties, encryptionKey, recoveryProperties, false, recoverDeletedMessages, out filesWithError, out mailsWithError, out recoveredMailsCount, out archivesWithoutIndex);
  }

  public FileGroup2 Get(
    IInstanceInfo host,
    int fileGroupID,
    string name,
    bool isCurrent,
    bool isReadOnly,
    FileGroupProperties properties)
  {
    // Applies the same defaulting as Create, so a group opened later gets the same paths it was
    // created with.
    if (string.IsNullOrWhiteSpace(properties.IndexPath))
      properties.IndexPath = InternalFileSystemFileGroup.IndexPathFromDatabasePath(properties.DatabasePath);
    if (string.IsNullOrWhiteSpace(properties.ContentPath))
      properties.ContentPath = InternalFileSystemFileGroup.ContentPathFromDatabasePath(properties.DatabasePath);
    return new FirebirdFileGroup(host, fileGroupID, name, isCurrent, isReadOnly, false, properties);
  }

  public string[] ListOfKnownDatabases(FileGroupProperties properties)
  {
    return new string[0];
  }

  public InternalFileSystemFileGroup()
  {
  }
}
