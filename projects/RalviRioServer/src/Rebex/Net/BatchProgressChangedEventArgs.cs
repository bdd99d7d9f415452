/*
 * Packages progress for a batch transfer into an event argument with two levels: whole-operation
 * counts of files and bytes, and a BatchTransferInfo for the current file. The constructor fills
 * both levels, passing the per-file byte figures straight into BatchTransferInfo. Each class
 * computes its own percentage on request, choosing between byte and file ratios, clamping to 0–100
 * and handling unknown or zero totals. The base class is given zero progress, so its integer
 * percentage is always 0, and the double ProgressPercentage here hides it.
 */
using System;
using Rebex.IO;

namespace Rebex.Net
{
	/// <summary>
	/// Contains progress information for <see cref="T:Rebex.Net.BatchProgressChangedEventHandler" />.
	/// </summary>
	[Serializable]
	public class BatchProgressChangedEventArgs : System.ComponentModel.ProgressChangedEventArgs
	{
		// operation which triggered the event
		private BatchOperation _operation;

		// batch operation step reached
		private BatchOperationStep _step;
		
		// download/upload info
		private BatchTransferInfo _info;

		// local path if applicable
		private string _localPath;		

		// remote path if applicable
		private string _remotePath;		

		/// <summary>
		/// These are whole-operation counters. _bytesTotal may be zero or negative when not known,
		/// which makes ProgressPercentage use the file counts instead.
		/// </summary>
		private long _fileLength;
		private DateTime _lastModified;
		private int _filesTotal;
		private int _filesProcessed;
		private int _filesTransferred;
		private long _bytesProcessed;
		private long _bytesTotal;

		/// <summary>
		/// Gets the operation that is in progress.
		/// </summary>
		public BatchOperation Operation { get { return _operation; } }

		/// <summary>
		/// Gets the operation step that has been reached.
		/// </summary>
		public BatchOperationStep OperationStep { get { return _step; } }

		/// <summary>
		/// Gets information about current transfer statistics.
		/// </summary>
		public BatchTransferInfo TransferInfo { get { return _info; } }

		/// <summary>
		/// Gets the local file path.
		/// </summary>
		public string LocalPath { get { return _localPath; } }

		/// <summary>
		/// Gets the remote file path.
		/// </summary>
		public string RemotePath { get { return _remotePath; } }

		/// <summary>
		/// Gets the length (in bytes) of the file that the BytesTransferred property refers to.
		/// When operating in the download direction, it returns the length of the remote file; when operating in the upload direction, the local file length is returned.
		/// </summary>
		public long FileLength { get { return _fileLength; } }

		/// <summary>
		/// Gets the last modified timestamp of the file that the BytesTransferred property refers to.
		/// When operating in the download direction, it returns the last modified timestamp of the remote file; when operating in the upload direction, the last modified timestamp of the local file is returned.
		/// </summary>
		public DateTime LastModified { get { return _lastModified; } }

		/// <summary>
		/// Gets the number of files detected during hierarchy scan.
		/// </summary>
		public int FilesTotal { get { return _filesTotal; } }

		/// <summary>
		/// Gets the number of files processed until the current moment.
		/// </summary>
		public int FilesProcessed { get { return _filesProcessed; } }

		/// <summary>
		/// Gets the number of files transferred until the current moment.
		/// </summary>
		public int FilesTransferred { get { return _filesTransferred; } }

		/// <summary>
		/// Gets the total bytes of data to be transferred.
		/// </summary>
		public long BytesTotal { get { return _bytesTotal; } }

