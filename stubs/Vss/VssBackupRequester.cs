// Stand-in for the VSS service as a backup application drives it (IVssBackupComponents): it calls the subscribed
// writers' callbacks in the order of a backup, and sends OnAbort when a writer fails between PrepareBackup and the
// end of the snapshot; releasing it sends OnBackupShutdown.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using RalviRio.Vss;

public sealed unsafe class VssBackupRequester : IDisposable
{
	readonly List<CVssWriter> writers;
	bool prepared;

	public VssBackupRequester()
	{
		lock (CVssWriter.Subscribed)
			writers = new List<CVssWriter>(CVssWriter.Subscribed);
		SnapshotSetId = Guid.NewGuid();
	}

	public Guid SnapshotSetId { get; }

	/// <summary>The components the writers declared in OnIdentify.</summary>
	public List<VssComponent> Components { get; } = new List<VssComponent>();

	/// <summary>The writers' failures: callback name and the HRESULT the writer set (0 when it set none).</summary>
	public List<KeyValuePair<string, int>> Failures { get; } = new List<KeyValuePair<string, int>>();

	public bool GatherWriterMetadata()
	{
		Components.Clear();
		GCHandle components = GCHandle.Alloc(Components);
		try
		{
			IVssCreateWriterMetadata* metadata = stackalloc IVssCreateWriterMetadata[1];
			metadata->components = GCHandle.ToIntPtr(components);
			return ForEachWriter("OnIdentify", w => w.OnIdentify(metadata));
		}
		finally
		{
			components.Free();
		}
	}

	public bool PrepareForBackup()
	{
		IVssWriterComponents* components = stackalloc IVssWriterComponents[1];
		components->ComponentCount = (uint)Components.Count;
		prepared = true;
		return ForEachWriter("OnPrepareBackup", w => w.OnPrepareBackup(components)) || Abort();
	}

	/// <summary>The snapshot itself, taken while the writers are frozen (between OnFreeze and OnThaw).</summary>
	public Action Snapshot { get; set; }

	public bool DoSnapshotSet()
	{
		IVssWriterComponents* components = stackalloc IVssWriterComponents[1];
		components->ComponentCount = (uint)Components.Count;
		if (!ForEachWriter("OnPrepareSnapshot", w => w.OnPrepareSnapshot()) || !ForEachWriter("OnFreeze", w => w.OnFreeze()))
			return Abort();
		Snapshot?.Invoke();
		if (!ForEachWriter("OnThaw", w => w.OnThaw()))
			return Abort();
		return ForEachWriter("OnPostSnapshot", w => w.OnPostSnapshot(components)) || Abort();
	}

	public bool BackupComplete()
	{
		IVssWriterComponents* components = stackalloc IVssWriterComponents[1];
		components->ComponentCount = (uint)Components.Count;
		prepared = false;
		return ForEachWriter("OnBackupComplete", w => w.OnBackupComplete(components));
	}

	public void AbortBackup()
	{
		Abort();
	}

	public void Dispose()
	{
		if (prepared)
			Abort();
		Guid id = SnapshotSetId;
		_GUID snapshotSetId = *(_GUID*)&id;
		ForEachWriter("OnBackupShutdown", w => w.OnBackupShutdown(snapshotSetId));
	}

	bool Abort()
	{
		prepared = false;
		ForEachWriter("OnAbort", w => w.OnAbort());
		return false;
	}

	bool ForEachWriter(string callback, Func<CVssWriter, bool> call)
	{
		bool ok = true;
		foreach (CVssWriter writer in writers)
		{
			writer.Failure = 0;
			if (!call(writer))
			{
				Failures.Add(new KeyValuePair<string, int>(callback, writer.Failure));
				ok = false;
			}
		}
		return ok;
	}
}
