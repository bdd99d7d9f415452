/*
 * Pairs an inner IAsyncResult with an extra state object. The standard IAsyncResult members all
 * throw, so callers must use Inner for completion and waiting, and ExtendedState for the attached
 * data.
 */
using System;
using System.Threading;

namespace Rebex.Net
{
	/// <summary>
	/// Wrapper for asynchronous operations with extended state.
	/// </summary>
	internal class AsyncResultWrapper : IAsyncResult
	{
		readonly IAsyncResult _inner;
		readonly object _extendedState;

		public AsyncResultWrapper(IAsyncResult inner, object extendedState)
		{
			_inner = inner;
			_extendedState = extendedState;
		}

		public IAsyncResult Inner
		{
			get
			{
				return _inner;
			}
		}

		public object ExtendedState
		{
			get
			{
				return _extendedState;
			}
		}

		/// <summary>
		/// Every IAsyncResult member below throws when accessed.
		/// </summary>
		object IAsyncResult.AsyncState
		{
			get { throw new Exception("The method or operation is not implemented."); }
		}

		WaitHandle IAsyncResult.AsyncWaitHandle
		{
			get { throw new Exception("The method or operation is not implemented."); }
		}

		bool IAsyncResult.CompletedSynchronously
		{
			get { throw new Exception("The method or operation is not implemented."); }
		}

		bool IAsyncResult.IsCompleted
		{
			get { throw new Exception("The method or operation is not implemented."); }
		}
	}
}
