// The server's workers (ServerWorker, the job scheduler's ApiJobWorker, SearchManagedWorker, the connectors' workers) run
// on the common worker base that the client calls ProfileWorker; what a worker notifies is its NotificationType. One
// class each, several names.
global using ManagedWorkerBase = global::ProfileWorker;
global using IWorker = global::ProfileWorker;
global using WorkerEventType = global::NotificationType;
