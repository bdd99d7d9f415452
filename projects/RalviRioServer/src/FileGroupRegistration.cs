/// <summary>
/// Registers two file-system providers with FileGroup under the string keys "FileSystemFlat" and
/// "FileSystemInternal", then writes an info log entry.
/// </summary>
internal static class FileGroupRegistration
{
    #region methods

    public static void Initialize()
    {
        FileGroup.Register<FlatFileSystemProvider>("FileSystemFlat");
        FileGroup.Register<InternalFileSystemProvider>("FileSystemInternal");
        Logger.Info("Registering Firebird Filegroup");
    }

    #endregion
}
