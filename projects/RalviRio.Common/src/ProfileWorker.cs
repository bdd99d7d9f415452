/*
 * Runs a subclass's DoWork on a dedicated thread and turns how it ends into a WorkerResult. Start
 * records the start time, clears cancellation and launches ThreadStart. ThreadStart publishes the
 * worker in the thread-static Current, installs a supplied or fresh UserMessageList, and maps a
 * normal return or each exception type to a result kind. Progress, status, notification and
 * completion events all go through EventTargetInvoke, which picks the thread the handlers run on.
 * Cancelling is cooperative: CancelAsync only sets a flag, and SafeToCancel turns that flag into
 * an exception inside DoWork.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using RalviRio.Common.Interfaces;
using RalviRio.Common.WorkerFramework;

public abstract class ProfileWorker : IDisposable, IWorker2
{
    /// <summary>
    /// Set only on the worker thread and only while DoWork runs, so ProgressReporter calls made
    /// from any other thread find null and do nothing.
    /// </summary>
    [ThreadStatic]
    public static ProfileWorker Current;

    private DateTime? startTime;
    private DateTime? completeTime;
    /// <summary>
    /// Volatile because CancelAsync writes it from the caller's thread while the worker thread
    /// polls it in SafeToCancel and the Report methods.
    /// </summary>
    private volatile bool cancellationPending;
    /// <summary>
    /// True from just before the thread starts until both completion events have been raised; Stop
    /// also clears it after an abort.
    /// </summary>
    private volatile bool isBusy;
    private Thread thread;
    private ISynchronizeInvoke eventTarget;
    private SynchronizationContext eventSynchronizationContext;
    private DebugLogWriter debugLogOutput;
    private UserMessageList _useUserMessageList;
    private int percentProgress;
    private string statusText;
    private WorkerResult result;
    private string threadName = "";

    protected delegate void InvokeDelegate();

    protected ProfileWorker()
    {
    }

    protected abstract void DoWork();

    private event EventHandler<CompletedEventArgs> completing;

    private event EventHandler<CompletedEventArgs> completed;

    private event ProgressChangedEventHandler progressChanged;

    public event EventHandler<CompletedEventArgs> Completing
    {
        add { completing += value; }
        remove { completing -= value; }
    }

    public event EventHandler<CompletedEventArgs> Completed
    {
        add { completed += value; }
        remove { completed -= value; }
    }

    public event ProgressChangedEventHandler ProgressChanged
    {
        add { progressChanged += value; }
        remove { progressChanged -= value; }
    }

    public event EventHandler<StatusTextEventArgs> StatusTextChanged;

    public event EventHandler<NotificationEventArgs> Notification;

    public bool CancellationPending
    {
        get { return cancellationPending; }
    }

    public bool IsBusy
    {
        get { return isBusy; }
    }

    /// <summary>
    /// Both read the ambient UserMessageList.Current, so they reflect a run's messages only while
    /// ThreadStart has that list installed.
    /// </summary>
    public virtual bool HasErrors
    {
        get { return UserMessageList.Current != null && UserMessageList.Current.HasErrors; }
    }

    public virtual bool HasWarnings
    {
        get { return UserMessageList.Current != null && UserMessageList.Current.HasWarnings; }
    }

    public DebugLogWriter DebugLogOutput
    {
        get { return debugLogOutput; }
        set { debugLogOutput = value; }
    }

    /// <summary>
    /// When set before Start, this list becomes UserMessageList.Current for the run instead of a
    /// new empty one.
    /// </summary>
    public UserMessageList UseUserMessageList
    {
        get { return _useUserMessageList; }
        set { _useUserMessageList = value; }
    }

    public ISynchronizeInvoke EventTarget
    {
        get { return eventTarget; }
        set { eventTarget = value; }
    }

    public SynchronizationContext EventSynchronizationContext
    {
        get { return eventSynchronizationContext; }
        set { eventSynchronizationContext = value; }
    }

    public DateTime? StartTime
    {
        get { return startTime; }
    }

    public DateTime? CompleteTime
    {
        get { return completeTime; }
    }

    public int PercentProgress
    {
        get { return percentProgress; }
    }

    public string StatusText
    {
        get { return statusText; }
    }

    public WorkerResult Result
    {
        get { return result; }
        // A subclass may set this during DoWork; ThreadStart then keeps that result instead of
        // deriving one from how DoWork ended.
        protected set { result = value; }
    }

    protected string ThreadName
    {
        get { return threadName; }
        set
        {
            // The value is stored only while no thread exists or no name is stored yet, and it is
            // copied to the thread only while the thread's own name is empty.
            if (thread == null || threadName == "")
            {
                threadName = value;
            }

            if (thread != null && thread.Name == "")
            {
                thread.Name = threadName;
            }
        }
    }

    /// <summary>
    /// Only raises the flag. The work stops when DoWork next calls SafeToCancel, and until then
    /// progress and status reports are dropped.
    /// </summary>
    public virtual void CancelAsync()
    {
        cancellationPending = true;
    }

    public void Start()
    {
        // A second Start during a run is ignored, so no second thread is created.
        if (isBusy)
        {
            return;
        }

        startTime = DateTime.UtcNow;
        // Cleared so that a cancel left over from a previous run doesn't stop this run at once.
        cancellationPending = false;
        thread = ThreadFactory.CreateSafeThread(ThreadStart);
        thread.Name = threadName;
        // Subclass hook that gets the thread before it starts, while settings that must be made
        // before Thread.Start can still be changed.
        BeforeStartThread(thread);
        // Set before thread.Start because ThreadStart clears it at the end. If it were set
        // afterwards, a run that finished first would be overwritten with true.
        isBusy = true;
        thread.Start();
    }

    protected virtual void BeforeStartThread(Thread thread)
    {
    }

    /// <summary>
    /// Blocks the caller until the thread ends. If a run is already going, Start returns early and
    /// this waits for that run's result instead.
    /// </summary>
    public WorkerResult StartAndWait()
    {
        Start();
        thread.Join();
        return result;
    }

    /// <summary>
    /// Returns true when nothing is running, when the thread ends within the timeout, or when it is
    /// aborted after timing out. It returns false only on a timeout with terminateOnTimeout false.
    /// </summary>
    public bool Stop(int millisecondsTimeout, bool terminateOnTimeout)
    {
        if (!isBusy)
        {
            return true;
        }

        CancelAsync();
        bool joined = thread.Join(millisecondsTimeout);
        if (!joined && terminateOnTimeout)
        {
            Trace.WriteLine("ManagedWorker.Stop : Timed out -> Thread will be aborted");
            thread.Abort();
            // The runtime rethrows ThreadAbortException at the end of ThreadStart's catch block,
            // so the steps there that clear IsBusy are skipped after an abort.
            isBusy = false;
            return true;
        }

        return joined;
    }

    /// <summary>
    /// Waits up to 2500 ms for a cooperative stop, then aborts the thread.
    /// </summary>
    public void Dispose()
    {
        Stop(2500, true);
    }

    private void ThreadStart()
    {
        // Routes this thread's Logger output to DebugLogOutput; the outer finally removes it again
        // even if a completion handler throws.
        Logger.SetCurrentThreadOutput(debugLogOutput);
        try
        {
            Logger.Info("Worker started.");
            // Clears any result from an earlier run, so the null checks below can tell whether
            // DoWork set one itself.
            result = null;
            try
            {
                ReportProgress(0);
                Current = this;
                try
                {
                    // Code called from DoWork reaches this list and the worker through these
                    // ambient slots without either being passed along.
                    UserMessageList.Current = _useUserMessageList ?? new UserMessageList();
                    using (CancellationGuard.Attach(this))
                    {
                        DoWork();
                    }
                }
                finally
                {
                    // Cleared even when DoWork throws, before the catch blocks below run.
                    Current = null;
                }

                Logger.Info("Worker completed. No exception caught.");
                // Taken only if DoWork didn't set Result itself. Errors or warnings in the message
                // list downgrade success, as CreateFinishedResult shows.
                if (result == null)
                {
                    result = CreateFinishedResult();
                }
            }
            catch (ThreadAbortException)
            {
                Logger.Warn("Worker has been aborted (ThreadAbortException).");
                if (result == null)
                {
                    result = new WorkerResult(ManagedWorkerResultType.ThreadAbort);
                }
            }
            catch (ServerCancelledException)
            {
                Logger.Warn("Worker has been cancelled.");
                if (result == null)
                {
                    result = new WorkerResult(ManagedWorkerResultType.Cancelled);
                }
            }
            catch (ServerDisconnectedException)
            {
                Logger.Warn("Worker has been cancelled (connection disconnected).");
                if (result == null)
                {
                    result = new WorkerResult(ManagedWorkerResultType.Disconnected);
                }
            }
            catch (SilentServerCancelledException)
            {
                Logger.Warn("Worker has successfully stopped.");
                if (result == null)
                {
                    result = CreateFinishedResult();
                }
            }
            catch (Exception ex)
            {
                Logger.Exception("Worker has thrown an exception.", ex);
                if (result == null)
                {
                    result = new WorkerResult(ManagedWorkerResultType.Failed);
                    result.AddPrimaryError(ExceptionHelper.Format(ex));
                    result.ExceptionDetail = ex.ToString();
                }
            }

            // The run's message list travels with the result as its secondary list, and the
            // ambient slot is cleared before any completion handler runs.
            result.SecondaryMessageList = UserMessageList.Current;
            UserMessageList.Current = null;
            // Completing fires before CompleteTime is set and Completed fires after. IsBusy stays
            // true through both calls, but with a SynchronizationContext the posted handlers may
            // run after it has been cleared.
            try
            {
                OnCompleting(new CompletedEventArgs(result));
                completeTime = DateTime.UtcNow;
                OnCompleted(new CompletedEventArgs(result));
            }
            finally
            {
                isBusy = false;
            }
        }
        finally
        {
            Logger.RemoveCurrentThreadOutput();
        }
    }

    /// <summary>
    /// Errors take precedence over warnings, so a run with both is CompletedWithErrors.
    /// </summary>
    private WorkerResult CreateFinishedResult()
    {
        if (HasErrors)
        {
            return new WorkerResult(ManagedWorkerResultType.CompletedWithErrors);
        }

        if (HasWarnings)
        {
            return new WorkerResult(ManagedWorkerResultType.CompletedWithWarnings);
        }

        return new WorkerResult(ManagedWorkerResultType.Succeeded);
    }

    protected void Notify(NotificationType type, params object[] detail)
    {
        // The two increment notifications reach listeners but are not logged. Other types log
        // their first detail value, or null when there is none.
        if (type != NotificationType.IncrementItemsArchived && type != NotificationType.IncrementItemsProcessed)
        {
            Logger.Info("Notify:$ '$'", new object[] { type, detail.Length != 0 ? detail[0] : null });
        }

        OnNotification(new NotificationEventArgs(type, detail));
    }

    protected virtual void OnNotification(NotificationEventArgs e)
    {
        EventHandler<NotificationEventArgs> handler = Notification;
        if (handler != null)
        {
            // Without a context or a target, handlers run synchronously on the worker thread;
            // OnCompleting, OnCompleted, OnProgressChanged and OnStatusTextChanged choose the same
            // way.
            if (eventSynchronizationContext == null && eventTarget == null)
            {
                handler(this, e);
                return;
            }

            EventTargetInvoke(() => handler(this, e));
        }
    }

    public void ReportProgress(int percentProgress)
    {
        ReportProgress(percentProgress, null);
    }

    public void ReportProgress(int completed, int total)
    {
        ReportProgress(completed, total, null);
    }

    public void ReportProgress(int completed, int total, object userState)
    {
        // The percent is an integer clamped to 0..100. For example, 3 of 8 gives 300/8 = 37, and
        // 12 of 10 gives 120, capped at 100. A zero total gives 0 instead of dividing by zero.
        int percent;
        if (total != 0)
        {
            percent = Math.Min(Math.Max(completed * 100 / total, 0), 100);
        }
        else
        {
            percent = 0;
        }

        ReportProgress(percent, userState);
    }

    public void ReportProgress(int percentProgress, object userState)
    {
        // While a cancel is pending, progress and status are neither stored nor raised, so the
        // last reported values remain.
        if (cancellationPending)
        {
            return;
        }

        this.percentProgress = percentProgress;
        OnProgressChanged(new ProgressChangedEventArgs(percentProgress, userState));
    }

    public void ReportStatus(string statusText)
    {
        if (cancellationPending)
        {
            return;
        }

        this.statusText = statusText;
        OnStatusTextChanged(new StatusTextEventArgs(statusText));
    }

    /// <summary>
    /// Call this at points in DoWork where stopping is acceptable. It turns a pending cancel into
    /// ServerCancelledException, which ThreadStart maps to a Cancelled result.
    /// </summary>
    public void SafeToCancel()
    {
        if (cancellationPending)
        {
            throw new ServerCancelledException();
        }
    }

    protected void SafeToIdle()
    {
    }

    protected virtual void OnCompleting(CompletedEventArgs e)
    {
        if (completing == null)
        {
            return;
        }

        if (eventSynchronizationContext == null && eventTarget == null)
        {
            completing(this, e);
            return;
        }

        EventHandler<CompletedEventArgs> handler = completing;
        EventTargetInvoke(() => handler(this, e));
    }

    protected virtual void OnCompleted(CompletedEventArgs e)
    {
        if (completed == null)
        {
            return;
        }

        if (eventSynchronizationContext == null && eventTarget == null)
        {
            completed(this, e);
            return;
        }

        EventHandler<CompletedEventArgs> handler = completed;
        EventTargetInvoke(() => handler(this, e));
    }

    protected virtual void OnProgressChanged(ProgressChangedEventArgs e)
    {
        if (progressChanged == null)
        {
            return;
        }

        if (eventSynchronizationContext == null && eventTarget == null)
        {
            progressChanged(this, e);
            return;
        }

        ProgressChangedEventHandler handler = progressChanged;
        EventTargetInvoke(() => handler(this, e));
    }

    protected virtual void OnStatusTextChanged(StatusTextEventArgs e)
    {
        if (StatusTextChanged == null)
        {
            return;
        }

        if (eventSynchronizationContext == null && eventTarget == null)
        {
            StatusTextChanged(this, e);
            return;
        }

        EventHandler<StatusTextEventArgs> handler = StatusTextChanged;
        EventTargetInvoke(() => handler(this, e));
    }

    /// <summary>
    /// A SynchronizationContext takes precedence over EventTarget and posts asynchronously, so the
    /// worker doesn't wait for the handler. ISynchronizeInvoke.Invoke blocks the worker until the
    /// handler has run on the target's thread. When no marshaling is needed, the method runs
    /// inline.
    /// </summary>
    protected void EventTargetInvoke(InvokeDelegate method)
    {
        if (eventSynchronizationContext != null)
        {
            eventSynchronizationContext.Post(state => method(), null);
            return;
        }

        if (eventTarget != null && eventTarget.InvokeRequired)
        {
            eventTarget.Invoke(method, null);
            return;
        }

        method();
    }
}
