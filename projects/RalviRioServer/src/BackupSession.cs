/*
 * Enforces the VSS writer event order on a ServiceHost store: PrepareBackup, PrepareSnapshot,
 * Freeze, Thaw, PostSnapshot, then BackupComplete or straight to BackupShutdown. Each step first
 * checks the previous event and throws on a mismatch without changing state. The store is frozen
 * at PrepareSnapshot and thawed at Thaw, or by Dispose if the sequence stops early.
 */
using RalviRio.Vss;
using System;

internal sealed class BackupSession : IDisposable
{
	public BackupSession(ServiceHost service)
	{
		if (service == null)
			throw new ArgumentNullException("service");

		_service = service;
	}

	/// <summary>
	/// Once _service is null, further calls do nothing.
	/// </summary>
	public void Dispose()
	{
		if (_service != null)
		{
			InternalThawIfFrozen();
			_service = null;
		}
	}

	void InternalThawIfFrozen()
	{
		if (isFrozen)
		{
			_service.StoreThawUnchecked();
			isFrozen = false;
		}
	}

	/// <summary>
	/// Passes when the last event matches any listed type; BackupShutdown lists two so
	/// BackupComplete can be skipped.
	/// </summary>
	void RequireLastSnapshotEvent(params VssEventType[] eventTypes)
	{
		foreach (VssEventType item in eventTypes)
		{
			if (_lastEvent == item)
				return;
		}
		throw new InvalidOperationException("VSS writer event sequence error.");
	}

	public void PrepareBackup()
	{
		RequireLastSnapshotEvent(VssEventType.None);
		_lastEvent = VssEventType.PrepareBackup;
	}

	public void PrepareSnapshot()
	{
		RequireLastSnapshotEvent(VssEventType.PrepareBackup);
		_lastEvent = VssEventType.PrepareSnapshot;
		_service.StoreFreezeUnchecked(false);
		isFrozen = true;
	}

	public void Freeze()
	{
		RequireLastSnapshotEvent(VssEventType.PrepareSnapshot);
		_lastEvent = VssEventType.Freeze;
	}

	public void Thaw()
	{
		RequireLastSnapshotEvent(VssEventType.Freeze);
		_lastEvent = VssEventType.Thaw;
		InternalThawIfFrozen();
	}

	public void PostSnapshot()
	{
		RequireLastSnapshotEvent(VssEventType.Thaw);
		_lastEvent = VssEventType.PostSnapshot;
	}

	public void BackupComplete()
	{
		RequireLastSnapshotEvent(VssEventType.PostSnapshot);
		_lastEvent = VssEventType.BackupComplete;
	}

	public void BackupShutdown()
	{
		RequireLastSnapshotEvent(VssEventType.PostSnapshot, VssEventType.BackupComplete);
		_lastEvent = VssEventType.BackupShutdown;
	}

	ServiceHost _service;
	VssEventType _lastEvent;
	bool isFrozen;
}
