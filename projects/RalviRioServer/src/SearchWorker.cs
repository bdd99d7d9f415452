/*
 * Runs one search on behalf of a user inside the server process. SearchController opens a
 * non-expiring session for the user on the in-process host, starts a SearchManagedWorker on it and
 * mirrors the worker's progress into an AsyncSearchState. When the worker finishes, the controller
 * builds the final state, raises Completed with a SearchCompletedEventArgs, logs the session out
 * and signals waiters. SearchManagedWorker creates a terminal and polls its messages on a second
 * thread for progress while MessageSearch runs. It records error codes before rethrowing any
 * failure.
 */
using RalviRio.Common.Search;
using RalviRio.Core;
using RalviRio.Common.Types;
using System;
using RalviRio.ServiceFoundation;
using System.Net;
using System.ComponentModel;
using System.Threading;
using RalviRio.Common.Interfaces;
using RalviRio.Common.WorkerFramework;
using System.Linq;

/// <summary>
/// _syncObj guards the status object, the worker reference and the deferred disposal flag across
/// Start, CancelAsync, Dispose and the worker callbacks.
/// </summary>
internal sealed class SearchController : IDisposable
{
    private readonly ServiceHost _serviceInProc;
    private readonly MessageSearchCriteria _criteria;
    private readonly string _sortCriteria;
    private readonly string _searchID;

    /// <summary>
    /// Set in WorkerCompleted after the final state is stored. It is disposed by Dispose, or right
    /// after it is set if the search was still running when Dispose was called.
    /// </summary>
    private readonly ManualResetEvent _evtCompleted = new ManualResetEvent(false);
    
    /// <summary>
    /// Empty until Start logs in. WorkerCompleted logs the session out only when it has a value.
    /// </summary>
    MSBinaryString? _sessionID;
    SessionContext _service;
    SearchManagedWorker _worker;

    public SearchController(ServiceHost serviceInProc, string userName, string clientCulture, string searchID, MessageSearchCriteria criteria, string sortCriteria)
    {
        if (serviceInProc == null)
            throw new ArgumentNullException("serviceInProc");

        if (userName == null)
            throw new ArgumentNullException("userName");

        if (searchID == null)
            throw new ArgumentNullException("searchID");

        // Normalize returning null marks a blank name, which is rejected.
        if (StringNormalizer.Normalize(userName) == null)
            throw new ArgumentException("The user name must not be empty.", "userName");

        if (criteria == null)
            throw new ArgumentNullException("criteria");

        _serviceInProc = serviceInProc;
        _searchID = searchID;
        _criteria = criteria;

        // An invalid sort criterion is kept as null and is passed on as null in
        // SearchCompletedEventArgs.
        if (SortCriteriaValidator.IsValid(sortCriteria))
            _sortCriteria = sortCriteria;

        // Status starts as Active with 0 progress. SearchManager reads this object for a search
        // that is still running.
        this.AsyncSearchResult = new AsyncSearchState();
        this.AsyncSearchResult.UserName = userName;
        this.AsyncSearchResult.SearchStatus = AsyncSearchStatusEnum.Active;
        this.AsyncSearchResult.Progress = 0;

        this.clientCulture = clientCulture;
    }

    public event EventHandler<SearchCompletedEventArgs> Completed;

    /// <summary>
    /// A negative timeout such as -1 waits without limit, as ManualResetEvent.WaitOne does.
    /// </summary>
    public bool WaitForCompletion(int millisecondsTimeout)
    {
        try
        {
            return _evtCompleted.WaitOne(millisecondsTimeout);
        }
        catch (ObjectDisposedException)
        {
            // Dispose releases the event of a search that has completed (or never started).
            return true;
        }
    }

    public AsyncSearchState AsyncSearchResult { get; private set; }

    public void Dispose()
    {
        // Cancelling first makes a running search head to completion, where the deferred disposal
        // then happens.
        this.CancelAsync();

        lock (_syncObj)
        {
            // If the worker still runs, the event must outlive this call so WorkerCompleted can
            // set it, so disposal is deferred via _disposeOnCompletion.
            if (this.AsyncSearchResult.SearchStatus != AsyncSearchStatusEnum.Active || _worker == null)
                _evtCompleted.Dispose();
            else
                _disposeOnCompletion = true;
        }
    }

    private bool _disposeOnCompletion;

    private readonly object _syncObj = new object();

    private readonly string clientCulture;

