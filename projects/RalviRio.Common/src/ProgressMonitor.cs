using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Follows a worker's run folder by folder: counts what became of the items (statistics) and keeps the folders and
/// items that failed.
/// </summary>
public sealed class ProgressMonitor
{
    private readonly object _lock = new object();
    private readonly List<FolderReference> _folders = new List<FolderReference>();
    private readonly Dictionary<CopyResult, int> _statistics = new Dictionary<CopyResult, int>();
    private FolderReference _currentFolder;

    public void SetCurrentFolder(string folder)
    {
        lock (_lock)
        {
            _currentFolder = new FolderReference(folder);
            _folders.Add(_currentFolder);
        }
    }

    public void SetCurrentFolderError(Exception error)
    {
        lock (_lock)
        {
            CurrentFolder.SetError(error);
        }
    }

    /// <summary>
    /// Counts the item; a failed item (Error, or an exception) is kept with the current folder.
    /// </summary>
    public void SetItemProcessed(string displayText, CopyResult status, Exception error)
    {
        lock (_lock)
        {
            _statistics.TryGetValue(status, out int count);
            _statistics[status] = count + 1;
            if (error != null || status == CopyResult.Error)
            {
                CurrentFolder.AddItemError(displayText, error);
            }
        }
    }

    private FolderReference CurrentFolder
    {
        get
        {
            if (_currentFolder == null)
            {
                SetCurrentFolder(string.Empty);
            }

            return _currentFolder;
        }
    }

    public bool HasErrors
    {
        get
        {
            lock (_lock)
            {
                return _folders.Any(f => f.HasErrors);
            }
        }
    }

    public IEnumerable<FolderReference> GetFoldersWithErrors()
    {
        lock (_lock)
        {
            return _folders.Where(f => f.HasErrors).ToList();
        }
    }

    /// <summary>
    /// How many items ended in each way.
    /// </summary>
    public Dictionary<CopyResult, int> CreateStatistics()
    {
        lock (_lock)
        {
            return new Dictionary<CopyResult, int>(_statistics);
        }
    }
}