		/// <summary>
		/// Gets progress information of the current subject (and the whole operation in some cases - see remarks).
		/// It can be used in %-progress indicators and has the same values as FilesProcessed/FilesTotal or BytesProcessed/BytesTotal.
		/// </summary>
		/// <remarks>
		/// <para>If the BatchProgressChangedEventArgs has the correct information about the total bytes of data to be transferred (and the operation is not deleting files), <c>ProgressPercentage</c> is computed as <c>BytesProcessed/BytesTotal</c>,
		/// if the total bytes count is uknown, then <c>ProgressPercentage</c> is computed as <c>FilesProcessed/FilesTotal</c>. This way during a single-file transfer the percentage progress may be used correctly.</para>
		/// <para>When the total bytes count for the whole operation is unknown, it is still possible to obtain the total bytes count for a single file - it will be available
		/// in the <c>FileLength</c> when the event is raised for the first time for each file (<c>OperationStep</c> is <c>UploadStarted</c>, <c>DownloadStarted</c>,
		/// <c>DeleteFileStarted</c> and <c>ResumedUploadStarted</c>).</para>
		/// <para>Initially <c>ProgressPercentage</c> is set to zero (before even the first file or directory is processed (1st BBPC event)). Finally when <c>FilesTotal</c>
		/// equals <c>FilesProcessed</c> (6th BBPC event), <c>ProgressPercentage</c> is set to 100%.</para>
		/// </remarks>
		public double ProgressPercentage
		{
			get
			{
				// Bytes are used only when the operation is not DeleteFile and the byte total is
				// positive. For example, 9046 of 10151 bytes gives about 89.1, while deleting 3 of
				// 4 files gives 75.
				if (_operation != BatchOperation.DeleteFile && _bytesTotal > 0)
					return ComputePercentage(_operation, _step, _bytesProcessed, _bytesTotal);
				
				// Otherwise the file counts decide. While their total is still zero or negative,
				// the current step picks the value inside ComputePercentage.
				return ComputePercentage(_operation, _step, _filesProcessed, _filesTotal);
			}
		}

		// interpet fraction/total numbers as percentage
		private static double ComputePercentage(BatchOperation operation, BatchOperationStep step, long fraction, long total)
		{
			// GetList reports 100 at HierarchyRetrieved or HierarchyRetrievalFailed before any
			// count is looked at.
			if (operation == BatchOperation.GetList)
			{
				// show 100% at the end when pregress is not expressed in bytes/files
				switch (step)
				{
					case BatchOperationStep.HierarchyRetrieved:
					case BatchOperationStep.HierarchyRetrievalFailed:
						return 100;
				}
			}

			// Without a usable total, a ratio would divide by zero or turn negative, so the step
			// picks a fixed value instead.
			if (total <= 0)
			{
				switch(step)
				{
					case BatchOperationStep.HierarchyRetrievalStarted:
					case BatchOperationStep.DirectoryRetrievalStarted:
					case BatchOperationStep.DirectoryRetrieved:
					case BatchOperationStep.DirectoryRetrievalSkipped:
					case BatchOperationStep.DirectoryRetrievalFailed:
						
						// being at the start, it makes no sense to show that fraction > total
						//   when fraction=9046 and total=10151 at the start of a file transfer
						//   assuming total==0 => fraction (9046) > total (0) is confusing
						return 0;

					default:
						// Only a total of zero passes this test. A zero total outside the scan
						// steps therefore reads as finished (100), and a negative one as not
						// started (0).
						if (total >= 0) return 100;
						return 0;
				}
			}

			// Clamping keeps out-of-range counts in bounds. For example, 12 of 10 gives 120, which
			// is cut to 100, and a negative fraction gives 0.
			double value = 100.0 * fraction / total;
			value = Math.Min(100, value);
			value = Math.Max(0, value);
			return value;
		}

		/// <summary>
		/// Constructs instance of the BatchProgressChangedEventArgs class.
		/// </summary>
		public BatchProgressChangedEventArgs(
			BatchOperation operation,
			BatchOperationStep step,
			string remotePath,
			string localPath,
			long currentFileLength,
			DateTime currentFileModified,
			long currentBytesTotal,
			long currentBytesTransferred,
			int currentBytesSinceLastEvent,
			long currentBytesPerSecond,
			int filesTotal,
			int filesProcessed,
			int filesTransferred,
			long bytesTotal,
			long bytesProcessed,
			object userState) : base(0, userState)
		{
			// Only the processed counts and their totals, together with the operation and step,
			// feed ProgressPercentage. FilesTransferred, the paths and the timestamps are simply
			// carried to the handler.
			_operation = operation;
			_step = step;
			_remotePath = remotePath;
			_localPath = localPath;
			_fileLength = currentFileLength;
			_lastModified = currentFileModified;
			_filesTotal = filesTotal;
			_filesProcessed = filesProcessed;
			_filesTransferred = filesTransferred;
			_bytesProcessed = bytesProcessed;
			_bytesTotal = bytesTotal;
			// The per-file figures go only into TransferInfo, while the whole-operation totals
			// stay in this object's fields.
			_info = new BatchTransferInfo(currentBytesTotal, currentBytesTransferred, currentBytesSinceLastEvent, currentBytesPerSecond);
		}
	}

