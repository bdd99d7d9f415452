/*
 * Tracks per-user archive searches run by AsyncSearchController. Running controllers and finished
 * results are kept in two dictionaries guarded by _syncRoot, and completed result sets go to the
 * search result cache for paging. StartSearch waits up to a timeout and returns either the final
 * status or a running status carrying the search ID. GetSearchStatus and CancelSearch look that ID
 * up later and match the user name without regard to case. A finished status is handed out once
 * and then removed. A heartbeat thread prunes stale entries every five seconds, and Dispose stops
 * the heartbeat and drains all searches.
 */
using System;
using System.Linq;
using System.Threading;
using System.Collections.Generic;
using RalviRio.Common.Search;
using RalviRio.Common.Types;
using RalviRio.Common;
using RalviRio.Common.Exceptions;
using RalviRio.Common.Interfaces;
using RalviRio.Networking;
using RalviRio.Storage.SearchResultCache;

namespace RalviRio.ServiceFoundation.SearchWorker
{
    /// <summary>
    /// Implements asynchronous search management, this class handles starting, canceling
    /// and obtaining results of asynchronous searches
    /// </summary>
    public sealed class AsyncSearchManager : IDisposable
    {
        /// <summary>
        /// timeout for synchronous search (5 seconds by default, unit: milliseconds)
        /// </summary>
        public static readonly int DefaultSyncSearchTimeout = 5000;

