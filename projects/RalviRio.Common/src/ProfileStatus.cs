/*
 * The run state of one archiving profile (ProfileStatusList): its last result, and whether a server
 * worker is running it now and how far it is.
 */
using System;
using RalviRio.Common.WorkerFramework;

public sealed class ProfileStatus
{
	public long ProfileID { get; set; }

	public long? LastWorkerResultID { get; set; }

	public DateTime? LastCompleteTime { get; set; }

	public ManagedWorkerResultType LastResultType { get; set; }

	public bool IsRunning { get; set; }

	public int? ProgressPercentage { get; set; }
}