	/// <summary>
	/// Contains information about the number of transfered/transferable bytes and arithmetic mean of transfer speed of a file or operation.
	/// <para>For more detailed progress information, see <see cref="T:Rebex.Net.BatchProgressChangedEventArgs" /> class.</para>
	/// </summary>
	[Serializable]
	public class BatchTransferInfo
	{
		//true total count of bytes to be transferred
		private long _bytesTotal;

		//number of bytes transferred since the beginning of the operation
		private long _bytesTransferred;

		// number of bytes transferred since last event
		private int _bytesSinceLastEvent;

		//current transfer rate - arithmetic mean of transfer rates from past 4 seconds
		private long _bytesPerSecond;

		/// <summary>
		/// Gets the total count of bytes to be transferred. If this number is unknown in the moment (when the operation is in hierarchy retrieval or the scan is disabled), -1 is used. Each time when the number of bytes transferred equals the number of total bytes, the operation is finished.
		/// </summary>
		/// <value>Returns the total count of bytes to be transferred.</value>
		public long BytesTotal { get { return _bytesTotal; } }

		/// <summary>
		/// Gets the number of bytes transferred in the current download/upload operation.
		/// </summary>
		/// <value>Returns number of downloaded/uploaded bytes.</value>
		public long BytesTransferred { get { return _bytesTransferred; } }

		/// <summary>
		/// Gets the number of bytes transferred since last event.
		/// </summary>
		/// <value>Returns difference between number of downloaded/uploaded bytes since last event.</value>
		public long BytesSinceLastEvent { get { return _bytesSinceLastEvent; } }

		/// <summary>
		/// Gets the arithmetic mean of transfer speed for last 4 seconds in bytes per second.
		/// </summary>
		/// <value>Returns transfer rate.</value>
		public long BytesPerSecond { get { return _bytesPerSecond; } }

		/// <summary>
		/// <para>
		/// Gets download/upload progress information in percent.
		/// </para>
		/// <para>
		/// The values ranges from 0% to 100%. When the total count of bytes to be transferred is unknown, zero is returned.
		/// </para>
		/// </summary>
		/// <value>Returns percent of completed data transfer.</value>
		public double ProgressPercentage
		{
			get
			{
				// Unlike the outer ProgressPercentage, this uses only the current file's bytes.
				return GetProgressPercentage(_bytesTransferred, _bytesTotal);
			}
		}

		private static double GetProgressPercentage(long bytesTransferred, long bytesTotal)
		{
			// A negative total means the size is unknown and gives 0.
			if (bytesTotal < 0)
				return 0;

			// Reaching or passing the total counts as complete. This also sends a zero total to
			// 100 instead of dividing by zero: 0 of 0 bytes gives 100.
			if (bytesTransferred >= bytesTotal)
				return 100;

			// Otherwise this is a plain ratio; for example, 512 of 2048 bytes gives 25. The clamp
			// only matters for a negative transferred count, which becomes 0.
			double value = 100.0 * bytesTransferred / bytesTotal;
			value = Math.Min(100, value);
			value = Math.Max(0, value);
			return value;
		}

		/// <summary>
		/// Constructs instance of the BatchTransferInfo class.
		/// </summary>
		public BatchTransferInfo(long bytesTotal, long bytesTransferred, int bytesSinceLastEvent, long bytesPerSecond)
		{
			_bytesTotal = bytesTotal;
			_bytesTransferred = bytesTransferred;
			// The bytes since the last event are stored as an int and widened when read through
			// the long property.
			_bytesSinceLastEvent = bytesSinceLastEvent;
			_bytesPerSecond = bytesPerSecond;
		}
	}
}
