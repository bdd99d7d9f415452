using System;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// A file of a directory listing (name, size, last write time).
/// </summary>
public sealed class FileEntry
{
    public string Name { get; set; }
    public string FullPath { get; set; }
    public long Length { get; set; }
    public DateTime LastWriteTimeUtc { get; set; }
}

/// <summary>
/// Directory listings: the files of one directory, the size of a directory tree.
/// </summary>
public static class FileListing
{
    /// <summary>
    /// The files directly in the directory (none when it does not exist).
    /// </summary>
    public static List<FileEntry> GetFiles(string directory)
    {
        var list = new List<FileEntry>();
        if (!Directory.Exists(directory))
            return list;
        foreach (FileInfo file in new DirectoryInfo(directory).GetFiles())
            list.Add(new FileEntry { Name = file.Name, FullPath = file.FullName, Length = file.Length, LastWriteTimeUtc = file.LastWriteTimeUtc });
        return list;
    }

    /// <summary>
    /// The bytes of all files in the directory and its subdirectories (0 when it does not exist).
    /// </summary>
    public static long GetDirectorySize(string directory)
    {
        if (string.IsNullOrEmpty(directory) || !Directory.Exists(directory))
            return 0;
        long size = 0;
        foreach (FileInfo file in new DirectoryInfo(directory).GetFiles("*", SearchOption.AllDirectories))
            size += file.Length;
        return size;
    }
}
