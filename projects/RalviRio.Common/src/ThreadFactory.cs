using System;
using System.ComponentModel;
using System.Threading;

/// <summary>
/// Creates threads whose unhandled exceptions are logged instead of ending the program, and runs work on the UI thread.
/// </summary>
public static class ThreadFactory
{
	public delegate void UiInvokeHandler();

	/// <summary>
	/// Managed thread ID of the program's UI thread (set by the program at its start).
	/// </summary>
	public static int UIThreadId { get; set; }

	/// <summary>
	/// A new (not started) thread that logs an exception thrown by its work.
	/// </summary>
	public static Thread CreateSafeThread(ThreadStart start)
	{
		return new Thread(() =>
		{
			try
			{
				start();
			}
			catch (ThreadAbortException)
			{
				throw;
			}
			catch (Exception ex)
			{
				Logger.Exception("ThreadFactory: unhandled exception in thread " + Thread.CurrentThread.Name, ex);
			}
		});
	}

	public static Thread CreateThread(ThreadStart start)
	{
		return CreateSafeThread(start);
	}

	/// <summary>
	/// Runs the handler on the thread of the target (e.g. a form) and waits for it; directly where no switch is needed.
	/// </summary>
	public static void SynchronizeInvoke(ISynchronizeInvoke target, UiInvokeHandler handler)
	{
		if (target == null || !target.InvokeRequired)
			handler();
		else
			target.Invoke(handler, null);
	}
}
