/*
 * Runs message searches for users in the background and holds their outcomes until clients collect
 * them. StartSearch creates a SearchController under a new GUID and waits up to a given time. A
 * search that is still running is parked in _controllers. When any controller finishes,
 * ControllerCompleted writes its hits to the result cache under the same GUID and files its final
 * status in _results. GetSearchStatus and CancelSearch look in both dictionaries and match the
 * owner case-insensitively, while a heartbeat thread reaps finished controllers and stale results
 * every five seconds.
 */
using System;
using System.Threading;
using RalviRio.Common;
using RalviRio.Common.Search;
using RalviRio.Common.Types;
using System.Collections.Generic;
using RalviRio.Core;
using System.Linq;
using RalviRio.ServiceFoundation;
using RalviRio.Common.Interfaces;

/// <summary>
/// Searches the store asynchronously and caches the search results on the server.
/// </summary>
internal sealed class SearchManager : IDisposable
{
    /// <summary>
    /// Default wait in milliseconds (5 s). It is used when a caller passes no wait or a negative
    /// one.
    /// </summary>
    public static readonly int DefaultWaitPeriod = 5 * 1000;
    
    private readonly ServiceHost _serviceInProc;
    /// <summary>
    /// Signalled only by Dispose. The heartbeat loop waits on it both as its five-second timer and
    /// as its stop signal.
    /// </summary>
    private readonly ManualResetEvent _evtDisposed;
    /// <summary>
    /// Null when the heartbeat is disabled, so Dispose checks it before joining.
    /// </summary>
    private readonly Thread _heartbeatThread;
    
    // dictionary stores the search objects associated with a search id
    private Dictionary<string, SearchController> _controllers = new Dictionary<string, SearchController>();
    // dictionary stores the search results per user associated with a search id
    private Dictionary<string, AsyncSearchState> _results = new Dictionary<string, AsyncSearchState>();
    /// <summary>
    /// Guards both dictionaries. Every read or change of them, including the one in RemoveResult,
    /// happens under this lock.
    /// </summary>
    private readonly object _syncObj;

    private SearchResultCache _searchResultCache;

    public SearchManager(ServiceHost serviceInProc, bool disableHeartbeat)
    {
        if (serviceInProc == null)
            throw new ArgumentNullException("serviceInProc");

        _serviceInProc = serviceInProc;
        _searchResultCache = new SearchResultCache();

        _evtDisposed = new ManualResetEvent(false);
        _syncObj = new object();

        // Without the heartbeat, old results leave _results only when they are fetched or
        // cancelled. The thread is a background thread, so it does not keep the process alive.
        if (!disableHeartbeat)
        {
            _heartbeatThread = new Thread(HeartbeatThreadStart);
            _heartbeatThread.IsBackground = true;
            _heartbeatThread.Start();
        }
    }

    public AsyncSearchStatus StartSearch(string userName, string clientCulture, MessageSearchCriteria criteria, string sortCriteria, int? waitForResult)
    {
        ArgumentValidator.UserName(userName, "userName");
        if (criteria == null)
            throw new ArgumentNullException("criteria");
        if (sortCriteria == null)
            throw new ArgumentNullException("sortCriteria");
        if (!SortCriteriaValidator.IsValid(sortCriteria))
            throw new ArgumentOutOfRangeException("sortCriteria");

        // The GUID doubles as the cache ID: ControllerCompleted stores the hits under it, and
        // clients pass it to the cache methods later.
        string searchID = Guid.NewGuid().ToString();
        // Example: a waitForResult of null or -1 gives 5000 ms, while 0 only checks whether the
        // search is already done.
        int wait = waitForResult ?? DefaultWaitPeriod;
        if (wait < 0)
            wait = DefaultWaitPeriod;

        SearchController controller = new SearchController(_serviceInProc, userName, clientCulture, searchID, criteria, sortCriteria);
        try
        {
            // The handler is attached before Start, so a search that finishes at once still
            // reports its result.
            controller.Completed += new EventHandler<SearchCompletedEventArgs>(ControllerCompleted);
            controller.Start();

            // When the wait succeeds, ControllerCompleted has already run, because the controller
            // raises Completed before it signals completion, so _results holds the entry. The
            // controller was never added to _controllers. This path therefore removes the result
            // and disposes the controller itself, and the final status is returned only here.
            if (controller.WaitForCompletion(wait))
            {
                lock (_syncObj)
                {
                    AsyncSearchStatus result = StatusConverter.FromStatusResult(searchID, _results[searchID]);
                    RemoveResult(userName, searchID);
                    controller.Completed -= new EventHandler<SearchCompletedEventArgs>(ControllerCompleted);
                    controller.Dispose();
                    return result;
                }
            }
            else
            {
                lock (_syncObj)
                {
                    // A timed-out search is parked here for GetSearchStatus. Its status is read
                    // from the live controller, which still shows Active and the current progress.
                    _controllers.Add(searchID, controller);
                    return StatusConverter.FromStatusResult(searchID, _controllers[searchID].AsyncSearchResult);
                }
            }
        }
        catch (Exception ex)
        {
            // Any failure, including a refused session login in Start, disposes the controller and
            // rethrows with the original stack trace.
            Logger.Exception("SearchManager.StartSearch", ex);
            if (controller != null)
                controller.Dispose();
            ExceptionFormatter.PreserveStackTraceBeforeRethrow(ex);
            throw;
        }
    }

