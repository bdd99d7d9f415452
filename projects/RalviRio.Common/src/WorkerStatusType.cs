/*
 * Whether a server worker (ServerWorker) still runs its profile or has completed it.
 */
public enum WorkerStatusType
{
	Running,
	Completed,
}
