/*
 * Holds the open search indexes of one file group in two maps kept in step, one keyed by index ID
 * and one by folder name. OpenAll disposes every index first, then creates a LuceneSearchIndex for
 * each entry in the list, and Add registers one already built. Enumeration yields the indexes of
 * the ID map. Disposal writes a marker text file into the index folder when that folder exists and
 * then closes every index.
 */
using System;
using System.Collections.Generic;
using System.IO;

internal abstract class FileGroupSearchIndexManager : IEnumerable<SearchIndexBase>, System.Collections.IEnumerable, IDisposable
{
	/// <summary>
	/// Both indexers return null for an unknown key instead of throwing.
	/// </summary>
	public SearchIndexBase this[int searchIndexID]
	{
		get
		{
			if (_idMapping.ContainsKey(searchIndexID))
			{
				return _idMapping[searchIndexID];
			}
			return null;
		}
	}

	public SearchIndexBase this[string folder]
	{
		get
		{
			if (_folderMapping.ContainsKey(folder))
			{
				return _folderMapping[folder];
			}
			return null;
		}
	}

	public FileGroupSearchIndexManager(FileGroup2 filegroup)
	{
		_fileGroup = filegroup;
	}

	public void CloseAll()
	{
		// Indexes are disposed through the ID map only, so an index held in both maps is disposed
		// once.
		_folderMapping.Clear();
		foreach (SearchIndexBase searchIndex in _idMapping.Values)
		{
			searchIndex.Dispose();
		}
		_idMapping.Clear();
	}

	public void OpenAll(IndexInfoList indexList)
	{
		CloseAll();
		foreach (var indexInfo in indexList)
		{
			SearchIndexBase searchIndex = new LuceneSearchIndex(_fileGroup, indexInfo.SearchIndexID, indexInfo.FolderFullName, _fileGroup.IndexPath, indexInfo.Version);
			// A later entry with the same folder or ID replaces the earlier one in that map.
			_folderMapping[searchIndex.Folder] = searchIndex;
			_idMapping[searchIndex.SearchIndexID] = searchIndex;
		}
	}

	public void Add(SearchIndexBase searchIndex)
	{
		_folderMapping[searchIndex.Folder] = searchIndex;
		_idMapping[searchIndex.SearchIndexID] = searchIndex;
	}

	public IEnumerator<SearchIndexBase> GetEnumerator()
	{
		return _idMapping.Values.GetEnumerator();
	}

	System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
	{
		return GetEnumerator();
	}

	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	protected virtual void Dispose(bool disposing)
	{
		if (!_disposed)
		{
			_disposed = true;
			// Failures while writing the marker file are logged and swallowed, so disposal still
			// goes on to close the indexes.
			try
			{
				if (!string.IsNullOrWhiteSpace(_fileGroup.IndexPath))
				{
					var path = Path.Combine(_fileGroup.IndexPath, IndexFolderMarkerFileName);
					if (Directory.Exists(_fileGroup.IndexPath) && !File.Exists(path))
					{
						File.WriteAllText(path, "This is the Index Folder. Please do not remove this file.");
					}
				}
			}
			catch (Exception ex)
			{
				Logger.ExceptionInContext("FileGroupSearchIndexManager", ex, "Dispose", 129);
			}
			if (disposing)
			{
				CloseAll();
			}
		}
	}

	protected FileGroup2 _fileGroup;

	protected bool _disposed;

	public const string IndexFolderMarkerFileName = "IndexFolder.txt";

	public abstract long GetFileSize();

	public abstract IEnumerable<Pair<int, long>> GetSizes();

	private Dictionary<string, SearchIndexBase> _folderMapping = new Dictionary<string, SearchIndexBase>();

	private Dictionary<int, SearchIndexBase> _idMapping = new Dictionary<int, SearchIndexBase>();
}