    public AsyncSearchStatus GetSearchStatus(string userName, string searchID, int? waitForResult)
    {
        ArgumentValidator.UserName(userName, "userName");
        ArgumentValidator.Guid(searchID, "searchID");

        int waitPeriod = waitForResult ?? DefaultWaitPeriod;
        if (waitPeriod < 0)
            waitPeriod = DefaultWaitPeriod;

        SearchController controller = null;

        // Finished results are checked first. A result owned by another user is treated as not
        // found, the same as a missing one.
        lock (_syncObj)
        {
            if (_results.ContainsKey(searchID) && _results[searchID].UserName.ToLowerInvariant() == userName.ToLowerInvariant())
            {
                AsyncSearchStatus result = StatusConverter.FromStatusResult(searchID, _results[searchID]);
                // A final status is handed out once. After it is returned the entry is gone, and a
                // later call throws SearchNotFoundException.
                if (result.Status != AsyncSearchStatusEnum.Active)
                    RemoveResult(userName, searchID);
                return result;
            }
            else if(_controllers.ContainsKey(searchID) && _controllers[searchID].AsyncSearchResult.UserName.ToLowerInvariant() == userName.ToLowerInvariant())
            {
                controller = _controllers[searchID];
            }
        }

        // The wait happens outside the lock, so other calls and ControllerCompleted, which needs
        // the lock, are not blocked meanwhile.
        if (controller != null)
        {
            // Once completion is seen, ControllerCompleted has moved the status into _results. A
            // controller it already disposed also reports completion here.
            if (controller.AsyncSearchResult.SearchStatus != AsyncSearchStatusEnum.Active || controller.WaitForCompletion(waitPeriod))
            {
                lock (_syncObj)
                {
                    AsyncSearchState state;
                    // The entry can be missing if a concurrent GetSearchStatus or CancelSearch
                    // took it first.
                    if (!_results.TryGetValue(searchID, out state))
                        throw new SearchNotFoundException(SR.AsyncSearchNotFound);
                    AsyncSearchStatus result = StatusConverter.FromStatusResult(searchID, state);
                    RemoveResult(userName, searchID);
                    return result;
                }
            }
            else
                return StatusConverter.FromStatusResult(searchID, controller.AsyncSearchResult);
        }
        else
        {
            throw new SearchNotFoundException(SR.AsyncSearchNotFound);
        }
    }

    public void CancelSearch(string userName, string searchID)
    {
        ArgumentValidator.UserName(userName, "userName");
        ArgumentValidator.Guid(searchID, "searchID");

        bool found = false;

        lock (_syncObj)
        {
            // Both dictionaries are checked, so an uncollected result and a running search are
            // each removed.
            if (RemoveResult(userName, searchID))
            {
                found = true;
            }
            if (_controllers.ContainsKey(searchID) && _controllers[searchID].AsyncSearchResult.UserName.ToLowerInvariant() == userName.ToLowerInvariant())
            {
                SearchController controller = _controllers[searchID];
                _controllers.Remove(searchID);
                // Disposing the controller also cancels its worker. ControllerCompleted later
                // finds no entry in _controllers and only records the final status and cached
                // hits.
                controller.Dispose();
                found = true;
            }
        }

        if (!found)
            throw new SearchNotFoundException(SR.AsyncSearchNotFound);
    }

