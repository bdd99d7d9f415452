/*
 * Whether a server worker (ServerWorker) still runs its profile or has completed it.
 */
internal enum WorkerStatusType
{
	Running,
	Completed,
}
