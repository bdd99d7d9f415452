/*
 * Keeps the SearchIndex objects of one FileGroup in two dictionaries, one keyed by file name and
 * one by file number, so callers can look them up either way. RefreshIndexes disposes and clears
 * the current entries, then reloads them from FileGroup.RetrieveSearchIndexes. AddEntry adds or
 * replaces one index in both dictionaries. Size reporting is left to subclasses.
 */
using System;
using System.Collections.Generic;

using RalviRio;

namespace FolderCaching
{		
	public abstract class SearchIndexCollection : IEnumerable<SearchIndex>, IDisposable
	{
		// to speed up finding the index file for a particular file number, we maintain a dictionary for faster look up
		private Dictionary<string, SearchIndex> _fileNameSearchIndexLookup = new Dictionary<string, SearchIndex>();
		private Dictionary<int, SearchIndex> _fileNrSearchIndexLookup = new Dictionary<int, SearchIndex>();

		public SearchIndexCollection(FileGroup filegroup)
		{
			FileGroup = filegroup;
		}

		/// <summary>
		/// Disposes each index reached by file number before clearing. The name lookup is cleared
		/// without disposing, since it is filled with the same objects.
		/// </summary>
		public void ClearEntries()
		{
			_fileNameSearchIndexLookup.Clear();

			foreach (SearchIndex fidx in _fileNrSearchIndexLookup.Values)
				fidx.Dispose();
			
			_fileNrSearchIndexLookup.Clear();
		}

		public void RefreshIndexes()
		{
			ClearEntries();

			foreach (SearchIndex fidx in FileGroup.RetrieveSearchIndexes())
			{
				_fileNameSearchIndexLookup[fidx.FileName] = fidx;
				_fileNrSearchIndexLookup[fidx.FileNr] = fidx;
			}
		}

		public void AddEntry(SearchIndex fileIndex)
		{
			_fileNameSearchIndexLookup[fileIndex.FileName] = fileIndex;
			_fileNrSearchIndexLookup[fileIndex.FileNr] = fileIndex;
		}

		/// <summary>
		/// Returns null for an unknown number instead of throwing; the name indexer does the same.
		/// </summary>
		public SearchIndex this[int fileNr]
		{
			get
			{
				return _fileNrSearchIndexLookup.ContainsKey(fileNr) ? _fileNrSearchIndexLookup[fileNr] : null;
			}
		}

		public SearchIndex this[string fileName]
		{
			get
			{
				return _fileNameSearchIndexLookup.ContainsKey(fileName) ? _fileNameSearchIndexLookup[fileName] : null;
			}
		}

		abstract public long GetFileSize();
		abstract public IEnumerable<SizeEntry<int, long>> GetSizes();

		#region IEnumerable<SearchIndex> Members

		/// <summary>
		/// Enumerates the number lookup, so each file number yields one index.
		/// </summary>
		public IEnumerator<SearchIndex> GetEnumerator()
		{
			return _fileNrSearchIndexLookup.Values.GetEnumerator();
		}

		#endregion

		#region IEnumerable Members

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#endregion

		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Only marks the collection disposed; the indexes are released by ClearEntries, not here.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!IsDisposed)
			{
				IsDisposed = true;
			}
		}

		#endregion IDisposable Members

		protected FileGroup FileGroup;
		protected bool IsDisposed = false;

	}
}
