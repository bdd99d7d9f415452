/*
 * One server worker as the worker list shows it (ServerWorkerList): who started it from where, its
 * profile, and its current status.
 */
internal sealed class WorkerInfo
{
	public string UserName { get; set; }

	public string UserAgent { get; set; }

	public string MachineName { get; set; }

	public Profile2 ProfileInfo { get; set; }

	public long StatusVersion { get; set; }

	public WorkerStatusType StatusType { get; set; }

	public string Title { get; set; }

	public string StatusText { get; set; }

	public int ProgressPercentage { get; set; }

	public int ItemsArchived { get; set; }

	public int ItemsProcessed { get; set; }
}
