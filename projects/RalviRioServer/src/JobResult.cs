/*
 * How past runs of scheduled jobs ended (JobResultList): per run the job (ID, action, name, owner),
 * the result, the start and completion time, the machine, and whether the job is running now. The client calls the list
 * JobResultCollection.
 */
using System;
using System.Collections.Generic;
using RalviRio.Common.WorkerFramework;

internal sealed class JobResult
{
	public long JobResultID { get; set; }

	public long JobID { get; set; }

	public string JobAction { get; set; }

	public string JobName { get; set; }

	public string JobUsername { get; set; }

	public ManagedWorkerResultType Result { get; set; }

	public DateTime StartDateTime { get; set; }

	public DateTime? CompleteDateTime { get; set; }

	public string MachineName { get; set; }

	public bool IsRunning { get; set; }
}

internal sealed class JobResultList : List<JobResult>
{
}
