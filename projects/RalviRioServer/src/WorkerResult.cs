/*
 * How past worker runs ended (WorkerResultList): per run the user and profile (or, for a run without
 * a stored profile, its temporary name), the profile type, the result, start and completion time,
 * the machine it ran on and the number of messages archived. The client calls the list
 * WorkerResultCollection.
 */
using System;
using System.Collections.Generic;
using RalviRio.Common.WorkerFramework;

internal sealed class WorkerResult
{
	public long WorkerResultID { get; set; }

	public string UserName { get; set; }

	public long? ProfileID { get; set; }

	public string ProfileName { get; set; }

	public string TempName { get; set; }

	/// <summary>
	/// The profile's name, or the temporary name of a run without a stored profile.
	/// </summary>
	public string ProfileNameForDisplay
	{
		get { return ProfileName ?? TempName; }
	}

	public char Type { get; set; }

	public ManagedWorkerResultType Result { get; set; }

	public DateTime StartTime { get; set; }

	public DateTime CompleteTime { get; set; }

	public string MachineName { get; set; }

	public int ItemsArchived { get; set; }
}

internal sealed class WorkerResultList : List<WorkerResult>
{
}