    public void Start()
    {
        lock (_syncObj)
        {
            string userName = this.AsyncSearchResult.UserName;
            // The session is opened as if from loopback with port 0, using external authentication
            // and no password. Its flags stop it from expiring, being audited or being checked for
            // a user agent.
            RemoteClientInfo remoteEndpoint = new RemoteClientInfo(new IPEndPoint(IPAddress.Loopback, 0));

            _sessionID = _serviceInProc.SessionLogin(
                remoteEndpoint,
                ref userName,
                null,
                this.clientCulture,
                this.clientCulture,
                ClientType.AsyncSearch,
                Environment.MachineName,
                LoginFlags.ExternalAuthentication | LoginFlags.DontExpire | LoginFlags.DontAuditLogin | LoginFlags.DontValidateUserAgent,
                null,
                out var passwordExpired,
                out var passwordExpirationMessage);

            // A failed login throws, and SearchManager.StartSearch then disposes the controller.
            if (!_sessionID.HasValue)
                throw new RalviRio.Common.Interfaces.ServerAccessDeniedException();

            _service = ServiceDispatcher.Create(_serviceInProc, remoteEndpoint, _sessionID.Value);
            // Handlers are attached before the worker starts, so no progress or completion is
            // missed.
            _worker = new SearchManagedWorker(_service, _criteria);
            _worker.Completed += new EventHandler<CompletedEventArgs>(WorkerCompleted);
            _worker.ProgressChanged += new ProgressChangedEventHandler(WorkerProgressChanged);
            _worker.Start();
        }
    }

    public void CancelAsync()
    {
        lock (_syncObj)
        {
            // Does nothing once the search has ended, or before Start has created the worker.
            if (this.AsyncSearchResult.SearchStatus == AsyncSearchStatusEnum.Active && _worker != null)
                _worker.CancelAsync();
        }
    }

    private void WorkerProgressChanged(object sender, ProgressChangedEventArgs e)
    {
        lock (_syncObj)
        {
            // Progress is written under the lock into the live object, until WorkerCompleted swaps
            // in the final state.
            this.AsyncSearchResult.Progress = e.ProgressPercentage;
        }
    }

    /// <summary>
    /// This method is called when the SearchManagedWorker is completed.
    /// </summary>
    /// <param name="sender">Object that raised the Completed event.</param>
    /// <param name="e">Information about completion.</param>
    private void WorkerCompleted(object sender, CompletedEventArgs e)
    {
        // A clone is filled in so the shared AsyncSearchResult stays Active until the end. It is
        // swapped in only after the event is raised and the session is logged out.
        var updatedResult = this.AsyncSearchResult.Clone();

        lock (_syncObj)
        {
            // FinishedTime drives the 60-minute expiry in SearchManager's heartbeat.
            updatedResult.FinishedTime = DateTime.UtcNow;
            var worker = sender as SearchManagedWorker;
            // None and warnings count as success. Result types not listed here keep the cloned
            // Active status.
            switch (e.Result.Type)
            {
                case ManagedWorkerResultType.None:
                case ManagedWorkerResultType.Succeeded:
                case ManagedWorkerResultType.CompletedWithWarnings:
                    updatedResult.SearchStatus = AsyncSearchStatusEnum.Finished;
                    updatedResult.Progress = 100;
                    if (worker != null && worker.SearchResult != null)
                    {
                        updatedResult.FoundMessageCount = worker.SearchResult.MessageCount;
                    }
                    break;
                case ManagedWorkerResultType.Failed:
                case ManagedWorkerResultType.Disconnected:
                case ManagedWorkerResultType.ThreadAbort:
                case ManagedWorkerResultType.CompletedWithErrors:
                    updatedResult.SearchStatus = AsyncSearchStatusEnum.Failed;
                    if (worker != null)
                    {
                        updatedResult.ErrorCode = worker.ErrorCode;
                        updatedResult.ErrorMessage = worker.ErrorMessage;
                        updatedResult.InnerErrorCode = worker.InnerErrorCode;
                    }
                    break;
                case ManagedWorkerResultType.Cancelled:
                    updatedResult.SearchStatus = AsyncSearchStatusEnum.Cancelled;
                    break;
            }
            // Completed is raised before the event is set, so SearchManager records the result
            // before WaitForCompletion returns true to anyone. The handler runs while this
            // controller's lock is held.
            if (this.Completed != null)
                this.Completed(this, new SearchCompletedEventArgs(_searchID, updatedResult, _sortCriteria, worker != null ? worker.SearchResult : null));
            _worker.Completed -= new EventHandler<CompletedEventArgs>(WorkerCompleted);
            _worker.ProgressChanged -= new ProgressChangedEventHandler(WorkerProgressChanged);

            try
            {
                // A logout failure is only logged, so the state update and the signal still
                // happen.
                if (_sessionID.HasValue)
                    _serviceInProc.SessionLogoutUnchecked(_sessionID.Value);
            }
            catch (Exception ex)
            {
                Logger.Exception("SearchController:WorkerCompleted:SessionLogout", ex);
            }

            this.AsyncSearchResult = updatedResult;
            _evtCompleted.Set();
            // When Dispose was called while the search ran, the event is set first and then
            // disposed.
            if (_disposeOnCompletion)
                _evtCompleted.Dispose();
        }
    }   // WorkerCompleted       
}