        /// <summary>
        /// Constructs the asynchronous search manager object
        /// </summary>
        /// <param name="serviceInProc">RalviRioServiceImpl object reference</param>
        /// <param name="disableHeartbeat">If this is true, normal heartbeat timer will not be created</param>
        public AsyncSearchManager(RalviRio.ServiceProcess.RalviRioServiceImpl serviceInProc, bool disableHeartbeat)
        {
            if (serviceInProc == null) throw new ArgumentNullException(az.ctz.Get(137687));
            _serviceImpl = serviceInProc;
            _searchResultCache = new RalviRio.Storage.SearchResultCache.SearchResultCacheManager();
            _stopEvent = new ManualResetEvent(false);
            _syncRoot = new object();
            // With the heartbeat disabled, nothing prunes _runningSearches or expires
            // _finishedSearches; entries leave only through the status and cancel calls or through
            // Dispose.
            if (disableHeartbeat == false)
            {
                _heartbeatThread = new Thread(new ThreadStart(HeartbeatThreadProc));
                _heartbeatThread.IsBackground = true;
                _heartbeatThread.Start();
            }
        }
        /// <summary>
        /// Starts an asynchronous search, returns immediately. If the search
        /// has already finished after the timeout value, the results will be returned.
        /// Otherwise an identifier is returned, the search is continued in the
        /// background.
        /// </summary>
        /// <param name="userName">The user name to execute the query for</param>
        /// <param name="clientCulture">Client culture of requesting client, to return language relevant search results</param>
        /// <param name="criteria">The search criteria</param>
        /// <param name="sortCriteria">RalviRio sort criteria (e.g. "Subject,-Date" means subject ascending and receive date descending)</param>
        /// <param name="timeout">Timeout in milliseconds, pass <b>null</b> for default timeout</param>
        /// <returns>AsyncSearchStatus structure describing result and status of search</returns>
        public RalviRio.Common.Search.AsyncSearchStatus StartSearch(string userName, string clientCulture, MessageSearchCriteria criteria, string sortCriteria, int? timeout)
        {
            hf.rb.hns(userName, az.ctz.Get(6140));
            if (criteria == null) throw new ArgumentNullException(az.ctz.Get(174911));
            if (sortCriteria == null) throw new ArgumentNullException(az.ctz.Get(148471));
            if (dm.anz.njz(sortCriteria) == false) throw new ArgumentOutOfRangeException(az.ctz.Get(148471));
            // The GUID string serves both as the async search ID and as the cache ID under which
            // OnSearchCompleted stores the result set.
            var searchGuid = Guid.NewGuid();
            string searchID = searchGuid.ToString();
            // Null or negative timeouts fall back to 5000 ms: null gives 5000, -1 gives 5000, and
            // 0 polls once.
            int waitTimeout = timeout ?? DefaultSyncSearchTimeout; if (waitTimeout < 0) waitTimeout = DefaultSyncSearchTimeout;
            AsyncSearchController controller = new AsyncSearchController(_serviceImpl, userName, clientCulture, searchID, criteria, sortCriteria);
            try
            {
                // Subscribing before Start ensures that a search which completes immediately still
                // reaches OnSearchCompleted.
                controller.Completed += OnSearchCompleted;
                controller.Start();
                if (controller.WaitForCompletion(waitTimeout))
                {
                    lock (_syncRoot)
                    {
                        // The entry exists because the controller raises Completed, and this
                        // manager records the result, before it sets the event that
                        // WaitForCompletion observed.
                        var status = cm.yx.jho(searchID, _finishedSearches[searchID]);
                        // A finished status is returned only once; the cached message pages under
                        // the same ID stay available to GetSearchResultPage.
                        RemoveAsyncSearchResult(userName, searchID);
                        return status;
                    }
                }
                else
                {
                    lock (_syncRoot)
                    {
                        // Only a search that is still running after the wait is tracked; its
                        // status is read from the controller, so it reports Running with the
                        // latest progress.
                        _runningSearches.Add(searchID, controller);
                        return cm.yx.jho(searchID, _runningSearches[searchID].AsyncSearchResult);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLog.hbm(az.ctz.Get(175051), ex);
                // Disposing the controller aborts its task when that task was started and is still
                // running.
                if (controller != null) { controller.Dispose(); }
                hf.qf.hga(ex);
                throw;
            }
        }
        /// <summary>
        /// Gets the status of an asynchronous search, optionally waits for the specified timeout. Attention:
        /// The result of a search can only be retrieved once
        /// </summary>
        /// <param name="userName">The user name to execute the query for</param>
        /// <param name="searchID">The search ID to get the status for</param>
        /// <param name="timeout">Timeout in milliseconds, pass <b>null</b> for default timeout</param>
        /// <returns>Status structure</returns>
        public RalviRio.Common.Search.AsyncSearchStatus GetSearchStatus(string userName, string searchID, int? timeout)
        {
            hf.rb.hns(userName, az.ctz.Get(6140)); hf.rb.hor(searchID, az.ctz.Get(148488));
            int waitTimeout = timeout ?? DefaultSyncSearchTimeout; if (waitTimeout < 0) waitTimeout = DefaultSyncSearchTimeout;
            AsyncSearchController controller = null;
            lock (_syncRoot)
            {
                // Finished results are checked first, because completion removes the controller
                // from _runningSearches and adds the result here.
                if (_finishedSearches.ContainsKey(searchID) && _finishedSearches[searchID].UserName.ToLowerInvariant() == userName.ToLowerInvariant())
                {
                    var status = cm.yx.jho(searchID, _finishedSearches[searchID]);
                    // A status that is still Running is kept, so the caller can ask again.
                    if (status.Status != AsyncSearchStatusEnum.Running) { RemoveAsyncSearchResult(userName, searchID); }
                    return status;
                }
                else if (_runningSearches.ContainsKey(searchID) && _runningSearches[searchID].AsyncSearchResult.UserName.ToLowerInvariant() == userName.ToLowerInvariant())
                {
                    // The controller is taken under the lock but waited on outside it, because its
                    // completion needs _syncRoot to record the result; waiting inside the lock
                    // would block that.
                    controller = _runningSearches[searchID];
                }
            }
            if (controller != null)
            {
                // A controller that has already left Running skips the wait.
                if (controller.AsyncSearchResult.SearchStatus != AsyncSearchStatusEnum.Running || controller.WaitForCompletion(waitTimeout))
                {
                    lock (_syncRoot)
                    {
                        // The same ordering as in StartSearch ensures the finished entry was
                        // added; a concurrent poll may already have taken it.
                        if (!_finishedSearches.ContainsKey(searchID)) { return cm.yx.jho(searchID, controller.AsyncSearchResult); }
                        var status = cm.yx.jho(searchID, _finishedSearches[searchID]);
                        RemoveAsyncSearchResult(userName, searchID);
                        return status;
                    }
                }
                else
                {
                    return cm.yx.jho(searchID, controller.AsyncSearchResult);
                }
            }
            else
            {
                // Thrown both for an unknown ID and for an ID whose entry belongs to a different
                // user name.
                throw new RalviRio.Common.Interfaces.SearchNotFoundException(RalviRio.Common.Interfaces.SearchNotFoundReason.AsyncSearchNotFound);
            }
        }
        /// <summary>
        /// Cancels an asynchronous search
        /// <para>Attention: This will also remove the search results!</para>
        /// </summary>
        /// <param name="userName">The user name to execute the query for</param>
        /// <param name="searchID">The search ID of the search to cancel</param>
        public void CancelSearch(string userName, string searchID)
        {
            hf.rb.hns(userName, az.ctz.Get(6140)); hf.rb.hor(searchID, az.ctz.Get(148488));
            bool found = false;
            lock (_syncRoot)
            {
                // Both stores are checked, so the call works before and after completion; found
                // becomes true if either one held the ID for this user.
                if (RemoveAsyncSearchResult(userName, searchID)) { found = true; }
                if (_runningSearches.ContainsKey(searchID) && _runningSearches[searchID].AsyncSearchResult.UserName.ToLowerInvariant() == userName.ToLowerInvariant())
                {
                    AsyncSearchController controller = _runningSearches[searchID];
                    _runningSearches.Remove(searchID);
                    // The Completed handler is not removed here, so a completion that follows the
                    // abort still reaches OnSearchCompleted.
                    controller.Dispose();
                    found = true;
                }
            }
            if (found == false) throw new RalviRio.Common.Interfaces.SearchNotFoundException(RalviRio.Common.Interfaces.SearchNotFoundReason.AsyncSearchNotFound);
        }
        /// <summary>
        /// Gets the result of a synchronous search. This will cache the results of a search and returns the cached results in a max sized page. 
        /// </summary>
        /// <param name="userName">The user name to execute the query for</param>
        /// <param name="cacheID">The ID of the cached serach result</param>
        /// <param name="pageSize">Maximum number of messages that should be returned</param>
        /// <param name="pageToken">Page token or <b>null</b></param>
        /// <param name="sortCriteria">RalviRio sort criteria (e.g. "Subject,-Date" means subject ascending and receive date descending)</param>
        /// <returns>The search result</returns>
        public RalviRio.Common.Types.MessageSearchResult GetSearchResultPage(string userName, string cacheID, int? pageSize, int? pageToken, string sortCriteria)
        {
            hf.rb.hns(userName, az.ctz.Get(6140)); hf.rb.hor(cacheID, az.ctz.Get(148501));
            if (sortCriteria == null) throw new ArgumentNullException(az.ctz.Get(148471));
            if (dm.anz.njz(sortCriteria) == false) throw new ArgumentOutOfRangeException(az.ctz.Get(148471));
            var searchResult = new MessageSearchResult();
            // The cache lookup is keyed by user name as well as cache ID; any false return becomes
            // the same ServerException.
            if (!_searchResultCache.yag(userName, cacheID, pageSize, pageToken, sortCriteria, out RalviRio.Common.Types.ObjectCachePage page))
                throw new RalviRio.Common.Interfaces.ServerException(az.ctz.Get(175088));
            // The page is copied into a new MessageSearchResult, and CacheID echoes the caller's
            // ID so the next page can be requested with it.
            searchResult.MessageCount = page.MessageCount;
            searchResult.CacheID = cacheID;
            foreach (RalviRio.Common.Types.SearchResultItem item in page)
                searchResult.Add(item);
            return searchResult;
        }
        /// <summary>
        /// Gets the result of a synchronous search. This will cache the results of a search and returns the cached results in a max sized page. 
        /// </summary>
        /// <param name="userName">The user name to execute the query for</param>
        /// <param name="cacheID">The ID of the cached serach result</param>
        /// <param name="startIndex">Start index</param>
        /// <param name="checkSum">Checksum over the current next n messages for the given start index</param>
        /// <param name="sortCriteria">RalviRio sort criteria (e.g. "Subject,-Date" means subject ascending and receive date descending)</param>
        /// <returns>The search result</returns>
        public RalviRio.Common.Types.MessageSearchResult GetSearchResultPageByIndex(string userName, string cacheID, int startIndex, long checkSum, string sortCriteria)
        {
            hf.rb.hns(userName, az.ctz.Get(6140)); hf.rb.hor(cacheID, az.ctz.Get(148501));
            if (sortCriteria == null) throw new ArgumentNullException(az.ctz.Get(148471));
            if (dm.anz.njz(sortCriteria) == false) throw new ArgumentOutOfRangeException(az.ctz.Get(148471));
            var searchResult = new MessageSearchResult();
            // Works like GetSearchResultPage, but the page is chosen by a start index and a
            // checksum instead of a page size and a token.
            if (!_searchResultCache.yah(userName, cacheID, startIndex, checkSum, sortCriteria, out RalviRio.Common.Types.ObjectCachePage page))
                throw new RalviRio.Common.Interfaces.ServerException(az.ctz.Get(175088));
            searchResult.MessageCount = page.MessageCount;
            searchResult.CacheID = cacheID;
            foreach (RalviRio.Common.Types.SearchResultItem item in page)
                searchResult.Add(item);
            return searchResult;
        }
        /// <summary>
        /// Cancels a synchronous search and frees resources
        /// </summary>
        /// <param name="userName">The user name to execute the query for</param>
        /// <param name="cacheID">The cache ID of the synchronous search</param>
        /// <returns>true if the search was canceled, false if the search could not be found</returns>
        public bool CancelSyncSearch(string userName, string cacheID)
        {
            hf.rb.hns(userName, az.ctz.Get(6140)); hf.rb.hor(cacheID, az.ctz.Get(148488));
            // Only the result cache is touched; async search entries under the same ID stay in the
            // dictionaries.
            return _searchResultCache.yak(userName, cacheID);
        }
        /// <summary>
        /// Ends a synchronous search. Resources will be freed.
        /// </summary>
        /// <param name="userName">The user name to execute the query for</param>
        /// <param name="cacheID">The cache ID of the synchronous search</param>
        /// <returns>true if the operation was successful, false if the cached messages could not be found</returns>
        public bool EndSyncSearch(string userName, string cacheID)
        {
            hf.rb.hns(userName, az.ctz.Get(6140)); hf.rb.hor(cacheID, az.ctz.Get(148488));
            return _searchResultCache.yaf(userName, cacheID);
        }
        /// <summary>
        /// Can only be called from a pop3 commands:
        /// Removes the passed message identifiers from the list of cached search
        /// results.
        /// </summary>
        /// <param name="userName">The user name to execute the query for</param>
        /// <param name="cacheID">The cache ID of the synchronous search</param>
        /// <param name="messageIds">Message identifiers to remove</param>
        /// <returns></returns>
        public bool RemoveMessagesFromSearchResult(string userName, string cacheID, RalviRio.Common.Types.MessageIdentifier[] messageIds)
        {
            hf.rb.hns(userName, az.ctz.Get(6140)); hf.rb.hor(cacheID, az.ctz.Get(148501));
            // A null or empty identifier list is rejected before the cache is touched.
            if (messageIds == null || messageIds.Length == 0) throw new ArgumentOutOfRangeException(az.ctz.Get(137366), az.ctz.Get(175222));
            return _searchResultCache.yal(userName, cacheID, messageIds);
        }

        /// <summary>
        /// Disconnect from search manager
        /// </summary>
        public void Dispose()
        {
            // Setting the stop event inside the lock lets a heartbeat pass that already holds the
            // lock finish first; any later pass sees the flag and returns.
            lock (_syncRoot)
            {
                _stopEvent.Set();
                // ToArray copies the matches so the dictionary can be changed inside the loop.
                foreach (var finished in _runningSearches.Where(entry => entry.Value.AsyncSearchResult.SearchStatus != AsyncSearchStatusEnum.Running).ToArray())
                {
                    _runningSearches.Remove(finished.Key);
                    finished.Value.Dispose();
                }
                foreach (var controller in _runningSearches.Values)
                {
                    // Running searches are only asked to abort here; their completion callbacks
                    // need _syncRoot, so they can proceed only after this block.
                    controller.Cancel();
                }
            }
            // Joined outside the lock, because the heartbeat takes _syncRoot before it checks the
            // stop event.
            _heartbeatThread?.Join();
            AsyncSearchController[] controllers = null;
            lock (_syncRoot)
            {
                // A snapshot is needed because completions remove entries from _runningSearches
                // while the loop below waits.
                controllers = _runningSearches.Values.ToArray();
            }
            if (controllers != null)
            {
                foreach (var controller in controllers)
                {
                    // -1 waits without limit for each aborted search to report completion before
                    // the controller is disposed.
                    controller.WaitForCompletion(-1); controller.Dispose();
                }
            }
            lock (_syncRoot)
            {
                // By this point every waited controller has run its completion callback, because a
                // controller sets its finished event only after raising Completed.
                _runningSearches.Clear();
                _finishedSearches.Clear();
            }
            eq.ww.ivu<RalviRio.Storage.SearchResultCache.SearchResultCacheManager>(ref _searchResultCache);
            _stopEvent.Dispose();
        }

        /// <summary>
        /// Heartbeat to ensure running searches and removal of old search results 
        /// </summary>
        private void HeartbeatThreadProc()
        {
            try
            {
                // Waits 5000 ms per cycle and ends the loop as soon as the stop event is set.
                while (_stopEvent.WaitOne(5000) == false)
                {
                    try
                    {
                        lock (_syncRoot)
                        {
                            // Rechecked under the lock, because Dispose may have set the stop
                            // event while this thread waited for _syncRoot.
                            if (_stopEvent.WaitOne(0)) { return; }
                            // remove finished searches
                            foreach (var finished in _runningSearches.Where(entry => entry.Value.AsyncSearchResult.SearchStatus != AsyncSearchStatusEnum.Running).ToArray())
                            {
                                // This also covers controllers that finished without being removed
                                // by OnSearchCompleted, such as one that StartSearch adds after
                                // its completion has already run.
                                _runningSearches.Remove(finished.Key);
                                finished.Value.Dispose();
                            }

                            foreach (var entry in _finishedSearches)
                            {
                                if (entry.Value.SearchStatus == AsyncSearchStatusEnum.Succeeded && (entry.Value.FinishedTime.HasValue == false || entry.Value.FinishedTime.Value.AddMinutes(60) < DateTime.UtcNow))
                                {
                                    // Each succeeded result that is about to expire has its
                                    // cached result set ended, using the search ID as the cache
                                    // ID; EndSyncSearch does not touch the dictionary being
                                    // enumerated.
                                    EndSyncSearch(entry.Value.UserName, entry.Key);
                                }
                            }

                            // remove async search results without finish time or finished more than 60 minutes ago
                            foreach (var expired in _finishedSearches.Where(entry => entry.Value.FinishedTime.HasValue == false || entry.Value.FinishedTime.Value.AddMinutes(60) < DateTime.UtcNow).ToArray())
                            {
                                // A result finished at 12:00 UTC is dropped on the first tick
                                // after 13:00; a result with no FinishedTime is dropped on the
                                // next tick.
                                _finishedSearches.Remove(expired.Key);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // An error in one pass is logged and the loop continues on the next tick;
                        // the outer catch logs anything that ends the thread.
                        DebugLog.hbm(az.ctz.Get(175263), ex);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLog.hbm(az.ctz.Get(175328), ex);
            }
        }

        /// <summary>
        /// Callback that will be called when an asynchronous search has finished
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnSearchCompleted(object sender, RalviRio.Common.Search.AsyncSearchCompletedEventArgs e)
        {
            // Runs on the controller's completion path while the controller holds its own lock.
            lock (_syncRoot)
            {
                string searchID = e.SearchID;
                if (e.SearchResult != null)
                {
                    // Only a non-null result set is cached; it is stored under the search ID, so
                    // that ID later serves as the cache ID for paging.
                    AddSyncSearchResult(e.AsyncSearchResult.UserName, searchID, e.SearchResult, e.SortCriteria);
                }
                // An existing entry for the ID is never overwritten.
                if (!_finishedSearches.ContainsKey(searchID))
                {
                    var result = e.AsyncSearchResult;
                    _finishedSearches.Add(searchID, result);
                }
                if (_runningSearches.ContainsKey(searchID))
                {
                    AsyncSearchController controller = _runningSearches[searchID];
                    _runningSearches.Remove(searchID);
                    // Removing the handler drops this manager from the controller's event before
                    // the controller is released.
                    controller.Completed -= OnSearchCompleted;
                    controller.Dispose();
                }
            }
        }

        /// <summary>
        /// Deletes an asynchronous search result
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="searchID"></param>
        private bool RemoveAsyncSearchResult(string userName, string searchID)
        {
            //No lock within this method ! 
            //Dependent calling methods must do the synchronisation.
            if (_finishedSearches.ContainsKey(searchID) && _finishedSearches[searchID].UserName.ToLowerInvariant() == userName.ToLowerInvariant())
            {
                // The entry is removed only when the stored user name matches, ignoring case; on a
                // mismatch the entry stays and false is returned.
                _finishedSearches.Remove(searchID); return true;
            }
            return false;
        }
        /// <summary>
        /// Adds a synchnronous search result as a file for later retrieval
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="searchID"></param>
        /// <param name="searchResult"></param>
        /// <param name="sortCriteria"></param>
        private void AddSyncSearchResult(string userName, string searchID, Common.Types.MessageSearchResult searchResult, string sortCriteria)
        {
            // Stored under the search ID, which later serves as the cache ID for paging,
            // EndSyncSearch and CancelSyncSearch.
            _searchResultCache.yai(userName, searchID, searchResult, sortCriteria);
        }

        private readonly RalviRio.ServiceProcess.RalviRioServiceImpl _serviceImpl;
        //Running searches
        private Dictionary<string, AsyncSearchController> _runningSearches = new Dictionary<string, AsyncSearchController>();
        /// <summary>
        /// Holds completed search results by search ID until they are retrieved once, canceled,
        /// expire after 60 minutes, or are cleared by Dispose.
        /// </summary>
        private Dictionary<string, RalviRio.Common.Search.AsyncSearchResult> _finishedSearches = new Dictionary<string, RalviRio.Common.Search.AsyncSearchResult>();
        /// <summary>
        /// Not readonly, because Dispose passes it by reference to eq.ww.ivu.
        /// </summary>
        private RalviRio.Storage.SearchResultCache.SearchResultCacheManager _searchResultCache;
        /// <summary>
        /// Set only by Dispose; the heartbeat reads it both in its wait and in the check under the
        /// lock.
        /// </summary>
        private readonly System.Threading.ManualResetEvent _stopEvent;
        /// <summary>
        /// Null when the heartbeat is disabled, which Dispose handles with the null-conditional
        /// Join.
        /// </summary>
        private readonly System.Threading.Thread _heartbeatThread;
        /// <summary>
        /// Guards both dictionaries; RemoveAsyncSearchResult depends on its callers holding it.
        /// </summary>
        private readonly object _syncRoot;
    }
}
