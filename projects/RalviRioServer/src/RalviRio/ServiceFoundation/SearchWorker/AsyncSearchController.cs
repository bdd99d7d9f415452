/*
 * Runs one archive search for a user on a background worker and exposes its progress and its
 * outcome. The constructor checks the inputs and seeds AsyncSearchResult as Running at 0 percent.
 * Start must be called next: it logs in a service session and launches a MessageSearchTask, whose
 * progress and completion callbacks update the shared result under _syncRoot. On completion the
 * final result is built, the Completed event is raised, the session is logged out, and only then
 * is the finished event set. Cancel and Dispose abort the task only while the search is still
 * running.
 */
using System;
using System.Threading;
using RalviRio.Common.Search;
using RalviRio.Common.Types;
using RalviRio.Common.Interfaces;
using RalviRio.Common;

namespace RalviRio.ServiceFoundation.SearchWorker
{
    /// <summary>
    /// Implements asynchronous search controller, a wrapper around the "MessageSearchTask" worker
    /// </summary>
    public sealed class AsyncSearchController : IDisposable
    {
        private readonly RalviRio.ServiceProcess.RalviRioServiceImpl _serviceImpl;
        private readonly RalviRio.Common.Types.MessageSearchCriteria _criteria;
        private readonly string _sortCriteria;
        private readonly string _searchID;
        /// <summary>
        /// Null until Start logs in; OnSearchCompleted logs out only when it holds a value.
        /// </summary>
        private RalviRio.Core.MSBinaryString? _sessionID;
        private RalviRio.Common.Interfaces.IRalviRioService _service;
        private RalviRio.Common.Workers.MessageSearchTask _searchTask;
        private readonly object _syncRoot = new object();
        private RalviRio.Common.Search.AsyncSearchResult _asyncSearchResult;
        private readonly string _clientCulture;
        /// <summary>
        /// Manual-reset, so once OnSearchCompleted sets it, it stays signaled and every later
        /// WaitForCompletion returns true at once.
        /// </summary>
        private readonly System.Threading.ManualResetEvent _finishedEvent = new System.Threading.ManualResetEvent(false);
        /// <summary>
        /// Create an asynchronous search controller
        /// </summary>
        /// <param name="serviceInProc">RalviRioServiceImpl object reference</param>
        /// <param name="userName">User name</param>
        /// <param name="clientCulture">Client culture of the requesting client</param>
        /// <param name="searchID">Search identifier</param>
        /// <param name="criteria">Message search criteria</param>
        /// <param name="sortCriteria">Optional sort criteria</param>
        public AsyncSearchController(RalviRio.ServiceProcess.RalviRioServiceImpl serviceInProc, string userName, string clientCulture, string searchID, RalviRio.Common.Types.MessageSearchCriteria criteria, string sortCriteria)
        {
            if (serviceInProc == null) throw new ArgumentNullException(az.ctz.Get(137687));
            if (userName == null) throw new ArgumentNullException(az.ctz.Get(6140));
            if (searchID == null) throw new ArgumentNullException(az.ctz.Get(148488));
            if (eq.xb.iyl(userName) == null) throw new ArgumentException(az.ctz.Get(174866), az.ctz.Get(6140));
            if (criteria == null) throw new ArgumentNullException(az.ctz.Get(174911));
            _serviceImpl = serviceInProc;
            _searchID = searchID;
            _criteria = criteria;
            // _sortCriteria is kept only when dm.anz.njz accepts it; otherwise it stays null and
            // is passed on as null in the completion event args.
            if (dm.anz.njz(sortCriteria)) { _sortCriteria = sortCriteria; }
            AsyncSearchResult = new AsyncSearchResult();
            AsyncSearchResult.UserName = userName;
            AsyncSearchResult.SearchStatus = AsyncSearchStatusEnum.Running;
            AsyncSearchResult.Progress = 0;
            _clientCulture = clientCulture;
        }

        /// <summary>
        /// Event will be raised when search has finished
        /// </summary>
        public event EventHandler<RalviRio.Common.Search.AsyncSearchCompletedEventArgs> Completed { add { _completed += value; } remove { _completed -= value; } }
        /// <summary>
        /// Private backing delegate for Completed; the explicit accessors route to it so that
        /// OnSearchCompleted can test and invoke it directly.
        /// </summary>
        private event EventHandler<RalviRio.Common.Search.AsyncSearchCompletedEventArgs> _completed;
        /// <summary>
        /// Result of async search
        /// </summary>
        public RalviRio.Common.Search.AsyncSearchResult AsyncSearchResult { get { return _asyncSearchResult; } private set { _asyncSearchResult = value; } }
        /// <summary>
        /// Wait for the search results for the given timeout
        /// </summary>
        /// <param name="waitTimeout">Timeout in milliseconds</param>
        /// <returns></returns>
        public bool WaitForCompletion(int waitTimeout)
        {
            // Returns false when the timeout elapses first; -1 waits without limit and 0 only
            // polls.
            return _finishedEvent.WaitOne(waitTimeout);
        }

        /// <summary>
        /// Cancel the search and free resources
        /// </summary>
        public void Dispose()
        {
            Cancel();
            lock (_syncRoot)
            {
                if (AsyncSearchResult.SearchStatus != AsyncSearchStatusEnum.Running) { _finishedEvent.Close(); }
            }
        }