/// <summary>
/// Carries the search ID, the final state, the sort criteria and the hits, which are null when the
/// worker produced none.
/// </summary>
internal sealed class SearchCompletedEventArgs : EventArgs
{
    private string _searchID;
    private AsyncSearchState _asyncSearchResult;
    private SearchResult2 _searchResult;
    private string _sortCriteria;

    public SearchCompletedEventArgs(string searchID, AsyncSearchState asyncSearchResult, string sortCriteria, SearchResult2 searchResult)
    {
        _searchID = searchID;
        _asyncSearchResult = asyncSearchResult;
        _sortCriteria = sortCriteria;
        _searchResult = searchResult;
    }

    public string SearchID
    {
        get { return _searchID; }
    }

    public AsyncSearchState AsyncSearchResult
    {
        get { return _asyncSearchResult; }
    }

    public SearchResult2 SearchResult
    {
        get { return _searchResult; }
    }

    public string SortCriteria
    {
        get { return _sortCriteria; }
    }
}

internal sealed class SearchManagedWorker : ManagedWorkerBase
{
    /// <summary>
    /// Set when the search returns or fails, which ends the progress polling loop.
    /// </summary>
    private readonly ManualResetEvent _evtFinished;

    SessionContext _service;
    MessageSearchCriteria _criteria;
    /// <summary>
    /// Set by DoWork when it creates the terminal. CancelAsync and the progress poller both use it.
    /// </summary>
    Guid _terminalId;
    SearchResult2 _searchResult;

    /// <summary>
    /// The result of the search operation. Is <code>null</code> if no result is
    /// available, i.e. if the operation has not finished yet or has failed.
    /// </summary>
    public SearchResult2 SearchResult { get { return this._searchResult; } }

    /// <summary>
    /// The three error properties are filled only when DoWork fails. SearchController copies them
    /// into the failed state.
    /// </summary>
    public string ErrorMessage { get; private set; }
    public AsyncSearchErrorCode ErrorCode { get; private set; }
    public ApiErrorCode? InnerErrorCode { get; private set; }

    public SearchManagedWorker(SessionContext service, MessageSearchCriteria criteria)
    {
        _service = service;
        _criteria = criteria;
        _evtFinished = new ManualResetEvent(false);
    }

    public override void CancelAsync()
    {
        base.CancelAsync();

        // Besides the base cancellation, the running terminal operation is also cancelled on the
        // server.
        _service.TerminalCancelAsync(_terminalId);
    }

    private void RefreshProgress()
    {
        // Polls until DoWork sets the finish event. An empty read loops straight back.
        while (!_evtFinished.WaitOne(0))
        {
            TerminalMessage[] messages = _service.TerminalReadMessages(_terminalId, 1000, true);
            if (messages == null || messages.Length == 0)
                continue;

            foreach (TerminalMessage message in messages)
            {
                var progessArgs = message as ProgressTerminalMessage;
                if (progessArgs != null)
                    this.ReportProgress(progessArgs.ProgressPercentage.GetValueOrDefault());
            }
        }
    }

    protected override void DoWork()
    {
        try
        {
            // The terminal ties the search to its progress messages and to cancellation.
            _terminalId = _service.TerminalCreate();

            var progressThread = CultureHelper.CreateSafeThread(new ThreadStart(RefreshProgress));
            try
            {
                progressThread.Name = "";
                progressThread.Start();

                _searchResult = _service.MessageSearch(_terminalId, _criteria, false);
            }
            finally
            {
                // The finish event is set before Join, so RefreshProgress leaves its loop. The
                // terminal is closed only after the poller has stopped reading it.
                _evtFinished.Set();
                progressThread.Join();
                _service.TerminalClose(_terminalId);
            }
        }
        catch (ServerAccessDeniedException ex)
        {
            Logger.Exception("SearchManagedWorker:ExecuteSearch", ex);
            // Access denied gets its own error code, and the server's code is kept as the inner
            // code.
            this.ErrorCode = AsyncSearchErrorCode.AccessDenied;
            this.ErrorMessage = ExceptionFormatter.Format(ex);
            this.InnerErrorCode = (ApiErrorCode)ex.ErrorCode;
            throw;
        }
        catch (Exception ex)
        {
            Logger.Exception("SearchManagedWorker:ExecuteSearch", ex);
            // Other failures are Unspecified. An inner code is recorded only for a
            // ServerException.
            this.ErrorCode = AsyncSearchErrorCode.Unspecified;
            this.ErrorMessage = ExceptionFormatter.Format(ex);
            var serverException = ex as ServerException;
            if (serverException != null)
                this.InnerErrorCode = (ApiErrorCode)serverException.ErrorCode;
            throw;
        }
    }
}
