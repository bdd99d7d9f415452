/*
 * Holds a file lock on a file group's index folder for the group's lifetime and reports the sizes
 * of its index files. The constructor takes the lock before the object can be used, and Dispose
 * releases it before the base disposal runs. GetSizes maps each file named Index<number>.dat to
 * its numeric search index id and its length.
 */
using RalviRio.Common.Interfaces;
using RalviRio.Common.Types;
using RalviRio.Storage;
using System.Text.RegularExpressions;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

/// <summary>
///   Implements access to the message Index database for RalviRio
/// </summary>
internal sealed class LockedIndexGroup : FileGroupSearchIndexManager
{
    private const string _lockIndexFileName = "RalviRioIndex.lock";
    private static Regex indexFileRegex = new Regex(@"^Index(?<id>\d+)\.dat$");

    private LockFile _fslock;

    public LockedIndexGroup(FileGroup2 filegroup)
        : base(filegroup)
    {
        Logger.Info("Acquiring exclusive access to the archive via '$'...", _lockIndexFileName);
        // The lock file is described by the file group id, this process's id and the machine name.
        _fslock = new LockFile(Path.Combine(filegroup.IndexPath, _lockIndexFileName), "File Group #" + filegroup.FileGroupID, string.Format("RalviRio Process with PID {0} on {1}", Process.GetCurrentProcess().Id, Environment.MachineName));
        _fslock.Acquire();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && !this._disposed)
        {
            DisposeHelper.SafeDisposeAndNull(ref _fslock);
        }

        base.Dispose(disposing);
    }

    public override long GetFileSize()
    {
        return FileSizeCalculator.GetMultiFileSize(Path.Combine(this._fileGroup.IndexPath, "Index*.dat"));
    }

    /// <summary>
    /// Runs lazily as an iterator, so the folder is listed on first enumeration. A listing failure
    /// is logged and ends the sequence with no items instead of throwing.
    /// </summary>
    public override IEnumerable<Pair<int, long>> GetSizes()
    {
        // return all search indexes that we find in this file group

        List<IndexFileInfo> files = new List<IndexFileInfo>();

        try
        {
            files = FileSizeCalculator.GetFiles(this._fileGroup.IndexPath, "Index*.dat");
        }
        catch (Exception ex)
        {
            Logger.Exception("Could not retrieve index sizes from Filegroup " + this._fileGroup.Name + " Database", ex);
            yield break;
        }

        foreach (var fe in files)
        {
            int searchIndexId = 0;
            // A name that does not match the pattern gives an empty group, and a number too large
            // for an int also fails TryParse. Both kinds of file are skipped.
            if (!int.TryParse(indexFileRegex.Match(fe.Name).Groups["id"].ToString(), out searchIndexId))
            {
                continue;
            }

            yield return new Pair<int, long>()
            {
                First = searchIndexId,
                Second = fe.Length,
            };
        }
    }
}