    public SearchResult2 GetMessagesFromResultCache(string userName, string cacheID, int? messageIndexStart, int? messageCount, string sortCriteria)
    {
        ArgumentValidator.UserName(userName, "userName");
        ArgumentValidator.Guid(cacheID, "cacheID");
        if (sortCriteria == null)
            throw new ArgumentNullException("sortCriteria");
        if (!SortCriteriaValidator.IsValid(sortCriteria))
            throw new ArgumentOutOfRangeException("sortCriteria");

        SearchResult2 searchResult = new SearchResult2();

        SearchResultList cacheResult;
        // When the cache has no entry for this user and cache ID, the caller is told to repeat the
        // search.
        if (!_searchResultCache.GetSearchResultCacheEntry(userName, cacheID, messageIndexStart, messageCount, sortCriteria, out cacheResult))
            throw new ServerException("The requested cached search result is not or no longer available. Please renew your search request.");

        searchResult.MessageCount = cacheResult.MessageCount;
        searchResult.CacheID = cacheID;
        // The cache list's items are copied into a fresh SearchResult2 that carries the cache ID
        // back to the caller.
        foreach (var i in cacheResult)
            searchResult.Add(i);

        return searchResult;
    }
    /// <summary>
    /// Works like GetMessagesFromResultCache, but the cache locates the list using the message
    /// given by gid and mid instead of a start index and count.
    /// </summary>
    public SearchResult2 FindMessageInResultCache(string userName, string cacheID, int gid, long mid, string sortCriteria)
    {
        ArgumentValidator.UserName(userName, "userName");
        ArgumentValidator.Guid(cacheID, "cacheID");
        if (sortCriteria == null)
            throw new ArgumentNullException("sortCriteria");
        if (!SortCriteriaValidator.IsValid(sortCriteria))
            throw new ArgumentOutOfRangeException("sortCriteria");

        SearchResult2 searchResult = new SearchResult2();

        SearchResultList cacheResult;
        if (!_searchResultCache.FindSearchResultCacheEntry(userName, cacheID, gid, mid, sortCriteria, out cacheResult))
            throw new ServerException("The requested cached search result is not or no longer available. Please renew your search request.");

        searchResult.MessageCount = cacheResult.MessageCount;
        searchResult.CacheID = cacheID;
        foreach (var i in cacheResult)
            searchResult.Add(i);

        return searchResult;
    }

    public bool DeleteResultCacheEntry(string userName, string cacheID)
    {
        ArgumentValidator.UserName(userName, "userName");
        ArgumentValidator.Guid(cacheID, "searchID");

        return _searchResultCache.DeleteSearchResultCacheEntry(userName, cacheID);
    }

    /// <summary>
    /// The heartbeat also calls this for every finished result still waiting in _results, using the
    /// search ID as the cache ID, so those cached hits stay alive until they are collected or
    /// expire.
    /// </summary>
    public bool KeepAliveResultCacheEntry(string userName, string cacheID)
    {
        ArgumentValidator.UserName(userName, "userName");
        ArgumentValidator.Guid(cacheID, "searchID");

        return _searchResultCache.KeepAliveResultCacheEntry(userName, cacheID);
    }

    public bool RemoveMessagesFromResultCacheEntry(string userName, string cacheID, MessageIdentifier[] messageList)
    {
        ArgumentValidator.UserName(userName, "userName");
        ArgumentValidator.Guid(cacheID, "cacheID");
        // An empty list is rejected rather than treated as a no-op.
        if (messageList == null || messageList.Length == 0)
            throw new ArgumentOutOfRangeException("messageList", "Message list must not be empty");

        return _searchResultCache.RemoveMessagesFromSearchResultCacheEntry(userName, cacheID, messageList);
    }

    public void Dispose()
    {
        SearchController[] controllersToDispose;
        lock (_syncObj)
        {
            // The event is set first, so the heartbeat stops at its next check, even one that is
            // already waiting for this lock.
            _evtDisposed.Set();

            // Finished controllers are disposed at once. Running ones are only asked to cancel,
            // since their completion still needs this lock.
            foreach (var controller in _controllers.Where(c => c.Value.AsyncSearchResult.SearchStatus != AsyncSearchStatusEnum.Active).ToArray())
            {
                _controllers.Remove(controller.Key);
                controller.Value.Dispose();
            }

            foreach (var controller in _controllers.Values)
                controller.CancelAsync();
        }

        if (_heartbeatThread != null)
            _heartbeatThread.Join();

        controllersToDispose = null;
        lock (_syncObj)
        {
            // A snapshot is taken because ControllerCompleted removes entries from _controllers as
            // the cancelled searches finish.
            controllersToDispose = _controllers.Values.ToArray();
        }
        if (controllersToDispose != null)
        {
            foreach (var controller in controllersToDispose)
            {
                // Waits without limit for each cancelled search. A controller already disposed by
                // ControllerCompleted returns at once.
                controller.WaitForCompletion(-1);
                controller.Dispose();
            }
        }
        lock (_syncObj)
        {
            _controllers.Clear();
            _results.Clear();
        }

        DisposeHelper.DisposeAndNull(ref _searchResultCache);
    }

