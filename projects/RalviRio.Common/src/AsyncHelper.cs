using System;
using System.Threading.Tasks;

/// <summary>
/// Waits for asynchronous work from synchronous code without the caller's synchronization context (no deadlock on a UI thread).
/// </summary>
public static class AsyncHelper
{
	public static T RunSyncContextFree<T>(Func<Task<T>> work)
	{
		return Task.Run(work).GetAwaiter().GetResult();
	}

	public static T RunSyncContextFree<T>(Task<T> task)
	{
		return Task.Run(() => task).GetAwaiter().GetResult();
	}

	public static void RunSyncContextFree(Func<Task> work)
	{
		Task.Run(work).GetAwaiter().GetResult();
	}

	public static void RunSyncContextFree(Task task)
	{
		Task.Run(() => task).GetAwaiter().GetResult();
	}
}
