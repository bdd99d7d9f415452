using System.Collections.Generic;

/// <summary>
/// The "FileSystemFlat" file group type (FirebirdFileGroupRegistration registers it): a Firebird file group whose
/// database, content and index lie flat in one directory (the Home edition's store), as InternalFileSystemFileGroup
/// does for "FileSystemInternal" with its own subdirectories.
/// </summary>
internal sealed class FileSystemFlatFileGroup : IArchiveStorage
{
  public void CheckConnectivity(FileGroupProperties properties)
  {
  }

  public void Create(IInstanceInfo host, FileGroupProperties properties)
  {
    FirebirdFileGroup.InnerCreate(host, properties, true);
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
    MailRecovery.Run(host, properties, encryptionKey, recoveryProperties, true, recoverDeletedMessages, out filesWithError, out mailsWithError, out recoveredMailsCount, out archivesWithoutIndex);
  }

  public FileGroup2 Get(
    IInstanceInfo host,
    int fileGroupID,
    string name,
    bool isCurrent,
    bool isReadOnly,
    FileGroupProperties properties)
  {
    return new FirebirdFileGroup(host, fileGroupID, name, isCurrent, isReadOnly, true, properties);
  }

  public string[] ListOfKnownDatabases(FileGroupProperties properties)
  {
    return new string[0];
  }
}
