using System;
using System.IO;
using RalviRio.Common.Types;
using RalviRio.Core;

sealed class ResultCacheEntry : IDisposable
{
	private const int DefaultTimeToLive = 300000;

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
			if (value != _sortCriteria)
			{
				_stream.Seek(0L, SeekOrigin.Begin);
				SearchResultList obj = SearchResultList.Deserialize(new BinaryReader(_stream), null, null);
				Comparison<SearchResultItem> searchResultComparison = SortCriteriaValidator.GetSearchResultComparison(value);
				obj.Sort(searchResultComparison);
				SaveDataToFile(obj);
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
		Stream obj = null;
		if (_stream != null)
		{
			obj = _stream;
		}
		string tempFileName = MSTemp.GetTempFileName();
		string path = $"{tempFileName}.dat";
		Stream newStream = new FileStream(path, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.ReadWrite, 4096, FileOptions.DeleteOnClose);
		try
		{
			data.Serialize(new BinaryWriter(newStream));
			newStream.Flush();
			newStream.Seek(0L, SeekOrigin.Begin);
		}
		catch
		{
			newStream.Dispose();
			throw;
		}
		_stream = newStream;
		if (obj != null)
		{
			obj.Close();
			DisposeHelper.DisposeAndNull(ref obj);
		}
	}

	public bool RemoveMessage(int gid, long mid)
	{
		Touch();
		_stream.Seek(0L, SeekOrigin.Begin);
		SearchResultList obj = SearchResultList.Deserialize(new BinaryReader(_stream), null, null);
		_stream.Seek(0L, SeekOrigin.Begin);
		if (obj.RemoveMessage(gid, mid))
		{
			SaveDataToFile(obj);
			return true;
		}
		return false;
	}

	public bool RemoveMessages(MessageIdentifier[] messageList)
	{
		Touch();
		bool flag = false;
		_stream.Seek(0L, SeekOrigin.Begin);
		SearchResultList obj = SearchResultList.Deserialize(new BinaryReader(_stream), null, null);
		_stream.Seek(0L, SeekOrigin.Begin);
		MessageIdentifier[] array = messageList;
		foreach (MessageIdentifier messageIdentifier in array)
		{
			if (obj.RemoveMessage(messageIdentifier.FileGroupID, messageIdentifier.StorageID))
			{
				flag = true;
			}
		}
		if (flag)
		{
			SaveDataToFile(obj);
			return true;
		}
		return false;
	}

	public void Touch()
	{
		ValidUntil = DateTime.UtcNow.AddMilliseconds(300000.0);
	}

	public void Dispose()
	{
		_stream.Close();
		DisposeHelper.DisposeAndNull(ref _stream);
	}
}
