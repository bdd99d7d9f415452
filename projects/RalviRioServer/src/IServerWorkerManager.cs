/// <summary>
/// The host a server-side worker belongs to (ServerWorkerManager); ServerWorker keeps it.
/// </summary>
internal interface IServerWorkerManager
{
}
