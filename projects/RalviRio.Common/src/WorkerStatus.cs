/*
 * The status of a server worker running a profile (ServerWorkerGetStatus): its version, title,
 * whether it runs or has completed (with its report), the status text, progress, counts, the log
 * lines since the version the caller knew, and its start and completion times.
 */
using System;

public sealed class WorkerStatus
{
	public long StatusVersion { get; set; }

	public string Title { get; set; }

	public WorkerStatusType StatusType { get; set; }

	public WorkerResultReport Report { get; set; }

	public string StatusText { get; set; }

	public int ProgressPercentage { get; set; }

	public int ItemsArchived { get; set; }

	public int ItemsProcessed { get; set; }

	public string LogOutput { get; set; }

	public DateTime? StartTime { get; set; }

	public DateTime? CompleteTime { get; set; }
}
