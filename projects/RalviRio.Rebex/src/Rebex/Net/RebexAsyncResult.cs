/*
 * Runs one delegate or reflected method call on a background thread and exposes it through
 * IAsyncResult for Begin/End pairs. A caller builds the object, calls Start, and later calls
 * Finish. Finish blocks on the event until Runner has stored either the return value or the
 * unwrapped exception, then hands that back. Runner sets the completion flag and the event before
 * invoking the user callback, so a callback may call Finish without blocking. Threads come from a
 * small private pool that reuses idle threads and lets each one exit after 30 seconds without
 * work.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Threading;

namespace Rebex.Net
{
	internal class RebexAsyncResult : IAsyncResult, IDisposable
	{
		/// <summary>
		/// Represents the method to be processed asynchronously.
		/// </summary>
		private readonly object _target;

		/// <summary>
		/// Contains the name of the operation - used for message formatting.
		/// </summary>
		private readonly string _name;

		private readonly MethodInfo _method;

		/// <summary>
		/// Represents the parameters to be passed to the method.
		/// If null, the method does not take any arguments.
		/// </summary>
		private readonly object[] _params;

		/// <summary>
		/// If not null, this delegate will be called immediately after the underlying method returns.
		/// </summary>
		private readonly AsyncCallback _callback;

		/// <summary>
		/// State passed by the user.
		/// </summary>
		private readonly object _state;

		/// <summary>
		/// Represents the thread that runs the method asynchronously.
		/// </summary>
		private Thread _thread;

		/// <summary>
		/// Holds the results of the method returned by the method after successful invocation.
		/// </summary>
		private object _result;

		/// <summary>
		/// Holds the error thrown by the method after unsuccessful invocation.
		/// </summary>
		private Exception _error;

		/// <summary>
		/// Indicates whether the operation has been completed (for busy-waiting).
		/// </summary>
		private int _completed;

		/// <summary>
		/// Indicates whether the result has been fetched by End() method.
		/// </summary>
		private int _closed;

		private ManualResetEvent _resetEvent = new ManualResetEvent(false);

		public RebexAsyncResult(string name, Delegate invoke, AsyncCallback callback, object state, params object[] parameters)
		{
			_name = name;
			// For a delegate, the target is the delegate itself and the method is its Invoke, so
			// reflection calls the delegate with the given parameters.
			_method = invoke.GetType().GetMethod("Invoke");
			_target = invoke;
			_callback = callback;
			_state = state;
			_params = parameters;
		}

		public RebexAsyncResult(object target, MethodInfo method, AsyncCallback callback, object state, params object[] parameters)
		{
			_name = method.Name;
			_method = method;
			_target = target;
			_callback = callback;
			_state = state;
			_params = parameters;

			// Only the argument count is compared here. A type mismatch surfaces later, when
			// Runner invokes the method, as the stored error.
			if (_method.GetParameters().Length != _params.Length)
				throw new NotSupportedException(String.Format(CultureInfo.InvariantCulture, "Unable to asynchronously call non-existent method {0}.", _name));
		}

		public object AsyncState
		{
			get
			{
				return _state;
			}
		}

		public System.Threading.WaitHandle AsyncWaitHandle
		{
			get
			{
				return _resetEvent;
			}
		}

		public bool CompletedSynchronously
		{
			get { return false; }
		}

		public bool IsCompleted
		{
			// CompareExchange with equal values acts as an atomic read, so the flag set by the
			// runner thread is seen without taking a lock.
			get { return (Interlocked.CompareExchange(ref _completed, 0, 0) != 0); }
		}

		public Thread AsyncThread
		{
			get { return _thread; }
		}

		public bool IsDisposed
		{
			get { return _resetEvent == null; }
		}

		internal string Name
		{
			get { return _name; }
		}

		public void Start()
		{
			_thread = SimpleThreadPool.Start(new ThreadStart(this.Runner));
		}

		public object Finish(object obj, MethodInfo method)
		{
			// Requiring the same name, return type and target ensures that the End method was
			// given the result of its own Begin call on the same instance.
			if (_method.Name != method.Name || _method.ReturnType != method.ReturnType || _target != obj)
				throw new ArgumentException(String.Format(CultureInfo.InvariantCulture, "The IAsyncResult object supplied to End{0} was not returned from the corresponding Begin{0} method on this class.", method.Name));

			return Finish();
		}

		public object Finish(object obj)
		{
			return Finish();
		}

		public object Finish()
		{
			// Exchange sets the closed flag and returns the old value in one atomic step, so a
			// second Finish throws, even when it comes from another thread.
			if (Interlocked.Exchange(ref _closed, 1) != 0)
				throw new InvalidOperationException(String.Format(CultureInfo.InvariantCulture, "End{0} can only be called once for each asynchronous operation.", _name));

			// wait and close if not closed already
			if (_resetEvent != null)
			{
				// Blocks until Runner signals. After this the event is closed and cannot be waited
				// on again.
				_resetEvent.WaitOne();
				_resetEvent.Close();
			}

			// get result and pass it to the user
			if (_error != null)
				return _error;
			// A failure was returned just above as the Exception object itself rather than thrown,
			// so a caller tells failure from success by the type of the returned object.
			return _result;
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing && !IsDisposed)
			{
				_resetEvent.Close();
				_resetEvent = null;
			}
		}

		private void Runner()
		{
			try
			{
				_result = _method.Invoke(_target, _params);
			}
			catch (Exception ex)
			{
				// Reflection wraps the method's own exception in TargetInvocationException;
				// unwrapping keeps the real error. Other failures, such as a bad argument, are
				// stored as they are.
				if (ex is TargetInvocationException && ex.InnerException != null)
				{
					_error = ex.InnerException;
				}
				else
				{
					_error = ex;
				}
			}
			finally
			{
				// The flag and the event are set before the callback runs, so inside the callback
				// IsCompleted is already true and Finish returns at once.
				Interlocked.Exchange(ref _completed, 1);
				_resetEvent.Set();
				if (_callback != null)
					_callback(this);
			}
		}

		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion

		#region SimpleThreadPool

		static class SimpleThreadPool
		{
			private static readonly object _sync = new object();
			private static readonly List<ThreadInfo> _threads = new List<ThreadInfo>();

			public static Thread Start(ThreadStart start)
			{
				// One lock guards both the list and every ThreadInfo.Operation. FindFreeThread
				// takes it again on the same thread, which Monitor allows.
				System.Threading.Monitor.Enter(_sync);
				try
				{
					var info = FindFreeThread();
					if (info == null)
					{
						info = new ThreadInfo();
						_threads.Add(info);
						// The new thread starts before Operation is set. Its first step, Find,
						// waits for this lock, so by then it sees the operation assigned below.
						info.Thread.Start();
					}

					info.Operation = start;
					info.Signal.Set();
					return info.Thread;
				}
				finally
				{
					System.Threading.Monitor.Exit(_sync);
				}
			}

			private static ThreadInfo Find(Thread thread)
			{
				ThreadInfo info = null;

				System.Threading.Monitor.Enter(_sync);
				try
				{
					for (int i = 0; i < _threads.Count; i++)
					{
						var item = _threads[i];
						if (item.Thread == Thread.CurrentThread)
						{
							info = item;
							break;
						}
					}
				}
				finally
				{
					System.Threading.Monitor.Exit(_sync);
				}

				return info;
			}

			private static ThreadInfo FindFreeThread()
			{
				ThreadInfo info = null;

				System.Threading.Monitor.Enter(_sync);
				try
				{
					for (int i = 0; i < _threads.Count; i++)
					{
						var item = _threads[i];
						if (item.Operation == null)
						{
							info = item;
							break;
						}
					}
				}
				finally
				{
					System.Threading.Monitor.Exit(_sync);
				}

				return info;
			}

			private static void ThreadPoolRunner()
			{
				var info = Find(System.Threading.Thread.CurrentThread);
				if (info == null)
					return;

				while (true)
				{
					// Waits up to 30 seconds. On a timeout Operation is still null, so the block
					// below closes the signal, drops the entry and ends the thread. Because that
					// happens under the lock, FindFreeThread can no longer hand the thread out.
					info.Signal.WaitOne(30*1000, false);

					ThreadStart start;

					System.Threading.Monitor.Enter(_sync);
					try
					{
						start = info.Operation;
						if (start == null)
						{
							info.Signal.Close();
							_threads.Remove(info);
							break;
						}
					}
					finally
					{
						System.Threading.Monitor.Exit(_sync);
					}

					// Runs outside the lock so other calls to Start can proceed meanwhile. The
					// thread becomes free again only after Operation is cleared below.
					start();

					System.Threading.Monitor.Enter(_sync);
					try
					{
						info.Operation = null;
						// The signal is reset before the next wait so the finished operation does
						// not run again; the next Start sets it.
						info.Signal.Reset();
					}
					finally
					{
						System.Threading.Monitor.Exit(_sync);
					}
				}
			}

			private class ThreadInfo : IDisposable
			{
				public readonly Thread Thread;
				public ThreadStart Operation;
				public readonly ManualResetEvent Signal;

				public ThreadInfo()
				{
					Thread = new Thread(new ThreadStart(SimpleThreadPool.ThreadPoolRunner));
					Signal = new ManualResetEvent(false);

					Thread.IsBackground = true;
					Thread.Name = "Asynchronous method runner";
				}

				public void Dispose()
				{
					if (Signal != null)
						Signal.Close();
					GC.SuppressFinalize(this);
				}
			}
		}
		#endregion
	}
}