    private void HeartbeatThreadStart()
    {
        try
        {
            // WaitOne with 5000 ms acts as the tick. It returns true and ends the loop as soon as
            // Dispose signals.
            while (!_evtDisposed.WaitOne(5000))
            {
                try
                {
                    lock (_syncObj)
                    {
                        // Rechecked after taking the lock, since Dispose may have signalled while
                        // this thread was waiting for it.
                        if (_evtDisposed.WaitOne(0))
                            return;

                        // remove old results
                        foreach (var controller in _controllers.Where(c => c.Value.AsyncSearchResult.SearchStatus != AsyncSearchStatusEnum.Active).ToArray())
                        {
                            _controllers.Remove(controller.Key);
                            controller.Value.Dispose();
                        }
                        // A result is dropped when it has no FinishedTime or finished more than 60
                        // minutes ago. For example, one that finished at time T survives until the
                        // first tick after T plus 60 minutes.
                        foreach (var result in _results.Where(r => !r.Value.FinishedTime.HasValue || r.Value.FinishedTime.Value.AddMinutes(60) < DateTime.UtcNow).ToArray())
                            _results.Remove(result.Key);

                        // synchronize search result cache
                        foreach (var result in _results)
                        {
                            // Failed and cancelled results are not kept alive in the cache.
                            if(result.Value.SearchStatus == AsyncSearchStatusEnum.Finished)
                                KeepAliveResultCacheEntry(result.Value.UserName, result.Key);
                        }
                    }
                }
                catch (Exception e)
                {
                    // An error in one sweep is logged, and the loop continues with the next tick.
                    Logger.Exception("SearchManager.HeartbeatThreadStart:Synchronize", e);
                }
            }
        }
        catch (Exception e)
        {
            Logger.Exception("SearchManager.HeartbeatThreadStart", e);
        }
    }

    /// <summary>
    /// Called from the controller's completion handler before the controller signals completion, so
    /// anyone woken by WaitForCompletion finds the status in _results.
    /// </summary>
    private void ControllerCompleted(object sender, SearchCompletedEventArgs e)
    {
        lock (_syncObj)
        {
            string searchID = e.SearchID;
            if (e.SearchResult != null)
            {
                // The hits go to the cache under the search ID. A search without a SearchResult
                // writes nothing.
                WriteMessagesToResultCache(e.AsyncSearchResult.UserName, searchID, e.SearchResult, e.SortCriteria);
            }
            // An existing entry is kept, so a repeated ID does not make Add throw.
            if (!_results.ContainsKey(searchID))
            {
                var asyncSearchResult = e.AsyncSearchResult;
                _results.Add(searchID, asyncSearchResult);
            }
            // Only searches parked by StartSearch are here. One that finished within StartSearch's
            // wait is cleaned up there instead.
            if (_controllers.ContainsKey(searchID))
            {
                SearchController controller = _controllers[searchID];
                _controllers.Remove(searchID);
                controller.Completed -= new EventHandler<SearchCompletedEventArgs>(ControllerCompleted);
                controller.Dispose();
            }
        }
    }

    /// <summary>
    /// Callers must hold _syncObj. Returns false when the entry is missing or owned by someone
    /// else, with user names compared case-insensitively.
    /// </summary>
    private bool RemoveResult(string userName, string searchID)
    {
        if (_results.ContainsKey(searchID) && _results[searchID].UserName.ToLowerInvariant() == userName.ToLowerInvariant())
        {
            _results.Remove(searchID);
            return true;
        }

        return false;
    }

    private void WriteMessagesToResultCache(string userName, string cacheID, SearchResult2 result, string sortCriteria)
    {
        _searchResultCache.WriteSearchResultToResultCache(userName, cacheID, result, sortCriteria);
    }
}
