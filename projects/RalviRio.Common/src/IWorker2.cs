/// <summary>
/// A worker that runs a profile (ProfileWorker).
/// </summary>
public interface IWorker2
{
}
