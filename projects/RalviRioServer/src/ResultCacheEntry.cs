/*
 * Holds one sorted search result in a temporary file that is deleted on close, and serves pages or
 * single items from it. Each read deserializes from the file, and a different sort order reads the
 * whole list back, sorts it and writes a fresh file. Every public operation calls Touch, which
 * moves ValidUntil forward so an owner can evict idle entries.
 */
using System;
using System.IO;
using RalviRio.Common.Types;
using RalviRio.Core;

sealed class ResultCacheEntry : IDisposable
{
	/// <summary>
	/// Idle lifetime in milliseconds; 300000 ms is five minutes after the last use.
	/// </summary>
	private const int DefaultTimeToLive = 300000;

	/// <summary>
	/// SaveDataToFile replaces this stream and closes the previous one.
	/// </summary>
	private Stream _stream;

	private string _sortCriteria;

	public DateTime ValidUntil { get; set; }

	public string SortCriteria {
		get => _sortCriteria;
		set {
			if (value == null)
			{
				throw new ArgumentNullException("value");
			}
			if (!SortCriteriaValidator.IsValid(value))
			{
				throw new ArgumentOutOfRangeException("value");
			}
			Touch();
			// Re-sorting only when the order changes means repeat reads with the same criteria do
			// not rewrite the file.
			if (value != _sortCriteria)
			{
				_stream.Seek(0L, SeekOrigin.Begin);
				SearchResultList data = SearchResultList.Deserialize(new BinaryReader(_stream), null, null);
				Comparison<SearchResultItem> searchResultComparison = SortCriteriaValidator.GetSearchResultComparison(value);
				data.Sort(searchResultComparison);
				SaveDataToFile(data);
				_sortCriteria = value;
			}
		}
	}

	public ResultCacheEntry(string sortOrder, SearchResultList data)
	{
		if (sortOrder == null)
		{
			throw new ArgumentNullException("sortOrder");
		}
		if (!SortCriteriaValidator.IsValid(sortOrder))
		{
			throw new ArgumentOutOfRangeException("sortOrder");
		}
		if (data == null)
		{
			throw new ArgumentNullException("data");
		}

		_sortCriteria = sortOrder;
		Comparison<SearchResultItem> searchResultComparison = SortCriteriaValidator.GetSearchResultComparison(sortOrder);
		data.Sort(searchResultComparison);
		SaveDataToFile(data);
		Touch();
	}

	public SearchResultList GetSearchResultCacheEntry(int? messageIndexStart, int? messageCount, string sortCriteria)
	{
		Touch();
		// Assigning the property first re-sorts the file if sortCriteria differs from the stored
		// order, so the page comes from the requested order; a null or invalid value throws here.
		SortCriteria = sortCriteria;
		_stream.Seek(0L, SeekOrigin.Begin);
		return SearchResultList.Deserialize(new BinaryReader(_stream), messageIndexStart, messageCount);
	}

	public SearchResultList FindSearchResultCacheEntry(int gid, long mid, string sortCriteria)
	{
		Touch();
		SortCriteria = sortCriteria;
		_stream.Seek(0L, SeekOrigin.Begin);
		return SearchResultList.FindCacheContent(new BinaryReader(_stream), gid, mid);
	}

	private void SaveDataToFile(SearchResultList data)
	{
		Stream oldStream = null;
		if (_stream != null)
		{
			oldStream = _stream;
		}
		string tempFileName = MSTemp.GetTempFileName();
		string path = $"{tempFileName}.dat";
		// CreateNew fails rather than overwrite an existing file, and DeleteOnClose removes the
		// file when the stream is closed.
		Stream newStream = new FileStream(path, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.ReadWrite, 4096, FileOptions.DeleteOnClose);
		try
		{
			data.Serialize(new BinaryWriter(newStream));
			newStream.Flush();
			newStream.Seek(0L, SeekOrigin.Begin);
		}
		catch
		{
			// If the write fails, the new file is discarded and _stream still points at the old,
			// intact file.
			newStream.Dispose();
			throw;
		}
		_stream = newStream;
		if (oldStream != null)
		{
			oldStream.Close();
			DisposeHelper.DisposeAndNull(ref oldStream);
		}
	}

	public bool RemoveMessage(int gid, long mid)
	{
		Touch();
		_stream.Seek(0L, SeekOrigin.Begin);
		SearchResultList data = SearchResultList.Deserialize(new BinaryReader(_stream), null, null);
		_stream.Seek(0L, SeekOrigin.Begin);
		if (data.RemoveMessage(gid, mid))
		{
			SaveDataToFile(data);
			return true;
		}
		return false;
	}

	public bool RemoveMessages(MessageIdentifier[] messageList)
	{
		Touch();
		bool removed = false;
		_stream.Seek(0L, SeekOrigin.Begin);
		SearchResultList data = SearchResultList.Deserialize(new BinaryReader(_stream), null, null);
		_stream.Seek(0L, SeekOrigin.Begin);
		foreach (MessageIdentifier messageIdentifier in messageList)
		{
			if (data.RemoveMessage(messageIdentifier.FileGroupID, messageIdentifier.StorageID))
			{
				removed = true;
			}
		}
		if (removed)
		{
			SaveDataToFile(data);
			return true;
		}
		return false;
	}

	public void Touch()
	{
		ValidUntil = DateTime.UtcNow.AddMilliseconds(DefaultTimeToLive);
	}

	public void Dispose()
	{
		_stream.Close();
		DisposeHelper.DisposeAndNull(ref _stream);
	}
}
