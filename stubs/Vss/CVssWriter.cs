// Stand-in for the VSS API's writer base class CVssWriter (vswriter.h): a writer initializes and subscribes to the
// VSS service, which then calls its On… callbacks; SetWriterFailure records the failure the service reports.
using System;
using System.Collections.Generic;

public abstract unsafe class CVssWriter
{
	public const int S_OK = 0;
	public const int E_INVALIDARG = unchecked((int)0x80070057);
	public const int E_UNEXPECTED = unchecked((int)0x8000FFFF);
	public const int VSS_E_WRITER_ALREADY_SUBSCRIBED = unchecked((int)0x8004231A);

	internal static readonly List<CVssWriter> Subscribed = new List<CVssWriter>();

	public Guid WriterId { get; private set; }

	public string WriterName { get; private set; }

	public uint Timeout { get; private set; }

	public int Failure { get; internal set; }

	/// <summary>
	/// Takes only the id, name and timeout; the real CVssWriter::Initialize also takes the usage
	/// and source types, among other arguments.
	/// </summary>
	public int Initialize(_GUID writerId, string writerName, uint timeout)
	{
		if (string.IsNullOrEmpty(writerName))
			return E_INVALIDARG;
		WriterId = *(Guid*)&writerId;
		WriterName = writerName;
		Timeout = timeout;
		return S_OK;
	}

	/// <summary>
	/// Subscribing only adds the writer to this in-process list, which VssBackupRequester copies;
	/// the real method registers the writer with the VSS service.
	/// </summary>
	public int Subscribe()
	{
		if (WriterName == null)
			return E_UNEXPECTED;
		lock (Subscribed)
		{
			if (Subscribed.Contains(this))
				return VSS_E_WRITER_ALREADY_SUBSCRIBED;
			Subscribed.Add(this);
		}
		return S_OK;
	}

	public int Unsubscribe()
	{
		lock (Subscribed)
			Subscribed.Remove(this);
		return S_OK;
	}

	public int SetWriterFailure(int hr)
	{
		Failure = hr;
		return S_OK;
	}

	public abstract bool OnIdentify(IVssCreateWriterMetadata* pMetadata);

	public abstract bool OnPrepareBackup(IVssWriterComponents* pComponents);

	public abstract bool OnPrepareSnapshot();

	public abstract bool OnFreeze();

	public abstract bool OnThaw();

	public abstract bool OnPostSnapshot(IVssWriterComponents* pComponents);

	public abstract bool OnAbort();

	public abstract bool OnBackupComplete(IVssWriterComponents* pComponents);

	public abstract bool OnBackupShutdown(_GUID snapshotSetId);

	public abstract bool OnPreRestore(IVssWriterComponents* pComponents);

	public abstract bool OnPostRestore(IVssWriterComponents* pComponents);
}