        public void Start()
        {
            // Holding the lock during startup means a progress or completion callback that the
            // task fires early waits until the handlers and fields are fully set.
            lock (_syncRoot)
            {
                string userName = AsyncSearchResult.UserName;
                // The session is opened as a local service login from the loopback address with
                // port 0, under the requesting user's name.
                var endPoint = new System.Net.IPEndPoint(System.Net.IPAddress.Loopback, 0);
                var protocolIdentifier = new RalviRio.Networking.ProtocolIdentifier(endPoint);
                _sessionID = _serviceImpl.LoginUser(protocolIdentifier, ref userName, null, _clientCulture, _clientCulture, az.ctz.Get(174924), System.Environment.MachineName, RalviRio.Security.LoginProtocolFlags.Service);
                // Without a session no task is created, the result stays Running and the finished
                // event is never set.
                if (!_sessionID.HasValue) { throw new RalviRio.Common.Interfaces.ServerAccessDeniedException(); }
                _service = RalviRio.ServiceInterface.RalviRioServiceClient.UnwrapObject(_serviceImpl, protocolIdentifier, _sessionID.Value);
                _searchTask = new RalviRio.Common.Workers.MessageSearchTask(_service, _criteria);
                _searchTask.Completed += OnSearchCompleted;
                _searchTask.ProgressChanged += OnSearchProgressChanged;
                _searchTask.RunAsynchron();
            }
        }

        public void Cancel()
        {
            lock (_syncRoot)
            {
                // Aborting does not change SearchStatus here; it stays Running until
                // OnSearchCompleted replaces AsyncSearchResult with the final result, after which
                // a further call does nothing.
                if (AsyncSearchResult.SearchStatus == AsyncSearchStatusEnum.Running && _searchTask != null) { _searchTask.Abort(); }
            }
        }

        private void OnSearchProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            lock (_syncRoot)
            {
                AsyncSearchResult.Progress = e.ProgressPercentage;
            }
        }

        private void OnSearchCompleted(object sender, RalviRio.Common.WorkerFramework.ManagedWorkerCompletedEventArgs e)
        {
            // The final values are written onto this separate object and are assigned to
            // AsyncSearchResult only at the end, so readers see the Running result until every
            // field is filled in.
            RalviRio.Common.Search.AsyncSearchResult result = AsyncSearchResult.jin();
            lock (_syncRoot)
            {
                result.FinishedTime = DateTime.UtcNow;
                var searchTask = sender as RalviRio.Common.Workers.MessageSearchTask;
                switch (e.Result.Type)
                {
                    // None and CompletedWithWarnings count as success: progress is forced to 100,
                    // and the message count is copied when the task has a result.
                    case RalviRio.Common.WorkerFramework.ManagedWorkerResultType.None:
                    case RalviRio.Common.WorkerFramework.ManagedWorkerResultType.Succeeded:
                    case RalviRio.Common.WorkerFramework.ManagedWorkerResultType.CompletedWithWarnings:
                        result.SearchStatus = AsyncSearchStatusEnum.Succeeded;
                        result.Progress = 100;
                        if (searchTask != null && searchTask.SearchResult != null) { result.FoundMessageCount = searchTask.SearchResult.MessageCount; }
                        break;
                    case RalviRio.Common.WorkerFramework.ManagedWorkerResultType.Failed:
                    case RalviRio.Common.WorkerFramework.ManagedWorkerResultType.Disconnected:
                    case RalviRio.Common.WorkerFramework.ManagedWorkerResultType.ThreadAbort:
                    case RalviRio.Common.WorkerFramework.ManagedWorkerResultType.CompletedWithErrors:
                        result.SearchStatus = AsyncSearchStatusEnum.Failed;
                        if (searchTask != null)
                        {
                            result.ErrorCode = searchTask.ErrorCode;
                            result.ErrorMessage = searchTask.ErrorMessage;
                            result.InnerErrorCode = searchTask.InnerErrorCode;
                        }
                        break;
                    case RalviRio.Common.WorkerFramework.ManagedWorkerResultType.Cancelled:
                        result.SearchStatus = AsyncSearchStatusEnum.Canceled;
                        break;
                }
                // The event is raised while _syncRoot is held and before the finished event is
                // set, so subscribers have stored the outcome before any waiter wakes.
                if (_completed != null)
                {
                    if (searchTask != null && searchTask.SearchResult != null)
                    {
                        _completed(this, new AsyncSearchCompletedEventArgs(_searchID, result, _sortCriteria, searchTask.SearchResult));
                    }
                    else
                    {
                        _completed(this, new AsyncSearchCompletedEventArgs(_searchID, result, _sortCriteria, null));
                    }
                }
                // Unhooking both handlers drops the task's references back to this controller once
                // its work is done.
                _searchTask.Completed -= OnSearchCompleted;
                _searchTask.ProgressChanged -= OnSearchProgressChanged;
                // A failed logout is only logged, so the result is still published and waiters are
                // still released.
                try
                {
                    if (_sessionID.HasValue)
                    {
                        _serviceImpl.LogoutUser(_sessionID.Value);
                    }
                }
                catch (Exception ex)
                {
                    DebugLog.hbm(az.ctz.Get(174941), ex);
                }
                AsyncSearchResult = result;
                // Must stay last, because waiters read this object's result, and the state left by
                // the Completed handlers, as soon as it is set.
                _finishedEvent.Set();
            }
        }
    }
}
