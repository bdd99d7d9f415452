/*
 * Provides file groups for the "FileSystemInternal" key by filling in missing index and content
 * paths from the database path, then handing work to FirebirdFileGroup and FileGroupRecovery, each
 * passing false as a flag argument. Create and Get default the paths the same way before they
 * delegate. CheckConnectivity does nothing, and ListOfKnownDatabases reports nothing.
 */
using System.Collections.Generic;

internal sealed class InternalFileSystemProvider : FileGroupProvider
{
    #region methods

    public void CheckConnectivity(FileGroupProperties properties)
    {
    }

    /// <summary>
    /// The key passed here matches the name this provider is registered under.
    /// </summary>
    private static string IndexPathFromDatabasePath(string databasePath)
    {
        return FileGroupPaths.IndexPathFromBasePath("FileSystemInternal", databasePath);
    }

    private static string ContentPathFromDatabasePath(string databasePath)
    {
        return FileGroupPaths.ContentPathFromBasePath("FileSystemInternal", databasePath);
    }

    public void Create(FileGroupHost host, FileGroupProperties properties)
    {
        // Only blank or whitespace paths are replaced, so a path the caller set is kept; the
        // derived value is written back into the caller's properties object.
        if (string.IsNullOrWhiteSpace(properties.IndexPath))
        {
            properties.IndexPath = IndexPathFromDatabasePath(properties.DatabasePath);
        }

        if (string.IsNullOrWhiteSpace(properties.ContentPath))
        {
            properties.ContentPath = ContentPathFromDatabasePath(properties.DatabasePath);
        }

        FirebirdFileGroup.InnerCreate(host, properties, false);
    }

    public void Recover(FileGroupHost host, FileGroupProperties properties, string encryptionKey,
        ProfileProperties recoveryProperties, bool recoverDeletedMessages,
        out List<string> filesWithError, out List<long> mailsWithError, out long recoveredMailsCount,
        out List<string> archivesWithoutIndex)
    {
        // All results come from FileGroupRecovery.Run through the out parameters.
        FileGroupRecovery.Run(host, properties, encryptionKey,
            recoveryProperties, false,
            recoverDeletedMessages, out filesWithError, out mailsWithError, out recoveredMailsCount,
            out archivesWithoutIndex);
    }

    public FileGroup Get(FileGroupHost host, int fileGroupID, string name, bool isCurrent, bool isReadOnly,
        FileGroupProperties properties)
    {
        // Same defaulting as Create, so an unchanged DatabasePath resolves to the same index and
        // content locations.
        if (string.IsNullOrWhiteSpace(properties.IndexPath))
        {
            properties.IndexPath = IndexPathFromDatabasePath(properties.DatabasePath);
        }

        if (string.IsNullOrWhiteSpace(properties.ContentPath))
        {
            properties.ContentPath = ContentPathFromDatabasePath(properties.DatabasePath);
        }

        return new FirebirdFileGroup(host, fileGroupID, name, isCurrent, isReadOnly, false, properties);
    }

    public string[] ListOfKnownDatabases(FileGroupProperties properties)
    {
        // An empty array, not null, so callers can iterate the result.
        return new string[] { };
    }

    #endregion
}
