/// <summary>
/// Registers FileSystemFlatFileGroup and InternalFileSystemFileGroup under the names
/// "FileSystemFlat" and "FileSystemInternal", then writes an informational log line.
/// </summary>
internal static class FirebirdFileGroupRegistration
{
  public static void Initialize()
  {
    FileGroup2.Register<FileSystemFlatFileGroup>("FileSystemFlat");
    FileGroup2.Register<InternalFileSystemFileGroup>("FileSystemInternal");
    Logger.Info("Registering Firebird Filegroup");
  }
}
