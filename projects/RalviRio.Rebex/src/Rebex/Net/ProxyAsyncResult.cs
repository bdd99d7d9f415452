/*
 * Tracks one asynchronous proxy operation. The finishing code calls SetResult or SetError, then
 * Finish, which sets the completed flag, signals the wait handle and invokes the callback. End
 * then returns the stored result or throws the stored error, and may be called only once.
 * Completion is never reported as synchronous.
 */
using System;
using System.Net.Sockets;
using System.Threading;

namespace Rebex.Net
{
	internal class ProxyAsyncResult : IAsyncResult
	{
		private object _asyncObject;
		private object _stateObject;
		private object _result;
		private Exception _error;

		private AsyncCallback _callback;
		private string _method;

		private ManualResetEvent _resetEvent = new ManualResetEvent(false);

		private bool _completed;
		private bool _endCalled;

		public ProxyAsyncResult(object asyncObject, string method, AsyncCallback callback, object state)
		{
			_asyncObject = asyncObject;

			_callback = callback;
			_stateObject = state;
			_method = method;
		}

		/// <summary>
		/// Polls IsCompleted every millisecond, so it works with any IAsyncResult. A timeout of 0
		/// or less waits without limit. Returns false once more than timeout milliseconds have
		/// passed without completion.
		/// </summary>
		public static bool Wait(IAsyncResult result, int timeout)
		{
			int start = Environment.TickCount;
			while (!result.IsCompleted)
			{
				if (timeout > 0 && Environment.TickCount - start > timeout)
				{
					return false;
				}
				System.Threading.Thread.Sleep(1);
			}
			return true;
		}

		public bool Wait(int timeout)
		{
			return Wait(this, timeout);
		}

		#region IAsyncResult Members

		public object AsyncState
		{
			get
			{
				return _stateObject;
			}
		}

		public WaitHandle AsyncWaitHandle
		{
			get
			{
				return _resetEvent;
			}
		}

		public bool CompletedSynchronously
		{
			get
			{
				return false;
			}
		}

		public bool IsCompleted
		{
			get
			{
				return _completed;
			}
		}

		#endregion

		/// <summary>
		/// gets an object that started this asynchronous operation
		/// </summary>
		public object AsyncObject
		{
			get
			{
				return _asyncObject;
			}
		}

		/// <summary>
		/// gets a callback associated with the async operation
		/// </summary>
		public AsyncCallback Callback
		{
			get
			{
				return _callback;
			}
		}

		/// <summary>
		/// gets a method of object that began asynchronous operation
		/// </summary>
		public string Method
		{
			get
			{
				return _method;
			}
		}

		/// <summary>
		/// The completed flag and event are set before the callback runs, so a callback that calls
		/// End sees the operation as complete. The callback runs on the thread that calls Finish.
		/// </summary>
		public void Finish()
		{
			_completed = true;
			_resetEvent.Set();
			if (_callback != null)
			{
				_callback(this);
			}
		}

		public object End(string method)
		{
			// A second call throws even when the first one threw the stored error.
			if (_endCalled)
			{
				throw new InvalidOperationException(string.Format("End{0} can only be called once for each asynchronous operation.", method));
			}
			_endCalled = true;

			if (_error != null)
			{
				throw _error;
			}

			return _result;
		}

		/// <summary>
		/// SetResult and SetError overwrite each other; whichever is called last before End decides
		/// the outcome.
		/// </summary>
		public void SetResult(object result)
		{
			_result = result;
			_error = null;
		}

		public void SetError(Exception error)
		{
			_result = null;
			_error = error;
		}
	}
}
