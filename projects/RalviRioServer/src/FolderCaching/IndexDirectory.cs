using System;

using Lucene.Net.Index;

using Logging;

namespace FolderCaching
{
	public abstract class IndexDirectory : Lucene.Net.Store.Directory, IDisposable, IExpirable<int>
	{
		private const int MaxIndexIdleTime = 3600;
		private const int IndexAutoCloseTimeout = 300;

		public abstract void Dispose();

		public abstract bool NeedsCompaction
		{
			get;
		}

		public abstract bool Compact(int ifPercentUsedBelow);

		internal IndexDirectory(SearchIndex owner)
		{
			_owner = owner;
		}

		public object Owner
		{
			get
			{
				return _owner;
			}
		}

		public int DefaultRank
		{
			get
			{
				return -1;
			}
		}

		public DateTime LastAccessTime
		{
			get
			{
				return _lastAccessTimestampUtc;
			}
			set
			{
				_lastAccessTimestampUtc = value;
			}
		}
		public int UseCount
		{
			get
			{
				return _ageCount;
			}
			set
			{
				_ageCount = value;
			}
		}

		public IndexWriter Writer
		{
			get
			{
				return _indexWriter;
			}
			set
			{
				_indexWriter = value;
			}
		}

		/// <summary>
		/// To be called by external threads or whenever it is time to close the directory.
		/// </summary>
		public void CloseWriter()
		{
			if (_indexWriter != null)
			{
				_indexWriter.Close();

				_indexWriter = null;
				Log.WriteTrace("The index writer was closed by an external thread");
			}
		}

		/// <summary>
		/// Closes the index writer if there was no access for a while.
		/// </summary>
		public void CheckExpired(out bool idleTooLong)
		{
			TimeSpan diff = DateTime.UtcNow - _lastAccessTimestampUtc;
			int diffSeconds = (int)diff.TotalSeconds;

			if (diffSeconds > MaxIndexIdleTime)
			{
				// the index is idle for too long and must be closed
				idleTooLong = true;
				return;
			}

			if (diffSeconds > IndexAutoCloseTimeout)
			{
				try
				{
					CloseWriter();
				}
				catch(Exception ex)
				{
					Log.WriteError("Automatically closing the index writer failed", ex);

					_owner.FileGroup.Wave(_owner.FileNr, true);
				}
			}

			idleTooLong = false;
		}

		private SearchIndex _owner;
		private DateTime _lastAccessTimestampUtc;
		private volatile int _ageCount;
		private IndexWriter _indexWriter;
	}
}
